using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace LansaLix.Ares
{
    [LocTable("SoHelperDataStringTable")]
    public sealed class HelperData : BaseData, INameable, IDescribeable, IAssetAddressIcon
    {
        public string NameKey { get { return titleKey; } }
#if UNITY_EDITOR
        public string NameKeyEDITORONLY { get { return titleKey; } set { EditorOnlySetter.Set(ref titleKey, value); } }
#endif
        public string DescriptionKey { get { return descriptionKey; } }
#if UNITY_EDITOR
        public string DescriptionKeyEDITORONLY { get { return descriptionKey; } set { EditorOnlySetter.Set(ref descriptionKey, value); } }
#endif
        public string AssetAddressIcon { get { return assetAddressSmall?.RuntimeKey as string ?? string.Empty; } }
        
        public PlayerRecordVariableData PlayerRecord => playerRecord;
        public bool UseCounterBacking => useCounterBacking;
        public StatData NumeratorStatData => numeratorStatData;
        public StatData DenominatorStatData => denominatorStatData;
        public bool IsStatHelper => isStatHelper;

        [Description]
        [Localize(false)]
        [SerializeField] private string titleKey = string.Empty;
        [Description()]
        [Localize(false)]
        [SerializeField] private string descriptionKey = string.Empty;
        [SerializeField][FormerlySerializedAs("assetAddressArt")] private AssetReferenceSprite assetAddressSmall;
        [SerializeField] private PlayerRecordVariableData playerRecord = null;
        [SerializeField] private bool useCounterBacking;
        [SerializeField][DisplayIfTrue(nameof(useCounterBacking))] private StatData numeratorStatData;
        [SerializeField][DisplayIfTrue(nameof(useCounterBacking))] private StatData denominatorStatData;
        [SerializeField] private bool isStatHelper;
    }
}
