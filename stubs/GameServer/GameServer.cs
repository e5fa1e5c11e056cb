// Stand-in for the game's online back end (token service, realtime database, file storage, server
// time and rank-score functions): a small HTTP server on 127.0.0.1 with real state kept in a folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
    public class Server : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, string> customTokens = new Dictionary<string, string>();
        readonly Dictionary<string, string> idTokens = new Dictionary<string, string>();
        readonly Dictionary<string, string> refreshTokens = new Dictionary<string, string>();
        readonly object gate = new object();
        readonly string dbFile;
        JsonObject db;
        int[] tierPlaces = new int[0];

        /// <summary>Base address, e.g. http://127.0.0.1:40123/</summary>
        public string BaseUrl { get; }
        /// <summary>How far the server clock runs ahead of real time.</summary>
        public TimeSpan ClockOffset { get; set; }
        /// <summary>Storage files by path ("config_files/android_config").</summary>
        public Dictionary<string, byte[]> Storage { get; } = new Dictionary<string, byte[]>();

        /// <summary>While false every request answers 503 (the server is down).</summary>
        public bool Online { get; set; } = true;

        public DateTime Now { get { return DateTime.UtcNow + ClockOffset; } }

        public Server(string dataFolder)
        {
            Directory.CreateDirectory(dataFolder);
            dbFile = Path.Combine(dataFolder, "database.json");
            db = File.Exists(dbFile) ? (JsonObject)JsonNode.Parse(File.ReadAllText(dbFile)) : new JsonObject();
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "GameServer" }.Start();
        }

        /// <summary>Packs the config tables (one entry per file, named without extension) with the
        /// project's own Compress, as the container the game downloads.</summary>
        public void PublishConfig(string storagePath, string tablesFolder, int version, string message = null)
        {
            var entries = new Dictionary<string, byte[]> { { "Version", BitConverter.GetBytes(version) } };
            if (message != null) entries["Message"] = Encoding.UTF8.GetBytes(message);
            foreach (string file in Directory.GetFiles(tablesFolder))
                entries[Path.GetFileNameWithoutExtension(file)] = File.ReadAllBytes(file);
            // The events table's header names the rank places of its reward tiers ("10001": everyone).
            if (entries.TryGetValue("events", out byte[] events))
                tierPlaces = Encoding.UTF8.GetString(events).Split('\n')[0].Split('\t').Skip(5).Take(8).Select(c => c.Trim() == "10001" ? int.MaxValue : int.Parse(c)).ToArray();
            lock (gate) Storage[storagePath] = Compress.CompressFromMemory(entries);
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            int status = 200;
            byte[] body;
            try
            {
                string path = ctx.Request.Url.AbsolutePath.TrimStart('/');
                string input = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string text;
                if (!Online) { status = 503; text = "{\"error\":\"Service Unavailable\"}"; body = null; }
                else lock (gate) text = Route(ctx.Request.HttpMethod, path, ctx.Request.QueryString, input, out status, out body);
                if (text != null) body = Encoding.UTF8.GetBytes(text);
            }
            catch (Exception e)
            {
                status = 500;
                body = Encoding.UTF8.GetBytes(e.Message);
            }
            try
            {
                ctx.Response.StatusCode = status;
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
            catch (Exception) { } // the server was stopped while answering

        }

        string Route(string method, string path, System.Collections.Specialized.NameValueCollection query, string input, out int status, out byte[] bytes)
        {
            status = 200;
            bytes = null;
            string first = path.Split('/')[0];
            switch (first)
            {
                case "token":
                    string custom = NewToken("ct");
                    customTokens[custom] = query["uid"];
                    return custom;
                case "identitytoolkit":
                    string token = (string)JsonNode.Parse(input)["token"];
                    if (token == null || !customTokens.ContainsKey(token)) { status = 400; return "{\"error\":\"INVALID_CUSTOM_TOKEN\"}"; }
                    return Issue(customTokens[token], "idToken", "refreshToken", "expiresIn");
                case "securetoken":
                    var form = System.Web.HttpUtility.ParseQueryString(input);
                    string refresh = form["refresh_token"];
                    if (refresh == null || !refreshTokens.ContainsKey(refresh)) { status = 400; return "{\"error\":\"INVALID_REFRESH_TOKEN\"}"; }
                    return Issue(refreshTokens[refresh], "id_token", "refresh_token", "expires_in");
                case "time":
                    return Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                case "rankscores":
                    return RankScores(query["lbid"]);
                case "storage":
                    string name = Uri.UnescapeDataString(path.Substring("storage/".Length));
                    if (!Storage.TryGetValue(name, out bytes)) { status = 404; return "{\"error\":\"not found\"}"; }
                    if (query["alt"] == "media") return null;
                    byte[] data = bytes;
                    bytes = null;
                    // Only name, size and md5Hash are returned; the real storage service's
                    // metadata answer carries further fields such as the bucket and content type,
                    // which nothing here supplies.
                    return new JsonObject { ["name"] = name, ["size"] = data.Length.ToString(), ["md5Hash"] = Convert.ToBase64String(MD5.HashData(data)) }.ToJsonString();
                case "db":
                    if (query["auth"] == null || !idTokens.ContainsKey(query["auth"])) { status = 401; return "{\"error\":\"Permission denied\"}"; }
                    return Database(method, path.Substring(3), query, input, out status);
            }
            status = 404;
            return "{\"error\":\"not found\"}";
        }

        string Issue(string uid, string idKey, string refreshKey, string expiresKey)
        {
            string id = NewToken("id"), refresh = NewToken("rt");
            idTokens[id] = uid;
            refreshTokens[refresh] = uid;
            // Every answer claims 3600 seconds of life, yet tokens here never expire: an id token
            // keeps passing the database check in Route for as long as this Server lives, while
            // the real token service's id tokens are refused once that hour is over.
            return new JsonObject { [idKey] = id, [refreshKey] = refresh, [expiresKey] = "3600" }.ToJsonString();
        }

        static string NewToken(string kind)
        {
            return kind + "_" + Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        }

        string Database(string method, string path, System.Collections.Specialized.NameValueCollection query, string input, out int status)
        {
            status = 200;
            if (path.EndsWith(".json")) path = path.Substring(0, path.Length - 5);
            string[] keys = path.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            JsonObject parent = db;
            for (int i = 0; i < keys.Length - 1 && parent != null; i++)
            {
                if (parent[keys[i]] == null && method == "PUT") parent[keys[i]] = new JsonObject();
                parent = parent[keys[i]] as JsonObject;
            }
            JsonNode node = keys.Length == 0 ? db : parent?[keys[^1]];
            switch (method)
            {
                case "GET":
                    if (query["orderBy"] != null && node is JsonObject children)
                    {
                        string by = query["orderBy"].Trim('"');
                        int last = int.Parse(query["limitToLast"] ?? int.MaxValue.ToString());
                        // Children are ranked only by the key's numeric value, with missing or
                        // null values first as double.MinValue; the real database also orders
                        // booleans, strings and objects, whereas here such a value makes the cast
                        // throw and Handle answers 500 with the exception's message.
                        var top = children.OrderBy(c => (double?)c.Value?[by] ?? double.MinValue).ToList();
                        var result = new JsonObject();
                        foreach (var c in top.Skip(Math.Max(0, top.Count - last))) result[c.Key] = c.Value?.DeepClone();
                        return result.ToJsonString();
                    }
                    return node == null ? "null" : node.ToJsonString();
                case "PUT":
                    JsonNode value;
                    try { value = JsonNode.Parse(input); }
                    catch (Exception) { status = 400; return "{\"error\":\"Invalid data; couldn't parse JSON object.\"}"; }
                    // Writing null keeps the key with a null value, so a later GET of the parent
                    // still lists it as null; the real database instead removes the node when null
                    // is written.
                    parent[keys[^1]] = value;
                    Save();
                    return value == null ? "null" : value.ToJsonString();
                case "DELETE":
                    parent?.Remove(keys[^1]);
                    Save();
                    return "null";
            }
            status = 405;
            return "{\"error\":\"method not allowed\"}";
        }

        void Save()
        {
            File.WriteAllText(dbFile, db.ToJsonString());
        }

        /// <summary>Stored JSON of one database path ("Users/uid"), or null.</summary>
        public string Read(string path)
        {
            lock (gate) return Database("GET", path, new System.Collections.Specialized.NameValueCollection(), null, out _);
        }

        /// <summary>Rank-tier thresholds of a leaderboard ("Leaderboards/id"), lowest first (the game
        /// reverses them): for each tier place of the events table, the score of the player at that
        /// place, or of the last player when fewer play. The request's rate1/rate2 are not needed.</summary>
        string RankScores(string leaderboard)
        {
            JsonNode board = db;
            foreach (string key in leaderboard.Split('/')) board = board?[key];
            var scores = (board as JsonObject)?.Select(c => (double?)c.Value?["score"] ?? 0).OrderByDescending(s => s).ToList() ?? new List<double>();
            if (scores.Count == 0) return "";
            return string.Concat(tierPlaces.Reverse().Select(p => scores[Math.Min(p, scores.Count) - 1].ToString(CultureInfo.InvariantCulture) + ","));
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
