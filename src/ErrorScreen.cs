/*
 * Builds the error dialog for the current error game state, using the GameStateParamsError
 * attached to that state. Components caches the needed system states from the application state,
 * and InitializeInternal reads the error params and queues one EventScreenOpen for
 * ScreenName.ErrorDialog. Button handlers never act directly; each passes its work to AddCallback,
 * which hands it a Components instance to use. The kicked-from-game branch clears the party, then
 * its first button asks for fresh resume info and routes to a rejoin, a save-game join, the hub or
 * the main menu.
 */
using System;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
namespace LansaLix;
[ScreenNameAttribute(ScreenName.Error)]
public sealed class ErrorScreen : BaseScreen<ErrorScreenVisual, ErrorScreen.Components>
{
	/// <summary>
	/// Filled by InitInternal from the application state, so every field is set before
	/// InitializeInternal or any button callback reads it.
	/// </summary>
	public sealed class Components : BaseScreen<ErrorScreenVisual, ErrorScreen.Components>.Components
	{
		public GameFsmSystem.State.IReadonly gameFsm;

		public IPlayerAccountSystemState playerAccount;

		public NetworkSystem.State network;

		public LoadWorldSystem.State loadWorldState;

		public SaveGameSystem.State saveGame;

		public ClientConfig.IReadonly clientConfig;

		public PreferencesSystem.State preferences;

		public PartySystem.State party;
		public LansaLix.Ares.SharedSOs.GlobalGameData globalGameData;

		public override void InitInternal(ClientApplicationState appState, GameState gameState)
		{
			gameFsm = appState.GameFsm;
			playerAccount = appState.PlayerAccount;
			network = appState.Network;
			loadWorldState = appState.LoadWorld;
			saveGame = appState.SaveGame;
			clientConfig = appState.GetClientConfigRo();
			preferences = appState.Preferences;
			party = appState.Party;
			globalGameData = appState.AssetLibrary.GetOrLoadGlobalGameData();
		}
	}

	public override ScreenName GetScreenName()
	{
		return ScreenName.Error;
	}

	public override string GetVisualSceneToLoad()
	{
		return ErrorScreenVisual.SceneName;
	}

	public override string GetVisualResourceName()
	{
		return "ErrorScreenVisual";
	}

