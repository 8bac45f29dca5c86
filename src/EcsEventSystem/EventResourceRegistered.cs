/*
 * Reports that a named resource was registered or unregistered, as shown by the flag read through
 * IsRegistering. The pool size hint is 50.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventResourceRegistered : Event<EventResourceRegistered>
    {
        private string _resourceName = string.Empty;
        private bool _register;

        public string GetResourceName()
        {
            return _resourceName;
        }

        public bool IsRegistering()
        {
            return _register;
        }

        public override int GetGenericPoolMaxExpectedSize()
        {
            return 50;
        }

        public static EventResourceRegistered Create(string resourceName, bool register)
        {
            // The name must contain non-whitespace text.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(resourceName), "Expected resourceName to be valid");
            EventResourceRegistered evt = Event.GetFromPool<EventResourceRegistered>();
            evt._resourceName = resourceName;
            evt._register = register;
            return evt;
        }

        /// <summary>
        /// For example, name "Gold" with register true prints "EventResourceRegistered-Gold-True".
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(EventResourceRegistered)}-{_resourceName}-{_register}";
        }
    }
}
