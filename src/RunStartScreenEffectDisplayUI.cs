/*
 * One helper-effect row. Initialize must run first to set up the sprite loader; Set loads the
 * helper's icon and description, and Clear blanks the row. Update drives the asynchronous icon
 * load every frame.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix
{
	public sealed class RunStartScreenEffectDisplayUI : MonoBehaviour
	{
		[SerializeField]
		private Image icon;
		[SerializeField]
		private TextMeshProUGUI label;
		[SerializeField]
		private LocalizeStringEvent descriptionLocalizeStringEvent;
		private readonly AddressableSpriteHelper addressableSpriteHelper = new AddressableSpriteHelper();

		public void Update()
		{
			addressableSpriteHelper.Update(icon, fallback: null);
		}

		public void Initialize(EntityHandle playerHandle, ClientAssetDB clientAssetDb, EcsEventSystem.EventDB eventDb)
		{
			addressableSpriteHelper.Initialize(clientAssetDb, eventDb, playerHandle);
			descriptionLocalizeStringEvent.SetEmptyTextOverride(true);
		}

		public void Set(EntityHandle entityHandle, HelperData helperData, LocalizationSystem.State.IReadonly localizationRo, GenericLocalizationContext genericLocalizationContext, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
		{
			// The icon object is deactivated first, and no load is started when the helper has an
			// empty icon address.
			icon.gameObject.SetActive(false);
			if (!string.IsNullOrEmpty(helperData.AssetAddressIcon))
			{
				addressableSpriteHelper.StartSpriteLoad(helperData.AssetAddressIcon);
			}
			
			// The description key is resolved with the helper's runtime type, then receives the
			// localization state and the shared context as arguments.
			LocalizationHelper.SetLocalization(descriptionLocalizeStringEvent, helperData.DescriptionKey, helperData.GetType());
			LocalizationHelper.AddArgument(descriptionLocalizeStringEvent, localizationRo);
			LocalizationHelper.AddArgument(descriptionLocalizeStringEvent, genericLocalizationContext);

			label.color = Color.white;
		}

		public void Clear()
		{
			// Transparent colors blank the row without deactivating it. Set turns the label white
			// again.
			label.color = Color.clear;
			icon.color = Color.clear;

			addressableSpriteHelper.Clear();
		}
	}
}
