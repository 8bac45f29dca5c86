/*
 * A state-change list keyed by interaction state handles. Each entry is found by comparing the
 * handle of its target interaction state, and entries without a target are never matched. Queries
 * return false on a miss, and deactivation then does nothing. TryGetInteractionState goes the
 * other way, from an FxState to the handle of its target interaction state.
 */
using System;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace LansaLix.Ares {
	[Serializable]
	public class FxStateChangeListInteraction : FxStateChangeList<FxStateChangeInteraction>, IFxStateChangeListInteraction {
		public bool ShouldPlayAnimInteraction(InteractionStateHandle iactStateHandle) {
			var fxStateChangeEntry = GetFxStateData(iactStateHandle);
			// False both when no entry matches and when the entry's playAnimInteraction is off.
			var shouldPlayInteraction = (fxStateChangeEntry != null && fxStateChangeEntry.playAnimInteraction);
			return shouldPlayInteraction;
		}

		public bool HasFxState(InteractionStateHandle iactStateHandle) {
			var fxStateChangeEntry = GetFxStateData(iactStateHandle);
			return fxStateChangeEntry != null;
		}

		public bool IsFxStateActive(InteractionStateHandle iactStateHandle) {
			var fxStateChangeEntry = GetFxStateData(iactStateHandle);
			return fxStateChangeEntry != null && fxStateChangeEntry.IsActive;
		}

		public bool IsFxStatePlaying(InteractionStateHandle iactStateHandle) {
			var fxStateChangeEntry = GetFxStateData(iactStateHandle);
			return (fxStateChangeEntry != null) && IsFxStateEntryPlayingInternal(fxStateChangeEntry);
		}

		public bool TryGetInteractionState(FxState fxState, out InteractionStateHandle iactState) {
			// Looks the entry up by FxState through the lookup this class inherits. It succeeds
			// only if that entry has a target interaction state.
			var fxStateChangeEntry = GetFxStateData(fxState);
			if (fxStateChangeEntry != null && fxStateChangeEntry.fxInteractionStateTo != null) {
				iactState = fxStateChangeEntry.fxInteractionStateTo.GetHandle();
				return true;
			}

			// On failure the out value is StateHandleInvalid, so callers can still compare against
			// it.
			iactState = InteractionStateHandle.StateHandleInvalid;
			return false;
		}

		public virtual bool ActivateFxState(InteractionStateHandle iactStateHandle, PredictionId predictionId,
			FxStateOption options = FxStateOption.ExclusiveActivation) {
			var fxStateChangeEntry = GetFxStateData(iactStateHandle);
			var didActivate = fxStateChangeEntry != null && ActivateFxStateInternal(fxStateChangeEntry, predictionId, options);
			return didActivate;
		}

		public void OnFxStateActivated(InteractionStateHandle iactStateHandle) {
			var isOwned = parentFxStateCtrl.IsNullOrDestroyed();
		}

		public void DeactivateFxState(InteractionStateHandle iactStateHandle) {
			var fxStateChangeEntry = GetFxStateData(iactStateHandle);
			if (fxStateChangeEntry != null) {
				DeactivateFxStateEntryInternal(fxStateChangeEntry);
			}
		}

		public void OnFxStateDeactivated(InteractionStateHandle iactStateHandle) {
			var isOwned = parentFxStateCtrl.IsNullOrDestroyed();
		}

		/// <summary>
		/// A linear scan that calls GetHandle on each entry with a target. The first match wins,
		/// and null is returned when none matches.
		/// </summary>
		protected FxStateChangeInteraction GetFxStateData(InteractionStateHandle iactStateHandle) {
			var fxStateData = default(FxStateChangeInteraction);
			foreach (var entry in FxStateChanges) {
				if (entry.fxInteractionStateTo != null && entry.fxInteractionStateTo.GetHandle() == iactStateHandle) {
					fxStateData = entry;
					break;
				}
			}

			return fxStateData;
		}
	}
}