	/// <summary>
	/// Precedence: the kicked-from-game dialog wins, then a caller-supplied dialog override, then
	/// the default dialog. Missing error params give a NONE dialog whose button returns to the main
	/// menu.
	/// </summary>
	protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
	{
		// The "as" cast yields null when the state carries another params type, so every "?." and
		// "??" below falls back: type NONE, no exit, no kicked branch, no callback and no
		// override.
		GameStateParamsError GSP_Error = comps.gameFsm.GetGameStateCur().gameStateParams as GameStateParamsError;
		DialogType type = GSP_Error?.dialogType ?? DialogType.NONE;
		bool shouldExit = GSP_Error?.shouldExit ?? false;
		GameStateParamsError gameStateParamsError = comps.gameFsm.GetGameStateCur().gameStateParams as GameStateParamsError;
		// The kicked-from-game branch is chosen by the allowGoingDirectlyBackToGame flag.
		bool showKickedFromGame = gameStateParamsError?.allowGoingDirectlyBackToGame ?? false;
		Action<Components> button1Callback = GSP_Error?.button1Callback;
		(string placeholderId, int value)? intParam = GSP_Error?.intParam;
		(string placeholderId, string value)? stringParam = GSP_Error?.stringParam;
		SimpleDialogScreenVisual.OpenParams optionalParams = GSP_Error?.optionalDialogParamsOverride;
		if (showKickedFromGame)
		{
			// The party is cleared before the dialog opens, so the resume and hub paths below
			// start from an empty party.
			comps.party.ClearParty();
			comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog, new SimpleDialogScreenVisual.OpenParams
			{
				titleDialogType = type,
				intParam = intParam,
				stringParam = stringParam,
				button1Callback = delegate
				{
					// The work runs through AddCallback with the refreshComps it supplies, not
					// with the comps captured during initialization.
					AddCallback(delegate(Components refreshComps)
					{
						// The result arrives through the delegate. Its handling goes through
						// AddCallback again, so the routing below uses a Components instance
						// supplied at that point.
						LoadWorldSystemHelper.RefreshResumeRunInfo(refreshComps.loadWorldState, refreshComps.network, refreshComps.playerAccount, refreshComps.saveGame, refreshComps.offline, refreshComps.clientConfig, 4, refreshComps.offline.AllowOldPlayerSave, hasConfirmedOverwritingOnlinePlayer: false, delegate(ResumeRunInfo resumeRunInfo)
						{
							AddCallback(delegate(Components resumeComps)
							{
								// The four outcomes are tried in order. ResumeExisting rejoins the
								// live world, ResumeSaveGame joins the save, EnterHub joins the
								// hub without abandoning a run, and any other result returns to
								// the main menu.
								if (resumeRunInfo.Result == ResumeRunInfo.ResultType.ResumeExisting)
								{
									LoadWorldSystemHelper.RejoinExistingWorld(resumeRunInfo.PlayerActivity.characterId, resumeRunInfo.PlayerActivity.characterDisplayName, resumeRunInfo.PlayerActivity.playerSessionId, resumeRunInfo.PlayerActivity.partyId, resumeComps.party, resumeComps.playerAccount, resumeComps.events);
								}
								else if (resumeRunInfo.Result == ResumeRunInfo.ResultType.ResumeSaveGame)
								{
									LoadWorldSystemHelper.JoinSaveGame(resumeRunInfo.Character.PlayerId, resumeRunInfo.Character.CharacterId, resumeRunInfo.Character.CharacterIdentityRo.DisplayName, resumeRunInfo.Character.PartyId, resumeRunInfo.SaveGameId, resumeRunInfo.IsSaveGameInHub, resumeRunInfo.IsSaveGameDailyChallenge, resumeComps.offline.IsOfflineMode(), resumeRunInfo.SaveGamePartyId, resumeRunInfo.OtherPlayerIds, resumeComps.playerAccount, resumeComps.party, resumeComps.saveGame, resumeComps.events);
								}
								else if (resumeRunInfo.Result == ResumeRunInfo.ResultType.EnterHub)
								{
									LoadWorldSystemHelper.JoinHubWithCharacter(resumeRunInfo.Character.CharacterId, resumeRunInfo.Character.CharacterIdentityRo.DisplayName, resumeRunInfo.Character.PartyId, isAbandonSavedRun: false, resumeComps.playerAccount, resumeComps.preferences, resumeComps.party, resumeComps.events);
								}
								else
								{
									resumeComps.events.AddEvent(EventSetGameState.Create(new GameStateAndParams(GameState.MainMenu, GameStateParamsNone.ImmutableInst)));
								}
							});
						});
					});
				},
				button2Callback = delegate
				{
					AddCallback(delegate(Components menuComps)
					{
						menuComps.events.AddEvent(EventSetGameState.Create(new GameStateAndParams(GameState.MainMenu, GameStateParamsNone.ImmutableInst)));
					});
				}
			}));
			return;
		}
		// An override dialog is opened exactly as given. Its own title and callbacks replace
		// everything read above, and intParam and stringParam are not applied to it.
		if (optionalParams != null)
		{
			comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog, optionalParams));
			return;
		}
		comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog, new SimpleDialogScreenVisual.OpenParams
		{
			titleDialogType = type,
			intParam = intParam,
			stringParam = stringParam,
			button1Callback = delegate
			{
				AddCallback(delegate(Components callbackComps)
				{
					// A caller's callback takes priority over shouldExit. For example, with
					// shouldExit true and a callback set, only the callback runs and the game does
					// not quit. With neither set, the game goes to the main menu.
					if (button1Callback != null)
					{
						button1Callback(callbackComps);
					}
					else if (shouldExit)
					{
						ClientApplicationHelper.QuitGame();
					}
					else
					{
						callbackComps.events.AddEvent(EventSetGameState.Create(new GameStateAndParams(GameState.MainMenu, GameStateParamsNone.ImmutableInst)));
					}
				});
			}
		}));
	}
}
