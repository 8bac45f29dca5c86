/*
 * Base asset data for pooled effects. The virtual lookups by name or tag find nothing unless a
 * subclass overrides them. The generic helpers scan a given list for the first entry with a
 * matching name or tag and a non-null reference, and return its GUID as a handle.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace LansaLix.Ares {
	public class PooledFxAssetData : ScriptableObject {
		[SerializeField] private FxAssetCategory category;

		public FxAssetCategory Category => category;

		public virtual bool TryGetAssetGuid(string assetName, out Guid128Handle assetGuidHandle) {
			// Both virtual lookups report Invalid and false in this base.
			assetGuidHandle = Guid128Handle.Invalid;
			return false;
		}

		public virtual bool TryGetAssetGuid(FxAssetTag tag, out Guid128Handle assetGuidHandle) {
			assetGuidHandle = Guid128Handle.Invalid;
			return false;
		}

		public bool TryGetAssetGuid<T>(System.Collections.Generic.List<PooledFxAssetDataItem<T>> fxAssets,
			string assetName, out Guid128Handle assetGuidHandle) where T : FxController {
			foreach (var fxAsset in fxAssets) {
				// The first entry whose name matches and whose reference is set wins. An entry
				// without a reference is skipped even if its name matches.
				if (fxAsset.assetName == assetName && fxAsset.assetReference != null) {
					assetGuidHandle = fxAsset.assetReference.AssetGUID;
					return true;
				}
			}

			assetGuidHandle = Guid128Handle.Invalid;
			return false;
		}

		public bool TryGetAssetGuid<T>(System.Collections.Generic.List<PooledFxAssetDataItem<T>> fxAssets,
			FxAssetTag tag, out Guid128Handle assetGuidHandle) where T : FxController {
			// The enum value indexes assetTagStringList directly, so every tag value must be a
			// valid index into that list. Entries are then matched on the resulting string.
			string tagString = VisualEffectsSystem.assetTagStringList[(int)tag];
			foreach (var fxAsset in fxAssets) {
				if (fxAsset.tag == tagString && fxAsset.assetReference != null) {
					assetGuidHandle = fxAsset.assetReference.AssetGUID;
					return true;
				}
			}

			assetGuidHandle = Guid128Handle.Invalid;
			return false;
		}
	}
}
