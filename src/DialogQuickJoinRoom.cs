/*
 * Shows a waiting dialog for an online room: it counts down from 30 seconds and shows the room
 * code while waiting for another player to join. If the wait times out, the connection drops or
 * login fails, it switches to a retry state that shows a message. OnLoaded acts as the renderer
 * for both states. Data starting with "OnlineHost:" begins a fresh wait; any other data is handled
 * by whichever branch the state field selects, so callers set state before calling it. Update
 * drives the countdown, OnRetryClick requests a new machine, and OnMultiEvent moves through
 * connect, login and wait, then starts the game once the room is created.
 */
using System;
using CaldeZa;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class DialogQuickJoinRoom : BaseGameDialog
{
    public enum DIALOGSTATE
    {
        WAITING_PLAYER,
        RETRY
    }

    [Inject]
    private PhoenixSDK Sdk;

    [SerializeField]
    public Text txtContent;

    [SerializeField]
    public Text txtbtnNegative;

    [SerializeField]
    public GameObject btnRetry;

    [SerializeField]
    public GameObject ObLoading;

    private DIALOGSTATE state;

    private long startTime;

    private bool enableTimeOut;

    private long MaxTimeWaiting = 30L;

    private long timeSpent;

    private string roomcode;

    private string formatWaitingClient = string.Empty;

    public override void OnLoaded(string data)
    {
        base.OnLoaded(data);
        if (data.Contains("OnlineHost:"))
        {
            btnRetry.SetActive(value: false);
            // Takes everything after the first 11 characters, which is the length of
            // "OnlineHost:"; for example "OnlineHost:4821" gives "4821".
            roomcode = data.Substring(11);
            startTime = DateTime.Now.Ticks;
            timeSpent = 0L;
            // The template gets two placeholders: {0} for the remaining seconds and {1} for the
            // room code.
            formatWaitingClient = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_WAITING_MULTI_CONTENT_QUICKJOIN_1") + "<color=#3FA3F7FF>(-{0}s)</color>\n<size=" + 52 + "></size>";
            formatWaitingClient = formatWaitingClient + MyClasses.MyLocalizationManager.LoadKey("_ROOM_ID") + "\n <size=" + 52 + "><color=#FFE400FF>{1}</color></size>";
            // This fills {1} with the room code and puts "{0}" back in its own slot, which leaves
            // a template that Update can format with the countdown every frame.
            formatWaitingClient = string.Format(formatWaitingClient, "{0}", roomcode);
            txtContent.text = formatWaitingClient;
            txtbtnNegative.text = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_BUTTON_CANCEL");
            // STATUS_CHANGED is in this set because that event reports when the room has been
            // created.
            MultiplayerManager.Instance.addListeners(OnMultiEvent, MultiEvent.CONNECTING, MultiEvent.CONNECTION_SUCCESS, MultiEvent.CONNECTION_FAILED, MultiEvent.CONNECTION_LOST, MultiEvent.LOGIN_FAILED, MultiEvent.STATUS_CHANGED);
            enableTimeOut = true;
            state = DIALOGSTATE.WAITING_PLAYER;
        }
        else if (state == DIALOGSTATE.RETRY)
        {
            // In the retry state, data is a localization key for the message. That text has no
            // placeholders, so the countdown is switched off and only the retry and quit buttons
            // remain.
            formatWaitingClient = MyClasses.MyLocalizationManager.LoadKey(data);
            txtContent.text = formatWaitingClient;
            txtbtnNegative.text = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_BUTTON_QUIT");
            enableTimeOut = false;
            btnRetry.SetActive(value: true);
        }
        else if (state == DIALOGSTATE.WAITING_PLAYER)
        {
            // This branch is reached after a retry's LOGIN_SUCCESS with empty data, using the room
            // code taken from the login response. It restarts the clock and subscribes again with
            // the waiting-phase events, including STATUS_CHANGED.
            btnRetry.SetActive(value: false);
            startTime = DateTime.Now.Ticks;
            timeSpent = 0L;
            formatWaitingClient = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_WAITING_MULTI_CONTENT_QUICKJOIN_1") + "<color=#3FA3F7FF>(-{0}s)</color>\n<size=" + 52 + "></size>";
            formatWaitingClient = formatWaitingClient + MyClasses.MyLocalizationManager.LoadKey("_ROOM_ID") + "\n <size=" + 52 + "><color=#FFE400FF>{1}</color></size>";
            formatWaitingClient = string.Format(formatWaitingClient, "{0}", roomcode);
            txtContent.text = formatWaitingClient;
            txtbtnNegative.text = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_BUTTON_CANCEL");
            MultiplayerManager.Instance.addListeners(OnMultiEvent, MultiEvent.CONNECTING, MultiEvent.CONNECTION_SUCCESS, MultiEvent.CONNECTION_FAILED, MultiEvent.CONNECTION_LOST, MultiEvent.LOGIN_FAILED, MultiEvent.STATUS_CHANGED);
            enableTimeOut = true;
            state = DIALOGSTATE.WAITING_PLAYER;
        }
    }

    private void Update()
    {
        if (enableTimeOut)
        {
            // Integer division truncates to whole seconds; for example, 12.7 seconds elapsed gives
            // 12, which displays as "(-18s)".
            timeSpent = (DateTime.Now.Ticks - startTime) / TimeSpan.TicksPerSecond;
            if (timeSpent < MaxTimeWaiting)
            {
                txtContent.text = string.Format(formatWaitingClient, (MaxTimeWaiting - timeSpent).ToString());
                return;
            }
            // Timeout is switched off and the state set to RETRY before OnLoaded runs, so OnLoaded
            // takes the retry branch and Update does not fire this block again.
            enableTimeOut = false;
            state = DIALOGSTATE.RETRY;
            MultiplayerManager.Instance.removeListener(OnMultiEvent);
            MultiplayerManager.Instance.Disconnect();
            OnLoaded("_DIALOG_WAITING_MULTI_CONTENT_QUICKJOIN_2");
            ObLoading.SetActive(value: false);
        }
    }

    private void Start()
    {
        // If injection left the SDK unset, it falls back to searching the scene for one.
        if (Sdk == null)
        {
            Sdk = UnityEngine.Object.FindObjectOfType<PhoenixSDK>();
        }
    }

    /// <summary>
    /// Serves as both Cancel (while waiting) and Quit (in retry). Either way it unsubscribes,
    /// disconnects and closes the dialog.
    /// </summary>
    public void OnQuitClick()
    {
        MultiplayerManager.Instance.removeListener(OnMultiEvent);
        MultiplayerManager.Instance.Disconnect();
        OnCloseClicked(string.Empty);
    }

    public void OnRetryClick()
    {
        ObLoading.SetActive(value: true);
        // On success it subscribes with LOGIN_SUCCESS instead of STATUS_CHANGED, then passes the
        // lobby result to the manager. On failure, a non-null error message is used as the
        // localization key for a confirmation dialog.
        Sdk.CreateMachineRequest(GameConfigs.GameCode, GameConfigs.GameClientVersion.ToString(), delegate (LoobyDataResult result)
        {
            MultiplayerManager.Instance.addListeners(OnMultiEvent, MultiEvent.CONNECTING, MultiEvent.CONNECTION_SUCCESS, MultiEvent.CONNECTION_FAILED, MultiEvent.CONNECTION_LOST, MultiEvent.LOGIN_FAILED, MultiEvent.LOGIN_SUCCESS);
            MultiplayerManager.Instance.onLoobyResult(result);
        }, delegate (int code, string errmsg)
        {
            string msgKey = "_MESSAGE_MULTI_SERVER_ERROR";
            if (errmsg != null)
            {
                msgKey = errmsg;
            }
            gameManager.CreateConfirmationDialog(string.Empty, "Connection", MyClasses.MyLocalizationManager.LoadKey(msgKey));
            ObLoading.SetActive(value: false);
        });
    }

    public void OnMultiEvent(MultiEvent e, object data)
    {
        switch (e)
        {
            case MultiEvent.CONNECTION_SUCCESS:
                // Once connected, it logs in with the game code and client version; the result
                // comes back as LOGIN_SUCCESS or LOGIN_FAILED.
                MultiplayerManager.Instance.sendLogin(GameConfigs.GameCode, GameConfigs.GameClientVersion);
                break;
            case MultiEvent.CONNECTION_FAILED:
                // RETRY is set before OnLoaded so that OnLoaded shows this key as the retry
                // message.
                state = DIALOGSTATE.RETRY;
                MultiplayerManager.Instance.removeListener(OnMultiEvent);
                OnLoaded("_MESSAGE_CONNECTION_FAILED");
                ObLoading.SetActive(value: false);
                break;
            case MultiEvent.CONNECTION_LOST:
                state = DIALOGSTATE.RETRY;
                MultiplayerManager.Instance.removeListener(OnMultiEvent);
                MultiplayerManager.Instance.Disconnect();
                OnLoaded("_DIALOG_WAITING_MULTI_CONTENT_QUICKJOIN_2");
                ObLoading.SetActive(value: false);
                break;
            case MultiEvent.LOGIN_SUCCESS:
                {
                    ObLoading.SetActive(value: false);
                    // The listener is removed before OnLoaded adds it back with the waiting-phase
                    // event set, and the access code from the login response becomes the displayed
                    // room code.
                    state = DIALOGSTATE.WAITING_PLAYER;
                    MultiplayerManager.Instance.removeListener(OnMultiEvent);
                    proto.msg_system.LoginResponse loginResponse = (proto.msg_system.LoginResponse)data;
                    roomcode = loginResponse.accessCode;
                    OnLoaded(string.Empty);
                    break;
                }
            case MultiEvent.LOGIN_FAILED:
                {
                    ObLoading.SetActive(value: false);
                    string msgKey = "_MESSAGE_MULTI_SERVER_ERROR";
                    // When the event carries data, its text is used as the localization key;
                    // otherwise the generic server error key is used.
                    if (data != null)
                    {
                        msgKey = data.ToString();
                    }
                    state = DIALOGSTATE.RETRY;
                    MultiplayerManager.Instance.removeListener(OnMultiEvent);
                    OnLoaded(msgKey);
                    break;
                }
            case MultiEvent.STATUS_CHANGED:
                // Only MACHINE_ROOM_CREATED has an effect: it switches to online multiplayer mode,
                // stops listening and starts the game. Any other status is ignored.
                if (((proto.msg_system.MachineStatus)data).status == proto.msg_system.MachineStatusCode.MACHINE_ROOM_CREATED)
                {
                    gameManager.ModePlay = GameManager.PlayingMode.Multiplayer_Online;
                    MultiplayerManager.Instance.removeListener(OnMultiEvent);
                    gameManager.MainMenuScene.StartPhoenix();
                }
                break;
            case MultiEvent.CONNECTING:
                break;
        }
    }
}
