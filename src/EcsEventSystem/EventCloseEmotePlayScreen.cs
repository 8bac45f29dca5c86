/*
 * Event without fields, produced from the pool by its parameterless Create.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventCloseEmotePlayScreen : Event<EventCloseEmotePlayScreen>
    {
        public static EventCloseEmotePlayScreen Create()
        {
            return GetFromPool<EventCloseEmotePlayScreen>();
        }
    }
}
