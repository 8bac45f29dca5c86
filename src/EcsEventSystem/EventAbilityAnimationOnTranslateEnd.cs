/*
 * Carries the handle of the unit whose ability animation translation ends. It is built the same
 * way as the begin event, with a validity assert and GetFromPool.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventAbilityAnimationOnTranslateEnd : Event<EventAbilityAnimationOnTranslateEnd>
    {
        public EntityHandle UnitHandle { get; private set; } = EntityHandle.InvalidEntity;

        public static EventAbilityAnimationOnTranslateEnd Create(EntityHandle setUnitHandle)
        {
            Log.Assert(LogGroups.Gameplay, setUnitHandle.IsValid, "Must past valid UnitHandle");
            var result = GetFromPool<EventAbilityAnimationOnTranslateEnd>();
            result.UnitHandle = setUnitHandle;
            return result;
        }
        
        public override string ToString()
        {
            // Yields the type name, a dash, then "UnitHandle:" and the handle, the same layout as
            // the begin event.
            return $"{nameof(EventAbilityAnimationOnTranslateEnd)}-{nameof(UnitHandle)}:{UnitHandle}";
        }
    }
}
