/*
 * Outcome types for backend requests. RequestResult carries a success flag, a trace id and a
 * RequestError; CreateError maps a server error key to a DialogType through HttpRequestBase's
 * lookup table, using NONE when the key has no entry.
 */
using System;

namespace LansaLix.Ares.Networking
{
    public struct RequestError
    {
        public string ErrorKey { get; private set; }
        public int ErrorCode { get; private set; }

        public DialogType ErrorDialog { get; private set; }

        public RequestError(string errorKey, int errorCode, DialogType errorDialog)
        {
            ErrorKey = errorKey;
            ErrorCode = errorCode;
            ErrorDialog = errorDialog;
        }

        /// <summary>
        /// Example: key "DATA_NOT_FOUND", dialog NONE and code 404 format as "DATA_NOT_FOUND - NONE
        /// (Error code: 404)".
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} - {1} (Error code: {2})", ErrorKey, ErrorDialog, ErrorCode);
        }
    }

    public struct RequestResult
    {
        public bool Success { get; private set; }
        public RequestError Error { get; private set; }
        public string TraceId { get; set; }

        public RequestResult(bool success) : this(success, String.Empty) { }

        public RequestResult(bool success, string traceId)
        {
            Success = success;
            // A default RequestError has a null key and code 0, even on success.
            Error = new RequestError();
            TraceId = traceId;
        }

        /// <summary>
        /// Mutates this struct only, so calling SetError on a copy, such as a value read from a
        /// property, leaves the original unchanged.
        /// </summary>
        public void SetError(RequestError error)
        {
            Error = error;
        }

        /// <summary>
        /// Always builds a failed result with an empty trace id, and falls back to DialogType.NONE
        /// for unknown keys.
        /// </summary>
        public static RequestResult CreateError(string errorKey, int errorCode)
        {
            var result = new RequestResult(false);
            var dialog = DialogType.NONE;
            if (HttpRequestBase.ErrorResponseKeyToDialogTypeEnum.TryGetValue(errorKey, out var dialogType))
            {
                dialog = dialogType;
            }
            result.SetError(new RequestError(errorKey, errorCode, dialog));
            return result;
        }
    }

}
