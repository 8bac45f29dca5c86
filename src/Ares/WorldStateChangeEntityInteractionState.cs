/*
 * Records one transition of an entity's interaction state machine, from one state to another,
 * caused by an instigator entity, and takes part in prediction. Matching against a predicted
 * change compares every stored field, so a prediction counts only when all handles, both states,
 * the synchronization mode and the change id agree. CreatePredictionWrapper wraps this instance
 * for the prediction flow.
 */
#define LANSALIX_LOGGING_ENABLED

using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeEntityInteractionState : WorldStateChangeSupportsPrediction
    {
        public EntityHandle EntityHandleInstigator { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle EntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        /// <summary>
        /// Starts as default rather than a named invalid value; the constructor asserts that the
        /// transition handle it is given is valid.
        /// </summary>
        public InteractionStateTransitionHandle TransitionHandle { get; private set; } = default;
        public InteractionStateHandle StateHandleFrom { get; private set; } = InteractionStateHandle.StateHandleInvalid;
        public InteractionStateHandle StateHandleTo { get; private set; } = InteractionStateHandle.StateHandleInvalid;
        /// <summary>
        /// This starting value is always overwritten, because the constructor stores the mode it is
        /// passed.
        /// </summary>
        public InteractionStateMachine.SynchronizationMode SynchronizationMode { get; private set; } = InteractionStateMachine.SynchronizationMode.SharedForAllClients;
        public WorldStateChangeId WorldStateChangeId { get; private set; } = WorldStateChangeId.Invalid;

        /// <summary>
        /// Asserts that both entity handles, the transition and both states are valid. The
        /// worldStateChangeId is stored without a check, so WorldStateChangeId.Invalid can pass
        /// through.
        /// </summary>
        public WorldStateChangeEntityInteractionState(EntityHandle entityHandleInstigator, EntityHandle entityHandle, InteractionStateTransitionHandle transitionHandle, InteractionStateHandle stateFrom, InteractionStateHandle stateTo, InteractionStateMachine.SynchronizationMode synchronizationMode, WorldStateChangeId worldStateChangeId)
        {
            Log.Assert(LogGroups.Gameplay, entityHandleInstigator.IsValid, "Expected entityHandleInstigator to be valid");
            Log.Assert(LogGroups.Gameplay, entityHandle.IsValid, "Expected entityHandle to be valid");
            Log.Assert(LogGroups.Gameplay, transitionHandle.IsValid(), "Expected transitionHandle to be valid");
            Log.Assert(LogGroups.Gameplay, stateFrom.IsValid(), "Expected stateFrom to be valid");
            Log.Assert(LogGroups.Gameplay, stateTo.IsValid(), "Expected stateTo to be valid");

            EntityHandleInstigator = entityHandleInstigator;
            EntityHandle = entityHandle;
            TransitionHandle = transitionHandle;

            StateHandleFrom = stateFrom;
            StateHandleTo = stateTo;

            SynchronizationMode = synchronizationMode;

            WorldStateChangeId = worldStateChangeId;
        }

        /// <summary>
        /// Returns the id given at construction, unlike entity removal, which always reports
        /// Invalid.
        /// </summary>
        public override WorldStateChangeId GetWorldStateChangeId()
        {
            return WorldStateChangeId;
        }

        /// <summary>
        /// Matches only another WorldStateChangeEntityInteractionState; a null or any other type
        /// returns false. All seven fields must be equal, so the same transition reported with a
        /// different instigator counts as a misprediction.
        /// </summary>
        public override bool IsSameAsPredicted(WorldStateChange worldStateChangePredicted)
        {
            if (worldStateChangePredicted is WorldStateChangeEntityInteractionState other)
            {
                return EntityHandleInstigator.Equals(other.EntityHandleInstigator) &&
                       EntityHandle.Equals(other.EntityHandle) &&
                       TransitionHandle.Equals(other.TransitionHandle) &&
                       StateHandleTo.Equals(other.StateHandleTo) &&
                       StateHandleFrom.Equals(other.StateHandleFrom) &&
                       SynchronizationMode == other.SynchronizationMode &&
                       WorldStateChangeId.Equals(other.WorldStateChangeId);
            }

            return false;
        }

        /// <summary>
        /// Each call creates a new wrapper holding this instance and the given flow type.
        /// </summary>
        public override WorldStateChange CreatePredictionWrapper(PredictionFlowType predictionFlowType)
        {
            return new WorldStateChangePredictionWrapper<WorldStateChangeEntityInteractionState>(this, predictionFlowType);
        }

        /// <summary>
        /// Leaves out the instigator, both states and the id, so two transitions that share the
        /// entity and transition handle print the same.
        /// </summary>
        public override string ToString()
        {
            return $"{"WorldStateChangeEntityInteractionState"} {EntityHandle} [{TransitionHandle}]";
        }
    }
}
