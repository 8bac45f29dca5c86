/*
 * Reports an interactive keybind session as one of three states, with prompt text attached only in
 * the Prompt state.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnInteractiveKeybindStateChange : Event<EventOnInteractiveKeybindStateChange>
    {
        public StateType State { get; private set; }
        public string PromptText { get; private set; } = "";

        public static EventOnInteractiveKeybindStateChange Create(StateType state, string promptText)
        {
            // Prompt text must be non-empty exactly when the state is Prompt; Begin or Done with
            // text, or Prompt without text, fails the assertion.
            Log.Assert(LogGroups.Gameplay, (state == StateType.Prompt) == !string.IsNullOrEmpty(promptText));
            
            var evt = Event.GetFromPool<EventOnInteractiveKeybindStateChange>();
            evt.State = state;
            evt.PromptText = promptText;

            return evt;
        }


        public enum StateType
        {
            Begin,
            Prompt,
            Done,
        }
    }
}
