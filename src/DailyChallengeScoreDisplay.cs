/*
 * Shows a daily challenge score as a column of labelled rows plus a total. Initialize hides the
 * root object and every row label; Set shows the root, fills one row for each nonzero score
 * component in a fixed order, then writes the total. The rows form a pool in which a row is free
 * while its label object is inactive, so each filled row claims the next inactive one in list
 * order. Only Initialize hides rows again, so it has to run before each new Set, or earlier rows
 * stay claimed and later components run out of labels.
 */
using System.Collections.Generic;
using LansaLix.Ares;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;

namespace LansaLix
{
    public sealed class DailyChallengeScoreDisplay : MonoBehaviour
    {
        /// <summary>
        /// A row pairs the visible text with the localize event that formats it; the label's own
        /// active flag doubles as the row's in-use marker.
        /// </summary>
        [System.Serializable]
        public sealed class ScoreComponentItem
        {
            [SerializeField] public TextMeshProUGUI label;
            [SerializeField] public LocalizeStringEvent labelLocEvent;
        }

        /// <summary>
        /// List order sets the on-screen order of rows, and the list length caps how many nonzero
        /// components can appear; extras are logged and dropped.
        /// </summary>
        [SerializeField] private List<ScoreComponentItem> scoreComponentLabels = new List<ScoreComponentItem>();

        /// <summary>
        /// Keys for rows whose text key belongs to this component; the threshold and quest rows
        /// take their keys from the breakdown instead.
        /// </summary>
        [Header("Text Keys")]
        [LocalizeAttribute]
        [SerializeField] private string encounterWinsKey = string.Empty;
        [LocalizeAttribute]
        [SerializeField] private string leftoverGoldKey = string.Empty;
        [LocalizeAttribute]
        [SerializeField] private string leftoverRunCurrencyKey = string.Empty;
        [LocalizeAttribute]
        [SerializeField] private string winBonusKey = string.Empty;
        [LocalizeAttribute]
        [SerializeField] private string lossPenaltyKey = string.Empty;

        /// <summary>
        /// Only the loss penalty row uses the decrease colour; every other row gets the increase
        /// colour.
        /// </summary>
        [Header("Colors")]
        [SerializeField] private Color pointIncreaseColor = Color.white;
        [SerializeField] private Color pointDecreaseColor = Color.white;

        [SerializeField] private LocalizeStringEvent totalScoreLabelLocEvent;

        public void Initialize()
        {
            gameObject.SetActive(false);
            foreach (ScoreComponentItem scoreComponentItem in scoreComponentLabels)
            {
                scoreComponentItem.label.gameObject.SetActive(false);
            }
        }

        public void Set(DailyChallengeScoreBreakdown scoreBreakdown, LocalizationSystem.State.IReadonly localizationRo)
        {
            gameObject.SetActive(true);

            // The encounter row shows the net value, e.g. 500 for encounters minus 40 for turns
            // minus 60 for health gives 400; if the net is exactly 0 the row is skipped even when
            // encounters were won.
            int nonBossEncounterScore = scoreBreakdown.scoreForEncounters - scoreBreakdown.scoreReductionForTurnsSpent - scoreBreakdown.scoreReductionForHealthLost;
            AddScoreComponentIfNecessary(encounterWinsKey, nonBossEncounterScore, scoreBreakdown.numEncountersWon, false, localizationRo);
            AddScoreComponentIfNecessary(leftoverGoldKey, scoreBreakdown.scoreForLeftoverGold, scoreBreakdown.leftoverGold, false, localizationRo);
            AddScoreComponentIfNecessary(leftoverRunCurrencyKey, scoreBreakdown.scoreForLeftoverRunCurrency, scoreBreakdown.leftoverRunCurrency, false, localizationRo);
            AddScoreComponentIfNecessary(scoreBreakdown.glyphThresholdScoreTextKey, scoreBreakdown.glyphThresholdScore, false, localizationRo);
            AddScoreComponentIfNecessary(scoreBreakdown.kwillingThresholdScoreTextKey, scoreBreakdown.kwillingThresholdScore, false, localizationRo);
            AddScoreComponentIfNecessary(scoreBreakdown.hpThresholdScoreTextKey, scoreBreakdown.hpThresholdScore, false, localizationRo);
            AddScoreComponentIfNecessary(scoreBreakdown.questCompletionScoreTextKey, scoreBreakdown.questCompletionScore, false, localizationRo);
            AddScoreComponentIfNecessary(winBonusKey, scoreBreakdown.scoreForRunVictory, false, localizationRo);
            // The only row flagged as a reduction; its value is passed through unchanged, so any
            // sign shown comes from the breakdown and the localized text.
            AddScoreComponentIfNecessary(lossPenaltyKey, scoreBreakdown.scoreReductionForRunLoss, true, localizationRo);

            // The total comes straight from the breakdown and is not summed from the rows shown
            // above, so skipped or dropped rows do not change it.
            LocalizationHelper.SetIntVariable(totalScoreLabelLocEvent, "score", scoreBreakdown.totalScore);
        }

