/*
 * Describes an action tag asset: the name key, description key, icon address and player record
 * pass straight through from its required HelperData, and DebugName joins the asset name, name key
 * and Guid for logs.
 */
using LansaLix.Loading;
using UnityEngine;

namespace LansaLix.Ares
{
	public sealed class ActionTagData : BaseData, INameable, IDescribeable, IAssetAddressIcon
	{
		[AssertNotNull]
		[SerializeField]
		private HelperData helperData;

		public string NameKey => helperData.NameKey;

		public string DebugName => "ActionTagData-" + base.name + " (" + NameKey + " " + Guid + ")";

		public string DescriptionKey => helperData.DescriptionKey;

		public string AssetAddressIcon => helperData.AssetAddressIcon;

		public PlayerRecordVariableData PlayerRecord => helperData.PlayerRecord;
	}
}
