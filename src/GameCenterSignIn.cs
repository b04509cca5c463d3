/*
 * A platform sign-in button. It needs a network connection, offers a retry otherwise, and redraws
 * itself one frame after sign-in reports back.
 */
using Zenject;
using MyClasses;
using UnityEngine.UI;
using UnityEngine;

public class GameCenterSignIn : MonoBehaviour {

    [Inject]
    protected GameManager gameManager;

    public GameObject signedObj;
    public Image image;
    public Text text;

    public BaseGameDialog dialogSettings;
    public Sprite[] colorStates;
    bool isUpdate = false;
    void OnEnable()
    {
        if (gameManager == null)
        {
            gameManager = Object.FindObjectOfType<GameManager>();
        }

        // The button counts as signed in only when the user has signed in before and the access
        // token is still valid.
        UpdateButtonName(ServicesManager.Instance.hasSignedInBefore && ServicesManager.Instance.isAccessTokenValid());
    }
    public void OnButtonClick(bool isConnected)
    {
        if (!NetworkManager.Instance.IsConnect)
        {
            // The retry handler calls this method again, so a restored connection repeats the
            // click.
            NetworkManager.Instance.onRetryCallback = OnButtonClick;
            gameManager.CreateNoInternetSignInRequiredDialog(NetworkManager.Instance.OnConnectionRetry);
            return;
        }

        ServicesManager.Instance.PlatformSignin(UpdateButtonName);

    }
    /// <summary>
    /// Ignores the reported result and only sets a flag. Update then reads the state again and
    /// redraws.
    /// </summary>
    void UpdateButtonName(bool signed)
    {
        isUpdate = true;
    }

    void Update()
    {
        if (isUpdate)
        {
            bool isSignedIn = ServicesManager.Instance.hasSignedInBefore && ServicesManager.Instance.isAccessTokenValid();

            signedObj.SetActive(isSignedIn);
            text.text = MyLocalizationManager.LoadKey(isSignedIn ? "_SIGN_IN_LOG_OUT" : "_SIGN_IN_APPLE_ID");
            // colorStates needs at least two sprites: index 1 for signed in and index 0 for signed
            // out.
            image.sprite = isSignedIn ? colorStates[1] : colorStates[0];
            if (dialogSettings != null)
            {
                // The settings dialog is refreshed only when it is a DialogSettings.
                var s = dialogSettings as DialogSettings;
                if (s != null) s._Refresh();
            }
            isUpdate = false;
        }
    }
}
