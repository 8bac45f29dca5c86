/*
 * Reports energy shield added to a unit, reusing the shared HP and energy shield update base;
 * AddEnergyShield is that base's Value under a clearer name.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeAddEnergyShieldToUnit : BaseWorldStateChangeUnitHpEnergyShieldUpdated
    {
        public int AddEnergyShield => Value;

        /// <summary>
        /// The constructor always passes WorldStateChangeId.Invalid to the base, so this change
        /// carries no valid id of its own.
        /// </summary>
        public WorldStateChangeAddEnergyShieldToUnit( EntityHandle entityHandle, Team setUnitTeam, bool setIsInActiveCombat, int addEnergyShield, HpEnergyShield hpEnergyShield, GameplayChangeContext context ) :
            base( entityHandle, setUnitTeam, setIsInActiveCombat, addEnergyShield, hpEnergyShield, context, WorldStateChangeId.Invalid )
        {
        }

        public override string ToString()
        {
            return string.Format( "{0}-{1}-UnitHandle:{2}-UnitTeam:{3}-IsInActiveCombat:{4}",
                nameof( WorldStateChangeAddEnergyShieldToUnit ),
                GetStatsString(),
                UnitEntityHandle,
                UnitTeam,
                IsInActiveCombat );
        }
    }
}
