/*
 * Carries one interaction-state change of an entity: who caused it, which entity changed, the
 * transition taken, the target state and whether the change was scheduled. Create asserts that all
 * four handles are valid and then fills a pooled instance. Readers get the values back only
 * through the Get methods and IsScheduled, because the fields are private and only Create writes
 * them.
 */
using LansaLix;
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventEntityInteractionStateChange : Event<EventEntityInteractionStateChange>
    {
        /// <summary>
        /// These initializers apply only when an instance is first constructed; a pooled instance
        /// that is reused keeps whatever Create last wrote.
        /// </summary>
        private EntityHandle entHandleInstigator = EntityHandle.InvalidEntity;
        private EntityHandle entHandle = EntityHandle.InvalidEntity;
        private InteractionStateTransitionHandle transHandle = 0;
        private InteractionStateHandle stateHandleTo = InteractionStateHandle.StateHandleInvalid;
        private bool scheduled = false;

        public EntityHandle GetEntityHandleInstigator()
        {
            return this.entHandleInstigator;
        }

        public EntityHandle GetEntityHandle()
        {
            return this.entHandle;
        }

        public InteractionStateHandle GetStateHandleTo()
        {
            return this.stateHandleTo;
        }

        public InteractionStateTransitionHandle GetTransitionHandle()
        {
            return this.transHandle;
        }

        public bool IsScheduled()
        {
            return this.scheduled;
        }

        public static EventEntityInteractionStateChange Create(
            EntityHandle entHandleInstigator,
            EntityHandle entHandle,
            InteractionStateTransitionHandle transHandle,
            InteractionStateHandle stateTo,
            bool scheduled)
        {
            Log.Assert(LogGroups.Gameplay, entHandleInstigator.IsValid, "Expected entHandleInstigator to be valid");
            Log.Assert(LogGroups.Gameplay, entHandle.IsValid, "Expected entHandle to be valid");
            // Transition and state handles are checked through IsValid() methods, while entity
            // handles use an IsValid property.
            Log.Assert(LogGroups.Gameplay, transHandle.IsValid(), "Expected transHandle to be valid");
            Log.Assert(LogGroups.Gameplay, stateTo.IsValid(), "Expected stateTo to be valid");

            EventEntityInteractionStateChange ev = Event.GetFromPool<EventEntityInteractionStateChange>();
            ev.entHandleInstigator = entHandleInstigator;
            ev.entHandle = entHandle;
            ev.transHandle = transHandle;
            ev.stateHandleTo = stateTo;
            ev.scheduled = scheduled;
            return ev;
        }

        public override string ToString()
        {
            // Only the changed entity appears in the text; the instigator, transition, target
            // state and scheduled flag are left out.
            return string.Format("{0}-{1}", nameof(EventEntityInteractionStateChange), this.entHandle);
        }
    }
}
