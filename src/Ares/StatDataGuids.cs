/*
 * Holds the string keys that identify stats, plus lookups built over them: a table of min/max
 * pairs, a table of display names, and switch-based membership tests for player-progress stats and
 * set-bonus stats. Callers pass one of the constants as the key. TryGetStatMinMax and TryGetName
 * read the two private dictionaries, which are filled when the class is initialized and only read
 * afterwards by the shown code. GetRankedDifficultyStat picks between the single- and multi-player
 * difficulty keys by player count. The tables and switches each list their keys separately, so a
 * new constant is unknown to each of them until it is added there.
 */
using System.Collections.Generic;

namespace LansaLix.Ares
{
  /// <summary>
  /// Static so the constants and extension methods need no instance; the extension methods let
  /// callers write key.IsSetBonusStat() on any string.
  /// </summary>
  public static class StatDataGuids
  {
    // AUTO GENERATED STAT GUIDS BELOW
    public const string AdditionalMagicFind = "o4YdspXs";
    public const string Attack = "SF1ScOK9";
    public const string ChallengeRating = "kXTcKnyV";
    public const string ChanceSpawnHealthOrbOnEnemyHit = "QhnQypQJ";
    public const string ChanceSpawnHealthOrbOnEnemyKilled = "7Rxmhgq3";
    public const string ChanceSpawnHealthOrbOnEnemyTriggerPoint = "n8jxF9rp";
    public const string CriticalDamageMultiplier = "3FXVvW6T";
    public const string CriticalHitChance = "J6UByQa8";
    public const string CurrentEnergyShield = "A3xbQ1as";
    /// <summary>
    /// CurrentHp has a display name but no range pair, unlike MaxHp, which has both.
    /// </summary>
    public const string CurrentHp = "nJj1wHLS";
    public const string CurrentHpBeforeLastDamage = "qgVhjeco";
    public const string DamageMultiplier = "pvw9uUnH";
    public const string DamageReductionAmount = "3TCx0XPg";
    /// <summary>
    /// The min/max table gives this the range 0 to 100, twice the 0 to 50 of DamageReductionAmount;
    /// nothing in this file applies either pair to a value.
    /// </summary>
    public const string DamageReductionAmountMaxOverride = "nEzGDgtv";
    public const string UncappedDamageReductionAmount = "pq6hlsOe";
    public const string DodgePercentChance = "zpO7e347";
    public const string DodgeActivated = "e9vCI1hn";
    public const string EnemyWinValue = "713brG5P";
    public const string ExtraLives = "AQUQofPh";
    public const string GoldMultiplier = "sbanPBRh";
    public const string HealIncreasePercent = "pROS9yE0";
    /// <summary>
    /// Its range pair is 0 to 100, the same as DamageReductionAmountMaxOverride, while
    /// HealIncreasePercent runs from 0 to int.MaxValue.
    /// </summary>
    public const string HealDecreasePercent = "1SDlVYuI";
    public const string HpRegenPostCombat = "otI6g84A";
    public const string IncomingCriticalHitChance = "ezcudSpQ";
    public const string IncomingDamageMultiplier = "FtBty9sm";
    public const string IncomingDamageReduced = "4wqezICX";
    public const string IsBoss = "IkvTI2Oq";
    public const string IsVillain = "8WFFkqUP";
    public const string IsUnmovable = "v1BI5AAy";
    public const string ItemLevel = "2nWCUf5B";
    public const string Level = "ggntvzpF";
    public const string ManaPointsGainOnBeingHit = "HNbnAABg";
    public const string ManaPointsGainOnHit = "APX0UD7I";
    public const string ManaPointsMax = "bFwnYuVx";
    /// <summary>
    /// The only entry in the min/max table whose minimum is 1 rather than 0.
    /// </summary>
    public const string MaxHp = "VOj3zfre";
    public const string MaxHpMultiplier = "ogsnL3Pq";
    public const string MinHpPercent = "UDoEpC6j";
    public const string Movement = "h9srdbWs";
    public const string NearDeathHpThreshold = "frNtAO1z";
    public const string NumFailedRuns = "sqThf2PJ";
    public const string NumSuccessfulRuns = "9QpTgVjt";
    /// <summary>
    /// The plain ranked key is a separate value from the SP and MP keys. GetRankedDifficultyStat
    /// never returns it, though IsCoreStat and IsPlayerLevelStat accept all three.
    /// </summary>
    public const string RankedDifficultyLevel = "ewyMKwUQ";
    public const string RankedDifficultyLevelSP = "gQKLeQ3n";
    public const string RankedDifficultyLevelMP = "YhryT6Wf";
    public const string RegenOnPlayerStartOfTurn = "SgbJbG2n";
    public const string RespawnHpPercent = "80BENuzN";
    public const string RunCurrencyMultiplier = "8uembx4b";
    public const string TrinketCurrencyMultiplier = "8Yav9TWM";
    public const string Stun = "DU2fLEuz";
    public const string StunResist = "XUvtRNhO";
    public const string UnrankedDifficultyLevel = "zhfm1nvz";
    public const string Xp = "RPXu6D7I";
    public const string DespawnedHp = "m9SkooKD";
    public const string MagicPower = "K3G3pgjn";
    public const string PhysicalPower = "zO4KuGPK";
    public const string AbilityPower = "kpnF2coo";
    public const string ShieldPerTurn = "EevgwYu5";
    public const string ManaPointsPerOrbPickup = "S6n8nHlc";
    public const string CooldownPerOrbPickup = "uxBzpHRx";
    /// <summary>
    /// TryGetName maps this key to the text "OutgoingDamageMultiplier", which differs from the
    /// constant's own name, so code that compares display names must use that text.
    /// </summary>
    public const string OutgoingDamageReductionMultiplier = "0QnywPkl";
    public const string CurrentMovementAmount = "kvrYgaKv";
    public const string Rooted = "tmoTEVXp";
    public const string CritTriggersFullCooldownToggle = "Dp4MeXPR";
    /// <summary>
    /// TryGetName returns "(placeholder)" for this key. It has no range pair, so TryGetStatMinMax
    /// returns false for it.
    /// </summary>
    public const string FlatDamageReduction = "TWM45OpA";
    public const string ShieldGainMultiplier = "y6RlHjGn";
    public const string ShopCostMultiplier = "Gxybl3Fm";
    public const string RerollKillingCostMultiplier = "ddo60Xb9";
    public const string MovementGainDisabled = "9Y1m63MR";
    /// <summary>
    /// Set-bonus keys from here to the end are recognised by IsSetBonusStat, and none has a display
    /// name for TryGetName. All except ThaumaturgeSetBonus and the last five have a 0 to
    /// int.MaxValue entry in the min/max table.
    /// </summary>
    public const string AncientSetBonus = "Dvrp4P6W";
    public const string AntheneumCuriosSet = "tkEQFO93";
    public const string AlchemistSetBonus = "6Tc8lkP4";
    public const string BastionSetBonus = "6JCxw1nR";
    public const string BeadSetBonus = "fX94yq6A";
    public const string BuffedUpSetBonus = "mfKDfKsN";
    public const string C01_MasterySetBonus = "c9jf3nrH";
    public const string C02_MasterySetBonus = "IkrLk1hE";
    public const string C03_MasterySetBonus = "dddBsYPg";
    public const string C04_MasterySetBonus = "PXathdK4";
    public const string C05_MasterySetBonus = "w7Yrru1t";
    public const string C06_MasterySetBonus = "ku6SRpCx";
    public const string CarvedSetBonus = "zlXNnMYj";
    public const string ContaminatedSetBonus = "znVWEKB1";
    public const string EnchantedSetBonus = "39B84CUc";
    public const string ExpertBinderSetBonus = "3q6veo6B";
    public const string FabledSetBonus = "rdfKyT1H";
    public const string FrigidSetBonus = "YLUFXImO";
    public const string FrostshadeSetBonus = "h2Hkn2HU";
    public const string HalfcharmSetBonus = "UbQgpYMz";
    public const string InitiativeSetBonus = "kTdTlQPT";
    public const string InventionsSetBonus = "4ThwfJlB";
    public const string KwillingHoarderSetBonus = "92fJITIs";
    public const string MoltenSetBonus = "Aq4R5Hl7";
    public const string MythosSetBonus = "x3mB7f2E";
    public const string OldFriendsSetBonus = "GdNQc49g";
    public const string OrblordSetBonus = "3Ou8Lx00";
    public const string PincushionSetBonus = "j5fTCMPd";
    public const string ReaverSetBonus = "7jRKQfkN";
    public const string PrecisionSetBonus = "hqrnJm1B";
    public const string SanguineSetBonus = "xesV8rVa";
    public const string ShadowSetBonus = "FUr05zNM";
    public const string ShockingSetBonus = "REYzWKob";
    public const string StarwalkerSetBonus = "vHE14dgd";
    public const string SwashbucklerSetBonus = "BkEX2Osj";
    public const string SwiftSetBonus = "7VoSJCQb";
    public const string TaintedHeartSetBonus = "4WjkQbeH";
    /// <summary>
    /// Listed in IsSetBonusStat but not in the min/max table, so TryGetStatMinMax reports false for
    /// it and yields a default pair of 0 and 0.
    /// </summary>
    public const string ThaumaturgeSetBonus = "R2XKNSrO";
    public const string ThunderlordSetBonus = "4TYgmonl";
    public const string VerdantSetBonus = "kYkgmOD1";
    public const string VigorousSetBonus = "jh8cQAWM";
    public const string WardenSetBonus = "aV0uwLwE";
    public const string WillCollectorSetBonus = "OlX8E0Bg";
    /// <summary>
    /// This key and the four after it are set-bonus keys known only to IsSetBonusStat; both
    /// dictionaries lack them.
    /// </summary>
    public const string BountyHunterSetBonus = "pgtxVjFu";
    public const string EmbellisherSetBonus = "YPKVSX4T";
    public const string FrostfireSetBonus = "SjDUN5AH";
    public const string HauntedMemorySetBonus = "6VRLqygY";
    public const string PoisonbloodSetBonus = "4pqn9pgy";

