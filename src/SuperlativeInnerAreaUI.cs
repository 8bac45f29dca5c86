/*
 * Draws the superlatives panel: a column of set buttons, one per set wrapper, and a list of item
 * rows for the selected set, both built from pooled prefab instances and placed by hand with
 * running y offsets. Initialize creates the pools and must come before Set, which returns early
 * until then. Set skips all work when the model's verify hash matches the last one drawn. When the
 * selected set changes, the item scrollbar returns to the top, deferred two frames while the
 * object is active, and the right stick scrolls the item list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class SuperlativeInnerAreaUI : MonoBehaviour
    {
        [SerializeField] private RectTransform setButtonsScrollRt;
        [SerializeField] private Scrollbar setButtonsScrollbar;
        [SerializeField] private RectTransform categoriesScrollRt;
        [SerializeField] private Scrollbar categoriesScrollbar;
        /// <summary>
        /// Added after every set button and once more after the last, so n buttons get n+1 gaps in
        /// the content height.
        /// </summary>
        [SerializeField, Range(0, 100)] private float ySetBottomSpacing = 20f;
        /// <summary>
        /// Half of it sits above the first item row, and a full gap follows each row.
        /// </summary>
        [SerializeField, Range(0, 100)] private float yCategorySpacing = 50f;
        [Space]
        [SerializeField] private LocalizeStringEvent superlativeCategoryLocEvent;
        [SerializeField] private SuperlativeSetButtonUI superlativeSetButtonPrefab;
        [SerializeField] private SuperlativeItemUI superlativeItemPrefab;
        /// <summary>
        /// Percent of the scrollbar range moved per second at full stick tilt.
        /// </summary>
        [SerializeField] private float gamepadScrollPercentPerSecond = 30f;

        /// <summary>
        /// Copied into each set button during Set, so a value assigned later reaches the buttons
        /// only on the next redraw that passes the hash check.
        /// </summary>
        public Action<SuperlativeSetButtonUI> OnSuperlativeSetButtonSelected;

        private PrefabPoolingHelper<SuperlativeSetButtonUI> superlativeSetButtonPoolingHelper;
        private PrefabPoolingHelper<SuperlativeItemUI> superlativeItemPoolingHelper;

        private int lastHash = -1;
        private PlayerSuperlativeSetWrapper lastSelectedSet;
        
        private Coroutine scrollFixCoroutine;

        public Selectable GetFirstGamepadSelectable()
        {
            return superlativeSetButtonPoolingHelper?.GetAtIndex(0)?.GetGameUIButton().GetSelectable();
        }

        private void OnDestroy()
        {
            KillCoroutine();
        }

        /// <summary>
        /// Stops any pending deferred reset so only the latest request runs and none fires after
        /// destruction.
        /// </summary>
        private void KillCoroutine()
        {
            if (scrollFixCoroutine != null)
            {
                StopCoroutine(scrollFixCoroutine);
            }

            scrollFixCoroutine = null;
        }

        public void Initialize(PlayerSuperlativeWrapper playerSuperlativeWrapper)
        {
            superlativeSetButtonPoolingHelper ??= new PrefabPoolingHelper<SuperlativeSetButtonUI>(superlativeSetButtonPrefab);
            superlativeItemPoolingHelper ??= new PrefabPoolingHelper<SuperlativeItemUI>(superlativeItemPrefab);
            Set(playerSuperlativeWrapper);
        }

        public void Set(PlayerSuperlativeWrapper playerSuperlativeWrapper)
        {
            // Returns early until Initialize has created both pools.
            if (superlativeSetButtonPoolingHelper == null)
            {
                return;
            }

            if (superlativeItemPoolingHelper == null)
            {
                return;
            }

            var verifyHash = new VerifyHash(null, null);
            verifyHash.Advance(playerSuperlativeWrapper);
            var hash = verifyHash.hash;
            if (lastHash == hash)
            {
                return;
            }

            // Stored before drawing, so another call with the same model does no work.
            lastHash = hash;

            using UsingGenericPoolObject<List<GameUIButton>> genericPool = GenericPools.GetList(out List<GameUIButton> navigationButtonsCache);

            // Set Set Buttons
            int i = -1; // prefab index
            // yPos grows as a positive distance downward, and each button is placed at -yPos.
            // Example: two 40-high buttons with spacing 20 land at 0 and -60, and the content
            // height is 40+20+40+20+20=140.
            var yPos = 0f;
            foreach (PlayerSuperlativeSetWrapper superlativeSetWrapper in playerSuperlativeWrapper.superlativeSetWrappers)
            {
                i++;
                while (i >= superlativeSetButtonPoolingHelper.GetNumInstances())
                {
                    superlativeSetButtonPoolingHelper.InstantiateNew(setButtonsScrollRt);
                }

                SuperlativeSetButtonUI setButton = superlativeSetButtonPoolingHelper.GetAtIndex(i);
                if (setButton == null)
                {
                    continue;
                }

                setButton.OnSuperlativeSetButtonSelected = OnSuperlativeSetButtonSelected;
                setButton.OnSuperlativesSetButtonNavEnter = OnSuperlativeSetButtonSelected;
                setButton.Set(superlativeSetWrapper, ref yPos);
                // Collected in order for the vertical navigation chain built at the end of Set.
                navigationButtonsCache.Add(setButton.GetGameUIButton());
                yPos += ySetBottomSpacing;
            }
            yPos += ySetBottomSpacing;
            setButtonsScrollRt.sizeDelta = new Vector2(setButtonsScrollRt.sizeDelta.x, Mathf.Abs(yPos));

            // Disable Superlative Items in Area
            foreach (SuperlativeItemUI superlativeItem in superlativeItemPoolingHelper.GetInstances())
            {
                superlativeItem.gameObject.SetActive(false);
            }

            // Set Superlative Items
            if (playerSuperlativeWrapper.TryGetSelectedSuperlativeSetWrapper(out PlayerSuperlativeSetWrapper selectedSet))
            {
                LocalizationHelper.SetLocalization(superlativeCategoryLocEvent, selectedSet.superlativeSetData.NameKey, selectedSet.superlativeSetData.GetType());
                
                // Compared by reference, so a newly built PlayerSuperlativeWrapper counts as a set
                // change even when the set data is the same.
                var setChanged = lastSelectedSet != selectedSet;
                lastSelectedSet = selectedSet;

                var yCatPos = 0f;
                // Example: spacing 50 and 80-high rows place three rows at -25, -155 and -285,
                // leaving yCatPos at -415 and a content height of 415.
                yCatPos -= yCategorySpacing / 2f;
                List<PlayerSuperlativeItemWrapper> superlativeItemWrappers = selectedSet.superlativeItemWrappers;
                for (var j = 0; j < superlativeItemWrappers.Count; j++)
                {
                    // extend instances as needed
                    while (j >= superlativeItemPoolingHelper.GetNumInstances())
                    {
                        SuperlativeItemUI item = superlativeItemPoolingHelper.InstantiateNew(categoriesScrollRt);
                        // New instances start hidden; the row at index j is shown just below.
                        item.gameObject.SetActive(false);
                    }

                    SuperlativeItemUI superlativeItem = superlativeItemPoolingHelper.GetAtIndex(j);
                    if (superlativeItem == null)
                    {
                        continue;
                    }

                    PlayerSuperlativeItemWrapper superlativeItemWrapper = superlativeItemWrappers[j];
                    superlativeItem.gameObject.SetActive(true);
                    superlativeItem.Set(superlativeItemWrapper);
                    RectTransform rt = superlativeItem.GetRectTransform();
                    rt.anchoredPosition = new Vector2(0f, yCatPos);
                    yCatPos -= rt.sizeDelta.y + yCategorySpacing;
                }
                categoriesScrollRt.sizeDelta = new Vector2(categoriesScrollRt.sizeDelta.x, Mathf.Abs(yCatPos));

                // Only the item scrollbar is reset here; the set-button scrollbar keeps its
                // position.
                if (setChanged)
                {
                    ResetScrollbars(false);
                }
            }

            // Runs even when no set is selected, so the set buttons stay linked for navigation.
            NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Vertical, navigationButtonsCache, true);
        }

        /// <summary>
        /// Resets Scrollbars back to the top
        /// </summary>
        public void ResetScrollbars(bool resetSetScrollbar = true)
        {
            KillCoroutine();

            // An inactive object cannot run coroutines, so the reset is applied at once instead.
            if (gameObject.activeSelf)
            {
                // Invoking in coroutine fixes a weird layout issue that's hard to track down
                scrollFixCoroutine = StartCoroutine(ResetScrollbarsCoroutine(resetSetScrollbar));
            }
            else
            {
                InnerResetScrollbars(resetSetScrollbar);
            }
        }

        private IEnumerator ResetScrollbarsCoroutine(bool resetSetScrollbar)
        {
            // Waits two frames so the layout can settle before the value is written.
            yield return null;
            yield return null;
            InnerResetScrollbars(resetSetScrollbar);
        }

        private void InnerResetScrollbars(bool resetSetScrollbar)
        {
            if (resetSetScrollbar)
            {
                setButtonsScrollbar.value = 1f;
            }

            categoriesScrollbar.value = 1f;
        }

        /// <summary>
        /// Return true if you want the input to be blocked from being processed by other input receivers
        /// </summary>
        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            // Set buttons get the input first, and the first one that consumes it ends all
            // handling.
            if (superlativeSetButtonPoolingHelper != null)
            {
                foreach (SuperlativeSetButtonUI setButton in superlativeSetButtonPoolingHelper.GetInstances())
                {
                    if (setButton.ApplyScreenInput(inputSignal))
                    {
                        return true;
                    }
                }
            }

            if (inputSignal.InputName == GameInputName.RightStickGeneric)
            {
                var inputValueY = inputSignal.ValueVector2.y;
                // A dead zone of 0.25 ignores small tilts in either direction.
                if (inputValueY > 0.25f || inputValueY < -0.25f)
                {
                    // Scrollbar value 1 is the top, so pushing up scrolls up. At 60 fps with
                    // default 30 and full tilt: 0.0167*30/100 ≈ 0.005 per frame. A larger setting
                    // scrolls faster.
                    var scrollValue = Time.deltaTime * gamepadScrollPercentPerSecond / 100f * inputValueY;
                    categoriesScrollbar.value = Mathf.Clamp01(categoriesScrollbar.value + scrollValue);
                }
            }


            // Stick scrolling never blocks the input from other receivers.
            return false;
        }
    }
}
