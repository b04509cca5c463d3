/*
 * Turns multiplayer connection and interruption events into dialog changes on the play scene, and
 * local menu and app-lifecycle events into pause, resume and disconnect requests. currentState
 * records the dialog last opened or the state last requested. Most branches act only when that
 * state differs, so a repeated event does not reopen the same dialog. Each event handler looks
 * PlayGameScene up again when the stored reference is null or destroyed. Both ways back to the
 * main menu disconnect first.
 */
using MyClasses;
using proto;
using proto.msg_system;
using UnityEngine;

public class PhoenixMultiEventHandle
{
    public enum StateEvent
    {
        PLAYING,
        PAUSE_MENU,
        WAITING_MENU,
        WAITTING_OTHER_PLAYER_DISCONECT_MENU,
        RETRY_FROM_DISCONECT_MENU
    }

    private const string LOG_TAG = "PhoenixMultiEventHandle";
    private PlayGameScene playgamescene;
    private MultiplayerManager multiplayerManager;
    private GameManager gameManager;

    /// <summary>
    /// Starts as PLAYING and changes only inside this class.
    /// </summary>
    private StateEvent currentState;

    public PhoenixMultiEventHandle(MultiplayerManager multiplayerManager)
    {
        // May find nothing if no PlayGameScene exists yet; the event handlers repeat the lookup.
        playgamescene = GameObject.FindObjectOfType<PlayGameScene>();
        gameManager = GameObject.FindObjectOfType<GameManager>();
        this.multiplayerManager = multiplayerManager;
        currentState = StateEvent.PLAYING;
    }

    public void OnMultiConnectionEvent(MultiEvent e, object data)
    {
        PhoenixDebug.Log(LOG_TAG, "OnMultiConnectionEvent:" + e);
        // Unity's bool test is false for both null and destroyed objects, so a reloaded scene gets
        // a fresh lookup.
        if (!playgamescene)
        {
            playgamescene = GameObject.FindObjectOfType<PlayGameScene>();
        }

        switch (e)
        {
            case MultiEvent.CONNECTING:
                break;
            case MultiEvent.CONNECTION_SUCCESS:
                MultiplayerManager.Instance.sendLogin(GameConfigs.GameCode, GameConfigs.GameClientVersion);
                break;
            case MultiEvent.CONNECTION_FAILED:
                // Failure and loss share one retry dialog, and this guard keeps repeated failures
                // from stacking dialogs. The state stays RETRY_FROM_DISCONECT_MENU until another
                // event or request changes it, for example a READY status.
                if (currentState != StateEvent.RETRY_FROM_DISCONECT_MENU)
                {
                    currentState = StateEvent.RETRY_FROM_DISCONECT_MENU;
                    playgamescene.CloseAllDialog();
                    playgamescene.ShowWaitingDialogWithRetry(string.Empty, OnBacktoMainMenu, OnRetryConnection);
                }

                break;
            case MultiEvent.CONNECTION_LOST:
                if (currentState != StateEvent.RETRY_FROM_DISCONECT_MENU)
                {
                    currentState = StateEvent.RETRY_FROM_DISCONECT_MENU;
                    playgamescene.CloseAllDialog();
                    playgamescene.ShowWaitingDialogWithRetry(string.Empty, OnBacktoMainMenu, OnRetryConnection);
                }

                break;
            case MultiEvent.LOGIN_FAILED:
                // Used when the server gives no reason; otherwise data's text becomes the message.
                // No state is set, so the dialog appears again on each failure.
                string errorMessage = "Exception in server-side";
                if (data != null)
                {
                    errorMessage = data.ToString();
                }

                playgamescene.CloseAllDialog();
                gameManager.CreateConfirmationDialog(string.Empty, "Connection", errorMessage,
                    OnBacktoMainMenu);
                break;
            case MultiEvent.STATUS_CHANGED:
                // data must be a MachineStatus here, or the cast throws. Statuses other than READY
                // are ignored.
                if (((MachineStatus) data).status == MachineStatusCode.READY)
                {
                    currentState = StateEvent.PLAYING;
                    MultiplayerManager.Instance.sendReady(); //must send ready when start connection
                    playgamescene.CloseWaitingDialog(string.Empty);
                }

                break;
        }
    }

