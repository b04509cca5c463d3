/*
 * Drives uploading a slot's local save as a state machine: OnStartFlow queues START_UPLOAD, and
 * each UpdateFlow call runs the one queued step. The overwrite check runs first and queues UPLOAD,
 * either directly or from the dialog's yes callback. UPLOAD shows a loading dialog and uploads
 * through AccountManager, then reports the status to OnCompleteFlow.
 */
using DG.Tweening;
using UnityEngine;
using MyClasses;

public class UploadDataGameFlow : DataGameFlow
{
    private UploadGameFlow uploadGameFlow;

    /// <summary>
    /// CONSTRUCTOR
    /// </summary>
    public UploadDataGameFlow() : base()
    {
        uploadGameFlow = UploadGameFlow.NONE;
    }

    public override void OnStartFlow(int index)
    {
        this.mCurSlotIndex = index;
        this.uploadGameFlow = UploadGameFlow.START_UPLOAD;
    }

    public override void UpdateFlow()
    {
        // The step is reset before dispatch, so steps queued by callbacks run on a later call.
        var currentFlow = uploadGameFlow;
        uploadGameFlow = UploadGameFlow.NONE;
        switch (currentFlow)
        {
            case UploadGameFlow.START_UPLOAD:
            case UploadGameFlow.CHECKING_FILE_EXIST:
                _ConfirmOverwrite();
                break;
            case UploadGameFlow.UPLOAD:
                _UploadLocalSave();
                break;
        }
    }



    private void _ConfirmOverwrite(string data = null)
    {
        // The dialog's slot is one of this game's three; its global slot is offset by indexGame * 3.
        if (GameSave.Instance.IsExist(this.mCurSlotIndex + GameConfigs.indexGame * GameSave.MAX_SLOT))
        {
            // The dialog is tagged with the slot as JSON, and its message numbers the slot from 1.
            string jdata = "{\"slot\":\"" + mCurSlotIndex.ToString() + "\"}";
            string headerText = MyLocalizationManager.LoadKey("_DIALOG_TITLE_SAVE_CONFIRMATION");
            string contentText = System.String.Format(MyLocalizationManager.LoadKey("_DIALOG_CONTENT_SAVE_CONFIRMATION"),mCurSlotIndex+1);
            string yesBtnText = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_SAVE");
            string cancelBtnText = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_CANCEL");
            gameManager.CreateYesNoDialog(jdata, headerText, contentText, yesBtnText, cancelBtnText, (string s) => {
                this.uploadGameFlow = UploadGameFlow.UPLOAD;
            }, null, true, false, null);
        }
        else
        {
            this.uploadGameFlow = UploadGameFlow.UPLOAD;
        }

    }

    private void _UploadLocalSave(string data = null)
    {
        // The loading dialog is a static GameManager field, so any dialog still held there is
        // finished before it is replaced.
        if (GameManager.mLoadingDialog != null)
        {
            GameManager.mLoadingDialog.FinishedLoading(string.Empty);
            GameManager.mLoadingDialog = null;
        }
        GameManager.mLoadingDialog = gameManager.CreateLoadingDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_SAVING"), null);
        GameManager.mLoadingDialog.SetActiveButton(false);

        PhoenixDebug.Log("SAVELOAD", "ACCOUNT MANAGER IS UPLOADING LOCAL SAVE");
        // Uploads under the global slot index, which is the local slot plus indexGame * MAX_SLOT.
        AccountManager.Instance.UploadLocalSave(mCurSlotIndex + GameConfigs.indexGame * GameSave.MAX_SLOT, (bool status) =>
        {
            PhoenixDebug.Log("SAVELOAD", "UPLOAD SAVE COMPLETED");
            // The reconnect flag is cleared whatever the upload status.
            AccountManager.Instance.HasLocalSaveForReconnect = false;
            if (GameManager.mLoadingDialog != null)
            {
                GameManager.mLoadingDialog.FinishedLoading(string.Empty);
                GameManager.mLoadingDialog = null;
            }

            this.OnCompleteFlow(status);
        });
    }
}
