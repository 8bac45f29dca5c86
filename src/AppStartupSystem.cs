/*
 * Bootstraps the client when this ECS system initializes. It logs startup details, then fills the
 * shared ClientApplicationState with error tracking, client, build, backend, server and
 * environment configuration, and an asset library that is initialized and fully loaded. Backend
 * root overrides from the client config are applied on top of the environment config. It also
 * hooks Unity's quit request so that closing the application first drives the game state machine
 * into shutdown, and it forwards init and shutdown transitions to the replay helper.
 */
using System.IO;
using UnityEngine;
using LansaLix.ReplaySystem;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;

namespace LansaLix
{
	public sealed class AppStartupSystem : EcsSystem<AppStartupSystem.Components>
	{
		public sealed class Components : EcsComponents
		{
			public ClientApplicationState appState;
			
			public override void Init(ClientApplicationState appState, GameState gameState)
			{
				this.appState = appState;
			}
		}
		
		public override void Initialize(AppStartupSystem.Components comps)
		{
						
			Log.Info( LogGroups.Engine, $"Command line arguments: {CommandLineArgs.GetRuntimeArgs()}" );
			Log.Info( LogGroups.Replay, "Replay mode: " + ReplayHelper.Replay.GetStatusDesc() );
			Log.Info( LogGroups.Engine, $"PID: {System.Diagnostics.Process.GetCurrentProcess().Id}" );
			
			comps.appState.ErrorTracking.Init(comps.appState);
			
			comps.appState.ClientConfig = LoadClientConfig();
			Log.Info( LogGroups.Engine, $"Client mode: Server: {comps.appState.ClientConfig.serverType}, Backend: {(comps.appState.ClientConfig.mockBackend ? "Mock" : "Real")}" );
			
			var buildinfo = LoadBuildNumber();
			comps.appState.BuildNumber = buildinfo.buildNumber;
			comps.appState.CommitHash = buildinfo.commitHash;
			Log.Info( LogGroups.Engine, "Client build number: " + comps.appState.BuildNumber );
			
			// Backend and server config files are demanded only for a Local server type when
			// config files are expected; in every case the Local defaults are passed as the
			// fallback.
			bool backendConfigRequired = comps.appState.ClientConfig.serverType == ServerConfig.ServerType.Local && DoesExpectConfigFiles();
			comps.appState.BackendGameLiftConfig = BackendGameLiftConfig.LoadFromFile(BackendGameLiftConfig.GetConfigFilePath(), BackendGameLiftConfig.CreateDefaultLocal(), backendConfigRequired);

			bool serverConfigRequired = backendConfigRequired;
			comps.appState.ServerConfig = ServerConfig.LoadFromFile(ServerConfig.GetConfigFilePath(), ServerConfig.CreateDefaultLocal(), serverConfigRequired);

			comps.appState.EnvironmentConfig = LoadEnvironmentConfig();

			// This runs after LoadEnvironmentConfig, so the client config's backend roots replace
			// whatever the environment file supplied.
			if ( comps.appState.ClientConfig.hasBackendRootOverride )
			{
				comps.appState.EnvironmentConfig.apiRootCore = comps.appState.ClientConfig.backendRootOverride;
			}
			if ( comps.appState.ClientConfig.hasBackendRootOtherOverride )
			{
				comps.appState.EnvironmentConfig.apiRootOther = comps.appState.ClientConfig.backendRootOtherOverride;
			}
			
			comps.appState.AssetLibrary = CreateClientAssetLibrary();
			comps.appState.AssetLibrary.Initialize();
			
			comps.appState.AssetLibrary.LoadAll();
			
			Log.Info( LogGroups.Engine, "Debug taking long to start: AppStartupSystem.Initialize 1" );
			// The state is copied to a local so that the quit lambda captures the
			// ClientApplicationState itself rather than the comps object.
			ClientApplicationState appState = comps.appState;
			Application.wantsToQuit += () => WantsToQuit(appState);

			Log.Info( LogGroups.Engine, "Debug taking long to start: AppStartupSystem.Initialize 2" );
			Resolution resolution = new();
			ReplayHelper.Replay.RecPlayScreenResolution( ref resolution );
			
			Log.Info( LogGroups.Engine, "Debug taking long to start: AppStartupSystem.Initialize 3" );
		}

		/// <summary>
		/// When the init transition ends, the replay helper records or plays the log name and then
		/// moves on to the simulation phase.
		/// </summary>
		public override void OnEnterState_InitTransitionOut(AppStartupSystem.Components comps, bool transitionInFailed)
		{
			ReplayHelper.Replay.RecPlayLogName();
			ReplayHelper.Replay.AdvanceToSimulation();
		}

