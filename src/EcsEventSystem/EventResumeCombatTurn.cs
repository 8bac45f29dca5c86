/*
 * Request without payload to resume the combat turn, taken from the pool by Create, with the fixed
 * type name from ToString.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventResumeCombatTurn : Event<EventResumeCombatTurn>
    {
        public static EventResumeCombatTurn Create()
        {
            return Event.GetFromPool<EventResumeCombatTurn>();
        }

        public override string ToString()
        {
            return "EventResumeCombatTurn";
        }
    }
}
