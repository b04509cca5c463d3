/*
 * Two-button dialog whose button colours can be set by a JSON string passed to OnLoaded. That
 * string is also kept and passed to the positive, negative or close callback. Each button plays
 * its sound, closes the dialog tagged with that button's action, then runs its callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class Dialog2Buttons : BaseGameDialog 
{
	public enum BackgroundColor
	{
		Red,
		Green,
		Blue
	}
	
	public Text txtTitle;
	public Text txtContent;
	public Text txtButtonNamePositive;
	public Text txtButtonNameNegative;

	public Image bgPositiveButton;
	public Image bgNegativeButton;
	public Sprite[] backgroundSprites;

	public System.Action<string> positiveAction;
	public System.Action<string> negativeAction;
	public GameObject btnClose;
	public bool forceCloseAllDialogsWhenClose = true;
	
	/// <summary>
	/// Holds the raw OnLoaded string, which is passed unchanged to each callback.
	/// </summary>
	private string dataString;
	
	public override void OnLoaded(string data)
	{
		dataString = data;
		// Any parse or cast failure is swallowed and the default sprites remain. Enum.Parse is
		// case-sensitive, so "green" throws, and a failing positiveColor also skips negativeColor.
		try {
			if (!string.IsNullOrEmpty(data)) {
				IDictionary dict = (IDictionary)Fabric.Internal.ThirdParty.MiniJSON.Json.Deserialize(data);
				if (dict != null) {
					if (dict.Contains("positiveColor")) {
						var colorPos = (BackgroundColor)System.Enum.Parse(typeof(BackgroundColor), (string)dict["positiveColor"]);
						UpdateBackground(bgPositiveButton, colorPos);
					}
					if (dict.Contains("negativeColor")) {
						var colorNeg = (BackgroundColor)System.Enum.Parse(typeof(BackgroundColor), (string)dict["negativeColor"]);
						UpdateBackground(bgNegativeButton, colorNeg);
					}
				}
			}
		} catch (System.Exception) {}
	}

	public void OnButtonYesClicked()
	{
		if (gameManager.SOUND_ENABLE) this.AudioController.PlaySfx(SFX_ID.SELECT);
		// NO_SFX suppresses the close sound because the click sound has just played. The dialog
		// closes before the callback runs.
		OnCloseClicked (new string[] { BaseGameDialog.NO_SFX, BUTTON_ACTION_POSITIVE });
		if (positiveAction != null) positiveAction (dataString);
	}
	
	public void OnButtonNoClicked()
	{
		if (gameManager.SOUND_ENABLE) this.AudioController.PlaySfx(SFX_ID.CANCEL);
		OnCloseClicked (new string[] { BaseGameDialog.NO_SFX, BUTTON_ACTION_NEGATIVE });
		if (negativeAction != null) negativeAction (dataString);
	}
	
	public void ActiveCloseButton(bool isActive)
	{
		btnClose.SetActive(isActive);
	}
	
	public void OnCloseAllDialog()
	{
		// Either closes every dialog in the current scene or only this one; closeAction runs in
		// both cases.
		if (forceCloseAllDialogsWhenClose) {
			sceneController.CurrentGameScene.CloseAllDialog(this, string.Empty);
		} else {
			if (gameManager.SOUND_ENABLE) this.AudioController.PlaySfx(SFX_ID.CANCEL);
			OnCloseClicked (BaseGameDialog.NO_SFX);
		}
		if (closeAction != null) closeAction (dataString);
	}

	/// <summary>
	/// Uses the sprite at the enum's index (Red 0, Green 1, Blue 2). An index past the end of the
	/// array falls back to 0, so Blue with two sprites uses sprite 0.
	/// </summary>
	void UpdateBackground(Image image, BackgroundColor color)
	{
		if (backgroundSprites == null || backgroundSprites.Length == 0) return;
		var i = (int)color;
		if (i >= backgroundSprites.Length) i = 0;
		image.sprite = backgroundSprites[i];
	}
}
