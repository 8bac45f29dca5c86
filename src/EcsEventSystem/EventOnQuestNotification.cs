/*
 * Pooled event wrapping a QuestNotificationInfo set in Create, with 50 given as the expected
 * maximum size of its generic pool.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnQuestNotification : Event<EventOnQuestNotification>
    {
        public QuestNotificationInfo QuestNotificationInfo { get; private set; }

        public static EventOnQuestNotification Create(QuestNotificationInfo setQuestNotificationInfo)
        {
            EventOnQuestNotification e = GetFromPool<EventOnQuestNotification>();
            e.QuestNotificationInfo = setQuestNotificationInfo;
            return e;
        }

        public override int GetGenericPoolMaxExpectedSize()
        {
            return 50;
        }
    }
}
