/*
 * Drives an inventory hand panel of nine slot widgets: seven accessory slots and two world-item
 * slots. It forwards each slot's events to public actions, filtered by a shared swap interaction
 * mode. Initialize must run first: it sets each slot's callbacks to the private handlers and binds
 * the slot to its paperdoll location. SetItem then fills individual slots. SetSwapInteractionType
 * and SetForVestigeAction set the mode and the per-slot swap highlights that ItemSelected later
 * reads. ApplyScreenInput offers each input to the slots in a fixed order until one consumes it,
 * unless the panel is locked or another swap is in progress.
 */
using System;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using WorldHandle = LansaLix.Ares.WorldHandle;
namespace LansaLix
{
public sealed class InventoryHandScreenVisual : BaseScreenVisual
{
	/// <summary>
	/// Name returned by GetResourceName.
	/// </summary>
	public const string ResourceName = "InventoryHandScreenVisual";

	/// <summary>
	/// Exposed unchanged through CombatOnlyConsumableWarningNotifTextKey; nothing in this class
	/// reads it otherwise.
	/// </summary>
	[SerializeField]
	[Localize(false)]
	private string combatOnlyConsumableWarningNotifTextKey = String.Empty;

	/// <summary>
	/// Accessory slots 1 to 7 pair in order with PaperdollLocationType.Accessory1–7 and
	/// BottomHudLocation.Vestige1–7. That numeric order is also the scan order in the lookup
	/// methods below.
	/// </summary>
	[SerializeField]
	private InventoryItemUI accessoryItem1;

	[SerializeField]
	private InventoryItemUI accessoryItem2;

	[SerializeField]
	private InventoryItemUI accessoryItem3;

	[SerializeField]
	private InventoryItemUI accessoryItem4;

	[SerializeField]
	private InventoryItemUI accessoryItem5;

	[SerializeField]
	private InventoryItemUI accessoryItem6;

	[SerializeField]
	private InventoryItemUI accessoryItem7;

	/// <summary>
	/// The two world-item slots pair with PaperdollLocationType.WorldItem1/2 and
	/// BottomHudLocation.Consumable1/2. ItemDragEnded and TryGetHoveredInventoryItemUI recognise
	/// them by reference.
	/// </summary>
	[SerializeField]
	private InventoryItemUI worldItem1;

	[SerializeField]
	private InventoryItemUI worldItem2;

	/// <summary>
	/// Only exposed through UseFailSound; this class never plays it.
	/// </summary>
	[SerializeField]
	private FMODUnity.EventReference useFailSound;

	/// <summary>
	/// Shown or hidden by SetGamepadIconAvailabilityFromCharacterClass.
	/// </summary>
	[SerializeField]
	private InputIconUI inputIconUI;

	/// <summary>
	/// Public delegate fields: assigning replaces the subscriber, and each invoke uses ?. so an
	/// unassigned action is a no-op.
	/// </summary>
	public Action<InventoryItemUI> OnItemSelected;

	public Action<InventoryItemUI> OnItemSwapRequested;

	/// <summary>
	/// Receives the selected slot plus the interactable handle stored by SetForVestigeAction.
	/// </summary>
	public Action<InventoryItemUI, EntityHandle> OnItemActionRequested;

	/// <summary>
	/// The bool is true when the selected item could be dropped, meaning its equipment data allows
	/// it and the slot is not forced undroppable.
	/// </summary>
	public Action<bool> OnItemActionFailedFilter;

	public Action<InventoryItemUI> OnItemDetailsRequested;

	public Action<IItemable, EntityHandle> OnItemHovered;

	public Action OnItemUnhovered;

	public Action<InventoryItemUI> OnItemDragStarted;

	/// <summary>
	/// The bool is true when the dragged slot is worldItem1 or worldItem2.
	/// </summary>
	public Action<InventoryItemUI, bool> OnItemDragEnded;

	public Action<InventoryItemUI> OnItemGamepadDropped;

	public Action<IItemable, EntityHandle> OnItemPinged;

