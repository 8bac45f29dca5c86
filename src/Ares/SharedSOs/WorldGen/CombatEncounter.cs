/*
 * Defines a combat encounter as data. It holds a friendly name key, connection descriptors and
 * stage-creation tags, a challenge type, and enemies given either as one flat set of slots or as
 * successive waves. It also lists record updates on win and on loss, what to spawn on victory, a
 * ring type and a placement plug. Each enemy slot names a formation role and a scaling model, an
 * optional fixed position and rotation, and candidate enemies. The collection fields are
 * initialised empty rather than null.
 */
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.WorldGen
{
	[LocalizeGenerateDataKeys]
	[LansaLix.Attributes.JsonClassSerialization]
	public sealed class CombatEncounter : BaseData, INameable
	{
		public string NameKey => friendlyName;
		/// <summary>
		/// Builds a label such as "CombatEncounter-Bog01 (ENC_BOG &lt;guid&gt;)" from the asset
		/// name, name key and Guid.
		/// </summary>
		public string DebugName => $"{nameof(CombatEncounter)}-{name} ({NameKey} {Guid})";

		public string friendlyName = string.Empty;

		/// <summary>
		/// The attribute argument links each string list to a kind of descriptor: Standard for
		/// connectionDescriptors and StageCreationTag for tags.
		/// </summary>
		[ConnectionDescriptorList(ConnectionDescriptorType.Standard)]
		public string[] connectionDescriptors = new string[0];

		[ConnectionDescriptorList(ConnectionDescriptorType.StageCreationTag)]
		public string[] tags = new string[0];

		public BlightData blightData;

		public CombatEncounterChallengeType challengeType = CombatEncounterChallengeType.Normal;

		/// <summary>
		/// The flat enemies array and enemyWaves are separate fields, and both start empty. Nothing
		/// in this type picks between them.
		/// </summary>
		public CombatEncounterEnemyConfiguration[] enemies = new CombatEncounterEnemyConfiguration[0];
		public CombatEncounterEnemyWaves enemyWaves = new CombatEncounterEnemyWaves();

		public System.Collections.Generic.List<LansaLix.Ares.SharedSOs.StageRecordUpdate> stageRecordUpdates = new System.Collections.Generic.List<LansaLix.Ares.SharedSOs.StageRecordUpdate>();

		public System.Collections.Generic.List<LansaLix.Ares.PlayerRecordVariableData> playerRecordUpdates = new System.Collections.Generic.List<LansaLix.Ares.PlayerRecordVariableData>();
		public System.Collections.Generic.List<LansaLix.Ares.PlayerRecordVariableData> playerRecordUpdatesOnLoss = new System.Collections.Generic.List<LansaLix.Ares.PlayerRecordVariableData>();

		public InteractableData interactableToSpawnOnVictory;

		public LootTableData lootToSpawnOnVictory;

		public CombatZoneRingType combatZoneRingType;

		public bool isManualEncounter;

		public int targetDamageTaken;

		public Plug plug = new Plug();
	}

	[System.Serializable]
	public class CombatEncounterEnemyConfiguration
	{
		public CombatEncounterFormationRole formationRole;
		public CombatEncounterEnemyScalingModel scalingModel;

		// Allow for fixed positions in addition to using roles when required
		public System.Nullable<FixVec2Wrapper> position;
		/// <summary>
		/// Declared nullable so that "no fixed rotation" stays distinct from a rotation of 0.
		/// </summary>
		public System.Nullable<int> fixedRotation;

		public System.Collections.Generic.List<CombatEncounterEnemyData> potentialEnemies = new System.Collections.Generic.List<CombatEncounterEnemyData>();
	}

	[System.Serializable]
	public class CombatEncounterEnemyWave
	{
		/// <summary>
		/// Each wave reuses the same slot configuration type as the flat enemies array.
		/// </summary>
		public CombatEncounterEnemyConfiguration[] enemies = new CombatEncounterEnemyConfiguration[0];
	}

	[System.Serializable]
	public class CombatEncounterEnemyWaves
	{
		public CombatEncounterEnemyWave[] waves = new CombatEncounterEnemyWave[0];
	}
}
