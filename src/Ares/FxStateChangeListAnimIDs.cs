/*
 * A state-change list keyed by AnimationClip. Every query and command first finds the entry for a
 * clip with GetFxStateData. A missing entry makes the queries return false and makes deactivation
 * do nothing, so unknown clips are harmless.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace LansaLix.Ares {
	[Serializable]
	public class FxStateChangeListAnimIDs : FxStateChangeList<FxStateChangeAnimIDs> {
		public bool HasFxState(AnimationClip fxStateClip) {
			var fxStateChangeEntry = GetFxStateData(fxStateClip);
			return fxStateChangeEntry != null;
		}

		public bool IsFxStateActive(AnimationClip fxStateClip) {
			var fxStateChangeEntry = GetFxStateData(fxStateClip);
			return fxStateChangeEntry != null && fxStateChangeEntry.IsActive;
		}

		public bool IsFxStatePlaying(AnimationClip fxStateClip) {
			var fxStateChangeEntry = GetFxStateData(fxStateClip);
			return (fxStateChangeEntry != null) && IsFxStateEntryPlayingInternal(fxStateChangeEntry);
		}

		public virtual bool ActivateFxState(AnimationClip fxStateClip, PredictionId predictionId,
			FxStateOption options = FxStateOption.None) {
			var fxStateChangeEntry = GetFxStateData(fxStateClip);
			var didActivate = fxStateChangeEntry != null && ActivateFxStateInternal(fxStateChangeEntry, predictionId, options);
			return didActivate;
		}

		public void DeactivateFxState(AnimationClip fxStateClip) {
			var fxStateChangeEntry = GetFxStateData(fxStateClip);
			if (fxStateChangeEntry != null) {
				DeactivateFxStateEntryInternal(fxStateChangeEntry);
			}
		}

		/// <summary>
		/// A linear scan by clip equality, in which the first matching entry wins if a clip is
		/// listed twice. It returns null when nothing matches.
		/// </summary>
		protected FxStateChangeAnimIDs GetFxStateData(AnimationClip fxStateClip) {
			var fxStateData = default(FxStateChangeAnimIDs);
			foreach (var entry in FxStateChanges) {
				if (entry.fxStateClip == fxStateClip) {
					fxStateData = entry;
					break;
				}
			}

			return fxStateData;
		}
	}
}