    public void OnMultiInterruptionEvent(MultiEvent e, object data)
    {
        // Comparing the cloud state's owner with this player's id decides whether a pause shows
        // the waiting dialog or the settings menu.
        bool isOwner = multiplayerManager.cloudState.owner == multiplayerManager.playerId;
        PhoenixDebug.Log(LOG_TAG,
            "OnMultiInterruptionEvent:" + e + " -multiplayerManager.cloudState.status:" +
            multiplayerManager.cloudState.status + " -Owner:" + isOwner);
        if (!playgamescene)
        {
            playgamescene = GameObject.FindObjectOfType<PlayGameScene>();
        }

        switch (e)
        {
            case MultiEvent.PLAYER_PAUSED:
                // A non-owner in a paused session gets the waiting dialog with wattingSeconds; the
                // owner gets the settings menu instead.
                if (multiplayerManager.cloudState.status == MachineStatusCode.PAUSED &&
                    !isOwner) //not owner
                {
                    if (currentState != StateEvent.WAITING_MENU)
                    {
                        currentState = StateEvent.WAITING_MENU;
                        playgamescene.CloseAllDialog();
                        playgamescene.ShowWaitingDialog(string.Empty, OnBacktoMainMenu, true,
                            multiplayerManager.wattingSeconds);
                    }
                }
                else if (multiplayerManager.cloudState.status == MachineStatusCode.PAUSED)
                {
                    // Example: after SendRequest(ON_ENTER_PAUSE_MENU) has set PAUSE_MENU, a
                    // PLAYER_PAUSED arriving with isOwner true skips this block, so the open menu
                    // is not reopened.
                    if (currentState != StateEvent.PAUSE_MENU)
                    {
                        currentState = StateEvent.PAUSE_MENU;
                        playgamescene.CloseAllDialog();
                        playgamescene.OnSettingButtonClicked();
                    }
                }
                else
                {
                    // Any status other than PAUSED, such as PLAYING, reaching this event is shown
                    // as an error dialog and leaves currentState unchanged.
                    gameManager.CreateConfirmationDialog(string.Empty, "Error",
                        "Error with cloudState:" + multiplayerManager.cloudState.status + " owner:" +
                        multiplayerManager.cloudState.owner);
                }

                break;
            case MultiEvent.PLAYER_RESUMED:
                // The branch follows the cloud status rather than the event name. Only PLAYING
                // closes the waiting dialog; a status still PAUSED gets the same handling as
                // PLAYER_PAUSED.
                if (multiplayerManager.cloudState.status == MachineStatusCode.PLAYING)
                {
                    currentState = StateEvent.PLAYING;
                    playgamescene.CloseWaitingDialog(string.Empty);
                }
                else if (multiplayerManager.cloudState.status == MachineStatusCode.PAUSED &&
                         !isOwner) //not owner
                {
                    if (currentState != StateEvent.WAITING_MENU)
                    {
                        currentState = StateEvent.WAITING_MENU;
                        playgamescene.CloseAllDialog();
                        playgamescene.ShowWaitingDialog(string.Empty, OnBacktoMainMenu, true,
                            multiplayerManager.wattingSeconds);
                    }
                }
                else if (multiplayerManager.cloudState.status == MachineStatusCode.PAUSED)
                {
                    if (currentState != StateEvent.PAUSE_MENU)
                    {
                        currentState = StateEvent.PAUSE_MENU;
                        playgamescene.CloseAllDialog();
                        playgamescene.OnSettingButtonClicked();
                    }
                }
                else
                {
                    gameManager.CreateConfirmationDialog(string.Empty, "Error",
                        "Error with cloudState:" + multiplayerManager.cloudState.status + " owner:" +
                        multiplayerManager.cloudState.owner);
                }

                break;
            case MultiEvent.PLAYER_LEAVE:
                // Shows multiplayerManager.accessKey in the waiting dialog. The state holds until
                // a later event or request replaces it.
                if (currentState != StateEvent.WAITTING_OTHER_PLAYER_DISCONECT_MENU)
                {
                    currentState = StateEvent.WAITTING_OTHER_PLAYER_DISCONECT_MENU;
                    playgamescene.CloseAllDialog();
                    playgamescene.ShowWaitingDialogWithCode(multiplayerManager.accessKey, OnBacktoMainMenu, false,
                        true,
                        multiplayerManager.wattingSeconds);
                }

                break;
        }
    }

    public void SendRequest(MenuEvent menuEvent)
    {
        PhoenixDebug.Log(LOG_TAG, "SendRequest:" + menuEvent);
        switch (menuEvent)
        {
            case MenuEvent.ON_ENTER_PAUSE_MENU:
                // The state is set before the server answers, so opening the menu again sends no
                // second pause request.
                if (currentState != StateEvent.PAUSE_MENU)
                {
                    currentState = StateEvent.PAUSE_MENU;
                    // request pause
                    multiplayerManager.sendPause(PauseStatusCode.PAUSE_BY_USER);
                }

                break;
            case MenuEvent.ON_EXIT_PAUSE_MENU:
                // Resume is requested only from PAUSE_MENU, and currentState stays as is; it
                // becomes PLAYING when PLAYER_RESUMED reports PLAYING.
                if (currentState == StateEvent.PAUSE_MENU)
                {
                    // request resume
                    multiplayerManager.sendResume();
                }

                break;
            // Background and foreground requests skip the state check and are sent every time.
            case MenuEvent.ON_ENTER_BACKGROUND:
                // request pause
                multiplayerManager.sendPause(PauseStatusCode.PAUSE_BY_APP_BG);

                break;
            case MenuEvent.ON_ENTER_FOREGROUND:
                // request resume
                multiplayerManager.sendResume();

                break;
            case MenuEvent.ON_BACK_TO_MAINMENU:
                multiplayerManager.Disconnect(false);
                break;
        }
    }

    private void OnBacktoMainMenu(string customdata)
    {
        // Disconnects before switching to the MainMenu scene.
        multiplayerManager.Disconnect(false);
        playgamescene.sceneOpener.OpenScene("MainMenu");
    }

    private void OnRetryConnection(string customdata)
    {
        MultiplayerManager.Instance.Reconnect();
    }
}
