/*
 * Edits the controller bindings held in ActiveController.mappingData. That dictionary maps each
 * action code to a two-slot array of key names (primary, secondary), and "NONE" marks an empty
 * slot. Pressing a bind cell turns on key binding in GameInputController and opens a recognition
 * dialog. The pressed key name then arrives in ApplyNewControllerButton, which writes it to the
 * chosen slot or swaps it with the binding that already uses it. Confirm validates and saves; any
 * other close reloads the stored mapping through RevertChanges.
 */
using System;
using System.Collections.Generic;
using MyClasses;
using UnityEngine;
using UnityEngine.UI;

public class DialogControllerMapping : BaseGameDialog
{
	public bool useSecondaryButtonMap;
	public ButtonMappingCell[] buttonMappingList;
	public DialogControllerButtonSelection dialogControllerButtonSelection;
	public BaseGameDialog prefabCustomiseControlGuide;
	public DialogButtonRecognition prefabDialogBtnReconition;
	public GameObject[] secondaryButtonList;

	private DialogButtonRecognition dialogBtnRecognition;
	private Dialog2Buttons duplicateKeyDialog;

	string activeButtonCode, duplicateButtonCode, pressedButtonName;
	int activeButtonMappingIndex, duplicateButtonMappingIndex;

	void OnEnable()
	{
		// Re-enables every child button; OnDisable undoes this with ActiveButton(false).
		ActiveButton(true);

		for (int i = 0; i < secondaryButtonList.Length; i++)
		{
			// Secondary-slot widgets are shown only when the secondary map is in use.
			secondaryButtonList[i].SetActive(useSecondaryButtonMap);
		}

		// Don't allow close dialog when the buttons remapping is on going
		CanBeClosedIndirectly = false;

		// Refresh button mapping when entering this dialog
		if (!ActiveController.isInMappingMode)
		{
			// The display reloads only when mapping mode is off; OnDisable clears the flag, so the
			// next enable refreshes again.
			RefreshDisplayedButtonMapping();
			ActiveController.isInMappingMode = true;
		}

		// Revert changes if user close dialog without pressing confirm button. Removed first, so
		// a dialog hidden and shown again still reverts once.
		closeAction -= RevertChanges;
		closeAction += RevertChanges;

		// Disable all buttons that don't include in-game functionality.
		buttonMappingList[4].gameObject.SetActive(false);
		buttonMappingList[5].gameObject.SetActive(false);
		buttonMappingList[6].gameObject.SetActive(false);
	}

	void OnDisable()
	{
		ActiveController.isInMappingMode = false;
		ActiveButton(false);
	}

	void ActiveButton(bool isactive)
	{
		// Override active button function, since the normal code will lock every buttons through the button sprite
		Button[] buttons = GetComponentsInChildren<Button>();
		foreach (Button button in buttons)
		{
			button.interactable = isactive;
		}
	}

	public void RefreshDisplayedButtonMapping()
	{
		for (int i = 0; i < buttonMappingList.Length; i++)
		{
			SetKeyMap(i, ActiveController.mappingData);
		}
	}

	public void SetKeyMap(int index, Dictionary<string, string[]> mappingData)
	{
		// Looks up by the cell's code, so every cell code must exist as a key in
		// ActiveController.mappingData.
		string buttonCode = buttonMappingList[index].code;

		string[] mappingValue = ActiveController.mappingData[buttonCode];
		buttonMappingList[index].primaryKey.text = mappingValue[0];
		buttonMappingList[index].secondaryKey.text = mappingValue[1];

		// Colour rule: if both slots are "NONE", both show red; if one slot is empty, it shows
		// grey and the bound one yellow; if both are bound, both show yellow.
		if (mappingValue[0] == "NONE" && mappingValue[1] == "NONE")
		{
			buttonMappingList[index].primaryKey.color = buttonMappingList[index].secondaryKey.color = Color.red;
		}
		else if (mappingValue[0] == "NONE")
		{
			buttonMappingList[index].primaryKey.color = Color.grey;
			buttonMappingList[index].secondaryKey.color = Color.yellow;
		}
		else if (mappingValue[1] == "NONE")
		{
			buttonMappingList[index].secondaryKey.color = Color.grey;
			buttonMappingList[index].primaryKey.color = Color.yellow;
		}
		else
		{
			buttonMappingList[index].primaryKey.color = buttonMappingList[index].secondaryKey.color = Color.yellow;
		}
	}

