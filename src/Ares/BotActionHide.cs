/*
 * Bot action that hides a bot when its target is unsuitable. GetPriorityScore returns MaxPriority
 * when a configured reason holds: a pending stage change, a pending world change, the target being
 * in combat, dead or not visible. In LinkedEntity mode it also does so when the target is gone or
 * is playing an intro or outro state. Otherwise it returns 0. Enter clears HAS_APPEARED, so
 * BotActionAppear takes over again once hiding stops winning.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares {
    [CreateAssetMenu(menuName = "Artemis/Bots/BotActionHide")]
    public class BotActionHide : BotAction
    {
        /// <summary>
        /// Reasons chosen on the asset; each check below masks this value with one Reason with a
        /// bitwise AND.
        /// </summary>
        [SerializeField] Reason reasonToHide;
        
        [Flags]
        public enum Reason
        {
            None = 0,
            TargetInCombat = 1,
            TargetIsDead = 2,
            TargetNotVisible = 3,
            ChangingStage = 4,
            ChangingWorld = 5,
        }
        
        public override float GetPriorityScore(ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            using var _ = new ProfilingUtils.Sample("BotActionHide.GetPriorityScore");

            // The scheduling checks come first and apply in every targeting mode.
            if ((reasonToHide & Reason.ChangingStage) != 0 && comps.scheduling.IsWaitForStageChangeScheduled())
                    return MaxPriority;

            if ((reasonToHide & Reason.ChangingWorld) != 0 && comps.scheduling.IsWaitingForWorldChange())
                return MaxPriority;

            // Only LinkedEntity mode picks a target. In other modes the handle stays invalid and
            // only the scheduling checks can trigger hiding.
            EntityHandle entityHandleToCheckIfHide = EntityHandle.InvalidEntity;
            switch (TargetingMode)
            {
                case BotBrainTargetingMode.LinkedEntity:
                    entityHandleToCheckIfHide = linkedEntityHandle;
                    break;
                case BotBrainTargetingMode.NearestUnit:
                case BotBrainTargetingMode.NearestUnitPlayer:
                case BotBrainTargetingMode.NearestInteractable:
                default:
                    break;
            }

            if (entityHandleToCheckIfHide.IsValid)
            {
                EntityDB.IReadonly entityDbRo = comps.worldStateRo.GetEntityDBRo();
                // A linked entity that has left the entity database hides the bot whatever
                // reasonToHide holds.
                if ( !entityDbRo.GetHasEntity(entityHandleToCheckIfHide))
                    return MaxPriority;

                UnitCombatDB.IReadonly unitCombatDbRo = comps.worldStateRo.GetUnitCombatDBRo();
                bool hasUnitCombatComponent = unitCombatDbRo.GetHasEntity(entityHandleToCheckIfHide);
                // The combat and death checks apply only to entities that have a combat component.
                if (hasUnitCombatComponent)
                {
                    if ((reasonToHide & Reason.TargetInCombat) != 0)
                    {
                        // A valid combat zone handle is treated as the target being in combat.
                        if (unitCombatDbRo.GetCombatZoneEntityHandle(entityHandleToCheckIfHide).IsValid)
                            return MaxPriority;
                    }
                    if ((reasonToHide & Reason.TargetIsDead) != 0)
                    {
                        if (unitCombatDbRo.GetIsDead(entityHandleToCheckIfHide))
                            return MaxPriority;
                    }
                    
                }
                
                if (comps.viewers.TryGetViewer(entityHandleToCheckIfHide, out IDataViewerFxStateController iDataViewerFxStateController))
                {
                    if (!iDataViewerFxStateController.IsNullOrDestroyed())
                    {
                        if ((reasonToHide & Reason.TargetNotVisible) != 0)
                        {
                            if (!iDataViewerFxStateController.IsVisible)
                                return MaxPriority;
                        }
                        
                        // Intro and outro states hide the bot regardless of reasonToHide.
                        if (iDataViewerFxStateController.IsIntroStateActive || iDataViewerFxStateController.IsOutroStateActive)
                            return MaxPriority;
                    }
                }
            }
            
            return 0f;
        }

        public override void Enter(ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            EnterInternal(comps, botEntity, linkedEntityHandle, blackboard);
            
            // Clearing the flag gives BotActionAppear MaxPriority again once this action no longer
            // wins.
            blackboard.SetBool(BotBlackboard.HAS_APPEARED, false);
        }
    }
}
