/*
 * Carries a request to open a named UI screen for a player unit at an interactable. Along with the
 * screen name it holds an optional title, one boolean parameter and the interaction state to move
 * to next. All values are fixed at construction and exposed read-only, and ToString lists every
 * one of them for logging.
 */
namespace LansaLix.Ares 
{
    public sealed class WorldStateChangeTriggerOpenUIScreenForInteractable : WorldStateChange
    {
        public WorldStateChangeTriggerOpenUIScreenForInteractable(EntityHandle interactableHandle, EntityHandle playerUnitHandle, InteractionStateHandle nextStateHandle, string screenNameText, string screenTitleText, bool screenParamBool)
        {
            Log.Assert(LogGroups.Gameplay, interactableHandle.IsValid, "Expected interactableHandle to be valid");
            Log.Assert(LogGroups.Gameplay, playerUnitHandle.IsValid, "Expected playerUnitHandle to be valid");
            // The next state must be either a valid handle or the StateHandleDontChange sentinel,
            // which this check accepts alongside valid handles even though it is not itself valid.
            Log.Assert(LogGroups.Gameplay, nextStateHandle.IsValid() || nextStateHandle == InteractionStateHandle.StateHandleDontChange, "Expected nextStateHandle to be valid");
            // Only the screen name is checked for null or empty. ScreenTitleText may be null or
            // empty, and a null value prints as nothing when interpolated in ToString.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(screenNameText), "Expected screenNameText to be valid");

            InteractableHandle = interactableHandle;
            PlayerUnitHandle = playerUnitHandle;
            NextStateHandle = nextStateHandle;
            ScreenNameText = screenNameText;
            ScreenTitleText = screenTitleText;
            ScreenParamBool = screenParamBool;
        }

        public EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public InteractionStateHandle NextStateHandle { get; private set; }
        public string ScreenNameText { get; private set; }
        public string ScreenTitleText { get; private set; }
        public bool ScreenParamBool { get; private set; }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeTriggerOpenUIScreenForInteractable)}-" +
                $"InteractableHandle:{InteractableHandle}-" +
                $"PlayerUnitHandle:{PlayerUnitHandle}-" +
                $"NextStateHandle:{NextStateHandle}-" +
                $"ScreenNameText:{ScreenNameText}-" +
                $"ScreenTitleText:{ScreenTitleText}-" +
                $"ScreenParamBool:{ScreenParamBool}";
        }
    }
}
