/*
 * Stores one action as a Unity data asset: a reference to an action graph plus a fixed set of
 * typed parameters (two ints, two percents, a range, a string, a bool, an enum or two and
 * references to other data assets), along with tags, a proc pause type and two effect references.
 * Every getter returns its field unchanged except the status effect id, which prefers the
 * referenced asset's GUID over the stored string. The same file declares ActionGraph, the XNode
 * node graph asset that an ActionData points at.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FixedPointy;
using LansaLix;
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;
using TMPro;
using Unity.Mathematics;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Scripting;
using UnityEngine.Timeline;
namespace LansaLix.Ares.SharedSOs
{
	public sealed class ActionData : BaseData
	{
		[SerializeField]
		private List<ActionTagData> actionTags = new List<ActionTagData>();

		[SerializeField]
		private ActionGraph actionGraph;

		[Space]
		[SerializeField]
		private int paramInt;

		[SerializeField]
		private int paramInt2;

		/// <summary>
		/// Both percent parameters default to 100, not 0, so a freshly created asset starts at 100
		/// unless edited.
		/// </summary>
		[SerializeField]
		private int paramPercent1 = 100;

		[SerializeField]
		private int paramPercent2 = 100;

		/// <summary>
		/// A new asset starts with a range built from 0 and 3.
		/// </summary>
		[SerializeField]
		private Range paramRange = new Range(0, 3);

		[Localize(false)]
		[SerializeField]
		private string paramString = string.Empty;

		[SerializeField]
		private bool paramBool;

		[ReadOnly]
		[SerializeField]
		private string paramStatusEffectId = string.Empty;

		[SerializeField]
		private StatusEffectData paramStatusEffectData;

		[SerializeField]
		private ResourceType paramResourceType = ResourceType.NONE;

		[SerializeField]
		private StatData paramStatData;

		[SerializeField]
		private UnitData paramUnitData;

		[SerializeField]
		private InteractableData paramInteractableData;

		[SerializeField]
		private TotemData paramTotemData;

		[SerializeField]
		private PickupData paramPickupData;

		[SerializeField]
		private AbilityData paramAbilityData;

		[SerializeField]
		private PlayerRecordVariableData paramPlayerRecordVariableData;

		[ActionNodeProcsOnly]
		[SerializeField]
		private ProcType paramProcType;

		[SerializeField]
		private LootTableData paramLootTableData;

		[SerializeField]
		private QuestSetData paramQuestSetData;

		[SerializeField]
		private StatusEffectProcPauseType statusEffectProcPauseType;

		[Tooltip("FX that can be triggered by this Action's Graph")]
		[SerializeField]
		private ComponentReferenceFxController vfx;

		[Tooltip("FX that can be triggered by this Action's Graph, but only if its causing damage")]
		[SerializeField]
		private ComponentReferenceFxDamageVictim damageFx;

		public string DebugName => "ActionData-" + name + " (" + Guid + ")";

		public ActionGraph GetActionGraph()
		{
			return actionGraph;
		}

		public IReadOnlyList<ActionTagData> GetActionTags()
		{
			return actionTags;
		}

		public int GetParamInt()
		{
			return paramInt;
		}

		public int GetParamInt2()
		{
			return paramInt2;
		}

		public int GetParamPercent1()
		{
			return paramPercent1;
		}

		public int GetParamPercent2()
		{
			return paramPercent2;
		}

		public Range GetParamRange()
		{
			return paramRange;
		}

		public string GetParamString()
		{
			return paramString;
		}

		public bool GetParamBool()
		{
			return paramBool;
		}

		/// <summary>
		/// A directly referenced asset wins: its Guid is returned when set, and the stored id
		/// string is used only when no asset is assigned.
		/// </summary>
		public string GetParamStatusEffectId()
		{
			if (paramStatusEffectData != null)
			{
				return paramStatusEffectData.Guid;
			}

			return paramStatusEffectId;
		}

		public ResourceType GetParamResourceType()
		{
			return paramResourceType;
		}

		public StatData GetParamStatData()
		{
			return paramStatData;
		}

		public UnitData GetParamUnitData()
		{
			return paramUnitData;
		}

		public InteractableData GetParamInteractableData()
		{
			return paramInteractableData;
		}

		public TotemData GetParamTotemData()
		{
			return paramTotemData;
		}

		public PickupData GetParamPickupData()
		{
			return paramPickupData;
		}

		public AbilityData GetParamAbilityData()
		{
			return paramAbilityData;
		}

		public PlayerRecordVariableData GetParamPlayerRecordVariableData()
		{
			return paramPlayerRecordVariableData;
		}

		public ProcType GetParamProcType()
		{
			return paramProcType;
		}

		public LootTableData GetParamLootTableData()
		{
			return paramLootTableData;
		}

		/// <summary>
		/// Both effect addresses use the reference's AssetGUID and fall back to an empty string
		/// when the reference is unassigned.
		/// </summary>
		public string AssetAddressGenericFx => vfx?.AssetGUID ?? string.Empty;

		public string AssetAddressDamageFx => damageFx?.AssetGUID ?? string.Empty;

		public QuestSetData GetParamQuestSetData()
		{
			return paramQuestSetData;
		}

		public StatusEffectProcPauseType GetStatusEffectProcPauseType()
		{
			return statusEffectProcPauseType;
		}
	}
}

namespace LansaLix.Ares.SharedSOs
{
	/// <summary>
	/// Adds a create-asset menu entry for this graph type, with "NewActionGraph" as the default
	/// file name.
	/// </summary>
	[CreateAssetMenu(fileName = "NewActionGraph", menuName = "Artemis/ActionGraph")]
	public class ActionGraph : NodeGraph
	{
		[SerializeField]
		private DataComment comment = new DataComment();
	}
}
