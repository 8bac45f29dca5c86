/*
 * Carries a cheat request that marks every current-season trinket as unlocked for one player unit.
 * It also moves that request through a one-field FlatBuffers table that holds only the unit
 * handle. On Resolve, a pooled list is filled with the season's TrinketData by TrinketsHelper.
 * Their Guids are then copied into an array and passed to SetTrinketsUnlocked, the same helper the
 * lock-all command calls with an empty array.
 */
using FlatBuffers;
using System.Collections.Generic;

namespace LansaLix.Ares
{
    /// <summary>
    /// Trigger the unlock condition for all the trinkets in the current season for the active player
    /// </summary>
    public class WorldCommandCheatUnlockAllTrinkets : WorldCommand
    {
        public override FbWorldCommandType GetFbType() => FbWorldCommandType.FbWorldCommandCheatUnlockAllTrinkets;

        override public bool CanBeSentFromClient() => true;
        override public bool IsCheatFromClient() => true;

        /// <summary>
        /// Leaves the handle invalid; UnPack creates the instance through this constructor and
        /// UnPackTo fills in the handle.
        /// </summary>
        public WorldCommandCheatUnlockAllTrinkets()
        {
        }

        /// <summary>
        /// Asserts that the handle is valid. Resolve checks IsValid again before doing any work.
        /// </summary>
        public WorldCommandCheatUnlockAllTrinkets(EntityHandle setRequestingPlayerUnitHandle)
        {
            Log.Assert(LogGroups.Gameplay, setRequestingPlayerUnitHandle.IsValid, "Expected setRequestingPlayerUnitHandle to be valid");
            requestingPlayerUnitHandle = setRequestingPlayerUnitHandle;
        }

        /// <summary>
        /// Starts invalid, so an unfilled command does nothing on Resolve.
        /// </summary>
        private EntityHandle requestingPlayerUnitHandle = EntityHandle.InvalidEntity;

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            worldState.GetInventoryDB();
            // The list is borrowed from a pool for the span of the using block, so neither the
            // list nor a reference to it should be kept past the block.
            using (GenericPools.GetList(out List<Ares.SharedSOs.TrinketData> allTrinkets))
            {
                // The && short-circuits, so an invalid handle skips the season lookup entirely.
                // TryGetCurrentSeasonTrinkets fills allTrinkets, and when it returns false nothing
                // is changed.
                if (requestingPlayerUnitHandle.IsValid && 
                    TrinketsHelper.TryGetCurrentSeasonTrinkets(allTrinkets, assetLibrary))
                {
                    // Copies the Guids into an array sized exactly to the list; for example, three
                    // trinkets fill guids[0], guids[1] and guids[2]. If the lookup succeeds with
                    // an empty list, an empty array is passed, which is what the lock-all command
                    // sends.
                    var guids = new string[allTrinkets.Count];
                    for (var i = 0; i < allTrinkets.Count; i++)
                    {
                        guids[i] = allTrinkets[i].Guid;
                    }
                    TrinketsHelper.SetTrinketsUnlocked(requestingPlayerUnitHandle, guids, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        #region Flatbuffer Serialization

        /// <summary>
        /// Typed view over the command's FlatBuffers table; it holds only the table position within
        /// the buffer.
        /// </summary>
        public struct FbWorldCommandCheatUnlockAllTrinkets : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer
            {
                get
                {
                    return __p.bb;
                }
            }

            public static void ValidateVersion()
            {
                FlatBufferConstants.FLATBUFFERS_1_12_0();
            }

            public static FbWorldCommandCheatUnlockAllTrinkets GetRootAsFbWorldCommandCheatUnlockAllTrinkets(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatUnlockAllTrinkets(_bb, new FbWorldCommandCheatUnlockAllTrinkets()); }

            public static FbWorldCommandCheatUnlockAllTrinkets GetRootAsFbWorldCommandCheatUnlockAllTrinkets(ByteBuffer _bb, FbWorldCommandCheatUnlockAllTrinkets obj)
            {
                // The table position is the current position plus the 32-bit offset stored there.
                return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb));
            }

            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }

            public FbWorldCommandCheatUnlockAllTrinkets __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            public EntityHandle.FbEntityHandle? RequestingPlayerUnitHandle
            {
                get
                {
                    // Offset 4 is field 0. An absent handle gives null rather than a struct view.
                    int o = __p.__offset(4);
                    return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle().__assign(o + __p.bb_pos, __p.bb)) : null;
                }
            }

            /// <summary>
            /// Reserves one slot, for the handle field only.
            /// </summary>
            public static void StartFbWorldCommandCheatUnlockAllTrinkets(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddRequestingPlayerUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> requestingPlayerUnitHandleOffset) { builder.AddStruct(0, requestingPlayerUnitHandleOffset.Value, 0); }
            public static Offset<FbWorldCommandCheatUnlockAllTrinkets> EndFbWorldCommandCheatUnlockAllTrinkets(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandCheatUnlockAllTrinkets>(o);
            }
            public WorldCommandCheatUnlockAllTrinkets UnPack()
            {
                var _o = new WorldCommandCheatUnlockAllTrinkets();
                return this.UnPackTo(_o);
            }

            public WorldCommandCheatUnlockAllTrinkets UnPackTo(WorldCommandCheatUnlockAllTrinkets _o)
            {
                // An absent handle becomes default(EntityHandle), not InvalidEntity.
                _o.requestingPlayerUnitHandle = this.RequestingPlayerUnitHandle.HasValue ? this.RequestingPlayerUnitHandle.Value.UnPack() : default(EntityHandle);
                return _o;
            }

            public static Offset<FbWorldCommandCheatUnlockAllTrinkets> Pack(FlatBufferBuilder builder, WorldCommandCheatUnlockAllTrinkets _o, IFlatBufferContext context)
            {
                // A null command writes nothing and returns offset 0.
                if (_o == null) return default(Offset<FbWorldCommandCheatUnlockAllTrinkets>);
                // Opens the table first, so the handle struct can be written inline into it.
                StartFbWorldCommandCheatUnlockAllTrinkets(builder);
                FbWorldCommandCheatUnlockAllTrinkets.AddRequestingPlayerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.requestingPlayerUnitHandle, context));
                return FbWorldCommandCheatUnlockAllTrinkets.EndFbWorldCommandCheatUnlockAllTrinkets(builder);
            }
        }
        #endregion
    }
}
