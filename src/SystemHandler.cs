/*
 * Dispatches system-group commands from the server. Each payload is deserialized with the
 * manager's shared serializer into its protobuf response type and handed to a manager callback,
 * which updates cloudState or the pinger and raises the matching event. Network checks are
 * answered at once with an empty reply, and login results branch into failure or success.
 */
using System.IO;

public class SystemHandler : MessageGroupHandler {
	/// <summary>
	/// Command ids share the header byte with the group and compress bits, so each must stay below
	/// 32.
	/// </summary>
	public const int COMMAND_LOGIN = 0;
	public const int COMMAND_PING = 1;
	public const int COMMAND_MACHINE_STATUS_CHANGED = 2;
	public const int COMMAND_MACHINE_PAUSE = 3;
	public const int COMMAND_MACHINE_RESUME = 4;
	public const int COMMAND_PLAYER_LEAVE = 5;
	public const int COMMAND_PLAYER_JOIN = 6;
	/// <summary>
	/// UPLOAD_STATE is only sent by the manager; a received one has no case and is logged as
	/// unknown.
	/// </summary>
	public const int COMMAND_UPLOAD_STATE = 7;
	public const int COMMAND_NETWORK_CHECK = 8;

	private MultiplayerManager multiManager;

	public SystemHandler(MultiplayerManager multiManager) : base() {
		this.multiManager = multiManager;
	}

	public override void procMessage(int cmd, byte[] buffer) {
		switch (cmd) {
		case COMMAND_PING:
			using (System.IO.MemoryStream ms = new System.IO.MemoryStream(buffer)) {
				proto.msg_system.PingResponse response = (proto.msg_system.PingResponse)MultiplayerManager.Instance.serializer.Deserialize (ms, null, typeof(proto.msg_system.PingResponse));
				// The pong updates the signal level only if its index matches the pending ping's
				// send time, but any pong clears the timeout count.
				multiManager.pinger.onPong (response);
			}

			break;
		case COMMAND_NETWORK_CHECK:
			// Replies with an empty message under the same command id.
			multiManager.sendNetworkCheckResponse ();
			break;
		case COMMAND_LOGIN:
			using (System.IO.MemoryStream ms = new System.IO.MemoryStream(buffer)) {
				proto.msg_system.LoginResponse response = (proto.msg_system.LoginResponse)MultiplayerManager.Instance.serializer.Deserialize (ms, null, typeof(proto.msg_system.LoginResponse));
				doLoginResponse (response);
			}
			break;

		case COMMAND_MACHINE_STATUS_CHANGED:
			using (System.IO.MemoryStream ms = new System.IO.MemoryStream(buffer)) {
				proto.msg_system.MessageMachineStatusChanged response = (proto.msg_system.MessageMachineStatusChanged)MultiplayerManager.Instance.serializer.Deserialize (ms, null, typeof(proto.msg_system.MessageMachineStatusChanged));
				doMachineStatusChange (response);
			}
			break;

		case COMMAND_MACHINE_PAUSE:
			using (System.IO.MemoryStream ms = new System.IO.MemoryStream(buffer)) {
				proto.msg_system.MessagePauseResponse response = (proto.msg_system.MessagePauseResponse)MultiplayerManager.Instance.serializer.Deserialize (ms, null, typeof(proto.msg_system.MessagePauseResponse));
				doMachinePause (response);
			}
			break;

		case COMMAND_MACHINE_RESUME:
			using (System.IO.MemoryStream ms = new System.IO.MemoryStream(buffer)) {
				proto.msg_system.MessageResumeResponse response = (proto.msg_system.MessageResumeResponse)MultiplayerManager.Instance.serializer.Deserialize (ms, null, typeof(proto.msg_system.MessageResumeResponse));
				doMachineResume (response);
			}
			break;

		case COMMAND_PLAYER_LEAVE:
			using (System.IO.MemoryStream ms = new System.IO.MemoryStream(buffer)) {
				proto.msg_system.PlayerLeaveResponse response = (proto.msg_system.PlayerLeaveResponse)MultiplayerManager.Instance.serializer.Deserialize (ms, null, typeof(proto.msg_system.PlayerLeaveResponse));
				doPlayerLeave (response);
			}
			break;

		case COMMAND_PLAYER_JOIN:
			using (System.IO.MemoryStream ms = new System.IO.MemoryStream(buffer)) {
				proto.msg_system.PlayerJoinResponse response = (proto.msg_system.PlayerJoinResponse)MultiplayerManager.Instance.serializer.Deserialize (ms, null, typeof(proto.msg_system.PlayerJoinResponse));
				doPlayerJoin (response);
			}
			break;

		default:
			PhoenixDebug.Log ("System handler unknown command [" + cmd + "]");
			break;
		}
	}

	private void doMachineStatusChange(proto.msg_system.MessageMachineStatusChanged response) {
		multiManager.onStatusChange (response.status);
	}

	private void doPlayerJoin(proto.msg_system.PlayerJoinResponse response) {
		multiManager.onPlayerJoin (response.player, response.machineStatus);
	}

	/// <summary>
	/// The manager also sets needBackupState before firing PLAYER_LEAVE.
	/// </summary>
	private void doPlayerLeave(proto.msg_system.PlayerLeaveResponse response) {
		multiManager.onPlayerLeave (response.player, response.machineStatus);
	}

	private void doMachineResume(proto.msg_system.MessageResumeResponse response) {
		multiManager.onCloudResume (response.player, response.machineStatus);
	}

	/// <summary>
	/// The pause event carries true when the pausing player is the local one, matched by playerId.
	/// </summary>
	private void doMachinePause(proto.msg_system.MessagePauseResponse response) {
		multiManager.onCloudPause (response.status, response.player, response.machineStatus);
	}

	private void doLoginResponse(proto.msg_system.LoginResponse response) {
		// A failed login fires LOGIN_FAILED with the cause text and leaves the stored keys and
		// frame settings untouched.
		if (!response.result) {
			PhoenixDebug.Log ("Login Error: " + response.cause);
			multiManager.fire (MultiEvent.LOGIN_FAILED, response.cause);
		} else {
			// Success stores the access key, player id, reconnect token and frame step, then fires
			// LOGIN_SUCCESS. With framePerUpdate 3, fasterFrame becomes 2, so each later frame
			// update lets the game advance 3 frames.
			multiManager.onLoginSuccess (response);
		}
	}
}
