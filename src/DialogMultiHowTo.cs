/*
 * Fills a how-to dialog's title and content from a JSON object passed as load data. The optional
 * "title" and "content" values are localization keys resolved through MyLocalizationManager, and
 * missing keys or non-object data leave the text unchanged.
 */
using UnityEngine.UI;
using UnityEngine;
using Fabric.Internal.ThirdParty.MiniJSON;
using MyClasses;

public class DialogMultiHowTo : BaseGameDialog {
	public Text titleText;
	public Text contentText;

	public override void OnLoaded(string data){
		base.OnLoaded (data);
		if (!string.IsNullOrEmpty (data)) {
			var jsonData = Json.Deserialize (data) as System.Collections.IDictionary;
			if (jsonData != null) {
				if (jsonData.Contains("title")) {
					titleText.text = MyLocalizationManager.LoadKey((string)jsonData ["title"]);
				}
				if (jsonData.Contains("content")) {
					contentText.text = MyLocalizationManager.LoadKey((string)jsonData ["content"]);
				}
			}
		}
	}
}
