/*
 * Toggles the debug console with its input: each update, a consumed debug-console input queues a
 * close event when the screen is open and an open event otherwise. Its components keep the
 * application state, which is handed to the visual through a queued callback after the visual
 * registers.
 */
using LansaLix.EcsEventSystem;

namespace LansaLix
{
    [ScreenName(ScreenName.DebugConsole)]
    public sealed class DebugConsoleScreen : BaseScreen<DebugConsoleScreenVisual, DebugConsoleScreen.Components>
    {
        public override ScreenName GetScreenName()
        {
            return ScreenName.DebugConsole;
        }

        public override string GetVisualResourceName()
        {
            return "DebugConsoleScreenVisual";
        }

        protected override void UpdateInternal(Components comps)
        {
            // The toggle is checked on every update whether or not the console is open, so the
            // same input both opens and closes it.
            if (comps.input.ConsumeInput(GameInputName.DebugConsole))
            {
                if (IsOpen())
                {
                    comps.events.AddEvent(EventScreenClose.Create(ScreenName.DebugConsole));
                }
                else
                {
                    comps.events.AddEvent(EventScreenOpen.Create(ScreenName.DebugConsole));
                }
            }
        }

        protected override void OnRegisterVisual(DebugConsoleScreenVisual visual, Components comps)
        {
            AddCallback(components =>
            {
                visual.AppState = components.appState;
            });
        }

        public sealed class Components : BaseScreen<DebugConsoleScreenVisual, DebugConsoleScreen.Components>.Components
        {
            public ClientApplicationState appState;

            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                this.appState = appState;
            }
        }
    }
}
