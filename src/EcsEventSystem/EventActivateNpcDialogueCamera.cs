/*
 * Asks for the dialogue camera to follow an entity, optionally with a target rotation and a
 * shoulder offset. Create fills a pooled instance from its arguments.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventActivateNpcDialogueCamera : Event<EventActivateNpcDialogueCamera>
    {
        public EntityHandle FollowEntityHandle
        {
            get;
            private set;
        }

        public float TargetRotation
        {
            get;
            private set;
        }

        public bool UseShoulderOffsetCam
        {
            get;
            private set;
        }

        /// <summary>
        /// Omitted arguments give a rotation of 0 and no shoulder offset. All three properties are
        /// assigned here, so each one reflects this call alone.
        /// </summary>
        public static EventActivateNpcDialogueCamera Create(EntityHandle followEntityHandle, float targetRotation = 0.0f, bool useShoulderOffsetCam = false)
        { 
            Log.Assert(LogGroups.Gameplay, followEntityHandle.IsValid, "Expected unitEntityHandle to be valid");

            EventActivateNpcDialogueCamera ev = GetFromPool<EventActivateNpcDialogueCamera>();
            ev.FollowEntityHandle           = followEntityHandle;
            ev.TargetRotation               = targetRotation;
            ev.UseShoulderOffsetCam         = useShoulderOffsetCam;
            
            return ev;
        }

        public override string ToString()
        {
            // Prints only the followed entity; the rotation and the shoulder flag are left out.
            return $"{TypeName}-FollowEntityHandle:{FollowEntityHandle}";
        }
    }
}
