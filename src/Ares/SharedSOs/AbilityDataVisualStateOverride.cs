/*
 * Carries an alternative name, description and art for an ability, plus a required status effect
 * stored as a GUID string. It implements the naming, description, GUID and rarity interfaces, so
 * it can be passed wherever those are expected.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares.SharedSOs
{
	[Serializable]
	public class AbilityDataVisualStateOverride : IDescribeable, INameable, IGuid, IRarity
	{
		[SerializeField][Localize]
		private string abilityNameOverride = string.Empty;

		[SerializeField][Localize]
		[Description]
		private string descriptionOverride = string.Empty;

		[SerializeField]
		private AssetReferenceSprite assetAddressArtOverride;

		[SerializeField]
		private AssetReferenceSprite assetAddressArtLargeOverride;

		[SerializeField][ScriptableObjectToGuid(typeof(StatusEffectData))]
		private string overrideRequiredStatusEffect;

		/// <summary>
		/// These two fields are not serialized, so they stay empty or default until
		/// SetRarityAndGuid copies them from the owning AbilityData.
		/// </summary>
		private string id = string.Empty;
		private RarityType rarity;

		public void SetRarityAndGuid(AbilityData abilityData)
		{
			rarity = abilityData.Rarity;
			id = abilityData.Guid;
		}

		public string NameKey => abilityNameOverride;
		public string DescriptionKey => descriptionOverride;
		/// <summary>
		/// An unassigned reference, or a runtime key that is not a string, gives an empty string
		/// instead of null.
		/// </summary>
		public string AssetAddressIconOverride => assetAddressArtOverride?.RuntimeKey as string ?? string.Empty;
		public string AssetAddressIconLargeOverride => assetAddressArtLargeOverride?.RuntimeKey as string ?? string.Empty;
		public string OverrideRequiredStatusEffect => overrideRequiredStatusEffect;
		public string Guid => id;
		public RarityType Rarity => rarity;
	}
}
