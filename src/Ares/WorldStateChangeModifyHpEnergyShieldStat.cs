/*
 * Hp/energy/shield update event for a stat modification. It passes its values to the shared
 * hp-energy-shield base and adds only its own ToString.
 */
using FixedPointy;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeModifyHpEnergyShieldStat : BaseWorldStateChangeUnitHpEnergyShieldUpdated
    {
        public WorldStateChangeModifyHpEnergyShieldStat(EntityHandle entityHandle, 
            Team setTargetTeam, 
            bool setIsTargetInActiveCombat, 
            HpEnergyShield hpEnergyShield,
            GameplayChangeContext context)
            : base(entityHandle, setTargetTeam, setIsTargetInActiveCombat, 0, hpEnergyShield, context, WorldStateChangeId.Invalid)
        {
            
        }
        
        public override string ToString()
        {
            return $"{nameof(WorldStateChangeModifyHpEnergyShieldStat)}-{GetStatsString()}-UnitHandle:{UnitEntityHandle}-UnitTeam:{UnitTeam}-IsInActiveCombat:{IsInActiveCombat}";
        }
    }
}
