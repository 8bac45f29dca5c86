/*
 * Carries a cheat request to equip one trinket on a player's unit, and moves that request to and
 * from a FlatBuffers table. The command is built from a unit handle and a TrinketData, but keeps
 * only the data's Guid. Pack writes the handle and the guid string into a two-field table, and the
 * nested struct's UnPack rebuilds a fresh command from a received buffer. Resolve then re-checks
 * both fields, loads the TrinketData by guid from the AssetLibrary and passes it to TrinketsHelper
 * with the equipped flag set to true.
 */
using FlatBuffers;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using System;
namespace LansaLix.Ares
{
    /// <summary>
    /// Cheat to forcibly equip a specific trinket for the player
    /// </summary>
    public class WorldCommandCheatEquipTrinket : WorldCommand
    {
        public override FbWorldCommandType GetFbType() => FbWorldCommandType.FbWorldCommandCheatEquipTrinket;

        override public bool CanBeSentFromClient() => true;
        override public bool IsCheatFromClient() => true;

        /// <summary>
        /// Leaves the handle invalid and the id empty; UnPack uses this constructor to create an
        /// instance that UnPackTo then fills.
        /// </summary>
        public WorldCommandCheatEquipTrinket()
        {
        }

        /// <summary>
        /// Only the trinket's Guid is kept, so Resolve must look the data up again by that id; a
        /// null setTrinketData throws when Guid is read.
        /// </summary>
        public WorldCommandCheatEquipTrinket(EntityHandle setRequestingPlayerUnitHandle, TrinketData setTrinketData)
        {
            Log.Assert(LogGroups.Gameplay, setRequestingPlayerUnitHandle.IsValid, "Expected setRequestingPlayerUnitHandle to be valid");
            requestingPlayerUnitHandle = setRequestingPlayerUnitHandle;
            trinketDataId = setTrinketData.Guid;
        }

