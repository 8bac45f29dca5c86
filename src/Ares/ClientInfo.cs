using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using Unity.Mathematics;

namespace LansaLix.Ares
{
    /// <summary>
    /// Server side record for one client connection, kept across reconnects so the player's slot
    /// and identity survive a dirty disconnect.
    /// </summary>
    public sealed class ClientInfo
    {
        public enum State
        {
            Connecting = 0,
            Connected = 1,
            DirtyDisconnected = 2 // needed to distinguish between a clean disconnect from server and a dirty one (such as a crash), also denotes that server reserved the player slot, but the client has not yet reconnected
        }

        [Flags]
        public enum StateFlag
        {
            /// <summary>
            /// Each flag is 1 shifted by the matching State value, so a State can be turned into a
            /// flag and combined with others; new states need a matching flag.
            /// </summary>
            Connecting = 1 << (int)State.Connecting,
            Connected = 1 << (int)State.Connected,
            DirtyDisconnected = 1 << (int)State.DirtyDisconnected
        }

        /// <summary>
        /// uint.MaxValue is reserved as the invalid id; the constructor and reconnect assert that
        /// it is never assigned.
        /// </summary>
        public const uint InvalidClientId = uint.MaxValue;
        public uint clientId = InvalidClientId;
        public readonly string playerSessionId = "";
        public readonly string playerId = "";
        public readonly string characterId = "";
        public readonly string characterDisplayName = "";
        public readonly string playerDisplayName = "";
        public ClientInfo.State state;
        public EntityHandle entHandle = EntityHandle.InvalidEntity;
        public int mostRecentReceivedCommandFrame; // client frame number
        public InputStateAtFrame mostRecentReceivedInputState; // most recently received input state, to use in case we don't receive the input state the client sim will be expecting.
        public int initialServerWorldStateFrameSentToClient; // server sim world state / game state frame number. We set this to the frame that the client received the ClientInfoInitPacket (this is the "latest" worldstate frame) and then update it every new frame where we send a worldstate frame package to the cient. This is not the most recently acknowledged one by the client.
        public int mostRecentServerWorldStateFrameSentToClient; // server sim world state / game state frame number
        public int mostRecentServerWorldStateFrameAckByClient; // server sim world state / game state frame number
        public WorldStateFrame mostRecentWorldStateFrameAckByClient; // this is the most recent client acknowledged worldstate
        public int currentCommandFrameBufferSize; // client reports this to server periodically. Indicates how many future (>SERVER_SIM_WORLD_STATE_FRAME) ClientCommandFramesPackets (including one starting at SERVER_SIM_WORLD_STATE_FRAME)
                                                   // are currently in the client's queue. This is used by the server to determine dropped packet behavior/flags.
        public ushort mostRecentClientLatencyTrackingId; // see comment in ReportClientServerLatencyPacket
        public long mostRecentRTT;
        public float timeLastReceivedCommandFrameSecs;
        public float lastInputTime; // Time of last input state packet received from a client
        public Queue<WorldStateFramePackage> worldStateFramePackagesToSend = new Queue<WorldStateFramePackage>();
        public bool reportServerHealth;
        public int numMaliciousByteErrors;
        public int lastMaliciousByteErrorSimFrame;
        public int desyncCommandFrame = -1; // client frame when the client determined that client/world state mismatch occurred, resulting in quitting to messageBox
        public ManualCoroutine connectingCoroutine;
        public bool connectingPaused; // Supporting idle kicking prompt.
        public byte[] saveGameFileBytes;
        public bool forceSaveGame;
        public byte[] playerSaveFileBytes;
        public long clientTimeAdjustmentSecs;
        public bool hasSavedFirstSaveGame;

        public ClientInfo(uint setClientId, string setPlayerSessionId, string setPlayerId,
                        string setCharacterId, string setCharacterDisplayName, string setPlayerDisplayName, byte[] setSaveGameFileBytes, bool setForceSaveGame, byte[] setPlayerSaveFileBytes,
                        long setClientTimeAdjustmentSecs)
        {
            Log.Assert(LogGroups.Engine, setClientId != ClientInfo.InvalidClientId);
            Log.Assert(LogGroups.Engine, !String.IsNullOrEmpty(setPlayerSessionId));
            Log.Assert(LogGroups.Engine, !String.IsNullOrEmpty(setPlayerId));
            state = State.Connecting;
            clientId = setClientId;
            playerSessionId = setPlayerSessionId;
            playerId = setPlayerId;
            characterId = setCharacterId;
            characterDisplayName = setCharacterDisplayName;
            playerDisplayName = setPlayerDisplayName;
            saveGameFileBytes = setSaveGameFileBytes;
            forceSaveGame = setForceSaveGame;
            playerSaveFileBytes = setPlayerSaveFileBytes;
            clientTimeAdjustmentSecs = setClientTimeAdjustmentSecs;
        }

        /// <summary>
        /// Keeps identity, entity handle and frame tracking but clears connection data, pending
        /// packages and the stored save data, which are then empty until new data arrives.
        /// </summary>
        public void ResetForReconnect(uint setClientId, long setClientTimeAdjustmentSecs)
        {
            Log.Assert(LogGroups.Engine, setClientId != ClientInfo.InvalidClientId);
            state = State.Connecting;
            clientId = setClientId;
            // A connecting coroutine from the previous connection is stopped so it cannot keep
            // running against the new one.
            connectingCoroutine?.Stop();
            connectingCoroutine = null;
            connectingPaused = false;
            saveGameFileBytes = Array.Empty<byte>();
            forceSaveGame = false;
            playerSaveFileBytes = Array.Empty<byte>();
            clientTimeAdjustmentSecs = setClientTimeAdjustmentSecs;
            numMaliciousByteErrors = 0;
            lastMaliciousByteErrorSimFrame = 0;
            worldStateFramePackagesToSend.Clear();
            // we're resetting for the reconnect, use the new save data instead
            hasSavedFirstSaveGame = false;
        }

        /// <summary>
        /// False when dirty disconnected or when the connecting coroutine has finished; with no
        /// coroutine yet it counts as still connecting.
        /// </summary>
        public bool IsConnecting()
        {
            if (state == State.DirtyDisconnected)
            {
                return false;
            }

            if (connectingCoroutine != null && !connectingCoroutine.IsRunning())
            {
                return false;
            }

            return true;
        }
    }
}
