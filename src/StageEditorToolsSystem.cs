/*
 * Declares an ECS system whose main-menu enter hook has an empty body, plus a string key named
 * PlayModeOverride. Its Components set copies the event system, network and player account states
 * out of the client application state during Init.
 */
using FlatBuffers;
using LansaLix;
using UnityEngine;

namespace LansaLix
{
    public class StageEditorToolsSystem : EcsSystem<StageEditorToolsSystem.Components>
    {
        /// <summary>
        /// Because this public override carries the OnEnterState_ prefix, SystemState registers it
        /// for the MainMenu state, so entering that state is dispatched here and does nothing.
        /// </summary>
        public override void OnEnterState_MainMenu(Components comps)
        {
        }

        public static readonly string PlayModeOverrideKey = "PlayModeOverride";

        public sealed class Components : EcsComponents
        {
            public EcsEventSystem.EventSystemState events;
            public NetworkSystem.State network;
            public IPlayerAccountSystemState playerAccount;

            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                this.events = appState.EventSystemState;
                this.network = appState.Network;
                this.playerAccount = appState.PlayerAccount;
            }
        }
    }
}
