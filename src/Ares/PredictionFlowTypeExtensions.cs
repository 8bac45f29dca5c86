/*
 * Extension tests that sort a PredictionFlowType into predicted, mispredicted and real sends, each
 * by comparing it with one or more named values.
 */
namespace LansaLix.Ares
{
	public static class PredictionFlowTypeExtensions
	{
		public static bool IsPrediction( this PredictionFlowType flowType )
		{
			return flowType == PredictionFlowType.Prediction;
		}
		public static bool IsMisprediction( this PredictionFlowType flowType )
		{
			return flowType == PredictionFlowType.Misprediction;
		}

		public static bool IsRealAny( this PredictionFlowType flowType )
		{
			// Defined by exclusion, so RealNotPredicted, RealAfterPrediction,
			// RealAfterMisprediction and any other value all count as real.
			return !flowType.IsPrediction() && !flowType.IsMisprediction();
		}
		public static bool IsAfterSuccessfulPrediction( this PredictionFlowType flowType )
		{
			return flowType == PredictionFlowType.RealAfterPrediction;
		}

		/// <summary>
		/// Misprediction and RealAfterPrediction are excluded, so neither counts as a first send.
		/// </summary>
		public static bool IsSendingFirstTime( this PredictionFlowType flowType )
		{
			return flowType == PredictionFlowType.RealNotPredicted || flowType == PredictionFlowType.Prediction || flowType == PredictionFlowType.RealAfterMisprediction;
		}
	}
}
