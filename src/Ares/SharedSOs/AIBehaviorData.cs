/*
 * Serialized AI settings for a unit: movement behavior, evaluation blocks for a unit spawned mid
 * player turn, a default state name, lists of states and phases, and flags for overriding the
 * default movement weights and for fleeing. Every field has a getter. The list fields are returned
 * as the IReadOnlyList from each wrapper's Entries.
 */
namespace LansaLix.Ares.SharedSOs
{
	using System.Collections.Generic;
	using SharedDataLoader;
	using UnityEngine;

	public class AIBehaviorData : BaseData
	{
		[SerializeField]
		private AIMovementBehavior aiMovementBehavior = new AIMovementBehavior();
		
		[SerializeField, Tooltip("Behavior for spawning unit mid player turn")]
		private GenericSerializedListData<AIEvaluationBlock> aiMidTurnOnSpawnEvaluationBlocks = new GenericSerializedListData<AIEvaluationBlock>();
		[SerializeField]
		private string aiDefaultState = string.Empty;
		[SerializeField]
		private GenericSerializedListData<AIState> aiStates = new GenericSerializedListData<AIState>();
		[SerializeField]
		private GenericSerializedListData<AIPhase> aiPhases = new GenericSerializedListData<AIPhase>();

		[SerializeField]
		private bool mOverrideDefaultMovementWeights = false;
		[SerializeField]
		public bool canFlee;

		public AIMovementBehavior AIMovementBehavior
		{
			get
			{
				return this.aiMovementBehavior;
			}
		}

		public IReadOnlyList<AIEvaluationBlock> AIMidTurnOnSpawnEvaluationBlocksRo
		{
			get
			{
				return this.aiMidTurnOnSpawnEvaluationBlocks.Entries;
			}
		}

		public IReadOnlyList<AIPhase> AIPhasesRo
		{
			get
			{
				return this.aiPhases.Entries;
			}
		}

		public IReadOnlyList<AIState> DefaultAIStatesRo
		{
			get
			{
				return this.aiStates.Entries;
			}
		}

		public string AIDefaultState
		{
			get
			{
				// A null serialized name comes back as an empty string, so callers can compare the
				// result without a null check.
				return this.aiDefaultState ?? string.Empty;
			}
		}

		public bool OverrideDefaultMovementWeights
		{
			get
			{
				return this.mOverrideDefaultMovementWeights;
			}
		}

		public bool CanFlee
		{
			get
			{
				return this.canFlee;
			}
		}
	}
}
