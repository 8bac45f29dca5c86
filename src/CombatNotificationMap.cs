/*
 * Remembers a notification time for at most ten entities, and an entity it does not know reads as
 * 0. When an eleventh entity is added, the entity added earliest is dropped along with its time.
 */
using System.Collections.Generic;
using LansaLix.Ares;

namespace LansaLix
{
    public sealed class CombatNotificationMap
    {
        private const int QueueCapacity = 10;
        private readonly Dictionary<EntityHandle, float> notificationTimeMap = new();
        private readonly Queue<EntityHandle> entityHandleQueue = new(capacity: QueueCapacity);

        public void Clear()
        {
            notificationTimeMap.Clear();
            entityHandleQueue.Clear();
        }

        public float GetNotificationTime(EntityHandle entHandle)
        {
            if (notificationTimeMap.TryGetValue(entHandle, out var notifTime))
            {
                return notifTime;
            }

            return 0;
        }

        public void SetNotificationTime(EntityHandle entHandle, float nextNotifTime)
        {
            // Updating an entity that is already tracked keeps its queue position, so eviction
            // follows first insertion, not last update. Example: add A through J, update A, then
            // add K, and A is evicted.
            if (!entityHandleQueue.Contains(entHandle))
            {
                while (entityHandleQueue.Count >= QueueCapacity)
                {
                    var removeHandle = entityHandleQueue.Dequeue();
                    notificationTimeMap.Remove(removeHandle);
                }

                entityHandleQueue.Enqueue(entHandle);
            }

            notificationTimeMap[entHandle] = nextNotifTime;
        }
    }
}
