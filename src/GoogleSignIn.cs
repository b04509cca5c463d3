/*
 * Keeps a sign-in button's label, sprite and signed marker in step with the platform sign-in
 * state. UpdateButtonName only raises a flag. The next Update re-reads the state from
 * ServicesManager, applies it to the button and refreshes the settings dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using MyClasses;
using Zenject;

public class GoogleSignIn : MonoBehaviour
{
    [Inject]
    protected GameManager gameManager;

	public GameObject signedObj;
	public Image image;
	public Text text;
    public BaseGameDialog dialogSettings;
    public Sprite[] colorStates;
    bool isUpdate;
    private void OnEnable()
    {
        // Falls back to a scene search when injection has not filled the field.
        if (gameManager == null)
        {
            gameManager = FindObjectOfType<GameManager>();
        }
        UpdateButtonName(ServicesManager.Instance.hasSignedInBefore && ServicesManager.Instance.isAccessTokenValid()); 
    }
    public void OnButtonClick(bool isConnected)
    {
        if (!NetworkManager.Instance.IsConnect)
        {
            // When offline, this method registers itself as the retry callback so that the click
            // is replayed after reconnecting.
            NetworkManager.Instance.onRetryCallback = OnButtonClick;
            gameManager.CreateNoInternetSignInRequiredDialog(NetworkManager.Instance.OnConnectionRetry);
        }
        else
        {
            ServicesManager.Instance.PlatformSignin(UpdateButtonName);
        }
    }
    /// <summary>
    /// The signed argument is ignored; Update reads the current state itself.
    /// </summary>
    public void UpdateButtonName(bool signed)
    {
        isUpdate = true;
	}
    public void Update()
    {
        if (isUpdate)
        {
            bool signed = ServicesManager.Instance.hasSignedInBefore && ServicesManager.Instance.isAccessTokenValid();
            signedObj.SetActive(signed);
            text.text = MyLocalizationManager.LoadKey(signed ? "_SIGN_IN_LOG_OUT" : "_SIGN_IN_GOOGLE");
            // colorStates needs at least two entries: index 0 for signed out and index 1 for
            // signed in.
            image.sprite = signed ? colorStates[1] : colorStates[0];
            if (dialogSettings != null)
            {
                // The dialog is refreshed only when it is actually a DialogSettings.
                DialogSettings s = dialogSettings as DialogSettings;
                if (s != null)
                {
                    s._Refresh();
                }
            }
            isUpdate = false;
        }
    }
}
