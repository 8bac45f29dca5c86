/*
 * Carries one player unit's request to unequip a trinket, named by its data guid, and the
 * FlatBuffers code that writes it to and reads it from the wire. On the sending side the
 * constructor keeps the handle and guid, and Pack writes the guid string before opening the table.
 * On the receiving side UnPack fills a blank instance, and IsValidCommandFromClient refuses ids
 * with no trinket data. Resolve checks the handle, the id and the lookup once more before it calls
 * the helper.
 */
using System;
using FlatBuffers;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    /// <summary>
    /// Client request to take off one equipped trinket of the current class; its status effect and
    /// set bonuses are removed by TrinketsHelper.TrySetTrinketUnequipped.
    /// </summary>
    public class WorldCommandUnequipTrinket : WorldCommand
    {
        /// <summary>
        /// Set by the constructor or by UnPackTo; UnPackTo writes new EntityHandle() when the table
        /// has no handle field.
        /// </summary>
        private EntityHandle requestingPlayerUnitHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// The trinket data guid. UnPackTo stores null here when the table has no string, which is
        /// why Resolve uses IsNullOrEmpty.
        /// </summary>
        private string trinketDataId = string.Empty;

        /// <summary>
        /// A blank instance for UnPack to fill.
        /// </summary>
        public WorldCommandUnequipTrinket()
        {
        }

        /// <summary>
        /// setTrinketData must not be null, since only its Guid is kept and the data itself is
        /// looked up again on resolution.
        /// </summary>
        public WorldCommandUnequipTrinket(EntityHandle setRequestingPlayerUnitHandle, SharedSOs.TrinketData setTrinketData)
        {
            Log.Assert(LogGroups.Gameplay, setRequestingPlayerUnitHandle.IsValid, "Expected setRequestingPlayerUnitHandle to be valid");
            requestingPlayerUnitHandle = setRequestingPlayerUnitHandle;
            trinketDataId = setTrinketData.Guid;
        }

        public override FbWorldCommandType GetFbType() => FbWorldCommandType.FbWorldCommandUnequipTrinket;

        public override bool CanBeSentFromClient() => true;

        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient() => requestingPlayerUnitHandle;

        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            // Only existence is checked here: a guid the library has no trinket data for is logged
            // as bad data from the sender, and the command is refused.
            if (!assetLibrary.TryGetData(trinketDataId, out SharedSOs.TrinketData trinketData, false))
            {
                Log.MaliciousBytesError(LogType.Error, "WorldCommandUnequipTrinket: trinket not found [DDI] " + trinketDataId);
                return false;
            }

            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // All three checks run again at resolution. An invalid handle, an empty or null id, or
            // an unknown trinket leaves the world unchanged without an error.
            if (requestingPlayerUnitHandle.IsValid
                && !string.IsNullOrEmpty(trinketDataId)
                && assetLibrary.TryGetData(trinketDataId, out SharedSOs.TrinketData trinketData))
            {
                Ares.TrinketsHelper.TrySetTrinketUnequipped(requestingPlayerUnitHandle, trinketData, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        public struct FbWorldCommandUnequipTrinket : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandUnequipTrinket GetRootAsFbWorldCommandUnequipTrinket(ByteBuffer _bb) { return GetRootAsFbWorldCommandUnequipTrinket(_bb, new FbWorldCommandUnequipTrinket()); }
            /// <summary>
            /// The buffer starts with a 32-bit offset to the root table, relative to the current
            /// position, so the position is added back to reach the table.
            /// </summary>
            public static FbWorldCommandUnequipTrinket GetRootAsFbWorldCommandUnequipTrinket(ByteBuffer _bb, FbWorldCommandUnequipTrinket obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandUnequipTrinket __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// vtable slot 4 is field 0 and slot 6 is field 1. An offset of 0 means the field is
            /// absent, and the getter then returns null.
            /// </summary>
            public EntityHandle.FbEntityHandle? RequestingPlayerUnitHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public string TrinketDataId { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            /// <summary>
            /// Gives the id's raw UTF-8 bytes without building a string.
            /// </summary>
            public ArraySegment<byte>? GetTrinketDataIdBytes() { return __p.__vector_as_arraysegment(6); }
            public byte[] GetTrinketDataIdArray() { return __p.__vector_as_array<byte>(6); }

            /// <summary>
            /// FlatBuffers cannot write a string while a table is open, so the id's StringOffset
            /// must be created before this call. The handle is a struct, so it is written inline
            /// inside the table.
            /// </summary>
            public static Offset<WorldCommandUnequipTrinket.FbWorldCommandUnequipTrinket> CreateFbWorldCommandUnequipTrinket(FlatBufferBuilder builder, IFlatBufferContext context,
              EntityHandle requestingPlayerUnitHandle = default,
              StringOffset trinketDataIdOffset = default) {
                builder.StartTable(2);
                WorldCommandUnequipTrinket.FbWorldCommandUnequipTrinket.AddTrinketDataId(builder, trinketDataIdOffset);
                WorldCommandUnequipTrinket.FbWorldCommandUnequipTrinket.AddRequestingPlayerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, requestingPlayerUnitHandle, context));
                return WorldCommandUnequipTrinket.FbWorldCommandUnequipTrinket.EndFbWorldCommandUnequipTrinket(builder);
            }

            public static void StartFbWorldCommandUnequipTrinket(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddRequestingPlayerUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> requestingPlayerUnitHandleOffset) { builder.AddStruct(0, requestingPlayerUnitHandleOffset.Value, 0); }
            public static void AddTrinketDataId(FlatBufferBuilder builder, StringOffset trinketDataIdOffset) { builder.AddOffset(1, trinketDataIdOffset.Value, 0); }
            public static Offset<WorldCommandUnequipTrinket.FbWorldCommandUnequipTrinket> EndFbWorldCommandUnequipTrinket(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<WorldCommandUnequipTrinket.FbWorldCommandUnequipTrinket>(o);
            }

            public WorldCommandUnequipTrinket UnPack()
            {
                WorldCommandUnequipTrinket _o = new WorldCommandUnequipTrinket();
                return this.UnPackTo(_o);
            }

            public WorldCommandUnequipTrinket UnPackTo(WorldCommandUnequipTrinket _o)
            {
                // A missing handle becomes new EntityHandle(); Resolve then tests it with IsValid
                // before doing anything.
                _o.requestingPlayerUnitHandle = this.RequestingPlayerUnitHandle.HasValue ? this.RequestingPlayerUnitHandle.Value.UnPack() : new EntityHandle();
                _o.trinketDataId = this.TrinketDataId;
                return _o;
            }

            /// <summary>
            /// A null command packs to a default offset. A null id is left out of the table rather
            /// than written as an empty string.
            /// </summary>
            public static Offset<WorldCommandUnequipTrinket.FbWorldCommandUnequipTrinket> Pack(FlatBufferBuilder builder, WorldCommandUnequipTrinket _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<WorldCommandUnequipTrinket.FbWorldCommandUnequipTrinket>);
                StringOffset _trinketDataIdOffset = _o.trinketDataId == null ? default(StringOffset) : builder.CreateString(_o.trinketDataId);

                return CreateFbWorldCommandUnequipTrinket(
                    builder,
                    context,
                    _o.requestingPlayerUnitHandle,
                    _trinketDataIdOffset);
            }
        }
    }
}
