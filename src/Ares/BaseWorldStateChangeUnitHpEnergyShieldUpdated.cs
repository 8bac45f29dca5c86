using System;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares {
    /// <summary>
    /// WorldStateChange for gameplay events that change HP and Energy Shield amounts to units.
    /// Gameplay events that this can be:
    /// * Damage & Healing
    /// * Card Manipulation: dealt damage getting health restored.
    /// * Card Manipulation: card is holding energy from damage. 
    /// * Card Data Change: Changing Data on a card making it gain health (Spell ref / Spell scaling).
    /// </summary>
    public abstract class BaseWorldStateChangeUnitHpEnergyShieldUpdated : WorldStateChangeSupportsPrediction {
        public EntityHandle UnitEntityHandle { get; protected set; } = EntityHandle.InvalidEntity;
        public Team UnitTeam { get; protected set; } = Team.None;
        public bool IsInActiveCombat { get; protected set; }
        protected   int       Value                { get; private set; }
        public      HpEnergyShield HpEnergyShield { get; protected set; }
        public      GameplayChangeContext GameplayContext            { get; protected set; }
        public      WorldStateChangeId WorldStateChangeId          { get; private set; } = WorldStateChangeId.Invalid;

        public BaseWorldStateChangeUnitHpEnergyShieldUpdated(
            EntityHandle           entityHandle, 
            Team                   setUnitTeam, 
            bool                   setIsInActiveCombat,
            int                    setValue, 
            HpEnergyShield         hpEnergyShield, 
            GameplayChangeContext  context, 
            WorldStateChangeId     worldStateChangeId) {
            
            Log.Assert(LogGroups.Gameplay, entityHandle.IsValid, "Expected a valid entity handle");
            Log.Assert(LogGroups.Gameplay, hpEnergyShield.IsValid, "Expected valid HpEnergyShield");

            // Set to zero if negative.
            if (setValue < 0) {
                setValue = 0;
                // Construction goes on with the floored value after this warning, so Value is
                // never negative once the change exists.
                Log.Warning(LogGroups.Gameplay, $"Attempting to set a negative value to HpEnergyShieldUpdated with a context of {context.ToString()}. Please check action node data. Flooring to zero.");
            }
            
            // Set values.
            UnitEntityHandle = entityHandle;
            UnitTeam = setUnitTeam;
            IsInActiveCombat = setIsInActiveCombat;
            Value = setValue;
            HpEnergyShield = hpEnergyShield;
            GameplayContext = context;
            WorldStateChangeId = worldStateChangeId;
        }

        public override WorldStateChangeId GetWorldStateChangeId() {
            return WorldStateChangeId;
        }

        /// <summary>
        /// Prediction for HpEnergyShieldUpdated.  Only confirm when all values match predictions.
        /// Understand that multiple HpEnergyShieldUpdated (especially deltas) can happen around a dying unit (i.e. Hex).
        /// </summary>
        public override bool IsSameAsPredicted(WorldStateChange worldStateChangePredicted) {
            // Prediction matches only when the unit, HpEnergyShield, GameplayContext and
            // WorldStateChangeId all match. Value, UnitTeam and IsInActiveCombat are not compared,
            // so two updates that differ only in those still count as the same. The predicted
            // change may be any subclass of this base.
            if (worldStateChangePredicted is BaseWorldStateChangeUnitHpEnergyShieldUpdated hpEnergyShieldUpdated && UnitEntityHandle.Equals(hpEnergyShieldUpdated.UnitEntityHandle)) {
                if(HpEnergyShield.Equals(hpEnergyShieldUpdated.HpEnergyShield)) {
                    if (GameplayContext == hpEnergyShieldUpdated.GameplayContext) {
                        return WorldStateChangeId.Equals(hpEnergyShieldUpdated.WorldStateChangeId);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Always return the HpEnergyShieldUpdated "WorldStateChange" object.
        /// </summary>
        public override WorldStateChange CreatePredictionWrapper(PredictionFlowType predictionFlowType) {
            // This change is its own prediction wrapper for every flow type, so no separate copy
            // is made.
            return this;
        }

        /// <summary>
        /// Value is protected and only shown here; this string includes it for debugging.
        /// </summary>
        protected string GetStatsString() {
            return $"UnitEntityHandle:{UnitEntityHandle}-Value:{Value}-HpEnergyShield:{HpEnergyShield}";
        }
    }
}
