/*
 * Reads a unit's live appearance (class, equipment, cosmetics, body tint, hair tints and face
 * decals) straight from the world databases on every call, keyed by the entity handle given at
 * construction. Nothing is stored, so answers follow the databases as they change and fall back to
 * empty or default values once the entity is gone from them. PlayerAppearanceCached builds one of
 * these and copies its answers so the appearance can outlive the entity.
 */
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix
{
    public sealed class PlayerAppearanceInWorld : IPlayerAppearance
    {
        public PlayerAppearanceInWorld(EntityHandle playerEntHandle, bool isLocalPlayer, UnitCombatDB.IReadonly unitCombatDbRo)
        {
            // The id is computed once here, so later changes to the combat database do not alter
            // it.
            Id = new PlayerAppearanceId(playerEntHandle, unitCombatDbRo);
            PlayerEntHandle = playerEntHandle;
            IsLocalPlayer = isLocalPlayer;
        }
        
        
        public PlayerAppearanceId Id { get; private set; }
        public EntityHandle PlayerEntHandle { get; private set; }
        public bool IsLocalPlayer { get; private set; }
        /// <summary>
        /// Client assets are owned by the entity handle itself, whereas the cached appearance uses
        /// its appearance id.
        /// </summary>
        public IClientAssetOwnerId ClientAssetOwnerId => PlayerEntHandle;

        
        /// <summary>
        /// Being present in the inventory database is what counts as being in the world here.
        /// </summary>
        public bool IsInWorld(InventoryDB.IReadonly inventoryDbRo)
        {
            return inventoryDbRo.GetHasEntity(PlayerEntHandle);
        }

        public CharacterClassType GetCharacterClassType(CharacterClassDB.IReadonly characterClassDbRo, AssetLibrary assetLibrary)
        {
            // Both lookups must succeed, first the class context for this owner and then its class
            // data in the asset library; if either fails the result is NONE.
            if (characterClassDbRo.TryGetCharacterClassContextForOwnerRo(PlayerEntHandle, out var charClassContext) &&
                assetLibrary.TryGetData(charClassContext.GetCharacterClassDataId(), out CharacterClassData characterClassData))
            {
                return characterClassData.ClassType;
            }
            return CharacterClassType.NONE;
        }

        public void CollectActiveEquipment(WorldState.IReadonly worldStateRo, List<IEquipmentVisual> activeEquipmentVisuals, List<EquipmentData> innateEquipmentDatas, AssetLibrary assetLibrary)
        {
            EntityDB.IReadonly entityDbRo = worldStateRo.GetEntityDBRo();
            // This checks the entity database, not the inventory database that IsInWorld uses. If
            // the entity is absent, the output lists are returned untouched and are not cleared.
            if (!entityDbRo.GetHasEntity(PlayerEntHandle))
                return;

            ViewsSystem.CollectActiveEquipment(worldStateRo, PlayerEntHandle, IsLocalPlayer, activeEquipmentVisuals, innateEquipmentDatas, assetLibrary );
        }

        public List<CosmeticData> GetAttachedCosmetics(List<CosmeticData> inList, CharacterClassType characterClassType, InventoryDB.IReadonly inventoryDbRo, AssetLibrary assetLibrary)
        {
            // This overload uses the class type the caller passes in.
            return CosmeticsHelper.GetAttachedCosmetics(inList, PlayerEntHandle, characterClassType, inventoryDbRo, assetLibrary);
        }

        public List<CosmeticData> GetAttachedCosmetics(List<CosmeticData> inList, InventoryDB.IReadonly inventoryDbRo, CharacterClassDB.IReadonly characterClassDbRo, AssetLibrary assetLibrary)
        {
            // This overload passes the class database to the helper instead of a class type.
            return CosmeticsHelper.GetAttachedCosmetics(inList, PlayerEntHandle, inventoryDbRo, characterClassDbRo, assetLibrary);
        }
        
        public FixColor3 GetBodyTint(InventoryDB.IReadonly inventoryDbRo, AssetLibrary assetLibrary)
        {
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            // A tint stored for this character takes priority; otherwise the global default body
            // tint is returned.
            if (inventoryDbRo.TryGetCharacterBodyTint(PlayerEntHandle, out FixColor3 customBodyTint))
            {
                return customBodyTint;
            }
            return globalGameData.GetDefaultCharacterBodyTint();
        }
        
        
        public bool TryGetCharacterHairTints(InventoryDB.IReadonly inventoryDbRo, out IReadOnlyList<FixColor3> hairTints)
        {
            // The database's own list is passed straight out, not copied here.
            return inventoryDbRo.TryGetCharacterHairTints(PlayerEntHandle, out hairTints);
        }

        public bool TryGetCharacterFaceDecals(InventoryDB.IReadonly inventoryDbRo, out IReadOnlyList<CharacterFaceDecalPlacement> faceDecalPlacementsOut)
        {
            return inventoryDbRo.TryGetCharacterFaceDecals(PlayerEntHandle, out faceDecalPlacementsOut);
        }
    }
}
