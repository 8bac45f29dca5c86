/*
 * Serializable record of one entity placed by world generation, holding its class ids, placement
 * transform values and spawn options. Instances are built either from core placement values or as
 * a field-by-field copy of another instance.
 */
using System;
using FixedPointy;

namespace LansaLix.Ares.WorldGen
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
        /// Nullable; both constructors leave it null unless a value is passed in or copied.
        /// </summary>
        public CombatEncounterEnemyScalingModel? scalingModel;
        public int? chunkLayerOfUnit;
        /// <summary>
        /// -1 is the default here and in the main constructor's optional parameter.
        /// </summary>
        public int groupSuffixIndex = -1;
        public bool waveReinforcement;
        public string gameplayTag = string.Empty;
        public FixTrans2 worldTransform;

        public WorldEntity() { }

        /// <summary>
        /// Sets only the placement and spawn fields it takes. The aux class ids, currency type,
        /// gameplay tag and world transform keep their field defaults.
        /// </summary>
        public WorldEntity(string setEntityClassId, bool setObjective, FixVec2Wrapper setPosition, FixWrapper setRotation,
            FixVec3Wrapper setScale, CombatEncounterEnemyScalingModel? setScalingModel = null, int? setChunkLayerOfUnit = null, int setGroupSuffixIndex = -1,
            bool setWaveReinforcement = false) 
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
        /// Assigns all fourteen fields from toCopy, including the ones the other constructor leaves
        /// at their defaults.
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
