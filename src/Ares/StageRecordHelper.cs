/*
 * Updates stage records and objective completion inside the world simulation. AddStageRecord
 * registers a record entry, queues a matching world state change and then rechecks run completion.
 * SetStageObjectivesCompleted flags the objectives as done, marks victory for the run, and credits
 * challenge runs to each player in the run before queueing its own change.
 */
namespace LansaLix.Ares
{
	using SharedDataLoader;
	using LansaLix.Ares.SharedSOs;
	using FixedPointy;
	using System.Collections.Generic;

	public static class StageRecordHelper
	{
		public static void AddStageRecord(
			EntityHandle sourceEntityHandle, 
			StageRecordCustomVariable stageRecordVariable, 
			FixVec2 updaterPosition, 
			WorldEngine worldEngine, 
			WorldState worldState, 
			AssetLibrary assetLibrary, 
			WorldStateChanges worldStateChanges)
		{
			Log.Assert(LogGroups.Gameplay, sourceEntityHandle.IsValid);

			worldState.GetStageRecordDB().RegisterRecordEntry(stageRecordVariable, updaterPosition);
			worldStateChanges.Add(new WorldStateChangeStageRecordUpdated(sourceEntityHandle, stageRecordVariable, updaterPosition), false);
			// Runs after the record is registered so the completion check sees the new count.
			WorldEngineHelper.CheckForRunCompletion(worldEngine, worldState, assetLibrary, worldStateChanges);
		}
		public static void SetStageObjectivesCompleted(WorldState worldState, GlobalGameData globalGameData, WorldStateChanges worldStateChanges)
		{
			var stageRecordDb = worldState.GetStageRecordDB();
			stageRecordDb.SetStageObjectivesRegisteredCompleted(true);
			worldState.GetRunTrackingDB().SetAllVictory();

			// Track authored challenge completions for all players in the run
			var challengeRunDataGuid = worldState.GetWorldGenerationDBRo().GetChallengeRunDataGuid();
			// Runs with no challenge guid, or with this one excluded guid, record no challenge
			// completion.
			if (!string.IsNullOrEmpty(challengeRunDataGuid) && challengeRunDataGuid != "K7Lj5nIH")
			{
				// The pooled list is returned when the using block ends, so the handles must not
				// be kept past it.
				using (GenericPools.GetList(out List<EntityHandle> playerEntityHandles))
				{
					PlayerRecordHelper.FindEntityHandlesForPlayersInRun(worldState.GetUnitCombatDBRo(), playerEntityHandles, null);
					
					foreach (var playerEntityHandle in playerEntityHandles)
					{
						worldState.GetSeasonDB().AddCompletedAuthoredChallengeGuid(playerEntityHandle, challengeRunDataGuid);
					}
				}
			}

			worldStateChanges.Add(new WorldStateChangeStageObjectivesComplete(), false);
		}
	}
}
