/*
 * Outcomes of checking a prediction: Waiting at 0, then Success, then mismatch kinds by which
 * frame, predicted or server, differed or was missing.
 */
namespace LansaLix
{
    public enum PredictionResult
    {
        Waiting,
        Success,
        MispredictionPredictedFrameDifferent,
        MispredictionPredictedFrameMissing,
        MispredictionServerFrameDifferent,
        MispredictionServerFrameMissing,
        MispredictionErrorPredictionCommandFrameNotFound,
    }
}
