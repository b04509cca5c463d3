// Stand-in for the Unity engine (UnityEngine.Social): a facade over the active UnityEngine.SocialPlatforms.ISocialPlatform.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        /// <summary>Until a platform is activated: a local one whose user is not signed in.</summary>
        sealed class LocalPlatform : ISocialPlatform, ILocalUser
        {
            public ILocalUser localUser { get { return this; } }
            public bool authenticated { get { return false; } }
            public string id { get { return ""; } }
            public string userName { get { return ""; } }
            public void ReportScore(long score, string board, Action<bool> callback) { callback?.Invoke(false); }
            public void ShowLeaderboardUI() { }
            public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback) { callback?.Invoke(new IUserProfile[0]); }
        }

        static ISocialPlatform active;
        public static ISocialPlatform Active { get { return active ?? (active = new LocalPlatform()); } set { active = value; } }
        public static ILocalUser localUser { get { return Active.localUser; } }
        public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
        public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
        public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback) { Active.LoadUsers(userIDs, callback); }
    }
}
