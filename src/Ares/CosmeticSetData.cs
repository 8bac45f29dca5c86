/*
 * Named grouping asset that lists cosmetics and bundles under one localized set name. Both lists
 * are returned as the stored List instances, not read-only views, so a caller that changes them
 * changes the asset's own data.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LansaLix.Ares {
    public sealed class CosmeticSetData : BaseData, IGuid, INameable {
        [SerializeField] [Localize] private string setName = string.Empty;
        [SerializeField] private List<CosmeticData> cosmeticDatas = new List<CosmeticData>();
        [SerializeField] private List<CosmeticBundleData> cosmeticBundleDatas = new List<CosmeticBundleData>();

        public string NameKey => this.setName;
        public List<CosmeticData> CosmeticDatas => this.cosmeticDatas;
        public List<CosmeticBundleData> CosmeticBundleDatas => this.cosmeticBundleDatas;
    }
}
