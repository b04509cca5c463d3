/*
 * Button-mapping dialog that can switch game input updates back on after a delay. It closes
 * through its done button or through FinishedLoading.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogButtonRecognition : BaseGameDialog 
{
	private GameObject mCanvas;
	public Text txtTitle;
	public Text txtButtonDone;

	public System.Action<string> loadingCancelAction;
	
	public override void OnLoaded(string data)
	{
		// When the data contains "showbuttondelay", input updating is switched back on 0.5 seconds
		// later.
		if (!string.IsNullOrEmpty(data) && data.Contains ("showbuttondelay")) {
			float delayTime = float.Parse(data.Split(new char[]{'='})[1]);
			Invoke ("EnableMapping",0.5f);
		}
	}

	void EnableMapping()
	{			
		GameInputController.Instance.isEnableUpdate = true;
	}

	void ShowActiveButton()
	{
		SetActiveButton(true);
	}

	public void SetActiveButton(bool status)
	{
		txtButtonDone.transform.parent.gameObject.SetActive(status);
		ControlNavigationHandler.Instance.SetNewStateName(gameObject);
	}
	
	/// <summary>
	/// Runs the cancel callback with "cancel" before closing with "true".
	/// </summary>
	public void OnButtonClicked()
	{
		if (loadingCancelAction != null) loadingCancelAction("cancel");
		OnCloseClicked("true");
	}

	public void FinishedLoading(string data){
		OnCloseClicked("true");
	}
}
