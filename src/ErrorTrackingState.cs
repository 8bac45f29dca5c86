/*
 * Collects client errors, remembers the most important one seen so far, and uploads reports to the
 * backend errors service. Errors arrive from Unity log callbacks, from HandleExceptionTracking,
 * and from Log through the reporter registration made in Init. Each goes through
 * SendErrorTracking, which updates FirstError and then checks build rules and a five-minute
 * throttle before starting ProcessError. ProcessError saves the error, uploads a replay and a log
 * to signed URLs returned by the service, and reports which uploads succeeded. Crash dumps skip
 * the throttle and FirstError and are sent with the dump file attached.
 */
using System;
using System.Collections.Generic;
using System.IO;

using LansaLix.Ares;
using LansaLix.Ares.Networking;
using UnityEngine;
using LansaLix.ReplaySystem;
using System.Threading.Tasks;
using LansaLix.Logging;
using LogType = UnityEngine.LogType;

namespace LansaLix
{
    public sealed class ErrorTrackingState : ErrorTrackingState.IReadonly, IAssertReporter
    {
        /// <summary>
        /// Read by other code through IReadonly; it is replaced only by SendErrorTracking.
        /// </summary>
        public ErrorReported FirstError { get; private set; } = new ErrorReported();

        private ClientApplicationState.IReadonly appState;
        private NetworkSystem.State network;

        /// <summary>
        /// Earliest time another report may be sent; MinValue lets the first report through.
        /// </summary>
        private DateTime whenNextErrorReportAllowed = DateTime.MinValue;

        /// <summary>
        /// Must run before errors are sent: until then network is null, and ProcessError and
        /// ProcessCrashDump return early without it.
        /// </summary>
        public void Init(ClientApplicationState appState)
        {
            this.appState = appState;
            this.network = appState.Network;

            Log.SetErrorReporter(this);
        }

        // IAssertReporter
        public void Report(ErrorReported error, bool blockMainThread)
        {
            SendErrorTracking(error);
        }

        public void ReportCrashDump(string errorMessage, string crashDumpFilePath)
        {
            if (DoesThisBuildReportErrors())
            {
                ProcessCrashDump(errorMessage, crashDumpFilePath);
            }
        }

        public void HandleLogMessageReceived(string logString, string stackTrace, LogType logType)
        {
            // Only exceptions are reported to the backend; warnings and errors are copied into Log
            // only when Log has no Unity console provider, and other log types are ignored.
            if(logType == LogType.Exception) {
                string msg = CoreUtil.GetFormattedError(logString, stackTrace);

                Log.Error(LogGroups.Engine, msg);

                SendErrorTracking(new ErrorReported(ErrorReportedType.Exception, msg));
            }
            else if(logType == LogType.Warning && !Log.HasUnityConsoleProvider()) 
            {
                Log.Warning(LogGroups.Engine, "Unity log: " + logString);
            }
            else if(logType == LogType.Error && !Log.HasUnityConsoleProvider()) 
            {
                Log.Error(LogGroups.Engine, "Unity log: " + logString);
            }
        }

        public void HandleExceptionTracking(Exception exception)
        {
            if (exception != null)
            {
                // A DesyncException is reported with the Desync type and anything else with the
                // Exception type; a null exception is ignored.
                var type = (exception is DesyncException) ?
                    ErrorReportedType.Desync :
                    ErrorReportedType.Exception;

                SendErrorTracking(new ErrorReported(type, CoreUtil.GetFormattedError(exception), exception));
            }
        }

        private bool DoesThisBuildReportErrors()
        {
            // Reporting is off in the editor, for a build numbered "unknownclient", and while or
            // after a replay plays; otherwise the HTTP layer's error-collection flag decides.
            if (CoreUtilShared.IsEditor()) {
                return false;
            }
            if (appState?.BuildNumber == "unknownclient") {
                return false;
            }
            if(ReplayHelper.Replay.IsPlaying() || ReplayHelper.Replay.WasPlaying()) {
                return false;
            }
            return HttpRequestBase.IsErrorCollectionEnabled();
        }

