/*
 * Scores a list of bot actions on each update and runs the winner against a BotBlackboard.
 * UpdateBotBrain first checks the local-player link, a pending interaction transition and the
 * predicted sim frame, then calls ComputeBestAction. That method asks each action whether it can
 * run, passes its score through the overridable PriorityScoreFilter, and keeps the highest or
 * lowest score using the tie rules in IsScoreHigherThan and IsScoreLowerThan. When the winner
 * changes, OnBotActionChanged, Exit on the old action and Enter on the new one run, subject to a
 * switch-inertia delay, and the winner then gets UpdateAction. The interaction and position
 * notifications clear blackboard wait flags, and the animation notification records the new state.
 */
#define LANSALIX_LOGGING_ENABLED
using UnityEngine;
using System.Collections.Generic;

namespace LansaLix.Ares
{
	using EcsEventSystem;
	using Playables;
	using SharedDataLoader;
	using SharedSOs;
	using ReplaySystem;
	using CoreInterp = LansaLix.Ares.CoreUtils.CoreInterpolator;

	[CreateAssetMenu(menuName = "Artemis/Bots/BotBrain")]
	public class BotBrain : ScriptableObject
	{
		[Tooltip("Check if we are linked to local client before updating")]
		[SerializeField] bool requireLinkToLocalPlayer = false;

		[Tooltip("Skip processing Actions that return a score of zero")]
		[SerializeField] bool ignoreZeroPriorityScore = true;
		[Tooltip("Pick the Action with the lowest score instead of the highest")]
		[SerializeField] bool useLowestPriorityScore = false;
		[Tooltip("If two Actions return the same score, pick one randomly")]
		[SerializeField] bool randomizeOnEqualPriorityScores = true;
		[Tooltip("Minimum amount of time an Action must remain active before switching is allowed again")]
		[SerializeField][Range(0.0f, 10.0f)] float actionSwitchInertiaTimeSecs = 0;

		[SerializeField] CoreInterp.Method defaultInterpMethod = CoreInterp.Method.Linear;
		public CoreInterp.Method DefaultInterpMethod { get { return defaultInterpMethod; } }

		[SerializeField] float defaultInterpConstant = 1.0f;
		public float DefaultInterpConstant { get { return defaultInterpConstant; } }

		[SerializeField] List<BotAction> availableActions = new List<BotAction>();
		public List<BotAction> AvailableActions { get { return availableActions; } }

		[Space]
		[SerializeField] BotAction defaultAction = null;
		public BotAction DefaultAction { get { return defaultAction; } }
		

		public virtual void OnBotBrainBeforePriorityScoreComputation() { }
		public virtual void OnBotActionChoosen(BotAction action) { }
		public virtual void OnBotActionChanged(BotBlackboard blackboard, BotAction newAction, BotAction oldAction) { }
		public virtual void OnBotActionNotAvailable() { }
		public virtual float PriorityScoreFilter(BotAction action, float score) {
			return score;
		}

		public void NotifyEcsEvent(Event evt, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, BotBlackboard blackboard) {
			
		}

		/// <summary>
		/// Clears the flag that makes UpdateBotBrain return early, so the brain resumes on its next
		/// update.
		/// </summary>
		public void NotifyInteractionStateTransition(InteractionStateTransition transition, BotBlackboard blackboard) {
			blackboard.SetBool(BotBlackboard.WAIT_FOR_INTERACTION_TRANSITION, false);
		}

		/// <summary>
		/// Only the wait flag is cleared; the new position itself is not stored on the blackboard.
		/// </summary>
		public void NotifyPositionChanged(FixedPointy.FixVec2 newWorldPosition, BotBlackboard blackboard) {
			blackboard.SetBool(BotBlackboard.WAIT_SERVER_POS_ACK, false);
		}

		/// <summary>
		/// Records the state hash and clip for the animation checks, then forwards the change to
		/// the running action, if there is one.
		/// </summary>
		public void NotifyAnimationServiceStateChanged(int stateShortHash, int stateFullPathHash, AnimationClip clip, bool looped, BotBlackboard blackboard) {
			blackboard.currentAnimFullPathHash = stateFullPathHash;
			blackboard.currentAnimClip = clip;
			if(blackboard.LastAction != null)
				blackboard.LastAction.NotifyAnimationServiceStateChanged(stateShortHash, stateFullPathHash, clip, looped, blackboard);
		}

		/// <summary>
		/// Makes the default action current without calling Enter, so if it wins the next update
		/// only UpdateAction runs on it. Zeroing the switch time lets the next change skip inertia.
		/// With no default action, the blackboard is left as it is.
		/// </summary>
		public virtual void ResetBotBrain(BotBlackboard blackboard) {
			if(defaultAction != null)
			{
				defaultAction.ResetAction(blackboard);
				blackboard.LastActionSwitchTimeSecs = 0;
				blackboard.LastAction = defaultAction;
			}
		}

