/*
 * Asks for a cosmetic, identified by a cosmetic data id, to be played on a unit, and flags whether
 * the play is scheduled.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnPlayCosmetic : Event<EventOnPlayCosmetic>
    {
        public LansaLix.Ares.EntityHandle UnitEntHandle { get; private set; } = LansaLix.Ares.EntityHandle.InvalidEntity;
        public string CosmeticDataId { get; private set; } = string.Empty;
        public bool IsScheduled { get; private set; }

        public static EventOnPlayCosmetic Create(LansaLix.Ares.EntityHandle unitEntHandle, string cosmeticDataId, bool isScheduled)
        {
            // Both the unit handle and the cosmetic id are asserted, so the property defaults,
            // InvalidEntity and an empty string, would each fail these checks.
            Log.Assert(LogGroups.Gameplay, unitEntHandle.IsValid);
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(cosmeticDataId));

            EventOnPlayCosmetic evt = Event.GetFromPool<EventOnPlayCosmetic>();
            evt.UnitEntHandle = unitEntHandle;
            evt.CosmeticDataId = cosmeticDataId;
            evt.IsScheduled = isScheduled;

            return evt;
        }
    }
}
