/*
 * Bundles the inputs for a player record update into two structs: fixed parameters set once
 * through a constructor, and a context whose instigator, target, ability and run details can be
 * set freely.
 */
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using UnityEngine.Assertions;

namespace LansaLix.Ares {
    public struct PlayerRecordUpdateParameters {
        public WorldEngine WorldEngine { get; private set; }
        public WorldState WorldState { get; private set; }
        public AssetLibrary AssetLibrary { get; private set; }
        public bool ShouldUpdateRecord { get; private set; }
        /// <summary>
        /// Private setters make this constructor the only place these values are assigned; a
        /// default instance leaves every reference null and the flag false.
        /// </summary>
        public PlayerRecordUpdateParameters(WorldEngine worldEngine, WorldState worldState, AssetLibrary setAssetLibrary, bool setShouldUpdateRecord) {
            WorldEngine = worldEngine;
            WorldState = worldState;
            AssetLibrary = setAssetLibrary;
            ShouldUpdateRecord = setShouldUpdateRecord;
        }
    }
    /// <summary>
    /// Every property has a public setter, and because this is a struct, changing a copy leaves the
    /// original unchanged.
    /// </summary>
    public struct PlayerRecordUpdateContext {
        public EntityHandle InstigatorEntityHandle { get; set; }
        public EntityHandle TargetEntityHandle { get; set; }
        public UnitData InstigatorUnitData { get; set; }
        public UnitData TargetUnitData { get; set; }
        public CharacterClassData InstigatorCharacterClassData { get; set; }
        public StatusEffectData StatusEffectData { get; set; }
        public AbilityData AbilityData { get; set; }
        public int TeamRank { get; set; }
        public int NumPlayersInRun { get; set; }
        public RunType RunType { get; set; }
    }
}
