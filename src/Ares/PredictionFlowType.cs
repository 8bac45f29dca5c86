namespace LansaLix.Ares
{
    /// <summary>
    /// An enumeration to denote whether or not the event action was predicted, not predicted, or predicted but incorrectly.
    /// </summary>
    public enum PredictionFlowType 
    {
        /// <summary>
        /// The first member is 0, so a default value means real and not predicted.
        /// </summary>
        RealNotPredicted,
        Prediction,
        /// <summary>
        /// Follows a Prediction when the outcome differs. The matching real event then arrives as
        /// RealAfterMisprediction.
        /// </summary>
        Misprediction,
        RealAfterPrediction,
        RealAfterMisprediction
    }
}
