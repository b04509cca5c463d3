/*
 * Runs the on-screen control editor. Awake spawns an AdvancedControlEditor and an
 * AdvancedControlOverlay from prefabs, links each editable button to its overlay twin, and shows
 * the editor panel after a short delay. The dropdowns and buttons pass the player's choices to the
 * editor. Haptic intensity goes to HapticTouch, which applies it at once but stores it only on
 * confirm. Opacity is edited on a second panel that swaps places with the layout panel. Every exit
 * path re-shows the scene's "Overlay" object and destroys both spawned objects, so they last only
 * as long as this dialog.
 */
using MyClasses;
using UnityEngine;
using UnityEngine.UI;

public class DialogAdvancedControlSettings : BaseGameDialog
{
	public GameObject prefabAdvancedControlSettings;
	public GameObject prefabAdvancedControlOverlay;
	public Image bgImg;
	public Dropdown styleSelect;
	public Dropdown hapticSelect;
	public Dropdown layoutSelect;
	public Button confirmButton;
	public GameObject controlLayoutEditorUI;
	public GameObject opacityEditorUI;
	public Slider opacitySlider;
	public Image buttonLayout_6_bg;
	public Image buttonLayout_3_bg;
	public Transform hapticDropdownPrimaryLocation;
	public Transform hapticDropdownSecondaryLocation;
	public GameObject buttonLayoutToggle;
	public GameObject opacitySettingButton;

	private AdvancedControlEditor btnEditor;
	private AdvancedControlOverlay uiOverlay;
	private bool initialised;

	public int layout = 3;

	private void Awake()
	{
		// The background is fully opaque in the main menu; elsewhere alpha 0.8 leaves the scene
		// behind faintly visible.
		if (FindObjectOfType<MainMenuScene>() != null)
		{
			bgImg.color = new Color(0.0f, 0.0f, 0.0f, 1f);
		}
		else
		{
			bgImg.color = new Color(0.0f, 0.0f, 0.0f, 0.8f);
		}

		if (btnEditor == null)
		{
			GameObject btnEditorGO = Instantiate(prefabAdvancedControlSettings, new Vector3(0f, 0f, 100f), Quaternion.identity);
			btnEditor = btnEditorGO.GetComponent<AdvancedControlEditor>();
			btnEditor.controlLayoutManager = FindObjectOfType<ControlLayoutManager>();
			btnEditor.panel.SetActive(false);
		}
		if (uiOverlay == null)
		{
			GameObject uiOverlayGO = Instantiate(prefabAdvancedControlOverlay, new Vector3(0f, 0f, 100f), Quaternion.identity);
			uiOverlay = uiOverlayGO.GetComponent<AdvancedControlOverlay>();
			Canvas canvas = uiOverlayGO.GetComponent<Canvas>();
			canvas.worldCamera = Camera.main;
		}

		// ShowAdvancedControlSettings runs 0.4 seconds after Awake ends, so layout has already
		// been read from PlayerPrefs further down when it positions the overlays.
		Invoke("ShowAdvancedControlSettings", 0.4f);

		overlay = GameObject.Find("Overlay");
		// The scene overlay is hidden only in the play scene; the exit handlers reactivate it
		// whenever it was found.
		if (overlay && FindObjectOfType<PlayGameScene>() != null) //Only present in play game scene
		{
			overlay.SetActive(false);
		}


		// Pairs each editor button with its overlay counterpart: ten pairs, from the d-pad to
		// btnC3.
		btnEditor.dPad.AddOverlay(uiOverlay.dPad);
		btnEditor.btnA.AddOverlay(uiOverlay.btnA);
		btnEditor.btnB.AddOverlay(uiOverlay.btnB);
		btnEditor.btnC.AddOverlay(uiOverlay.btnC);
		btnEditor.btnX.AddOverlay(uiOverlay.btnX);
		btnEditor.btnY.AddOverlay(uiOverlay.btnY);
		btnEditor.btnZ.AddOverlay(uiOverlay.btnZ);
		btnEditor.btnC1.AddOverlay(uiOverlay.btnC1);
		btnEditor.btnC2.AddOverlay(uiOverlay.btnC2);
		btnEditor.btnC3.AddOverlay(uiOverlay.btnC3);

		// The stored layout defaults to 3 and is used when ShowAdvancedControlSettings runs after
		// Awake.
		layout = PlayerPrefs.GetInt("KEY_BUTTON_LAYOUT", 3);

		hapticSelect.transform.SetParent(hapticDropdownPrimaryLocation);
		hapticSelect.transform.localPosition = Vector3.zero;
		layoutSelect.gameObject.SetActive(false);

		// initialised is still false here, so this call plays no sound.
		SetButtonLayout(3);

		// Makes OnPhysicalBackButtonPressed the handler for onClosePopDialogAction; it hides the
		// panel and destroys the spawned objects.
		onClosePopDialogAction = OnPhysicalBackButtonPressed;
	}

