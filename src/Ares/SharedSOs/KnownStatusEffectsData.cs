/*
 * Holds the status effects that gameplay code looks up by a fixed role: stunned, stun progress,
 * spawned from an ability, cannot drop any vestige, spawn the last two waves together, and flatten
 * draft and item rarity. Each effect is stored as a string ID. The attribute tags each ID as
 * referring to a StatusEffectData, and each is marked AssertNotNull. The read-only properties
 * return the raw IDs, so turning an ID into a StatusEffectData is left to the caller.
 */
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    public sealed class KnownStatusEffectsData : BaseData
    {
        /// <summary>
        /// Stored as a string ID rather than an object reference, so this asset holds no direct
        /// link to the StatusEffectData.
        /// </summary>
        [ScriptableObjectToGuid("Stunned Status Effect Data", typeof(StatusEffectData))]
        [AssertNotNull]
        [SerializeField]
        string stunnedStatusEffectDataId;

        [ScriptableObjectToGuid("Stun Progress Status Effect Data", typeof(StatusEffectData))]
        [AssertNotNull]
        [SerializeField]
        string stunProgressStatusEffectDataId;

        [ScriptableObjectToGuid("Unit Was Spawned From Ability Status Effect Data", typeof(StatusEffectData))]
        [AssertNotNull]
        [SerializeField]
        [Tooltip("Status effect to be added to units spawned from an ability")]
        string unitWasSpawnedFromAbilityStatusEffectDataId;

        [ScriptableObjectToGuid("Cannot Drop Any Vestige Status Effect Data", typeof(StatusEffectData))]
        [AssertNotNull]
        [SerializeField]
        [Tooltip("If the unit has this status effect, they cannot drop any of their equipped vestiges")]
        string cannotDropAnyVestigeStatusEffectDataId;

        [ScriptableObjectToGuid("Spawn Last Two Waves Together Status Effect Data", typeof(StatusEffectData))]
        [AssertNotNull]
        [SerializeField]
        [Tooltip("If any unit in party has this status effect, the last two combat waves will spawn at the same time")]
        string spawnLastTwoWavesTogetherStatusEffectDataId;

        [ScriptableObjectToGuid("Flatten Draft And Item Spawn Rarity Status Effect Data", typeof(StatusEffectData))]
        [AssertNotNull]
        [SerializeField]
        [Tooltip("If the unit has this status effect, rarity in drafts and items spawns will be ignored")]
        string flattenDraftAndItemSpawnRarityStatusEffectDataId;

        /// <summary>
        /// Each getter returns its ID string unchanged, and nothing in this class checks that the
        /// ID resolves to an asset.
        /// </summary>
        public string StunnedStatusEffectDataId => stunnedStatusEffectDataId;
        public string StunProgressStatusEffectDataId => stunProgressStatusEffectDataId;
        public string UnitWasSpawnedFromAbilityStatusEffectDataId => unitWasSpawnedFromAbilityStatusEffectDataId;
        public string CannotDropAnyVestigeStatusEffectDataId => cannotDropAnyVestigeStatusEffectDataId;
        public string SpawnLastTwoWavesTogetherStatusEffectDataId => spawnLastTwoWavesTogetherStatusEffectDataId;
        public string FlattenDraftAndItemSpawnRarityStatusEffectDataId => flattenDraftAndItemSpawnRarityStatusEffectDataId;

    }
}
