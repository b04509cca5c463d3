/*
 * Lists one product item for every remove-ads SKU in a horizontal row, with each item's alias
 * shown. The items are created once in Awake and spaced to fill a fixed total width. The purchase
 * callback reaches items the same way in both directions: setRemoveAdsAction and OnEnable give it
 * to any item lacking one. OnEnable also closes the dialog if all-games ad removal is already
 * owned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DialogRemoveAllAds : BaseGameDialog
{
    public BaseGameDialog prefabRemoveAdsDescDialog;

    private Action<int> RemoveAdsSkuItem;

    public GameObject prefabRemoveAdsItem;

    public Transform content;

    public HorizontalLayoutGroup layout;

    private List<ProductItem> listProductItem = new List<ProductItem>();

    private void Awake()
    {
        InitItems();
    }

    private void OnEnable()
    {
        if (AccountManager.Instance.IsNoAdsVersion_All)
        {
            OnButtonCloseClicked();
        }
        for (int i = 0; i < listProductItem.Count; i++)
        {
            if (RemoveAdsSkuItem != null && listProductItem[i].RemoveAdsSkuItem == null)
            {
                listProductItem[i].setRemoveAdsAction(RemoveAdsSkuItem);
            }
            listProductItem[i].setData(content, listProductItem[i].indexSKUItem, isShowRomAlias: true);
        }
    }

    public void setRemoveAdsAction(Action<int> _RemoveAdsSkuItem)
    {
        RemoveAdsSkuItem = _RemoveAdsSkuItem;
        for (int i = 0; i < listProductItem.Count; i++)
        {
            if (listProductItem[i].RemoveAdsSkuItem == null)
            {
                listProductItem[i].setRemoveAdsAction(RemoveAdsSkuItem);
            }
        }
    }

    public void OnButtonCloseClicked()
    {
        OnCloseClicked("true", BUTTON_ACTION_CLOSE);
    }

    public void OnButtonHintClicked()
    {
        gameManager.DIALOG_OPENER.OpenDialog(prefabRemoveAdsDescDialog);
    }

    private void InitItems()
    {
        int itemsWidth = 0;
        for (int i = 0; i < IAPManager.SKU_REMOVEADS_ITEM.Length; i++)
        {
            ProductItem item = UnityEngine.Object.Instantiate(prefabRemoveAdsItem).GetComponent<ProductItem>();
            item.setData(content, i, isShowRomAlias: true);
            // The widths are stored as strings, one per SKU index; int.Parse throws on a
            // non-numeric entry.
            itemsWidth += int.Parse(GameConfigs.coverRomWith[i]);
            if (RemoveAdsSkuItem != null)
            {
                item.setRemoveAdsAction(RemoveAdsSkuItem);
            }
            listProductItem.Add(item);
        }
        // Spreads the width left over from 794 across the n−1 gaps between n items, using integer
        // division. For example, three items 200 wide give (794−600)/2 = 97. A single SKU makes
        // the divisor zero, which throws.
        layout.spacing = (794 - itemsWidth) / (IAPManager.SKU_REMOVEADS_ITEM.Length - 1);
    }
}
