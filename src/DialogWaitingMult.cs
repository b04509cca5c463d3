/*
 * Runs the multiplayer waiting dialog as a small state machine fed by JSON strings. Each state
 * (Pause, Waiting, Interrupt, WrongRom) arrives through OnLoaded, either directly, from the
 * CurrentStateDialog setter, or from ChangetoWaitingDialog. OnLoaded rewires the buttons, builds
 * the title text and may start a countdown. Update redraws that countdown from the format string
 * OnLoaded built, and at zero it closes the dialog and fires a quit callback once. The quit
 * callbacks are cleared after use, so each one fires at most once per assignment. A numeric room
 * code can be shown in base 36 and shared through an Android send intent.
 */
using UnityEngine;
using UnityEngine.UI;
using MyClasses;
using System;
using System.Collections;
using Fabric.Internal.ThirdParty.MiniJSON;
using Zenject;
using CaldeZa;

public class DialogWaitingMult : BaseGameDialog
{
	[SerializeField] Text titleText;
	[SerializeField] GameObject IconLoading;
	[SerializeField] Text doneText;
	[SerializeField] Button btnDone;
    [SerializeField] Button btnRetry;
    [SerializeField] Button btnInvite;
    [SerializeField] Image imgRetryLoading;

    [Inject]
    CaldeZa.PhoenixSDK Sdk;

    /// <summary>
    /// The 36 digits for EncodeBase36: '0'–'9' give values 0–9 and 'a'–'z' give 10–35.
    /// </summary>
    const string CharList = "0123456789abcdefghijklmnopqrstuvwxyz";

    bool enableTimeOut = false;
    long startTime = 0;
    DIALOGWAITINSTATE Statedialog;
    /// <summary>
    /// Setting a state redraws the dialog through OnLoaded with a JSON carrying only "state". With
    /// no "enabletimeout" the countdown is off, and a Waiting redraw keeps the previous RoomCode.
    /// For a value outside the four cases the JSON stays empty, and OnLoaded then does only its
    /// base work.
    /// </summary>
    public DIALOGWAITINSTATE CurrentStateDialog
    {
        get { return Statedialog; }
        set
        {
            Statedialog = value;
            String json = string.Empty;
            switch (Statedialog)
            {
                case DIALOGWAITINSTATE.INTERRUPT:
                    json = "{\"state\":\"Interrupt\"}";
                    break;
                case DIALOGWAITINSTATE.PAUSE:
                    json = "{\"state\":\"Pause\"}";
                    break;
                case DIALOGWAITINSTATE.WAITING:
                    json = "{\"state\":\"Waiting\"}";
                    break;
                case DIALOGWAITINSTATE.WRONGROM:
                    json = "{\"state\":\"WrongRom\"}";
                    break;
            }
            OnLoaded(json);
        }
    }

    public void ChangetoWaitingDialog(string roomcode, bool encode = true, bool enabletimeout = true, int timeoutinsec = 0)
    {
        Statedialog = DIALOGWAITINSTATE.WAITING;
        // encode and enabletimeout go in as quoted bool.ToString() values ("True"/"False"), which
        // OnLoaded compares in those forms. The timeout goes in as a bare number, so the parser
        // returns it as a long for the cast in OnLoaded.
        string json = "{\"state\":\"Waiting\",\"room-code\":\"" + roomcode + "\",\"encode\":\"" + encode.ToString() + "\",\"enabletimeout\":\"" + enabletimeout.ToString() + "\",\"timeout\":" + timeoutinsec + "}";
        OnLoaded(json);
    }

    public Action<string> OnQuitClickCB;
    public Action<string> OnQuitServerClickCB;
    public Action<string> OnRetryClickCB;
    string RoomCode = string.Empty;
    /// <summary>
    /// Countdown length in seconds; OnLoaded sets it back to 60 when no positive "timeout" is
    /// given.
    /// </summary>
    long MaxTimeWaiting = 60;
    long timeSpent = 0;
    bool isAllowRetry = true;
    /// <summary>
    /// Title format with {0} for the seconds left, rebuilt by OnLoaded and empty until then.
    /// </summary>
    string formatWaitingClient = string.Empty;
    void Start()
    {
        
	}

