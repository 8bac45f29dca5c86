/*
 * Stores per-entity inventory data: item slots with stack counts, currency, cosmetics, trinkets,
 * daily-challenge trinket snapshots and character appearance. Each registered entity owns one
 * InventoryContext, kept in the inventoryContexts list and looked up by owner handle through
 * inventoryContextsCache. Almost every public method resolves the context through
 * FindInventoryContext, forwards to it, and returns a fixed fallback (Invalid, None, 0, false or
 * an empty collection) when the entity is not registered. Item-slot handles are numbered from
 * handleCounter, a single counter shared by all entities. That counter and the context list are
 * what CopyTo, GetVerifyHash and the nested FlatBuffers struct copy, hash, pack and unpack.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using LansaLix.Ares.Networking;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares
{
    public class InventoryDB :
        IWorldStateSystem,
        IWorldStateSystemReadonly,
        InventoryDB.IReadonly
    {
        /// <summary>
        /// Read-only view of the database. It extends IVerifyHash, so a holder of this view can
        /// also hash the state it reads.
        /// </summary>
        public interface IReadonly : IVerifyHash
        {
            bool GetHasEntity(EntityHandle entHandle);
            InventoryLocation GetInventoryLocation(EntityHandle entHandle, Handle<Inventory> inventoryHandle);
            bool HasInventoryState(EntityHandle entHandle, Handle<Inventory> inventoryHandle);
            EntityHandle GetItemEntityHandle(EntityHandle entHandle, Handle<Inventory> inventoryHandle, bool expectToFind = true);
            
            int GetContextVerifyHash(EntityHandle entHandle);
            
            // Query inventory state
            IEnumerable<Handle<Inventory>> GetInventoryStates(EntityHandle entHandle);
            IEnumerable<Handle<Inventory>> GetInventoryStates(EntityHandle entHandle, InventoryLocationType locationType);
            InventoryLocation FindFreeSlot(EntityHandle entHandle, InventoryLocationType locationType);
            InventoryLocation FindOccupiedSlot(EntityHandle entHandle, InventoryLocationType locationType);
            int GetNumSlotsInUse(EntityHandle entHandle, InventoryLocationType locationType);
            int GetStackCount(EntityHandle entHandle, Handle<Inventory> inventoryHandle, bool expectToFind = true);
            bool GetForceCannotDrop(EntityHandle entHandle, Handle<Inventory> inventoryHandle, bool expectToFind = true);
            Handle<Inventory> GetInventoryStateAtLocation(EntityHandle entHandle, InventoryLocation location, bool expectToFind = true);
            bool HasItemEntity(EntityHandle entHandle, EntityHandle itemEntHandle);
            Handle<Inventory> GetInventoryHandleFromItemHandle(EntityHandle entHandle, EntityHandle itemEntHandle);
            long GetCurrencyAmount(EntityHandle unitHandle, CurrencyType currencyType);

            IReadOnlyList<CosmeticState> GetCosmeticStates(EntityHandle unitHandle);

            bool TryGetUnlockedTrinketStates(EntityHandle unitHandle, out IReadOnlyList<TrinketState.IReadonly> value);
            bool GetTrinketIsUnlocked(EntityHandle unitHandle, string trinketDataId);
            bool TryGetTrinketIsEquipped(EntityHandle unitHandle, string classId, string trinketDataId, out bool value);

            bool TryGetFavoriteTrinketDataIds(EntityHandle unitHandle, out IReadOnlyList<string> value);
            bool TryGetTrinketIsFavorited(EntityHandle unitHandle, string trinketDataId, out bool value);

            bool TryGetCurrentTrinketsForDailyChallengeRestoration(EntityHandle unitHandle, out IReadOnlyList<TrinketState.IReadonly> trinketStates, bool expectToFind = true);
            
            bool TryGetCharacterBodyTint(EntityHandle unitHandle, out FixColor3 value);
            bool TryGetCharacterHairTints(EntityHandle playerUnitHandle, out IReadOnlyList<FixColor3> value);
            bool TryGetCharacterFaceDecals(EntityHandle unitHandle, out IReadOnlyList<CharacterFaceDecalPlacement> value);

            string GetCosmeticDataIdPlaying(EntityHandle unitHandle);
            IEnumerable<string> GetCosmeticsOwned(EntityHandle unitHandle);
            
            bool HasResetCharacterAppearance(EntityHandle unitHandle);
            ResetCharacterAppearanceWrapper GetResetCharacterAppearance(EntityHandle unitHandle);
        }

        /// <summary>
        /// Source of the next Handle&lt;Inventory&gt;, shared by all entities. It only moves
        /// forward in CreateInventoryItem, so a handle number is not handed out again after its
        /// slot is removed. CopyTo and UnPackTo overwrite it so a restored copy keeps numbering
        /// from the same point.
        /// </summary>
        private int handleCounter = 0;
        /// <summary>
        /// Lookup by owner handle, derived entirely from inventoryContexts. Every path that
        /// replaces the list (CopyTo, UnPackTo) clears it, and RegisterEntity and UnregisterEntity
        /// keep it in step one entry at a time.
        /// </summary>
        [WsNotCopied]
        private EntityHandleCache<InventoryContext> inventoryContextsCache;

#region FlatBuffers
        /// <summary>
        /// FlatBuffers table for the database: field slot 0 holds the handle counter and slot 1
        /// holds a vector of nested context tables. The struct only wraps a buffer position, so
        /// reading it copies nothing until UnPack is called.
        /// </summary>
        public struct FbInventoryDB : global::FlatBuffers.IFlatbufferObject
        {
            private global::FlatBuffers.Table __p;
            public global::FlatBuffers.ByteBuffer ByteBuffer { get {
                return __p.bb;
            } }
            public static void ValidateVersion() {
                global::FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbInventoryDB GetRootAsFbInventoryDB(global::FlatBuffers.ByteBuffer _bb) {
                return GetRootAsFbInventoryDB(_bb, new FbInventoryDB());
            }
            public static FbInventoryDB GetRootAsFbInventoryDB(global::FlatBuffers.ByteBuffer _bb, FbInventoryDB obj) {
                // The buffer starts with a 4-byte offset to the root table, relative to the
                // current position, so the table sits at that offset plus the position.
                return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb));
            }
            public void __init(int _i, global::FlatBuffers.ByteBuffer _bb) {
                __p = new global::FlatBuffers.Table(_i, _bb);
            }
            public FbInventoryDB __assign(int _i, global::FlatBuffers.ByteBuffer _bb) {
                __init(_i, _bb);
                return this; 
            }

            /// <summary>
            /// Vtable offset 4 is field slot 0. __offset returns 0 when the field was not written,
            /// which happens when the value equalled the default of 0, so the reader returns 0 in
            /// that case too.
            /// </summary>
            public int HandleCounter { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public InventoryContext.FbInventoryContext? InventoryContexts(int j) {
                int o = __p.__offset(6);
                if (o == 0) return null;
                // Each vector element is a 4-byte offset, so element j is read at vector start + j
                // * 4 and followed through __indirect to the nested table.
                return new InventoryContext.FbInventoryContext().__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb); 
            }
            public int InventoryContextsLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
            public static global::FlatBuffers.Offset<FbInventoryDB> CreateFbInventoryDB(global::FlatBuffers.FlatBufferBuilder builder,
                IFlatBufferContext context,
                int handleCounter = 0,
                global::FlatBuffers.VectorOffset inventoryContextsOffset = default(global::FlatBuffers.VectorOffset)) {
                // Two fields, matching the slots used by AddHandleCounter (0) and
                // AddInventoryContexts (1). The context vector must already be finished before
                // this call, because FlatBuffers cannot build a nested object while a table is
                // open.
                builder.StartTable(2);
                FbInventoryDB.AddInventoryContexts(builder, inventoryContextsOffset);
                FbInventoryDB.AddHandleCounter(builder, handleCounter);
                return FbInventoryDB.EndFbInventoryDB(builder);
            }

            public static void StartFbInventoryDB(global::FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddHandleCounter(global::FlatBuffers.FlatBufferBuilder builder, int handleCounter) { builder.AddInt(0, handleCounter, 0); }
            public static void AddInventoryContexts(global::FlatBuffers.FlatBufferBuilder builder, global::FlatBuffers.VectorOffset inventoryContextsOffset) { builder.AddOffset(1, inventoryContextsOffset.Value, 0); }
            public static global::FlatBuffers.VectorOffset CreateInventoryContextsVector(global::FlatBuffers.FlatBufferBuilder builder,
                IFlatBufferContext context,
                global::FlatBuffers.Offset<InventoryContext.FbInventoryContext>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static global::FlatBuffers.VectorOffset CreateInventoryContextsVectorBlock(global::FlatBuffers.FlatBufferBuilder builder,
                IFlatBufferContext context,
                global::FlatBuffers.Offset<InventoryContext.FbInventoryContext>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartInventoryContextsVector(global::FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static global::FlatBuffers.Offset<FbInventoryDB> EndFbInventoryDB(global::FlatBuffers.FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new global::FlatBuffers.Offset<FbInventoryDB>(o);
            }
            /// <summary>
            /// Creates a fresh InventoryDB through its constructor, so the cache is initialised
            /// before UnPackTo clears and refills the state.
            /// </summary>
            public InventoryDB UnPack() {
                var _o = new InventoryDB();
                this.UnPackTo(_o);
                return _o;
            }
            public InventoryDB UnPackTo(InventoryDB _o) {
                _o.handleCounter = this.HandleCounter;
                // Unpacking replaces the list wholesale; the handle cache is cleared here, so
                // lookups depend on the cache rebuilding itself from the new list.
                _o.inventoryContextsCache.Clear();
                _o.inventoryContexts = new List<InventoryContext>();
                // A missing nested table unpacks to a null list entry rather than being skipped,
                // so list indices match vector indices.
                for (var _j = 0; _j < this.InventoryContextsLength; ++_j) {_o.inventoryContexts.Add(this.InventoryContexts(_j).HasValue ? this.InventoryContexts(_j).Value.UnPack() : null);}
                return _o;
            }
            /// <summary>
            /// A null database packs to a default offset. Contexts are packed one by one and
            /// collected into the vector before CreateFbInventoryDB opens the root table. If the
            /// list is null, the default vector offset leaves field slot 1 unwritten, and the
            /// reader then reports a length of 0.
            /// </summary>
            public static global::FlatBuffers.Offset<FbInventoryDB> Pack(global::FlatBuffers.FlatBufferBuilder builder, InventoryDB _o, IFlatBufferContext context) {
                if (_o == null) return default(global::FlatBuffers.Offset<FbInventoryDB>);
                var _inventoryContexts = default(global::FlatBuffers.VectorOffset);
                if (_o.inventoryContexts != null) {
                    var __inventoryContexts = new global::FlatBuffers.Offset<InventoryContext.FbInventoryContext>[_o.inventoryContexts.Count];
                    for (var _j = 0; _j < __inventoryContexts.Length; ++_j) { __inventoryContexts[_j] = InventoryContext.FbInventoryContext.Pack(builder, _o.inventoryContexts[_j], context); }
                    _inventoryContexts = CreateInventoryContextsVector(builder, context, __inventoryContexts);
                }
                return CreateFbInventoryDB(
                  builder,
                  context,
                  _o.handleCounter,
                  _inventoryContexts);
            }
        }
#endregion

        /// <summary>
        /// Authoritative list of contexts, one per registered entity, in registration order. This
        /// order is what gets hashed, copied and serialised.
        /// </summary>
        private List<InventoryContext> inventoryContexts = new();

        public InventoryDB()
        {
            // The cache gets InitCache as its fill callback, so it can be rebuilt from
            // inventoryContexts after a Clear.
            inventoryContextsCache = new (InitCache);
        }

        /// <summary>
        /// Clearing the target cache first drops lookups that point at the target's old contexts.
        /// The contexts are then copied element-wise into the target's existing list through
        /// CoreUtilShared.CopyTo.
        /// </summary>
        public InventoryDB CopyTo(InventoryDB copyTo)
        {
            copyTo.inventoryContextsCache.Clear();
            copyTo.handleCounter = handleCounter;
            CoreUtilShared.CopyTo<InventoryContext>(inventoryContexts, copyTo.inventoryContexts);
            return copyTo;
        }

        /// <summary>
        /// Hashes the counter first and then the contexts in list order. Two databases with the
        /// same contexts registered in a different order therefore hash differently.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(handleCounter);
            hash.AdvanceList(inventoryContexts);
            return hash.hash;
        }

        /// <summary>
        /// Rebuilds the lookup from scratch, keyed by each context's owner handle.
        /// </summary>
        private void InitCache()
        {
            foreach (var context in inventoryContexts)
            {
                inventoryContextsCache.Add(context.GetOwnerHandle(), context);
            }
        }

        public void RegisterEntity(EntityHandle entHandle)
        {
            // Registering the same entity twice trips this assertion. Execution still continues
            // and adds a second context, so callers must check GetHasEntity themselves.
            Log.Assert(LogGroups.Gameplay, !GetHasEntity(entHandle), "");

            var context = new InventoryContext();
            context.SetOwnerEntityHandle(entHandle);
            inventoryContexts.Add(context);
            // The list and the cache are updated together, so a newly registered entity can be
            // found at once without a cache rebuild.
            inventoryContextsCache.Add(context.GetOwnerHandle(), context);
        }

        public void UnregisterEntity(EntityHandle entHandle)
        {
            // Passing false means unregistering an unknown entity is a silent no-op with no
            // assertion.
            var context = FindInventoryContext(entHandle, false);
            if (context != null)
            {
                inventoryContexts.Remove(context);
                inventoryContextsCache.Remove(context.GetOwnerHandle());
            }
        }

        public bool GetHasEntity(EntityHandle entHandle)
        {
            return FindInventoryContext(entHandle, false) != null;
        }

        /// <summary>
        /// Every lookup goes through the cache. With expectToFind true (the default used by most
        /// public methods), a missing entity logs an assertion with the handle text and then
        /// returns null, so callers still take their fallback path.
        /// </summary>
        private InventoryContext FindInventoryContext(EntityHandle entHandle, bool expectToFind = true)
        { 
            var context = inventoryContextsCache.Get(entHandle);
            bool shouldLogWhyInventoryMissing = expectToFind && context == null;
            if (shouldLogWhyInventoryMissing)
            {
                Log.Assert(LogGroups.Engine, !shouldLogWhyInventoryMissing, entHandle.ToString());
            }
            return context;
        }

        /// <summary>
        /// Adds an item slot for ownerHandle and returns its new handle. It returns
        /// Handle&lt;Inventory&gt;.Invalid, without using up a handle number, when the location
        /// type is None, the owner is not registered, or the slot is already taken.
        /// </summary>
        public Handle<Inventory> CreateInventoryItem(EntityHandle ownerHandle, InventoryLocation location, EntityHandle itemEntHandle, int stackCount, bool forceCannotDrop = false)
        {
            if (location.Type == InventoryLocationType.None)
            {
                Log.Assert(LogGroups.Gameflow, false, "InventoryLocation.Type cannot be None at creation");
                return Handle<Inventory>.Invalid;
            }

            // An unregistered owner is treated as a normal outcome here: no assertion, just an
            // Invalid handle.
            var context = FindInventoryContext(ownerHandle, false);
            if (context == null)
            {
                return Handle<Inventory>.Invalid;
            }

            // At most one item state may occupy a location. A second create at the same slot
            // asserts and is rejected rather than overwriting the first.
            if (context.GetInventoryStateAtLocation(location).IsValid)
            {
                Log.Assert(LogGroups.Gameplay, false, $"{ownerHandle}, {location}");
                return Handle<Inventory>.Invalid;
            }

            // The handle takes the counter's current value before the increment. For example, with
            // handleCounter at 5 the new slot gets handle 5 and the counter becomes 6.
            var inventory = new Handle<Inventory>(handleCounter);
            
            var state = new InventoryState();
            state.Setup(inventory, location, itemEntHandle, stackCount, forceCannotDrop);
            
            context.AddInventoryState(state);

            // The increment comes only after the state is added, so each early return above leaves
            // the counter unchanged.
            handleCounter++;
            return inventory;
        }

        public void RemoveInventoryState(EntityHandle entHandle, Handle<Inventory> inventoryHandle)
        {
            // Removing from an unknown entity asserts and then does nothing.
            var context = FindInventoryContext(entHandle);
            context?.RemoveInventoryState(inventoryHandle);
        }

        public void SetItemHandle(EntityHandle entHandle, Handle<Inventory> inventoryHandle, EntityHandle itemEntHandle)
        {
            var context = FindInventoryContext(entHandle);
            context?.SetItemHandle(inventoryHandle, itemEntHandle);
        }

        public InventoryLocation GetInventoryLocation(EntityHandle entHandle, Handle<Inventory> inventoryHandle)
        {
            var context = FindInventoryContext(entHandle);
            if (context == null)
            {
                // A missing context yields InventoryLocation.None, which the filtered
                // GetInventoryStates overload then treats as a location type like any other.
                return InventoryLocation.None;
            }
            
            return context.GetInventoryLocation(inventoryHandle);
        }

        public void SetInventoryLocation(EntityHandle entHandle, Handle<Inventory> inventoryHandle, InventoryLocation setLocation)
        {
            var context = FindInventoryContext(entHandle);
            context?.SetInventoryLocation(inventoryHandle, setLocation);
        }

        public EntityHandle GetItemEntityHandle(EntityHandle entHandle, Handle<Inventory> inventoryHandle, bool expectToFind = true)
        {
            // expectToFind is passed both to the entity lookup and to the slot lookup, so false
            // silences the assertions at both levels.
            var context = FindInventoryContext(entHandle, expectToFind);
            if (context == null)
            {
                return EntityHandle.InvalidEntity;
            }
            
            return context.GetItemEntityHandle(inventoryHandle, expectToFind);
        }

        public Handle<Inventory> GetInventoryStateAtLocation(EntityHandle entHandle, InventoryLocation location, bool expectToFind = true)
        {
            var context = FindInventoryContext(entHandle, expectToFind);
            if (context == null)
            {
                return Handle<Inventory>.Invalid;
            }

            return context.GetInventoryStateAtLocation(location);
        }

        public int GetContextVerifyHash(EntityHandle entHandle)
        {
            var context = FindInventoryContext(entHandle);
            if (context == null)
            {
                return 0;
            }

            // Hashes only this entity's context with a new VerifyHash, which is useful for
            // comparing one entity's inventory between two states. An unknown entity gives 0.
            return context.GetVerifyHash(new VerifyHash(null));
        }

        public IEnumerable<Handle<Inventory>> GetInventoryStates(EntityHandle entHandle)
        {
            var context = FindInventoryContext(entHandle);
            return context != null ? context.GetInventoryStates() : Array.Empty<Handle<Inventory>>();
        }

        /// <summary>
        /// A lazy iterator, so nothing runs until enumeration. Each yielded handle triggers a fresh
        /// context lookup through GetInventoryLocation, so an unregistered entity asserts once in
        /// the unfiltered call and yields nothing.
        /// </summary>
        public IEnumerable<Handle<Inventory>> GetInventoryStates(EntityHandle entHandle, InventoryLocationType locationType)
        {
            foreach (var inventoryHandle in GetInventoryStates(entHandle))
            {
                if (GetInventoryLocation(entHandle, inventoryHandle).Type == locationType)
                {
                    yield return inventoryHandle;
                }
            }
        }

        public InventoryLocation FindFreeSlot(EntityHandle entHandle, InventoryLocationType locationType)
        {
            // The null-conditional call falls back to None when the entity is missing. The same
            // happens if the context reports None for a location type with no free slot.
            return FindInventoryContext(entHandle)?.FindFirstFreeSlot(locationType) ?? InventoryLocation.None;
        }

        public InventoryLocation FindOccupiedSlot(EntityHandle entHandle, InventoryLocationType locationType)
        {
            return FindInventoryContext(entHandle)?.FindFirstOccupiedSlot(locationType) ?? InventoryLocation.None;
        }

        public int GetNumSlotsInUse(EntityHandle entHandle, InventoryLocationType locationType)
        {
            return FindInventoryContext(entHandle)?.GetNumSlotsInUse(locationType) ?? 0;
        }

        /// <summary>
        /// Returns 0 both for an unknown entity and for a missing slot, since the context is also
        /// told not to expect the handle when expectToFind is false.
        /// </summary>
        public int GetStackCount(EntityHandle entHandle, Handle<Inventory> inventoryHandle, bool expectToFind = true)
        {
            var context = FindInventoryContext(entHandle, expectToFind);
            return context?.GetStackCount(inventoryHandle, expectToFind) ?? 0;
        }

        public void SetStackCount(EntityHandle entHandle, Handle<Inventory> inventoryHandle, int stackCount)
        {
            var context = FindInventoryContext(entHandle);
            context?.SetStackCount(inventoryHandle, stackCount);
        }

        public bool GetForceCannotDrop(EntityHandle entHandle, Handle<Inventory> inventoryHandle, bool expectToFind = true)
        {
            var context = FindInventoryContext(entHandle, expectToFind);
            return context?.GetForceCannotDrop(inventoryHandle, expectToFind) ?? false;
        }

        public bool HasItemEntity(EntityHandle entHandle, EntityHandle itemEntHandle)
        {
            // Derives membership from the reverse lookup, item entity to slot handle. An
            // unregistered owner asserts and counts as not holding the item.
            return GetInventoryHandleFromItemHandle(entHandle, itemEntHandle).IsValid;
        }

        public Handle<Inventory> GetInventoryHandleFromItemHandle(EntityHandle entHandle, EntityHandle itemEntHandle)
        {
            var context = FindInventoryContext(entHandle);
            return context?.GetInventoryHandleFromItemHandle(itemEntHandle) ?? Handle<Inventory>.Invalid;
        }

        public long GetCurrencyAmount(EntityHandle unitHandle, CurrencyType currencyType)
        {
            var context = FindInventoryContext(unitHandle);
            return context?.GetCurrencyAmount(currencyType) ?? 0;
        }

        public void SetCurrencyAmount(EntityHandle unitHandle, CurrencyType currencyType, long amount)
        {
            var context = FindInventoryContext(unitHandle);
            context?.SetCurrencyAmount(currencyType, amount);
        }

        public IEnumerable<string> GetCosmeticsOwned(EntityHandle unitHandle)
        {
            var context = FindInventoryContext(unitHandle);
            return context?.GetCosmeticsOwned() ?? Array.Empty<string>();
        }
        
        public void SetCosmeticsOwned(EntityHandle unitHandle, IEnumerable<CosmeticStateInit> setCosmeticsOwned)
        {
            var context = FindInventoryContext(unitHandle);
            context?.SetCosmeticsOwned(setCosmeticsOwned);
        }

        public IReadOnlyList<CosmeticState> GetCosmeticStates(EntityHandle unitHandle)
        {
            var context = FindInventoryContext(unitHandle);
            return context?.GetCosmeticStates() ?? Array.Empty<CosmeticState>();
        }

        public void AttachCosmetic(EntityHandle unitHandle, CharacterClassType characterClassType, string cosmeticDataId, CosmeticSlotType cosmeticSlot)
        {
            var context = FindInventoryContext(unitHandle);
            context?.AttachCosmetic(characterClassType, cosmeticDataId, cosmeticSlot);
        }

        /// <summary>
        /// On failure the out value is an empty array rather than null, so callers can enumerate it
        /// without checking the return value.
        /// </summary>
        public bool TryGetUnlockedTrinketStates(EntityHandle unitHandle, out IReadOnlyList<TrinketState.IReadonly> value)
        {
            bool success = false;
            value = Array.Empty<TrinketState.IReadonly>();
            
            var context = FindInventoryContext(unitHandle);
            if (context != null)
            {
                value = context.GetTrinketStates();
                success = true;
            }
            
            return success;
        }

        public bool GetTrinketIsUnlocked(EntityHandle unitHandle, string trinketDataId)
        {
            var context = FindInventoryContext(unitHandle);
            return context != null && context.GetTrinketIsUnlocked(trinketDataId);
        }

        public bool TryLockTrinket(EntityHandle unitHandle, string trinketDataId)
        {
            var context = FindInventoryContext(unitHandle);
            return context != null && context.TryLockTrinket(trinketDataId);
        }

        /// <summary>
        /// classId and setTrinketDataId reach the context in the order the context method takes
        /// them, trinket id first. The &amp;&amp; short-circuit means an unknown entity returns
        /// false without touching any state.
        /// </summary>
        public bool TryUnlockTrinket(EntityHandle unitHandle, string classId, string setTrinketDataId, bool setIsEquipped)
        {
            var context = FindInventoryContext(unitHandle);
            return context != null && context.TryUnlockTrinket(setTrinketDataId, classId, setIsEquipped);
        }

        public bool TrySetUnlockedTrinkets(EntityHandle unitHandle, IEnumerable<string> setTrinketDataIds)
        {
            bool success = false;
            
            var context = FindInventoryContext(unitHandle);
            if (context != null)
            {
                context.SetUnlockedTrinkets(setTrinketDataIds);
                success = true;
            }
            
            return success;
        }

        public bool TryGetTrinketIsEquipped(EntityHandle unitHandle, string classId, string trinketDataId, out bool value)
        {
            // value must be set before the && expression, because the out call is skipped when the
            // context is missing.
            value = false;

            var context = FindInventoryContext(unitHandle);
            return context != null && context.TryGetTrinketIsEquipped(trinketDataId, classId, out value);
        }

        public bool TrySetTrinketIsEquipped(EntityHandle unitHandle, string classId, string trinketDataId, bool setIsEquipped)
        {
            var context = FindInventoryContext(unitHandle);
            return context != null && context.TrySetTrinketIsEquipped(trinketDataId, classId, setIsEquipped);
        }

        public bool TryClearEquippedTrinkets(EntityHandle unitHandle)
        {
            bool success = false;
        
            var context = FindInventoryContext(unitHandle);
            if (context != null)
            {
                context.ClearEquippedTrinkets();
                success = true;
            }
        
            return success;
        }

        public bool TryGetFavoriteTrinketDataIds(EntityHandle unitHandle, out IReadOnlyList<string> value)
        {
            bool success = false;
            value = Array.Empty<string>();

            var context = FindInventoryContext(unitHandle);
            if (context != null)
            {
                value = context.GetFavoriteTrinketDataIds();
                success = true;
            }
            
            return success;
        }
        
        public bool TrySetFavoriteTrinketDataIds(EntityHandle unitHandle, IEnumerable<string> setFavoriteTrinketDataIds)
        {
            bool success = false;

            var context = FindInventoryContext(unitHandle);
            if (context != null)
            {
                context.SetFavoriteTrinketDataIds(setFavoriteTrinketDataIds);
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Success means only that the entity exists. Whether the trinket is favourited is carried
        /// in value, so a registered entity with no such favourite returns true with value false.
        /// </summary>
        public bool TryGetTrinketIsFavorited(EntityHandle unitHandle, string trinketDataId, out bool value)
        {
            bool success = false;
            value = false;
            
            var context = FindInventoryContext(unitHandle);
            if (context != null)
            {
                value = context.GetTrinketIsFavorite(trinketDataId);
                success = true;
            }
            
            return success;
        }
        
        /// <summary>
        /// The return value here comes from the context, so false can mean either that the entity
        /// is unknown or that the context refused the add.
        /// </summary>
        public bool TryAddFavoriteTrinketDataId(EntityHandle unitHandle, string setFavoriteTrinketDataId)
        {
            bool success = false;

            var context = FindInventoryContext(unitHandle);
            if (context != null)
            {
                success = context.TryAddFavoriteTrinketDataId(setFavoriteTrinketDataId);
            }

            return success;
        }
        
        public bool TryRemoveFavoriteTrinketDataId(EntityHandle unitHandle, string setFavoriteTrinketDataId)
        {
            bool success = false;

            var context = FindInventoryContext(unitHandle);
            if (context != null)
            {
                success = context.TryRemoveFavoriteTrinketDataId(setFavoriteTrinketDataId);
            }
            
            return success;
        }

        /// <summary>
        /// Snapshots the trinket states the context currently holds into its daily-challenge
        /// restore slot. The context is looked up twice, once here and again inside
        /// SetCurrentTrinketsForDailyChallengeRestoration.
        /// </summary>
        public void SaveCurrentTrinketsForDailyChallengeRestoration(EntityHandle unitHandle)
        {
            var context = FindInventoryContext(unitHandle);
            if (context != null)
            {
                var trinketStateIReadonlies = context.GetTrinketStates();
                SetCurrentTrinketsForDailyChallengeRestoration(unitHandle, trinketStateIReadonlies);
            }
        }

        public void SetCurrentTrinketsForDailyChallengeRestoration(EntityHandle unitHandle, IReadOnlyList<TrinketState.IReadonly> setTrinketStates)
        {
            var context = FindInventoryContext(unitHandle);
            if (context != null)
            {
                context.SetTrinketStatesForDailiesRestore(setTrinketStates);
            }
        }

        
        public void ClearAllEquippedTrinkets(EntityHandle entityHandle)
        {
            var context = FindInventoryContext(entityHandle);
            if (context != null)
            {
                context.ClearEquippedTrinkets();
            }
        }

        public void ClearCurrentTrinketsForDailyChallengeRestoration(EntityHandle unitHandle)
        {
            var context = FindInventoryContext(unitHandle);
            if (context != null)
            {
                context.ClearTrinketStatesForDailiesRestore();
            }
        }

        public bool TryGetCurrentTrinketsForDailyChallengeRestoration(EntityHandle unitHandle, out IReadOnlyList<TrinketState.IReadonly> trinketStates, bool expectToFind = true)
        {
            bool success = false;
            trinketStates = Array.Empty<TrinketState.IReadonly>();
            
            var context = FindInventoryContext(unitHandle);
            // Success requires a stored snapshot as well as a registered entity. An entity whose
            // snapshot was never set or was cleared returns false with an empty list. Only the
            // default lookup is used, so a missing entity asserts whatever expectToFind is.
            if (context != null && context.GetTrinketStatesForDailiesRestoreIsSet())
            {
                trinketStates = context.GetTrinketStatesForDailiesRestore();
                success = true;
            }
            
            return success;
        }

        public void SetCharacterBodyTint(EntityHandle unitHandle, FixColor3 setCharacterBodyTint)
        {
            var context = FindInventoryContext(unitHandle);
            context?.SetCharacterBodyTint(setCharacterBodyTint);
        }

        public void ClearCharacterBodyTint(EntityHandle unitHandle)
        {
            var context = FindInventoryContext(unitHandle);
            context?.ClearCharacterBodyTint();
        }

        public bool TryGetCharacterBodyTint(EntityHandle unitHandle, out FixColor3 value)
        {
            bool success = false;
            // FixColor3.Black is the out value when the entity is missing. When it is found, the
            // context's TryGetCharacterBodyTint sets both the value and the result.
            value = FixColor3.Black;
            
            var context = FindInventoryContext(unitHandle);
            if (context != null)
            {
                success = context.TryGetCharacterBodyTint(out value);
            }
            
            return success;
        }

        public void SetCharacterHairTints(EntityHandle unitHandle, IEnumerable<FixColor3> setCharacterHairTints)
        {
            var context = FindInventoryContext(unitHandle);
            context?.SetCharacterHairTints(setCharacterHairTints);
        }

        public void ClearCharacterHairTints(EntityHandle unitHandle)
        {
            var context = FindInventoryContext(unitHandle);
            context?.ClearCharacterHairTints();
        }

        public bool TryGetCharacterHairTints(EntityHandle unitHandle, out IReadOnlyList<FixColor3> value)
        {
            bool success = false;
            // Unlike the other list getters, the out value starts as null here, so callers must
            // check the return value before using the list.
            value = null;
            
            var context = FindInventoryContext(unitHandle);
            if (context != null)
            {
                success = context.TryGetCharacterHairTints(out value);
            }

            return success;
        }

        public void SetCharacterFaceDecals(EntityHandle unitHandle, IEnumerable<CharacterFaceDecalPlacement> setCharacterFaceDecals)
        {
            var context = FindInventoryContext(unitHandle);
            context?.SetCharacterFaceDecals(setCharacterFaceDecals);
        }

        public void ClearCharacterFaceDecals(EntityHandle unitHandle)
        {
            var context = FindInventoryContext(unitHandle);
            context?.ClearCharacterFaceDecals();
        }

        public bool TryGetCharacterFaceDecals(EntityHandle unitHandle, out IReadOnlyList<CharacterFaceDecalPlacement> value)
        {
            bool success = false;
            value = Array.Empty<CharacterFaceDecalPlacement>();
            
            var context = FindInventoryContext(unitHandle);
            if (context != null)
            {
                success = context.TryGetCharacterFaceDecals(out value);
            }

            return success;
        }

        public void SetCosmeticDataIdPlaying(EntityHandle unitHandle, string cosmeticDataId)
        {
            var ctx = FindInventoryContext(unitHandle);
            ctx?.SetCosmeticDataIdPlaying(cosmeticDataId);
        }

        public void ClearCosmeticDataIdPlaying(EntityHandle unitHandle)
        {
            var ctx = FindInventoryContext(unitHandle);
            ctx?.ClearCosmeticDataIdPlaying();
        }
        
        public string GetCosmeticDataIdPlaying(EntityHandle unitHandle)
        {
            // An unknown entity asserts and gets string.Empty. Callers cannot tell this apart from
            // an entity whose context itself returns an empty id.
            var context = FindInventoryContext(unitHandle);
            if (context != null)
            {
                return context.GetCosmeticDataIdPlaying();
            }
            return string.Empty;
        }

        public void SetResetCharacterAppearance(EntityHandle unitHandle, ResetCharacterAppearanceWrapper resetCharacterAppearance)
        {
            var context = FindInventoryContext(unitHandle);
            context?.SetResetCharacterAppearance(resetCharacterAppearance);
        }
        
        /// <summary>
        /// Expression-bodied wrappers: Has falls back to false, and Get returns null for an unknown
        /// entity.
        /// </summary>
        public bool HasResetCharacterAppearance(EntityHandle unitHandle) =>
            FindInventoryContext(unitHandle)?.HasResetCharacterAppearance() ?? false;

        public ResetCharacterAppearanceWrapper GetResetCharacterAppearance(EntityHandle unitHandle) =>
            FindInventoryContext(unitHandle)?.GetResetCharacterAppearance();

        /// <summary>
        /// Asserts for an unknown entity and then reports false. Unlike GetItemEntityHandle, it has
        /// no expectToFind switch to silence that assertion.
        /// </summary>
        public bool HasInventoryState(EntityHandle entHandle, Handle<Inventory> inventoryHandle)
        {
            return FindInventoryContext(entHandle)?.HasInventoryState(inventoryHandle) ?? false;
        }
    }
}
