/*
 * Runs one multiplayer room dialog in four modes chosen by the string given to OnOpen: joining or
 * hosting, each either local or online. OnOpen shows the host panel (room code display) or the
 * join panel (code input), and points confirmAction at the handler for that mode, which
 * OnConfirmButtonClicked later calls. The online modes subscribe OnMultiEvent to the multiplayer
 * manager. The online host subscribes at open, and an online join subscribes once its room lookup
 * succeeds. The connection events then drive the loading overlay, the login, the error dialogs and
 * the start of the match. Closing through OnCloseClicked runs DestroyedClientServer, which drops
 * that subscription.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using proto.msg_system;
using CaldeZa;

public class DiaLogCreateJoinHost : BaseGameDialog
{
	/// <summary>
	/// Digits 0 to 9 come first, then a to z, so a character's index is its value in base 36.
	/// EncodeBase36 and DecodeBase36 both rely on this.
	/// </summary>
	const string CharList = "0123456789abcdefghijklmnopqrstuvwxyz";

	private enum DialogHostType
	{
		CLIENT,
		HOST,
		NONE
	}

	private enum DialogMultiplayerType
	{
		ONLINE,
		LOCAL,
		NONE
	}

	/// <summary>
	/// OnOpen sets both fields for the chosen mode; they stay NONE until a mode string is matched.
	/// </summary>
	private DialogHostType hostType = DialogHostType.NONE;
	private DialogMultiplayerType multiplayerType = DialogMultiplayerType.NONE;

    [SerializeField]
	GameObject ObCreateHost;

	[SerializeField]
	GameObject ObJoinHost;
	public Text generatedRoomCode;
	public InputField inputRoomCode;
	[SerializeField]
	Button btnConfirm;
	[SerializeField]
	GameObject ObbtnClose;
	Image btnConfirmImg;
	[SerializeField]
	GameObject ObLoading;
	/// <summary>
	/// OnConfirmButtonClicked runs this handler. It stays null until OnOpen matches one of the four
	/// mode strings.
	/// </summary>
	public System.Action<string> confirmAction;
	public string confirmData;
	[Zenject.Inject]
	CaldeZa.PhoenixSDK Sdk;

	[SerializeField]
	Material mtr;


	void Start(){
		btnConfirmImg = btnConfirm.GetComponent<Image>();
		// If injection left the field empty, the first SDK component found in the scene is used
		// instead.
		if(Sdk == null){
			Sdk = FindObjectOfType<CaldeZa.PhoenixSDK>();
		}
	}

	public override void OnOpen (string data)
	{
		base.OnOpen (data);
		// The join modes clear the code box so that text from an earlier attempt is not reused,
		// and they keep the close button visible.
		if(data == "LocalJoin"){
			hostType = DialogHostType.CLIENT;
			multiplayerType = DialogMultiplayerType.LOCAL;
			inputRoomCode.text = string.Empty;
			ObCreateHost.SetActive(false);
			ObJoinHost.SetActive(true);
			// confirmAction is set, not added to, so opening the same instance again leaves one
			// handler on the confirm button.
			confirmAction = OnLocalJoinHostClicked;
			closeAction = DestroyedClientServer;
			ObbtnClose.SetActive(true);
			var tmpText = btnConfirm.gameObject.transform.Find("Text").gameObject;
			tmpText.GetComponent<Text>().text = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_BUTTON_OK");
        }	else if(data == "OnlineJoin"){
			hostType = DialogHostType.CLIENT;
			multiplayerType = DialogMultiplayerType.ONLINE;
			inputRoomCode.text = string.Empty;
			ObCreateHost.SetActive(false);
			ObJoinHost.SetActive(true);
			confirmAction = OnOnlineJoinHostClicked;
			closeAction = DestroyedClientServer;
			ObbtnClose.SetActive(true);
			var tmpText = btnConfirm.gameObject.transform.Find("Text").gameObject;
			tmpText.GetComponent<Text>().text = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_BUTTON_OK");
		}else if(data.Contains("LocalHost:")){
			hostType = DialogHostType.HOST;
			multiplayerType = DialogMultiplayerType.LOCAL;
			var code = data.Substring(10);
			generatedRoomCode.text = EncodeBase36(uint.Parse(code));
			ObCreateHost.SetActive(true);
			ObJoinHost.SetActive(false);
			confirmAction = OnCloseClicked;
			closeAction = DestroyedClientServer;
			// Local hosting hides the close button, which leaves the confirm button, wired to
			// OnCloseClicked, to close the dialog.
			ObbtnClose.SetActive(false);
			var tmpText = btnConfirm.gameObject.transform.Find("Text").gameObject;
			tmpText.GetComponent<Text>().text = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_BUTTON_OK");
		}else if (data.Contains("OnlineHost:")){
			hostType = DialogHostType.HOST;
			multiplayerType = DialogMultiplayerType.ONLINE;
			var code = data.Substring(11);
			generatedRoomCode.text = code;
			ObCreateHost.SetActive(true);
			ObJoinHost.SetActive(false);
            confirmAction = OnInviteClick;
			closeAction = DestroyedClientServer;
			// The host subscribes at open, whereas a joining client subscribes only after its room
			// lookup succeeds.
			MultiplayerManager.Instance.addListeners(OnMultiEvent, 
				MultiEvent.CONNECTING, 
				MultiEvent.CONNECTION_SUCCESS, 
				MultiEvent.CONNECTION_FAILED, 
				MultiEvent.CONNECTION_LOST,
				MultiEvent.LOGIN_FAILED,
				MultiEvent.STATUS_CHANGED
			);
			ObbtnClose.SetActive(true);
			var tmpText = btnConfirm.gameObject.transform.Find("Text").gameObject;
			tmpText.GetComponent<Text>().text = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_BUTTON_INVITE");
		}
		// Every mode starts with the loading overlay hidden. A data string that matches no mode
		// changes nothing else.
		ObLoading.SetActive(false);
	}

	void Update(){
	}

	/// <summary>
	/// Looks up the room by the typed code through the SDK, passing the game code and the client
	/// version. An empty code does nothing and shows no overlay.
	/// </summary>
	private void OnOnlineJoinHostClicked(string data){
		if(inputRoomCode.text == string.Empty) return;
		ObLoading.SetActive(true);
		Sdk.FindMachineRequest(GameConfigs.GameCode, GameConfigs.GameClientVersion.ToString(), inputRoomCode.text, result => {
			// Subscribing happens before the result is passed on, so OnMultiEvent is already
			// listening when the manager acts on the lookup result.
			MultiplayerManager.Instance.addListeners(OnMultiEvent, 
				MultiEvent.CONNECTING, 
				MultiEvent.CONNECTION_SUCCESS, 
				MultiEvent.CONNECTION_FAILED, 
				MultiEvent.CONNECTION_LOST,
				MultiEvent.LOGIN_FAILED,
				MultiEvent.STATUS_CHANGED
			);
			MultiplayerManager.Instance.onLoobyResult(result);
		}, (code, errmsg) => {
			// When errmsg is present it is used as the localization key itself; otherwise a
			// generic server-error key is shown.
			string msgKey = "_MESSAGE_MULTI_SERVER_ERROR";
			if(errmsg != null) msgKey = errmsg;
			OnCloseClicked(string.Empty);
			gameManager.CreateConfirmationDialog(string.Empty, "Connection", MyClasses.MyLocalizationManager.LoadKey(msgKey));
			ObLoading.SetActive(false);
		});
	}

	private void OnLocalJoinHostClicked (string data){
		if(inputRoomCode.text == string.Empty) return;
		ObLoading.SetActive(true);
		StartCoroutine(FindServer());
	}

	/// <summary>
	/// Fills a 32-character buffer from the right by repeated division by 36, then copies out the
	/// used tail. For example, 100 gives 100 % 36 = 28 ('s'), then 2 % 36 = 2 ('2'), so the result
	/// is "2s". The do-while loop emits "0" for zero, and a uint needs at most 7 digits.
	/// </summary>
	public static string EncodeBase36(uint value){

		uint i = 32;
		char[] buffer = new char[i];
		uint targetBase = (uint)CharList.Length;

		do
		{
			buffer[--i] = CharList[(int)(value % targetBase)];
			value = value / targetBase;
		}
		while (value > 0);

		char[] result = new char[32 - i];
		System.Array.Copy(buffer, i, result, 0, 32 - i);

		return new string(result);
	}

	/// <summary>
	/// Reverses EncodeBase36. It lowercases the input and reverses it so that position 0 is the
	/// lowest digit, then sums index × 36^pos. For example, "2S" becomes "s2", which gives 28×1 +
	/// 2×36 = 100.
	/// </summary>
	public static uint DecodeBase36(string input)
	{
		char[] charArray = input.ToLower().ToCharArray();
		System.Array.Reverse(charArray);
		string reversed = new string(charArray);
		uint result = 0;
		int pos = 0;
		uint digitValue = 0;
		foreach (char c in reversed)
		{
			digitValue = (uint)(CharList.IndexOf(c) * System.Math.Pow(36, pos));
			result += digitValue;
			pos++;
		}
		return result;
	}

	/// <summary>
	/// Hides the overlay that OnLocalJoinHostClicked showed, then yields one frame.
	/// </summary>
	IEnumerator FindServer(){
		ObLoading.SetActive(false);
		yield return null;
	}

	public void DestroyedClientServer(string data)
	{
		// Connection events stop reaching the dialog once it closes.
		MultiplayerManager.Instance.removeListener(OnMultiEvent);
	}

	/// <summary>
	/// Builds an invite link for the displayed room code and hands it to Android as an ACTION_SEND
	/// intent of type text/plain, started from Unity's current activity.
	/// </summary>
	private void OnInviteClick(string data)
	{
		var shareString = Sdk.GenerateLinkInviteToJoinRoom(generatedRoomCode.text);
		AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
		AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent");
		intent.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
		intent.Call<AndroidJavaObject>("setType", "text/plain");
		intent.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), shareString);
		AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
		currentActivity.Call("startActivity", intent);
	}

	/// <summary>
	/// Drops the event subscription before the base class closes the dialog. The error paths in
	/// this class close through here too.
	/// </summary>
	public override void OnCloseClicked (string data)
	{
		DestroyedClientServer(string.Empty);
		base.OnCloseClicked (data);
	}

	/// <summary>
	/// Entry point for the confirm button. It stores the data, then runs whichever handler OnOpen
	/// set.
	/// </summary>
	public void OnConfirmButtonClicked(string data){
		confirmData = data;
		if (confirmAction != null) confirmAction(data);
	}

	/// <summary>
	/// Handles multiplayer events while subscribed. A successful connection moves on to login, a
	/// failed or lost connection closes the dialog with a message, and the in-game status hands
	/// over to the match.
	/// </summary>
	public void OnMultiEvent(MultiEvent e, object data){
		switch(e) {
		case MultiEvent.CONNECTING:{
				ObLoading.SetActive(true);
			} break;
		case MultiEvent.CONNECTION_SUCCESS:{
				MultiplayerManager.Instance.sendLogin(GameConfigs.GameCode, GameConfigs.GameClientVersion);
			} break;
		case MultiEvent.CONNECTION_FAILED:{
				OnCloseClicked(string.Empty);
				gameManager.CreateConfirmationDialog(string.Empty, "Connection", MyClasses.MyLocalizationManager.LoadKey("_MESSAGE_CONNECTION_FAILED"));
				ObLoading.SetActive(false);
			} break;
		case MultiEvent.CONNECTION_LOST:{
				OnCloseClicked(string.Empty);
				gameManager.CreateConfirmationDialog(string.Empty, "Connection", MyClasses.MyLocalizationManager.LoadKey("_MESSAGE_CONNECTION_LOST"));
				ObLoading.SetActive(false);
			} break;
		// Unlike a connection failure, a login failure leaves the dialog open. The event data, if
		// present, is used as the localization key.
		case MultiEvent.LOGIN_FAILED:{
				ObLoading.SetActive(false);
				string msgKey = "_MESSAGE_MULTI_SERVER_ERROR";
				if(data != null) msgKey = data.ToString();
				gameManager.CreateConfirmationDialog(string.Empty, "Connection", MyClasses.MyLocalizationManager.LoadKey(msgKey));
			} break;
		case MultiEvent.STATUS_CHANGED:{
				// Only the in-game status triggers an action. The play mode is set and the
				// subscription removed before the match starts, so this dialog receives no further
				// events.
				if((data as MachineStatus).status == MachineStatusCode.STATUS_CODE_IN_GAME){
					gameManager.ModePlay = GameManager.PlayingMode.Multiplayer_Online;
					MultiplayerManager.Instance.removeListener(OnMultiEvent);
					gameManager.MainMenuScene.StartPhoenix();
				}
			} break;
		}
	}
}