	void Start()
	{
		controlLayoutEditorUI.SetActive(true);
		opacityEditorUI.SetActive(false);

		// Option indices equal the stored values: style 0 is modern and 1 is arcade; haptic 0 is
		// off, 1 weak and 2 strong, matching HapticTouch.
		styleSelect.options[0].text = MyLocalizationManager.LoadKey("_ADVANCED_CONTROL_MODERN");
		styleSelect.options[1].text = MyLocalizationManager.LoadKey("_ADVANCED_CONTROL_ARCADE");
		styleSelect.value = PlayerPrefs.GetInt("KEY_CONTROLLER_STYLE", 0);

		hapticSelect.options[0].text = MyLocalizationManager.LoadKey("_HAPTIC_OFF");
		hapticSelect.options[1].text = MyLocalizationManager.LoadKey("_HAPTIC_WEAK");
		hapticSelect.options[2].text = MyLocalizationManager.LoadKey("_HAPTIC_STRONG");
		hapticSelect.value = PlayerPrefs.GetInt("KEY_VIBRATION_MODE", 0);
		// The caption is built by hand as the label plus the chosen option, for example "<haptic
		// label>: <weak label>"; OnHapticIntensitySelected rebuilds it on each change.
		hapticSelect.captionText.text = MyLocalizationManager.LoadKey("_HAPTIC_LABEL") + ": " + hapticSelect.options[hapticSelect.value].text;

		layoutSelect.options[0].text = MyLocalizationManager.LoadKey("_ADVANCED_CONTROL_3_BUTTONS");
		layoutSelect.options[1].text = MyLocalizationManager.LoadKey("_ADVANCED_CONTROL_6_BUTTONS");
		// A stored layout of 3 selects option 0; any other stored value selects option 1, the
		// six-button layout.
		layoutSelect.value = PlayerPrefs.GetInt("KEY_BUTTON_LAYOUT", 3) == 3 ? 0 : 1;

		// Set last so that SetButtonLayout calls made during Awake stay silent.
		initialised = true;
	}

	void Update()
	{
		// Checked every frame, so confirm stays disabled for as long as the editor reports
		// overlapping buttons.
		confirmButton.interactable = !btnEditor.hasButtonOverlap;
	}

	void OnDisable()
	{
		if (btnEditor != null)
		{
			HideAdvancedControlSettings();
		}
	}

	public override void OnBecomeBackground()
	{
		base.OnBecomeBackground();

		// Disables every child Button component while another dialog sits on top;
		// OnBecomeForeground re-enables them all.
		Button[] buttons = GetComponentsInChildren<Button>();
		foreach (Button button in buttons)
		{
			button.enabled = false;
		}
	}

	public override void OnBecomeForeground()
	{
		base.OnBecomeForeground();

		Button[] buttons = GetComponentsInChildren<Button>();
		foreach (Button button in buttons)
		{
			button.enabled = true;
		}
	}

	public void OnConfirmButtonPressed()
	{
		// Applies the editor's layout changes and makes the previewed haptic mode permanent before
		// closing.
		btnEditor.ApplySettings();
		HapticTouch.SaveVibrationSetting(hapticSelect.value);

		OnDoneClicked();
		// The spawned editor and overlay are destroyed explicitly because this dialog does not own
		// them as children.
		Destroy(btnEditor.gameObject);
		Destroy(uiOverlay.gameObject);

		if (overlay)
		{
			overlay.SetActive(true);
		}
	}

