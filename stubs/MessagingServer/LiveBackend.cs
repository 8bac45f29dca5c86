// Stand-in for the live backend's HTTP endpoints that the client calls even when it plays on the mock backend (its
// AlwaysLiveHttpRequest, src/NetworkSystem.cs; the live backend is a server that is not rebuilt). Served on the
// messaging stand-in's address, where EnvironmentConfig's apiRootCore and apiRootOther point:
// - POST <root>/<version>/access/authenticate: the sign-in; answers a token, with error collection on;
// - POST or PUT <root>/<version>/errors..., <root>/<version>/feedback...: error reports, warnings and player feedback;
//   each is logged (the report's text, or its size) and answered with an empty success, so no replay upload is asked.
// Any other route answers 404. Nothing is kept.
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LansaLix.MessagingServer
{
    public static class LiveBackend
    {
        public static void Answer(HttpListenerContext context)
        {
            string body;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            // The client's root ends in '/' and it adds one: "//v1/access/authenticate". The version is dropped.
            string path = context.Request.Url.AbsolutePath.Trim('/');
            string route = path.Substring(path.IndexOf('/') + 1);
            string answer = string.Empty;
            if (route == "access/authenticate")
            {
                Program.Log($"Live backend: {(string)JObject.Parse(body)["playerId"]} signed in");
                answer = new JObject { ["token"] = Guid.NewGuid().ToString("N"), ["errorCollectionEnabled"] = true }.ToString(Formatting.None);
            }
            else if (route.StartsWith("errors") || route.StartsWith("feedback"))
            {
                Program.Log($"Live backend: {context.Request.HttpMethod} {route}: {Report(body)}");
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        // A report sent with files is multipart: its JSON is the section named "content", the first one.
        private static string Report(string body)
        {
            int content = body.IndexOf("name=\"content\"", StringComparison.Ordinal);
            if (content >= 0)
            {
                int start = body.IndexOf("\r\n\r\n", content, StringComparison.Ordinal) + 4;
                body = body.Substring(start, body.IndexOf("\r\n--", start, StringComparison.Ordinal) - start);
            }
            JObject report = JObject.Parse(body);
            return (string)(report["text"] ?? report["errorText"]) ?? $"{body.Length} bytes";
        }
    }
}
