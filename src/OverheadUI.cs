/*
 * Positions and drives a stack of overhead widgets (health, status effects, chatter, quest icons,
 * nameplates and hover banners) above one world entity, acting as the single front door that game
 * code calls instead of touching each widget. Initialize must run first: it copies the hover
 * callbacks and the localization state into place, then calls Clear, which hides everything,
 * resets all cached state and parks the object offscreen. Callers then set content and active
 * flags through the Set, Update and Hovered methods, and call SetVisibleIfAnyComponentActive to
 * stack the active widgets vertically and decide whether the whole object stays enabled.
 * LateUpdate fades the canvas toward the alpha chosen by SetNextAlpha every frame, except for
 * bosses, which stay faded out and non-interactive.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.UI;
using Stage = LansaLix.Ares.SharedSOs.WorldGen.Stage;

namespace LansaLix
{
    public sealed class OverheadUI : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;

        [SerializeField] private ChatterDisplayUI chatterDisplay;
        [SerializeField] private InteractableQuestDisplay interactableQuestDisplay;
        [SerializeField] private UnitIdentificationDisplay unitIdentificationDisplay;
        [SerializeField] private CostedNameplateDisplay costedNameplateDisplay;
        [SerializeField] private OverheadStatusEffectDisplay overheadStatusEffectDisplay;
        [SerializeField] private OverheadHpDisplay overheadHpDisplay;
        [SerializeField] private OverheadVillainDisplay overheadVillainDisplay;
        [SerializeField] private OverheadNodeDisplay overheadNodeDisplay;
        [SerializeField] private OverheadBookDisplay overheadBookDisplay;
        [SerializeField] private OverheadRunStartDisplay overheadRunStartDisplay;
        [SerializeField] private OverheadClassSelectDisplay overheadClassSelectDisplay;
        [SerializeField] private OverheadPlayerDamageDisplay overheadPlayerDamageDisplay;
        [SerializeField] private TutorialHighlightDisplay tutorialHighlightDisplay;
        
        /// <summary>
        /// Holds InvalidEntity until SetUnitEntityHandle runs, and returns to it on every Clear;
        /// the status effect, villain, node, book and class select displays all receive this
        /// handle, so it should be set before their setters are called.
        /// </summary>
        public EntityHandle AttachedEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        
        /// <summary>
        /// Initialize copies both callbacks into the status effect display, so they must be
        /// assigned before Initialize; delegates are immutable, so handlers added to this field
        /// afterwards never reach the display.
        /// </summary>
        public Action<StatusEffectUI, Vector3, Vector3, TooltipAnchor> OnStatusHovered;
        public Action OnStatusUnhovered;
        public Selectable FirstGamepadSelectable => overheadStatusEffectDisplay.FirstGamepadSelectable;
        
        /// <summary>
        /// Both filtered lists are reused by every SetStatusEffects call and emptied on Clear,
        /// rather than allocated each time.
        /// </summary>
        private readonly List<ClientUnitState.ClientUnitStatusEffectStateData> filteredStatusEffects = new ();
        private readonly List<ClientUnitState.ClientUnitStatusEffectStateData> filteredChallengeBuffs = new ();
        /// <summary>
        /// Holds the hash of the last status effect set that was pushed to the display; -1 marks
        /// "nothing pushed yet", so the first call after Clear always refreshes the display.
        /// </summary>
        private int lastStatusEffectHash = -1;
        
        
        private LocalizationSystem.State.IReadonly localizationRo;

        /// <summary>
        /// Gates only the ShowIfNecessary call in UpdateQuestAndDialogueVisibility; the quest state
        /// itself is still recorded while this is false, so re-enabling shows the latest state.
        /// </summary>
        private bool questAndDialogueVisibilityEnabled = true;
        
        private bool isBoss;
        private float nextAlpha;
        private bool isRaycasting = true;
        
        /// <summary>
        /// True when any of the five banner displays holds data.
        /// </summary>
        public bool UseTransformWorldPosition => overheadVillainDisplay.IsSet || overheadNodeDisplay.IsSet || overheadBookDisplay.IsSet || overheadClassSelectDisplay.IsSet || overheadRunStartDisplay.IsSet;

        private void LateUpdate()
        {
            // With t fixed at 0.95, alpha covers 95% of the remaining gap each frame: from 0
            // toward 1 it reads 0.95 after one frame and 0.9975 after two. A boss always targets
            // 0.
            canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, isBoss ? 0f : nextAlpha, 0.95f);
            canvasGroup.interactable = !isBoss;
        }

        public void Initialize(ClientAssetDB setClientAssetDb, EventDB setEventDb,
            LocalizationSystem.State.IReadonly setLocalizationRo)
        {
            overheadStatusEffectDisplay.OnStatusHovered = OnStatusHovered;
            overheadStatusEffectDisplay.OnStatusUnhovered = OnStatusUnhovered;
            
            localizationRo = setLocalizationRo;
            
            overheadStatusEffectDisplay.Initialize(setClientAssetDb, setEventDb);
            overheadVillainDisplay.Initialize(setClientAssetDb, setEventDb);
            overheadNodeDisplay.Initialize(setClientAssetDb, setEventDb);
            overheadBookDisplay.Initialize(setClientAssetDb, setEventDb);
            overheadClassSelectDisplay.Initialize(setClientAssetDb, setEventDb);

            // Clear runs last so the object starts hidden and offscreen, with no stale content
            // from a previous entity.
            Clear();
        }

        public void ToggleRaycasting(bool setRaycast)
        {
            // Skips redundant work when the state has not changed; isRaycasting starts true, so
            // the first call with true does nothing.
            if (setRaycast == isRaycasting)
            {
                return;
            }
            
            isRaycasting = setRaycast;
            canvasGroup.blocksRaycasts = setRaycast;
            overheadStatusEffectDisplay.ToggleRaycasting(setRaycast);
        }

        public void SetNextAlpha(float setAlpha)
        {
            nextAlpha = setAlpha;
        }

        public void Clear()
        {
            AttachedEntityHandle = EntityHandle.InvalidEntity;
            isBoss = false;
            questAndDialogueVisibilityEnabled = true;

            // Both the target and the live alpha are zeroed, so LateUpdate does not fade out from
            // the previous alpha; the next entity starts invisible and fades in.
            nextAlpha = 0.0f;
            canvasGroup.alpha = 0.0f;
            
            chatterDisplay.IsActive = false;
            interactableQuestDisplay.IsActive = false;
            tutorialHighlightDisplay.IsActive = false;
            unitIdentificationDisplay.IsActive = false;
            costedNameplateDisplay.IsActive = false;
            overheadStatusEffectDisplay.IsActive = false;
            overheadHpDisplay.IsActive = false;
            overheadVillainDisplay.IsActive = false;
            overheadNodeDisplay.IsActive = false;
            overheadBookDisplay.IsActive = false;
            overheadRunStartDisplay.IsActive = false;
            overheadClassSelectDisplay.IsActive = false;
            overheadPlayerDamageDisplay.IsActive = false;
            
            chatterDisplay.Clear();
            interactableQuestDisplay.Clear();
            tutorialHighlightDisplay.Clear();
            unitIdentificationDisplay.Clear();
            costedNameplateDisplay.Clear();
            overheadStatusEffectDisplay.Clear();
            overheadHpDisplay.Clear();
            overheadVillainDisplay.Clear();
            overheadNodeDisplay.Clear();
            overheadBookDisplay.Clear();
            overheadRunStartDisplay.Clear();
            overheadClassSelectDisplay.Clear();
            overheadPlayerDamageDisplay.Clear();
            filteredStatusEffects.Clear();
            filteredChallengeBuffs.Clear();
            lastStatusEffectHash = -1;

            // Deactivation stops LateUpdate from running, and the offscreen move keeps a stale
            // position from showing if the object is enabled before it is positioned again.
            gameObject.SetActive(false);
            transform.position = FixedPointyUnityExtensions.OffscreenVector;
        }

        /// <summary>
        /// Turns off 11 of the 13 widgets, leaving only chatter and player damage able to appear
        /// over the local player.
        /// </summary>
        public void ConfigureForLocalPlayer()
        {
            interactableQuestDisplay.IsActive = false;
            tutorialHighlightDisplay.IsActive = false;
            unitIdentificationDisplay.IsActive = false;
            costedNameplateDisplay.IsActive = false;
            overheadStatusEffectDisplay.IsActive = false;
            overheadHpDisplay.IsActive = false;
            overheadVillainDisplay.IsActive = false;
            overheadNodeDisplay.IsActive = false;
            overheadBookDisplay.IsActive = false;
            overheadRunStartDisplay.IsActive = false;
            overheadClassSelectDisplay.IsActive = false;
        }

        /// <summary>
        /// Walks the widgets in a fixed bottom-to-top order. Each active widget without an override
        /// is placed at the running height, and its ComponentHeight is added. Example: if only
        /// status effects (height 20) and HP (height 30) are active, status effects sit at 0 and HP
        /// at 20, the final height is 50, and the object is enabled. A widget with a Y override is
        /// pinned at that Y, adds no height and forces visibility. If every active widget has zero
        /// height and no override, the object is disabled.
        /// </summary>
        public bool SetVisibleIfAnyComponentActive()
        {
            var height = 0.0f;
            var forceVisible = false;
            
            // Re-activates the nameplate whenever it has content, so it returns after anything
            // else has switched it off.
            if (IsCostedNameplateSet())
            {
                costedNameplateDisplay.IsActive = true;
            }
            
            PositionComponentIfVisible(overheadPlayerDamageDisplay, ref height, ref forceVisible);
            PositionComponentIfVisible(overheadVillainDisplay, ref height, ref forceVisible);
            PositionComponentIfVisible(overheadNodeDisplay, ref height, ref forceVisible);
            PositionComponentIfVisible(overheadBookDisplay, ref height, ref forceVisible);
            PositionComponentIfVisible(overheadRunStartDisplay, ref height, ref forceVisible);
            PositionComponentIfVisible(overheadClassSelectDisplay, ref height, ref forceVisible);
            PositionComponentIfVisible(costedNameplateDisplay, ref height, ref forceVisible);
            PositionComponentIfVisible(unitIdentificationDisplay, ref height, ref forceVisible);
            PositionComponentIfVisible(overheadStatusEffectDisplay, ref height, ref forceVisible);
            PositionComponentIfVisible(overheadHpDisplay, ref height, ref forceVisible);
            PositionComponentIfVisible(interactableQuestDisplay, ref height, ref forceVisible);
            PositionComponentIfVisible(tutorialHighlightDisplay, ref height, ref forceVisible);
            PositionComponentIfVisible(chatterDisplay, ref height, ref forceVisible);

            // The returned value matches the activation state just applied, so callers can use it
            // to skip further work for hidden overheads.
            var anyComponentActive = height > 0 || forceVisible;
            
            gameObject.SetActive(anyComponentActive);
            
            return anyComponentActive;
        }

        private void PositionComponentIfVisible(OverheadComponent overheadComponent, ref float currentHeight, 
            ref bool forceVisible)
        {
            // Inactive widgets leave both the running height and the visibility flag untouched, so
            // they take up no space in the stack.
            if (!overheadComponent.IsActive)
            {
                return;
            }
            
            if (overheadComponent.LocalPositionYOverride.HasValue)
            {
                overheadComponent.LocalPositionY = overheadComponent.LocalPositionYOverride.Value;
                forceVisible = true;
            }
            else
            {
                overheadComponent.LocalPositionY = currentHeight;
                currentHeight += overheadComponent.ComponentHeight;
            }
        }

        #region Unit

        /// <summary>
        /// Only stores the handle and boss flag; nothing is pushed to widgets that were already set
        /// with a previous handle.
        /// </summary>
        public void SetUnitEntityHandle(EntityHandle setHandle, bool setIsBoss)
        {
            AttachedEntityHandle = setHandle;
            isBoss = setIsBoss;
        }

        public void SetUnitDisplayPrediction(bool setDisplayPrediction)
        {
            overheadHpDisplay.SetDisplayPrediction(setDisplayPrediction);
        }

        public void SetUnitHovered(bool isHovered)
        {
            overheadHpDisplay.SetIsHovered(isHovered);
        }

        public void SetUnitIntentDamage(int intentDamage)
        {
            overheadHpDisplay.SetIntentDamage(intentDamage);
        }
        
        public void SetUnitEnemyDisplayName(string displayNameKey)
        {
            overheadHpDisplay.SetDisplayNameKey(displayNameKey);
        }

        public void SetUnitCurrentStats(HpEnergyShield currentStats)
        {
            overheadHpDisplay.SetCurrentStats(currentStats);
        }

        public void SetUnitPredictedStats(HpEnergyShield predictedStats, bool setIsPredictedDespawned)
        {
            overheadHpDisplay.SetPredictedStats(predictedStats, setIsPredictedDespawned);
        }

        public void UpdateUnitVisiblity(bool isPlayerTurn)
        {
            overheadHpDisplay.UpdateVisiblity(isPlayerTurn);
        }
        
        /// <summary>
        /// An effect with the Default location is shown to everyone; one marked
        /// VisibleForSourcePlayerOnly is shown only when the given player applied it; one marked
        /// EnemyChallengeBuff goes to the separate challenge list; any other location is dropped.
        /// Because visibility is tested first and the locations are distinct values, each effect
        /// lands in at most one list.
        /// </summary>
        public void SetStatusEffects(IReadOnlyList<ClientUnitState.ClientUnitStatusEffectStateData> allStatusEffects,
            EntityHandle playerEntityHandle)
        {
            filteredStatusEffects.Clear();
            filteredChallengeBuffs.Clear();
            
            foreach (var statusEffect in allStatusEffects)
            {
                var location = statusEffect.statusEffectData.GetVisualizeInUILocation();
                
                var isVisible = location == VisualizeInUILocation.Default ||
                        (location == VisualizeInUILocation.VisibleForSourcePlayerOnly &&
                         statusEffect.sourceEntHandle == playerEntityHandle);

                var isChallengeBuff = location ==VisualizeInUILocation.EnemyChallengeBuff;

                if (isVisible)
                {
                    filteredStatusEffects.Add(statusEffect);
                }
                else if (isChallengeBuff)
                {
                    filteredChallengeBuffs.Add(statusEffect);
                }
            }

            // Hashes the filtered lists after filtering. The display is rebuilt only when what
            // would be shown has changed, not every time the raw list is re-sent.
            // AttachedEntityHandle is not part of the hash, so only Clear forces a refresh for a
            // new entity.
            var verifyHash = new VerifyHash(null);
            verifyHash.AdvanceList(filteredStatusEffects);
            verifyHash.AdvanceList(filteredChallengeBuffs);
            var currentHash = verifyHash.hash;
            
            if (lastStatusEffectHash != currentHash)
            {
                lastStatusEffectHash = currentHash;
                overheadStatusEffectDisplay.SetStatusEffects(AttachedEntityHandle, 
                    filteredStatusEffects, filteredChallengeBuffs);
            }
        }

        /// <summary>
        /// Sets the active flag directly; it takes effect at the next
        /// SetVisibleIfAnyComponentActive.
        /// </summary>
        public void ForceStatusEffectDisplayEnabled()
        {
            overheadStatusEffectDisplay.IsActive = true;
        }

        public void SetTotemAuras(IReadOnlyList<ClientTotemState.ClientTotemInnerAuraStateData> totemAuraStates)
        {
            overheadStatusEffectDisplay.SetTotemAuras(AttachedEntityHandle, totemAuraStates);
        }

        /// <summary>
        /// Acts only when the status display holds totem auras and nothing else; otherwise the
        /// caller's flag is ignored, and the status effects stay under their normal visibility.
        /// </summary>
        public void SetUnitDisplayTotems(bool setUnitDisplayTotems)
        {
            if (!overheadStatusEffectDisplay.GetOnlyContainsTotems())
            {
                return;
            }
            
            var wasActive = overheadStatusEffectDisplay.IsActive;
            overheadStatusEffectDisplay.IsActive = setUnitDisplayTotems;
            // The unhover is triggered only on an active-to-hidden transition, so the display can
            // run its unhover handling for an element that is disappearing.
            if (wasActive && !setUnitDisplayTotems)
            {
                overheadStatusEffectDisplay.TryTriggerUnhover();
            }
        }

        public void ShowChatter(EventShowChatter ev)
        {
            chatterDisplay.IsActive = true;
            // The whole object is enabled here, because chatter can arrive while the overhead is
            // hidden, for example right after Clear.
            gameObject.SetActive(true);
            chatterDisplay.Show(ev);
        }

        public void HideChatter()
        {
            chatterDisplay.Clear();
            chatterDisplay.IsActive = false;
        }

        public void UpdateChattingVisibility(bool setIsChatting, bool setIsSubmittingFeedback, bool setIsUnitDisconnected)
        {
            // Priority order: a chatter bubble whose GameObject is active suppresses the indicator
            // (None), then disconnected, then chatting, then submitting feedback. Example: a unit
            // that is disconnected and chatting, with no bubble, shows Disconnected.
            var state = InteractableQuestDisplay.ChattingState.None;
            if (chatterDisplay.gameObject.activeSelf)
            {
                state = InteractableQuestDisplay.ChattingState.None;
            }
            else if(setIsUnitDisconnected)
            {
                state = InteractableQuestDisplay.ChattingState.Disconnected;
            }
            else if (setIsChatting)
            {
                state = InteractableQuestDisplay.ChattingState.Chatting;
            }
            else if (setIsSubmittingFeedback)
            {
                state = InteractableQuestDisplay.ChattingState.SubmittingFeedback;
            }
            interactableQuestDisplay.SetChattingState(state);
            // Sets the quest display's active flag directly from the chatting state, so a None
            // state hides the quest display here as well.
            interactableQuestDisplay.IsActive = state != InteractableQuestDisplay.ChattingState.None;
        }

        public void DisableQuestAndDialogueVisibility()
        {
            questAndDialogueVisibilityEnabled = false;
            interactableQuestDisplay.IsActive = false;
        }

        public void EnableQuestAndDialogueVisibility()
        {
            questAndDialogueVisibilityEnabled = true;
            // Re-runs the quest display's own visibility check, showing whatever state was
            // recorded while visibility was disabled.
            interactableQuestDisplay.ShowIfNecessary();
        }
        
        public void UpdateQuestAndDialogueVisibility(EventUpdateQuestAndDialogueVisibility ev, AssetLibrary assetLibrary)
        {
            // Sources are checked in priority order: turn-in, then accept, then awaiting
            // interaction, then special dialogue, then plain dialogue, then the interactable's own
            // prompt. Example: an event carrying both a quest to accept and available dialogue
            // yields QuestAvailable. Only the three quest branches read RunOnly and the seasonal
            // UI flag; the other branches keep both false.
            var state = InteractableQuestDisplay.QuestState.None;
            var runOnly = false;
            var useSeasonalAlternateUi = false;
            
            if (ev.QuestReadyToTurnIn != null)
            {
                state = InteractableQuestDisplay.QuestState.QuestCanBeTurnedIn;
                runOnly = ev.QuestReadyToTurnIn.RunOnly;
                useSeasonalAlternateUi =
                    QuestHelper.ShouldQuestUseSeasonalUI(ev.QuestReadyToTurnIn, assetLibrary);
            }
            else if (ev.QuestReadyToAccept != null)
            {
                state = InteractableQuestDisplay.QuestState.QuestAvailable;
                runOnly = ev.QuestReadyToAccept.RunOnly;
                useSeasonalAlternateUi =
                    QuestHelper.ShouldQuestUseSeasonalUI(ev.QuestReadyToAccept, assetLibrary);
            }
            else if (ev.QuestAwaitingInteraction != null)
            {
                state = InteractableQuestDisplay.QuestState.QuestObjectiveAwaitingInteraction;
                runOnly = ev.QuestAwaitingInteraction.RunOnly;
                useSeasonalAlternateUi =
                    QuestHelper.ShouldQuestUseSeasonalUI(ev.QuestAwaitingInteraction, assetLibrary);
            }
            else if (ev.SpecialDialogueAvailable)
            {
                state = InteractableQuestDisplay.QuestState.QuestObjectiveAwaitingInteraction;
            }
            else if (ev.DialogueAvailable)
            {
                state = InteractableQuestDisplay.QuestState.DialogueAvailable;
            } 
            else if (ev.InteractableStateRequestsInteractionPrompt)
            {
                state = InteractableQuestDisplay.QuestState.QuestObjectiveAwaitingInteraction;
            }
            
            interactableQuestDisplay.SetQuestState(state, runOnly, useSeasonalAlternateUi);
            
            // The state above is stored even when visibility is disabled, so
            // EnableQuestAndDialogueVisibility can show it later.
            if (questAndDialogueVisibilityEnabled)
            {
                interactableQuestDisplay.ShowIfNecessary();
            }
        }

        public void UpdateUnlockVisibility(EventUnlockAvailabilityUpdated ev)
        {
            var state = InteractableQuestDisplay.QuestState.None;
            var runOnly = false;
            var useSeasonalAlternateUi = false;
            // RunOnly and the seasonal UI flag are always false here; the state is either
            // UnlocksAvailable or None.
            if (ev.AreUnlocksAvailable)
            {
                state = InteractableQuestDisplay.QuestState.UnlocksAvailable;
            }
            
            interactableQuestDisplay.SetQuestState(state, runOnly, useSeasonalAlternateUi);
            // Sets the active flag directly instead of calling ShowIfNecessary, so this path
            // ignores questAndDialogueVisibilityEnabled.
            interactableQuestDisplay.IsActive = state != InteractableQuestDisplay.QuestState.None;
        }

        public void UpdateTutorialHighlightVisibility(bool shouldBeVisible)
        {
            tutorialHighlightDisplay.IsActive = shouldBeVisible;
        }

        public bool GetHasSetUnitIdentification()
        {
            return unitIdentificationDisplay.IsSet;
        }

        public void SetUnitIdentification(string setDisplayName, int setLevel, string difficultyLevelGuid, bool isInHub)
        {
            unitIdentificationDisplay.Set(setDisplayName, setLevel, difficultyLevelGuid, isInHub);
        }

        public void SetUnitIdentificationInCombat(bool isInCombat)
        {
            // The identification widget is shown only outside combat.
            unitIdentificationDisplay.IsActive = !isInCombat;
        }

        public void ClearUnitIdentification()
        {
            unitIdentificationDisplay.Clear();
        }

        public bool IsCostedNameplateSet()
        {
            return costedNameplateDisplay.IsSet();
        }

        public void SetCostedNameplate(InteractableData interactableData)
        {
            // Uses the localization state stored by Initialize.
            costedNameplateDisplay.Set(interactableData, localizationRo);
            costedNameplateDisplay.IsActive = true;
        }

        public void ClearCostedNameplate()
        {
            costedNameplateDisplay.Clear();
            costedNameplateDisplay.IsActive = false;
        }
        #endregion

        #region Banners

        public void SetVillainDisplay(VillainData villainData, StatusEffectData setChallengeBuffData, 
            WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            overheadVillainDisplay.Set(AttachedEntityHandle, villainData, setChallengeBuffData, 
                localizationRo, worldStateRo, assetLibrary);
        }

        public void ClearVillainDisplay()
        {
            overheadVillainDisplay.Clear();
            overheadVillainDisplay.IsActive = false;
        }

        /// <summary>
        /// A hover shows the villain banner only when it has data; the combined flag is both
        /// applied and returned. Example: hovering an unset banner returns false and keeps it
        /// hidden. The node, book, run start and class select hover methods below follow the same
        /// rule.
        /// </summary>
        public bool SetVillainHovered(bool isHovered)
        {
            isHovered &= overheadVillainDisplay.IsSet;
            overheadVillainDisplay.IsActive = isHovered;
            
            return isHovered;
        }

        /// <summary>
        /// Passes the localization argument given here, which shadows the field stored by
        /// Initialize.
        /// </summary>
        public void SetNodeDisplay(string titleKey, string description, string assetAddressIcon, LocalizationSystem.State.IReadonly localizationRo)
        {
            overheadNodeDisplay.Set(AttachedEntityHandle, titleKey, description, assetAddressIcon, localizationRo);
        }

        public void ClearNodeDisplay()
        {
            overheadNodeDisplay.Clear();
            overheadNodeDisplay.IsActive = false;
        }

        public bool SetNodeHovered(bool isHovered)
        {
            isHovered &= overheadNodeDisplay.IsSet;
            overheadNodeDisplay.IsActive = isHovered;
            
            return isHovered;
        }

        public UnityEngine.Localization.LocalizedString GetMultipleRewardsFormat()
        {
            return overheadNodeDisplay.MultipleRewardsFormat;
        }

        public void SetBookDisplay(Stage stageData, StageMutatorData stageMutatorData, CurrencyType currencyRewardType, RunType runType, 
            WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            overheadBookDisplay.Set(AttachedEntityHandle, stageData, stageMutatorData, currencyRewardType, runType, 
                localizationRo, worldStateRo, assetLibrary);
        }

        /// <summary>
        /// Only clears the content; the active flag is left for SetBookHovered to change.
        /// ClearRunStartDisplay and ClearClassSelectDisplay do the same.
        /// </summary>
        public void ClearBookDisplay()
        {
            overheadBookDisplay.Clear();
        }

        public bool SetBookHovered(bool isHovered)
        {
            isHovered &= overheadBookDisplay.IsSet;
            overheadBookDisplay.IsActive = isHovered;
            
            return isHovered;
        }

        public void SetRunType(RunType runType, bool isChallengeRun)
        {
            overheadRunStartDisplay.Set(runType, isChallengeRun);
        }

        public void ClearRunStartDisplay()
        {
            overheadRunStartDisplay.Clear();
        }

        public bool SetRunStartHovered(bool isHovered)
        {
            isHovered &= overheadRunStartDisplay.IsSet;
            overheadRunStartDisplay.IsActive = isHovered;
            
            return isHovered;
        }

        public void SetClassSelectDisplay(CharacterClassData characterClassData, TrinketData trinketData, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            overheadClassSelectDisplay.Set(AttachedEntityHandle, characterClassData, trinketData,
                localizationRo, worldStateRo, assetLibrary);
        }

        public void ClearClassSelectDisplay()
        {
            overheadClassSelectDisplay.Clear();
        }

        public bool SetClassSelectHovered(bool isHovered)
        {
            isHovered &= overheadClassSelectDisplay.IsSet;
            overheadClassSelectDisplay.IsActive = isHovered;
            
            return isHovered;
        }
        #endregion
        
        public void SetPlayerDamageDisplay(bool inCombat, int incomingHpDamage, int incomingAbilityHpDamage, 
            bool isDead)
        {
            // The widget is active only during combat, and the inCombat flag is also passed on to
            // it.
            overheadPlayerDamageDisplay.IsActive = inCombat;
            // Incoming damage is negated before display: 12 incoming HP damage is passed as -12.
            overheadPlayerDamageDisplay.Set(inCombat, incomingHpDamage * -1, incomingAbilityHpDamage * -1, 
                isDead);
        }

        /// <summary>
        /// Returns false at once when neither the status effect display nor the HP display is
        /// active. Otherwise only the status effect display is offered the input, even if just the
        /// HP display is active, and the result reports whether that display used it.
        /// </summary>
        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            if (overheadStatusEffectDisplay.IsActive == false && overheadHpDisplay.IsActive == false)
            {
                return false;
            }
            
            if (overheadStatusEffectDisplay.ApplyScreenInput(inputSignal))
            {
                return true;
            }

            return false;
        }
    }
}
