/*
 * Serves as the base for dialog screens and links a SimpleDialogScreenVisual's intro animation to
 * the gamepad UI layer stack. When the intro starts, the screen raises a wait-for-transition
 * event; when the intro completes, it adds this screen's gamepad layer. Closing removes the layer.
 * Visuals of any other type register without these hooks.
 */
using LansaLix.EcsEventSystem;
using static LansaLix.SimpleDialogScreenVisual;

namespace LansaLix
{
    public abstract class SimpleDialogScreen : BaseDialogScreen<BaseDialogScreenVisual, SimpleDialogScreen.Components>
    {
        public class OpenParams : BaseDialogScreen<BaseDialogScreenVisual, Components>.OpenParams
        {
        }
        
        public class Components : BaseScreen<BaseDialogScreenVisual, Components>.Components
        {
            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
            }
        }

        protected override void OnRegisterVisual(BaseDialogScreenVisual visual, Components comps)
        {
            if (visual is SimpleDialogScreenVisual simpleDialog)
            {
                simpleDialog.OnIntroAnimationStarted = () =>
                {
                    this.AddCallback((comps) =>
                    {
                        comps.events.AddEvent(EventGamepadUILayerWaitForTransition.Create());
                    });
                };
                
                simpleDialog.OnIntroAnimationCompleted = () =>
                {
                   this.AddCallback((comps) =>
                    {
                        comps.events.AddEvent(EventGamepadUILayerAdded.Create(this.GetScreenName()));
                    });
                };
            }
        }

        protected override void CloseInternal(Components comps)
        {
            base.CloseInternal(comps);
            // The layer removal is raised only after the base close has run.
            comps.events.AddEvent(EventGamepadUILayerRemoved.Create());
        }
    }
}