		public override void OnEnterState_ShutDownTransitionIn(AppStartupSystem.Components comps)
		{
			ReplayHelper.Replay.OnShutdown();
		}
		
		public override void Deinitialize(AppStartupSystem.Components comps)
		{
		}
		
		public static ClientConfig LoadClientConfig()
		{
			return ClientConfig.LoadFromFile(ClientConfig.GetConfigFilePath(), ClientConfig.GetDefaultFallback(), DoesExpectConfigFiles());
		}
		
		/// <summary>
		/// In the editor, files are expected only when runtime arguments exist and none is -play,
		/// so an argument-free editor launch returns false. A player build expects them only when
		/// ClientConfig.CmdLineArg is given.
		/// </summary>
		public static bool DoesExpectConfigFiles()
		{
			if ( Application.isEditor )
			{
				return !CommandLineArgs.GetRuntimeArgs().IsEmpty() && !CommandLineArgs.GetRuntimeArgs().HasArg("-play");
			}

			return CommandLineArgs.GetRuntimeArgs().HasArg(ClientConfig.CmdLineArg);
		}
		
		private Ares.Networking.EnvironmentConfig LoadEnvironmentConfig()
		{
			var configFilePath = Path.Combine(Application.streamingAssetsPath, "EnvironmentConfig.json");
			return Ares.Networking.EnvironmentConfig.LoadFromFile(configFilePath);
		}

		private BuildNumber LoadBuildNumber()
		{
			// The fallback label tells editor runs apart from player builds when no build number
			// is loaded.
			var defaultValue = Application.isEditor ? "editor" : "unknownclient";
			return BuildNumber.LoadFromFile("", defaultValue);
		}

		public static AssetLibrary CreateClientAssetLibrary()
		{
			return new AssetLibraryClientStandalone();
		}


		/// <summary>
		/// Returning false cancels Unity's quit. The checks run in order: the editor shuts down at
		/// once and quits, an uninitialized app quits at once, and an app already in ShutDown is
		/// allowed to quit. Anything else requests shutdown and defers the quit.
		/// </summary>
		private static bool WantsToQuit(ClientApplicationState appState)
		{
			if ( CoreUtilShared.IsEditor() )
			{
				// in editor scenario, try to trigger proper De-Init steps before quitting as cleanup may have actual value
				EditorShutdown(appState);
				return true;
			}

			// quit if application not initialized yet
			if ( !appState.Systems.initialized )
			{
				Log.Info( LogGroups.Engine, "WantsToQuit: quitting during initialization" );
				return true;
			}

			// allow exit if state externally has been setup for shutdown
			if ( appState.GameFsm.GetGameState() == GameState.ShutDown )
			{
				Log.Info( LogGroups.Engine, "WantsToQuit: allowing quit" );
				return true;
			}
			
			// otherwise, request shutdown and defer quitting until cleanup steps are done
			if ( appState.GameFsm.GetGameState().GetMainState() != GameState.ShutDown )
			{
				appState.EventSystemState.AddEvent( EventSetGameState.Create(new GameStateAndParams(GameState.ShutDown, GameStateParamsNone.ImmutableInst)));
			}
		
			Log.Info( LogGroups.Engine, "WantsToQuit: deferring quit" );
			return false;
		}

		/// <summary>
		/// This drives the state machine synchronously, bypassing the event queue because the
		/// application quits straight after. It enters ShutDownTransitionIn and then ShutDown,
		/// clearing the transition-failed flag and invoking enter-state methods for each, and
		/// finally deinitializes the systems. All of this runs within the ThreadUtil context opened
		/// at the top.
		/// </summary>
		private static void EditorShutdown(ClientApplicationState appState)
		{
			using ThreadUtil.Context context = new(ThreadUtil.ArtemisContext);
			appState.GameFsm.didTransitionInFail = false;
			appState.GameFsm.gameStateCur = new GameStateAndParams(GameState.ShutDownTransitionIn, GameStateParamsNone.ImmutableInst);
			appState.Systems.InvokeEnterStateMethods(appState.GameFsm.gameStateCur.gameState, appState, appState.GameFsm.didTransitionInFail);
			appState.GameFsm.didTransitionInFail = false;
			appState.GameFsm.gameStateCur = new GameStateAndParams(GameState.ShutDown, GameStateParamsNone.ImmutableInst);
			appState.Systems.InvokeEnterStateMethods(appState.GameFsm.gameStateCur.gameState, appState, appState.GameFsm.didTransitionInFail);
			appState.Systems.DeinitializeSystems(appState);
		}
		
	}
}
