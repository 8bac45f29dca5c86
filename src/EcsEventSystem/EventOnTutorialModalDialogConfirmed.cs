/*
 * Unsealed event with no payload; Create returns an instance from the pool.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.EcsEventSystem
{
    public class EventOnTutorialModalDialogConfirmed : Event<EventOnTutorialModalDialogConfirmed>
    {
        public static EventOnTutorialModalDialogConfirmed Create()
        {
            return GetFromPool<EventOnTutorialModalDialogConfirmed>();
        }
    }
}