	/// <summary>
	/// Written by SetSwapInteractionType and SetForVestigeAction. Every selection, details and drag
	/// handler reads it to decide which action fires, and ApplyScreenInput rejects input while it
	/// is SwappingOther.
	/// </summary>
	private SwapInteractionType swapInteractionType;

	/// <summary>
	/// Assigned only in SetForVestigeAction and kept until that method runs again. ItemSelected
	/// reads it only in Action mode.
	/// </summary>
	private EntityHandle actionInteractableHandle;

	/// <summary>
	/// When true, ApplyScreenInput returns false before any slot sees the input.
	/// </summary>
	private bool isLocked;

	public string CombatOnlyConsumableWarningNotifTextKey => combatOnlyConsumableWarningNotifTextKey;

	public FMODUnity.EventReference UseFailSound => useFailSound;

	public override string GetResourceName()
	{
		return ResourceName;
	}

	/// <summary>
	/// Builds one Paperdoll inventory location per slot from its PaperdollLocationType and passes
	/// the asset DB, event DB and hold-to-press durations through unchanged.
	/// </summary>
	public void Initialize(ClientAssetDB setClientAssetDb, EcsEventSystem.EventDB setEventDb, float setHoldToPressButtonDuration, float setHoldToPressMinimumButtonDuration)
	{
		InitializeInventoryItem(new InventoryLocation(InventoryLocationType.Paperdoll, PaperdollLocationTypeHelper.ToLocationIndex(PaperdollLocationType.Accessory1)), accessoryItem1, setClientAssetDb, setEventDb, setHoldToPressButtonDuration, setHoldToPressMinimumButtonDuration);
		InitializeInventoryItem(new InventoryLocation(InventoryLocationType.Paperdoll, PaperdollLocationTypeHelper.ToLocationIndex(PaperdollLocationType.Accessory2)), accessoryItem2, setClientAssetDb, setEventDb, setHoldToPressButtonDuration, setHoldToPressMinimumButtonDuration);
		InitializeInventoryItem(new InventoryLocation(InventoryLocationType.Paperdoll, PaperdollLocationTypeHelper.ToLocationIndex(PaperdollLocationType.Accessory3)), accessoryItem3, setClientAssetDb, setEventDb, setHoldToPressButtonDuration, setHoldToPressMinimumButtonDuration);
		InitializeInventoryItem(new InventoryLocation(InventoryLocationType.Paperdoll, PaperdollLocationTypeHelper.ToLocationIndex(PaperdollLocationType.Accessory4)), accessoryItem4, setClientAssetDb, setEventDb, setHoldToPressButtonDuration, setHoldToPressMinimumButtonDuration);
		InitializeInventoryItem(new InventoryLocation(InventoryLocationType.Paperdoll, PaperdollLocationTypeHelper.ToLocationIndex(PaperdollLocationType.Accessory5)), accessoryItem5, setClientAssetDb, setEventDb, setHoldToPressButtonDuration, setHoldToPressMinimumButtonDuration);
		InitializeInventoryItem(new InventoryLocation(InventoryLocationType.Paperdoll, PaperdollLocationTypeHelper.ToLocationIndex(PaperdollLocationType.Accessory6)), accessoryItem6, setClientAssetDb, setEventDb, setHoldToPressButtonDuration, setHoldToPressMinimumButtonDuration);
		InitializeInventoryItem(new InventoryLocation(InventoryLocationType.Paperdoll, PaperdollLocationTypeHelper.ToLocationIndex(PaperdollLocationType.Accessory7)), accessoryItem7, setClientAssetDb, setEventDb, setHoldToPressButtonDuration, setHoldToPressMinimumButtonDuration);
		InitializeInventoryItem(new InventoryLocation(InventoryLocationType.Paperdoll, PaperdollLocationTypeHelper.ToLocationIndex(PaperdollLocationType.WorldItem1)), worldItem1, setClientAssetDb, setEventDb, setHoldToPressButtonDuration, setHoldToPressMinimumButtonDuration);
		InitializeInventoryItem(new InventoryLocation(InventoryLocationType.Paperdoll, PaperdollLocationTypeHelper.ToLocationIndex(PaperdollLocationType.WorldItem2)), worldItem2, setClientAssetDb, setEventDb, setHoldToPressButtonDuration, setHoldToPressMinimumButtonDuration);
	}

