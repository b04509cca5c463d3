// Stand-in for the game's backend server (HTTP side): accounts, cloud saves, configs, version check, lobby, leaderboard and the outside URLs the game calls, on 127.0.0.1.
/*
 Routes: the table at the top of stubs/CaldeZa/PhoenixSDK.cs (envelope {status, code, message, data}), the two leaderboard routes
 of stubs/GooglePlayGames/PlayGames.cs (plain JSON), and what the engine's WWW forwards from outside hosts (header X-Original-Host):
   POST /3.0/lists/{list}/members/  newsletter sign-up {email_address, status}: 200 member, or 400 {type, title, status, detail}
   GET  /news/check                 the date of the latest news, plain text (AccountManager compares it with the last one seen)
   GET  /promo/{router}.json        cross-promotion metadata (PTXPromo), and /promo/img/{name}_{W}x{H}.png its blank images
 State lives in memory; uploaded files in <serverDataFolder>/files, served as http://{serverHost}:{port}/files/{name}.
 Served config files come from <serverDataFolder>/<name> when a run put one there, else <resourcesFolder>/Configs/<name>, else a
 built-in default: game_config.json, controller_mapping.json, legal.json, country_regulation.json, news_date.txt.
 The minimum client version is the setting "minClientVersion" (read on each call).
*/
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIn;

namespace GameServerStandIn
{
    public static class GameServer
    {
        class User
        {
            public string Id, ConfigId, ConfigFile;
            public int Role, Age;
            public List<Cell> Cells = new List<Cell>(), OldCells = new List<Cell>();
            public string GameDataId { get { return "gd-" + Id; } }
        }

        class Cell
        {
            public string Id, File, Checksum, Lang, Category, Platform, Created, Updated;
            public bool Cheat;
            public int Hours;
        }

        class Payment { public string Sku, UsedBy; public bool Subscription; }
        class Score { public string Board, PlayerId, Name; public long Value; public DateTime Time; }

        class Reply
        {
            public int Status;
            public byte[] Body;
            public string Type = "application/json";
        }

        const string DateFormat = "dd/MM/yyyy HH:mm:ss";
        const long TokenLifeMs = 24L * 3600 * 1000;
        static readonly object gate = new object();
        static HttpListener listener;
        static string dataFolder, filesFolder, baseUrl;
        static Dictionary<string, User> users;
        static Dictionary<string, KeyValuePair<string, long>> tokens;
        static Dictionary<string, Payment> payments;
        static List<Score> scores;
        static HashSet<string> subscribers;

        public static void Main(string[] args)
        {
            Start(Settings.GetInt("serverPort"), Settings.GetInt("socketPort"));
            Console.WriteLine("[server] listening: http " + baseUrl + ", socket port " + Multiplayer.Port + ", data " + dataFolder);
            Thread.Sleep(Timeout.Infinite);
        }

        /// Starts both sides and returns once they listen. dataFolder null = the setting "serverDataFolder".
        public static void Start(int httpPort, int socketPort, string dataFolder = null)
        {
            Stop();
            lock (gate)
            {
                GameServer.dataFolder = dataFolder ?? Settings.GetPath("serverDataFolder", Path.Combine("data", "server"));
                filesFolder = Path.Combine(GameServer.dataFolder, "files");
                Directory.CreateDirectory(filesFolder);
                baseUrl = "http://" + Host + ":" + httpPort;
                users = new Dictionary<string, User>();
                tokens = new Dictionary<string, KeyValuePair<string, long>>();
                payments = new Dictionary<string, Payment>();
                scores = new List<Score>();
                subscribers = new HashSet<string>();
                Multiplayer.Start(socketPort);
                HttpListener l = new HttpListener();
                l.Prefixes.Add("http://" + IPAddress.Loopback + ":" + httpPort + "/");
                l.Start();
                listener = l;
                new Thread(() => Accept(l)) { IsBackground = true, Name = "server-http" }.Start();
            }
        }

        public static void Stop()
        {
            lock (gate)
            {
                if (listener != null) listener.Close();
                listener = null;
                Multiplayer.Stop();
            }
        }

        /// The address handed to clients (lobby domain, file links): the setting "serverHost", which runs keep at 127.0.0.1.
        internal static string Host { get { return Settings.Get("serverHost") ?? IPAddress.Loopback.ToString(); } }

