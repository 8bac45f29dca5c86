/*
 * Blight configuration as nested serializable data. A BlightData asset holds an ordered list of
 * levels, and each level holds a corruption amount and a list of possible effects. Each effect
 * lists status effects with stack counts for enemies and for players, plus units to spawn.
 */
namespace LansaLix.Ares.SharedSOs
{
    using System.Collections.Generic;
    using UnityEngine;

    public sealed class BlightData : BaseData
    {
        [SerializeField]
        private List<BlightLevelData> blightLevelData = new List<BlightLevelData>();
                        
        /// <summary>
        /// Returns the backing list itself typed as IReadOnlyList, with no copy made. A cast back
        /// to List would modify the asset.
        /// </summary>
        public IReadOnlyList<BlightLevelData> BlightLevelData
        {
            get { return this.blightLevelData; }
        }
    }

    [System.Serializable]
    public class BlightLevelData
    {
        [SerializeField]
        private int corruptionToApplyRelativeToPreviousBlight = 0;
        [SerializeField]
        private List<BlightEffect> possibleEffects = new List<BlightEffect>();
        
        public int CorruptionToApplyRelativeToPreviousBlight
        {
            get { return this.corruptionToApplyRelativeToPreviousBlight; }
        }

        public IReadOnlyList<BlightEffect> PossibleEffects
        {
            get { return this.possibleEffects; }
        }
    }

    [System.Serializable]
    public class BlightEffect
    {
        [SerializeField]
        private List<StatusEffectStackPair> statusEffectsToApplyToEnemies = new List<StatusEffectStackPair>();
        [SerializeField]
        private List<StatusEffectStackPair> statusEffectsToApplyToPlayers = new List<StatusEffectStackPair>();
        [SerializeField]
        private List<BlightEnemyData> spawnableUnits = new List<BlightEnemyData>();

        public IReadOnlyList<StatusEffectStackPair> StatusEffectsToApplyToEnemies
        {
            get { return this.statusEffectsToApplyToEnemies; }
        }

        public IReadOnlyList<StatusEffectStackPair> StatusEffectsToApplyToPlayers
        {
            get { return this.statusEffectsToApplyToPlayers; }
        }

        /// <summary>
        /// The serialized field is named spawnableUnits but is exposed as UnitsToSpawn; both names
        /// refer to the same list.
        /// </summary>
        public IReadOnlyList<BlightEnemyData> UnitsToSpawn
        {
            get { return this.spawnableUnits; }
        }
    }

    [System.Serializable]
    public class StatusEffectStackPair
    {
        /// <summary>
        /// AssertNotNull marks the status effect as required; the default initializer leaves it
        /// null until assigned.
        /// </summary>
        [SerializeField, AssertNotNull]
        private StatusEffectData statusEffectData = default;
        [SerializeField]
        private int stacks = 1;

        public StatusEffectData StatusEffectData
        {
            get { return this.statusEffectData; }
        }

        public int Stacks
        {
            get { return this.stacks; }
        }
    }
}
