/*
 * Signals that a boss entity changed its AI behavior data and carries only that entity's handle.
 * The handle is not asserted, so an invalid handle is accepted.
 */
namespace LansaLix.Ares {
    public sealed class WorldStateChangeBossChangedAIBehaviorData : WorldStateChange {
        public EntityHandle EntityHandle { get; private set; }

        public WorldStateChangeBossChangedAIBehaviorData ( EntityHandle setEntityHandle ) {
            EntityHandle = setEntityHandle;
        }

        public override string ToString() {
            return $"{nameof( WorldStateChangeBossChangedAIBehaviorData )}-{nameof( EntityHandle )}:{EntityHandle}";
        }
    }
}
