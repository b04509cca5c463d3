/*
 * Shared purchase and ads logic for a game scene. Built from a BaseGameScene, it takes the
 * IAPManager and AdsManager, and the GameManager if the scene has none, from the GameCore(Clone)
 * object. RestorePurchase sends the purchases found for each remove-ads SKU to AccountManager. On
 * success it shows a dialog, then updates premium flags and ad visibility, then the no-ads button;
 * on failure it only shows an error dialog.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;
using MyClasses;

public class GameSceneComponent
{
	#region public methods
	public GameSceneComponent(BaseGameScene gameScene)
	{
		curGameScene = gameScene;
		gameManager = curGameScene.GameManager;

		// GameObject.Find sees only active objects; if GameCore(Clone) is absent, the GetComponent
		// calls below throw for any field that is still null.
		GameObject gameCore = GameObject.Find("GameCore(Clone)");

		// The null checks keep values already set by injection, and the scene's own GameManager
		// takes priority over the one on GameCore.
		if (iapManager == null)
		{
			iapManager = gameCore.GetComponent<IAPManager>();
		}

		if (gameManager == null)
		{
			gameManager = gameCore.GetComponent<GameManager>();
		}
		if (_adManager == null)
		{
			_adManager = gameCore.GetComponent<AdsManager>();
		}
	}

	public void RestorePurchase()
	{
		var listPurchase = new System.Collections.Generic.List<OnePF.Purchase>();
		// One entry per SKU, in SKU_REMOVEADS_ITEM order, so the array lines up index for index
		// with the SKU list.
		for (int i = 0; i < IAPManager.SKU_REMOVEADS_ITEM.Length; i++)
		{
			listPurchase.Add(iapManager.GetPurchase(IAPManager.SKU_REMOVEADS_ITEM[i]));
		}

		AccountManager.Instance.CheckPurchase(listPurchase.ToArray(), null, OnRestorePurchaseCBSuccess);
	}
	private void OnRestorePurchaseCBSuccess(bool status)
	{
		if (status)
		{
			string title = MyLocalizationManager.LoadKey("_DIALOG_TITLE_RESTORE_PURCHASE_SUCCESS");
			string content = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_RESTORE_PURCHASE_SUCCESS");
			gameManager.CreateConfirmationDialog(string.Empty, title, content);
			UpdateAds();
			UpdateNoAdsButton();
		}
		else
		{
			gameManager.CreateConfirmationDialog(string.Empty,
				MyLocalizationManager.LoadKey("_DIALOG_TITLE_RESTORE_PURCHASE_ERROR"),
				MyLocalizationManager.LoadKey("_DIALOG_CONTENT_RESTORE_PURCHASE_ERROR"));
		}
	}

	public void UpdateAds(bool isSubscription = false)
	{
		if (AccountManager.Instance.IsNoAdsVersion_All)
		{
			// The all-games unlock is recorded on the last SKU slot, for example index 3 when
			// there are four SKUs.
			AccountManager.Instance.setKeyIsLocalPremiumUser(IAPManager.SKU_REMOVEADS_ITEM.Length - 1, true);
		}
		if (AccountManager.Instance.IsPaidUser(GameConfigs.indexGame))
		{
			AccountManager.Instance.setKeyIsLocalPremiumUser(GameConfigs.indexGame, true);
		}

		// Writes pending PlayerPrefs changes to storage before the ad decision below.
		PlayerPrefs.Save();

		if (AccountManager.Instance.IsNoAdsVersion(GameConfigs.indexGame))
		{
			_adManager.HideLoadedBanner(AdsManager.NATIVE_ADS_MAIN_MENU_INDEX);
		}
		else
		{
			// Only the main menu has a native banner to bring back; other scenes go straight to
			// the interstitial check.
			var mainMenuScene = curGameScene as MainMenuScene;
			if (mainMenuScene != null)
			{
				mainMenuScene.isShowingNativeBanner = true;
				mainMenuScene.RefreshBanner();
			}

			if (!_adManager.IsInterstitialLoaded)
			{
				_adManager.LoadInterstitial();
			}
		}
	}

	public void UpdateNoAdsButton()
	{
		Button btnNoAds = null;
		PhoenixDebug.LogFormat("UpdateNoAdsButton in {0}", curGameScene.name);
		var mainScene = curGameScene as MainMenuScene;
		if (mainScene == null)
		{
			var chooseScene = curGameScene as ChooseGameScene;
			if (chooseScene == null)
			{
				return;
			}

			btnNoAds = chooseScene.btnNoAds;
		}
		else
		{
			btnNoAds = mainScene.btnNoAds;
		}

		if (btnNoAds != null)
		{
			bool action = false;
			// The button stays clickable after single-game purchases and is disabled only once the
			// all-games no-ads state holds.
			if (!AccountManager.Instance.IsNoAdsVersion_All)
			{
				action = true;
			}
			PhoenixDebug.LogFormat("UPDATE NO ADS BUTTON Action{0}", action);
			btnNoAds.interactable = action;
		}
	}

	public void UpdateLeaderboardButton()
	{
		var mainScene = curGameScene as MainMenuScene;
		if (mainScene != null)
		{
		}
	}

	#endregion

	#region public field
	#endregion

	#region unity methods
	#endregion

	#region private field
	[Inject]
	private IAPManager iapManager;

	[Inject]
	protected AdsManager _adManager;

	private BaseGameScene curGameScene;
	private GameManager gameManager;
	#endregion
}
