/*
 * Pooled event carrying the handle of a unit whose spawn animation has finished. Create asserts
 * that the handle is valid before storing it. ToString includes the handle for logging.
 */
using LansaLix;
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventSpawnAnimationComplete : Event<EventSpawnAnimationComplete>
    {
        /// <summary>
        /// Starts as InvalidEntity until Create assigns it.
        /// </summary>
        public EntityHandle UnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        
        public static EventSpawnAnimationComplete Create(EntityHandle setUnitHandle)
        {
            Log.Assert(
                LogGroups.Gameplay,
                setUnitHandle.IsValid,
                "Must past valid UnitHandle"
            );
            var eventObject = GetFromPool<EventSpawnAnimationComplete>();
            eventObject.UnitHandle = setUnitHandle;
            return eventObject;
        }

        public override string ToString()
        {
            // Produces "EventSpawnAnimationComplete-UnitHandle:" followed by the handle's own
            // string form.
            return $"{nameof(EventSpawnAnimationComplete)}" +
                   $"-UnitHandle:{UnitHandle}";
        }
    }
}
