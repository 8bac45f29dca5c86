/*
 * Carries an Activity array and two counts; the array starts empty.
 */
namespace LansaLix.Ares.Networking
{
    public sealed class AllActivityWrapper
    {
        public int activityMaxCount;
        public int activityCount;
        public Activity[] allActivity = new Activity[] { };
    }
}
