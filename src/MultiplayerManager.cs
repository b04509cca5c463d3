using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using EvvotiaUtility;

/// <summary>
/// Singleton that survives scene loads. Instance stays null until Awake runs.
/// </summary>
public class MultiplayerManager : MonoBehaviour {
	private string _accessKey;
	private string _multiToken;
	private string _playerId;

	private ConnectionManager _connectionManager;
	private Pinger _pinger;
	private Thread mainThread;

	private MessageGroupHandler systemHandler;
	private MessageGroupHandler ingameHandler;

	/// <summary>
	/// Guards the events queue, which socket threads fill through fire.
	/// </summary>
	private object eventLock = new object ();
	/// <summary>
	/// Holds one delegate per event. Adding a listener for an event that already has one replaces
	/// it.
	/// </summary>
	private Dictionary<MultiEvent, EventDelegate> listeners = new Dictionary<MultiEvent, EventDelegate>(); // [Event bus]'s interal dictionary
	private List<MultiEvent> events = new List<MultiEvent> ();


	private static MultiplayerManager mInstance = null;

    public static MultiplayerManager Instance {
		get {
			return mInstance;
		}
	}

	public ProtoSerializer serializer {
		get;
		internal set;
	}

	public string accessKey {
		get {
			return _accessKey;
		} set {
			_accessKey = value;
		}
	}
	public string multiToken {
		get {
			return _multiToken;
		} set {
			_multiToken = value;
		}
	}
	public string playerId {
		get {
			return _playerId;
		} set {
			_playerId = value;
		}
	}
	public int wattingSeconds {
		get;
		internal set;
	}

	private int framePerUpdate = 1;
	private int fasterFrame;
	/// <summary>
	/// Highest frame index the game may simulate. -1 means nothing has been unlocked yet.
	/// </summary>
	public int maxFrame = -1;
	private List<int> frameDataIndexs = new List<int>();
	private List<proto.msg_ingame.FrameInfo> frameDatas = new List<proto.msg_ingame.FrameInfo>();
	private proto.msg_ingame.FrameInfo defaultFrame = new proto.msg_ingame.FrameInfo();

	public ConnectionManager connection {
		get {
			return _connectionManager;
		}
	}
	public Pinger pinger {
		get {
			return _pinger;
		}
	}

	/// <summary>
	/// Sends an event with a message. Perform the appropriate action for each listeners
	/// </summary>
	/// <param name="e">The event enumerator (AUTH_SUCCESS etc. in this project)</param>
	/// <param name="data">The message delivered to the Unity main thread for network changes</param>
	public void fire(MultiEvent e, object data = null) {
		// From any other thread only the event is queued. Update fires it later with data null.
		if (this.isMainThread ()) {
			this.doFire (e, data);
		} else {// The socket event is getting from the other thread
			lock (eventLock) {
				events.Add (e);
			}
		}
	}

	/// <summary>
	/// Determines whether the current thread is main thread
	/// </summary>
	/// <returns><c>true</c> if is main thread; otherwise, <c>false</c>.</returns>
	private bool isMainThread() {
		// mainThread is captured in Awake, so fire must not be called before Awake.
		return this.mainThread.Equals (Thread.CurrentThread);
	}

	/// <summary>
	/// Sends an event with a message. Perform the appropriate action for each listeners
	/// </summary>
	/// <param name="e">The event enumerator (AUTH_SUCCESS etc. in this project)</param>
	/// <param name="data">The message delivered to the Unity main thread for network changes</param>
	private void doFire(MultiEvent e, object data = null) {
		if (this.listeners.ContainsKey (e)) {
			this.listeners [e].Invoke (e, data);
		}
	}

