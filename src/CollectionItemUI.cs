/*
 * Shows one entry of the collection grid by wrapping an InventoryItemUI and adding lock, rarity
 * and mastered visuals on top. Initialize must run before any Set overload. It hands the item
 * callbacks down, stores the player handle that Set asserts on, and records the art's starting
 * material so unlocking can restore it. Each Set overload shows the object and fills it from a
 * vestige, ability or consumable wrapper; only vestiges can show the mastered frame, and only
 * abilities hide the rarity background. PrepareForAnimation and Animate are the two animation
 * steps, called in that order.
 */
using System;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace LansaLix {
	public sealed class CollectionItemUI : MonoBehaviour {
		[SerializeField]
		private Material uiSpriteAdditiveMaterial;

		[SerializeField]
		private InventoryItemUI inventoryItemUI;

		[SerializeField]
		private Image lockIcon;

		[SerializeField]
		private Image rarityBg;

		[SerializeField]
		private Image art;

		[SerializeField]
		private Image masteredFrame;
		
		[SerializeField]
		private Image masteredEmphasis;

		[SerializeField]
		private PlayableDirector animationDirector;

		/// <summary>
		/// Starts invalid, so a Set call made before Initialize trips the assert.
		/// </summary>
		private EntityHandle playerEntHandle = EntityHandle.InvalidEntity;
		public AbilityData AbilityData => inventoryItemUI.AbilityData;
		public GameUIButton Button => inventoryItemUI.GetGameUIButton();
		public Selectable FirstGamepadSelectable => inventoryItemUI.GetGameUIButton().GetSelectable();
		public IItemable ItemData => inventoryItemUI.ItemData;

		/// <summary>
		/// These are read only during Initialize, and the delegate reference is copied then, so
		/// assigning them afterwards does not reach inventoryItemUI.
		/// </summary>
		public Action<InventoryItemUI> OnItemNavEntered;
		public Action<InventoryItemUI> OnItemSelected;
		public Action<InventoryItemUI> OnItemHovered;
		public Action OnItemUnhovered;

		private Material defaultMaterial;

		public void Initialize(EntityHandle setPlayerEntHandle, ClientAssetDB setClientAssetDb, EcsEventSystem.EventDB setEventDb) {
			inventoryItemUI.OnSelfNavEnter = OnItemNavEntered;
			inventoryItemUI.OnSelfSelected = OnItemSelected;
			inventoryItemUI.OnSelfHovered = OnItemHovered;
			inventoryItemUI.OnSelfUnhovered = OnItemUnhovered;
			inventoryItemUI.Initialize(InventoryLocation.None, setClientAssetDb, setEventDb,
				1f, 0.2f);
			inventoryItemUI.ResetItem();
			playerEntHandle = setPlayerEntHandle;
			// Captured here, before any UpdateLockedState call can swap in the additive material.
			defaultMaterial = art.material;
		}

		public void Set(PlayerCollectionsWrapper.VestigeWrapper vestigeWrapper) {
			Log.Assert(LogGroups.UI, playerEntHandle.IsValid);
			gameObject.SetActive(true);
			inventoryItemUI.SetStatelessItem(playerEntHandle, vestigeWrapper.equipmentData, 1L);
			rarityBg.gameObject.SetActive(true);
			UpdateLockedState(vestigeWrapper.isLocked);
			UpdateMasteredState(vestigeWrapper.isMastered);
		}

		public void Set(PlayerCollectionsWrapper.AbilityWrapper abilityWrapper) {
			Log.Assert(LogGroups.UI, playerEntHandle.IsValid);
			gameObject.SetActive(true);
			inventoryItemUI.SetUnlockedAbility(playerEntHandle, abilityWrapper.abilityData);
			rarityBg.gameObject.SetActive(false);
			UpdateLockedState(abilityWrapper.isLocked);
			UpdateMasteredState(false);
		}

		public void Set(PlayerCollectionsWrapper.ConsumableWrapper consumableWrapper) {
			Log.Assert(LogGroups.UI, playerEntHandle.IsValid);
			gameObject.SetActive(true);
			inventoryItemUI.SetStatelessItem(playerEntHandle, consumableWrapper.consumableData, 1L);
			rarityBg.gameObject.SetActive(true);
			UpdateLockedState(consumableWrapper.isLocked);
			UpdateMasteredState(false);
		}

		private void UpdateLockedState(bool isLocked) {
			// Locked items draw their art with the additive material instead of the material
			// captured at Initialize.
			art.material = isLocked ? uiSpriteAdditiveMaterial : defaultMaterial;
			lockIcon.gameObject.SetActive(isLocked);
		}

		private void UpdateMasteredState(bool isMastered) {
			masteredFrame.gameObject.SetActive(isMastered);
			// Restoring full white undoes the zero alpha left by PrepareForAnimation when the item
			// is set again.
			masteredFrame.color = Color.white;
		}

		public bool ApplyScreenInput(InputSignal inputSignal) {
			return inventoryItemUI.ApplyScreenInput(inputSignal);
		}

		/// <summary>
		/// Turns the frame and emphasis on but fully transparent, so they are active yet invisible
		/// before Animate runs.
		/// </summary>
		public void PrepareForAnimation() {
			masteredFrame.gameObject.SetActive(true);
			masteredEmphasis.gameObject.SetActive(true);
			
			masteredFrame.color = masteredFrame.color.SetAlpha(0f);
			masteredEmphasis.color = masteredEmphasis.color.SetAlpha(0f);
		}

		public void Animate() {
			animationDirector.gameObject.SetActive(true);
			animationDirector.Play();
		}
	}
}
