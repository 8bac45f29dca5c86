/*
 * A thin visual that passes HP to HpBarUI with flags for half-alpha prediction, a turn flash and
 * preview mode, and passes mana to a label and a comparison display.
 */
using LansaLix.Ares;
using FixedPointy;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;

namespace LansaLix 
{ 
    using UnityObject = UnityEngine.Object;

    public sealed class PlayerHpManaDisplayScreenVisual : BaseScreenVisual
    {
        public const string ResourceName = "PlayerHpManaDisplayScreenVisual";
        
        [SerializeField]
        private HpBarUI hpBarUI;
        
        [SerializeField]
        private ComparisonFilledImageDisplayUI predictedManaDisplay;
        
        [SerializeField]
        private LocalizeStringEvent manaLabelLocEvent;

        public override string GetResourceName()
        {
            return ResourceName;
        }
        
        public void Set(HpEnergyShield predictedHpEnergyShield, HpEnergyShield currentHpEnergyShield, bool isPlayerTurn, bool isAltHeld)
        {
            var flags = HpBarUI.Flags.UsePredictionHalfAlpha;
            flags |= isPlayerTurn ? HpBarUI.Flags.ShowHpBarFlash : 0;
            flags |= isAltHeld ? HpBarUI.Flags.AdjustPositionsForLongHpPredictions : 0;

            hpBarUI.Set(currentHpEnergyShield, predictedHpEnergyShield, flags);
        }

        public void SetMana(int currentMana, int currentManaAdjustedForReservations, int maxMana, bool inCombat)
        {
            if (!inCombat)
            {
                // Out of combat, every mana value is forced to the maximum, so the label and
                // display show full mana whatever reservations exist.
                currentMana = currentManaAdjustedForReservations = maxMana;
            }
            
            LocalizationHelper.SetIntVariable(manaLabelLocEvent, "count", currentManaAdjustedForReservations);
            predictedManaDisplay.SetPredictedValues(maxMana, currentManaAdjustedForReservations, currentMana, 0.0f);
        }
    }
}
