/*
 * Registers itself with PTXPromo for as long as it exists, and shows or hides the full-screen ad
 * view on request. Show passes the ads, the starting index and the button text to the view before
 * it activates it. Closing, by button or by the Escape key, hides the view first and then notifies
 * PTXPromo.
 */
using UnityEngine;
using UnityEngine.UI;

public class PTXPromoUI_FullScreenPlacement : MonoBehaviour
{
    #region Exposed Fields

    [SerializeField]
    [Tooltip("The Full Screen View visual component")]
    private PTXPromoUI_FullScreenView m_FullScreenView;

    #endregion

    #region Public Properties

    public bool IsShowing { get { return m_FullScreenView.gameObject.activeSelf; } }

    #endregion

    #region MonoBehaviour Methods

    private void Awake()
    {
        PTXPromo.RegisterFullScreenView(this);
    }

    private void OnDestroy()
    {
        PTXPromo.UnregisterFullScreenView(this);
    }

    private void OnEnable()
    {
        // Each enable starts hidden, so the view only appears once Show is called.
        m_FullScreenView.gameObject.SetActive(false);
    }

    private void Update()
    {
        if (IsShowing)
        {
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                CloseButtonClicked();
            }
        }
    }

    #endregion
    
    #region Callbacks

    /// <summary>
    /// Receiver for full screen view
    /// </summary>
    public void Show(PTXPromoAd[] ads, int indexFirstAdToShow, string localisedText)
    {
        this.m_FullScreenView.WillShow(ads, indexFirstAdToShow, localisedText);
        this.m_FullScreenView.gameObject.SetActive(true);
    }

    /// <summary>
    /// Self explanatory.  Called from FSV.
    /// </summary>
    public void CloseButtonClicked()
    {
        // Deactivating the view runs its OnDisable, which hands its three page sprites back to
        // PTXPromo.
        m_FullScreenView.gameObject.SetActive(false);
        PTXPromo.CloseFullScreenViewClicked();
    }

    #endregion
}
