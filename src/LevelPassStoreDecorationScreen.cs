/*
 * Registers the level pass store decoration screen and wires its visual's close request to queue
 * an EventCloseLevelPassStoreScreen event; its Components class needs no initialisation.
 */
using LansaLix.EcsEventSystem;

namespace LansaLix {
    [ScreenName(ScreenName.LevelPassStoreDecoration)]
    public sealed class LevelPassStoreDecorationScreen : BaseScreen<LevelPassStoreDecorationScreenVisual, LevelPassStoreDecorationScreen.Components> {
        public override ScreenName GetScreenName() {
            return ScreenName.LevelPassStoreDecoration;
        }

        public override string GetVisualResourceName() {
            return LevelPassStoreDecorationScreenVisual.ResourceName;
        }

        protected override void OnRegisterVisual(LevelPassStoreDecorationScreenVisual visual, Components comps) {
            // The action does not add the event directly; it passes AddCallback a lambda that adds
            // it to comps.events once it is given the components.
            visual.OnCloseScreen = () => {
                AddCallback((comps) => {
                    comps.events.AddEvent(EventCloseLevelPassStoreScreen.Create());
                });
            };
        }

        public sealed class Components : BaseScreen<LevelPassStoreDecorationScreenVisual, Components>.Components {
            public override void InitInternal(ClientApplicationState appState, GameState gameState) {
            }
        }
    }
}
