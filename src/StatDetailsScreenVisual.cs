/*
 * Builds the player's detailed stat panel. Initialize creates a category widget for each non-HUD
 * stat category and an entry widget for each of its stats. It reads each starting value from the
 * combat database and records every entry by stat guid. SetStats later pushes new values through
 * that guid map. RefreshSizing positions the widgets by hand, stacking categories and entries top
 * to bottom, hiding zero-valued content where a category asks for it and rebuilding vertical
 * gamepad navigation. Hover, unhover and close are raised as public callbacks for the owning
 * screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix.Ares;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Rendering.Universal;

namespace LansaLix {
    public class StatDetailsScreenVisual : BaseScreenVisual {
        public const string ResourceName = "StatDetailsScreenVisual";

        [SerializeField] private StatCategoryVisualData statCategoryVisualData;
        [SerializeField] private GameUIButton xButton;
        [SerializeField] private UnityEngine.RectTransform statsContainer;

        [Space]
        [SerializeField, Range(0f, 100f)] private float betweenCategoriesHeight;
        [SerializeField, Range(0f, 100f)] private float betweenEntriesHeight;

        [Space]
        [SerializeField] private StatCategoryUI statCategoryPrefab;
        [SerializeField] private StatEntryUI statEntryPrefab;

        public Action OnXButtonClicked;
        public Action<string, Vector3> OnStatHovered;
        public Action OnStatUnhovered;

        public override string GetResourceName() {
            return ResourceName;
        }

        /// <summary>
        /// Filled only by Initialize, so SetStats can find an entry by stat guid without scanning
        /// the pooled items.
        /// </summary>
        private readonly Dictionary<string, StatEntryUI> guidToEntryMap = new();
        /// <summary>
        /// Stays null until Initialize runs, and a non-null value is what marks the panel as built:
        /// HoverFirstStat, RefreshSizing, input handling and the gamepad selection all check it
        /// first.
        /// </summary>
        private PrefabPoolingHelper<StatCategoryUI, StatEntryUI> prefabPoolingHelper;

        public override UnityEngine.UI.Selectable FirstGamepadSelectable {
            get {
                if (prefabPoolingHelper != null) {
                    // Returns the first entry created, which is the first stat of the first
                    // non-HUD category; it is null before Initialize or when no entries exist.
                    var firstStat = prefabPoolingHelper.GetItemInstances().FirstOrDefault();
                    if (firstStat != null) {
                        return firstStat.Button.GetSelectable();
                    }
                }
                return null;
            }
        }

        public void Initialize(
            EntityHandle playerEntityHandle,
            UnitCombatDB.IReadonly unitCombatDbRo,
            ClientAssetDB clientAssetDb,
            EcsEventSystem.EventDB eventDb,
            LocalizationSystem.State.IReadonly localizationRo
        ) {
            // Makes Initialize run once per instance, so later calls keep the first widgets and
            // starting values and new numbers must arrive through SetStats.
            if (prefabPoolingHelper != null) return;
            prefabPoolingHelper = new PrefabPoolingHelper<StatCategoryUI, StatEntryUI>(statCategoryPrefab, statEntryPrefab);

            var statCategories = statCategoryVisualData.GetStatCategories();
            for (var i = 0; i < statCategories.Count; i++) {
                var category = statCategories[i];
                // Categories flagged for the HUD are drawn by StatHudScreenVisual and get no
                // widget here.
                if (category.OnlyShowInHud) continue;

                var categoryUI = prefabPoolingHelper.InstantiateNewCategory(statsContainer);
                categoryUI.Initialize(category, localizationRo);
                var categoryParent = categoryUI.GetChildEntriesRectTransform();
                foreach (var stat in category.GetStatDatas()) {
                    var val = unitCombatDbRo.GetFunctionalStat(playerEntityHandle, stat.Guid);
                    var entryUI = prefabPoolingHelper.InstantiateNewItem(categoryParent);
                    // The entry reports its own guid, and this closure adds the tooltip position
                    // of the category the entry sits in, so tooltips are anchored per category.
                    entryUI.OnHover = (guid) => OnStatHovered?.Invoke(guid, categoryUI.TooltipPos);
                    entryUI.OnUnhover = OnStatUnhovered;
                    entryUI.Initialize(stat, playerEntityHandle, clientAssetDb, eventDb, localizationRo);
                    entryUI.SetValue(val);
                    // Dictionary.Add throws on a duplicate key, so a stat guid listed twice across
                    // the shown categories stops Initialize partway through.
                    guidToEntryMap.Add(stat.Guid, entryUI);
                }
            }

            RefreshSizing();
        }

        public void SetStats(IReadOnlyList<StatEntryState.IReadonly> statEntries) {
            var needsRefreshing = false;

            foreach (var statEntry in statEntries) {
                if (guidToEntryMap.TryGetValue(statEntry.StatDataGuid, out var ui)) {
                    // The comparison runs before SetValue, so it sees old against new: an entry at
                    // 0 receiving 3 sets the flag, while a list of unchanged values skips the
                    // relayout. Guids with no entry are ignored.
                    needsRefreshing = needsRefreshing || statEntry.StatValue != ui.Value;
                    ui.SetValue(statEntry.StatValue);
                }
            }

            if (needsRefreshing)
                RefreshSizing();
        }
        
        // automatically hover the first stat
        public void HoverFirstStat() {
            // Does nothing before Initialize has built the entries.
            if (prefabPoolingHelper == null) return;
            
            var items = prefabPoolingHelper.GetItemInstances();
            if (items.Count > 0) {
                var firstStat = items[0];
                if (!string.IsNullOrEmpty(firstStat.StatGuid)) {
                    // Goes through the entry's own hover callback, so the owner receives
                    // OnStatHovered with the guid and the category tooltip position, as if the
                    // pointer had entered it.
                    firstStat.OnHover?.Invoke(firstStat.StatGuid);
                }
            }
        }

        /// <summary>
        /// Layout is computed here rather than by layout components, and it must run after value
        /// changes because zero values decide which categories and entries are visible.
        /// </summary>
        private void RefreshSizing() {
            if (prefabPoolingHelper == null) return;

            var categories = prefabPoolingHelper.GetCategoryInstancesRo();
            UnityEngine.Vector3 categoryVec = UnityEngine.Vector3.zero;
            var items = prefabPoolingHelper.GetItemInstances();

            var hasShownPreviousCategory = false;
            
            //Update Sizing
            foreach (var category in categories) {
                var data = category.StatCategoryEntryData;
                if (data == null) continue;
                bool shouldShowCategory = true;
                // A category that hides zero entries is shown only if at least one of its stats
                // has an entry above 0. All other categories always show.
                if (data.HideEntriesIfZero) {
                    shouldShowCategory = false;
                    foreach (var statData in data.GetStatDatas()) {
                        var ui = items.Find((ui) => ui.StatGuid == statData.Guid);
                        if (ui != null && ui.Value > 0) {
                            shouldShowCategory = true;
                            break;
                        }
                    }
                }
                
                if (shouldShowCategory) {
                    UnityEngine.Vector3 entryPos = UnityEngine.Vector3.zero;

                    // categoryVec starts at zero and moves down by each shown category's height
                    // plus betweenCategoriesHeight, so hidden categories leave no gap.
                    category.transform.localPosition = categoryVec;
                    category.gameObject.SetActive(true);
                    
                    foreach (var statData in data.GetStatDatas()) {
                        var ui = items.Find((ui) => ui.StatGuid == statData.Guid);
                        if (ui != null) {
                            // In such a category, an entry at 0 or below is hidden and does not
                            // advance entryPos. For example, three entries of height 30 with
                            // spacing 5, the middle one zero, land at y 0 and -35, leaving
                            // entryPos.y at -70.
                            if (data.HideEntriesIfZero && ui.Value <= 0) {
                                ui.gameObject.SetActive(false);
                            } else {
                                ui.transform.localPosition = entryPos;
                                ui.gameObject.SetActive(true);
                                entryPos.y -= (ui.GetHeight() + betweenEntriesHeight);
                            }
                        }
                    }
                    
                    //This is gross, but these are the few places where GridLayouts were kind of failing
                    categoryVec.y -= category.SetChildHeightAndGetParentHeight(entryPos.y) + betweenCategoriesHeight;
                }
                else {
                    category.gameObject.SetActive(false);
                }
            }
            
            // Adjust the decals based on whether an earlier category should be rendered.
            hasShownPreviousCategory = false;
            // Walks backwards so the flag means that some later category is active; among active
            // categories, only the last one gets a bottom decal.
            for (int i = categories.Count - 1; i >= 0; i--) {
                var category = categories[i];
                category.SetShowBottomDecal(!hasShownPreviousCategory);
                var showCategory = category.gameObject.activeSelf;
                hasShownPreviousCategory |= showCategory;
            }
            // Chains every entry button vertically in creation order, across all categories.
            NavigationHelper.SetButtonNavigation(
                NavigationHelper.Axis.Vertical,
                items.Select((ui) => ui.Button).ToList(),
                true
            );
        }

        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps) {
            // Both the close button and the generic B input close the screen and consume the
            // signal.
            if (this.xButton.TryTrigger(inputSignal) || inputSignal.InputName == GameInputName.BGeneric) {
                OnXButtonClicked?.Invoke();
                return true;
            }
            if (prefabPoolingHelper != null) {
                // Entries are offered the signal in order, and the first that consumes it ends the
                // loop.
                foreach (var statEntry in prefabPoolingHelper.GetItemInstancesRo()) {
                    if (statEntry.ApplyScreenInput(inputSignal))
                        return true;
                }
            }

            return false;
        }
    }
}
