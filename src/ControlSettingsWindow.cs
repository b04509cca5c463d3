/*
 * Closing the control settings window saves the input settings through GameInputController, then
 * destroys the window's GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using InControl;

public class ControlSettingsWindow : MonoBehaviour
{
    public ControlSettingsWindow()
    {

    }


    public void OnClickClose()
    {
        GameInputController.Instance.SaveInputSettings();
        Object.DestroyObject(this.gameObject);
    }

    public void OnClickTellMeMore()
    {

    }

    public void OnSliderSensitivyChange()
    {

    }
}
