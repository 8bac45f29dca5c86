/*
 * Tables that drive loot generation: per-rarity attribute counts and stat multiplier, per-stat
 * minimum, maximum and level scalar, and per-equipment-type slot value. LootGenData owns the three
 * lists and offers linear lookups that return the first matching entry. When nothing matches, a
 * lookup raises a Log.Assert in the Gameplay group and returns null, so callers must handle a
 * missing entry. Fixed-point values are kept as FixWrapper for serialization and converted with
 * ToFix on every read.
 */
using System;
using System.Collections.Generic;
using FixedPointy;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class LootGenRarityData
    {
        [ SerializeField ] private RarityType rarityType = RarityType.Common;
        [ SerializeField ] private int numPowerAttributes = 0;
        [ SerializeField ] private int numUtilityAttributes = 0;
        /// <summary>
        /// Defaults to Fix.Ratio(1, 1), which is 1, so a rarity whose multiplier is never edited
        /// carries a multiplier of exactly one.
        /// </summary>
        [ SerializeField ] private FixWrapper statMultiplier = new FixWrapper(Fix.Ratio( 1, 1 ) );


        public RarityType GetRarityType() { return rarityType; }
        public int GetNumPowerAttributes() { return numPowerAttributes; }
        public int GetNumUtilityAttributes() { return numUtilityAttributes; }
        public Fix GetStatMultiplier() { return statMultiplier.ToFix(); }

    }

    [Serializable]
    public sealed class LootGenStatData
    {
        [ SerializeField ] private StatData statData;
        /// <summary>
        /// Default range runs from 1 to 2; nothing in this class checks that minStat stays at or
        /// below maxStat.
        /// </summary>
        [ SerializeField ] private FixWrapper minStat = new FixWrapper(Fix.Ratio( 1, 1 ) );
        [ SerializeField ] private FixWrapper maxStat = new FixWrapper(Fix.Ratio( 2, 1 ) );
        [ SerializeField ] private FixWrapper levelScalar = new FixWrapper(Fix.Ratio( 1, 1 ) );

        public StatData GetStatData() { return statData; }
        public Fix GetMinStat() { return minStat.ToFix(); }
        public Fix GetMaxStat() { return maxStat.ToFix(); }
        public Fix GetLevelScalar() { return levelScalar.ToFix(); }
    }

    [Serializable]
    public sealed class LootGenSlotData
    {
        [ SerializeField ] private EquipmentType equipmentType;
        /// <summary>
        /// Defaults to Fix.Ratio(1, 1), a slot value of 1.
        /// </summary>
        [ SerializeField ] private FixWrapper slotValue = new FixWrapper(Fix.Ratio( 1, 1 ) );

        public EquipmentType GetEquipmentType() { return equipmentType; }
        public Fix GetSlotValue() { return slotValue.ToFix(); }
    }

    [Serializable]
    public sealed class LootGenData
    {
        [ SerializeField ] private List< LootGenRarityData > rarityDataList = new List< LootGenRarityData >();
        [ SerializeField ] private List< LootGenStatData > statDataList = new List< LootGenStatData >();
        [ SerializeField ] private List< LootGenSlotData > slotDataList = new List< LootGenSlotData >();

        public IReadOnlyCollection< LootGenRarityData > GetRarityDataList()
        {
            return rarityDataList;
        }

        /// <summary>
        /// Matches on RarityType, so if two entries share a rarity only the earlier one can ever be
        /// returned.
        /// </summary>
        public LootGenRarityData GetRarityData( RarityType forRarityType )
        {
            foreach ( LootGenRarityData data in rarityDataList )
            {
                if ( data.GetRarityType() == forRarityType )
                {
                    return data;
                }
            }
            Log.Assert( LogGroups.Gameplay, false, $"Missing Rarity {forRarityType} in LootGenData!" );
            return null;
        }


        public IReadOnlyCollection< LootGenStatData > GetStatDataList()
        {
            return statDataList;
        }

        /// <summary>
        /// Matches by comparing the Guid of each entry's StatData with the given string, returning
        /// the first equal one.
        /// </summary>
        public LootGenStatData GetLootGenStatData( string statDataGuid, bool expectToFind = true )
        {
            foreach ( LootGenStatData data in statDataList )
            {
                if ( data.GetStatData().Guid == statDataGuid )
                {
                    return data;
                }
            }
            // The asserted condition is !expectToFind, so passing false makes a miss return null
            // without the assertion firing, while the default true reports the missing stat first.
            Log.Assert( LogGroups.Gameplay, !expectToFind, $"Missing StatData {statDataGuid} in LootGenData!" );
            return null;
        }

        public IReadOnlyCollection< LootGenSlotData > GetSlotDatas()
        {
            return slotDataList;
        }

        /// <summary>
        /// Same first-match search keyed by EquipmentType; a missing type always asserts and then
        /// yields null.
        /// </summary>
        public LootGenSlotData GetSlotGenSlotData( EquipmentType forEquipmentType )
        {
            foreach ( LootGenSlotData data in slotDataList )
            {
                if ( data.GetEquipmentType() == forEquipmentType )
                {
                    return data;
                }
            }
            Log.Assert( LogGroups.Gameplay, false, $"Missing EquipmentType {forEquipmentType} in LootGenData!" );
            return null;
        }
    }
}
