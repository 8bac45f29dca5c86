/*
 * Bundles what one action run needs into an ActionState: the caster, where the caster stood before
 * and after, the target unit and point, the action data, and whichever ability, status effect,
 * lootable, interactable or equipment started it. Each static factory fills only the fields its
 * source uses and leaves the rest at their defaults, so readers must expect invalid handles, zero
 * vectors and null references for fields their source does not set. The CreateCollectDamage
 * factories call the ordinary factories and then mark the result as a preview. ActionHelper
 * separately picks the first damage-type tag out of a tag list.
 */
using System.Linq;
using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares.WorldHandle;
using LansaLix.Ares.SharedSOs;
using UnityEngine;

namespace LansaLix.Ares
{
    public static class ActionHelper
    {
        /// <summary>
        /// Walks the tags in list order and stops at the first one found among the damage-type
        /// tags, so when several match, the earliest wins; e.g. for tags [A, Fire, Ice] where Fire
        /// and Ice are damage types, nameKey is Fire's NameKey. For an empty list, or when nothing
        /// matches, it returns false and nameKey stays empty. GetDamageTypeActionTags is called
        /// again for each tag checked.
        /// </summary>
        public static bool TryGetDamageTagName(
            IReadOnlyList<ActionTagData> actionTagDatas,
            GlobalGameData globalGameData,
            out string nameKey)
        {
            var result = false;
            // An out parameter must be assigned on every path, so it is set before the loop to
            // cover the no-match case.
            nameKey = string.Empty;
            foreach (var actionTagData in actionTagDatas)
            {
                if (globalGameData.GetDamageTypeActionTags().Contains(actionTagData))
                {
                    nameKey = actionTagData.NameKey;
                    result = true;
                    break;
                }
            }
            return result;
        }

    }
}

namespace LansaLix.Ares
{
    /// <summary>
    /// State lives in private fields that only this class writes, and no public member changes them
    /// once a factory has returned.
    /// </summary>
    public class ActionState : ActionState.IReadonly
    {
        /// <summary>
        /// Read-only view over the same getters; GetDebugDesc is on the class only and is not part
        /// of this interface.
        /// </summary>
        public interface IReadonly
        {
            EntityHandle GetCasterEntHandle();

            FixVec2 GetCasterUnitPositionPrevious();

            FixVec2 GetCasterUnitPositionNew();

            EntityHandle GetTargetUnitHandle();

            FixVec2 GetActionTargetPosition();

            ActionData GetActionData();

            bool GetWasPlayedFromActionNode();

            StatusEffectState.IReadOnly GetStatusEffectState();

            AbilityData GetAbilityData();

            Handle<AbilityInUse> GetAbilityInUseHandle();
            Handle<AbilityInUse> GetParentAbilityInUseHandle();
            StatusEffectData GetStatusEffectData();
            AbilityData GetTriggeredByAbilityData();
            ILootable GetLootableData();
            InteractableData GetInteractableData();
            bool GetIsPreview();

            DamagePreviewType GetDamagePreviewType();

            Handle<Inventory> GetEquipmentHandle();
        }

        /// <summary>
        /// These initializers supply the values a factory leaves untouched: invalid entity and
        /// ability handles, and zero positions. Reference fields without an initializer stay null.
        /// </summary>
        private EntityHandle casterEntHandle = EntityHandle.InvalidEntity;
        private FixVec2 casterUnitPositionPrevious = FixVec2.Zero;
        private FixVec2 casterUnitPositionNew = FixVec2.Zero;
        private bool wasPlayedFromActionNode;
        private StatusEffectState.IReadOnly statusEffectState;

