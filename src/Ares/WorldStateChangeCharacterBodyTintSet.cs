/*
 * Sets the body tint of a player unit to a FixColor3 value. The tint defaults to FixColor3.Black
 * until the constructor overwrites it. The handle is asserted valid; the color is stored
 * unchecked.
 */
namespace LansaLix.Ares {
    using static LansaLix.LogGroups;
    
    public sealed class WorldStateChangeCharacterBodyTintSet : WorldStateChange {
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public FixColor3 NewCharacterBodyTint { get; private set; } = FixColor3.Black;

        public WorldStateChangeCharacterBodyTintSet( EntityHandle setPlayerUnitHandle, FixColor3 setNewCharacterBodyTint ) {
            Log.Assert( Gameplay, setPlayerUnitHandle.IsValid, "" );
            PlayerUnitHandle = setPlayerUnitHandle;
            NewCharacterBodyTint = setNewCharacterBodyTint;
        }

        public override string ToString() {
            return $"{nameof(WorldStateChangeCharacterBodyTintSet)}-{nameof(PlayerUnitHandle)}:{PlayerUnitHandle}-{nameof(NewCharacterBodyTint)}:{NewCharacterBodyTint}";
        }
    }
}