        /// <summary>
        /// These defaults mark an unset command: Resolve does nothing while the handle is invalid
        /// or the id is null or empty.
        /// </summary>
        private EntityHandle requestingPlayerUnitHandle = EntityHandle.InvalidEntity;
        private string trinketDataId = string.Empty;

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // All three conditions must hold: a valid handle, a non-empty id, and a successful
            // asset lookup. An id absent from the buffer unpacks as null and fails the second
            // check, so such a command does nothing.
            if (requestingPlayerUnitHandle.IsValid && 
                !string.IsNullOrEmpty(trinketDataId) && 
                assetLibrary.TryGetData(trinketDataId, out TrinketData trinketData, true))
            {
                // Sets the equipped state to true for the resolved trinket on the requesting unit.
                TrinketsHelper.TrySetTrinketEquipped(requestingPlayerUnitHandle, trinketData, true, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        #region Flatbuffer Serialization

        /// <summary>
        /// Typed view over a FlatBuffers table inside a ByteBuffer; each property finds its field
        /// through the table's vtable when read.
        /// </summary>
        public struct FbWorldCommandCheatEquipTrinket : IFlatbufferObject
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
                // Referencing this constant method ties the struct to the FlatBuffers 1.12.0
                // runtime, so a mismatched runtime fails at build time.
                FlatBufferConstants.FLATBUFFERS_1_12_0();
            }

            public static FbWorldCommandCheatEquipTrinket GetRootAsFbWorldCommandCheatEquipTrinket(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatEquipTrinket(_bb, new FbWorldCommandCheatEquipTrinket()); }

            public static FbWorldCommandCheatEquipTrinket GetRootAsFbWorldCommandCheatEquipTrinket(ByteBuffer _bb, FbWorldCommandCheatEquipTrinket obj)
            {
                // The buffer starts with a 32-bit offset to the root table, relative to the
                // current position; for example, Position 0 holding 12 places the table at byte
                // 12.
                return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb));
            }

            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }

            public FbWorldCommandCheatEquipTrinket __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            public EntityHandle.FbEntityHandle? RequestingPlayerUnitHandle
            {
                get
                {
                    // Vtable offset 4 is field 0. __offset returns 0 when the field was never
                    // written, and the property then returns null instead of a struct view.
                    int o = __p.__offset(4);
                    return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle().__assign(o + __p.bb_pos, __p.bb)) : null;
                }
            }
            public string TrinketDataId
            {
                get
                {
                    // Offset 6 is field 1, the guid string; an absent field gives null.
                    int o = __p.__offset(6);
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }

            /// <summary>
            /// These return the same field as raw UTF-8 bytes, either as a segment over the buffer
            /// or as a byte array.
            /// </summary>
            public ArraySegment<byte>? GetTrinketDataIdBytes() { return __p.__vector_as_arraysegment(6); }
            public byte[] GetTrinketDataIdArray() { return __p.__vector_as_array<byte>(6); }

            public static Offset<FbWorldCommandCheatEquipTrinket> CreateFbWorldCommandCheatEquipTrinket(FlatBufferBuilder builder,
                IFlatBufferContext context,
                EntityHandle requestingPlayerUnitHandle = default(EntityHandle),
                StringOffset trinketDataIdOffset = default(StringOffset))
            {
                // Reserves two field slots. The guid string has to exist before StartTable,
                // because FlatBuffers cannot build a string while a table is open; this is why
                // Pack creates the string first.
                builder.StartTable(2);
                FbWorldCommandCheatEquipTrinket.AddTrinketDataId(builder, trinketDataIdOffset);
                // The handle struct is written inline while the table is open. A default
                // StringOffset (value 0) in the previous call leaves field 1 out, so a null id
                // reads back as null.
                FbWorldCommandCheatEquipTrinket.AddRequestingPlayerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, requestingPlayerUnitHandle, context));
                return FbWorldCommandCheatEquipTrinket.EndFbWorldCommandCheatEquipTrinket(builder);
            }

            public static void StartFbWorldCommandCheatEquipTrinket(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddRequestingPlayerUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> requestingPlayerUnitHandleOffset) { builder.AddStruct(0, requestingPlayerUnitHandleOffset.Value, 0); }
            public static void AddTrinketDataId(FlatBufferBuilder builder, StringOffset trinketDataIdOffset) { builder.AddOffset(1, trinketDataIdOffset.Value, 0); }
            public static Offset<FbWorldCommandCheatEquipTrinket> EndFbWorldCommandCheatEquipTrinket(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandCheatEquipTrinket>(o);
            }
            public WorldCommandCheatEquipTrinket UnPack()
            {
                var _o = new WorldCommandCheatEquipTrinket();
                return this.UnPackTo(_o);
            }

            public WorldCommandCheatEquipTrinket UnPackTo(WorldCommandCheatEquipTrinket _o)
            {
                // A missing handle field unpacks as default(EntityHandle), not as InvalidEntity.
                _o.requestingPlayerUnitHandle = this.RequestingPlayerUnitHandle.HasValue ? this.RequestingPlayerUnitHandle.Value.UnPack() : default(EntityHandle);
                _o.trinketDataId = this.TrinketDataId;
                return _o;
            }

            public static Offset<FbWorldCommandCheatEquipTrinket> Pack(FlatBufferBuilder builder, WorldCommandCheatEquipTrinket _o, IFlatBufferContext context)
            {
                // A null command writes nothing and returns the default offset of 0.
                if (_o == null) return default(Offset<FbWorldCommandCheatEquipTrinket>);
                var _trinketDataId = _o.trinketDataId == null ? default(StringOffset) : builder.CreateString(_o.trinketDataId);
                return CreateFbWorldCommandCheatEquipTrinket(
                  builder,
                  context,
                  _o.requestingPlayerUnitHandle,
                  _trinketDataId);
            }
        }
        #endregion
    }
}
