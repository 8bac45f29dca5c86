/*
 * Swaps one NPC for another. On enter it finds the NPC to summon, the NPC to dismiss and the
 * summoner among the interactable viewers. If both NPCs are in a matching state, it records their
 * handles on the blackboard and triggers the summoner's dismiss transition. Each later update
 * waits until the dismissed NPC is hiding, then lets the summoned NPC appear, clearing each stored
 * handle once its step is done. The blackboard keys CAN_SUMMON, SUMMON_HANDLE and DISMISS_HANDLE
 * carry this state from Enter to UpdateAction.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    [CreateAssetMenu(menuName = "Artemis/Bots/BotActionNpcSummoned")]
    public class BotActionNpcSummoned : BotAction
    {
        [SerializeField] InteractableData NpcToSummon;

        [Space]
        [SerializeField] InteractableData NpcToDismiss;

        [SerializeField] InteractableData NpcSummonerToSync;

        private static readonly string CAN_SUMMON = "CanSummon";
        private static readonly string SUMMON_HANDLE = "SummonHandle";
        private static readonly string DISMISS_HANDLE = "DismissHandle";

        public override float GetPriorityScore([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            using var _profile = new ProfilingUtils.Sample("BotActionNpcSummoned.GetPriorityScore");

            // Scores MaxPriority only when a required interaction state is set and is current.
            // With none set, the action scores 0.
            if (RequireInteractionState != null && RequireInteractionState.GetHandle() == blackboard.CurrentInteractionState)
            {
                return MaxPriority;
            }

            return 0.0f;
        }

        public override void Enter([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            EnterInternal(comps, botEntity, linkedEntityHandle, blackboard);

            // Resets the keys first, so a failed lookup leaves CAN_SUMMON false and both handles
            // invalid.
            blackboard.SetBool(CAN_SUMMON, false);
            blackboard.SetInt(SUMMON_HANDLE, EntityHandle.INVALID_VALUE);
            blackboard.SetInt(DISMISS_HANDLE, EntityHandle.INVALID_VALUE);

            IDataViewerInteractable npcToSummon = null;
            IDataViewerInteractable npcToDismiss = null;
            EntityHandle npcToSync = new EntityHandle(EntityHandle.INVALID_VALUE);

            if (comps.viewers.TryGetViewers(out IList<IDataViewerInteractable> interactables))
            {
                // The loop does not stop at a match, so if several viewers share a guid, the last
                // one wins.
                foreach (var interactable in interactables)
                {
                    if (NpcToSummon != null && interactable.IsScriptableObjectDataGuid(NpcToSummon.Guid))
                    {
                        npcToSummon = interactable;
                    }

                    if (NpcToDismiss != null && interactable.IsScriptableObjectDataGuid(NpcToDismiss.Guid))
                    {
                        npcToDismiss = interactable;
                    }

                    if (NpcSummonerToSync != null && interactable.IsScriptableObjectDataGuid(NpcSummonerToSync.Guid))
                    {
                        npcToSync = interactable.EntityHandle;
                    }
                }

                if (!npcToSummon.IsNullOrDestroyed() && !npcToDismiss.IsNullOrDestroyed() && npcToSync.IsValid)
                {
                    // Proceeds when the NPC to summon is ready to be summoned and the other is
                    // ready to be dismissed, or when both are already dismissed and hiding.
                    if ((npcToSummon.ReadyToBeSummoned && npcToDismiss.ReadyToBeDismissed) 
                        || (npcToSummon.IsDismissedAndHiding && npcToDismiss.IsDismissedAndHiding))
                    {
                        blackboard.SetBool(CAN_SUMMON, true);
                        blackboard.SetInt(SUMMON_HANDLE, npcToSummon.EntityHandle.Handle);
                        blackboard.SetInt(DISMISS_HANDLE, npcToDismiss.EntityHandle.Handle);

                        // Wait gets reset by NpcSummonerController when it syncs interactable state
                        npcToSummon.IsWaitingToBeSummoned = true;

                        // Disable this so that the dismissed npc can become visible
                        npcToDismiss.SetVisualOverrideStateSummoned(false);

                        // Sync npcSummonerController by re-triggering FxState transition
                        BotBrainUtils.TriggerInteractionStateTransition(comps, npcToSync, comps.network.LocalEntityHandleInWorld, InteractionStateTransitionTrigger.PlayerInputDismiss);
                    }
                }
            }
        }

        public override void Exit([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            ExitInternal(comps, botEntity, linkedEntityHandle, blackboard);
        }

        public override void UpdateAction([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            using (new ProfilingUtils.Sample("BotActionNpcSummoned.UpdateAction"))
            {
                // When the summon could not start, every update re-triggers the dismiss transition
                // on this bot and returns. A missing key skips this branch.
                if (blackboard.TryGetBool(CAN_SUMMON, out var canSummon) && canSummon == false)
                {
                    BotBrainUtils.TriggerInteractionStateTransition(comps, botEntity, comps.network.LocalEntityHandleInWorld, InteractionStateTransitionTrigger.PlayerInputDismiss);

                    return;
                }


                // Check if dismissed NPC has finished disappearing
                if (blackboard.TryGetInt(DISMISS_HANDLE, out var dismissHandle) && dismissHandle != EntityHandle.INVALID_VALUE)
                {
                    var dismissingHandle = new EntityHandle(dismissHandle);

                    // Returns until the dismissed NPC is hiding. If its viewer is not found, the
                    // step is treated as done and the handle is cleared.
                    if (comps.viewers.TryGetViewer(dismissingHandle, out IDataViewerInteractable viewerInteractableDismiss) && !viewerInteractableDismiss.IsDismissedAndHiding)
                    {
                        return;
                    }

                    blackboard.SetInt(DISMISS_HANDLE, EntityHandle.INVALID_VALUE);
                }


                // Tell Summoned NPC it can appear
                if (blackboard.TryGetInt(SUMMON_HANDLE, out var summonHandle) && summonHandle != EntityHandle.INVALID_VALUE)
                {
                    var summoningHandle = new EntityHandle(summonHandle);

                    // Reached only once the dismiss handle is invalid, because the step above
                    // returns while dismissal is in progress. Clearing the handle afterwards makes
                    // the reveal happen once, even if the viewer was not found.
                    if (comps.viewers.TryGetViewer(summoningHandle, out IDataViewerInteractable viewerInteractable))
                    {
                        viewerInteractable.IsWaitingToBeSummoned = false;
                        viewerInteractable.SetVisualOverrideStateSummoned(true);
                    }

                    blackboard.SetInt(SUMMON_HANDLE, EntityHandle.INVALID_VALUE);
                }
            }
        }
    }
}
