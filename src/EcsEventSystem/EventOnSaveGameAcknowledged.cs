/*
 * Pooled event carrying an integer save game id; Loggable returns false, and CreateCopy rebuilds
 * the event through Create with the same id.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnSaveGameAcknowledged : Event<EventOnSaveGameAcknowledged>
    {
        public int SaveGameId { get; private set; }

        public override bool Loggable => false;

        public static EventOnSaveGameAcknowledged Create(int saveGameId)
        {
            EventOnSaveGameAcknowledged e = GetFromPool<EventOnSaveGameAcknowledged>();
            e.SaveGameId = saveGameId;
            return e;
        }

        public override Event CreateCopy()
        {
            return Create(SaveGameId);
        }
    }
}
