/*
 * Announces that a stage mutator was added as an artifact, with a flag for whether it was applied
 * mid-run. Neither value is checked.
 */
namespace LansaLix.Ares {
    using LansaLix.Ares.SharedSOs;

    public sealed class WorldStateChangeArtifactAdded : WorldStateChange {
        public StageMutatorData MutatorData { get; private set; }
        public bool WasAppliedMidRun { get; private set; }

        public WorldStateChangeArtifactAdded( StageMutatorData mutatorData, bool wasAppliedMidRun ) {
            MutatorData = mutatorData;
            WasAppliedMidRun = wasAppliedMidRun;
        }

        public override string ToString() {
            // The label uses nameof the type StageMutatorData rather than the property
            // MutatorData, so logs show the type's name.
            return $"{nameof( WorldStateChangeArtifactAdded )}-{nameof( StageMutatorData )}:{MutatorData}-{nameof( WasAppliedMidRun )}:{WasAppliedMidRun}";
        }
    }
}
