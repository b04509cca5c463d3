/*
 * Shows a popup with a text body and one button whose label and handler are set from outside.
 * OnUGUIInit finds the Content and Button children under Root, OnUGUIEnter attaches the click
 * listener and OnUGUIExit removes it, so SetContent and SetButton need OnUGUIInit to have run
 * first.
 */
namespace MyClasses
{
    using UnityEngine;
    using UnityEngine.UI;

    public class MyUGUIDialogWith1Button : MyUGUIPopup
    {
        private Text   mContent;
        private Button mButton;
        private System.Action mAction;

        public MyUGUIDialogWith1Button(MyUGUIManager.EPopupID id, string prefabName) : base(id, prefabName)
        {
        }

        public override void OnUGUIInit()
        {
            base.OnUGUIInit();

            mContent = MyUtilities.FindObject(Root, "Content").GetComponent<Text>();
            mButton  = MyUtilities.FindObject(Root, "Button").GetComponent<Button>();
        }

        public override void OnUGUIEnter()
        {
            base.OnUGUIEnter();

            mButton.onClick.AddListener(() => {
                _OnClickButton();
            });
        }

        public override void OnUGUIUpdate(float deltaTime)
        {
            base.OnUGUIUpdate(deltaTime);
        }

        public override void OnUGUIExit()
        {
            base.OnUGUIExit();

            // Clearing every listener on exit keeps repeated enters from stacking handlers, which
            // would run mAction more than once per click.
            mButton.onClick.RemoveAllListeners();
        }

        public override bool OnUGUIInvisible()
        {
            return base.OnUGUIInvisible();
        }

        private void _OnClickButton()
        {
            // A null action is allowed; the click still hides the popup.
            if (mAction != null)
            {
                mAction();
            }

            Hide();
        }

        public void SetContent(string content)
        {
            mContent.text = content;
        }

        public void SetButton(string button, System.Action action)
        {
            // The label is the Text on the button's first child.
            mButton.transform.GetChild(0).gameObject.GetComponent<Text>().text = button;
            mAction = action;
        }
    }
}
