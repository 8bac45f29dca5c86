/*
 * Records a finished new-run vote as a player handle, a party id and the chosen run type,
 * asserting the handle and type.
 */
using LansaLix.Ares;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeNewRunVoteFinished : WorldStateChange
    {
        public EntityHandle PlayerHandle { get; private set; }
        public string PartyId { get; private set; } = string.Empty;
        public RunType RunType { get; private set; }
        
        public WorldStateChangeNewRunVoteFinished(EntityHandle playerHandle, string partyId, RunType runType)
        {
            Log.Assert(LogGroups.Gameplay, playerHandle.IsValid, "Expected playerHandle to be valid.");
            // RunType.None is treated as "no run chosen" and rejected.
            Log.Assert(LogGroups.Gameplay, runType != RunType.None, "Expected runType to be valid.");
            
            PlayerHandle = playerHandle;
            RunType = runType;
            
            // partyId is not checked, so a null argument replaces the empty-string default.
            PartyId = partyId;
        }
    }
}
