/*
 * Runs the start-game menu. On enable it hides the multiplay and game-version buttons and picks a
 * flag sprite for the version button. On the first Update it links the remaining buttons for
 * left/right controller navigation. Single play either starts a game at once or goes through an
 * interstitial ad, with a short lock against repeated clicks. Loading a save passes a chain of
 * checks (connection, sign-in, cloud-save sync) before the save/load dialog opens. While a sync
 * runs, a syncing dialog is shown; the success and failure callbacks close it through the shared
 * dialogSyncing field and move on to the save/load dialog or a retry prompt.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MyClasses;
using CaldeZa;

public class DialogStartGame : BaseGameDialog {

    GameObject mCanvas;

    public BaseGameDialog prefabDialogSaveLoad;
    public BaseGameDialog prefabDialogMultiplayer;
    public BaseGameDialog prefabDialogMultiplayerTypeSelection;
    public DialogSelectGameVersion prefabDialogGameVersion;
    public GameObject loadButton;
    public GameObject multiplayButton;
    public GameObject gameVersionButton;
    public Image gameVersionButtonIMG;

    public Sprite sprite_en;
    public Sprite sprite_int;
    public Sprite sprite_fr;
    public Sprite sprite_de;
    public Sprite sprite_es;
    public Sprite sprite_us;
    public Sprite sprite_eu;
    public Sprite sprite_jp;

    string filePath;
    /// <summary>
    /// Syncing dialog on screen, if any. The load and retry paths set it, and both sync callbacks
    /// close it and set it back to null.
    /// </summary>
    DialogLoading dialogSyncing;
    /// <summary>
    /// Nothing resets this flag, so the navigation is wired only on the first Update of this
    /// component's life, not on each later enable.
    /// </summary>
    bool issetnavigation = false;

    void OnEnable()
    {
        gameManager = FindObjectOfType<GameManager>();
        // Hiding the multiplay button here keeps it out of the navigation cycle built in Update,
        // because that search skips inactive objects.
        multiplayButton.SetActive(false);
        gameVersionButton.SetActive(false);

        // A code with no matching case leaves the sprite as it already was.
        switch (GameConfigs.ROMLanguageCode)
        {
            case "EN":
                gameVersionButtonIMG.sprite = sprite_en;
                break;
            case "FR":
                gameVersionButtonIMG.sprite = sprite_fr;
                break;
            case "ES":
                gameVersionButtonIMG.sprite = sprite_es;
                break;
            case "DE":
                gameVersionButtonIMG.sprite = sprite_de;
                break;
            case "US":
                gameVersionButtonIMG.sprite = sprite_us;
                break;
            case "EU":
                gameVersionButtonIMG.sprite = sprite_eu;
                break;
            case "JP":
                gameVersionButtonIMG.sprite = sprite_jp;
                break;
        }
    }

    static Dictionary<string, int> beh = new Dictionary<string, int>();

    void Update()
    {
        // Links the active buttons of the multiplay button's parent panel into a ring, in
        // hierarchy order.
        if (!issetnavigation)
        {
            var panel = multiplayButton.transform.parent.gameObject;
            issetnavigation = true;
            // The false argument returns only active Buttons, which includes the panel's own
            // Button if it has one.
            var btns = panel.GetComponentsInChildren<Button>(false);
            // Sets up the inner buttons; the two ends are set below so they wrap. With buttons A,
            // B, C: B gets left A and right C, A gets left C and right B, and C gets left B and
            // right A.
            for (int i = 1; i < btns.Length - 1; i++)
            {
                var navigation = btns[i].navigation;
                navigation.selectOnRight = btns[i + 1];
                navigation.selectOnLeft = btns[i - 1];
                btns[i].navigation = navigation;
            }
            var firstNavigation = btns[0].navigation;
            firstNavigation.selectOnLeft = btns[btns.Length - 1];
            firstNavigation.selectOnRight = btns[1];
            btns[0].navigation = firstNavigation;
            var lastNavigation = btns[btns.Length - 1].navigation;
            lastNavigation.selectOnLeft = btns[btns.Length - 2];
            lastNavigation.selectOnRight = btns[0];
            btns[btns.Length - 1].navigation = lastNavigation;
            // Gives the first button focus so controller input starts from a selected button.
            EventSystemV2.ESV2.SetSelectedGameObject(btns[0].gameObject);
        }
    }

    private void onButtonDoneClicked(GameObject sender)
    {
        gameManager.ModePlay = GameManager.PlayingMode.Single;
        gameManager.MainMenuScene.StartPhoenix();
    }

    public void OnSinglePlayClicked()
    {
        // Shared lock across the main menu; a second click within the lock window is ignored.
        if (gameManager.MainMenuScene.lockAllButtons) {
            return;
        }

        gameManager.MainMenuScene.lockAllButtons = true;

        // Offline players and no-ads accounts start at once. Everyone else gets
        // ShowNewGameInterstitialAd, and this method sets no play mode on that path.
        if (!NetworkManager.Instance.IsConnect || AccountManager.Instance.IsNoAdsVersion (GameConfigs.indexGame)) {
            gameManager.ModePlay = GameManager.PlayingMode.Single;
            gameManager.MainMenuScene.StartPhoenix ();
        } else {
            gameManager.MainMenuScene.ShowNewGameInterstitialAd (null);
        }

        // Releases the lock 0.5 seconds later, whichever branch ran.
        gameManager.MainMenuScene.CallActionDelay (() => {
            gameManager.MainMenuScene.lockAllButtons = false;
        }, 0.5f);
    }

    public void OnMultiplayPlayClicked()
    {
        if (Network.player.ipAddress != string.Empty && Network.player.ipAddress != "0.0.0.0")
        {
            gameManager.DIALOG_OPENER.OpenDialog(prefabDialogMultiplayer, "LOCAL");
        }
        else
        {
            this.GameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_CREATEJOIN_CONTENT_NO_INTERNET"), false);
        }
    }

    public void OnLoadButtonClicked(string data = null)
    {
        gameManager.ModePlay = GameManager.PlayingMode.Single;

        // Passes this method as the retry action, which is why it takes an unused string
        // parameter.
        if (!NetworkManager.Instance.IsConnect)
        {
            this.GameManager.CreateNoInternetSignInRequiredDialog(OnLoadButtonClicked);
            return;
        }

        if (!AccountManager.Instance.IsAuthenticated)
        {
            ServicesManager.Instance.ShowRequiredSignIn();
            return;
        }

        if (AccountManager.Instance.IsSaveSyncing)
        {
            // The syncing wait is set up only when no general loading dialog is open; otherwise
            // the click does nothing more.
            if (GameManager.mLoadingDialog == null)
            {
                // _OnSaveSyncSuccess or _OnSaveSyncFail picks up the flow later, with 15f passed
                // as the last argument.
                AccountManager.Instance.RegisterSaveSyncingCallback(_OnSaveSyncSuccess, _OnSaveSyncFail, 15f);
                if(GameManager.mLoadingDialog != null)
                {
                    GameManager.mLoadingDialog.FinishedLoading(string.Empty);
                    GameManager.mLoadingDialog = null;
                }
                // Closes any earlier syncing dialog before replacing the reference, so only one
                // stays on screen.
                if(dialogSyncing != null)
                {
                    dialogSyncing.FinishedLoading(string.Empty);
                }
                dialogSyncing = gameManager.CreateLoadingDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_SAVE_SYNCING"));
                // Hides the dialog's button, so the player waits for a sync callback rather than
                // closing it.
                dialogSyncing.SetActiveButton(false);
            }


        }
        else
        {
            _ShowDialogLoadSave();
        }
    }

    public void OnGameVersionButtonClicked(string data = null)
    {
        this.GameManager.DIALOG_OPENER.OpenDialog(prefabDialogGameVersion, data);
    }

    private void _ShowDialogLoadSave(string data = null)
    {
        // Cleared before opening, so the "continue" choice after a failed sync also lowers the
        // flag. Later load clicks then skip the syncing wait.
        AccountManager.Instance.IsSaveSyncing = false;
        gameManager.DIALOG_OPENER.OpenDialog(prefabDialogSaveLoad, "load");
    }

    private void _OnSaveSyncSuccess()
    {
        // Closes and drops the syncing dialog before opening the save/load dialog.
        dialogSyncing.FinishedLoading(null);
        dialogSyncing = null;
        _ShowDialogLoadSave();
    }

    private void _OnSaveSyncFail(AccountManager.ESaveSyncingError error)
    {
        dialogSyncing.FinishedLoading(null);
        dialogSyncing = null;

        string btnTextTryAgain = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_TRY_AGAIN");
        string btnTextContinue = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_CONTINUE");

        // Timeout and other errors differ only in title and message. Both offer "try again"
        // (_OnClickSyncAgain) or "continue" (open the save/load dialog anyway).
        if (error == AccountManager.ESaveSyncingError.TIMEOUT)
        {
            string title = MyLocalizationManager.LoadKey("_DIALOG_TITLE_SAVE_SYNCING_TIMEOUT");
            string message = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_SAVE_SYNCING_TIMEOUT");
            gameManager.CreateYesNoDialog(string.Empty, title, message, btnTextTryAgain, btnTextContinue, _OnClickSyncAgain, _ShowDialogLoadSave);
        }
        else
        {
            string title = MyLocalizationManager.LoadKey("_DIALOG_TITLE_SAVE_SYNCING_ERROR");
            string message = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_SAVE_SYNCING_ERROR");
            gameManager.CreateYesNoDialog(string.Empty, title, message, btnTextTryAgain, btnTextContinue, _OnClickSyncAgain, _ShowDialogLoadSave);
        }
    }

    private void _OnClickSyncAgain(string data = null)
    {
        // If IsSaveSyncing is already false after SyncSave, nothing more happens here and the
        // save/load dialog is not opened.
        AccountManager.Instance.SyncSave();

        if(AccountManager.Instance.IsSaveSyncing)
        {
            AccountManager.Instance.RegisterSaveSyncingCallback(_OnSaveSyncSuccess, _OnSaveSyncFail, 15f);
            if (GameManager.mLoadingDialog != null)
            {
                GameManager.mLoadingDialog.FinishedLoading(string.Empty);
                GameManager.mLoadingDialog = null;
            }
            if (dialogSyncing != null)
            {
                dialogSyncing.FinishedLoading(string.Empty);
            }
            dialogSyncing = gameManager.CreateLoadingDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_SAVE_SYNCING"));
            dialogSyncing.SetActiveButton(false);
        }
    }
}
