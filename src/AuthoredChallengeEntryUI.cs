/*
 * Shows one authored challenge as a checkbox row in a list, and reports a pick by the challenge's
 * guid. The owning list calls Set to fill and place the row, Clear to hide it for reuse, and
 * ApplyScreenInput each time input arrives. The stored guid links these calls: Set records it,
 * Clear empties it, and input only fires the callback while it is non-empty. The row is locked
 * when its tier is above the allowed maximum, and it can show a reward amount and a claimed
 * checkmark.
 */
using LansaLix.Ares;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using SharedSOs = LansaLix.Ares.SharedSOs;

namespace LansaLix;

public sealed class AuthoredChallengeEntryUI : MonoBehaviour
{
    [Range(0f, 100f)]
    [SerializeField]
    float topPadding = 20f;

    [Range(0f, 1f)]
    [SerializeField]
    float lockedOpacity = 0.5f;

    [SerializeField]
    RectTransform rt;

    [SerializeField]
    CheckboxUI checkbox;

    [SerializeField]
    LocalizeStringEvent challengeLabelLocEvent;

    [SerializeField]
    LocalizeStringEvent currencyLocEvent;

    [SerializeField]
    Image rewardCheckmark;

    [SerializeField]
    Image horizontalRule;

    [SerializeField]
    CanvasGroup innerCanvas;

    /// <summary>
    /// Empty while the row is cleared, so ApplyScreenInput ignores input until Set runs again.
    /// </summary>
    string challengeRunDataGuid = string.Empty;

    public CheckboxUI Checkbox => checkbox;
    /// <summary>
    /// Includes topPadding because Set shifts the row down by that amount, so the padding sits
    /// above the row's own rect.
    /// </summary>
    public float Height => rt.sizeDelta.y + topPadding;
    public RectTransform RectTransform => rt;

    public System.Action<string> OnAuthoredChallengeSelected;

    public void Clear()
    {
        gameObject.SetActive(false);
        challengeRunDataGuid = string.Empty;
    }

    public void Set(SharedSOs.ChallengeRunData challengeRunData, bool isSelected, int maxTierLevel, float yPos, bool isLastEntry, EntityHandle playerHandle, SeasonDB.IReadonly seasonDbRo)
    {
        challengeRunDataGuid = challengeRunData.Guid;
        challengeLabelLocEvent.StringReference = new LocalizedString(challengeRunData.GetLocTableName(), challengeRunData.NameKey);
        checkbox.Set(isSelected);

        // For example, tier 3 with maxTierLevel 2 is locked, so the row is dimmed to lockedOpacity
        // and its button cannot be used.
        bool isLocked = challengeRunData.TierDefinition > maxTierLevel;

        checkbox.Button.SetState(isLocked ? GameUIButton.StateType.Disabled : GameUIButton.StateType.Enabled);
        checkbox.Button.Button.interactable = !isLocked;
        innerCanvas.alpha = isLocked ? lockedOpacity : 1f;

        // Challenges without season reward data show a count of 0 and no checkmark.
        bool reward = false;
        int currencyAmount = 0;
        if (challengeRunData.OptionalSeasonRewardData != null)
        {
            currencyAmount = challengeRunData.OptionalSeasonRewardData.CurrencyAmount;
            reward = SeasonHelper.IsInnerSeasonRewardClaimed(playerHandle, challengeRunData.OptionalSeasonRewardData, seasonDbRo);
        }

        LocalizationHelper.SetIntVariable(currencyLocEvent, "count", currencyAmount);

        rewardCheckmark.gameObject.SetActive(reward);
        // For example, yPos -100 with a padding of 20 puts the row at -120.
        rt.anchoredPosition = new Vector2(0f, yPos - topPadding);
        horizontalRule.gameObject.SetActive(!isLastEntry);
        gameObject.SetActive(true);
    }

    public bool ApplyScreenInput(InputSignal inputSignal)
    {
        // Because of short-circuiting, TryTrigger only runs for a filled, unchecked row, so
        // choosing the already-selected challenge does nothing.
        if (!string.IsNullOrEmpty(challengeRunDataGuid)
            && !checkbox.IsChecked
            && checkbox.TryTrigger(inputSignal))
        {
            OnAuthoredChallengeSelected?.Invoke(challengeRunDataGuid);
            return true;
        }

        return false;
    }
}
