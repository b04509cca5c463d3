using UnityEngine;
using UnityEngine.UI;

namespace MyClasses
{
    // Test Custom Popup.
    public class TestCustomPopup : MyUGUIPopup
    {
        // Noi dung cua Popup.
        private Text mContent;

        // Button De Back ve Menu chinh.
        private Button mMenu;

        // Button De show Dialog khong co nut.
        private Button mDialog0;

        // Button De show Dialog co 1 nut.
        private Button mDialog1;

        // Button De show Dialog co 2 nut.
        private Button mDialog2;

        // Button De vao man hinh Gameplay co su dung Splash.
        private Button mSceneWith;

        // Button De vao man hinh Gameplay khong su dung bat ky Panel nao bao phu nhu Splash.
        private Button mSceneWithout;

        // Bien dem FPS.
        private int mCount;

        // Khoi tao.
        public TestCustomPopup(MyUGUIManager.EPopupID id, string prefabName) : base(id, prefabName)
        {

        }

        /// <summary>
        /// The prefab must have children named Content, Menu, Dialog0, Dialog1, Dialog2, SceneWith
        /// and SceneWithout. They are looked up once here and reused on every enter.
        /// </summary>
        public override void OnUGUIInit()
        {
            base.OnUGUIInit();

            // Lay cac thanh phan.
            mContent = MyUtilities.FindObject(Root, "Content").GetComponent<Text>();

            mMenu = MyUtilities.FindObject(Root, "Menu").GetComponent<Button>();
            mDialog0 = MyUtilities.FindObject(Root, "Dialog0").GetComponent<Button>();
            mDialog1 = MyUtilities.FindObject(Root, "Dialog1").GetComponent<Button>();
            mDialog2 = MyUtilities.FindObject(Root, "Dialog2").GetComponent<Button>();
            mSceneWith = MyUtilities.FindObject(Root, "SceneWith").GetComponent<Button>();
            mSceneWithout = MyUtilities.FindObject(Root, "SceneWithout").GetComponent<Button>();
        }

        /// <summary>
        /// Listeners are added on every enter and all removed in OnUGUIExit. Without that removal,
        /// re-entering would add a second listener and each click would run twice.
        /// </summary>
        public override void OnUGUIEnter()
        {
            base.OnUGUIEnter();

            // Click Menu.
            mMenu.onClick.AddListener(() => { _OnClickMenu(); });

            // Click Dialog khong co nut.
            mDialog0.onClick.AddListener(() => { _OnClickDialog0(); });

            // Click Dialog co 1 nut.
            mDialog1.onClick.AddListener(() => { _OnClickDialog1(); });

            // Click Dialog co 2 nut.
            mDialog2.onClick.AddListener(() => { _OnClickDialog2(); });

            // Click Scene With.
            mSceneWith.onClick.AddListener(() => { _OnClickSceneWithPanel(); });

            // Click Scene Without.
            mSceneWithout.onClick.AddListener(() => { _OnClickSceneWithoutPanel(); });
        }

        public override void OnUGUIUpdate(float deltaTime)
        {
            base.OnUGUIUpdate(deltaTime);

            // Demo FPS chay trong UGUIPopup tai TestCustomPopup.
            mCount++;
            // This uses integer division, so the shown number rises by one every ten updates:
            // counts 0 to 9 show "0" and 10 to 19 show "1". mCount is never reset, so the number
            // keeps growing across enters.
            mContent.text = (mCount / 10).ToString();
        }

        public override void OnUGUIExit()
        {
            base.OnUGUIExit();

            // Remove Click
            mMenu.onClick.RemoveAllListeners();
            mDialog0.onClick.RemoveAllListeners();
            mDialog1.onClick.RemoveAllListeners();
            mDialog2.onClick.RemoveAllListeners();
            mSceneWith.onClick.RemoveAllListeners();
            mSceneWithout.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// This override adds nothing and returns the base result.
        /// </summary>
        public override bool OnUGUIInvisible()
        {
            return base.OnUGUIInvisible();
        }

        #region Private

        // Click Dialog khong co nut.
        private void _OnClickDialog0()
        {
            // Show.
            MyUGUIDialogWithoutButtons aDialog = (MyUGUIDialogWithoutButtons)MyUGUIManager.Instance.ShowPopup(MyUGUIManager.EPopupID.DialogWithoutButtons);
            // The cast assumes ShowPopup returns this dialog type for this ID. Any other type
            // throws InvalidCastException, and the same holds for the two dialogs below.
            aDialog.SetContent("dialog without buttons");
        }

        // Click Dialog co 1 nut.
        private void _OnClickDialog1()
        {
            // Show.
            MyUGUIDialogWith1Button aDialog = (MyUGUIDialogWith1Button)MyUGUIManager.Instance.ShowPopup(MyUGUIManager.EPopupID.DialogWith1Button);
            aDialog.SetContent("dialog with 1 button");
            aDialog.SetButton("Close", null);
        }

        // Click Dialog co 2 nut
        private void _OnClickDialog2()
        {
            // Show.
            MyUGUIDialogWith2Buttons aDialog = (MyUGUIDialogWith2Buttons)MyUGUIManager.Instance.ShowPopup(MyUGUIManager.EPopupID.DialogWith2Buttons);
            aDialog.SetContent("dialog with 2 buttons");
            aDialog.SetButtonLeft("Close", null);
            // Only the right button closes every popup. The left one passes no callback.
            aDialog.SetButtonRight("Close All", _OnClickCloseAll);
        }

        // Dong Tat Ca Dialog
        private void _OnClickCloseAll()
        {
            MyUGUIManager.Instance.HideAllPopups(false);
        }

        // Back Popup Menu.
        private void _OnClickMenu()
        {
            // The popup hides itself first, and only then is the main menu panel shown.
            Hide();
            MyUGUIManager.Instance.ShowPanel(MyUGUIManager.EPanelID.MainMenuPanel);
        }

        // Chuyen sang man hinh Gameplay khong su dung bat ky Panel nao bao phu nhu Splash.
        private void _OnClickSceneWithoutPanel()
        {
            MyUGUIManager.Instance.ShowScene(MyUGUIManager.ESceneID.Gameplay, MyUGUIManager.EPanelID.Empty);
        }

        // Chuyen sang man hinh Gameplay co su dung Panel bao phu nhu Splash.
        private void _OnClickSceneWithPanel()
        {
            MyUGUIManager.Instance.ShowScene(MyUGUIManager.ESceneID.Gameplay, MyUGUIManager.EPanelID.SplashPanel);
        }
        #endregion
    }
}
