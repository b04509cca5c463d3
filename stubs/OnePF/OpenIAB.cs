// Stand-in for the OpenIAB billing plugin (namespace OnePF): a store that answers unpaid. Only tests may flip OpenIAB.Paid.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using StandIn;

namespace OnePF
{
    public enum OptionsVerifyMode { VERIFY_EVERYTHING }
    public enum SearchStrategy { INSTALLER_THEN_BEST_FIT }

    public class Options
    {
        public int discoveryTimeoutMs, checkInventoryTimeoutMs;
        public bool checkInventory;
        public OptionsVerifyMode verifyMode;
        public string[] prefferedStoreNames, availableStoreNames;
        public Dictionary<string, string> storeKeys;
        public SearchStrategy storeSearchStrategy;
    }

    public static class OpenIAB_Android
    {
        public const string STORE_GOOGLE = "com.google.play";
    }

    public class SkuDetails
    {
        public string ItemType, Sku, Price, CurrencyCode;
        public override string ToString() { return "SkuDetails " + Sku + " " + Price + " " + CurrencyCode; }
    }

    public class Purchase
    {
        public string OrderId, PackageName, Sku, Token, OriginalJson, Signature;
        public long PurchaseTime;
        public string Serialize()
        {
            return new JObject { ["orderId"] = OrderId, ["packageName"] = PackageName, ["sku"] = Sku, ["purchaseTime"] = PurchaseTime,
                ["token"] = Token, ["originalJson"] = OriginalJson, ["signature"] = Signature }.ToString(Newtonsoft.Json.Formatting.None);
        }
        public override string ToString() { return "Purchase " + Sku + " order " + OrderId; }
    }

    public class Inventory
    {
        readonly Dictionary<string, SkuDetails> details = new Dictionary<string, SkuDetails>();
        readonly Dictionary<string, Purchase> purchases = new Dictionary<string, Purchase>();
        internal Inventory(IEnumerable<SkuDetails> d, IEnumerable<Purchase> p)
        {
            foreach (SkuDetails s in d) details[s.Sku] = s;
            foreach (Purchase s in p) purchases[s.Sku] = s;
        }
        public SkuDetails GetSkuDetails(string sku) { return sku != null && details.TryGetValue(sku, out SkuDetails d) ? d : null; }
        public Purchase GetPurchase(string sku) { return sku != null && purchases.TryGetValue(sku, out Purchase p) ? p : null; }
        public bool HasDetails(string sku) { return sku != null && details.ContainsKey(sku); }
        public override string ToString() { return "Inventory: " + details.Count + " items, " + purchases.Count + " purchases"; }
    }

    /// <summary>The plugin's results, raised in a later frame as the native store's replies are.</summary>
    public static class OpenIABEventManager
    {
        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<Inventory> queryInventorySucceededEvent;
        public static event Action<string> queryInventoryFailedEvent;
        public static event Action<Purchase> purchaseSucceededEvent;
        public static event Action<int, string> purchaseFailedEvent;
        public static event Action<Purchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;

        internal static void BillingSupported() { billingSupportedEvent?.Invoke(); }
        internal static void BillingNotSupported(string e) { billingNotSupportedEvent?.Invoke(e); }
        internal static void InventoryReady(Inventory i) { queryInventorySucceededEvent?.Invoke(i); }
        internal static void InventoryFailed(string e) { queryInventoryFailedEvent?.Invoke(e); }
        internal static void Bought(Purchase p) { purchaseSucceededEvent?.Invoke(p); }
        internal static void NotBought(int code, string e) { purchaseFailedEvent?.Invoke(code, e); }
        internal static void Consumed(Purchase p) { consumePurchaseSucceededEvent?.Invoke(p); }
        internal static void NotConsumed(string e) { consumePurchaseFailedEvent?.Invoke(e); }
    }

    public static class OpenIAB
    {
        /// <summary>Test switch, default false (unpaid): when true a purchase goes through. Nothing but a test sets it.</summary>
        public static bool Paid;

        /// <summary>The store's price list, by a word in the store SKU; the last row is every other product.</summary>
        static readonly string[,] priceTable = { { "bundle", "$4.99" }, { "", "$1.99" } };

        public const int ResultUserCanceled = -1005;

