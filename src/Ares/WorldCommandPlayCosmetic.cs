/*
 * Defines a command that starts or stops a cosmetic on a player unit, with a FlatBuffers table of
 * four fields: the unit handle, the cosmetic id, a playing flag and a scheduled flag. Clients may
 * send it. The command names the affected unit as the player handle tied to the sender, and
 * IsValidCommandFromClient rejects ids that match no CosmeticData asset. Resolve looks the
 * cosmetic up again and passes the unit, the data and both flags to CosmeticsHelper.PlayCosmetic.
 * On the wire, Pack creates the id string first and then builds the table through
 * CreateFbWorldCommandPlayCosmetic; UnPack copies every field back into a fresh command.
 */
using System;
using FlatBuffers;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    /// <summary>
    /// Starts (isPlaying) or stops a cosmetic such as an emote on a player unit. The engine sends it
    /// for the waypoint cosmetic at end of turn; the client sends it when an emote starts or ends.
    /// </summary>
    public class WorldCommandPlayCosmetic : WorldCommand
    {
        /// <summary>
        /// Starts invalid, and Resolve skips the command while it stays invalid.
        /// </summary>
        private EntityHandle unitPlayerEntHandle = EntityHandle.InvalidEntity;
        private string cosmeticDataId = string.Empty;
        /// <summary>
        /// Defaults to true in memory, but the wire default is false. A table without this field
        /// therefore unpacks with isPlaying false.
        /// </summary>
        private bool isPlaying = true;
        private bool isScheduled = false;

        public WorldCommandPlayCosmetic()
        {
        }

        /// <summary>
        /// Convenience form that starts a cosmetic right away, with isPlaying true and isScheduled
        /// false.
        /// </summary>
        public WorldCommandPlayCosmetic(EntityHandle setUnitPlayerEntHandle, string setCosmeticDataId)
            : this(setUnitPlayerEntHandle, setCosmeticDataId, true, false)
        {
        }

        /// <summary>
        /// Both the unit handle and the id are asserted non-empty before they are stored. The flags
        /// are copied unchecked.
        /// </summary>
        public WorldCommandPlayCosmetic(EntityHandle setUnitPlayerEntHandle, string setCosmeticDataId, bool setIsPlaying, bool setIsScheduled)
        {
            Log.Assert(LogGroups.Gameplay, setUnitPlayerEntHandle.IsValid, "Expected setUnitPlayerEntHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(setCosmeticDataId), "Expected setCosmeticDataId to be valid");

            unitPlayerEntHandle = setUnitPlayerEntHandle;
            cosmeticDataId = setCosmeticDataId;
            isPlaying = setIsPlaying;
            isScheduled = setIsScheduled;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandPlayCosmetic;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        /// <summary>
        /// Returns the same unit that Resolve acts on, so the per-client handle covers exactly the
        /// unit the command affects.
        /// </summary>
        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return unitPlayerEntHandle;
        }

        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            // Looks the id up as CosmeticData. A missing asset makes the whole command invalid and
            // is logged as a malicious-bytes error together with the id.
            if (!assetLibrary.TryGetData(cosmeticDataId, out SharedSOs.CosmeticData cosmeticData, false))
            {
                Log.MaliciousBytesError(LogType.Error, "WorldCommandPlayCosmetic: cosmetic not found [DDI] " + cosmeticDataId);
                return false;
            }

            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Ownership is checked in PlayCosmetic.
            if (unitPlayerEntHandle.IsValid && assetLibrary.TryGetData(cosmeticDataId, out SharedSOs.CosmeticData cosmeticData))
            {
                CosmeticsHelper.PlayCosmetic(unitPlayerEntHandle, cosmeticData, isPlaying, isScheduled, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// A view over the serialized table that reads fields straight from the buffer by their
        /// vtable slots.
        /// </summary>
        public struct FbWorldCommandPlayCosmetic : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandPlayCosmetic GetRootAsFbWorldCommandPlayCosmetic(ByteBuffer _bb) { return GetRootAsFbWorldCommandPlayCosmetic(_bb, new FbWorldCommandPlayCosmetic()); }
            /// <summary>
            /// Adds the root offset stored at the buffer's position to that position to find the
            /// table.
            /// </summary>
            public static FbWorldCommandPlayCosmetic GetRootAsFbWorldCommandPlayCosmetic(ByteBuffer _bb, FbWorldCommandPlayCosmetic obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandPlayCosmetic __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Slot 0 sits at vtable offset 4. A zero offset means no handle was written, so the
            /// property returns null.
            /// </summary>
            public EntityHandle.FbEntityHandle? UnitPlayerEntHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// Slot 1 returns null when absent, which is what Pack produces for a null id.
            /// </summary>
            public string CosmeticDataId { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetCosmeticDataIdBytes() { return __p.__vector_as_arraysegment(6); }
            public byte[] GetCosmeticDataIdArray() { return __p.__vector_as_array<byte>(6); }
            /// <summary>
            /// A bool takes one byte: any nonzero byte reads as true, and a missing field reads as
            /// false.
            /// </summary>
            public bool IsPlaying { get { int o = __p.__offset(8); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
            public bool IsScheduled { get { int o = __p.__offset(10); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }

            /// <summary>
            /// The id string must already exist, because nothing else can be created while this
            /// table is open. Only the handle struct is packed inside the call, since structs are
            /// written inline.
            /// </summary>
            public static Offset<WorldCommandPlayCosmetic.FbWorldCommandPlayCosmetic> CreateFbWorldCommandPlayCosmetic(FlatBufferBuilder builder, IFlatBufferContext context,
              EntityHandle unitPlayerEntHandle = default,
              StringOffset cosmeticDataIdOffset = default,
              bool isPlaying = false,
              bool isScheduled = false) {
                // Each Add call names its own slot index, so the order of the calls affects byte
                // layout but not which field is which.
                builder.StartTable(4);
                WorldCommandPlayCosmetic.FbWorldCommandPlayCosmetic.AddCosmeticDataId(builder, cosmeticDataIdOffset);
                WorldCommandPlayCosmetic.FbWorldCommandPlayCosmetic.AddUnitPlayerEntHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, unitPlayerEntHandle, context));
                WorldCommandPlayCosmetic.FbWorldCommandPlayCosmetic.AddIsScheduled(builder, isScheduled);
                WorldCommandPlayCosmetic.FbWorldCommandPlayCosmetic.AddIsPlaying(builder, isPlaying);
                return WorldCommandPlayCosmetic.FbWorldCommandPlayCosmetic.EndFbWorldCommandPlayCosmetic(builder);
            }

            public static void StartFbWorldCommandPlayCosmetic(FlatBufferBuilder builder) { builder.StartTable(4); }
            public static void AddUnitPlayerEntHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> unitPlayerEntHandleOffset) { builder.AddStruct(0, unitPlayerEntHandleOffset.Value, 0); }
            public static void AddCosmeticDataId(FlatBufferBuilder builder, StringOffset cosmeticDataIdOffset) { builder.AddOffset(1, cosmeticDataIdOffset.Value, 0); }
            /// <summary>
            /// Writing the default value false skips the field entirely, and the reader turns the
            /// missing field back into false.
            /// </summary>
            public static void AddIsPlaying(FlatBufferBuilder builder, bool isPlaying) { builder.AddBool(2, isPlaying, false); }
            public static void AddIsScheduled(FlatBufferBuilder builder, bool isScheduled) { builder.AddBool(3, isScheduled, false); }
            public static Offset<WorldCommandPlayCosmetic.FbWorldCommandPlayCosmetic> EndFbWorldCommandPlayCosmetic(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<WorldCommandPlayCosmetic.FbWorldCommandPlayCosmetic>(o);
            }

            public WorldCommandPlayCosmetic UnPack()
            {
                WorldCommandPlayCosmetic _o = new WorldCommandPlayCosmetic();
                return this.UnPackTo(_o);
            }

            public WorldCommandPlayCosmetic UnPackTo(WorldCommandPlayCosmetic _o)
            {
                // An absent handle unpacks to a default-constructed EntityHandle.
                _o.unitPlayerEntHandle = this.UnitPlayerEntHandle.HasValue ? this.UnitPlayerEntHandle.Value.UnPack() : new EntityHandle();
                // A missing id comes back as null rather than an empty string.
                _o.cosmeticDataId = this.CosmeticDataId;
                _o.isPlaying = this.IsPlaying;
                _o.isScheduled = this.IsScheduled;
                return _o;
            }

            public static Offset<WorldCommandPlayCosmetic.FbWorldCommandPlayCosmetic> Pack(FlatBufferBuilder builder, WorldCommandPlayCosmetic _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<WorldCommandPlayCosmetic.FbWorldCommandPlayCosmetic>);
                // A null id is left out of the table and reads back as null. An empty string is
                // written and reads back as empty.
                StringOffset _cosmeticDataIdOffset = _o.cosmeticDataId == null ? default(StringOffset) : builder.CreateString(_o.cosmeticDataId);

                return CreateFbWorldCommandPlayCosmetic(
                    builder,
                    context,
                    _o.unitPlayerEntHandle,
                    _cosmeticDataIdOffset,
                    _o.isPlaying,
                    _o.isScheduled);
            }
        }
    }
}
