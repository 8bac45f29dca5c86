/*
 * Sends the game's HTTP calls through UnityWebRequest and hands the outcome to the shared request
 * base. SendRequest builds a request with GenerateWebRequest, counts the attempt, and waits for
 * completion, or for a replay step when a full replay is playing. It then passes the result and
 * byte counts to the replay helper before HandleRequestCompleted acts on them. That handler
 * reports success, resends through SendRequest for a retry, or refreshes the auth token once and
 * resends, and it disposes the request at the end. UploadBytesWithUrl takes the same send and
 * replay path for a bare PUT, with no retry or refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using LansaLix.ReplaySystem;
using LansaLix;
using UnityEngine.Networking;

#nullable enable

namespace LansaLix.Ares.Networking
{
    /// <summary>
    /// Close is empty because each request from SendRequest is disposed at the end of
    /// HandleRequestCompleted.
    /// </summary>
    public class UnityHttpRequest : HttpRequestBase
    {

        public UnityHttpRequest(IHttpRequestConfiguration configuration, string buildNumber) : 
            base(configuration, buildNumber) {}

        /// <summary>
        /// Both checks must pass: a 304 with result Success still fails the code range, and a 200
        /// reported as ConnectionError also fails.
        /// </summary>
        private static bool IsRequestSuccessful(UnityWebRequest request)
        {
            return !(request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError) && request.responseCode >= 200 && request.responseCode < 300;
        }

        /// <summary>
        /// When mimeType is FormData and a file list is given, bodyPayload goes out as the Content
        /// field and each file becomes its own file section. Otherwise the given method is used and
        /// bodyPayload is attached raw.
        /// </summary>
        private UnityWebRequest GenerateWebRequest(string endpoint, string requestMethod, string bodyPayload, MimeType mimeType, List<FormDataFile>? formDataFiles = null, string? traceId = null)
        {
            var downloadHandler = new DownloadHandlerBuffer();
            UnityWebRequest request;
            if (mimeType == MimeType.FormData && formDataFiles != null)
            {
                List<IMultipartFormSection> sections = new List<IMultipartFormSection>()
                {
                    new MultipartFormDataSection(GetMultipartFormDataName(MultipartFormDataKey.Content), bodyPayload)
                };

                foreach (FormDataFile formDataFile in formDataFiles)
                {
                    // Files without bytes are skipped, so a form request can go out carrying only
                    // the Content section.
                    if (formDataFile.Bytes == null)
                    {
                        continue;
                    }
                    string formDataName = GetMultipartFormDataName(formDataFile.Key);
                    string contentType = GetContentType(formDataFile.Key);
                    MultipartFormFileSection section = new MultipartFormFileSection(formDataName, formDataFile.Bytes, formDataFile.FileName, contentType);
                    sections.Add(section);
                }

                // Post with sections ignores requestMethod, so every multipart request is sent as
                // POST.
                request = UnityWebRequest.Post(endpoint, sections);
            }
            else
            {
                request = new UnityWebRequest(endpoint, requestMethod);
            }
            // A buffer handler is needed because UnityWebRequestResult reads downloadHandler.text
            // after completion.
            request.downloadHandler = downloadHandler;
            // The request owns both handlers, so the one Dispose in HandleRequestCompleted also
            // frees them.
            request.disposeDownloadHandlerOnDispose = true;
            request.disposeUploadHandlerOnDispose = true;

            // set default time to 30 seconds
            request.timeout = 30;

            // Authorization is added only when a non-blank token exists, while the environment and
            // build headers are set on every request.
            if (!string.IsNullOrWhiteSpace(CurrentAuthenticationData?.GetToken()))
            {
                request.SetRequestHeader(AuthorizationHeader, GetAuthenticationHeaderValue());
            }
            request.SetRequestHeader(EnvironmentAuthHeader, EnvironmentAuthKey);
            request.SetRequestHeader(BuildNumberHeader, BuildNumber);
            if (!string.IsNullOrEmpty(traceId))
            {
                request.SetRequestHeader("ArtemisClientRequest-TraceId", traceId);
            }
            // A raw body is attached only when there is a payload and no file list. A multipart
            // request already carries the payload as its Content section.
            if (!string.IsNullOrEmpty(bodyPayload) && formDataFiles == null)
            {
                UploadHandlerRaw uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(bodyPayload));
                uploadHandler.contentType = GetContentType(mimeType);
                request.uploadHandler = uploadHandler;
            }

            return request;
        }

        /// <summary>
        /// Copies the trace id back from the request header into the RequestResult, so the callback
        /// can match the response to its debug trace.
        /// </summary>
        private void HandleRequestCompleted(UnityWebRequest request, UnityWebRequestResult requestResult, RouteParams routeParams)
        {
            RequestResult result = new RequestResult(requestResult.successful, request.GetRequestHeader("ArtemisClientRequest-TraceId"));
            Log.Info(LogGroups.Networking, $"HttpRequest HandleRequestResult (result: {result.Success}) - {routeParams.requestMethod}: {routeParams.endpoint}");

            if (result.Success)
            {
                // Every successful body is also parsed as a suspension wrapper, and suspension
                // state changes only when suspensionChecked is true.
                var playerSuspensionWrapper = JsonSerializerShared.Deserialize<PlayerSuspensionWrapper>(requestResult.text);
                if (playerSuspensionWrapper?.playerSuspension?.suspensionChecked == true)
                {
                    SetPlayerSuspensionState(playerSuspensionWrapper.playerSuspension);
                }
                // Clearing the count lets a later send under the same requestId start again from
                // zero attempts.
                ClearRequestAttempts(routeParams.requestId);

                routeParams.onComplete?.Invoke(result, requestResult.text);
            }
            else
            {
                // We cannot actually use the result.error for this, since we are dealing with
                // potentially corrupt responses (e.g. gateway timeout where response is an HTML page, not JSON)
                string errorText = request.result == UnityWebRequest.Result.ConnectionError ? request.error : requestResult.text;
                // A connection error has no response body, so Unity's error string is parsed
                // instead. The parse result is not checked, and errorResponse is used either way.
                TryGetErrorResponse(request.url, errorText, out ErrorResponse errorResponse);

                //if the server is down we may need to retry the request
                if (IsRetryRequestAttemptAllowed(routeParams, errorResponse))
                {
                    // The retry reuses the same routeParams, so the attempt is recorded again by
                    // UpdateRequestAttempts before the resend.
                    SendRequest(routeParams);
                }
                else
                {
                    //clear the request attempts regardless of whether we maxed out or not since we are done sending the request
                    ClearRequestAttempts(routeParams.requestId);

                    // Keys missing from the map fall back to the unknown-error dialog.
                    var dialogType = ErrorResponseKeyToDialogTypeEnum.ContainsKey(errorResponse.key) ? ErrorResponseKeyToDialogTypeEnum[errorResponse.key] : DialogType.HttpError_UnknownOrInvalidError;
                    // The dialog mapping uses the parsed key, and the code comes from the recorded
                    // result, so a replay reproduces the same error.
                    result.SetError(new RequestError(errorResponse.key, (int)requestResult.responseCode, dialogType));

                    if (errorResponse.key == ErrorResponseKeyUnknownError)
                    {
                        Log.Warning(LogGroups.Networking, $"Response format invalid from: {request.url}, response: {errorText}, errorText: {dialogType}, UnityWebRequest.responseCode: {request.responseCode}, UnityWebRequestResult.responseCode: {requestResult.responseCode}");
                    }

                    // The flag on routeParams allows one refresh per request. If the resent
                    // request reports expiry again, onComplete gets the error instead of a second
                    // refresh.
                    if (ResponseIndicatesAuthTokenExpired(result.Error.ErrorKey) && !routeParams.authenticationTokenRefreshed)
                    {
                        routeParams.authenticationTokenRefreshed = true;
                        RefreshAuthenticationToken(refreshResult => 
                        {
                            if (refreshResult.Success)
                            {
                                SendRequest(routeParams);
                            }
                            else
                            {
                                // When the refresh fails, the caller receives the original expiry
                                // error and body.
                                routeParams.onComplete?.Invoke(result, requestResult.text);
                            }
                        });
                    }
                    else
                    {
                        routeParams.onComplete?.Invoke(result, requestResult.text);
                    }
                }
            }

            // Dispose runs before the refresh callback can fire, but that callback only uses the
            // captured result, text and routeParams, never the request.
            request.Dispose();
        }

        /// <summary>
        /// Takes the trace id from routeParams.debugEvent first and from a DebugEvent body second.
        /// An empty id adds no trace header.
        /// </summary>
        protected override async void SendRequest(RouteParams routeParams)
        {
            string payload = GeneratePayload(out var mimeType, routeParams.body, routeParams.formDataFiles);
            string traceId = "";
            if (routeParams.debugEvent != null) {
                traceId = routeParams.debugEvent.traceId;
            } else if (routeParams.body is DebugEvent debugEvent) {
                traceId = debugEvent.traceId;
            }

            UnityWebRequest request = GenerateWebRequest(routeParams.endpoint, routeParams.requestMethod, payload, mimeType, routeParams.formDataFiles, traceId);

            UpdateRequestAttempts(routeParams);

            Log.Info(LogGroups.Networking, "HttpRequest SendRequest - " + routeParams.requestMethod + ": " + routeParams.endpoint);

            //trigger the request
            if (!ReplayHelper.Replay.IsPlayingFull())
            {
                TaskCompletionSource<object?> tcs = new TaskCompletionSource<object?>();
                request.SendWebRequest().completed += async => tcs.TrySetResult(null);
                await tcs.Task.RecPlayAwait();
            }
            else
            {
                await Task.CompletedTask.RecPlayAwait();
            }

            //retrieve our results back after the task completes
            var uploadedBytes = (uint)request.uploadedBytes;
            var downloadedBytes = (uint)request.downloadedBytes;
            var result = new UnityWebRequestResult(request);
            //pass in our results if replaying
            ReplayHelper.Replay.RecPlayUnityWebRequestResult(result, ref uploadedBytes, ref downloadedBytes);
            // The running totals include retries, since every pass through SendRequest adds its
            // own bytes.
            NumBytesSent += uploadedBytes;
            NumBytesReceived += downloadedBytes;

            // This call disposes the request, so nothing after it may touch the request.
            HandleRequestCompleted(request, result, routeParams);

            // A debug event is logged only after completion handling, and only when the current
            // auth data names a debug event endpoint.
            if (routeParams.debugEvent != null && !string.IsNullOrEmpty(CurrentAuthenticationData.debugEventEndpoint)) {
                LogDebugEvent(new RequestParams() { debugEvent = routeParams.debugEvent });
            }
        }

        public override void Close()
        {
        }

        /// <summary>
        /// A snapshot of a request's outcome that can be written to a replay stream and read back
        /// from one. The field order in the write and read methods must match.
        /// </summary>
        public class UnityWebRequestResult : IReplayEntry
        {
            public bool successful;
            public long responseCode;
            public string text;

            public UnityWebRequestResult(UnityWebRequest request)
            {
                successful = UnityHttpRequest.IsRequestSuccessful(request);
                responseCode = request.responseCode;
                text = request.downloadHandler.text;
            }

            /// <summary>
            /// Writes in the order success, code, text, the order ReadFromReplay expects.
            /// BinaryWriter prefixes the string with its length, so text of any length reads back
            /// intact.
            /// </summary>
            public void WriteToReplay(BinaryWriter writer)
            {
                writer.Write(successful);
                writer.Write(responseCode);
                writer.Write(text);
            }

            public void ReadFromReplay(BinaryReader reader)
            {
                successful = reader.ReadBoolean();
                responseCode = reader.ReadInt64();
                text = reader.ReadString();
            }
        }

        /// <summary>
        /// PUTs raw bytes to a full URL with none of the auth, environment or build headers, and
        /// with no retry or token refresh.
        /// </summary>
        public override async void UploadBytesWithUrl(byte[] bytes, string url, Action<RequestResult>? onComplete = null)
        {
            var uploadRequest = UnityWebRequest.Put(url, bytes);

            //trigger the request
            if (!ReplayHelper.Replay.IsPlayingFull())
            {
                TaskCompletionSource<object?> tcs = new TaskCompletionSource<object?>();
                uploadRequest.SendWebRequest().completed += async => tcs.TrySetResult(null);
                await tcs.Task.RecPlayAwait();
            }
            else
            {
                await Task.CompletedTask.RecPlayAwait();
            }

            var uploadedBytes = (uint)uploadRequest.uploadedBytes;
            var downloadedBytes = (uint)uploadRequest.downloadedBytes;
            var result = new UnityWebRequestResult(uploadRequest);
            ReplayHelper.Replay.RecPlayUnityWebRequestResult(result, ref uploadedBytes, ref downloadedBytes);
            NumBytesSent += uploadedBytes;
            NumBytesReceived += downloadedBytes;

            RequestResult requestResult = new RequestResult(result.successful);
            if (!requestResult.Success)
            {
                TryGetErrorResponse(uploadRequest.url, result.text, out var errorResponse);

                // Unmapped error keys give DialogType.NONE here, whereas HandleRequestCompleted
                // falls back to the unknown-error dialog.
                DialogType dialogType = DialogType.NONE;
                if (ErrorResponseKeyToDialogTypeEnum.TryGetValue(errorResponse.key, out var retrievedDialogType))
                {
                    dialogType = retrievedDialogType;
                }
                requestResult.SetError(new RequestError(errorResponse.key, (int)result.responseCode, dialogType));
            }
            // The callback receives only the RequestResult, not the response text.
            onComplete?.Invoke(requestResult);
        }
    }

}
