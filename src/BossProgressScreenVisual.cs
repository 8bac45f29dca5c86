/*
 * Renders the boss panel: HP bar, name, intent damage, phase pips and overhead status effects. Set
 * hides everything when the current HP/shield is invalid; otherwise it fills each part and shows
 * the panel only while the boss has HP left. Status effects are split into a regular list and a
 * challenge-buff list. A second hash keeps the overhead display from being rebuilt when those
 * lists are unchanged. Hover and unhover from the overhead display are forwarded through
 * OnStatusEffectHovered and OnStatusEffectUnhovered.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using EventDB = LansaLix.EcsEventSystem.EventDB;

namespace LansaLix
{
    public sealed class BossProgressScreenVisual : BaseScreenVisual
    {
        public const string ResourceName = "BossProgressScreenVisual";

        /// <summary>
        /// Thresholds are percents of max HP, so 100 maps a threshold to the full bar.
        /// </summary>
        private const float MaxPhaseThreshold = 100.0f;

        [SerializeField] private HpBarUI hpBarUI;
        [SerializeField] private LocalizeStringEvent bossNameLabelLocEvent;
        [SerializeField] private OverheadStatusEffectDisplay overheadStatusEffectDisplay;
        [SerializeField] private RectTransform phaseIndicatorParent;
        [SerializeField] private RectTransform tooltipPos;
        [SerializeField] private LocalizeStringEvent intentDamageTextLocEvent;
        [SerializeField] private List<PhaseIndicatorUI> phaseIndicators = new List<PhaseIndicatorUI>();
        [SerializeField] private GameObject predictedDeathIconObject;

        public Action<StatusEffectUI, Vector3> OnStatusEffectHovered;
        public Action OnStatusEffectUnhovered;

        /// <summary>
        /// Reused each Set, and cleared before filling, to hold the effects passed to the overhead
        /// display.
        /// </summary>
        private readonly List<ClientUnitState.ClientUnitStatusEffectStateData> filteredStatusEffects =
            new List<ClientUnitState.ClientUnitStatusEffectStateData>();

        private readonly List<ClientUnitState.ClientUnitStatusEffectStateData> filteredChallengeBuffs =
            new List<ClientUnitState.ClientUnitStatusEffectStateData>();

        public override string GetResourceName()
        {
            return ResourceName;
        }

        public override Selectable FirstGamepadSelectable
        {
            get
            {
                return overheadStatusEffectDisplay.FirstGamepadSelectable;
            }
        }

        /// <summary>
        /// -1 forces the first Set after Clear to push status effects to the overhead display.
        /// </summary>
        private int lastStatusEffectHash = -1;

        public void Initialize(ClientAssetDB setClientAssetDb, EventDB setEventDb)
        {
            foreach (PhaseIndicatorUI phase in phaseIndicators)
            {
                phase.Clear();
            }

            overheadStatusEffectDisplay.OnStatusHovered = (display, _, _, _) =>
            {
                // Hover position from the display is dropped; the tooltip always uses tooltipPos.
                OnStatusEffectHovered?.Invoke(display, tooltipPos.position);
            };
            overheadStatusEffectDisplay.OnStatusUnhovered = OnStatusEffectUnhovered;
            overheadStatusEffectDisplay.Initialize(setClientAssetDb, setEventDb);
            Clear();
        }

        public void Clear()
        {
            UpdatePhaseIndicators(Array.Empty<int>(), default, default, isPredicting: false);
            overheadStatusEffectDisplay.Clear();
            lastStatusEffectHash = -1;
            SetVisible(false);
        }

        public void Set(EntityHandle bossHandle, HpEnergyShield currentHpEnergyShield, HpEnergyShield predictedHpEnergyShield, bool isPlayerTurn,
            bool displayPredictionKeyHeld, bool isHovered, string bossNameKey, IReadOnlyList<int> phaseHpThresholds, int incomingDamageValue,
            EntityHandle playerHandle, IReadOnlyList<ClientUnitState.ClientUnitStatusEffectStateData> allStatusEffectStates)
        {
            // An invalid current value clears and hides the whole panel instead of drawing partial
            // data.
            if (!currentHpEnergyShield.IsValid)
            {
                Clear();
                return;
            }

            HpBarUI.Flags hpBarFlags = (HpBarUI.Flags)0;
            hpBarFlags |= isPlayerTurn ? HpBarUI.Flags.IsPlayersTurn : 0;
            hpBarFlags |= (displayPredictionKeyHeld || isHovered) ? HpBarUI.Flags.IsPredicting : 0;
            hpBarUI.Set(currentHpEnergyShield, predictedHpEnergyShield, hpBarFlags);
            // The death icon needs both a real prediction (predicted differs from current) and
            // predicted HP at or below zero.
            predictedDeathIconObject.SetActive(currentHpEnergyShield != predictedHpEnergyShield && predictedHpEnergyShield.hp <= 0);
            LocalizationHelper.SetLocalization(bossNameLabelLocEvent, bossNameKey, typeof(Ares.SharedSOs.UnitData), true);
            UpdatePhaseIndicators(phaseHpThresholds, currentHpEnergyShield, predictedHpEnergyShield, displayPredictionKeyHeld || isHovered);
            SetVisible(currentHpEnergyShield.hp > 0);

            intentDamageTextLocEvent.gameObject.SetActive(true);
            // Negative intent damage is shown as 0.
            LocalizationHelper.SetIntVariable(intentDamageTextLocEvent, "amount", Math.Max(incomingDamageValue, 0));

            filteredStatusEffects.Clear();
            filteredChallengeBuffs.Clear();

            if (allStatusEffectStates != null)
            {
                foreach (ClientUnitState.ClientUnitStatusEffectStateData statusState in allStatusEffectStates)
                {
                    VisualizeInUILocation visualizeInUILocationOn = statusState.statusEffectData.GetVisualizeInUILocation();
                    // Default effects always show, source-only effects show only when the local
                    // player applied them, challenge buffs go to their own list and any other
                    // location is dropped.
                    bool showStatusEffect =
                        visualizeInUILocationOn == VisualizeInUILocation.Default ||
                        (visualizeInUILocationOn == VisualizeInUILocation.VisibleForSourcePlayerOnly &&
                         statusState.sourceEntHandle == playerHandle);
                    bool challengeBuff = visualizeInUILocationOn == VisualizeInUILocation.EnemyChallengeBuff;

                    if (showStatusEffect)
                    {
                        filteredStatusEffects.Add(statusState);
                    }
                    else if (challengeBuff)
                    {
                        filteredChallengeBuffs.Add(statusState);
                    }
                }
            }

            VerifyHash verifyHash = new VerifyHash(null);
            verifyHash.AdvanceList(filteredStatusEffects);
            verifyHash.AdvanceList(filteredChallengeBuffs);
            int hash = verifyHash.hash;
            // Rebuilds the overhead display only when the filtered lists change.
            if (lastStatusEffectHash != hash)
            {
                lastStatusEffectHash = hash;
                overheadStatusEffectDisplay.SetStatusEffects(bossHandle, filteredStatusEffects, filteredChallengeBuffs);
            }
        }

        private void UpdatePhaseIndicators(IReadOnlyList<int> phaseHpThresholds, HpEnergyShield currentHpEnergyShield,
            HpEnergyShield predictedHpEnergyShield, bool isPredicting)
        {
            // All pips are hidden first, so pips beyond the current threshold count, and skipped
            // thresholds, stay hidden.
            foreach (PhaseIndicatorUI phase in phaseIndicators)
            {
                phase.Clear();
            }

            float width = phaseIndicatorParent.rect.width;
            for (int i = 0; i < phaseHpThresholds.Count; i++)
            {
                // Thresholds beyond the number of configured indicators are ignored.
                if (i >= phaseIndicators.Count)
                {
                    break;
                }

                int phaseThreshold = phaseHpThresholds[i];
                // Thresholds of 1% or less get no indicator.
                if (phaseThreshold <= 1)
                {
                    continue;
                }

                PhaseIndicatorUI phaseIndicator = phaseIndicators[i];
                // Example: threshold 30 with maxHp 250 gives ceil(0.3*250) = 75 HP.
                int calcHp = Mathf.CeilToInt(phaseThreshold / MaxPhaseThreshold * currentHpEnergyShield.maxHp);


                // The pip shows while current HP is above the phase HP, and glows when predicted
                // HP would reach or pass it.
                bool showingPip = calcHp < currentHpEnergyShield.hp;
                bool doGlow = showingPip && !(calcHp < predictedHpEnergyShield.hp);
                // Offsets from the parent's centre: with width 400, threshold 30 gives
                // (30-50)*400/100 = -80.
                float x = (phaseHpThresholds[i] - 50.0f) * width / MaxPhaseThreshold;
                phaseIndicator.Set(showingPip, x, doGlow);
            }
        }

        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            // Input goes only to the overhead status display; true means it was consumed.
            if (overheadStatusEffectDisplay.ApplyScreenInput(inputSignal))
            {
                return true;
            }

            return false;
        }
    }
}
