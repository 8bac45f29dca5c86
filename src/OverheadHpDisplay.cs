/*
 * Drives a unit's overhead health bar from current and predicted HpEnergyShield values, along with
 * intent damage, a name label and death or despawn markers. The setter methods only store inputs.
 * UpdateVisiblity combines them, hashes the result and touches the bar and its icons only when
 * that hash changes. SetCurrentStats clears everything once the unit is no longer alive, and Clear
 * calls UpdateVisiblity(false) to push the empty state.
 */
using System;

using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;


using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;

namespace LansaLix
{
    public sealed class OverheadHpDisplay : OverheadComponent
    {
        [SerializeField]
        private RectTransform rt;
        [SerializeField]
        private HpBarUI hpBarUI;
        [SerializeField]
        private GameObject predictedDeathIconObject;
        [SerializeField]
        private GameObject predictedDespawnIconObject;
        [SerializeField]
        private LocalizeStringEvent intentDamageTextLocEvent;
        [SerializeField]
        private GameObject intentDamageObject;
        [SerializeField]
        private LocalizeStringEvent unitNameLabelLocEvent;

        private HpEnergyShield currentStats;
        private HpEnergyShield predictedStats;
        /// <summary>
        /// Hovering, holding the prediction key, or having a valid prediction that differs from
        /// current stats each make the prediction show.
        /// </summary>
        private bool isHovered;
        private bool displayPredictionKeyHeld;
        private int intentDamage;
        private bool isPredictedDespawned;

        private bool hasUnitName;

        private bool challengeBuffsActive;

        /// <summary>
        /// The starting value of -1 forces the first UpdateVisiblity to apply. Later calls with
        /// identical inputs return without touching the UI.
        /// </summary>
        private int lastHash = -1;

        public override float ComponentHeight
        {
            get
            {
                return this.rt.rect.height;
            }
        }

        public bool IsAlive
        {
            get
            {
                // Invalid stats count as not alive, as does hp of zero or below.
                return this.currentStats.IsValid && this.currentStats.hp > 0;
            }
        }

        public override void Clear()
        {
            this.predictedStats = new HpEnergyShield();
            this.currentStats = new HpEnergyShield();

            this.isHovered = false;
            this.displayPredictionKeyHeld = false;
            this.intentDamage = 0;
            this.isPredictedDespawned = false;
            this.SetDisplayNameKey(string.Empty);
            // Runs after the stats are reset, so the bar refreshes with invalid stats and hides.
            this.UpdateVisiblity(false);
        }

        public void SetDisplayPrediction(bool setDisplayPrediction)
        {
            this.displayPredictionKeyHeld = setDisplayPrediction;
        }

        public void SetIsHovered(bool setIsHovered)
        {
            this.isHovered = setIsHovered;
        }

        public void SetIntentDamage(int setIntentDamage)
        {
            // Writes the number and toggles the intent object directly, without the hash. A new
            // value therefore shows even when UpdateVisiblity would skip.
            if (setIntentDamage != this.intentDamage)
            {
                this.intentDamage = setIntentDamage;

                bool hasPrediction = this.predictedStats.IsValid && this.predictedStats != this.currentStats;

                bool isShown = (this.displayPredictionKeyHeld || this.isHovered) || hasPrediction;

                LocalizationHelper.SetIntVariable(this.intentDamageTextLocEvent, "damage", this.intentDamage);

                this.intentDamageObject.SetActive(isShown);
            }
        }

        public void SetCurrentStats(HpEnergyShield setCurrentStats)
        {
            this.currentStats = setCurrentStats;

            // For example, hp 0 of 20 makes IsAlive false and wipes the prediction, intent damage
            // and name.
            if (!this.IsAlive)
            {
                this.Clear();
            }
        }

        public void SetPredictedStats(HpEnergyShield setPredictedStats, bool setIsPredictedDespawned)
        {
            this.predictedStats = setPredictedStats;
            this.isPredictedDespawned = setIsPredictedDespawned;
        }

