/*
 * Shows and hides tooltips in response to game and input events. Handlers are subscribed at
 * initialization and run once per update, after which the visual refreshes its visibility against
 * targeting state. Hovering UI shows UI tooltips, and hovering a world entity shows unit tooltips
 * placed around the entity's screen point or the mouse. Unhover, inventory interaction, input
 * schema change and feedback screen close hide them, and cinematics toggle the visual. The last
 * turn phase seen is kept so that world tooltips can be suppressed inside a combat zone outside
 * the player's turn.
 */
using System;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using UnityEngine;

namespace LansaLix;

[ScreenName(ScreenName.Tooltip)]
public sealed class TooltipScreen : BaseScreen<TooltipScreenVisual, TooltipScreen.Components>
{
    /// <summary>
    /// Written only by turn-phase events. Until one arrives it holds the enum's default value,
    /// which is what the combat-zone check in the hover handler compares against.
    /// </summary>
    private TurnPhase lastTurnPhase;
    protected override SystemId EventSystemId => SystemId.TooltipScreen;
    public override ScreenName GetScreenName() => ScreenName.Tooltip;
    
    public override string GetVisualResourceName() => "TooltipScreenVisual";
    
    public override bool DoesBlockInteractions() => false;

    protected override void OnRegisterVisual(TooltipScreenVisual visual, Components comps)
    {
        visual.Initialize(comps.clientAssetDb, comps.events.GetEventDB(), comps.localizationRo, comps.gamepadUIContextSystem);
    }

    protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
    {
        EventHandlers.Subscribe<EventCinematicPlaying>(comps.events, HandleEventCinematicPlaying, true);
        EventHandlers.Subscribe<EventHoverUI>(comps.events, HandleEventHoverUI, true);
        EventHandlers.Subscribe<EventUnhoverUI>(comps.events, HandleEventUnhoverUI, true);
        // Closing the feedback screen and changing the input schema reuse the unhover handler,
        // which ignores the event's contents and only hides tooltips.
        EventHandlers.Subscribe<EventCloseFeedbackScreen>(comps.events, HandleEventUnhoverUI, true);
        EventHandlers.Subscribe<EventOnInputSchemaChanged>(comps.events, HandleEventUnhoverUI, true);
        EventHandlers.Subscribe<EventInputHoverEntity>(comps.events, HandleEventInputHoverEntityUI, true);
        EventHandlers.Subscribe<EventOnInteractInventoryItemStart>(comps.events, HandleEventOnInteractInventoryItem, true);
        EventHandlers.Subscribe<EventOnTurnPhaseAdvanced>(comps.events, HandleEventOnTurnPhaseAdvanced, true);
    }

    protected override void UpdateInternalWithVisual(TooltipScreenVisual visual, Components comps)
    {
        // Without a viewer entity resolved in Components.InitInternal, no events are handled and
        // visibilities are not refreshed this frame.
        if (comps.viewerHandle.IsInvalid)
        {
            return;
        }
		
        // Handlers run before UpdateVisibilities, so this frame's show and hide requests are in
        // place before the targeting state is applied.
        EventHandlers.HandleEvents(comps.events, comps);
		
        visual.UpdateVisibilities(comps.targetingSystemRo.GetIsTargeting());
    }

    private void HandleEventCinematicPlaying(EventCinematicPlaying ev, bool wasQueued, Components comps)
    {
        var visual = GetVisualSpecific();
        // The visual is hidden while a cinematic plays and made visible again when it stops.
        if (visual != null) visual.SetVisible(!ev.IsPlaying);
    }

    private void HandleEventHoverUI(EventHoverUI ev, bool wasQueued, Components comps)
    {
        var visual = GetVisualSpecific();
        if (visual != null) visual.ShowUITooltips(ev, comps.viewerHandle, comps.clientUnitStateRo, comps.localizationRo, comps.worldEngineRo, comps.worldStateRo, comps.assetLibrary);
    }
    
    private void HandleEventUnhoverUI(EcsEventSystem.Event ev, bool wasQueued, Components comps)
    {
        var visual = GetVisualSpecific();
        if (visual != null) visual.HideTooltips();
    }