	public void OnBindButtonPressed(string buttonCode)
	{
		// buttonCode has the form "ACTION-slot": "BTN_A-1" gives action "BTN_A" and slot 1. A
		// missing dash or a slot that is not a number throws.
		string actionCode = buttonCode.Split('-')[0];
		int mapIndex = int.Parse(buttonCode.Split('-')[1]);

		// Set active button
		activeButtonCode = actionCode;
		activeButtonMappingIndex = mapIndex;

		EnableMappingMode();

		// The label key comes from the part after the first underscore: "BTN_A" gives
		// "_CONTROLS_FUNCTION_A", and a part equal to "REWIND" uses "_REWIND_HEADER" instead.
		string labelKey = activeButtonCode.Split('_')[1];
		labelKey = labelKey == "REWIND" ? "_REWIND_HEADER" : "_CONTROLS_FUNCTION_" + labelKey;
		dialogBtnRecognition = (DialogButtonRecognition)GameManager.DIALOG_OPENER.OpenDialog(prefabDialogBtnReconition, "showbuttondelay=10");
		dialogBtnRecognition.txtTitle.text = string.Format(MyLocalizationManager.LoadKey("_CONTROL_REMAP_BIND_KEY"), "\n<color=yellow>\"" + MyLocalizationManager.LoadKey(labelKey) + "\"</color>");
		// Closing the recognition dialog or pressing its cancel button without a press turns key
		// binding off.
		dialogBtnRecognition.closeAction = DisableMappingMode;
		dialogBtnRecognition.loadingCancelAction = DisableMappingMode;
		dialogBtnRecognition.CanBeClosedIndirectly = true;

		GameInputController.Instance.isEnableUpdate = false;
	}

	public void EnableMappingMode(string data = "")
	{
		GameInputController.Instance.isEnableUpdate = true;
		GameInputController.Instance.isKeyBindingEnabled = true;
		// Registers this dialog with GameInputController while key binding is on.
		GameInputController.Instance.dialogControllerMapping = this;
	}

	public void DisableMappingMode(string data = "")
	{
		// Turns off only key binding; isEnableUpdate and dialogControllerMapping keep their
		// current values.
		GameInputController.Instance.isKeyBindingEnabled = false;
	}

	public void ApplyNewControllerButton(string buttonName)
	{
		pressedButtonName = buttonName;

		// Scans slot 0, plus slot 1 when the secondary map is used.
		int mappingCount = useSecondaryButtonMap ? 2 : 1;

		duplicateButtonCode = "";
		duplicateButtonMappingIndex = -1;

		for (int j = 0; j < mappingCount; j++)
		{
			foreach (KeyValuePair<string, string[]> mapping in ActiveController.mappingData)
			{
				// Don't check BTN_X,BTN_Y and BTN_Z
				if (mapping.Key.Contains("BTN_") && mapping.Value[j] == pressedButtonName && !mapping.Key.Equals("BTN_X") && !mapping.Key.Equals("BTN_Y") && !mapping.Key.Equals("BTN_Z"))
				{
					// Any BTN_ entry other than X, Y and Z that holds the same key name counts as
					// a duplicate. If several match, the last one scanned wins, and the active
					// slot itself can match.
					duplicateButtonCode = mapping.Key;
					duplicateButtonMappingIndex = j;
					PhoenixDebug.Log("CONTROL", "Found duplicate at [" + duplicateButtonCode + "][" + duplicateButtonMappingIndex + "]");
				}
			}
		}

		// Duplicate keybind
		if (!string.IsNullOrEmpty(duplicateButtonCode))
		{
			if (dialogBtnRecognition != null)
			{
				dialogBtnRecognition.OnCloseClicked("");
			}

			SwapButtons();
		}
		else
		{
			if (dialogBtnRecognition != null)
			{
				dialogBtnRecognition.OnCloseClicked("");
			}

			// No conflict was found, so the key is written straight into the chosen slot and every
			// cell is redrawn.
			ActiveController.mappingData[activeButtonCode][activeButtonMappingIndex] = pressedButtonName;
			RefreshDisplayedButtonMapping();

			activeButtonCode = duplicateButtonCode = "";
			activeButtonMappingIndex = duplicateButtonMappingIndex = 0;

			DisableMappingMode();
		}
	}

