/*
 * Reports a new AI state for one unit as a string rather than an enum. The unit handle is asserted
 * valid. The state string is stored as given, so null or empty text passes through.
 */
namespace LansaLix.Ares {
    using static LansaLix.LogGroups;
    
    public sealed class WorldStateChangeAiStateChanged : WorldStateChange {
        public EntityHandle UnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public string NewAIState { get; private set; } = string.Empty;
        
        public WorldStateChangeAiStateChanged( EntityHandle setUnitHandle, string setNewAIState ) {
            Log.Assert( Gameplay, setUnitHandle.IsValid, "Expected setUnitHandle to be valid" );
            UnitHandle = setUnitHandle;
            NewAIState = setNewAIState;
        }
        
        public override string ToString() {
            return $"{nameof(WorldStateChangeAiStateChanged)}-{nameof(UnitHandle)}:{UnitHandle}-{nameof(NewAIState)}:{NewAIState}";
        }
    }
}
