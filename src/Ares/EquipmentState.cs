/*
 * Holds one equipment item's mutable state on top of BaseItemState: item level, rolls, a
 * previously-equipped flag, stat entries, dynamic stats and status-effect entries. Setup fills
 * these by copying from the caller's objects, then adds one stat entry for each vestige set of the
 * equipment data. CopyToInternal and GetVerifyHashInternal both cover the same six fields in the
 * same order, so a new field needs adding to both. Add/RemoveEquipmentDynamicStat edit the dynamic
 * stat list in place, matching entries by guid. The nested FbEquipmentState mirrors these fields
 * and the inherited handle and data id in an 8-field FlatBuffers table, with Pack and UnPackTo
 * converting between the two.
 */
using System;
using FlatBuffers;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public class EquipmentState : BaseItemState<EquipmentState>, EquipmentState.IReadonly, BaseItemState<EquipmentState>.IReadonly
    {
        /// <summary>
        /// At -1, below MinItemLevel, so Setup's clamp never stores it.
        /// </summary>
        public const int UnsetItemLevel = -1;
        /// <summary>
        /// Lowest level Setup stores; the itemLevel field also starts here.
        /// </summary>
        public const int MinItemLevel = 1;

        private bool wasPreviouslyEquipped;

        /// <summary>
        /// Copies each child into copyTo's own existing object rather than handing over references,
        /// so copyTo's children must not be null.
        /// </summary>
        public override EquipmentState CopyToInternal(EquipmentState copyTo)
        {
            copyTo.itemLevel = itemLevel;
            rolls.CopyTo(copyTo.rolls);
            copyTo.wasPreviouslyEquipped = wasPreviouslyEquipped;
            statEntries.CopyTo(copyTo.statEntries);
            dynamicStats.CopyTo(copyTo.dynamicStats);
            statusEffectEntries.CopyTo(copyTo.statusEffectEntries);
            return copyTo;
        }

        /// <summary>
        /// Folds the flag in as 1 or 0 and returns the same hash object so calls can chain.
        /// </summary>
        public override VerifyHash GetVerifyHashInternal(VerifyHash hash)
        {
            hash.Advance(itemLevel);
            hash.Advance<EquipmentRolls>(rolls);
            hash.Advance(wasPreviouslyEquipped ? 1 : 0);
            hash.Advance<StatEntryListState>(statEntries);
            hash.Advance<EquipmentDynamicStats>(dynamicStats);
            hash.Advance<StatusEffectEntryListState>(statusEffectEntries);
            return hash;
        }

        /// <summary>
        /// Every set* argument is copied in, so the caller keeps its objects and any later edits to
        /// them do not reach this state.
        /// </summary>
        public void Setup(EquipmentData equipmentData, int setItemLevel, EquipmentRolls setRolls, bool setWasPreviouslyEquipped, StatEntryListState setStatEntries, EquipmentDynamicStats setDynamicStats, StatusEffectEntryListState setStatusEffectEntries)
        {
            SetupBase(equipmentData.Guid);
            // Whatever the assertion does, the next line clamps: a setItemLevel of 0 is stored as
            // 1, while 5 stays 5.
            Log.Assert(LogGroups.Gameplay, setItemLevel >= MinItemLevel);
            itemLevel = Math.Max(MinItemLevel, setItemLevel);
            setRolls.CopyTo(rolls);
            wasPreviouslyEquipped = setWasPreviouslyEquipped;
            setStatEntries.CopyTo(statEntries);
            setDynamicStats.CopyTo(dynamicStats);
            setStatusEffectEntries.CopyTo(statusEffectEntries);
            // Runs after the copy of setStatEntries, so each vestige set adds an entry, using the
            // set's bonus stat guid with value 1, on top of the copied ones.
            foreach (VestigeSetData vestigeSetData in equipmentData.GetVestigeSetDatas())
            {
                statEntries.Add(vestigeSetData.SetBonusStatGuid, 1, false, false);
            }
        }

        public EquipmentRolls CopyEquipmentRolls(EquipmentRolls copyTo)
        {
            return rolls.CopyTo(copyTo);
        }

        /// <summary>
        /// Scans the list in order and compares guids with string ==, which is ordinal; the first
        /// match gets AddValue and the scan stops, otherwise a new entry with the given value is
        /// appended to the end.
        /// </summary>
        public void AddEquipmentDynamicStat(string statDataGuid, int statValueToAdd)
        {
            bool found = false;
            foreach (EquipmentDynamicStat dynamicStat in dynamicStats.dynamicStats)
            {
                if (dynamicStat.StatDataGuid == statDataGuid)
                {
                    dynamicStat.AddValue(statValueToAdd);
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                dynamicStats.dynamicStats.Add(new EquipmentDynamicStat(statDataGuid, statValueToAdd));
            }
        }

        /// <summary>
        /// Only the first entry with a matching guid is touched, and no match does nothing. The
        /// entry is kept if RemoveValue reports a value remaining; otherwise it is removed at i and
        /// the method returns at once, so the loop never uses a shifted index.
        /// </summary>
        public void RemoveEquipmentDynamicStat(string statDataGuid, int statValueToRemove)
        {
            for (int i = 0; i < dynamicStats.dynamicStats.Count; i++)
            {
                if (dynamicStats.dynamicStats[i].StatDataGuid == statDataGuid)
                {
                    bool hasRemainingValue;
                    dynamicStats.dynamicStats[i].RemoveValue(statValueToRemove, out hasRemainingValue);
                    if (hasRemainingValue)
                    {
                        break;
                    }
                    dynamicStats.dynamicStats.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Like CopyEquipmentRolls, writes into the caller's object so the internal instance is not
        /// handed out for editing.
        /// </summary>
        public EquipmentDynamicStats CopyEquipmentDynamicStats(EquipmentDynamicStats copyTo)
        {
            return dynamicStats.CopyTo(copyTo);
        }

        public string GetEquipmentDataId()
        {
            return GetItemDataId();
        }

        public int GetItemLevel()
        {
            return itemLevel;
        }

        public StatEntryListState.IReadonly GetStatEntryListState()
        {
            return statEntries;
        }

        /// <summary>
        /// The Get* accessors return the live child objects typed only as read-only interfaces, not
        /// copies.
        /// </summary>
        public EquipmentDynamicStats.IReadonly GetEquipmentDynamicStats()
        {
            return dynamicStats;
        }

        public StatusEffectEntryListState.IReadonly GetStatusEffectEntryListState()
        {
            return statusEffectEntries;
        }

        public EquipmentRolls.IReadonly GetEquipmentRolls()
        {
            return rolls;
        }

        public bool GetWasPreviouslyEquipped()
        {
            return wasPreviouslyEquipped;
        }

        public void SetWasPreviouslyEquipped(bool value)
        {
            wasPreviouslyEquipped = value;
        }

        /// <summary>
        /// These initializers give a new state non-null children, which Setup and CopyToInternal
        /// write into; UnPackTo can later replace them with null.
        /// </summary>
        private int itemLevel = MinItemLevel;
        private EquipmentRolls rolls = new EquipmentRolls();
        private StatEntryListState statEntries = new StatEntryListState();
        private EquipmentDynamicStats dynamicStats = new EquipmentDynamicStats();
        private StatusEffectEntryListState statusEffectEntries = new StatusEffectEntryListState();

        public EquipmentState()
        {
        }

        /// <summary>
        /// A view over a table in a ByteBuffer; each property reads from the buffer on every access
        /// instead of caching.
        /// </summary>
        public struct FbEquipmentState : IFlatbufferObject
        {
            private Table __p;

            public ByteBuffer ByteBuffer
            {
                get { return __p.bb; }
            }

            public static void ValidateVersion()
            {
                FlatBufferConstants.FLATBUFFERS_1_12_0();
            }

            public static FbEquipmentState GetRootAsFbEquipmentState(ByteBuffer _bb)
            {
                return GetRootAsFbEquipmentState(_bb, default(FbEquipmentState));
            }

            public static FbEquipmentState GetRootAsFbEquipmentState(ByteBuffer _bb, FbEquipmentState obj)
            {
                // Same root lookup as the dynamic stats struct: relative int at Position plus
                // Position.
                return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
            }

            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }

            public FbEquipmentState __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            public EntityHandle.FbEntityHandle? EntityHandle
            {
                get
                {
                    // Vtable slots run 4, 6, …, 18 for field indices 0 to 7 (slot = 4 + 2 ×
                    // index); for example, AddDynamicStats writes index 6, which is read at slot
                    // 16.
                    int o = __p.__offset(4);
                    if (o == 0)
                    {
                        return null;
                    }
                    EntityHandle.FbEntityHandle handle = default(EntityHandle.FbEntityHandle);
                    // The entity handle is a struct stored inline in the table, so its position is
                    // the field offset plus the table position with no __indirect, unlike the
                    // child tables below.
                    return handle.__assign(o + __p.bb_pos, __p.bb);
                }
            }

            public string ItemDataId
            {
                get
                {
                    int o = __p.__offset(6);
                    if (o == 0)
                    {
                        return null;
                    }
                    return __p.__string(o + __p.bb_pos);
                }
            }

            public ArraySegment<byte>? GetItemDataIdBytes()
            {
                return __p.__vector_as_arraysegment(6);
            }

            public byte[] GetItemDataIdArray()
            {
                return __p.__vector_as_array<byte>(6);
            }

            public int ItemLevel
            {
                get
                {
                    // A missing level reads as 0, and because the builder skips values equal to
                    // the default 0, a level of 0 is never written; UnPackTo stores it as is,
                    // below MinItemLevel, without Setup's clamp.
                    int o = __p.__offset(8);
                    if (o == 0)
                    {
                        return 0;
                    }
                    return __p.bb.GetInt(o + __p.bb_pos);
                }
            }

            public EquipmentRolls.FbEquipmentRolls? Rolls
            {
                get
                {
                    int o = __p.__offset(10);
                    if (o == 0)
                    {
                        return null;
                    }
                    EquipmentRolls.FbEquipmentRolls value = default(EquipmentRolls.FbEquipmentRolls);
                    return value.__assign(__p.__indirect(o + __p.bb_pos), __p.bb);
                }
            }

            public bool WasPreviouslyEquipped
            {
                get
                {
                    int o = __p.__offset(12);
                    if (o == 0)
                    {
                        return false;
                    }
                    // Stored as one byte; any nonzero value reads as true.
                    return __p.bb.Get(o + __p.bb_pos) != 0;
                }
            }

            public StatEntryListState.FbStatEntryListState? StatEntries
            {
                get
                {
                    int o = __p.__offset(14);
                    if (o == 0)
                    {
                        return null;
                    }
                    StatEntryListState.FbStatEntryListState value = default(StatEntryListState.FbStatEntryListState);
                    return value.__assign(__p.__indirect(o + __p.bb_pos), __p.bb);
                }
            }

            public EquipmentDynamicStats.FbEquipmentDynamicStats? DynamicStats
            {
                get
                {
                    int o = __p.__offset(16);
                    if (o == 0)
                    {
                        return null;
                    }
                    EquipmentDynamicStats.FbEquipmentDynamicStats value = default(EquipmentDynamicStats.FbEquipmentDynamicStats);
                    return value.__assign(__p.__indirect(o + __p.bb_pos), __p.bb);
                }
            }

            public StatusEffectEntryListState.FbStatusEffectEntryListState? StatusEffectEntries
            {
                get
                {
                    int o = __p.__offset(18);
                    if (o == 0)
                    {
                        return null;
                    }
                    StatusEffectEntryListState.FbStatusEffectEntryListState value = default(StatusEffectEntryListState.FbStatusEffectEntryListState);
                    return value.__assign(__p.__indirect(o + __p.bb_pos), __p.bb);
                }
            }

            /// <summary>
            /// The add order does not change field indices, which are fixed by each Add method.
            /// Unlike the other fields, entityHandle comes in as a value and is packed inline while
            /// the table is open, because a struct has to be written inside its table; every other
            /// offset must already exist.
            /// </summary>
            public static Offset<FbEquipmentState> CreateFbEquipmentState(FlatBufferBuilder builder, IFlatBufferContext context, EntityHandle entityHandle = default, StringOffset itemDataIdOffset = default, int itemLevel = 0, Offset<EquipmentRolls.FbEquipmentRolls> rollsOffset = default, bool wasPreviouslyEquipped = false, Offset<StatEntryListState.FbStatEntryListState> statEntriesOffset = default, Offset<EquipmentDynamicStats.FbEquipmentDynamicStats> dynamicStatsOffset = default, Offset<StatusEffectEntryListState.FbStatusEffectEntryListState> statusEffectEntriesOffset = default)
            {
                builder.StartTable(8);
                AddStatusEffectEntries(builder, statusEffectEntriesOffset);
                AddDynamicStats(builder, dynamicStatsOffset);
                AddStatEntries(builder, statEntriesOffset);
                AddRolls(builder, rollsOffset);
                AddItemLevel(builder, itemLevel);
                AddItemDataId(builder, itemDataIdOffset);
                AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
                AddWasPreviouslyEquipped(builder, wasPreviouslyEquipped);
                return EndFbEquipmentState(builder);
            }

            public static void StartFbEquipmentState(FlatBufferBuilder builder)
            {
                builder.StartTable(8);
            }

            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset)
            {
                builder.AddStruct(0, entityHandleOffset.Value, 0);
            }

            public static void AddItemDataId(FlatBufferBuilder builder, StringOffset itemDataIdOffset)
            {
                builder.AddOffset(1, itemDataIdOffset.Value, 0);
            }

            public static void AddItemLevel(FlatBufferBuilder builder, int itemLevel)
            {
                builder.AddInt(2, itemLevel, 0);
            }

            public static void AddRolls(FlatBufferBuilder builder, Offset<EquipmentRolls.FbEquipmentRolls> rollsOffset)
            {
                builder.AddOffset(3, rollsOffset.Value, 0);
            }

            public static void AddWasPreviouslyEquipped(FlatBufferBuilder builder, bool wasPreviouslyEquipped)
            {
                builder.AddBool(4, wasPreviouslyEquipped, false);
            }

            public static void AddStatEntries(FlatBufferBuilder builder, Offset<StatEntryListState.FbStatEntryListState> statEntriesOffset)
            {
                builder.AddOffset(5, statEntriesOffset.Value, 0);
            }

            public static void AddDynamicStats(FlatBufferBuilder builder, Offset<EquipmentDynamicStats.FbEquipmentDynamicStats> dynamicStatsOffset)
            {
                builder.AddOffset(6, dynamicStatsOffset.Value, 0);
            }

            public static void AddStatusEffectEntries(FlatBufferBuilder builder, Offset<StatusEffectEntryListState.FbStatusEffectEntryListState> statusEffectEntriesOffset)
            {
                builder.AddOffset(7, statusEffectEntriesOffset.Value, 0);
            }

            public static Offset<FbEquipmentState> EndFbEquipmentState(FlatBufferBuilder builder)
            {
                return new Offset<FbEquipmentState>(builder.EndTable());
            }

            public EquipmentState UnPack()
            {
                return UnPackTo(new EquipmentState());
            }

            /// <summary>
            /// Overwrites every field, including the inherited entityHandle and itemDataId. A
            /// missing child table becomes null, replacing the non-null default, and a missing
            /// handle becomes default(EntityHandle).
            /// </summary>
            public EquipmentState UnPackTo(EquipmentState _o)
            {
                _o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : default(EntityHandle);
                _o.itemDataId = ItemDataId;
                _o.itemLevel = ItemLevel;
                _o.rolls = Rolls.HasValue ? Rolls.Value.UnPack() : null;
                _o.wasPreviouslyEquipped = WasPreviouslyEquipped;
                _o.statEntries = StatEntries.HasValue ? StatEntries.Value.UnPack() : null;
                _o.dynamicStats = DynamicStats.HasValue ? DynamicStats.Value.UnPack() : null;
                _o.statusEffectEntries = StatusEffectEntries.HasValue ? StatusEffectEntries.Value.UnPack() : null;
                return _o;
            }

            /// <summary>
            /// Builds the string and every child table before CreateFbEquipmentState opens the
            /// table, because the builder cannot nest objects. A null string or child gives a zero
            /// offset, the field is left unwritten, and it reads back as null.
            /// </summary>
            public static Offset<FbEquipmentState> Pack(FlatBufferBuilder builder, EquipmentState _o, IFlatBufferContext context)
            {
                if (_o == null)
                {
                    return default(Offset<FbEquipmentState>);
                }
                StringOffset itemDataIdOffset = _o.itemDataId != null
                    ? builder.CreateString(_o.itemDataId)
                    : default(StringOffset);
                Offset<EquipmentRolls.FbEquipmentRolls> rollsOffset = _o.rolls != null
                    ? EquipmentRolls.FbEquipmentRolls.Pack(builder, _o.rolls, context)
                    : default(Offset<EquipmentRolls.FbEquipmentRolls>);
                Offset<StatEntryListState.FbStatEntryListState> statEntriesOffset = _o.statEntries != null
                    ? StatEntryListState.FbStatEntryListState.Pack(builder, _o.statEntries, context)
                    : default(Offset<StatEntryListState.FbStatEntryListState>);
                Offset<EquipmentDynamicStats.FbEquipmentDynamicStats> dynamicStatsOffset = _o.dynamicStats != null
                    ? EquipmentDynamicStats.FbEquipmentDynamicStats.Pack(builder, _o.dynamicStats, context)
                    : default(Offset<EquipmentDynamicStats.FbEquipmentDynamicStats>);
                Offset<StatusEffectEntryListState.FbStatusEffectEntryListState> statusEffectEntriesOffset = _o.statusEffectEntries != null
                    ? StatusEffectEntryListState.FbStatusEffectEntryListState.Pack(builder, _o.statusEffectEntries, context)
                    : default(Offset<StatusEffectEntryListState.FbStatusEffectEntryListState>);
                return CreateFbEquipmentState(builder, context, _o.entityHandle, itemDataIdOffset, _o.itemLevel, rollsOffset, _o.wasPreviouslyEquipped, statEntriesOffset, dynamicStatsOffset, statusEffectEntriesOffset);
            }
        }

        /// <summary>
        /// Read-only surface of the state; the two Copy methods give callers their own editable
        /// snapshot of the rolls or dynamic stats.
        /// </summary>
        public interface IReadonly : BaseItemState<EquipmentState>.IReadonly
        {
            string GetEquipmentDataId();
            StatEntryListState.IReadonly GetStatEntryListState();
            StatusEffectEntryListState.IReadonly GetStatusEffectEntryListState();
            EquipmentRolls CopyEquipmentRolls(EquipmentRolls copyTo);
            EquipmentRolls.IReadonly GetEquipmentRolls();
            EquipmentDynamicStats CopyEquipmentDynamicStats(EquipmentDynamicStats copyTo);
            EquipmentDynamicStats.IReadonly GetEquipmentDynamicStats();
            int GetItemLevel();
            bool GetWasPreviouslyEquipped();
        }
    }
}
