/*
 * Keeps the per-pickup world state as one ordered list of PickupState records plus a handle-keyed
 * cache for lookups, and converts that list to and from a FlatBuffers table. Callers register a
 * handle first. Each setter and TryGet then resolves the handle through the cache, asserts when it
 * is unknown, and reads or writes one field of the live record. UnregisterEntity deletes a record
 * from both list and cache, while the IsRemoved flag keeps it listed so that only the
 * IncludingRemoved enumerations still return it. Copying, hashing and packing work on the list
 * alone; the cache is cleared and is given InitCache to refill it from the list.
 */
using System.Collections.Generic;
using FlatBuffers;

namespace LansaLix.Ares
{
    /// <summary>
    /// The class implements its own IReadonly view, so the same instance can be handed to code that
    /// may only query pickups.
    /// </summary>
    public class PickupDB : IWorldStateSystem, IWorldStateSystemReadonly, IVerifyHash, PickupDB.IReadonly
    {
        /// <summary>
        /// List order is registration order with unregistered entries taken out, and it is the
        /// order the verify hash and Pack see.
        /// </summary>
        private List<PickupState> pickupStates = new List<PickupState>();

        /// <summary>
        /// The cache is not part of the copied or serialized state; CopyTo and UnPackTo clear it
        /// instead of transferring it.
        /// </summary>
        [WsNotCopied] private EntityHandleCache<PickupState> pickupStatesCache;

        public PickupDB()
        {
            // InitCache is handed to the cache here so that, once cleared, the cache can be
            // refilled from whatever list the instance then holds.
            pickupStatesCache = new EntityHandleCache<PickupState>(InitCache);
        }

        public PickupDB CopyTo(PickupDB copyTo)
        {
            // Clearing the target's cache before its list is overwritten stops its lookups from
            // resolving to records from its previous contents.
            copyTo.pickupStatesCache.Clear();
            CoreUtilShared.CopyTo(pickupStates, copyTo.pickupStates);

            return copyTo;
        }

        public int GetVerifyHash(VerifyHash hash)
        {
            // Only the list is hashed, in list order, so two databases with equal records
            // registered in a different order give different hashes.
            hash.AdvanceList(pickupStates);
            return hash.hash;
        }

        private void InitCache()
        {
            foreach (PickupState pickupState in pickupStates)
            {
                pickupStatesCache.Add(pickupState.PickupHandle, pickupState);
            }
        }

        public void RegisterEntity(EntityHandle pickupHandle)
        {
            // Registering a handle twice is reported only through this assertion, which has an
            // empty message.
            Log.Assert(
                LogGroups.Gameplay,
                !GetHasEntity(pickupHandle),
                string.Empty);

            // A new record starts with PickupState defaults: an empty guid, invalid creator and
            // combat-zone handles, both turn counts at zero, not removed, and Low priority.
            var pickupState = new PickupState();
            pickupState.SetPickupHandle(pickupHandle);

            pickupStates.Add(pickupState);
            // List and cache must always be updated together, because lookups go through the cache
            // while enumeration, hashing and packing go through the list.
            pickupStatesCache.Add(pickupState.PickupHandle, pickupState);
        }

        public void UnregisterEntity(EntityHandle pickupHandle)
        {
            // With allowAssert false, unregistering an unknown handle is a silent no-op.
            if (TryFindPickup(pickupHandle, out PickupState pickupState, allowAssert: false))
            {
                // PickupState does not override Equals, so Remove deletes this exact instance
                // found through the cache.
                pickupStates.Remove(pickupState);
                pickupStatesCache.Remove(pickupState.PickupHandle);
            }
        }

        public bool GetHasEntity(EntityHandle pickupHandle)
        {
            return TryFindPickup(pickupHandle, out _, allowAssert: false);
        }

