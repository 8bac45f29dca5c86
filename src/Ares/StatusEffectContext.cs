/*
 * Keeps the status effect instances held by one owner entity, along with the rules for finding,
 * stacking and removing them. Every lookup is a linear scan of one list, matching on data id,
 * instance handle, source unit or context equipment, and the first match in insertion order wins.
 * AddStatusEffect either stacks onto a match or appends a new instance whose handle comes from a
 * counter the caller owns; the removal methods take off stacks and drop instances left with zero.
 * Per-instance proc counters are reached through lookups by data id plus instance handle, and
 * CopyTo, GetVerifyHash and the nested FlatBuffers struct all cover the same two fields: owner
 * handle and instance list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace LansaLix.Ares
{
    #region ==================== READONLY ====================
    /// <summary>
    /// Holds the owner handle and the ordered instance list; callers that only need to read are
    /// handed the IReadonly view, which leaves out the Add, Remove and proc-count mutators.
    /// </summary>
    public class StatusEffectContext : IVerifyHash, ICopyTo<StatusEffectContext>, StatusEffectContext.IReadonly
    {
        // ====================  IReadonly ====================
        public interface IReadonly
        {
            /// <summary>
            /// Read-only surface implemented below; with the default expectToFind of true, a lookup
            /// that misses raises a gameplay assertion, so pass false where a miss is normal.
            /// </summary>
            EntityHandle GetOwnerHandle();
            bool TryGetStatusEffect(string statusEffectDataId, out StatusEffectState statusEffectState, bool expectToFind = true);
            bool TryGetStatusEffectByInstanceHandle(WorldHandle.Handle<WorldHandle.StatusEffect> instanceHandle, out StatusEffectState statusEffectState, bool expectToFind = true);
            bool TryGetStatusEffectByInstanceHandle(string statusId, WorldHandle.Handle<WorldHandle.StatusEffect> instanceHandle, out StatusEffectState statusEffectState, bool expectToFind = true);
            bool TryGetStatusEffectByContextEquipmentHandle(string statusId, EntityHandle contextEquipmentHandle, out StatusEffectState statusEffectState, bool expectToFind = true);
            int GetNumStacks(string statusEffectDataId);
            int GetNumEffectiveStacks(SharedSOs.StatusEffectData statusEffectData, AbilityDB.IReadonly abilityDbRo);
            IEnumerable<StatusEffectState.IReadOnly> GetStatusEffects();
            int GetMaxCountdownCount(string statusEffectDataId);
        }

        // ====================  Data ====================
        EntityHandle ownerHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Insertion order matters: lookups return the earliest matching entry, and one data id can
        /// appear several times when the effect creates separate instances per add or per unit.
        /// </summary>
        List<StatusEffectState> statusEffectStates = new List<StatusEffectState>();


        public StatusEffectContext()
        {

        }

        /// <summary>
        /// Writes into the destination's own list object through the list CopyTo helper rather than
        /// assigning this list reference to it; returns the destination so calls can be chained.
        /// </summary>
        public StatusEffectContext CopyTo(StatusEffectContext copyTo)
        {
            copyTo.ownerHandle = ownerHandle;
            statusEffectStates.CopyTo(copyTo.statusEffectStates);
            return copyTo;
        }

        /// <summary>
        /// Owner handle is folded in before the list, so reordering these two calls, or reordering
        /// the list, changes the resulting hash.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(ownerHandle);
            hash.AdvanceList(statusEffectStates);

            return hash.hash;
        }

        #endregion ==================== READONLY ====================


        #region ==================== READWRITE ====================
        /// <summary>
        /// The owner handle is also what appears first in every assertion message the lookups below
        /// log.
        /// </summary>
        public void SetOwnerEntityHandle(EntityHandle setOwnerHandle)
        {
            ownerHandle = setOwnerHandle;
        }

        public EntityHandle GetOwnerHandle()
        {
            return ownerHandle;
        }

        /// <summary>
        /// Returns only the first instance with this data id, so when an effect keeps separate
        /// instances, the later ones are not reachable through this method.
        /// </summary>
        public bool TryGetStatusEffect(string statusId, out StatusEffectState statusEffectState, bool expectToFind = true)
        {
            statusEffectState = null;
            foreach (var state in statusEffectStates)
            {
                if (state.StatusDataId == statusId)
                {
                    statusEffectState = state;
                    return true;
                }
            }

            // Reached only on a miss, so the assertion fails exactly when the caller expected a
            // hit.
            Log.Assert(LogGroups.Gameplay, !expectToFind, $"{ownerHandle} {statusId}");
            return false;
        }

        /// <summary>
        /// Uses a success flag and break rather than an early return, so one assertion covers both
        /// outcomes: it passes when found or when a miss was allowed.
        /// </summary>
        public bool TryGetStatusEffectByInstanceHandle(WorldHandle.Handle<WorldHandle.StatusEffect> instanceHandle, out StatusEffectState statusEffectState, bool expectToFind = true)
        {
            bool success = false;
            statusEffectState = null;
            foreach (var state in statusEffectStates)
            {
                if (state.InstanceHandle == instanceHandle)
                {
                    statusEffectState = state;
                    success = true;
                    break;
                }
            }

            Log.Assert(LogGroups.Gameplay, success || !expectToFind, $"{ownerHandle} {instanceHandle}");
            return success;
        }

        /// <summary>
        /// Both data id and instance handle must match; the proc-count methods below rely on this
        /// overload to address one specific instance.
        /// </summary>
        public bool TryGetStatusEffectByInstanceHandle(string statusId, WorldHandle.Handle<WorldHandle.StatusEffect> instanceHandle, out StatusEffectState statusEffectState, bool expectToFind = true)
        {
            statusEffectState = null;
            foreach (var state in statusEffectStates)
            {
                if (state.StatusDataId == statusId && state.InstanceHandle == instanceHandle)
                {
                    statusEffectState = state;
                    return true;
                }
            }

            Log.Assert(LogGroups.Gameplay, !expectToFind, $"{ownerHandle} {statusId}");
            return false;
        }

        /// <summary>
        /// Private helper used by AddStatusEffect for effects created per unit, where each source
        /// unit keeps its own instance of the same data id.
        /// </summary>
        bool TryGetStatusEffectFromSourceEnt(string statusId, EntityHandle sourceEntHandle, out StatusEffectState statusEffectState, bool expectToFind = true)
        {
            statusEffectState = null;
            foreach (var state in statusEffectStates)
            {
                if (state.StatusDataId == statusId && state.SourceUnitEntityHandle == sourceEntHandle)
                {
                    statusEffectState = state;
                    return true;
                }
            }

            Log.Assert(LogGroups.Gameplay, !expectToFind, $"{ownerHandle} {statusId}");
            return false;
        }

        /// <summary>
        /// Matches on the equipment handle that AddStatusEffect stores on each new instance through
        /// SetContextEquipmentHandle.
        /// </summary>
        public bool TryGetStatusEffectByContextEquipmentHandle(string statusId, EntityHandle contextEquipmentHandle, out StatusEffectState statusEffectState, bool expectToFind = true)
        {
            statusEffectState = null;
            foreach (var state in statusEffectStates)
            {
                if (state.StatusDataId == statusId && state.ContextEquipmentHandle == contextEquipmentHandle)
                {
                    statusEffectState = state;
                    return true;
                }
            }

            Log.Assert(LogGroups.Gameplay, !expectToFind, $"{ownerHandle} {statusId}");
            return false;
        }

        /// <summary>
        /// Returns the total stack count of the instance that was created or stacked onto, and
        /// reports through numStacksAdded how many stacks actually landed after capping. A
        /// MaxStacks of zero or less means no cap. handleCounter is owned by the caller and
        /// advances only when a new instance is made.
        /// </summary>
        public int AddStatusEffect(EntityHandle sourceEntHandle, EntityHandle sourceEquipmentHandle, int stackCount, int currentTurnIndex, EntityHandle combatZoneWhereAddedHandle, SharedSOs.StatusEffectData statusEffectData, bool isInActiveCombat, ref int handleCounter, out bool newStackAdded, out int numStacksAdded, out WorldHandle.Handle<WorldHandle.StatusEffect> statusEffectInstanceHandle)
        {
            statusEffectInstanceHandle = WorldHandle.Handle<WorldHandle.StatusEffect>.Invalid;

            // When this flag is set, a new instance is created even if a matching one exists, so
            // the lookup result below is ignored.
            bool forceSeparateInstances = statusEffectData.CreateNewInstanceOnAdd;
            bool shouldCreateSeparateInstancesPerUnit = statusEffectData.CreateNewInstancePerUnit;
            int maxStacks = statusEffectData.MaxStacks;

            // Find existing instance we can stack with
            bool foundStatusEffect = false;
            StatusEffectState foundStatusEffectState = null;
            // Per-unit effects only stack onto an instance from the same source unit; otherwise
            // any instance with this data id qualifies.
            if (shouldCreateSeparateInstancesPerUnit)
            {
                // expectToFind is false because a first application normally finds nothing.
                foundStatusEffect = TryGetStatusEffectFromSourceEnt(statusEffectData.Guid, sourceEntHandle, out foundStatusEffectState, false);
            }
            else
            {
                foundStatusEffect = TryGetStatusEffect(statusEffectData.Guid, out foundStatusEffectState, false);
            }

            int newStacksValue = stackCount;
            newStackAdded = false;
            numStacksAdded = 0;

            // Taken when a new instance is needed, either because one is forced or because nothing
            // matched.
            if (forceSeparateInstances || !foundStatusEffect)
            {
                // don't allow new status effect to exceed it's max stack count
                if (maxStacks > 0)
                {
                    // Example: MaxStacks 3 with a request of 5 creates an instance with 3 stacks
                    // and reports 3 added.
                    int allowedStacksForNewInstance = Math.Min(maxStacks, stackCount);
                    stackCount = allowedStacksForNewInstance;
                    newStacksValue = stackCount; // this is being reset here, but don't forget that it's getting set again after the if statement because we may have stacked onto an existing instance rather than created a new one
                }

                // did not find status effect, so add a new one
                statusEffectInstanceHandle = new WorldHandle.Handle<WorldHandle.StatusEffect>(handleCounter);
                // The new instance took the counter's current value, so the next creation gets a
                // distinct handle.
                handleCounter++;
                // Countdown, channeling and instant-application settings are copied from the data
                // asset at creation time, and the team is always set to Friendly here.
                StatusEffectState statusEffectState = new StatusEffectState(statusEffectData.Guid, stackCount, currentTurnIndex, combatZoneWhereAddedHandle, statusEffectInstanceHandle, sourceEntHandle, statusEffectData.IsChanneled, statusEffectData.IsEffectCountdown, statusEffectData.EffectCountdownCount, statusEffectData.EffectCountdownUsesTargeting, statusEffectData.EffectCountdownIgnoresBalanceScaling, statusEffectData.AllowInstantApplicationDuringAbilities, isInActiveCombat, Team.Friendly);
                // Set after construction; this is the value
                // TryGetStatusEffectByContextEquipmentHandle compares against.
                statusEffectState.SetContextEquipmentHandle(sourceEquipmentHandle);
                statusEffectStates.Add(statusEffectState);

                // Set only on the new-instance path; stacking onto an existing instance leaves it
                // false even when stacks were added.
                newStackAdded = true;
                numStacksAdded = stackCount;
            }
            else
            {
                // don't allow new stacks to exceed it's max stack count
                if (maxStacks > 0)
                {
                    // Caps by the room left on the existing instance. Example: 2 of 3 stacks held
                    // and 5 requested gives min(5, 1) = 1 added, and the method returns 3.
                    stackCount = Math.Min(stackCount, (maxStacks - foundStatusEffectState.Stacks));
                }

                // found existing status, so stack up
                foundStatusEffectState.AddStacks(stackCount);
                // The caller gets the existing instance's handle, so later removals or proc counts
                // target the instance that was stacked onto.
                statusEffectInstanceHandle = foundStatusEffectState.InstanceHandle;
                // Read after AddStacks, so this is the instance's new total, not the amount added.
                newStacksValue = foundStatusEffectState.Stacks;

                // stacking cannot exceed it's max stack count, so we track how many stacks were actually added as it may be less than the number attempted/requested
                numStacksAdded = stackCount;
            }

            // Both branches set newStacksValue: the new branch to the capped request, the stacking
            // branch to the updated total.
            return newStacksValue;
        }

        /// <param name="requiredSource">If supplied, this will only remove the status effect if it was applied by the source ent</param>
        public RemovedStatusEffectInfo RemoveStatusEffect(int stacksToRemove, WorldHandle.Handle<WorldHandle.StatusEffect> instanceHandle, EntityHandle? requiredSource = null)
        {
            // Returned with default fields when no instance matches or the source filter rejects
            // it; callers can tell a full removal by statusEffectState being set.
            RemovedStatusEffectInfo removalInfo = new RemovedStatusEffectInfo();

            for (int i = 0; i < statusEffectStates.Count; i++)
            {
                var s = statusEffectStates[i];

                if (s.InstanceHandle != instanceHandle)
                {
                    continue;
                }

                // A null or InvalidEntity filter disables the source check; any other value must
                // equal the instance's source unit.
                if (requiredSource.HasValue && (requiredSource != EntityHandle.InvalidEntity) && (requiredSource != s.SourceUnitEntityHandle))
                {
                    continue;
                }

                // The stack count is taken before and after RemoveStacks, so stacksRemoved reports
                // the real difference rather than echoing stacksToRemove.
                int statusEffectStacks = s.Stacks;
                s.RemoveStacks(stacksToRemove);
                removalInfo.stacksRemoved = statusEffectStacks - s.Stacks;
                removalInfo.newStacksValue = s.Stacks;
                removalInfo.sourceEntityHandle = s.SourceUnitEntityHandle;

                // The instance leaves the list only when it reaches zero stacks, and only then is
                // it attached to the result.
                if (s.Stacks == 0)
                {
                    removalInfo.statusEffectState = s;
                    statusEffectStates.RemoveAt(i);
                }
                // At most one instance is touched, since instance handles come from the
                // incrementing counter.
                break;
            }

            return removalInfo;
        }

        /// <param name="optionalSourceFilter">If supplied, this will only remove the status effect if it was applied by the source ent</param>
        public List<RemovedStatusEffectInfo> RemoveAllStatusEffectInstances(string statusId, EntityHandle? optionalSourceFilter = null)
        {
            // Produces one entry per removed instance, carrying the stacks it held before
            // clearing; the list is empty when nothing matched.
            List < RemovedStatusEffectInfo > removedStatusEffects = new List<RemovedStatusEffectInfo>();

            // Walks backwards so RemoveAt does not shift an unvisited element into the current
            // index and skip it.
            for (int i = statusEffectStates.Count - 1; i >= 0; i--)
            {
                var s = statusEffectStates[i];

                if (s.StatusDataId != statusId)
                    continue;

                // Same filter rule as RemoveStatusEffect: a null or InvalidEntity filter removes
                // instances from every source.
                if (optionalSourceFilter.HasValue && (optionalSourceFilter != EntityHandle.InvalidEntity) && (optionalSourceFilter != s.SourceUnitEntityHandle))
                    continue;

                int numStacksRemoved = s.Stacks;
                // Stacks are read first because RemoveAllStacks clears them, and the result needs
                // the pre-removal count.
                s.RemoveAllStacks();

                removedStatusEffects.Add(new RemovedStatusEffectInfo(s, s.SourceUnitEntityHandle, numStacksRemoved, 0));
                statusEffectStates.RemoveAt(i);
            }

            return removedStatusEffects;
        }

        
        /// <summary>
        /// Removes every channeled instance from the given source unit, whatever its data id;
        /// non-channeled instances from that unit stay.
        /// </summary>
        public List<RemovedStatusEffectInfo> RemoveAllChanneledStatusEffectInstancesFromSourceUnit(EntityHandle sourceUnitEntityHandle)
        {
            List<RemovedStatusEffectInfo> removedStatusEffects = new List<RemovedStatusEffectInfo>();

            // Iterates backwards for the same reason as RemoveAllStatusEffectInstances, since
            // matches are removed during the loop.
            for (int i = statusEffectStates.Count - 1; i >= 0; i--)
            {
                var s = statusEffectStates[i];

                if (!s.IsChanneled || (s.SourceUnitEntityHandle != sourceUnitEntityHandle))
                {
                    continue;
                }

                int numStacksRemoved = s.Stacks;
                s.RemoveAllStacks();

                removedStatusEffects.Add(new RemovedStatusEffectInfo(s, s.SourceUnitEntityHandle, numStacksRemoved, 0));
                statusEffectStates.RemoveAt(i);
            }

            return removedStatusEffects;
        }

        /// <summary>
        /// Counts only the first instance with this id and returns 0 without an assertion when none
        /// exists.
        /// </summary>
        public int GetNumStacks(string statusEffectDataId)
        {
            if (!TryGetStatusEffect(statusEffectDataId, out StatusEffectState state, false))
            {
                return 0;
            }

            return state.Stacks;
        }


        /// <summary>
        /// Uses the first instance with the asset's Guid and returns 0 if absent; the effective
        /// value is computed by the state from the ability database and the asset.
        /// </summary>
        public int GetNumEffectiveStacks(SharedSOs.StatusEffectData statusEffectData, AbilityDB.IReadonly abilityDbRo)
        {
            if (!TryGetStatusEffect(statusEffectData.Guid, out StatusEffectState state, false))
                return 0;

            return state.GetEffectiveStacks(abilityDbRo, statusEffectData);
        }


        /// <summary>
        /// Returns 0 when absent; otherwise the countdown maximum stored on the first matching
        /// instance.
        /// </summary>
        public int GetMaxCountdownCount(string statusEffectDataId)
        {
            if (!TryGetStatusEffect(statusEffectDataId, out StatusEffectState state, false))
                return 0;

            return state.EffectMaxCountdownCount;
        }

        /// <summary>
        /// Fills the caller's list through the CopyTo helper, leaving the internal list unexposed.
        /// </summary>
        public void GetStatusEffectsCopy(ref List<StatusEffectState> list)
        {
            statusEffectStates.CopyTo(list);
        }

        /// <summary>
        /// Applies the pending proc counts on every instance in one pass.
        /// </summary>
        public void ApplyPendingProcEffectCount()
        {
            foreach (var state in statusEffectStates)
            {
                state.ApplyPendingProcEffectCount();
            }
        }

        /// <summary>
        /// Silently does nothing when no instance matches both id and handle, for example after the
        /// instance was removed.
        /// </summary>
        public void IncrementProcEffectCount(string statusEffectDataId, WorldHandle.Handle<WorldHandle.StatusEffect> instanceHandle, int procEffectIndex)
        {
            if (TryGetStatusEffectByInstanceHandle(statusEffectDataId, instanceHandle, out StatusEffectState state, false))
            {
                state.IncrementProcEffectCount(procEffectIndex);
            }
        }

        /// <summary>
        /// Same lookup and same silent miss as IncrementProcEffectCount, but feeds the pending
        /// count that ApplyPendingProcEffectCount later applies.
        /// </summary>
        public void IncrementPendingProcEffectCount(string statusEffectDataId, WorldHandle.Handle<WorldHandle.StatusEffect> instanceHandle, int procEffectIndex)
        {
            if (TryGetStatusEffectByInstanceHandle(statusEffectDataId, instanceHandle, out StatusEffectState state, false))
            {
                state.IncrementPendingProcEffectCount(procEffectIndex);
            }
        }

        /// <summary>
        /// Looks up this context's own instance by the view's data id and handle instead of reading
        /// the passed view, and returns 0 if that instance is no longer present.
        /// </summary>
        public int GetProcEffectCountForTurn(StatusEffectState.IReadOnly statusEffectState, int procEffectIndex)
        {
            if (TryGetStatusEffectByInstanceHandle(statusEffectState.StatusDataId, statusEffectState.InstanceHandle, out var state, false))
            {
                return state.GetProcEffectCountForTurn(procEffectIndex);
            }

            return 0;
        }

        /// <summary>
        /// Resets the per-turn proc counters on every instance; the per-encounter counters are
        /// cleared separately.
        /// </summary>
        public void ClearProcEffectCountsForTurn()
        {
            foreach (var state in statusEffectStates)
            {
                state.ClearProcEffectCountsForTurn();
            }
        }

        /// <summary>
        /// Same lookup rule as GetProcEffectCountForTurn, with 0 when the instance is gone.
        /// </summary>
        public int GetProcEffectCountForEncounter(StatusEffectState.IReadOnly statusEffectState, int procEffectIndex)
        {
            if (TryGetStatusEffectByInstanceHandle(statusEffectState.StatusDataId, statusEffectState.InstanceHandle, out var state, false))
            {
                return state.GetProcEffectCountForEncounter(procEffectIndex);
            }
            return 0;
        }

        /// <summary>
        /// Resets the per-encounter counters on every instance.
        /// </summary>
        public void ClearProcEffectCountsForEncounter()
        {
            foreach (var state in statusEffectStates)
            {
                state.ClearProcEffectCountsForEncounter();
            }
        }

        /// <summary>
        /// Enumerates the live list lazily, so adding or removing instances while a caller is still
        /// iterating makes the List enumerator throw InvalidOperationException.
        /// </summary>
        public IEnumerable<StatusEffectState.IReadOnly> GetStatusEffects()
        {
            // DO NOT CHANGE this to a return without yield
            // We don't want to make a copy, we want this to be readonly go through the list so we don't need a copy
            // This method is optimized for GC
            foreach (var effect in statusEffectStates)
            {
                yield return effect;
            }
        }

        #endregion ==================== READWRITE ====================





        #region ==================== FLATBUFFERS ====================

        /// <summary>
        /// Zero-copy view over a serialized table; field slot 4 is the owner handle and slot 6 the
        /// instance vector, matching field indices 0 and 1 used by the Add methods.
        /// </summary>
        public struct FbStatusEffectContext : FlatBuffers.IFlatbufferObject
        {
            private FlatBuffers.Table __p;
            public FlatBuffers.ByteBuffer ByteBuffer
            {
                get
                {
                    return __p.bb;
                }
            }

            /// <summary>
            /// Refers to the FlatBuffers library's constant method, so a runtime that does not
            /// match the generated code fails to compile.
            /// </summary>
            public static void ValidateVersion()
            {
                FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0();
            }

            public static FbStatusEffectContext GetRootAsFbStatusEffectContext(FlatBuffers.ByteBuffer _bb)
            {
                return GetRootAsFbStatusEffectContext(_bb, new FbStatusEffectContext());
            }

            public static FbStatusEffectContext GetRootAsFbStatusEffectContext(FlatBuffers.ByteBuffer _bb, FbStatusEffectContext obj)
            {
                // The buffer begins with an int offset to the root table, relative to the current
                // position.
                return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
            }

            public void __init(int _i, FlatBuffers.ByteBuffer _bb)
            {
                __p = new FlatBuffers.Table(_i, _bb);
            }

            public FbStatusEffectContext __assign(int _i, FlatBuffers.ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            public EntityHandle.FbEntityHandle? OwnerHandle
            {
                get
                {
                    // An offset of 0 means the field was not written and yields null; the handle
                    // is a struct stored inline, so no indirection is followed.
                    int o = __p.__offset(4);
                    return o != 0 ? (EntityHandle.FbEntityHandle ? ) (new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null;
                }
            }

            public StatusEffectState.FbStatusEffectState? StatusEffectStates(int j)
            {
                int o = __p.__offset(6);
                // Each vector element is a 4-byte offset followed through __indirect; keep j below
                // StatusEffectStatesLength.
                return o != 0 ? (StatusEffectState.FbStatusEffectState ? ) (new StatusEffectState.FbStatusEffectState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null;
            }
            public int StatusEffectStatesLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }

            public static FlatBuffers.Offset<FbStatusEffectContext> CreateFbStatusEffectContext(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context,
                EntityHandle ownerHandle = default,
                FlatBuffers.VectorOffset statusEffectStatesOffset = default)
            {
                // Declares two fields; the state vector must already be built because nested
                // objects cannot be created while the table is open, whereas the inline owner
                // struct is written here.
                builder.StartTable(2);
                FbStatusEffectContext.AddStatusEffectStates(builder, statusEffectStatesOffset);
                FbStatusEffectContext.AddOwnerHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, ownerHandle, context));
                return FbStatusEffectContext.EndFbStatusEffectContext(builder);
            }

            public static void StartFbStatusEffectContext(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddOwnerHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> ownerHandleOffset) { builder.AddStruct(0, ownerHandleOffset.Value, 0); }
            public static void AddStatusEffectStates(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset statusEffectStatesOffset) { builder.AddOffset(1, statusEffectStatesOffset.Value, 0); }
            /// <summary>
            /// Offsets are added from the end because the builder writes back to front, which
            /// leaves the elements in original order.
            /// </summary>
            public static FlatBuffers.VectorOffset CreateStatusEffectStatesVector(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<StatusEffectState.FbStatusEffectState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            /// <summary>
            /// Adds the whole offset array in one call instead of looping element by element.
            /// </summary>
            public static FlatBuffers.VectorOffset CreateStatusEffectStatesVectorBlock(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<StatusEffectState.FbStatusEffectState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartStatusEffectStatesVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static FlatBuffers.Offset<FbStatusEffectContext> EndFbStatusEffectContext(FlatBuffers.FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<FbStatusEffectContext>(o);
            }

            public StatusEffectContext UnPack()
            {
                var _o = new StatusEffectContext();
                return this.UnPackTo(_o);
            }

            public StatusEffectContext UnPackTo(StatusEffectContext _o)
            {
                // A missing owner field unpacks to a default EntityHandle, not InvalidEntity.
                _o.ownerHandle = OwnerHandle.HasValue ? OwnerHandle.Value.UnPack() : new EntityHandle();
                // Replaces the target's list instead of clearing it, so any earlier list reference
                // held elsewhere is left untouched.
                _o.statusEffectStates = new List<StatusEffectState>();
                for (var _j = 0; _j < this.StatusEffectStatesLength; ++_j)
                { _o.statusEffectStates.Add(this.StatusEffectStates(_j).HasValue ? this.StatusEffectStates(_j).Value.UnPack() : null); }

                return _o;
            }

            // ========================================  PACK  ========================================

            public static FlatBuffers.Offset<FbStatusEffectContext> Pack(FlatBuffers.FlatBufferBuilder builder, StatusEffectContext _o, IFlatBufferContext context)
            {
                // A null context packs as the default offset.
                if (_o == null) return default(FlatBuffers.Offset<FbStatusEffectContext>);

                var _statusEffectStates = default(FlatBuffers.VectorOffset);
                if (_o.statusEffectStates != null)
                {
                    // Each state is packed before the vector and the vector before the table, as
                    // the builder requires.
                    var __statusEffectStates = new FlatBuffers.Offset<StatusEffectState.FbStatusEffectState>[_o.statusEffectStates.Count];
                    for (var _j = 0; _j < __statusEffectStates.Length; ++_j)
                    {
                        __statusEffectStates[_j] = StatusEffectState.FbStatusEffectState.Pack(builder, _o.statusEffectStates[_j], context);
                    }

                    _statusEffectStates = CreateStatusEffectStatesVector(builder, context, __statusEffectStates);
                }
                // The owner handle is passed as a value and packed inline inside
                // CreateFbStatusEffectContext.
                return CreateFbStatusEffectContext(builder, context,
                    _o.ownerHandle,
                    _statusEffectStates);
            }
        }
        #endregion ==================== FLATBUFFERS ====================
    }
}
