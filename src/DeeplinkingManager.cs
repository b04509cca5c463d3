/*
 * Turns incoming links into a request to join an online multiplayer room. Both callbacks reset the
 * request, read a "goto=multiplayer" command and a "room=" value, and then hand off to
 * ProcessDeeplinkRequest. Universal links are searched for "goto=" anywhere, while scheme links
 * must start with the app's own scheme and identifier. A join starts at once in the main menu.
 * Otherwise it waits for the "StartJoinOnlineMultiplayer" event and may switch scenes to reach the
 * menu. Once the server lookup succeeds, OnMultiEvent follows the connection through login to an
 * idle machine, and then starts the match.
 */
using System;
using DragonU3DSDK;
using MyClasses;
using CaldeZa;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

public class DeeplinkingManager : MonoBehaviour
{
    public enum Deeplink
    {
        NONE,
        INVITE,
        JOIN_MULTIPLAYER
    }

    [Inject]
    private ISceneController sceneController;
    [Inject]
    private GameManager gameManager;
    [Inject]
    private PhoenixSDK Sdk;

    Deeplink DeepLinkRequest = Deeplink.NONE;
    GameManager gamemanager;
    
    [SerializeField]
    GameObject ObLoading = null;

    /// <summary>
    /// The room id taken from the last link that named one. It is not cleared, but a later link
    /// without a room id starts no join.
    /// </summary>
    string roomId = string.Empty;

    private void Awake()
    {
        // Survives scene loads, because a join can be left waiting on an event while the scene
        // changes to the main menu.
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
    }

    void Update()
    {
    }

    public void OnUniversalLinkCallBack(string message)
    {
        string subMessage = message;
        string command = string.Empty;
        // Each link is a new request, so one that names no join does not repeat an earlier one.
        DeepLinkRequest = Deeplink.NONE;

        // Only a "goto=" with at least one character before it counts, so a message that begins
        // with "goto=" names no link.
        int index = subMessage.IndexOf("goto=");
        if (index > 0)
        {
            subMessage = subMessage.Substring(index + "goto=".Length, subMessage.Length - (index + "goto=".Length));
        
            index = subMessage.IndexOf("&");
            // The command runs up to the first "&" or to the end. From "multiplayer&room=42" it
            // takes "multiplayer".
            if (index > 0)
            {
                command = subMessage.Substring(0, index);
            }
            else
            {
                command = subMessage;
            }

            if (command == "multiplayer")
            {
                DeepLinkRequest = Deeplink.JOIN_MULTIPLAYER;
                // This skips the command and the "&" after it, which is one character more. A bare
                // "goto=multiplayer" leaves nothing, and so names no room.
                subMessage = subMessage.Length > command.Length ? subMessage.Substring(command.Length + 1, subMessage.Length - (command.Length + 1)) : string.Empty;
            
                if (subMessage.StartsWith("room="))
                {
                    // "room=42&x=1" gives the room id "42".
                    subMessage = subMessage.Substring("room=".Length, subMessage.Length - "room=".Length);
                
                    index = subMessage.IndexOf("&");
                    if (index > 0)
                    {
                        roomId = subMessage.Substring(0, index);
                    }
                    else
                    {
                        roomId = subMessage;
                    }
                }
                else
                {
                    // A multiplayer command with no "room=" right after it cancels the join set
                    // just above.
                    DeepLinkRequest = Deeplink.NONE;
                }
            }
        }
        else
        {
            DeepLinkRequest = Deeplink.NONE;
        }

        ProcessDeeplinkRequest();
    }

    public void OnDeepLinkCallBack(string message)
    {
        string subMessage = message;
        string command = string.Empty;
        // Each link is a new request, so one that names no join does not repeat an earlier one.
        DeepLinkRequest = Deeplink.NONE;

        string AppCode = Application.identifier;
        
        string targetURL = "dorbetor://" + AppCode;

        if (subMessage.StartsWith(targetURL))
        {
            // The +1 skips the one separator character after the scheme and identifier; the bare
            // scheme and identifier leave nothing.
            subMessage = subMessage.Length > targetURL.Length ? subMessage.Substring(targetURL.Length+1, subMessage.Length - (targetURL.Length+1)) : string.Empty;
            
            // Unlike the universal-link path, "goto=" must come straight after the separator
            // rather than anywhere in the text.
            if (subMessage.StartsWith("goto="))
            {
                subMessage = subMessage.Substring("goto=".Length, subMessage.Length - "goto=".Length);
                
                int index = subMessage.IndexOf("&");
                if (index > 0)
                {
                    command = subMessage.Substring(0, index);
                }
                else
                {
                    command = subMessage;
                }

                if (command == "multiplayer")
                {
                    DeepLinkRequest = Deeplink.JOIN_MULTIPLAYER;
                    // The same step as in the universal-link path drops the command and its "&". A
                    // bare "goto=multiplayer" leaves no room.
                    subMessage = subMessage.Length > command.Length ? subMessage.Substring(command.Length + 1, subMessage.Length - (command.Length + 1)) : string.Empty;
                
                    if (subMessage.StartsWith("room="))
                    {
                        subMessage = subMessage.Substring("room=".Length, subMessage.Length - "room=".Length);
                    
                        index = subMessage.IndexOf("&");
                        if (index > 0)
                        {
                            roomId = subMessage.Substring(0, index);
                        }
                        else
                        {
                            roomId = subMessage;
                        }
                    }
                    else
                    {
                        // Here too, a multiplayer command without "room=" right after it becomes
                        // no request.
                        DeepLinkRequest = Deeplink.NONE;
                    }
                }
            }
        }
        else
        {
            DeepLinkRequest = Deeplink.NONE;
        }

        ProcessDeeplinkRequest();
    }

