/*
 * Lets the player choose the game's ROM language from GameConfigs.romLanguages. OnEnable builds
 * one button per language the first time only and ticks the one that matches the saved
 * ROMLanguageCode; OnLanguageSelected moves the tick. Done applies the choice at once when it is
 * unchanged, or after a yes/no notice when it differs. It then hands over to confirmAction or to
 * the base done handler.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class DialogSelectGameVersion : BaseGameDialog
{
    public Dropdown romLanguages;
    public GameObject templateBtn;
    public GameObject container;
    public Action<string> confirmAction;

    /// <summary>
    /// The two start at different values. When the saved code matches no language, Done therefore
    /// treats the state as changed and shows the notice.
    /// </summary>
    private int currentLanguageIndex = -1;
    private int previousLanguageIndex = -2;
    private List<LanguageButton> buttonList = new List<LanguageButton>();
    
	// Use this for initialization
	void OnEnable()
    {
        // Buttons persist across enables, so the list is built only once.
        if (buttonList.Count < 1)
        {
            for (int i = 0; i < GameConfigs.romLanguages.Length; i++)
            {
                GameObject btn = Instantiate(templateBtn, Vector3.zero, Quaternion.identity);
                btn.transform.SetParent(container.transform);
                btn.transform.localScale = Vector3.one;
                btn.transform.localPosition = Vector3.zero;
                btn.GetComponentInChildren<Text>().text = GameConfigs.GetLanguage(GameConfigs.romLanguages[i], true);
                LanguageButton languageButton = btn.GetComponent<LanguageButton>();
                languageButton.index = i;
                languageButton.languageCode = GameConfigs.romLanguages[i];
                languageButton.languageName = GameConfigs.GetLanguage(GameConfigs.romLanguages[i],false);
                // The match ignores case, so a saved EN matches a listed en.
                bool valid = GameConfigs.ROMLanguageCode.ToLower().Equals(GameConfigs.romLanguages[i].ToLower());
                if (valid)
                {
                    // A match sets both indexes, so pressing Done without a change skips the
                    // notice.
                    previousLanguageIndex = currentLanguageIndex = i;
                }
                PhoenixDebug.LogErrorFormat("ROM", "previousLanguageIndex = {0} currentLanguageIndex = {1} savedLanguageCode = {2}",
                    previousLanguageIndex, currentLanguageIndex, GameConfigs.ROMLanguageCode);
                languageButton.tick.SetActive(GameConfigs.ROMLanguageCode.ToLower().Equals(GameConfigs.romLanguages[i].ToLower()));

                buttonList.Add(languageButton);
            }

            // The template is hidden after cloning, so only the generated buttons show.
            templateBtn.SetActive(false);
        }

        
    }


    public void OnBtnDonePressed()
    {
        if (previousLanguageIndex != currentLanguageIndex)
        {
            string yesLabel = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_BUTTON_YES");
            string noLabel = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_BUTTON_NO");
            string title = MyClasses.MyLocalizationManager.LoadKey("_MULTI_GAME_VERSION_NOTICE");
            string content = MyClasses.MyLocalizationManager.LoadKey("_MULTI_GAME_VERSION_CONTENT");
            GameManager.CreateYesNoDialog(string.Empty, title, content, yesLabel, noLabel, new Action<string>(this.OnConfirm), new Action<string>(this.OnReject), true, true);
        }
        else
        {
            OnConfirm();
        }
    }

    public void OnLanguageSelected(int index)
    {
        currentLanguageIndex = index;
        for (int i = 0; i < buttonList.Count; i++)
        {
            // Only the selected index keeps its tick; an index outside the list clears every tick.
            buttonList[i].tick.SetActive(i == currentLanguageIndex);
        }
    }
    
    public void OnConfirm(string data = "")
    {
        // With no listed language picked (the saved code matches none), the version stays as it is.
        if (currentLanguageIndex >= 0)
        {
            GameManager.MainMenuScene.ChangeRomLanguage(GameConfigs.romLanguages[currentLanguageIndex]);
            // The code is saved in uppercase; OnEnable compares without case, so the tick still
            // finds it.
            GameConfigs.ROMLanguageCode = GameConfigs.romLanguages[currentLanguageIndex].ToUpper();
        }

        // When confirmAction is set, it replaces the base done handling.
        if (confirmAction != null)
        {
            confirmAction(data);
        }
        else
        {
            base.OnDoneClicked(data);
        }
    }

    /// <summary>
    /// Rejecting the notice changes nothing; the selection and this dialog stay as they are.
    /// </summary>
    public void OnReject(string data = "")
    {

    }
}
