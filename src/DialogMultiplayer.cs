/*
 * Shows the multiplayer menu for online or local play and drives the online quick-join handshake.
 * OnOpen picks the mode from its data string, and ReLoadUI restyles the quick, create and join
 * buttons from the matching design list. A quick-join click asks the SDK for a lobby, registers
 * OnMultiEvent with MultiplayerManager and hands it the result. OnMultiEvent then sends the login
 * once connected, opens the next dialog on login success and starts the game when the machine
 * status reaches GAMEPLAY. IsQuickJoin carries which dialog to open from the click to the login
 * event, and the loading indicator stays up until an outcome event arrives.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using CaldeZa;
using Zenject;
using proto;
using ProtoBuf;
using proto.msg_play;
using proto.msg_system;
using System.Net.Sockets;
using MyClasses;

public class DialogMultiplayer : BaseGameDialog {
    #region Structure
    /// <summary>
    /// Look of one menu button, set in the inspector; BtnName selects which button ReLoadUI
    /// restyles and Textid is a localization key for its label.
    /// </summary>
    [System.Serializable]
    public struct ButtonDesign
    {
        public string BtnName;
        public string Textid;
        public Sprite Background;
        public Sprite Image;
    }
    /// <summary>
    /// NONE is only the starting value, because OnOpen replaces it with ONLINE or LOCAL; ReLoadUI
    /// and OnEnable treat NONE like LOCAL, while OnInfoClick shows nothing for it.
    /// </summary>
    private enum DialogMultiplayerType
    {
        ONLINE,
        LOCAL,
        NONE
    }
    #endregion

    /// <summary>
    /// Filled by Zenject when the container builds this dialog; Start falls back to a scene search
    /// when injection left it null.
    /// </summary>
    [Zenject.Inject]
    PhoenixSDK Sdk;

    #region Public Members
    public BaseGameDialog prefabDialogCreateJoin;
    public BaseGameDialog prefabDialogQuickJoinRoom;

    public GameObject QuickButton;
    public GameObject CreateButton;
    public GameObject JoinButton;
    public GameObject LoadingObject;
    public List<ButtonDesign> OnlineMultiplayerButtonDesignList;
    public List<ButtonDesign> LocalMultiplayerButtonDesignList;
    #endregion
    #region Private Members
    DialogMultiplayerType multiplayerType = DialogMultiplayerType.NONE;
    GameObject mCanvas;
    string filePath;
    DialogLoading dialogSyncing;
    /// <summary>
    /// Set when a quick-join lobby result is handed on, so that LOGIN_SUCCESS opens the quick-join
    /// room dialog instead of the create/join one; cleared once that dialog opens or when the
    /// request fails.
    /// </summary>
    bool IsQuickJoin = false;
    #endregion
    #region Public Methodss
    /// <summary>
    /// Any data other than the exact string "ONLINE", including null, selects local mode. Only the
    /// online branch turns the quick button on here; hiding it for local mode is done in OnEnable.
    /// </summary>
    public override void OnOpen(string data)
    {
        base.OnOpen(data);
        if (data == "ONLINE")
        {
            multiplayerType = DialogMultiplayerType.ONLINE;
            QuickButton.SetActive(true);
            ReLoadUI();
        }
        else
        {
            multiplayerType = DialogMultiplayerType.LOCAL;
            ReLoadUI();
        }

    }

    #endregion
    #region Private Methods
    /// <summary>
    /// Restyles buttons from the design list of the current mode, matching each entry's BtnName
    /// against three fixed names and skipping any other name. For an entry named "BtnJoin", the
    /// child "BtnJoin" under JoinButton gets Background, that child's "Image" child gets Image, and
    /// its "Label" child shows the localized text of Textid.
    /// </summary>
    private void ReLoadUI()
    {
        List<ButtonDesign> buttonList = null;
        switch (multiplayerType)
        {
            case DialogMultiplayerType.ONLINE:
                buttonList = OnlineMultiplayerButtonDesignList;
                break;
            default:
                buttonList = LocalMultiplayerButtonDesignList;
                break;
        }

        // A design list left unassigned in the inspector leaves the buttons as they are.
        if (buttonList != null)
        {
            for (int i = 0; i < buttonList.Count; i++)
            {
                GameObject go = null;
                if (buttonList[i].BtnName == "BtnQuick")
                    go = QuickButton.transform.Find("BtnQuick").gameObject;
                else if (buttonList[i].BtnName == "BtnCreate")
                    go = CreateButton.transform.Find("BtnCreate").gameObject;
                else if (buttonList[i].BtnName == "BtnJoin")
                    go = JoinButton.transform.Find("BtnJoin").gameObject;

                if (go)
                {
                    go.GetComponent<Image>().sprite = buttonList[i].Background;
                    GameObject goImage = go.transform.Find("Image").gameObject;
                    goImage.GetComponent<Image>().sprite = buttonList[i].Image;

                    GameObject GoLabel = go.transform.Find("Label").gameObject;
                    GoLabel.GetComponent<Text>().text = MyLocalizationManager.LoadKey(buttonList[i].Textid);
                }
            }
        }
    }

    /// <summary>
    /// Reapplies quick-button visibility and styling every time the dialog becomes active, using
    /// whatever mode was last set; before OnOpen has run the mode is NONE, which takes the local
    /// branch and hides the quick button.
    /// </summary>
    void OnEnable()
    {
        if (multiplayerType == DialogMultiplayerType.ONLINE)
        {
            QuickButton.SetActive(true);
            ReLoadUI();
        }
        else
        {
            QuickButton.SetActive(false);
            ReLoadUI();
        }
    }

    // Use this for initialization
    void Start()
    {
        if (Sdk == null)
        {
            Sdk = FindObjectOfType<PhoenixSDK>();
        }

    }

    #endregion
    #region Public Methods
    void onButtonDoneClicked(GameObject sender)
    {
    }

    /// <summary>
    /// Both modes share the title key and differ only in the body key, which is wrapped in blank
    /// lines.
    /// </summary>
    public void OnInfoClick()
    {
        if (multiplayerType == DialogMultiplayerType.LOCAL)
        {
            this.GameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_WAITING_MULTI_TITLE_HOWTO"), "\n"+MyLocalizationManager.LoadKey("_DIALOG_WAITING_MULTI_CONTAIN_HOWTO") +"\n", null);
        }
       else if (multiplayerType == DialogMultiplayerType.ONLINE)
        {
            this.GameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_WAITING_MULTI_TITLE_HOWTO"), "\n" + MyLocalizationManager.LoadKey("_DIALOG_WAITING_MULTI_ONLINE_CONTAIN_HOWTO") + "\n", null);
        }
    }
    #region QuickJoin
    /// <summary>
    /// Refuses the click while the main menu has locked all buttons. The loading indicator shown
    /// here stays visible until OnMultiEvent or the error callback below turns it off.
    /// </summary>
    public void OnQuickJoinClicked() {

        if (gameManager.MainMenuScene.lockAllButtons)
            return;
      
        LoadingObject.SetActive(true);
        Sdk.QuickJoinMachineRequest(
            GameConfigs.GameCode,
            GameConfigs.GameClientVersion.ToString(),
            (CaldeZa.LoobyDataResult result) => {
                    // The handler is subscribed to connection, login and status events before the
                    // lobby result is passed on, so events raised while MultiplayerManager
                    // processes it can reach OnMultiEvent.
                    MultiplayerManager.Instance.addListeners(new EventDelegate(OnMultiEvent),
                                                             MultiEvent.CONNECTING,
                                                             MultiEvent.CONNECTION_SUCCESS,
                                                             MultiEvent.CONNECTION_FAILED,
                                                             MultiEvent.CONNECTION_LOST,
                                                             MultiEvent.LOGIN_FAILED,
                                                             MultiEvent.LOGIN_SUCCESS,
                                                             MultiEvent.STATUS_CHANGED);
                                                            MultiplayerManager.Instance.onLoobyResult(result);
                               IsQuickJoin = true;
            },
            (int code, string errmsg) =>
            {
                // A non-null errmsg is itself passed to LoadKey as the key; the generic
                // server-error key is used only when no message is given.
                string strMsg = "_MESSAGE_MULTI_SERVER_ERROR";
                if (errmsg != null)
                {
                    strMsg = errmsg;
                }

                gameManager.CreateConfirmationDialog(string.Empty, "Connection", MyLocalizationManager.LoadKey(strMsg), null);
                LoadingObject.SetActive(false);
                IsQuickJoin = false;
            }
        );
    }

    #endregion

    #region CreateHost
    /// <summary>
    /// Does nothing while buttons are locked; otherwise it only schedules lockAllButtons to be
    /// cleared after a 0.5 delay through CallActionDelay.
    /// </summary>
    public void OnCreateHostClicked() { 
        if (gameManager.MainMenuScene.lockAllButtons)
            return;
        gameManager.MainMenuScene.CallActionDelay(delegate ()
        {
            gameManager.MainMenuScene.lockAllButtons = false;
        }, 0.5f);
    }

    void OnCancelCreateHost(string data = null) { 
    }

    #endregion

    #region JoinHost
    /// <summary>
    /// Same lock check and delayed unlock as OnCreateHostClicked; the data argument is not read.
    /// </summary>
    public void OnJoinHostClicked(string data = null) { 
        if (gameManager.MainMenuScene.lockAllButtons)
            return;
        gameManager.MainMenuScene.CallActionDelay(delegate ()
        {
            gameManager.MainMenuScene.lockAllButtons = false;
        }, 0.5f);
    }

    public void OnConfirmButtonClicked() {
    }
    #endregion

    #region MultiplayerManager
    /// <summary>
    /// Receives the events registered in OnQuickJoinClicked. Each outcome that ends the attempt
    /// (connection failed or lost, login success or failure, GAMEPLAY status) hides the loading
    /// indicator and calls removeListener for this handler; CONNECTING and other status codes leave
    /// both in place.
    /// </summary>
    public void OnMultiEvent(MultiEvent e, object data)
    {
        switch (e)
        {
            case MultiEvent.CONNECTING:
                break;

            case MultiEvent.CONNECTION_SUCCESS:
                // A connection alone opens nothing: the login with game code and client version
                // must succeed before the next dialog is shown.
                MultiplayerManager.Instance.sendLogin(GameConfigs.GameCode, GameConfigs.GameClientVersion);
                break;

            case MultiEvent.CONNECTION_FAILED:
                gameManager.CreateConfirmationDialog(string.Empty, "Connection", MyLocalizationManager.LoadKey("_MESSAGE_CONNECTION_FAILED"), null);
                MultiplayerManager.Instance.removeListener(new EventDelegate(OnMultiEvent));
                LoadingObject.SetActive(false);
                break;

            case MultiEvent.CONNECTION_LOST:
                gameManager.CreateConfirmationDialog(string.Empty, "Connection", MyLocalizationManager.LoadKey("_MESSAGE_CONNECTION_LOST"), null);
                MultiplayerManager.Instance.removeListener(new EventDelegate(OnMultiEvent));
                LoadingObject.SetActive(false);
                break;

            case MultiEvent.LOGIN_SUCCESS:
                LoadingObject.SetActive(false);
                // The data is cast directly to LoginResponse, so this event must carry one. The
                // access code is passed on as "OnlineHost:" plus the code, for example code 4821
                // gives "OnlineHost:4821".
                LoginResponse login_response = (LoginResponse)data;
                if (IsQuickJoin)
                {
                    this.GameManager.DIALOG_OPENER.OpenDialog(prefabDialogQuickJoinRoom, "OnlineHost:" + login_response.accessCode);
                    IsQuickJoin = false;
                }
                else
                {
                    this.GameManager.DIALOG_OPENER.OpenDialog(prefabDialogCreateJoin, "OnlineHost:" + login_response.accessCode);
                }
                MultiplayerManager.Instance.removeListener(new EventDelegate(OnMultiEvent));
                break;

            case MultiEvent.LOGIN_FAILED:
                LoadingObject.SetActive(false);
                // As in the quick-join error path, the text of a non-null payload is used as the
                // localization key.
                string strMsg = "_MESSAGE_MULTI_SERVER_ERROR";
                if (data != null)
                {
                    strMsg = data.ToString();
                }
                gameManager.CreateConfirmationDialog(string.Empty, "Connection", MyLocalizationManager.LoadKey(strMsg), null);
                MultiplayerManager.Instance.removeListener(new EventDelegate(OnMultiEvent));
                break;

            case MultiEvent.STATUS_CHANGED:
                // Only GAMEPLAY moves on: it sets the play mode to online multiplayer before
                // StartPhoenix, and DialogPause later reads that mode to show its countdown; any
                // other status is ignored.
                MachineStatus status = (MachineStatus)data;
                if (status.status == MachineStatusCode.GAMEPLAY)
                {
                    LoadingObject.SetActive(false);
                    gameManager.ModePlay = GameManager.PlayingMode.Multiplayer_Online;
                    MultiplayerManager.Instance.removeListener(new EventDelegate(OnMultiEvent));
                    gameManager.MainMenuScene.StartPhoenix(null);
                    
                }

                break;
        }
    }
    #endregion


    #endregion
}
