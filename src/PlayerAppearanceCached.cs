using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix
{
    /// <summary>
    /// Used when Unit is about to be destroyed AND we need the appearance for an animation.
    /// So this caches the character appearance right before they are destroyed.
    /// 
    /// More context:
    /// Appearance normally comes from the InventoryDB because it hold the CharacterClassData, CharacterEquipmentSet, CosmeticInstances (which hold their own data).
    /// But this information often gets removed from the InventoryDB before we are done animating something.
    /// This lost of data can happen when the Unit is destroyed, but it can also happen just when the character swaps the CharacterEquipmentSet.
    /// 
    /// 
    /// In other words, in order to continue playing the appearance of a Unit (like Player or an Ally) we have to cache what
    /// the Appearance was right before the character was destroyed.
    /// </summary>
    public sealed class PlayerAppearanceCached : IPlayerAppearance
    {
        public PlayerAppearanceCached(EntityHandle playerEntHandle, bool isLocalPlayer, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            // The Id is taken from the live entity here, so it still names the player after the
            // entity is gone.
            Id = new PlayerAppearanceId(playerEntHandle, worldStateRo.GetUnitCombatDBRo());
            SetCacheFromWorld(playerEntHandle, isLocalPlayer, worldStateRo, assetLibrary);
        }
        
        
        public PlayerAppearanceId Id { get; private set; }
        /// <summary>
        /// An invalid handle is returned on purpose: a cached appearance must not be traced back to
        /// an entity that may already be destroyed.
        /// </summary>
        public EntityHandle PlayerEntHandle => EntityHandle.InvalidEntity;
        public bool IsLocalPlayer => false;
        /// <summary>
        /// Assets are owned by the appearance Id rather than the entity handle, so they stay valid
        /// after the entity is destroyed.
        /// </summary>
        public IClientAssetOwnerId ClientAssetOwnerId => Id;
        
        
        /// <summary>
        /// Copies everything from the live world into the cache. If the player is no longer in the
        /// inventory, it asserts and keeps the previous cached values unchanged.
        /// </summary>
        public void SetCacheFromWorld(EntityHandle playerEntHandle, bool isLocalPlayer, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            InventoryDB.IReadonly inventoryDbRo = worldStateRo.GetInventoryDBRo();
            CharacterClassDB.IReadonly characterClassDbRo = worldStateRo.GetCharacterClassDBRo();
            UnitCombatDB.IReadonly unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            
            PlayerAppearanceInWorld worldAppearance = new PlayerAppearanceInWorld(playerEntHandle, isLocalPlayer, unitCombatDbRo);
            Log.Assert( LogGroups.UI, worldAppearance.IsInWorld(inventoryDbRo) );
            if (!worldAppearance.IsInWorld(inventoryDbRo))
            {
                return;
            }

            // Each list is cleared before it is refilled so that calling this again replaces the
            // cache instead of appending to it.
            characterClassType = worldAppearance.GetCharacterClassType(characterClassDbRo, assetLibrary);
            activeEquipmentVisuals.Clear();
            innateEquipmentDatas.Clear();
            worldAppearance.CollectActiveEquipment(worldStateRo, activeEquipmentVisuals, innateEquipmentDatas, assetLibrary);
            attachedCosmetics.Clear();
            worldAppearance.GetAttachedCosmetics(attachedCosmetics, inventoryDbRo, characterClassDbRo, assetLibrary);
            bodyTint = worldAppearance.GetBodyTint(inventoryDbRo, assetLibrary);
            
            // The flags are reset first so that a missing entry in the world clears a value that
            // was cached earlier.
            hasHairTints = false;
            hairTints.Clear();
            if (worldAppearance.TryGetCharacterHairTints(inventoryDbRo, out IReadOnlyList<FixColor3> hairTintsInDb))
            {
                hasHairTints = true;
                hairTints.AddRange(hairTintsInDb);
            }

            
            hasFaceDecals = false;
            faceDecalPlacements.Clear();
            if (worldAppearance.TryGetCharacterFaceDecals(inventoryDbRo, out IReadOnlyList<CharacterFaceDecalPlacement> faceDecalPlacementsInDb))
            {
                hasFaceDecals = true;
                faceDecalPlacements.AddRange(faceDecalPlacementsInDb);
            }
        }

        /// <summary>
        /// Always true, because the cached data remains usable after the entity has left the world.
        /// </summary>
        public bool IsInWorld(InventoryDB.IReadonly inventoryDbRo)
        {
            return true;
        }

        public CharacterClassType GetCharacterClassType(CharacterClassDB.IReadonly characterClassDbRo, AssetLibrary assetLibrary)
        {
            return characterClassType;  
        }

        /// <summary>
        /// The output lists are cleared and then filled from copies, so callers never hold
        /// references to the cache's own lists.
        /// </summary>
        public void CollectActiveEquipment(WorldState.IReadonly worldStateRo, List<IEquipmentVisual> activeEquipmentVisualsOut, List<EquipmentData> innateEquipmentDatasOut, AssetLibrary assetLibrary)
        {
            activeEquipmentVisualsOut.Clear();
            innateEquipmentDatasOut.Clear();
            activeEquipmentVisualsOut.AddRange(activeEquipmentVisuals);
            innateEquipmentDatasOut.AddRange(innateEquipmentDatas);
        }
        
        
        public List<CosmeticData> GetAttachedCosmetics(List<CosmeticData> inList, CharacterClassType characterClassTypeIn, InventoryDB.IReadonly inventoryDbRo, AssetLibrary assetLibrary)
        {
            // The class type passed in should match the cached one. Only the cached cosmetics are
            // returned, whatever was passed.
            Log.Assert( LogGroups.UI, characterClassTypeIn == characterClassType );
            return GetAttachedCosmetics(inList);
        }

        public List<CosmeticData> GetAttachedCosmetics(List<CosmeticData> inList, InventoryDB.IReadonly inventoryDbRo, CharacterClassDB.IReadonly characterClassDbRo, AssetLibrary assetLibrary)
        {
            return GetAttachedCosmetics(inList);
        }

        
        private List<CosmeticData> GetAttachedCosmetics(List<CosmeticData> inList)
        {
            inList.Clear();
            inList.AddRange(attachedCosmetics);
            return inList;
        }

        public FixColor3 GetBodyTint(InventoryDB.IReadonly inventoryDbRo, AssetLibrary assetLibrary)
        {
            return bodyTint;
        }

        /// <summary>
        /// The cached list itself is handed out as read-only. It is cleared on the next
        /// SetCacheFromWorld call, so callers should copy it if they keep it.
        /// </summary>
        public bool TryGetCharacterHairTints(InventoryDB.IReadonly inventoryDbRo,  out IReadOnlyList<FixColor3> hairTintsOut)
        {
            hairTintsOut = hairTints;
            return hasHairTints;
        }

        public bool TryGetCharacterFaceDecals(InventoryDB.IReadonly inventoryDbRo, out IReadOnlyList<CharacterFaceDecalPlacement> faceDecalPlacementsOut)
        {
            faceDecalPlacementsOut = faceDecalPlacements;
            return hasFaceDecals;
        }
        
        
        /// <summary>
        /// These lists are readonly and reused across refreshes to avoid reallocating them.
        /// </summary>
        readonly List<IEquipmentVisual> activeEquipmentVisuals = new ();
        readonly List<EquipmentData> innateEquipmentDatas = new ();
        readonly List<CosmeticData> attachedCosmetics = new ();
        readonly List<FixColor3> hairTints = new ();
        readonly List<CharacterFaceDecalPlacement> faceDecalPlacements = new ();
        CharacterClassType characterClassType;
        FixColor3 bodyTint;
        bool hasHairTints;
        bool hasFaceDecals;
    }
}
