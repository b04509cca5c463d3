/*
 * Sets up one remove-ads store card for the SKU at the given index and reports clicks through the
 * action set by setRemoveAdsAction. setData reparents the card and hides its object when that
 * product is not allowed. Otherwise it shows the price and disables buying when this game or all
 * games are already ad-free. The last SKU index gets the best-value badge and the all-games label;
 * other indexes show either the ROM alias or a this-game label.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;


public class ProductItem : MonoBehaviour {
	public LayoutElement layout;
	public GameObject go_ProductItem;

	public Button btn_PriceItem;
	public Text textPriceItem;

	public MyImageLoader imgCover;
	public GameObject go_BestValue;
	public Text text_RomAlias;

	public Action<int> RemoveAdsSkuItem;
	public int indexSKUItem;

	private string coverPath = "Cover/cover{0}";
	public void setRemoveAdsAction(Action<int> _RemoveAdsSkuItem)
	{
		RemoveAdsSkuItem = _RemoveAdsSkuItem;
	}

	public void setData(Transform parent ,int indexSKUItem,bool isShowRomAlias = false){
		var isIAPEnabled = AccountManager.isProductionAllowed [indexSKUItem];
		go_ProductItem.SetActive (isIAPEnabled);
		go_ProductItem.transform.SetParent (parent);
		go_ProductItem.transform.localScale = Vector3.one;
		this.indexSKUItem = indexSKUItem;

		if (isIAPEnabled) {
			textPriceItem.text = IAPManager.removeAdsPrice_Item (indexSKUItem);

			if (AccountManager.Instance.IsNoAdsVersion_All || AccountManager.Instance.IsNoAdsVersion (indexSKUItem)) {
				btn_PriceItem.interactable = false;
			}
		}

		int max = IAPManager.SKU_REMOVEADS_ITEM.Length - 1;
		go_BestValue.SetActive (indexSKUItem == max);

		if (isShowRomAlias && indexSKUItem < max) {
			text_RomAlias.text = GameConfigs.romAlias [indexSKUItem];
		} else if (indexSKUItem < max) {
			text_RomAlias.text = MyClasses.MyLocalizationManager.LoadKey ("_REMOVE_ADS_THIS_GAME");

		} else {
			text_RomAlias.text =  MyClasses.MyLocalizationManager.LoadKey ("_REMOVE_ADS_ALL_GAMES");
		}
		// The format string is kept for a later setData call. For example, index 0 gives
		// "Cover/cover1".
		string cover = string.Format (coverPath, indexSKUItem+1);
		imgCover.m_Path = cover;
		imgCover.Refresh ();
		imgCover.GetComponent<LayoutElement> ().preferredHeight = 240;
		// The card width is parsed per index from a string config, while the cover height is fixed
		// at 240.
		layout.preferredWidth = int.Parse (GameConfigs.coverRomWith [indexSKUItem]);
	}

	public void OnButtonThisGameClicked()
	{
		if (RemoveAdsSkuItem != null) {
			RemoveAdsSkuItem(indexSKUItem);
		}
	}
}
