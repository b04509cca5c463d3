/*
 * Single-button confirmation dialog. On click it plays the select sound, closes without the close
 * sound, then passes confirmData to confirmAction.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class DialogConfirmation : BaseGameDialog 
{
	public Text txtTitle;
	public Text txtContent;
	public Text txtPositiveButton;
	public GameObject header;
	public GameObject btnClose;
	public GameObject btnOK;
	
	public Action<string> confirmAction;
	public string confirmData = string.Empty;

	public override void OnLoaded(string data)
	{
		// The "no_ok_button" marker in the open data hides the OK button.
		if (data.Contains ("no_ok_button")) {
			btnOK.SetActive(false);
		}
	}
	
	public void ActiveCloseButton(bool isActive)
	{
		btnClose.SetActive(isActive);
	}
	
	public void OnButtonClicked()
	{
		if (gameManager.SOUND_ENABLE) this.AudioController.PlaySfx (SFX_ID.SELECT);
		OnCloseClicked(NO_SFX);
		if (confirmAction != null) confirmAction(confirmData);
	}
	
	public void SetHeaderVisibility(bool shouldShow)
	{
		header.SetActive(shouldShow);
	}
}