        private EntityHandle targetUnitHandle = EntityHandle.InvalidEntity;
        private FixVec2 actionTargetPosition = FixVec2.Zero;
        private ActionData actionData;
        private AbilityData abilityData;
        private Handle<AbilityInUse> abilityInUseHandle = Handle<AbilityInUse>.Invalid;
        private Handle<AbilityInUse> parentAbilityInUseHandle = Handle<AbilityInUse>.Invalid;
        private StatusEffectData statusEffectData;
        private AbilityData triggeredByAbilityData;
        private ILootable lootableData;
        private InteractableData interactableData;
        /// <summary>
        /// Unlike the other handles this one has no initializer. Every factory except
        /// CreateForEquipmentModification therefore leaves it at the type's default value rather
        /// than at an explicit Invalid.
        /// </summary>
        private Handle<Inventory> equipmentHandle;

        /// <summary>
        /// Only the CreateCollectDamage factories set this to true, and they set damagePreviewType
        /// at the same time.
        /// </summary>
        private bool isPreview = false;
        private DamagePreviewType damagePreviewType;
        private string debugDesc = string.Empty;

        //factory functions
        public static ActionState CreateForAbility(
            EntityHandle setCasterEntHandle,
            FixVec2 setCasterUnitPositionPrevious,
            FixVec2 setCasterUnitPositionNew,
            EntityHandle setActionTargetUnitHandle,
            FixVec2 setActionTargetPosition,
            AbilityData setAbilityData,
            Handle<AbilityInUse> setAbilityInUseHandle,
            ActionData setActionData,
            Handle<AbilityInUse> setParentAbilityInUseHandle,
            StatusEffectData setParentStatusEffectData,
            ILootable setParentLootableData,
            string setDebugDesc)
        {
            // Fills the caster and both caster positions, the target unit and point, the ability
            // data and handles, and the parent status effect and lootable. statusEffectState,
            // triggeredByAbilityData, interactableData and equipmentHandle are left unset, and
            // wasPlayedFromActionNode stays false.
            return new ActionState
            {
                casterEntHandle = setCasterEntHandle,
                casterUnitPositionPrevious = setCasterUnitPositionPrevious,
                casterUnitPositionNew = setCasterUnitPositionNew,
                targetUnitHandle = setActionTargetUnitHandle,
                actionTargetPosition = setActionTargetPosition,
                abilityData = setAbilityData,
                abilityInUseHandle = setAbilityInUseHandle,
                actionData = setActionData,
                parentAbilityInUseHandle = setParentAbilityInUseHandle,
                statusEffectData = setParentStatusEffectData,
                lootableData = setParentLootableData,
                debugDesc = setDebugDesc,
            };
        }

        /// <summary>
        /// The owner is used as both caster and target, so caster-based and target-based lookups
        /// resolve to the same entity. Caster positions stay zero and no ability or status effect
        /// is attached.
        /// </summary>
        public static ActionState CreateForEquipmentModification(
            EntityHandle ownerHandle,
            Handle<Inventory> equipmentHandle,
            FixVec2 setActionTargetPosition,
            ActionData setActionData,
            InteractableData setInteractableData,
            string setDebugDesc)
        {
            return new ActionState
            {
                targetUnitHandle = ownerHandle,
                casterEntHandle = ownerHandle,
                actionTargetPosition = setActionTargetPosition,
                actionData = setActionData,
                equipmentHandle = equipmentHandle,
                debugDesc = setDebugDesc,
                interactableData = setInteractableData,
            };
        }

        /// <summary>
        /// The target is the unit the status effect is attached to. Ability handles stay invalid
        /// and abilityData stays null; the ability that triggered the effect is kept in
        /// triggeredByAbilityData instead.
        /// </summary>
        public static ActionState CreateForStatusEffect(
            EntityHandle setCasterEntHandle,
            FixVec2 setCasterUnitPositionPrevious,
            FixVec2 setCasterUnitPositionNew,
            EntityHandle setAttachedUnitHandle,
            FixVec2 setActionTargetPosition,
            ActionData setActionData,
            StatusEffectState.IReadOnly setStatusEffectState,
            StatusEffectData setStatusEffectData,
            AbilityData setTriggeredByAbilityData,
            ILootable setParentLootableData,
            string setDebugDesc)
        {
            return new ActionState
            {
                casterEntHandle = setCasterEntHandle,
                casterUnitPositionPrevious = setCasterUnitPositionPrevious,
                casterUnitPositionNew = setCasterUnitPositionNew,
                targetUnitHandle = setAttachedUnitHandle,
                actionTargetPosition = setActionTargetPosition,
                actionData = setActionData,
                statusEffectState = setStatusEffectState,
                statusEffectData = setStatusEffectData,
                triggeredByAbilityData = setTriggeredByAbilityData,
                lootableData = setParentLootableData,
                debugDesc = setDebugDesc,
            };
        }
        
