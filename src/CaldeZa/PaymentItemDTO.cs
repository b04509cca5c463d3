/*
 * Serializable record of one payment item's activation flag, SKU, price, currency and type.
 */
using System;

namespace CaldeZa
{
    [Serializable]
    public class PaymentItemDTO
    {
        public bool isActivated;
        public int currencyId;
        public string itemSku;
        public int price;
        public int typeId;
    }
}
