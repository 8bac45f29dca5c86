/*
 * Shows the local player's status effects as icons, running once per screen update and never
 * blocking interaction. Each update reads the player's effects from the client unit state, keeps
 * those whose UI location allows them, hashes the kept list, and pushes it to the visual only when
 * the hash changes. Hover and unhover on an icon come back from the visual as callbacks and are
 * turned into UI hover events that carry the effect's owner, source, data, instance handle and
 * position.
 */
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.SharedDataLoader;

namespace LansaLix
{
    [ScreenName(ScreenName.PlayerStatusEffectsDisplay)]
    public sealed class PlayerStatusEffectsDisplayScreen : BaseScreen<PlayerStatusEffectsDisplayScreenVisual, PlayerStatusEffectsDisplayScreen.Components>
    {
        /// <summary>
        /// Holds the services the screen reads during updates; InitInternal fills them from the
        /// application state before the screen uses them.
        /// </summary>
        public sealed class Components : BaseScreen<PlayerStatusEffectsDisplayScreenVisual, Components>.Components
        {
            public ClientAssetDB clientAssetDb;
            public AssetLibrary assetLibrary;
            public WorldState.IReadonly worldStateRo;
            public ClientUnitState.IReadOnly clientUnitStateRo;

            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                clientAssetDb = appState.ClientAssetDB;
                assetLibrary = appState.AssetLibrary;
                worldStateRo = appState.WorldClient.GetWorldStateRo();
                clientUnitStateRo = appState.EventOrchestration.ClientUnitStateRo;
            }

            public override void DeinitInternal()
            {
                worldStateRo = null;
            }
        }


        /// <summary>
        /// Hash of the last list sent to the visual; -1 stands for "nothing sent yet" so the next
        /// computed hash normally differs from it.
        /// </summary>
        private int lastHash = -1;

        protected override SystemId EventSystemId => SystemId.PlayerStatusEffectsDisplayScreen;

        public override ScreenName GetScreenName()
        {
            return ScreenName.PlayerStatusEffectsDisplay;
        }

        public override string GetVisualResourceName()
        {
            return PlayerStatusEffectsDisplayScreenVisual.ResourceName;
        }

        public override bool DoesBlockInteractions()
        {
            return false;
        }

        protected override void OnRegisterVisual(PlayerStatusEffectsDisplayScreenVisual visual, Components comps)
        {
            // Resetting here makes a newly registered visual get filled on the next update instead
            // of being skipped because of a hash left over from an earlier visual.
            lastHash = -1;
            var events = comps.events;
            // The hover event is added inside a queued callback through the components passed to
            // that callback, while unhover adds its event directly through the events captured
            // here.
            visual.OnStatusIconHovered = (ui, pos) =>
            {
                AddCallback((screenComponents) =>
                {
                    screenComponents.events.AddEvent(LansaLix.EcsEventSystem.EventHoverUI.Create(ui.OwnerEntityHandle, ui.SourceEntityHandle, ui.StatusEffectData, ui.InstanceHandle, pos, pos, TooltipAnchor.LeftCenter, false));
                });
            };
            visual.OnStatusIconUnhovered = () =>
            {
                events.AddEvent(LansaLix.EcsEventSystem.EventUnhoverUI.Create());
            };
            visual.Initialize(comps.clientAssetDb, events.GetEventDB());
        }

        protected override void UpdateInternalWithVisual(PlayerStatusEffectsDisplayScreenVisual visual, Components comps)
        {
            EntityHandle playerHandle = comps.networkRo.LocalEntityHandleInWorld;

            // No player handle, no unit or no status effect collection ends the update without
            // touching the visual, so the icons keep whatever they showed before.
            if (playerHandle.IsInvalid || !comps.clientUnitStateRo.HasUnit(playerHandle) || !comps.clientUnitStateRo.TryGetUnitStatusEffects(playerHandle, out var statusEffects))
                return;

            using (var sharedSourceStatusEffectsScope = GenericPools.GetList(out List<ClientUnitState.ClientUnitStatusEffectStateData> filteredStatusEffects))
            {
                foreach (var statusEffect in statusEffects)
                {
                    VisualizeInUILocation visualLocation = statusEffect.statusEffectData.GetVisualizeInUILocation();
                    // An effect is kept when its location is None, or when it is
                    // VisibleForSourcePlayerOnly and the local player is its source; every other
                    // location value drops it.
                    if (visualLocation == VisualizeInUILocation.None ||
                       (visualLocation == VisualizeInUILocation.VisibleForSourcePlayerOnly && statusEffect.sourceEntHandle == comps.networkRo.LocalEntityHandleInWorld))
                    {
                        filteredStatusEffects.Add(statusEffect);
                    }
                }

                // The hash covers only the kept effects, so changes to dropped effects never
                // rebuild the icons; two updates with the same kept list make a single
                // SetStatusEffects call.
                VerifyHash hashGen = new VerifyHash(null);
                hashGen.AdvanceList(filteredStatusEffects);
                int currentHash = hashGen.hash;
                if (lastHash != currentHash)
                {
                    lastHash = currentHash;
                    visual.SetStatusEffects(comps.networkRo.LocalEntityHandleInWorld, filteredStatusEffects);
                }
            }
        }
    }
}
