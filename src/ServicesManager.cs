/*
 * Scene-wide service hub built on Google Play Games. It sets up the platform, runs the two-stage
 * sign-in (platform sign-in, then a server auth code passed to AccountManager.LoginGooglePlay),
 * and reads and reports leaderboard scores. It also starts PhoenixSDK downloads for controller
 * mapping, legal reference and country regulation data. A "signed in once" flag and the local high
 * score are kept in PlayerPrefs. Sign-in steps share the static GameManager.mLoadingDialog: each
 * step finishes and clears any open dialog before showing its own, so only one is tracked at a
 * time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using CaldeZa;
using MyClasses;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

using System;
using Zenject;
public class ServicesManager : MonoBehaviour{
    
    /// <summary>
    /// Zenject fills these when injection runs. Start falls back to searching the scene when either
    /// is still null.
    /// </summary>
    [Inject] protected GameManager _gameManager;
    [Inject] protected AccountManager _accManager;
    /// <summary>
    /// Not injected. Start and the PhoenixSDK methods below look it up in the scene when it is
    /// null.
    /// </summary>
    protected PhoenixSDK _phoenixSDK;

    /// <summary>
    /// Static access point, set in Awake, so the most recently awakened instance is the one
    /// returned.
    /// </summary>
    private static ServicesManager mInstance = null;
	public  bool isSigningServer = false;
	public  bool hasSignedInBefore = false; //whether or not this is the first time we sign in after starting a new fresh app session
	public  bool SingleSignOn =false;


    /// <summary>
    /// Local best score kept in PlayerPrefs under hiScorePrefs. It reads 0 when nothing is stored,
    /// including right after SignOut deletes the key.
    /// </summary>
    public static int MyHighScore {
        get { return PlayerPrefs.GetInt(hiScorePrefs, 0); }
        set { PlayerPrefs.SetInt(hiScorePrefs, value); }
    }
    public static ServicesManager Instance {
        get { return mInstance; }
    }
    private void Awake(){
        mInstance = this;
    }

    /// <summary>
    /// Platform services are initialised before anything else, so the Play Games instance is active
    /// before any sign-in or leaderboard call.
    /// </summary>
    void Start () {
        InitPlatformServices();
		 
		int hassigned = PlayerPrefs.GetInt("hasSignedInOnce",0);
		// The stored flag is 1 only after a completed SetSignInStatus(true). Any other value,
		// including the default 0, reads as not signed in.
		hasSignedInBefore = (hassigned == 1?true:false);
		SingleSignOn = hasSignedInBefore;

        if (_gameManager == null) {
            _gameManager = FindObjectOfType<GameManager>();
        }
		if(_accManager == null){
			_accManager = FindObjectOfType<AccountManager>();
		}
		if(_phoenixSDK == null){
			_phoenixSDK = FindObjectOfType<PhoenixSDK>();
		}
		// A PhoenixSDK component is expected in the scene by this point, since the result of the
		// search is used directly.
		_phoenixSDK.DownloadControllerMappingFromServer();
	}

    public void CheckForLegalReferenceUpdate() {
        if (_phoenixSDK == null) {
            _phoenixSDK = FindObjectOfType<PhoenixSDK>();
        }
        _phoenixSDK.DownloadLegalReferenceFromServer();
        // Registers OnLegalReferenceUpdateCompleted to run when the legal reference download
        // reports back.
        _phoenixSDK.onLegalReferenceDownloaded = OnLegalReferenceUpdateCompleted;
    }

    /// <summary>
    /// The data argument is ignored. Whether the regulation index is fetched depends only on
    /// GameConfigs.CountryRefenrenceUpdated.
    /// </summary>
    public void OnLegalReferenceUpdateCompleted(string data = "") {
        if (GameConfigs.CountryRefenrenceUpdated) {
            DownloadCountryRegulationIndex(); // If Country Refenerence is updated. Then Download Country Regulation.
        }
    }

    public void DownloadCountryRegulationIndex() {
        if (_phoenixSDK == null) {
            _phoenixSDK = FindObjectOfType<PhoenixSDK>();
        }
        _phoenixSDK.DownloadCountryRegulationIndexFromServer();
    }

    /// <summary>
    /// Same flag check as the legal reference callback, but without downloading the legal reference
    /// first.
    /// </summary>
    public void CheckForCountryRegulationUpdate() {
        if (GameConfigs.CountryRefenrenceUpdated) {
            DownloadCountryRegulationIndex();
        }
    }

    /// <summary>
    /// silence is passed straight to the Play Games Authenticate call. The callback receives its
    /// success flag.
    /// </summary>
    public void SignIn(Action<bool> SignIncallback, bool silence = false)
    {
        PhoenixDebug.Log("ACCOUNT","Sign in...");
        PlayGamesPlatform.Instance.Authenticate(SignIncallback, silence);
    }

	/// <summary>
	/// Waits SIGN_IN_TIMEOUT (8) seconds. If the player is still not authenticated after that, it
	/// closes any loading dialog and shows a sign-in error dialog.
	/// </summary>
	private IEnumerator CheckForAuthenticateResult() {
        PhoenixDebug.LogError("ACCOUNT", "CheckForAuthenticateResult WaitForSeconds begin.");
        yield return new WaitForSeconds(SIGN_IN_TIMEOUT);
        if (!Social.localUser.authenticated) {
			if(GameManager.mLoadingDialog != null){
				GameManager.mLoadingDialog.FinishedLoading(string.Empty);
				GameManager.mLoadingDialog = null;
			}
			PhoenixDebug.LogError("ACCOUNT", "iOS Game Center sign in FAILED.");
            string title = MyLocalizationManager.LoadKey("_DIALOG_TITLE_SIGN_IN_ERROR");
            string content = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_SIGN_IN_REQUIRED_IOS");
            _gameManager.CreateConfirmationDialog(string.Empty, title, content, null);
        }
	}

	/// <summary>
	/// Clears the platform session, the stored signed-in flag and the local high score, then tells
	/// AccountManager to sign out and log out.
	/// </summary>
	public void SignOut()
	{
		PlayGamesPlatform.Instance.SignOut();
        SetSignInStatus(false);        
        PlayerPrefs.DeleteKey(hiScorePrefs);
		AccountManager.Instance.SignOutGenesis();
        AccountManager.Instance.OnLogOut();
		
    }

    /// <summary>
    /// The success flag is only logged. Server sign-in is attempted in either case.
    /// </summary>
    public void SelfSignInCallBack(bool success) {
        PhoenixDebug.Log("ACCOUNT", "Silence Sign In : " + success);
        SignInGenesisServer();
    }

	public bool IsUserSignIn()
    {
        return Social.localUser.authenticated;
    }

	public string GetLeaderboardID() {
        return GPGSIds.leaderboard_high_scores;
    }
    /// <summary>
    /// Fetches one player-centered, public, all-time row. UpdateMyScore then compares it with the
    /// local best.
    /// </summary>
    public void GetMyScore() {
        LoadScores(GetLeaderboardID(), LeaderboardStart.PlayerCentered, 1, LeaderboardCollection.Public, LeaderboardTimeSpan.AllTime, UpdateMyScore);         
        
    }

    /// <summary>
    /// Saves at once, so the flag survives an app kill. Start reads it back into hasSignedInBefore
    /// and SingleSignOn.
    /// </summary>
    public void SetSignInStatus(bool signed)
    {
		hasSignedInBefore = signed;
		PlayerPrefs.SetInt("hasSignedInOnce",(hasSignedInBefore? 1 : 0));
		PlayerPrefs.Save();
    }
    
    /// <summary>
    /// Reports to Google player a score contributed by the player.
    /// </summary>
    /// <param name="score">score</param>
    public void ReportScore(int score, Action<bool> Callback)
    {
        // Stores the score locally before reporting, so MyHighScore changes even if the platform
        // report fails.
        MyHighScore = score;
		Social.ReportScore(score, GetLeaderboardID(), Callback);
    }

    /// <summary>
    /// Displays Google Play leaderboards.
    /// </summary>
    public void ShowLeaderboardUI()
    {
        // Does nothing when the player is not authenticated.
        if (Social.localUser.authenticated) {
            Social.ShowLeaderboardUI();
        }
    }

    /// <summary>
    /// Only a server score above the local best is acted on. Example: local 120, server 150 leads
    /// to ReportScore(150), which sets MyHighScore to 150. A server score of 100 changes nothing.
    /// The long value is cast to int.
    /// </summary>
    private void UpdateMyScore(LeaderboardScoreData scoreDatas) {
        if (scoreDatas == null || scoreDatas.PlayerScore == null)
        {
            return;
        }
        int loadedScore = (int)scoreDatas.PlayerScore.value;

        PhoenixDebug.Log("PHX", "loadedScore = " + loadedScore + ":: MyHighScore = " + MyHighScore);

        if(loadedScore > MyHighScore){
            ReportScore(loadedScore, null);//this also stores score locally.
        }
    }

    public void LoadLeaderBoardData(bool isGlobal, LeaderboardTimeSpan timeSpanType, Action<LeaderboardScoreData> callback) {
        // Top-scores page of mNumRow rows. isGlobal picks the public collection, otherwise the
        // social (friends) collection.
        LoadScores(GetLeaderboardID(), LeaderboardStart.TopScores, mNumRow, isGlobal ? LeaderboardCollection.Public : LeaderboardCollection.Social, timeSpanType, callback);
    }

    public void LoadUserLeaderBoardData(bool isGlobal, LeaderboardTimeSpan timeSpanType, Action<LeaderboardScoreData> callback) {
        // A single row centered on the player, using the same public or social choice.
        LoadScores(GetLeaderboardID(), LeaderboardStart.PlayerCentered, 1, isGlobal ? LeaderboardCollection.Public : LeaderboardCollection.Social, timeSpanType, callback);
    }

    private void LoadScores(string leaderboardId, LeaderboardStart start, int rowCount, LeaderboardCollection collection, LeaderboardTimeSpan timeSpan, Action<LeaderboardScoreData> callback) {
        PlayGamesPlatform.Instance.LoadScores(
            leaderboardId,
            start,
            rowCount,
            collection,
            timeSpan,
            callback);
    }

	public void LoadMoreLeaderBoardData(ScorePageToken token, Action<LeaderboardScoreData> callback) {
        // Continues paging from a token returned by an earlier load, with the same mNumRow page
        // size.
        PlayGamesPlatform.Instance.LoadMoreScores(token, mNumRow, callback);
    }
	public void LoadUsersFromIDs(string[] ids, Action<IUserProfile[]> callback) {
        Social.LoadUsers(ids, callback);
    }
    public const string hiScorePrefs = "hiScoreGG";

    /// <summary>
    /// Entry point for the sign-in button. It sets skipShowingAdOnResume on the play scene, if one
    /// is present, before signing in. The button callback is stored for PlatformSigninAndroid.
    /// </summary>
    public void PlatformSignin(Action<bool> UpdateButtonStatus) {
        PhoenixDebug.Log("ACCOUNT", "user click button sign in..");
		if(_gameManager.PlayGameScene){
			_gameManager.PlayGameScene.skipShowingAdOnResume = true;
		}		
        updateButtonStatusAction = UpdateButtonStatus;
        PlatformSigninAndroid();
    }
	/// <summary>
	/// Within this class it is invoked only on the sign-out branch of PlatformSigninAndroid, with
	/// false.
	/// </summary>
	public Action<bool> updateButtonStatusAction;
	/// <summary>
	/// Second stage of sign-in. It replaces any open loading dialog with a server sign-in dialog
	/// whose button is disabled, then requests a server auth code.
	/// </summary>
	private void SignInGenesisServer(string msg=""){
		PhoenixDebug.Log("ACCOUNT", "SignInGenesisServer");
		if (GameManager.mLoadingDialog != null) {
			GameManager.mLoadingDialog.FinishedLoading(string.Empty);
			GameManager.mLoadingDialog = null;
		}
		GameManager.mLoadingDialog = _gameManager.CreateLoadingDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_TITLE_SIGN_IN_GAME_SERVER"), null);
		GameManager.mLoadingDialog.SetActiveButton(false);
		// Asks for a new server auth code. OnAuthCodeReturned passes it to
		// AccountManager.LoginGooglePlay, or reports a failure when none came back.
		PlayGamesPlatform.Instance.GetAnotherServerAuthCode(true, OnAuthCodeReturned ) ;
	}
	void OnAuthCodeReturned(string authCode){
		// An empty or null code is mapped to InternalError, so PlayServerAuthenicateCallBack shows
		// the failure dialog instead of logging in.
		PlayServerAuthenicateCallBack(string.IsNullOrEmpty(authCode) ? CommonStatusCodes.InternalError : CommonStatusCodes.Success, authCode);
	}
	private void PlatformSigninCallback(bool success){
		PhoenixDebug.Log("ACCOUNT", "PlatformSigninCallback: " + success);
		// Also treats the player as signed in when the callback reports failure but the platform
		// user is already authenticated.
		if(success || Social.localUser.authenticated)
		{
			if (GameManager.mLoadingDialog != null) {
				GameManager.mLoadingDialog.FinishedLoading (string.Empty);
				GameManager.mLoadingDialog = null;
			}

			SignInGenesisServer();
		}else{
			PhoenixDebug.Log("ACCOUNT","PlatformSigninCallback - checkInternetConnection ");
			// On failure, a quick ping decides whether SignInCheckConnection shows a no-internet
			// dialog or a sign-in error.
			StartCoroutine(checkInternetConnection(SignInCheckConnection));
		}
	}
    #region Google Play Signin Handle
    /// <summary>
    /// The button acts as a toggle. If a sign-in was already recorded, pressing it signs out. If
    /// the player is not authenticated, it shows a loading dialog and starts platform sign-in. If
    /// the platform is already authenticated, it goes straight to server sign-in.
    /// </summary>
    private void PlatformSigninAndroid() {
        if (hasSignedInBefore)
        {
            SignOut();
            if (updateButtonStatusAction != null)
                updateButtonStatusAction(false);
        }else if(!PlayGamesPlatform.Instance.localUser.authenticated){

            if (GameManager.mLoadingDialog != null) {
                GameManager.mLoadingDialog.FinishedLoading(string.Empty);
                GameManager.mLoadingDialog = null;
            }
            GameManager.mLoadingDialog = _gameManager.CreateLoadingDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_SIGNING_IN"), null);
            GameManager.mLoadingDialog.SetActiveButton(false);
			PhoenixDebug.Log("[GPGS] Will sign in on Android");
			SignIn(PlatformSigninCallback);
        }else{
			SignInGenesisServer();
		}

    }
#endregion

#region Play Server Authenicate
    private void PlayServerAuthenicateCallBack(CommonStatusCodes code, string authCode) {
        PhoenixDebug.LogErrorFormat("CONTROL", "[ServicesManager] PlayServerAuthenicateCallBack, code = {0}", code);
        // Any code ordered at or below Success counts as success. OnAuthCodeReturned only ever
        // passes Success or InternalError. On success the loading dialog stays open and is left
        // for AccountManager's login to handle.
        if (code <= CommonStatusCodes.Success){
			PhoenixDebug.Log("PlayServerAuthenicateCallBack SUCCESS");
            _accManager.LoginGooglePlay(authCode);
        }else{
			if (GameManager.mLoadingDialog != null) {
				GameManager.mLoadingDialog.FinishedLoading(string.Empty);
				GameManager.mLoadingDialog = null;
			}
            PhoenixDebug.LogError("PlayServerAuthenicateCallBack FAILED, CODE: " + code);
            string title = MyLocalizationManager.LoadKey("_DIALOG_TITLE_SIGN_IN_ERROR");
            string content = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_SIGN_IN_ERROR_GAME_SERVER");
            _gameManager.CreateConfirmationDialog(string.Empty, title, content, null);            
        }
    }
	#endregion
    /// <summary>
    /// Must run before any Play Games call. Start calls it first. The builder adds three OAuth
    /// scopes and a server auth code request. InitializeInstance has to come before Activate, which
    /// makes Play Games the active Social platform.
    /// </summary>
    public void InitPlatformServices() {
        PhoenixDebug.Log("[" + typeof(AccountManager).Name + "] InitPlatformServices()");

        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .AddOauthScope("https://www.googleapis.com/auth/plus.me")
            .AddOauthScope("https://www.googleapis.com/auth/userinfo.email")
            .AddOauthScope("https://www.googleapis.com/auth/userinfo.profile")
            .RequestServerAuthCode(false)
            .Build();
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();                
    }

    /// <summary>
    /// Seconds that CheckForAuthenticateResult waits before judging sign-in as failed.
    /// </summary>
    public const int SIGN_IN_TIMEOUT = 8;
    public LeaderboardStart mLeaderboardStart = LeaderboardStart.PlayerCentered;
    public LeaderboardCollection mLeaderboardCollections = LeaderboardCollection.Public;
    /// <summary>
    /// Page size for top-score loads and for LoadMoreLeaderBoardData.
    /// </summary>
    public int mNumRow = 20;
	public void ShowRequiredSignIn() {
        string title = MyLocalizationManager.LoadKey("_DIALOG_TITLE_SIGN_IN_REQUIRED");
        string content = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_SIGN_IN_REQUIRED_ANDROID");
        string btnCancel = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_CANCEL");
        string btnConfirm = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_SIGN_IN");
        // Confirm restarts the sign-in flow through PlatformSignin with no button callback. Cancel
        // clears AccountManager's pending buy-after-login flag.
        _gameManager.CreateYesNoDialog(string.Empty, title, content, btnConfirm, btnCancel, SigninToContinue, CancelBuyAfterLogin, true, true, null);
    }

	void SigninToContinue(string data){		
        PlatformSignin(null);//we won't use the callback here::
	}
    void CancelBuyAfterLogin(string data) {
        AccountManager.Instance.buyAfterLogin = false;
    }



    #region Helper functions
    /// <summary>
    /// Passes straight through to PhoenixSDK with the optional result callback.
    /// </summary>
    public bool isAccessTokenValid(PhoenixSDK.OnSucceed<bool> cbresult = null) {
        return _phoenixSDK.isAccessTokenValid(cbresult);
    }
    /// <summary>
    /// Simple method to "ping" a web address to see if there is a connection
    /// </summary>
    /// <returns>Bool -  True if there is a connection, False if there is no connection</returns>
    public IEnumerator checkInternetConnection(Action<bool> action)
    {
        // The ping gets at most 2 seconds, checked once per frame.
        float timeoutDuration = 2f;
        Ping ping = new Ping("google.com");
        float timeout = Time.time + timeoutDuration;

        while (!ping.isDone && timeout > Time.time) {
            yield return null;
        }

        // A ping that has not finished by the deadline, or that reports a negative time, counts as
        // no connection.
        if (!ping.isDone || ping.time < 0) {
            action(false);
        }
        else {
            action(true);
        }
    }
    /// <summary>
    /// Shows a no-connection or sign-in error popup after a failed sign in
    /// </summary>
    /// <param name="isConnected"></param>
    private void SignInCheckConnection(bool isConnected) {
        PhoenixDebug.LogFormat("Account", "SignInCheckConnection" + isConnected);
        if (GameManager.mLoadingDialog != null) {
            GameManager.mLoadingDialog.FinishedLoading(string.Empty);
            GameManager.mLoadingDialog = null;
        }

        string title;
        string content;
        if (!isConnected) {
            title = MyLocalizationManager.LoadKey("_DIALOG_TITLE_NO_INTERNET");
            content = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_NO_INTERNET");      
        }
        else {
            _accManager.buyAfterLogin = false;
            title = MyLocalizationManager.LoadKey("_DIALOG_TITLE_SIGN_IN_ERROR");
            content = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_SIGN_IN_ERROR_ANDROID");
        }
        _gameManager.CreateConfirmationDialog(string.Empty, title, content, null);
    }

    /// <summary>
    /// Returns the dialog so the caller can keep a reference to it. action is passed through as the
    /// dialog's callback.
    /// </summary>
    public DialogConfirmation showConnectionError(System.Action<string> action = null) {
        string title = MyLocalizationManager.LoadKey("_DIALOG_TITLE_NO_INTERNET");
        string content = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_NO_INTERNET");
        return _gameManager.CreateConfirmationDialog(string.Empty, title, content, action);
    }
    #endregion


}
