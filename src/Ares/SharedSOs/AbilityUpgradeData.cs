using System;
using System.Runtime.CompilerServices;
using Coherence;
using FixedPointy;
using Ludiq.PeekCore;
using Mirror;
using RSG;
using LansaLix;
using LansaLix.Ares.Abilities;
using LansaLix.Ares.Abilities.EditorRichTextTools;
using LansaLix.Ares.Abilities.Registries;
using LansaLix.Ares.Actions;
using LansaLix.Ares.AI;
using LansaLix.Ares.Analytics;
using LansaLix.Ares.App;
using LansaLix.Ares.Audio;
using LansaLix.Ares.Combat;
using LansaLix.Ares.Combat.Data;
using LansaLix.Ares.Combat.Graph.Action.Nodes;
using LansaLix.Ares.Combat.Graph.Condition.Nodes;
using LansaLix.Ares.Combat.Grid;
using LansaLix.Ares.Combat.ModifyAbility;
using LansaLix.Ares.Combat.Player;
using LansaLix.Ares.Combat.Randomization;
using LansaLix.Ares.Combat.Simulation;
using LansaLix.Ares.Combat.Simulation.Conditions;
using LansaLix.Ares.Combat.Statistics;
using LansaLix.Ares.Combat.StatusEffects;
using LansaLix.Ares.Combat.StatusEffects.Conditions;
using LansaLix.Ares.Conditions;
using LansaLix.Ares.Core;
using LansaLix.Ares.DataSerialization;
using LansaLix.Ares.Game;
using LansaLix.Ares.Items;
using LansaLix.Ares.Localization.Loc;
using LansaLix.Ares.Meta;
using LansaLix.Ares.Quest;
using LansaLix.Ares.SSLogging;
using LansaLix.Ares.Util;
using LansaLix.Ares.Visuals;
using LansaLix.Ares.Visuals.FX;
using LansaLix.DebugLog;
using LansaLix.DelegateDebugging;
using LansaLix.Graph.Conditional;
using LansaLix.Inventory;
using LansaLix.SharedDataLoader;
using LansaLix.SharedDataLoader.FlatBuffers;
using LansaLix.SharedDataLoader.Json;
using LansaLix.SharedDataLoader.Unity.Localization;
using LansaLix.SharedDataLoader.UnityEditor;
using LansaLix.SharedDataLoader.UnityEngine;
using LansaLix.System.Text.Json;
using TMPro;
using Unity.IO.LowLevel;
using Unity.Mathematics;
using Unity.Messaging;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Scripting;
using UnityEngine.Timeline;
namespace LansaLix.Ares.SharedSOs
{
	/// <summary>
	/// Upgrade defined by one status effect. Name, description and icons are read from that effect,
	/// not stored here.
	/// </summary>
	public class AbilityUpgradeData : BaseData, INameable, IDescribeable, IRarity, IAssetAddressIcon, IAssetAddressIconLarge
	{
		/// <summary>
		/// AssertNotNull marks the field as required. The getters below still guard against null
		/// and return empty strings.
		/// </summary>
		[SerializeField]
		[AssertNotNull]
		private StatusEffectData statusEffect;

		[SerializeField]
		private RarityType rarity;

		/// <summary>
		/// May be left unassigned; this class performs no check on it.
		/// </summary>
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
			// Writes go through EditorOnlySetter rather than assigning the field directly; the
			// other setters follow the same rule.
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
				// A missing effect yields an empty key instead of a null-reference exception.
				if (!(statusEffect != null))
				{
					return string.Empty;
				}

				return statusEffect.NameKey;
			}
		}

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
