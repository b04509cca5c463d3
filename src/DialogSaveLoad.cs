/*
 * Lists the save slots and routes slot presses to a flow object chosen by the string given to
 * OnLoaded: "uploadLocalSave", "save" or "load". Each refresh maps a button index to a global slot
 * by adding GameConfigs.indexGame times GameSave.MAX_SLOT, fills the button from GameSave, and
 * picks its look from the mode and whether that slot exists. Update forwards every frame to the
 * flow. While a cloud sync runs, it also shows one loading dialog and registers sync callbacks
 * with a timeout argument of 15; success redraws the slots and failure offers a retry.
 */
using System.Collections.Generic;
using MyClasses;
using UnityEngine;
using UnityEngine.UI;

public class DialogSaveLoad : BaseGameDialog
{
	public Transform mGroupSave;
	public Text mTitle;
	public Text mMessage;
	public Image mCloudModeOn;
	public GameObject multiLanguageROMInfo;

	public System.Action<string> onSaveCompleted;
	public System.Action<string> onLoadingAdCanceled;
	
	public List<ButtonSaveSlot> mListButton = new List<ButtonSaveSlot>();

	private DialogLoading mDialogSyncing;

	private bool mIsSaveMode = false;
	private bool mIsUploadLocalSave = false;
    private bool mIsOnDisable = false;

    private DataGameFlow dataGameFlow;

    private void OnAwake()
    {
        mIsOnDisable = false;
    }

    /// <summary>
    /// mIsOnDisable starts false, so the first enable leaves the slot refresh to OnLoaded and only
    /// later re-enables rebuild the slots.
    /// </summary>
    void OnEnable()
	{
		mCloudModeOn.enabled = AccountManager.Instance.IsAuthenticated && AccountManager.Instance.IsCloudSave;
		// Plain assignment means this dialog replaces any other handler on GameSave while enabled,
		// and OnDisable clears it.
		GameSave.Instance.OnSaveUpdateTimeChanged = _RefreshTime;
        if (mIsOnDisable)
            _RefreshSlots();
    }

	void OnDisable ()
	{
		GameSave.Instance.OnSaveUpdateTimeChanged = null;
		// Dropping the reference lets Update open a fresh syncing dialog if a sync is still
		// running when the dialog is shown again.
		mDialogSyncing = null;
        mIsOnDisable = true;
    }

	void Update()
	{
		// The null check keeps a single loading dialog and callback registration, since the
		// reference is only cleared in OnDisable or replaced on retry.
		if(AccountManager.Instance.IsSaveSyncing && mDialogSyncing == null)
		{
			AccountManager.Instance.RegisterSaveSyncingCallback(_OnSaveSyncSuccess, _OnSaveSyncFail, 15f);
			mDialogSyncing = gameManager.CreateLoadingDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_SAVE_SYNCING"));
            mDialogSyncing.SetActiveButton(false);
        }

        if (dataGameFlow != null)
            dataGameFlow.UpdateFlow();
    }

    //dialog load/save bat len phai truyen data vao. ko de trong
    public override void OnLoaded(string data)
	{
		if (data == "uploadLocalSave")
		{
            dataGameFlow = new UploadDataGameFlow();
            dataGameFlow.Init(_OnUploadCompleted);
            // Upload counts as save mode too, and the extra flag narrows which slots
            // UpdateButtonStatus marks as new.
            mIsSaveMode = true;
			mIsUploadLocalSave = true;
		}
		else if (data == "save")
		{
            dataGameFlow = new SaveDataGameFlow();

            dataGameFlow.Init(_OnSaveCompleted);
            mIsSaveMode = true;
			mIsUploadLocalSave = false;
		}
		else if (data == "load")
		{
            dataGameFlow = new LoadDataGameFlow();
            // The load flow gets no completion callback; it starts the game itself.
            dataGameFlow.Init();
            mIsSaveMode = false;
			mIsUploadLocalSave = false;
		}
		mTitle.text = MyLocalizationManager.LoadKey(mIsSaveMode ? "_SAVE_LOAD_SAVE_TITLE" : "_SAVE_LOAD_LOAD_TITLE");
		multiLanguageROMInfo.SetActive (false);

        _RefreshSlots();
	}

	public void OnButtonCloseClicked()
	{
		OnCloseClicked("true");
	}

	public void OnClickCloudMode()
	{
		if (AccountManager.Instance.IsAuthenticated)
		{
			AccountManager.Instance.IsCloudSave = !AccountManager.Instance.IsCloudSave;
			mCloudModeOn.enabled = AccountManager.Instance.IsCloudSave;
		}
		else
		{
            // Without sign-in, the dialog closes before the sign-in prompt appears.
            this.OnCloseClicked(string.Empty);
            ServicesManager.Instance.ShowRequiredSignIn();
		}
	}

	/// <summary>
	/// Raises the button multi language information pressed event.
	/// </summary>
	public void OnMultiLanguageInfoButtonPressed()
	{
		var content = MyLocalizationManager.LoadKey("_MULTI_GAME_VERSION_DETAILS");

		GameManager.CreateConfirmationDialog("", content, false, null);
	}

	public void OnSlotButtonPressed(int slotIndex)
	{
		PhoenixDebug.Log("SAVELOAD", "Slot " + slotIndex + " pressed");
        // For the load flow this only records the slot and a start step, which runs on the next
        // Update.
        dataGameFlow.OnStartFlow(slotIndex);
    }
	
