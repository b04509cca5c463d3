// Stand-in for the Unity engine modules UnityEngine.Audio, .SocialPlatforms (interfaces), and the namespaces imported without use (.Video, .Rendering, UnityEditor).
using System;

namespace UnityEngine.Audio
{
    /// <summary>A group of mixer settings. No sound is played here, so a transition only records which snapshot is in force.</summary>
    public class AudioMixerSnapshot : Object
    {
        public static AudioMixerSnapshot active { get; private set; }
        public void TransitionTo(float timeToReach) { active = this; }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
    }

    public interface IScore
    {
        string userID { get; }
        long value { get; }
        int rank { get; }
    }

    /// <summary>What UnityEngine.Social hands on to the active platform.</summary>
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowLeaderboardUI();
        void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback);
    }
}

namespace UnityEngine.Video { internal static class NamespacePlaceholder { } }
namespace UnityEngine.Rendering { internal static class NamespacePlaceholder { } }
namespace UnityEditor { internal static class NamespacePlaceholder { } }
