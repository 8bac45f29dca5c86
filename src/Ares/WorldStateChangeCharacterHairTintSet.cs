/*
 * Sets the hair tints of a player unit to the FixColor3 values from the given sequence. The values
 * are appended once into the List each instance creates; the read-only property still holds that
 * List, which is why the constructor can cast and fill it. The handle is asserted valid and the
 * colors are not checked.
 */
namespace LansaLix.Ares {
    using System.Collections.Generic;
    
    using static LansaLix.LogGroups;
    
    public sealed class WorldStateChangeCharacterHairTintSet : WorldStateChange {
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public IReadOnlyList<FixColor3> NewCharacterHairTints { get; private set; } = new List<FixColor3>();

        public WorldStateChangeCharacterHairTintSet( EntityHandle setPlayerUnitHandle, IEnumerable<FixColor3> setNewCharacterBodyTints ) {
            Log.Assert( Gameplay, setPlayerUnitHandle.IsValid, "" );
            PlayerUnitHandle = setPlayerUnitHandle;
            ( (List<FixColor3>) NewCharacterHairTints ).AddRange( setNewCharacterBodyTints );
        }

        /// <summary>
        /// Only the first four tints are printed, each guarded by the count. A list of 2 prints
        /// entries [0] and [1]; a list of 6 prints [0] through [3] and leaves out the rest.
        /// </summary>
        public override string ToString() {
            return $"{nameof(WorldStateChangeCharacterHairTintSet)}-{nameof(PlayerUnitHandle)}:{PlayerUnitHandle}"
                   + ( NewCharacterHairTints.Count > 0 ? $"-{nameof(NewCharacterHairTints)}[0]:{NewCharacterHairTints[ 0 ]}" : "" )
                   + ( NewCharacterHairTints.Count > 1 ? $"-{nameof(NewCharacterHairTints)}[1]:{NewCharacterHairTints[ 1 ]}" : "" )
                   + ( NewCharacterHairTints.Count > 2 ? $"-{nameof(NewCharacterHairTints)}[2]:{NewCharacterHairTints[ 2 ]}" : "" )
                   + ( NewCharacterHairTints.Count > 3 ? $"-{nameof(NewCharacterHairTints)}[3]:{NewCharacterHairTints[ 3 ]}" : "" );
        }
    }
}
