/*
 * Carries the context an action node needs while resolving. This includes caster and target
 * handles and positions; the action, ability, status-effect, loot and interactable data in play;
 * preview flags; and the world engine, state and asset library. The constructor copies these from
 * an ActionState read-only view and its arguments, then fills the nested status-effect details
 * when the action has a status state. All fields are public and mutable, and ActionNodeBase
 * helpers such as GetContextGuid read them.
 */
using FMODUnity;
using FixedPointy;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares.SharedSOs
{
    public sealed class ActionNodeMethodParameters
    {
        /// <summary>
        /// Details of the status-effect instance behind the action. The defaults of empty id, zero
        /// stacks, zero context integer and invalid handles remain when the action has no status
        /// state.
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
            /// Dash-separated debug form of the fields. contextInteger is not included.
            /// </summary>
            public override string ToString()
            {
                return $"({statusEffectId}-{stacks}-{turnIndexAdded}-{combatZoneWhereAddedHandle}-{instanceHandle}-{sourceUnitEntityHandle}-{contextTargetUnitEntityHandle}-{contextEquipmentEntityHandle})";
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
        public StatusEffectData statusEffectData;
        public StatusEffectParameters statusEffectParams = new StatusEffectParameters();
        public AbilityData triggeredByAbilityData;
        public ILootable lootableData;
        public InteractableData interactableData;
        public Handle<Inventory> equipmentHandle = Handle<Inventory>.Invalid;
        public bool wasPlayedFromActionNode;
        public bool isPreview;
        public DamagePreviewType damagePreviewType;

        public WorldEngine worldEngine;
        public WorldState worldState;
        public WorldState.IReadonly worldStateRo;
        public AssetLibrary assetLibrary;

        public PlayerRecordUpdateParameters playerRecordUpdateParams;

        /// <summary>
        /// actionState and setWorldStateRo are dereferenced unconditionally and must not be null.
        /// setWorldEngine and setWorldState may be null, as in ActionNodeBase.CollectDamage.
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

            StatusEffectState.IReadOnly statusState = actionState.GetStatusEffectState();
            // The ability DB is fetched even when there is no status state. It is used only to
            // compute the effective stacks below.
            AbilityDB.IReadonly abilityDb = setWorldStateRo.GetAbilityDBRo();
            if (statusState != null)
            {
                statusEffectParams.statusEffectId = statusState.StatusDataId;
                // stacks is not copied from a stored property. It is computed by
                // GetEffectiveStacks from the ability DB and this action's status effect data.
                statusEffectParams.stacks = statusState.GetEffectiveStacks(abilityDb, statusEffectData);
                statusEffectParams.turnIndexAdded = statusState.TurnIndexAdded;
                statusEffectParams.combatZoneWhereAddedHandle = statusState.CombatZoneWhereAddedHandle;
                statusEffectParams.instanceHandle = statusState.InstanceHandle;
                statusEffectParams.sourceUnitEntityHandle = statusState.SourceUnitEntityHandle;
                statusEffectParams.contextTargetUnitEntityHandle = statusState.ContextTargetUnitEntityHandle;
                statusEffectParams.contextEquipmentEntityHandle = statusState.ContextEquipmentHandle;
                statusEffectParams.contextInteger = statusState.ContextInteger;
            }

            // Built for every instance from the same engine, state and asset library, even when
            // the engine and writable state are null. The fourth argument is always true here.
            playerRecordUpdateParams = new PlayerRecordUpdateParameters(setWorldEngine, setWorldState, setAssetLibrary, true);
        }

        public override string ToString()
        {
            // actionData.name is read without a null check, so actionData must be set before this
            // is called. abilityData uses ?. and may be null.
            return $"({nameof(ActionNodeMethodParameters)}) casterEntityHandle:{casterEntityHandle} targetUnitHandle:{targetUnitHandle} targetPosition:{targetPosition} actionData:{actionData.name} abilityData:{abilityData?.DebugName} abilityInUseHandle: {abilityInUseHandle} wasPlayedFromActionNode:{wasPlayedFromActionNode} statusEffectParams:{statusEffectParams}";
        }
    }
}
