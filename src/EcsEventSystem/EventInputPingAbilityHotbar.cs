/*
 * Carries a ping on an ability hotbar entry: the source entity, the ability handle and the
 * WasInstigator flag supplied by the caller.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventInputPingAbilityHotbar : Event<EventInputPingAbilityHotbar>
    {
        public bool WasInstigator { get; private set; }

        public EntityHandle SourceEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        public Handle<AbilityInUse> AbilityHandle { get; private set; } = Handle<AbilityInUse>.Invalid;

        public static EventInputPingAbilityHotbar Create(
            EntityHandle sourceEntityHandle,
            Handle<AbilityInUse> abilityHandle,
            bool setWasInstigator)
        {
            // These asserts have no message text, unlike the ones in EventInputConsumeItem.
            Log.Assert(LogGroups.Gameplay, sourceEntityHandle.IsValid);
            Log.Assert(LogGroups.Gameplay, abilityHandle.IsValid);

            EventInputPingAbilityHotbar ev = Event.GetFromPool<EventInputPingAbilityHotbar>();
            ev.SourceEntityHandle = sourceEntityHandle;
            ev.AbilityHandle = abilityHandle;
            ev.WasInstigator = setWasInstigator;
            return ev;
        }

        /// <summary>
        /// The copy is made through Create, so it runs the same validity asserts on both handles
        /// again.
        /// </summary>
        public override Event CreateCopy()
        {
            return Create(SourceEntityHandle, AbilityHandle, WasInstigator);
        }
    }
}