		public void UpdateBotBrain(ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard) {
			using (new ProfilingUtils.Sample("BotBrain.UpdateBotBrain"))
			{
				if (requireLinkToLocalPlayer) {
					if (linkedEntityHandle.IsInvalid || linkedEntityHandle != comps.network.LocalEntityHandle)
						return;
				}

				bool waitForInteractionTransition;
				if (blackboard.TryGetBool(BotBlackboard.WAIT_FOR_INTERACTION_TRANSITION, out waitForInteractionTransition) && waitForInteractionTransition) {
					return;
				}

				// Use to prevent multiple calls per frame
				if (blackboard.LastSimFrameUpdate >= comps.simFramePredicted)
					return;
				blackboard.LastSimFrameUpdate = comps.simFramePredicted;

				OnBotBrainBeforePriorityScoreComputation();

				BotAction bestAction = ComputeBestAction(comps, botEntity, linkedEntityHandle, blackboard);
				if (bestAction != null) {
					// We have a new Action that needs to run
					OnBotActionChoosen(bestAction);

					if (blackboard.LastAction != bestAction) {
						// Check for switch inertia check
						bool switchAllowed = false;
						float current = UnityTime.Time.realtimeSinceStartup;
						// Example with inertia 2: a switch recorded at 10.0 and a current time of
						// 11.5 give 1.5, which is not above 2. The switch is refused unless the
						// new action ignores inertia or the recorded switch time is still 0. When
						// refused, the old action keeps running, and nothing runs if there was
						// none.
						if (bestAction.IgnoreActionSwitchInertia || blackboard.LastActionSwitchTimeSecs == 0 || (current - blackboard.LastActionSwitchTimeSecs) > actionSwitchInertiaTimeSecs)
						{
							switchAllowed = true;
						}

						// Switch Actions
						if (switchAllowed) {
							// The hook sees both actions before anything changes; the old action
							// exits before the new one enters.
							OnBotActionChanged(blackboard, bestAction, blackboard.LastAction);
							if (blackboard.LastAction != null)
								blackboard.LastAction.Exit(comps, botEntity, linkedEntityHandle, blackboard);
							bestAction.Enter(comps, botEntity, linkedEntityHandle, blackboard);
							blackboard.LastActionSwitchTimeSecs = current;
						}
						else
						{
							// Not Allowed to Switch currently ...
							// But check one last edge case
							// LastAction null?
							if (blackboard.LastAction == null)
								return;
							// Force to update the Last Action again (don't switch)
							bestAction = blackboard.LastAction;
						}
					}
					// Runs on every update for the current action, including the update in which
					// it was just entered.
					bestAction.UpdateAction(comps, botEntity, linkedEntityHandle, blackboard);

					// Save Last
					blackboard.LastAction = bestAction;
				} else {
					// We have no Action that can be run
					OnBotActionNotAvailable();
					// With nothing runnable, the previous action is exited and cleared, so a later
					// winner gets a fresh Enter.
					if (blackboard.LastAction != null) {
						OnBotActionChanged(blackboard, null, blackboard.LastAction);
						blackboard.LastAction.Exit(comps, botEntity, linkedEntityHandle, blackboard);
						blackboard.LastAction = null;
					}
				}
			} // using - ProfilingUtils.Sample
		}

		protected BotAction ComputeBestAction(ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard) {
			using (new ProfilingUtils.Sample("BotBrain.ComputeBestAction"))
			{
				BotAction result = null;
				// Starting at 0 means that in highest mode a score above 0.01 wins, while
				// IsScoreLowerThan accepts any candidate as long as the best is still 0.
				float bestPriorityScoreFound = 0;
				foreach (var action in availableActions) {
					if (action.CanRun(comps, botEntity, linkedEntityHandle, blackboard)) {
						float actionPriorityScore = action.GetPriorityScore(comps, botEntity, linkedEntityHandle, blackboard);
						actionPriorityScore = PriorityScoreFilter(action, actionPriorityScore);
						// The filtered score is the one tested, so a PriorityScoreFilter override
						// can remove an action by returning 0.
						if (ignoreZeroPriorityScore && actionPriorityScore == 0)
							continue;

						// For the case where we want to pick Actions with the lowest Score
						if (useLowestPriorityScore) {
							if (IsScoreLowerThan(blackboard, actionPriorityScore, bestPriorityScoreFound)) {
								result = action;
								bestPriorityScoreFound = actionPriorityScore;
							}
						}
						// Default, pick actions based on highest wins
						else {
							if (IsScoreHigherThan(blackboard, actionPriorityScore, bestPriorityScoreFound)) {
								result = action;
								bestPriorityScoreFound = actionPriorityScore;
							}
						}
					}
				}
				return result;
			} // using - ProfilingUtils.Sample
		}

		/// <summary>
		/// Example in lowest mode with scores 5 then 2: 5 wins because best is 0, then 2 wins
		/// because 5 &gt; 2. Scores within 0.01 of each other count as equal, and the newer one
		/// replaces the best on a coin flip only when randomizing is on.
		/// </summary>
		protected bool IsScoreLowerThan(BotBlackboard blackboard, float current, float best) {
			if (best == 0)
				return true;
			if (Mathf.Abs(best - current) <= 0.01f) {
				// Both Actions have the same Score ...
				if (randomizeOnEqualPriorityScores && blackboard.Rng.Range(0f, 1f) > 0.5f) {
					return true;
				}
			} else if (best > current) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Example: against a best of 3, a new 3.005 is a tie and wins half the time only when
		/// randomizing is on; a new 4 always wins, and a new 2 never does.
		/// </summary>
		protected bool IsScoreHigherThan(BotBlackboard blackboard, float current, float best) {
			if (Mathf.Abs(best - current) <= 0.01f) {
				// Both Actions have the same Score ...
				if (randomizeOnEqualPriorityScores && blackboard.Rng.Range(0f, 1f) > 0.5f) {
					return true;
				}
			} else if (best < current) {
				return true;
			}
			return false;
		}
	}
}