        private void SendErrorTracking(ErrorReported error)
        {
            // FirstError is replaced when it is not valid yet, or when it is not severe and the
            // new error is. For example, a non-severe first error followed by a severe one is
            // replaced, but a first severe error is kept through all later ones. This runs before
            // the build check, so FirstError is kept even when nothing is sent.
            bool isBetterError = !FirstError.IsValid() || (!FirstError.IsSevere() && error.IsSevere());

            if (isBetterError) 
            {
                FirstError = error;
            }

            if (!DoesThisBuildReportErrors()) 
            {
                return;
            }

            if(SystemTime.DateTime.Now < whenNextErrorReportAllowed) 
            {
                return;
            }

            // Throttle: an error sent at 10:00 sets the next allowed time to 10:05, so an error at
            // 10:03 only updates FirstError. The task from ProcessError is not awaited, so
            // SendErrorTracking returns while the upload is still running.
            whenNextErrorReportAllowed = SystemTime.DateTime.Now.AddMinutes(5);
            this.ProcessError(error.message);
        }

        private async Task ProcessError(string errorMessage)
        {
            if (this.network == null) 
            {
                return;
            }

            var formDataFiles = new List<HttpRequestBase.FormDataFile>();
            // Remaining room for the log upload, given this message and no attached files; a
            // negative value means the message alone is over the gateway limit, so nothing is
            // sent.
            var maxLogFileSize = FormDataHelper.GetMaxLogFileSize(errorMessage, Array.Empty<HttpRequestBase.FormDataFile>());
            if (maxLogFileSize < 0) 
            {
                Log.Warning(LogGroups.Networking, $"Cannot send error. Payload exceeded gateway limit.");
                return;
            }

            // Metadata is gathered from the network state and from read-only world, localization
            // and asset views reached through appState.
            BackendErrorsService.ErrorRequestData errorData = new BackendErrorsService.ErrorRequestData {
                source = "Client",
                errorText = errorMessage,
                reportingMetadata = NetworkingWrapperHelper.GetSharedReportingMetadata(network.LocalEntityHandle, network.MostRecentPlacedRegionCode, network.UdpClientEstimatedRttMs, appState?.GetWorldClientRo().GetWorldStateRo(), appState?.GetLocalizationRo(), appState?.GetAssetLibrary()),
                currentServerInstanceId = network.CurrentServerInstanceId,
                connectionInformation = network.NetworkManager?.GetConnectionDisplay() ?? string.Empty
            };
            var playerRo = appState?.GetPlayerAccountRo();
            ErrorCollected error = null;
            if (playerRo != null) 
            {
                errorData.playerId = playerRo.PlayerId;
                errorData.playerDisplayName = playerRo.PlayerDisplayName;
                errorData.characterId = playerRo.CurrentCharacterId;
                errorData.characterDisplayName = playerRo.CurrentCharacterDisplayName;
            }

            // The callback-based SaveError is turned into an awaitable task; the ErrorCollected it
            // hands back carries the signed upload URLs and file names used below.
            var tcsSaveError = new TaskCompletionSource<bool>();
            network.ErrorsService?.SaveError(errorData, formDataFiles, (RequestResult result, ErrorCollected errorCollected) => {
                error = errorCollected;
                Log.Info(LogGroups.Networking, $"Saved error: {result.Success}");
                tcsSaveError.SetResult(result.Success);
            });
            await tcsSaveError.Task.RecPlayAwait(5000);

            if (this.network.HttpRequest != null) {
                bool isReplayUploaded = false;
                bool isLogUploaded = false;
                int replayByteCount = 0;

                // The replay is uploaded only when replay upload is enabled and the service
                // returned a replay URL; an empty path from CreateReplayFileForUpload skips it.
                if (this.network.HttpRequest.Default.IsReplayUploadEnabled() && !string.IsNullOrEmpty(error?.s3ReplayUploadSignedUrl)) 
                {
                    string replayFilePath = ReplayHelper.CreateReplayFileForUpload(out replayByteCount);
                    if (!string.IsNullOrEmpty(replayFilePath)) 
                    {
                        var tcsUploadReplay = new TaskCompletionSource<bool>();
                        byte[] replayFileBytes = File.ReadAllBytes(replayFilePath);
                        this.network.HttpRequest.Default.UploadBytesWithUrl(replayFileBytes, error.s3ReplayUploadSignedUrl, (RequestResult result) => {
                            if (!result.Success) {
                                Log.Info(LogGroups.Networking, "Failed to upload replay file for error detail ID " + error.id);
                            }
                            tcsUploadReplay.SetResult(result.Success);
                        });
                        await tcsUploadReplay.Task.RecPlayAwait(5000);
                        isReplayUploaded = tcsUploadReplay.Task.Result;
                    }
                }

                if (!string.IsNullOrEmpty(error?.s3LogUploadSignedUrl)) 
                {
                    // The log is read capped at maxLogFileSize, the budget computed before saving.
                    var logFile = await Log.GetLogBytes(maxLogFileSize).RecPlayAwait(5000);
                    if (logFile != null) 
                    {
                        var tcsUploadLog = new TaskCompletionSource<bool>();
                        this.network.HttpRequest.Default.UploadBytesWithUrl(logFile.Bytes, error.s3LogUploadSignedUrl, (RequestResult result) => {
                            if (!result.Success) {
                                Log.Info(LogGroups.Networking, "Failed to upload log file for error detail ID " + error.id);
                            }
                            tcsUploadLog.SetResult(result.Success);
                        });
                        await tcsUploadLog.Task.RecPlayAwait(5000);
                        isLogUploaded = tcsUploadLog.Task.Result;
                    }
                }

                // The service is told about uploads only when at least one succeeded, and the
                // update carries the error id plus fields for just the files that were uploaded.
                // For example, a failed replay upload with a successful log upload sends only
                // s3LogFileName.
                if (error != null && (isReplayUploaded || isLogUploaded)) {
                    ErrorCollected errorCollectedUpdates = new ErrorCollected { id = error.id };
                    if (isReplayUploaded) {
                        errorCollectedUpdates.s3ReplayFileName = error.s3ReplayFileName;
                        errorCollectedUpdates.s3ReplayFileByteCount = replayByteCount;
                    }
                    if (isLogUploaded) {
                        errorCollectedUpdates.s3LogFileName = error.s3LogFileName;
                    }

                    var tcsSetFilesUploaded = new TaskCompletionSource<bool>();
                    network.ErrorsService?.SetFilesUploaded(errorCollectedUpdates, (RequestResult result, string json) => {
                        tcsSetFilesUploaded.SetResult(result.Success);
                    });
                    await tcsSetFilesUploaded.Task.RecPlayAwait(5000);
                }
            }
        }

