using LansaLix;
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// Selection input on an entity. It can come from a click or be forced by proximity.
    /// </summary>
    public sealed class EventInputSelectEntity : Event<EventInputSelectEntity>
    {
        public EntityHandle EntityHandleInstigator { get; private set; } = EntityHandle.InvalidEntity;

        public EntityHandle EntityHandleSelected { get; private set; } = EntityHandle.InvalidEntity;

        /// <summary>
        /// If true, the player attempted to network request an action on the entity, without instigating unit targeting
        /// meaning the client action will generally do nothing and just allow the server to parse and confirm the action or not
        /// </summary>
        public bool IsRightClick { get; private set; }

        /// <summary>
        /// If true, this selection event was forced from a proximity interaction rather than from user input
        /// </summary>
        public bool IsForProximityInteract { get; private set; }

        /// <summary>
        /// Both flags can be true at the same time; nothing here makes them exclusive.
        /// </summary>
        public static EventInputSelectEntity Create(EntityHandle entInstigator, EntityHandle entHandle, bool isRightClick, bool isForProximityInteract)
        {
            // A valid instigator and a valid selected handle are required. The event is still
            // produced if an assert fails.
            Log.Assert(LogGroups.Gameplay, entInstigator.IsValid, "Expected entInstigator to be valid");
            Log.Assert(LogGroups.Gameplay, entHandle.IsValid, "Expected entHandle to be valid");

            EventInputSelectEntity ev = Event.GetFromPool<EventInputSelectEntity>();
            ev.EntityHandleInstigator = entInstigator;
            ev.EntityHandleSelected = entHandle;
            ev.IsRightClick = isRightClick;
            ev.IsForProximityInteract = isForProximityInteract;
            return ev;
        }

        public override string ToString()
        {
            return string.Format("{0}-Instigator:{1}-Selected:{2}-IsRightClick:{3}-IsForProximityInteract:{4}", nameof(EventInputSelectEntity),
                EntityHandleInstigator, EntityHandleSelected, IsRightClick, IsForProximityInteract);
        }
    }
}
