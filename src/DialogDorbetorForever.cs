/*
 * Shows a remove-ads offer for the game picked by GameConfigs.indexGame. OnEnable closes the
 * dialog at once when the main menu asks for it to be hidden, hides the restore object and fills
 * in the message. Start, and then every Update, reads the store price for that game's SKU again
 * and relabels the buy button. Update also calls Refresh while the button is enabled and the
 * account is signed in, so the button greys out once the account owns the product. The buy handler
 * checks connection, sign-in and eligibility before it passes the game index to the
 * RemoveAdsThisGame callback.
 */
using UnityEngine;
using MyClasses;
using UnityEngine.UI;
using System;
public class DialogDorbetorForever : BaseGameDialog
{
	public BaseGameDialog mPrefabRemoveAdsDescDialog;
	public MyUGUIButton mBuyFor;
	/// <summary>
	/// Receives GameConfigs.indexGame from OnButtonBuyPremiumClicked; while it is null, an eligible
	/// tap does nothing.
	/// </summary>
	public Action<int> RemoveAdsThisGame;
	public Text title;
	public Text txtRestorePurchase;
	public Text txtMessage;
	public GameObject restorePurchase;
	private IAPManager iapManager;
	private bool d = false;

	public void SetupIAPManager(IAPManager _iapM)
	{
		iapManager = _iapM;
	}

	private string iapPrice = "$1.99";

	void OnEnable()
	{
		PhoenixDebug.Log("PHX", "CHECKING DORBETOR FOREVER OPENING");
		// The rest of OnEnable still runs after the close call, because nothing returns here.
		if (FindObjectOfType<MainMenuScene>().hideDorbetorForever)
		{
			this.OnCloseClicked(string.Empty);
		}
		restorePurchase.SetActive(false);
		txtMessage.text = string.Format(MyClasses.MyLocalizationManager.LoadKey("_DORBETOR_FOREVER_MESSAGE"), 2);
	}

	string getSku
	{
		get
		{
			return IAPManager.SKU_REMOVEADS_ITEM[GameConfigs.indexGame];
		}
	}

	void Start()
	{		
		// Without an IAPManager, iapPrice keeps its last value, which starts as $1.99.
		if (this.iapManager != null)
		{
			string sku = getSku;
			iapPrice = iapManager.GetPriceFromSKUDetails(sku);
		}

		// A price containing InvalidValue means the store gave no usable price. The account's
		// PremiumPrice is then kept in iapPrice, but the button shows only BUY.
		if (iapPrice.Contains("InvalidValue"))
		{
			iapPrice = AccountManager.Instance.PremiumPrice;
			PhoenixDebug.Log("IAP", "Query GameServer price=" + iapPrice);
			mBuyFor.SetText("BUY");
		}
		else
		{
			mBuyFor.SetText(string.Format(MyClasses.MyLocalizationManager.LoadKey("_DORBETOR_FOREVER_BUY_FOR"), iapPrice));
		}
	}

	/// <summary>
	/// Repeats Start's price lookup every frame, so a price that arrives late from the store
	/// replaces the BUY fallback while the dialog stays open.
	/// </summary>
	private void Update()
	{
		if (this.iapManager != null)
		{
			string sku = getSku;
			iapPrice = iapManager.GetPriceFromSKUDetails(sku);
		}

		if (iapPrice.Contains("InvalidValue"))
		{
			iapPrice = AccountManager.Instance.PremiumPrice;
			PhoenixDebug.Log("IAP", "Query GameServer price=" + iapPrice);
			mBuyFor.SetText("BUY");
		}
		else
		{
			mBuyFor.SetText(string.Format(MyClasses.MyLocalizationManager.LoadKey("_DORBETOR_FOREVER_BUY_FOR"), iapPrice));
		}

		if (mBuyFor.enabled && AccountManager.Instance.IsAuthenticated)
		{
			this.Refresh();
		}
	}

