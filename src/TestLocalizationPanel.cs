/*
 * A UGUI panel whose two buttons switch localization between vi_VN and en_US, both loaded in CSV
 * format. Buttons are looked up once at init, listeners are attached on enter and removed on exit,
 * and English is loaded on every enter.
 */
using MyClasses;
using UnityEngine;
using UnityEngine.UI;

public class TestLocalizationPanel : MyUGUIPanel
{
    private Button mBtnVI;
    private Button mBtnEN;

    public TestLocalizationPanel(MyUGUIManager.EPanelID id, string prefabName, bool isInitWhenLoadScene, bool isEnableTouchFX, bool isHUD)
        : base(id, prefabName, isInitWhenLoadScene, isEnableTouchFX, isHUD)
    {

    }

    public override void OnUGUIInit()
    {
        base.OnUGUIInit();

        mBtnVI = MyUtilities.FindObject(Root, "VI").GetComponent<Button>();
        mBtnEN = MyUtilities.FindObject(Root, "EN").GetComponent<Button>();
    }

    public override void OnUGUIEnter()
    {
        base.OnUGUIEnter();

        // Listeners are added on every enter, so OnUGUIExit clears them to keep them from piling
        // up across repeated entries.
        mBtnVI.onClick.AddListener(() => { OnClickVI(); });
        mBtnEN.onClick.AddListener(() => { OnClickEN(); });

        // Resets to English each time the panel is entered, whatever language was chosen before.
        OnClickEN();
    }

    public override void OnUGUIExit()
    {
        base.OnUGUIExit();

        mBtnVI.onClick.RemoveAllListeners();
        mBtnEN.onClick.RemoveAllListeners();
    }

    private void OnClickVI()
    {
        // The language is loaded before Refresh is called.
        MyLocalizationManager.LoadLanguage(MyLocalizationManager.ELanguage.vi_VN, MyLocalizationManager.EFormat.CSV);
        MyLocalizationManager.Refresh();
    }

    private void OnClickEN()
    {
        MyLocalizationManager.LoadLanguage(MyLocalizationManager.ELanguage.en_US, MyLocalizationManager.EFormat.CSV);
        MyLocalizationManager.Refresh();
    }
}