    // AUTO GENERATED STAT GUIDS ABOVE
    // STAT MINMAX BELOW
    private static readonly Dictionary<string, StatMinMax> statMinMax = new()
    {
      { MaxHp, new StatMinMax(1, int.MaxValue) },
      { MagicPower, new StatMinMax(0, int.MaxValue) },
      { PhysicalPower, new StatMinMax(0, int.MaxValue) },
      { AbilityPower, new StatMinMax(0, int.MaxValue) },
      { DamageReductionAmount, new StatMinMax(0, 50) },
      { DamageReductionAmountMaxOverride, new StatMinMax(0, 100) },
      { ShieldPerTurn, new StatMinMax(0, int.MaxValue) },
      { Movement, new StatMinMax(0, int.MaxValue) },
      { CriticalHitChance, new StatMinMax(0, int.MaxValue) },
      { CriticalDamageMultiplier, new StatMinMax(0, int.MaxValue) },
      { ManaPointsMax, new StatMinMax(0, int.MaxValue) },
      { ManaPointsPerOrbPickup , new StatMinMax(0, int.MaxValue) },
      { CooldownPerOrbPickup, new StatMinMax(0, int.MaxValue) },
      { HealIncreasePercent, new StatMinMax(0, int.MaxValue) },
      { HealDecreasePercent, new StatMinMax(0, 100) },
      { CurrentMovementAmount, new StatMinMax(0, int.MaxValue) },
      { Rooted, new StatMinMax(0, int.MaxValue) },
      { AncientSetBonus, new StatMinMax(0, int.MaxValue) },
      { AntheneumCuriosSet, new StatMinMax(0, int.MaxValue) },
      { AlchemistSetBonus, new StatMinMax(0, int.MaxValue) },
      { BastionSetBonus, new StatMinMax(0, int.MaxValue) },
      { BeadSetBonus, new StatMinMax(0, int.MaxValue) },
      { BuffedUpSetBonus, new StatMinMax(0, int.MaxValue) },
      { C01_MasterySetBonus, new StatMinMax(0, int.MaxValue) },
      { C02_MasterySetBonus, new StatMinMax(0, int.MaxValue) },
      { C03_MasterySetBonus, new StatMinMax(0, int.MaxValue) },
      { C04_MasterySetBonus, new StatMinMax(0, int.MaxValue) },
      { C05_MasterySetBonus, new StatMinMax(0, int.MaxValue) },
      { C06_MasterySetBonus, new StatMinMax(0, int.MaxValue) },
      { CarvedSetBonus, new StatMinMax(0, int.MaxValue) },
      { ContaminatedSetBonus, new StatMinMax(0, int.MaxValue) },
      { EnchantedSetBonus, new StatMinMax(0, int.MaxValue) },
      { ExpertBinderSetBonus, new StatMinMax(0, int.MaxValue) },
      { FabledSetBonus, new StatMinMax(0, int.MaxValue) },
      { FrigidSetBonus, new StatMinMax(0, int.MaxValue) },
      { FrostshadeSetBonus, new StatMinMax(0, int.MaxValue) },
      { HalfcharmSetBonus, new StatMinMax(0, int.MaxValue) },
      { InitiativeSetBonus, new StatMinMax(0, int.MaxValue) },
      { InventionsSetBonus, new StatMinMax(0, int.MaxValue) },
      { KwillingHoarderSetBonus, new StatMinMax(0, int.MaxValue) },
      { MoltenSetBonus, new StatMinMax(0, int.MaxValue) },
      { MythosSetBonus, new StatMinMax(0, int.MaxValue) },
      { OldFriendsSetBonus, new StatMinMax(0, int.MaxValue) },
      { OrblordSetBonus, new StatMinMax(0, int.MaxValue) },
      { PincushionSetBonus, new StatMinMax(0, int.MaxValue) },
      { ReaverSetBonus, new StatMinMax(0, int.MaxValue) },
      { PrecisionSetBonus, new StatMinMax(0, int.MaxValue) },
      { SanguineSetBonus, new StatMinMax(0, int.MaxValue) },
      { ShadowSetBonus, new StatMinMax(0, int.MaxValue) },
      { ShockingSetBonus, new StatMinMax(0, int.MaxValue) },
      { StarwalkerSetBonus, new StatMinMax(0, int.MaxValue) },
      { SwashbucklerSetBonus, new StatMinMax(0, int.MaxValue) },
      { SwiftSetBonus, new StatMinMax(0, int.MaxValue) },
      { TaintedHeartSetBonus, new StatMinMax(0, int.MaxValue) },
      { ThunderlordSetBonus, new StatMinMax(0, int.MaxValue) },
      { VerdantSetBonus, new StatMinMax(0, int.MaxValue) },
      { VigorousSetBonus, new StatMinMax(0, int.MaxValue) },
      { WardenSetBonus, new StatMinMax(0, int.MaxValue) },
      { WillCollectorSetBonus, new StatMinMax(0, int.MaxValue) },
    };

