/*
 * Shows a leaderboard with global and friends tabs, filled with data from ServicesManager. OnOpen
 * sets the tabs up only if the local social user is already authenticated. Each tab press clears
 * the rows and requests that scope's all-time scores. The score callback stores the result in
 * mCurrentScoreData and asks for the profiles of the scoring user IDs; ShowContents then pairs
 * each profile with its score by user ID and adds one row per match.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using MyClasses;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class DialogSocial : BaseGameDialog
{
	public delegate void OnInviteBtnClicked(GameObject sender);

	[Header("Dialog components")]
	public TapButtonController mGlobalTap;

	public TapButtonController mFriendTap;

	public Transform mLeaderBoardContentTf;

	public GameObject LeaderboardTemplate;

	public OnInviteBtnClicked onInviteBtnClicked;

	private ServicesManager servicesManager;

	private LeaderboardScoreData mCurrentScoreData;

	public override void OnOpen(string data)
	{
		base.OnOpen(data);
		servicesManager = ServicesManager.Instance;
		if (Social.localUser.authenticated)
		{
			OpenAndInit();
		}
	}

	private void OpenAndInit()
	{
		// Each tab is given the method that runs when it is pressed.
		mGlobalTap.Init(true, ShowGlobalLeaderboard);
		mFriendTap.Init(false, ShowFriendLeaderboard);
		LoadLeaderBoard(true);
	}

	private void ShowGlobalLeaderboard()
    {
		LoadLeaderBoard(true);
		// Showing one scope deactivates the other tab, so only one tab looks active at a time.
		mFriendTap.DeActiveTap();
	}

	private void ShowFriendLeaderboard()
	{
		LoadLeaderBoard(false);
		mGlobalTap.DeActiveTap();
	}

	public void LoadLeaderBoard(bool isGlobal)
	{
		ClearLeaderboardContents();
		servicesManager.LoadLeaderBoardData(isGlobal, LeaderboardTimeSpan.AllTime, LoadScoresCallback);
	}

	private void ClearLeaderboardContents()
	{
		// Destroy takes effect at the end of the frame, so looping over the children while
		// destroying them does not skip any.
		foreach (Transform item in mLeaderBoardContentTf)
		{
			Object.Destroy(item.gameObject);
		}
	}

	private void LoadScoresCallback(LeaderboardScoreData scoreDatas)
	{
		PhoenixDebug.Log("Dialog Social / LoadScoresCallback-> length:" + (scoreDatas != null ? scoreDatas.Scores.Length : 0));
		mCurrentScoreData = scoreDatas;
		// With null or empty data nothing is requested, and the list stays cleared.
		if (mCurrentScoreData != null && mCurrentScoreData.Scores.Length > 0)
		{
			string[] userIds = new string[mCurrentScoreData.Scores.Length];
			for (int i = 0; i < mCurrentScoreData.Scores.Length; i++)
			{
				userIds[i] = mCurrentScoreData.Scores[i].userID;
			}
			servicesManager.LoadUsersFromIDs(userIds, ShowContents);
		}
	}

	private void ShowContents(IUserProfile[] profiles)
	{
		if (profiles.Length <= 0)
		{
			PhoenixDebug.Log("NO PROFILE FOUND!!!");
			return;
		}
		foreach (IUserProfile profile in profiles)
		{
			IScore score = FindUserScore(profile.id);
			if (score != null)
			{
				GameObject row = Object.Instantiate(LeaderboardTemplate);
				// SetParent keeps the world transform, so the scale is reset to one to undo any
				// change the canvas scaling made.
				row.transform.SetParent(mLeaderBoardContentTf);
				row.transform.localScale = Vector3.one;
				row.SetActive(true);
				LeaderboardUserController userController = row.GetComponent<LeaderboardUserController>();
				if (userController)
				{
					// The row is highlighted when it belongs to the signed-in player.
					userController.Init(score.rank, profile.userName, score.value, (PlayGamesPlatform.Instance.localUser.id == profile.id) ? true : false);
				}
			}
		}
	}

	/// <summary>
	/// Searches the stored scores one by one and returns the first with a matching user ID, or null
	/// if none match, in which case that profile gets no row.
	/// </summary>
	private IScore FindUserScore(string Id)
	{
		IScore[] scores = mCurrentScoreData.Scores;
		foreach (IScore score in scores)
		{
			if (score.userID == Id)
			{
				return score;
			}
		}
		return null;
	}

	public void OnInviteClicked()
	{
		if (onInviteBtnClicked != null)
		{
			onInviteBtnClicked(base.gameObject);
		}
	}
}
