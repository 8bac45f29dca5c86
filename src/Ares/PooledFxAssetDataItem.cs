/*
 * A serialized pool entry that pairs an asset reference with a name, a tag and pool sizes, and
 * caches the GUID handle.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace LansaLix.Ares {
	[Serializable]
	public class PooledFxAssetDataItem<T> where T : Component {
		public ArtemisAssetReferenceT<T> assetReference   = default;
		public string                    assetName        = string.Empty;
		public string                    tag              = string.Empty;
		public int                       poolStartSize    = 1;
		public int                       poolGrowSize     = default;
		/// <summary>
		/// Private and without SerializeField, so Unity does not serialize it; the handle is
		/// rebuilt after each load.
		/// </summary>
		private Guid128Handle guidHandle       = default;


		public string GetAssetGuid() {
			if (assetReference != null) {
				return assetReference.AssetGUID;
			}

			// An empty string means no reference is assigned.
			return string.Empty;
		}

		public Guid128Handle GetAssetGuidHandle() {
			// The handle is built only while it is still invalid and the reference has a non-empty
			// GUID. Once valid it is never rebuilt, even if the reference changes later.
			if (!guidHandle.IsValid && assetReference != null && !string.IsNullOrEmpty(assetReference.AssetGUID)) {
				guidHandle = new Guid128Handle(assetReference.AssetGUID);
			}

			return guidHandle;
		}
	}

	[Serializable]
	public class PooledFxAssetDataItemEnvironmental<T> : PooledFxAssetDataItem<T> where T : Component {
		public BiomeType biomeType = default;

		public float
			maxSpawnRadius = 8;

		public float minSpawnCheckSecs = 2;
		public float maxSpawnCheckSecs = 4;
		public int
			minCountSpawned = 2;

		public int maxCountSpawned = 5;
	}
}
