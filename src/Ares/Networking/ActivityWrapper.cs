/*
 * Wraps a single Activity, which starts as a new, empty Activity.
 */
namespace LansaLix.Ares.Networking
{
    public sealed class ActivityWrapper
    {
        public Activity activity = new Activity();
    }
}
