// Stand-in for the remote services the alerts service calls and that can't be reached here: one
// HttpListener on 127.0.0.1, path-routed, answering from a data folder (see README.md).
// Usage: mono RemoteServices.exe --port 5080 --data /path/to/folder
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    /// <summary>One request: what the handlers read and how they answer.</summary>
    public class Http
    {
        public HttpListenerContext Context;
        public string Method, Path, Body;
        public NameValueCollection Query;
        public static string Data;

        public string Header(string name) => Context.Request.Headers[name];
        public string Cookie(string name) => Context.Request.Cookies[name]?.Value;
        public JToken BodyJson()
        {
            var t = JToken.Parse(Body);
            return t.Type == JTokenType.String ? JToken.Parse((string)t) : t;
        }

        public void Send(int status, string contentType, byte[] bytes)
        {
            Context.Response.StatusCode = status;
            Context.Response.ContentType = contentType;
            Context.Response.ContentLength64 = bytes.Length;
            Context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            Context.Response.Close();
        }
        public void Send(int status, string contentType, string text) => Send(status, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(text));
        public void Json(int status, object value) => Send(status, "application/json", value is string s ? s : JsonConvert.SerializeObject(value));
        public void Html(string html) => Send(200, "text/html", html);
        public void Redirect(string url) { Context.Response.StatusCode = 302; Context.Response.RedirectLocation = url; Context.Response.Close(); }

        /// <summary>A file under the data folder, or null when it is missing.</summary>
        public static string ReadData(string relative)
        {
            string file = System.IO.Path.Combine(Data, relative);
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        /// <summary>Every JSON object kept in the *.json files of a data subfolder (a file holds one object or an array).</summary>
        public static JObject[] ReadObjects(string folder)
        {
            string dir = System.IO.Path.Combine(Data, folder);
            if (!Directory.Exists(dir)) return new JObject[0];
            return Directory.GetFiles(dir, "*.json").OrderBy(f => f, StringComparer.Ordinal)
                .SelectMany(f => { var t = JsonConvert.DeserializeObject<JToken>(File.ReadAllText(f), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }); return t is JArray a ? a.OfType<JObject>() : new[] { (JObject)t }; })
                .ToArray();
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 5080;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--data") Http.Data = Path.GetFullPath(args[++i]);
            }
            if (Http.Data == null) { Console.Error.WriteLine("usage: RemoteServices.exe --port N --data FOLDER"); return 2; }

            var listener = new HttpListener();
            // The listener takes plain HTTP on the loopback address only, while the real services
            // it stands in for are reached over HTTPS at their own hosts.
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"RemoteServices listening on http://127.0.0.1:{port}/ data {Http.Data}");
            while (true)
            {
                var context = listener.GetContext();
                Task.Run(() => Handle(context));
            }
        }

        static void Handle(HttpListenerContext context)
        {
            var h = new Http { Context = context, Method = context.Request.HttpMethod, Path = context.Request.Url.AbsolutePath };
            try
            {
                h.Query = HttpUtility.ParseQueryString(context.Request.Url.Query);
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) h.Body = reader.ReadToEnd();
                Console.WriteLine($"{h.Method} {context.Request.Url.PathAndQuery}");
                if (!(ErpXY.Handle(h) || AdE.Handle(h) || Sdi.Handle(h)))
                    h.Json(404, new { status = 404, message = "Not found: " + h.Path });
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try { h.Json(500, new { status = 500, message = ex.Message }); } catch { }
            }
        }
    }
}
