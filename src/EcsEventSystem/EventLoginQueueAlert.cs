using LansaLix;

namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// Can be received multiple times as the position of the user in the queue updates
    /// </summary>
    public class EventLoginQueueAlert : Event<EventLoginQueueAlert>
    {
        /// <summary>
        /// Which position in line this user currently occupies.
        /// Starts at 0.
        /// </summary>
        public int CurrentPosition { get; private set; }
        /// <summary>
        /// Total number of people in the login queue. When current position gets lower, it means fewer people are ahead
        /// </summary>
        public int TotalLength { get; private set; }

        /// <summary>
        /// The position is zero-based, so position 0 with a length of 5 means the user is next in
        /// line.
        /// </summary>
        public static EventLoginQueueAlert Create(int currentPosition, int totalLength)
        {
            // Only the upper bound is checked; a negative position is not caught. The check allows
            // position equal to length, which the zero-based range does not reach.
            Log.Assert(LogGroups.Networking, currentPosition <= totalLength, "Expected current position to be within the bounds of the total length");
            EventLoginQueueAlert ev = Event.GetFromPool<EventLoginQueueAlert>();
            ev.CurrentPosition = currentPosition;
            ev.TotalLength = totalLength;
            return ev;
        }
    }
}
