/*
 * Stands in for an appearance when there is no unit. One shared instance, reached through Null,
 * answers every query with an empty or default value and never reads the databases passed to it,
 * so callers can hold it instead of a null reference.
 */
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix
{
    public sealed class PlayerAppearanceNull : IPlayerAppearance
    {
        /// <summary>
        /// The constructor is private, so this property holds the only instance.
        /// </summary>
        public static PlayerAppearanceNull Null { get; } = new PlayerAppearanceNull();
        PlayerAppearanceNull()
        {
        }
        
        public PlayerAppearanceId Id { get; } = PlayerAppearanceId.Invalid;
        public EntityHandle PlayerEntHandle => EntityHandle.InvalidEntity;
        public bool IsLocalPlayer => false;
        /// <summary>
        /// Asset ownership falls back to the invalid entity handle.
        /// </summary>
        public IClientAssetOwnerId ClientAssetOwnerId => PlayerEntHandle;

        public bool IsInWorld(InventoryDB.IReadonly inventoryDbRo)
        {
            return false;
        }
        
        public CharacterClassType GetCharacterClassType(CharacterClassDB.IReadonly characterClassDbRo, AssetLibrary assetLibrary)
        {
            return CharacterClassType.NONE;
        }

        /// <summary>
        /// Both lists are left as given, so any items already in them stay; the cosmetics methods
        /// below clear their list instead.
        /// </summary>
        public void CollectActiveEquipment(WorldState.IReadonly worldStateRo, List<IEquipmentVisual> activeEquipmentVisuals, List<EquipmentData> innateEquipmentDatas, AssetLibrary assetLibrary)
        {
        }
        
        public List<CosmeticData> GetAttachedCosmetics(List<CosmeticData> inList, CharacterClassType characterClassType, InventoryDB.IReadonly inventoryDbRo, AssetLibrary assetLibrary)
        {
            // Clearing means a reused list comes back empty, not holding the previous unit's
            // cosmetics.
            inList.Clear();
            return inList;
        }

        public List<CosmeticData> GetAttachedCosmetics(List<CosmeticData> inList, InventoryDB.IReadonly inventoryDbRo, CharacterClassDB.IReadonly characterClassDbRo, AssetLibrary assetLibrary)
        {
            inList.Clear();
            return inList;
        }

        public FixColor3 GetBodyTint(InventoryDB.IReadonly inventoryDbRo, AssetLibrary assetLibrary)
        {
            // Black is returned, not the global default tint that the in-world appearance falls
            // back to.
            return FixColor3.Black;
        }
        
        public bool TryGetCharacterHairTints(InventoryDB.IReadonly inventoryDbRo, out IReadOnlyList<FixColor3> hairTints)
        {
            // The list is null when the result is false, so callers must check the return value
            // before reading it.
            hairTints = null;
            return false;
        }

        public bool TryGetCharacterFaceDecals(InventoryDB.IReadonly inventoryDbRo, out IReadOnlyList<CharacterFaceDecalPlacement> faceDecalPlacementsOut)
        {
            faceDecalPlacementsOut = null;
            return false;
        }
    }
}
