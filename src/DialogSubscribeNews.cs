/*
 * Runs a newsletter sign-up dialog. On enable it fills its texts from localization keys. On start
 * it finds the webview panel with its loading icon and URL label. The OK button's interactable
 * state is tied to two agreement checkboxes, and on click the email gets a basic shape check
 * before being handed to onSubscribe. A privacy-policy button opens WebviewManager inside the
 * panel, and the webview's close callback hides the panel and the loading icon again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using MyClasses;
using TMPro;

public class DialogSubscribeNews : BaseGameDialog
{
    public InputField emailInputField;
    public GameObject doNotShowThisAgainCheck;
    public GameObject privacyPolicy1AgreementCheck;
    public GameObject privacyPolicy2AgreementCheck;

    public Text txtTitle;
    public Text txtContent;
    public Text txtPrivacyPolicy1;
    public TextMeshProUGUI txtPrivacyPolicy_1;
    public Text txtPrivacyPolicy2;
    public TextMeshProUGUI txtPrivacyPolicy_2;
    public Text txtDisagree;
    public Text txtError;
    public Text txtEmailPlaceholder;
    public Button okButton;

    public Action<string> onSubscribe;

    /// <summary>
    /// The two agreement flags start false and are toggled only by their checkbox handlers.
    /// </summary>
    private bool isPrivacyPolicy1Checked = false;
    private bool isPrivacyPolicy2Checked = false;
    /// <summary>
    /// Mirrors the "do not show again" tick and is written to AccountManager on each toggle.
    /// </summary>
    private bool willHideSubscribeDialog = false;

    public GameObject mWebviewDorbetor;
    private RectTransform mWebviewRectTrans;
    private GameObject mIconLoading;
    private Text mTxtURL;

    void OnEnable()
    {
        txtTitle.text = MyLocalizationManager.LoadKey("_SUBSCRIBE_NEWS_TITLE").ToUpper();
        txtContent.text = MyLocalizationManager.LoadKey("_SUBSCRIBE_NEWS_CONTENT");
        txtPrivacyPolicy_1.text = MyLocalizationManager.LoadKey("_SUBSCRIBE_NEWS_PRIVACY_POLICY_1");
        txtPrivacyPolicy_2.text = MyLocalizationManager.LoadKey("_SUBSCRIBE_NEWS_PRIVACY_POLICY_2");
        txtDisagree.text = MyLocalizationManager.LoadKey("_SUBSCRIBE_NEWS_DISAGREE");
        txtEmailPlaceholder.text = MyLocalizationManager.LoadKey("_SUBSCRIBE_NEWS_EMAIL_PLACEHOLDER");
    }

    void Start()
    {
        // Hidden at start to match willHideSubscribeDialog starting false.
        doNotShowThisAgainCheck.SetActive(false);

        // The webview panel is looked up under the root Canvas only when none was assigned in the
        // inspector; its parts are found in either case.
        if(mWebviewDorbetor == null)
        {
            mWebviewDorbetor = MyUtilities.FindChildObject(MyUtilities.FindRootObject("Canvas"), "WebviewDorbetor");
        }
        mWebviewRectTrans = MyUtilities.FindChildObject(mWebviewDorbetor, "NewsWebview").GetComponent<RectTransform>();
        mIconLoading = MyUtilities.FindChildObject(mWebviewDorbetor, "IconLoading");
        mTxtURL = MyUtilities.FindChildObject(mWebviewDorbetor, "URL").GetComponent<Text>();

        if(mIconLoading != null)
        {
            mIconLoading.SetActive(false);
        }

        // Asks for an ASCII-capable on-screen keyboard for the email field.
        emailInputField.keyboardType = TouchScreenKeyboardType.ASCIICapable;
    }

    public void OnButtonOkClicked()
    {
        if (gameManager.SOUND_ENABLE)
            AudioController.PlaySfx(SFX_ID.SELECT);

        string email = emailInputField.text;

        // The error text stays on screen until a valid email clears it. The dialog is not closed
        // here either way.
        if (!IsValidEmail(email))
        {
            txtError.text = MyLocalizationManager.LoadKey("_SUBSCRIBE_NEWS_EMAIL_INVALID");
            return;
        }
        else
        {
            txtError.text = string.Empty;
        }

        // Without a subscriber the valid email goes nowhere.
        if(onSubscribe != null)
        {
            onSubscribe(email);
        }
    }

    public void OnButtonShowPrivacyPolicyClicked(string data = null)
    {
        if (!NetworkManager.Instance.IsConnect)
        {
            // Passes this method as the retry action, which is why it takes an unused string
            // parameter.
            gameManager.CreateNoInternetDialog(string.Empty, OnButtonShowPrivacyPolicyClicked);
            return;
        }

        WebviewManager webviewManager = GameObject.FindObjectOfType<WebviewManager>();
        string requestString = webviewManager.LinkPrivacyPolicy;
        PhoenixDebug.Log("WEBVIEW", "REQUESTED LINK: " + requestString);
        // Moving the panel to the last sibling draws it above the other UI under the same parent.
        mWebviewDorbetor.transform.SetAsLastSibling();
        mWebviewDorbetor.SetActive(true);
        webviewManager.Show(requestString, mWebviewRectTrans, true, false, false, OnCloseWebview);
        // The loading icon stays visible until OnCloseWebview hides it.
        OnEnableIconLoading(true);
    }

    void OnCloseWebview()
    {
        if(mWebviewDorbetor != null)
        {
            mWebviewDorbetor.SetActive(false);
        }

        OnEnableIconLoading(false);

        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.CLOSE);
        }
    }

    void OnEnableIconLoading(bool status)
    {
        if(mIconLoading != null)
        {
            mIconLoading.SetActive(status);
        }
    }

    public void OnCloseAllDialog()
    {
        // Closes every dialog of the current scene, with this dialog passed along, then reports an
        // empty string to closeAction if one is set.
        sceneController.CurrentGameScene.CloseAllDialog(this, string.Empty);
        if (closeAction != null)
        {
            closeAction(string.Empty);
        }
    }

    public void OnDoNotShowThisAgainCheckBoxClicked()
    {
        // Each click flips the flag, so two clicks bring back the dialog setting.
        willHideSubscribeDialog = !willHideSubscribeDialog;
        AccountManager.Instance.HasRequestedToHideSubscribeDialog = willHideSubscribeDialog;
        PhoenixDebug.LogError("SUBSCRIBE HIDE = " + willHideSubscribeDialog);
        doNotShowThisAgainCheck.SetActive(willHideSubscribeDialog);
    }

    public void OnPrivacyPolicy1AgreementCheckBoxClicked()
    {
        isPrivacyPolicy1Checked = !isPrivacyPolicy1Checked;
        // The OK button is usable only while both boxes are ticked; unticking either one disables
        // it again.
        okButton.interactable = (isPrivacyPolicy1Checked && isPrivacyPolicy2Checked);
        privacyPolicy1AgreementCheck.SetActive(isPrivacyPolicy1Checked);
    }

    public void OnPrivacyPolicy2AgreementCheckBoxClicked()
    {
        isPrivacyPolicy2Checked = !isPrivacyPolicy2Checked;
        okButton.interactable = (isPrivacyPolicy1Checked && isPrivacyPolicy2Checked);
        privacyPolicy2AgreementCheck.SetActive(isPrivacyPolicy2Checked);
    }

    bool IsValidEmail(string email)
    {
        if (string.IsNullOrEmpty(email))
            return false;

        int indexOfAt = email.IndexOf('@');
        if (indexOfAt <= 0)
        {
            return false;
        }

        // The search starts at the '@' index, so dots before it are ignored.
        int indexOfDot = email.IndexOf('.', indexOfAt);
        if (indexOfDot < 0)
        {
            return false;
        }

        return true;
    }
}
