/*
 * Carries the handle of the unit whose ability animation translation begins. Create asserts the
 * handle is valid and fills an instance obtained from GetFromPool.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventAbilityAnimationOnTranslateBegin : Event<EventAbilityAnimationOnTranslateBegin>
    {
        /// <summary>
        /// Starts as InvalidEntity, so an instance that never went through Create reports an
        /// invalid handle.
        /// </summary>
        public EntityHandle UnitHandle { get; private set; } = EntityHandle.InvalidEntity;

        public static EventAbilityAnimationOnTranslateBegin Create(EntityHandle setUnitHandle)
        {
            Log.Assert(LogGroups.Gameplay, setUnitHandle.IsValid, "Must past valid UnitHandle");
            var result = GetFromPool<EventAbilityAnimationOnTranslateBegin>();
            result.UnitHandle = setUnitHandle;
            return result;
        }
        
        public override string ToString()
        {
            return $"{nameof(EventAbilityAnimationOnTranslateBegin)}-{nameof(UnitHandle)}:{UnitHandle}";
        }
    }
}