        /// <summary>
        /// The cache returns null for a handle it does not hold. allowAssert defaults to true, so
        /// every setter and TryGet asserts on unknown handles, while GetHasEntity and
        /// UnregisterEntity opt out.
        /// </summary>
        private bool TryFindPickup(EntityHandle pickupHandle, out PickupState value, bool allowAssert = true)
        {
            bool valueFound = false;
            value = null;

            PickupState state = pickupStatesCache.Get(pickupHandle);

            if (state != null)
            {
                value = state;
                valueFound = true;
            }
            else if (allowAssert)
            {
                Log.Assert(LogGroups.Gameplay, false, $"Could not find {pickupHandle} in {nameof(PickupDB)}");
            }

            return valueFound;
        }

        /// <summary>
        /// For an unknown handle the assertion fires and nothing is written.
        /// </summary>
        private void SetPickupProperty(EntityHandle pickupHandle, System.Action<PickupState> setter)
        {
            if (TryFindPickup(pickupHandle, out PickupState pickupState))
            {
                setter.Invoke(pickupState);
            }
        }

        /// <summary>
        /// On a miss the out value is default(T). For example, TryGetTurnCountUntilRemoved on an
        /// unregistered handle returns false with 0, and TryGetPickupDataGuid returns false with
        /// null.
        /// </summary>
        private bool TryGetPickupProperty<T>(EntityHandle pickupHandle, System.Func<PickupState, T> getter, out T value)
        {
            bool valueFound = false;
            value = default;

            if (TryFindPickup(pickupHandle, out PickupState pickupState))
            {
                value = getter.Invoke(pickupState);
                valueFound = true;
            }

            return valueFound;
        }


        public void SetPickupDataGuid(EntityHandle pickupHandle, string setPickupDataGuid)
        {
            SetPickupProperty(pickupHandle, (pickupState) => pickupState.SetPickupDataGuid(setPickupDataGuid));
        }

        public bool TryGetPickupDataGuid(EntityHandle pickupHandle, out string value)
        {
            return TryGetPickupProperty(pickupHandle, (pickupState) => pickupState.PickupDataGuid, out value);
        }

        public void SetCreatorUnitHandle(EntityHandle pickupHandle, EntityHandle setCreatorUnitHandle)
        {
            SetPickupProperty(pickupHandle, (pickupState) => pickupState.SetCreatorUnitHandle(setCreatorUnitHandle));
        }

        public bool TryGetCreatorUnitHandle(EntityHandle pickupHandle, out EntityHandle value)
        {
            return TryGetPickupProperty(pickupHandle, (pickupState) => pickupState.CreatorUnitHandle, out value);
        }

        public void SetCombatZoneHandle(EntityHandle pickupHandle, EntityHandle setCombatZoneHandle)
        {
            SetPickupProperty(pickupHandle, (pickupState) => pickupState.SetCombatZoneHandle(setCombatZoneHandle));
        }

        public bool TryGetCombatZoneHandle(EntityHandle pickupHandle, out EntityHandle value)
        {
            return TryGetPickupProperty(pickupHandle, (pickupState) => pickupState.CombatZoneHandle, out value);
        }

        public void SetTurnCountUntilRemoved(EntityHandle pickupHandle, int setTurnCountUntilRemoved)
        {
            SetPickupProperty(pickupHandle, (pickupState) => pickupState.SetTurnCountUntilRemoved(setTurnCountUntilRemoved));
        }

        public bool TryGetTurnCountUntilRemoved(EntityHandle pickupHandle, out int value)
        {
            return TryGetPickupProperty(pickupHandle, (pickupState) => pickupState.TurnCountUntilRemoved, out value);
        }

        public void SetTurnCountSinceSpawned(EntityHandle pickupHandle, int setTurnCountSinceSpawned)
        {
            SetPickupProperty(pickupHandle, (pickupState) => pickupState.SetTurnCountSinceSpawned(setTurnCountSinceSpawned));
        }

        public bool TryGetTurnCountSinceSpawned(EntityHandle pickupHandle, out int value)
        {
            return TryGetPickupProperty(pickupHandle, (pickupState) => pickupState.TurnCountSinceSpawned, out value);
        }

        /// <summary>
        /// Setting IsRemoved only flags the record. It stays in the list and cache, GetHasEntity
        /// still reports it, and the IncludingRemoved enumerations still yield it.
        /// </summary>
        public void SetIsRemoved(EntityHandle pickupHandle, bool setIsRemoved)
        {
            SetPickupProperty(pickupHandle, (pickupState) => pickupState.SetIsRemoved(setIsRemoved));
        }

