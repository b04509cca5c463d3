/*
 * Passes its own index to the language-selection dialog when pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageButton : MonoBehaviour
{
    /// <summary>
    /// The value reported to OnLanguageSelected.
    /// </summary>
    public int index;
    public string languageCode;
    public string languageName;
    public GameObject tick;
    public DialogSelectGameVersion dialogGameVersion;
    public void OnButtonPressed()
    {
        dialogGameVersion.OnLanguageSelected(index);
    }
}
