/*
 * Marks the end of a combat turn and carries no data. Create returns a GetFromPool instance, and
 * ToString gives the bare type name.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventEndCombatTurn : Event<EventEndCombatTurn>
    {
        public static EventEndCombatTurn Create()
        {
            return GetFromPool<EventEndCombatTurn>();
        }

        public override string ToString()
        {
            return $"{nameof(EventEndCombatTurn)}";
        }
    }
}
