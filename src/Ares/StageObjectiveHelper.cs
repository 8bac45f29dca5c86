/*
 * Checks a stage's objective against stage record counts. The objective comes from the world
 * generation data. Each sub-objective is met when its record variable's count reaches the required
 * count, and the whole objective is met when every sub-objective is. GetStageSubObjectiveStates
 * runs the same check per sub-objective and adds the current and target counts.
 */
namespace LansaLix.Ares
{
	using SharedDataLoader;
	using LansaLix.Ares.SharedSOs.WorldGen;
	using System.Collections.Generic;

	public static class StageObjectiveHelper
	{
		public static bool IsStageObjectiveComplete(StageRecordDB.IReadonly stageRecordDB, WorldGenerationDB.IReadonly worldGenerationDB, AssetLibrary assetLibrary)
		{
			var stageObjective = worldGenerationDB.GetStageObjective(assetLibrary);
			// With no objective the stage is never complete, while an objective with no
			// sub-objectives counts as complete.
			if (stageObjective == null)
			{
				return false;
			}

			foreach (var subObjective in stageObjective.SubObjectives)
			{
				if (!IsStageSubObjectiveComplete(subObjective, stageRecordDB, worldGenerationDB, assetLibrary))
				{
					return false;
				}
			}

			return true;
		}

		public static bool IsStageSubObjectiveComplete(StageSubObjective subObjective, StageRecordDB.IReadonly stageRecordDB, WorldGenerationDB.IReadonly worldGenerationDB, AssetLibrary assetLibrary)
		{
			// Met once the count reaches the target: a Count of 3 is satisfied by a record count
			// of 3 or more.
			return stageRecordDB.GetCountForRecordEntry(subObjective.StageRecordVariable) >= subObjective.Count;
		}

		public static void GetStageSubObjectiveStates(StageRecordDB.IReadonly stageRecordDB, WorldGenerationDB.IReadonly worldGenerationDB, AssetLibrary assetLibrary, List<StageSubObjectiveState> results)
		{
			// The caller's list is cleared first, so it comes back empty when there is no
			// objective and can be reused between calls.
			results.Clear();
			var stageObjective = worldGenerationDB.GetStageObjective(assetLibrary);
			if (stageObjective == null)
			{
				return;
			}

			foreach (var subObjective in stageObjective.SubObjectives)
			{
				var state = new StageSubObjectiveState
				{
					SubObjective = subObjective,
					IsComplete = IsStageSubObjectiveComplete(subObjective, stageRecordDB, worldGenerationDB, assetLibrary),
					Progress = stageRecordDB.GetCountForRecordEntry(subObjective.StageRecordVariable),
					TotalProgress = subObjective.Count
				};

				results.Add(state);
			}
		}
	}
}
