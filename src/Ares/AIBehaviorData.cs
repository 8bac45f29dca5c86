/*
 * Holds the AI settings for a unit as a serialized asset: a movement behavior, evaluation blocks
 * for a unit spawned mid player turn, a default state name, lists of states and phases, a
 * movement-weight override flag and a flee flag. The wrapped serialized lists are exposed
 * read-only through their Entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
	public class AIBehaviorData : BaseData
	{
		[SerializeField]
		private AIMovementBehavior aiMovementBehavior = new AIMovementBehavior();

		[Tooltip("Behavior for spawning unit mid player turn")]
		[SerializeField]
		private GenericSerializedListData<AIEvaluationBlock> aiMidTurnOnSpawnEvaluationBlocks = new GenericSerializedListData<AIEvaluationBlock>();

		[SerializeField]
		private string aiDefaultState = string.Empty;

		[SerializeField]
		private GenericSerializedListData<AIState> aiStates = new GenericSerializedListData<AIState>();

		[SerializeField]
		private GenericSerializedListData<AIPhase> aiPhases = new GenericSerializedListData<AIPhase>();

		[SerializeField]
		private bool mOverrideDefaultMovementWeights = false;

		/// <summary>
		/// Public as well as serialized, so code can set it directly as well as read it through
		/// CanFlee.
		/// </summary>
		[SerializeField]
		public bool canFlee = false;

		public AIMovementBehavior AIMovementBehavior => aiMovementBehavior;

		public IReadOnlyList<AIEvaluationBlock> AIMidTurnOnSpawnEvaluationBlocksRo => aiMidTurnOnSpawnEvaluationBlocks.Entries;

		public IReadOnlyList<AIPhase> AIPhasesRo => aiPhases.Entries;

		public IReadOnlyList<AIState> DefaultAIStatesRo => aiStates.Entries;

		/// <summary>
		/// Falls back to an empty string, so callers get empty text rather than null if the field
		/// is ever null.
		/// </summary>
		public string AIDefaultState => aiDefaultState ?? string.Empty;

		public bool OverrideDefaultMovementWeights => mOverrideDefaultMovementWeights;

		public bool CanFlee => canFlee;
	}
}
