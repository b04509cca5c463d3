/*
 * Shows the GDPR consent text picked by the account's age status, places clickable link areas over
 * that text using per-language profiles, and opens the terms-of-use and privacy-policy pages in a
 * shared in-app webview. OnEnable finds the webview container under the root Canvas when it isn't
 * assigned, and points the WebviewManager's loading-icon callback at this dialog. The two link
 * handlers bring that container to the front, show the page and pass OnCloseWebview so the
 * container is hidden again. The OK handler records consent, closes the dialog and moves on to the
 * game-selection scene, while More Info opens a second dialog on top.
 */
using System;
using MyClasses;
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using HyperLink;
using DG.Tweening;

public class DialogGDPRLegalPrompt : BaseGameDialog
{
	/// <summary>
	/// Per-language layout for the three link areas: each pair gives the size and position applied
	/// to the hyperlink rect laid over the matching words of the prompt text.
	/// </summary>
	[System.Serializable]
	public class ButtonProfile
	{
		public Vector2 buttonPPPosition;
		public Vector2 buttonPPSize;

		public Vector2 buttonTOUPosition;
		public Vector2 buttonTOUSize;

		public Vector2 buttonMoreInfoPosition;
		public Vector2 buttonMoreInfoSize;
	}

	public TextMeshProUGUI	content;
	public GameObject 		mWebviewDorbetor;
	public BaseGameDialog	prefabDialogGDPRMoreInfo;
	

	public Button buttonMoreInfo;
	public RectTransform hyperLinkMoreInfo;
	public RectTransform hyperLinkPP;
	public RectTransform hyperLinkTOU;

	/// <summary>
	/// Both arrays are indexed by MyLocalizationManager.LanguageIndex, so each needs an entry for
	/// every language index in use; a missing entry throws IndexOutOfRangeException in OnEnable the
	/// first time the layout is applied.
	/// </summary>
	public ButtonProfile[] seniorButtonProfiles;
	public ButtonProfile[] underAgeButtonProfiles;

	/// <summary>
	/// Set after the first layout, so later enables of the same instance leave the link rects where
	/// they are, even if the under-age status has changed since.
	/// </summary>
	private bool buttonPositionLoaded = false;

	private RectTransform mWebviewRectTrans;
	private GameObject mIconLoading;
	private Text mTxtURL;
	[Inject]
	protected WebviewManager _webviewManager = null;


	private void OnEnable()
	{
		// The child lookups run only when no container was assigned; each child is found by name
		// under the root Canvas, and the loading icon starts hidden.
		if (mWebviewDorbetor == null)
		{
			// WebView by WebviewManager
			GameObject canvasObj = MyUtilities.FindRootObject("Canvas");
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
			// This is a plain assignment, so it replaces whatever handler another dialog set; the
			// dialog enabled last receives the loading-icon calls.
			_webviewManager.onEnableIconLoading = this.OnEnableIconLoading;
		}

		string ageInfo = "Country Code = " + GameConfigs.CountryCode.ToLower() + " | User Age = "+AccountManager.Instance.UserAge + " | Restricted Age = "+AgeGatePolicy.RESTRICTED_AGE+" | Is Under Age = "+AccountManager.Instance.IsUnderAge+"\n\n";
		Debug.LogError(ageInfo);

		int langIndex = MyLocalizationManager.LanguageIndex;

		// Under-age users get a single localized block, and everyone else gets three blocks joined
		// with blank lines; each branch takes its link layout from its own profile array.
		if (AccountManager.Instance.IsUnderAge)
		{
			string legalPrompt = MyLocalizationManager.LoadKey ("_GDPR_CONSENT_UNDERAGE");
			content.text = legalPrompt;


			if(!buttonPositionLoaded)
			{
				hyperLinkTOU.sizeDelta = underAgeButtonProfiles[langIndex].buttonTOUSize;
				hyperLinkTOU.localPosition = underAgeButtonProfiles[langIndex].buttonTOUPosition;

				hyperLinkPP.sizeDelta = underAgeButtonProfiles[langIndex].buttonPPSize;
				hyperLinkPP.localPosition = underAgeButtonProfiles[langIndex].buttonPPPosition;

				hyperLinkMoreInfo.sizeDelta = underAgeButtonProfiles[langIndex].buttonMoreInfoSize;
				hyperLinkMoreInfo.position = underAgeButtonProfiles[langIndex].buttonMoreInfoPosition;

				buttonPositionLoaded = true;
			}




		}
		else
		{
			string legalPrompt1 = MyLocalizationManager.LoadKey ("_GDPR_CONSENT_OVERAGE_1_OF_3");
			string legalPrompt2 = MyLocalizationManager.LoadKey ("_GDPR_CONSENT_OVERAGE_2_OF_3");
			string legalPrompt3 = MyLocalizationManager.LoadKey ("_GDPR_CONSENT_OVERAGE_3_OF_3");

			content.text = legalPrompt1 + "\n\n" + legalPrompt2 + "\n\n" + legalPrompt3;


			if(!buttonPositionLoaded)
			{
				hyperLinkTOU.sizeDelta = seniorButtonProfiles[langIndex].buttonTOUSize;
				hyperLinkTOU.position = seniorButtonProfiles[langIndex].buttonTOUPosition;

				hyperLinkPP.sizeDelta = seniorButtonProfiles[langIndex].buttonPPSize;
				hyperLinkPP.position = seniorButtonProfiles[langIndex].buttonPPPosition;

				hyperLinkMoreInfo.sizeDelta = seniorButtonProfiles[langIndex].buttonMoreInfoSize;
				hyperLinkMoreInfo.position = seniorButtonProfiles[langIndex].buttonMoreInfoPosition;

				buttonPositionLoaded = true;
			}
		}
	}
	
