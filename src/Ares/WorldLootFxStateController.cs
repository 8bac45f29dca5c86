/*
 * Controls the visual effects of a dropped loot entity. It tints the mesh fresnel and one rarity
 * element to the loot's rarity, ties the intro FX to the Arrived and PickedUp states, and decides
 * when the loot can be interacted with. The loot controller is assigned from outside, its handle
 * copied to EntityHandle on VFX init, and the reference cleared on deinit.
 */
using System.Collections.Generic;
using UnityEngine;
using LansaLix.UI;

namespace LansaLix.Ares
{
	[AssertNotNullCustomAttribute]
	[AddComponentMenu("World Loot FxState Controller")]
	public sealed class WorldLootFxStateController
	:	WorldEntityFxStateController
	{
		/// <summary>
		/// Resolved once for the type; SetRarity writes it only on materials that declare this
		/// color property.
		/// </summary>
		private static int MeshRarityColorPropertyID = Shader.PropertyToID("_FresnelColor");

		[SerializeField]
		[Space]
		private LootFxType lootFxType = LootFxType.ItemNoRarity;

		[SerializeField]
		[Tooltip("Used to sync visual effect colors to Rarity standards")]
		[AssertNotNull]
		[Space]
		private RarityVisualData rarityVisualData = null;
		/// <summary>
		/// Exponent for the fresnel color: the color is scaled by 2 to this power, so 6 gives ×64
		/// and -10 gives ×1/1024.
		/// </summary>
		[SerializeField]
		[Range(-10f, 10f)]
		private float rarityColorIntensity = 6f;
		/// <summary>
		/// Replaces the alpha of the adjusted fresnel color, so alpha is not affected by the
		/// intensity.
		/// </summary>
		[SerializeField]
		[Range(0f, 1f)]
		private float rarityColorAlpha = 0f;

		private WorldLootController lootController;
		public WorldLootController LootController	
		{
			get => lootController;
			set
			{
				IEntityController = value;
				lootController = value;
			}
		}

		/// <summary>
		/// Reused buffer that GetComponentsInChildren fills in SetRarity, inactive children
		/// included.
		/// </summary>
		private List<FxElementLootDrop> elements = new List<FxElementLootDrop>();

		/// <summary>
		/// Looks for elements that colorize Loot to rarity
		/// </summary>
		/// <param name="rarity"></param>
		public void SetRarity(RarityType rarity, Renderer rendererVisuals)
		{
			Color color = rarityVisualData.GetColor(rarity);
			
			// The below MeshRarityColorPropertyID requires a material property named "_FresnelColor" on the shader used by the mesh renderer to apply rarity color.
			if(rendererVisuals != null && rendererVisuals.material != null && rendererVisuals.material.HasColor(MeshRarityColorPropertyID))
			{
				// Only colorize the fresnell outline, because uncolored base mesh is desired to see the foldout map
				Color colorFresnel = AdjustRarityColor(color);
				rendererVisuals.material.SetColor(MeshRarityColorPropertyID, colorFresnel);
			}
			
			switch(lootFxType)
			{
				case LootFxType.ItemWithRarity:
				{
					// Only the first PickupWithRarity element found is tinted because the loop
					// breaks after it; currency types tint no element.
					GetComponentsInChildren<FxElementLootDrop>(true, elements);
					foreach(var e in elements)
					{
						if(e.GetElementType() != FxElementLootDrop.ElementType.PickupWithRarity) { continue; }

						e.SetRarityColor(color);
						break;
					}
				}
				break;
				case LootFxType.Currency:
				case LootFxType.RunCurrency:
					break;
			}
		}
		
		private Color AdjustRarityColor(Color input)
		{
			// Example: intensity 6 and input (0.5, 0.25, 1) gives (32, 16, 64); the multiply
			// scales alpha too, which the next line overwrites.
			Color adjustedColor = input * Mathf.Pow(2, rarityColorIntensity);

			adjustedColor.a = rarityColorAlpha;
			return adjustedColor;
		}

		public LootFxType FxType { get=>lootFxType; }

		public FxIntroLoot BoundLootIntroFxController => BoundIntroFxController as FxIntroLoot;

		public override void VfxSystemInitController(VisualEffectsSystem.State.IFxRequest fxRequest = null, VisualEffectsSystem.Components comps = null)
		{
			OnVfxSystemInitInternal(fxRequest, comps);
			if(LootController != null)
			{
				// Set after the base init, so the loot controller's handle takes precedence.
				EntityHandle = LootController.EntityHandle;
			}
		}
		
		public override void VfxSystemDeinitController()
		{
			LootController = null;
			OnVfxSystemDeinitInternal();
		}

		public override void Despawn()
		{
			if(IsSpawned)
			{
				// The bound intro FX is despawned before this controller's own despawn.
				BoundLootIntroFxController?.Despawn(true);
				OnDespawnInternal();
			}
		}
		
		public override void OnFxStateActivated(FxState fxState)
		{
			switch(fxState)
			{
				case FxState.Arrived:
					BoundLootIntroFxController?.PlayLootRevealFx();
					break;
				case FxState.PickedUp:
					BoundLootIntroFxController?.Despawn(true);
					break;
				case FxState.Spawn:
					break;
			}
		}
		
		public override void NotifyEcsEvent(EcsEventSystem.Event evt, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
		{
		}

		public override bool CanInteract
		{
			get
			{
				if(IsSpawned)
				{
					switch(lootFxType)
					{
						case LootFxType.RunCurrency:
						case LootFxType.Currency:
							// Currency becomes interactable as soon as it has arrived, other loot
							// only once Available; unspawned loot never is.
							return IsFxStateActive(FxState.Arrived) || IsFxStateActive(FxState.Available);
						default:
							return IsFxStateActive(FxState.Available);
					}
				}
				return false;
			}
		}

		public override void SetIntroStateCompleted()
		{
			// HACK: just force activate both since we don't have any propaget up feature to know state is really UIValuePopUp
			ActivateFxState(FxState.Arrived, PredictionId.Invalid, FxStateOption.ExclusiveActivation | FxStateOption.OnlyIfNeverActivated);
			// Available is activated persistently and Arrived is not; OnlyIfNeverActivated keeps
			// later calls from activating either again.
			ActivateFxState(FxState.Available, PredictionId.Invalid, FxStateOption.PersistentActivation | FxStateOption.ExclusiveActivation | FxStateOption.OnlyIfNeverActivated);
		}
	}
}
