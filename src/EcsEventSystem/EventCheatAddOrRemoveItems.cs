/*
 * Debug request to add or remove a number of items of one type and data id from an inventory.
 * Create asserts its inputs and writes all five fields of a pooled instance. The fields are
 * private, so the getters are the only way to read them.
 */
namespace LansaLix.EcsEventSystem
{
    using Ares;

    /// <summary>
    /// Used for debug purposes. Adds/removes items from inventory.
    /// </summary>
    public sealed class EventCheatAddOrRemoveItems : Event<EventCheatAddOrRemoveItems>
    {
        /// <summary>
        /// EntityType.None is rejected in Create.
        /// </summary>
        private EntityType  _itemType;
        /// <summary>
        /// Holds the id that Create received as equipmentId.
        /// </summary>
        private string      _itemDataId = string.Empty;
        private int         _stackCount;
        private int         _lootLevel;
        private bool        _remove;

        public EntityType GetItemType()
        {
            return _itemType;
        }

        public string GetItemDataId()
        {
            return _itemDataId;
        }

        public int GetStackCount()
        {
            return _stackCount;
        }

        public int GetLootLevel()
        {
            return _lootLevel;
        }

        public bool ShouldRemove()
        {
            return _remove;
        }

        /// <summary>
        /// An id made only of whitespace fails the id assert. Zero is accepted for both stackCount
        /// and lootLevel, so Create(type, "id", 0, 0, true) passes, while a stackCount of -1 does
        /// not.
        /// </summary>
        public static EventCheatAddOrRemoveItems Create(EntityType itemType, string equipmentId, int stackCount, int lootLevel, bool remove)
        {
            Log.Assert(LogGroups.Gameplay, itemType != EntityType.None, "Expected itemType to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(equipmentId), "Expected equipmentId to be valid");
            Log.Assert(LogGroups.Gameplay, stackCount >= 0, "Expected stackCount to be valid");
            Log.Assert(LogGroups.Gameplay, lootLevel >= 0, "Expected lootLevel to be valid");

            EventCheatAddOrRemoveItems ev   = GetFromPool<EventCheatAddOrRemoveItems>();
            ev._itemType    = itemType;
            ev._itemDataId  = equipmentId;
            ev._stackCount  = stackCount;
            ev._lootLevel   = lootLevel;
            ev._remove      = remove;

            return ev;
        }
        
        public override string ToString()
        {
            // Prints every field in declaration order, separated by hyphens.
            return $"{TypeName}-{_itemType}-{_itemDataId}-{_stackCount}-{_lootLevel}-{_remove}";
        }
    }
}
