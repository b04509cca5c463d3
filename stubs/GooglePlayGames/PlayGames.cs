// Stand-in for the Google Play Games plugin (GooglePlayGames, GooglePlayGames.BasicApi): signs in as the local player named by the settings; leaderboards are kept by the game's server.
// Server routes (answered by the game's server stand-in), base http://{serverHost}:{serverPort}:
//   POST /leaderboard/score   body {"leaderboardId":s,"playerId":s,"playerName":s,"score":n}  -> any 2xx = stored
//   GET  /leaderboard/scores?leaderboardId=ID&span=AllTime|Weekly|Daily&collection=Public|Social
//        -> [{"playerId":s,"playerName":s,"score":n,"rank":n}, ...] best first
// Calls run one at a time, so callbacks come back in the order the game asked; any error calls back with failure.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using GooglePlayGames.BasicApi;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public enum CommonStatusCodes { Success = 0, NetworkError = 7, InternalError = 8 }
    public enum LeaderboardStart { TopScores = 1, PlayerCentered = 2 }
    public enum LeaderboardCollection { Public = 1, Social = 2 }
    public enum LeaderboardTimeSpan { Daily = 1, Weekly = 2, AllTime = 3 }

    public class ScorePageToken
    {
        internal readonly string LeaderboardId;
        internal readonly LeaderboardCollection Collection;
        internal readonly LeaderboardTimeSpan TimeSpan;
        internal readonly int Offset;
        internal ScorePageToken(string id, LeaderboardCollection c, LeaderboardTimeSpan t, int offset) { LeaderboardId = id; Collection = c; TimeSpan = t; Offset = offset; }
    }

    public class LeaderboardScoreData
    {
        /// <summary>False when the load failed (not signed in, offline, server error).</summary>
        public bool Valid { get; internal set; }
        public IScore[] Scores { get; internal set; } = new IScore[0];
        public IScore PlayerScore { get; internal set; }
        public ScorePageToken NextPageToken { get; internal set; }
    }

    public struct PlayGamesClientConfiguration
    {
        public string[] Scopes { get; private set; }
        public bool IsRequestingAuthCode { get; private set; }

        public class Builder
        {
            readonly List<string> scopes = new List<string>();
            bool authCode;
            public Builder AddOauthScope(string scope) { scopes.Add(scope); return this; }
            public Builder RequestServerAuthCode(bool forceRefresh) { authCode = true; return this; }
            public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration { Scopes = scopes.ToArray(), IsRequestingAuthCode = authCode }; }
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesUserProfile : IUserProfile
    {
        public string id { get; internal set; }
        public string userName { get; internal set; }
    }

    public class PlayGamesLocalUser : PlayGamesUserProfile, ILocalUser
    {
        public bool authenticated { get; internal set; }
    }

    public class PlayGamesScore : IScore
    {
        public string leaderboardID { get; internal set; }
        public string userID { get; internal set; }
        public long value { get; internal set; }
        public int rank { get; internal set; }
    }

    public class PlayGamesPlatform : ISocialPlatform
    {
        static PlayGamesPlatform instance;
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        static Task queue = Task.CompletedTask;

        readonly PlayGamesLocalUser user = new PlayGamesLocalUser { id = string.Empty, userName = string.Empty };
        readonly Dictionary<string, string> names = new Dictionary<string, string>();
        PlayGamesClientConfiguration config;
        bool signedOut;

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance { get { return instance ?? (instance = new PlayGamesPlatform()); } }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) { Instance.config = configuration; }

        /// <summary>Makes UnityEngine.Social use this platform.</summary>
        public static PlayGamesPlatform Activate()
        {
            UnityEngine.Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser { get { return user; } }

        static bool Online { get { return Settings.GetBool("online", true); } }

        /// <summary>
        /// Debug lines go to standard error here rather than to Unity's log, where the plugin
        /// writes them.
        /// </summary>
        static void Log(string s) { if (DebugLogEnabled) Console.Error.WriteLine("[sdk] play games: " + s); }

        /// <summary>Signs in as {playerName}/{playerId} in a later frame; fails offline, and silently after a sign-out.</summary>
        public void Authenticate(Action<bool> callback, bool silent)
        {
            SdkFrames.Next(() =>
            {
                bool ok = Online && !(silent && signedOut);
                if (ok)
                {
                    user.id = Settings.Get("playerId", "player");
                    user.userName = Settings.Get("playerName", user.id);
                    user.authenticated = true;
                    signedOut = false;
                    names[user.id] = user.userName;
                }
                Log("sign-in " + (silent ? "(silent) " : "") + (ok ? "as " + user.id : "failed"));
                callback?.Invoke(ok);
            });
        }

        public void SignOut()
        {
            user.authenticated = false;
            signedOut = true;
            Log("signed out");
        }

        /// <summary>The code the game's server trades for the player's account: names the player; null when not signed in.</summary>
        public void GetAnotherServerAuthCode(bool reAuthenticate, Action<string> callback)
        {
            SdkFrames.Next(() => callback?.Invoke(user.authenticated && Online ? "authcode-" + user.id : null));
        }

        /// <summary>
        /// Only records a line here, while the plugin opens the Play Games leaderboard screen.
        /// </summary>
        public void ShowLeaderboardUI() { SdkRecorder.Line("play games leaderboard ui"); }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (!user.authenticated || !Online) { SdkFrames.Next(() => callback?.Invoke(false)); return; }
            JObject body = new JObject { ["leaderboardId"] = board, ["playerId"] = user.id, ["playerName"] = user.userName, ["score"] = score };
            Call(HttpMethod.Post, "/leaderboard/score", body.ToString(Newtonsoft.Json.Formatting.None), text => callback?.Invoke(text != null));
        }

        public void LoadScores(string leaderboardId, LeaderboardStart start, int rowCount, LeaderboardCollection collection, LeaderboardTimeSpan timeSpan, Action<LeaderboardScoreData> callback)
        {
            Load(leaderboardId, collection, timeSpan, start, 0, rowCount, callback);
        }

        public void LoadMoreScores(ScorePageToken token, int rowCount, Action<LeaderboardScoreData> callback)
        {
            if (token == null) { SdkFrames.Next(() => callback?.Invoke(new LeaderboardScoreData())); return; }
            Load(token.LeaderboardId, token.Collection, token.TimeSpan, LeaderboardStart.TopScores, token.Offset, rowCount, callback);
        }

        public void LoadUsers(string[] userIds, Action<IUserProfile[]> callback)
        {
            SdkFrames.Next(() => callback?.Invoke((userIds ?? new string[0])
                .Where(i => i != null && names.ContainsKey(i))
                .Select(i => (IUserProfile)new PlayGamesUserProfile { id = i, userName = names[i] }).ToArray()));
        }

        void Load(string board, LeaderboardCollection collection, LeaderboardTimeSpan span, LeaderboardStart start, int offset, int rowCount, Action<LeaderboardScoreData> callback)
        {
            if (!user.authenticated || !Online) { SdkFrames.Next(() => callback?.Invoke(new LeaderboardScoreData())); return; }
            string query = "/leaderboard/scores?leaderboardId=" + Uri.EscapeDataString(board ?? "") + "&span=" + span + "&collection=" + collection;
            Call(HttpMethod.Get, query, null, text =>
            {
                LeaderboardScoreData data = new LeaderboardScoreData();
                List<PlayGamesScore> rows;
                try
                {
                    rows = JArray.Parse(text ?? "null").Select(r => new PlayGamesScore
                    {
                        leaderboardID = board, userID = (string)r["playerId"], value = (long)r["score"], rank = (int)r["rank"]
                    }).OrderBy(r => r.rank).ToList();
                    foreach (JToken r in JArray.Parse(text)) names[(string)r["playerId"]] = (string)r["playerName"] ?? (string)r["playerId"];
                }
                catch (Exception e) when (e is Newtonsoft.Json.JsonException || e is ArgumentException || e is InvalidCastException || e is FormatException)
                {
                    Log("leaderboard load failed: " + e.Message);
                    callback?.Invoke(data);
                    return;
                }
                data.Valid = true;
                data.PlayerScore = rows.FirstOrDefault(r => r.userID == user.id);
                if (start == LeaderboardStart.PlayerCentered)
                    offset = data.PlayerScore == null ? rows.Count : Math.Max(0, rows.IndexOf((PlayGamesScore)data.PlayerScore) - rowCount / 2);
                data.Scores = rows.Skip(offset).Take(Math.Max(0, rowCount)).ToArray();
                if (offset + rowCount < rows.Count) data.NextPageToken = new ScorePageToken(board, collection, span, offset + rowCount);
                callback?.Invoke(data);
            });
        }

        /// <summary>One HTTP call to the game's server; done(body) on a 2xx answer, done(null) on anything else, on the game's frame.</summary>
        static void Call(HttpMethod method, string path, string json, Action<string> done)
        {
            SdkFrames.Prepare();
            string url = "http://" + Settings.Get("serverHost") + ":" + Settings.Get("serverPort") + path;
            Net.Begin();
            queue = queue.ContinueWith(async _ =>
            {
                string result = null;
                try
                {
                    using (HttpRequestMessage req = new HttpRequestMessage(method, url))
                    {
                        if (json != null) req.Content = new StringContent(json, Encoding.UTF8, "application/json");
                        using (HttpResponseMessage resp = await http.SendAsync(req))
                        {
                            string body = await resp.Content.ReadAsStringAsync();
                            if (resp.IsSuccessStatusCode) result = body;
                            else Log(method + " " + path + " answered " + (int)resp.StatusCode);
                        }
                    }
                }
                catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is InvalidOperationException)
                {
                    Log(method + " " + path + " failed: " + e.Message);
                }
                SdkFrames.Post(() => done(result));
                Net.End();
            }, TaskScheduler.Default).Unwrap();
        }
    }
}
