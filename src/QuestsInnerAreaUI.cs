/*
 * Drives the quest screen's two panes: a left list of quest-set container buttons and a right list
 * of category panels for the selected set, both drawn from prefab pools that grow on demand and
 * are reused by index. Initialize creates the pools and stores the databases, and Set does nothing
 * until both exist; Set then redraws only when the quest data's hash changes. Button callbacks
 * feed the public Action fields and can move gamepad focus to the right pane. ResetScrollbars aims
 * the category scrollbar at a chosen quest, and ApplyScreenInput routes gamepad input between
 * panes.
 */
using UnityEngine.UI;
using System;
using UnityEngine;
using LansaLix.Ares.SharedSOs;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Localization.Components;
using LansaLix.EcsEventSystem;

namespace LansaLix {
    public sealed class QuestsInnerAreaUI : MonoBehaviour {
        [SerializeField] private RectTransform setButtonsScrollRt;
        [SerializeField] private ScrollRect setButtonsScrollRect;
        [SerializeField] private Scrollbar setButtonsScrollbar;
        [Range(0, 100)]
        [SerializeField] private float ySetBottomSpacing = 20f;

        [SerializeField] private RectTransform outerCategoriesRt;
        [SerializeField] private RectTransform categoriesScrollRt;
        [SerializeField] private ScrollRect categoriesScrollRect;
        [SerializeField] private Scrollbar categoriesScrollbar;
        [Range(0, 100)]
        [SerializeField] private float yCategorySpacing = 50f;

        [Space]
        [SerializeField] private LocalizeStringEvent questSetCategoryLocEvent;

        [SerializeField] private QuestSetContainerButtonUI questSetContainerButtonPrefab;
        [SerializeField] private QuestCategoryUI questCategoryPrefab;
        [SerializeField] private QuestTopItemUI questTopItemPrefab;
        [SerializeField] private float gamepadScrollPercentPerSecond = 30;

        /// <summary>
        /// Outward callbacks. The reward and tracking ones are copied into a category panel only
        /// when that panel is first instantiated, so reassigning them later does not reach panels
        /// that already exist.
        /// </summary>
        public Action<QuestSetContainerButtonUI> OnQuestSetContainerButtonSelected;
        public Action<QuestSetButtonUI> OnQuestSetButtonSelected;
        public Action<QuestData, bool> OnTrackQuestSelected;
        public Action<IItemable, InventoryItemUI> OnItemRewardHovered;
        public Action<AbilityData, InventoryItemUI> OnAbilityRewardHovered;
        public Action<CosmeticData, InventoryItemUI> OnCosmeticRewardHovered;
        public Action<long, HoverItemValueType, InventoryItemUI> OnValueRewardHovered;
        public Action OnRewardUnhovered;

        private PrefabPoolingHelper<QuestSetContainerButtonUI> questSetContainerButtonPoolingHelper;
        private PrefabPoolingHelper<QuestCategoryUI> questCategoryPoolingHelper;
        private PrefabPoolingHelper<QuestTopItemUI> questTopItemPoolingHelper;

        private ClientAssetDB clientAssetDb;
        private EventDB eventDb;
        private LocalizationSystem.State.IReadonly localizationRo;

        /// <summary>
        /// Hash of the data last drawn by Set; -1 before the first draw. An equal hash makes Set
        /// return without touching the UI.
        /// </summary>
        private int lastHash = -1;
        /// <summary>
        /// Selected set from the last Set. Compared by reference to decide whether to reset
        /// scrolling, and read by InnerResetScrollbars to find a category flagged scrollToQuest.
        /// </summary>
        private PlayerQuestSetWrapper lastSelectedSet;

        /// <summary>
        /// Pending delayed scrollbar reset; KillCoroutine stops it before a new one starts and when
        /// the object is destroyed.
        /// </summary>
        private UnityEngine.Coroutine scrollFixCoroutine;

        /// <summary>
        /// Last selectable the user chose or navigated onto; GetFirstGamepadSelectable returns it
        /// before looking at the pool.
        /// </summary>
        private UnityEngine.UI.Selectable currentlySelectedElement;

