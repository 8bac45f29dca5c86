/*
 * Signals that the AI action intent of one unit was cleared and carries nothing but that unit's
 * handle. The handle is asserted valid before it replaces the invalid default.
 */
namespace LansaLix.Ares {
    using static LansaLix.LogGroups;
    
    public sealed class WorldStateChangeAiActionIntentCleared : WorldStateChange {
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        public WorldStateChangeAiActionIntentCleared( EntityHandle unitEntityHandle ) {
            Log.Assert( Gameplay, unitEntityHandle.IsValid, "Expected unitEntityHandle to be valid" );
            UnitEntityHandle = unitEntityHandle;
        }

        public override string ToString() {
            return $"{nameof(WorldStateChangeAiActionIntentCleared)}-{nameof(UnitEntityHandle)}:{UnitEntityHandle}";
        }
    }
}
