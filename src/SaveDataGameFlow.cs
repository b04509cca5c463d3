/*
 * Drives saving the game into a slot as a small state machine: OnStartFlow picks the slot and
 * queues START_SAVE, and each UpdateFlow call runs the one queued step. The steps check
 * connectivity and sign-in, ask before overwriting, ask to watch a rewarded ad unless the account
 * has the no-ads version, and then save through AccountManager. Most steps queue the next one from
 * dialog or service callbacks instead of calling it, so the flow advances only while UpdateFlow
 * keeps being called.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using ProtoBuf;
using System;
using MyClasses;

public class SaveDataGameFlow : DataGameFlow
{
    private SaveGameFlow saveGameFlow;

    private DialogLoading dialogLoading;

    public SaveDataGameFlow():base()
    {
        saveGameFlow = SaveGameFlow.NONE;
    }

    public override void UpdateFlow()
    {
        // The pending step is read and reset before dispatch, so each queued step runs once. A
        // step queued from inside a handler or callback runs on a later call.
        var curSaveGameFlow = this.saveGameFlow;
        saveGameFlow = SaveGameFlow.NONE;

        switch (curSaveGameFlow)
        {
            case SaveGameFlow.START_SAVE:
            // CHECKING_SIGNIN is queued by the no-internet dialog's callback, so the checks run
            // again from the start.
            case SaveGameFlow.CHECKING_SIGNIN:
                this.Validate();
                break;

            case SaveGameFlow.CHECKING_SHOW_ADS:
                this.AskForSaveConfirmation();
                break;

            case SaveGameFlow.SHOW_ADS:
                this.ShowAdBeforeSavingGame();
                break;

            case SaveGameFlow.FORCE_SAVE:
                // The forceSave marker makes ShowAdBeforeSavingGame queue the save without showing
                // an ad.
                this.ShowAdBeforeSavingGame("forceSave");
                break;

            case SaveGameFlow.SAVE:
                this.Save();
                break;
        }
    }


    public override void OnStartFlow(int index)
    {
        this.mCurSlotIndex = index;
        this.saveGameFlow = SaveGameFlow.START_SAVE;
    }

    public override void OnResetFlow()
    {
        saveGameFlow = SaveGameFlow.NONE;
    }

    public override void OnCompleteFlow(bool status)
    {
        base.OnCompleteFlow(status);
    }

    protected void OnSaveButtonClicked(int slotIndex)
    {
    }


    /// <summary>
    /// A paid user who is offline is asked to confirm saving without internet, and confirming calls
    /// AskForSaveConfirmation straight away. Other offline users get a sign-in dialog that queues
    /// this check again. An unauthenticated user gets the sign-in prompt and no step is queued.
    /// Otherwise the token is checked asynchronously: an invalid token starts a sign-in, and a
    /// valid one queues CHECKING_SHOW_ADS.
    /// </summary>
    private void Validate(string data = null)
    {
        if (!NetworkManager.Instance.IsConnect && AccountManager.Instance.IsPaidUser(GameConfigs.indexGame))
        {
            string headerText = MyLocalizationManager.LoadKey("_DIALOG_TITLE_SAVE_WITHOUT_INTERNET");
            string contentText = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_SAVE_WITHOUT_INTERNET");
            string okBtnText = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_OK");
            string cancelBtnText = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_CANCEL");
            this.gameManager.CreateYesNoDialog(string.Empty, headerText, contentText, okBtnText, cancelBtnText,
                AskForSaveConfirmation, null);
        }
        else if (!NetworkManager.Instance.IsConnect)
        {
            this.gameManager.CreateNoInternetSignInRequiredDialog((string s) =>
            {
                this.saveGameFlow = SaveGameFlow.CHECKING_SIGNIN;
            });
        }
        else if (!AccountManager.Instance.IsAuthenticated)
        {
            ServicesManager.Instance.ShowRequiredSignIn();
        }
        else
        {
            ServicesManager.Instance.isAccessTokenValid((isValid) =>
            {
                if (!isValid)
                {
                    ServicesManager.Instance.SignIn(ServicesManager.Instance.SelfSignInCallBack);
                }
                else
                {
                    this.saveGameFlow = SaveGameFlow.CHECKING_SHOW_ADS;
                }
            });
        }
    }

    /// <summary>
    /// Asks before overwriting when online and the slot already holds a save. Its yes button leads
    /// to the ad step, queued directly for no-ads accounts or through AskForAdWatchConfirmation for
    /// others. Without such a prompt, no-ads accounts queue SHOW_ADS and others are asked about the
    /// ad at once.
    /// </summary>
    private void AskForSaveConfirmation(string data = null)
    {
        // The slot index is local to the current game, and adding indexGame * MAX_SLOT gives the
        // global slot. For example, with MAX_SLOT 3, slot 1 of game index 2 is slot 7.
        if (NetworkManager.Instance.IsConnect && GameSave.Instance.IsExist((mCurSlotIndex + GameConfigs.indexGame * GameSave.MAX_SLOT)))
        {
            string jdata = "{\"slot\":\"" + mCurSlotIndex.ToString() + "\"}";
            string headerText = MyLocalizationManager.LoadKey("_DIALOG_TITLE_SAVE_CONFIRMATION");
            string contentText = System.String.Format(MyLocalizationManager.LoadKey("_DIALOG_CONTENT_SAVE_CONFIRMATION"), mCurSlotIndex + 1);
            string yesBtnText = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_SAVE");
            string cancelBtnText = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_CANCEL");
            if (AccountManager.Instance.IsNoAdsVersion(GameConfigs.indexGame))
            {
                var dialog = this.gameManager.CreateYesNoDialog(jdata, headerText, contentText, yesBtnText, cancelBtnText, (string s) =>
                {
                    this.saveGameFlow = SaveGameFlow.SHOW_ADS;
                }, null);
                dialog.forceCloseAllDialogsWhenClose = false;

            }
            else
            {
                var dialog = this.gameManager.CreateYesNoDialog(jdata, headerText, contentText, yesBtnText, cancelBtnText, AskForAdWatchConfirmation,
                    null);
                dialog.forceCloseAllDialogsWhenClose = false;
            }

        }
        else if (AccountManager.Instance.IsNoAdsVersion(GameConfigs.indexGame))
        {
            this.saveGameFlow = SaveGameFlow.SHOW_ADS;
            return;
        }
        else
        {
            this.AskForAdWatchConfirmation(null);
        }

    }

    private void AskForAdWatchConfirmation(string data)
    {
        string headerText = MyLocalizationManager.LoadKey("_DIALOG_TITLE_SEE_ADS_TO_SAVE_LOAD");
        string contentText = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_SEE_ADS_TO_SAVE_LOAD");
        string yesBtnText = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_YES");
        string noBtnText = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_NO");
        this.gameManager.CreateYesNoDialog(string.Empty, headerText, contentText, yesBtnText, noBtnText, (string s) => {
            this.saveGameFlow = SaveGameFlow.SHOW_ADS;
        }, null);
    }


    /// <summary>
    /// No-ads accounts and the forceSave marker queue SAVE directly. Everyone else must watch a
    /// rewarded video, and the save starts only when the reward callback fires, not when the video
    /// starts.
    /// </summary>
    private void ShowAdBeforeSavingGame(string data = null)
    {
        PhoenixDebug.Log("SAVELOAD", "ShowAdBeforeSavingGame() - ACCOUNT: " + data);

        if (AccountManager.Instance.IsNoAdsVersion(GameConfigs.indexGame) || (data != null && data == "forceSave"))
        {
            PhoenixDebug.Log("SAVELOAD", "SAVE DIRECTLY - data = " + data);
            this.saveGameFlow = SaveGameFlow.SAVE;
        }
        else
        {
            PhoenixDebug.Log("SAVELOAD", "PlayGameScene REWARD VIDEO NOT LOADED, START CALLING IN FOREGROUND");
            this.mAdsManager.skipShowingAdOnResume = true;

            this.mAdsManager.onActionRewardedVideoStartedEvent = _OnRewardVideoStarted;
            this.mAdsManager.onActionRewardedVideoReceivedRewardEvent = SaveGameAfterWatchingRewardVideo;
            this.mAdsManager.ShowRewardedVideoButtonClicked();
        }
    }

    private void Save()
    {
        PhoenixDebug.Log("SAVELOAD", "SAVING");
        dialogLoading = this.gameManager.CreateLoadingDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_SAVING"), null);
        dialogLoading.SetActiveButton(false);

        // Saves into the global slot, offset the same way as in AskForSaveConfirmation; completion
        // arrives in _OnSaveCompleted.
        AccountManager.Instance.SaveGame(mCurSlotIndex + GameConfigs.indexGame * GameSave.MAX_SLOT, _OnSaveCompleted);
    }

    /// <summary>
    /// Runs on success and failure alike: the loading dialog is finished and any other loading
    /// dialogs are closed before the status goes to OnCompleteFlow.
    /// </summary>
    private void _OnSaveCompleted(bool status)
    {
        if (dialogLoading != null)
        {
            dialogLoading.FinishedLoading(string.Empty);
            dialogLoading = null;
        }

        this.gameManager.CloseAllLoadingDialogs("_OnSaveCompleted");
        this.OnCompleteFlow(status);
    }

    private void SaveGameAfterWatchingRewardVideo(string data)
    {
        // Both ad handlers are cleared before saving so that a later rewarded video does not call
        // back into this flow.
        this.mAdsManager.onActionRewardedVideoReceivedRewardEvent = null;
        this.mAdsManager.onActionRewardedVideoStartedEvent = null;
        this.Save();
    }

    private void _OnRewardVideoStarted(string data = null)
    {
        // Only the started handler is cleared, because the reward handler must stay hooked until
        // the reward arrives.
        this.mAdsManager.onActionRewardedVideoStartedEvent = null;
        PhoenixDebug.Log("SAVELOAD", "REWARD VIDEO LOADED - SHOWING");
        this.mAnalyticsManager.sendAppsFlyerAdViewEvent("successful_view", "save_game", string.Empty);
    }
}
