/*
 * Checks two steps on the way into a first run: the placement request that LoadWorldSystemHelper
 * queues, and what the backend service reports for a placement sent with no world. JoinFirstRun
 * builds fresh event, account and party states, joins, checks that the character and party ids
 * landed, and returns the single queued request. The first fact compares the online and offline
 * requests. The second fact passes a NullHttpRequest and records the result the callback receives.
 */
using System.Linq;
using LansaLix.Ares.Networking;
using LansaLix.EcsEventSystem;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// The first run's placement request, as LoadWorldSystemHelper queues it for the load-world
    /// system: a first run, reserving player sessions only when online.
    /// </summary>
    [Collection("EngineLoop")]
    public class PlacementRequestTests
    {
        /// <summary>
        /// Each call starts from new states, so the two calls in the first fact never see each
        /// other's events. The load-world system is subscribed before the join, and the request is
        /// then read back from the events still unhandled for that system.
        /// </summary>
        private static EventRequestGamePlacement JoinFirstRun(bool isOfflineMode)
        {
            var events = new EventSystemState();
            events.Subscribe<EventRequestGamePlacement>(SystemId.LoadWorldSystem);
            var playerAccount = new StandalonePlayerAccountSystem.State();
            var party = new PartySystem.State();

            LoadWorldSystemHelper.JoinFirstRunWithCharacter("character-1", "Hero", "party-1", "stage-guid", isOfflineMode,
                        playerAccount, null, party, events);

            Assert.Equal("character-1", playerAccount.CurrentCharacterId);
            Assert.Equal("party-1", party.CandidatePartyId);
            // Assert.Single fails if the join queued no event or more than one event for the
            // load-world system. Assert.IsType then requires that exact event type.
            return Assert.IsType<EventRequestGamePlacement>(
                        Assert.Single(events.GetEventDB().GetUnhandledEventsForSystem(SystemId.LoadWorldSystem, events).ToList()));
        }

        [Fact]
        public void FirstRunReservesPlayerSessionsOnlyWhenOnline()
        {
            // The argument is isOfflineMode, so false is the online join.
            EventRequestGamePlacement online = JoinFirstRun(false);
            Assert.True(online.IsFirstRun);
            Assert.True(online.ReservePlayerSessions);
            Assert.False(online.IsAbandonRun);
            Assert.False(online.IsOfflineSoloRun);

            EventRequestGamePlacement offline = JoinFirstRun(true);
            Assert.True(offline.IsFirstRun);
            Assert.False(offline.ReservePlayerSessions);
        }

        /// <summary>
        /// A placement without a world isn't sent, and the caller still gets its answer: a failure.
        /// </summary>
        [Fact]
        public void APlacementWithoutAWorldCompletesAsAFailure()
        {
            // completed starts as null, so the NotNull check below also proves the callback had
            // run before CreateGameWithPlacement returned.
            RequestResult? completed = null;
            new BackendGameServerService(new NullHttpRequest()).CreateGameWithPlacement(
                        new BackendGameServerService.GamePlacementRequestData { playerId = "player-1" }, (result, placement) => completed = result);

            Assert.False(Assert.NotNull(completed).Success);
        }
    }
}
