/*
 * Fills the credits text each time the dialog is enabled, so the text follows the current
 * localization.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogCredit : BaseGameDialog
{
    public Text contentText;

    void OnEnable()
    {
        // Each heading is wrapped in a rich-text colour tag. The four headings then fill
        // placeholders {0} to {3} of the localized credits template, in this order.
        string coloredPublisher = "<color=#3FA3F8>" + MyClasses.MyLocalizationManager.LoadKey("_CREDITS_PUBLISHER") + "</color>";
        string coloredDeveloper = "<color=#3FA3F8>" + MyClasses.MyLocalizationManager.LoadKey("_CREDITS_DEVELOPER") + "</color>";
        string coloredCaldeZaTeam = "<color=#3FA3F8>" + MyClasses.MyLocalizationManager.LoadKey("_CREDITS_CALDEZA_TEAM") + "</color>";
        string coloredSOEQA = "<color=#3FA3F8>" + MyClasses.MyLocalizationManager.LoadKey("_CREDITS_SOE_QA") + "</color>";

        contentText.text = string.Format(MyClasses.MyLocalizationManager.GetCredits(),
        coloredPublisher,
        coloredDeveloper,
        coloredCaldeZaTeam,
        coloredSOEQA);
    }

    void Start()
    {
    }
}
