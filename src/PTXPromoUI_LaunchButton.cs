/*
 * Shows a launch button carrying one ad's icon, and moves on to the next ad each time it opens the
 * full-screen view. Enabling hides the content and reports the placement to PTXPromo.
 * TryActivateLaunchButton picks the starting ad, then TryShow hands the old icon sprite back to
 * PTXPromo before it requests the new one. Disabling hides the content, releases the icon and
 * withdraws the placement.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

public class PTXPromoUI_LaunchButton : MonoBehaviour
{
    [SerializeField]
    [Tooltip("The GameObject that owns the launch button visuals")]
    private GameObject m_Content;

    [SerializeField]
    [Tooltip("The Image to which the icon texture is injected")]
    private Image m_IconImage;

    private PTXPromoIconConfig m_config;
    private PTXPromoAd[] m_ads;
    private int m_currentAd;

    private int m_impressionCount;

    public bool IsShowing { get { return m_Content.activeSelf; } }

    void OnEnable()
    {
        m_Content.SetActive(false);
        m_impressionCount = 0;
        PTXPromo.LaunchButtonPlacementActive(this);
    }

    public void TryActivateLaunchButton(PTXPromoIconConfig config, PTXPromoAd[] adList)
    {
        m_config = config;
        m_ads = adList;

        // With no config or an empty ad list nothing is shown, and the content stays hidden from
        // OnEnable.
        if (m_config != null && m_ads.Length > 0)
        {
            //Figure out which ad to display as the initial state
            PTXPromoAd firstAd = null;
            for (int i = 0; i < m_ads.Length; i++)
            {
                PTXPromoAd cAd = m_ads[i];
                // Takes the first ad whose name compares equal to FirstAd; if none does, for
                // example because the parser dropped that ad as disabled, index 0 is used.
                if (cAd.Name.CompareTo(m_config.FirstAd) == 0)
                {
                    firstAd = cAd;
                    m_currentAd = i;
                    break;
                }
            }

            if (firstAd == null)
            {
                firstAd = m_ads[0];
                m_currentAd = 0;
            }

            TryShow();
        }
    }

    private void TryShow()
    {
        Sprite texture = m_IconImage.sprite;
        if (texture != null)
        {
            m_IconImage.sprite = null;
            PTXPromo.ReleaseIconTexture(texture);
        }

        texture = PTXPromo.RequestIconTexture(m_ads[m_currentAd].IconTexture);
        // Only a sprite that arrives shows the button and counts an impression; the count passed
        // is the number of earlier shows since enable, starting at 0.
        if (texture != null)
        {
            m_IconImage.sprite = texture;
            m_Content.SetActive(true);
			PTXPromo.OnShowLaunchButton (m_ads [m_currentAd], m_impressionCount);

            m_impressionCount++;
        }
    }

    void OnDisable()
    {
        m_Content.SetActive(false);
        Sprite texture = m_IconImage.sprite;
        m_IconImage.sprite = null;
        PTXPromo.ReleaseIconTexture(texture);

        PTXPromo.LaunchButtonPlacementInactive(this);
    }

    //= BUTTON RECEIVER
    public void LaunchButtonClicked()
    {   
        // Passes the index before it is advanced, so the request refers to the ad whose icon was
        // on show.
        PTXPromo.FullScreenViewRequestedFromLaunchButton(m_currentAd);

        if (m_ads.Length > 1)
        {
            // With 3 ads, index 2 wraps to 0; a single ad never cycles and keeps its icon.
            m_currentAd++; //Cycle to Next Ad after showing a full screen panel

            //Loop to start if past end
            if (m_currentAd >= m_ads.Length)
            {
                m_currentAd = 0;
            }

            TryShow(); //Immediately make one as displayable.
        }
    }
}