        static readonly Dictionary<string, string> storeSkus = new Dictionary<string, string>();
        static readonly Dictionary<string, Purchase> owned = new Dictionary<string, Purchase>();
        static bool ready;
        static int orders;

        /// <summary>
        /// The store name is ignored, so one mapping per SKU serves every store and a later call
        /// replaces an earlier one; the real plugin keeps a separate mapping for each store.
        /// </summary>
        public static void mapSku(string sku, string storeName, string storeSku) { storeSkus[sku] = storeSku; }

        public static void init(Options options)
        {
            SdkFrames.Next(() =>
            {
                if (options == null || options.storeKeys == null || !options.storeKeys.ContainsKey(OpenIAB_Android.STORE_GOOGLE))
                {
                    OpenIABEventManager.BillingNotSupported("No store key for " + OpenIAB_Android.STORE_GOOGLE);
                    return;
                }
                ready = true;
                OpenIABEventManager.BillingSupported();
            });
        }

        static string StoreSku(string sku) { return storeSkus.TryGetValue(sku, out string s) ? s : sku; }

        static string PriceOf(string storeSku)
        {
            for (int i = 0; i < priceTable.GetLength(0); i++)
                if (storeSku.IndexOf(priceTable[i, 0], StringComparison.OrdinalIgnoreCase) >= 0) return priceTable[i, 1];
            return null;
        }

        public static void queryInventory(string[] skus)
        {
            SdkFrames.Next(() =>
            {
                if (!ready) { OpenIABEventManager.InventoryFailed("Billing not initialized"); return; }
                List<SkuDetails> details = new List<SkuDetails>();
                foreach (string sku in skus ?? new string[0])
                {
                    if (sku == null) continue;
                    string price = PriceOf(StoreSku(sku));
                    if (price != null) details.Add(new SkuDetails { Sku = sku, ItemType = "inapp", Price = price, CurrencyCode = "USD" });
                }
                // Owned purchases live only in memory for this run; the real store keeps
                // unconsumed purchases across restarts and returns them in the inventory.
                OpenIABEventManager.InventoryReady(new Inventory(details, owned.Values.Where(p => skus != null && skus.Contains(p.Sku)).ToList()));
            });
        }

        /// <summary>
        /// No store screen opens here: unless Paid is set, every purchase fails with the
        /// user-canceled code, whereas the real plugin shows the store's purchase flow and the
        /// player decides.
        /// </summary>
        public static void purchaseProduct(string sku)
        {
            SdkFrames.Next(() =>
            {
                if (!ready) { OpenIABEventManager.NotBought(-1008, "Billing not initialized"); return; }
                if (!Paid)
                {
                    SdkRecorder.Line("billing purchase " + sku + " not paid");
                    OpenIABEventManager.NotBought(ResultUserCanceled, "User canceled. Payment not made (response: " + ResultUserCanceled + ":User cancelled)");
                    return;
                }
                long time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                string order = "GPA.0000-0000-0000-" + (++orders).ToString("00000");
                string package = UnityEngine.Application.identifier;
                string token = Guid.NewGuid().ToString("N");
                string json = new JObject { ["orderId"] = order, ["packageName"] = package, ["productId"] = StoreSku(sku), ["purchaseTime"] = time, ["purchaseState"] = 0, ["purchaseToken"] = token }.ToString(Newtonsoft.Json.Formatting.None);
                // The Signature is a base64 SHA-256 hash of the JSON, not a signature made with
                // the developer's key as Google Play gives, so a check against the app's public
                // license key would fail.
                Purchase p = new Purchase { Sku = sku, OrderId = order, PackageName = package, PurchaseTime = time, Token = token, OriginalJson = json,
                    Signature = Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(json))) };
                owned[sku] = p;
                SdkRecorder.Line("billing purchase " + sku + " paid order=" + order);
                OpenIABEventManager.Bought(p);
            });
        }

        public static void consumeProduct(Purchase purchase)
        {
            SdkFrames.Next(() =>
            {
                if (purchase != null && owned.Remove(purchase.Sku)) OpenIABEventManager.Consumed(purchase);
                else OpenIABEventManager.NotConsumed("Item not owned: " + (purchase == null ? "null" : purchase.Sku));
            });
        }
    }
}
