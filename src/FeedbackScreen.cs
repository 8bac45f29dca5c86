/*
 * Collects player feedback and sends it to the backend feedback service with a screenshot, player
 * state, save game, logs and, optionally, a replay. Online, the Feedback input toggles the screen
 * through events. OpenInternal starts a coroutine that captures the screen at end of frame, then
 * marks the screen open. Submit and cancel from the visual go through AddCallback into Submit and
 * Cancel. Submit converts the capture to JPG, builds the request, starts ProcessFeedback and
 * closes at once, so the upload continues after the screen is gone. isDesyncFeedback, set on each
 * open, changes the body, forces a replay and sends the player to the main menu on close.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using LansaLix.Ares.Networking;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.UI;
namespace LansaLix;
[ScreenNameAttribute(ScreenName.Feedback)]
public sealed class FeedbackScreen : BaseScreen<FeedbackScreenVisual, FeedbackScreen.Components>
{
	/// <summary>
	/// DeinitInternal drops the two world state references taken in InitInternal, and the rest stay
	/// as assigned.
	/// </summary>
	public sealed class Components : BaseScreen<FeedbackScreenVisual, FeedbackScreen.Components>.Components
	{
		public IPlayerAccountSystemStateReadonly playerAccount;

		public LansaLix.Ares.WorldGenerationDB.IReadonly worldGenerationDB;

		public ClientConfig.IReadonly clientConfig;

		public AssetLibrary assetLibrary;

		public LansaLix.Ares.WorldState.IReadonly worldStateRo;

		public NetworkSystem.State network;

		public GameFsmSystem.State.IReadonly gameFsm;

		public LansaLix.Ares.WorldClient.IReadonly worldClient;

		public string buildNumber = string.Empty;

		public string commitHash = string.Empty;

		public override void InitInternal(ClientApplicationState appState, GameState gameState)
		{
			playerAccount = appState.GetPlayerAccountRo();
			worldGenerationDB = appState.GetWorldClientRo().GetPredictedWorldStateRo().GetWorldGenerationDBRo();
			clientConfig = appState.GetClientConfigRo();
			assetLibrary = appState.AssetLibrary;
			network = appState.Network;
			worldStateRo = appState.GetWorldClientRo().GetWorldStateRo();
			gameFsm = appState.GameFsm;
			worldClient = appState.WorldClient;
			buildNumber = appState.BuildNumber;
			commitHash = appState.CommitHash;
		}

		public override void DeinitInternal()
		{
			worldGenerationDB = null;
			worldStateRo = null;
		}
	}

	/// <summary>
	/// Passed on open to mark the feedback as a desync report.
	/// </summary>
	public class OpenParams : IScreenOpenParams
	{
		public readonly bool isDesyncFeedback;

		public OpenParams(bool setIsDesyncFeedback)
		{
			isDesyncFeedback = setIsDesyncFeedback;
		}
	}

	/// <summary>
	/// Both paths are fixed, so each capture overwrites the previous PNG and JPG.
	/// </summary>
	private static readonly string ScreenshotFilePathRaw = Path.Combine(Application.persistentDataPath, "capture.png");

	private static readonly string ScreenshotFilePathCompressed = Path.Combine(Application.persistentDataPath, "capture.jpg");

	private bool isDesyncFeedback;

	public override ScreenName GetScreenName()
	{
		return ScreenName.Feedback;
	}

	public override string GetVisualResourceName()
	{
		return "FeedbackScreenVisual";
	}

	protected override void OnRegisterVisual(FeedbackScreenVisual visual, Components comps)
	{
		visual.OnSubmitCallback = delegate(string feedbackBody, bool doSendReplay)
		{
			AddCallback(delegate(Components callbackComps)
			{
				Submit(callbackComps, feedbackBody, doSendReplay);
			});
		};
		visual.OnCancelCallback = delegate
		{
			AddCallback(delegate(Components callbackComps)
			{
				Cancel(callbackComps);
			});
		};
		visual.Initialize(comps.offline.IsOfflineMode(), comps.input);
	}

	protected override void OpenInternal(Components comps, IScreenOpenParams screenParams = null)
	{
		// _open stays false until the coroutine has captured the screen, and the visual is
		// refreshed only after that.
		_open = false;
		// A null or different params type counts as normal feedback.
		isDesyncFeedback = (screenParams as OpenParams)?.isDesyncFeedback ?? false;
		GlobalMonoBehavior.Inst.StartCoroutine(TakeScreenshotAndShowUi());
	}

	protected override void UpdateInternalWithVisual(FeedbackScreenVisual visual, Components comps)
	{
		// The input is consumed only when online, because "||" stops at an offline result.
		// Offline, the key does nothing here.
		if (comps.offline.IsOfflineMode() || !comps.input.ConsumeInput(GameInputName.Feedback))
		{
			return;
		}
		// A second press while open closes the screen. Otherwise the open, feedback and
		// gamepad-layer events are queued.
		if (_open)
		{
			Close(comps);
			return;
		}
		comps.events.AddEvent(EventScreenOpen.Create(ScreenName.Feedback));
		comps.events.AddEvent(EventOpenFeedbackScreen.Create());
		comps.events.AddEvent(EventGamepadUILayerAdded.Create(GetScreenName()));
	}

	private IEnumerator TakeScreenshotAndShowUi()
	{
		// Waiting for end of frame captures the fully rendered frame.
		yield return new WaitForEndOfFrame();
		ScreenCapture.CaptureScreenshot(ScreenshotFilePathRaw);
		_open = true;
		RefreshVisualVisible();
	}

	private void Submit(Components comps, string feedbackBody, bool doSendReplay)
	{
		// Without this request object the submit is dropped, and the screen stays open with its
		// text kept.
		if (comps.network.AlwaysLiveHttpRequest == null)
		{
			return;
		}
		// Runs before ProcessFeedback so the compressed screenshot is on disk when it is attached.
		ConvertCapturedPngToJpg();
		if (isDesyncFeedback)
		{
			// Example: "stuck" becomes "Desync feedback: stuck", and a replay is requested
			// whatever the checkbox said.
			feedbackBody = "Desync feedback: " + feedbackBody;
			doSendReplay = true;
		}
		Log.Info(LogGroups.Networking, "Submitted feedback: " + feedbackBody);
		BackendFeedbackService.FeedbackRequestData requestData = new BackendFeedbackService.FeedbackRequestData
		{
			playerId = comps.playerAccount.PlayerId,
			playerDisplayName = comps.playerAccount.PlayerDisplayName,
			characterId = comps.playerAccount.CurrentCharacterId,
			characterDisplayName = comps.playerAccount.CurrentCharacterDisplayName,
			reportingMetadata = LansaLix.Ares.NetworkingWrapperHelper.GetSharedReportingMetadata(comps.network.LocalEntityHandle, comps.networkRo.MostRecentPlacedRegionCode, comps.networkRo.UdpClientEstimatedRttMs, comps.worldStateRo, comps.localizationRo, comps.assetLibrary),
			currentServerInstanceId = comps.network.CurrentServerInstanceId,
			connectionInformation = (comps.network.NetworkManager?.GetConnectionDisplay() ?? string.Empty),
			isMockBackend = comps.clientConfig.IsMockBackend(),
			text = feedbackBody
		};
		// The form is emptied so the next open starts blank.
		FeedbackScreenVisual visualSpecific = GetVisualSpecific();
		if (visualSpecific != null)
		{
			visualSpecific.Clear();
		}
		// The returned task is not awaited, so Close runs right after ProcessFeedback reaches its
		// first await.
		ProcessFeedback(comps, feedbackBody, doSendReplay, requestData);
		Close(comps);
	}

	private async Task ProcessFeedback(Components comps, string feedbackBody, bool doSendReplay, BackendFeedbackService.FeedbackRequestData requestData)
	{
		NetworkSystem.State network = comps.network;
		HttpRequestBase.FormDataFile logFormDataFile = null;
		System.Collections.Generic.List<HttpRequestBase.FormDataFile> formDataFiles = new System.Collections.Generic.List<HttpRequestBase.FormDataFile>();
		HttpRequestBase.FormDataFile formDataScreenshotFile = FormDataHelper.GetScreenshotFile(ScreenshotFilePathCompressed);
		HttpRequestBase.FormDataFile formDataPlayerState = FormDataHelper.GetPlayerState(comps.network.LocalEntityHandle, comps.worldStateRo, comps.assetLibrary);
		HttpRequestBase.FormDataFile formDataSaveGame = await FormDataHelper.GetSaveGame(comps.gameFsm, comps.worldClient, comps.network, comps.playerAccount, comps.buildNumber, comps.commitHash, comps.assetLibrary).RecPlayAwait(5000);
		// Gives the room left for the log after the body and other attachments. A negative value
		// means the payload is already too large, and nothing is sent.
		int maxLogFileSize = FormDataHelper.GetMaxLogFileSize(feedbackBody, formDataScreenshotFile, formDataPlayerState, formDataSaveGame);
		if (maxLogFileSize < 0)
		{
			Log.Warning(LogGroups.Networking, "Cannot send feedback. Payload exceeded gateway limit.");
			return;
		}
		// The log is fetched capped at that size, so the total stays within the limit.
		LogFileBytes logBytes = await Log.GetLogBytes(maxLogFileSize).RecPlayAwait(5000);
		logFormDataFile = FormDataHelper.GetLogFile(logBytes);
		// Null attachments are skipped. The remaining ones go in the order log, screenshot, player
		// state, save game.
		if (logFormDataFile != null)
		{
			formDataFiles.Add(logFormDataFile);
		}
		if (formDataScreenshotFile != null)
		{
			formDataFiles.Add(formDataScreenshotFile);
		}
		if (formDataPlayerState != null)
		{
			formDataFiles.Add(formDataPlayerState);
		}
		if (formDataSaveGame != null)
		{
			formDataFiles.Add(formDataSaveGame);
		}
		FeedbackCollected feedback = null;
		// The TaskCompletionSource turns the callback API into an awaitable. The callback also
		// stores the returned FeedbackCollected for the replay step.
		TaskCompletionSource<bool> tcsSaveFeedback = new TaskCompletionSource<bool>();
		network.FeedbackService?.SendFeedback(requestData, formDataFiles, delegate(RequestResult result, FeedbackCollected feedbackCollected)
		{
			feedback = feedbackCollected;
			tcsSaveFeedback.SetResult(result.Success);
		});
		await tcsSaveFeedback.Task.RecPlayAwait(5000);
		// A replay is uploaded only when uploads are enabled, one was requested and the service
		// returned a signed upload URL.
		if (network.HttpRequest != null && network.HttpRequest.Default.IsReplayUploadEnabled() && doSendReplay && !string.IsNullOrEmpty(feedback?.s3ReplayUploadSignedUrl))
		{
			// An empty path means no replay file was produced, and the upload is skipped.
			string value = ReplayHelper.CreateReplayFileForUpload(out var _);
			if (!string.IsNullOrEmpty(value))
			{
				TaskCompletionSource<bool> tcsUploadReplay = new TaskCompletionSource<bool>();
				network.HttpRequest.Default.UploadBytesWithUrl(File.ReadAllBytes(value), feedback.s3ReplayUploadSignedUrl, delegate(RequestResult result)
				{
					if (!result.Success)
					{
						Log.Info(LogGroups.Networking, "Failed to upload replay file for feedback");
					}
					tcsUploadReplay.SetResult(result.Success);
				});
				await tcsUploadReplay.Task.RecPlayAwait(5000);
				// The backend is told about the replay only after a successful upload, identified
				// by slackTs and s3ReplayFileName.
				if (tcsUploadReplay.Task.Result)
				{
					TaskCompletionSource<bool> tcsSetReplayUploaded = new TaskCompletionSource<bool>();
					network.FeedbackService?.SetReplayUploaded(new FeedbackCollected
					{
						slackTs = feedback.slackTs,
						s3ReplayFileName = feedback.s3ReplayFileName
					}, delegate(RequestResult result, string _)
					{
						tcsSetReplayUploaded.SetResult(result.Success);
					});
					await tcsSetReplayUploaded.Task.RecPlayAwait(5000);
				}
			}
		}
	}

	private void Cancel(Components comps)
	{
		Close(comps);
	}

	private void Close(Components comps)
	{
		comps.events.AddEvent(EventScreenClose.Create(ScreenName.Feedback));
		comps.events.AddEvent(EventCloseFeedbackScreen.Create());
		comps.events.AddEvent(EventGamepadUILayerRemoved.Create());
		// A desync report always ends on the main menu, whether it was submitted or cancelled.
		if (isDesyncFeedback)
		{
			comps.events.AddEvent(EventSetGameState.Create(new GameStateAndParams(GameState.MainMenu, GameStateParamsNone.ImmutableInst)));
		}
	}

	private void ConvertCapturedPngToJpg()
	{
		if (!File.Exists(ScreenshotFilePathRaw))
		{
			return;
		}
		byte[] pngBytes = File.ReadAllBytes(ScreenshotFilePathRaw);
		// LoadImage resizes the texture to the PNG's own dimensions, so the starting size only
		// matters until then.
		Texture2D texture2D = new Texture2D(Screen.width, Screen.height);
		texture2D.LoadImage(pngBytes);
		// Wide captures are scaled down with the aspect ratio kept. Example: 3840×1920 has a ratio
		// of 2.0 and becomes 1920×960.
		if (texture2D.width > 1920)
		{
			float aspectRatio = (float)texture2D.width / (float)texture2D.height;
			TextureScale.Bilinear(texture2D, 1920, (int)(1920f / aspectRatio));
		}
		byte[] bytes = texture2D.EncodeToJPG();
		File.WriteAllBytes(ScreenshotFilePathCompressed, bytes);
		// The temporary texture is destroyed once its JPG bytes are written.
		texture2D.Destroy();
	}
}
