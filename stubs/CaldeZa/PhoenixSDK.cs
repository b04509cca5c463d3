// Stand-in for the game company's backend SDK (CaldeZa.PhoenixSDK): an HTTP client of the game's server stand-in.
/*
 Server: http://{Settings serverHost}:{Settings serverPort}. Request bodies are JSON. Every request carries
 "X-Game-Info-Id: <id given to Setup>" and, once signed in, "Authorization: Bearer <accessToken>".
 Every reply (except GET /files/{name}) is the envelope ResultMessage<T>: {"status":<http status>,"code":0,"message":"ok","data":<T>}.
 Success = HTTP 2xx and code 0; the success callback gets data. Anything else calls the error callback with
 (code if non-zero else the HTTP status, message); no connection -> (-1, exception text); reply not JSON / not T -> (-2, text).
 Dates in cell DTOs are UTC "dd/MM/yyyy HH:mm:ss" (the game parses exactly that). fileUrl/url are absolute
 "http://{host}:{port}/files/{name}" links the game downloads with WWW, without a token.

 | method | path                          | request JSON                                                   | data in reply                                  |
 |--------|-------------------------------|----------------------------------------------------------------|------------------------------------------------|
 | POST   | /auth/google                  | {authCode}                                                     | TokenResult {accessToken, refreshToken, expireDate (Unix ms), time} |
 | POST   | /auth/gamecenter              | {publicKeyUrl, playerId, bundleId, timestamp, salt, signature, playerName} | TokenResult                       |
 | GET    | /auth/check                   | -                                                              | true (401 when the token is unknown/expired)   |
 | GET    | /user/id                      | -                                                              | {userId, role:int, gameDataId, controllerConfigId} |
 | POST   | /user/age                     | {age}                                                          | int age                                        |
 | POST   | /user/role                    | {paymentId}                                                    | {role:int, message} (code 120: payment already used) |
 | POST   | /payment/google               | {isSubscription, packageName, sku, token, orderId, currencyCode} | string paymentId (holds the store SKU)      |
 | GET    | /version?gameKey=&version=&platform= | - (platform: Android/iOS/PC/UNKNOWN)                    | ForceUpdateResponse {supported, downloadUrl, version} |
 | GET    | /cells                        | -                                                              | CloudCellDataResult[]                          |
 | POST   | /cells                        | {cellId (null = new), hoursNumber, platformOS, fileName, content (base64)} | CloudCellUploadResult {datePlayUpdate, fileUrl, cellName, id} |
 | GET    | /gamecells                    | -                                                              | GameCellDownloadDTO[] {gameCellId, dateUpdate, checksum, url, lang, cheat, category} |
 | POST   | /gamecells                    | {gameCellId (null = new), checksum, playtime, dateUpdate (Unix ms), lang, cheat:bool, category ("<GameCode><indexGame+1>"), platformOS, fileName, content (base64)} | GameCellDTO (status never null; "NOT_UPLOADED" = retry) |
 | DELETE | /gamecells/{id}               | -                                                              | GameCellDTO                                    |
 | GET    | /controller_config?id=        | - (id empty = this user's)                                     | CloudControllerConfigResult (code 147: none)   |
 | POST   | /controller_config            | {id (null = new), fileName, content (base64)}                  | CloudControllerConfigUploadResult              |
 | GET    | /files/{name}                 | -                                                              | the raw file bytes (no envelope)               |
 | GET    | /config/game                  | -                                                              | {gameTitle, underAgeAdBlockedRegions:[country codes]} |
 | GET    | /config/controller_mapping    | -                                                              | the controller_mapping JSON ({"Android":{...}}) |
 | GET    | /config/legal                 | -                                                              | {"L":int, "C":int} (legal / country-list versions) |
 | GET    | /config/country_regulation    | -                                                              | {"countries":[{"id":"de","age":16}, ...]}      |
 | POST   | /lobby/create                 | {gameCode, clientVersion}                                      | LoobyDataResult {domain, port, token, expiredTime} |
 | POST   | /lobby/quickjoin              | {gameCode, clientVersion}                                      | LoobyDataResult                                |
 | POST   | /lobby/find                   | {gameCode, clientVersion, roomCode}                            | LoobyDataResult                                |
*/
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace CaldeZa
{
    public class PhoenixSDK : MonoBehaviour
    {
        public enum PlatformOS { Android, iOS, PC, UNKNOWN }
        public delegate void OnSucceed<T>(T result);
        public const string NOT_UPLOADED = "NOT_UPLOADED";

        const string KEY_TOKEN = "phoenix_access_token", KEY_REFRESH = "phoenix_refresh_token",
            KEY_EXPIRE = "phoenix_token_expire", KEY_GAME_CONFIG = "phoenix_game_config";
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        [NonSerialized] ConcurrentQueue<Action> results;
        [NonSerialized] string gameInfoId;
        [NonSerialized] public Action<string> onLegalReferenceDownloaded;

        public string GameDataID { get; private set; }
        public string ControllerConfigID { get; private set; }
        public int UserRole { get; private set; }

        ConcurrentQueue<Action> Results { get { return results ?? (results = new ConcurrentQueue<Action>()); } }

        // Replies arrive on pool threads; the game's callbacks touch Unity objects, so they run here on the main thread.
        void Update()
        {
            Action done;
            while (Results.TryDequeue(out done)) done();
        }

        public void Setup(string gameInfoId) { this.gameInfoId = gameInfoId; }

        #region Token
        string Token { get { return PlayerPrefs.GetString(KEY_TOKEN, string.Empty); } }

        bool TokenUsable()
        {
            if (Token.Length == 0) return false;
            long expire;
            return !long.TryParse(PlayerPrefs.GetString(KEY_EXPIRE, string.Empty), out expire)
                || expire > DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public bool IsAuthenticated { get { return TokenUsable(); } }

        /// Returns the local answer at once; cb, when given, gets the server's answer.
        public bool isAccessTokenValid(OnSucceed<bool> cb = null)
        {
            bool valid = TokenUsable();
            if (cb != null)
            {
                if (valid) Send<bool>(HttpMethod.Get, "/auth/check", null, ok => cb(ok), (code, msg) => cb(false));
                else Results.Enqueue(() => cb(false));
            }
            return valid;
        }

        public void ClearToken()
        {
            PlayerPrefs.DeleteKey(KEY_TOKEN);
            PlayerPrefs.DeleteKey(KEY_REFRESH);
            PlayerPrefs.DeleteKey(KEY_EXPIRE);
            PlayerPrefs.Save();
            GameDataID = null;
            ControllerConfigID = null;
            UserRole = 0;
        }

        void KeepToken(TokenResult t, Action<TokenResult> success)
        {
            if (t != null && !string.IsNullOrEmpty(t.accessToken))
            {
                PlayerPrefs.SetString(KEY_TOKEN, t.accessToken);
                PlayerPrefs.SetString(KEY_REFRESH, t.refreshToken ?? string.Empty);
                PlayerPrefs.SetString(KEY_EXPIRE, t.expireDate ?? string.Empty);
                PlayerPrefs.Save();
            }
            success?.Invoke(t);
        }
        #endregion

        #region Account and payment
        public void AuthenticateGG(string authCode, Action<TokenResult> success, Action<int, string> error)
        {
            Send<TokenResult>(HttpMethod.Post, "/auth/google", new { authCode }, t => KeepToken(t, success), error);
        }

        public void AuthenticateGameCenter(string publicKeyURL, string playerID, string bundleID, string timestamp, string salt,
            string signature, string playerName, Action<TokenResult> success, Action<int, string> error)
        {
            Send<TokenResult>(HttpMethod.Post, "/auth/gamecenter", new { publicKeyUrl = publicKeyURL, playerId = playerID, bundleId = bundleID,
                timestamp, salt, signature, playerName }, t => KeepToken(t, success), error);
        }

        public void GetUserID_New(Action<string> success, Action<int, string> error)
        {
            Send<JObject>(HttpMethod.Get, "/user/id", null, u =>
            {
                UserRole = (int?)u["role"] ?? 0;
                GameDataID = (string)u["gameDataId"];
                ControllerConfigID = (string)u["controllerConfigId"];
                success?.Invoke((string)u["userId"]);
            }, error);
        }

        public void UpdateUserAge(int age, Action<int> success, Action<int, string> error)
        {
            Send(HttpMethod.Post, "/user/age", new { age }, success, error);
        }

        public void ClampUserRole(string paymentID, Action<string> success, Action<int, string> error)
        {
            Send<JObject>(HttpMethod.Post, "/user/role", new { paymentId = paymentID }, r =>
            {
                UserRole = (int?)r["role"] ?? UserRole;
                success?.Invoke((string)r["message"]);
            }, error);
        }

        public void CheckPaymentGG(bool isSubscription, string packageName, string sku, string token, string orderId, string currencyCode,
            Action<string> success, Action<int, string> error)
        {
            Send(HttpMethod.Post, "/payment/google", new { isSubscription, packageName, sku, token, orderId, currencyCode }, success, error);
        }

        public void onCheckNewVersionAvaiable(string gameKey, int version, PlatformOS os, Action<ForceUpdateResponse> success, Action<int, string> error)
        {
            Send(HttpMethod.Get, "/version?gameKey=" + Uri.EscapeDataString(gameKey ?? string.Empty) + "&version=" + version + "&platform=" + os,
                null, success, error);
        }
        #endregion

        #region Cloud saves and controller config
        public void GetGameCellList(Action<IList<CloudCellDataResult>> success, Action<int, string> error)
        {
            Send<List<CloudCellDataResult>>(HttpMethod.Get, "/cells", null, l => success?.Invoke(l), error);
        }

        public void GetGameCellList_New(Action<IList<GameCellDownloadDTO>> success, Action<int, string> error)
        {
            Send<List<GameCellDownloadDTO>>(HttpMethod.Get, "/gamecells", null, l => success?.Invoke(l), error);
        }

        public void UploadSave(string filePath, string cellId, int hoursNumber, PlatformOS platform,
            Action<CloudCellUploadResult> success, Action<int, string> error = null)
        {
            string content = ReadFile(filePath, error);
            if (content != null)
                Send(HttpMethod.Post, "/cells", new { cellId, hoursNumber, platformOS = platform.ToString(), fileName = Path.GetFileName(filePath), content },
                    success, error);
        }

        public void UploadSave_New(string filePath, string cellId, string checksum, int playtime, long dateUpdate, string language, bool cheat,
            PlatformOS platform, Action<GameCellDTO> success, Action<int, string> error)
        {
            string content = ReadFile(filePath, error);
            if (content != null)
                Send(HttpMethod.Post, "/gamecells", new { gameCellId = cellId, checksum, playtime, dateUpdate, lang = language, cheat,
                    category = GameConfigs.GameCode + (GameConfigs.indexGame + 1), platformOS = platform.ToString(),
                    fileName = Path.GetFileName(filePath), content }, success, error);
        }

        public void DeleteSave_New(string cellID, Action<GameCellDTO> success, Action<int, string> error)
        {
            Send(HttpMethod.Delete, "/gamecells/" + Uri.EscapeDataString(cellID), null, success, error);
        }

        public void GetControllerCongifInfo(string id, Action<CloudControllerConfigResult> success, Action<int, string> error)
        {
            Send<CloudControllerConfigResult>(HttpMethod.Get, "/controller_config?id=" + Uri.EscapeDataString(id ?? string.Empty), null, r =>
            {
                if (r != null) ControllerConfigID = r._id;
                success?.Invoke(r);
            }, error);
        }

        public void UploadControllerConfig(string filePath, string id, Action<CloudControllerConfigUploadResult> success, Action<int, string> error)
        {
            string content = ReadFile(filePath, error);
            if (content != null)
                Send<CloudControllerConfigUploadResult>(HttpMethod.Post, "/controller_config", new { id, fileName = Path.GetFileName(filePath), content }, r =>
                {
                    if (r != null) ControllerConfigID = r._id;
                    success?.Invoke(r);
                }, error);
        }

        string ReadFile(string path, Action<int, string> error)
        {
            if (File.Exists(path)) return Convert.ToBase64String(File.ReadAllBytes(path));
            Results.Enqueue(() => error?.Invoke(-3, "file not found: " + path));
            return null;
        }
        #endregion

        #region Remote config
        public void DownloadGameConfigFromServer()
        {
            Send<JToken>(HttpMethod.Get, "/config/game", null, c =>
            {
                PlayerPrefs.SetString(KEY_GAME_CONFIG, c.ToString(Formatting.None));
                PlayerPrefs.Save();
            }, LogError("game config"));
        }

        public void DownloadControllerMappingFromServer()
        {
            Send<JToken>(HttpMethod.Get, "/config/controller_mapping", null, c => WriteSetting("updated_controller_mapping.txt", c), LogError("controller mapping"));
        }

        /// Raises the legal / country-list "updated" flags when the server's versions are newer than the ones in use.
        public void DownloadLegalReferenceFromServer()
        {
            Send<JObject>(HttpMethod.Get, "/config/legal", null, c =>
            {
                int legal = (int)c["L"], country = (int)c["C"];
                if (legal > GameConfigs.LegalReferenceVersion) GameConfigs.LegalReferenceUpdated = true;
                if (country > GameConfigs.CountryReferenceVersion) GameConfigs.CountryRefenrenceUpdated = true;
                GameConfigs.LegalReferenceVersion = legal;
                GameConfigs.CountryReferenceVersion = country;
                string text = WriteSetting("legal.txt", c);
                onLegalReferenceDownloaded?.Invoke(text);
            }, LogError("legal reference"));
        }

        public void DownloadCountryRegulationIndexFromServer()
        {
            Send<JToken>(HttpMethod.Get, "/config/country_regulation", null, c =>
            {
                WriteSetting("country_regulation.txt", c);
                GameConfigs.CountryRefenrenceUpdated = false;
            }, LogError("country regulation"));
        }

        // The game reads these files from GameConfigs.SETTING_PATH before its bundled Resources copies.
        static string WriteSetting(string name, JToken data)
        {
            string text = data.Type == JTokenType.String ? (string)data : data.ToString(Formatting.None);
            Directory.CreateDirectory(GameConfigs.SETTING_PATH);
            File.WriteAllText(Path.Combine(GameConfigs.SETTING_PATH, name), text);
            PlayerPrefs.Save();
            return text;
        }

        static Action<int, string> LogError(string what)
        {
            return (code, msg) => Debug.Log("[PhoenixSDK] download " + what + " failed: " + code + " " + msg);
        }

        JObject GameConfig
        {
            get
            {
                string text = PlayerPrefs.GetString(KEY_GAME_CONFIG, string.Empty);
                return text.Length == 0 ? new JObject() : JObject.Parse(text);
            }
        }

        public string GetGameTitle()
        {
            string title = (string)GameConfig["gameTitle"];
            if (string.IsNullOrEmpty(title)) title = (string)JObject.Parse(ConfigString.value)["gameName"];
            return string.IsNullOrEmpty(title) ? Application.productName : title;
        }

        public List<string> GetUnderAgeAdBlockedRegions()
        {
            JArray regions = GameConfig["underAgeAdBlockedRegions"] as JArray;
            return regions == null ? new List<string>() : regions.ToObject<List<string>>();
        }
        #endregion

        #region Multiplayer lobby and links
        public void CreateMachineRequest(string gameCode, string clientVersion, Action<LoobyDataResult> success, Action<int, string> error)
        {
            Send(HttpMethod.Post, "/lobby/create", new { gameCode, clientVersion }, success, error);
        }

        public void QuickJoinMachineRequest(string gameCode, string clientVersion, Action<LoobyDataResult> success, Action<int, string> error)
        {
            Send(HttpMethod.Post, "/lobby/quickjoin", new { gameCode, clientVersion }, success, error);
        }

        public void FindMachineRequest(string gameCode, string clientVersion, string roomCode, Action<LoobyDataResult> success, Action<int, string> error)
        {
            Send(HttpMethod.Post, "/lobby/find", new { gameCode, clientVersion, roomCode }, success, error);
        }

        // Both forms DeeplinkingManager parses: OnDeepLinkCallBack ("dorbetor://<app id>" + one separator + "goto=...")
        // and OnUniversalLinkCallBack ("...goto=multiplayer&room=<code>").
        public string GenerateLinkInviteFriend() { return "dorbetor://" + Application.identifier + "?goto=invite"; }

        public string GenerateLinkInviteToJoinRoom(string roomCode)
        {
            return "dorbetor://" + Application.identifier + "?goto=multiplayer&room=" + Uri.EscapeDataString(roomCode ?? string.Empty);
        }
        #endregion

        #region HTTP
        void Send<T>(HttpMethod method, string path, object body, Action<T> success, Action<int, string> error)
        {
            // With the setting "online" false every call fails as the HTTP layer of a device without network does.
            if (!StandIn.Settings.GetBool("online", true)) { Results.Enqueue(() => error?.Invoke(-1, "Cannot resolve destination host")); return; }
            HttpRequestMessage req = new HttpRequestMessage(method,
                "http://" + StandIn.Settings.Get("serverHost") + ":" + StandIn.Settings.Get("serverPort") + path);
            string token = Token;
            if (token.Length > 0) req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            if (gameInfoId != null) req.Headers.Add("X-Game-Info-Id", gameInfoId);
            if (body != null) req.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            ConcurrentQueue<Action> queue = Results;
            StandIn.Net.Begin();
            Task.Run(async () =>
            {
                Action done;
                try
                {
                    using (HttpResponseMessage resp = await http.SendAsync(req))
                        done = Reply(resp, await resp.Content.ReadAsStringAsync(), success, error);
                }
                catch (Exception e) { done = () => error?.Invoke(-1, e.Message); }
                finally { req.Dispose(); }
                queue.Enqueue(done);
                StandIn.Net.End();
            });
        }

        static Action Reply<T>(HttpResponseMessage resp, string text, Action<T> success, Action<int, string> error)
        {
            JObject env;
            try { env = JObject.Parse(text); }
            catch (JsonException)
            {
                int status = (int)resp.StatusCode;
                return resp.IsSuccessStatusCode ? () => error?.Invoke(-2, "reply is not JSON") : () => error?.Invoke(status, resp.ReasonPhrase);
            }
            int code = (int?)env["code"] ?? 0;
            string message = (string)env["message"];
            if (!resp.IsSuccessStatusCode || code != 0)
            {
                int c = code != 0 ? code : (int)resp.StatusCode;
                string m = message ?? resp.ReasonPhrase;
                return () => error?.Invoke(c, m);
            }
            T data;
            try
            {
                JToken d = env["data"];
                data = d == null || d.Type == JTokenType.Null ? default(T) : d.ToObject<T>();
            }
            catch (Exception e) when (e is JsonException || e is ArgumentException || e is InvalidCastException)
            {
                return () => error?.Invoke(-2, "reply data is not " + typeof(T).Name + ": " + e.Message);
            }
            return () => success?.Invoke(data);
        }
        #endregion
    }
}
