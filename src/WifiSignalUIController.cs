/*
 * Shows the ping-based signal level as a sprite, in online multiplayer only. It refreshes the icon
 * once a second at half opacity and shows it fully opaque for five seconds after a click.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WifiSignalUIController : MonoBehaviour {
	public GameObject wifiSignalObject;
	public Image WifiImage;

	//Wifi sprite (weaker -> stronger)
	//[0] = blank, [1] = one dot, [2] = two dots, [3] = three dots
	public List<Sprite> templateWifiSignalList;

	private GameManager gameManager;
	private Coroutine CoroutineUpdateUI;

	private const int MAX_WIFI_STATE = 4;
	private const float opacity = 0.5f;
	/// <summary>
	/// How long a click keeps the icon opaque before the coroutine resumes updating it.
	/// </summary>
	private const long MAX_TIME_MILLIS = 5000;
	long startTime;

	private void Awake () {
		gameManager = FindObjectOfType<GameManager> ();
	}

	void Start () {
		if (gameManager.ModePlay != GameManager.PlayingMode.Multiplayer_Online) {
			wifiSignalObject.SetActive (false);
		}
		else {
			wifiSignalObject.SetActive (true);
			CoroutineUpdateUI = StartCoroutine (UpdateUI ());

			startTime = 0;
		}
	}

	void UpdateUISignalStatus (int number, bool enabletransparent) {
		// number comes from Pinger.number, 0 to 3, so the list needs four sprites.
		WifiImage.sprite = templateWifiSignalList [number];
		Color color = WifiImage.color;
		if (enabletransparent == true) {
			color.a = opacity;
		} else{
			color.a = 1f;
		}
		WifiImage.color = color;
	}

	IEnumerator UpdateUI () {
		while (true) {
			long currentMs = System.DateTime.UtcNow.Ticks / 10000;
			long deltatime = currentMs - startTime;
			// With startTime 0 the gap is always large, so updates run every second until a click.
			if (deltatime > MAX_TIME_MILLIS) {
				UpdateUISignalStatus (MultiplayerManager.Instance.pinger.number (), true);
			}

			yield return new WaitForSeconds (1f);
		}
	}

	public void OnWifiSignalClick () {
		startTime = System.DateTime.UtcNow.Ticks / 10000;
		UpdateUISignalStatus (MultiplayerManager.Instance.pinger.number (), false);
	}

	private void OnDestroy () {
		if (CoroutineUpdateUI != null) {
			StopCoroutine (CoroutineUpdateUI);
		}
	}
}
