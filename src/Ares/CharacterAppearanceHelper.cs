/*
 * Reads and writes a player unit's appearance (body tint, two hair tints, face decals) through the
 * inventory database. Each getter falls back to defaults from GlobalGameData when nothing is
 * stored for the unit. Each setter writes the inventory database first and then appends a matching
 * world state change, so callers must pass the WorldStateChanges list that should receive the
 * change.
 */
using FixedPointy;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using System.Collections.Generic;

namespace LansaLix.Ares
{
    public static class CharacterAppearanceHelper
    {
        public static FixColor3 GetCharacterBodyTint(EntityHandle playerUnitHandle, InventoryDB.IReadonly inventoryDbRo, GlobalGameData globalGameData)
        {
            // The stored tint wins; the default is only read when the inventory has no tint for
            // this unit.
            if (inventoryDbRo.TryGetCharacterBodyTint(playerUnitHandle, out var characterTextureSet))
            {
                return characterTextureSet;
            }
            else
            {
                return globalGameData.GetDefaultCharacterBodyTint();
            }
        }

        public static void SetCharacterBodyTint(EntityHandle playerUnitHandle, FixColor3 setCharacterBodyTint, InventoryDB inventoryDb, WorldStateChanges worldStateChanges)
        {
            // The database write and the recorded change carry the same value; dropping the Add
            // would update the database without any matching entry in worldStateChanges.
            inventoryDb.SetCharacterBodyTint(playerUnitHandle, setCharacterBodyTint);
            worldStateChanges.Add(new WorldStateChangeCharacterBodyTintSet(playerUnitHandle, setCharacterBodyTint));
        }

        public static HairTints GetCharacterHairTints(EntityHandle playerUnitHandle, InventoryDB.IReadonly inventoryDbRo, GlobalGameData globalGameData)
        {
            if (!inventoryDbRo.TryGetCharacterHairTints(playerUnitHandle, out var hairTints))
            {
                // An empty list lets the count checks below fall through to both defaults, so no
                // separate missing-data branch is needed.
                hairTints = System.Array.Empty<FixColor3>();
            }

            // Each slot is filled independently: with one stored tint, the primary comes from
            // storage and the secondary from the default; entries past index 1 are ignored.
            FixColor3 primaryHairTint = hairTints.Count > 0
                ? hairTints[0]
                : globalGameData.GetDefaultCharacterPrimaryHairTint();

            FixColor3 secondaryHairTint = hairTints.Count > 1
                ? hairTints[1]
                : globalGameData.GetDefaultCharacterSecondaryHairTint();

            return new HairTints(primaryHairTint, secondaryHairTint);
        }

        public static void SetCharacterHairTints(EntityHandle playerUnitHandle, IEnumerable<FixColor3> setCharacterHairTints, InventoryDB inventoryDb, WorldStateChanges worldStateChanges)
        {
            inventoryDb.SetCharacterHairTints(playerUnitHandle, setCharacterHairTints);
            worldStateChanges.Add(new WorldStateChangeCharacterHairTintSet(playerUnitHandle, setCharacterHairTints));
        }

        public static IReadOnlyList<CharacterFaceDecalPlacement> GetCharacterFaceDecals(EntityHandle playerUnitHandle, InventoryDB.IReadonly inventoryDbRo, GlobalGameData globalGameData)
        {
            if (!inventoryDbRo.TryGetCharacterFaceDecals(playerUnitHandle, out var characterFaceDecals))
            {
                // Defaults are converted into placements on every call and returned without being
                // stored, so the inventory database stays empty for this unit until
                // SetCharacterFaceDecals runs.
                var defaultCharacterFaceDecals = globalGameData.GetDefaultCharacterFaceDecals();
                System.Collections.Generic.List<CharacterFaceDecalPlacement> decalPlacements = new System.Collections.Generic.List<CharacterFaceDecalPlacement>(defaultCharacterFaceDecals.Count);
                foreach (var facial in defaultCharacterFaceDecals)
                {
                    decalPlacements.Add(CharacterFaceDecalPlacement.FromCharacterFaceDecalData(facial));
                }
                characterFaceDecals = decalPlacements;
            }
            return characterFaceDecals;
        }

        public static void SetCharacterFaceDecals(EntityHandle playerUnitHandle, IEnumerable<CharacterFaceDecalPlacement> setCharacterFaceDecals, InventoryDB inventoryDb, WorldStateChanges worldStateChanges)
        {
            inventoryDb.SetCharacterFaceDecals(playerUnitHandle, setCharacterFaceDecals);
            worldStateChanges.Add(new WorldStateChangeCharacterFaceDecalsSet(playerUnitHandle, setCharacterFaceDecals));
        }
    }
}
