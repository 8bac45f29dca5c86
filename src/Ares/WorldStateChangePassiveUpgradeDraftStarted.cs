/*
 * Holds the offer made when a passive-upgrade draft starts: the source entity, the interactable
 * that started it, the offered status effects with their rarities, and the reroll and
 * pass-and-heal options. The constructor asserts both handles and that the effect and rarity lists
 * have equal length. It then copies both lists into its own. Reroll cost and heal amounts are
 * stored without range checks.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
	public sealed class WorldStateChangePassiveUpgradeDraftStarted : WorldStateChange
	{
		public EntityHandle SourceEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
		public EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
		public bool IsRerollAllowed { get; private set; }
		public CurrencyType RerollCostCurrencyType { get; private set; }
		public int RerollCostAmount { get; private set; }
		public bool IsPassAndHealAllowed { get; private set; }
		public int HealOnPassAmount { get; private set; }
		
		/// <summary>
		/// Filled by copying in the constructor, so later changes to the caller's list do not reach
		/// this one; the property still exposes a mutable List.
		/// </summary>
		public List<StatusEffectData> StatusEffectDatas { get; private set; } = new List<StatusEffectData>();
		/// <summary>
		/// Kept at the same length as StatusEffectDatas by the constructor assert, so the two lists
		/// are read as parallel by index.
		/// </summary>
		public List<RarityType> Rarities { get; private set; } = new List<RarityType>();

		public WorldStateChangePassiveUpgradeDraftStarted(EntityHandle setHandle, EntityHandle setInteractableHandle, IReadOnlyList<StatusEffectData> setStatusEffectDatas, IReadOnlyList<RarityType> setRarities, bool setIsRerollAllowed, CurrencyType setRerollCostCurrencyType, int setRerollCostAmount, bool setIsPassAndHealAllowed, int setHealOnPassAmount)
		{
			Log.Assert(LogGroups.Gameplay, setHandle.IsValid, "Expected setHandle to be valid");
			Log.Assert(LogGroups.Gameplay, setInteractableHandle.IsValid, "Expected setInteractableHandle to be valid");
			// A draft of three effects needs exactly three rarities; two rarities against three
			// effects fails this assert.
			Log.Assert(LogGroups.Gameplay, setRarities.Count == setStatusEffectDatas.Count, "Expected setRarities count to match setStatusEffectDatas count");

			SourceEntityHandle = setHandle;
			InteractableHandle = setInteractableHandle;
			// AddRange copies the elements, not the caller's list object.
			StatusEffectDatas.AddRange(setStatusEffectDatas);
            Rarities.AddRange(setRarities);
			IsRerollAllowed = setIsRerollAllowed;
			RerollCostCurrencyType = setRerollCostCurrencyType;
			RerollCostAmount = setRerollCostAmount;
			IsPassAndHealAllowed = setIsPassAndHealAllowed;
			HealOnPassAmount = setHealOnPassAmount;
		}
	}
}