	/// <summary>
	/// Callbacks are assigned with = before the slot's own Initialize. A repeated Initialize
	/// therefore replaces the handlers instead of stacking them.
	/// </summary>
	private void InitializeInventoryItem(InventoryLocation invLocation, InventoryItemUI inventoryItemUi, ClientAssetDB setClientAssetDb, EcsEventSystem.EventDB setEventDb, float setHoldToPressButtonDuration, float setHoldToPressMinimumButtonDuration)
	{
		inventoryItemUi.OnSelfSelected = ItemSelected;
		inventoryItemUi.OnSelfDetailsRequested = ItemDetailsRequested;
		inventoryItemUi.OnSelfHovered = ItemHovered;
		inventoryItemUi.OnSelfUnhovered = ItemUnhovered;
		inventoryItemUi.OnSelfDragBegin = ItemDragStarted;
		inventoryItemUi.OnSelfDragEnd = ItemDragEnded;
		inventoryItemUi.OnSelfGamepadDrop = ItemGamepadDropped;
		inventoryItemUi.OnSelfPinged = ItemPinged;
		inventoryItemUi.Initialize(invLocation, setClientAssetDb, setEventDb, setHoldToPressButtonDuration, setHoldToPressMinimumButtonDuration);
	}

	/// <summary>
	/// Only stores the flag; ApplyScreenInput is where it takes effect.
	/// </summary>
	public override void SetLocked(bool setLocked)
	{
		isLocked = setLocked;
	}

	/// <summary>
	/// Clears all nine slots. The swap mode, swap highlights and stored interactable handle are
	/// left as they were.
	/// </summary>
	public void ResetInventoryArea()
	{
		accessoryItem1.ResetItem();
		accessoryItem2.ResetItem();
		accessoryItem3.ResetItem();
		accessoryItem4.ResetItem();
		accessoryItem5.ResetItem();
		accessoryItem6.ResetItem();
		accessoryItem7.ResetItem();
		worldItem1.ResetItem();
		worldItem2.ResetItem();
	}

	/// <summary>
	/// Slots whose item entity handle is invalid are ignored. Otherwise the current swap mode picks
	/// one of three outcomes: swap request, vestige action or plain selection.
	/// </summary>
	private void ItemSelected(InventoryItemUI item)
	{
		if (item.ItemEntityHandle.IsValid)
		{
			if (swapInteractionType == SwapInteractionType.ActivelySwapping)
			{
				OnItemSwapRequested?.Invoke(item);
			}
			else if (swapInteractionType == SwapInteractionType.Action)
			{
				// Only a slot that passed SetForVestigeAction's filter, with a valid interactable
				// handle, triggers the action. Any other slot reports a failure with its drop
				// eligibility instead. For example, EquipmentData with CanDrop false gives false,
				// while a non-equipment item gives just !ForceCannotDrop.
				if (item.GetSwapHighlighted() && actionInteractableHandle.IsValid)
				{
					OnItemActionRequested?.Invoke(item, actionInteractableHandle);
					return;
				}
				bool allow = true;
				if (item.ItemData is EquipmentData equipmentData)
				{
					allow = equipmentData.CanDrop;
				}
				OnItemActionFailedFilter?.Invoke(allow && !item.ForceCannotDrop);
			}
			else
			{
				OnItemSelected?.Invoke(item);
			}
		}
	}

