/*
 * A serializable plain record for one entity placed in a generated world. It holds class ids,
 * currency, an objective flag, transform parts, an optional scaling model and chunk layer, a group
 * suffix, a wave reinforcement flag and a gameplay tag. It has three constructors: an empty one,
 * one for the common fields, and a copy constructor.
 */
#region

using System;
using FixedPointy;

#endregion

namespace LansaLix.Ares.SharedSOs.WorldGen
{
    [Serializable]
    public class WorldEntity
    {
        public string entityClassId = string.Empty;
        public string auxEntityClassId = string.Empty;
        public string aux2EntityClassId = string.Empty;
        public CurrencyType currencyType;
        public bool objective;
        public FixVec2Wrapper position;
        public FixWrapper rotation;
        public FixVec3Wrapper scale;
        /// <summary>
        /// Null means no scaling model was set; chunkLayerOfUnit below uses null the same way.
        /// </summary>
        public CombatEncounterEnemyScalingModel? scalingModel;
        public int? chunkLayerOfUnit;
        /// <summary>
        /// -1 is the default both here and in the constructor parameter, so both paths start from
        /// the same value.
        /// </summary>
        public int groupSuffixIndex = -1;
        public bool waveReinforcement;
        public string gameplayTag = string.Empty;
        public FixTrans2 worldTransform;

        public WorldEntity() { }

        /// <summary>
        /// Fields not passed here (the aux ids, currency, gameplayTag and worldTransform) keep
        /// their initializer values or the type defaults.
        /// </summary>
        public WorldEntity(
            string setEntityClassId,
            bool setObjective,
            FixVec2Wrapper setPosition,
            FixWrapper setRotation,
            FixVec3Wrapper setScale,
            CombatEncounterEnemyScalingModel? setScalingModel = null,
            int? setChunkLayerOfUnit = null,
            int setGroupSuffixIndex = -1,
            bool setWaveReinforcement = false
        )
        {
            entityClassId = setEntityClassId;
            objective = setObjective;
            position = setPosition;
            rotation = setRotation;
            scale = setScale;
            scalingModel = setScalingModel;
            chunkLayerOfUnit = setChunkLayerOfUnit;
            groupSuffixIndex = setGroupSuffixIndex;
            waveReinforcement = setWaveReinforcement;
        }

        /// <summary>
        /// Copies each field one by one, so any field added to the class must also be added here or
        /// copies will drop it. A null toCopy throws NullReferenceException.
        /// </summary>
        public WorldEntity(WorldEntity toCopy)
        {
            entityClassId = toCopy.entityClassId;
            auxEntityClassId = toCopy.auxEntityClassId;
            aux2EntityClassId = toCopy.aux2EntityClassId;
            currencyType = toCopy.currencyType;
            objective = toCopy.objective;
            position = toCopy.position;
            rotation = toCopy.rotation;
            scale = toCopy.scale;
            scalingModel = toCopy.scalingModel;
            chunkLayerOfUnit = toCopy.chunkLayerOfUnit;
            groupSuffixIndex = toCopy.groupSuffixIndex;
            waveReinforcement = toCopy.waveReinforcement;
            gameplayTag = toCopy.gameplayTag;
            worldTransform = toCopy.worldTransform;
        }
    }
}
