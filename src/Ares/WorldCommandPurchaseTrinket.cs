/*
 * Defines a client-sendable request to unlock a trinket for a player unit, along with its
 * FlatBuffers table carrying the unit handle and the trinket's id string. The command keeps only
 * the trinket's Guid, so no TrinketData object travels on the wire, and the receiver looks the
 * asset up again by id. IsValidCommandFromClient rejects ids that match no TrinketData asset.
 * Resolve repeats the lookup and leaves the whole purchase to
 * TrinketsHelper.TryPurchaseTrinketUnlock, which receives the unit, the trinket data and the world
 * state.
 */
using System;
using FlatBuffers;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    /// <summary>
    /// Client request to unlock a trinket with trinket currency; the price is checked and paid in
    /// TrinketsHelper.TryPurchaseTrinketUnlock.
    /// </summary>
    public class WorldCommandPurchaseTrinket : WorldCommand
    {
        /// <summary>
        /// Starts invalid, so Resolve skips a command whose buffer carried no handle.
        /// </summary>
        private EntityHandle requestingPlayerUnitHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Holds the asset Guid, not the data object, so the command stays a plain string id when
        /// serialized.
        /// </summary>
        private string trinketDataId = string.Empty;

        public WorldCommandPurchaseTrinket()
        {
        }

        /// <summary>
        /// setTrinketData must be non-null, because its Guid is read here. The handle is asserted
        /// valid before it is stored.
        /// </summary>
        public WorldCommandPurchaseTrinket(EntityHandle setRequestingPlayerUnitHandle, SharedSOs.TrinketData setTrinketData)
        {
            Log.Assert(LogGroups.Gameplay, setRequestingPlayerUnitHandle.IsValid, "Expected setRequestingPlayerUnitHandle to be valid");
            requestingPlayerUnitHandle = setRequestingPlayerUnitHandle;
            trinketDataId = setTrinketData.Guid;
        }

        public override FbWorldCommandType GetFbType() => FbWorldCommandType.FbWorldCommandPurchaseTrinket;

        public override bool CanBeSentFromClient() => true;

        /// <summary>
        /// Returns the same unit that Resolve spends for, so the per-client handle covers the unit
        /// whose purchase is made.
        /// </summary>
        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient() => requestingPlayerUnitHandle;

        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            // A missing TrinketData for the id rejects the command and is logged as a
            // malicious-bytes error, including the id.
            if (!assetLibrary.TryGetData(trinketDataId, out SharedSOs.TrinketData trinketData, false))
            {
                Log.MaliciousBytesError(LogType.Error, "WorldCommandPurchaseTrinket: trinket not found [DDI] " + trinketDataId);
                return false;
            }

            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Handle, id and lookup are checked again here because an unpacked command can hold an
            // invalid handle, a null id or an unknown id. Any one of these makes the command do
            // nothing.
            if (requestingPlayerUnitHandle.IsValid
                && !string.IsNullOrEmpty(trinketDataId)
                && assetLibrary.TryGetData(trinketDataId, out SharedSOs.TrinketData trinketData))
            {
                // The result of the purchase attempt is not read here, so a failed purchase is
                // silent at this level.
                Ares.TrinketsHelper.TryPurchaseTrinketUnlock(requestingPlayerUnitHandle, trinketData, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// A view over the serialized table that reads each field directly from the buffer by its
        /// vtable slot.
        /// </summary>
        public struct FbWorldCommandPurchaseTrinket : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandPurchaseTrinket GetRootAsFbWorldCommandPurchaseTrinket(ByteBuffer _bb) { return GetRootAsFbWorldCommandPurchaseTrinket(_bb, new FbWorldCommandPurchaseTrinket()); }
            /// <summary>
            /// Adds the root offset stored at the buffer's position to that position to find the
            /// table.
            /// </summary>
            public static FbWorldCommandPurchaseTrinket GetRootAsFbWorldCommandPurchaseTrinket(ByteBuffer _bb, FbWorldCommandPurchaseTrinket obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandPurchaseTrinket __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Slot 0 sits at vtable offset 4. A zero offset means no handle was written, so the
            /// property returns null.
            /// </summary>
            public EntityHandle.FbEntityHandle? RequestingPlayerUnitHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// Slot 1 returns null when absent, which Pack produces only for a null id.
            /// </summary>
            public string TrinketDataId { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetTrinketDataIdBytes() { return __p.__vector_as_arraysegment(6); }
            public byte[] GetTrinketDataIdArray() { return __p.__vector_as_array<byte>(6); }

            /// <summary>
            /// The id string offset must be created before the table opens, while the handle struct
            /// is packed inline inside the call.
            /// </summary>
            public static Offset<WorldCommandPurchaseTrinket.FbWorldCommandPurchaseTrinket> CreateFbWorldCommandPurchaseTrinket(FlatBufferBuilder builder, IFlatBufferContext context,
              EntityHandle requestingPlayerUnitHandle = default,
              StringOffset trinketDataIdOffset = default) {
                // The 2 is the field count; each Add call names its slot, so the call order does
                // not change which field is which.
                builder.StartTable(2);
                WorldCommandPurchaseTrinket.FbWorldCommandPurchaseTrinket.AddTrinketDataId(builder, trinketDataIdOffset);
                WorldCommandPurchaseTrinket.FbWorldCommandPurchaseTrinket.AddRequestingPlayerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, requestingPlayerUnitHandle, context));
                return WorldCommandPurchaseTrinket.FbWorldCommandPurchaseTrinket.EndFbWorldCommandPurchaseTrinket(builder);
            }

            public static void StartFbWorldCommandPurchaseTrinket(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddRequestingPlayerUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> requestingPlayerUnitHandleOffset) { builder.AddStruct(0, requestingPlayerUnitHandleOffset.Value, 0); }
            /// <summary>
            /// A default StringOffset of 0 matches the default passed here, so the field is left
            /// out and reads back as null.
            /// </summary>
            public static void AddTrinketDataId(FlatBufferBuilder builder, StringOffset trinketDataIdOffset) { builder.AddOffset(1, trinketDataIdOffset.Value, 0); }
            public static Offset<WorldCommandPurchaseTrinket.FbWorldCommandPurchaseTrinket> EndFbWorldCommandPurchaseTrinket(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<WorldCommandPurchaseTrinket.FbWorldCommandPurchaseTrinket>(o);
            }

            public WorldCommandPurchaseTrinket UnPack()
            {
                WorldCommandPurchaseTrinket _o = new WorldCommandPurchaseTrinket();
                return this.UnPackTo(_o);
            }

            public WorldCommandPurchaseTrinket UnPackTo(WorldCommandPurchaseTrinket _o)
            {
                // An absent handle unpacks to a default-constructed EntityHandle.
                _o.requestingPlayerUnitHandle = this.RequestingPlayerUnitHandle.HasValue ? this.RequestingPlayerUnitHandle.Value.UnPack() : new EntityHandle();
                _o.trinketDataId = this.TrinketDataId;
                return _o;
            }

            public static Offset<WorldCommandPurchaseTrinket.FbWorldCommandPurchaseTrinket> Pack(FlatBufferBuilder builder, WorldCommandPurchaseTrinket _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<WorldCommandPurchaseTrinket.FbWorldCommandPurchaseTrinket>);
                // A null id is left out of the table. An empty string is still written and reads
                // back as empty, and Resolve then skips the command.
                StringOffset _trinketDataIdOffset = _o.trinketDataId == null ? default(StringOffset) : builder.CreateString(_o.trinketDataId);

                return CreateFbWorldCommandPurchaseTrinket(
                    builder,
                    context,
                    _o.requestingPlayerUnitHandle,
                    _trinketDataIdOffset);
            }
        }
    }
}
