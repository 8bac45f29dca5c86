/*
 * Keeps one LootContext per registered owner entity in a single list, and exposes per-entity loot
 * state through lookups on that list. Every accessor goes through GetLootContextForOwner, which
 * scans the list for a matching owner handle. For an entity that was never registered, or has been
 * unregistered, setters therefore do nothing and TryGet methods return false. RegisterEntity must
 * run before any setter has an effect. The exclusive-for-unit handle on each context drives the
 * three enumeration methods. The nested FbLootDB struct converts the whole list to and from a
 * FlatBuffers table holding one vector of LootContext tables.
 */
using System.Collections.Generic;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class LootDB : IWorldStateSystem, IWorldStateSystemReadonly, IVerifyHash, IWorldStateSystem.IHasItemData, IWorldStateSystem.IHasItemDataReadonly, LootDB.IReadonly
    {
        /// <summary>
        /// Read view over a FlatBuffers table with one field, slot 0, a vector of LootContext table
        /// offsets. The static members build such a table, and Pack and UnPack convert between it
        /// and a LootDB.
        /// </summary>
        public struct FbLootDB : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; }}
            /// <summary>
            /// This call only compiles against a FlatBuffers runtime that exposes the 1.12.0
            /// constant, which ties this generated code to that runtime version.
            /// </summary>
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbLootDB GetRootAsFbLootDB(ByteBuffer _bb) { return GetRootAsFbLootDB(_bb, new FbLootDB()); }
            /// <summary>
            /// The buffer starts with a 4-byte offset to the root table, relative to the buffer
            /// position, so the table index is that stored value plus the position.
            /// </summary>
            public static FbLootDB GetRootAsFbLootDB(ByteBuffer _bb, FbLootDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbLootDB __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Vtable offset 4 is field slot 0. Each vector element is a 4-byte offset, so element
            /// j sits at the vector start plus j*4 and is followed through __indirect. Returns null
            /// when the field is absent. j is not range-checked, so callers loop below
            /// LootContextListLength.
            /// </summary>
            public LootContext.FbLootContext? LootContextList(int j) { int o = __p.__offset(4); return o != 0 ? (LootContext.FbLootContext?)(new LootContext.FbLootContext()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int LootContextListLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
            /// <summary>
            /// The vector offset must be finished before StartTable, because a FlatBufferBuilder
            /// cannot build a vector while a table is open. A default offset of 0 equals the field
            /// default, so the field is left out and reads back with length 0.
            /// </summary>
            public static Offset<LootDB.FbLootDB> CreateFbLootDB(FlatBufferBuilder builder, IFlatBufferContext context,
                VectorOffset lootContextListOffset = default(VectorOffset)) {
                builder.StartTable(1);
                LootDB.FbLootDB.AddLootContextList(builder, lootContextListOffset);
                return LootDB.FbLootDB.EndFbLootDB(builder);
            }

            public static void StartFbLootDB(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddLootContextList(FlatBufferBuilder builder, VectorOffset lootContextListOffset) { builder.AddOffset(0, lootContextListOffset.Value, 0); }
            /// <summary>
            /// The builder writes back to front, so adding offsets from the last index down leaves
            /// data[0] first in the finished vector.
            /// </summary>
            public static VectorOffset CreateLootContextListVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<LootContext.FbLootContext>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            /// <summary>
            /// Copies the whole array in one call instead of the reversed per-element loop.
            /// </summary>
            public static VectorOffset CreateLootContextListVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<LootContext.FbLootContext>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartLootContextListVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static Offset<LootDB.FbLootDB> EndFbLootDB(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<LootDB.FbLootDB>(o);
            }
            public LootDB UnPack()
            {
                var _o = new LootDB();
                this.UnPackTo(_o);
                return _o;
            }
            public LootDB UnPackTo(LootDB _o)
            {
                // Replaces any existing list rather than appending to it, so unpacking into a
                // reused LootDB drops its old contexts. An element that cannot be read becomes a
                // null entry, which keeps indices aligned with the buffer.
                _o.lootContextList = new List<LootContext>();
                for (var _j = 0; _j < this.LootContextListLength; ++_j)
                    { _o.lootContextList.Add(this.LootContextList(_j).HasValue ? this.LootContextList(_j).Value.UnPack() : null); }
                return _o;
            }
            public static Offset<LootDB.FbLootDB> Pack(FlatBufferBuilder builder, LootDB _o, IFlatBufferContext context)
            {
                // A null LootDB yields the default offset 0, which a parent table treats as an
                // absent field.
                if (_o == null) return default(Offset<LootDB.FbLootDB>);
                var _lootContextList = default(VectorOffset);
                // A null list leaves the vector offset at its default, so the field is omitted and
                // unpacks as an empty list.
                if (_o.lootContextList != null)
                {
                    Offset<LootContext.FbLootContext>[] __lootContextList = new Offset<LootContext.FbLootContext>[_o.lootContextList.Count];
                    for (var _j = 0; _j < __lootContextList.Length; ++_j)
                    {
                        // Each child table is packed before the vector, and the vector before
                        // CreateFbLootDB opens the parent table, because FlatBuffers needs
                        // children finished before the table that references them.
                        __lootContextList[_j] = LootContext.FbLootContext.Pack(builder, _o.lootContextList[_j], context);
                    }
                    _lootContextList = LootDB.FbLootDB.CreateLootContextListVector(builder, context, __lootContextList);
                }

                return LootDB.FbLootDB.CreateFbLootDB(
                    builder,
                    context,
                    _lootContextList);
            }
        }

        /// <summary>
        /// Owner handles are expected to be unique across entries. RegisterEntity asserts this, and
        /// every lookup returns the first match.
        /// </summary>
        List<LootContext> lootContextList = new List<LootContext>();

        /// <summary>
        /// Hands the list copy to CoreUtilShared.CopyTo and returns the destination so calls can be
        /// chained.
        /// </summary>
        public LootDB CopyTo(LootDB copyTo) {
            CoreUtilShared.CopyTo(lootContextList, copyTo.lootContextList);
            return copyTo;
        }

        /// <summary>
        /// Only the context list feeds the hash. The return value is the running hash after this
        /// system, so several systems can be advanced through one VerifyHash.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.AdvanceList(lootContextList);
            return hash.hash;
        }

        public void RegisterEntity(EntityHandle entHandle) {
            // Registering the same handle twice trips the assertion. The new context gets only its
            // owner handle set, so its exclusive handle, flags and item data keep whatever
            // LootContext's constructor gives them.
            Log.Assert(LogGroups.Gameplay, !GetHasEntity(entHandle));
            LootContext lootContext = new LootContext();
            lootContext.SetOwnerEntityHandle(entHandle);
            lootContextList.Add(lootContext);
        }

        public void UnregisterEntity(EntityHandle entHandle) {
            foreach (LootContext lootContext in lootContextList) {
                if (lootContext.GetOwnerEntityHandle() == entHandle) {
                    // Breaking right after Remove keeps the foreach from advancing an enumerator
                    // over a list that just changed, which List<T> reports with
                    // InvalidOperationException. An unknown handle leaves the list unchanged.
                    lootContextList.Remove(lootContext);
                    break;
                }
            }
        }

        public interface IReadonly {
            bool GetHasEntity(EntityHandle entHandle);
            EntityHandle GetExclusiveForUnitEntityHandle(EntityHandle entHandle);
            bool TryGetWillNotifyAsDraftOnPickup(EntityHandle entHandle, out bool value);
            bool TryGetIgnorePlayerRecordFilter(EntityHandle entHandle, out bool value);
            bool TryGetWasPreviouslyEquipped(EntityHandle entHandle, out bool value);
            string GetItemDataId(EntityHandle entHandle, bool expectToFind = false);
            bool TryGetItemEquipmentState(EntityHandle lootHandle, out EquipmentRolls itemEquipmentRolls,
                out StatEntryListState itemEquipmentStatEntries, out EquipmentDynamicStats itemEquipmentDynamicStatEntries,
                out StatusEffectEntryListState itemEquipmentStatusEffectEntries);
            LootContext.IReadonly GetLootContextForOwnerRo(EntityHandle entHandle);
            IEnumerable<EntityHandle> GetLootContexts();
            IEnumerable<EntityHandle> GetLootContextsExclusiveForUnit(EntityHandle exclusiveForUnitHandle);
            IEnumerable<EntityHandle> GetLootContextsExclusiveForAllOrExclusiveForUnit(EntityHandle exclusiveForUnitHandle);
        }

        public bool GetHasEntity(EntityHandle entHandle) {
            foreach (LootContext lootContext in lootContextList) {
                if (lootContext.GetOwnerEntityHandle() == entHandle) {
                    return true;
                }
            }
            return false;
        }

        public void SetExclusiveForUnitEntHandle(EntityHandle entHandle, EntityHandle forUnitEntHandle) {
            // An invalid unit handle is ignored rather than stored, so lifting the restriction has
            // to go through ClearExclusiveForUnitEntityHandle.
            if (forUnitEntHandle.IsInvalid) {
                return;
            }
            if (GetLootContextForOwner(entHandle) is { } lootContext) {
                lootContext.exclusiveForUnitEntHandle = forUnitEntHandle;
            }
        }

        /// <summary>
        /// Returns InvalidEntity both for an unregistered entity and for loot open to every unit,
        /// so the result alone cannot tell the two apart; GetHasEntity can.
        /// </summary>
        public EntityHandle GetExclusiveForUnitEntityHandle(EntityHandle entHandle) {
            if (GetLootContextForOwner(entHandle) is { } lootContext) {
                return lootContext.exclusiveForUnitEntHandle;
            }
            return EntityHandle.InvalidEntity;
        }

        public void ClearExclusiveForUnitEntityHandle(EntityHandle entHandle) {
            if (GetLootContextForOwner(entHandle) is { } lootContext) {
                lootContext.exclusiveForUnitEntHandle = EntityHandle.InvalidEntity;
            }
        }

        public void SetWillNotifyAsDraftOnPickup(EntityHandle entHandle) {
            if (GetLootContextForOwner(entHandle) is { } lootContext) {
                lootContext.willNotifyAsDraftOnPickup = true;
            }
        }

        /// <summary>
        /// The return value separates a missing entity from a stored false, because value is false
        /// in both cases.
        /// </summary>
        public bool TryGetWillNotifyAsDraftOnPickup(EntityHandle entHandle, out bool value) {
            bool result = false;
            value = false;
            if (GetLootContextForOwner(entHandle) is { } lootContext) {
                value = lootContext.willNotifyAsDraftOnPickup;
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Returns false and changes nothing when no context is registered for the entity.
        /// </summary>
        public bool TrySetIgnorePlayerRecordFilter(EntityHandle entHandle, bool value)
        {
            bool result = false;
            if (GetLootContextForOwner(entHandle) is { } lootContext)
            {
                lootContext.ignorePlayerRecordFilter = value;
                result = true;
            }
            return result;
        }

        public bool TryGetIgnorePlayerRecordFilter(EntityHandle entHandle, out bool value)
        {
            bool result = false;
            value = false;
            if (GetLootContextForOwner(entHandle) is { } lootContext)
            {
                value = lootContext.ignorePlayerRecordFilter;
                result = true;
            }
            return result;
        }

        public bool TrySetWasPreviouslyEquipped(EntityHandle entHandle, bool value)
        {
            bool result = false;
            if (GetLootContextForOwner(entHandle) is { } lootContext)
            {
                lootContext.wasPreviouslyEquipped = value;
                result = true;
            }
            return result;
        }

        public bool TryGetWasPreviouslyEquipped(EntityHandle entHandle, out bool value)
        {
            bool result = false;
            value = false;
            if (GetLootContextForOwner(entHandle) is { } lootContext)
            {
                value = lootContext.wasPreviouslyEquipped;
                result = true;
            }
            return result;
        }

        public void SetItemDataId(EntityHandle entHandle, string setItemDataId) {
            if (GetLootContextForOwner(entHandle) is { } lootContext) {
                lootContext.itemDataId = setItemDataId;
            }
        }

        /// <summary>
        /// A missing entity returns string.Empty. The assertion condition fails only when the
        /// caller passed expectToFind as true, and the entity handle is passed as the message.
        /// </summary>
        public string GetItemDataId(EntityHandle entHandle, bool expectToFind = false) {
            if (GetLootContextForOwner(entHandle) is { } lootContext) {
                return lootContext.itemDataId;
            }
            Log.Assert(LogGroups.Engine, !expectToFind, entHandle.ToString());
            return string.Empty;
        }

        /// <summary>
        /// Ties the item data ids stored here to the SharedSOs.ILootable type for the IHasItemData
        /// interface.
        /// </summary>
        public System.Type GetItemDataType()
        {
            return typeof(SharedSOs.ILootable);
        }

        public void SetItemEquipmentState(EntityHandle lootHandle, EquipmentRolls itemEquipmentRolls, StatEntryListState itemStatEntries, EquipmentDynamicStats itemDynamicStats, StatusEffectEntryListState itemStatusEffectEntries)
        {
            // The null-conditional call makes this a no-op for an unregistered entity.
            GetLootContextForOwner(lootHandle)?.SetItemEquipmentState(itemEquipmentRolls, itemStatEntries, itemDynamicStats, itemStatusEffectEntries);
        }

        public void ClearItemEquipmentState(EntityHandle lootHandle) {
            GetLootContextForOwner(lootHandle)?.ClearItemEquipmentState();
        }

        public bool TryGetItemEquipmentState(EntityHandle lootHandle, out EquipmentRolls itemEquipmentRolls,
            out StatEntryListState itemEquipmentStatEntries,
            out EquipmentDynamicStats itemEquipmentDynamicStatEntries,
            out StatusEffectEntryListState itemEquipmentStatusEffectEntries
            ) {
            // The outs are nulled first because the short-circuit below skips the context call
            // when the entity is missing. When the entity is found, the context's own
            // TryGetItemEquipmentState assigns the outs, and its result decides the return value.
            bool result = false;
            itemEquipmentRolls = null;
            itemEquipmentStatEntries = null;
            itemEquipmentDynamicStatEntries = null;
            itemEquipmentStatusEffectEntries = null;
            if (GetLootContextForOwner(lootHandle) is { } context 
                && context.TryGetItemEquipmentState(out itemEquipmentRolls, out itemEquipmentStatEntries, out itemEquipmentDynamicStatEntries, out itemEquipmentStatusEffectEntries)) {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Linear scan, so each lookup costs time proportional to the number of registered
        /// entities. Returns the first owner match, or null.
        /// </summary>
        public LootContext GetLootContextForOwner(EntityHandle entHandle) {
            foreach (LootContext lootContext in lootContextList) {
                if (lootContext.GetOwnerEntityHandle() == entHandle) {
                    return lootContext;
                }
            }
            return null;
        }

        // Allow explicit asking for a readonly version.
        public LootContext.IReadonly GetLootContextForOwnerRo(EntityHandle entHandle) {
            // Returns the same instance as GetLootContextForOwner, typed as the readonly
            // interface, or null when the entity is not registered.
            return GetLootContextForOwner(entHandle);
        }

        /// <summary>
        /// Iteration is deferred: the list is walked when the caller enumerates the result, through
        /// CoreUtilShared.IterateInReverseOrder, not when this method is called.
        /// </summary>
        public IEnumerable<EntityHandle> GetLootContexts() {
            foreach (var lootContext in CoreUtilShared.IterateInReverseOrder<LootContext, LootContext.IReadonly>(lootContextList)) {
                yield return lootContext.GetOwnerEntityHandle();
            }
        }

        public IEnumerable<EntityHandle> GetLootContextsExclusiveForUnit(EntityHandle exclusiveForUnitHandle)
        {
            // Deferred plain foreach over the live list, so registering or unregistering an entity
            // while a caller is still enumerating makes List<T> throw InvalidOperationException.
            // Passing an invalid handle yields the contexts open to every unit.
            foreach (var lootContext in lootContextList)
            {
                if (lootContext.GetExclusiveForUnitEntHandle() == exclusiveForUnitHandle)
                {
                    yield return lootContext.GetOwnerEntityHandle();
                }
            }
        }

        public IEnumerable<EntityHandle> GetLootContextsExclusiveForAllOrExclusiveForUnit(EntityHandle exclusiveForUnitHandle)
        {
            foreach (var lootContext in lootContextList)
            {
                EntityHandle lootExclusiveForUnitHandle = lootContext.GetExclusiveForUnitEntHandle();
                // An invalid exclusive handle means the loot is open to all units. Example: A is
                // unrestricted, B is exclusive to U1 and C is exclusive to U2; querying U1 yields
                // A and B but not C.
                if (lootExclusiveForUnitHandle.IsInvalid || lootExclusiveForUnitHandle == exclusiveForUnitHandle)
                {
                    yield return lootContext.GetOwnerEntityHandle();
                }
            }
        }
    }
}