    /// <summary>
    /// Only JOIN_MULTIPLAYER acts. NONE falls through the switch and does nothing.
    /// </summary>
    void ProcessDeeplinkRequest()
    {
        string sceneName = SceneManager.GetActiveScene().name;

        switch (DeepLinkRequest)
        {
            case Deeplink.JOIN_MULTIPLAYER:
            {
                if (sceneName == "MainMenu")
                {
                    StartJoinOnlineMultiplayerRequest();
                }
                else
                {
                    // Outside the main menu, the join is deferred until the
                    // "StartJoinOnlineMultiplayer" event is triggered.
                    EventManager.StartListening("StartJoinOnlineMultiplayer",StartJoinOnlineMultiplayerRequest);
                    
                    // From Loading or Game it also moves to MainMenu. In any other scene it only
                    // waits.
                    if (sceneName == "Loading" || sceneName == "Game")
                    {
                        sceneController.ChangeScene("MainMenu");
                    }
                }
                break;
            }
        }
    }

    void StartJoinOnlineMultiplayerRequest()
    {
        // The match starts from a game's main menu: before one exists (the cover list), the join keeps waiting for its event.
        if (gameManager.MainMenuScene == null) return;
        // Looks up the machine for the stored roomId. On success, it subscribes OnMultiEvent to
        // the six connection events before passing the result on, so no event is missed. On
        // failure, a non-null errmsg is used as the localization key instead of the generic server
        // error.
        Sdk.FindMachineRequest(GameConfigs.GameCode, GameConfigs.GameClientVersion.ToString(), roomId,
            result =>
            {
                MultiplayerManager.Instance.addListeners(OnMultiEvent, MultiEvent.CONNECTING,
                    MultiEvent.CONNECTION_SUCCESS, MultiEvent.CONNECTION_FAILED, MultiEvent.CONNECTION_LOST,
                    MultiEvent.LOGIN_FAILED, MultiEvent.STATUS_CHANGED);
                MultiplayerManager.Instance.onLoobyResult(result);
            },
            (code , errmsg)=> {
                string msgKey = "_MESSAGE_MULTI_SERVER_ERROR";
                if(errmsg != null)
                    msgKey = errmsg;
                gameManager.CreateConfirmationDialog(string.Empty, "Connection", MyLocalizationManager.LoadKey(msgKey));
            });
        
        // Once a request has been sent, it drops the event listener so that a later trigger does
        // not start a second join.
        EventManager.StopListening("StartJoinOnlineMultiplayer", StartJoinOnlineMultiplayerRequest);
    }

    /// <summary>
    /// CONNECTING is ignored. Each failure shows a dialog and unsubscribes. A status that is not
    /// Idle keeps the listener attached for the next change.
    /// </summary>
    public void OnMultiEvent(MultiEvent e, object data)
    {
        switch (e)
        {
            case MultiEvent.CONNECTING:
                break;
            case MultiEvent.CONNECTION_SUCCESS:
                MultiplayerManager.Instance.sendLogin(GameConfigs.GameCode, GameConfigs.GameClientVersion);
                break;
            case MultiEvent.CONNECTION_FAILED:
                gameManager.CreateConfirmationDialog(string.Empty, "Connection",
                    MyLocalizationManager.LoadKey("_MESSAGE_CONNECTION_FAILED"));
                MultiplayerManager.Instance.removeListener(OnMultiEvent);
                break;
            case MultiEvent.CONNECTION_LOST:
                gameManager.CreateConfirmationDialog(string.Empty, "Connection",
                    MyLocalizationManager.LoadKey("_MESSAGE_CONNECTION_LOST"));
                MultiplayerManager.Instance.removeListener(OnMultiEvent);
                break;
            case MultiEvent.LOGIN_FAILED:
                // A non-null data value is shown as a localization key. Otherwise the generic
                // server error is shown.
                string errmsg = "_MESSAGE_MULTI_SERVER_ERROR";
                if (data != null)
                    errmsg = data.ToString();
                gameManager.CreateConfirmationDialog(string.Empty, "Connection", MyLocalizationManager.LoadKey(errmsg));
                MultiplayerManager.Instance.removeListener(OnMultiEvent);
                break;
            case MultiEvent.STATUS_CHANGED:
                proto.msg_system.MachineStatus status = (proto.msg_system.MachineStatus) data;
                // Only an Idle machine starts the match. The play mode is set before StartPhoenix,
                // and the listener is removed so later status changes do nothing.
                if (status.status == proto.msg_system.MachineStatusCode.Idle)
                {
                    gameManager.ModePlay = GameManager.PlayingMode.Multiplayer_Online;
                    MultiplayerManager.Instance.removeListener(OnMultiEvent);
                    gameManager.MainMenuScene.StartPhoenix(null);
                }
                break;
        }
    }
}
