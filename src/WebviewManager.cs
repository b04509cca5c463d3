using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows web pages (legal texts, FAQ, contact form) for the dialogs. The page opens in the
/// device's browser; the dialog's host panel stays up until Hide, when the close callback the
/// caller gave runs. The addresses come from the game's config, unless the prefab sets them.
/// </summary>
public class WebviewManager : MonoBehaviour
{
    [SerializeField] private string linkFAQ;
    [SerializeField] private string linkTermsOfService;
    [SerializeField] private string linkPrivacyPolicy;
    [SerializeField] private string linkContact;
    [SerializeField] private string linkNews;
    [SerializeField] private string linkCheckNews;

    /// <summary>
    /// Told true when a page starts loading and false when it has loaded. Each dialog takes it over
    /// by assignment to drive its own loading icon.
    /// </summary>
    public Action<bool> onEnableIconLoading;

    private Dictionary<string, object> mConfig;
    private Action mOnCloseWebview;
    private string mCurrentUrl;

    public string LinkFAQ { get { return Link(ref linkFAQ, "LinkFAQ"); } }
    public string LinkTermsOfService { get { return Link(ref linkTermsOfService, "LinkTermsOfService"); } }
    public string LinkPrivacyPolicy { get { return Link(ref linkPrivacyPolicy, "LinkPrivacyPolicy"); } }
    public string LinkContact { get { return Link(ref linkContact, "LinkContact"); } }
    public string LinkNews { get { return Link(ref linkNews, "LinkNews"); } }
    /// <summary>
    /// Answers with the date of the latest news, which AccountManager compares with the last one
    /// seen.
    /// </summary>
    public string LinkCheckNews { get { return Link(ref linkCheckNews, "LinkCheckNews"); } }

    /// <summary>
    /// True from Show until Hide.
    /// </summary>
    public bool IsShowing
    {
        get { return mCurrentUrl != null; }
    }

    /// <summary>
    /// Opens url in the view over area (a RectTransform of the caller's host panel; camera converts
    /// it to screen space for a camera-space canvas). The stencil, close button and exit button
    /// flags choose the chrome around the page. onCloseWebview runs once, when the view is hidden.
    /// </summary>
    public void Show(string url, RectTransform area, bool isActiveStencil, bool isActiveCloseButton, bool isShowExitButton, Action onCloseWebview, Camera camera = null)
    {
        if (IsShowing)
        {
            Hide();
        }
        mCurrentUrl = url ?? string.Empty;
        mOnCloseWebview = onCloseWebview;
        PhoenixDebug.Log("WEBVIEW", string.Format("Show {0} in {1}{2} (stencil {3}, close button {4}, exit button {5})", mCurrentUrl,
            area != null ? area.name : "the screen", camera != null ? " seen by " + camera.name : string.Empty,
            isActiveStencil, isActiveCloseButton, isShowExitButton));
        if (onEnableIconLoading != null)
        {
            onEnableIconLoading(true);
        }
        Application.OpenURL(mCurrentUrl);
        StartCoroutine(_PageLoaded(mCurrentUrl));
    }

    /// <summary>
    /// Closes the view and runs the close callback given to Show. Does nothing when no page is up.
    /// </summary>
    public void Hide()
    {
        if (!IsShowing)
        {
            return;
        }
        PhoenixDebug.Log("WEBVIEW", "Hide " + mCurrentUrl);
        mCurrentUrl = null;
        if (onEnableIconLoading != null)
        {
            onEnableIconLoading(false);
        }
        Action onClose = mOnCloseWebview;
        mOnCloseWebview = null;
        if (onClose != null)
        {
            onClose();
        }
    }

    /// <summary>
    /// The browser has the page once OpenURL returns; the loading icon goes off on the next frame,
    /// after the caller has switched it on.
    /// </summary>
    private IEnumerator _PageLoaded(string url)
    {
        yield return null;
        if (mCurrentUrl == url && onEnableIconLoading != null)
        {
            onEnableIconLoading(false);
        }
    }

    private string Link(ref string field, string configKey)
    {
        if (string.IsNullOrEmpty(field))
        {
            if (mConfig == null)
            {
                mConfig = MiniJSON.Json.Deserialize(ConfigString.value) as Dictionary<string, object>;
                if (mConfig == null)
                {
                    mConfig = new Dictionary<string, object>();
                }
            }
            field = GameConfigs.GetValue(configKey, mConfig);
        }
        return field;
    }
}