    /// <summary>
    /// Immutable pair of int bounds. A default instance, which TryGetStatMinMax produces on a miss,
    /// holds Min 0 and Max 0, so check the returned bool before treating it as a range.
    /// </summary>
    public struct StatMinMax
    {
      /// <summary>
      /// Stores both bounds as given. Each shown table entry passes the smaller one first, for
      /// example 0 and 50 for DamageReductionAmount.
      /// </summary>
      public StatMinMax(int setMin, int setMax)
      {
        Min = setMin;
        Max = setMax;
      }
      /// <summary>
      /// Get-only auto-properties can be assigned only in the constructor, so a pair cannot change
      /// after it has been put in the table.
      /// </summary>
      public int Min { get; }
      public int Max { get; }
    }

    // STAT MINMAX ABOVE
    // STAT GUID NAME LOOKUP BELOW
    
    private static readonly Dictionary<string, string> nameMap = new()
    {
      {AdditionalMagicFind, "AdditionalMagicFind"},
      {Attack, "Attack"},
      {ChallengeRating, "ChallengeRating"},
      {ChanceSpawnHealthOrbOnEnemyHit, "ChanceSpawnHealthOrbOnEnemyHit"},
      {ChanceSpawnHealthOrbOnEnemyKilled, "ChanceSpawnHealthOrbOnEnemyKilled"},
      {ChanceSpawnHealthOrbOnEnemyTriggerPoint, "ChanceSpawnHealthOrbOnEnemyTriggerPoint"},
      {CriticalDamageMultiplier, "CriticalDamageMultiplier"},
      {CriticalHitChance, "CriticalHitChance"},
      {CurrentEnergyShield, "CurrentEnergyShield"},
      {CurrentHp, "CurrentHp"},
      {CurrentHpBeforeLastDamage, "CurrentHpBeforeLastDamage"},
      {DamageMultiplier, "DamageMultiplier"},
      {DamageReductionAmount, "DamageReductionAmount"},
      {DodgePercentChance, "DodgePercentChance"},
      {EnemyWinValue, "EnemyWinValue"},
      {ExtraLives, "ExtraLives"},
      {GoldMultiplier, "GoldMultiplier"},
      {HpRegenPostCombat, "HpRegenPostCombat"},
      {IncomingCriticalHitChance, "IncomingCriticalHitChance"},
      {IncomingDamageMultiplier, "IncomingDamageMultiplier"},
      {IncomingDamageReduced, "IncomingDamageReduced"},
      {IsBoss, "IsBoss"},
      {IsUnmovable, "IsUnmovable"},
      {ItemLevel, "ItemLevel"},
      {Level, "Level"},
      {ManaPointsGainOnBeingHit, "ManaPointsGainOnBeingHit"},
      {ManaPointsGainOnHit, "ManaPointsGainOnHit"},
      {ManaPointsMax, "ManaPointsMax"},
      {MaxHp, "MaxHp"},
      {MaxHpMultiplier, "MaxHpMultiplier"},
      {MinHpPercent, "MinHpPercent"},
      {Movement, "Movement"},
      {NearDeathHpThreshold, "NearDeathHpThreshold"},
      {NumFailedRuns, "NumFailedRuns"},
      {NumSuccessfulRuns, "NumSuccessfulRuns"},
      {RankedDifficultyLevel, "RankedDifficultyLevel"},
      {RankedDifficultyLevelMP, "RankedDifficultyLevelMP"},
      {RankedDifficultyLevelSP, "RankedDifficultyLevelSP"},
      {RegenOnPlayerStartOfTurn, "RegenOnPlayerStartOfTurn"},
      {RespawnHpPercent, "RespawnHpPercent"},
      {RunCurrencyMultiplier, "RunCurrencyMultiplier"},
      {Stun, "Stun"},
      {StunResist, "StunResist"},
      {UnrankedDifficultyLevel, "UnrankedDifficultyLevel"},
      {Xp, "Xp"},
      {OutgoingDamageReductionMultiplier, "OutgoingDamageMultiplier"},
      {UncappedDamageReductionAmount, "UncappedDamageReductionAmount"},
      {HealIncreasePercent, "HealIncreasePercent"},
      {HealDecreasePercent, "HealDecreasePercent"},
      {FlatDamageReduction, "(placeholder)"},
    };
    
