/*
 * Records that a player began channeling an interactable, with an optional payload chosen by
 * constructor overload: a chunk, a stage, a combat zone handle, villain data, or nothing. Each
 * overload sets the player and interactable handles plus at most one payload and leaves the others
 * at their defaults. So at most one payload is non-default per instance. No handle is checked in
 * any overload.
 */
namespace LansaLix.Ares {
    using LansaLix.Ares.SharedSOs;
    using LansaLix.Ares.SharedSOs.WorldGen;

    public sealed class WorldStateChangeChannelingStarted : WorldStateChange {
        public EntityHandle PlayerHandle { get; private set; }

        public EntityHandle InteractableHandle { get; private set; }
        
        public Chunk Chunk { get; private set; }

        public Stage Stage { get; private set; }
        
        /// <summary>
        /// This property has no initializer, so when another overload is used it stays at the
        /// default EntityHandle value rather than being set to InvalidEntity.
        /// </summary>
        public EntityHandle CombatZone { get; private set; }
        
        public VillainData VillainData { get; private set; }

        public WorldStateChangeChannelingStarted( EntityHandle playerHandle, EntityHandle interactableHandle, Chunk chunk ) {
            PlayerHandle = playerHandle;
            InteractableHandle = interactableHandle;
            Chunk = chunk;
        }

        public WorldStateChangeChannelingStarted( EntityHandle playerHandle, EntityHandle interactableHandle, Stage stage ) {
            PlayerHandle = playerHandle;
            InteractableHandle = interactableHandle;
            Stage = stage;
        }
        
        public WorldStateChangeChannelingStarted( EntityHandle playerHandle, EntityHandle interactableHandle, EntityHandle combatZone ) {
            PlayerHandle = playerHandle;
            InteractableHandle = interactableHandle;
            CombatZone = combatZone;
        }
        
        public WorldStateChangeChannelingStarted( EntityHandle playerHandle, EntityHandle interactableHandle, VillainData villainData ) {
            PlayerHandle = playerHandle;
            InteractableHandle = interactableHandle;
            VillainData = villainData;
        }
        
        public WorldStateChangeChannelingStarted( EntityHandle playerHandle, EntityHandle interactableHandle ) {
            PlayerHandle = playerHandle;
            InteractableHandle = interactableHandle;
        }

        public override string ToString() {
            // Only the two handles are printed; which payload was set does not appear.
            return $"{nameof(WorldStateChangeChannelingStarted)}-PlayerUnitHandle:{PlayerHandle}-InteractableHandle:{InteractableHandle}";
        }
    }
}
