/*
 * Describes one ability upgrade as a data asset whose name, description and both icon addresses
 * all come from the StatusEffectData it wraps. Each of those four getters returns an empty string
 * while that reference is unset. Its own settings are a rarity, an optional status effect required
 * to unlock it and a flag allowing duplicates. All four setters write through EditorOnlySetter
 * rather than assigning fields.
 */
using System;
using System.Runtime.CompilerServices;
using FixedPointy;
using LansaLix;
using LansaLix.SharedDataLoader;
using UnityEngine;
using TMPro;
using Unity.Mathematics;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Scripting;
using UnityEngine.Timeline;
namespace LansaLix.Ares.SharedSOs
{
	public class AbilityUpgradeData : BaseData, INameable, IDescribeable, IRarity, IAssetAddressIcon, IAssetAddressIconLarge
	{
		/// <summary>
		/// Each delegating getter below tests this for null first, so an asset without it reports
		/// empty name, description and icon strings instead of throwing.
		/// </summary>
		[SerializeField]
		[AssertNotNull]
		private StatusEffectData statusEffect;

		[SerializeField]
		private RarityType rarity;

		[SerializeField]
		private StatusEffectData statusEffectRequiredToUnlock;

		[SerializeField]
		private bool allowDuplicates;

		public StatusEffectData StatusEffect
		{
			get
			{
				return statusEffect;
			}
			set
			{
				EditorOnlySetter.Set(ref statusEffect, value);
			}
		}

		public RarityType Rarity
		{
			get
			{
				return rarity;
			}
			set
			{
				EditorOnlySetter.Set(ref rarity, value);
			}
		}

		public StatusEffectData StatusEffectRequiredToUnlock
		{
			get
			{
				return statusEffectRequiredToUnlock;
			}
			set
			{
				EditorOnlySetter.Set(ref statusEffectRequiredToUnlock, value);
			}
		}

		public bool AllowDuplicates
		{
			get
			{
				return allowDuplicates;
			}
			set
			{
				EditorOnlySetter.Set(ref allowDuplicates, value);
			}
		}

		public string NameKey
		{
			get
			{
				if (!(statusEffect != null))
				{
					return string.Empty;
				}

				return statusEffect.NameKey;
			}
		}

		/// <summary>
		/// For an asset named "Haste" with no status effect this yields "AbilityUpgradeData-Haste (
		/// g)", because NameKey is then empty.
		/// </summary>
		public string DebugName => "AbilityUpgradeData-" + name + " (" + NameKey + " " + Guid + ")";

		public string DescriptionKey
		{
			get
			{
				if (!(statusEffect != null))
				{
					return string.Empty;
				}

				return statusEffect.DescriptionKey;
			}
		}

		public string AssetAddressIcon
		{
			get
			{
				if (!(statusEffect != null))
				{
					return string.Empty;
				}

				return statusEffect.AssetAddressIcon;
			}
		}

		public string AssetAddressIconLarge
		{
			get
			{
				if (!(statusEffect != null))
				{
					return string.Empty;
				}

				return statusEffect.AssetAddressIconLarge;
			}
		}
	}
}