    /// <summary>
    /// Player counts above 1 pick the multiplayer key, while 1, 0 and negative counts all pick the
    /// single-player key. For example, numPlayers 2 gives RankedDifficultyLevelMP and numPlayers 1
    /// gives RankedDifficultyLevelSP.
    /// </summary>
    public static string GetRankedDifficultyStat(int numPlayers) =>
      numPlayers > 1 ? StatDataGuids.RankedDifficultyLevelMP : StatDataGuids.RankedDifficultyLevelSP;
    /// <summary>
    /// Despite the parameter name, the argument is a stat key such as StatDataGuids.Level, and
    /// value receives its display text, for example "Level". Keys missing from the name table,
    /// including every set bonus, return false with value null. A null key makes TryGetValue throw
    /// ArgumentNullException.
    /// </summary>
    public static bool TryGetName(string name, out string value) => nameMap.TryGetValue(name, out value);
    /// <summary>
    /// Looks up the bounds for a stat key. On a miss it returns false and value is a default
    /// StatMinMax with both bounds 0. Matching uses the dictionary's default ordinal,
    /// case-sensitive string equality, and a null key throws.
    /// </summary>
    public static bool TryGetStatMinMax(string name, out StatMinMax value) => statMinMax.TryGetValue(name, out value);

    // STAT GUID NAME LOOKUP ABOVE
    // SHARED STAT GROUPS BELOW
    public static bool IsCoreStat(this string statDataGuid)
    {
      // Constant patterns on strings compare ordinally and case-sensitively. A null input matches
      // no constant and falls to the discard, returning false.
      return statDataGuid switch
      {
        StatDataGuids.Xp => true,
        StatDataGuids.Level => true,
        StatDataGuids.RankedDifficultyLevel => true,
        StatDataGuids.RankedDifficultyLevelMP => true,
        StatDataGuids.RankedDifficultyLevelSP => true,
        StatDataGuids.UnrankedDifficultyLevel => true,
        StatDataGuids.NumFailedRuns => true,
        StatDataGuids.NumSuccessfulRuns => true,
        _ => false
      };
    }

