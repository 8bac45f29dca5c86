/*
 * Pooled event carrying one EquipmentData. Create overwrites it on every call, and a null value is
 * stored as given.
 */
namespace LansaLix.EcsEventSystem
{
    using LansaLix.Ares.SharedSOs;

    public sealed class EventHoverVestigeCard : Event<EventHoverVestigeCard>
    {
        public EquipmentData EquipmentData { get; private set; }

        public static EventHoverVestigeCard Create(EquipmentData equipmentData)
        {
            var evt = Event.GetFromPool<EventHoverVestigeCard>();
            evt.EquipmentData = equipmentData;
            return evt;
        }
    }
}
