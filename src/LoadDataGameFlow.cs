/*
 * Loads a saved game through a small state machine that UpdateFlow advances once per frame.
 * OnStartFlow and the dialog, sign-in and ad callbacks only set the requested step in
 * loadGameFlow, and the next UpdateFlow runs it. Starting and checking sign-in run Validate, which
 * may move to an ad prompt. Accepting that prompt shows an interstitial whose dismissal moves on
 * to loading. Loading points GameSave at the chosen slot and starts single-player play.
 */
using MyClasses;
using static CaldeZa.PhoenixSDK;


public class LoadDataGameFlow : DataGameFlow
{
    LoadGameFlow currentGameFlow;
    LoadGameFlow loadGameFlow;
    public LoadDataGameFlow()
    {
        loadGameFlow = LoadGameFlow.NONE;
        currentGameFlow = LoadGameFlow.NONE;
    }

    public override void UpdateFlow()
    {
        // A step equal to the last one run is skipped and stays pending; only OnResetFlow clears
        // both fields.
        if (loadGameFlow == LoadGameFlow.NONE || currentGameFlow == loadGameFlow)
            return;

        currentGameFlow = loadGameFlow;
        // The request is cleared before the step runs, so the step's callbacks can queue the next
        // one.
        loadGameFlow = LoadGameFlow.NONE;
        switch (currentGameFlow)
        {
            case LoadGameFlow.START_LOAD:
            case LoadGameFlow.CHECKING_SIGNIN:
                Validate();
                break;
            case LoadGameFlow.SHOW_ADS:
                AskForAdWatchConfirmation();
                break;
            case LoadGameFlow.LOAD:
                ContinueSavedGame();
                break;
        }
    }

    public override void OnStartFlow(int slotIndex)
    {
        mCurSlotIndex = slotIndex;
        loadGameFlow = LoadGameFlow.START_LOAD;
        PhoenixDebug.Log("SAVELOAD", "On LOAD start flow at slot " + slotIndex + ", loadGameFlow = " + loadGameFlow);
    }

    void OnLoadDataGameFlowComplete(UnityEngine.GameObject sender)
    {
        loadGameFlow = LoadGameFlow.LOAD;
    }

    void Validate(string data = null)
    {
        PhoenixDebug.Log("SAVELOAD", "Validating LOAD slot " + mCurSlotIndex);
        if (!NetworkManager.Instance.IsConnect)
        {
            // Closing the no-internet dialog requests CHECKING_SIGNIN, which runs Validate again
            // on the next frame.
            gameManager.CreateNoInternetSignInRequiredDialog((string result) => { loadGameFlow = LoadGameFlow.CHECKING_SIGNIN; });
        }
        else if (!AccountManager.Instance.IsAuthenticated)
        {
            ServicesManager.Instance.ShowRequiredSignIn();
        }

        // The token check picks the next step: an invalid token starts sign-in and sets no step, a
        // no-ads game goes straight to LOAD, and any other game goes to SHOW_ADS.
        ServicesManager.Instance.isAccessTokenValid((isValid) =>
        {
            if (!isValid)
            {
                ServicesManager.Instance.SignIn(ServicesManager.Instance.SelfSignInCallBack, true);
            }
            else if (AccountManager.Instance.IsNoAdsVersion(GameConfigs.indexGame))
            {
                loadGameFlow = LoadGameFlow.LOAD;
            }
            else
            {
                loadGameFlow = LoadGameFlow.SHOW_ADS;
            }
        });
    }

    void AskForAdWatchConfirmation(string data = null)
    {
        string title = MyLocalizationManager.LoadKey("_DIALOG_TITLE_SEE_ADS_TO_SAVE_LOAD");
        string content = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_SEE_ADS_TO_SAVE_LOAD");
        string btnYes = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_YES");
        string btnNo = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_NO");

        // Both decline callbacks here are the empty OnDeclineVewAds, so declining sets no next
        // step.
        gameManager.CreateYesNoDialog("", title, content, btnYes, btnNo, ShowAdsBeforeContinuingSavedGame, OnDeclineVewAds, true, true, OnDeclineVewAds);
    }

    void OnDeclineVewAds(string data = null)
    {
    }

    void ShowAdsBeforeContinuingSavedGame(string data = null)
    {
        mAdsManager.onActionInterstitialDismissedEvent = OnLoadGameInterstitialClosed;
        mAdsManager.onActionRewardedVideoStartedEvent = _OnRewardVideoStarted;

        // When no interstitial is ready, one is requested instead; either way the dismissal
        // handler set above is what moves the flow to LOAD.
        if (mAdsManager.IsInterstitialLoaded)
        {
            mAdsManager.ShowInterstitial();
        }
        else
        {
            PhoenixDebug.Log("ADS", "LOAD - MainMenu INTERSTITIAL NOT LOADED, START CALLING IN FOREGROUND");
            mAdsManager.LoadInterstitial(true, true);
        }
    }

    private void ContinueSavedGame(string data = null)
    {
        // Uses the same global slot mapping as the dialog: the slot index plus indexGame times
        // MAX_SLOT.
        GameSave.Instance.CurFilePath = GameSave.Instance.GetSlotPath(mCurSlotIndex + GameConfigs.indexGame * GameSave.MAX_SLOT);
        GameSave.Instance.CheatEnabled = GameSave.Instance.GetSlotCheatStatus(mCurSlotIndex + GameConfigs.indexGame * GameSave.MAX_SLOT);
        gameManager.ModePlay = GameManager.PlayingMode.Single;
        gameManager.MainMenuScene.StartPhoenix();
    }

    public void OnLoadGameInterstitialClosed(string data = null)
    {
        // Both ad handlers are cleared so later ads do not re-enter this flow.
        mAdsManager.onActionRewardedVideoStartedEvent = null;
        mAdsManager.onActionInterstitialDismissedEvent = null;

        loadGameFlow = LoadGameFlow.LOAD;
    }

    public override void OnResetFlow()
    {
        loadGameFlow = LoadGameFlow.NONE;
        currentGameFlow = LoadGameFlow.NONE;
    }

    void _OnRewardVideoStarted(string data = null)
    {
        mAdsManager.onActionRewardedVideoStartedEvent = null;
        mAnalyticsManager.sendAppsFlyerAdViewEvent("successful_view", "launch_game", string.Empty);
    }
}
