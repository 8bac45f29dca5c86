/*
 * Signals the cancellation of a cosmetic for a unit, carrying the unit's handle and the cosmetic's
 * data id.
 */
using LansaLix;
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnCosmeticCancel : Event<EventOnCosmeticCancel>
    {
        public EntityHandle UnitEntHandle { get; private set; } = EntityHandle.InvalidEntity;

        public string CosmeticDataId { get; private set; } = string.Empty;

        public static EventOnCosmeticCancel Create(EntityHandle unitEntHandle, string cosmeticDataId)
        {
            // The handle must be valid and the id non-empty, though a whitespace-only id still
            // passes IsNullOrEmpty.
            Log.Assert(LogGroups.Gameplay, unitEntHandle.IsValid);
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(cosmeticDataId));

            EventOnCosmeticCancel eventOnCosmeticCancel = Event.GetFromPool<EventOnCosmeticCancel>();
            eventOnCosmeticCancel.UnitEntHandle = unitEntHandle;
            eventOnCosmeticCancel.CosmeticDataId = cosmeticDataId;

            return eventOnCosmeticCancel;
        }
    }
}
