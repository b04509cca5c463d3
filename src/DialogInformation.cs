/*
 * Offers the FAQ, terms of service and privacy policy pages in the shared in-app webview, plus a
 * credits dialog. OnOpen resolves the WebviewManager when injection left it empty, finds the
 * webview container under the root Canvas and takes over the manager's loading-icon callback. Each
 * link handler checks the connection first. When offline it routes a retry through NetworkManager;
 * when online it brings the container forward, shows the page and passes OnCloseWebview to hide it
 * again.
 */
using System;
using MyClasses;
using Zenject;
using UnityEngine;
using UnityEngine.UI;

public class DialogInformation : BaseGameDialog
{
	[Inject]
	private WebviewManager mWebviewManager = null;

	public DialogCredit mPrefabDialogCredit;

	public GameObject mWebviewDorbetor;
	private RectTransform mWebviewRectTrans;
	private GameObject	mIconLoading = null;

	public Button btnFAQ;
	public Button btnCredits;
	public Button btnTOS;
	public Button btnPrivacy;

	public MyUGUIButton		mFps;
    public MyUGUIButton		mConsume;



    /// <summary>
    /// Both buttons are switched off once, when the component starts.
    /// </summary>
    void Start()
    {
        mFps.SetActive(false);
        mConsume.SetActive(false);
    }

    public override void OnOpen(string data)
    {
        base.OnOpen(data);

        // FindObjectOfType is the fallback when injection has not filled the field; the handlers
        // read their links from this manager, so they depend on it being found.
        if (mWebviewManager == null)
        {
            mWebviewManager = FindObjectOfType<WebviewManager>();
        }

        if (mWebviewDorbetor == null)
        {
            // Found by name only when no container was assigned, together with the webview rect
            // and the loading icon, which starts hidden.
            mWebviewDorbetor = MyUtilities.FindChildObject(MyUtilities.FindRootObject("Canvas"), "WebviewDorbetor");

            mWebviewRectTrans = MyUtilities.FindChildObject(mWebviewDorbetor, "NewsWebview").GetComponent<RectTransform>();
            mIconLoading = MyUtilities.FindChildObject(mWebviewDorbetor, "IconLoading");
            if (mIconLoading != null)
            {
                mIconLoading.SetActive(false);
            }
        }

        if (mWebviewManager != null)
        {
            mWebviewManager.onEnableIconLoading = this.OnEnableIconLoading;
        }

        _RefreshButtons();
    }

    private void _RefreshButtons()
    {
        bool isFAQAvailabe = string.IsNullOrEmpty(mWebviewManager.LinkFAQ) == false;
    }

    /// <summary>
    /// Credits open without any connection check.
    /// </summary>
    public void OnBtnCreditsClicked(bool isConnected)
    {
        _RefreshButtons();
        gameManager.DIALOG_OPENER.OpenDialog(mPrefabDialogCredit);

        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.OPEN);
        }
    }

    /// <summary>
    /// The bool parameter gives the link handlers the Action&lt;bool&gt; shape that
    /// ShowConnectionError takes for retrying.
    /// </summary>
    public void OnBtnFAQClicked(bool isConnected)
    {
        _RefreshButtons();
        if (!NetworkManager.Instance.IsConnect)
        {
            ShowConnectionError(OnBtnFAQClicked);
        }
        else if (string.IsNullOrEmpty(mWebviewManager.LinkFAQ) == false)
        {
            mWebviewDorbetor.transform.SetAsLastSibling();
            mWebviewDorbetor.SetActive(true);

            mWebviewManager.Show(mWebviewManager.LinkFAQ, mWebviewRectTrans, true, false, false, OnCloseWebview);
            this.OnEnableIconLoading(true);
        }

        // The sound plays in every branch, including the offline one.
        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.OPEN);
        }
    }

    public void OnBtnTermsOfServiceClicked(bool isConnected)
    {
        _RefreshButtons();
        if (!NetworkManager.Instance.IsConnect)
        {
            ShowConnectionError(OnBtnTermsOfServiceClicked);
        }
        else
        {
            mWebviewDorbetor.transform.SetAsLastSibling();
            mWebviewDorbetor.SetActive(true);

            mWebviewManager.Show(mWebviewManager.LinkTermsOfService, mWebviewRectTrans, true, false, false, OnCloseWebview);
            this.OnEnableIconLoading(true);
        }

        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.OPEN);
        }
    }

    public void OnBtnPrivacyPolicyClicked(bool isConnected)
    {
        _RefreshButtons();
        if (!NetworkManager.Instance.IsConnect)
        {
            ShowConnectionError(OnBtnPrivacyPolicyClicked);
        }
        else
        {
            mWebviewDorbetor.transform.SetAsLastSibling();
            mWebviewDorbetor.SetActive(true);

            mWebviewManager.Show(mWebviewManager.LinkPrivacyPolicy, mWebviewRectTrans, true, false, false, OnCloseWebview);
            this.OnEnableIconLoading(true);
        }

        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.OPEN);
        }
    }

    void OnCloseWebview()
    {
        if (mWebviewDorbetor != null)
        {
            mWebviewDorbetor.SetActive(false);
        }
        this.OnEnableIconLoading(false);

        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.CLOSE);
        }
    }

    void OnEnableIconLoading(bool status)
    {
        if (mIconLoading != null)
        {
            mIconLoading.SetActive(status);
        }
    }

    /// <summary>
    /// The handler is stored on NetworkManager before the no-internet dialog opens, and that
    /// dialog's retry goes to NetworkManager.OnConnectionRetry; onRetryCallback holds a single
    /// handler, so a later call replaces an earlier one.
    /// </summary>
    void ShowConnectionError(System.Action<bool> onRetryCallback)
    {
        NetworkManager.Instance.onRetryCallback = onRetryCallback;
        gameManager.CreateNoInternetDialog(string.Empty, NetworkManager.Instance.OnConnectionRetry, null, true);
    }
}
