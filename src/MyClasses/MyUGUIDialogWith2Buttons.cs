/*
 * Shows a popup with a text body and two buttons, each with its own label and handler set from
 * outside. OnUGUIInit finds Content, ButtonLeft and ButtonRight under Root; OnUGUIEnter wires each
 * button to its click method and OnUGUIExit clears both. Either click runs that side's callback,
 * if set, then hides the popup.
 */
namespace MyClasses
{
	using UnityEngine;
	using UnityEngine.UI;
	
	public class MyUGUIDialogWith2Buttons : MyUGUIPopup
	{
		private Text   mContent;
		private Button mButtonLeft;
		private Button mButtonRight;
		private System.Action mActionLeft;
		private System.Action mActionRight;
		
		public MyUGUIDialogWith2Buttons(MyUGUIManager.EPopupID id, string prefabName) : base(id, prefabName)
		{
		}
		
		public override void OnUGUIInit()
		{
			base.OnUGUIInit();
			
			mContent     = MyUtilities.FindObject(Root, "Content"    ).GetComponent<Text  >();
			mButtonLeft  = MyUtilities.FindObject(Root, "ButtonLeft" ).GetComponent<Button>();
			mButtonRight = MyUtilities.FindObject(Root, "ButtonRight").GetComponent<Button>();
		}
		
		public override void OnUGUIEnter()
		{
			base.OnUGUIEnter();
			
			mButtonLeft .onClick.AddListener(() => {
				_OnClickLeft();
			});
			mButtonRight.onClick.AddListener(() => {
                _OnClickRight();
			});
		}
		
		public override void OnUGUIUpdate(float deltaTime)
		{
			base.OnUGUIUpdate(deltaTime);
		}

		public override void OnUGUIExit()
		{
			base.OnUGUIExit();
			
			// Clearing both buttons here keeps re-entering from adding a second listener to each,
			// which would fire a callback twice per click.
			mButtonLeft .onClick.RemoveAllListeners();
			mButtonRight.onClick.RemoveAllListeners();
		}

		public override bool OnUGUIInvisible()
		{
			return base.OnUGUIInvisible();
		}

		private void _OnClickLeft()
		{
            // A null callback is allowed; the click still hides the popup.
            if (mActionLeft != null)
            {
                mActionLeft();
            }
			Hide();
		}

		private void _OnClickRight()
		{
            if (mActionRight != null)
            {
                mActionRight();
            }
			Hide();
		}

		public void SetContent(string content)
		{
			mContent.text = content;
		}

		public void SetButtonLeft(string button, System.Action callback)
		{
            // The label is the Text on the button's first child; mButtonLeft is only set after
            // OnUGUIInit has run.
            mButtonLeft.transform.GetChild(0).gameObject.GetComponent<Text>().text = button;
			mActionLeft = callback;
		}

		public void SetButtonRight(string button, System.Action callback)
		{
            mButtonRight.transform.GetChild(0).gameObject.GetComponent<Text>().text = button;
			mActionRight = callback;
		}
	}
}