        /// <summary>
        /// Which pane holds gamepad focus. SelectQuest sets Right, and the B button while in Right
        /// returns focus to Left.
        /// </summary>
        private enum ScreenRegion
        {
            Left,
            Right,
        }

        private ScreenRegion currentScreenRegion;

        /// <summary>
        /// Picks the left-pane focus target: the remembered selection, else the first container
        /// button whose selectable is active, else the first pooled button even if inactive.
        /// Returns null when the pool is missing or empty.
        /// </summary>
        public Selectable GetFirstGamepadSelectable() {
            if (currentlySelectedElement != null) {
                return currentlySelectedElement;
            }
            
            if (questSetContainerButtonPoolingHelper != null && questSetContainerButtonPoolingHelper.GetNumInstances() > 0)
            {
                foreach (var questSetContainerButtonUI in questSetContainerButtonPoolingHelper.GetInstances())
                {
                    if (GameUIDriverButton.SelectableIsActive(questSetContainerButtonUI.GetGameUIButton().GetSelectable()))
                    {
                        return questSetContainerButtonUI.GetGameUIButton().GetSelectable();
                    }
                }

                QuestSetContainerButtonUI firstQuestSetContainerButtonUI = questSetContainerButtonPoolingHelper.GetInstances().FirstOrDefault();
                if (firstQuestSetContainerButtonUI != null) {
                    return firstQuestSetContainerButtonUI.GetGameUIButton().GetSelectable();
                }
            }

            return null;
        }
        
        private void OnDestroy() {
            KillCoroutine();
        }

        /// <summary>
        /// Clears the handle even when nothing was running, so a null handle always means no
        /// pending reset.
        /// </summary>
        private void KillCoroutine() {
            if (scrollFixCoroutine != null) {
                StopCoroutine(scrollFixCoroutine);
            }
            scrollFixCoroutine = null;
        }

        /// <summary>
        /// Pools are created only on the first call, so later calls reuse existing instances. The
        /// databases are stored before Set because Set returns early while any is null. Navigation
        /// is wired after Set so it includes buttons that Set just instantiated.
        /// </summary>
        public void Initialize(PlayerQuestsWrapper setPlayerQuestsWrapper, ClientAssetDB setClientAssetDb, EventDB setEventDb, LocalizationSystem.State.IReadonly setLocalizationRo, bool isOfflineMode) {
            if (questSetContainerButtonPoolingHelper == null) {
                questSetContainerButtonPoolingHelper = new PrefabPoolingHelper<QuestSetContainerButtonUI>(questSetContainerButtonPrefab);
            }

            if (questCategoryPoolingHelper == null) {
                questCategoryPoolingHelper = new PrefabPoolingHelper<QuestCategoryUI>(questCategoryPrefab);
            }

            if (questTopItemPoolingHelper == null) {
                questTopItemPoolingHelper = new PrefabPoolingHelper<QuestTopItemUI>(questTopItemPrefab);
            }

            clientAssetDb = setClientAssetDb;
            eventDb = setEventDb;
            localizationRo = setLocalizationRo;
            Set(setPlayerQuestsWrapper, isOfflineMode);
            
            InitializeGamepadNavigation();
        }
        
