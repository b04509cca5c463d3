/*
 * A loading dialog with an optional button: a click reports "cancel - " plus customData to
 * loadingCancelAction, if one is set, and then closes the dialog, while FinishedLoading closes it
 * without notifying anyone.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Fabric.Internal.ThirdParty.MiniJSON;

public class DialogLoading : BaseGameDialog {

    GameObject mCanvas;
    public Text txtTitle;
    public Text txtButtonDone;
    public Action<string> loadingCancelAction;
    public string customData = String.Empty;

	public override void OnLoaded (string data)
	{
        if (!string.IsNullOrEmpty(data)) {
        }
	}

    public void SetActiveButton(bool status) {
        // The text's parent is the button object, so this shows or hides the whole button.
        txtButtonDone.transform.parent.gameObject.SetActive(status);
        ControlNavigationHandler.Instance.SetNewStateName(this.gameObject);
    }

    public void OnButtonClicked() {
        if (loadingCancelAction != null) {
            loadingCancelAction("cancel - " + customData);    
        }
        OnCloseClicked("true");
    }

    public void FinishedLoading(string data = null) {
        OnCloseClicked("true");
    }
}
