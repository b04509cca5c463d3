/*
 * Offers ad removal with two product items, one for the current game and one for the last entry in
 * the remove-ads SKU list, plus an optional subscription item. The items are created once in
 * Awake. The purchase callback can arrive before or after that, so both setRemoveAdsAction and
 * OnEnable give it to any item that has none yet. Each time the dialog is enabled, it closes at
 * once if all-games ad removal is already owned, and otherwise refreshes every item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DialogRemoveAds : BaseGameDialog
{
    public BaseGameDialog prefabRemoveAdsDescDialog;

    private Action<int> RemoveAdsThisGame;

    public Action RemoveAdsAllGames;

    public GameObject prefabRemoveAdsItem;

    public Transform content;

    public GameObject productItem;

    public GameObject subscriptionItem;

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
            // Only items without a callback receive one, so an existing callback is never
            // replaced.
            if (RemoveAdsThisGame != null && listProductItem[i].RemoveAdsSkuItem == null)
            {
                listProductItem[i].setRemoveAdsAction(RemoveAdsThisGame);
            }
            Debug.Log("DialogRemoveAds - OnEnable::" + i + "::" + listProductItem[i].indexSKUItem + ":" + AccountManager.Instance.IsNoAdsVersion(listProductItem[i].indexSKUItem));
            // Re-applies the item's own SKU index so that its display reflects the current
            // ownership state.
            listProductItem[i].setData(content, listProductItem[i].indexSKUItem);
        }
    }

    public void setRemoveAdsAction(Action<int> _RemoveAdsSkuItem)
    {
        RemoveAdsThisGame = _RemoveAdsSkuItem;
        for (int i = 0; i < listProductItem.Count; i++)
        {
            if (listProductItem[i].RemoveAdsSkuItem == null)
            {
                listProductItem[i].setRemoveAdsAction(RemoveAdsThisGame);
            }
        }
    }

    public void OnButtonCloseClicked()
    {
        OnCloseClicked("true", BUTTON_ACTION_CLOSE);
    }

    public void OnButtonThisGameClicked()
    {
        if (RemoveAdsThisGame != null)
        {
            // Passes the current game's index to the callback.
            RemoveAdsThisGame(GameConfigs.indexGame);
        }
    }

    public void OnButtonAllGameClicked()
    {
        if (RemoveAdsAllGames != null)
        {
            RemoveAdsAllGames();
        }
    }

    public void OnButtonHintClicked()
    {
        gameManager.DIALOG_OPENER.OpenDialog(prefabRemoveAdsDescDialog);
    }

    private void initItemInBundle(int gameIndex)
    {
        // The productItem field is overwritten on each call, so after InitItems it holds the item
        // created last.
        productItem = UnityEngine.Object.Instantiate(prefabRemoveAdsItem);
        ProductItem item = productItem.GetComponent<ProductItem>();
        item.setData(content, gameIndex);
        if (RemoveAdsThisGame != null)
        {
            item.setRemoveAdsAction(RemoveAdsThisGame);
        }
        listProductItem.Add(item);
    }

    private void InitItems()
    {
        initItemInBundle(GameConfigs.indexGame);
        // Uses the last index of the SKU list; for example, five SKUs give index 4.
        initItemInBundle(IAPManager.SKU_REMOVEADS_ITEM.Length - 1);
        if (subscriptionItem != null)
        {
            // The subscription item is shown only when the account allows subscriptions, and its
            // button is made clickable only when it is shown.
            subscriptionItem.SetActive(AccountManager.Instance.isSubscriptionAllowed);
            if (subscriptionItem.activeSelf)
            {
                subscriptionItem.GetComponent<Button>().interactable = true;
            }
        }
    }
}
