/*
 * Holds the game's global tuning values and asset references as one serialized Unity asset, made
 * from the editor menu entry declared on the class, and hands them out through getters and
 * properties. Values are set in the Inspector and read back as stored, except that FixWrapper
 * fields are turned into Fix values by ToFix on every read. The list-returning members hand back
 * the serialized lists themselves, some typed as IReadOnlyList. Fields are grouped into shared
 * client-server settings, one client-only block and general data, and several getters read fields
 * declared further down the class. Apart from ToFix conversions, only IsGrinderEasterEgg does any
 * work beyond returning a field: a linear scan of a GUID list.
 */
using System;
using System.Collections.Generic;
using FixedPointy;
using UnityEngine;
using UnityEngine.Serialization;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Contains all of the configuration for global game data
    /// </summary>
    [CreateAssetMenu(fileName = "GlobalGameData", menuName = "Artemis/GlobalGameData")]
    public sealed class GlobalGameData : LansaLix.SharedDataLoader.UnityEngine.UnityAsset
    {
        #region Shared client-server properties
        
        /// <summary>
        /// Movement speeds are stored as FixWrapper, which can be serialized, and are read as Fix
        /// through the getters below. Both speeds default to 9 and are independent, so changing one
        /// does not change the other.
        /// </summary>
        [Header("Shared client-server properties")] [SerializeField]
        private FixWrapper playerNonCombatSpeed = new((Fix) 9);

        [SerializeField] private FixWrapper playerCombatSpeed = new((Fix) 9);
        /// <summary>
        /// Fix.Ratio(3, 1) is 3 divided by 1, so both collect radii default to exactly 3 units.
        /// </summary>
        [SerializeField] private FixWrapper playerCurrencyCollectRadius = new(Fix.Ratio(3, 1));
        [SerializeField] private FixWrapper playerHealthPodCollectRadius = new(Fix.Ratio(3, 1));
        /// <summary>
        /// Built from a float rather than a Fix. The value is only turned into Fix when
        /// PlayerEnterCombatTimerDuration is read.
        /// </summary>
        [SerializeField] private FixWrapper playerEnterCombatTimerDuration = new(5f);

        /// <summary>
        /// Serialized list of status effects the player can buy. The getter returns this same list
        /// typed as IReadOnlyList.
        /// </summary>
        [SerializeField] private List<PurchasableStatusEffectEntryData> playerPurchasableStatusEffects = new();
        [SerializeField] private EquipmentTypeToReservedAbilitySlotIndexMapData equipmentTypeToReservedAbilitySlotIndexMap = new();
        
        /// <summary>
        /// These four delays read fields declared in the Data Vars region further down. Each read
        /// calls ToFix again rather than caching the result, and all four default to 0.
        /// </summary>
        public Fix EndCombatUIDisplayDelay => endCombatUIDisplayDelay.ToFix(); 
        public Fix EndCombatZoneDeletionDelay => endCombatZoneDeletionDelay.ToFix();
        public Fix EndCombatRespawnPlayerDelay => endCombatRespawnPlayerDelay.ToFix();
        public Fix EndCombatDefeatUIDelay => endCombatDefeatUIDelay.ToFix();
        
        /// <summary>
        /// Both values are returned exactly as set in the Inspector, with no clamping or unit
        /// conversion.
        /// </summary>
        public int MaxCombatSimulationFrequencyMs => maxCombatSimulationFrequencyMs;
        public bool CombatSimulationIsEnabled => combatSimulationIsEnabled;

        /// <summary>
        /// Each getter converts on every call, so a change made to the asset in the editor shows up
        /// on the next call.
        /// </summary>
        public Fix GetPlayerNonCombatSpeed() => playerNonCombatSpeed.ToFix();

        public Fix GetPlayerCombatSpeed() => playerCombatSpeed.ToFix();

        public Fix GetPlayerCurrencyCollectRadius() => playerCurrencyCollectRadius.ToFix();

        public Fix GetPlayerHealthPodCollectRadius() => playerHealthPodCollectRadius.ToFix();

        public Fix PlayerEnterCombatTimerDuration => playerEnterCombatTimerDuration.ToFix();
        
        /// <summary>
        /// Returns the serialized list itself, typed as IReadOnlyList, so callers see the asset's
        /// current entries and not a copy.
        /// </summary>
        public IReadOnlyList<PurchasableStatusEffectEntryData> GetPlayerPurchasableStatusEffects() => playerPurchasableStatusEffects;
        public EquipmentTypeToReservedAbilitySlotIndexMapData GetEquipmentTypeToReservedAbilitySlotIndexMap() => equipmentTypeToReservedAbilitySlotIndexMap;
        
        /// <summary>
        /// Unlike most reference fields in this block, this one has no AssertNotNull marker, so an
        /// asset may leave it unassigned.
        /// </summary>
        [SerializeField] private EnemyBalanceData enemyBalanceData;
        /// <summary>
        /// Plain int with no default, so it is 0 unless set in the Inspector.
        /// </summary>
        [SerializeField] private int layerSuffixesStartBeingAdded;

        [SerializeField][AssertNotNull]
        private PartySpawnPositionsData partySpawnPositionsData;

        /// <summary>
        /// There is one run configuration per run kind: standard, ranked and daily challenge.
        /// Callers pick one through the matching getter, and nothing here chooses between them.
        /// </summary>
        [SerializeField] [AssertNotNull] private RunConfigurationData standardRunConfigurationData;
        [SerializeField] [AssertNotNull] private RunConfigurationData rankedRunConfigurationData;
        [SerializeField] [AssertNotNull] private RunConfigurationData dailyChallengeRunConfigurationData;
        [SerializeField] [AssertNotNull] private FinalVillainConfigurationData finalVillainConfigurationData;
        [SerializeField][AssertNotNull] private DailyChallengeScoringData dailyChallengeScoringData;
        [SerializeField][AssertNotNull] private DailyChallengeGenerationData dailyChallengeGenerationData;
        /// <summary>
        /// Stage asset from the WorldGen namespace, returned unchanged by GetWorldGenFirstRunStage.
        /// </summary>
        [SerializeField][AssertNotNull] private WorldGen.Stage worldGenFirstRunStage;
        [SerializeField] [AssertNotNull] private GlobalPlayerRecordUpdateListData filteredPlayerRecordUpdates;
        [SerializeField] [AssertNotNull] private PlayerRecordPatchData playerRecordPatchData;
        [SerializeField] [AssertNotNull] private NarrativeStageTransportData narrativeStageTransportData;
        [SerializeField] [AssertNotNull] private UnitData playerUnitData;

        /// <summary>
        /// This action and the enemy end-turn action below are kept as separate assets. A change to
        /// one does not affect the other.
        /// </summary>
        [SerializeField]
        [AssertNotNull]
        private ActionData finishStatusEffectActionData;

        [SerializeField]
        [AssertNotNull]
        private ActionData enemyEndTurnFinishStatusEffectActionData;

        /// <summary>
        /// Interactable assets for the objective hub portal and the ability upgrade draft. The item
        /// draft cost data sits between these and the portal and table interactables that follow.
        /// </summary>
        [SerializeField][AssertNotNull] private InteractableData objectiveHubPortal;

        [SerializeField][AssertNotNull] private InteractableData abilityUpgradeDraft;

        [SerializeField][AssertNotNull] private ItemDraftCostData itemDraftCostData;
        
        [SerializeField] [AssertNotNull] private InteractableData partyJoinRunPortal;
        [SerializeField] [AssertNotNull] private InteractableData mapTable;
        [SerializeField][AssertNotNull] private InteractableData rankedMapTable;
        [SerializeField] [AssertNotNull] private InteractableData combatStartVote;

        [SerializeField][AssertNotNull] private DecorationData chunkProgressBlocker;
        [SerializeField] [AssertNotNull] private UnitData respawnOrbUnitData;
        [SerializeField] [AssertNotNull] private KnownStatusEffectsData knownStatusEffectsData;
        [SerializeField] [AssertNotNull] private AbilityData killLocalPlayerAbilityData;
        [SerializeField] [AssertNotNull] private RarityTicketListData abilityDraftUpgradeChanceData;
        [SerializeField] [AssertNotNull] private RarityTicketListData statusEffectDraftUpgradeChanceData;
        [SerializeField] [AssertNotNull] private StatusDamageBonusesData globalStatusDamageBonusesData;
        [SerializeField] [AssertNotNull] private PlayerLevelBalanceData playerLevelBalanceData;
        [SerializeField][AssertNotNull] private BoostedXpBalanceData boostedXpBalanceData;
        [SerializeField] [AssertNotNull] private CosmeticVaultData cosmeticVaultData;
        /// <summary>
        /// From here to taskQuestUnlockRecord the references carry no AssertNotNull marker, so any
        /// of them may be null on a given asset.
        /// </summary>
        [SerializeField] private HealthOrbData healthOrbData;
        [SerializeField] private NpcDialogueDataListData npcListData;
        [SerializeField] private PlayerRecordManifestData playerRecordManifestData;
        [SerializeField] private QuestData initialQuest;
        [SerializeField] private QuestSetData dailyQuestSetData;
        [SerializeField] private QuestSetData achievementQuestSetData;
        [SerializeField] private PlayerRecordVariableData taskQuestUnlockRecord;

        /// <summary>
        /// FormerlySerializedAs makes assets saved under the old field name questsUnlockCondition
        /// load into this field. Removing the attribute would drop those saved values, and the same
        /// loss happens to any field here that is renamed without such an attribute.
        /// </summary>
        [FormerlySerializedAs("questsUnlockCondition")]
        [SerializeField]
        private PlayerRecordCondition logbookUnlockCondition;

        [SerializeField]
        private PlayerRecordCondition prologueCompleteCondition;

        /// <summary>
        /// Season data, villain kill ranks and season item unlock rewards are exposed by the
        /// getters near the quest settings.
        /// </summary>
        [SerializeField] [AssertNotNull] private SeasonData currentSeasonData;
        [SerializeField] [AssertNotNull] private VillainKillRankListData villainKillRankListData;
        [SerializeField] [AssertNotNull] private SeasonItemUnlockRewardListData seasonItemUnlockRewardListData;
        [SerializeField] private StatTagData statTagData;
        [SerializeField] private LootListData innateBodyArmorListData;
        [SerializeField] private LootListData innateWeaponListData;
        /// <summary>
        /// The map is read through GetChallengeRatingStageDifficultyMap. maxChallengeRating has no
        /// default, so it is 0 unless set.
        /// </summary>
        [SerializeField] private ChallengeRatingStageDifficultyMap challengeRatingStageDifficultyMap;
        [SerializeField] private int maxChallengeRating;
        [SerializeField] [AssertNotNull] private CharacterClassData defaultCharacterClass;
        [SerializeField] [AssertNotNull] private DifficultyData rankedDifficultyData;
        [SerializeField] [AssertNotNull] private PlayerRecordWhitelistData playerRecordWhitelistData;
        
        /// <summary>
        /// Stored as a GUID string rather than an object reference. The attribute names
        /// StatusEffectData as the type the GUID stands for, and BossPhaseStatusEffectId returns
        /// the string unchanged.
        /// </summary>
        [SerializeField] [ScriptableObjectToGuid(typeof(StatusEffectData))]
        private string bossPhaseStatusEffectId;

        /// <summary>
        /// Set bonus list, exposed through the SetBonuses property.
        /// </summary>
        [SerializeField] [AssertNotNull] private SetBonusListData setBonuses;
        
        /// <summary>
        /// GUID string for a StatusEffectData, returned by DynamicStatStatusEffectGuid.
        /// </summary>
        [SerializeField] [ScriptableObjectToGuid(typeof(StatusEffectData))]
        private string dynamicStatStatusEffectGuid;

        #endregion

        #region Non-synchronized (Client Only) Properties

        /// <summary>
        /// The only field in the client-only region. Everything else in the class sits in the
        /// shared or data regions.
        /// </summary>
        [Header("Client-only properties")] 
        [SerializeField] [AssertNotNull] 
        private ClientOnlyPropertiesData clientOnlyPropertiesData;

        /// <summary>
        /// Returns the asset reference as stored.
        /// </summary>
        public ClientOnlyPropertiesData GetClientOnlyPropertiesData() => clientOnlyPropertiesData;
        
        #endregion

        #region Data Vars

        // end combat data

        [Tooltip("End Combat Sequencing Delays")]
        [Header("End Combat Sequencing")]
        [SerializeField]
        private FixWrapper endCombatUIDisplayDelay = new ((Fix)0);


        /// <summary>
        /// The end-combat delays are declared in the order display, respawn, zone deletion, defeat.
        /// The properties near the top list them in a different order, so match them by name, not
        /// by position.
        /// </summary>
        [Tooltip("End Combat Sequencing Delays")]
        [SerializeField] private FixWrapper
            endCombatRespawnPlayerDelay = new ((Fix)0);


        /// <summary>
        /// Defaults to 0, like the other end-combat delays.
        /// </summary>
        [Tooltip("End Combat Sequencing Delays")]
        [SerializeField] private FixWrapper
            endCombatZoneDeletionDelay = new ((Fix)0);


        /// <summary>
        /// Defaults to 0. It is exposed as EndCombatDefeatUIDelay.
        /// </summary>
        [Tooltip("End Combat Sequencing Delays")]
        [SerializeField] private FixWrapper
            endCombatDefeatUIDelay = new ((Fix)0);

        /// <summary>
        /// Created with its parameterless constructor. DefaultAiMovementBehavior returns this same
        /// instance.
        /// </summary>
        [SerializeField] private AIMovementBehavior defaultAIMovementBehavior = new();

        /// <summary>
        /// GUID strings of EquipmentData items. IsGrinderEasterEgg compares against this list, and
        /// GrinderEasterEggItemGuids returns it as a mutable List.
        /// </summary>
        [ScriptableObjectToGuidList("grinderEasterEggItemGuid", typeof(EquipmentData))]
        [SerializeField] private List<string> grinderEasterEggItemGuids = new List<string>();
      
        public List<string> GrinderEasterEggItemGuids => grinderEasterEggItemGuids;
        
        /// <summary>
        /// GUID strings for two ActionData assets, the normal one and the easter-egg one. Both
        /// default to an empty string when unset.
        /// </summary>
        [ScriptableObjectToGuid("grinderActionDataGuid", typeof(ActionData))]
        [SerializeField] private string grinderActionDataGuid = string.Empty;
        public string GrinderActionDataGuid => grinderActionDataGuid;

        [ScriptableObjectToGuid("grinderEasterEggActionData", typeof(ActionData))]
        [SerializeField] private string grinderEasterEggActionDataGuid = string.Empty;
        public string GrinderEasterEggActionDataGuid => grinderEasterEggActionDataGuid;

        
        /// <summary>
        /// Tells whether the given GUID appears in grinderEasterEggItemGuids. The check is a linear
        /// search, so its cost grows with the length of the list.
        /// </summary>
        public bool IsGrinderEasterEgg(string guid)
        {
            // Walks the list in order and stops at the first match. A GUID listed twice makes no
            // difference to the result.
            foreach (string easterEggItemGuid in grinderEasterEggItemGuids)
            {
                // String == compares by ordinal value and is case-sensitive, so GUIDs that differ
                // only in letter case do not match. A null guid matches only a null entry.
                if (guid == easterEggItemGuid)
                {
                    return true;
                }
            }

            // Reached when the list is empty or holds no match.
            return false;
        }

        /// <summary>
        /// Default formation planes: front at 0, rear at -0.5, left flank at -0.25 and right flank
        /// at 0.25. The two flanks are symmetric about zero.
        /// </summary>
        [SerializeField] private FixWrapper enemyFormationFrontPlane = new(0f);
        [SerializeField] private FixWrapper enemyFormationRearPlane = new(-0.5f);
        [SerializeField] private FixWrapper enemyFormationLeftFlankPlane = new(-0.25f);
        [SerializeField] private FixWrapper enemyFormationRightFlankPlane = new(0.25f);
        /// <summary>
        /// Patrol waits default to between 1.5 and 3. Nothing here checks that the minimum is no
        /// larger than the maximum.
        /// </summary>
        [SerializeField] private FixWrapper enemyPatrolMinTimeBetween = new(1.5f);
        [SerializeField] private FixWrapper enemyPatrolMaxTimeBetween = new(3f);
        /// <summary>
        /// Reinforcement distances from the edge default to between 1 and 4, with no ordering
        /// check.
        /// </summary>
        [SerializeField] private FixWrapper enemyReinforcementMinDistFromEdge = new(1f);
        [SerializeField] private FixWrapper enemyReinforcementMaxDistFromEdge = new(4f);

        /// <summary>
        /// Stored as a fraction between 0 and 1, per its tooltip. With the default 0.8 and a wave
        /// of 10 enemies, the next wave is due once 8 of them have been killed.
        /// </summary>
        [Tooltip("An enemy wave will spawn when this percent of the previous wave has been killed. Value is 0-1.")] [SerializeField]
        private FixWrapper enemySpawnWaveWhenPrevWavePercent = new(0.8f);

        /// <summary>
        /// Interaction distance defaults to 2. The click-move offset below is measured from this
        /// value.
        /// </summary>
        [SerializeField] private FixWrapper interactionDistance = new(2f);

        /// <summary>
        /// With the defaults, a click-move to an entity aims 0.15 inside the interaction distance
        /// of 2, which is 1.85 from the entity.
        /// </summary>
        [Tooltip("When the player clicks an entity to move to it, how far inside the Interaction Distance should it go.")] [SerializeField]
        private FixWrapper clickMoveDistInsideInteractionDistance = new(0.15f);

        /// <summary>
        /// Plain Fix fields rather than FixWrapper, so their getters return them directly with no
        /// ToFix call.
        /// </summary>
        [SerializeField] private Fix pickupActivationDistance = new(2f);
        [SerializeField] private Fix lootActivationDistance = new(2f);
        /// <summary>
        /// Default loot collider: a trigger capsule built with the two numbers passed as given.
        /// </summary>
        [SerializeField] private CollisionData defaultLootCollisionData = new(CollisionType.Trigger, CollisionShape.Capsule, 0.35f, 0.8f);

        /// <summary>
        /// Range from 0 to 1 by default, read through GetRewardSpawningRadiusMinMax.
        /// </summary>
        [Tooltip("This determines how far away interactables spawn from the combat center")] [SerializeField]
        private Range rewardSpawningRadiusMinMax = new(Fix.Zero, Fix.One);

        /// <summary>
        /// Per the tooltips, each FixVec2 in these two lists is an arc and distance pair, not an x
        /// and y position.
        /// </summary>
        [Tooltip("Arc-distance coordinates for rewards")] [SerializeField]
        private List<FixVec2> endCombatRewardsSpawnLocations = new();

        [Tooltip("Arc-distance coordinates for rewards")] [SerializeField]
        private List<FixVec2> endCombatInteractableSpawnLocations = new();

        /// <summary>
        /// Loot spawn radius and arc both default to a Range from 0 to 1.
        /// </summary>
        [Tooltip("This determines how far away loot items spawn from a loot chest")] [SerializeField]
        private Range lootSpawningRadiusMinMax = new(Fix.Zero, Fix.One);

        [Tooltip("This determines the radial arc within which loot will spawn from an interactable")] [SerializeField]
        private Range interactableLootSpawningArcMinMax = new(Fix.Zero, Fix.One);

        /// <summary>
        /// Starts from the FixWrapper.Quarter value and is converted by ToFix on each read.
        /// </summary>
        [Tooltip("This determines how far away loot items will spawn from each other when spawned from a loot chest")] [SerializeField]
        private FixWrapper lootSpawningCollisionRadius = FixWrapper.Quarter;

        /// <summary>
        /// Per the tooltip, with the default of 2, each row past the first needs 2 more talent
        /// points spent.
        /// </summary>
        [Tooltip("The number of talent points that must be spent to unlock each additional row")] [SerializeField]
        private int talentPointsSpendPerRow = 2;

        /// <summary>
        /// Both lists default to empty and are returned as mutable Lists by their getters.
        /// </summary>
        [SerializeField] private List<PlayerRecordVariableData> firstStageCompletionRecordUpdates = new();
        [SerializeField] private List<CharacterClassData> classesAvailableOnFirstRun = new();
        /// <summary>
        /// The field name starts with a capital letter. That name is what the serializer stores, so
        /// renaming it would lose saved values.
        /// </summary>
        [SerializeField] private Range ObjectivePortalRadiusMinMax = new(Fix.Zero, Fix.One);


        /// <summary>
        /// Returns the reference as stored. It may be null, since the field has no AssertNotNull
        /// marker.
        /// </summary>
        public EnemyBalanceData EnemyBalanceData => enemyBalanceData;
        public int GetLayerSuffixesStartBeingAdded() => layerSuffixesStartBeingAdded;
        public PartySpawnPositionsData PartySpawnPositionsData => partySpawnPositionsData;

        public Fix GetEnemyFormationFrontPlane() => enemyFormationFrontPlane.ToFix();
        public Fix GetEnemyFormationRearPlane() => enemyFormationRearPlane.ToFix();
        public Fix GetEnemyFormationLeftFlankPlane() => enemyFormationLeftFlankPlane.ToFix();
        public Fix GetEnemyFormationRightFlankPlane() => enemyFormationRightFlankPlane.ToFix();
        public Fix GetEnemyPatrolMinTimeBetween() => enemyPatrolMinTimeBetween.ToFix();
        public Fix GetEnemyPatrolMaxTimeBetween() => enemyPatrolMaxTimeBetween.ToFix();
        public Fix GetEnemyReinforcementMinDistFromEdge() => enemyReinforcementMinDistFromEdge.ToFix();
        public Fix GetEnemyReinforcementMaxDistFromEdge() => enemyReinforcementMaxDistFromEdge.ToFix();
        public Fix GetEnemySpawnWaveWhenPrevWavePercent() => enemySpawnWaveWhenPrevWavePercent.ToFix();

        /// <summary>
        /// Only interactionDistance and the click-move offset go through ToFix. The pickup and loot
        /// distances are returned as stored.
        /// </summary>
        public Fix GetInteractionDistance() => interactionDistance.ToFix();
        public Fix GetClickMoveDistInsideInteractionDistance() => clickMoveDistInsideInteractionDistance.ToFix();
        public Fix GetPickupActivationDistance() => pickupActivationDistance;
        public Fix GetLootActivationDistance() => lootActivationDistance;
        public CollisionData GetDefaultLootCollisionData() => defaultLootCollisionData;

        /// <summary>
        /// Range is returned as stored, with no copy made here.
        /// </summary>
        public Range GetRewardSpawningRadiusMinMax() => rewardSpawningRadiusMinMax;

        /// <summary>
        /// Both properties return the serialized lists themselves, as List.
        /// </summary>
        public List<FixVec2> EndCombatRewardsSpawnLocations => endCombatRewardsSpawnLocations;
        public List<FixVec2> EndCombatInteractableSpawnLocations => endCombatInteractableSpawnLocations;
        public Range GetLootSpawningRadiusMinMax() => lootSpawningRadiusMinMax;
        public Range GetInteractableLootSpawningArcMinMax() => interactableLootSpawningArcMinMax;
        public Fix GetLootSpawningCollisionRadius() => lootSpawningCollisionRadius.ToFix();

        /// <summary>
        /// Returned as a plain int.
        /// </summary>
        public int GetTalentPointsSpendPerRow() => talentPointsSpendPerRow;

        /// <summary>
        /// Run configuration getters, one per run kind.
        /// </summary>
        public RunConfigurationData GetStandardRunConfigurationData() => standardRunConfigurationData;
        public RunConfigurationData GetRankedRunConfigurationData() => rankedRunConfigurationData;
        public RunConfigurationData GetDailyChallengeRunConfigurationData() => dailyChallengeRunConfigurationData;

        public FinalVillainConfigurationData GetFinalVillainConfigurationData() => finalVillainConfigurationData;

        public DailyChallengeScoringData GetDailyChallengeScoringData() => dailyChallengeScoringData;
        public DailyChallengeGenerationData GetDailyChallengeGenerationData() => dailyChallengeGenerationData;
        public WorldGen.Stage GetWorldGenFirstRunStage() => worldGenFirstRunStage;

        /// <summary>
        /// Returns the mutable serialized list of record updates applied on first stage completion.
        /// </summary>
        public List<PlayerRecordVariableData> GetFirstStageCompletionRecordUpdates() =>
            firstStageCompletionRecordUpdates;

        public GlobalPlayerRecordUpdateListData GetFilteredPlayerRecordUpdates() => filteredPlayerRecordUpdates;

        public PlayerRecordPatchData GetPlayerRecordPatchData() => playerRecordPatchData;
        public NarrativeStageTransportData GetNarrativeStageTransportData() => narrativeStageTransportData;

        /// <summary>
        /// Returns the serialized list of classes offered on the first run.
        /// </summary>
        public List<CharacterClassData> GetClassesAvailableOnFirstRun() => classesAvailableOnFirstRun;

        public UnitData GetPlayerUnitData() => playerUnitData;
        public ActionData GetFinishStatusEffectActionData() => finishStatusEffectActionData;
        public ActionData GetEnemyEndTurnFinishStatusEffectActionData() => enemyEndTurnFinishStatusEffectActionData;

        public InteractableData GetObjectiveHubPortal() => objectiveHubPortal;
        public InteractableData GetAbilityUpgradeDraft() => abilityUpgradeDraft;
        public ItemDraftCostData GetItemDraftCostData() => itemDraftCostData;
        /// <summary>
        /// Reads the capitalised field ObjectivePortalRadiusMinMax.
        /// </summary>
        public Range GetObjectivePortalRadiusMinMax() => ObjectivePortalRadiusMinMax;

        public InteractableData GetPartyJoinRunPortal() => partyJoinRunPortal;
        public InteractableData GetMapTable() => mapTable;
        public InteractableData GetRankedMapTable() => rankedMapTable;
        public InteractableData GetCombatStartVote() => combatStartVote;
        public UnitData GetRespawnOrbUnitData() => respawnOrbUnitData;

        /// <summary>
        /// Damage-type action tags, returned as IReadOnlyList by GetDamageTypeActionTags.
        /// </summary>
        [AssertNotNull] [SerializeField] private List<ActionTagData> damageTypeActionTags = new();

        /// <summary>
        /// Player and enemy distances per movement point both default to Fix.Ratio(3, 1), which is
        /// 3. By the tooltip, spending 2 points moves a player 6 units.
        /// </summary>
        [Tooltip("The distance in units (meters) to move per movement point spent")] [SerializeField]
        private FixWrapper distancePlayerUnitsPerMovementPoint = new((Fix.Ratio(3, 1)));

        [Tooltip("The distance in units (meters) to move per movement point spent")] [SerializeField]
        private FixWrapper distanceEnemyUnitsPerMovementPoint = new((Fix.Ratio(3, 1)));

        /// <summary>
        /// Fix.Ratio(1, 3) is one third, so by the tooltip the first third of a unit moved costs no
        /// mana.
        /// </summary>
        [Tooltip("The distance that can be moved without spending mana")] [SerializeField]
        private FixWrapper distancePlayerGrace = new((Fix.Ratio(1, 3)));

        /// <summary>
        /// All three are converted by ToFix on each read.
        /// </summary>
        public Fix DistancePlayerUnitsPerMovementPoint => distancePlayerUnitsPerMovementPoint.ToFix();
        public Fix DistanceEnemyUnitsPerMovementPoint => distanceEnemyUnitsPerMovementPoint.ToFix();
        public Fix DistancePlayerGrace => distancePlayerGrace.ToFix();

        // player death state data
        [SerializeField] private LifePointsData lifePointsData = new();

        // loot data
        [SerializeField] private LootGenData lootGenData = new();

        // combat action node data
        [SerializeField]
        [Localize(true)] private string currencyRequiredDescriptionFormat = "Msg_Unaffordable";

        /// <summary>
        /// Localized strings store a message key, such as Msg_StatusEffectRequired, not display
        /// text. The Key getters return that key as is, with no translation here.
        /// </summary>
        [SerializeField]
        [Localize(true)] private string statusEffectRequiredDescriptionFormat = "Msg_StatusEffectRequired";

        /// <summary>
        /// Stores the key Msg_RequiresTarget, returned as RequiresTargetNotifKey.
        /// </summary>
        [Tooltip("Text of Requires Target notif")] [Localize(true)] [SerializeField]
        private string requiresTargetNotif = "Msg_RequiresTarget";

        public LifePointsData GetLifePointsData() => lifePointsData;
        public LootGenData GetLootGenData() => lootGenData;

        /// <summary>
        /// Each of these returns the stored localization key unchanged.
        /// </summary>
        public string RequiresTargetNotifKey => requiresTargetNotif;
        public string GetCurrencyRequiredDescriptionFormatKey() => currencyRequiredDescriptionFormat;
        public string GetStatusEffectRequiredDescriptionFormatKey() => statusEffectRequiredDescriptionFormat;

        /// <summary>
        /// Created with its parameterless constructor so the field is never null on a new asset.
        /// </summary>
        [SerializeField]
        private ItemValueBalanceData itemValueBalanceData = new();

        public ItemValueBalanceData GetItemValueBalanceData() => itemValueBalanceData;

        // player balance data
        public PlayerLevelBalanceData GetPlayerLevelBalanceData() => playerLevelBalanceData;
        public BoostedXpBalanceData GetBoostedXpBalanceData() => boostedXpBalanceData;

        // cosmetic data
        public CosmeticVaultData GetCosmeticVaultData() => cosmeticVaultData;

        /// <summary>
        /// Defaults to Fix.Zero, so it is 0 unless set in the Inspector.
        /// </summary>
        [SerializeField]
        private Fix dailyChallengeXpMultiplier = Fix.Zero;

        public Fix GetDailyChallengeXpMultiplier() => dailyChallengeXpMultiplier;

        public HealthOrbData GetHealthOrbData() => healthOrbData;

        /// <summary>
        /// Created with its parameterless constructor. The getter returns this instance.
        /// </summary>
        [SerializeField]
        private AbilityGlobalUnlockData abilityGlobalUnlockData = new();

        public AbilityGlobalUnlockData GetAbilityGlobalUnlockData() => abilityGlobalUnlockData;

        /// <summary>
        /// Asset references returned unchanged, including the damage-type tags as IReadOnlyList.
        /// </summary>
        public DecorationData GetChunkProgressBlocker() => chunkProgressBlocker;
        public KnownStatusEffectsData GetKnownStatusEffectsData() => knownStatusEffectsData;
        public AbilityData GetKillLocalPlayerAbilityData() => killLocalPlayerAbilityData;
        public RarityTicketListData GetAbilityDraftUpgradeChanceData() => abilityDraftUpgradeChanceData;
        public RarityTicketListData GetStatusEffectDraftUpgradeChanceData() => statusEffectDraftUpgradeChanceData;
        public StatusDamageBonusesData GetGlobalStatusDamageBonusesData() => globalStatusDamageBonusesData;
        public IReadOnlyList<ActionTagData> GetDamageTypeActionTags() => damageTypeActionTags;

        public NpcDialogueDataListData GetNpcListData() => npcListData;
        public PlayerRecordManifestData GetPlayerRecordManifestData() => playerRecordManifestData;

        public QuestData GetInitialQuest() => initialQuest;

        /// <summary>
        /// List of active quest set containers, empty by default.
        /// </summary>
        [SerializeField]
        private List<QuestSetContainerData> activeQuestSetContainers = new();


        [SerializeField] private List<SuperlativeSetData> activeSuperlativeSetDatas = new();
        /// <summary>
        /// Daily quest counts default to 3 solo and 2 multiplayer.
        /// </summary>
        [SerializeField] private int numDailyQuestsPerDay = 3;
        [SerializeField] private int numMultiplayerDailyQuestsPerDay = 2;

        /// <summary>
        /// Both getters return the serialized lists as IReadOnlyList.
        /// </summary>
        public IReadOnlyList<QuestSetContainerData> GetActiveQuestSetContainers() => activeQuestSetContainers;

        public IReadOnlyList<SuperlativeSetData> GetActiveSuperlativeSetDatas() => activeSuperlativeSetDatas;
        
        public int GetNumDailyQuestsPerDay() => numDailyQuestsPerDay;
        public QuestSetData GetDailyQuestSetData() => dailyQuestSetData;
        public QuestSetData GetAchievementQuestSetData() => achievementQuestSetData;


        /// <summary>
        /// Its name says Day rather than Daily, but it returns numMultiplayerDailyQuestsPerDay.
        /// </summary>
        public int GetNumMultiplayerDayQuestsPerDay() => numMultiplayerDailyQuestsPerDay;

        /// <summary>
        /// The refresh time is a ClockTime in UTC, per the field name. maxTrackedQuests defaults to
        /// 4.
        /// </summary>
        [SerializeField]
        private ClockTime dailyQuestRefreshTimeUtc = new();

        [SerializeField] private int maxTrackedQuests = 4;
        public ClockTime GetDailyQuestRefreshTimeUtc() => dailyQuestRefreshTimeUtc;
        public SeasonData GetCurrentSeasonData() => currentSeasonData;
        public VillainKillRankListData GetVillainKillRankListData() => villainKillRankListData;
        public SeasonItemUnlockRewardListData GetItemUnlockRewardListData() => seasonItemUnlockRewardListData;

        /// <summary>
        /// PlayerRecordVariableData returned as stored. It may be null, since the field has no
        /// AssertNotNull marker.
        /// </summary>
        public PlayerRecordVariableData GetTaskQuestUnlockRecord() => taskQuestUnlockRecord;

        /// <summary>
        /// These conditions return the serialized objects themselves. logbookUnlockCondition may
        /// hold values saved under its former name.
        /// </summary>
        public PlayerRecordCondition GetLogbookUnlockCondition() => logbookUnlockCondition;
        public PlayerRecordCondition GetPrologueCompleteCondition() => prologueCompleteCondition;
        public int GetMaxTrackedQuests() => maxTrackedQuests;

        public StatTagData GetStatTagData() => statTagData;
        public LootListData GetInnateBodyArmorListData() => innateBodyArmorListData;
        public LootListData GetInnateWeaponListData() => innateWeaponListData;

        /// <summary>
        /// Default equipment and cosmetics are kept as object references, while default trinkets
        /// below are kept as GUID strings.
        /// </summary>
        [SerializeField] private List<EquipmentData> defaultEquipment = new List<EquipmentData>();
        [SerializeField] private List<CosmeticData> defaultCosmetics = new List<CosmeticData>();

        /// <summary>
        /// GUID strings of TrinketData assets, returned as IReadOnlyList.
        /// </summary>
        [ScriptableObjectToGuidList("Default Trinkets", typeof(TrinketData))]
        [SerializeField] private List<string> defaultTrinketDataIds = new List<string>();
        public IReadOnlyList<EquipmentData> GetDefaultEquipment() => defaultEquipment;
        public IReadOnlyList<CosmeticData> GetDefaultCosmetics() => defaultCosmetics;
        public IReadOnlyList<string> GetDefaultTrinketDataIds() => defaultTrinketDataIds;
        /// <summary>
        /// The default emotes are CosmeticData GUID strings, and each defaults to an empty string.
        /// </summary>
        [ScriptableObjectToGuid(typeof(CosmeticData))] [SerializeField] private string defaultVictoryEmote = "";
        [ScriptableObjectToGuid(typeof(CosmeticData))] [SerializeField] private string defaultDefeatEmote = "";
        [ScriptableObjectToGuid(typeof(CosmeticData))] [SerializeField] private string defaultEndTurnEmote = "";
        public string GetDefaultVictoryEmote() => defaultVictoryEmote;
        public string GetDefaultDefeatEmote() => defaultDefeatEmote;
        public string GetDefaultEndTurnEmote() => defaultEndTurnEmote;

        // Challenge Rating Difficulty Mutators
        public ChallengeRatingStageDifficultyMap GetChallengeRatingStageDifficultyMap() =>
            challengeRatingStageDifficultyMap;

        /// <summary>
        /// Exposes maxChallengeRating, which is 0 unless set.
        /// </summary>
        public int MaxChallengeRating => maxChallengeRating;
        /// <summary>
        /// Defaults to 5 and is returned as a plain int.
        /// </summary>
        [SerializeField]
        private int stageDifficultyMutatorTolerance = 5;

        public int GetStageDifficultyMutatorTolerance() => stageDifficultyMutatorTolerance;

        /// <summary>
        /// Magic find per mutator difficulty point defaults to 0.5. The value is for one point
        /// only.
        /// </summary>
        [SerializeField] private FixWrapper magicFindPerMutatorDifficultyPoint = new(0.5f);

        public Fix GetMagicFindPerMutatorDifficultyPoint() => magicFindPerMutatorDifficultyPoint.ToFix();

        /// <summary>
        /// Gold multiplier per mutator difficulty point defaults to 0.1.
        /// </summary>
        [SerializeField] private FixWrapper goldMultiplierPerMutatorDifficultyPoint = new(0.1f);

        public Fix GetGoldMultiplierPerMutatorDifficultyPoint() => goldMultiplierPerMutatorDifficultyPoint.ToFix();

        /// <summary>
        /// XP multiplier per mutator difficulty point defaults to 0.1. The getter uses the
        /// capitalised XP spelling.
        /// </summary>
        [SerializeField] private FixWrapper xpMultiplierPerMutatorDifficultyPoint = new(0.1f);

        public Fix GetXPMultiplierPerMutatorDifficultyPoint() => xpMultiplierPerMutatorDifficultyPoint.ToFix();

        /// <summary>
        /// Per the tooltip, this multiplies the respawn HP percent when a friend uses a respawn
        /// orb. With the default 2, that percent is doubled.
        /// </summary>
        [SerializeField] [Tooltip("The multiplier of RespawnHpPercent when friend activates respawn orb")]
        private int respawnHpPercentMultiplier = 2;

        public int GetRespawnHpPercentMultiplier() => respawnHpPercentMultiplier;

        public CharacterClassData GetDefaultCharacterClassData() => defaultCharacterClass;

        /// <summary>
        /// All three default character tints start as FixColor3.Black.
        /// </summary>
        [SerializeField] private FixColor3 defaultCharacterBodyTint = FixColor3.Black;
        [SerializeField] private FixColor3 defaultCharacterPrimaryHairTint = FixColor3.Black;
        [SerializeField] private FixColor3 defaultCharacterSecondaryHairTint = FixColor3.Black;

        /// <summary>
        /// Two separate lists: one of all face decals and one of default decals.
        /// </summary>
        [SerializeField] private List<CharacterFaceDecalData> allCharacterFaceDecals = new();
        [SerializeField] private List<CharacterFaceDecalData> defaultCharacterFaceDecals = new();

        /// <summary>
        /// Face decal scale ranges from 0.75 to 1.5 by default. Both values are plain Fix fields.
        /// </summary>
        [SerializeField] private Fix
            minCharacterFaceDecalScale = new(0.75f);

        [SerializeField] private Fix
            maxCharacterFaceDecalScale = new(1.5f);

        /// <summary>
        /// Standard face decal extents run from (0, 0.35) to (1, 0.5). Each float is converted with
        /// ToFix when the field is initialised.
        /// </summary>
        [SerializeField] private FixVec2 minCharacterStandardFaceDecalExtents = new(0.0f.ToFix(), 0.35f.ToFix());

        [SerializeField] private FixVec2 maxCharacterStandardFaceDecalExtents = new(1.0f.ToFix(), 0.5f.ToFix());

        /// <summary>
        /// Eye decal separation ranges from 0.25 to 0.45 by default.
        /// </summary>
        [SerializeField] private Fix
            minCharacterEyesDecalSeparation = new(0.25f);

        [SerializeField] private Fix
            maxCharacterEyesDecalSeparation = new(0.45f);

        /// <summary>
        /// Eye decal vertical position ranges from 0.35 to 0.5 by default.
        /// </summary>
        [SerializeField] private Fix
            minCharacterEyesDecalY = new(0.35f);

        [SerializeField] private Fix
            maxCharacterEyesDecalY = new(0.5f);

        /// <summary>
        /// Each getter returns its field as stored. The decal lists come back as IReadOnlyList.
        /// </summary>
        public FixColor3 GetDefaultCharacterBodyTint() => defaultCharacterBodyTint;
        public FixColor3 GetDefaultCharacterPrimaryHairTint() => defaultCharacterPrimaryHairTint;
        public FixColor3 GetDefaultCharacterSecondaryHairTint() => defaultCharacterSecondaryHairTint;

        public IReadOnlyList<CharacterFaceDecalData> GetAllCharacterFaceDecals() => allCharacterFaceDecals;
        public IReadOnlyList<CharacterFaceDecalData> GetDefaultCharacterFaceDecals() => defaultCharacterFaceDecals;
        public Fix GetMinCharacterFaceDecalScale() => minCharacterFaceDecalScale;
        public Fix GetMaxCharacterFaceDecalScale() => maxCharacterFaceDecalScale;
        public FixVec2 GetMinCharacterStandardFaceDecalExtents() => minCharacterStandardFaceDecalExtents;
        public FixVec2 GetMaxCharacterStandardFaceDecalExtents() => maxCharacterStandardFaceDecalExtents;
        public Fix GetMinCharacterEyesDecalSeparation() => minCharacterEyesDecalSeparation;
        public Fix GetMaxCharacterEyesDecalSeparation() => maxCharacterEyesDecalSeparation;
        public Fix GetMinCharacterEyesDecalY() => minCharacterEyesDecalY;
        public Fix GetMaxCharacterEyesDecalY() => maxCharacterEyesDecalY;

        /// <summary>
        /// Ranked difficulty asset returned unchanged.
        /// </summary>
        public DifficultyData RankedDifficultyData => rankedDifficultyData;

        /// <summary>
        /// Defaults to 2200. The season transition clamp below defaults to 1300, under this
        /// maximum.
        /// </summary>
        [SerializeField] [Tooltip("Max ranked difficulty level")] private int maxRankedDifficultyLevel = 2200;

        public int MaxRankedDifficultyLevel => maxRankedDifficultyLevel;

        [Tooltip("During a season transition, the level ranked difficulty is clamped to.")] [SerializeField]
        private int seasonTransitionRankDifficultyLevelClamp = 1300;

        public int SeasonTransitionRankedDifficultyLevelClamp => seasonTransitionRankDifficultyLevelClamp;

        /// <summary>
        /// State name, NearDeath by default, is returned as a plain string.
        /// </summary>
        [SerializeField] [Tooltip("Name of 'Near Death' State")] private string nearDeathStateName = "NearDeath";
        public string NearDeathStateName => nearDeathStateName;

        /// <summary>
        /// Stored as an integer percent, so the default 80 means 80 percent, not 0.8.
        /// </summary>
        [SerializeField] [Tooltip("Compounding Multiplier percent for ranked level difference penalty")]
        private int rankedDeltaReductionCompoundingMultiplier = 80;

        public int RankedDeltaReductionCompoundingMultiplier => rankedDeltaReductionCompoundingMultiplier;

        /// <summary>
        /// Integer percent, 30 by default. It is exposed as RankedDeltaGainFlatMultiplier, under a
        /// different name from the field.
        /// </summary>
        [SerializeField] [Tooltip("Flat Multiplier percent for ranked level difference bonus")]
        private int rankedDeltaGainFlatPercent = 30;

        public int RankedDeltaGainFlatMultiplier => rankedDeltaGainFlatPercent;

        /// <summary>
        /// Per the tooltip, this caps the queued action stack at 1024 by default.
        /// </summary>
        [SerializeField]
        [Tooltip("Failsafe max size of the queued actions before an error is thrown (recursive cap). ")]
        private int maxActionStackSize = 1024;

        public int MaxActionStackSize => maxActionStackSize;

        public PlayerRecordWhitelistData PlayerRecordWhitelistData => playerRecordWhitelistData;

        /// <summary>
        /// Per the tooltip, with the default 3, a new wave is forced after 3 turns even if enemies
        /// are still alive.
        /// </summary>
        [SerializeField] [Tooltip("Number of turns before a new wave is forced even if enemies are still alive")]
        private int waveTurnThreshold = 3;

        public int WaveTurnThreshold => waveTurnThreshold;

        /// <summary>
        /// Notification text fields store localization keys that are returned unchanged.
        /// </summary>
        [SerializeField] [Localize(true)]
        [Tooltip("Text of Recenter Player Notification State")]
        private string recenterPlayerNotifText = "Msg_RecenterPlayerNotif";

        [Tooltip("Text of not in range notification")] [Localize(true)] [SerializeField]
        private string notInRangeNotifText = "Msg_NotInRangeNotif";

        public string RecenterPlayerNotifTextKey => recenterPlayerNotifText;
        public string NotInRangeNotifTextKey => notInRangeNotifText;

        /// <summary>
        /// Blight avoidance weight defaults to 10. The property has a Get prefix but is read
        /// without parentheses.
        /// </summary>
        [Tooltip("Global Enemy bligth avoidance movement weight")] [SerializeField]
        private Fix globalBlightAvoidance = (Fix)10;

        public Fix GetGlobalBlightAvoidance => globalBlightAvoidance;

        /// <summary>
        /// The field is named manaOrbPickupData but is exposed as SpawnOrbPickupDataGuid. It holds
        /// the GUID of a PickupData asset.
        /// </summary>
        [Header("Turn Pickup Data")]
        [ScriptableObjectToGuid(typeof(PickupData))]
        [SerializeField] private string manaOrbPickupData = "";
        public string SpawnOrbPickupDataGuid => manaOrbPickupData;

        /// <summary>
        /// FixVec2 ranges: spawn defaults to (0, 0), search around the player to (3, 6), and search
        /// around the combat center to (2, 5).
        /// </summary>
        [SerializeField] private FixVec2 pickupSpawnRange = new((Fix)0, (Fix)0);
        [SerializeField] private FixVec2 pickupSearchRangePlayer = new((Fix)3, (Fix)6);
        [SerializeField] private FixVec2 pickupSearchRangeCombatCenter = new((Fix)2, (Fix)5);

        /// <summary>
        /// Per the tooltip, this buffer applies when moving units in pushOrPullActionNode and
        /// defaults to 0.5.
        /// </summary>
        [SerializeField]
        [Tooltip("Buffer radius used when moving units for pushOrPullActionNode")]
        private Fix pushOrPullActionNodeBufferRadius = new(0.5f);

        /// <summary>
        /// Per the tooltip, this buffer is added on top of a unit's collision radius when spawning.
        /// With the default 0.5, a unit of radius 1 needs 1.5.
        /// </summary>
        [SerializeField]
        [Tooltip("Buffer radius used when spawning units, this is in addition to their collision radius")]
        private Fix spawnUnitBufferRadius = new(0.5f);

        /// <summary>
        /// Returns the StatusEffectData GUID string that was declared in the shared region.
        /// </summary>
        public string BossPhaseStatusEffectId => bossPhaseStatusEffectId;

        public FixVec2 PickupSpawnRange => pickupSpawnRange;
        public FixVec2 PickupSearchRangePlayer => pickupSearchRangePlayer;
        public FixVec2 PickupSearchRangeCombatCenter => pickupSearchRangeCombatCenter;
        public Fix PushOrPullActionNodeBufferRadius => pushOrPullActionNodeBufferRadius;
        public Fix SpawnUnitBufferRadius => spawnUnitBufferRadius;

        /// <summary>
        /// Lists of all classes and all cosmetic sets, each returned as IReadOnlyList.
        /// </summary>
        [SerializeField] private List<CharacterClassData> allCharacterClassData = new();
        public IReadOnlyList<CharacterClassData> AllCharacterClassData => allCharacterClassData;

        [SerializeField] private List<CosmeticSetData> allCosmeticSets = new();
        public IReadOnlyList<CosmeticSetData> AllCosmeticSets => allCosmeticSets;

        /// <summary>
        /// Defaults to 0 and is converted by ToFix on each read.
        /// </summary>
        [SerializeField] private FixWrapper gamepadVirtualReticleSpeed = new((Fix)0);
        public Fix GamepadVirtualReticleSpeed => gamepadVirtualReticleSpeed.ToFix();

        public AIMovementBehavior DefaultAiMovementBehavior => defaultAIMovementBehavior;

        public SetBonusListData SetBonuses => setBonuses;

        /// <summary>
        /// Used for indirect status effect descriptions 
        /// </summary>

        public string DynamicStatStatusEffectGuid => dynamicStatStatusEffectGuid;

        /// <summary>
        /// Read as MaxCombatSimulationFrequencyMs near the top of the class. Defaults to 500.
        /// </summary>
        [Header("Combat Simulated Prediction")] [Tooltip("the max frequency in seconds a combat simulated event may run")] [SerializeField]
        private int maxCombatSimulationFrequencyMs = 500;

        /// <summary>
        /// Defaults to true. It is exposed as CombatSimulationIsEnabled.
        /// </summary>
        [Tooltip("Whether combat simulation is enabled")] [SerializeField]
        private bool combatSimulationIsEnabled = true;
      
        #endregion
    }
}
