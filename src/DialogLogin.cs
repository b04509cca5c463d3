/*
 * A login dialog that shows the Google Play sign-in button and hides the Game Center one when it
 * opens; closing only forwards to the base dialog.
 */
using UnityEngine;

public class DialogLogin : BaseGameDialog {
	
	public GameObject mBtnGooglePlus;
	public GameObject mBtnGameCenter;

	public override void OnOpen (string data)
	{
		base.OnOpen (data);
	
		mBtnGooglePlus.SetActive (true);
		mBtnGameCenter.SetActive (false);
	}

	public override void OnCloseClicked (string data)
	{
		base.OnCloseClicked (data);
	}
}