	public void OnResetButtonPressed()
	{
		// Buttons are hidden and locked while the yes/no prompt is open; ResetAllButtonPositions
		// and OnCancel both restore them.
		btnEditor.SetAllButtonsVisibility(false);
		btnEditor.SetDraggableStatus(false);

		string title = MyLocalizationManager.LoadKey("_ADVANCED_CONTROL_CONFIRM_RESET_TITLE");
		string message = MyLocalizationManager.LoadKey("_ADVANCED_CONTROL_CONFIRM_RESET");
		string yes = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_YES");
		string no = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_NO");
		gameManager.CreateYesNoDialog("DoNotHideParent", title, message, yes, no, ResetAllButtonPositions, OnCancel);

		if (overlay)
		{
			overlay.SetActive(true);
		}
	}

	public void OnCloseButtonPressed()
	{
		if (overlay)
		{
			overlay.SetActive(true);
		}
		// This path never calls ApplySettings, so editor changes are not applied before the
		// spawned objects are destroyed.
		OnDoneClicked();

		Destroy(btnEditor.gameObject);
		Destroy(uiOverlay.gameObject);
	}

	public void OnPhysicalBackButtonPressed(GameObject sender = null)
	{
		if (overlay)
		{
			overlay.SetActive(true);
		}
		// Hides the editor panel before destroying it, the same step OnDisable takes.
		HideAdvancedControlSettings();

		Destroy(btnEditor.gameObject);
		Destroy(uiOverlay.gameObject);
	}

	private void ShowAdvancedControlSettings()
	{
		// Places the overlays for the stored layout value before the panel becomes visible.
		btnEditor.SetOverlayPosition(layout);
		btnEditor.panel.SetActive(true);
	}

	private void HideAdvancedControlSettings(GameObject sender = null)
	{
		btnEditor.panel.SetActive(false);
	}

	void ResetAllButtonPositions(string data)
	{
		if (overlay)
		{
			overlay.SetActive(true);
		}
		btnEditor.SetAllButtonsVisibility(true);
		btnEditor.SetDraggableStatus(true);
		// Restores every button's default position and scale, then sets haptics to mode 0 (off)
		// and saves that.
		btnEditor.ResetButtonPosition();
		btnEditor.ResetButtonScale();
		HapticTouch.SaveVibrationSetting(0);
	}

	void OnCancel(string data)
	{
		if (overlay)
		{
			// Hides the scene overlay again, undoing the activation done when the reset prompt
			// opened.
			overlay.SetActive(false);
		}
		btnEditor.SetAllButtonsVisibility(true);
		btnEditor.SetDraggableStatus(true);
	}

	public void OnSwitchSideButtonPressed()
	{
		btnEditor.SwitchSide();

		if (gameManager.SOUND_ENABLE)
		{
			AudioController.PlaySfx(SFX_ID.SELECT);
		}
	}

	public void OnControllerStyleSelected()
	{
		btnEditor.SetControllerStyle(styleSelect.value);
	}

	public void OnHapticIntensitySelected()
	{
		hapticSelect.captionText.text = MyLocalizationManager.LoadKey("_HAPTIC_LABEL") + ": " + hapticSelect.options[hapticSelect.value].text;
		// Only previews the mode; it persists only through SaveVibrationSetting in
		// OnConfirmButtonPressed.
		HapticTouch.SetTemporaryVibrationMode(hapticSelect.value);
	}

	public void OnButtonLayoutSelected()
	{
		// Option 0 maps to 3 buttons and option 1 to 6.
		SetButtonLayout(layoutSelect.value == 0 ? 3 : 6);
	}

