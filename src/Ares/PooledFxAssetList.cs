/*
 * Concrete asset lists that can be created from the editor menu. The plain list answers name and
 * tag lookups from its own entries. The environmental list only exposes its entries, so its
 * lookups fall back to the base and find nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares {

	[CreateAssetMenu(fileName = "PooledFxAssets List", menuName = "Artemis/FX/PooledAssetList")]
	public class PooledFxAssetList : PooledFxAssetData {
		[SerializeField] private List<PooledFxAssetDataItem<FxController>> fxAssets = new List<PooledFxAssetDataItem<FxController>>(16);

		public List<PooledFxAssetDataItem<FxController>> AssetList => fxAssets;

		public override bool TryGetAssetGuid(string assetName, out Guid128Handle assetGuidHandle) {
			// Both overrides delegate to the base helpers with this list, so the first matching
			// entry in list order wins.
			return TryGetAssetGuid(fxAssets, assetName, out assetGuidHandle);
		}

		public override bool TryGetAssetGuid(FxAssetTag tag, out Guid128Handle assetGuidHandle) {
			return TryGetAssetGuid(fxAssets, tag, out assetGuidHandle);
		}
	}

	[CreateAssetMenu(fileName = "PooledFxAssets List", menuName = "Artemis/FX/PooledAssetListEnvironmental")]
	public class PooledFxAssetListEnvironmental : PooledFxAssetData {
		/// <summary>
		/// This class does not override TryGetAssetGuid, so lookups through it return Invalid and
		/// false.
		/// </summary>
		[SerializeField] private List<PooledFxAssetDataItemEnvironmental<FxController>> fxAssets = new List<PooledFxAssetDataItemEnvironmental<FxController>>(16);

		public List<PooledFxAssetDataItemEnvironmental<FxController>> AssetList => fxAssets;
	}
}
