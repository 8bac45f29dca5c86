/*
 * Checks two extension methods on PredictionFlowType: IsRealAny, true for real outcomes including
 * the default value, and IsSendingFirstTime, true the first time a given outcome is sent.
 */
using LansaLix.Ares;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// How systems read an event's prediction flow: screens act on real events only, animations
    /// play once per outcome.
    /// </summary>
    public class PredictionFlowTypeTests
    {
        [Fact]
        public void AnEventThatNeverSetItsFlowIsReal()
        {
            // An enum's default is its zero value, so an event whose flow was never set reads as
            // real.
            Assert.True(default(PredictionFlowType).IsRealAny());
            Assert.True(PredictionFlowType.RealAfterPrediction.IsRealAny());
            Assert.False(PredictionFlowType.Prediction.IsRealAny());
            Assert.False(PredictionFlowType.Misprediction.IsRealAny());
        }

        [Fact]
        public void OnlyTheFirstSendOfAnOutcomeCountsAsSendingFirstTime()
        {
            Assert.True(PredictionFlowType.RealNotPredicted.IsSendingFirstTime());
            Assert.True(PredictionFlowType.Prediction.IsSendingFirstTime());
            Assert.True(PredictionFlowType.RealAfterMisprediction.IsSendingFirstTime());
            // A real result after a matching prediction repeats an outcome already sent.
            Assert.False(PredictionFlowType.RealAfterPrediction.IsSendingFirstTime());
            Assert.False(PredictionFlowType.Misprediction.IsSendingFirstTime());
        }
    }
}
