// THIS IS AN AUTO-GENERATED FILE BASED ON GUIDS/REFERENCES WE HAVE IN CSV. SEE LansaLix/Editor/GuidCodeGenTool FOR SCRIPT.
namespace LansaLix.Ares {
    /// <summary>
    /// Static holder of const string keys for player-record variables. Because they are const, each
    /// value is copied into the referencing code at compile time, so a changed value reaches other
    /// assemblies only once they are rebuilt. References must match each identifier exactly,
    /// including underscores and spelling.
    /// </summary>
    public static class PlayerRecordGuids
    {
        /// <summary>
        /// Whole list of all known variables that player records can manipulate and compare against.
        /// </summary>
        public const string PlayerRecordManifest = "2ebFo5Da";
        /// <summary>
        /// A null var
        /// </summary>
        public const string Null = "ayq7tKCu";
        /// <summary>
        /// A flag that is always false and can be used for checking if other flags are false.
        /// </summary>
        public const string FalseFlag = "QroEDpAf";
        /// <summary>
        /// Player facing var
        /// </summary>
        public const string MultiplayerUnlocked = "I7C7qAae";
        /// <summary>
        /// Any run successfully completed.
        /// </summary>
        public const string RunsSucceeded = "Dv0c5j0l";
        /// <summary>
        /// Any unranked run successfully completed.
        /// </summary>
        public const string RunsSucceeded_Unranked = "ggGH5AFK";
        /// <summary>
        /// Any ranked run successfully completed.
        /// </summary>
        public const string RunsSucceeded_Ranked = "8KYezEJW";
        /// <summary>
        /// Any daily run successfully complete.
        /// </summary>
        public const string RunsSucceeded_Daily = "YwBBKohp";
        /// <summary>
        /// Current-run keys for the unranked, ranked and daily variants, each with a value distinct
        /// from the matching RunsSucceeded_ key above.
        /// </summary>
        public const string CurrentRun_Unranked = "Mqnv34wC";
        public const string CurrentRun_Ranked = "3VoPyDo6";
        public const string CurrentRun_Daily = "ewULOaDQ";
        /// <summary>
        /// These quest-objective keys have an underscore after QuestObjective, but the keys from
        /// QuestObjectiveEncounterCompleted onward drop it, so both spellings are in use and a
        /// reference must copy the exact identifier.
        /// </summary>
        public const string QuestObjective_RunSuceeded = "3oz8YaxF";
        public const string QuestObjective_RunCompleted = "42HL0R6B";
        public const string QuestObjective_AnyRunStarted = "Y8r5Emo0";
        public const string QuestObjective_ClassChanged = "dtlcJKth";
        public const string QuestObjective_UnrankedRunStarted = "pKdA61K0";
        public const string QuestObjective_RankedRunStarted = "3uwygweF";
        public const string QuestObjective_TurnCount = "Rdo9OtzA";
        /// <summary>
        /// Number of times any run has been successfully completed
        /// </summary>
        public const string RunsCompleted = "OX1yukVO";
        /// <summary>
        /// Number of times any character has completed a run
        /// </summary>
        public const string RunsCompletedForever = "19qMMUtK";
        /// <summary>
        /// Number of times any run, by any character, has been started.
        /// </summary>
        public const string RunsStarted = "vMDOs8WN";
        /// <summary>
        /// Any character has unlocked a subclass
        /// </summary>
        public const string SubclassUnlocked = "M83HnIIS";
        /// <summary>
        /// Only the T1 form of an ability-unlock key exists in this class.
        /// </summary>
        public const string AbilityUnlockedT1 = "x7uA6PKo";
        /// <summary>
        /// Current player level
        /// </summary>
        public const string PlayerLevel = "CAE18D6z";
        /// <summary>
        /// Player max HP Player faceing var
        /// </summary>
        public const string PlayerMaxHP = "n6YzYGPj";
        /// <summary>
        /// EncountersCompleted through VillainTotalKillCount have no doc comment; this class fixes
        /// only their key strings, not their value types or ranges.
        /// </summary>
        public const string EncountersCompleted = "s4V1LwIW";
        public const string CurrentDateTime = "BkS0dlx9";
        public const string PlayerCorruption = "BLAA8jIS";
        public const string PlayerEquipmentFull = "agmjJhKS";
        public const string StageChallengeRating = "fRJyWsmH";
        public const string TaskQuillCount = "cQ3wsfVJ";
        public const string TotalEnemyKillCount = "dAUBDX7N";
        /// <summary>
        /// The tier keys differ in form: RunRankedTierMP has a Run prefix and an MP suffix,
        /// PlayerRankedTierSP has a Player prefix and an SP suffix, and PlayerUnrankedTier carries
        /// no mode suffix.
        /// </summary>
        public const string RunRankedTierMP = "GYIQtHcb";
        public const string PlayerRankedTierSP = "R4vjdB1f";
        public const string PlayerUnrankedTier = "qgfkvxl1";
        public const string VillainTotalKillCount = "JofB7eJe";
        ///<summary>
        /// Player faceing var
        /// </summary>
        public const string PlayerCurrency_Run = "ntpfHoR8";
        ///<summary>
        /// Player Faceing var
        /// </summary>
        public const string PlayerCurrency_Gold = "OTWOcRR6";
        /// <summary>
        /// PlayerCurrency_Trinket completes a trio with the run and gold keys above; only run and
        /// gold get _Party counterparts further down.
        /// </summary>
        public const string PlayerCurrency_Trinket = "g7oXM6Fm";
        /// <summary>
        /// Health state is spread over four separate keys rather than one ranged value; the 10 and
        /// 25 percent thresholds exist only in the names, not in any value here.
        /// </summary>
        public const string BelowMaxHealth = "jVfrEI4l";
        public const string AtMaxHealth = "zOU4Ut0L";
        public const string Below10PercentHealth = "FKRlFtxA";
        public const string Below25PercentHealth = "CfT7dtlH";
        /// <summary>
        /// Upgrade keys for any, legendary and full upgrades; a related
        /// AnyAbilitiesNotFullyUpgraded key is declared separately further down.
        /// </summary>
        public const string AbilitiesUpgradesAny = "wMWCej8C";
        public const string AbilitiesUpgradesLegendary = "ONvYS3yj";
        public const string AbilitiesUpgradesFull = "gyb8BEcm";
        public const string VillainChunkReached = "snKLM6aV";
        /// <summary>
        /// True becomes false when communication with a device fails.
        /// </summary>
        public const string IsOnline = "D17mv5S3";
        /// <summary>
        /// Mixed state keys; QuestObjective_UseAnyConsumable sits here, apart from the other
        /// quest-objective keys, but is referenced by name like any other.
        /// </summary>
        public const string PlayerPartySize = "417nksq6";
        public const string QuestObjective_UseAnyConsumable = "BwKSOB9B";
        public const string IsVillainStage = "fESfmL5x";
        public const string IsFirstBook = "j3BjTx9k";
        public const string AreAllTrinketsUnlocked = "AtJXtNBc";
        /// <summary>
        /// The fifty, hundred and all mastery levels exist only as three separate keys, so a new
        /// level needs its own constant.
        /// </summary>
        public const string VestigesMasteredFifty = "QAuuOpe3";
        public const string VestigesMasteredHundred = "77yOXEKb";
        public const string VestigesMasteredAll = "fa8mPw5R";
        /// <summary>
        /// Over all multiplayer win streak
        /// </summary>
        public const string PlayerUnrankedWinStreak_MP = "WLzVUwjy";
        /// <summary>
        /// Current multiplayer only win streak
        /// </summary>
        public const string PlayerUnrankedWinStreakCurrent_MP = "haoJW7dc";
        /// <summary>
        /// Over all singleplayer win streak
        /// </summary>
        public const string PlayerUnrankedWinStreak_SP = "w0XFaqGf";
        /// <summary>
        /// Current singleplayer only win streak
        /// </summary>
        public const string PlayerUnrankedWinStreakCurrent_SP = "R0F60aas";
        /// <summary>
        /// Equipped-item keys: one for each RarityType from Common to Legendary, plus Any and
        /// CommonOrUncommon. Legendaries is plural while the others are singular, so identifiers
        /// must be copied exactly.
        /// </summary>
        public const string PlayerEquippedLegendaries = "G3qzSypg";
        public const string PlayerEquippedEpic = "Kl3IFNlx";
        public const string PlayerEquippedRare = "hxIcIATq";
        public const string PlayerEquippedUncommon = "h4sk7sEm";
        public const string PlayerEquippedCommon = "7yIz3Hds";
        public const string PlayerEquippedAny = "EtT6wgqT";
        public const string PlayerConsumables = "SXuaoYTI";
        public const string PlayerEquippedCommonOrUncommon = "41mpPXHt";
        /// <summary>
        /// Party-wide currency keys, distinct from PlayerCurrency_Run and PlayerCurrency_Gold, so a
        /// lookup by one name never yields the other's key.
        /// </summary>
        public const string PlayerCurrency_Run_Party = "LMnd9zAP";
        public const string PlayerCurrency_Gold_Party = "4j0IUCVV";
        /// <summary>
        /// Class-count keys exist for only two classes; counting another class needs another
        /// constant.
        /// </summary>
        public const string Party_ClassCount_Chainbreaker = "DHIMYNro";
        public const string Party_ClassCount_Godkeeper = "Yq4GEkgs";
        /// <summary>
        /// Gamepad and keyboard are two independent keys, not one input-mode value.
        /// </summary>
        public const string PlayerIsOnGamepad = "Q5IPAnbQ";
        public const string PlayerIsOnKeyboard = "rrQntb7h";
        /// <summary>
        /// Shared current-run keys for max HP, Kwillings and vestige; SharedKwillings has no
        /// underscore after Shared, unlike Shared_MaxHP.
        /// </summary>
        public const string CurrentRun_Shared_MaxHP = "QfMwBxq8";
        public const string CurrentRun_SharedKwillings = "QrhJSx6S";
        public const string CurrentRun_SameVestige = "GlebcBA0";
        public const string AnyAbilitiesNotFullyUpgraded = "TgtdYNLU";
        public const string VestigeSetTutorial = "2cGFcrtV";
        public const string ChallengeRatingCompletionTracker = "ebFnCxCG";
        /// <summary>
        /// Ten villain max-rank keys: two prefixes (Argoloth, Raven) times five suffixes
        /// (Clairvoyant, MagmaMiner, Mosscloak, Obelisk, Weaver), 2 × 5 = 10, each with its own
        /// value. Adding a suffix means adding two constants.
        /// </summary>
        public const string VillainKillMaxRank_Argoloth_Clairvoyant = "L4D1PkSk";
        public const string VillainKillMaxRank_Argoloth_MagmaMiner = "fCBBzyRY";
        public const string VillainKillMaxRank_Argoloth_Mosscloak = "y8F1PUG7";
        public const string VillainKillMaxRank_Argoloth_Obelisk = "0SNSh9P5";
        public const string VillainKillMaxRank_Argoloth_Weaver = "FmgdVHAv";
        public const string VillainKillMaxRank_Raven_Clairvoyant = "3Gkv7IGv";
        public const string VillainKillMaxRank_Raven_MagmaMiner = "1cKGHGbf";
        public const string VillainKillMaxRank_Raven_Mosscloak = "vBxhe8na";
        public const string VillainKillMaxRank_Raven_Obelisk = "vNBjNSwQ";
        public const string VillainKillMaxRank_Raven_Weaver = "LnxF7qFv";
        /// <summary>
        /// Quest-objective keys without the underscore after QuestObjective; the shield and heal
        /// groups give each variant, such as granted, received or lost, its own key.
        /// </summary>
        public const string QuestObjectiveEncounterCompleted = "3dEq1kuW";
        public const string QuestObjectiveEnemyKilled = "DATOx9Cy";
        public const string QuestObjectiveAffixEnemyKilled = "kAFB7Gmz";
        public const string QuestObjectiveShieldGranted = "EDclDmMI";
        public const string QuestObjectiveShieldReceived = "KuFLDDDD";
        public const string QuestObjectiveShieldLost = "SN9nKFTe";
        public const string QuestObjectiveHealGranted = "hkIlI6PO";
        public const string QuestObjectiveHealReceived = "sI7wIL3j";
        public const string QuestObjectiveHealReceivedNoPods = "cnzQVGEI";
        public const string QuestObjectiveHealGrantedToAnotherPlayer = "SYuK7HPf";
        /// <summary>
        /// Keys for currency spent and earned and for purchases; QuestObjective_Purchase_Vestige
        /// keeps the underscored form in the middle of the group without underscores.
        /// </summary>
        public const string QuestObjectiveSpendRunCurrency = "Id8GwLHD";
        public const string QuestObjectiveEarnRunCurrency = "GJJd4OPR";
        public const string QuestObjectiveMakePurchase = "U1KM5C1L";
        public const string QuestObjective_Purchase_Vestige = "QqXk3m7f";
        public const string QuestObjectiveDealDamage = "vz84bhvN";
        public const string QuestObjectiveTakeDamage = "4CKnKFQv";
        public const string QuestObjectiveAttackDodged = "xpWjkqEa";
        public const string QuestObjectiveCriticalHit = "v1odqBO9";
        /// <summary>
        /// UseAnyAbility and UseAnyAbilityCount are two distinct keys with different values.
        /// </summary>
        public const string QuestObjectiveGainAnyAbility = "E3Qj4x8u";
        public const string QuestObjectiveUseAnyAbility = "shlIgVR9";
        public const string QuestObjectiveUseAnyAbilityCount = "QrOpVJ1D";
        public const string QuestObjectiveUseFreeAbility = "wXUPgRE2";
        public const string QuestObjectiveGainAnyUpgrade = "c3NAr5DK";
        public const string QuestObjectiveGainLegendaryUpgrade = "OybhfNuD";
        public const string QuestObjectiveFullyUpgradeAbility = "sIY5FDQV";
        public const string QuestObjectiveLegendaryAccessoryDropped = "HsCLgJQM";
        public const string QuestObjectiveCompleteTask = "w0o85tsK";
        public const string QuestObjectiveUseEmote = "IAyChnnr";
        public const string QuestObjectiveTrinketUnlocked = "FJdGNzvg";
        public const string QuestObjectiveGainVestige_Any = "Q6wx2v3q";
        public const string QuestObjectiveGainVestige_Legendary = "XyTQmVXN";
        public const string QuestObjectiveReduceManaCost = "eldJhU5b";
        public const string QuestObjectiveReduceCooldown = "2u191oTE";
        public const string QuestObjectiveInGroundGunk = "GhxQsqRg";
        public const string QuestObjectivePlayerMovementSpent = "m4Epsoze";
        public const string QuestObjectivePlayerDied = "XzRgkAgV";
        public const string QuestObjectiveSharedShield = "xLIBatUF";
        public const string QuestObjectiveSpendGlyphs = "CxSHIAgf";
        /// <summary>
        /// Three ambience keys sharing the SeaOfInkAmbience_ prefix, one for each state in their
        /// names.
        /// </summary>
        public const string SeaOfInkAmbience_Discordant = "kQGaMdvQ";
        public const string SeaOfInkAmbience_Harmony = "EmsuzMK9";
        public const string SeaOfInkAmbience_HarmonyVanished = "vpnhnx7k";
        public const string MultiplayerTutorialSeen = "eJQghRLX";
        public const string CosmeticVaultActivated = "eBBm2ABV";
        public const string TotalCosmeticsOwnedExcludingBanners = "wrnoS019";
        /// <summary>
        /// Two S4_Act3_Inkbound_ keys, one for completion and one for having seen the credits.
        /// </summary>
        public const string S4_Act3_Inkbound_Completed = "DfN6GWGF";
        public const string S4_Act3_Inkbound_HasSeenCredits = "9gzoK2C5";
    }
}