        public bool TryGetIsRemoved(EntityHandle pickupHandle, out bool value)
        {
            return TryGetPickupProperty(pickupHandle, (pickupState) => pickupState.IsRemoved, out value);
        }

        public bool TryGetPickupPriority(EntityHandle pickupHandle, out PickupPriority value)
        {
            return TryGetPickupProperty(pickupHandle, (pickupState) => pickupState.PickupPriority, out value);
        }

        public void SetPickupPriority(EntityHandle pickupHandle, PickupPriority setPickupPriority)
        {
            SetPickupProperty(pickupHandle, (pickupState) => pickupState.SetPickupPriority(setPickupPriority));
        }

        /// <summary>
        /// Unlike the other getters, this one scans the list instead of using the cache and never
        /// asserts. It returns the live record, so values set later through this database show
        /// through the returned view.
        /// </summary>
        public bool TryGetPickupStateRo(EntityHandle pickupHandle, out PickupState.IReadonly value)
        {
            bool valueFound = false;
            value = null;

            foreach (PickupState pickupState in pickupStates)
            {
                if (pickupState.PickupHandle == pickupHandle)
                {
                    value = pickupState;
                    valueFound = true;
                    break;
                }
            }

            return valueFound;
        }

        /// <summary>
        /// The result is evaluated lazily over the live list. Registering or unregistering while a
        /// caller is still enumerating makes the List enumerator throw InvalidOperationException,
        /// although property setters are fine because they leave the list unchanged.
        /// </summary>
        public IEnumerable<EntityHandle> GetPickups()
        {
            foreach (var pickupState in pickupStates)
            {
                if (!pickupState.IsRemoved)
                {
                    yield return pickupState.PickupHandle;
                }
            }
        }
        public IEnumerable<EntityHandle> GetPickupsIncludingRemoved()
        {
            foreach (var pickupState in pickupStates)
            {
                yield return pickupState.PickupHandle;
            }
        }

        /// <summary>
        /// Matching uses handle equality, so pickups that never had a combat zone set are returned
        /// only when EntityHandle.InvalidEntity is passed.
        /// </summary>
        public IEnumerable<EntityHandle> GetPickupsInCombatZone(EntityHandle combatZoneHandle)
        {
            foreach (var pickupState in pickupStates)
            {
                if (pickupState.CombatZoneHandle == combatZoneHandle && !pickupState.IsRemoved)
                {
                    yield return pickupState.PickupHandle;
                }
            }
        }
        public IEnumerable<EntityHandle> GetPickupsInCombatZoneIncludingRemoved(EntityHandle combatZoneHandle)
        {
            foreach (var pickupState in pickupStates)
            {
                if (pickupState.CombatZoneHandle == combatZoneHandle)
                {
                    yield return pickupState.PickupHandle;
                }
            }
        }

        /// <summary>
        /// This is a query-only surface with no registration or setters. Hashing comes in through
        /// IVerifyHash.
        /// </summary>
        public interface IReadonly : IVerifyHash
        {
            bool GetHasEntity(EntityHandle pickupHandle);
            bool TryGetPickupDataGuid(EntityHandle pickupHandle, out string value);
            bool TryGetCreatorUnitHandle(EntityHandle pickupHandle, out EntityHandle value);
            bool TryGetCombatZoneHandle(EntityHandle pickupHandle, out EntityHandle value);
            bool TryGetTurnCountUntilRemoved(EntityHandle pickupHandle, out int value);
            bool TryGetTurnCountSinceSpawned(EntityHandle pickupHandle, out int value);
            bool TryGetIsRemoved(EntityHandle pickupHandle, out bool value);
            bool TryGetPickupPriority(EntityHandle pickupHandle, out PickupPriority value);
            bool TryGetPickupStateRo(EntityHandle pickupHandle, out PickupState.IReadonly value);
            IEnumerable<EntityHandle> GetPickups();
            IEnumerable<EntityHandle> GetPickupsIncludingRemoved();
            IEnumerable<EntityHandle> GetPickupsInCombatZone(EntityHandle combatZoneHandle);
            IEnumerable<EntityHandle> GetPickupsInCombatZoneIncludingRemoved(EntityHandle combatZoneHandle);
        }

