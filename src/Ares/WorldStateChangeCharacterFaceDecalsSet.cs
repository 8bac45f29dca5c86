/*
 * Replaces a player unit's face decals with the placements from the given sequence, copied into
 * the list each instance creates.
 */
namespace LansaLix.Ares{
    using System.Collections.Generic;
    
    using static LansaLix.LogGroups;
    
    public sealed class WorldStateChangeCharacterFaceDecalsSet : WorldStateChange {
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public IReadOnlyList<CharacterFaceDecalPlacement> NewFaceDecals { get; private set; } = new List<CharacterFaceDecalPlacement>();

        public WorldStateChangeCharacterFaceDecalsSet( EntityHandle setPlayerUnitHandle, IEnumerable<CharacterFaceDecalPlacement> setNewFaceDecals ) {
            Log.Assert( Gameplay, setPlayerUnitHandle.IsValid, "" );
            PlayerUnitHandle = setPlayerUnitHandle;
            // The property is typed as read-only, but it still holds the List made by its
            // initializer, so this cast succeeds and lets the constructor fill it. Because the
            // items are copied in, later changes to the caller's sequence do not reach this list.
            // A null sequence makes AddRange throw.
            var l = (List<CharacterFaceDecalPlacement>) NewFaceDecals;
            l.Clear();
            l.AddRange( setNewFaceDecals );
        }

        public override string ToString() {
            return $"{nameof(WorldStateChangeCharacterFaceDecalsSet)}-{nameof(PlayerUnitHandle)}:{PlayerUnitHandle}-{nameof(NewFaceDecals)}.{nameof(NewFaceDecals.Count)}:{NewFaceDecals.Count}";
        }
    }
}
