/*
 * Signals that a player's character customization was set and holds only the player handle, which
 * is asserted valid. It does not override ToString.
 */
namespace LansaLix.Ares {
    using static LansaLix.LogGroups;
    
    public sealed class WorldStateChangeCharacterCustomizationSet : WorldStateChange {
        public EntityHandle PlayerEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        
        public WorldStateChangeCharacterCustomizationSet( EntityHandle setPlayerHandle ) {
            Log.Assert( Gameplay, setPlayerHandle.IsValid, "" );
            PlayerEntityHandle = setPlayerHandle;
        }
    }
}
