using FixedPointy;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace LansaLix.Ares
{
    public sealed class HealthPodData : BaseData, IItemable
    {
        public string NameKey { get { return healthPodName; } }
#if UNITY_EDITOR
        public string NameKeyEDITORONLY { get { return healthPodName; } set { EditorOnlySetter.Set(ref healthPodName, value); } }
#endif
        public string DebugName { get { return $"{nameof(HealthPodData)}-{name} ({NameKey} {Guid})"; } }
        public string DescriptionKey { get { return description; } }
        public string FlavorTextKey { get { return flavorText; } }
        public string AssetAddressIcon { get { return string.Empty; } }
        public IReadOnlyList<ActionTagData> ActionTags { get { return actionTags; } }
        public bool CanDrop { get { return false; } }
        public RarityType Rarity { get { return rarity; } }
        public bool IsStackable { get { return true; } }
        public string AssetAddressLoot { get { return assetAddressLoot?.AssetGUID ?? string.Empty; } }
        public EquipmentColorSetData GetColorSet() { return null; }
        public int MaxStackSize => this.GetMaxStackSizeDefault();
        public bool ShouldUseInventoryOverflow => false;

        [SerializeField] [Localize(false)] private string healthPodName = string.Empty;
        [SerializeField] [Description] [Localize(false)] private string description = string.Empty;
        [SerializeField] [Description] [Localize(false)] private string flavorText = string.Empty;
        [SerializeField] private List<ActionTagData> actionTags = new List<ActionTagData>();
        [SerializeField] private RarityType rarity = RarityType.Common;
        [SerializeField] private List<CharacterClassTypeWrapper> characterClassFilter = new List<CharacterClassTypeWrapper>();
        [SerializeField] private List<PlayerRecordCondition> requiredPlayerRecordConditions = new List<PlayerRecordCondition>();
        [FormerlySerializedAs("percentTotalHealth")][SerializeField] private FixWrapper percentTotalHealthOrStatMultiplier = FixWrapper.Zero;
        [SerializeField] private StatData healByStat;

        [Header("Visuals")]
        [SerializeField] private AssetReference assetAddressLoot;

        public EntityType EntityType { get { return EntityType.HealthPod; } }
        
        public IReadOnlyList<CharacterClassType> CharacterClassFilter
        {
            get
            {
                List<CharacterClassType> results = new List<CharacterClassType>();
                foreach(CharacterClassTypeWrapper ccWrapper in characterClassFilter)
                {
                    results.Add(ccWrapper.characterClassType);
                }
                return results;
            }
        }

        public IReadOnlyList<PlayerRecordCondition> RequiredPlayerRecordConditions { get { return requiredPlayerRecordConditions; } }

        public Fix PercentTotalHealthOrStatMultiplier { get { return percentTotalHealthOrStatMultiplier.ToFix(); } }

        public bool TryGetHealByStat(out StatData value)
        {
            bool success = healByStat != null;
            value = healByStat;
            return success;
        }

        public bool IsSellable => false;
        public IReadOnlyList<HelperData> AdditionalHelperDatas => System.Array.Empty<HelperData>();
    }
}
