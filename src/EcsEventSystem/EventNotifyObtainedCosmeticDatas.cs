/*
 * Pooled event listing cosmetic data ids, built from one id or from an array. The list is created
 * once per instance and reused, so both creators clear it first; without that, new ids would be
 * appended to those from an earlier use.
 */
using System.Collections.Generic;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventNotifyObtainedCosmeticDatas : Event<EventNotifyObtainedCosmeticDatas>
    {
        public readonly List<string> cosmeticDataIds = new List<string>();

        public static EventNotifyObtainedCosmeticDatas Create(string setCosmeticDataId)
        {
            var evt = Event.GetFromPool<EventNotifyObtainedCosmeticDatas>();
            evt.cosmeticDataIds.Clear();
            evt.cosmeticDataIds.Add(setCosmeticDataId);
            return evt;
        }

        public static EventNotifyObtainedCosmeticDatas Create(string[] setCosmeticDataIds)
        {
            var evt = Event.GetFromPool<EventNotifyObtainedCosmeticDatas>();
            evt.cosmeticDataIds.Clear();
            // A null array makes AddRange throw ArgumentNullException, while a null single id is
            // added as a null entry.
            evt.cosmeticDataIds.AddRange(setCosmeticDataIds);
            return evt;
        }
    }
}
