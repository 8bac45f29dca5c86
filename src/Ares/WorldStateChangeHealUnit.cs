/*
 * Records healing applied to a target unit. It extends the shared HP/energy/shield update with the
 * source entity and with whichever action, ability, status effect, lootable or interactable data
 * caused the heal. The heal amount is the base Value. Prediction matching adds the notification
 * flag and source type to the base comparison, and CreatePredictionWrapper wraps this instance.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeHealUnit : BaseWorldStateChangeUnitHpEnergyShieldUpdated
    {
        /// <summary>
        /// Unlike the other properties, SourceEntityType and SourceEntityHandle have public
        /// setters, so they can change after construction.
        /// </summary>
        public EntityType SourceEntityType { get; set; }
        public EntityHandle SourceEntityHandle { get; set; }
        /// <summary>
        /// Reads the base Value, which the base constructor receives from healAmount.
        /// </summary>
        public int HealAmount => Value;

        /// <summary>
        /// Any of the source data references may be null; ToString prints (none) for a null one
        /// among the four it shows.
        /// </summary>
        public ActionData ActionData { get; private set; }
        public AbilityData AbilityData { get; private set; }
        public StatusEffectData StatusEffectData { get; private set; }
        public ILootable LootableData { get; private set; }
        public InteractableData InteractableData { get; private set; }

        /// <summary>
        /// Get-only, so it can be assigned only in the constructor.
        /// </summary>
        public bool SuppressNotification { get; }

        /// <summary>
        /// The target, team, combat flag, amount, HP/energy/shield, context and change id go to the
        /// base. The source fields are stored here without validity checks.
        /// </summary>
        public WorldStateChangeHealUnit(EntityType sourceEntityType,
                                        EntityHandle sourceUnitHandle,
                                        EntityHandle targetUnitHandle,
                                        Team setTargetTeam,
                                        bool setIsTargetInActiveCombat,
                                        int healAmount,
                                        HpEnergyShield hpEnergyShield,
                                        ActionData setActionData,
                                        AbilityData setAbilityData,
                                        StatusEffectData setStatusEffectData,
                                        ILootable setLootableData,
                                        InteractableData setInteractableData,
                                        GameplayChangeContext context,
                                        WorldStateChangeId worldStateChangeId,
                                        bool setSuppressNotification = false) : base(targetUnitHandle, setTargetTeam, setIsTargetInActiveCombat, healAmount, hpEnergyShield, context, worldStateChangeId)
        {
            SourceEntityHandle = sourceUnitHandle;
            SourceEntityType = sourceEntityType;

            ActionData = setActionData;
            AbilityData = setAbilityData;
            StatusEffectData = setStatusEffectData;
            LootableData = setLootableData;
            InteractableData = setInteractableData;

            SuppressNotification = setSuppressNotification;
        }

        /// <summary>
        /// Requires the predicted change to be a WorldStateChangeHealUnit, then combines the base
        /// comparison with SuppressNotification and SourceEntityType. SourceEntityHandle and the
        /// five data references are not compared, so a heal predicted from a different source
        /// entity of the same type still matches.
        /// </summary>
        public override bool IsSameAsPredicted(WorldStateChange worldStateChangePredicted)
        {
            if (worldStateChangePredicted is WorldStateChangeHealUnit other)
            {
                return base.IsSameAsPredicted(worldStateChangePredicted) &&
                       SuppressNotification == other.SuppressNotification &&
                       SourceEntityType.Equals(other.SourceEntityType);
            }

            return false;
        }

        /// <summary>
        /// Each call returns a new wrapper holding this instance and the given flow type.
        /// </summary>
        public override WorldStateChange CreatePredictionWrapper(PredictionFlowType predictionFlowType)
        {
            return new WorldStateChangePredictionWrapper<WorldStateChangeHealUnit>(this, predictionFlowType);
        }

        public override string ToString()
        {
            // InteractableData, the source type, the source handle and SuppressNotification are
            // not printed.
            return $"{"WorldStateChangeHealUnit"}-{GetStatsString()}-{"TargetUnitHandle"}:{UnitEntityHandle}-{"TargetUnitTeam"}:{UnitTeam}-{"IsInActiveCombat"}:{IsInActiveCombat}-{"HealAmount"}:{HealAmount}-{"ActionData"}:{ActionData?.DebugName ?? "(none)"}-{"AbilityData"}:{AbilityData?.DebugName ?? "(none)"}-{"StatusEffectData"}:{StatusEffectData?.DebugName ?? "(none)"}-{"LootableData"}:{LootableData?.DebugName ?? "(none)"}";
        }
    }
}
