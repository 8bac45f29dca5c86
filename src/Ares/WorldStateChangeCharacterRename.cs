/*
 * Renames a unit through public fields rather than private-set properties, so any holder can
 * change the handle or name after construction. No input is checked.
 */
namespace LansaLix.Ares {
    public sealed class WorldStateChangeCharacterRename : WorldStateChange {
        public EntityHandle unitEntityHandle;
        public string newName = "";

        public WorldStateChangeCharacterRename(EntityHandle setUnitEntityHandle, string setNewName ) {
            unitEntityHandle = setUnitEntityHandle;
            newName = setNewName;
        }
        
        public override string ToString() {
            return $"{nameof(WorldStateChangeCharacterRename)}-{nameof(unitEntityHandle)}:{unitEntityHandle}-{nameof(newName)}:{newName}";
        }
    }
}
