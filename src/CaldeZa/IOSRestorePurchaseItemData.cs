/*
 * Serializable record of one restored purchase item, holding two string identifiers and an integer
 * quantity.
 */
using System;

namespace CaldeZa
{
    #region IOS Restore Purchase Item
    [Serializable]
    public class IOSRestorePurchaseItemData
    {
        public string id;
        public string sku;
        public int quantity;
    }
    #endregion
}