	private void _RefreshSlots()
    {
        mIsOnDisable = false;
        for (int i = 0; i < mListButton.Count; i++)
            UpdateButtonStatus(i);
    }
	
	private void _RefreshTime()
	{
        // Example: with indexGame 2 and MAX_SLOT 5, button 0 reads global slot 10 and button 4
        // reads slot 14.
        int defOffsetSlotIndex = GameConfigs.indexGame * GameSave.MAX_SLOT;
        for (int i = 0; i < mListButton.Count; ++i)
		{
			if (mListButton[i] != null)
				mListButton[i].SetData(i, GameSave.Instance.GetSlotModifyTime(i + defOffsetSlotIndex), GameSave.Instance.GetSlotLanguage(i + defOffsetSlotIndex), GameSave.Instance.GetSlotCheatStatus(i + defOffsetSlotIndex));
		}
	}

    private void UpdateButtonStatus(int slotIndex)
    {
        int defOffsetSlotIndex = GameConfigs.indexGame * GameSave.MAX_SLOT;
        bool slotExsited = GameSave.Instance.IsExist(slotIndex + defOffsetSlotIndex);
        // Passing false keeps the button's local layout instead of its world position when moved
        // under mGroupSave.
        mListButton[slotIndex].transform.SetParent(mGroupSave, false);
        mListButton[slotIndex].SetData(slotIndex, GameSave.Instance.GetSlotModifyTime(slotIndex + defOffsetSlotIndex), GameSave.Instance.GetSlotLanguage(slotIndex + defOffsetSlotIndex), GameSave.Instance.GetSlotCheatStatus(slotIndex + defOffsetSlotIndex));

        // Resetting the flow on each slot refresh drops any step not yet run, so a refresh during
        // a pending load step cancels it.
        dataGameFlow.OnResetFlow();
        if (mIsSaveMode)
        {
            mListButton[slotIndex].skipLanguageValdidation = true;
            if (mIsUploadLocalSave)
            {
                // A slot becomes new only when it is missing locally and lies beyond the end of
                // the cloud save list; other slots keep the look they already had.
                if (!slotExsited && AccountManager.Instance.ListCloudSaveInfo.Count <= slotIndex)
                    mListButton[slotIndex].SetNew();
            }
            else
            {
                if (slotExsited)
                {
                    mListButton[slotIndex].SetEnable();
                    mListButton[slotIndex].SetInteractable(true);
                }
                else
                {
                    mListButton[slotIndex].SetNew();
                }
            }
        }
        else
        {
            // In load mode, missing slots are disabled rather than offered as new.
            if (slotExsited)
            {
                mListButton[slotIndex].SetEnable();
                mListButton[slotIndex].SetInteractable(true);
            }
            else
            {
                mListButton[slotIndex].SetEmpty();
            }
            PhoenixDebug.LogErrorFormat("SAVELOAD", "UpdateButtonStatus - active language = {0} - slot {1} language = {2}", GameSave.Instance.CurrentSaveLanguage, slotIndex, GameSave.Instance.GetSlotLanguage(slotIndex + defOffsetSlotIndex));
        }
    }

    private void _OnSaveCompleted(bool status)
    {
        if (onSaveCompleted != null)
            onSaveCompleted(status.ToString());
    }
	
	private void _OnSaveSyncSuccess()
	{
		if (mDialogSyncing != null)
		{
			mDialogSyncing.FinishedLoading();
		}

		_RefreshSlots();
	}
	
	private void _OnSaveSyncFail(AccountManager.ESaveSyncingError error)
	{
		if (mDialogSyncing != null)
		{
			mDialogSyncing.FinishedLoading();
		}
        string btnAgain = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_TRY_AGAIN");
        string btnContinue = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_CONTINUE");

        // Timeout and other errors differ only in their title and text keys; both retry through
        // _OnClickSyncAgain.
        if (error == AccountManager.ESaveSyncingError.TIMEOUT)
		{
            string title = MyLocalizationManager.LoadKey("_DIALOG_TITLE_SAVE_SYNCING_TIMEOUT");
            string content = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_SAVE_SYNCING_TIMEOUT");
			gameManager.CreateYesNoDialog("", title, content, btnAgain, btnContinue, _OnClickSyncAgain);
		}
		else
		{
            string title = MyLocalizationManager.LoadKey("_DIALOG_TITLE_SAVE_SYNCING_ERROR");
            string content = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_SAVE_SYNCING_ERROR");
			gameManager.CreateYesNoDialog("", title, content, btnAgain, btnContinue, _OnClickSyncAgain);
		}
	}
	
	private void _OnClickSyncAgain(string data)
	{
		AccountManager.Instance.SyncSave();
		// The old loading dialog is closed and a new one opened only if the restarted sync is
		// actually running.
		if (AccountManager.Instance.IsSaveSyncing)
		{
			AccountManager.Instance.RegisterSaveSyncingCallback(_OnSaveSyncSuccess, _OnSaveSyncFail, 15f);
			if (mDialogSyncing != null)
			{
				mDialogSyncing.FinishedLoading(string.Empty);
			}
			mDialogSyncing = gameManager.CreateLoadingDialog("", MyLocalizationManager.LoadKey("_DIALOG_SAVE_SYNCING"));
            mDialogSyncing.SetActiveButton(false);
		}
	}

	private void _OnUploadCompleted(bool status)
	{
		// The status is ignored; the slots are just redrawn.
		_RefreshSlots();
	}
}
