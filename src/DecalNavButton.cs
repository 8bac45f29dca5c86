/*
 * A face decal selector button with neighboring left and right navigation buttons. Initialize
 * stores the button's index and the index limit, then resets it to an empty, inactive state. Set
 * loads the decal icon through an addressable sprite helper, which Update advances every frame.
 * Set also switches the active styling and which nav buttons are visible. ApplyScreenInput turns
 * input signals into the selection and navigation callbacks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using UnityEngine.UI;

namespace LansaLix
{
	public sealed class DecalNavButton : MonoBehaviour
	{
		public CharacterFaceDecalData DecalData { get; private set; }

		[SerializeField] private List<InputIconUI> inputIconUIs = new List<InputIconUI>();

		[SerializeField] private GameUIButton mainButton;
		[SerializeField] private Image decalImage;
		[SerializeField] private GameUIButton leftNavButton;
		[SerializeField] private GameUIButton rightNavButton;
		
		[SerializeField] private Sprite navButtonDefaultSprite;
		[SerializeField] private SpriteState navButtonDefaultSpriteState;
		[SerializeField] private Sprite navButtonActiveSprite;
		[SerializeField] private SpriteState navButtonActiveSpriteState; 

		private readonly AddressableSpriteHelper addressableSpriteHelper = new AddressableSpriteHelper();

		private int selfIndex = -1;
		private int maxIndex = -1;

		public GameUIButton Autoplay_MainButton => mainButton;

		private bool isActive;

		public Action<int> OnMainButtonSelected;
		public Action<int> OnNavButtonSelected;
		
		public Action OnNavEnter;
		public Action OnNavExit;
		
		void Update()
		{
			addressableSpriteHelper.Update(decalImage);
		}

		public void Initialize(
			EntityHandle playerEntHandle,
			ClientAssetDB setClientAssetDb,
			EventDB setEventDb,
			int setSelfIndex,
			int setMaxIndex)
		{
			addressableSpriteHelper.Initialize(setClientAssetDb, setEventDb, playerEntHandle);
			selfIndex = setSelfIndex;
			maxIndex = setMaxIndex;

			// Starts with no decal and inactive, which hides the image, both nav buttons and the
			// input icons.
			Set(null, false);
		}

		public void Set(CharacterFaceDecalData decalData, bool setIsActive)
		{
			DecalData = decalData;
			
			addressableSpriteHelper.Clear();
			
			if (decalData != null)
			{
				addressableSpriteHelper.StartSpriteLoad(decalData.AssetAddressIcon);
			}
			else
			{
				decalImage.gameObject.SetActive(false);
			}

			// Left shows only if a higher index exists and right only if a lower one does. For
			// selfIndex 0 and maxIndex 3, left is shown (1 < 3) and right is hidden; for selfIndex
			// 2, left is hidden and right is shown.
			leftNavButton.gameObject.SetActive(setIsActive && (selfIndex + 1 < maxIndex));
			rightNavButton.gameObject.SetActive(setIsActive && selfIndex > 0);

			mainButton.Button.image.sprite = setIsActive ? navButtonActiveSprite : navButtonDefaultSprite;
			mainButton.Button.spriteState = setIsActive ? navButtonActiveSpriteState : navButtonDefaultSpriteState;
			
			if (setIsActive)
			{
				// Moving to the last sibling makes Unity UI draw the active button above the
				// others.
				transform.SetAsLastSibling();
			}
			
			foreach (var inputIconUI in inputIconUIs)
				inputIconUI.gameObject.SetActive(setIsActive);
			
			isActive = setIsActive;
		}

		/// <summary>
		/// Checks inputs in order: main button, left, right, then nav enter and exit, and returns
		/// true when the input is consumed. Shoulder buttons count only while active. NavExit fires
		/// OnNavExit but reports the input as not consumed.
		/// </summary>
		public bool ApplyScreenInput(InputSignal inputSignal)
		{
			if (mainButton.TryTrigger(inputSignal))
			{
				OnMainButtonSelected?.Invoke(selfIndex);
				return true;
			}
			
			if (leftNavButton.TryTrigger(inputSignal) ||
			    (isActive && inputSignal.GetDidPressThisFrame(GameInputName.LTGeneric)))
			{
				// Left reports +1 and right reports -1, which matches the index checks in Set.
				OnNavButtonSelected?.Invoke(1);
				return true;
			}

			// Like the left shoulder check, the right one requires a press this frame.
			if (rightNavButton.TryTrigger(inputSignal) ||
			    (isActive && inputSignal.GetDidPressThisFrame(GameInputName.RTGeneric)))
			{
				OnNavButtonSelected?.Invoke(-1);
				return true;
			}

			if (mainButton.IsGameUIComponent(inputSignal.GameUI))
			{
				switch (inputSignal.InputName)
				{
					case GameInputName.NavEnter:
						OnNavEnter?.Invoke();
						return true;
					case GameInputName.NavExit:
						OnNavExit?.Invoke();
						break;
				}
			}
			
			return false;
		}
	}
}
