/*
 * Runs the panel for acting on another player: invite them to the party or kick them, block or
 * unblock them, or report them. An open event queues the screen-open and gamepad-layer events,
 * reads the current party, hub and block-list state, and pushes it into the visual. Each button in
 * the visual is wrapped in AddCallback, which queues the matching action event followed by a close
 * event. Queued events reach the subscribed handlers only when UpdateInternal dispatches them.
 * While the screen is open it reports that it is consuming inputs.
 */
using System;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using LansaLix;
using LansaLix.SharedDataLoader;
using System.Linq;
using LansaLix.Ares.Networking;

namespace LansaLix
{
    [ScreenName(ScreenName.PlayerInteract)]
    public sealed class PlayerInteractScreen : BaseScreen<PlayerInteractScreenVisual, PlayerInteractScreen.Components>
    {
        /// <summary>
        /// Holds read-only views of preferences, messaging, party, account and world-generation
        /// state; the handlers below read them, and InitInternal fills them.
        /// </summary>
        public sealed class Components : BaseScreen<PlayerInteractScreenVisual, PlayerInteractScreen.Components>.Components
        {
            public PreferencesSystem.State.IReadonly preferencesRo;
            public MessagingSystem.State.IReadonly messagingRo;
            public PartySystem.State.IReadonly partyRo;
            public IPlayerAccountSystemState playerAccount;
            public LansaLix.Ares.WorldGenerationDB.IReadonly worldGenerationDbRo;
            
            /// <summary>
            /// The world-generation DB is not taken from appState directly; it is reached through
            /// the world client's read-only world state.
            /// </summary>
            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                preferencesRo = appState.GetPreferencesRo();
                messagingRo = appState.GetMessagingRo();
                partyRo = appState.GetPartyRo();
                playerAccount = appState.PlayerAccount;
                LansaLix.Ares.WorldState.IReadonly worldState = appState.WorldClient.GetWorldStateRo();
                worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
            }
        }

        protected override SystemId EventSystemId { get => SystemId.PlayerInteractScreen; }

        public override ScreenName GetScreenName()
        {
            return ScreenName.PlayerInteract;
        }

        public override string GetVisualResourceName()
        {
            return PlayerInteractScreenVisual.ResourceName;
        }

        public override bool IsConsumingInputs() { return IsOpen(); }

        protected override void InitializeInternal(PlayerInteractScreen.Components comps, IScreenOpenParams screenParams = null)
        {
            // Subscribing here only registers the handlers; they run when UpdateInternal passes
            // the components to HandleEvents.
            EventHandlers.Subscribe<EventOpenPlayerInteractScreen>(comps.events, HandleEventOpenPlayerInteractScreen);
            EventHandlers.Subscribe<EventClosePlayerInteractScreen>(comps.events, HandleEventClosePlayerInteractScreen);
        }

        protected override void OnRegisterVisual(
            PlayerInteractScreenVisual visual,
            PlayerInteractScreen.Components comps)
        {
            visual.OnXButtonSelected = () =>
            {
                AddCallback(b =>
                {
                    b.events.AddEvent(EventClosePlayerInteractScreen.Create());
                });
            };

            // The invite button doubles as a kick button. If the target's id matches a current
            // party member, only a kick is queued. For example, with members A and B, selecting B
            // queues EventPartyKick(B) and a close, and the return skips the invite. Any other id
            // gets an invite sent with the chat-display-name formation method.
            visual.OnInviteButtonSelected = (playerId) =>
            {
                AddCallback(b =>
                {
                    foreach(PartyMember member in b.partyRo.Members)
                    {
                        if (member.playerId == playerId)
                        {
                            b.events.AddEvent(EventPartyKick.Create(member.playerId));
                            b.events.AddEvent(EventClosePlayerInteractScreen.Create());
                            return;
                        }
                    }
                    b.events.AddEvent(EventPartyInviteSend.Create(playerId, PartySystem.State.PartyFormedMethod.ChatDisplayNameInvite));
                    b.events.AddEvent(EventClosePlayerInteractScreen.Create());
                });
            };
            // The isBlockedPlayer flag was captured by the visual when Set ran, so it decides
            // between unblock and block at the moment of the click.
            visual.OnBlockButtonSelected = (playerDisplayName, playerId, isBlockedPlayer) =>
            {
                AddCallback(c =>
                {
                    if (isBlockedPlayer)
                    {
                        c.events.AddEvent(EventUnblockPlayer.Create(playerDisplayName, playerId));
                    }
                    else
                    {
                        c.events.AddEvent(EventBlockPlayer.Create(playerDisplayName, playerId));
                    }
                    // The close is queued after either branch, so the panel shuts after every
                    // block or unblock.
                    c.events.AddEvent(EventClosePlayerInteractScreen.Create());
                });
            };
            visual.OnReportButtonSelected = (playerDisplayName, playerId) =>
            {
                AddCallback(d =>
                {
                    d.events.AddEvent(EventReportPlayer.Create(playerDisplayName, playerId));
                    d.events.AddEvent(EventClosePlayerInteractScreen.Create());
                });
            };
        }

        protected override void UpdateInternal(PlayerInteractScreen.Components comps)
        {
            EventHandlers.HandleEvents(comps.events, comps);
        }

        /// <summary>
        /// The open and layer events are queued even when no visual is loaded; the state lookup and
        /// Set call run only when a visual exists.
        /// </summary>
        void HandleEventOpenPlayerInteractScreen(
            EventOpenPlayerInteractScreen ev,
            bool wasQueued,
            Components comps)
        {
            comps.events.AddEvent(EventScreenOpen.Create(GetScreenName()));
            comps.events.AddEvent(EventGamepadUILayerAdded.Create(GetScreenName()));

            PlayerInteractScreenVisual visual = GetVisualSpecific();
            if(visual != null)
            {
                bool inHub = WorldGenerationHelper.IsCurrentWorldHub(comps.worldGenerationDbRo);
                // This checks whether the target player is in the local party, not whether the
                // local player is in a party.
                bool inParty = comps.partyRo.GetMemberPlayerIds().Contains(ev.PlayerId);
                // Leadership is tested for the local account's player id together with its current
                // character id.
                bool isSelfPartyLeader = comps.partyRo.IsPartyLeader(comps.playerAccount.PlayerId, comps.playerAccount.CurrentCharacterId);
                // FromChatContext feeds the visual's showBlockButton parameter, so the block
                // button appears only when the panel was opened from chat.
                visual.Set(inHub, inParty, isSelfPartyLeader, ev.PlayerDisplayName, ev.PlayerId, comps.messagingRo.IsPlayerInBlockList(ev.PlayerId), ev.FromChatContext);
            }
        }

        void HandleEventClosePlayerInteractScreen(
            EventClosePlayerInteractScreen ev,
            bool wasQueued,
            PlayerInteractScreen.Components comps)
        {
            // One layer removal is queued against the one layer added on open.
            comps.events.AddEvent(EventScreenClose.Create(GetScreenName()));
            comps.events.AddEvent(EventGamepadUILayerRemoved.Create());
        }
    }
}