        /// <summary>
        /// The only factory that sets wasPlayedFromActionNode. It takes no target position, so
        /// actionTargetPosition stays zero. The attached-unit handle comes before the caster
        /// positions here, the reverse of CreateForStatusEffect's parameter order.
        /// </summary>
        public static ActionState CreateFinishActionForStatusEffect(
            EntityHandle setCasterEntHandle,
            EntityHandle setAttachedUnitHandle,
            FixVec2 setCasterUnitPositionPrevious,
            FixVec2 setCasterUnitPositionNew,
            ActionData setActionData,
            StatusEffectState.IReadOnly setStatusEffectState,
            StatusEffectData setStatusEffectData,
            AbilityData setTriggeredByAbilityData,
            ILootable setParentLootableData,
            bool wasPlayedFromActionNode,
            string setDebugDesc)
        {
            // In this initializer the left-hand wasPlayedFromActionNode names the new object's
            // field and the right-hand one names the parameter.
            return new ActionState
            {
                casterEntHandle = setCasterEntHandle,
                casterUnitPositionPrevious = setCasterUnitPositionPrevious,
                casterUnitPositionNew = setCasterUnitPositionNew,
                targetUnitHandle = setAttachedUnitHandle,
                actionData = setActionData,
                statusEffectState = setStatusEffectState,
                statusEffectData = setStatusEffectData,
                triggeredByAbilityData = setTriggeredByAbilityData,
                lootableData = setParentLootableData,
                wasPlayedFromActionNode = wasPlayedFromActionNode,
                debugDesc = setDebugDesc,
            };
        }

        /// <summary>
        /// No caster positions, ability data or status effect data are set, so those getters return
        /// zero, invalid or null.
        /// </summary>
        public static ActionState CreateForPassiveAction(
            EntityHandle setCasterEntHandle,
            EntityHandle setTargetEntHandle,
            StatusEffectState.IReadOnly setStatusEffectState,
            FixVec2 setActionTargetPosition,
            ActionData setActionData,
            ILootable setLootableData,
            InteractableData setInteractableData,
            string setDebugDesc)
        {
            return new ActionState
            {
                casterEntHandle = setCasterEntHandle,
                targetUnitHandle = setTargetEntHandle,
                actionTargetPosition = setActionTargetPosition,
                actionData = setActionData,
                statusEffectState = setStatusEffectState,
                lootableData = setLootableData,
                interactableData = setInteractableData,
                debugDesc = setDebugDesc,
            };
        }

        // used to calculate damage (useful for tooltips and example damage display while targeting)
        public static ActionState CreateCollectDamageForAbility(
            EntityHandle setCasterEntHandle,
            EntityHandle setTargetUnitHandle,
            AbilityData abilityData,
            Handle<AbilityInUse> abilityInUseHandle,
            ActionData setActionData,
            DamagePreviewType setDamagePreviewType)
        {
            // Reuses CreateForAbility with zero positions, no parent ability, status effect or
            // lootable, and a fixed description. The preview flags are assigned afterwards because
            // CreateForAbility takes no parameters for them.
            var result = CreateForAbility(setCasterEntHandle, FixVec2.Zero, FixVec2.Zero, setTargetUnitHandle, FixVec2.Zero, abilityData, abilityInUseHandle, setActionData, Handle<AbilityInUse>.Invalid, null, null, "Collect Damage");
            result.isPreview = true;
            result.damagePreviewType = setDamagePreviewType;
            return result;
        }

