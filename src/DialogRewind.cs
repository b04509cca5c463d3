/*
 * Runs the rewind button and its countdown circle during play. OnEnable sets the cooldown to twice
 * GameConfigs.rewindDuration. Update counts it down while the game is not paused, draws a pie mesh
 * for the remaining share, shows mm:ss, and makes the button usable at zero. A tap pauses the game
 * and opens a choice. No-ads versions rewind directly, and free players watch an interstitial
 * whose dismissal triggers Rewind. On the 5th and 15th rewind, non-premium players are offered to
 * buy ad removal instead. A purchase goes through purchaseItem and the store callbacks to
 * ClampUserRole, which also ends in Rewind. Rewind saves the rewind count and restarts the
 * cooldown.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Zenject;
using OnePF;
using System.Collections.Generic;

public class DialogRewind : BaseGameDialog
{
	public Text m_TextCooldown;
	public Button rewindButton;
	/// <summary>
	/// Cooldown length in seconds; OnEnable overwrites the inspector value, so a rewindDuration of
	/// 15 gives 30.
	/// </summary>
	public float m_TimeCooldownMax = 10;
	public GameObject m_CooldownObject;
	public AudioSource rewindAudio;

	private float m_TimeCooldown = 10;
	private bool m_CanRewind = false;
	private AdsManager m_adManager;
	private PhoenixManager m_phoenixManager;
	private MeshRenderer m_MeshRenderer;
	private MeshFilter m_MeshFilter;

	/// <summary>
	/// Each pie slice spans angleStep degrees, and quaternion is that rotation about the z axis.
	/// </summary>
	private float angleStep = 1;
	private Quaternion quaternion;
	private Mesh mesh;
	private List<Vector3> vertexList = new List<Vector3>();
	private List<int> triangleList = new List<int>();
	private float m_CircleRadius = 38;
	private Dialog2Buttons confirmDialog;
	/// <summary>
	/// Stored under key_rewindCount so it carries across sessions. Rewind increments it, and
	/// OnRewindButtonClicked uses it to decide when to offer the purchase.
	/// </summary>
	private int rewindCount = 0;

	[Inject]
	private IAPManager iapManager;

	[Inject]
	protected AnalyticsManager _analyticsManager;

	[Inject]
	protected AccountManager _accManager;	

	void OnEnable()
	{
		//COUNTDOWN
		m_TimeCooldownMax = GameConfigs.rewindDuration * 2;
		m_TimeCooldown = GameConfigs.rewindDuration * 2;
	}

	// Use this for initialization
	void Start()
	{
		mesh = new Mesh(); 
		m_MeshFilter = m_CooldownObject.GetComponent<MeshFilter>();
		m_MeshRenderer = m_CooldownObject.GetComponent<MeshRenderer>();

		quaternion = Quaternion.Euler(0, 0, angleStep);
		vertexList.Add(new Vector3(0, 0, 0));
		vertexList.Add(new Vector3(0, m_CircleRadius, 0));
		vertexList.Add(quaternion * vertexList[1]);

		m_TimeCooldown = m_TimeCooldownMax;
		m_TextCooldown.gameObject.SetActive(false);
		rewindCount = PlayerPrefs.GetInt("key_rewindCount", 0);
		// A high sorting order draws the circle above renderers with lower order in the same
		// sorting layer.
		m_MeshRenderer.sortingOrder = 100;
	}

	public void Setup(AdsManager am, PhoenixManager pm)
	{
		m_adManager = am;
		m_phoenixManager = pm;
	}

	void Update()
	{
		// Set up outside a match only (PlayGameScene.Start): in a match the cooldown never runs out.
		if (m_phoenixManager && !m_phoenixManager.IsPauseGame())
		{
			m_TimeCooldown -= Time.deltaTime;
		}

		// Whole minutes and seconds of the remaining time: 75.4 s gives 1 and 15, shown as 01:15s
		// after zero padding.
		int minutes = (int)(m_TimeCooldown) / 60;
		int seconds = (int)(m_TimeCooldown) % 60;

		string strMinutes = minutes.ToString();
		string strSeconds = seconds.ToString();

		if (minutes < 10)
		{
			strMinutes = "0" + strMinutes;
		}

		if (seconds < 10)
		{
			strSeconds = "0" + strSeconds;
		}

		// Remaining share times 360 degrees: 15 s left of 30 gives 180, half a circle.
		float angle = m_TimeCooldown / m_TimeCooldownMax * 100 * 3.6f;

		MakeCircle((int)angle);

		m_TextCooldown.text = strMinutes + ":" + strSeconds + "s";
		// Once time runs out, the countdown text is replaced. m_CanRewind then stays true until
		// Rewind resets it, so the button stays interactable.
		if (m_TimeCooldown <= 0)
		{
			m_CanRewind = true;
			m_TextCooldown.text = "time" + "\n" + "rewind";
		}

		if (m_CanRewind)
		{
			rewindButton.interactable = true;
		}
		else
		{
			rewindButton.interactable = false;
		}
	}

	public void OnRewindButtonClicked(string data = null)
	{
		if (this.m_CanRewind)
		{
			// A tap while confirmDialog is set opens no second dialog.
			if (confirmDialog == null)
			{
				// The game is paused before any dialog opens; OnRewindNo and Rewind are the paths
				// that resume it.
				gameManager.PlayGameScene.InterruptGame();

				// In a no-ads version, Yes calls Rewind directly, without any ad.
				if (AccountManager.Instance.IsNoAdsVersion(GameConfigs.indexGame))
				{
					string header = MyClasses.MyLocalizationManager.LoadKey("_REWIND_HEADER").ToUpper();
					string content = string.Format(MyClasses.MyLocalizationManager.LoadKey("_REWIND_CONTENT_PREMIUM"), GameConfigs.rewindDuration);
					this.confirmDialog = gameManager.CreateYesNoDialog(string.Empty, header, content,
									 MyClasses.MyLocalizationManager.LoadKey("_DIALOG_BUTTON_YES"), 
									 MyClasses.MyLocalizationManager.LoadKey("_DIALOG_BUTTON_NO"),
									 new Action<string>(this.Rewind), new Action<string>(this.OnRewindNo), true, true, OnRewindNo);
				}
				else if (!NetworkManager.Instance.IsConnect)
				{
					// Offline free players get a retry that reruns this method, or OnRewindNo to
					// resume.
					gameManager.CreateNoInternetDialog(string.Empty, new Action<string>(this.OnRewindButtonClicked), new Action<string>(this.OnRewindNo),
					true);
				}
				else
				{
					// rewindCount counts finished rewinds, so 4 and 14 are the 5th and 15th
					// attempts. A non-premium, non-underage free player is then offered to buy ad
					// removal (first button) or to watch the ad (second button).
					if (this.rewindCount == 4 || this.rewindCount == 14)
					{
						if (!AccountManager.Instance.IsPremiumUser(GameConfigs.indexGame) && !AccountManager.Instance.IsNoAdsVersion(GameConfigs.indexGame) && !AccountManager.Instance.IsUnderAge)
						{
							gameManager.PlayGameScene.skipShowingAdOnResume = true;

							string header = MyClasses.MyLocalizationManager.LoadKey("_REWIND_IAP_HEADER").ToUpper();
							string content = MyClasses.MyLocalizationManager.LoadKey("_REWIND_IAP_CONTENT");
							string button1Label = MyClasses.MyLocalizationManager.LoadKey("_REWIND_IAP_WATCH_AD").ToUpper();
							string iapPrice = IAPManager.removeAdsPrice_Item(GameConfigs.indexGame);
							// Falls back to $1.99 for the label when the store has no valid price.
							if (iapPrice.Contains("InvalidValue"))
							{
								iapPrice = "$1.99";
							}
							string iapLabel = string.Format(MyClasses.MyLocalizationManager.LoadKey("_REWIND_IAP_BUY").ToUpper(), iapPrice);

							gameManager.CreateYesNoDialog("usedialog2options", header, content,
										 iapLabel,
										 button1Label,
										 new Action<string>(this.RemoveAdsThisGame), new Action<string>(this.OnRewindYes), true, true, OnRewindNo);
							// Returning here skips the usual confirm dialog, so confirmDialog
							// stays unset.
							return;
						}
					}
					gameManager.PlayGameScene.skipShowingAdOnResume = true;
					string dialogHeader = MyClasses.MyLocalizationManager.LoadKey("_REWIND_HEADER").ToUpper();
					string dialogContent = string.Format(MyClasses.MyLocalizationManager.LoadKey("_REWIND_CONTENT_FREEMIUM"), GameConfigs.rewindDuration);
					// On Yes, free players go to OnRewindYes, which shows an interstitial and
					// rewinds once it is dismissed.
					this.confirmDialog = gameManager.CreateYesNoDialog(string.Empty, dialogHeader, dialogContent,
						MyClasses.MyLocalizationManager.LoadKey("_DIALOG_BUTTON_YES"),
						MyClasses.MyLocalizationManager.LoadKey("_DIALOG_BUTTON_NO"),
						new Action<string>(this.OnRewindYes), new Action<string>(this.OnRewindNo), true, true, OnRewindNo);
				}
			}
		}
	}

	public void MakeCircle(int angle)
	{
		// Below three degrees the circle is hidden instead of built; this also covers a negative
		// remaining time.
		if (angle < 3)
		{
			m_CooldownObject.SetActive(false);
			return;
		}

		m_CooldownObject.SetActive(true);
		// Clearing first lets the mesh take fewer vertices than last frame without its old
		// triangles pointing past the new vertex array.
		mesh.Clear(); 
		// Each pass adds the triangle of the centre, the newest vertex and the one before it, then
		// adds a new vertex turned one more step. For angle 3 the loop runs twice and covers 0 to
		// 2 degrees, so angle-1 degrees are drawn.
		for (int i = 0; i < angle - 1; i++)
		{
			triangleList.Add(0);
			triangleList.Add(vertexList.Count - 1);
			triangleList.Add(vertexList.Count - 2);
			vertexList.Add(quaternion * vertexList[vertexList.Count - 1]);
		}

		mesh.vertices = vertexList.ToArray();
		mesh.triangles = triangleList.ToArray();
		m_MeshFilter.mesh = mesh;
		// The lists are reseeded with the centre, the top point and its one-step turn, so every
		// frame builds from the same start.
		triangleList.Clear();
		vertexList.Clear();
		vertexList.Add(new Vector3(0, 0, 0));
		vertexList.Add(new Vector3(0, m_CircleRadius, 0));
		vertexList.Add(quaternion * vertexList[1]);
	}

	public void SetCooldownCircleVisibility(bool isVisible)
	{
		this.m_MeshRenderer.enabled = isVisible;
	}

	public void SetRewindButtonVisibility(bool isVisible)
	{
		this.rewindButton.enabled = isVisible;
	}

	public void RemoveAdsThisGame(string data = null)
	{
		// Offline, the retry reruns OnRewindButtonClicked and so shows the rewind choice again.
		if (!NetworkManager.Instance.IsConnect)
		{
			gameManager.CreateNoInternetSignInRequiredDialog(new Action<string>(this.OnRewindButtonClicked), null, null, true);
		}
		else
		{
			// While a loading dialog is showing, the tap starts no purchase.
			if (GameManager.mLoadingDialog == null)
			{
				purchaseItem(IAPManager.SKU_REMOVEADS_ITEM[GameConfigs.indexGame]);
			}
		}
	}

	public void purchaseItem(string productID, bool isSubscription = false)
	{
		PhoenixDebug.Log("IAP", "purchaseItem CALLED");
		// Any earlier loading dialog is finished first, so GameManager.mLoadingDialog refers only
		// to this purchase's dialog.
		if (GameManager.mLoadingDialog != null)
		{
			GameManager.mLoadingDialog.FinishedLoading();
			GameManager.mLoadingDialog = null;
		}

		GameManager.mLoadingDialog = gameManager.CreateLoadingDialog(string.Empty, MyClasses.MyLocalizationManager.LoadKey("_DIALOG_PURCHASE_NO_ADS_PROCESSING"), null);
		// OnPurchaseSuccessed, OnPurchaseFailed or ClampUserRole finishes this dialog later.
		GameManager.mLoadingDialog.SetActiveButton(false);

		if (!isSubscription)
		{
			iapManager.purchaseProduct(productID, OnPurchaseSuccessed, OnPurchaseFailed);
		}
		else
		{
			iapManager.purchaseSubscription(productID, OnPurchaseSuccessed, OnPurchaseFailed);
		}
	}

	private DialogConfirmation dialogNoAdsPurchaseSuccess;

	private void OnPurchaseSuccessed(OnePF.Purchase purchaseInfo)
	{
		PhoenixDebug.Log("IAP", "OnPurchaseSuccess CALLED");
		PhoenixDebug.Log("IAP", "OnPurchaseSuccessed: " + purchaseInfo);
		if (GameManager.mLoadingDialog != null)
		{			
			GameManager.mLoadingDialog.FinishedLoading();
			GameManager.mLoadingDialog = null;
		}

		// With a null purchaseInfo, the handler stops after closing the loading dialog.
		if (purchaseInfo != null)
		{
			// This new loading dialog stays up until the success dialog's action reaches
			// ClampUserRole, which closes it.
			GameManager.mLoadingDialog = gameManager.CreateLoadingDialog(string.Empty, MyClasses.MyLocalizationManager.LoadKey("_DIALOG_PURCHASE_NO_ADS_PROCESSING"), null);
			GameManager.mLoadingDialog.SetActiveButton(false);

			FinishPurchase(purchaseInfo);
		}
	}

	private void FinishPurchase(Purchase purchaseInfo)
	{
		iapManager.selectedSku = null;
		PhoenixDebug.Log("IAP_MainMenu:: _OnClientVerifyPaymentCallback status=SUCCESS");
		
		if (_analyticsManager != null)
		{
			_analyticsManager.BuyNoAdsAfPurchase(purchaseInfo, purchaseInfo.Sku, purchaseInfo.OrderId);
		}

		string header = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_TITLE_PURCHASE_NO_ADS_SUCCESS");
		string content = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_CONTENT_PURCHASE_NO_ADS_SUCCESS");
		dialogNoAdsPurchaseSuccess = GameManager.CreateConfirmationDialog(string.Empty, header, content, null);
		// Confirming and closing the success dialog both lead to ClampUserRole, so the rewind
		// happens either way. The SKU is stored as confirmData.
		dialogNoAdsPurchaseSuccess.confirmAction = this.ClampUserRole;
		dialogNoAdsPurchaseSuccess.closeAction = this.ClampUserRole;
		dialogNoAdsPurchaseSuccess.confirmData = purchaseInfo.Sku;
	}

	/// <summary>
	/// An empty message is a generic error, and one containing ERROR: is shown as it is. Any other
	/// message is taken as a payment ID and leads to the success path.
	/// </summary>
	private void _OnCheckPayment(string msg)
	{		
		PhoenixDebug.Log("IAP", "OnCheckPayment CALLED - PAYMENT ID: " + msg);
		iapManager.selectedSku = null;
		if (string.IsNullOrEmpty(msg))
		{
			this.GameManager.CreateConfirmationDialog(string.Empty, MyClasses.MyLocalizationManager.LoadKey("_DIALOG_TITLE_PURCHASE_NO_ADS_ERROR"),
					MyClasses.MyLocalizationManager.LoadKey("_DIALOG_CONTENT_PURCHASE_NO_ADS_ERROR_CANT_BUY"), null);
		}
		else if (msg.Contains("ERROR:"))
		{
			this.GameManager.CreateConfirmationDialog(string.Empty, MyClasses.MyLocalizationManager.LoadKey("_DIALOG_TITLE_PURCHASE_NO_ADS_ERROR"),
					msg, null);
		}
		else
		{
			this.GameManager.FirebaseManager.SubscribeUserPayingStatus();

			string header = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_TITLE_PURCHASE_NO_ADS_SUCCESS");
			string content = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_CONTENT_PURCHASE_NO_ADS_SUCCESS");
			dialogNoAdsPurchaseSuccess = GameManager.CreateConfirmationDialog(string.Empty, header, content, null);
			dialogNoAdsPurchaseSuccess.confirmAction = this.ClampUserRole;
			dialogNoAdsPurchaseSuccess.closeAction = this.ClampUserRole;
			dialogNoAdsPurchaseSuccess.confirmData = msg;
		}
	}

	private void OnPurchaseFailed(int error, string message)
	{
		PhoenixDebug.LogError("IAP", "OnPurchaseFailed: eror: " + error + " ; message: " + message);
		if (GameManager.mLoadingDialog != null)
		{
			GameManager.mLoadingDialog.FinishedLoading();
			GameManager.mLoadingDialog = null;
		}

		// Only an already-owned error gets its own dialog. Every failure then resumes the game
		// through OnRewindNo, which also sends the rejected event.
		if (message.Contains("Item Already Owned"))
		{
			this.GameManager.CreateConfirmationDialog(string.Empty, MyClasses.MyLocalizationManager.LoadKey("_DIALOG_TITLE_PURCHASE_NO_ADS_ERROR"),
				MyClasses.MyLocalizationManager.LoadKey("_DIALOG_CONTENT_PURCHASE_NO_ADS_ERROR_ALREADY_OWNED"), null);
		}

		this.OnRewindNo();
	}

	private DialogConfirmation dialogRemoveAdConfirmed;

	private void ClampUserRole(string paymentID)
	{
		PhoenixDebug.Log("IAP", "ClampUserRole: " + paymentID);
		if (GameManager.mLoadingDialog != null)
		{
			PhoenixDebug.Log("IAP", "ClampUserRole - GameManager.mLoadingDialog != null - CLOSING mLoadingDialog");
			GameManager.mLoadingDialog.FinishedLoading();
			GameManager.mLoadingDialog = null;
		}

		// ClampUserRoleCallback reports the result of this call; the steps below run without
		// waiting for it.
		AccountManager.Instance.setKeyIsEnableLocalIAP(paymentID, ClampUserRoleCallback);

		string state = String.Empty;
		if (AccountManager.Instance.IsNoAdsVersion_All)
		{
			state = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_CONTENT_REMOVE_ADS_ALL_GAME");
		}
		else
		{
			state = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_CONTENT_REMOVE_ADS_THIS_GAME");
		}
		dialogRemoveAdConfirmed = this.GameManager.CreateConfirmationDialog(string.Empty, MyClasses.MyLocalizationManager.LoadKey("_REMOVE_ADS_TITLE"), state, null);
		dialogRemoveAdConfirmed.ClosePreviousDialogs = true;

		PlayerPrefs.Save();
		GameSceneComponent.UpdateAds(false);
		GameSceneComponent.UpdateNoAdsButton();

		// A confirmed purchase ends in a rewind, just as an accepted ad does.
		this.Rewind();
	}

	private void ClampUserRoleCallback(string msg)
	{
		PhoenixDebug.Log("IAP", "ClampUserRoleCallback.msg: " + msg);
		if (msg.Contains("ERROR:"))
		{
			// The error code is the text after the last colon: ERROR:120 gives 120.
			string error = msg.Substring(msg.LastIndexOf(":") + 1);
			PhoenixDebug.Log("IAP", "Cannot upgrade User's Role");
			
			// Code 120 gets its own already-in-use dialog. Other codes first check the connection,
			// and ClampUser_Error then shows either a connection error or a restore error.
			if (error == "120")
			{
				string header = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_TITLE_UPDATE_USER_ERROR_ALREADY_USE");
				string content = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_CONTENT_UPDATE_USER_ERROR_ALREADY_USE");
				this.GameManager.CreateConfirmationDialog(string.Empty, header, content, null);
			}
			else
			{
				StartCoroutine(ServicesManager.Instance.checkInternetConnection(this.ClampUser_Error));
			}
		}
		else
		{
			string state = String.Empty;
			if (AccountManager.Instance.IsNoAdsVersion_All)
			{
				state = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_CONTENT_REMOVE_ADS_ALL_GAME");
			}
			else
			{
				state = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_CONTENT_REMOVE_ADS_THIS_GAME");
			}
			dialogRemoveAdConfirmed = this.GameManager.CreateConfirmationDialog(string.Empty, MyClasses.MyLocalizationManager.LoadKey("_REMOVE_ADS_TITLE"), state, null);
			dialogRemoveAdConfirmed.ClosePreviousDialogs = true;

			GameSceneComponent.UpdateAds(false);
			GameSceneComponent.UpdateNoAdsButton();
		}
	}

	private void ClampUser_Error(bool isConnected)
	{
		if (!isConnected)
		{
			ServicesManager.Instance.showConnectionError();
		}
		else
		{
			string header = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_TITLE_RESTORE_PURCHASE_ERROR");
			string content = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_CONTENT_RESTORE_PURCHASE_ERROR");
			this.GameManager.CreateConfirmationDialog(string.Empty, header, content, null);
		}
	}

	public void OnRewindYes(string data = null)
	{
		PhoenixDebug.LogError("#RW - ON REWIND YES");
		if (this.confirmDialog != null)
		{
			if (this.confirmDialog.closeAction != null)
			{
				this.confirmDialog.closeAction -= this.OnRewindYes;
			}
		}
		_analyticsManager.SendRewindEvent("af_rewind_freemium_ad_view_accepted");
		gameManager.PlayGameScene.isInterruptedByRewardVideo = true;
		this.m_adManager.skipShowingAdOnResume = true;
		// The rewind happens when the interstitial is dismissed, not when this method returns;
		// Rewind clears both callbacks again.
		this.m_adManager.onActionInterstitialDismissedEvent = this.Rewind;
		this.m_adManager.onActionInterstitialShownEvent = this._OnInterstialShown;
		if (this.m_adManager.IsInterstitialLoaded)
		{
			this.m_adManager.ShowInterstitial();
		}
		else
		{
			PhoenixDebug.Log("ADS", "PlayGameScene INTERSTITIAL NOT LOADED, START CALLING IN FOREGROUND");
			// When no interstitial is loaded, a load is started instead; the rewind still waits
			// for the dismissed callback.
			this.m_adManager.LoadInterstitial(true, true);
		}
	}

	private void _OnInterstialShown(string data = null)
	{		
		// Clearing its own callback means the view event is sent once per shown interstitial.
		this.m_adManager.onActionInterstitialShownEvent = null;		
		_analyticsManager.sendAppsFlyerAdViewEvent("successful_view", "rewind_game", "");
	}

	public void OnRewindNo(string data = null)
	{
		PhoenixDebug.LogError("#RW - ON REWIND NO");
		// Without a PhoenixManager from Setup, the game is not resumed here, but the event is
		// still sent.
		if (m_phoenixManager)
		{
			gameManager.PlayGameScene.ReturnToGame();
		}
		_analyticsManager.SendRewindEvent("af_rewind_freemium_ad_view_rejected");
	}

	private void Rewind(string data = null)
	{
		if (AccountManager.Instance.IsNoAdsVersion(GameConfigs.indexGame))
		{
			_analyticsManager.SendRewindEvent("af_rewind_premium_ad_view_accepted");
		}
		// The count is saved at once, so the offer on the 5th and 15th rewind carries across
		// sessions.
		this.rewindCount++;
		PlayerPrefs.SetInt("key_rewindCount", this.rewindCount);
		gameManager.PlayGameScene.isInterruptedByRewardVideo = false;

		// Clearing the ad callbacks stops later interstitials from starting another rewind.
		this.m_adManager.onActionInterstitialDismissedEvent = null;
		this.m_adManager.onActionInterstitialShownEvent = null;

		// Restarts the countdown and makes the button unusable until the countdown runs out again.
		this.m_TimeCooldown = m_TimeCooldownMax;
		this.m_CanRewind = false;

		if (m_phoenixManager)
		{
			gameManager.PlayGameScene.ReturnToGameOnRewind();
			m_phoenixManager.PlayReWindVideo();
			this.rewindAudio.Play();
		}
	}
}