    void OnEnable()
    {
        this.formatWaitingClient = string.Empty;
    }
    void Update()
    {
        if (enableTimeOut)
        {
            // Whole seconds since startTime, rounded down by integer division. With MaxTimeWaiting
            // 60 and 12.7 s elapsed, timeSpent is 12 and the title shows 48.
            timeSpent = (DateTime.Now.Ticks - startTime) / TimeSpan.TicksPerSecond;
            if (timeSpent < MaxTimeWaiting)
            {
                titleText.text = string.Format(this.formatWaitingClient, (MaxTimeWaiting - timeSpent).ToString());
            }
            else
            {
                // At zero the quit callback is preferred; the server-quit callback runs only if no
                // quit callback is set. Both are then cleared so a later frame cannot fire them
                // again.
                OnCloseClicked(NO_SFX);
                if(OnQuitClickCB != null)
                {
                    OnQuitClickCB(string.Empty);
                } 
                else if (OnQuitServerClickCB != null)
                {
                    OnQuitServerClickCB(string.Empty);
                }
                OnQuitClickCB = null;
                OnQuitServerClickCB = null;
            }
        }
    }

    public override void OnLoaded(string data)
    {
        // Back-button closing is switched off before the base load on every state change.
        CanBeClosedByPhysicalBackBtn = false;
        base.OnLoaded(data);

        if (!string.IsNullOrEmpty(data))
        {
            IDictionary deserialized = Json.Deserialize(data) as IDictionary;
            if(deserialized != null)
            {
                // Old listeners are removed on each load, so repeated state changes do not stack
                // click handlers. The invite button starts hidden, and only Waiting in online mode
                // shows it.
                btnDone.onClick.RemoveAllListeners();
                btnRetry.onClick.RemoveAllListeners();
                btnInvite.onClick.RemoveAllListeners();
                btnInvite.gameObject.SetActive(false);
                if (deserialized.Contains("state"))
                {
                    if ((string)deserialized["state"] == "Pause")
                    {
                        IconLoading.SetActive(true);
                        btnRetry.gameObject.SetActive(false);
                        // Only the exact string "True" starts the countdown; anything else clears
                        // the format so that only the waiting text is shown.
                        if (deserialized.Contains("enabletimeout") && (string)deserialized["enabletimeout"] == "True")
                        {
                            enableTimeOut = true;
                            this.formatWaitingClient = MyLocalizationManager.LoadKey("_DIALOG_WAITING_MULTI_CONTENT_WAITING_2") + "<color=#3FA3F7FF>(-{0}s)</color>\n<size="+ 52 + "> </size>";
                            // The parser returns JSON integers as long, hence the cast; a missing,
                            // zero or negative value falls back to 60 seconds.
                            if (deserialized.Contains("timeout") && (long)deserialized["timeout"] > 0)
                            {
                                MaxTimeWaiting = (long)deserialized["timeout"];
                            }
                            else
                            {
                                MaxTimeWaiting = 60;
                            }
                            timeSpent = 0;
                            startTime = DateTime.Now.Ticks;
                        }
                        else
                        {
                            enableTimeOut = false;
                            this.formatWaitingClient = string.Empty;
                        }
                        this.formatWaitingClient += MyLocalizationManager.LoadKey("_DIALOG_WAITING_MULTI_CONTENT_WAITING_1");
                        titleText.text = this.formatWaitingClient;
                        btnDone.onClick.AddListener(() => OnQuitClick());
                        Statedialog = DIALOGWAITINSTATE.PAUSE;
                    }
                    else if ((string)deserialized["state"] == "Waiting")
                    {
                        IconLoading.SetActive(false);
                        btnRetry.gameObject.SetActive(false);
                        if (deserialized.Contains("enabletimeout") && (string)deserialized["enabletimeout"] == "True")
                        {
                            enableTimeOut = true;
                            this.formatWaitingClient = MyLocalizationManager.LoadKey("_DIALOG_WAITING_MULTI_CONTENT_WAITING_2") + "<color=#3FA3F7FF>(-{0}s)</color>\n<size=" + 52 + "> </size>";
                            if (deserialized.Contains("timeout") && (long)deserialized["timeout"] > 0)
                            {
                                MaxTimeWaiting = (long)deserialized["timeout"];
                            }
                            else
                            {
                                MaxTimeWaiting = 60;
                            }
                            timeSpent = 0;
                        }
                        else
                        {
                            enableTimeOut = false;
                            this.formatWaitingClient = string.Empty;
                        }
                        // Appends the waiting text with a {1} placeholder for the room code, next
                        // to the {0} countdown placeholder.
                        this.formatWaitingClient += MyLocalizationManager.LoadKey("_DIALOG_WAITING_MULTI_CONTENT_WAITING_3") + "\n <size=" + 52 +"><color=#FFE400FF>{1}</color></size>";
                        if (deserialized.Contains("room-code"))
                        {
                            string roomcode = deserialized["room-code"].ToString();
                            // This check is case-insensitive, unlike the "enabletimeout" one. A
                            // code that is not a valid UInt32 makes Parse throw.
                            if (deserialized.Contains("encode") && deserialized["encode"].ToString().ToLower().Equals("true"))
                            {
                                RoomCode = EncodeBase36(UInt32.Parse(roomcode));
                            }
                            else
                            {
                                RoomCode = roomcode;
                            }
                        }
                        // Fills only {1}: {0} is replaced by the literal "{0}" so that Update can
                        // still fill in the seconds. For example, "{0}s … {1}" with code "2s"
                        // becomes "{0}s … 2s".
                        this.formatWaitingClient = string.Format(this.formatWaitingClient, "{0}", this.RoomCode.ToString());
                        // Set whether or not the countdown is on, so every Waiting load restarts
                        // the clock.
                        startTime = DateTime.Now.Ticks;
                        titleText.text = string.Format(this.formatWaitingClient, MaxTimeWaiting.ToString());
                        btnDone.onClick.AddListener(() => OnQuitSeverClick());
                        if(gameManager == null)
                        {
                            gameManager = FindObjectOfType<GameManager>();
                        }
                        // Only the online mode offers an invite link; local play keeps the button
                        // hidden.
                        if (gameManager.ModePlay == GameManager.PlayingMode.Multiplayer_Online)
                        {
                            btnInvite.gameObject.SetActive(true);
                            btnInvite.onClick.AddListener(() => OnInviteClick());
                        }
                        Statedialog = DIALOGWAITINSTATE.WAITING;
                    }
                    else if ((string)deserialized["state"] == "Interrupt")
                    {
                        IconLoading.SetActive(false);
                        btnRetry.gameObject.SetActive(true);
                        enableTimeOut = false;
                        if (gameManager == null)
                        {
                            gameManager = FindObjectOfType<GameManager>();
                        }

                        // In any mode other than these two, the title keeps its previous text.
                        if (gameManager.ModePlay == GameManager.PlayingMode.Multiplayer_Local)
                        {
                            titleText.text = "\n" + MyLocalizationManager.LoadKey("_DIALOG_WAITING_MULTI_CONTENT_DISCONNECT") + "\n";
                        }
                        else if (gameManager.ModePlay == GameManager.PlayingMode.Multiplayer_Online)
                        {
                            titleText.text = "\n" + MyLocalizationManager.LoadKey("_DIALOG_WAITING_MULTI_ONLINE_CONTENT_DISCONNECT") + "\n";
                        }
                        btnDone.onClick.AddListener(() => OnQuitSeverClick());
                        btnRetry.onClick.AddListener(() => OnRetryClick());
                        Statedialog = DIALOGWAITINSTATE.INTERRUPT;
                    }
                    else if ((string)deserialized["state"] == "WrongRom")
                    {
                        IconLoading.SetActive(false);
                        btnRetry.gameObject.SetActive(false);
                        enableTimeOut = false;
                        titleText.text = "\n" + MyLocalizationManager.LoadKey("_DIALOG_WAITING_MULTI_CONTENT_WRONGROM") + "\n";
                        btnDone.onClick.AddListener(() => OnQuitClick());
                        Statedialog = DIALOGWAITINSTATE.WRONGROM;
                    }
                }
            }
            // Runs only for non-empty data, including JSON that failed to parse or had no "state".
            ControlNavigationHandler.Instance.SetNewStateName(this.gameObject);
        }
    }

