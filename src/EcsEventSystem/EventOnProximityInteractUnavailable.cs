/*
 * Pooled event carrying an instigating unit handle and a target entity handle, both overwritten in
 * Create; Loggable returns false.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnProximityInteractUnavailable : Event<EventOnProximityInteractUnavailable>
    {
        public EntityHandle InstigatingUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle TargetEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        public override bool Loggable => false;

        public static EventOnProximityInteractUnavailable Create(EntityHandle setInstigatingUnitHandle, EntityHandle setTargetEntityHandle)
        {
            EventOnProximityInteractUnavailable retval = GetFromPool<EventOnProximityInteractUnavailable>();
            retval.InstigatingUnitHandle = setInstigatingUnitHandle;
            retval.TargetEntityHandle = setTargetEntityHandle;
            return retval;
        }

        public override string ToString()
        {
            // Produces e.g.
            // EventOnProximityInteractUnavailable-InstigatingUnitHandle:<h>-TargetEntityHandle:<h>,
            // using each handle's own ToString.
            return $"{nameof(EventOnProximityInteractUnavailable)}-InstigatingUnitHandle:{InstigatingUnitHandle}-TargetEntityHandle:{TargetEntityHandle}";
        }
    }
}
