/*
 * Shows a Google Play Games leaderboard dialog with a global/friends toggle and today, this-week
 * and all-time tabs. Each selection runs UpdateUI, which restyles the tabs and arms a ten-second
 * loading timeout, and then LoadLeaderBoard, which clears the list and sends two ServicesManager
 * requests: one for the player's own score and one for a page of top scores. Each request then
 * resolves user profiles, and the last callback of each chain sets one of two loaded flags. Update
 * shows the spinner and disables the buttons until both flags are set or the timeout runs out, and
 * it requests the next page when the list is scrolled to the bottom.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Fabric.Internal.ThirdParty.MiniJSON;
using UnityEngine.UI;
public class DialogLeaderBoards : BaseGameDialog {
	/// <summary>
	/// Index 0 is the unselected look and index 1 the selected one, and the two sprite arrays below
	/// follow the same rule, as UpdateUI indexes them.
	/// </summary>
	[SerializeField]
	private Sprite[] mGlobalSprite;
	[SerializeField]
	private Sprite[] mFriendSprite;
	[SerializeField]
	private Sprite[] mDayActiveSprite;

	[SerializeField]
	private GameObject obIconLoading;

	[SerializeField]
	private Button  btnGlobals;
	[SerializeField]
	private GameObject bgFakeGlobal;
	[SerializeField]
	private Button btnFriends;
	[SerializeField]
	private GameObject bgFakeFriend;

	[SerializeField]
	private Button btnToday;
	[SerializeField]
	private Button btnThisWeek;
	[SerializeField]
	private Button btnAllTIme;

	[SerializeField]
	private Button btnDone;
	[SerializeField]
	private GameObject obList;
	[SerializeField]
	private GameObject prefabPlayer;

	[SerializeField]
	private GameObject myInfo;

	private ScrollRect scroolRect;

	private LeaderboardScoreData mCurrentScoreData;
	private LeaderboardScoreData mUserScoreData;

	/// <summary>
	/// The local player's id, which ShowContents compares with each profile to mark the player's
	/// own row.
	/// </summary>
	private string  m_userID        = string.Empty;
	private bool    isGlobal        = true;
	/// <summary>
	/// 0 is daily, 1 weekly and 2 all time; Init sets -1 so that no tab counts as selected.
	/// </summary>
	private int     timeSpanType;
	/// <summary>
	/// Set after a full page has loaded; Update clears it when it requests the next page, so one
	/// bottom-of-list event requests one page.
	/// </summary>
	private bool    isNeedLoadMorePlayer;
	/// <summary>
	/// Each flag is set by the last callback of its request chain, and Update needs both before it
	/// hides the spinner.
	/// </summary>
	private bool    isLeaderBoardLoaded;
	private bool    isPlayerLeaderBoardLoaded;


	/// <summary>
	/// Seconds the spinner stays up before Update re-enables the buttons even though a load is
	/// still pending; UpdateUI rearms timeoutLoading with it, and timeoutLoading starts at 0, so
	/// nothing is blocked before the first load.
	/// </summary>
	private const float TIME_OUT_LOADING = 10;
	private float timeoutLoading = 0;

	void Start () {
		isLeaderBoardLoaded = false;
		isPlayerLeaderBoardLoaded = false;

		isNeedLoadMorePlayer = false;
		isGlobal        = true;
		timeSpanType    = 0;
        scroolRect      = obList.transform.parent.GetComponent<ScrollRect>();

        btnFriends.onClick.AddListener(OnFriendClick);
		btnGlobals.onClick.AddListener(OnGlobalsClick);
        btnThisWeek.onClick.AddListener(OnThisWeekClick);
		btnAllTIme.onClick.AddListener(OnAllTimesClick);
		btnToday.onClick.AddListener(OnTodayClick);
		// Unity UI draws later siblings on top, so the selected tab is made the last sibling and
		// the others are sent to the front of the list.
		btnFriends.transform.SetAsFirstSibling();
		btnGlobals.transform.SetAsLastSibling();
		btnThisWeek.transform.SetAsFirstSibling();
		btnAllTIme.transform.SetAsFirstSibling();
		btnToday.transform.SetAsLastSibling();

		bgFakeFriend.SetActive(false);
		bgFakeGlobal.SetActive (true);
	}

	public override void OnOpen (string data)
	{
		base.OnOpen (data);
		// Without a signed-in user no leaderboard can be loaded, so the dialog closes itself at
		// once.
		if (Social.localUser.authenticated == true) {
			Init ();
		} else {
			OnCloseClicked (string.Empty);
		}
	}

	private void FakeInit(){
		// Adds 40 placeholder rows ranked 1 to 40, all with the same name and a score of 100, with
		// no service call.
		for (int i = 0; i < 40; i++) {
			AddPlayerToLeaderBoard (i+1, "userName", 100.ToString(), false);
		}
	}

    void Update() {
		// A normalized position of 0 is the bottom of the list; the flag is cleared first so the
		// next page is requested once and not on every frame while the list stays at the bottom.
		if (scroolRect.verticalNormalizedPosition <= 0.001f && isNeedLoadMorePlayer) {
			PhoenixDebug.Log ("GalmeNix LateUpdate LoadMoreLeaderBoardData");
			isNeedLoadMorePlayer = false;
	
			// Clearing this makes the spinner logic below treat the list as loading again until
			// ShowContents or LoadScoresCallback sets it.
			isLeaderBoardLoaded = false;
			ServicesManager.Instance.LoadMoreLeaderBoardData(mCurrentScoreData.NextPageToken , LoadScoresCallback);
		}
		if (isLeaderBoardLoaded && isPlayerLeaderBoardLoaded) {
			obIconLoading.SetActive (false);
			btnAllTIme.enabled = true;
			btnDone.enabled = true;
			btnFriends.enabled = true;
			btnGlobals.enabled = true;
			btnThisWeek.enabled = true;
			btnToday.enabled = true;
		} else {
			// Counts down the time armed by UpdateUI: ten seconds after a tab click with no reply,
			// timeoutLoading reaches 0 and the buttons return even though the flags are still
			// false.
			timeoutLoading -= Time.deltaTime;

			if (timeoutLoading <= 0) {
				obIconLoading.SetActive (false);
				btnAllTIme.enabled = true;
				btnDone.enabled = true;
				btnFriends.enabled = true;
				btnGlobals.enabled = true;
				btnThisWeek.enabled = true;
				btnToday.enabled = true;
			} else {
				obIconLoading.SetActive (true);
	 
				btnAllTIme.enabled = false;
				btnDone.enabled = false;
				btnFriends.enabled = false;
				btnGlobals.enabled = false;
				btnThisWeek.enabled = false;
				btnToday.enabled = false;

			}
		}
    }

	private void Init() {
        m_userID = Social.localUser.id;
		// Setting friends with span -1 makes both UpdateUI and LoadLeaderBoard see a change when
		// asked for global and today; if the state already matched, LoadLeaderBoard would return
		// without loading.
		isGlobal = false;
		timeSpanType = -1;
		UpdateUI(true, 0);
		LoadLeaderBoard(true, 0);
	}

    /// <summary>
    /// The toggle keeps the current span, and the span tabs below keep the current global or
    /// friends choice.
    /// </summary>
    void OnGlobalsClick() {
        UpdateUI(true, timeSpanType);
        LoadLeaderBoard(true, timeSpanType);
    }

    void OnFriendClick() {
        UpdateUI(false, timeSpanType);
        LoadLeaderBoard(false, timeSpanType);
    }

	void OnTodayClick(){
		UpdateUI(isGlobal, 0);
		LoadLeaderBoard(isGlobal, 0);
	}

	void OnThisWeekClick(){
		UpdateUI(isGlobal, 1);
		LoadLeaderBoard(isGlobal, 1);
	}
	void OnAllTimesClick(){
		UpdateUI(isGlobal, 2);
		LoadLeaderBoard(isGlobal, 2);
	}

	void UpdateUI(bool a_isGlobal, int a_timeSpanType){

		// Rearms the loading timeout on every selection, even when LoadLeaderBoard then returns
		// early because nothing changed.
		timeoutLoading = TIME_OUT_LOADING;

		if (scroolRect != null) {
			// Scrolls back to the top so that a new list starts at its first rank.
			scroolRect.verticalNormalizedPosition = 1;
            scroolRect.normalizedPosition = Vector2.one;
		}

		// The toggle is restyled only when the scope changes: the selected button goes last so it
		// is drawn on top, it gets the selected sprite, and its backing object is shown.
		if (a_isGlobal != isGlobal) {
			if (a_isGlobal) {
				btnFriends.transform.SetAsFirstSibling ();
				btnGlobals.transform.SetAsLastSibling ();
			} else {
				btnGlobals.transform.SetAsFirstSibling();
				btnFriends.transform.SetAsLastSibling ();
			}

			btnFriends.gameObject.GetComponent<Image>().sprite      = mFriendSprite [a_isGlobal ? 0 : 1];
			bgFakeFriend.SetActive (!a_isGlobal? true : false);
			btnGlobals.gameObject.GetComponent<Image>().sprite      = mGlobalSprite [a_isGlobal ? 1 : 0];
			bgFakeGlobal.SetActive (a_isGlobal ? true : false);
		}

		// The two unselected tabs go behind the others and shrink to 0.9 with a blue label, and
		// the selected one is drawn on top at full scale with a white label. A value outside 0 to
		// 2, such as -1, moves no tab here and gives every tab the unselected sprite.
		if (a_timeSpanType != timeSpanType) {

            Vector3 unselectedScale = new Vector3(0.9f,0.9f, 1);
            Color unselectedColor = new Color(23f/255, 86f/255, 1);


			switch (a_timeSpanType) {
			case 0:
			
					btnThisWeek.transform.SetAsFirstSibling ();
					btnThisWeek.transform.localScale = unselectedScale;
					btnThisWeek.GetComponentInChildren<Text>().transform.localScale = unselectedScale;
					btnThisWeek.GetComponentInChildren<Text>().color = unselectedColor;
					
					
					btnAllTIme.transform.SetAsFirstSibling ();
					btnAllTIme.transform.localScale = unselectedScale;
					btnAllTIme.GetComponentInChildren<Text>().transform.localScale = unselectedScale;
					btnAllTIme.GetComponentInChildren<Text>().color = unselectedColor;
					

					btnToday.transform.SetAsLastSibling ();
					btnToday.GetComponentInChildren<Text>().color = Color.white;
					btnToday.transform.localScale = Vector3.one;
					btnToday.GetComponentInChildren<Text>().transform.localScale = Vector3.one;
				break;
			case 1:
					btnToday.transform.SetAsFirstSibling ();
					btnToday.transform.localScale = unselectedScale;
					btnToday.GetComponentInChildren<Text>().transform.localScale = unselectedScale;
					btnToday.GetComponentInChildren<Text>().color = unselectedColor;

					btnAllTIme.transform.SetAsFirstSibling ();
					btnAllTIme.transform.localScale = unselectedScale;
					btnAllTIme.GetComponentInChildren<Text>().transform.localScale = unselectedScale;
					btnAllTIme.GetComponentInChildren<Text>().color = unselectedColor;
					
					btnThisWeek.transform.SetAsLastSibling ();
					btnThisWeek.GetComponentInChildren<Text>().color =  Color.white;
					btnThisWeek.transform.localScale = Vector3.one;
					btnThisWeek.GetComponentInChildren<Text>().transform.localScale = Vector3.one;
				break;
			
			case 2:
					btnToday.transform.SetAsFirstSibling ();
					btnToday.transform.localScale = unselectedScale;
					btnToday.GetComponentInChildren<Text>().transform.localScale = unselectedScale;
					btnToday.GetComponentInChildren<Text>().color = unselectedColor;

					btnThisWeek.transform.SetAsFirstSibling ();
					btnThisWeek.transform.localScale = unselectedScale;
					btnThisWeek.GetComponentInChildren<Text>().transform.localScale = unselectedScale;
					btnThisWeek.GetComponentInChildren<Text>().color = unselectedColor;
					
					btnAllTIme.transform.SetAsLastSibling ();
					btnAllTIme.GetComponentInChildren<Text>().color = Color.white;
					btnAllTIme.transform.localScale = Vector3.one;
					btnAllTIme.GetComponentInChildren<Text>().transform.localScale = Vector3.one;
				break;
			}

			btnToday.gameObject.GetComponent<Image>().sprite    = mDayActiveSprite[((a_timeSpanType == 0) ? 1 : 0)];
			btnThisWeek.gameObject.GetComponent<Image>().sprite = mDayActiveSprite[((a_timeSpanType == 1) ? 1 : 0)];
			btnAllTIme.gameObject.GetComponent<Image>().sprite  = mDayActiveSprite[((a_timeSpanType == 2) ? 1 : 0)];
		}
	}

    void LoadLeaderBoard(bool a_isGlobal, int a_timeSpan) {
        // A click on the current selection does nothing, so the list is not reloaded.
        if (isGlobal == a_isGlobal && timeSpanType == a_timeSpan) {
            return;
        }

		// Both flags are cleared before the requests go out, so the spinner stays until both
		// replies are handled.
		isLeaderBoardLoaded = false;
		isPlayerLeaderBoardLoaded = false;

        isGlobal = a_isGlobal;
        timeSpanType = a_timeSpan;
		isNeedLoadMorePlayer = false;

        ClearLeaderboardContents();
        // Stays hidden until SetUserInfo fills it from the own-score reply.
        myInfo.SetActive(false);

        // Span 2, or any other value, falls through to the all-time leaderboard.
        LeaderboardTimeSpan leaderboardTimeSpan = LeaderboardTimeSpan.AllTime;
        switch (timeSpanType) {
        	case 0:
				leaderboardTimeSpan = LeaderboardTimeSpan.Daily;
            	break;
        	case 1:
				leaderboardTimeSpan = LeaderboardTimeSpan.Weekly;
            	break;
		}

		// Neither callback waits for the other, and each one sets only its own loaded flag at the
		// end of its chain.
		ServicesManager.Instance.LoadUserLeaderBoardData (isGlobal, leaderboardTimeSpan, OnLoadPlayerScoreDataCallback); 
		ServicesManager.Instance.LoadLeaderBoardData (isGlobal, leaderboardTimeSpan, LoadScoresCallback);
    }

	private void OnLoadPlayerScoreDataCallback(LeaderboardScoreData a_ScoreData)
    {
		PhoenixDebug.Log("OnLoadPlayerScoreDataCallback-> length:" + (a_ScoreData != null ? a_ScoreData.Scores.Length : 0));

		// Kept so that ShowUserContents can read the rank and score once the profile name arrives.
		mUserScoreData = a_ScoreData;
		if (mUserScoreData != null && mUserScoreData.Scores.Length > 0)
        {
	        // Only the player's own id is resolved, to get the display name.
	        string[] userIds = new string[1];
	        userIds[0] = mUserScoreData.PlayerScore.userID;
	        ServicesManager.Instance.LoadUsersFromIDs(userIds, ShowUserContents);
			PhoenixDebug.Log("OnLoadPlayerScoreDataCallback-> dkm:" + mUserScoreData.PlayerScore.userID + "  --- " + mUserScoreData.PlayerScore.value);
		}
		else {
			// With no score for this span, the row shows rank 0 and "-----", and the empty name
			// makes SetUserInfo use the local user's name; the chain ends here, so the flag is set
			// now.
			SetUserInfo (0, string.Empty, "-----");

			isPlayerLeaderBoardLoaded = true;
		}
    }

	private void ShowUserContents(IUserProfile[] profiles) {
        Debug.Log("GalmeNix ShowUserContents");
		// Exactly one profile is expected for the single id that was sent.
		if (profiles.Length > 0 && profiles.Length <= 1 )
        {
            // The loop body runs at most once, and only if the own-score data has at least one
            // entry; the values come from PlayerScore, not from the loop variable.
            foreach (IScore score in mUserScoreData.Scores)
            {
				int rank = mUserScoreData.PlayerScore.rank;
				string name = profiles [0].userName;
                string scoreValue = mUserScoreData.PlayerScore.value.ToString();
				SetUserInfo (rank, name, scoreValue);
				break;
            }
        }
        else
        {
            PhoenixDebug.Log("NO PROFILE FOUND!!!");
			SetUserInfo (0, string.Empty, "-----");
        }

		isPlayerLeaderBoardLoaded = true;
    }

	private void LoadScoresCallback(LeaderboardScoreData a_ScoreData) {
		PhoenixDebug.Log("LoadScoresCallback-> length:" + (a_ScoreData != null ? a_ScoreData.Scores.Length : 0));

		// Stored for FindUserScore, which matches profiles back to scores; each newer page
		// replaces it.
		mCurrentScoreData = a_ScoreData;
		if (mCurrentScoreData != null && mCurrentScoreData.Scores.Length > 0) {
			// Ids are collected in score order so that all profiles for the page are fetched in
			// one call.
			string[] userIds = new string[mCurrentScoreData.Scores.Length];

			for (int i = 0; i < mCurrentScoreData.Scores.Length; i++) {
				userIds [i] = mCurrentScoreData.Scores [i].userID;
			}

			ServicesManager.Instance.LoadUsersFromIDs (userIds, ShowContents);

			// The own-rank request runs in parallel and the player may have no score, so its data may be missing here.
			if (mUserScoreData != null && mUserScoreData.PlayerScore != null)
				PhoenixDebug.Log("LoadScoresCallback-> dkm:" + mUserScoreData.PlayerScore.userID + "  --- " + mUserScoreData.PlayerScore.value);
		}
		else {
			// An empty or missing page has no profiles to resolve, so the list is marked loaded
			// here.
			isLeaderBoardLoaded = true;
		}
    }

    void ShowContents(IUserProfile[] profiles) {
        if (profiles != null && profiles.Length > 0) {
			foreach (IUserProfile userProfile in profiles) {
				// Profiles carry no score, so each one is matched back to the current page by id,
				// and a profile with no match adds no row.
				IScore score = FindUserScore (userProfile.id);
				if (score != null) {
					// Rows are added after those already in the list, so later pages extend it;
					// the player's own row is flagged when its id equals m_userID.
					AddPlayerToLeaderBoard (score.rank, userProfile.userName, score.value.ToString(), m_userID == userProfile.id ? true : false);
				}
			}

			// A page with at least mNumRow profiles counts as full, so paging is enabled after the
			// 1.5-second delay; after a shorter page the flag stays false and no further page is
			// requested.
			if(profiles.Length >= ServicesManager.Instance.mNumRow){
				CallActionDelay (()=>{isNeedLoadMorePlayer = true;}, 1.5f);
			}
        }
        else
        {
            PhoenixDebug.Log("NO PROFILE FOUND!!!");
        }

		isLeaderBoardLoaded = true;
    }

	/// <summary>
	/// Searches the current page in order and returns null when the id is not found.
	/// </summary>
	private IScore FindUserScore(string Id){
		foreach (IScore score in mCurrentScoreData.Scores) {
			if (score.userID == Id) {
				return score;
			}
		}
		return null;
	}


	private void  SetUserInfo(int a_rank, string a_name, string a_score){
		// An empty name is replaced by the local user's name.
		myInfo.GetComponent<PlayerLeaderboards> ().SetInfo (a_rank, a_name == string.Empty? Social.localUser.userName : a_name, a_score, true);
		myInfo.SetActive (true);
	}

    private void AddPlayerToLeaderBoard(int a_rank, string a_name, string a_score, bool ismine = false) {
		// Each row is a new prefab instance under obList, and its scale and local position are
		// reset after parenting.
		GameObject  row  = Instantiate (prefabPlayer, obList.transform);
		row.transform.localScale = Vector3.one;
		row.transform.localPosition = Vector3.zero;
		row.GetComponent<PlayerLeaderboards> ().SetInfo (a_rank, a_name, a_score, ismine);
    }

    void ClearLeaderboardContents() {
        // GetComponentInChildren<Transform> returns obList's own transform, and enumerating a
        // Transform visits its direct children, so every row is destroyed; Destroy takes effect at
        // the end of the frame, so the loop is not disturbed.
        foreach(Transform trans in obList.GetComponentInChildren<Transform>()) {
            Destroy (trans.gameObject); 
        }
    }


	public void OnGoToTopRankClick(){
		// The coroutine is started by name, so renaming GoToTop breaks this call.
		StartCoroutine ("GoToTop");
	}

	private System.Collections.IEnumerator GoToTop(){
		yield return new WaitForSeconds (0.01f);
		// The step doubles each time, so from the bottom the position goes 0.01, 0.03, 0.07, 0.15,
		// 0.31, 0.63, 1.27; seven steps 0.05 seconds apart reach the top, and the final lines
		// clamp the position to exactly 1.
		float movedelta = 0.01f;
		while (scroolRect.verticalNormalizedPosition < 1) {
			scroolRect.verticalNormalizedPosition += movedelta;
			movedelta += movedelta;
			yield return new WaitForSeconds (0.05f);
		}

		scroolRect.verticalNormalizedPosition = 1;
		scroolRect.normalizedPosition = Vector2.one;
	}



}
