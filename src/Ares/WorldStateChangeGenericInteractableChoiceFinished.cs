/*
 * Reports that a choice on an interactable finished, carrying only that interactable's handle.
 */
#define LANSALIX_LOGGING_ENABLED

namespace LansaLix.Ares
{
    public class WorldStateChangeGenericInteractableChoiceFinished : WorldStateChange
    {
        public EntityHandle InteractableVotedOn { get; private set; }

        /// <summary>
        /// Stores the handle without a validity check, so an invalid handle passes through.
        /// </summary>
        public WorldStateChangeGenericInteractableChoiceFinished(EntityHandle interactableVotedOn)
        {
            InteractableVotedOn = interactableVotedOn;
        }
    }
}
