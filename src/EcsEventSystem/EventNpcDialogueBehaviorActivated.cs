/*
 * Signals that NPC dialogue behavior was activated for an entity. Create asserts that the handle
 * is valid before storing it.
 */
namespace LansaLix.EcsEventSystem
{
    using Ares;

    public class EventNpcDialogueBehaviorActivated : Event<EventNpcDialogueBehaviorActivated>
    {
        /// <summary>
        /// The setter is public, so a handle assigned after Create bypasses the validity assert.
        /// </summary>
        public EntityHandle EntityHandle { get; set; } = EntityHandle.InvalidEntity;

        public static EventNpcDialogueBehaviorActivated Create(EntityHandle entityHandle)
        {
            Log.Assert(LogGroups.Gameplay, entityHandle.IsValid, "Expected entHandle to be valid");

            EventNpcDialogueBehaviorActivated ev    = GetFromPool<EventNpcDialogueBehaviorActivated>();
            ev.EntityHandle                         = entityHandle;
            return ev;
        }        
    }
}
