// A replacement for the events web service, which can't be had here: every route that
// SelrorioApiHelper asks for, answered on 127.0.0.1 from one sample data file. Requests must carry
// the app's signature; image addresses are answered with a blank PNG.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace SollaRo.EventsService
{
    public class EventsServer : IDisposable
    {
        static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR4nGNgYGBgAAAABQABpfZFQAAAAABJRU5ErkJggg==");

        readonly HttpListener listener = new HttpListener();
        readonly string root;

        /// <summary>The sample data; what it holds is what the service answers.</summary>
        public JsonObject Data { get; }

        /// <summary>The service base that AppSettings.API_BASE_URL is pointed at.</summary>
        public string BaseUrl => root + "/api";

        /// <summary>How long each answer takes, as over a slow network.</summary>
        public TimeSpan Latency { get; set; }

        /// <summary>Each request's path, in the order they came.</summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public EventsServer(string dataPath = null, int port = 0)
        {
            Data = JsonNode.Parse(File.ReadAllText(dataPath ?? Path.Combine(AppContext.BaseDirectory, "sample-data.json"))).AsObject();
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            root = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(root + "/");
            listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Respond(context));
            }
        }

        async Task Respond(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                Requests.Enqueue(request.RawUrl);
                await Task.Delay(Latency);
                var parts = request.RawUrl.Split('?')[0].Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
                byte[] body;
                if (parts[0] == "images")
                {
                    response.ContentType = "image/png";
                    body = BlankPng;
                }
                else if (parts[0] != "api" || !IsSigned(request))
                {
                    response.StatusCode = parts[0] == "api" ? 401 : 404;
                    body = new byte[0];
                }
                else
                {
                    var answer = Answer(parts.Skip(1).ToArray());
                    response.ContentType = "application/json";
                    body = Encoding.UTF8.GetBytes((answer?.ToJsonString() ?? "null").Replace("{server}", root));
                }
                response.OutputStream.Write(body, 0, body.Length);
            }
            catch (FileNotFoundException)
            {
                response.StatusCode = 404;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Events service: " + ex.Message);
                response.StatusCode = 500;
            }
            response.Close();
        }

        /// <summary>
        /// The Authorization header is "tuka APPId:signature:nonce:timestamp", the signature an
        /// HMAC-SHA256 under the app's secret over the app id, method, address, timestamp and nonce.
        /// </summary>
        bool IsSigned(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("tuka "))
                return false;
            var fields = header.Substring(5).Split(':');
            var app = fields.Length == 4 ? Data["Apps"]?[fields[0]] : null;
            if (app == null)
                return false;
            var uri = WebUtility.UrlEncode(("http://" + request.Headers["Host"] + request.RawUrl).ToLower());
            var raw = fields[0] + request.HttpMethod + uri + fields[3] + fields[2];
            using var hmac = new HMACSHA256(Convert.FromBase64String((string)app["Secret"]));
            return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(raw))) == fields[1];
        }

        JsonNode Answer(string[] path)
        {
            string At(int i) => i < path.Length ? path[i] : null;
            switch (At(0))
            {
                case "AppSettings":
                    var app = Data["Apps"][At(2)];
                    return app == null ? null : new JsonObject { ["AppId"] = At(2), [At(1)] = app[At(1)]?.DeepClone() };
                case "simpleevents":
                    return Simple(AppEvents(At(1)));
                case "Events" when At(1) == "SearchEvents":
                    var query = (At(3) ?? "").ToLowerInvariant();
                    return Simple(AppEvents(At(2)).Where(e => new[] { "LongName", "ShortName", "Location" }
                        .Any(f => ((string)e[f] ?? "").ToLowerInvariant().Contains(query))));
                case "Events" when At(1) == "FullContent":
                    var content = new JsonObject { ["Event"] = Changed("Events", "Id", At(2), At(3)).FirstOrDefault() };
                    foreach (var list in new[] { "Sections", "Sessions", "Speakers", "Attendees", "ContentListItems", "Exhibitors",
                                                 "ItemAttachments", "SessionSpeakerLinks", "Maps", "MapAreas", "BannerAds" })
                        content[list] = new JsonArray(Changed(list, "EventID", At(2), At(3)).ToArray());
                    return content;
                case "Events":
                    return Changed("Events", "Id", At(1), At(2)).FirstOrDefault();
                case "Sections":
                case "SplashScreens":
                    return new JsonArray(Changed(At(0), "EventID", At(1), At(2)).ToArray());
                case "Attendees":
                case "Sessions":
                    return new JsonArray(Changed(At(0), "SectionID", At(1), At(2)).ToArray());
                case "SimpleSpeakers":
                case "SimpleExhibitors":
                case "SimpleContentListItems":
                    return Simple(Changed(At(0).Substring("Simple".Length), "SectionID", At(1), At(2)));
                case "Maps" when At(1) == "MapAreas":
                    return new JsonArray(Changed("MapAreas", "MapID", At(2), At(3)).ToArray());
                case "Maps":
                    return new JsonArray(Changed("Maps", "SectionID", At(1), At(2)).ToArray());
                case "ContentListItems":
                    return Rows("ContentListItems", "Id", At(1)).FirstOrDefault();
                case "Speakers":
                    var speaker = Rows("Speakers", "Id", At(1)).FirstOrDefault()?.AsObject();
                    if (speaker != null)
                    {
                        speaker["Attachments"] = Attachments(At(1));
                        speaker["Sessions"] = Linked("SessionID", "SpeakerID", At(1), "Sessions");
                    }
                    return speaker;
                case "SessionDescription":
                case "Exhibitors":
                    var item = Rows(At(0) == "Exhibitors" ? "Exhibitors" : "Sessions", "Id", At(1)).FirstOrDefault();
                    if (item == null)
                        return null;
                    var description = new JsonObject { ["Id"] = At(1), ["Description"] = item["Description"]?.DeepClone(), ["Attachments"] = Attachments(At(1)) };
                    if (At(0) == "SessionDescription")
                        description["Speakers"] = Linked("SpeakerID", "SessionID", At(1), "Speakers");
                    return description;
                default:
                    throw new FileNotFoundException("No route " + string.Join("/", path));
            }
        }

        /// <summary>Copies of a list's rows whose field holds the id, case aside.</summary>
        JsonNode[] Rows(string list, string field, string id) => Data[list].AsArray()
            .Where(r => string.Equals((string)r[field], id, StringComparison.OrdinalIgnoreCase))
            .Select(r => r.DeepClone()).ToArray();

        /// <summary>The rows of the id changed after lastUpdate: stamps compare as text, and "0" gives all.</summary>
        JsonNode[] Changed(string list, string field, string id, string lastUpdate) => Rows(list, field, id)
            .Where(r => string.CompareOrdinal((string)r["LastUpdate"], lastUpdate ?? "0") > 0).ToArray();

        /// <summary>The app's events, and those that have moved from it to another app.</summary>
        JsonNode[] AppEvents(string appId) => Rows("Events", "AppID", appId).Concat(Rows("Events", "PreviousAppID", appId)).ToArray();

        /// <summary>The lists without their descriptions and item templates.</summary>
        static JsonArray Simple(System.Collections.Generic.IEnumerable<JsonNode> rows) => new JsonArray(rows.Select(r =>
        {
            foreach (var key in r.AsObject().Select(p => p.Key).Where(k => k == "Description" || k.EndsWith("HTML")).ToList())
                r.AsObject().Remove(key);
            return r;
        }).ToArray());

        JsonArray Attachments(string linkId) => new JsonArray(Rows("ItemAttachments", "LinkID", linkId));

        /// <summary>The rows of another list that the session/speaker links join to the id.</summary>
        JsonArray Linked(string idField, string byField, string id, string list) => new JsonArray(
            Rows("SessionSpeakerLinks", byField, id).SelectMany(l => Rows(list, "Id", (string)l[idField])).ToArray());

        public void Dispose() => listener.Close();
    }
}
