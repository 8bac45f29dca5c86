/*
 * Classifies cosmetic slots: which ones map to an equipment type, which ones hold visual effects
 * or emotes, and which ones need a default attachment. Each membership test is a linear Contains
 * over a small fixed list. The per-class check and the single-attachable check both exclude None
 * and every emote slot.
 */
using System.Collections.Generic;

namespace LansaLix.Ares
{
	public static class CosmeticSlotTypeHelper
	{
		public static readonly EnumValuesCache<CosmeticSlotType> ValuesCache = new EnumValuesCache<CosmeticSlotType>();

		/// <summary>
		/// Every emote slot also appears in this list, so IsVfxSlot is true for any slot that
		/// IsEmoteSlot accepts.
		/// </summary>
		private static readonly List<CosmeticSlotType> VfxSlots = new List<CosmeticSlotType>
		{
			CosmeticSlotType.Kwill,
			CosmeticSlotType.BackVfx,
			CosmeticSlotType.HeadVfx,
			CosmeticSlotType.FeetVfx,
			CosmeticSlotType.Emote1,
			CosmeticSlotType.Emote2,
			CosmeticSlotType.Emote3,
			CosmeticSlotType.Emote4,
			CosmeticSlotType.Emote5,
			CosmeticSlotType.Emote6,
			CosmeticSlotType.Emote7,
			CosmeticSlotType.Emote8,
			CosmeticSlotType.EmoteVictory,
			CosmeticSlotType.EmoteDefeat,
			CosmeticSlotType.EmoteEndTurn
		};

		private static readonly List<CosmeticSlotType> EmoteSlots = new List<CosmeticSlotType>
		{
			CosmeticSlotType.Emote1,
			CosmeticSlotType.Emote2,
			CosmeticSlotType.Emote3,
			CosmeticSlotType.Emote4,
			CosmeticSlotType.Emote5,
			CosmeticSlotType.Emote6,
			CosmeticSlotType.Emote7,
			CosmeticSlotType.Emote8,
			CosmeticSlotType.EmoteVictory,
			CosmeticSlotType.EmoteDefeat,
			CosmeticSlotType.EmoteEndTurn
		};

		/// <summary>
		/// Exposed through GetRequiresDefaultAttachedSlots, so callers can walk all three slots as
		/// well as test a single one.
		/// </summary>
		private static readonly List<CosmeticSlotType> requiresDefaultAttachedSlots = new List<CosmeticSlotType>
		{
			CosmeticSlotType.HandL,
			CosmeticSlotType.HandR,
			CosmeticSlotType.Attach
		};

		/// <summary>
		/// The inverse of EquipmentTypeHelper.GetCosmeticSlotType for Helmet and Hair, Body and
		/// Weapon. Every other slot maps to NONE, which HasEquipmentType relies on.
		/// </summary>
		public static EquipmentType GetEquipmentType(this CosmeticSlotType cosmeticSlotType) => cosmeticSlotType switch
		{
			CosmeticSlotType.Helmet => EquipmentType.Hair, 
			CosmeticSlotType.Body => EquipmentType.Body, 
			CosmeticSlotType.Weapon => EquipmentType.Weapon, 
			_ => EquipmentType.NONE, 
		};

		public static bool HasEquipmentType(this CosmeticSlotType cosmeticSlotType) => cosmeticSlotType.GetEquipmentType() != EquipmentType.NONE;

		public static bool IsVfxSlot(this CosmeticSlotType cosmeticSlotType) => VfxSlots.Contains(cosmeticSlotType);

		/// <summary>
		/// Returns the backing list itself, typed as read-only, rather than a copy.
		/// </summary>
		public static IReadOnlyList<CosmeticSlotType> GetEmoteSlots() => EmoteSlots;

		public static bool IsEmoteSlot(this CosmeticSlotType cosmeticSlotType) => EmoteSlots.Contains(cosmeticSlotType);

		public static bool DoesRequireDefaultAttached(this CosmeticSlotType cosmeticSlotType) => requiresDefaultAttachedSlots.Contains(cosmeticSlotType);

		public static IReadOnlyList<CosmeticSlotType> GetRequiresDefaultAttachedSlots() => requiresDefaultAttachedSlots;

		/// <summary>
		/// Emote slots are excluded, so Emote1 is not saved per class while Helmet is.
		/// </summary>
		public static bool IsSavedPerClass(this CosmeticSlotType cosmeticSlotType) => cosmeticSlotType != CosmeticSlotType.None && !cosmeticSlotType.IsEmoteSlot();

		/// <summary>
		/// Uses the same condition as IsSavedPerClass, so the two answers currently agree for every
		/// slot.
		/// </summary>
		public static bool IsSingleAttachableSlot(this CosmeticSlotType cosmeticSlotType) => cosmeticSlotType != CosmeticSlotType.None && !cosmeticSlotType.IsEmoteSlot();
	}
}
