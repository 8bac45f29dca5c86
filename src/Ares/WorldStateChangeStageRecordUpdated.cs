/*
 * Reports that a stage record custom variable was updated, together with the source entity's
 * handle and an updater position as a fixed-point vector. Nothing is validated; all three values
 * are stored as given.
 */
using FixedPointy;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeStageRecordUpdated : WorldStateChange
    {
        public EntityHandle SourceEntityHandle { get; private set; }

        public StageRecordCustomVariable StageRecordVariable { get; private set; }

        public FixVec2 UpdaterPosition { get; private set; }

        public WorldStateChangeStageRecordUpdated(
            EntityHandle setSourceEntityHandle,
            StageRecordCustomVariable setStageRecordVariable,
            FixVec2 setUpdaterPosition)
        {
            SourceEntityHandle = setSourceEntityHandle;
            StageRecordVariable = setStageRecordVariable;
            UpdaterPosition = setUpdaterPosition;
        }
    }
}
