/*
 * Tracks one predicted world-state change until the prediction system reports an outcome for it.
 * Update passes the change and the frame it was sent to
 * SimPredictionSystem.FindPredictedWorldStateChange, along with the predicted command frames. The
 * first non-Waiting result becomes the final result and triggers HandleResult. Tracking is marked
 * done only for results that IsDone accepts. The generic subclass holds the typed change and
 * forwards HandleResult to a callback.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Ares;

namespace LansaLix {
    public static class PredictionResultExtensions {
        public static bool IsMisprediction(this PredictionResult result) => result == PredictionResult.MispredictionPredictedFrameDifferent ||
                                            result == PredictionResult.MispredictionPredictedFrameMissing ||
                                            result == PredictionResult.MispredictionServerFrameDifferent ||
                                            result == PredictionResult.MispredictionServerFrameMissing ||
                                            result == PredictionResult.MispredictionErrorPredictionCommandFrameNotFound;
        public static bool IsResult(this PredictionResult result) => result != PredictionResult.Waiting;
        /// <summary>
        /// Only server-side mispredictions and Success end tracking; predicted-side mispredictions
        /// and the not-found error count as results but leave Update running.
        /// </summary>
        public static bool IsDone(this PredictionResult result) => result == PredictionResult.MispredictionServerFrameDifferent || result == PredictionResult.MispredictionServerFrameMissing || result == PredictionResult.Success;
    }

    public abstract class SimPrediction {
        protected PredictionId predictionId = PredictionId.Invalid;
        protected PredictionResult finalResult;
        protected bool done;

        public abstract WorldStateChangeSupportsPrediction GetPredictedWsc();
        protected abstract void HandleResult(SimPredictionSystem.Components comps);

        public SimPrediction(PredictionId setPredictionId) {
            predictionId = setPredictionId;
        }

        public PredictionId GetPredictionId() => predictionId;
        public int GetFrameSent() => GetPredictedWsc().GetWorldStateChangeId().WorldCommandId.Frame;
        public PredictionResult GetFinalResult() => finalResult;
        public bool IsDone() => done;

        public void Update(SimPredictionSystem.Components comps, IReadOnlyList<PredictedCommandFrame> predictedCommandFrames) {
            // Update must not be called again once done has been set.
            Log.Assert(LogGroups.Prediction, !done);

            var result = SimPredictionSystem.FindPredictedWorldStateChange(GetPredictedWsc(), GetFrameSent(), predictedCommandFrames);
            // Once finalResult holds a non-Waiting value it is never replaced, so HandleResult
            // runs at most once even if later updates return a different result.
            if (!finalResult.IsResult() && result.IsResult()) {
                finalResult = result;

                HandleResult(comps);
            }

            if (result.IsDone()) {
                done = true;
            }
        }
    }

    public sealed class SimPredictionGeneric<T> : SimPrediction where T : WorldStateChangeSupportsPrediction {
        T predictedWsc;
        Action<SimPredictionGeneric<T>, SimPredictionSystem.Components> handleResultFn;

        /// <summary>
        /// The prediction id is built from the change's own world-state-change id.
        /// </summary>
        public SimPredictionGeneric(T setWsc, Action<SimPredictionGeneric<T>, SimPredictionSystem.Components> setHandleResultFn) : base(new PredictionId(setWsc.GetWorldStateChangeId())) {
            predictedWsc = setWsc;
            handleResultFn = setHandleResultFn;
        }

        public T GetGenericPredictedWsc() => predictedWsc;
        public override WorldStateChangeSupportsPrediction GetPredictedWsc() => predictedWsc;

        protected override void HandleResult(SimPredictionSystem.Components comps) => handleResultFn(this, comps);
    }
}
