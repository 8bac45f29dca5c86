/*
 * Marks that one unit's direct-attack AI intent was cleared and carries only that unit's handle.
 * The constructor asserts the handle is valid before it replaces the invalid default.
 */
namespace LansaLix.Ares {
    using static LansaLix.LogGroups;
    
    public sealed class WorldStateChangeAiActionDirectAttackIntentCleared : WorldStateChange {
        public EntityHandle UnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        
        public WorldStateChangeAiActionDirectAttackIntentCleared( EntityHandle unitHandle ) {
            Log.Assert( Gameplay, unitHandle.IsValid, "Expected unitHandle to be valid" );
            UnitHandle = unitHandle;
        }
        
        public override string ToString() {
            return $"{nameof(WorldStateChangeAiActionDirectAttackIntentCleared)}-{nameof(UnitHandle)}:{UnitHandle}";
        }
    }
}
