/*
 * Resolving this command stores a stage objective id in the world-generation database; it has no
 * serializable type and clients cannot send it.
 */
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
	public sealed class WorldCommandSetStageObjective : WorldCommand
	{
		public WorldCommandSetStageObjective()
		{
		}
		public WorldCommandSetStageObjective(string setStageProgressionDataGuid)
		{
			this.stageObjectiveId = setStageProgressionDataGuid;
		}
		public override FbWorldCommandType GetFbType()
		{
			return FbWorldCommandType.NONE;
		}

		public override bool CanBeSentFromClient()
		{
			return false;
		}

		public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			worldState.GetWorldGenerationDB().SetStageObjective(this.stageObjectiveId);
		}

		/// <summary>
		/// Empty after the parameterless constructor; the other constructor stores its argument
		/// unchecked, null included.
		/// </summary>
		private readonly string stageObjectiveId = string.Empty;
	}
}
