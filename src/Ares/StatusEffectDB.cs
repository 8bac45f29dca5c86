/*
 * Keeps one status-effect context per registered entity and forwards each per-entity query or
 * change to that entity's context. Contexts live in a list, which is what gets copied and hashed,
 * and are mirrored in a cache keyed by owner handle that is not copied. CopyTo clears the
 * destination cache, and the cache is built with InitCache, which refills it from the list. A
 * single handle counter is passed by reference into each context's AddStatusEffect, so instance
 * handles come from one sequence shared by all entities. Most accessors look up the context
 * without asserting and fall back to 0, an empty collection, a default value or no action when the
 * entity is not registered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
namespace LansaLix.Ares
{
	public partial class StatusEffectDB : IWorldStateSystem, IWorldStateSystemReadonly, IVerifyHash, StatusEffectDB.IReadonly

	{
		/// <summary>
		/// The authoritative store, in registration order. CopyTo copies it, GetVerifyHash hashes
		/// it and GetEntityHandles yields owners in this order.
		/// </summary>
		private List<StatusEffectContext> statusEffectContexts = new List<StatusEffectContext>();
		/// <summary>
		/// Copied and hashed with the contexts, so a copied state goes on issuing instance handles
		/// from the same point as its source.
		/// </summary>
		private int handleCounter = 0;
		/// <summary>
		/// Marked WsNotCopied, so a copy never shares this lookup; it has to be refilled from that
		/// copy's own list.
		/// </summary>
		[WsNotCopied] private EntityHandleCache<StatusEffectContext> statusEffectContextsCache;

		public StatusEffectDB()
		{
			// InitCache is handed to the cache as its fill routine, which rebuilds lookups from
			// the current list.
			this.statusEffectContextsCache = new EntityHandleCache<StatusEffectContext>(this.InitCache);

		}

		public StatusEffectDB CopyTo(StatusEffectDB copyTo)
		{
			// Clearing first drops the destination's lookups into its old contexts, which the list
			// copy below replaces.
			copyTo.statusEffectContextsCache.Clear();
			copyTo.handleCounter = handleCounter;
			CoreUtilShared.CopyTo<StatusEffectContext>(this.statusEffectContexts, copyTo.statusEffectContexts);
			return copyTo;
		}

        public int GetVerifyHash(VerifyHash hash)
        {
			// The counter is hashed before the list, so two states with equal effects but a
			// different next handle produce different hashes.
			hash.Advance(handleCounter);
			hash.AdvanceList(statusEffectContexts);
            return hash.hash;
        }

		private void InitCache()
		{
			foreach (StatusEffectContext context in statusEffectContexts)
			{
				statusEffectContextsCache.Add(context.GetOwnerHandle(), context);
			}
		}

		#region IWorldStateSystem

		public void RegisterEntity(EntityHandle entHandle)
		{
			// Registering an entity twice would put two contexts for one owner in the list, so it
			// is asserted against.
			Log.Assert(LogGroups.Gameplay, !GetHasEntity(entHandle));
			StatusEffectContext context = new StatusEffectContext();
			context.SetOwnerEntityHandle(entHandle);
			statusEffectContexts.Add(context);
			// The list and the cache are always updated together; a context present in only one
			// would be hashed but not found, or found but not hashed.
			statusEffectContextsCache.Add(context.GetOwnerHandle(), context);
		}

		public void UnregisterEntity(EntityHandle entHandle)
		{
			// Unknown entities are ignored here, and passing false keeps the lookup from
			// asserting.
			StatusEffectContext context = FindStatusEffectContext(entHandle, expectToFind: false);
			if (context != null)
			{
				statusEffectContexts.Remove(context);
				statusEffectContextsCache.Remove(context.GetOwnerHandle());
			}
		}

		public bool GetHasEntity(EntityHandle entHandle)
		{
			return FindStatusEffectContext(entHandle, expectToFind: false) != null;
		}

		#endregion

		private StatusEffectContext FindStatusEffectContext(EntityHandle entHandle, bool expectToFind = true)
		{
			var result = statusEffectContextsCache.Get(entHandle);

			// Fires only when the caller expected a context and got none; the handle text is
			// logged.
			Log.Assert(LogGroups.Engine, expectToFind == false || result != null, entHandle.ToString());
			return result;
		}

		private bool TryGetStatusEffectContext(EntityHandle unitHandle, out StatusEffectContext outContext, bool expectToFind = true)
		{
			// Leaves outContext null and returns false on a miss, with the assert decided by
			// expectToFind as in FindStatusEffectContext.
			bool foundStatusEffectContext = false;
			outContext = null;
			var context = FindStatusEffectContext(unitHandle, expectToFind);
			if (context != null)
			{
				outContext = context;
				foundStatusEffectContext = true;
			}
			return foundStatusEffectContext;
		}

		public int AddStatusEffect(
			EntityHandle targetEntHandle,
			EntityHandle sourceEntHandle,
			EntityHandle sourceEquipmentHandle,
			int stackCount,
			int currentTurnIndex,
			EntityHandle combatZoneWhereAddedHandle,
			StatusEffectData statusEffectData,
			bool isInActiveCombat,
			out bool newStackAdded,
			out int numStacksAdded,
			out Handle<StatusEffect> statusEffectInstanceHandle)
		{
			int actualStacksAdded = stackCount;

			newStackAdded = false;
			numStacksAdded = 0;
			statusEffectInstanceHandle = Handle<StatusEffect>.Invalid;

			// A zero count returns 0 before any lookup, so no assert fires and the out values keep
			// the defaults set above.
			if (stackCount == 0)
			{
				return actualStacksAdded;
			}

			// This lookup asserts. If the entity is unregistered, the requested count is still
			// returned; asking for 3 stacks gives 3 while numStacksAdded stays 0.
			var context = FindStatusEffectContext(targetEntHandle);
			if (context != null)
			{
				// The counter is passed by ref so the context can advance it when it creates a new
				// instance handle.
				actualStacksAdded = context.AddStatusEffect(sourceEntHandle, sourceEquipmentHandle, stackCount, currentTurnIndex, combatZoneWhereAddedHandle, statusEffectData,
					isInActiveCombat,
					ref handleCounter,
					out newStackAdded,
					out numStacksAdded,
					out statusEffectInstanceHandle);
			}
			return actualStacksAdded;
		}

		public bool TryFindStatusEffectInstanceHandle(EntityHandle unitHandle, string statusEffectDataId, out Handle<StatusEffect> outInstanceHandle,
			bool expectedToFind = false)
		{
			bool foundStatusEffect = false;
			outInstanceHandle = Handle<StatusEffect>.Invalid;
			StatusEffectState state = null;
			// The data-id search runs only when a context exists. Here expectedToFind defaults to
			// false, so neither lookup asserts.
			if (TryGetStatusEffectContext(unitHandle, out var context, expectedToFind) && context.TryGetStatusEffect(statusEffectDataId, out state, expectedToFind))
			{
				outInstanceHandle = state.InstanceHandle;
				foundStatusEffect = true;
			}
			return foundStatusEffect;
		}

		public bool TryFindStatusEffectInstanceHandle(EntityHandle unitHandle, string statusEffectDataId, EntityHandle equipmentHandle, out Handle<StatusEffect> outInstanceHandle,
			bool expectedToFind = false)
		{
			bool foundStatusEffect = false;
			outInstanceHandle = Handle<StatusEffect>.Invalid;
			StatusEffectState state = null;
			// Same as the overload above, but the match is also filtered by the equipment handle
			// that applied the effect.
			if (TryGetStatusEffectContext(unitHandle, out var context, expectedToFind) && context.TryGetStatusEffectByContextEquipmentHandle(statusEffectDataId, equipmentHandle, out state, expectedToFind))
			{
				outInstanceHandle = state.InstanceHandle;
				foundStatusEffect = true;
			}
			return foundStatusEffect;
		}

		public bool TryGetStatusEffectStateCopy(EntityHandle entityHandle, Handle<StatusEffect> statusEffectInstanceHandle, ref StatusEffectState foundStatusEffectState)
		{
			StatusEffectContext context = FindStatusEffectContext(entityHandle, expectToFind: false);
			if (context != null)
			{
				if (context.TryGetStatusEffectByInstanceHandle(statusEffectInstanceHandle, out var statusEffect, false))
				{
					// The found state is copied into the caller's object, and the ref is
					// reassigned to whatever CopyTo returns, so the caller sees the returned
					// instance.
					foundStatusEffectState = statusEffect.CopyTo(foundStatusEffectState);
					return true;
				}
			}
			return false;
		}

		public bool TryFindStatusEffectDataId(EntityHandle unitHandle, Handle<StatusEffect> instanceHandle, out string statusEffectDataId, bool expectedToFind = false)
		{
			bool foundStatusEffect = false;
			// Stays empty when either lookup fails, so callers should check the return value, not
			// the id.
			statusEffectDataId = string.Empty;
			StatusEffectState statusEffectState = null;
			if (TryGetStatusEffectContext(unitHandle, out var context, expectedToFind) && context.TryGetStatusEffectByInstanceHandle(instanceHandle, out statusEffectState, expectedToFind))
			{
				statusEffectDataId = statusEffectState.StatusDataId;
				foundStatusEffect = true;
			}
			return foundStatusEffect;
		}

		public bool TryFindStatusEffectStateRo(EntityHandle unitHandle, Handle<StatusEffect> instanceHandle, out StatusEffectState.IReadOnly statusEffectStateRo,
			bool expectedToFind = false)
		{
			StatusEffectState statusEffectState = null;
			var foundState = TryGetStatusEffectContext(unitHandle, out var context, expectedToFind) && context.TryGetStatusEffectByInstanceHandle(instanceHandle, out statusEffectState, expectedToFind);
			// Stays null if no context was found, because the instance lookup never ran.
			statusEffectStateRo = statusEffectState;
			return foundState;
		}

		public RemovedStatusEffectInfo RemoveStatusEffect(EntityHandle entHandle, int stacksToRemove, Handle<StatusEffect> instanceHandle, EntityHandle? optionalSourceFilter = null)
		{
			var context = FindStatusEffectContext(entHandle, false);
			// An unregistered entity yields a default RemovedStatusEffectInfo instead of throwing.
			return context?.RemoveStatusEffect(stacksToRemove, instanceHandle, optionalSourceFilter) ?? default;
		}

		public List<RemovedStatusEffectInfo> RemoveAllStatusEffectInstances(EntityHandle entHandle, string statusId, EntityHandle? optionalSourceHandle = null)
		{
			var context = FindStatusEffectContext(entHandle, false);
			// A fresh zero-capacity list is returned for an unknown entity, so callers can always
			// enumerate the result.
			return context?.RemoveAllStatusEffectInstances(statusId, optionalSourceHandle) ?? new List<RemovedStatusEffectInfo>(0);
		}

		public List<RemovedStatusEffectInfo> RemoveAllChanneledStatusEffectInstancesWithSourceUnit(EntityHandle entHandle, EntityHandle sourceUnitEntityHandle)
		{
			var context = FindStatusEffectContext(entHandle, false);
			return context?.RemoveAllChanneledStatusEffectInstancesFromSourceUnit(sourceUnitEntityHandle) ?? new List<RemovedStatusEffectInfo>(0);
		}

		public int GetNumStacks(EntityHandle entHandle, string statusEffectDataId)
		{
			var context = FindStatusEffectContext(entHandle, false);
			// Unregistered entities report 0 stacks, the same as an entity that lacks the effect.
			return context?.GetNumStacks(statusEffectDataId) ?? 0;
		}

		#region status effect accessors

		public int GetNumEffectiveStacks(EntityHandle entHandle, StatusEffectData statusEffectData, AbilityDB.IReadonly abilityDbRo)
		{
			var context = FindStatusEffectContext(entHandle, false);
			return context?.GetNumEffectiveStacks(statusEffectData, abilityDbRo) ?? 0;
		}

		public IEnumerable<EntityHandle> GetEntityHandles()
		{
			// Lazy iteration over the live list, so registering or unregistering while enumerating
			// makes the List enumerator throw InvalidOperationException.
			foreach (StatusEffectContext context in statusEffectContexts)
			{
				yield return context.GetOwnerHandle();
			}
		}

		public bool TryGetStatusEffectsCopy(EntityHandle entHandle, ref List<StatusEffectState> list)
		{
			var context = FindStatusEffectContext(entHandle, false);
			if (context != null)
			{
				// The caller's list is cleared only when a context exists; on a miss it is left as
				// it was and false is returned.
				list.Clear();
				context.GetStatusEffectsCopy(ref list);
			}
			return context != null;
		}

		public IEnumerable<StatusEffectState.IReadOnly> GetStatusEffects(EntityHandle entHandle)
		{
			var context = FindStatusEffectContext(entHandle, false);
			if (context == null)
			{
				// An empty array means an unregistered entity and an entity with no effects look
				// the same.
				return Array.Empty<StatusEffectState.IReadOnly>();
			}
			return context.GetStatusEffects();
		}

		public void ApplyPendingProcEffectCount(EntityHandle entityHandle)
		{
			var context = FindStatusEffectContext(entityHandle, false);
			context?.ApplyPendingProcEffectCount();
		}

		public int GetEffectMaxCountdownCount(EntityHandle entityHandle, string statusEffectDataId)
		{
			var context = FindStatusEffectContext(entityHandle, false);
			return context?.GetMaxCountdownCount(statusEffectDataId) ?? 0;
		}

		public void IncrementProcEffectCountForTurn(EntityHandle entHandle, StatusEffectState statusEffectState, int procEffectIndex)
		{
			var context = FindStatusEffectContext(entHandle, false);
			context?.IncrementProcEffectCount(statusEffectState.StatusDataId, statusEffectState.InstanceHandle, procEffectIndex);
		}

		public void SetPendingProcEffectCount(EntityHandle entHandle, StatusEffectState statusEffectState, int procEffectIndex)
		{
			var context = FindStatusEffectContext(entHandle, false);
			// Forwards to the context's pending-count increment, keyed by the effect's data id and
			// instance handle.
			context?.IncrementPendingProcEffectCount(statusEffectState.StatusDataId, statusEffectState.InstanceHandle, procEffectIndex);
		}

		public int GetProcEffectCountForTurn(EntityHandle entHandle, StatusEffectState.IReadOnly statusEffectStateRo, int procEffectIndex)
		{
			var context = FindStatusEffectContext(entHandle, false);
			return context?.GetProcEffectCountForTurn(statusEffectStateRo, procEffectIndex) ?? 0;
		}

		public void ClearProcEffectCountsForTurn(EntityHandle entHandle)
		{
			var context = FindStatusEffectContext(entHandle, false);
			context?.ClearProcEffectCountsForTurn();
		}

		public int GetProcEffectCountForEncounter(EntityHandle entHandle, StatusEffectState.IReadOnly statusEffectStateRo, int procEffectIndex)
		{
			var context = FindStatusEffectContext(entHandle, false);
			return context?.GetProcEffectCountForEncounter(statusEffectStateRo, procEffectIndex) ?? 0;
		}

		public void ClearProcEffectCountsForEncounter(EntityHandle entHandle)
		{
			var context = FindStatusEffectContext(entHandle, false);
			context?.ClearProcEffectCountsForEncounter();
		}

		public void AddDynamicStatToStatusEffect(EntityHandle entHandle, Handle<StatusEffect> statusEffectHandle, StatusEffectDynamicStat dynamicStat)
		{
			// Both lookups use expectToFind true, so a missing entity or instance asserts and then
			// nothing is added.
			if (TryGetStatusEffectContext(entHandle, out var context) && context.TryGetStatusEffectByInstanceHandle(statusEffectHandle, out var statusEffect, true))
			{
				statusEffect.AddDynamicStat(dynamicStat);
			}
		}

		public int GetContextVerifyHash(EntityHandle entHandle)
		{
			if (TryGetStatusEffectContext(entHandle, out var context))
			{
				// A new VerifyHash is made for each call, so the result covers this context alone.
				// A missing context asserts and gives -1.
				return context.GetVerifyHash(new VerifyHash(null, null));
			}
			return -1;
		}

		#endregion
	}
} // end namespace
