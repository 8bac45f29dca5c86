/*
 * Requests a game placement with GameParameters plus flags for session reservation, first run,
 * party return to hub, abandoning a run, resuming a save and offline solo play. Party member ids
 * and party information JSON travel along with the request.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventRequestGamePlacement : Event<EventRequestGamePlacement>
    {
        public LansaLix.Ares.Networking.GameParameters GameParameters { get; private set; }
        public bool ReservePlayerSessions { get; private set; } = true;
        public bool IsFirstRun { get; private set; }
        public bool IsPartyReturnToHub { get; private set; }
        public string[] PartyMemberPlayerIds { get; private set; }
        /// <summary>
        /// IsAbandonRun, IsResumeSaveGame, PartyInformationJson and IsOfflineSoloRun have public
        /// setters, so they can be changed after Create.
        /// </summary>
        public bool IsAbandonRun { get; set; }
        public bool IsResumeSaveGame { get; set; }
        public string PartyInformationJson { get; set; } = "";
        /// <summary>
        /// Null member ids make the comparison false. For example, a resume with 2 ids is a
        /// multiplayer resume, while 1 id or null is not.
        /// </summary>
        public bool IsResumeMpSaveGame => IsResumeSaveGame && (PartyMemberPlayerIds?.Length > 1);
        public bool IsOfflineSoloRun { get; set; }

        public static EventRequestGamePlacement Create(LansaLix.Ares.Networking.GameParameters gameParameters, bool reservePlayerSessions = true, bool isFirstRun = false, bool isPartyReturnToHub = false, string[] partyMembersPlayerIds = null, bool isAbandonRun = false, bool isResumeSaveGame = false, string partyInformationJson = "", bool isOfflineSoloRun = false)
        {
            EventRequestGamePlacement evt = GetFromPool<EventRequestGamePlacement>();
            evt.GameParameters = gameParameters;
            evt.ReservePlayerSessions = reservePlayerSessions;
            evt.IsFirstRun = isFirstRun;
            evt.IsPartyReturnToHub = isPartyReturnToHub;
            evt.PartyMemberPlayerIds = partyMembersPlayerIds;
            evt.IsAbandonRun = isAbandonRun;
            evt.IsResumeSaveGame = isResumeSaveGame;
            evt.PartyInformationJson = partyInformationJson;
            evt.IsOfflineSoloRun = isOfflineSoloRun;

            return evt;
        }

        public override Event CreateCopy()
        {
            // The copy passes the same array reference, so both events share one
            // PartyMemberPlayerIds array.
            return Create(GameParameters, ReservePlayerSessions, IsFirstRun, IsPartyReturnToHub, PartyMemberPlayerIds, IsAbandonRun, IsResumeSaveGame, PartyInformationJson, IsOfflineSoloRun);
        }
    }
}
