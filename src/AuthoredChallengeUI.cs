/*
 * Builds a scrolling list of authored challenges from pooled AuthoredChallengeEntryUI rows. Set
 * clears every pooled row, refills one row per challenge that resolves in the asset library, and
 * stacks the rows downward. It then sizes the content to fit, scrolls to the selected row or to
 * the top, and links the buttons for vertical gamepad navigation. ApplyScreenInput passes input to
 * the rows in pool order. FirstGamepadSelectable exposes the row that gamepad focus should start
 * on.
 */
using LansaLix.Ares;
using UnityEngine;
using UnityEngine.UI;
using SharedSOs = LansaLix.Ares.SharedSOs;

namespace LansaLix;

public sealed class AuthoredChallengeUI : MonoBehaviour
{
    [SerializeField]
    ChallengeRunVisualData challengeRunVisualData;

    [SerializeField]
    AuthoredChallengeEntryUI entryPrefab;

    [SerializeField]
    RectTransform dropdownContentRt;

    [SerializeField]
    ScrollRect scrollRect;

    /// <summary>
    /// Created on the first Set, so it stays null until the list has been filled once.
    /// </summary>
    PrefabPoolingHelper<AuthoredChallengeEntryUI> prefabPoolingHelper;

    /// <summary>
    /// Returns the checked row's button, or the first pooled row's button if none is checked. With
    /// several checked rows, the last one wins. Returns null before the first Set or when the pool
    /// is empty.
    /// </summary>
    public Selectable FirstGamepadSelectable
    {
        get
        {
            if (prefabPoolingHelper != null)
            {
                var first = (AuthoredChallengeEntryUI)null!;
                var selected = (AuthoredChallengeEntryUI)null!;

                foreach (var instance in prefabPoolingHelper.GetInstances())
                {
                    if (first == null)
                        first = instance;
                    if (instance.Checkbox.IsChecked)
                        selected = instance;
                }

                if (selected != null)
                    return selected.Checkbox.Button.GetSelectable();
                else if (first != null)
                    return first.Checkbox.Button.GetSelectable();
            }

            return null;
        }
    }

    public System.Action<string> OnAuthoredChallengeSelected;

    public void Set(
        int maxTierLevel,
        string currentChallengeGuid,
        EntityHandle playerHandle,
        SeasonDB.IReadonly seasonDbRo,
        SharedDataLoader.AssetLibrary assetLibrary
    )
    {
        // Rows are kept across calls and cleared rather than destroyed, so repeated Sets reuse
        // earlier instances.
        if (prefabPoolingHelper == null)
            prefabPoolingHelper = new(entryPrefab);

        foreach (var instance in prefabPoolingHelper.GetInstances())
        {
            instance.Clear();
        }

        int buttonIndex = 0;
        float yPos = 0;
        var challenges = challengeRunVisualData.ChallengeRunDatas;
        AuthoredChallengeEntryUI currentAuthoredChallengeEntryUI = null;

        for (var i = 0; i < challenges.Count; i++)
        {
            var visData = challenges[i];
            // Creates rows only as needed. The row's callback holds the delegate value at creation
            // time, so OnAuthoredChallengeSelected must be assigned before rows are first created.
            while (buttonIndex >= prefabPoolingHelper.GetNumInstances())
            {
                var newEntry = prefabPoolingHelper.InstantiateNew(dropdownContentRt);
                newEntry.OnAuthoredChallengeSelected = OnAuthoredChallengeSelected;
                newEntry.Clear();
            }

            var ui = prefabPoolingHelper.GetAtIndex(buttonIndex);
            // A challenge whose guid does not resolve is skipped without using up a row, so no gap
            // appears in the list.
            if (ui != null && assetLibrary.TryGetData(visData.Guid, out SharedSOs.ChallengeRunData challengeRunData))
            {
                var isSelected = currentChallengeGuid == visData.Guid;
                ui.Set(challengeRunData, isSelected, maxTierLevel, yPos, i + 1 >= challenges.Count, playerHandle, seasonDbRo);
                // Rows stack downward. For example, three rows each 80 high end with yPos -240.
                yPos -= ui.Height;
                buttonIndex++;
                if (isSelected)
                    currentAuthoredChallengeEntryUI = ui;
            }
        }

        // The content height is the total stacked height, which is 240 in the three-row example.
        dropdownContentRt.sizeDelta = new Vector2(dropdownContentRt.sizeDelta.x, Mathf.Abs(yPos));

        if (currentAuthoredChallengeEntryUI != null)
            scrollRect.FrameElementInViewportForGamepad(currentAuthoredChallengeEntryUI.RectTransform, 0, true);
        else
            scrollRect.verticalNormalizedPosition = 1f;

        using var gb = GenericPools.GetList<GameUIButton>(out var buttons);
        foreach (var instance in prefabPoolingHelper.GetInstances())
        {
            buttons.Add(instance.Checkbox.Button);
        }

        NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Vertical, buttons, true);
    }

    public bool ApplyScreenInput(InputSignal inputSignal)
    {
        if (prefabPoolingHelper == null)
            return false;

        foreach (var authoredChallengeEntry in prefabPoolingHelper.GetInstances())
        {
            // Stops at the first row that takes the input, so one input selects at most one
            // challenge.
            if (authoredChallengeEntry.ApplyScreenInput(inputSignal))
                return true;
        }

        return false;
    }
}