	/// <summary>
	/// Start listening the specific extra message
	/// </summary>
	/// <param name="d">Preprocessing function as delegates for events</param>
	/// <param name="es">List of events that this delegated function needs to perform</param>
	public void addListeners(EventDelegate d, params MultiEvent[] es) {
		foreach (MultiEvent e in es) {
			this.listeners [e] = d;
		}
	}
	/// <summary>
	/// Delete the specific exist function and its recorded events
	/// </summary>
	/// <param name="e">The event that you want to remove</param>
	public void removeListener(MultiEvent e) {
		this.listeners.Remove (e);
	}
	/// <summary>
	/// Delete the specific exist function and its recorded events
	/// </summary>
	/// <param name="d">Preprocessing function that you want to stop performing</param>
	public void removeListener(EventDelegate d) {
		// ToList snapshots the matches first, so the dictionary is not changed while it is being
		// enumerated.
		foreach (KeyValuePair<MultiEvent, EventDelegate> kvp in listeners.Where(kvp => kvp.Value == d).ToList()) {
			listeners.Remove (kvp.Key);
		}
	}
	/// <summary>
	/// Delete the specific exist function and its recorded specific event
	/// </summary>
	/// <param name="e">The event that you want to remove</param>
	/// <param name="d">Preprocessing function that you want to stop performing</param>
	public void removeListener(MultiEvent e, EventDelegate d) {
		if (listeners.ContainsKey (e) && listeners [e] == d) {
			listeners.Remove (e);
		}
	}

	void Awake() {
		// A second copy, from loading the scene that holds the manager again, removes itself and
		// keeps the first one and its connection.
		if (mInstance != null && mInstance != this) {
			Destroy (this);
			return;
		}
		this.serializer = new ProtoSerializer ();
		this.mainThread = Thread.CurrentThread;
		_connectionManager = new ConnectionManager ();
		// Instance is set before the handlers are created, because they read
		// MultiplayerManager.Instance.serializer.
		mInstance = this;
		systemHandler = new SystemHandler (this);
		ingameHandler = new IngameHandler (this);
		DontDestroyOnLoad (gameObject);
		_pinger = new Pinger(this);
	}

	public void Connect(string domain, int port) {
        // A connection attempt in progress makes this a no-op. A live connection is first dropped
        // through Disconnect, which also clears every listener and every pending event.
        if (_connectionManager.state == NetworkStatus.CONNECTED) {
			Disconnect (false);
        } else if (_connectionManager.state == NetworkStatus.CONNECTING) {
			return;
		}
		// Clears the frame buffer so inputs from an earlier session are never handed out.
		maxFrame = -1;
		needResetState = false;
		frameDatas.Clear ();
		frameDataIndexs.Clear ();
		_connectionManager.Connect (domain, port);
		cloudState = new proto.msg_system.MachineStatus ();
		cloudState.status = proto.msg_system.MachineStatusCode.MACHINE_STATUS_PREPARING;
	}

	public void Reconnect() {
		if (_connectionManager.state == NetworkStatus.CONNECTED) {
			Disconnect (false);
		} else if (_connectionManager.state == NetworkStatus.CONNECTING) {
			return;
		}
		maxFrame = -1;
		needResetState = false;
		frameDatas.Clear ();
		frameDataIndexs.Clear ();
		_connectionManager.Reconnect ();
		cloudState = new proto.msg_system.MachineStatus ();
		cloudState.status = proto.msg_system.MachineStatusCode.MACHINE_STATUS_PREPARING;
	}

	public void Disconnect (bool fireEvent = false) {
		_connectionManager.Disconnect (fireEvent);
		maxFrame = -1;
		needResetState = false;
		frameDatas.Clear ();
		frameDataIndexs.Clear ();
		// Listeners must register again after any Disconnect, including the one done inside
		// Connect or Reconnect.
		listeners.Clear ();
		lock (eventLock) {
			events.Clear ();
		}
	}

	void Update() {
		switch(_connectionManager.netEvent) {
		case NetworkEvent.CONNECTING:// Send information of connection for the Unity main thread
			doFire (MultiEvent.CONNECTING);
			break;
		case NetworkEvent.CONNECTED:// Send information of connection for the Unity main thread
			doFire (MultiEvent.CONNECTION_SUCCESS);
			break;
		case NetworkEvent.CONNECTION_FAILED:// Send information of connection failure for the Unity main thread
			doFire (MultiEvent.CONNECTION_FAILED);
			break;
		case NetworkEvent.CONNECTION_LOST:// Send information of disconnection for the Unity main thread
			doFire (MultiEvent.CONNECTION_LOST);
			break;
		}
		// netEvent is consumed once per frame. It is reset here so the same event does not fire
		// again on the next frame.
		_connectionManager.netEvent = NetworkEvent.NONE;
		// If there is any message about identified a socket server. the handler will catch this
		List<SocketMessage> messages = _connectionManager.getRcvMsgs();
		if (messages.Count > 0) {
			foreach (SocketMessage message in messages) {
				onNetworkReceive (message.groupId, message.command, message.buffer);
			}
		}

		// Perform events for each side they sent bys
		lock (eventLock) {
			// Queued events fire in arrival order, with null data.
			while (events.Count > 0) {
				MultiEvent e = events [0];
				events.RemoveAt (0);
				doFire (e);
			}
		}
		_pinger.Update ();
	}

