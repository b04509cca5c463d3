/*
 * Whenever the dialog is enabled, shows only the 3-button instruction layout and hides the
 * 6-button and combo layouts.
 */
using UnityEngine;
using UnityEngine.UI;
using MyClasses;

public class DialogCustomizeControlInstruction : BaseGameDialog
{

    public GameObject layout_3;
    public GameObject layout_6;
    public GameObject layout_Combo;

    void OnEnable()
    {
        layout_Combo.SetActive(false);
        layout_3.SetActive(true);
        layout_6.SetActive(false);
    }
    void Update()
    {

    }
}