    /// <summary>
    /// Unlike the min/max table, this switch also lists ThaumaturgeSetBonus and the five keys from
    /// BountyHunterSetBonus to PoisonbloodSetBonus. A key can therefore count as a set bonus here
    /// and still have no range pair.
    /// </summary>
    public static bool IsSetBonusStat(this string statDataGuid)
    {
      return statDataGuid switch
      {
        StatDataGuids.AlchemistSetBonus => true,
        StatDataGuids.AncientSetBonus => true,
        StatDataGuids.AntheneumCuriosSet => true,
        StatDataGuids.BastionSetBonus => true,
        StatDataGuids.BeadSetBonus => true,
        StatDataGuids.BuffedUpSetBonus => true,
        StatDataGuids.C01_MasterySetBonus => true,
        StatDataGuids.C02_MasterySetBonus => true,
        StatDataGuids.C03_MasterySetBonus => true,
        StatDataGuids.C04_MasterySetBonus => true,
        StatDataGuids.C05_MasterySetBonus => true,
        StatDataGuids.C06_MasterySetBonus => true,
        StatDataGuids.CarvedSetBonus => true,
        StatDataGuids.ContaminatedSetBonus => true,
        StatDataGuids.EnchantedSetBonus => true,
        StatDataGuids.ExpertBinderSetBonus => true,
        StatDataGuids.FabledSetBonus => true,
        StatDataGuids.FrigidSetBonus => true,
        StatDataGuids.FrostshadeSetBonus => true,
        StatDataGuids.HalfcharmSetBonus => true,
        StatDataGuids.InitiativeSetBonus => true,
        StatDataGuids.InventionsSetBonus => true,
        StatDataGuids.KwillingHoarderSetBonus => true,
        StatDataGuids.MoltenSetBonus => true,
        StatDataGuids.MythosSetBonus => true,
        StatDataGuids.OldFriendsSetBonus => true,
        StatDataGuids.OrblordSetBonus => true,
        StatDataGuids.PincushionSetBonus => true,
        StatDataGuids.ReaverSetBonus => true,
        StatDataGuids.PrecisionSetBonus => true,
        StatDataGuids.SanguineSetBonus => true,
        StatDataGuids.ShadowSetBonus => true,
        StatDataGuids.ShockingSetBonus => true,
        StatDataGuids.StarwalkerSetBonus => true,
        StatDataGuids.SwashbucklerSetBonus => true,
        StatDataGuids.SwiftSetBonus => true,
        StatDataGuids.TaintedHeartSetBonus => true,
        StatDataGuids.ThaumaturgeSetBonus => true,
        StatDataGuids.ThunderlordSetBonus => true,
        StatDataGuids.VerdantSetBonus => true,
        StatDataGuids.VigorousSetBonus => true,
        StatDataGuids.WardenSetBonus => true,
        StatDataGuids.WillCollectorSetBonus => true,
        StatDataGuids.BountyHunterSetBonus => true,
        StatDataGuids.EmbellisherSetBonus => true,
        StatDataGuids.FrostfireSetBonus => true,
        StatDataGuids.HauntedMemorySetBonus => true,
        StatDataGuids.PoisonbloodSetBonus => true,
        _ => false
      };
    }

    /// <summary>
    /// Lists the same eight keys as IsCoreStat, so the two return the same result for every input.
    /// They are separate switches, so editing one does not update the other.
    /// </summary>
    public static bool IsPlayerLevelStat(this string statDataGuid)
    {
      return statDataGuid switch
      {
        StatDataGuids.Xp => true,
        StatDataGuids.Level => true,
        StatDataGuids.RankedDifficultyLevel => true,
        StatDataGuids.RankedDifficultyLevelMP => true,
        StatDataGuids.RankedDifficultyLevelSP => true,
        StatDataGuids.UnrankedDifficultyLevel => true,
        StatDataGuids.NumFailedRuns => true,
        StatDataGuids.NumSuccessfulRuns => true,
        _ => false
      };
    }
    // SHARED STAT GROUPS ABOVE
  }
}
