/*
 * Holds the ids of six specific status effects in one data asset, so other code can refer to these
 * effects by id rather than by asset reference. Each id is a string field marked with
 * ScriptableObjectToGuid and the StatusEffectData type. Each id is exposed only through a
 * read-only property with no setter, so the values come only from serialized data.
 */
using System;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares
{
    public sealed class KnownStatusEffectsData : BaseData
    {
        /// <summary>
        /// Every field below follows one pattern: a serialized private string id tagged with a
        /// display label and the StatusEffectData type, paired with a getter that returns the
        /// string unchanged. An id that was never set comes back as null or an empty string.
        /// </summary>
        [SerializeField, ScriptableObjectToGuid("Stunned Status Effect Data", typeof(StatusEffectData)), AssertNotNull]
        private string stunnedStatusEffectDataId;
        /// <summary>
        /// Getters return the raw id only; turning it into a StatusEffectData is up to the caller,
        /// for example through an AssetLibrary.TryGetData lookup like the ones in
        /// PassiveUpgradeDraftData.
        /// </summary>
        public string StunnedStatusEffectDataId => stunnedStatusEffectDataId;

        [SerializeField, ScriptableObjectToGuid("Stun Progress Status Effect Data", typeof(StatusEffectData)), AssertNotNull]
        private string stunProgressStatusEffectDataId;
        public string StunProgressStatusEffectDataId => stunProgressStatusEffectDataId;

        [SerializeField, ScriptableObjectToGuid("Unit Was Spawned From Ability Status Effect Data", typeof(StatusEffectData)), AssertNotNull]
        [Tooltip("Status effect to be added to units spawned from an ability")]
        private string unitWasSpawnedFromAbilityStatusEffectDataId;
        public string UnitWasSpawnedFromAbilityStatusEffectDataId => unitWasSpawnedFromAbilityStatusEffectDataId;

        [SerializeField, ScriptableObjectToGuid("Cannot Drop Any Vestige Status Effect Data", typeof(StatusEffectData)), AssertNotNull]
        [Tooltip("If the unit has this status effect, they cannot drop any of their equipped vestiges")]
        private string cannotDropAnyVestigeStatusEffectDataId;
        public string CannotDropAnyVestigeStatusEffectDataId => cannotDropAnyVestigeStatusEffectDataId;

        [SerializeField, ScriptableObjectToGuid("Spawn Last Two Waves Together Status Effect Data", typeof(StatusEffectData)), AssertNotNull]
        [Tooltip("If any unit in party has this status effect, the last two combat waves will spawn at the same time")]
        private string spawnLastTwoWavesTogetherStatusEffectDataId;
        public string SpawnLastTwoWavesTogetherStatusEffectDataId => spawnLastTwoWavesTogetherStatusEffectDataId;

        [SerializeField, ScriptableObjectToGuid("Flatten Draft And Item Spawn Rarity Status Effect Data", typeof(StatusEffectData)), AssertNotNull]
        [Tooltip("If the unit has this status effect, rarity in drafts and items spawns will be ignored")]
        private string flattenDraftAndItemSpawnRarityStatusEffectDataId;
        public string FlattenDraftAndItemSpawnRarityStatusEffectDataId => flattenDraftAndItemSpawnRarityStatusEffectDataId;
    }
}
