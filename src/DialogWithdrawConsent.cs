/*
 * Shows the consent-withdrawal text and, on confirmation, withdraws consent and sends the player
 * to the age gate. Both the text and the result message come from separate localization keys for
 * under-age and over-age accounts. Yes clears the consent and age-changed flags, saves PlayerPrefs
 * and revokes consent through the MoPub partner API. It then opens a confirmation dialog that can
 * be closed neither by the back button nor indirectly, and whose callback opens the AgeGate scene.
 */
using UnityEngine.UI;

using MyClasses;

public class DialogWithdrawConsent : BaseGameDialog
{
    public Text content;
	
    void OnEnable()
	{
        if (AccountManager.Instance.IsUnderAge)
        {
            string str1 = MyLocalizationManager.LoadKey("_GDPR_WITHDRAW_UNDERAGE_1_OF_2");
            string str2 = MyLocalizationManager.LoadKey("_GDPR_WITHDRAW_UNDERAGE_2_OF_2");

            content.text = str1 + "\n\n" + str2;
        }
        else
        {
            string str1 = MyLocalizationManager.LoadKey("_GDPR_WITHDRAW_OVERAGE_1_OF_2");
            string str2 = MyLocalizationManager.LoadKey("_GDPR_WITHDRAW_OVERAGE_2_OF_2");

            content.text = str1 + "\n\n" + str2;
        }
	}
	
	public void OnYesButtonPressed()
	{
        GameConfigs.ConsentAccepted = false;
        GameConfigs.AgeChanged = false;

        UnityEngine.PlayerPrefs.Save();

        MoPubAndroid.PartnerApi.RevokeConsent();

        if (AccountManager.Instance.IsUnderAge)
        {
            var title = MyLocalizationManager.LoadKey("_GDPR_WITHDRAW_TITLE").ToUpper();
            var content = MyLocalizationManager.LoadKey("_GDPR_WITHDRAW_RESULT_UNDERAGE");

			var dialog = gameManager.CreateConfirmationDialog("no_ok_button", title, content, RestartToAgeGateScene);
			dialog.CanBeClosedByPhysicalBackBtn = false;
			dialog.CanBeClosedIndirectly = false;
        }
        else 
        {
            var title = MyLocalizationManager.LoadKey("_GDPR_WITHDRAW_TITLE").ToUpper();
            var content = MyLocalizationManager.LoadKey("_GDPR_WITHDRAW_RESULT_OVERAGE");

			var dialog = gameManager.CreateConfirmationDialog("no_ok_button", title, content, RestartToAgeGateScene);
			dialog.CanBeClosedByPhysicalBackBtn = false;
			dialog.CanBeClosedIndirectly = false;
		}
	}
	
	private void RestartToAgeGateScene(string data = null)
	{
		var sceneOpener = UnityEngine.Object.FindObjectOfType<SceneOpener>();
		sceneOpener.OpenScene("AgeGate");
	}
	
	public void OnNoButtonPressed()
	{
		OnCloseClicked();
	}
}
