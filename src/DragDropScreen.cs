/*
 * Shows an icon that follows the pointer while an inventory item is dragged, driven by UI drag
 * events. At initialization the screen subscribes to begin, cancel and end drag events. Each frame
 * it handles pending events, but only once the local entity is in the world. Each handler passes
 * the event on to the visual, which starts loading the item's icon sprite on begin and hides the
 * icon on cancel or end. Components fetch the client asset database once at init, and the visual
 * receives it with the event database when it registers.
 */
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;

namespace LansaLix
{
    [ScreenName(ScreenName.DragDrop)]
    public sealed class DragDropScreen : BaseScreen<DragDropScreenVisual, DragDropScreen.Components>
    {
        public sealed class Components : BaseScreen<DragDropScreenVisual, Components>.Components
        {
            public AssetLibrary assetLibrary;
            public ClientAssetDB clientAssetDb;
            
            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                this.assetLibrary = appState.GetAssetLibrary();
                this.clientAssetDb = appState.ClientAssetDB;
            }
        }

        protected override SystemId EventSystemId => SystemId.DragDropScreen;

        public override ScreenName GetScreenName()
        {
            return ScreenName.DragDrop;
        }

        public override string GetVisualResourceName()
        {
            return DragDropScreenVisual.ResourceName;
        }

        public override bool DoesBlockInteractions()
        {
            return false;
        }

        protected override void OnRegisterVisual(DragDropScreenVisual visual, Components comps)
        {
            visual.Initialize(comps.clientAssetDb, comps.events.GetEventDB());
        }

        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            // All three handlers are registered as queueable; each receives a wasQueued flag, but
            // none of them reads it.
            EventHandlers.Subscribe<EventDragBeginUI>(comps.events, HandleEventDragBeginUI, queueable: true);
            EventHandlers.Subscribe<EventDragCancelUI>(comps.events, HandleEventDragCancelUI, queueable: true);
            EventHandlers.Subscribe<EventDragEndUI>(comps.events, HandleEventDragEndUI, queueable: true);
        }

        protected override void UpdateInternalWithVisual(DragDropScreenVisual visual, Components comps)
        {
            // While the local entity is not in the world, HandleEvents is not called, so no drag
            // event is processed that frame.
            if (comps.networkRo.LocalEntityHandleInWorld.IsInvalid)
            {
                return;
            }
            
            // Dispatches pending events to the handlers below, passing the same Components
            // instance to each.
            EventHandlers.HandleEvents(comps.events, comps);
        }

        private void HandleEventDragBeginUI(EventDragBeginUI ev, bool wasQueued, Components comps)
        {
            // Every handler does nothing when no visual is currently registered.
            DragDropScreenVisual visual = this.GetVisualSpecific();
            if (visual != null)
            {
                // An item without ItemData falls back to an empty address instead of throwing, and
                // the local entity handle is passed as the owner of the sprite load.
                visual.StartDrag(ev.InventoryItem.ItemData?.AssetAddressIcon ?? string.Empty, comps.networkRo.LocalEntityHandle);
            }
        }

        private void HandleEventDragCancelUI(EventDragCancelUI ev, bool wasQueued, Components comps)
        {
            DragDropScreenVisual visual = this.GetVisualSpecific();
            if (visual != null)
            {
                visual.CancelDrag();
            }
        }

        private void HandleEventDragEndUI(EventDragEndUI ev, bool wasQueued, Components comps)
        {
            DragDropScreenVisual visual = this.GetVisualSpecific();
            if (visual != null)
            {
                visual.EndDrag();
            }
        }
    }
}
