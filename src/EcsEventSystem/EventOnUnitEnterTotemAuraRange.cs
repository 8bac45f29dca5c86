/*
 * Announces that a unit entered the range of a totem aura, carrying the unit handle, the totem
 * handle and the aura data. The pool size hint is 40.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitEnterTotemAuraRange : Event<EventOnUnitEnterTotemAuraRange>
    {
        public LansaLix.Ares.EntityHandle UnitHandle { get; private set; } = LansaLix.Ares.EntityHandle.InvalidEntity;
        public LansaLix.Ares.EntityHandle TotemHandle { get; private set; } = LansaLix.Ares.EntityHandle.InvalidEntity;
        public LansaLix.Ares.SharedSOs.TotemAuraData TotemAura { get; private set; }

        public static EventOnUnitEnterTotemAuraRange Create(LansaLix.Ares.EntityHandle setUnitHandle, LansaLix.Ares.EntityHandle setTotemHandle, LansaLix.Ares.SharedSOs.TotemAuraData setTotemAura)
        {
            // Both handles are asserted valid, but the aura data is stored without any check.
            Log.Assert(LogGroups.Gameplay, setUnitHandle.IsValid, "Expected setUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setTotemHandle.IsValid, "Expected setTotemHandle to be valid");

            EventOnUnitEnterTotemAuraRange evt = Event.GetFromPool<EventOnUnitEnterTotemAuraRange>();
            evt.UnitHandle = setUnitHandle;
            evt.TotemHandle = setTotemHandle;
            evt.TotemAura = setTotemAura;
            return evt;
        }

        /// <summary>
        /// The copy goes through Create, so the handles are asserted again and the copy is a
        /// separate instance from the pool holding the same three values.
        /// </summary>
        public override Event CreateCopy()
        {
            return Create(UnitHandle, TotemHandle, TotemAura);
        }

        public override int GetGenericPoolMaxExpectedSize()
        {
            return 40;
        }
    }
}
