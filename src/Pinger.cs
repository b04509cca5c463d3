/// <summary>
/// Measures round-trip time with one outstanding ping at a time, driven by the manager's per-frame
/// Update, and turns it into a 0–3 signal level. A ping goes out 3 s after the last reply or
/// timeout, and a reply counts only if its index equals the send timestamp.
/// </summary>
public class Pinger {
	private MultiplayerManager multiManager;

	private static long TIME_OUT_MILLIS = 3000;
	private static long TIME_IDLE_MILLIS = 3000;

	private int _number;
	private bool isSending;
	private long lastSent;
	private long lastReceived;
	private int numberTimeOut;

	public Pinger(MultiplayerManager multiManager) {
		this.multiManager = multiManager;
	}

	public int number() {
		if (multiManager.connection.state == NetworkStatus.CONNECTED) {
			return _number;
		} else {
			return 0;
		}
	}

	public void Update() {
		if (multiManager.connection.state != NetworkStatus.CONNECTED) {
			isSending = false;
			numberTimeOut = 0;
			return;
		}

		// Ticks are 100 ns, so dividing by 10000 gives milliseconds.
		long currentMs = System.DateTime.UtcNow.Ticks / 10000;
		if (isSending) {
			if (currentMs - lastSent >= TIME_OUT_MILLIS) {
				isSending = false;
				_number = 0;
				numberTimeOut++;
				lastReceived = currentMs;
			}
		} else if (currentMs - lastReceived >= TIME_IDLE_MILLIS) {
			lastSent = currentMs;
			isSending = true;
			multiManager.sendPing(lastSent, null);
		}
	}

	public void onPong(proto.msg_system.PingResponse response) {
		numberTimeOut = 0;
		if (isSending && response.index == lastSent) {
			long currentMs = System.DateTime.UtcNow.Ticks / 10000;
			long delta = currentMs - lastSent;
			_number = calculateNumber (delta);
			isSending = false;
			lastReceived = currentMs;
		}
	}

	private int calculateNumber(long delta) {
		// For example, 50 ms gives 3, 100 ms gives 2 and 200 ms gives 1.
		if (delta < 70) {
			return 3;
		} else if (delta < 150) {
			return 2;
		} else {
			return 1;
		}
	}
}
