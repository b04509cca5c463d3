/*
 * Passes the chosen button name to the mapping dialog, then closes itself.
 */
using MyClasses;
using UnityEngine;

public class DialogControllerButtonSelection : BaseGameDialog
{
	public DialogControllerMapping dialogControllerMapping;

	public void SelectButton(string buttonName)
	{
		dialogControllerMapping.ApplyNewControllerButton(buttonName);
		OnCloseClicked();
	}
}
