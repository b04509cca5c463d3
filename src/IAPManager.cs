/*
 * Wraps OpenIAB billing, limited to the Google Play store. Start maps each SKU to its Google id
 * and initializes OpenIAB. A coroutine then waits until billing is reported supported and queries
 * inventory for SKU_REMOVEADS_ITEM. A successful query stores the inventory in a static field and
 * sets AccountManager's per-index availability flags. The purchase methods store one success and
 * one failure callback, and the store events later invoke them, so only the latest request's
 * callbacks are held.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using OnePF;


public class IAPManager : MonoBehaviour
{

	#region Variables

	/// <summary>
	/// Set only by billingSupportedEvent; getProductList polls this flag before querying.
	/// </summary>
	private bool _isInitialized = false;


	#endregion



	#region Attributes

	/// <summary>
	/// Must be assigned before Start. Index i pairs with GameConfigs.Android_NoAdsItem[i] and
	/// AccountManager.isProductionAllowed[i], so those arrays need at least as many entries.
	/// </summary>
	public static string[] SKU_REMOVEADS_ITEM;


	#endregion

	#region Purchasing

	/// <summary>
	/// Overwrites any earlier callbacks. If the loaded inventory already holds a purchase of
	/// productID, success is reported at once and the store is not contacted.
	/// </summary>
	public void purchaseProduct(string productID,
		 PurchaseSuccessed successedCB, PurchaseFailed failedCB)
	{
		purchaseSuccessedCallback = successedCB;

		purchaseFailedCallback = failedCB;

		selectedSku = GetCurrentPurchasingSkuDetails(productID);
		PhoenixDebug.Log(PhoenixDebug.LogTag.IAP, "curency Code: " + selectedSku.CurrencyCode + "::" + productID);

		Purchase pur = GetPurchase(productID);
		if (pur != null)
		{
			PhoenixDebug.Log(PhoenixDebug.LogTag.IAP, "Already bought " + productID);
			purchaseSuccessedCallback(pur);
			return;

		}

		OpenIAB.purchaseProduct(productID);
	}
    /// <summary>
    /// Same flow as purchaseProduct, but without the already-owned check.
    /// </summary>
    public void purchaseSubscription(string productID, PurchaseSuccessed successedCB, PurchaseFailed failedCB)
    {
        purchaseSuccessedCallback = successedCB;

        purchaseFailedCallback = failedCB;

        selectedSku = GetCurrentPurchasingSkuDetails(productID);
        PhoenixDebug.Log(PhoenixDebug.LogTag.IAP, "curency Code: " + selectedSku.CurrencyCode);
        OpenIAB.purchaseProduct(productID);
    }
	/// <summary>
	/// Returns null until the first successful inventory query.
	/// </summary>
	public Purchase GetPurchase(string sku)
	{
		return _inventory == null ? null : _inventory.GetPurchase(sku);
	}

	public SkuDetails GetCurrentPurchasingSkuDetails(string sku)
	{
		return _inventory == null ? null : _inventory.GetSkuDetails(sku);
	}

	#endregion



	#region In App Purchasing


	/// <summary>
	/// Returns the literal "InvalidValue" before any inventory has arrived.
	/// </summary>
	public string GetPriceFromSKUDetails(string sku)
	{
		return _inventory == null ? "InvalidValue" : _inventory.GetSkuDetails(sku).Price;
	}
	/// <summary>
	/// OnEnable and OnDisable attach and detach the same eight handlers, so a disabled manager
	/// receives no store events.
	/// </summary>
	void OnEnable()
	{
		OpenIABEventManager.billingSupportedEvent += billingSupportedEvent;
		OpenIABEventManager.billingNotSupportedEvent += billingNotSupportedEvent;
		OpenIABEventManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		OpenIABEventManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
		OpenIABEventManager.purchaseSucceededEvent += purchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent += purchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
	}

	void OnDisable()
	{
		OpenIABEventManager.billingSupportedEvent -= billingSupportedEvent;
		OpenIABEventManager.billingNotSupportedEvent -= billingNotSupportedEvent;
		OpenIABEventManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		OpenIABEventManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
		OpenIABEventManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent -= purchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
	}


	void billingSupportedEvent()
	{
		_isInitialized = true;
		PhoenixDebug.Log(PhoenixDebug.LogTag.IAP, "billingSupportedEvent");
	}

	void billingNotSupportedEvent(string error)
	{
		PhoenixDebug.Log(PhoenixDebug.LogTag.IAP, "billingNotSupportedEvent: " + error);
	}

	void queryInventorySucceededEvent(Inventory inventory)
	{
		PhoenixDebug.Log(PhoenixDebug.LogTag.IAP, "queryInventorySucceededEvent: " + inventory);

		// A null inventory leaves any previously stored _inventory unchanged.
		if (inventory != null)
		{
			_inventory = inventory;
			string item = string.Empty;
			// Each flag is first cleared, then set only if the inventory has details for that SKU.
			// With SKUs {a, b} and details only for b, the flags become [false, true].
			for (int i = 0; i < SKU_REMOVEADS_ITEM.Length; i++)
			{
					AccountManager.isProductionAllowed[i] = false;
					item = SKU_REMOVEADS_ITEM[i];
					if (inventory.HasDetails(item))
					{
						AccountManager.isProductionAllowed[i] = true;
					}
			}

			// The subscription flag is cleared after every successful query.
			AccountManager.Instance.isSubscriptionAllowed = false;

		}
		else
		{
			PhoenixDebug.Log(PhoenixDebug.LogTag.IAP, "Inventory is null");
		}

	}

	void queryInventoryFailedEvent(string error)
	{
		PhoenixDebug.Log(PhoenixDebug.LogTag.IAP, "queryInventoryFailedEvent: " + error);
	}

	void purchaseSucceededEvent(Purchase purchase)
	{
		// Invokes whichever callback the most recent purchase call stored.
		purchaseSuccessedCallback(purchase);

		PhoenixDebug.Log(PhoenixDebug.LogTag.IAP, "purchaseSucceededEvent: " + purchase);
	}

	void purchaseFailedEvent(int errorCode, string errorMessage)
	{

		purchaseFailedCallback(errorCode, errorMessage);
		PhoenixDebug.Log(PhoenixDebug.LogTag.IAP, "purchaseFailedEvent: " + errorMessage);
	}

	void consumePurchaseSucceededEvent(Purchase purchase)
	{
		PhoenixDebug.Log(PhoenixDebug.LogTag.IAP, "consumePurchaseSucceededEvent: " + purchase);

	}

	void consumePurchaseFailedEvent(string error)
	{
		PhoenixDebug.Log(PhoenixDebug.LogTag.IAP, "consumePurchaseFailedEvent: " + error);

	}



	/// <summary>
	/// Static, so it is shared by all instances and read by the static helpers below.
	/// </summary>
	private static Inventory _inventory = null;
	#endregion



	public delegate void TransactionRestoreFailed(string purchaseInfo);
	public delegate void TransactionRestoreSucceed();
	public delegate void PurchaseSuccessed(Purchase purchaseInfo);
	public delegate void PurchaseFailed(int error, string message);


	private PurchaseSuccessed purchaseSuccessedCallback;
	private PurchaseFailed purchaseFailedCallback;
	private TransactionRestoreFailed restoreTransactionFailedCallback;
	private TransactionRestoreSucceed restoreTransactionSucceedCallback;

	/// <summary>
	/// Details of the SKU most recently passed to a purchase method; null if inventory was not yet
	/// loaded.
	/// </summary>
	public SkuDetails selectedSku;

	void Start()
	{
		PhoenixDebug.Log(PhoenixDebug.LogTag.IAP, "SKU_REMOVEADS_ITEM :" + SKU_REMOVEADS_ITEM.Length + ": GameConfigs.Android_NoAdsItem :" + GameConfigs.Android_NoAdsItem.Length);

		for (int i = 0; i < SKU_REMOVEADS_ITEM.Length; i++)
		{
			// Maps the internal SKU to its Google Play id at the same index.
			OpenIAB.mapSku(SKU_REMOVEADS_ITEM[i], OpenIAB_Android.STORE_GOOGLE, GameConfigs.Android_NoAdsItem[i]);

		}

		init();
	}

	private void init()
	{


		// Inventory checking at init is off, and only Google Play is available and preferred. The
		// store key comes from GameConfigs.googlePublicKey. Timeouts are 20 s for inventory and 10
		// s for discovery.
		var options = new Options
		{
			checkInventoryTimeoutMs = 20000,
			discoveryTimeoutMs = 10000,
			checkInventory = false,
			verifyMode = OptionsVerifyMode.VERIFY_EVERYTHING,
			prefferedStoreNames = new[] { OpenIAB_Android.STORE_GOOGLE }, //limit selection only for Google Play
			availableStoreNames = new[] { OpenIAB_Android.STORE_GOOGLE },
			storeKeys = new Dictionary<string, string> {
				{ OpenIAB_Android.STORE_GOOGLE, GameConfigs.googlePublicKey }
				} ,
			storeSearchStrategy = SearchStrategy.INSTALLER_THEN_BEST_FIT
		};
		OpenIAB.init(options);
		// The query cannot run until billing is confirmed, so it is deferred to the coroutine.
		StartCoroutine(getProductList());
	}

	IEnumerator getProductList()
	{
		// Checks every half second. If billing is reported unsupported, the flag stays false and
		// polling continues.
		while (!_isInitialized)
		{
			yield return new WaitForSeconds(0.5f);
		}

		PhoenixDebug.Log(PhoenixDebug.LogTag.IAP, "getProductList:" + SKU_REMOVEADS_ITEM.Length);
		OpenIAB.queryInventory(SKU_REMOVEADS_ITEM);
	}


	#region Estacado
	/// <summary>
	/// Null before the first successful inventory query.
	/// </summary>
	public static Inventory getInventoryInstance()
	{
		return _inventory;
	}

	/// <summary>
	/// Returns the price of the SKU at indexGame, or "InvalidValue" when no inventory is loaded.
	/// </summary>
	public static string removeAdsPrice_Item(int indexGame)
	{
		return _inventory == null ? "InvalidValue" : _inventory.GetSkuDetails(SKU_REMOVEADS_ITEM[indexGame]).Price;
	}

	#endregion
}