	// UI

	public void OnButtonTermsOfUsePressed(string data = null)
	{
		// Without a connection, the no-internet dialog gets this same handler as its callback so
		// the handler can run again on retry, and no page opens in that case.
		if (!NetworkManager.Instance.IsConnect)
		{
			gameManager.CreateNoInternetDialog(string.Empty, OnButtonTermsOfUsePressed, null, true);
		}
		else
		{
			string strReq = _webviewManager.LinkTermsOfService;
			PhoenixDebug.Log("WEBVIEW", "REQUESTED LINK: " + strReq);

			// Bug fix, webview dorbetor canvas is blocking other dialog
			mWebviewDorbetor.transform.SetAsLastSibling();
			// The container is activated only after it has been moved to the last sibling slot,
			// where UGUI draws it above its siblings.
			mWebviewDorbetor.SetActive(true);

			// OnCloseWebview is passed as the close callback; the loading icon is switched on
			// right after the request and switched off again in that callback.
			_webviewManager.Show(strReq, mWebviewRectTrans, true, false, false, this.OnCloseWebview);
			// Callback enable icon loading ketika start loading url
			// Dengan cara ini kita bisa menghandle ketika url tidak dapat dibuka (error atau berada di luar aplikasi)
			this.OnEnableIconLoading(true);
		}
	}

	/// <summary>
	/// Same flow as the terms-of-use handler, but with the privacy-policy link.
	/// </summary>
	public void OnButtonPrivacyPolicyPressed(string data = null)
	{
		if (!NetworkManager.Instance.IsConnect)
		{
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

	public void OnButtonMoreInfoPressed()
	{
		// The cast needs the prefab to carry a DialogGDPRMoreInfo component, otherwise it throws
		// InvalidCastException.
		DialogGDPRMoreInfo dialogGDPRMoreInfo = (DialogGDPRMoreInfo)gameManager.DIALOG_OPENER.OpenDialog(prefabDialogGDPRMoreInfo);
		// With both flags off, neither the physical back button nor indirect closing dismisses the
		// More Info dialog.
		dialogGDPRMoreInfo.CanBeClosedByPhysicalBackBtn = false;
		dialogGDPRMoreInfo.CanBeClosedIndirectly = false;

		if (gameManager.SOUND_ENABLE)
		{
			AudioController.PlaySfx(SFX_ID.OPEN);
		}
	}

	public void OnButtonOKPressed()
	{
		// Consent is recorded and LegalReferenceUpdated is cleared before the dialog closes and
		// the scene changes.
		GameConfigs.ConsentAccepted = true;
		GameConfigs.LegalReferenceUpdated = false;

		OnCloseClicked();

		// Push registration happens only for users inside the GDPR region who are not under age;
		// other users go straight on to the scene change.
		if (GameConfigs.IsInGDPRRegion && !AccountManager.Instance.IsUnderAge)
		{
			FindObjectOfType<PushNotificationManager>().RegisterForNotification();
		}


		// The next scene is ChooseGame in every case.
		string nextSceneId = string.Empty;
		nextSceneId = "ChooseGame";
		FindObjectOfType<SceneOpener>().OpenScene(nextSceneId);
	}

	/// <summary>
	/// Called by the WebviewManager when the page closes: it hides the container, turns the loading
	/// icon off, and plays the close sound if sound is on.
	/// </summary>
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

	/// <summary>
	/// Receives loading-state changes from the WebviewManager and from the handlers above; it does
	/// nothing when no icon was found under the container.
	/// </summary>
	void OnEnableIconLoading(bool status)
	{
		if (mIconLoading != null)
		{
			mIconLoading.SetActive(status);
		}
	}
}
