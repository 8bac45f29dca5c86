/*
 * Holds five editor-filled lists of data assets: stage mutators, villains, character classes,
 * trinkets and stage books. The getters hand out the serialized lists themselves as mutable List
 * types. Any caller that adds, removes or reorders through them changes these lists for every
 * other reader.
 */
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs {
    public sealed class DailyChallengeGenerationData : BaseData {
        public List<StageMutatorData> StageMutatorDatas
        {
            get { return stageMutatorDatas; }
        }
        
        public List<VillainData> VillainDatas
        {
            get { return villainDatas; }
        }

        public List<CharacterClassData> CharacterClassDatas
        {
            get { return characterClassDatas; }
        }
        
        public List<TrinketData> TrinketDatas
        {
            get { return trinketDatas; }
        }
        
        public List<StageBookData> StageBookDatas
        {
            get { return stageBookDatas; }
        }

        [SerializeField] private List<StageMutatorData> stageMutatorDatas = new List<StageMutatorData>();
        [SerializeField] private List<VillainData> villainDatas = new List<VillainData>();
        [SerializeField] private List<CharacterClassData> characterClassDatas = new List<CharacterClassData>();
        [SerializeField] private List<TrinketData> trinketDatas = new List<TrinketData>();
        [SerializeField] private List<StageBookData> stageBookDatas = new List<StageBookData>();
    }
}
