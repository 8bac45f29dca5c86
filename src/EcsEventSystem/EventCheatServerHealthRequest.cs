/*
 * Debug event carrying the request type of a server health request, typed by the nested
 * RequestType of ClientMessageCheatServerHealthRequest. Create stores it on a pooled instance
 * without checks.
 */
namespace LansaLix.EcsEventSystem
{
    using Ares.Networking;

    public sealed class EventCheatServerHealthRequest : Event<EventCheatServerHealthRequest>
    {
        public ClientMessageCheatServerHealthRequest.RequestType RequestType
        {
            get;
            private set;
        }

        public static EventCheatServerHealthRequest Create(
            ClientMessageCheatServerHealthRequest.RequestType setRequestType)
        {
            EventCheatServerHealthRequest evtCheatServerHealth   = GetFromPool<EventCheatServerHealthRequest>();
            evtCheatServerHealth.RequestType                     = setRequestType;
            return evtCheatServerHealth;
        }
    }
}