	public void SwapButtons(string data = "")
	{
		if (duplicateKeyDialog != null)
		{
			duplicateKeyDialog.OnCloseClicked(CLOSE_PREVIOUS_DIALOGS);
		}

		// The old key is read before it is overwritten so it can move to the conflicting slot. For
		// example, binding "Space" to BTN_A slot 0 (holding "Enter") while BTN_B slot 0 holds
		// "Space" leaves BTN_A with "Space" and BTN_B with "Enter".
		string lastButtonBind = ActiveController.mappingData[activeButtonCode][activeButtonMappingIndex];
		ActiveController.mappingData[activeButtonCode][activeButtonMappingIndex] = pressedButtonName;
		ActiveController.mappingData[duplicateButtonCode][duplicateButtonMappingIndex] = lastButtonBind;
		RefreshDisplayedButtonMapping();

		activeButtonCode = duplicateButtonCode = "";
		activeButtonMappingIndex = duplicateButtonMappingIndex = 0;

		DisableMappingMode();
	}

	public void FinishButtonMapping()
	{
	}

	public void OnConfirmButtonPressed()
	{
		if (ValidateBindingSetting())
		{
			// Applies the mapping to the input controller before saving it; if validation fails,
			// nothing is saved and an error dialog opens.
			GameInputController.Instance.SetButtonMapping();
			ActiveController.SaveMappingData();
			OnCloseClicked();
		}
		else
		{
			GameManager.CreateConfirmationDialog("", MyLocalizationManager.LoadKey("_CONTROL_REMAP_ERROR"), MyLocalizationManager.LoadKey("_CONTROL_REMAP_ERROR_KEY_UNBINDED"));
		}
	}

	public void OnResetButtonPressed()
	{
		string title = MyLocalizationManager.LoadKey("_ADVANCED_CONTROL_CONFIRM_RESET_TITLE");
		string message = MyLocalizationManager.LoadKey("_ADVANCED_CONTROL_CONFIRM_RESET");
		string yes = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_YES");
		string no = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_NO");
		// Every button stays locked, as set just below, until either answer; both callbacks unlock
		// them, and Yes first reloads the mapping.
		gameManager.CreateYesNoDialog("DoNotHideParent", title, message, yes, no,
			delegate(string input)
			{
				ResetMapping(input);
				ActiveButton(true);
			},
			delegate(string input)
			{
				ActiveButton(true);
			});

		ActiveButton(false);
	}

	private void ResetMapping(string data = "")
	{
		// Reset reloads with true, whereas RevertChanges reloads with false.
		ActiveController.LoadMappingData(true);
		RefreshDisplayedButtonMapping();
	}

	public void OnCloseButtonPressed()
	{
		// Reverts directly before closing, in addition to the closeAction registration made in
		// OnEnable.
		RevertChanges();
		OnCloseClicked();
	}

	public void RevertChanges(string data = "")
	{
		PhoenixDebug.Log("Revert changes");
		ActiveController.LoadMappingData(false);
	}

	bool ValidateBindingSetting()
	{
		bool validate = true;

		foreach (KeyValuePair<string, string[]> mapping in ActiveController.mappingData)
		{
			// Valid only when each BTN_ action other than X, Y and Z has at least one bound slot;
			// actions without BTN_ may be left fully unbound.
			if (mapping.Key.Contains("BTN_") && mapping.Key != "BTN_X" && mapping.Key != "BTN_Y" && mapping.Key != "BTN_Z" &&
				mapping.Value[0] == "NONE" && mapping.Value[1] == "NONE")
			{
				validate = false;
			}
		}

		return validate;
	}

	public void OpenCustomiseControlGuide()
	{
		GameManager.DIALOG_OPENER.OpenDialog(prefabCustomiseControlGuide, null);
	}
}
