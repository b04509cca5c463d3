/*
 * Age entry dialog with a two-digit keypad. Update greys out and disables OK and delete while the
 * input is empty, and SubmitAge stores the age and then routes on by scene. From the AgeGate scene
 * it moves to the GDPR legal prompt or straight to the main menu. From the main menu or gameplay
 * it resets consent and, in the GDPR region, shows a notice that cannot be dismissed.
 */
using UnityEngine;
using UnityEngine.UI;
using MyClasses;

public class DialogAgeGate : BaseGameDialog 
{
	public Text ageInput;

	public Button okButton;
	public Image okButtonImage;
	public Button deleteButton;
	public Image deleteButtonImage;

	public BaseGameDialog prefabDialogLegalPrompt;
	public BaseGameDialog prefabDialogGDPRMoreInfo;

	void OnEnable()
	{
	    Debug.LogError("UserAge = " + AccountManager.Instance.UserAge);
        if (Application.loadedLevelName == "MainMenu" || Application.loadedLevelName == "Game") 
		{
			// -1 is treated as no stored age, so the field is left as it is.
			if(AccountManager.Instance.UserAge != -1)
				ageInput.text = AccountManager.Instance.UserAge.ToString();
		}
	}

	void Update()
	{
		_RefreshButtonStatus();
	}

	public void UpdateOKButtonStatus()
	{
		// Rejects "0" and "00" as well as empty text. Any other value enables OK and clears its
		// grey material.
		if (!string.IsNullOrEmpty(ageInput.text) && ageInput.text.Trim() != "0" && ageInput.text.Trim() != "00") {
			okButton.interactable = true;
			okButtonImage.material = null;
		} else {
			okButton.interactable = false;
		}
	}

	public void AddValueToInputField(string value)
	{
		// Caps the input at two characters: pressing 4 then 2 gives "42", and a third press only
		// plays the sound.
		if (ageInput.text.Length < 2)
			ageInput.text += value;

		if (gameManager.SOUND_ENABLE) AudioController.PlaySfx(SFX_ID.SELECT);
	}

	public void ClearValueFromInputField(string value)
	{
		ageInput.text = string.Empty;

		if (gameManager.SOUND_ENABLE) AudioController.PlaySfx(SFX_ID.CANCEL);
	}

	public void SubmitAge(string data = "")
	{
		AccountManager.Instance.UserAge = int.Parse(ageInput.text);

		if (AccountManager.Instance.IsUnderAge) {
			PushNotificationManager.IsNotificationEnabled = false;
		}

		AgeGatePolicy.IsValidAge(AccountManager.Instance.UserAge);

		// if User came from AgeGate scene
		if (Application.loadedLevelName.Equals("AgeGate"))
		{
			GameConfigs.AgeChanged = true;
			// In the GDPR region the legal prompt opens and cannot be dismissed by the back button
			// or indirectly. Otherwise consent is marked accepted, notifications are registered
			// and the main menu loads.
			if (GameConfigs.IsInGDPRRegion) {
                // go to GDPRLegalPrompt
                DialogGDPRLegalPrompt dialog = (DialogGDPRLegalPrompt)gameManager.DIALOG_OPENER.OpenDialog(prefabDialogLegalPrompt);
				dialog.CanBeClosedByPhysicalBackBtn = false;
				dialog.CanBeClosedIndirectly = false;
			} else {
                // go to MainMenu directly
                GameConfigs.ConsentAccepted = true;
                FindObjectOfType<PushNotificationManager>().RegisterForNotification();
                FindObjectOfType<SceneOpener>().OpenScene("MainMenu");
			}
		}
		// User came from other place
		else if (sceneController.CurrentGameScene == gameManager.PlayGameScene || sceneController.CurrentGameScene == gameManager.MainMenuScene)
		{
			GameConfigs.AgeChanged = true;

			// Reset user's consent to false to activate AgeGate scene after app restart.
			GameConfigs.ConsentAccepted = false;


            // Save age and consent configuration
            PlayerPrefs.Save();

            // The "no_ok_button" data makes DialogConfirmation hide its OK button. With both close
            // flags off, the notice stays on screen.
            if (GameConfigs.IsInGDPRRegion) {
				string textTitle = MyClasses.MyLocalizationManager.LoadKey("_SETTINGS_CHANGE_AGE");
				string textContent = MyClasses.MyLocalizationManager.LoadKey("_GDPR_AGE_CHANGED");
				DialogConfirmation dialog = gameManager.CreateConfirmationDialog("no_ok_button", textTitle, textContent);
				dialog.CanBeClosedByPhysicalBackBtn = false;
				dialog.CanBeClosedIndirectly = false;
			} else {
				// Outside the GDPR region, the new age only refreshes the ads, and only when a
				// game scene component exists.
				if (gameSceneComponent != null) { gameSceneComponent.UpdateAds(); }	
			}
		}
		if (gameManager.SOUND_ENABLE) AudioController.PlaySfx(SFX_ID.CLOSE);
		OnCloseClicked(string.Empty);
	}

	/// <summary>
	/// Runs every frame from Update. An empty field greys out and disables both OK and delete.
	/// </summary>
	void _RefreshButtonStatus()
	{
		if (ageInput.text != string.Empty) {
			UpdateOKButtonStatus();
			deleteButtonImage.material = null;
			deleteButton.interactable = true;
		} else {
			okButtonImage.material = MyAssetManager.Get2DGrayScale();
			okButton.interactable = false;

			deleteButtonImage.material = MyAssetManager.Get2DGrayScale();
			deleteButton.interactable = false;
		}
	}
}
