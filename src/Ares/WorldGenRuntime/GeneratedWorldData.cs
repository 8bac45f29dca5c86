using System.Collections.Generic;

using LansaLix.Ares.SharedSOs.WorldGen;
namespace LansaLix.Ares.WorldGenRuntime {
	/// <summary>
	/// What the stage generator hands back before anything enters the world state. Establishing a
	/// world fills stage, stageObjective and mutators; generating a chunk fills the entity,
	/// encounter and used-content lists. Fields the step doesn't fill stay null.
	/// </summary>
	public class GeneratedWorldData
	{
		public Stage stage;
		public StageObjective stageObjective;
		/// <summary>
		/// Guids of the stage mutators in effect.
		/// </summary>
		public List<string> mutators;

		public List<WorldEntity> entities;
		public List<GeneratedCombatEncounterData> combatEncounterData;
		/// <summary>
		/// Guids of the encounters placed in the chunk.
		/// </summary>
		public List<string> usedEncounters;
		public List<SocketContentConnectionDescriptorPair> usedSocketContents;
	}
}