        private void AddScoreComponentIfNecessary(string textKey, int scoreValue, bool isReduction, LocalizationSystem.State.IReadonly localizationRo)
        {
            // Zero-valued components get no row and claim no label.
            if (scoreValue == 0)
            {
                return;
            }

            // Once the pool is exhausted, every remaining nonzero component logs this error and is
            // skipped.
            if (!TryFindFirstFreeScoreComponentLabel(out ScoreComponentItem scoreComponentItem))
            {
                Log.Error(LogGroups.UI, $"Failed to add {textKey} to DailyChallengeScoreDisplay. Not enough labels setup.");
                return;
            }

            LocalizationHelper.SetLocalization(scoreComponentItem.labelLocEvent, textKey, localizationRo);
            LocalizationHelper.SetIntVariable(scoreComponentItem.labelLocEvent, "score", scoreValue);
            scoreComponentItem.label.color = isReduction ? pointDecreaseColor : pointIncreaseColor;
            // Activating the label is what marks the row as taken, so it must follow the text and
            // colour setup and come before the next lookup.
            scoreComponentItem.label.gameObject.SetActive(true);
        }

        /// <summary>
        /// Same as the overload above, but also fills an "amount" variable so the text can show the
        /// count behind the score.
        /// </summary>
        private void AddScoreComponentIfNecessary(string textKey, int scoreValue, int countForScoreAdjustment, bool isReduction, LocalizationSystem.State.IReadonly localizationRo)
        {
            if (scoreValue == 0)
            {
                return;
            }

            if (!TryFindFirstFreeScoreComponentLabel(out ScoreComponentItem scoreComponentItem))
            {
                Log.Error(LogGroups.UI, $"Failed to add {textKey} to DailyChallengeScoreDisplay. Not enough labels setup.");
                return;
            }

            LocalizationHelper.SetLocalization(scoreComponentItem.labelLocEvent, textKey, localizationRo);
            LocalizationHelper.SetIntVariable(scoreComponentItem.labelLocEvent, "score", scoreValue);
            LocalizationHelper.SetIntVariable(scoreComponentItem.labelLocEvent, "amount", countForScoreAdjustment);
            scoreComponentItem.label.color = isReduction ? pointDecreaseColor : pointIncreaseColor;
            scoreComponentItem.label.gameObject.SetActive(true);
        }

        /// <summary>
        /// Checks activeSelf rather than activeInHierarchy, so a row's free state depends only on
        /// its own flag and not on whether the root object is shown.
        /// </summary>
        private bool TryFindFirstFreeScoreComponentLabel(out ScoreComponentItem result)
        {
            result = null;
            foreach (ScoreComponentItem scoreComponentItem in scoreComponentLabels)
            {
                if (!scoreComponentItem.label.gameObject.activeSelf)
                {
                    result = scoreComponentItem;
                    break;
                }
            }

            return result != null;
        }
    }
}
