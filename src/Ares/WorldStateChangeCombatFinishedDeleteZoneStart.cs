/*
 * Carries one combat zone handle, which the constructor stores as given, with no validity assert
 * and no InvalidEntity default.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeCombatFinishedDeleteZoneStart : WorldStateChange
    {
        public EntityHandle CombatZoneEntityHandle { get; private set; }

        public WorldStateChangeCombatFinishedDeleteZoneStart(EntityHandle combatZoneEntityHandle)
        {
            CombatZoneEntityHandle = combatZoneEntityHandle;
        }
    }
}
