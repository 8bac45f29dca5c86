/*
 * Pairs the combat zone that began fighting with the interactable entity that set it off, both
 * held as entity handles fixed at construction.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeCombatStarted : WorldStateChange
    {
        public EntityHandle CombatZoneHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle TriggeringInteractableHandle { get; private set; } = EntityHandle.InvalidEntity;

        public WorldStateChangeCombatStarted(EntityHandle combatZoneHandle, EntityHandle triggeringInteractableHandle)
        {
            // Both handles must be valid, so the InvalidEntity initializers are never the intended
            // state after construction.
            Log.Assert(LogGroups.Gameplay, combatZoneHandle.IsValid, "Expected combatZoneHandle to be valid");
            Log.Assert(LogGroups.Gameplay, triggeringInteractableHandle.IsValid, "Expected triggeringInteractableHandle to be valid");

            CombatZoneHandle = combatZoneHandle;
            TriggeringInteractableHandle = triggeringInteractableHandle;
        }

        public override string ToString()
        {
            // For example yields
            // "WorldStateChangeCombatStarted-CombatZoneHandle:<zone>-TriggeringInteractableHandle:<interactable>",
            // with each handle formatted by its own ToString.
            return $"{nameof(WorldStateChangeCombatStarted)}-CombatZoneHandle:{CombatZoneHandle}-TriggeringInteractableHandle:{TriggeringInteractableHandle}";
        }
    }
}