        static void Accept(HttpListener l)
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            Reply r;
            try
            {
                string body;
                using (StreamReader sr = new StreamReader(req.InputStream, Encoding.UTF8)) body = sr.ReadToEnd();
                lock (gate) r = Route(req, req.HttpMethod, req.Url.AbsolutePath, body);
            }
            catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidCastException || e is ArgumentException || e is IOException)
            {
                r = Fail(400, 400, "bad request: " + e.Message);
            }
            Console.WriteLine("[server] " + req.HttpMethod + " " + req.Url.PathAndQuery + " -> " + r.Status);
            try
            {
                ctx.Response.StatusCode = r.Status;
                ctx.Response.ContentType = r.Type;
                ctx.Response.ContentLength64 = r.Body.Length;
                ctx.Response.OutputStream.Write(r.Body, 0, r.Body.Length);
                ctx.Response.Close();
            }
            catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException) { }
        }

        static Reply Route(HttpListenerRequest req, string m, string path, string body)
        {
            string q(string name) { return req.QueryString[name] ?? string.Empty; }
            JObject b = m == "POST" && path != "/leaderboard/score" && !path.StartsWith("/3.0/") ? (body.Length == 0 ? new JObject() : JObject.Parse(body)) : null;
            Match list = Regex.Match(path, "^/3\\.0/lists/([^/]+)/members/?$");
            if (m == "POST" && list.Success) return Newsletter(req, list.Groups[1].Value, body);
            if (m == "GET" && path.StartsWith("/promo/")) return Promo(req, path.Substring(7));
            if (m == "GET" && path == "/news/check") return Text(200, ConfigText("news_date.txt", "2024-06-01").Trim());
            if (m == "GET" && path.StartsWith("/files/")) return File(path.Substring(7));
            if (m == "POST" && path == "/leaderboard/score") return PostScore(JObject.Parse(body));
            if (m == "GET" && path == "/leaderboard/scores") return Scores(q("leaderboardId"), q("span"));
            if (m == "POST" && path == "/auth/google")
            {
                string code = (string)b["authCode"] ?? string.Empty;
                return code.StartsWith("authcode-") && code.Length > 9 ? SignIn(code.Substring(9)) : Fail(401, 401, "invalid auth code");
            }
            if (m == "POST" && path == "/auth/gamecenter")
            {
                string id = (string)b["playerId"];
                return string.IsNullOrEmpty(id) || string.IsNullOrEmpty((string)b["signature"]) ? Fail(401, 401, "invalid game center identity") : SignIn(id);
            }
            if (m == "GET" && path == "/version")
            {
                int min = Settings.GetInt("minClientVersion", 0), version;
                if (!int.TryParse(q("version"), out version)) return Fail(400, 400, "version missing");
                return Ok(new { supported = version >= min, downloadUrl = baseUrl + "/update/" + Uri.EscapeDataString(q("platform")), version = min });
            }
            if (m == "GET" && path.StartsWith("/config/"))
            {
                switch (path.Substring(8))
                {
                    case "game": return Ok(ConfigJson("game_config.json", "{\"gameTitle\":\"\",\"underAgeAdBlockedRegions\":[]}"));
                    case "controller_mapping": return Ok(ConfigJson("controller_mapping.json", "{\"Android\":{}}"));
                    case "legal": return Ok(ConfigJson("legal.json", "{\"L\":1,\"C\":1}"));
                    case "country_regulation": return Ok(ConfigJson("country_regulation.json", "{\"countries\":[]}"));
                }
            }
            if (m == "POST" && path.StartsWith("/lobby/"))
            {
                string kind = path.Substring(7);
                if (kind != "create" && kind != "quickjoin" && kind != "find") return NotFound();
                string token, error = Multiplayer.Lobby(kind, (string)b["gameCode"], (string)b["roomCode"], out token);
                if (error != null) return Fail(404, 404, error);
                return Ok(new { domain = Host, port = Multiplayer.Port, token, expiredTime = Now + Multiplayer.LobbyTokenMs });
            }

            // Everything below needs a signed-in user.
            bool known = path == "/auth/check" || path.StartsWith("/user/") || path == "/payment/google" || path == "/cells"
                || path == "/gamecells" || path.StartsWith("/gamecells/") || path == "/controller_config";
            if (!known) return NotFound();
            User u = Caller(req);
            if (u == null) return Fail(401, 401, "not signed in or token expired");
            if (m == "GET" && path == "/auth/check") return Ok(true);
            if (m == "GET" && path == "/user/id") return Ok(new { userId = u.Id, role = u.Role, gameDataId = u.GameDataId, controllerConfigId = u.ConfigId });
            if (m == "POST" && path == "/user/age")
            {
                int age = (int?)b["age"] ?? -1;
                if (age < 0 || age > 150) return Fail(400, 400, "invalid age");
                u.Age = age;
                return Ok(age);
            }
            if (m == "POST" && path == "/payment/google")
            {
                string sku = (string)b["sku"], order = (string)b["orderId"];
                if (string.IsNullOrEmpty(sku) || string.IsNullOrEmpty(order) || string.IsNullOrEmpty((string)b["token"])) return Fail(400, 400, "invalid purchase");
                string id = order + ":" + sku;
                if (!payments.ContainsKey(id)) payments[id] = new Payment { Sku = sku, Subscription = (bool?)b["isSubscription"] ?? false };
                return Ok(id);
            }
            if (m == "POST" && path == "/user/role")
            {
                Payment p;
                if (!payments.TryGetValue((string)b["paymentId"] ?? string.Empty, out p)) return Fail(404, 404, "payment not found");
                if (p.UsedBy != null && p.UsedBy != u.Id) return Fail(409, 120, "payment already used");
                p.UsedBy = u.Id;
                u.Role = Math.Max(u.Role, p.Subscription ? 2 : 1);
                return Ok(new { role = u.Role, message = "role updated" });
            }
            if (path == "/gamecells" && m == "GET") return Ok(u.Cells.Select(GameCellDownload));
            if (path == "/gamecells" && m == "POST") return UploadGameCell(u, b);
            if (path.StartsWith("/gamecells/") && m == "DELETE")
            {
                Cell c = u.Cells.FirstOrDefault(x => x.Id == Uri.UnescapeDataString(path.Substring(11)));
                if (c == null) return Fail(404, 404, "cell not found");
                u.Cells.Remove(c);
                DeleteFile(c.File);
                JObject dto = GameCell(c);
                dto["status"] = "DELETED";
                return Ok(dto);
            }
            if (path == "/cells" && m == "GET")
                return Ok(u.OldCells.Select(c => new { _id = c.Id, gameDataId = u.GameDataId, datePlayUpdate = c.Updated, fileUrl = Url(c.File),
                    checkSum = c.Checksum, hoursNumber = c.Hours, platformOS = c.Platform, status = "UPLOADED", flagSaveAmazonS3 = false }));
            if (path == "/cells" && m == "POST")
            {
                Cell c = Upsert(u.OldCells, (string)b["cellId"]);
                if (c == null) return Fail(404, 404, "cell not found");
                byte[] data = Content(b);
                if (data == null) return Fail(400, 400, "no file content");
                c.Hours = (int?)b["hoursNumber"] ?? 0;
                c.Platform = (string)b["platformOS"];
                c.Updated = DateTime.UtcNow.ToString(DateFormat, CultureInfo.InvariantCulture);
                c.Checksum = Md5(data);
                Store(c, "cell", (string)b["fileName"], data);
                return Ok(new { datePlayUpdate = c.Updated, fileUrl = Url(c.File), cellName = Path.GetFileName((string)b["fileName"] ?? c.File), id = c.Id });
            }
            if (path == "/controller_config" && m == "GET")
            {
                string id = q("id");
                if (u.ConfigId == null || (id.Length > 0 && id != u.ConfigId)) return Fail(404, 147, "no controller config");
                return Ok(new { _id = u.ConfigId, gameDataId = u.GameDataId, userId = u.Id, status = "UPLOADED", fileUrl = Url(u.ConfigFile) });
            }
            if (path == "/controller_config" && m == "POST")
            {
                byte[] data = Content(b);
                if (data == null) return Fail(400, 400, "no file content");
                if (u.ConfigId == null) u.ConfigId = NewId();
                string name = "cc_" + u.ConfigId + "_" + SafeName((string)b["fileName"]);
                if (u.ConfigFile != null && u.ConfigFile != name) DeleteFile(u.ConfigFile);
                System.IO.File.WriteAllBytes(Path.Combine(filesFolder, name), data);
                u.ConfigFile = name;
                return Ok(new { _id = u.ConfigId, gameDataId = u.GameDataId, userId = u.Id, fileUrl = Url(name), status = "UPLOADED" });
            }
            return NotFound();
        }

        #region Accounts and cells
        static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); } }
        static string NewId() { return Guid.NewGuid().ToString("N"); }

        static Reply SignIn(string userId)
        {
            if (!users.ContainsKey(userId)) users[userId] = new User { Id = userId };
            string token = NewId();
            long expire = Now + TokenLifeMs;
            tokens[token] = new KeyValuePair<string, long>(userId, expire);
            return Ok(new { accessToken = token, refreshToken = NewId(), expireDate = expire.ToString(CultureInfo.InvariantCulture), time = Now.ToString(CultureInfo.InvariantCulture) });
        }

        static User Caller(HttpListenerRequest req)
        {
            string a = req.Headers["Authorization"];
            KeyValuePair<string, long> t;
            if (a == null || !a.StartsWith("Bearer ") || !tokens.TryGetValue(a.Substring(7).Trim(), out t) || t.Value <= Now) return null;
            return users[t.Key];
        }

        /// Finds the cell by id, or makes a new one when id is empty; null when the id is unknown.
        static Cell Upsert(List<Cell> cells, string id)
        {
            if (!string.IsNullOrEmpty(id)) return cells.FirstOrDefault(c => c.Id == id);
            Cell n = new Cell { Id = NewId(), Created = DateTime.UtcNow.ToString(DateFormat, CultureInfo.InvariantCulture) };
            cells.Add(n);
            return n;
        }

        static Reply UploadGameCell(User u, JObject b)
        {
            byte[] data = Content(b);
            string id = (string)b["gameCellId"];
            // The game retries on NOT_UPLOADED; nothing stored.
            if (data == null) return Ok(new { gameCellId = id, status = "NOT_UPLOADED" });
            Cell c = Upsert(u.Cells, id);
            if (c == null) return Fail(404, 404, "cell not found");
            long when = (long?)b["dateUpdate"] ?? 0;
            DateTime t = when > 0 ? DateTimeOffset.FromUnixTimeMilliseconds(when).UtcDateTime : DateTime.UtcNow;
            c.Updated = t.ToString(DateFormat, CultureInfo.InvariantCulture);
            c.Checksum = (string)b["checksum"];
            c.Hours = (int?)b["playtime"] ?? 0;
            c.Lang = (string)b["lang"];
            c.Cheat = (bool?)b["cheat"] ?? false;
            c.Category = (string)b["category"];
            c.Platform = (string)b["platformOS"];
            Store(c, "gc", (string)b["fileName"], data);
            return Ok(GameCell(c));
        }

        static JObject GameCell(Cell c)
        {
            return JObject.FromObject(new { checksum = c.Checksum, dateCreate = c.Created, dateUpdate = c.Updated, gameCellId = c.Id, hoursNumber = c.Hours,
                platformOS = c.Platform, status = "UPLOADED", lang = c.Lang, cheat = c.Cheat ? "true" : "false", category = c.Category });
        }

        static object GameCellDownload(Cell c)
        {
            return new { gameCellId = c.Id, dateUpdate = c.Updated, checksum = c.Checksum, url = Url(c.File), lang = c.Lang,
                cheat = c.Cheat ? "true" : "false", category = c.Category };
        }

        static byte[] Content(JObject b)
        {
            string s = (string)b["content"];
            if (string.IsNullOrEmpty(s)) return null;
            try { return Convert.FromBase64String(s); }
            catch (FormatException) { return null; }
        }

        static void Store(Cell c, string prefix, string fileName, byte[] data)
        {
            string name = prefix + "_" + c.Id + "_" + SafeName(fileName);
            if (c.File != null && c.File != name) DeleteFile(c.File);
            System.IO.File.WriteAllBytes(Path.Combine(filesFolder, name), data);
            c.File = name;
        }

        static string SafeName(string name)
        {
            name = Path.GetFileName(name ?? string.Empty);
            foreach (char ch in Path.GetInvalidFileNameChars()) name = name.Replace(ch, '_');
            return name.Length == 0 ? "file" : name;
        }

        static void DeleteFile(string name)
        {
            if (name != null) System.IO.File.Delete(Path.Combine(filesFolder, name));
        }

        static string Url(string name) { return name == null ? null : baseUrl + "/files/" + Uri.EscapeDataString(name); }

        static string Md5(byte[] data) { return Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant(); }

        static Reply File(string escaped)
        {
            string name = Uri.UnescapeDataString(escaped);
            string path = Path.Combine(filesFolder, name);
            if (name.Length == 0 || Path.GetFileName(name) != name || !System.IO.File.Exists(path)) return NotFound();
            return new Reply { Status = 200, Body = System.IO.File.ReadAllBytes(path), Type = "application/octet-stream" };
        }
        #endregion

        #region Served files, leaderboard, outside URLs
        static string ConfigText(string name, string fallback)
        {
            string own = Path.Combine(dataFolder, name);
            if (System.IO.File.Exists(own)) return System.IO.File.ReadAllText(own);
            string res = Settings.GetPath("resourcesFolder");
            string bundled = res == null ? null : Path.Combine(res, "Configs", name);
            return bundled != null && System.IO.File.Exists(bundled) ? System.IO.File.ReadAllText(bundled) : fallback;
        }

        static JToken ConfigJson(string name, string fallback) { return JToken.Parse(ConfigText(name, fallback)); }

        static Reply PostScore(JObject b)
        {
            string board = (string)b["leaderboardId"], player = (string)b["playerId"];
            if (string.IsNullOrEmpty(board) || string.IsNullOrEmpty(player) || b["score"] == null) return Fail(400, 400, "leaderboardId, playerId and score needed");
            scores.Add(new Score { Board = board, PlayerId = player, Name = (string)b["playerName"] ?? player, Value = (long)b["score"], Time = DateTime.UtcNow });
            return Raw(200, new JObject { ["stored"] = true });
        }

        /// Each player's best score in the span, best first. No friend lists exist here, so "Social" lists every player like "Public".
        static Reply Scores(string board, string span)
        {
            DateTime from = span == "Daily" ? DateTime.UtcNow.Date : span == "Weekly" ? DateTime.UtcNow.AddDays(-7) : DateTime.MinValue;
            var best = scores.Where(s => s.Board == board && s.Time >= from).GroupBy(s => s.PlayerId)
                .Select(g => g.OrderByDescending(s => s.Value).First()).OrderByDescending(s => s.Value).ThenBy(s => s.Time).ToList();
            JArray rows = new JArray();
            for (int i = 0; i < best.Count; i++)
                rows.Add(new JObject { ["playerId"] = best[i].PlayerId, ["playerName"] = best[i].Name, ["score"] = best[i].Value, ["rank"] = i + 1 });
            return Raw(200, rows);
        }

        /// The mailing-list API's answers: 401 without a key, 400 "Invalid Resource" for a bad address, 400 "Member Exists" twice.
        static Reply Newsletter(HttpListenerRequest req, string list, string body)
        {
            // Any non-empty Authorization header passes. The real mailing-list API also answers
            // 401 for a key it does not recognise.
            if (string.IsNullOrEmpty(req.Headers["Authorization"])) return MailError(401, "API Key Missing", "Your request did not include an API key.");
            string email = null;
            try { email = (string)JObject.Parse(body)["email_address"]; }
            catch (JsonException) { return MailError(400, "Invalid Resource", "The resource submitted could not be validated."); }
            email = (email ?? string.Empty).Trim();
            if (!Regex.IsMatch(email, "^[^@\\s\"]+@[^@\\s\"]+\\.[A-Za-z]{2,}$"))
                return MailError(400, "Invalid Resource", email + " looks fake or invalid, please enter a real email address.");
            // Any list id is accepted, and sign-ups are tracked per list and lower-cased address.
            // The real API answers 404 for a list that does not exist.
            if (!subscribers.Add(list + "/" + email.ToLowerInvariant())) return MailError(400, "Member Exists", email + " is already a list member.");
            string id = Md5(Encoding.UTF8.GetBytes(email.ToLowerInvariant()));
            // The reply always says "subscribed" and ignores the status in the body. The real API
            // stores and echoes the requested status, such as "pending", and rejects a body that
            // has none.
            return Raw(200, new JObject { ["id"] = id, ["email_address"] = email, ["status"] = "subscribed", ["list_id"] = list });
        }

        static readonly string[] PromoGames = { "moonlit_orchard", "brass_comet", "tidepool_knights" };

        /// Cross-promotion: {router}.json is the promo metadata for that router in the form PTXPromoDataParser reads (router: version ->
        /// setup; setup: SystemEnabled, FirstAd, Ads; each ad: enabled, storelink, iconimage, mainimages) with three made-up games;
        /// img/{name}_{W}x{H}.png is a blank PNG of that size.
        static Reply Promo(HttpListenerRequest req, string file)
        {
            Match img = Regex.Match(file, "^img/[a-z_]+_([0-9]{1,4})x([0-9]{1,4})\\.png$");
            if (img.Success) return new Reply { Status = 200, Body = BlankPng(int.Parse(img.Groups[1].Value), int.Parse(img.Groups[2].Value)), Type = "image/png" };
            if (!file.EndsWith(".json") || file.Contains('/')) return NotFound();
            string at = (req.Headers["X-Original-Host"] is string h ? "https://" + h : baseUrl) + "/promo/img/";
            JObject meta = new JObject
            {
                [file.Substring(0, file.Length - 5)] = new JObject { ["1.0"] = "promo_setup" },
                ["promo_setup"] = new JObject { ["SystemEnabled"] = 1, ["FirstAd"] = PromoGames[0], ["Ads"] = new JArray(PromoGames) },
                ["PressToPlayString"] = new JObject { ["FR"] = "JOUER GRATUITEMENT", ["default"] = "PLAY FOR FREE" },
            };
            foreach (string g in PromoGames)
            {
                JObject Image(string kind, int w, int h2) { return new JObject { ["width"] = w, ["height"] = h2, ["url"] = at + g + kind + "_" + w + "x" + h2 + ".png" }; }
                meta[g] = new JObject { ["enabled"] = 1, ["storelink"] = "https://store.example/apps/" + g.Replace('_', '-'), ["iconimage"] = Image("_icon", 128, 128),
                    ["mainimages"] = new JArray(Image("", 1080, 1920), Image("", 1920, 1080)) };
            }
            return Raw(200, meta);
        }

        /// An all-black 8-bit greyscale PNG.
        static byte[] BlankPng(int w, int h)
        {
            MemoryStream z = new MemoryStream();
            using (var zs = new System.IO.Compression.ZLibStream(z, System.IO.Compression.CompressionLevel.Optimal, true)) zs.Write(new byte[(w + 1) * h]);
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            void Chunk(string type, byte[] data)
            {
                byte[] t = Encoding.ASCII.GetBytes(type), all = t.Concat(data).ToArray();
                uint crc = 0xFFFFFFFF;
                foreach (byte x in all) { crc ^= x; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1; }
                png.Write(BigEndian((uint)data.Length)); png.Write(all); png.Write(BigEndian(~crc));
            }
            Chunk("IHDR", BigEndian((uint)w).Concat(BigEndian((uint)h)).Concat(new byte[] { 8, 0, 0, 0, 0 }).ToArray());
            Chunk("IDAT", z.ToArray());
            Chunk("IEND", new byte[0]);
            return png.ToArray();
        }

        static byte[] BigEndian(uint v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }

        static Reply MailError(int status, string title, string detail)
        {
            return Raw(status, new JObject { ["type"] = "error", ["title"] = title, ["status"] = status, ["detail"] = detail, ["instance"] = NewId() });
        }
        #endregion

        #region Replies
        static Reply Ok(object data)
        {
            return Raw(200, new JObject { ["status"] = 200, ["code"] = 0, ["message"] = "ok", ["data"] = data == null ? JValue.CreateNull() : JToken.FromObject(data) });
        }

        static Reply Fail(int status, int code, string message)
        {
            return Raw(status, new JObject { ["status"] = status, ["code"] = code, ["message"] = message, ["data"] = JValue.CreateNull() });
        }

        static Reply NotFound() { return Fail(404, 404, "not found"); }

        static Reply Raw(int status, JToken json) { return new Reply { Status = status, Body = Encoding.UTF8.GetBytes(json.ToString(Formatting.None)) }; }

        static Reply Text(int status, string text) { return new Reply { Status = status, Body = Encoding.UTF8.GetBytes(text), Type = "text/plain" }; }
        #endregion
    }
}
