namespace LansaLix.Ares
{
	public enum PredictionFlowType
	{
		/// <summary>
		/// Only Prediction and Misprediction are predicted; the other three kinds count as real in
		/// IsRealAny.
		/// </summary>
		Prediction, // Prediction/Reconcilation Flow
		Misprediction, // Prediction/Reconcilation Flow
		RealAfterPrediction, // Authoritative/ConfirmedSimlated Flow
		RealAfterMisprediction, // Authoritative/ConfirmedSimlated Flow
		Real, // Authoritative/ConfirmedSimlated Flow
	}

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
			return flowType == PredictionFlowType.Real || flowType == PredictionFlowType.Prediction || flowType == PredictionFlowType.RealAfterMisprediction;
		}
	}
}
