/*
 * Reports that an instigator started or stopped hovering an entity, with IsHovered telling the two
 * apart, and carries the entity type the raycast found. Create asserts both handles and fills a
 * pooled instance. CreateCopy goes back through Create, so every copy passes the same checks.
 */
using LansaLix;
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventInputHoverEntity : Event<EventInputHoverEntity>
    {
        public EntityType RaycastEntType { get; private set; }

        public EntityHandle EntHandleInstigator { get; private set; } = EntityHandle.InvalidEntity;

        public EntityHandle EntHandleHovered { get; private set; } = EntityHandle.InvalidEntity;

        public bool IsHovered { get; private set; }

        /// <summary>
        /// This override returns false for every instance of this type, whatever the base class
        /// would report.
        /// </summary>
        public override bool Loggable => false;

        public static EventInputHoverEntity Create(
            EntityHandle entInstigator,
            EntityHandle entHovered,
            EntityType raycastEntType,
            bool isHovered)
        {
            Log.Assert(LogGroups.Gameplay, entInstigator.IsValid, "Expected entInstigator to be valid");
            Log.Assert(LogGroups.Gameplay, entHovered.IsValid, "Expected entHovered to be valid");

            EventInputHoverEntity ev = Event.GetFromPool<EventInputHoverEntity>();
            ev.EntHandleInstigator = entInstigator;
            ev.EntHandleHovered = entHovered;
            ev.RaycastEntType = raycastEntType;
            ev.IsHovered = isHovered;
            return ev;
        }

        /// <summary>
        /// Builds a separate pooled instance holding the same four values instead of handing out
        /// this one.
        /// </summary>
        public override Event CreateCopy()
        {
            return Create(EntHandleInstigator, EntHandleHovered, RaycastEntType, IsHovered);
        }

        public override string ToString()
        {
            // The text lists all four fields in the same order in which Create takes them.
            return string.Format("{0}-EntHandleInstigator:{1}-EntHandleHovered:{2}-RaycastEntType:{3}-IsHovered:{4}",
                nameof(EventInputHoverEntity), EntHandleInstigator, EntHandleHovered, RaycastEntType, IsHovered);
        }
    }
}
