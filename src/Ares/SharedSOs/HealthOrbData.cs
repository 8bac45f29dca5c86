/*
 * Serializable settings for spawning health orbs: fixed-point chances for an enemy hit, a kill and
 * a trigger point, a spawn range, the pickup to spawn, and a cap per encounter. The getters
 * convert the wrappers to Fix, or forward to the range, on each call.
 */
using System;
using FixedPointy;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class HealthOrbData
    {    
        /// <summary>
        /// Fix.Ratio(5, 1) is 5 divided by 1, so this default is the whole number 5; the kill and
        /// trigger-point chances default to 20 and 50 the same way.
        /// </summary>
        [SerializeField]
        [Tooltip("The chance of spawning a health orb when an enemy is hit")]
        private FixWrapper chanceOnEnemyHit = new FixWrapper(Fix.Ratio(5, 1));
        [SerializeField]
        [Tooltip("The chance of spawning a health orb when an enemy is killed")]
        private FixWrapper chanceOnEnemyKilled = new FixWrapper(Fix.Ratio(20, 1));
        [SerializeField]
        [Tooltip("The chance of spawning a health orb when an enemy takes damage at trigger point")]
        private FixWrapper chanceOnEnemyTriggerPoint = new FixWrapper(Fix.Ratio(50, 1));
        [Tooltip("The range to spawn the health orb")]
        [SerializeField]
        private Range spawnRange = new Range(1, 5);
        
        [SerializeField]
        private PickupData healthOrbPickupData;

        [Tooltip("This is the max number of health orbs that can be spawned in a single encounter at once")]
        [SerializeField]
        private int maxHealthOrbs = 5;
        
        public PickupData GetPickupData()
        {
            return healthOrbPickupData;
        }

        public Fix GetChanceOnEnemyHit()
        {
            return chanceOnEnemyHit.ToFix();
        }

        public Fix GetChanceOnEnemyKilled()
        {
            return chanceOnEnemyKilled.ToFix();
        }
        
        public Fix GetChanceOnEnemyTriggerPoint()
        {
            return chanceOnEnemyTriggerPoint.ToFix();
        }

        /// <summary>
        /// Both range getters forward to the Range object, so their values come from its own
        /// minimum and maximum.
        /// </summary>
        public Fix GetMinRange()
        {
            return spawnRange.GetMinRange();
        }
        
        public Fix GetMaxRange()
        {
            return spawnRange.GetMaxRange();
        }

        public int GetMaxHealthOrbs()
        {
            return maxHealthOrbs;
        }
    }
}
