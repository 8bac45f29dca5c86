/*
 * Asks for an action's visual effect to play on a target entity, holding the target handle and the
 * ActionData; the target handle is asserted valid.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeActionPlayVfx : WorldStateChange
    {
        public EntityHandle TargetEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public LansaLix.Ares.SharedSOs.ActionData ActionData { get; private set; }
        
        public WorldStateChangeActionPlayVfx( EntityHandle targetHandle, LansaLix.Ares.SharedSOs.ActionData setActionData )
        {
            Log.Assert( LogGroups.Gameplay, targetHandle.IsValid, "Expected targetHandle to be valid" );
            TargetEntityHandle = targetHandle;
            ActionData = setActionData;
        }

        public override string ToString()
        {
            // This reads ActionData.DebugName and so needs a non-null ActionData.
            return string.Format( "{0}-TargetEntityHandle:{1}-ActionData:{2}",
                nameof( WorldStateChangeActionPlayVfx ),
                TargetEntityHandle,
                ActionData.DebugName );
        }
    }
}
