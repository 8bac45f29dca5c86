/*
 * Holds the state of one item draft: a context entity, a draft data guid, a completion flag,
 * draftable entities set together with their data ids, the entities already drafted, and a roll
 * count. It moves that state between live objects, a verification hash and a FlatBuffers table.
 * Game code changes an instance through the setters, TryAddDraftedItem and IncrementNumRolls.
 * CopyTo writes the state into another instance's own lists, and GetVerifyHash folds every field
 * into a running hash in a fixed order. The nested FbActiveItemDraft reads fields lazily from a
 * buffer, UnPack rebuilds an instance from it, and Pack writes an instance, building strings and
 * vectors before the table that points to them.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class ActiveItemDraft : IVerifyHash, ICopyTo<ActiveItemDraft>
    {
        public EntityHandle GetDraftContextHandle()
        {
            return draftContextHandle;
        }

        public string GetItemDraftDataGuid()
        {
            return itemDraftDataGuid;
        }

        public bool GetIsComplete()
        {
            return isComplete;
        }

        public int GetNumRolls()
        {
            return numRolls;
        }

        /// <summary>
        /// Returns the live list as an IEnumerable, so a caller enumerating it sees later changes
        /// made through SetDraftableItems or CopyTo.
        /// </summary>
        public IEnumerable<EntityHandle> GetDraftableItems()
        {
            return draftableItems;
        }

        public IEnumerable<string> GetDraftableItemDataIds()
        {
            return draftableItemDataIds;
        }

        public IEnumerable<EntityHandle> GetDraftedItems()
        {
            return draftedItems;
        }

        /// <summary>
        /// These are the values a draft has after the parameterless constructor, which UnPack uses
        /// to get a blank target before overwriting every field.
        /// </summary>
        private EntityHandle draftContextHandle = EntityHandle.InvalidEntity;
        private string itemDraftDataGuid = String.Empty;
        private bool isComplete;
        /// <summary>
        /// The three lists belong to this instance: the setters and CopyTo fill them in place and
        /// never store the caller's list object. Only UnPackTo swaps in new lists.
        /// </summary>
        private List<EntityHandle> draftableItems = new List<EntityHandle>();
        private List<string> draftableItemDataIds = new List<string>();
        private List<EntityHandle> draftedItems = new List<EntityHandle>();
        private int numRolls;

        public ActiveItemDraft()
        {

        }

        /// <param name="setDraftContextHandle">The EntityHandle of the draft context entity</param>
        /// <param name="setItemDraftDataGuid">The ItemDraftData guid for this draft</param>
        public ActiveItemDraft(EntityHandle setDraftContextHandle, string setItemDraftDataGuid)
        {
            draftContextHandle = setDraftContextHandle;
            itemDraftDataGuid = setItemDraftDataGuid;

            isComplete = false;
        }

        public void SetDraftableItems(IEnumerable<EntityHandle> setDraftableItems, IEnumerable<string> setDraftableItemDataIds)
        {
            // The two sequences are written into this instance's own lists and the caller's
            // sequence objects are not kept. Nothing here pairs them by index or checks that their
            // counts match.
            setDraftableItems.ShallowCopyTo(draftableItems);
            setDraftableItemDataIds.ShallowCopyTo(draftableItemDataIds);
        }

        public void SetDraftedItems(IEnumerable<EntityHandle> setDraftedItems)
        {
            setDraftedItems.ShallowCopyTo(draftedItems);
        }

        public bool TryAddDraftedItem(EntityHandle draftedItem)
        {
            // Contains is a linear search by equality, so the list never gains a duplicate through
            // this method. For example, with drafted [A], adding A returns false and leaves [A],
            // while adding B returns true and gives [A, B].
            bool added = !draftedItems.Contains(draftedItem);
            if (added)
            {
                draftedItems.Add(draftedItem);
            }

            return added;
        }

        public void SetIsComplete(bool setIsComplete)
        {
            isComplete = setIsComplete;
        }

        public void IncrementNumRolls()
        {
            numRolls++;
        }

        /// <summary>
        /// Scalars are assigned directly, and the lists are copied into dest's existing lists so
        /// dest keeps its own list objects. Returning dest lets the call be chained or used inline.
        /// </summary>
        public ActiveItemDraft CopyTo(ActiveItemDraft dest)
        {
            dest.draftContextHandle = draftContextHandle;
            dest.itemDraftDataGuid = itemDraftDataGuid;
            dest.isComplete = isComplete;

            draftableItems.ShallowCopyTo(dest.draftableItems);
            draftableItemDataIds.ShallowCopyTo(dest.draftableItemDataIds);
            draftedItems.ShallowCopyTo(dest.draftedItems);

            dest.numRolls = numRolls;

            return dest;
        }

        /// <summary>
        /// The result depends on the order of these calls, so two drafts hash alike only if every
        /// field matches in this exact sequence. Reordering or adding a call changes every hash
        /// produced.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(draftContextHandle);
            hash.Advance(itemDraftDataGuid);
            hash.Advance(isComplete);
            hash.AdvanceStructList(draftableItems);
            hash.AdvanceList(draftableItemDataIds);
            hash.AdvanceStructList(draftedItems);
            hash.Advance(numRolls);

            return hash.hash;
        }

        public struct FbActiveItemDraft : IFlatbufferObject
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
                // This call binds to a constant method that the FlatBuffers runtime defines only
                // for version 1.12.0, so the code fails to build against a runtime that lacks it.
                FlatBufferConstants.FLATBUFFERS_1_12_0();
            }

            public static FbActiveItemDraft GetRootAsFbActiveItemDraft(ByteBuffer _bb)
            {
                return GetRootAsFbActiveItemDraft(_bb, new FbActiveItemDraft());
            }

            public static FbActiveItemDraft GetRootAsFbActiveItemDraft(ByteBuffer _bb, FbActiveItemDraft obj)
            {
                // The buffer starts with a 4-byte offset to the root table, measured from the
                // current Position. Adding Position gives the table's absolute start.
                return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb));
            }

            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }

            public FbActiveItemDraft __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);

                return this;
            }

            public EntityHandle.FbEntityHandle? DraftContextHandle
            {
                get
                {
                    // Vtable slot 4 is field 0. __offset returns 0 when the field was not written,
                    // and the reader then yields null. The struct is stored inline in the table,
                    // so its position is the field offset plus the table start.
                    int o = __p.__offset(4);
                    return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null;
                }
            }

            public string ItemDraftDataGuid
            {
                get
                {
                    int o = __p.__offset(6);

                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }

            public ArraySegment<byte>? GetItemDraftDataGuidBytes()
            {
                return __p.__vector_as_arraysegment(6);
            }

            public byte[] GetItemDraftDataGuidArray()
            {
                return __p.__vector_as_array<byte>(6);
            }

            public bool IsComplete
            {
                get
                {
                    int o = __p.__offset(8);

                    // The bool is stored as one byte, and any nonzero byte reads as true. An
                    // absent field reads as false, which matches the default Pack leaves out.
                    return o != 0 && 0 != __p.bb.Get(o + __p.bb_pos);
                }
            }

            public EntityHandle.FbEntityHandle? DraftableItems(int j)
            {
                int o = __p.__offset(10);
                // Each vector element is an inline 4-byte struct, so element j starts j * 4 bytes
                // after the vector's data start. Callers keep j below DraftableItemsLength.
                return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(__p.__vector(o) + j * 4, __p.bb) : null;
            }

            public int DraftableItemsLength
            {
                get
                {
                    int o = __p.__offset(10); return o != 0 ? __p.__vector_len(o) : 0;
                }
            }

            public string DraftableItemDataIds(int j)
            {
                int o = __p.__offset(12);

                // Each element here is a 4-byte offset that __string follows to the actual string,
                // unlike the struct vectors, whose elements are stored inline.
                return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null;
            }

            public int DraftableItemDataIdsLength
            {
                get
                {
                    int o = __p.__offset(12); return o != 0 ? __p.__vector_len(o) : 0;
                }
            }

            public EntityHandle.FbEntityHandle? DraftedItems(int j)
            {
                int o = __p.__offset(14);
                return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(__p.__vector(o) + j * 4, __p.bb) : null;
            }

            public int DraftedItemsLength
            {
                get
                {
                    int o = __p.__offset(14); return o != 0 ? __p.__vector_len(o) : 0;
                }
            }

            public int NumRolls
            {
                get
                {
                    int o = __p.__offset(16);

                    // When the field is absent the getter returns 0, the same default AddNumRolls
                    // uses to skip writing it.
                    return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : default(System.Int32);
                }
            }

            public static Offset<FbActiveItemDraft> CreateFbActiveItemDraft(FlatBufferBuilder builder,
                IFlatBufferContext context,
                EntityHandle draftContextHandle = default(EntityHandle),
                StringOffset itemDraftDataGuidOffset = default(StringOffset),
                bool isComplete = false,
                VectorOffset draftableItemsOffset = default(VectorOffset),
                VectorOffset draftableItemDataIdsOffset = default(VectorOffset),
                VectorOffset draftedItemsOffset = default(VectorOffset),
                int numRolls = 0)
            {
                // Seven is the table's field count. Fields are added largest first (int, then
                // offsets, then the inline struct, then the bool), which keeps alignment padding
                // small. Each field still lands in its own slot index, so the order does not
                // change what readers see.
                builder.StartTable(7);
                FbActiveItemDraft.AddNumRolls(builder, numRolls);
                FbActiveItemDraft.AddDraftedItems(builder, draftedItemsOffset);
                FbActiveItemDraft.AddDraftableItemDataIds(builder, draftableItemDataIdsOffset);
                FbActiveItemDraft.AddDraftableItems(builder, draftableItemsOffset);
                FbActiveItemDraft.AddItemDraftDataGuid(builder, itemDraftDataGuidOffset);
                // A struct must be written inline directly before its slot is recorded. That is
                // why the handle is packed here, inside the open table, rather than beforehand
                // like the strings and vectors.
                FbActiveItemDraft.AddDraftContextHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, draftContextHandle, context));
                FbActiveItemDraft.AddIsComplete(builder, isComplete);
                return FbActiveItemDraft.EndFbActiveItemDraft(builder);
            }

            public static void StartFbActiveItemDraft(FlatBufferBuilder builder) { builder.StartTable(7); }
            public static void AddDraftContextHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> draftContextHandleOffset) { builder.AddStruct(0, draftContextHandleOffset.Value, 0); }
            public static void AddItemDraftDataGuid(FlatBufferBuilder builder, StringOffset itemDraftDataGuidOffset) { builder.AddOffset(1, itemDraftDataGuidOffset.Value, 0); }
            /// <summary>
            /// Because the default is false, a false flag is not written at all. A reader finds no
            /// field and IsComplete returns false, so the value still round-trips.
            /// </summary>
            public static void AddIsComplete(FlatBufferBuilder builder, bool isComplete) { builder.AddBool(2, isComplete, false); }
            public static void AddDraftableItems(FlatBufferBuilder builder, VectorOffset draftableItemsOffset) { builder.AddOffset(3, draftableItemsOffset.Value, 0); }
            /// <summary>
            /// The element size and alignment are both 4 bytes. After this call the caller must
            /// push exactly numElems elements, last to first, and then call EndVector.
            /// </summary>
            public static void StartDraftableItemsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddDraftableItemDataIds(FlatBufferBuilder builder, VectorOffset draftableItemDataIdsOffset) { builder.AddOffset(4, draftableItemDataIdsOffset.Value, 0); }
            /// <summary>
            /// FlatBuffers builds from the back of the buffer, so pushing from the last index down
            /// leaves data[0] at the lowest address, where index 0 is read.
            /// </summary>
            public static VectorOffset CreateDraftableItemDataIdsVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateDraftableItemDataIdsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartDraftableItemDataIdsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddDraftedItems(FlatBufferBuilder builder, VectorOffset draftedItemsOffset) { builder.AddOffset(5, draftedItemsOffset.Value, 0); }
            public static void StartDraftedItemsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddNumRolls(FlatBufferBuilder builder, int numRolls) { builder.AddInt(6, numRolls, 0); }
            public static Offset<FbActiveItemDraft> EndFbActiveItemDraft(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();

                return new Offset<FbActiveItemDraft>(o);
            }

            public ActiveItemDraft UnPack()
            {
                return UnPackTo(new ActiveItemDraft());
            }

            public ActiveItemDraft UnPackTo(ActiveItemDraft _o)
            {
                // A missing handle falls back to default(EntityHandle), and a missing guid string
                // arrives here as null.
                _o.draftContextHandle = DraftContextHandle.HasValue ? DraftContextHandle.Value.UnPack() : default(EntityHandle);
                _o.itemDraftDataGuid = ItemDraftDataGuid;
                _o.isComplete = IsComplete;
                // UnPackTo allocates new lists instead of filling the target's existing ones, so
                // any list references taken from _o beforehand stop reflecting its state.
                _o.draftableItems = new List<EntityHandle>();
                for (var _j = 0; _j < DraftableItemsLength; ++_j) { _o.draftableItems.Add(DraftableItems(_j).HasValue ? DraftableItems(_j).Value.UnPack() : default(EntityHandle)); }
                _o.draftableItemDataIds = new List<string>();
                for (var _j = 0; _j < DraftableItemDataIdsLength; ++_j) { _o.draftableItemDataIds.Add(DraftableItemDataIds(_j)); }
                _o.draftedItems = new List<EntityHandle>();
                for (var _j = 0; _j < DraftedItemsLength; ++_j) { _o.draftedItems.Add(DraftedItems(_j).HasValue ? DraftedItems(_j).Value.UnPack() : default(EntityHandle)); }
                _o.numRolls = NumRolls;
                return _o;
            }

            public static Offset<FbActiveItemDraft> Pack(FlatBufferBuilder builder, ActiveItemDraft _o, IFlatBufferContext context)
            {
                // A null draft packs to the default offset, so whatever table references it
                // records no draft.
                if (_o == null) return default(Offset<FbActiveItemDraft>);
                // Strings and vectors must be finished before CreateFbActiveItemDraft opens the
                // table, because the builder cannot start a nested object while a table is in
                // progress. A null guid or list is written as an absent field.
                var _itemDraftDataGuid = _o.itemDraftDataGuid == null ? default(StringOffset) : builder.CreateString(_o.itemDraftDataGuid);
                var _draftableItems = default(VectorOffset);
                if (_o.draftableItems != null)
                {
                    FbActiveItemDraft.StartDraftableItemsVector(builder, _o.draftableItems.Count);
                    // Handles are packed from the end down, for the same back-to-front reason as
                    // the string vectors, so the first list entry reads back as element 0.
                    for (var _j = _o.draftableItems.Count - 1; _j >= 0; --_j) { EntityHandle.FbEntityHandle.Pack(builder, _o.draftableItems[_j], context); }
                    _draftableItems = builder.EndVector();
                }
                var _draftableItemDataIds = default(VectorOffset);
                if (_o.draftableItemDataIds != null)
                {
                    var __draftableItemDataIds = new StringOffset[_o.draftableItemDataIds.Count];
                    // Each string is created first, and only its offset goes into the vector,
                    // since the vector holds references and not string bytes.
                    for (var _j = 0; _j < __draftableItemDataIds.Length; ++_j) { __draftableItemDataIds[_j] = builder.CreateString(_o.draftableItemDataIds[_j]); }
                    _draftableItemDataIds = FbActiveItemDraft.CreateDraftableItemDataIdsVector(builder, context, __draftableItemDataIds);
                }
                var _draftedItems = default(VectorOffset);
                if (_o.draftedItems != null)
                {
                    FbActiveItemDraft.StartDraftedItemsVector(builder, _o.draftedItems.Count);
                    for (var _j = _o.draftedItems.Count - 1; _j >= 0; --_j) { EntityHandle.FbEntityHandle.Pack(builder, _o.draftedItems[_j], context); }
                    _draftedItems = builder.EndVector();
                }
                return CreateFbActiveItemDraft(
                  builder,
                  context,
                  _o.draftContextHandle,
                  _itemDraftDataGuid,
                  _o.isComplete,
                  _draftableItems,
                  _draftableItemDataIds,
                  _draftedItems,
                  _o.numRolls);
            }
        }
    }
}
