/*
 * Analytics system whose Init is empty, adding nothing to the base.
 */
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;

namespace LansaLix.AnalyticsTracking
{
    public class NullAnalyticsSystem : AnalyticsSystem
    {
        public override void Init()
        {

        }
    }
}
