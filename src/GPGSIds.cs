/// <summary>
/// Google Play Games resource ids, as the Play Games setup generates them. The leaderboard id is
/// the same one the config names as android_LeaderboardID.
/// </summary>
public static class GPGSIds
{
    public const string leaderboard_high_scores = "YOUR_LEADERBOARD_ID";
}