        /// <summary>
        /// Rebuilds both panes from the quest state. Returns early until Initialize has run, and
        /// when the hash is unchanged.
        /// </summary>
        public void Set(PlayerQuestsWrapper playerQuestsWrapper, bool isOfflineMode) {
            if (clientAssetDb == null || eventDb == null || localizationRo == null) {
                return;
            }
            if (questSetContainerButtonPoolingHelper == null) {
                return;
            }
            if (questTopItemPoolingHelper == null) {
                return;
            }
            if (questCategoryPoolingHelper == null) {
                return;
            }

            // Hashes the whole quest wrapper; an unchanged hash skips the rebuild.
            var verifyHash = new VerifyHash(null);
            verifyHash.Advance(playerQuestsWrapper);

            if (lastHash == verifyHash.hash) {
                return;
            }
            lastHash = verifyHash.hash;

            // index counts only the containers that are shown. Milestone and season-achievement
            // containers are skipped and take no pool slot, so slot numbers stay aligned with
            // shown containers.
            int index = -1;
            float y = 0f;
            foreach (var questSetContainerWrapper in playerQuestsWrapper.questSetContainerWrappers)
            {
                if (questSetContainerWrapper.ContainsMilestones() || questSetContainerWrapper.ContainsSeasonAchievements()) {
                    continue;
                }

                index++;

                {
                    // Grows the pool until slot index exists.
                    while (index >= questSetContainerButtonPoolingHelper.GetNumInstances()) {
                        questSetContainerButtonPoolingHelper.InstantiateNew(setButtonsScrollRt);
                    }

                    var questSetContainerButtonUI = questSetContainerButtonPoolingHelper.GetAtIndex(index);
                    if (questSetContainerButtonUI != null) {
                        // Callbacks are reassigned on every rebuild, so each lambda captures the
                        // container wrapper now in that slot, not one from an earlier draw.
                        questSetContainerButtonUI.OnQuestSetContainerButtonSelected = (selectedButton) =>
                        {
                            currentlySelectedElement = selectedButton.GetGameUIButton().GetSelectable();
                            OnQuestSetContainerButtonSelected?.Invoke(selectedButton);
                            if (questSetContainerWrapper.ContainsDailyQuests()) {
                                SelectQuest();
                            }
                        };
                        
                        // Navigating onto a container button counts as a selection only for
                        // daily-quest containers; for other containers nav enter does nothing.
                        questSetContainerButtonUI.OnQuestSetContainerButtonNavEnter = (selectedButton) =>
                        {
                            if (questSetContainerWrapper.ContainsDailyQuests()) {
                                currentlySelectedElement = selectedButton.GetGameUIButton().GetSelectable();
                                OnQuestSetContainerButtonSelected?.Invoke(selectedButton);
                            }
                        };
                        
                        // Choosing a set button also moves focus to the right pane through
                        // SelectQuest; merely navigating onto one only remembers and reports it.
                        questSetContainerButtonUI.OnQuestSetButtonSelected = (selectedContainer) =>
                        {
                            currentlySelectedElement = selectedContainer.GetGameUIButton().GetSelectable();
                            OnQuestSetButtonSelected?.Invoke(selectedContainer);
                            SelectQuest();
                        };

                        questSetContainerButtonUI.OnQuestSetButtonNavEnter= (selectedContainer) =>
                        {
                            currentlySelectedElement = selectedContainer.GetGameUIButton().GetSelectable();
                            OnQuestSetButtonSelected?.Invoke(selectedContainer);
                        };

                        // y is passed by reference so the button can advance the running offset,
                        // and spacing is added after each button.
                        questSetContainerButtonUI.Set(questSetContainerWrapper, playerQuestsWrapper.entityHandle, clientAssetDb, eventDb, localizationRo, ref y);
                        y += ySetBottomSpacing;
                    }
                }
            }

            // One more spacing closes the list, and the content height becomes the total. Example:
            // if the buttons and their spacing leave y at 180, the height is 200.
            y += ySetBottomSpacing;
            setButtonsScrollRt.sizeDelta = new Vector2(setButtonsScrollRt.sizeDelta.x, Mathf.Abs(y));

            // Every category panel is hidden first, and only those for the selected set are shown
            // again below. With no selected set, the right pane stays empty.
            foreach (var questCategoryUI in questCategoryPoolingHelper.GetInstances()) {
                questCategoryUI.gameObject.SetActive(false);
            }

            if (playerQuestsWrapper.TryGetSelectedQuestSetWrapper(out _, out PlayerQuestSetWrapper playerQuestSetWrapper)) {
                {
                    LocalizationHelper.SetLocalization(questSetCategoryLocEvent, playerQuestSetWrapper.questSetData.NameKey, playerQuestSetWrapper.questSetData.GetType());
                    LocalizationHelper.AddArgument(questSetCategoryLocEvent, localizationRo);
                }

                // Reference comparison: a different wrapper object counts as a different set and
                // triggers the scroll reset below.
                bool differentSet = lastSelectedSet != playerQuestSetWrapper;
                lastSelectedSet = playerQuestSetWrapper;

                // Panels stack downward from half a spacing below the top. Example: spacing 50 and
                // panel heights 300 and 200 put the panels at -25 and -375 and end at -625, so the
                // content height is 625.
                float categoryY = 0f;
                categoryY -= yCategorySpacing / 2f;
                var questCategoryWrappers = playerQuestSetWrapper.questCategoryWrappers;
                for (int i = 0; i < questCategoryWrappers.Count; i++) {
                    // Callbacks are handed over only when a panel is created; reused panels keep
                    // the ones they were given then.
                    while (i >= questCategoryPoolingHelper.GetNumInstances()) {
                        var questCategoryUI = questCategoryPoolingHelper.InstantiateNew(categoriesScrollRt);
                        {
                            questCategoryUI.OnTrackQuestSelected = OnTrackQuestSelected;
                            questCategoryUI.OnItemRewardHovered = OnItemRewardHovered;
                            questCategoryUI.OnAbilityRewardHovered = OnAbilityRewardHovered;
                            questCategoryUI.OnCosmeticRewardHovered = OnCosmeticRewardHovered;
                            questCategoryUI.OnValueRewardHovered = OnValueRewardHovered;
                            questCategoryUI.OnRewardUnhovered = OnRewardUnhovered;
                        }
                    }

                    var questCategoryWrapper = questCategoryWrappers[i];
                    var questCategoryInstanceUI = questCategoryPoolingHelper.GetAtIndex(i);
                    if (questCategoryInstanceUI != null) {
                        questCategoryInstanceUI.gameObject.SetActive(true);
                        questCategoryInstanceUI.Set(playerQuestsWrapper.entityHandle, playerQuestSetWrapper, questCategoryWrapper, playerQuestsWrapper.areQuestsUntracked, clientAssetDb, eventDb, localizationRo);
                        // The size is read after Set, so it reflects whatever height Set leaves on
                        // the panel.
                        var rt = questCategoryInstanceUI.GetRectTransform();
                        rt.anchoredPosition = new Vector2(0f, categoryY);
                        categoryY -= rt.sizeDelta.y + yCategorySpacing;
                    }
                }

                categoriesScrollRt.sizeDelta = new Vector2(categoriesScrollRt.sizeDelta.x, Mathf.Abs(categoryY));

                // Scrolls only when the selection changed, and leaves the set-button list where it
                // is.
                if (differentSet) {
                    ResetScrollbars(false);
                }
            }
        }