	/// <summary>
	/// Scans accessory slots 1 to 7 for the first that holds an item with CanDrop set and
	/// ForceCannotDrop clear. Example: slot 1 empty, slot 2 with CanDrop false, slot 3 droppable
	/// gives Vestige3. When none qualifies it falls back to Vestige1, so that result alone does not
	/// prove slot 1 qualifies.
	/// </summary>
	public BottomHudLocation GetFirstValidSwappableVestigeLocation()
	{
		if (accessoryItem1.ItemData != null && accessoryItem1.ItemData.CanDrop && !accessoryItem1.ForceCannotDrop)
		{
			return BottomHudLocation.Vestige1;
		}
		if (accessoryItem2.ItemData != null && accessoryItem2.ItemData.CanDrop && !accessoryItem2.ForceCannotDrop)
		{
			return BottomHudLocation.Vestige2;
		}
		if (accessoryItem3.ItemData != null && accessoryItem3.ItemData.CanDrop && !accessoryItem3.ForceCannotDrop)
		{
			return BottomHudLocation.Vestige3;
		}
		if (accessoryItem4.ItemData != null && accessoryItem4.ItemData.CanDrop && !accessoryItem4.ForceCannotDrop)
		{
			return BottomHudLocation.Vestige4;
		}
		if (accessoryItem5.ItemData != null && accessoryItem5.ItemData.CanDrop && !accessoryItem5.ForceCannotDrop)
		{
			return BottomHudLocation.Vestige5;
		}
		if (accessoryItem6.ItemData != null && accessoryItem6.ItemData.CanDrop && !accessoryItem6.ForceCannotDrop)
		{
			return BottomHudLocation.Vestige6;
		}
		if (accessoryItem7.ItemData != null && accessoryItem7.ItemData.CanDrop && !accessoryItem7.ForceCannotDrop)
		{
			return BottomHudLocation.Vestige7;
		}
		return BottomHudLocation.Vestige1;
	}

	/// <summary>
	/// Same rule as the vestige lookup over the two world-item slots, falling back to Consumable1
	/// when neither qualifies.
	/// </summary>
	public BottomHudLocation GetFirstValidSwappableConsumableLocation()
	{
		if (worldItem1.ItemData != null && worldItem1.ItemData.CanDrop && !worldItem1.ForceCannotDrop)
		{
			return BottomHudLocation.Consumable1;
		}
		if (worldItem2.ItemData != null && worldItem2.ItemData.CanDrop && !worldItem2.ForceCannotDrop)
		{
			return BottomHudLocation.Consumable2;
		}
		return BottomHudLocation.Consumable1;
	}

	/// <summary>
	/// Details are offered only in Default mode and only for a slot with a valid item entity
	/// handle.
	/// </summary>
	private void ItemDetailsRequested(InventoryItemUI item)
	{
		if (item.ItemEntityHandle.IsValid && swapInteractionType == SwapInteractionType.Default)
		{
			OnItemDetailsRequested?.Invoke(item);
		}
	}

	/// <summary>
	/// Empty slots (null ItemData) raise nothing. The entity handle is forwarded as read, without a
	/// validity check.
	/// </summary>
	private void ItemHovered(InventoryItemUI item)
	{
		IItemable itemData = item.ItemData;
		EntityHandle itemEntityHandle = item.ItemEntityHandle;
		if (itemData != null)
		{
			OnItemHovered?.Invoke(itemData, itemEntityHandle);
		}
	}

	/// <summary>
	/// Forwarded regardless of swap mode or slot contents.
	/// </summary>
	private void ItemUnhovered()
	{
		OnItemUnhovered?.Invoke();
	}

	/// <summary>
	/// Drag start, gamepad drop and drag end all require a filled slot and Default mode, so no drag
	/// can begin or end mid-swap.
	/// </summary>
	private void ItemDragStarted(InventoryItemUI item)
	{
		if (item.ItemData != null && swapInteractionType == SwapInteractionType.Default)
		{
			OnItemDragStarted?.Invoke(item);
		}
	}

	private void ItemGamepadDropped(InventoryItemUI item)
	{
		if (item.ItemData != null && swapInteractionType == SwapInteractionType.Default)
		{
			OnItemGamepadDropped?.Invoke(item);
		}
	}

