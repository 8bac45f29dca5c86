/*
 * Holds the common properties stamped onto tracked events; Analytics methods receive it through
 * the nested IReadonly view, which can read them but not set them.
 */
using LansaLix.AnalyticsTracking;

namespace LansaLix
{
    public sealed class AnalyticsIdentity : AnalyticsIdentity.IReadonly
    {
        public interface IReadonly
        {
            AnalyticsEvent.CommonProperties CommonProperties { get; }
        }

        public AnalyticsEvent.CommonProperties CommonProperties { get; private set; }

        public void SetCommonProperties(AnalyticsEvent.CommonProperties properties)
        {
            CommonProperties = properties;
            Log.Info(LogGroups.Analytics, $"Common properties set for {properties.producerType}");
        }
    }
}