        /// <summary>
        /// Unlike ProcessError this neither throttles nor awaits: the crash dump is attached when
        /// GetCrashDumpFile returns one, and the save result is only logged.
        /// </summary>
        private void ProcessCrashDump(string errorMessage, string crashDumpFilePath)
        {
            if (this.network == null) 
            {
                return;
            }
            var formDataFiles = new List<HttpRequestBase.FormDataFile>();

            var crashDumpFile = FormDataHelper.GetCrashDumpFile(crashDumpFilePath);
            if (crashDumpFile != null)
            {
                formDataFiles.Add(crashDumpFile);
            }

            BackendErrorsService.ErrorRequestData errorData = new BackendErrorsService.ErrorRequestData {
                source = "Client",
                errorText = errorMessage,
                reportingMetadata = NetworkingWrapperHelper.GetSharedReportingMetadata(network.LocalEntityHandle, network.MostRecentPlacedRegionCode, network.UdpClientEstimatedRttMs, appState?.GetWorldClientRo().GetWorldStateRo(), appState?.GetLocalizationRo(), appState?.GetAssetLibrary()),
                currentServerInstanceId = network.CurrentServerInstanceId,
                connectionInformation = network.NetworkManager?.GetConnectionDisplay() ?? string.Empty
            };
            var playerRo = appState?.GetPlayerAccountRo();
            if (playerRo != null) 
            {
                errorData.playerId = playerRo.PlayerId;
                errorData.playerDisplayName = playerRo.PlayerDisplayName;
                errorData.characterId = playerRo.CurrentCharacterId;
                errorData.characterDisplayName = playerRo.CurrentCharacterDisplayName;
            }

            network.ErrorsService?.SaveError(errorData, formDataFiles, (RequestResult result, ErrorCollected errorCollected) => {
                Log.Info(LogGroups.Networking, $"Saved crash dump: {result.Success}");
            });
        }

        /// <summary>
        /// Read-only view that exposes FirstError alone.
        /// </summary>
        public interface IReadonly 
        {
            ErrorReported FirstError { get; }
        }
    }
}
