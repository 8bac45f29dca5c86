// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest (the engine can't be had here): requests go out over
// System.Net.Http.HttpClient; SendWebRequest's operation completes when the answer (or the error) is in.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        private readonly byte[] m_Data;
        public MultipartFormDataSection(string name, string data) : this(name, Encoding.UTF8.GetBytes(data ?? string.Empty), "text/plain; charset=utf-8") { }
        public MultipartFormDataSection(string data) : this(null, data) { }
        public MultipartFormDataSection(byte[] data) : this(null, data, null) { }
        public MultipartFormDataSection(string name, byte[] data) : this(name, data, null) { }
        public MultipartFormDataSection(string name, byte[] data, string contentType) { sectionName = name; m_Data = data; this.contentType = contentType; }
        public string sectionName { get; }
        public byte[] sectionData => m_Data;
        public string fileName => null;
        public string contentType { get; }
    }

    public class MultipartFormFileSection : IMultipartFormSection
    {
        private readonly byte[] m_Data;
        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        {
            sectionName = name ?? "file";
            m_Data = data;
            this.fileName = fileName ?? "file.dat";
            this.contentType = contentType ?? "application/octet-stream";
        }

        public MultipartFormFileSection(byte[] data) : this(null, data, null, null) { }
        public MultipartFormFileSection(string fileName, byte[] data) : this(null, data, fileName, null) { }
        public string sectionName { get; }
        public byte[] sectionData => m_Data;
        public string fileName { get; }
        public string contentType { get; }
    }

    public abstract class DownloadHandler : IDisposable
    {
        internal byte[] m_Data = new byte[0];
        public bool isDone { get; internal set; }
        public string error { get; internal set; }
        public byte[] data => m_Data;
        public virtual string text => Encoding.UTF8.GetString(m_Data);
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public abstract class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data => m_Data;
        public string contentType { get; set; }
        /// <summary>
        /// Always 1 in this stub, even before the request is sent; in Unity, progress rises from 0
        /// to 1 as the body goes out.
        /// </summary>
        public float progress => 1f;
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        internal void Finish() => Complete();
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbDELETE = "DELETE";

        private static readonly HttpClient s_Client = new HttpClient();
        private readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>();
        /// <summary>
        /// Filled on every response, but nothing here reads it back; Unity exposes these through
        /// GetResponseHeader and GetResponseHeaders, which this stub lacks.
        /// </summary>
        private readonly Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private CancellationTokenSource m_Cancel;
        private UnityWebRequestAsyncOperation m_Operation;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(Uri uri) { url = uri?.ToString(); }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(Uri uri, string method) { url = uri?.ToString(); this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public Uri uri { get => url != null ? new Uri(url) : null; set => url = value?.ToString(); }
        public string method { get; set; } = kHttpVerbGET;
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        /// <summary>
        /// Stored and disposed, but never consulted when sending, so it has no effect here; Unity
        /// asks the handler to validate the server certificate on HTTPS requests.
        /// </summary>
        public CertificateHandler certificateHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public bool disposeCertificateHandlerOnDispose { get; set; } = true;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }
        public ulong downloadedBytes { get; private set; }
        public ulong uploadedBytes { get; private set; }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            m_RequestHeaders[name] = value;
        }

        public string GetRequestHeader(string name) => m_RequestHeaders.TryGetValue(name, out string v) ? v : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
            m_Cancel = new CancellationTokenSource();
            if (timeout > 0) m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            // As in Unity, the request finishes on the main thread, in the frame after the answer came in.
            Task.Run(() => SendAsync(m_Cancel.Token)).ContinueWith(_ => EngineLoop.PostToMainThread(() =>
            {
                isDone = true;
                m_Operation.Finish();
            }));
            return m_Operation;
        }

        private async Task SendAsync(CancellationToken token)
        {
            try
            {
                using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), url))
                {
                    string contentType = null;
                    foreach (KeyValuePair<string, string> header in m_RequestHeaders)
                    {
                        if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) { contentType = header.Value; continue; }
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    if (uploadHandler != null && uploadHandler.data != null)
                    {
                        ByteArrayContent content = new ByteArrayContent(uploadHandler.data);
                        string type = contentType ?? uploadHandler.contentType;
                        if (!string.IsNullOrEmpty(type)) content.Headers.TryAddWithoutValidation("Content-Type", type);
                        message.Content = content;
                        // Set to the whole body length before the request goes out, so it never
                        // shows partial progress; in Unity it grows as the data is sent.
                        uploadedBytes = (ulong)uploadHandler.data.Length;
                    }
                    using (HttpResponseMessage response = await s_Client.SendAsync(message, token).ConfigureAwait(false))
                    {
                        byte[] body = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                        responseCode = (long)response.StatusCode;
                        foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers) m_ResponseHeaders[h.Key] = string.Join(", ", h.Value);
                        foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers) m_ResponseHeaders[h.Key] = string.Join(", ", h.Value);
                        // Set only once the whole body has been read, unlike Unity, where it grows
                        // during the download.
                        downloadedBytes = (ulong)body.Length;
                        if (downloadHandler != null)
                        {
                            downloadHandler.m_Data = body;
                            downloadHandler.isDone = true;
                        }
                        if (responseCode >= 400)
                        {
                            result = Result.ProtocolError;
                            error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                        }
                        else
                        {
                            result = Result.Success;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                result = Result.ConnectionError;
                // m_Aborted is never set true in this stub, which also has no Abort method, so
                // every cancellation reads as a timeout; in Unity, Abort ends a request early.
                error = m_Aborted ? "Request aborted" : "Request timeout";
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.InnerException?.Message ?? e.Message;
            }
        }

        private bool m_Aborted;

        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
            if (disposeCertificateHandlerOnDispose) certificateHandler?.Dispose();
            m_Cancel?.Dispose();
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Get(Uri uri) => Get(uri.ToString());
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);

        public static UnityWebRequest Put(string uri, byte[] bodyData)
            => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        public static UnityWebRequest Put(string uri, string bodyData)
            => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? string.Empty));

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            UnityWebRequest request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? string.Empty)));
            request.uploadHandler.contentType = contentType;
            return request;
        }

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
            => Post(uri, multipartFormSections, GenerateBoundary());

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections, byte[] boundary)
        {
            UnityWebRequest request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            byte[] body = SerializeFormSections(multipartFormSections, boundary);
            request.uploadHandler = new UploadHandlerRaw(body) { contentType = "multipart/form-data; boundary=" + Encoding.UTF8.GetString(boundary) };
            return request;
        }

        public static byte[] GenerateBoundary()
        {
            byte[] bytes = new byte[40];
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            System.Random random = new System.Random();
            for (int i = 0; i < bytes.Length; i++) bytes[i] = (byte)chars[random.Next(chars.Length)];
            return bytes;
        }

        public static byte[] SerializeFormSections(List<IMultipartFormSection> multipartFormSections, byte[] boundary)
        {
            string b = Encoding.UTF8.GetString(boundary);
            List<byte> data = new List<byte>();
            foreach (IMultipartFormSection section in multipartFormSections)
            {
                StringBuilder head = new StringBuilder();
                head.Append("\r\n--").Append(b).Append("\r\n");
                head.Append("Content-Disposition: form-data");
                if (!string.IsNullOrEmpty(section.sectionName)) head.Append("; name=\"").Append(section.sectionName).Append('"');
                if (!string.IsNullOrEmpty(section.fileName)) head.Append("; filename=\"").Append(section.fileName).Append('"');
                head.Append("\r\n");
                if (!string.IsNullOrEmpty(section.contentType)) head.Append("Content-Type: ").Append(section.contentType).Append("\r\n");
                head.Append("\r\n");
                data.AddRange(Encoding.UTF8.GetBytes(head.ToString()));
                if (section.sectionData != null) data.AddRange(section.sectionData);
            }
            data.AddRange(Encoding.UTF8.GetBytes("\r\n--" + b + "--"));
            return data.ToArray();
        }
    }

    public abstract class CertificateHandler : IDisposable
    {
        public void Dispose() { }
    }
}