    void OnInviteClick()
    {
        // Shares the generated link as plain text through an Android ACTION_SEND intent started
        // from Unity's current activity, so the player picks the app to send it with. The Java
        // classes used here exist only on Android.
        string link = Sdk.GenerateLinkInviteToJoinRoom(RoomCode);
        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        // setup intent
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
        intentObject.Call<AndroidJavaObject>("setType", "text/plain");
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), link);
        // fetch current activity instance from unity
        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity.Call("startActivity", intentObject);
    }

    void OnRetryClick()
    {
        // Together with the 2-second delay below, this blocks further retries and shows a spinner
        // until the delay ends. The callback runs after the re-enable is scheduled.
        if (!isAllowRetry) { return; }

        if (OnRetryClickCB != null)
        {
            isAllowRetry = false;
            imgRetryLoading.gameObject.SetActive(true);
            btnRetry.interactable = false;
            CallActionDelay(()=> 
            {
                imgRetryLoading.gameObject.SetActive(false);
                btnRetry.interactable = true;
                isAllowRetry = true;
            }, 2f);
            OnRetryClickCB("retry");
        }
    }

    public void FinishWaiting()
    {
        // Closes the dialog without calling either quit callback, and clears them so a pending
        // countdown finds nothing to fire.
        OnCloseClicked(NO_SFX);
        OnQuitClickCB = null;
        OnQuitServerClickCB = null;
    }

    void OnQuitClick()
    {
        // The dialog closes first; the callback then runs once and is dropped.
        OnCloseClicked(NO_SFX);
        if (OnQuitClickCB != null)
        {
            OnQuitClickCB("quit");
            OnQuitClickCB = null;
        }
    }

    void OnQuitSeverClick()
    {
        OnCloseClicked(NO_SFX);
        if (OnQuitServerClickCB != null)
        {
            OnQuitServerClickCB("serverquit");
            OnQuitServerClickCB = null;
        }
    }

    void OnDestroy()
    {
        // Dropping the retry callback ends the reference from this dialog to whoever set it.
        OnRetryClickCB = null;
    }

    /// <summary>
    /// Takes remainders by 36 from the least significant digit, filling the buffer from its end.
    /// For example, 100 gives 100 % 36 = 28 ('s'), then 2 ('2'), so the result is "2s". Zero gives
    /// "0", because the loop body always runs once. The largest uint needs 7 characters, well
    /// within the 32-character buffer.
    /// </summary>
    public static string EncodeBase36(uint value)
    {
        const int size = 32;
        uint i = size;
        char[] buffer = new char[size];
        uint targetBase = (uint)CharList.Length;
        do
        {
            buffer[--i] = CharList[(int)(value % targetBase)];
            value = value / targetBase;
        }
        while (value > 0);
        // Copies only the filled tail of the buffer, from index i to the end.
        char[] result = new char[size - i];
        Array.Copy(buffer, i, result, 0, size - i);

        return new string(result);
    }
}
