/*
 * Draws a health bar from two HpEnergyShield values. Set stores the current and predicted values
 * with the flags, scales the hp and shield fills against one shared span, and shows the prediction
 * fill only when the prediction differs from current. An unassigned image is skipped, so any fill
 * can be left empty.
 */
using System;
using LansaLix.Ares;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    /// <summary>
    /// Health bar with an energy shield on top and a predicted value behind: the fills show the
    /// current hp and shield, the prediction fill shows where they will end up.
    /// </summary>
    public sealed class HpBarUI : MonoBehaviour
    {
        [Flags]
        public enum Flags
        {
            None = 0,
            IsPlayer = 1 << 0,
            IsPlayerTurn = 1 << 1,
            IsPlayersTurn = 1 << 2,
            IsAltHeld = 1 << 3,
            ShowPrediction = 1 << 4,
            IsPredicting = 1 << 5,
            Despawned = 1 << 6,
            UsePredictionHalfAlpha = 1 << 7,
            ShowHpBarFlash = 1 << 8,
            AdjustPositionsForLongHpPredictions = 1 << 9,
        }

        [SerializeField] private Image hpFill;
        [SerializeField] private Image energyShieldFill;
        [SerializeField] private Image predictionFill;
        [SerializeField, Range(0f, 1f)] private float predictionHalfAlpha = 0.5f;

        private HpEnergyShield current;
        private HpEnergyShield predicted;
        /// <summary>
        /// Of these flags, Set reads only Despawned and UsePredictionHalfAlpha.
        /// </summary>
        private Flags flags;

        public void Set(HpEnergyShield setCurrent, HpEnergyShield setPredicted, Flags setFlags)
        {
            current = setCurrent;
            predicted = setPredicted;
            flags = setFlags;

            // The bar spans max hp, or hp plus shield when the shield overflows it.
            float span = Mathf.Max(current.maxHp, current.hp + current.energyShield, 1);
            // Example: maxHp 100, hp 80 and shield 40 give a span of 120, so the hp fill is 0.67
            // and the shield fill is 1. The 1 in the Max keeps the span above zero when every
            // value is zero.
            if (hpFill != null)
            {
                hpFill.fillAmount = Mathf.Clamp01(current.hp / span);
            }
            if (energyShieldFill != null)
            {
                // The shield fill measures hp plus shield, so it reaches past the hp fill by the
                // shield's share of the span.
                energyShieldFill.fillAmount = Mathf.Clamp01((current.hp + current.energyShield) / span);
            }

            if (predictionFill != null)
            {
                // The prediction is hidden when it is invalid, when it equals current, or once the
                // entity has despawned.
                bool showPrediction = predicted.IsValid && predicted != current && (flags & Flags.Despawned) == 0;
                predictionFill.gameObject.SetActive(showPrediction);
                if (showPrediction)
                {
                    predictionFill.fillAmount = Mathf.Clamp01((predicted.hp + predicted.energyShield) / span);
                    // The prediction shares the span with the current fills, so a heal beyond max
                    // hp is clamped to a full bar.
                    float alpha = (flags & Flags.UsePredictionHalfAlpha) != 0 ? predictionHalfAlpha : 1f;
                    Color color = predictionFill.color;
                    color.a = alpha;
                    predictionFill.color = color;
                }
            }
        }
    }
}