        /// <summary>
        /// Follows the same preview pattern through CreateForStatusEffect, with null
        /// triggeredByAbilityData and lootableData.
        /// </summary>
        public static ActionState CreateCollectDamageForStatusEffect(EntityHandle setCasterEntHandle, EntityHandle setAttachedUnitHandle, StatusEffectState.IReadOnly setStatusEffectState, StatusEffectData setStatusEffectData, ActionData setActionData, DamagePreviewType setDamagePreviewType)
        {
            var result = CreateForStatusEffect(setCasterEntHandle, FixVec2.Zero, FixVec2.Zero, setAttachedUnitHandle, FixVec2.Zero, setActionData, setStatusEffectState, setStatusEffectData, null, null, "Collect Damage");
            result.isPreview = true;
            result.damagePreviewType = setDamagePreviewType;
            return result;
        }

        /// <summary>
        /// Follows the same preview pattern through CreateForPassiveAction, with no lootable or
        /// interactable and a zero target position.
        /// </summary>
        public static ActionState CreateCollectDamageForAction(EntityHandle setCasterEntHandle, EntityHandle setTargetUnitHandle, StatusEffectState.IReadOnly setStatusEffectState, ActionData setActionData, DamagePreviewType setDamagePreviewType)
        {
            var result = CreateForPassiveAction(setCasterEntHandle, setTargetUnitHandle, setStatusEffectState, FixVec2.Zero, setActionData, null, null, "Collect Damage");
            result.isPreview = true;
            result.damagePreviewType = setDamagePreviewType;
            return result;
        }

        //getters
        public EntityHandle GetCasterEntHandle() { return casterEntHandle; }

        public FixVec2 GetCasterUnitPositionPrevious() { return casterUnitPositionPrevious; }

        public FixVec2 GetCasterUnitPositionNew() { return casterUnitPositionNew; }

        public EntityHandle GetTargetUnitHandle() { return targetUnitHandle; }

        public FixVec2 GetActionTargetPosition() { return actionTargetPosition; }

        public ActionData GetActionData() { return actionData; }

        public bool GetWasPlayedFromActionNode() { return wasPlayedFromActionNode; }

        /// <summary>
        /// Null for states built by CreateForAbility or CreateForEquipmentModification, which never
        /// set it.
        /// </summary>
        public StatusEffectState.IReadOnly GetStatusEffectState() { return statusEffectState; }

        /// <summary>
        /// Only CreateForAbility, and through it CreateCollectDamageForAbility, set this; every
        /// other factory leaves it null.
        /// </summary>
        public AbilityData GetAbilityData() { return abilityData; }

        public Handle<AbilityInUse> GetAbilityInUseHandle() { return abilityInUseHandle; }
        public Handle<AbilityInUse> GetParentAbilityInUseHandle() { return parentAbilityInUseHandle; }
        public StatusEffectData GetStatusEffectData() { return statusEffectData; }
        public AbilityData GetTriggeredByAbilityData() { return triggeredByAbilityData; }
        public ILootable GetLootableData() { return lootableData; }
        public InteractableData GetInteractableData() { return interactableData; }
        public bool GetIsPreview() { return isPreview; }

        public DamagePreviewType GetDamagePreviewType() { return damagePreviewType; }

        /// <summary>
        /// Because this is not on IReadonly, code holding only the interface can reach the
        /// description only through ToString.
        /// </summary>
        public string GetDebugDesc() { return debugDesc; }

        public Handle<Inventory> GetEquipmentHandle() { return equipmentHandle; }

        //other functions

        public override string ToString()
        {
            // Returns the description passed to the factory, e.g. "Collect Damage" for preview
            // states, or null if a caller passed null.
            return debugDesc;
        }
    }
}
