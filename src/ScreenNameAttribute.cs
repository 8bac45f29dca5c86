/*
 * Marks a screen class with one ScreenName; a class can carry only one, and subclasses do not
 * inherit it.
 */
namespace LansaLix
{
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ScreenNameAttribute : System.Attribute
    {
        public ScreenName ScreenName { get; private set; }

        public ScreenNameAttribute(ScreenName screenName)
        {
            ScreenName = screenName;
        }
    }
}