	/// <summary>
	/// Dispatches a second receive queue. Nothing in this class calls it, so whoever owns the game
	/// loop must.
	/// </summary>
	public void PhoenixUpdate () {
		List<SocketMessage> messages_phx = _connectionManager.getRcvPheonixMsgs();
		if (messages_phx.Count > 0) {
			foreach (SocketMessage message in messages_phx) {
				onNetworkReceive (message.groupId, message.command, message.buffer);
			}
		}
	}

	/// <summary>
	/// Network message handler switch by the flag
	/// </summary>
	/// <param name="groupId"></param>
	/// <param name="command"></param>
	/// <param name="buffer"></param>
	private void onNetworkReceive(int groupId, int command, byte[] buffer) {
		switch (groupId) {
		case MessageGroup.SYSTEM:
			systemHandler.procMessage (command, buffer);
			break;
		case MessageGroup.INGAME:
			ingameHandler.procMessage (command, buffer);
			break;
		default:
			PhoenixDebug.Log ("Received a message with unknown GROUP [" + groupId + "]");
			break;
		}
	}

	void OnDestroy(){
		if (mInstance != this) return;
		Disconnect (false);
	}

	public void onLoobyResult (CaldeZa.LoobyDataResult loobyResult) {
		multiToken = loobyResult.token;
		Connect (loobyResult.domain, loobyResult.port);
	}

	public void onLoginSuccess (proto.msg_system.LoginResponse response) {
		accessKey = response.accessCode;
		playerId = response.playerId;
		wattingSeconds = response.wattingSeconds;
		PhoenixDebug.Log (string.Format("Login Success: playerId: {0}", response.playerId));
		cloudState = response.machineStatus;
		// The reconnect token replaces the lobby token, so later logins send it as accessCode.
		_multiToken = response.reconnectToken;
		framePerUpdate = response.framePerUpdate;
		// Example: with framePerUpdate 3, fasterFrame is 2, and each server update unlocks 3
		// frames.
		fasterFrame = framePerUpdate - 1;
		fire (MultiEvent.LOGIN_SUCCESS, response);
	}
	public bool needBackupState { get; set;  }
	public bool needResetState {
		get;
		internal set;
	}
	public int resetFrame {
		get;
		internal set;
	}
	public byte[] resetState {
		get;
		internal set;
	}
	public int pauseCode {
		get;
		internal set;
	}

	public void onCloudStart (int frame, byte[] state) {
		maxFrame = -1;
		frameDatas.Clear ();
		frameDataIndexs.Clear ();
		// Example: frame 10 with fasterFrame 2 makes frames up to 12 playable before any update
		// arrives.
		maxFrame = frame + fasterFrame;
		// Frame 0 is a fresh start. Only a later frame carries a state to restore through
		// resetFrame and resetState.
		if (frame > 0) {
			resetFrame = frame;
			resetState = state;
			needResetState = true;
		}
		// cloudState must already exist here. Connect, Reconnect and login set it.
		cloudState.status = proto.msg_system.MachineStatusCode.MACHINE_STATUS_RUNNIGN;
	}

	public proto.msg_system.MachineStatus cloudState {
		get;
		internal set;
	}

	internal void onStatusChange(proto.msg_system.MachineStatus status) {
		cloudState = status;
		fire (MultiEvent.STATUS_CHANGED, status);
	}

	internal void onCloudPause(proto.msg_system.PauseStatusCode status, proto.msg_system.PlayerInfo player, proto.msg_system.MachineStatus machineStatus) {
		cloudState = machineStatus;
		// The bool tells listeners whether the local player caused the pause.
		this.fire(MultiEvent.PLAYER_PAUSED, player.playerId == _playerId);
	}

	internal void onCloudResume(proto.msg_system.PlayerInfo player, proto.msg_system.MachineStatus machineStatus) {
		cloudState = machineStatus;
		this.fire(MultiEvent.PLAYER_RESUMED, player.playerId == _playerId);
	}

