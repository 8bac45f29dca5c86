/*
 * Holds a named group of quest set assets with an icon; it only stores the localization key, the
 * icon's addressable key and the ordered list of quest sets, and exposes that list read-only.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// A group of quest sets shown together, for example one logbook tab.
    /// </summary>
    [LocTable("SoQuestSetContainerDataStringTable")]
    public sealed class QuestSetContainerData : BaseData, INameable, IAssetAddressIcon
    {
        [Localize(false)]
        [SerializeField] private string displayName = string.Empty;
        [SerializeField] private AssetReferenceSprite assetAddressIcon;
        [SerializeField] private List<QuestSetData> questSetDatas = new List<QuestSetData>();

        public string NameKey => displayName;
        public string AssetAddressIcon => assetAddressIcon?.RuntimeKey as string ?? string.Empty;
        public IReadOnlyList<QuestSetData> QuestSetDatas => questSetDatas;
    }
}
