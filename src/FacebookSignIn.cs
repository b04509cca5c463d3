/*
 * A toggle button that shows whether the user is signed in through FacebookManager and asks it to
 * sign in or out.
 */
using Zenject;
using MyClasses;
using UnityEngine.UI;
using UnityEngine;

public class FacebookSignIn : MonoBehaviour {

    public GameObject signedObj;
    public Text text;

    [Inject]
    FacebookManager mFacebookManager;

	void OnEnable()
	{
        if (mFacebookManager == null)
        {
            // Falls back to the "GameCore(Clone)" object when injection has not filled the field.
            mFacebookManager = GameObject.Find("GameCore(Clone)").GetComponent<FacebookManager>();
        }
        UpdateButtonName ();
	}
	public void OnButtonClick()
	{
        // The callback is set before the click is handled, so the manager can call it when the
        // account state changes.
        mFacebookManager.mAccountStatusCallback = UpdateButtonName;
        mFacebookManager.OnClickFB();
	}
    public void UpdateButtonName()
    {
        signedObj.SetActive (mFacebookManager.IsLoggedIn);
        text.text = MyLocalizationManager.LoadKey(mFacebookManager.IsLoggedIn ? "_SIGN_IN_LOG_OUT" : "_SIGN_IN_FACEBOOK");
    }
}