	internal void onPlayerJoin(proto.msg_system.PlayerInfo player, proto.msg_system.MachineStatus machineStatus) {
		cloudState = machineStatus;
		this.fire(MultiEvent.PLAYER_JOIN, player);
	}

	internal void onPlayerLeave(proto.msg_system.PlayerInfo player, proto.msg_system.MachineStatus machineStatus) {
		cloudState = machineStatus;
		// Nothing in this class clears needBackupState again.
		this.needBackupState = true;
		this.fire(MultiEvent.PLAYER_LEAVE, player);
	}

	public void FrameUpdate(proto.msg_ingame.FrameInfo frameInfo) {
		// Example: with maxFrame 12 and fasterFrame 2, the input is stored at frame 13 and
		// maxFrame ends at 15.
		maxFrame++;
		if (frameInfo != null) {
			frameDataIndexs.Add (maxFrame);
			frameDatas.Add (frameInfo);
		}
		maxFrame += fasterFrame;
	}

	public proto.msg_ingame.FrameInfo getAvailableFrame(int framIndex) {
		if (framIndex <= maxFrame) {
			// Stored indices rise in order, so only the head is checked. An input is returned only
			// when its exact frame is asked for.
			if (frameDataIndexs.Count > 0 && frameDataIndexs [0] == framIndex) {
				frameDataIndexs.RemoveAt (0);
				proto.msg_ingame.FrameInfo frameInfo = frameDatas [0];
				frameDatas.RemoveAt (0);
				return frameInfo;
			} else {
				// Frames without stored input all get this one shared instance, so callers must
				// not modify it.
				return defaultFrame;
			}
		} else {
			// Null means the frame is not unlocked yet, and the caller has to wait.
			return null;
		}
	}

	public int countBuffer(int framIndex) {
		// Example: maxFrame 15 and framIndex 12 give 3 frames in hand. A negative result means the
		// caller is ahead.
		return maxFrame - framIndex;
	}

	public void sendLogin (string gameId, int version) {
		proto.msg_system.LoginRequest request = new proto.msg_system.LoginRequest ();
		request.accessCode = multiToken;
		request.gameId = gameId;
		request.version = version;
		connection.sendMessage<proto.msg_system.LoginRequest> (MessageGroup.SYSTEM, SystemHandler.COMMAND_LOGIN, request);
	}
	public void sendReady() {
		connection.sendMessage (MessageGroup.INGAME, IngameHandler.COMMAND_READY);
	}
	internal void sendInput(byte[] input) {
		proto.msg_ingame.MessageInput request = new proto.msg_ingame.MessageInput ();
		request.input = input;
		connection.sendMessage<proto.msg_ingame.MessageInput> (MessageGroup.INGAME, IngameHandler.COMMAND_INPUT, request);
	}
	public void sendPause(proto.msg_system.PauseStatusCode status) {
		proto.msg_system.MessagePauseRequest request = new proto.msg_system.MessagePauseRequest ();
		request.status = status;
		connection.sendMessage<proto.msg_system.MessagePauseRequest> (MessageGroup.SYSTEM, SystemHandler.COMMAND_MACHINE_PAUSE, request);
	}
	public void sendResume() {
		proto.msg_system.MessageResumeRequest request = new proto.msg_system.MessageResumeRequest ();
		connection.sendMessage<proto.msg_system.MessageResumeRequest> (MessageGroup.SYSTEM, SystemHandler.COMMAND_MACHINE_RESUME, request);
	}
	public void sendUploadState(byte[] state, int frame) {
		proto.msg_system.UploadGameState request = new proto.msg_system.UploadGameState ();
		request.state = state;
		request.frame = frame;
		connection.sendMessage<proto.msg_system.UploadGameState> (MessageGroup.SYSTEM, SystemHandler.COMMAND_UPLOAD_STATE, request);
	}
	public void sendPing(long index, string payload) {
		proto.msg_system.PingRequest request = new proto.msg_system.PingRequest ();
		request.index = index;
		// A null payload leaves the field unset.
		if (payload != null) {
			request.payload = payload;
		}
		connection.sendMessage<proto.msg_system.PingRequest> (MessageGroup.SYSTEM, SystemHandler.COMMAND_PING, request);
	}
	public void sendNetworkCheckResponse() {
		connection.sendMessage (MessageGroup.SYSTEM, SystemHandler.COMMAND_NETWORK_CHECK);
	}
}