        /// <summary>
        /// This is a FlatBuffers table view with a single field: a vector of offsets to serialized
        /// PickupState tables.
        /// </summary>
        public struct FbPickupDB : FlatBuffers.IFlatbufferObject
        {
            private FlatBuffers.Table __p;
            public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbPickupDB GetRootAsFbPickupDB(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbPickupDB(_bb, new FbPickupDB()); }
            public static FbPickupDB GetRootAsFbPickupDB(FlatBuffers.ByteBuffer _bb, FbPickupDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public FbPickupDB __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Each vector element is a 4-byte offset, hence j * 4. Nothing checks j against
            /// PickupStatesLength.
            /// </summary>
            public PickupState.FbPickupState? PickupStates(int j) { int o = __p.__offset(4); return o != 0 ? (PickupState.FbPickupState?)(new PickupState.FbPickupState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            /// <summary>
            /// When the vector field is absent from the buffer, the length reads as 0.
            /// </summary>
            public int PickupStatesLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

            public static Offset<FbPickupDB> CreateFbPickupDB(FlatBufferBuilder builder, IFlatBufferContext context,
                VectorOffset pickupStatesOffset = default) {
                builder.StartTable(1);
                AddPickupStates(builder, pickupStatesOffset);
                return EndFbPickupDB(builder);
            }

            public static void StartFbPickupDB(FlatBufferBuilder builder) { builder.StartTable(1); }
            /// <summary>
            /// A zero offset equals the default, so a default VectorOffset leaves the field out of
            /// the table.
            /// </summary>
            public static void AddPickupStates(FlatBufferBuilder builder, VectorOffset pickupStatesOffset) { builder.AddOffset(0, pickupStatesOffset.Value, 0); }
            /// <summary>
            /// The builder writes back to front, so adding the offsets in reverse makes the buffer
            /// read them in array order. For example, [A, B, C] is added as C, B, A and is read
            /// back as A, B, C.
            /// </summary>
            public static VectorOffset CreatePickupStatesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<PickupState.FbPickupState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreatePickupStatesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<PickupState.FbPickupState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartPickupStatesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static Offset<FbPickupDB> EndFbPickupDB(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbPickupDB>(o);
            }

            public PickupDB UnPack() {
                var _o = new PickupDB();
                return this.UnPackTo(_o);
            }
            public PickupDB UnPackTo(PickupDB _o) {
                // Unpacking replaces the list and clears the cache so it is rebuilt from the new
                // list. Entries that were absent in the buffer are added as null, and InitCache
                // would then throw on them when it reads PickupHandle.
                _o.pickupStatesCache.Clear();
                // The list is replaced with a fresh one rather than cleared in place, and the
                // records come out in buffer order, which matches the packed list order.
                _o.pickupStates = new List<PickupState>();
                for (var _j = 0; _j < this.PickupStatesLength; ++_j) { _o.pickupStates.Add(this.PickupStates(_j).HasValue ? this.PickupStates(_j).Value.UnPack() : null); }
                return _o;
            }
            /// <summary>
            /// A null database packs to the default offset.
            /// </summary>
            public static Offset<FbPickupDB> Pack(FlatBufferBuilder builder, PickupDB _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<FbPickupDB>);
                var _pickupStates = default(VectorOffset);
                if (_o.pickupStates != null) {
                    var __pickupStates = new Offset<PickupState.FbPickupState>[_o.pickupStates.Count];
                    // Every record table must be finished before the vector that refers to them is
                    // started, and the vector before the outer table, which is why this order is
                    // fixed.
                    for (var _j = 0; _j < __pickupStates.Length; ++_j) { __pickupStates[_j] = PickupState.FbPickupState.Pack(builder, _o.pickupStates[_j], context); }
                    _pickupStates = CreatePickupStatesVector(builder, context, __pickupStates);
                }
                return CreateFbPickupDB(builder, context, 
                    _pickupStates);
            }
        }
    }
}