        public void SetDisplayNameKey(string displayNameKey)
        {
            if (string.IsNullOrEmpty(displayNameKey))
            {
                this.unitNameLabelLocEvent.SetEmptyTextOverride(true);
                this.hasUnitName = false;
                return;
            }

            // Rebinds the label only when the key differs, so a repeated key does not trigger a
            // fresh lookup.
            if (this.unitNameLabelLocEvent.StringReference.TableEntryReference.Key != displayNameKey)
            {
                LocalizationHelper.SetLocalization(this.unitNameLabelLocEvent, displayNameKey, typeof(UnitData));
            }

            this.hasUnitName = true;
        }

        public void SetChallengeBuffsActive(bool setChallengeBuffsActive)
        {
            this.challengeBuffsActive = setChallengeBuffsActive;

            // With no valid stats, seeds 1 of 1 hp and no shield, so the bar can show once
            // challengeBuffsActive makes it displayed. Both fields get the same value, so no
            // prediction is implied.
            if (!this.currentStats.IsValid)
            {
                this.predictedStats = this.currentStats = new HpEnergyShield()
                {
                    hp = 1,
                    maxHp = 1,
                    energyShield = 0
                };
            }

            this.UpdateVisiblity(true);
        }

        public void UpdateVisiblity(bool isPlayerTurn)
        {
            bool hasPrediction = this.predictedStats.IsValid && this.predictedStats != this.currentStats;
            bool isPredictionShown = (this.displayPredictionKeyHeld || this.isHovered) || hasPrediction;
            // Predicted stats are drawn only when shown and different from current. Holding the
            // key with no prediction still draws the current stats.
            HpEnergyShield displayStats = isPredictionShown && hasPrediction ? this.predictedStats : this.currentStats;

            // The hash leaves out intentDamage and hasUnitName, so changing only those does not
            // refresh anything here.
            VerifyHash verifyHash = new VerifyHash(null, null);
            verifyHash.AdvanceStruct(this.currentStats);
            verifyHash.AdvanceStruct(displayStats);
            verifyHash.Advance(isPredictionShown);
            verifyHash.Advance(isPlayerTurn);
            verifyHash.Advance(this.isPredictedDespawned);
            verifyHash.Advance(this.displayPredictionKeyHeld);
            verifyHash.Advance(this.challengeBuffsActive);
            int hash = verifyHash.hash;

            if (this.lastHash != hash)
            {
                this.lastHash = hash;
                // Full health with no shield hides the bar unless a prediction is shown or
                // challenge buffs are active. For example, current 10/10 with predicted 6/10
                // displays it, because predicted hp is below max.
                bool isDisplayed = this.currentStats.IsValid &&
                                   (this.currentStats.hp != this.currentStats.maxHp ||
                                    this.predictedStats.hp != this.predictedStats.maxHp ||
                                    this.currentStats.energyShield > 0 ||
                                    this.predictedStats.energyShield > 0 ||
                                    isPredictionShown ||
                                    challengeBuffsActive);

                HpBarUI.Flags flags = 0;
                flags |= isPlayerTurn ? HpBarUI.Flags.IsPlayer : 0;
                flags |= isPredictionShown ? HpBarUI.Flags.ShowPrediction : 0;
                flags |= this.isPredictedDespawned ? HpBarUI.Flags.Despawned : 0;

                this.hpBarUI.Set(this.currentStats, displayStats, flags);

                // Negative intent damage is shown as 0.
                LocalizationHelper.SetIntVariable(this.intentDamageTextLocEvent, "damage", Math.Max(this.intentDamage, 0));

                this.intentDamageObject.SetActive(isPredictionShown);

                // The skull appears only when the drawn prediction differs from current, its hp is
                // zero or below, and no despawn is predicted, since despawn has its own icon.
                this.predictedDeathIconObject.SetActive(displayStats != this.currentStats && displayStats.hp <= 0 && !this.isPredictedDespawned);

                this.predictedDespawnIconObject.SetActive(this.isPredictedDespawned);

                // The name label shows only while the prediction key is held and a name key was
                // set.
                this.unitNameLabelLocEvent.gameObject.SetActive(this.displayPredictionKeyHeld && this.hasUnitName);

                this.IsActive = isDisplayed;

            }

        }
    }
}
