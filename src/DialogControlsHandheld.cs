/*
 * Handheld controls dialog that hides its second button row when enabled, closes on back, and
 * opens the controller-mapping dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogControlsHandheld : BaseGameDialog
{
    public DialogControllerMapping prefabControllerMapping;

    public GameObject secondLine;

    void OnEnable(){
        secondLine.SetActive (false);
    }

	public override void OnOpen(string data)
	{
		base.OnOpen(data);
	}

	public void OnBtnBackClicked()
	{
		OnCloseClicked("true");
	}

    private void SetButtonLayout(int layout) {
        // Only layout 6 shows the second row; any other value hides it.
        if (layout == 6) {
            secondLine.SetActive(true);
        } else {
            secondLine.SetActive(false);
        }
    } 

    public void OnCustomizeButtonClicked()
    {        
        this.GameManager.DIALOG_OPENER.OpenDialog(prefabControllerMapping);
    }
}
