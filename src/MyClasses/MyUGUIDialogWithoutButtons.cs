/*
 * Shows a popup with only a text body that closes when the Dim button is clicked. OnUGUIInit finds
 * Content and Dim under Root, OnUGUIEnter attaches the click listener and OnUGUIExit removes it,
 * so SetContent needs OnUGUIInit to have run first.
 */
namespace MyClasses
{
    using UnityEngine;
    using UnityEngine.UI;

    public class MyUGUIDialogWithoutButtons : MyUGUIPopup
    {
        private Text   mContent;
        private Button mDim;

        public MyUGUIDialogWithoutButtons(MyUGUIManager.EPopupID id, string prefabName) : base(id, prefabName)
        {
        }

        public override void OnUGUIInit()
        {
            base.OnUGUIInit();

            mContent = MyUtilities.FindObject(Root, "Content").GetComponent<Text>();
            mDim     = MyUtilities.FindObject(Root, "Dim"    ).GetComponent<Button>();
        }

        public override void OnUGUIEnter()
        {
            base.OnUGUIEnter();

            mDim.onClick.AddListener(() => {
                _OnClickDim();
            });
        }

        public override void OnUGUIUpdate(float deltaTime)
        {
            base.OnUGUIUpdate(deltaTime);
        }

        public override void OnUGUIExit()
        {
            base.OnUGUIExit();

            // Removing listeners on exit keeps repeated enters from stacking click handlers on
            // Dim.
            mDim.onClick.RemoveAllListeners();
        }

        public override bool OnUGUIInvisible()
        {
            return base.OnUGUIInvisible();
        }

        private void _OnClickDim()
        {
            // There is no callback here; a click only hides the popup.
            Hide();
        }

        public void SetContent(string content)
        {
            mContent.text = content;
        }
    }
}