        /// <summary>
        /// Lets each category refresh its own navigation. It then links every active quest button,
        /// across all pooled categories in pool order, into one vertical chain and every active
        /// reward button into another.
        /// </summary>
        public void UpdateGamepadNavigationData() {
            // Pooled lists that are returned when the method exits.
            using var _ = GenericPools.GetList(out List<GameUIButton> enabledQuestButtons);
            using var __ = GenericPools.GetList(out List<GameUIButton> enabledRewardItemButtons);
            
            if (questCategoryPoolingHelper != null)
            {
                foreach (var questCategory in questCategoryPoolingHelper.GetInstances())
                {
                    questCategory.UpdateNavigationData();
                
                    foreach (var questItemUI in questCategory.QuestUIs)
                    {
                        if (questItemUI.GetGameUIButton().SelectableIsActive())
                        {
                            enabledQuestButtons.Add(questItemUI.GetGameUIButton());
                        }
                        
                        foreach (var inventoryItemUI in questItemUI.GetRewardItems())
                        {
                            if (inventoryItemUI.GetGameUIButton().SelectableIsActive())
                            {
                                enabledRewardItemButtons.Add(inventoryItemUI.GetGameUIButton());
                            }
                        }
                    }
                }
            }
            
            NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Vertical, enabledRewardItemButtons);
            NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Vertical, enabledQuestButtons);
        }
        
        /// <summary>
        /// Opens the wrapper to the quest. It then expands the selected shown container and
        /// searches its set buttons' sections for the quest. The first set button that holds it
        /// becomes the remembered selection and is reported, and the search stops; with no match
        /// nothing is reported.
        /// </summary>
        public void ExpandSelectedQuestData(PlayerQuestsWrapper playerQuestsWrapper, QuestData questData) {
            playerQuestsWrapper.OpenToQuestData(questData);

            if (questSetContainerButtonPoolingHelper == null || questCategoryPoolingHelper == null) {
                return;
            }

            // Same counting as in Set, so index addresses the same pool slot as the shown
            // container.
            int index = -1;
            
            foreach (var questSetContainerWrapper in playerQuestsWrapper.questSetContainerWrappers)
            {
                if (questSetContainerWrapper.ContainsMilestones() || questSetContainerWrapper.ContainsSeasonAchievements()) {
                    continue;
                }
                
                index++;
                
                var questSetContainerUI = questSetContainerButtonPoolingHelper.GetAtIndex(index);
                if (questSetContainerUI != null && questSetContainerWrapper.IsSelected()) {
                    playerQuestsWrapper.ExpandQuestSetContainer(questSetContainerWrapper.questSetContainerData);
                    if (questSetContainerUI.SubQuestButtonUIs != null) {
                        foreach (var questSetButtonInstanceUI in questSetContainerUI.SubQuestButtonUIs) {
                            if (questSetButtonInstanceUI.QuestSetData != null) {
                                foreach (var questSetSection in questSetButtonInstanceUI.QuestSetData.Sections) {
                                    foreach (var subQuestData in questSetSection.Quests) {
                                        if (subQuestData == questData) {
                                            currentlySelectedElement = questSetButtonInstanceUI.GetGameUIButton().GetSelectable();
                                            OnQuestSetButtonSelected?.Invoke(questSetButtonInstanceUI);
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes the daily-quest time left to every pooled container button.
        /// </summary>
        public void RefreshTimerLabels(TimeSpan dailyQuestTimeRemaining) {
            if (questSetContainerButtonPoolingHelper == null) {
                return;
            }

            foreach (var questSetContainerButtonInstanceUI in questSetContainerButtonPoolingHelper.GetInstances()) {
                questSetContainerButtonInstanceUI.RefreshTimerLabel(dailyQuestTimeRemaining);
            }
        }

        /// <summary>
        /// While the object is active, the reset runs in a coroutine after a two-frame wait;
        /// otherwise it runs at once, since an inactive object cannot start coroutines. Any pending
        /// reset is cancelled first, so only the latest request applies.
        /// </summary>
        public void ResetScrollbars(bool resetSetScrollbar = true) {
            KillCoroutine();
            if (gameObject.activeSelf) {
                scrollFixCoroutine = StartCoroutine(ResetScrollbarsCoroutine(resetSetScrollbar));
            } else {
                InnerResetScrollbars(resetSetScrollbar);
            }
        }

        /// <summary>
        /// Measuring waits two frames after the request, so the sizes and positions are read as
        /// they stand after those frames.
        /// </summary>
        private IEnumerator ResetScrollbarsCoroutine(bool resetSetScrollbar) {
            yield return null;
            yield return null;
            InnerResetScrollbars(resetSetScrollbar);
        }

        /// <summary>
        /// Chooses a target y, then maps it to a category scrollbar value. The target is a category
        /// flagged scrollToQuest, else the first tracked-quest position, else the first
        /// incomplete-quest position, else 0.
        /// </summary>
        private void InnerResetScrollbars(bool resetSetScrollbar) {
            if (resetSetScrollbar) {
                setButtonsScrollbar.value = 1f;
            }

            // Scrollable distance: content height minus viewport height, never below 0.
            // float.Epsilon keeps the division below from dividing by zero when the content fits.
            // Example: content 625 and viewport 400 give 225.
            float diff = Math.Max(categoriesScrollRt.sizeDelta.y - outerCategoriesRt.sizeDelta.y, 0f) + float.Epsilon;

            float incompleteLocalPosY = float.MaxValue;
            float trackableLocalPosY = float.MaxValue;
            float scrollToQuestY = float.MaxValue;

            bool anyIncompleteQuests = false;
            bool anyTrackableQuests = false;
            PlayerQuestSetSectionWrapper scrollToQuestWrapper = null;
            if (lastSelectedSet != null) {
                foreach (var categoryWrapper in lastSelectedSet.questCategoryWrappers)
                {
                    // The flag is cleared here, so a scroll-to request applies to one reset only;
                    // if several categories are flagged, the last one wins.
                    if (categoryWrapper.scrollToQuest) {
                        scrollToQuestWrapper = categoryWrapper;
                        categoryWrapper.scrollToQuest = false;
                    }
                }
            }

            if (questCategoryPoolingHelper != null) {
                for (int i = 0; i < questCategoryPoolingHelper.GetNumInstances(); ++i) {
                    var categoryUI = questCategoryPoolingHelper.GetAtIndex(i);
                    if (categoryUI != null) {
                        if (scrollToQuestWrapper != null && categoryUI.QuestSetSectionWrapper == scrollToQuestWrapper) {
                            scrollToQuestY = categoryUI.GetRectTransform().localPosition.y;
                        }

                        // Once one category reports an incomplete quest, later ones are not asked,
                        // so the position comes from the first reporting category in pool order.
                        // The tracked-quest search below works the same way.
                        if (!anyIncompleteQuests) {
                            var anyIncompleteQuestsSection = categoryUI.AreAnyQuestsIncomplete(out float value);
                            anyIncompleteQuests |= anyIncompleteQuestsSection;
                            if (!anyIncompleteQuestsSection) {
                                value = float.MaxValue;
                            }
                            incompleteLocalPosY = Mathf.Min(incompleteLocalPosY, value);
                        }

                        if (!anyTrackableQuests) {
                            var anyTrackableQuestsSection = categoryUI.AreAnyQuestsTracked(out float value);
                            anyTrackableQuests |= anyTrackableQuestsSection;
                            if (!anyTrackableQuestsSection) {
                                value = float.MaxValue;
                            }
                            trackableLocalPosY = Mathf.Min(trackableLocalPosY, value);
                        }
                    }
                }
            }

            float halfOuterCategoriesRtHeight = outerCategoriesRt.sizeDelta.y;
            float firstQuestPosY = scrollToQuestWrapper != null ? scrollToQuestY : anyTrackableQuests ? trackableLocalPosY : anyIncompleteQuests ? incompleteLocalPosY : 0f;

            float newRtPosY = firstQuestPosY;

            newRtPosY = Mathf.Abs(newRtPosY);

            // Example with diff 225: a target of -100 gives 100/225, about 0.44, and a scrollbar
            // value of about 0.56; a target of -300 clamps to 225, giving 1 and then 0.
            newRtPosY = Mathf.Clamp(newRtPosY, 0f, diff);
            float newValue = Mathf.Clamp01(newRtPosY / diff);
            float remainder = diff - newRtPosY;

            // True only when diff is tiny: with content that fits and a nonzero target, the
            // clamped position is Epsilon, so the value is 1 while the position is about 0.
            bool onBottom = Mathf.Approximately(newValue, 1f) && Mathf.Approximately(newRtPosY, 0f) && newRtPosY + remainder >= diff;

            if (onBottom) {
                newValue = 1f;
            } else if (Mathf.Approximately(newValue, 0f) && newRtPosY < halfOuterCategoriesRtHeight) {
                newValue = 0f;
            } else if (Mathf.Abs(firstQuestPosY) <= yCategorySpacing / 2f) {
                newValue = 0f;
            }

            // The computed fraction is inverted before it is written to the scrollbar.
            categoriesScrollbar.value = Mathf.Clamp01(1f - newValue);
        }

        /// <summary>
        /// Chains every pooled container button, each followed by its set buttons, into one
        /// vertical navigation list in pool order.
        /// </summary>
        private void InitializeGamepadNavigation() {
            using var _ = GenericPools.GetList(out List<GameUIButton> setButtons);
            if (questSetContainerButtonPoolingHelper != null)
            {
                foreach (var questSetUI in questSetContainerButtonPoolingHelper.GetInstances())
                {
                    setButtons.Add(questSetUI.GetGameUIButton());
                    
                    if (questSetUI.SubQuestButtonUIs != null)
                    {
                        foreach (var subQuestUI in questSetUI.SubQuestButtonUIs)
                        {
                            setButtons.Add(subQuestUI.GetGameUIButton());
                        }
                    }
                }
            }
        
            NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Vertical, setButtons);
        }
        
        /// <summary>
        /// Walks the categories from last to first in pool order. The first category in that walk
        /// to report a priority selectable wins and ends the walk; otherwise the first one
        /// reporting any quest selectable is used. Example: for A, B, C where only B has priority,
        /// C is recorded as the fallback and B wins. If neither kind is found, focus and region
        /// stay unchanged.
        /// </summary>
        private void SelectQuest()
        {
            Selectable firstValidSelectable = null;
            Selectable firstSelectableOfAnyKind = null;

            if (questCategoryPoolingHelper != null)
            {
                foreach (var instanceUI in questCategoryPoolingHelper.GetInstances().Reverse())
                {
                    var selectable = instanceUI.GetFirstGamepadSelectable(out bool prioritySelectable, out bool anyQuestSelectable);
                    if (selectable != null)
                    {
                        if (prioritySelectable && firstValidSelectable == null)
                        {
                            firstValidSelectable = selectable;
                            break;
                        }

                        if (anyQuestSelectable && firstSelectableOfAnyKind == null)
                        {
                            firstSelectableOfAnyKind = selectable;
                        }
                    }
                }
                
                if (firstValidSelectable != null)
                {
                    currentScreenRegion = ScreenRegion.Right;
                    NavigationHelper.SetNavigationSelectable(firstValidSelectable);
                }
                else if (firstSelectableOfAnyKind != null)
                {
                    currentScreenRegion = ScreenRegion.Right;
                    NavigationHelper.SetNavigationSelectable(firstSelectableOfAnyKind);
                }
            }
        }

        /// <summary>
        /// Returns true when the input is consumed. B in the right pane returns focus to the left
        /// pane. Otherwise each container button, then each category, is offered the signal; the
        /// first to accept it stops the search, and its returned transform is framed in the
        /// matching scroll view.
        /// </summary>
        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            if (currentScreenRegion == ScreenRegion.Right && inputSignal.InputName == GameInputName.BGeneric)
            {
                currentScreenRegion = ScreenRegion.Left;
                NavigationHelper.SetNavigationSelectable(GetFirstGamepadSelectable());
                return true;
            }

            if (questSetContainerButtonPoolingHelper != null)
            {
                foreach (var questSetContainerUI in questSetContainerButtonPoolingHelper.GetInstances())
                {
                    if (questSetContainerUI.ApplyScreenInput(inputSignal, out var rt))
                    {
                        if (rt != null)
                        {
                            setButtonsScrollRect.FrameElementInViewportForGamepad(rt);
                        }
                        
                        return true;
                    }
                }
            }

            if (questCategoryPoolingHelper != null)
            {
                foreach (var categoryUI in questCategoryPoolingHelper.GetInstances())
                {
                    if (categoryUI.ApplyScreenInput(inputSignal, out var transform))
                    {
                        if (transform != null)
                        {
                            categoriesScrollRect.FrameElementInViewportForGamepad(transform);
                        }
                        
                        return true;
                    }
                }
            }

            if (inputSignal.InputName == GameInputName.RightStickGeneric)
            {
                float explicitInput = inputSignal.ValueVector2.y;
                // Dead zone: stick values within ±0.25 are ignored.
                if (explicitInput > 0.25f || explicitInput < -0.25f)
                {
                    // Scroll step per frame is deltaTime*gamepadScrollPercentPerSecond/100 times
                    // the stick value; at 60 fps, full tilt and 30, that is about 0.005 of the
                    // scrollbar per frame.
                    float diff = ((Time.deltaTime * gamepadScrollPercentPerSecond) / 100f) * explicitInput;
                    categoriesScrollbar.value = Mathf.Clamp01(categoriesScrollbar.value + diff);
                    // The stick scroll is reported as not consumed.
                    return false;
                }
            }

            return false;
        }
    }
}
