/*
 * Controls settings dialog that opens the handheld, customization and advanced settings dialogs
 * through the game manager's dialog opener. It shows the 3-button layout each time it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using MyClasses;

public class DialogControls : BaseGameDialog 
{
	public DialogControlsHandheld prefabHanheldDialog;
	public DialogCustomizeControlInstruction prefabCustomizeControlInstruction;
	public DialogAdvancedControlSettings prefabAdvancedControlSettings;
	public DialogControllerMapping prefabControllerMapping;
	public GameObject layout3;
	public GameObject layout6;
	public GameObject layoutCombo;

	Toggle mLockDPad;
	Text mMessage;
	bool mIsUIReady;

	void Awake()
	{
		// Looks the game manager up in the scene when it has not been assigned.
		if(gameManager == null) {
			gameManager = FindObjectOfType<GameManager>();
		}
	}

	void OnEnable()
	{
		mIsUIReady = true;
		// SetButtonLayout shows layout6 for any value other than 3; this class never changes
		// layoutCombo.
		SetButtonLayout(3);
	}

	public void OnClickDPad()
	{
	}
	
	public void OnClickLockDPad()
	{
		if(mIsUIReady) {
		}
	}

	public void OpenHandheldControllerInstruction(){
		gameManager.DIALOG_OPENER.OpenDialog(prefabHanheldDialog);
	}

	public void OpenCustomizeControlInstruction()
	{
		gameManager.DIALOG_OPENER.OpenDialog(prefabCustomizeControlInstruction);
	}
	
	public void OnButtonCustomizeClicked()
	{
		gameManager.DIALOG_OPENER.OpenDialog(prefabAdvancedControlSettings);
	}
	
	void SetButtonLayout(int layout)
	{
		if (layout == 3) {
			layout3.SetActive(true);
			layout6.SetActive(false);
		} else {
			layout3.SetActive(false);
			layout6.SetActive(true);
		}
	}
}
