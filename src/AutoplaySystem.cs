/*
 * Holds the autoplay system's wiring and its per-run state. Components.Init takes its references
 * from ClientApplicationState and GameState, giving the system's code one place to read
 * configuration, screens, account, world, game state machine, network, input and world-loading
 * state. State keeps autoplay bookkeeping: a chat index, heartbeat and backend-ping timestamps,
 * the current root action, a random generator and the system's event handlers.
 */
using LansaLix;
using LansaLix.SharedDataLoader;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using UnityEngine;

namespace LansaLix
{
    public sealed partial class AutoplaySystem : EcsSystem<AutoplaySystem.Components>
    {
        public sealed class Components : EcsComponents
        {
            public AssetLibrary assetLibrary;
            public ClientConfig clientConfig;
            public AutoplayConfig autoplayConfig;
            public GameState gameState;
            public ScreenSystem.State.IReadonly screensRo;
            public IPlayerAccountSystemStateReadonly playerAccountRo;
            public WorldState.IReadonly worldStateRo;
            public GameFsmSystem.State.IReadonly gameFsmRo;
            public NetworkSystem.State network;
            public AutoplaySystem.State autoplay;
            public EventSystemState events;
            public WorldClient worldClient;
            public InputSystem.State input;
            public LoadWorldSystem.State loadWorld;

            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                assetLibrary = appState.AssetLibrary;
                clientConfig = appState.ClientConfig;
                // Read from appState.ClientConfig when Init runs, so it matches the config object
                // present at that moment.
                autoplayConfig = appState.ClientConfig.autoplayConfig;
                this.gameState = gameState;
                screensRo = appState.Screens;
                playerAccountRo = appState.PlayerAccount;
                // The read-only world state comes from the world client rather than directly from
                // appState.
                worldStateRo = appState.WorldClient.GetWorldStateRo();
                gameFsmRo = appState.GameFsm;
                network = appState.Network;
                autoplay = appState.Autoplay;
                events = appState.EventSystemState;
                worldClient = appState.WorldClient;
                input = appState.Input;
                loadWorld = appState.LoadWorld;
            }
        }

        public sealed partial class State : AutoplaySystem.State.IReadonly
        {
            /// <summary>
            /// Read-only view handed out by ClientApplicationState; readers use no member of it yet.
            /// </summary>
            public interface IReadonly
            {
            }

            public int chatIndex;
            public float lastPingBackendTime;
            public float lastHeartbeatTime;
            public float lastHeartbeatError;
            /// <summary>
            /// Starts as AutoplayActionNone, so rootAction is never null on a new State.
            /// </summary>
            public AutoplayAction rootAction = new AutoplayActionNone();

            public void SetHeartbeat()
            {
                // Uses the same ReplaySystem.UnityTime clock as SetLastPingBackendTime, so the two
                // timestamps can be compared or subtracted directly.
                lastHeartbeatTime = ReplaySystem.UnityTime.Time.time;
            }

            public void SetLastPingBackendTime()
            {
                lastPingBackendTime = ReplaySystem.UnityTime.Time.time;
            }

            /// <summary>
            /// Each State instance gets its own random seed, so autoplay choices that draw on rng
            /// differ between instances.
            /// </summary>
            public RNG rng = new RNG(RNG.GetRandomSeed());

            public string lastStateDesc = string.Empty;

            /// <summary>
            /// Handlers are registered under SystemId.AutoplaySystem and log to the Engine group.
            /// </summary>
            public EventHandlers<AutoplaySystem.Components> eventHandlers =
                new EventHandlers<AutoplaySystem.Components>(SystemId.AutoplaySystem, true, LogGroups.Engine, "AutoplaySystem");
        }
    }
}
