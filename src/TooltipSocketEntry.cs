/*
 * Holds the status effect data and rarity type for one tooltip socket entry; both fields are set
 * once by the constructor and never change.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using UnityEngine;

namespace LansaLix
{
	public sealed class TooltipSocketEntry
	{
		public readonly StatusEffectData statusEffectData;

		public readonly RarityType rarityType;

		public TooltipSocketEntry(StatusEffectData setStatusEffectData, RarityType setRarityType)
		{
			statusEffectData = setStatusEffectData;
			rarityType = setRarityType;
		}
	}
}
