/*
 * Pooled event describing a proximity interaction: the instigating unit, the target entity and its
 * type, plus two ping flags that default to false. Create overwrites every property, so a reused
 * instance carries nothing over. Loggable is overridden to return false.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnProximityInteractAvailable : Event<EventOnProximityInteractAvailable>
    {
        /// <summary>
        /// Create always assigns both handles; the InvalidEntity initializers apply only to an
        /// instance not built by Create.
        /// </summary>
        public EntityHandle InstigatingUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle TargetEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityType TargetEntityType { get; private set; }
        public bool IsPingInteraction { get; private set; }
        public bool CanInspectPing { get; private set; }

        public override bool Loggable => false;

        public static EventOnProximityInteractAvailable Create(EntityHandle setInstigatingUnitHandle, EntityHandle setTargetEntityHandle, EntityType setTargetEntityType, bool isPingInteraction = false, bool canInspectPing = false)
        {
            EventOnProximityInteractAvailable retval = GetFromPool<EventOnProximityInteractAvailable>();
            retval.InstigatingUnitHandle = setInstigatingUnitHandle;
            retval.TargetEntityHandle = setTargetEntityHandle;
            retval.TargetEntityType = setTargetEntityType;
            retval.IsPingInteraction = isPingInteraction;
            retval.CanInspectPing = canInspectPing;
            return retval;
        }

        /// <summary>
        /// Formats every property except CanInspectPing, e.g.
        /// EventOnProximityInteractAvailable-InstigatingUnitHandle:&lt;h&gt;-TargetEntityHandle:&lt;h&gt;-TargetEntityType:&lt;t&gt;-IsPingInteraction:True.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(EventOnProximityInteractAvailable)}-InstigatingUnitHandle:{InstigatingUnitHandle}-TargetEntityHandle:{TargetEntityHandle}-TargetEntityType:{TargetEntityType}-IsPingInteraction:{IsPingInteraction}";
        }
    }
}
