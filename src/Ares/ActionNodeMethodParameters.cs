/*
 * Bundles what an action node needs while it runs: caster and target, the action and ability being
 * played, status-effect context, world access and assets. The constructor reads each value once
 * from a read-only ActionState. World access comes in two forms. The engine and writable
 * WorldState may be null on read-only passes such as CollectDamage. The read-only WorldState view
 * is always needed, because the constructor reads from it.
 */
using FixedPointy;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
	public sealed class ActionNodeMethodParameters
	{
		/// <summary>
		/// Context of the status effect whose action is running. When the action state has no
		/// status effect, every field keeps its default: an empty id, zeros and invalid handles.
		/// </summary>
		public sealed class StatusEffectParameters
		{
			public string statusEffectId = string.Empty;

			public int stacks = 0;

			public int turnIndexAdded = 0;

			public EntityHandle combatZoneWhereAddedHandle = EntityHandle.InvalidEntity;

			public Handle<StatusEffect> instanceHandle = Handle<StatusEffect>.Invalid;

			public EntityHandle sourceUnitEntityHandle = EntityHandle.InvalidEntity;

			public EntityHandle contextTargetUnitEntityHandle = EntityHandle.InvalidEntity;

			public EntityHandle contextEquipmentEntityHandle = EntityHandle.InvalidEntity;

			public int contextInteger = 0;

			/// <summary>
			/// Debug form that joins the fields with dashes in declaration order and leaves out
			/// contextInteger.
			/// </summary>
			public override string ToString()
			{
				return string.Format("({0}-{1}-{2}-{3}-{4}-{5}-{6}-{7})", statusEffectId, stacks, turnIndexAdded, combatZoneWhereAddedHandle, instanceHandle, sourceUnitEntityHandle, contextTargetUnitEntityHandle, contextEquipmentEntityHandle);
			}
		}

		public EntityHandle casterEntityHandle = EntityHandle.InvalidEntity;

		public FixVec2 casterPositionPrevious = FixVec2.Zero;

		public FixVec2 casterPositionNew = FixVec2.Zero;

		public EntityHandle targetUnitHandle = EntityHandle.InvalidEntity;

		public FixVec2 targetPosition;

		public ActionData actionData;

		public AbilityData abilityData;

		public Handle<AbilityInUse> abilityInUseHandle = Handle<AbilityInUse>.Invalid;

		public Handle<AbilityInUse> parentAbilityInUseHandle = Handle<AbilityInUse>.Invalid;

		public StatusEffectParameters statusEffectParams = new StatusEffectParameters();

		public StatusEffectData statusEffectData;

		public AbilityData triggeredByAbilityData;

		public ILootable lootableData;

		public InteractableData interactableData;

		public Handle<Inventory> equipmentHandle = Handle<Inventory>.Invalid;

		public bool wasPlayedFromActionNode;

		public bool isPreview;

		public DamagePreviewType damagePreviewType;

		public WorldEngine worldEngine;

		public WorldState worldState;

		/// <summary>
		/// Set even when worldState is null; the constructor reads the ability database through it.
		/// </summary>
		public WorldState.IReadonly worldStateRo;

		public AssetLibrary assetLibrary;

		public PlayerRecordUpdateParameters playerRecordUpdateParams;

		/// <summary>
		/// actionState and setWorldStateRo are dereferenced, so they must not be null;
		/// CollectDamage passes null for the engine and the writable state.
		/// </summary>
		public ActionNodeMethodParameters(ActionState.IReadonly actionState, ActionData setActionData, WorldEngine setWorldEngine, WorldState setWorldState, WorldState.IReadonly setWorldStateRo, AssetLibrary setAssetLibrary)
		{
			casterEntityHandle = actionState.GetCasterEntHandle();
			casterPositionPrevious = actionState.GetCasterUnitPositionPrevious();
			casterPositionNew = actionState.GetCasterUnitPositionNew();
			targetUnitHandle = actionState.GetTargetUnitHandle();
			targetPosition = actionState.GetActionTargetPosition();
			actionData = setActionData;
			abilityData = actionState.GetAbilityData();
			abilityInUseHandle = actionState.GetAbilityInUseHandle();
			parentAbilityInUseHandle = actionState.GetParentAbilityInUseHandle();
			statusEffectData = actionState.GetStatusEffectData();
			triggeredByAbilityData = actionState.GetTriggeredByAbilityData();
			lootableData = actionState.GetLootableData();
			interactableData = actionState.GetInteractableData();
			wasPlayedFromActionNode = actionState.GetWasPlayedFromActionNode();
			isPreview = actionState.GetIsPreview();
			damagePreviewType = actionState.GetDamagePreviewType();
			equipmentHandle = actionState.GetEquipmentHandle();
			worldEngine = setWorldEngine;
			worldState = setWorldState;
			worldStateRo = setWorldStateRo;
			assetLibrary = setAssetLibrary;
			// The status-effect fields are filled only when the action came from a status effect.
			// Otherwise statusEffectParams keeps its empty id, which GetContextGuid checks for.
			StatusEffectState.IReadOnly statusEffectState = actionState.GetStatusEffectState();
			AbilityDB.IReadonly abilityDBRo = setWorldStateRo.GetAbilityDBRo();
			if (statusEffectState != null)
			{
				statusEffectParams.statusEffectId = statusEffectState.StatusDataId;
				// Needs statusEffectData, which is assigned earlier in this constructor.
				statusEffectParams.stacks = statusEffectState.GetEffectiveStacks(abilityDBRo, statusEffectData);
				statusEffectParams.turnIndexAdded = statusEffectState.TurnIndexAdded;
				statusEffectParams.combatZoneWhereAddedHandle = statusEffectState.CombatZoneWhereAddedHandle;
				statusEffectParams.instanceHandle = statusEffectState.InstanceHandle;
				statusEffectParams.sourceUnitEntityHandle = statusEffectState.SourceUnitEntityHandle;
				statusEffectParams.contextTargetUnitEntityHandle = statusEffectState.ContextTargetUnitEntityHandle;
				statusEffectParams.contextEquipmentEntityHandle = statusEffectState.ContextEquipmentHandle;
				statusEffectParams.contextInteger = statusEffectState.ContextInteger;
			}
			// Built from the same engine, world state and assets, so on read-only passes it
			// receives the same nulls.
			playerRecordUpdateParams = new PlayerRecordUpdateParameters(setWorldEngine, setWorldState, setAssetLibrary, true);
		}

		public override string ToString()
		{
			// actionData must not be null here; a null abilityData is shown as empty text.
			return string.Format("({0}) casterEntityHandle:{1} targetUnitHandle:{2} targetPosition:{3} actionData:{4} abilityData:{5} abilityInUseHandle: {6} wasPlayedFromActionNode:{7} statusEffectParams:{8}", "ActionNodeMethodParameters", casterEntityHandle, targetUnitHandle, targetPosition, actionData.name, abilityData?.DebugName, abilityInUseHandle, wasPlayedFromActionNode, statusEffectParams);
		}
	}
}