	private void ItemDragEnded(InventoryItemUI item)
	{
		if (item.ItemData != null && swapInteractionType == SwapInteractionType.Default)
		{
			OnItemDragEnded?.Invoke(item, item == worldItem1 || item == worldItem2);
		}
	}

	/// <summary>
	/// Unlike selection and drag, pinging does not depend on the swap mode.
	/// </summary>
	private void ItemPinged(InventoryItemUI item)
	{
		IItemable itemData = item.ItemData;
		EntityHandle itemEntityHandle = item.ItemEntityHandle;
		if (itemData != null)
		{
			OnItemPinged?.Invoke(itemData, itemEntityHandle);
		}
	}

	/// <summary>
	/// Routes the item to the slot matching paperdollLocation. Any location outside the nine slots
	/// maps to null and is ignored.
	/// </summary>
	public void SetItem(EntityHandle ownerEntHandle, WorldHandle.Handle<WorldHandle.Inventory> inventoryHandle, EntityHandle itemEntHandle, IItemable itemData, PaperdollLocationType paperdollLocation, BottomHudLocation currentBottomHudLocation, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
	{
		InventoryItemUI inventoryItemUI = paperdollLocation switch
		{
			PaperdollLocationType.Accessory1 => accessoryItem1, 
			PaperdollLocationType.Accessory2 => accessoryItem2, 
			PaperdollLocationType.Accessory3 => accessoryItem3, 
			PaperdollLocationType.Accessory4 => accessoryItem4, 
			PaperdollLocationType.Accessory5 => accessoryItem5, 
			PaperdollLocationType.Accessory6 => accessoryItem6, 
			PaperdollLocationType.Accessory7 => accessoryItem7, 
			PaperdollLocationType.WorldItem1 => worldItem1, 
			PaperdollLocationType.WorldItem2 => worldItem2, 
			_ => null, 
		};
		if (!(inventoryItemUI == null))
		{
			bool setGamepadHighlighted = false;
			// The slot gets the gamepad highlight only when the current bottom HUD location
			// resolves to this same paperdoll location.
			if (BottomHudLocationHelper.IsInventoryItem(currentBottomHudLocation, out var invItem))
			{
				setGamepadHighlighted = paperdollLocation == invItem;
			}
			bool setMasteryHighlight = false;
			// -1 stays when the item is not equipment or names no status effect. Otherwise it
			// becomes the owner's stack count for that effect.
			int setStacks = -1;
			if (itemData is EquipmentData equipmentData)
			{
				setMasteryHighlight = InventoryDBHelper.IsVestigeMastered(ownerEntHandle, equipmentData, worldEngineRo, worldStateRo, assetLibrary);
				string optionalStatusEffectNumeralReferenceGuid = equipmentData.OptionalStatusEffectNumeralReferenceGuid;
				if (!string.IsNullOrEmpty(optionalStatusEffectNumeralReferenceGuid))
				{
					setStacks = worldStateRo.GetStatusEffectDBRo().GetNumStacks(ownerEntHandle, optionalStatusEffectNumeralReferenceGuid);
				}
			}
			// ForceCannotDrop is looked up per owner and inventory handle, not per item, and
			// handed to the slot with the item.
			inventoryItemUI.SetEquipment(inventoryHandle, setStacks, itemEntHandle, itemData, worldStateRo.GetInventoryDBRo().GetForceCannotDrop(ownerEntHandle, inventoryHandle));
			inventoryItemUI.SetGamepadHighlighted(setGamepadHighlighted);
			inventoryItemUI.SetHudMasteryFrame(setMasteryHighlight);
		}
	}

	/// <summary>
	/// With no equipment the type is NONE, so every slot loses its swap highlight. For an
	/// accessory, accessory slots light up when their equipment can drop and the slot is not
	/// forced. For a world item, both world slots light up whatever they hold.
	/// </summary>
	public void SetSwapInteractionType(SwapInteractionType setSwapInteractionType, EquipmentData equipmentData = null)
	{
		swapInteractionType = setSwapInteractionType;
		EquipmentType equipmentType = equipmentData?.EquipmentType ?? EquipmentType.NONE;
		bool isAccessory = equipmentType == EquipmentType.Accessory;
		SetHighlightedIfFilterPasses(accessoryItem1, isAccessory, allowUntouchable: false);
		SetHighlightedIfFilterPasses(accessoryItem2, isAccessory, allowUntouchable: false);
		SetHighlightedIfFilterPasses(accessoryItem3, isAccessory, allowUntouchable: false);
		SetHighlightedIfFilterPasses(accessoryItem4, isAccessory, allowUntouchable: false);
		SetHighlightedIfFilterPasses(accessoryItem5, isAccessory, allowUntouchable: false);
		SetHighlightedIfFilterPasses(accessoryItem6, isAccessory, allowUntouchable: false);
		SetHighlightedIfFilterPasses(accessoryItem7, isAccessory, allowUntouchable: false);
		worldItem1.SetSwapHighlighted(equipmentType == EquipmentType.WorldItem);
		worldItem2.SetSwapHighlighted(equipmentType == EquipmentType.WorldItem);
	}

	/// <summary>
	/// Puts the panel in Action mode. Accessories that pass the rarity and drop filters are
	/// highlighted, and the world slots are cleared. ItemSelected later requires a highlight plus
	/// the stored handle.
	/// </summary>
	public void SetForVestigeAction(RarityType minRarity, RarityType maxRarity, bool allowUntouchable, EntityHandle setActionInteractableHandle)
	{
		swapInteractionType = SwapInteractionType.Action;
		SetHighlightedIfFilterPasses(accessoryItem1, minRarity, maxRarity, allowUntouchable);
		SetHighlightedIfFilterPasses(accessoryItem2, minRarity, maxRarity, allowUntouchable);
		SetHighlightedIfFilterPasses(accessoryItem3, minRarity, maxRarity, allowUntouchable);
		SetHighlightedIfFilterPasses(accessoryItem4, minRarity, maxRarity, allowUntouchable);
		SetHighlightedIfFilterPasses(accessoryItem5, minRarity, maxRarity, allowUntouchable);
		SetHighlightedIfFilterPasses(accessoryItem6, minRarity, maxRarity, allowUntouchable);
		SetHighlightedIfFilterPasses(accessoryItem7, minRarity, maxRarity, allowUntouchable);
		worldItem1.SetSwapHighlighted(setSwapHighlighted: false);
		worldItem2.SetSwapHighlighted(setSwapHighlighted: false);
		actionInteractableHandle = setActionInteractableHandle;
	}

	private void SetHighlightedIfFilterPasses(InventoryItemUI item, bool isAccessory, bool allowUntouchable)
	{
		if (isAccessory && item.ItemData is EquipmentData equipmentData)
		{
			// allowUntouchable lets equipment with CanDrop false pass, but a slot's
			// ForceCannotDrop still blocks it.
			item.SetSwapHighlighted((allowUntouchable || equipmentData.CanDrop) && !item.ForceCannotDrop);
		}
		else
		{
			item.SetSwapHighlighted(setSwapHighlighted: false);
		}
	}

	private void SetHighlightedIfFilterPasses(InventoryItemUI item, RarityType minRarity, RarityType maxRarity, bool allowUntouchable)
	{
		if (item.ItemData is EquipmentData equipmentData)
		{
			RarityType rarity = equipmentData.Rarity;
			// A None bound disables that side of the range, and enum values compare by their
			// underlying order. Example: a set minRarity with maxRarity None highlights every
			// equipped accessory at or above minRarity that also passes the drop filter.
			bool passesRarityFilter = (minRarity == RarityType.None || rarity >= minRarity) && (maxRarity == RarityType.None || rarity <= maxRarity);
			bool passesDropFilter = (allowUntouchable || equipmentData.CanDrop) && !item.ForceCannotDrop;
			item.SetSwapHighlighted(passesRarityFilter && passesDropFilter);
		}
		else
		{
			item.SetSwapHighlighted(setSwapHighlighted: false);
		}
	}

	/// <summary>
	/// Later checks overwrite earlier ones, so if several slots report hovered, the last in order
	/// wins. isWorldItem stays true once either world slot matches.
	/// </summary>
	public bool TryGetHoveredInventoryItemUI(out InventoryItemUI hoveredItem, out bool isWorldItem)
	{
		hoveredItem = null;
		isWorldItem = false;
		if (accessoryItem1.IsHovered)
		{
			hoveredItem = accessoryItem1;
		}
		if (accessoryItem2.IsHovered)
		{
			hoveredItem = accessoryItem2;
		}
		if (accessoryItem3.IsHovered)
		{
			hoveredItem = accessoryItem3;
		}
		if (accessoryItem4.IsHovered)
		{
			hoveredItem = accessoryItem4;
		}
		if (accessoryItem5.IsHovered)
		{
			hoveredItem = accessoryItem5;
		}
		if (accessoryItem6.IsHovered)
		{
			hoveredItem = accessoryItem6;
		}
		if (accessoryItem7.IsHovered)
		{
			hoveredItem = accessoryItem7;
		}
		if (worldItem1.IsHovered)
		{
			hoveredItem = worldItem1;
			isWorldItem = true;
		}
		if (worldItem2.IsHovered)
		{
			hoveredItem = worldItem2;
			isWorldItem = true;
		}
		return hoveredItem != null;
	}

	/// <summary>
	/// True when any of the nine slots carries the gamepad highlight, checked in slot order.
	/// </summary>
	public bool IsGamepadHighlighted()
	{
		if (accessoryItem1.IsGamepadHighlighted)
		{
			return true;
		}
		if (accessoryItem2.IsGamepadHighlighted)
		{
			return true;
		}
		if (accessoryItem3.IsGamepadHighlighted)
		{
			return true;
		}
		if (accessoryItem4.IsGamepadHighlighted)
		{
			return true;
		}
		if (accessoryItem5.IsGamepadHighlighted)
		{
			return true;
		}
		if (accessoryItem6.IsGamepadHighlighted)
		{
			return true;
		}
		if (accessoryItem7.IsGamepadHighlighted)
		{
			return true;
		}
		if (worldItem1.IsGamepadHighlighted)
		{
			return true;
		}
		if (worldItem2.IsGamepadHighlighted)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Toggles the whole icon GameObject rather than changing the icon it shows.
	/// </summary>
	public void SetGamepadIconAvailabilityFromCharacterClass(bool isAvailable)
	{
		inputIconUI.gameObject.SetActive(isAvailable);
	}

	/// <summary>
	/// The lock and the SwappingOther mode are checked before any slot. After that, slots get the
	/// input in order (accessories 1–7, then world items 1–2), and the first that returns true
	/// consumes it.
	/// </summary>
	public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
	{
		if (isLocked)
		{
			return false;
		}
		if (swapInteractionType == SwapInteractionType.SwappingOther)
		{
			return false;
		}
		if (accessoryItem1.ApplyScreenInput(inputSignal))
		{
			return true;
		}
		if (accessoryItem2.ApplyScreenInput(inputSignal))
		{
			return true;
		}
		if (accessoryItem3.ApplyScreenInput(inputSignal))
		{
			return true;
		}
		if (accessoryItem4.ApplyScreenInput(inputSignal))
		{
			return true;
		}
		if (accessoryItem5.ApplyScreenInput(inputSignal))
		{
			return true;
		}
		if (accessoryItem6.ApplyScreenInput(inputSignal))
		{
			return true;
		}
		if (accessoryItem7.ApplyScreenInput(inputSignal))
		{
			return true;
		}
		if (worldItem1.ApplyScreenInput(inputSignal))
		{
			return true;
		}
		if (worldItem2.ApplyScreenInput(inputSignal))
		{
			return true;
		}
		return false;
	}
}
}
