/*
 * ItemDraftDB keeps one ItemDraftContext for each registered entity, plus two flat lists of string
 * ids: allowed action tags and blocked ids. Most per-player methods first find the player's
 * context with TryFindItemDraftContext, which reads an EntityHandleCache. They then forward to the
 * matching ItemDraftContext method and return false, a default out value or an empty sequence when
 * no context exists. RegisterEntity and UnregisterEntity update the list and the cache together.
 * The cache is not part of the copied, hashed or serialized state; it is cleared by CopyTo and
 * UnPackTo and filled from the list by InitCache. The nested FbItemDraftDB struct serializes the
 * three lists.
 */
using FlatBuffers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LansaLix.Ares
{
    public class ItemDraftDB : IWorldStateSystem, IWorldStateSystemReadonly, IVerifyHash, ICopyTo<ItemDraftDB>, ItemDraftDB.IReadonly
    {
        /// <summary>
        /// Excluded from world-state copying. It only indexes itemDraftContexts by owner handle and
        /// is built from that list through InitCache.
        /// </summary>
        [WsNotCopied]
        private EntityHandleCache<ItemDraftContext> itemDraftContextsCache;
        
        /// <summary>
        /// This list is the data that gets copied, hashed and serialized. Its order affects
        /// GetVerifyHash.
        /// </summary>
        private List<ItemDraftContext> itemDraftContexts = new List<ItemDraftContext>();
        /// <summary>
        /// Add does not check for duplicates, and Contains is a linear search.
        /// </summary>
        private List<string> allowedActionTagDataIds = new List<string>();
        private List<string> blockedDataIds = new List<string>();

        public ItemDraftDB()
        {
            // Passes InitCache to the cache's constructor, so the cache can be filled from
            // itemDraftContexts.
            itemDraftContextsCache = new EntityHandleCache<ItemDraftContext>(InitCache);
        }

        /// <summary>
        /// Adds every context in the list under the handle returned by its GetOwnerEntityHandle.
        /// </summary>
        public void InitCache()
        {
            foreach(ItemDraftContext itemDraftContext in itemDraftContexts)
            {
                itemDraftContextsCache.Add(itemDraftContext.GetOwnerEntityHandle(), itemDraftContext);
            }
        }

        /// <summary>
        /// Does nothing when the player has no context. Because expectToFind defaults to true, that
        /// case also triggers the assertion in TryFindItemDraftContext.
        /// </summary>
        public void AddActiveItemDraft(EntityHandle playerHandle, EntityHandle draftContextHandle, string itemDraftDataGuid)
        {
            if (TryFindItemDraftContext(playerHandle, out var itemDraftContext))
            {
                ActiveItemDraft newActiveItemDraft = new ActiveItemDraft(draftContextHandle, itemDraftDataGuid);
                itemDraftContext.AddActiveItemDraft(newActiveItemDraft);
            }
        }

        public bool TrySetDraftableItemsForActiveDraft(EntityHandle playerHandle, EntityHandle draftContextHandle, IEnumerable<EntityHandle> draftableItems, IEnumerable<string> draftableItemDataIds)
        {
            // The && short-circuits, so ItemDraftContext is called only when the player lookup
            // succeeds. The same pattern is used in the methods below.
            return TryFindItemDraftContext(playerHandle, out var itemDraftContext) && itemDraftContext.TrySetDraftableItemsForActiveDraft(draftContextHandle, draftableItems, draftableItemDataIds);
        }

        public bool TryAddDraftedItemsForActiveDraft(EntityHandle playerHandle, EntityHandle draftContextHandle, EntityHandle draftedItem)
        {
            return TryFindItemDraftContext(playerHandle, out var itemDraftContext) && itemDraftContext.TryAddDraftedItemForActiveDraft(draftContextHandle, draftedItem);
        }

        public bool TrySetDraftedItemsForActiveDraft(EntityHandle playerHandle, EntityHandle draftContextHandle, IEnumerable<EntityHandle> draftedItems)
        {
            return TryFindItemDraftContext(playerHandle, out var itemDraftContext) && itemDraftContext.TrySetDraftedItemsForActiveDraft(draftContextHandle, draftedItems);
        }

        /// <summary>
        /// True only when the draft is found and not complete. A missing player or draft also
        /// returns false, so false does not mean the draft is complete.
        /// </summary>
        public bool DoesActiveItemDraftExist(EntityHandle playerHandle, EntityHandle draftContextHandle)
        {
            return TryFindItemDraftContext(playerHandle, out var itemDraftContext) && itemDraftContext.TryGetIsActiveItemDraftComplete(draftContextHandle, out var isComplete) && !isComplete;
        }

        /// <summary>
        /// The mirror of DoesActiveItemDraftExist: true only when the draft is found and marked
        /// complete.
        /// </summary>
        public bool DoesCompletedItemDraftExist(EntityHandle playerHandle, EntityHandle draftContextHandle)
        {
            return TryFindItemDraftContext(playerHandle, out var itemDraftContext) && itemDraftContext.TryGetIsActiveItemDraftComplete(draftContextHandle, out var isComplete) && isComplete;
        }

        public bool TryGetIsActiveItemDraftComplete(EntityHandle playerHandle, EntityHandle draftContextHandle, out bool value)
        {
            // Preset so that callers receive false when the player lookup fails and
            // ItemDraftContext is never reached.
            value = false;
            return TryFindItemDraftContext(playerHandle, out var itemDraftContext) && itemDraftContext.TryGetIsActiveItemDraftComplete(draftContextHandle, out value);
        }

        public bool TrySetActiveItemDraftComplete(EntityHandle playerHandle, EntityHandle draftContextHandle, bool isComplete)
        {
            return TryFindItemDraftContext(playerHandle, out var itemDraftContext) && itemDraftContext.TrySetActiveItemDraftIsComplete(draftContextHandle, isComplete);
        }

        public bool TryGetItemDraftDataGuidForActiveDraft(EntityHandle playerHandle, EntityHandle draftContextHandle, out string value)
        {
            // Preset to string.Empty for the case where the player has no context.
            value = string.Empty;
            return TryFindItemDraftContext(playerHandle, out var itemDraftContext) && itemDraftContext.TryGetActiveItemDraftDataGuid(draftContextHandle, out value);
        }

        public bool TryGetDraftableItemsForActiveDraft(EntityHandle playerHandle, EntityHandle draftContextHandle, List<EntityHandle> itemHandles)
        {
            return TryFindItemDraftContext(playerHandle, out var itemDraftContext) && itemDraftContext.TryGetDraftableItemsForActiveDraft(draftContextHandle, itemHandles);
        }

        public bool TryGetDraftableItemsForActiveDraft(EntityHandle playerHandle, EntityHandle draftContextHandle, List<EntityHandle> itemHandles, List<string> itemDataIds)
        {
            // The data ids are fetched only if the handles were fetched first. itemHandles may
            // already be filled when the call returns false.
            return TryFindItemDraftContext(playerHandle, out var itemDraftContext) && itemDraftContext.TryGetDraftableItemsForActiveDraft(draftContextHandle, itemHandles) && itemDraftContext.TryGetDraftableItemDataIdsForActiveDraft(draftContextHandle, itemDataIds);
        }

        public bool TryGetDraftedItemsForActiveDraft(EntityHandle playerHandle, EntityHandle draftContextHandle, List<EntityHandle> value)
        {
            return TryFindItemDraftContext(playerHandle, out var itemDraftContext) && itemDraftContext.TryGetDraftedItemsForActiveDraft(draftContextHandle, value);
        }

        public IEnumerable<EntityHandle> GetContextHandlesForActiveDrafts(EntityHandle playerHandle)
        {
            // Returns Array.Empty instead of null for an unknown player, so callers can enumerate
            // the result directly.
            return (!TryFindItemDraftContext(playerHandle, out var itemDraftContext)) ? Array.Empty<EntityHandle>() : itemDraftContext.GetContextHandlesForActiveDrafts();
        }

        public bool TryGetNumRollsForActiveDraft(EntityHandle playerHandle, EntityHandle draftContextHandle, out int value)
        {
            // Preset to 0 for the case where the player has no context.
            value = 0;
            return TryFindItemDraftContext(playerHandle, out var itemDraftContext) && itemDraftContext.TryGetNumRollsForActiveDraft(draftContextHandle, out value);
        }

        public bool TryIncrementNumRollsForActiveDraft(EntityHandle playerHandle, EntityHandle draftContextHandle)
        {
            return TryFindItemDraftContext(playerHandle, out var itemDraftContext) && itemDraftContext.TryIncrementNumRollsForActiveDraft(draftContextHandle);
        }

        public void AddAllowedActionTagDataId(string allowedActionTagDataId)
        {
            allowedActionTagDataIds.Add(allowedActionTagDataId);
        }

        public void ClearAllowedActionTagDataIds()
        {
            allowedActionTagDataIds.Clear();
        }

        public bool HasAnyAllowedActionTagDataId()
        {
            return allowedActionTagDataIds.Count > 0;
        }

        public bool HasAllowedActionTagDataId(string value)
        {
            return allowedActionTagDataIds.Contains(value);
        }

        /// <summary>
        /// Returns the live list as IReadOnlyList, so later Add or Clear calls are visible through
        /// the returned reference.
        /// </summary>
        public IReadOnlyList<string> GetAllowedActionTagDataIds()
        {
            return allowedActionTagDataIds;
        }

        public void AddBlockedDataId(string blockedDataId)
        {
            blockedDataIds.Add(blockedDataId);
        }

        public void ClearBlockedDataIds()
        {
            blockedDataIds.Clear();
        }

        public bool HasAnyBlockedDataId()
        {
            return blockedDataIds.Count > 0;
        }

        public bool HasBlockedDataId(string value)
        {
            return blockedDataIds.Contains(value);
        }

        public IReadOnlyList<string> GetBlockedDataIds()
        {
            // Like GetAllowedActionTagDataIds, this returns the live list rather than a snapshot.
            return blockedDataIds;
        }

        public bool TryAddLootItemToLootListDiscardPile(EntityHandle playerHandle, string lootListDataId, string lootItemDataId)
        {
            // Passes expectToFind as false, so a player without a context returns false without an
            // assertion. The other loot-list methods do the same.
            return TryFindItemDraftContext(playerHandle, out var itemDraftContext, false) && itemDraftContext.TryAddLootItemToLootListDiscardPile(lootListDataId, lootItemDataId);
        }

        public bool TryGetLootListItemWasAlreadyDiscarded(EntityHandle playerHandle, string lootListDataId, string lootListItemId, out bool value)
        {
            // Preset to false so an unregistered player reads as "not discarded".
            value = false;
            return TryFindItemDraftContext(playerHandle, out var itemDraftContext, false) && itemDraftContext.TryGetLootListItemWasAlreadyDiscarded(lootListDataId, lootListItemId, out value);
        }

        public void ClearLootListDiscardPile(EntityHandle playerHandle, string lootListDataId)
        {
            if (TryFindItemDraftContext(playerHandle, out var itemDraftContext, false))
            {
                itemDraftContext.ClearLootListDiscardPile(lootListDataId);
            }
        }

        public ItemDraftDB CopyTo(ItemDraftDB dest)
        {
            // The destination cache is cleared rather than copied, because the cache is not copied
            // state and can be filled again from the copied list.
            dest.itemDraftContextsCache.Clear();

            itemDraftContexts.CopyTo(dest.itemDraftContexts);
            // The string lists are copied element by element. Strings are immutable, so sharing
            // each reference is enough.
            allowedActionTagDataIds.ShallowCopyTo(dest.allowedActionTagDataIds);
            blockedDataIds.ShallowCopyTo(dest.blockedDataIds);
            
            return dest;
        }
        
        /// <summary>
        /// Hashes the contexts, then the allowed tags, then the blocked ids. Reordering the calls
        /// changes the hash.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.AdvanceList(itemDraftContexts);
            hash.AdvanceList(allowedActionTagDataIds);
            hash.AdvanceList(blockedDataIds);
            return hash.hash;
        }
        
        public bool GetHasEntity(EntityHandle playerHandle)
        {
            // Passes expectToFind as false, because a missing entity is a normal answer for this
            // query.
            return TryFindItemDraftContext(playerHandle, out var itemDraftContext, false);
        }

        public void RegisterEntity(EntityHandle entHandle)
        {
            // Asserts that the entity has no context yet before adding one.
            Log.Assert(LogGroups.Gameplay, !GetHasEntity(entHandle));

            ItemDraftContext itemDraftContext = new ItemDraftContext();
            itemDraftContext.SetOwnerEntityHandle(entHandle);
            // The new context goes into both the list and the cache so that lookups and copies
            // agree.
            itemDraftContexts.Add(itemDraftContext);

            itemDraftContextsCache.Add(entHandle, itemDraftContext);
        }

        public void UnregisterEntity(EntityHandle entHandle)
        {
            // Unknown entities are ignored. The context is removed from the list by reference and
            // the handle is removed from the cache.
            if (TryFindItemDraftContext(entHandle, out var itemDraftContext, false))
            {
                itemDraftContexts.Remove(itemDraftContext);

                itemDraftContextsCache.Remove(entHandle);
            }
        }
        
        /// <summary>
        /// All lookups go through the cache, not the list. When expectToFind is true, a miss is
        /// reported through Log.Assert with the handle's string form.
        /// </summary>
        private bool TryFindItemDraftContext(EntityHandle playerHandle, out ItemDraftContext value, bool expectToFind = true)
        {
            value = itemDraftContextsCache.Get(playerHandle);

            var ret = value != null;
            Log.Assert(LogGroups.Engine, ret || !expectToFind, playerHandle.ToString());

            return ret;
        }

        public struct FbItemDraftDB : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }

            public static FbItemDraftDB GetRootAsFbItemDraftDB(ByteBuffer _bb) { return GetRootAsFbItemDraftDB(_bb, new FbItemDraftDB()); }
            public static FbItemDraftDB GetRootAsFbItemDraftDB(ByteBuffer _bb, FbItemDraftDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }

            public FbItemDraftDB __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }


            public ItemDraftContext.FbItemDraftContext? ItemDraftContexts(int j)
            {
                // Field 0 is a vector of tables: each element is a 4-byte offset, so j*4 selects
                // the element and __indirect follows the offset to the table. j is not
                // range-checked here.
                int o = __p.__offset(4); return o != 0 ? (ItemDraftContext.FbItemDraftContext?)(new ItemDraftContext.FbItemDraftContext()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null;
            }

            /// <summary>
            /// Returns 0 when the vector was not written, so loops over it run zero times.
            /// </summary>
            public int ItemDraftContextsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

            /// <summary>
            /// The strings are stored as a vector of 4-byte offsets in the same way, and __string
            /// follows the element's offset.
            /// </summary>
            public string AllowedActionTagDataIds(int j) { int o = __p.__offset(6); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
            public int AllowedActionTagDataIdsLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }

            public string BlockedDataIds(int j) { int o = __p.__offset(8); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
            public int BlockedDataIdsLength { get { int o = __p.__offset(8); return o != 0 ? __p.__vector_len(o) : 0; } }
            public static Offset<FbItemDraftDB> CreateFbItemDraftDB(FlatBufferBuilder builder, IFlatBufferContext context,
                VectorOffset itemDraftContextsOffset = default(VectorOffset),
                VectorOffset allowedActionTagDataIdsOffset = default(VectorOffset),
                VectorOffset blockedDataIdsOffset = default(VectorOffset))
            {
                // Reserves three slots: 0 for contexts, 1 for allowed tags and 2 for blocked ids.
                // All vectors must be built before the table starts. The order of the Add calls
                // does not change which slot each field uses.
                builder.StartTable(3);
                FbItemDraftDB.AddBlockedDataIds(builder, blockedDataIdsOffset);
                FbItemDraftDB.AddAllowedActionTagDataIds(builder, allowedActionTagDataIdsOffset);
                FbItemDraftDB.AddItemDraftContexts(builder, itemDraftContextsOffset);
                return FbItemDraftDB.EndFbItemDraftDB(builder);
            }

            public static void StartFbItemDraftDB(FlatBufferBuilder builder) { builder.StartTable(3); }
            public static void AddItemDraftContexts(FlatBufferBuilder builder, VectorOffset itemDraftContextsOffset) { builder.AddOffset(0, itemDraftContextsOffset.Value, 0); }
            /// <summary>
            /// The FlatBuffers builder writes from back to front, so elements are added last to
            /// first to leave data[0] first in the buffer. The Block variants below copy the array
            /// in a single call.
            /// </summary>
            public static VectorOffset CreateItemDraftContextsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<ItemDraftContext.FbItemDraftContext>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateItemDraftContextsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<ItemDraftContext.FbItemDraftContext>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartItemDraftContextsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddAllowedActionTagDataIds(FlatBufferBuilder builder, VectorOffset allowedActionTagDataIdsOffset) { builder.AddOffset(1, allowedActionTagDataIdsOffset.Value, 0); }
            public static VectorOffset CreateAllowedActionTagDataIdsVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateAllowedActionTagDataIdsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartAllowedActionTagDataIdsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddBlockedDataIds(FlatBufferBuilder builder, VectorOffset blockedDataIdsOffset) { builder.AddOffset(2, blockedDataIdsOffset.Value, 0); }
            public static VectorOffset CreateBlockedDataIdsVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateBlockedDataIdsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartBlockedDataIdsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static Offset<FbItemDraftDB> EndFbItemDraftDB(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbItemDraftDB>(o);
            }
            
            public ItemDraftDB UnPack()
            {
                var _o = new ItemDraftDB();
                return this.UnPackTo(_o);
            }
        
            public ItemDraftDB UnPackTo(ItemDraftDB _o)
            {
                // Clears the cache and replaces all three lists with new ones. The cache is not
                // refilled here.
                _o.itemDraftContextsCache.Clear();
                _o.itemDraftContexts = new List<ItemDraftContext>();
                // A context element that cannot be read is stored as null in the list.
                for (var _j = 0; _j < this.ItemDraftContextsLength; ++_j) { _o.itemDraftContexts.Add(this.ItemDraftContexts(_j).HasValue ? this.ItemDraftContexts(_j).Value.UnPack() : null); }
                _o.allowedActionTagDataIds = new List<string>();
                for (var _j = 0; _j < this.AllowedActionTagDataIdsLength; ++_j) { _o.allowedActionTagDataIds.Add(this.AllowedActionTagDataIds(_j)); }
                _o.blockedDataIds = new List<string>();
                for (var _j = 0; _j < this.BlockedDataIdsLength; ++_j) { _o.blockedDataIds.Add(this.BlockedDataIds(_j)); }
                return _o;
            }
            /// <summary>
            /// A null list produces a default vector offset, so that field is left out of the
            /// table. Every child object and string is written before its vector, and every vector
            /// before the table, as nested FlatBuffers objects cannot be built while another is
            /// open.
            /// </summary>
            public static Offset<FbItemDraftDB> Pack(FlatBufferBuilder builder, ItemDraftDB _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<FbItemDraftDB>);
                var _itemDraftContexts = default(VectorOffset);
                if (_o.itemDraftContexts != null)
                {
                    var __itemDraftContexts = new Offset<ItemDraftContext.FbItemDraftContext>[_o.itemDraftContexts.Count];
                    // Each context is packed as its own table first, and only the offsets go into
                    // the vector.
                    for (var _j = 0; _j < __itemDraftContexts.Length; ++_j) { __itemDraftContexts[_j] = ItemDraftContext.FbItemDraftContext.Pack(builder, _o.itemDraftContexts[_j], context); }
                    _itemDraftContexts = CreateItemDraftContextsVector(builder, context, __itemDraftContexts);
                }
                var _allowedActionTagDataIds = default(VectorOffset);
                if (_o.allowedActionTagDataIds != null)
                {
                    var __allowedActionTagDataIds = new StringOffset[_o.allowedActionTagDataIds.Count];
                    // Each id string is created in the buffer first, and the vector then holds
                    // their offsets.
                    for (var _j = 0; _j < __allowedActionTagDataIds.Length; ++_j) { __allowedActionTagDataIds[_j] = builder.CreateString(_o.allowedActionTagDataIds[_j]); }
                    _allowedActionTagDataIds = CreateAllowedActionTagDataIdsVector(builder, context, __allowedActionTagDataIds);
                }
                var _blockedDataIds = default(VectorOffset);
                if (_o.blockedDataIds != null)
                {
                    var __blockedDataIds = new StringOffset[_o.blockedDataIds.Count];
                    for (var _j = 0; _j < __blockedDataIds.Length; ++_j) { __blockedDataIds[_j] = builder.CreateString(_o.blockedDataIds[_j]); }
                    _blockedDataIds = CreateBlockedDataIdsVector(builder, context, __blockedDataIds);
                }
                return CreateFbItemDraftDB(
                    builder,
                    context,
                    _itemDraftContexts,
                    _allowedActionTagDataIds,
                    _blockedDataIds);
            }
        }

        /// <summary>
        /// A query-only view of the database, with none of the Add, Set, Clear or register methods.
        /// </summary>
        public interface IReadonly
        {
            public bool GetHasEntity(EntityHandle playerHandle);
            
            public int GetVerifyHash(VerifyHash hash);

            public bool DoesActiveItemDraftExist(EntityHandle playerHandle, EntityHandle draftContextHandle);
            
            public bool DoesCompletedItemDraftExist(EntityHandle playerHandle, EntityHandle draftContextHandle);

            public bool TryGetIsActiveItemDraftComplete(EntityHandle playerHandle, EntityHandle draftContextHandle, out bool value);

            public bool TryGetItemDraftDataGuidForActiveDraft(EntityHandle playerHandle, EntityHandle draftContextHandle, out string value);
            
            public bool TryGetDraftableItemsForActiveDraft(EntityHandle playerHandle, EntityHandle draftContextHandle, List<EntityHandle> itemHandles);
            
            public bool TryGetDraftableItemsForActiveDraft(EntityHandle playerHandle, EntityHandle draftContextHandle, List<EntityHandle> itemHandles, List<string> itemDataIds);

            public bool TryGetDraftedItemsForActiveDraft(EntityHandle playerHandle, EntityHandle draftContextHandle, List<EntityHandle> value);

            public IEnumerable<EntityHandle> GetContextHandlesForActiveDrafts(EntityHandle playerHandle);
            
            public bool TryGetNumRollsForActiveDraft(EntityHandle playerHandle, EntityHandle draftContextHandle, out int value);

            bool HasAnyAllowedActionTagDataId();

            bool HasAllowedActionTagDataId(string value);

            IReadOnlyList<string> GetAllowedActionTagDataIds();

            bool HasAnyBlockedDataId();

            bool HasBlockedDataId(string value);

            IReadOnlyList<string> GetBlockedDataIds();

            bool TryGetLootListItemWasAlreadyDiscarded(EntityHandle playerHandle, string lootListDataId, string lootListItemId, out bool value);
        }
    }
}
