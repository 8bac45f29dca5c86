/*
 * Answers tutorial questions about the current world: whether a given intro encounter is running,
 * what gameplay it suppresses, and which enemy or pickup to point the player at.
 * IsTutorialEncounter is the shared gate; the blocking checks call it with encounter 1 or 2 and
 * read combat state only after it succeeds.
 */
using FixedPointy;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public static class TutorialHelper
    {
        public static bool IsPickupSpawningBlockedForTutorial(WorldGenerationDB.IReadonly worldGenerationDbRo, CombatZoneDB.IReadonly combatZoneDbRo, AssetLibrary assetLibrary)
        {
            if (IsTutorialEncounter(1, worldGenerationDbRo, combatZoneDbRo, assetLibrary, out EntityHandle combatZoneHandle))
            {
                // Pickup spawning is blocked only during encounter 1 and only while the turn
                // counter reads 0; a zone without combat state counts as not blocked.
                if (!combatZoneDbRo.TryGetCombatStateRo(combatZoneHandle, out var combatStateRo))
                {
                    return false;
                }
                return combatStateRo.GetTurnPhaseStateMachineRo().GetCurrentTurn() == 0;
            }

            return false;
        }

        public static bool AreCritsBlockedForTutorial(WorldGenerationDB.IReadonly worldGenerationDbRo, CombatZoneDB.IReadonly combatZoneDbRo, AssetLibrary assetLibrary)
        {
            return IsTutorialEncounter(1, worldGenerationDbRo, combatZoneDbRo, assetLibrary, out _)
                || IsTutorialEncounter(2, worldGenerationDbRo, combatZoneDbRo, assetLibrary, out _);
        }

        public static bool IsTutorialEncounter(int encounterNumber, WorldGenerationDB.IReadonly worldGenerationDbRo, CombatZoneDB.IReadonly combatZoneDbRo, AssetLibrary assetLibrary, out EntityHandle combatZoneHandle)
        {
            combatZoneHandle = EntityHandle.InvalidEntity;

            // Three conditions must all hold: the world is at its intro stage, the last unlocked
            // chunk's absolute layer equals encounterNumber, and some combat zone is active. The
            // out handle stays InvalidEntity on every false return.
            if (!WorldGenerationHelper.IsCurrentWorldIntroStage(worldGenerationDbRo, assetLibrary.GetOrLoadGlobalGameData()))
            {
                return false;
            }

            EntityHandle lastUnlockedChunkHandle = worldGenerationDbRo.GetLastUnlockedChunk();
            int lastChunkLayerAbsolute = worldGenerationDbRo.GetChunkLayerAbsolute(lastUnlockedChunkHandle);
            if (lastChunkLayerAbsolute != encounterNumber)
            {
                return false;
            }
            EntityHandle activeCombatZoneHandle = combatZoneDbRo.GetFirstActiveCombatZone();
            if (activeCombatZoneHandle.IsInvalid)
            {
                return false;
            }
            combatZoneHandle = activeCombatZoneHandle;

            return true;
        }

        public static EntityHandle FindEnemyWithoutInvulnerability(UnitCombatDB.IReadonly unitCombatDbRo, StatusEffectDB.IReadonly statusEffectDbRo)
        {
            var unitsOnTeam = unitCombatDbRo.GetUnitsOnTeam(Team.Enemy);
            foreach (EntityHandle entityHandle in unitsOnTeam)
            {
                // Returns the first enemy in GetUnitsOnTeam order whose stack count for this
                // status effect is zero, or InvalidEntity when every enemy has stacks or there are
                // no enemies.
                int invulnerableStacks = statusEffectDbRo.GetNumStacks(entityHandle, "J2SSoHGn");
                if (invulnerableStacks == 0)
                {
                    return entityHandle;
                }
            }

            return EntityHandle.InvalidEntity;
        }

        public static EntityHandle FindOrbToHighlight(PickupDB.IReadonly pickupDbRo)
        {
            var pickups = pickupDbRo.GetPickups();
            // Only the first pickup in enumeration order is returned; the loop exits on its first
            // iteration.
            foreach (EntityHandle pickup in pickups)
            {
                return pickup;
            }
            return EntityHandle.InvalidEntity;
        }
    }
}
