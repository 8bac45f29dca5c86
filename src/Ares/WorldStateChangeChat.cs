/*
 * Posts a chat entry, identified by a text key, aimed at one target entity. Neither the key nor
 * the handle is checked, so an invalid target handle passes through.
 */
namespace LansaLix.Ares {
    using LansaLix.Ares.SharedSOs;

    public sealed class WorldStateChangeChat : WorldStateChange {
        public string TextKey { get; private set; } = "";
        public EntityHandle TargetEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        public WorldStateChangeChat( string setTextKey, EntityHandle targetEntityHandle ) {
            TextKey = setTextKey;
            TargetEntityHandle = targetEntityHandle;
        }

        public override string ToString() {
            return $"{nameof(WorldStateChangeChat)}-{nameof(TextKey)}:{TextKey}-{nameof(TargetEntityHandle)}:{TargetEntityHandle}";
        }
    }
}
