using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    /// <summary>
    /// Builds asset identifiers from guid and equipment type; the three forms differ only by
    /// suffix.
    /// </summary>
    public static class EquipmentVisualExtensions
    {
        public const string    EquipmentAssetIdentifierPrefix = "equipment-";

        /**
         * For the playerUnit, equipped items get an asset identifier based on the equipment type to make
         * it easier for animators.
         */
        public static string GetAssetIdentifier(this IEquipmentVisual equipmentVisual)
        {
            // Example: "equipment-" + guid + "-" + type, such as equipment-abc-Helmet.
            return EquipmentAssetIdentifierPrefix + equipmentVisual.Guid + "-" + equipmentVisual.EquipmentType;
        }
        
        /**
         * Unequipped items in a player unit's toybox get an "-unequipped" suffix in the asset identifier.
         */
        public static string GetAssetUnequippedIdentifier(this IEquipmentVisual equipmentVisual)
        {
            // Same base as GetAssetIdentifier with "-unequipped" appended, so the two never
            // collide.
            return EquipmentAssetIdentifierPrefix + equipmentVisual.Guid + "-" + equipmentVisual.EquipmentType + "-unequipped";
        }

        public static string GetAssetPreviewIdentifier(this IEquipmentVisual equipmentVisual)
        {
            // Preview variant uses a "-preview" suffix on the same base.
            return EquipmentAssetIdentifierPrefix + equipmentVisual.Guid + "-" + equipmentVisual.EquipmentType + "-preview";
        }
    }
}
