/*
 * Shows the localized more-information text about GDPR consent, built from two keys joined by a
 * blank line, and offers the privacy policy in the shared in-app webview. OnEnable finds the
 * webview container under the root Canvas when it isn't assigned and takes over the
 * WebviewManager's loading-icon callback. The privacy handler brings the container forward and
 * shows the page, and OnCloseWebview hides it again. OK simply closes the dialog.
 */
using System;
using MyClasses;
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using HyperLink;
using DG.Tweening;



public class DialogGDPRMoreInfo : BaseGameDialog
{

	[System.Serializable]
	public class ButtonProfile
	{
		public Vector2 buttonPPPosition;
		public Vector2 buttonPPSize;
	}

	public TextMeshProUGUI	content;
	public GameObject 		mWebviewDorbetor;
	public RectTransform hyperLinkPrivacyPolicy;
	public ButtonProfile[] android_seniorButtonProfiles;
	public ButtonProfile[] iOS_seniorButtonProfiles;


	private RectTransform mWebviewRectTrans;
	private GameObject mIconLoading;
	private Text mTxtURL;
	[Inject]
	protected WebviewManager _webviewManager = null;


	private void OnEnable()
	{
		if (mWebviewDorbetor == null)
		{
			// WebView by WebviewManager
			GameObject canvasObj = MyUtilities.FindRootObject("Canvas");
			// The container, its webview rect and the loading icon are looked up by name only on
			// this path, and the icon starts hidden.
			mWebviewDorbetor = MyUtilities.FindChildObject(canvasObj, "WebviewDorbetor");
			mWebviewRectTrans = MyUtilities.FindChildObject(mWebviewDorbetor, "NewsWebview").GetComponent<RectTransform>();
			mIconLoading = MyUtilities.FindChildObject(mWebviewDorbetor, "IconLoading");
			mTxtURL = MyUtilities.FindChildObject(mWebviewDorbetor, "URL").GetComponent<Text>();

			if (mIconLoading != null)
			{
				mIconLoading.SetActive(false);
			}
		}

		if (_webviewManager == null)
		{
			_webviewManager = FindObjectOfType<WebviewManager>();
		}

		if (_webviewManager != null)
		{
			Debug.LogError("onEnableIconLoading");
			// Assigning here replaces the handler set by the legal prompt dialog underneath, so
			// loading-icon calls now come to this dialog; that dialog takes them back when it is
			// enabled again.
			_webviewManager.onEnableIconLoading = this.OnEnableIconLoading;
		}

		string moreInfo = MyLocalizationManager.LoadKey ("_GDPR_CONSENT_MORE_INFO_ANDROID");
		string moreInfoRemove = MyLocalizationManager.LoadKey ("_GDPR_CONSENT_MORE_INFO_REMOVE");

		// The text is rebuilt on every enable, so a language change shows up the next time the
		// dialog is enabled.
		content.text = moreInfo + "\n\n" + moreInfoRemove;
	}




	// UI

	public void OnButtonPrivacyPolicyPressed(string data = null)
	{
		if (!NetworkManager.Instance.IsConnect)
		{
			// When offline, the no-internet dialog gets this handler as its callback, and no page
			// opens until the handler runs again.
			gameManager.CreateNoInternetDialog(string.Empty, OnButtonPrivacyPolicyPressed, null, true);
		}
		else
		{
			string strReq = _webviewManager.LinkPrivacyPolicy;
			PhoenixDebug.Log("WEBVIEW", "REQUESTED LINK: " + strReq);

			// Bug fix, webview dorbetor canvas is blocking other dialog
			mWebviewDorbetor.transform.SetAsLastSibling();
			mWebviewDorbetor.SetActive(true);

			_webviewManager.Show(strReq, mWebviewRectTrans, true, false, false, this.OnCloseWebview);
			// Callback enable icon loading ketika start loading url
			// Dengan cara ini kita bisa menghandle ketika url tidak dapat dibuka (error atau berada di luar aplikasi)
			this.OnEnableIconLoading(true);
		}
	}


	public void OnButtonOKPressed()
	{
		// Closes the dialog with an empty string as the close data.
		OnCloseClicked(string.Empty);
	}
		
	void OnCloseWebview()
	{
		// Bug fix, webview dorbetor canvas is blocking other dialog
		if (mWebviewDorbetor != null)
		{
			mWebviewDorbetor.SetActive(false);
		}

		// Callback disable icon loading ketika url sudah selesai dibuka
		this.OnEnableIconLoading(false);

		if (gameManager.SOUND_ENABLE)
		{
			AudioController.PlaySfx(SFX_ID.CLOSE);
		}
	}

	void OnEnableIconLoading(bool status)
	{
		if (mIconLoading != null)
		{
			mIconLoading.SetActive(status);
		}
	}
}