	public void OpenOpacityEditorUI()
	{
		// In the play scene the dimming background is hidden so opacity can be judged against the
		// live game; OpenControlLayoutEditorUI shows it again.
		if (FindObjectOfType<PlayGameScene>())
		{
			bgImg.gameObject.SetActive(false);
		}

		controlLayoutEditorUI.SetActive(false);
		opacityEditorUI.SetActive(true);

		// Opacity is stored as 0 to 1 and the slider shows a percentage: a stored 0.75 gives 75,
		// and a missing key gives 100.
		opacitySlider.value = PlayerPrefs.GetFloat("KEY_CONTROLLER_OPACITY", 1f) * 100f;

		if (gameManager.SOUND_ENABLE)
		{
			AudioController.PlaySfx(SFX_ID.OPEN);
		}

		// Re-registers this dialog with the navigation handler after the visible panel changes.
		ControlNavigationHandler.Instance.SetNewStateName(this.gameObject);
	}

	public void OpenControlLayoutEditorUI()
	{
		bgImg.gameObject.SetActive(true);

		controlLayoutEditorUI.SetActive(true);
		opacityEditorUI.SetActive(false);

		// Refresh value drawn on dropdown
		layoutSelect.GetComponent<Dropdown>().RefreshShownValue();
		styleSelect.GetComponent<Dropdown>().RefreshShownValue();

		ControlNavigationHandler.Instance.SetNewStateName(this.gameObject);
	}

	public void OnOpacityValueChanged()
	{
		// Previews only, converting the percentage back: slider 40 gives 0.4.
		// OnConfirmOpacityPressed does the saving.
		btnEditor.UpdateOpacity(opacitySlider.value / 100f);
	}

	public void OnConfirmOpacityPressed()
	{
		// This is the only place opacity reaches PlayerPrefs; it is saved before the panels switch
		// back.
		PlayerPrefs.SetFloat("KEY_CONTROLLER_OPACITY", opacitySlider.value / 100f);
		OpenControlLayoutEditorUI();

		if (gameManager.SOUND_ENABLE)
		{
			AudioController.PlaySfx(SFX_ID.SELECT);
		}
	}

	public void OnResetOpacityPressed()
	{
		// Same hide-and-lock as OnResetButtonPressed; ResetOpacity and OnResetOpacityCancelled
		// undo it.
		btnEditor.SetAllButtonsVisibility(false);
		btnEditor.SetDraggableStatus(false);

		string title = MyLocalizationManager.LoadKey("_ADVANCED_CONTROL_CONFIRM_RESET_TITLE");
		string message = MyLocalizationManager.LoadKey("_ADVANCED_CONTROL_CONFIRM_RESET");
		string yes = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_YES");
		string no = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_NO");
		gameManager.CreateYesNoDialog("DoNotHideParent", title, message, yes, no, ResetOpacity, OnResetOpacityCancelled);

		if (overlay)
		{
			overlay.SetActive(true);
		}
	}

	public void ResetOpacity(string data)
	{
		btnEditor.SetAllButtonsVisibility(true);
		btnEditor.SetDraggableStatus(true);

		// Sets full opacity (100 percent, or 1.0) in the editor preview; PlayerPrefs is untouched
		// until OnConfirmOpacityPressed.
		opacitySlider.value = 100;
		OnOpacityValueChanged();
		if (overlay)
		{
			overlay.SetActive(false);
		}
	}

	public void OnResetOpacityCancelled(string data)
	{
		btnEditor.SetAllButtonsVisibility(true);
		btnEditor.SetDraggableStatus(true);

		if (overlay)
		{
			overlay.SetActive(false);
		}
	}

	public void SetButtonLayout(int layoutType)
	{
		btnEditor.ShowLayout(layoutType);

		// Only 6 shows the six-button background; any other value, including 3, shows the
		// three-button one.
		bool isSixButtons = layoutType == 6;
		buttonLayout_6_bg.gameObject.SetActive(isSixButtons);
		buttonLayout_3_bg.gameObject.SetActive(!isSixButtons);

		// Avoid play sound on startup
		if (gameManager != null && gameManager.SOUND_ENABLE && initialised)
		{
			AudioController.PlaySfx(SFX_ID.SELECT);
		}
	}
}
