/*
 * Decodes in-game messages from the server and forwards them to the multiplayer manager. Frame
 * updates become buffered frame input, and the start message resets the frame counters and any
 * saved state before INGAME_READY is raised.
 */
using System.IO;

public class IngameHandler : MessageGroupHandler {
	public const int COMMAND_FRAME_UPDATE = 0;
	public const int COMMAND_READY = 1;
	public const int COMMAND_START = 2;
	/// <summary>
	/// READY and INPUT are only sent by the manager; if one is received, it falls to the default
	/// log.
	/// </summary>
	public const int COMMAND_INPUT = 3;

	private MultiplayerManager multiManager;

	public IngameHandler(MultiplayerManager multiManager) : base() {
		this.multiManager = multiManager;
	}

	public override void procMessage(int cmd, byte[] buffer) {
		switch (cmd) {
		case COMMAND_FRAME_UPDATE:
			doFrameUpdate (buffer);
			break;

		case COMMAND_START:
			if (buffer != null) {
				using (System.IO.MemoryStream ms = new System.IO.MemoryStream(buffer)) {
					proto.msg_ingame.MessageFrameStart response = (proto.msg_ingame.MessageFrameStart)MultiplayerManager.Instance.serializer.Deserialize (ms, null, typeof(proto.msg_ingame.MessageFrameStart));
					doStart (response.frame, response.state);
				}
			} else {
				// No payload means a fresh start at frame 0 with no state to restore.
				doStart (0,null);
			}
			break;

		default:
			PhoenixDebug.Log ("Ingame handler unknown command [" + cmd + "]");
			break;
		}
	}

	private void doFrameUpdate(byte[] buffer) {
		if (buffer != null) {
			using(MemoryStream ms = new MemoryStream(buffer)) {
				proto.msg_ingame.FrameInfo frameInfo = (proto.msg_ingame.FrameInfo)MultiplayerManager.Instance.serializer.Deserialize (ms, null, typeof(proto.msg_ingame.FrameInfo));
				multiManager.FrameUpdate (frameInfo);
			}
		} else {
			// An empty update still advances maxFrame, so that frame later reads as the default
			// frame.
			multiManager.FrameUpdate (null);
		}
	}

	private void doStart(int frame, byte[] state) {
		multiManager.onCloudStart (frame, state);
		multiManager.fire (MultiEvent.INGAME_READY, frame);
	}
}