	public void OnButtonHintClicked()
	{
		DialogRemoveDescAds dialog = (DialogRemoveDescAds) gameManager.DIALOG_OPENER.OpenDialog(mPrefabRemoveAdsDescDialog);		
	}

	public void OnButtonRestorePurchaseClicked(bool isConnected)
	{
		bool isSubscription = true;
		// isSubscription stays true only for a no-ads version where the account is not both
		// premium and allowed subscriptions. That case just reports that ads are already gone, and
		// every other case goes on to a real restore.
		if (AccountManager.Instance.IsNoAdsVersion(GameConfigs.indexGame))
		{
			if (AccountManager.Instance.IsPremiumUser(GameConfigs.indexGame) && AccountManager.Instance.isSubscriptionAllowed)
			{
				isSubscription = false;
			}
		}
		else
		{
			isSubscription = false;
		}

		if (isSubscription)
		{
			string header = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_TITLE_RESTORE_PURCHASE_NO_ADS_ALREADY");
			string content = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_CONTENT_RESTORE_PURCHASE_NO_ADS_ALREADY");
			gameManager.CreateConfirmationDialog(string.Empty, header, content, null);
		}
		else
		{
			if (!NetworkManager.Instance.IsConnect)
			{
				// Registered as the retry callback, so the no-internet dialog reruns the whole
				// restore check after reconnecting; the buy handler uses the same pattern.
				NetworkManager.Instance.onRetryCallback = this.OnButtonRestorePurchaseClicked;
				gameManager.CreateNoInternetSignInRequiredDialog(new Action<string>(NetworkManager.Instance.OnConnectionRetry), null, null, true);
			}
			else
			{
				MainMenuScene mainMenuScene = FindObjectOfType<MainMenuScene>();
				if (mainMenuScene != null && mainMenuScene.GameSceneComponent != null)
				{
					mainMenuScene.GameSceneComponent.RestorePurchase();
				}
			}
		}
	}

	public void OnButtonFreePlayClicked()
	{
		this.OnCloseClicked("true");
	}

	public void OnButtonBuyPremiumClicked(bool tmp)
	{
		if (!NetworkManager.Instance.IsConnect)
		{
			NetworkManager.Instance.onRetryCallback = this.OnButtonBuyPremiumClicked;
			gameManager.CreateNoInternetSignInRequiredDialog(new Action<string>(NetworkManager.Instance.OnConnectionRetry), null, null, true);
		}
		else
		{
			if (!AccountManager.Instance.IsAuthenticated)
			{
				ServicesManager.Instance.ShowRequiredSignIn();
				AccountManager.Instance.buyAfterLogin = true;
			}
			else
			{
				// Same eligibility test as Refresh, so a tap from an account that already has the
				// product does nothing.
				if ((AccountManager.Instance.isSubscriptionAllowed && !AccountManager.Instance.IsSubscribeUser) ||
					(AccountManager.isProductionAllowed[GameConfigs.indexGame] && !AccountManager.Instance.IsPremiumUser(GameConfigs.indexGame)))
				{
					if (RemoveAdsThisGame != null)
					{
						RemoveAdsThisGame(GameConfigs.indexGame);
					}
				}
			}
		}
	}

	public void Refresh()
	{
		bool enableBuy = false;

		// Buying is enabled only for an unpaid account that can still take a subscription, or that
		// is not yet premium where this game's product is allowed.
		if (!AccountManager.Instance.IsPaidUser(GameConfigs.indexGame))
		{
			if ((AccountManager.Instance.isSubscriptionAllowed && !AccountManager.Instance.IsSubscribeUser) ||
					(AccountManager.isProductionAllowed[GameConfigs.indexGame] && !AccountManager.Instance.IsPremiumUser(GameConfigs.indexGame)))
			{
				enableBuy = true;
			}
		}

		if (!d)
		{
			d = true;
		}
		mBuyFor.SetGray(!enableBuy);
		mBuyFor.SetEnable(enableBuy);
	}

	public void PurchaseSuccess()
	{
		this.OnCloseClicked("true");
	}
}
