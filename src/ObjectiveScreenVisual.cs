/*
 * Renders the quest tracker list of objectives. Set first animates out pooled items whose quest
 * has moved to a different objective, then hides the rest. It then rebuilds the list by building
 * text in a shared StringBuilder and handing it to pooled ObjectiveItemUI items. Each item's Set
 * takes the running height and returns the next one, so items stack in the order they are
 * produced. A default hint entry showing the logbook keybinding is placed one frame later, only
 * when it was requested and no non-run-only quest was rendered.
 */
using DG.Tweening;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace LansaLix
{
    public sealed class ObjectiveScreenVisual : BaseScreenVisual
    {
        public const string ResourceName = "ObjectiveScreenVisual";
        
        /// <summary>
        /// Tint for the rich-text color tag that wraps the name of a run-only quest in the
        /// simplified view.
        /// </summary>
        [SerializeField]
        private Color runOnlyQuestObjectiveColor = Color.black;
        
        /// <summary>
        /// Scratch buffer shared by the text-building methods. Each of them clears it before
        /// building, so text left from an earlier quest never reaches the next one.
        /// </summary>
        private readonly StringBuilder sb = new StringBuilder();

        private const int UnsetIndex = -1;
        
        [SerializeField] 
        private ObjectiveItemUI objectiveItemPrefab = null;

        /// <summary>
        /// Progress format filled through its "numerator" and "denominator" variables by
        /// AppendProgress, for example 3 and 5.
        /// </summary>
        [SerializeField]
        private UnityEngine.Localization.LocalizedString completionFormatLocString;
        /// <summary>
        /// Shown instead of a count once progress reaches the requirement, and after the quest name
        /// when a quest has no current objective.
        /// </summary>
        [SerializeField]
        private UnityEngine.Localization.LocalizedString fullyCompleteTextLocString;
        /// <summary>
        /// Suffix appended inside the blockedObjective style span when a sub-objective does not
        /// allow completion.
        /// </summary>
        [SerializeField]
        private UnityEngine.Localization.LocalizedString objectiveBlockedTextLocString;
        /// <summary>
        /// Hint text for the default entry; its "keyName" variable receives the description of the
        /// logbook keybinding.
        /// </summary>
        [SerializeField]
        private UnityEngine.Localization.LocalizedString defaultObjectiveTextLocString;
        [SerializeField]
        private UnityEngine.Localization.LocalizedString itemDraftRewardAvailableTextLocString;
        
        /// <summary>
        /// Created on the first Set call from objectiveItemPrefab. Holds every quest item,
        /// including items that are still animating out.
        /// </summary>
        private PrefabPoolingHelper<ObjectiveItemUI> objectivePoolingHelper;
        
        /// <summary>
        /// Localization state from the last Set call, used by every LocalizeSafe call while
        /// building text.
        /// </summary>
        private LocalizationSystem.State.IReadonly localizationRo;
        
        /// <summary>
        /// Running vertical offset. Set resets it to zero, and each item's Set return value
        /// advances it, so later items are placed below earlier ones. The delayed default entry
        /// reads it after all quests have been placed.
        /// </summary>
        private float currentHeight = 0.0f;
        
        /// <summary>
        /// Instantiated directly rather than through the pool, so the pool lookups and the
        /// deactivation loop in Set never reuse or hide it.
        /// </summary>
        private ObjectiveItemUI defaultObjective;

        /// <summary>
        /// Becomes true only for quests that are not run-only, and decides whether the default
        /// entry may appear.
        /// </summary>
        private bool hasAnyQuestRendered;
        
        /// <summary>
        /// At most one default-entry coroutine is pending at a time. Set and destruction stop it
        /// before it can act on outdated state.
        /// </summary>
        private Coroutine keybindRefreshCoroutine;

        public override string GetResourceName()
        {
            return ResourceName;
        }

        protected override void OnDestroyInternal()
        {
            KillKeybindCoroutine();
        }

        /// <summary>
        /// Stops the pending default-entry coroutine, if there is one, and clears the handle so a
        /// second call does nothing.
        /// </summary>
        private void KillKeybindCoroutine()
        {
            if (keybindRefreshCoroutine != null)
            {
                StopCoroutine(keybindRefreshCoroutine);
                keybindRefreshCoroutine = null;
            }
        }

        /// <summary>
        /// Rebuilds the whole list, and the order of steps matters. Animate-out must see each
        /// item's old quest and objective before the deactivation loop and UpdateQuests reassign
        /// them. hasAnyQuestRendered must also be reset before UpdateQuests, so the final check
        /// reflects only this call.
        /// </summary>
        public void Set(List<ActiveQuestInfo> activeQuestInfos,
            List<(QuestData, EntityHandle)> pendingItemDraftRewardsForQuests,
            bool showDefaultObjective,
            bool isInCombat,
            LocalizationSystem.State.IReadonly setLocalizationRo)
        {
            // Layout starts again from the top on every call.
            currentHeight = 0.0f;
            if (objectivePoolingHelper == null)
            {
                objectivePoolingHelper = new PrefabPoolingHelper<ObjectiveItemUI>(this.objectiveItemPrefab);
            }

            localizationRo = setLocalizationRo;

            // Do animations first, since we want to use the current UI state to figure out animations.
            AnimateFinishedObjectivesOut(activeQuestInfos);
            
            // Deactivate all instances that weren't animated out.
            foreach (var objective in objectivePoolingHelper.GetInstances())
            {
                // Items that are animating out stay active so their animation can finish.
                // FindOrCreateObjectiveItemUI skips them for reuse, and ShouldObjectiveAnimateIn
                // uses them to start the animate-in of their quest's new entry.
                if (!objective.IsAnimatingOut)
                {
                    objective.gameObject.SetActive(false);
                }
            }
            
            hasAnyQuestRendered = false;
            // Cancels any default entry still waiting from a previous call before a new one is
            // scheduled below.
            KillKeybindCoroutine();
            
            UpdateQuests(activeQuestInfos, pendingItemDraftRewardsForQuests, isInCombat);
            // The condition is evaluated now, after every quest has been placed. For example, with
            // showDefaultObjective true and only run-only quests rendered, the hint still appears,
            // stacked below them.
            keybindRefreshCoroutine = StartCoroutine(SetDefaultObjectiveState(showDefaultObjective && !hasAnyQuestRendered));
        }

        /// <summary>
        /// Waits one frame, then hides the default entry. When isActive is true, it fills in the
        /// logbook keybinding and places the entry at the current running height.
        /// </summary>
        private IEnumerator SetDefaultObjectiveState(bool isActive)
        {
            yield return null;
            
            if (defaultObjective == null)
            {
                defaultObjective = Instantiate(objectiveItemPrefab, this.transform);
            }
            
            defaultObjective.gameObject.SetActive(false);
            if (isActive)
            {
                // Placeholder keybinding used when there is no app binding or no localization
                // state.
                string keybindDesc = "?";
                if(_appBinding != null && localizationRo != null)
                {
                    var iga = _appBinding.GetInputSystemGameUIAccess();
                    var lsro = _appBinding.GetLocalizationSystemRo();
                    keybindDesc = LocalizationSystemHelper.GetKeybindingDesc(GameInputName.LogbookScreen, lsro, iga);
                }

                LocalizationHelper.SetStringVariable(defaultObjectiveTextLocString, "keyName", keybindDesc);
                string formattedString = defaultObjectiveTextLocString.GetLocalizedString();
                // Placed below whatever height UpdateQuests left, because currentHeight is not
                // reset in this coroutine.
                currentHeight = defaultObjective.Set(formattedString, currentHeight);
                defaultObjective.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Takes an item for this quest and objective, writes the text into it at the running
        /// height, and advances currentHeight with the item's return value. isComplete is passed
        /// through to the item.
        /// </summary>
        private void PositionOrCreateObjective(QuestData questData, QuestObjectiveData questObjectiveData, string description, bool isComplete, bool isInCombat)
        {
            if (objectivePoolingHelper == null)
            {
                Log.Error(LogGroups.UI, $"The objective pooling helper is null. Cannot proceed with rendering the objective screen.");
                return;
            }
            
            // The quest and objective pair is the lookup key, so an item already showing the same
            // objective can be reused in place.
            var objectiveItem = FindOrCreateObjectiveItemUI(questData, questObjectiveData, this.transform);
            if (objectiveItem == null)
            {
                Log.Error(LogGroups.UI, $"Cannot get {nameof(ObjectiveItemUI)} (num UIs in pool: {objectivePoolingHelper.GetNumInstances()})");
                return;
            }
            
            // Rendering a run-only quest would show the quest tracker, and we don't want to do this in the MGD.
            if (questData.RunOnly == false)
            {
                // Records that a regular quest is on screen, which suppresses the default entry.
                this.hasAnyQuestRendered = true;
            }

            this.currentHeight = objectiveItem.Set(questData, questObjectiveData, description, isComplete, currentHeight);
            // Animates in only when an older entry of the same quest is leaving, which means the
            // quest moved to a new objective. The IsAnimatingIn check keeps a running animation
            // from restarting.
            if (ShouldObjectiveAnimateIn(questData) && objectiveItem.IsAnimatingIn == false)
            {
                objectiveItem.AnimateIn();
            }
        }
        
        /// <summary>
        /// Places the "reward available" line for a quest with a pending item draft. The item is
        /// keyed by the quest with a null objective, and the handle of the entity holding the draft
        /// is passed to it along with isInCombat.
        /// </summary>
        private void PositionOrCreateItemDraftQuestReward(QuestData questData, EntityHandle itemDraftContextHandle, bool isInCombat)
        {
            if (objectivePoolingHelper == null)
            {
                Log.Error(LogGroups.UI, $"The objective pooling helper is null. Cannot proceed with rendering the objective screen.");
                return;
            }
            
            var objectiveItem = FindOrCreateObjectiveItemUI(questData, null, this.transform);
            if (objectiveItem == null)
            {
                Log.Error(LogGroups.UI, $"Cannot get {nameof(ObjectiveItemUI)} (num UIs in pool: {objectivePoolingHelper.GetNumInstances()})");
                return;
            }

            this.currentHeight = objectiveItem.Set(questData, null, itemDraftContextHandle, itemDraftRewardAvailableTextLocString.GetLocalizedString(), false, isInCombat, currentHeight);
            if (ShouldObjectiveAnimateIn(questData) && objectiveItem.IsAnimatingIn == false)
            {
                objectiveItem.AnimateIn();
            }
        }
        
        /// <summary>
        /// Walks the pool in order and returns the first instance that is either inactive or
        /// already showing the same quest and objective without animating out. If none qualifies, a
        /// new instance is created under parent. Because Set hides every non-animating item first,
        /// the only active, non-animating items here are ones already taken during the same pass.
        /// </summary>
        private ObjectiveItemUI FindOrCreateObjectiveItemUI(QuestData questData, QuestObjectiveData questObjectiveData, Transform parent)
        {
            if (objectivePoolingHelper == null)
            {
                Log.Error(LogGroups.UI, $"Trying to find or create {nameof(ObjectiveItemUI)} but {nameof(objectivePoolingHelper)} is null");
                return null;
            }
            
            foreach (var objectiveItem in objectivePoolingHelper.GetInstances())
            {
                // Not active, so just prepare it and return it.
                if (!objectiveItem.gameObject.activeSelf)
                {
                    objectiveItem.gameObject.SetActive(true);
                    return objectiveItem;
                }
                // Already active, so check whether it matches the quest data we're looking for.
                if (objectiveItem.QuestData == questData && objectiveItem.QuestObjectiveData == questObjectiveData && !objectiveItem.IsAnimatingOut)
                {
                    objectiveItem.gameObject.SetActive(true);
                    return objectiveItem;
                }
            }

            return objectivePoolingHelper.InstantiateNew(parent);
        }

        /// <summary>
        /// Produces entries in a fixed order, which is also their top-to-bottom order. Regular
        /// quests (neither passive nor run-only) come first in full detail, then passive or
        /// run-only quests in verbose or simplified form, then one reward line for each pending
        /// item draft.
        /// </summary>
        private void UpdateQuests(IReadOnlyList<ActiveQuestInfo> activeQuests, IReadOnlyList<(QuestData, EntityHandle)> pendingItemDraftRewardsForQuests, bool isInCombat)
        {
            // The pooled list is returned to GenericPools when the using block ends, and it serves
            // both queries.
            using (GenericPools.GetList(out List<ActiveQuestInfo> matching))
            {
                ObjectivesHelper.FindQuestsMatchingCriteria(activeQuests, matching, i => i.QuestData.Passive == false && i.QuestData.RunOnly == false);
                if (matching.Count > 0)
                {
                    foreach (var questInfo in matching)
                    {
                        AppendQuestState(questInfo, isInCombat);
                    }
                }
            
                ObjectivesHelper.FindQuestsMatchingCriteria(activeQuests, matching, i => i.QuestData.Passive || i.QuestData.RunOnly);
                if (matching.Count > 0)
                {
                    foreach (var questInfo in matching)
                    {
                        // Passive and run-only quests get the full sub-objective view only when
                        // QuestHelper asks for it; otherwise they get the one-line form.
                        if (QuestHelper.ShouldQuestUseVerboseViewInUI(questInfo.QuestData))
                        {
                            AppendQuestState(questInfo, isInCombat);
                        }
                        else
                        {
                            AppendQuestStateSimplified(questInfo, isInCombat);
                        }
                    }
                }

                foreach (var pendingItemDraftRewardQuest in pendingItemDraftRewardsForQuests)
                {
                    var questData = pendingItemDraftRewardQuest.Item1;
                    var entityWithPendingDraft = pendingItemDraftRewardQuest.Item2;
                    PositionOrCreateItemDraftQuestReward(questData, entityWithPendingDraft, isInCombat);
                }
            }
        }

        /// <summary>
        /// Builds one line per quest. The line is the quest name, or the objective text for passive
        /// quests that opt in, tinted for run-only quests. A count or completion text follows. The
        /// whole line is wrapped in the blockedObjective style when the last sub-objective does not
        /// allow completion.
        /// </summary>
        private void AppendQuestStateSimplified(ActiveQuestInfo questInfo, bool isInCombat)
        {
            sb.Clear();

            SubObjectiveProgressInfo subObjectiveProgressInfo = null;
            // Sub-objectives are read only when there is a current objective. Otherwise
            // subObjectiveProgressInfo stays null, which also means no blocked style is opened
            // below.
            if (questInfo.CurrentObjective != null)
            {
                foreach (var subObjective in questInfo.SubObjectiveProgress)
                {
                    // NOTE: Only the last sub-objective is used.
                    subObjectiveProgressInfo = subObjective;
                }
            }
            
            if(subObjectiveProgressInfo != null)
            {
                if (!subObjectiveProgressInfo.IsCompletionAllowed)
                {
                    sb.Append("<style=\"blockedObjective\">");
                }
            }
            
            var turnInObjectiveText = LocalizationSystemHelper.LocalizeSafe(localizationRo, questInfo.QuestData.TurnInObjectiveText);
            // A quest with no current objective but with turn-in text shows that text alone,
            // without name, color or completion text. sb is left as it is here, since every
            // builder clears it before use.
            if(questInfo.CurrentObjective == null && string.IsNullOrEmpty(turnInObjectiveText) == false)
            {
                sb.Append(turnInObjectiveText);
                
                PositionOrCreateObjective(questInfo.QuestData, questInfo.CurrentObjective, sb.ToString().Trim(), false, isInCombat);
                return;
            }
            
            //Prepend color for run quests
            if (questInfo.QuestData.RunOnly)
            {
                // The color comes from the serialized field, converted to an RGB hex string for
                // the rich-text tag.
                sb.Append($"<color=#{ColorHelper.ToHtmlStringRGB(runOnlyQuestObjectiveColor)}>");
            }
            
            // Passive quests flagged UseObjectiveTextIfPassive show objective text instead of the
            // quest name: the composite description if there is one, otherwise the last
            // sub-objective's description. With neither, an error is logged and the quest gets no
            // entry.
            if (questInfo.QuestData.UseObjectiveTextIfPassive && questInfo.QuestData.Passive)
            {
                if (questInfo.CurrentObjective != null && questInfo.CurrentObjective.IsCompositeObjective)
                {
                    sb.Append(LocalizationSystemHelper.LocalizeSafe(localizationRo, questInfo.CurrentObjective.CompositeObjectiveDescription));
                }
                else if (subObjectiveProgressInfo != null)
                {
                    sb.Append(LocalizationSystemHelper.LocalizeSafe(localizationRo, subObjectiveProgressInfo.SubObjectiveData.Description));
                }
                else
                {
                    Log.Error(LogGroups.Gameplay, "Cannot find a valid subObjective for " + questInfo.QuestData.GetGuid());
                    sb.Clear();
                    return;
                }
            }
            else
            {
                sb.Append(LocalizationSystemHelper.LocalizeSafe(localizationRo, questInfo.QuestData.NameKey));
            }
            
            //Append color close tag for run quests
            if (questInfo.QuestData.RunOnly)
            {
                sb.Append("</color>");
            }

            // If we don't have a current objective, we can only show the friendly, "Quest Complete!" text.
            if (questInfo.CurrentObjective != null)
            {
                var allCompleted = false;
                // A composite objective with a visible count shows the composite progress, and
                // allCompleted stays false on this path. Otherwise the last sub-objective supplies
                // the progress.
                if (questInfo.CurrentObjective.IsCompositeObjective &&
                    !questInfo.CurrentObjective.HideCompositveObjectiveCount )
                {
                    AppendProgress(sb, questInfo.GetProgressForCompositeObjective(questInfo.CurrentObjective),
                        questInfo.GetRequiredProgressForCompositeObjective(questInfo.CurrentObjective));
                }
                else if (subObjectiveProgressInfo != null)
                {
                    // Progress is clamped to the requirement so that over-progress still reads as
                    // complete. For example, Progress 7 with 5 required gives 5, allCompleted
                    // becomes true, and AppendProgress shows the fully-complete text instead of
                    // 7/5.
                    int adjustedProgress = Mathf.Min(subObjectiveProgressInfo.Progress,subObjectiveProgressInfo.RequiredProgressToComplete);
                    allCompleted = adjustedProgress >= subObjectiveProgressInfo.RequiredProgressToComplete;
                    if (subObjectiveProgressInfo.SubObjectiveData.ShowCount)
                    {
                        AppendProgress(sb, adjustedProgress, subObjectiveProgressInfo.RequiredProgressToComplete);
                    }
                }
                else
                {
                    Log.Error(LogGroups.Gameplay, "Cannot find a valid subObjective for " + questInfo.QuestData.GetGuid());
                    sb.Clear();
                    return;
                }

                // Closes the style span opened at the top under the same condition, so the tags
                // stay balanced.
                if (subObjectiveProgressInfo != null)
                {
                    if (!subObjectiveProgressInfo.IsCompletionAllowed)
                    {
                        sb.Append(objectiveBlockedTextLocString.GetLocalizedString());
                        sb.Append("</style>");
                    }
                }

                PositionOrCreateObjective(questInfo.QuestData, questInfo.CurrentObjective, sb.ToString().Trim(), allCompleted, isInCombat);
                sb.Clear();
            }
            else
            {
                // With no current objective and no turn-in text, the line is the quest name
                // followed by the fully-complete text, unless the quest is set to show its turn-in
                // as the objective.
                if (questInfo.QuestData.ShowTurnInAsObjective == false)
                {
                    sb.Append(fullyCompleteTextLocString.GetLocalizedString());
                }
                
                PositionOrCreateObjective(questInfo.QuestData, questInfo.CurrentObjective, sb.ToString().Trim(), false, isInCombat);
            }
        }

        /// <summary>
        /// Appends the fully-complete text when currentProgress has reached requiredProgress, and
        /// the localized fraction otherwise. A requirement of zero with non-negative progress
        /// always takes the first branch.
        /// </summary>
        private void AppendProgress(StringBuilder str, int currentProgress, int requiredProgress)
        {
            if (currentProgress >= requiredProgress)
            {
                str.Append(fullyCompleteTextLocString.GetLocalizedString());
                return;
            }
            
            // The variables are stored on the shared localized string, so they are set right
            // before GetLocalizedString. For example, 3 and 5 fill the format as 3 of 5.
            LocalizationHelper.SetIntVariable(completionFormatLocString, "numerator", currentProgress);
            LocalizationHelper.SetIntVariable(completionFormatLocString, "denominator", requiredProgress);
            var text = completionFormatLocString.GetLocalizedString();
            str.Append(text);
        }

        /// <summary>
        /// Builds the full view of a quest. A composite objective shows its description and an
        /// optional count. A plain objective shows only its first unfinished sub-objective. A quest
        /// with no current objective shows turn-in or pre-objective text. A quest that is complete
        /// with no current objective, or whose sub-objectives are all finished, adds no entry.
        /// </summary>
        private void AppendQuestState(ActiveQuestInfo questInfo, bool isInCombat)
        {
            if (questInfo.CurrentObjective != null)
            {
                if (questInfo.CurrentObjective.IsCompositeObjective)
                {
                    sb.Clear();
                    sb.Append(LocalizationSystemHelper.LocalizeSafe(localizationRo, questInfo.CurrentObjective.CompositeObjectiveDescription));
                    var currentProgress = questInfo.GetProgressForCompositeObjective(questInfo.CurrentObjective);
                    var requiredProgress = questInfo.GetRequiredProgressForCompositeObjective(questInfo.CurrentObjective);
                    
                    if (!questInfo.CurrentObjective.HideCompositveObjectiveCount)
                    {
                        AppendProgress(sb, currentProgress, requiredProgress);
                    }

                    // Not clamped here, so progress 6 of 5 also counts as completed.
                    var allCompleted = currentProgress >= requiredProgress;
                    PositionOrCreateObjective(questInfo.QuestData, questInfo.CurrentObjective, sb.ToString().Trim(), allCompleted, isInCombat);
                    sb.Clear();
                }
                else
                {
                    // Sub-objectives are taken in the order given. Blocked ones show no count even
                    // when ShowCount is set.
                    foreach (var subObjectiveProgressInfo in questInfo.SubObjectiveProgress)
                    {
                        var adjustedProgress = Mathf.Min(subObjectiveProgressInfo.Progress,subObjectiveProgressInfo.RequiredProgressToComplete);
                        var allCompleted = adjustedProgress >= subObjectiveProgressInfo.RequiredProgressToComplete;
                        var isBlocked = !subObjectiveProgressInfo.IsCompletionAllowed;
                        
                        sb.Clear();
                        
                        if (!allCompleted)
                        {
                            if (isBlocked)
                            {
                                sb.Append("<style=\"blockedObjective\">");
                            }
                            
                            sb.Append(LocalizationSystemHelper.LocalizeSafe(localizationRo, subObjectiveProgressInfo.SubObjectiveData.Description));
                            
                            if (!isBlocked && subObjectiveProgressInfo.SubObjectiveData.ShowCount)
                            {
                                AppendProgress(sb, adjustedProgress, subObjectiveProgressInfo.RequiredProgressToComplete);
                            }
                            
                            if (isBlocked)
                            {
                                sb.Append(objectiveBlockedTextLocString.GetLocalizedString());
                                sb.Append("</style>");
                            }

                            PositionOrCreateObjective(questInfo.QuestData, questInfo.CurrentObjective, sb.ToString().Trim(), allCompleted, isInCombat);
                            sb.Clear();
                            // Only one sub-objective is shown per quest.
                            break;
                        }
                    }
                }
            }
            else if (questInfo.IsComplete == false)
            {
                // A started quest with no current objective is waiting for turn-in; a quest that
                // has not started shows its pre-objective text.
                if (questInfo.IsStarted)
                {
                    var text = LocalizationSystemHelper.LocalizeSafe(localizationRo, questInfo.QuestData.TurnInObjectiveText);
                    PositionOrCreateObjective(questInfo.QuestData, questInfo.CurrentObjective, text, false, isInCombat);
                }
                else
                {
                    // This quest is actually still listed as "available" so display that message instead.
                    var text = LocalizationSystemHelper.LocalizeSafe(localizationRo, questInfo.QuestData.PreObjectiveText);
                    PositionOrCreateObjective(questInfo.QuestData, questInfo.CurrentObjective, text, false, isInCombat);
                }
            }
        }
        
        /// <summary>
        /// Returns true when an active pooled item for this quest is animating out, meaning the old
        /// objective is leaving and the new entry should animate in. Returns false before the pool
        /// exists.
        /// </summary>
        private bool ShouldObjectiveAnimateIn(QuestData questData)
        {
            if (objectivePoolingHelper == null)
            {
                return false;
            }

            foreach (var objectiveItem in objectivePoolingHelper.GetInstances())
            {
                if (objectiveItem.gameObject.activeSelf && 
                    objectiveItem.QuestData == questData && 
                    objectiveItem.IsAnimatingOut)
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// For each quest in the new list, every pooled item showing that quest with an objective
        /// other than the quest's current one starts animating out. Items for quests missing from
        /// the list are not animated here; Set simply hides them unless they are already animating
        /// out.
        /// </summary>
        private void AnimateFinishedObjectivesOut(List<ActiveQuestInfo> questInfos)
        {
            if (objectivePoolingHelper == null)
            {
                return;
            }

            foreach (var activeQuest in questInfos)
            {
                foreach (var objectiveItem in objectivePoolingHelper.GetInstances())
                {
                    if (activeQuest.QuestData == objectiveItem.QuestData)
                    {
                        if (activeQuest.CurrentObjective != objectiveItem.QuestObjectiveData)
                        {
                            objectiveItem.AnimateOut();
                        }
                    }
                }
            }
        }
    }
}
