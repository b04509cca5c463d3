/*
 * On each enable, sets the haptic dropdown caption to a localized label followed by the selected
 * option's text.
 */
using MyClasses;
using UnityEngine;
using UnityEngine.UI;

public class ControlLayoutEditorUI : MonoBehaviour
{
	public Dropdown hapticDropdown;

	public Dropdown buttonLayoutDropdown;

	private void OnEnable()
	{
		this.hapticDropdown.captionText.text = 
			$"{MyClasses.MyLocalizationManager.LoadKey("_HAPTIC_LABEL")}: {this.hapticDropdown.options[this.hapticDropdown.value].text}";
	}
}
