/*
 * Defines a combat encounter asset and the serializable types nested in it. Each enemy
 * configuration offers a list of potential enemies with a formation role, a scaling model and an
 * optional position and rotation; waves each hold their own configuration array. The encounter
 * also carries connection descriptors and tags, a challenge type, a victory interactable and loot,
 * record updates for victory and loss, and a plug. Collections start empty rather than null, so a
 * new instance can be iterated without checks.
 */
using FlatBuffers;
using System;
using UnityEngine;

namespace LansaLix.Ares.WorldGen
{
    public sealed class CombatEncounter : BaseData, INameable
    {
        public string NameKey => friendlyName;
        /// <summary>
        /// For an asset named Arena with friendlyName Boss this reads "CombatEncounter-Arena (Boss
        /// " followed by the Guid and a closing parenthesis.
        /// </summary>
        public string DebugName => "CombatEncounter-" + this.name + " (" + NameKey + " " + Guid + ")";

        public string friendlyName = string.Empty;

        [ConnectionDescriptorList(ConnectionDescriptorType.Standard)]
        public string[] connectionDescriptors = new string[0];
        [ConnectionDescriptorList(ConnectionDescriptorType.StageCreationTag)]
        public string[] tags = new string[0];

        public CombatEncounterChallengeType challengeType = CombatEncounterChallengeType.Normal;
        public CombatEncounterEnemyConfiguration[] enemies = new CombatEncounterEnemyConfiguration[0];
        public CombatEncounterEnemyWaves enemyWaves = new CombatEncounterEnemyWaves();

        public BlightData blightData;

        public InteractableData interactableToSpawnOnVictory;
        public LootTableData lootToSpawnOnVictory;

        public System.Collections.Generic.List<StageRecordUpdate> stageRecordUpdates = new System.Collections.Generic.List<StageRecordUpdate>();
        public System.Collections.Generic.List<PlayerRecordVariableData> playerRecordUpdates = new System.Collections.Generic.List<PlayerRecordVariableData>();
        public System.Collections.Generic.List<PlayerRecordVariableData> playerRecordUpdatesOnLoss = new System.Collections.Generic.List<PlayerRecordVariableData>();

        public Plug plug = new Plug();

        public CombatZoneRingType combatZoneRingType;

        public bool isManualEncounter;

        public int targetDamageTaken = 0;
    }

    [Serializable]
    public class CombatEncounterEnemyConfiguration
    {
        public System.Collections.Generic.List<CombatEncounterEnemyData> potentialEnemies = new System.Collections.Generic.List<CombatEncounterEnemyData>();
        public CombatEncounterFormationRole formationRole;
        public CombatEncounterEnemyScalingModel scalingModel;
        /// <summary>
        /// Both of these may be null, and nothing in this class fills them in.
        /// </summary>
        public FixVec2Wrapper? position;
        public int? fixedRotation;
    }

    [Serializable]
    public class CombatEncounterEnemyWave
    {
        public CombatEncounterEnemyConfiguration[] enemies = new CombatEncounterEnemyConfiguration[0];
    }

    [Serializable]
    public class CombatEncounterEnemyWaves
    {
        public CombatEncounterEnemyWave[] waves = new CombatEncounterEnemyWave[0];
    }
}
