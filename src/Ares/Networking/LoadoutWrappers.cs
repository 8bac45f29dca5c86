/*
 * Serializable loadout and appearance data for a character: cosmetics per class, trinkets with the
 * classes they are equipped on, raw integer colors and face decals, and inventory items. The
 * JsonProperty attributes pin each field to a short key, and CharacterPresetWrapper and
 * ResetCharacterAppearanceWrapper use the same keys for the fields they share. InventoryItem holds
 * four kinds of wrapper and works out which one describes the item when it is read.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking;

[Serializable]
public sealed class CosmeticItem
{
	[JsonProperty("id")]
	public string cosmeticGuid = string.Empty;

	[JsonProperty("sl")]
	public CosmeticSlotType attachedSlot;

	public string GetCosmeticGuid()
	{
		return cosmeticGuid;
	}

	public CosmeticSlotType GetAttachedSlot()
	{
		return attachedSlot;
	}
}
[Serializable]
public sealed class ClassCosmeticItems
{
	[JsonProperty("cls")]
	public CharacterClassType characterClassType;

	[JsonProperty("cmi")]
	public CosmeticItem[] cosmeticItems = new CosmeticItem[0];
}
[Serializable]
public sealed class TrinketItem
{
	[JsonProperty("id")]
	public string trinketGuid = string.Empty;

	[JsonProperty("eq")]
	public bool isEquipped;

	[JsonProperty("eqc")]
	public string[] equippedClasses = new string[0];

	public string GetTrinketGuid()
	{
		return trinketGuid;
	}

	public bool GetIsEquipped(string classGuid)
	{
		// Tests membership in equippedClasses only and never consults isEquipped, so an item can
		// report equipped for a class while isEquipped is false.
		return IEnumerableUtility.Contains(equippedClasses, classGuid);
	}

	public IReadOnlyList<string> GetEquippedClasses()
	{
		// Hands back the array itself through a read-only list view, not a copy.
		return equippedClasses;
	}
}
[Serializable]
public sealed class FixColor3Raw
{
	[JsonProperty("r")]
	public int redRaw;

	[JsonProperty("g")]
	public int greenRaw;

	[JsonProperty("b")]
	public int blueRaw;

	public FixColor3Raw()
	{
	}

	public FixColor3Raw(int setRedRaw, int setGreenRaw, int setBlueRaw)
	{
		redRaw = setRedRaw;
		greenRaw = setGreenRaw;
		blueRaw = setBlueRaw;
	}
}
[Serializable]
public sealed class CharacterFaceDecalRaw
{
	[JsonProperty("id")]
	public string dataId = string.Empty;

	[JsonProperty("px")]
	public int posXRaw;

	[JsonProperty("py")]
	public int posYRaw;

	[JsonProperty("r")]
	public int rotationRaw;

	[JsonProperty("s")]
	public int scaleRaw;

	[JsonProperty("dt")]
	public FixColor3Raw decalTintRaw = new FixColor3Raw();

	[JsonProperty("ed")]
	public bool isMirrored;

	/// <summary>
	/// Stays at -1 unless the constructor or the JSON sets it.
	/// </summary>
	[JsonProperty("in")]
	public int sortIndex = -1;

	public CharacterFaceDecalRaw()
	{
	}

	public CharacterFaceDecalRaw(string setDataId, int setPosXRaw, int setPosYRaw, int setRotationRaw, int setScaleRaw, FixColor3Raw setDecalTintRaw, bool setIsMirrored, int setSortIndex)
	{
		dataId = setDataId;
		posXRaw = setPosXRaw;
		posYRaw = setPosYRaw;
		rotationRaw = setRotationRaw;
		scaleRaw = setScaleRaw;
		decalTintRaw = setDecalTintRaw;
		isMirrored = setIsMirrored;
		sortIndex = setSortIndex;
	}
}
[Serializable]
public sealed class InventoryItem
{
	[JsonProperty("loc")]
	public InventoryLocation location = InventoryLocation.None;

	/// <summary>
	/// A new item starts with a stack count of 1 and location None.
	/// </summary>
	[JsonProperty("stk")]
	public int stackCount = 1;

	/// <summary>
	/// All four wrappers start non-null, so GetInventoryItemWrapper decides by IsEmpty rather than
	/// by null.
	/// </summary>
	[JsonProperty("equ")]
	public EquipmentWrapper equipmentWrapper = new EquipmentWrapper();

	[JsonProperty("pla")]
	public PlainItemWrapper plainItemWrapper = new PlainItemWrapper();

	[JsonProperty("qst")]
	public QuestRewardLootPackWrapper questRewardLootPackWrapper = new QuestRewardLootPackWrapper();

	[JsonProperty("rec")]
	public PlayerRecordLootPackWrapper playerRecordLootPackWrapper = new PlayerRecordLootPackWrapper();

	/// <summary>
	/// Checks the wrappers in a fixed priority: equipment, plain item, quest reward pack, then
	/// player record pack. It returns the first one that is non-null and not IsEmpty, so if several
	/// are filled the later ones are ignored. When none is filled, it logs a warning and returns
	/// null.
	/// </summary>
	public IInventoryItemWrapper GetInventoryItemWrapper()
	{
		if (equipmentWrapper != null && !equipmentWrapper.IsEmpty())
		{
			return equipmentWrapper;
		}
		if (plainItemWrapper != null && !plainItemWrapper.IsEmpty())
		{
			return plainItemWrapper;
		}
		if (questRewardLootPackWrapper != null && !questRewardLootPackWrapper.IsEmpty())
		{
			return questRewardLootPackWrapper;
		}
		if (playerRecordLootPackWrapper != null && !playerRecordLootPackWrapper.IsEmpty())
		{
			return playerRecordLootPackWrapper;
		}
		Log.Warning(LogGroups.Networking, "GetInventoryItemWrapper: Unknown item type");
		return null;
	}

	public string GetDataId()
	{
		// Falls back to an empty string when no wrapper resolves; likewise GetEntityType falls
		// back to EntityType.None and GetItemLevel to 1.
		return GetInventoryItemWrapper()?.GetFirstDataId() ?? string.Empty;
	}

	public EntityType GetEntityType()
	{
		return GetInventoryItemWrapper()?.GetEntityType() ?? EntityType.None;
	}

	public int GetItemLevel()
	{
		return GetInventoryItemWrapper()?.GetFirstItemLevel() ?? 1;
	}
}
public sealed class CharacterPresetWrapper
{
	/// <summary>
	/// The three HasValue flags are stored apart from the tint and decal fields below, which keep
	/// their own defaults whatever a flag holds.
	/// </summary>
	[JsonProperty("chv")]
	public bool characterBodyTintRawHasValue;

	[JsonProperty("hhv")]
	public bool characterHairTintsRawHasValue;

	[JsonProperty("dhv")]
	public bool characterFaceDecalsRawHasValue;

	[JsonProperty("inv")]
	public InventoryItem[] inventoryItems = new InventoryItem[0];

	[JsonProperty("cbc")]
	public FixColor3Raw characterBodyTintRaw = new FixColor3Raw();

	[JsonProperty("chc")]
	public FixColor3Raw[] characterHairTintsRaw = new FixColor3Raw[0];

	[JsonProperty("cfd")]
	public CharacterFaceDecalRaw[] characterFaceDecalsRaw = new CharacterFaceDecalRaw[0];
}
public sealed class ResetCharacterAppearanceWrapper
{
	/// <summary>
	/// Uses the same keys as CharacterPresetWrapper plus "isv", so the fields the two classes share
	/// serialize identically.
	/// </summary>
	[JsonProperty("isv")]
	public bool isValid;

	[JsonProperty("chv")]
	public bool characterBodyTintRawHasValue;

	[JsonProperty("hhv")]
	public bool characterHairTintsRawHasValue;

	[JsonProperty("dhv")]
	public bool characterFaceDecalsRawHasValue;

	[JsonProperty("inv")]
	public InventoryItem[] inventoryItems = new InventoryItem[0];

	[JsonProperty("cbc")]
	public FixColor3Raw characterBodyTintRaw = new FixColor3Raw();

	[JsonProperty("chc")]
	public FixColor3Raw[] characterHairTintsRaw = new FixColor3Raw[0];

	[JsonProperty("cfd")]
	public CharacterFaceDecalRaw[] characterFaceDecalsRaw = new CharacterFaceDecalRaw[0];
}
