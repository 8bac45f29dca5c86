/*
 * Carries a text key and a target entity handle, both stored as given with no checks.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeDebugChat : WorldStateChange
    {
        public string TextKey { get; private set; } = "";
        public EntityHandle TargetEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        /// <summary>
        /// Neither argument is validated; a null key or an invalid handle is kept as passed.
        /// </summary>
        public WorldStateChangeDebugChat(string setTextKey, EntityHandle targetEntityHandle)
        {
            TextKey = setTextKey;
            TargetEntityHandle = targetEntityHandle;
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeDebugChat)}-TextKey:{TextKey}-TargetEntityHandle:{TargetEntityHandle}";
        }
    }
}
