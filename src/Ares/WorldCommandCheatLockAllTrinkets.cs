/*
 * Carries a cheat request that clears the trinket unlock list for one player unit, and moves it
 * through a single-field FlatBuffers table. The command holds only the unit handle. Pack writes
 * that handle with explicit Start/Add/End calls, and the nested struct's UnPack reads it back into
 * a new command. Resolve passes an empty guid array to TrinketsHelper.SetTrinketsUnlocked.
 */
using FlatBuffers;
using System;

namespace LansaLix.Ares
{
    /// <summary>
    /// Clear any trinket unlock conditions for the current player, locking them all
    /// </summary>
    public class WorldCommandCheatLockAllTrinkets : WorldCommand
    {
        public override FbWorldCommandType GetFbType() => FbWorldCommandType.FbWorldCommandCheatLockAllTrinkets;

        override public bool CanBeSentFromClient() => true;
        override public bool IsCheatFromClient() => true;

        /// <summary>
        /// Leaves the handle invalid; UnPack creates the instance through this constructor and
        /// UnPackTo fills in the handle.
        /// </summary>
        public WorldCommandCheatLockAllTrinkets()
        {
        }

        /// <summary>
        /// Asserts that the handle is valid. Resolve checks IsValid again, so an invalid handle
        /// stored here leads to no change.
        /// </summary>
        public WorldCommandCheatLockAllTrinkets(EntityHandle setRequestingPlayerUnitHandle)
        {
            Log.Assert(LogGroups.Gameplay, setRequestingPlayerUnitHandle.IsValid, "Expected setRequestingPlayerUnitHandle to be valid");
            requestingPlayerUnitHandle = setRequestingPlayerUnitHandle;
        }

        /// <summary>
        /// Starts invalid, so a command that is created but never filled does nothing on Resolve.
        /// </summary>
        private EntityHandle requestingPlayerUnitHandle = EntityHandle.InvalidEntity;

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            worldState.GetInventoryDB();
            if (requestingPlayerUnitHandle.IsValid)
            {
                // Array.Empty gives a shared zero-length array. The unlock-all command calls the
                // same helper with every current-season guid, so the two commands differ only in
                // the list they pass.
                TrinketsHelper.SetTrinketsUnlocked(requestingPlayerUnitHandle, Array.Empty<string>(), worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        #region Flatbuffer Serialization

        /// <summary>
        /// Typed view over the command's FlatBuffers table; the handle is read from the buffer each
        /// time the property is accessed.
        /// </summary>
        public struct FbWorldCommandCheatLockAllTrinkets : IFlatbufferObject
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

            public static FbWorldCommandCheatLockAllTrinkets GetRootAsFbWorldCommandCheatLockAllTrinkets(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatLockAllTrinkets(_bb, new FbWorldCommandCheatLockAllTrinkets()); }

            public static FbWorldCommandCheatLockAllTrinkets GetRootAsFbWorldCommandCheatLockAllTrinkets(ByteBuffer _bb, FbWorldCommandCheatLockAllTrinkets obj)
            {
                // Follows the leading 32-bit root offset from the current position; for example,
                // Position 8 holding 16 places the table at byte 24.
                return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb));
            }

            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }

            public FbWorldCommandCheatLockAllTrinkets __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            public EntityHandle.FbEntityHandle? RequestingPlayerUnitHandle
            {
                get
                {
                    // Offset 4 is field 0. A result of 0 means the handle was never written, and
                    // the property then returns null.
                    int o = __p.__offset(4);
                    return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle().__assign(o + __p.bb_pos, __p.bb)) : null;
                }
            }

            /// <summary>
            /// Reserves one slot, because the table holds only the handle field.
            /// </summary>
            public static void StartFbWorldCommandCheatLockAllTrinkets(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddRequestingPlayerUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> requestingPlayerUnitHandleOffset) { builder.AddStruct(0, requestingPlayerUnitHandleOffset.Value, 0); }
            public static Offset<FbWorldCommandCheatLockAllTrinkets> EndFbWorldCommandCheatLockAllTrinkets(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandCheatLockAllTrinkets>(o);
            }
            public WorldCommandCheatLockAllTrinkets UnPack()
            {
                var _o = new WorldCommandCheatLockAllTrinkets();
                return this.UnPackTo(_o);
            }

            public WorldCommandCheatLockAllTrinkets UnPackTo(WorldCommandCheatLockAllTrinkets _o)
            {
                // An absent handle becomes default(EntityHandle), not InvalidEntity.
                _o.requestingPlayerUnitHandle = this.RequestingPlayerUnitHandle.HasValue ? this.RequestingPlayerUnitHandle.Value.UnPack() : default(EntityHandle);
                return _o;
            }

            public static Offset<FbWorldCommandCheatLockAllTrinkets> Pack(FlatBufferBuilder builder, WorldCommandCheatLockAllTrinkets _o, IFlatBufferContext context)
            {
                // A null command writes nothing and returns offset 0.
                if (_o == null) return default(Offset<FbWorldCommandCheatLockAllTrinkets>);
                // The table is opened before the handle is packed, because structs are stored
                // inline in the table being built.
                StartFbWorldCommandCheatLockAllTrinkets(builder);
                FbWorldCommandCheatLockAllTrinkets.AddRequestingPlayerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.requestingPlayerUnitHandle, context));
                return FbWorldCommandCheatLockAllTrinkets.EndFbWorldCommandCheatLockAllTrinkets(builder);
            }
        }
        #endregion
    }
}