    private void HandleEventInputHoverEntityUI(EventInputHoverEntity ev, bool wasQueued, Components comps)
    {
        var visual = GetVisualSpecific();
        if (visual == null) return;

        var unitDbRo = comps.worldStateRo.GetUnitCombatDBRo();
        var viewerHandle = comps.viewerHandle;
        var doTooltips = ev.IsHovered;
        var tooltipOffset = visual.WorldTooltipOffset;
        var viewerCombatZoneHandle = CombatZoneDBHelper.GetCombatZoneHandle(viewerHandle, unitDbRo);
        // Outside a combat zone, hovering always shows tooltips. Inside one, they show only if the
        // last recorded phase is PlayerTurn, so a hover during another phase hides them instead.
        if (doTooltips && viewerCombatZoneHandle.IsValid)
        {
            doTooltips = lastTurnPhase == TurnPhase.PlayerTurn;
        }
        
        if (doTooltips)
        {
            // The cursor position is the fallback when the hovered entity has no transform viewer
            // or there is no main camera.
            var mousePos = comps.input.MousePos;

            if (comps.viewers.TryGetViewer(ev.EntHandleHovered, out IDataViewerEntityTransform transform))
            {
                if (Camera.main != null)
                {
                    mousePos = transform.GetEntityWorldPosition().ToVector3();
                    // The entity's world position is projected to screen pixels, so the tooltips
                    // stay anchored to the unit rather than following the cursor.
                    mousePos = Camera.main.WorldToScreenPoint(mousePos);
                }
            }
            
            // The tooltips are mirrored horizontally around the anchor. For example, an offset of
            // (40, 20) with an anchor at (500, 300) gives a left position of (460, 320) and a
            // right position of (540, 320).
            var leftTooltipPos = mousePos + new Vector3(-tooltipOffset.x, tooltipOffset.y, 0);
            var rightTooltipPos = mousePos + new Vector3(tooltipOffset.x, tooltipOffset.y, 0);
			
            visual.ShowWorldUnitTooltips(viewerHandle, viewerHandle, ev, comps.clientUnitStateRo, comps.worldStateRo, comps.assetLibrary, leftTooltipPos, rightTooltipPos, TooltipAnchor.RightCenter);
        }
        else
        {
            visual.HideTooltips();
        }
    }
    
    private void HandleEventOnInteractInventoryItem(EventOnInteractInventoryItemStart ev, bool wasQueued, Components comps)
    {
        var visual = GetVisualSpecific();
        if (visual != null) visual.HideTooltips();
    }

    private void HandleEventOnTurnPhaseAdvanced(EventOnTurnPhaseAdvanced ev, bool wasQueued, Components comps)
    {
        // This handler only records the phase. The value is read on the next entity hover.
        lastTurnPhase = ev.WorldStateChange.NewTurnPhase;
    }

    /// <summary>
    /// Holds the read-only state and services that the handlers and visual need. These are filled
    /// from the application state when the screen's components are initialized.
    /// </summary>
    public sealed class Components : BaseScreen<TooltipScreenVisual, Components>.Components
    {
        public WorldState.IReadonly worldStateRo;
        public SharedDataLoader.AssetLibrary assetLibrary;
        public ClientAssetDB clientAssetDb;
        public TargetingSystem.State.IReadonly targetingSystemRo;
        public AppViewersDB.IReadonly viewers;
        public WorldEngine.IReadonly worldEngineRo;
        public ClientUnitState.IReadOnly clientUnitStateRo;
        /// <summary>
        /// Stays invalid if neither branch in InitInternal assigns it, and this causes
        /// UpdateInternalWithVisual to return early.
        /// </summary>
        public EntityHandle viewerHandle = EntityHandle.InvalidEntity;

        public override void InitInternal(ClientApplicationState appState, GameState gameState)
        {
            worldStateRo = appState.WorldClient.GetWorldStateRo();
            assetLibrary = appState.GetAssetLibrary();
            clientAssetDb = appState.ClientAssetDB;
            targetingSystemRo = appState.GetTargetingRo();
            viewers = appState.AppViewersDB;
            worldEngineRo = appState.WorldClient.GetWorldEngineRo();
            clientUnitStateRo = appState.EventOrchestration.ClientUnitStateRo;
            var localHandle = appState.GetNetworkRo().LocalEntityHandleInWorld;
            if (localHandle.IsValid)
            {
                viewerHandle = localHandle;
            }
            else if(appState.Screens.IsScreenOpenAndVisible(ScreenName.MainMenu, out _))
            {
                // When there is no valid local entity but the main menu is open and visible, a
                // handle constructed from 0 is used as the viewer.
                viewerHandle = new EntityHandle(0);
            }
        }

        public override void DeinitInternal()
        {
            // Only the world state reference is cleared here. The other fields keep their values.
            worldStateRo = null;
        }
    }
}
