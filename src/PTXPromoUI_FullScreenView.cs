    using System.Collections;

    using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Three-panel carousel of previous, current and next images. After settling on an outer panel it
/// reloads the images so the chosen ad sits in the centre again, letting any number of ads cycle
/// through three images.
/// </summary>
public class PTXPromoUI_FullScreenView : MonoBehaviour, UnityEngine.EventSystems.IBeginDragHandler, UnityEngine.EventSystems.IEndDragHandler
{
    #region Exposed Fields

    [SerializeField] [Tooltip("Array of button text fields - Order is unimportant")] Text[] m_buttonTextField = new Text[3];

    [SerializeField]
    [Tooltip("The left page of the three")]
    private Image m_ImagePrev;
    [SerializeField]
    [Tooltip("The center page of the three")]
    private Image m_Image;
    [SerializeField]
    [Tooltip("The right page of the three")]
    private Image m_ImageNext;

    [SerializeField]
    [Tooltip("The Horizontal Layout Group of the Pips.")]
    private RectTransform m_pipHorizontalGroup;

    [SerializeField]
    [Tooltip("The empty pip sprite.")]
    private Sprite m_emptyPip;

    [SerializeField]
    [Tooltip("The full pip sprite.")]
    private Sprite m_fullPip;

    [SerializeField]
    [Tooltip("The rect transform for the Scrolled Content")]
    private RectTransform m_scrolledContent;

    [SerializeField]
    [Tooltip("The left navigation button")]
    private GameObject m_previousAdButton;

    [SerializeField]
    [Tooltip("The right navigation button")]
    private GameObject m_nextAdButton;

    #endregion

    #region Local Fields
    private int currentAd
    {
        set;
        get;
    }

    /// <summary>
    /// Wraps around: with 4 ads the previous of 0 is 3. With one ad previous, current and next are
    /// all 0.
    /// </summary>
    private int PreviousAd
    {
        get
        {
            if (currentAd == 0)
            {
                return m_ads.Length - 1;
            }
            return currentAd - 1;
        }
    }

    /// <summary>
    /// Wraps around: with 4 ads the next of 3 is 0.
    /// </summary>
    private int NextAd
    {
        get
        {
            if (currentAd == m_ads.Length - 1)
            {
                return 0;
            }
            return currentAd + 1;
        }
    }

    private const int m_pageCount = 3; //3 panels
    private const float m_snapThreshold = 0.3333f;
    private const float accuracy = 0.0001f;

    //We always want a snap transition to take the same seconds.  No dawdling with short swipes, and no dramatic swiping for half
    // page moves either.
    private const float m_transitionDuration = 0.25f;
    /// <summary>
    /// Three pages sit at normalized positions 0, 0.5 and 1, so m_paginator is 2 and m_spacing is
    /// 0.5.
    /// </summary>
    private const float m_paginator = m_pageCount - 1;
    private const float m_spacing = 1 / (float)(m_pageCount - 1);

    /// <summary>
    /// 0.3333 / 2 is about 0.167, a third of the 0.5 step between pages.
    /// </summary>
    private const float m_snapDistance = m_snapThreshold / 2.0f; //half of the snap threshold

    private const string m_defualtButtonLocalisation = "PLAY FOR FREE"; //Defaulted in case a game does not set localisation

    private ScrollRect m_contentScroller; //The ScrollRect UI component that provides most of the basic scrolling functionality for us

    private float m_endPosition; //Where we expect to park. It will rarely be where we are.
    private float m_startPosition; //Self explanitory.
    private float m_startDragPostion;

    private Coroutine m_positionAnimator;
    private int m_pageNumber;

    private PTXPromoAd[] m_ads;
    private Image[] m_pips;
    #endregion

    #region MonoBehaviour Methods

    /// <summary>
    /// Prepares the view with the given ads and button text before it is shown.
    /// </summary>
    public void WillShow(PTXPromoAd[] ads, int indexFirstAdToShow, string localisedText)
    {
        m_ads = ads;
        // indexFirstAdToShow must be a valid index into ads, since RefreshContent indexes the pips
        // with it.
        currentAd = indexFirstAdToShow;
        m_contentScroller = GetComponent<ScrollRect>();
        // Order matters: the pips must exist before RefreshContent marks the current one.
        ManageAdScrollingUiAndFunctionality(m_ads.Length);
        PrepareButtonText(localisedText);
        SetupAdPips();
        RefreshContent(currentAd);
    }

    private void ManageAdScrollingUiAndFunctionality(int numOfAds)
    {
        //if we only have one ad we want to hide the pips and disable the scrolling
        if (numOfAds <= 1)
        {
            m_previousAdButton.SetActive(false);
            m_nextAdButton.SetActive(false);
            m_pipHorizontalGroup.gameObject.SetActive(false);
            this.gameObject.GetComponent<ScrollRect>().horizontal = false;
        }
        else
        {
            m_previousAdButton.SetActive(true);
            m_nextAdButton.SetActive(true);
            m_pipHorizontalGroup.gameObject.SetActive(true);
            this.gameObject.GetComponent<ScrollRect>().horizontal = true;
        }
    }

    public void Start()
    {
        //To guarantee proper snapping, the content width must be the same as the panel width multiplied by the page count
        float width = this.GetComponent<RectTransform>().rect.width * m_pageCount;
        // With the content three panels wide, positions 0, 0.5 and 1 each line one panel up with
        // the viewport; a 1080 wide panel gives 3240.
        m_scrolledContent.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
    }

    //Here to prevent us from holding onto potentially large textures when not in use
    public void OnDisable()
    {
        // Sprites are cleared from the images before release; a slot that never had an image
        // passes null.
        Image[] images = new Image[] { m_ImagePrev, m_Image, m_ImageNext };
        for (int i = 0; i < m_pageCount; i++)
        {
            Sprite sprite = images[i].sprite;
            images[i].sprite = null;
            PTXPromo.ReleaseFullScreenTexture(sprite);
        }
    }

    private void SetupAdPips()
    {
        int pipCount = m_ads.Length;

        //clean up old gameobjects
        foreach (Transform child in m_pipHorizontalGroup.transform)
        {
            // Destroy takes effect at the end of the frame, so the old pips remain children until
            // then.
            Destroy(child.gameObject);
        }

        m_pips = new Image[pipCount];
        for (int i = 0; i < pipCount; i++)
        {
            GameObject pipObj = new GameObject("Ad Pip " + i);
            pipObj.transform.SetParent(m_pipHorizontalGroup.transform);
            m_pips[i] = pipObj.AddComponent<Image>();
            // SetParent keeps the world transform by default, which can leave a scale other than
            // one under a scaled canvas; this resets it.
            pipObj.GetComponent<RectTransform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);
            m_pips[i].sprite = m_emptyPip;
        }

        float pipSpacing = m_pipHorizontalGroup.GetComponent<HorizontalLayoutGroup>().spacing;
        // Width is pip texture width times count plus spacing between them: 20 px pips, spacing 10
        // and 4 ads give 110.
        m_pipHorizontalGroup.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (m_emptyPip.texture.width * pipCount) + (pipSpacing * (pipCount - 1)));
    }

    private void RefreshContent(int indexOfAdToShow)
    {

        // The old pip is cleared before currentAd changes; on the first call it clears the same
        // pip it then fills.
        m_pips[currentAd].sprite = m_emptyPip;
        currentAd = indexOfAdToShow;
        m_pips[currentAd].sprite = m_fullPip;

        int[] displayOrderIndexes = new int[] { PreviousAd, currentAd, NextAd };
        Image[] images = new Image[] { m_ImagePrev, m_Image, m_ImageNext };
        // Each slot releases its old sprite before requesting the new one so pool counts stay
        // matched. With one ad the same image is requested three times.
        for (int i = 0; i < m_pageCount; i++)
        {
            Sprite sprite = images[i].sprite;
            images[i].sprite = null;
            PTXPromo.ReleaseFullScreenTexture(sprite);
            sprite = PTXPromo.RequestFullScreenTexture(m_ads[displayOrderIndexes[i]].FullScreenTexture);
            images[i].sprite = sprite;
        }

        //Start images in center view
        m_contentScroller.horizontalNormalizedPosition = m_spacing;
        m_startPosition = m_endPosition = m_spacing;
        m_pageNumber = 2;
		PTXPromo.OnShowFullScreenView (m_ads[currentAd]);
    }

    #endregion

    #region Callbacks

    /// <summary>
    /// A canned receiver when a drag first begins.
    /// </summary>
    [HideInInspector]
    public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData data)
    {
        // Recorded so OnEndDrag can measure how far and which way the drag went.
        m_startDragPostion = m_contentScroller.horizontalNormalizedPosition;
    }

    /// <summary>
    /// A canned receiver when a drag complete by releasing pressure.
    /// This also acts as the primary driver of the code.
    /// </summary>
    [HideInInspector]
    public void OnEndDrag(UnityEngine.EventSystems.PointerEventData data)
    {
        // Returns 1 to 3 when already within 0.0001 of a page, snapping exactly onto it, otherwise
        // 0.
        int dockedPage = DockedToPageNumber(); //are we close enough to the intended panel?
        if (dockedPage > 0)
        {   //yes, we dragged, but not very far, so we will just snap into place as correctly ass possible.
            m_pageNumber = dockedPage;
            // Docked on an outer page: re-centre on its ad, as the end of a scroll does.
            if (m_pageNumber == 1)
            {
                RefreshContent(PreviousAd);
            }
            else if (m_pageNumber == 3)
            {
                RefreshContent(NextAd);
            }
        }
        else
        {
            float newPosition = m_contentScroller.horizontalNormalizedPosition;  //Where did we land?
            // Mathf.Sign returns 1 for zero, so a drag with no movement counts as rightward.
            float direction = Mathf.Sign(newPosition - m_startDragPostion);//Left or Right?
            float distance = Mathf.Abs(m_startDragPostion - newPosition);//How far?

            // A drag of at least about 0.167 moves one page in its direction: from page 2 at 0.5
            // to 0.7 goes to page 3.
            if (distance >= m_snapDistance)
            {   //We dragged far enough to move to the next panel regardless of where we landed.
                int pageNumber = m_pageNumber + (int)direction;
                MoveToPage(pageNumber);
            }
            else
            {   //Slow release.  We must check proximity to a target "dock".

                /* Rather than start at the m_pageNumber and work our way up to page 3, we will find the closest
                 * target properly in the center  of the closest pair of panels. Starting from page number gives us
                 * trouble for drags that dont go far enough.
                 * 
                 * With the new wisdom, we can determine where we started, and then we can simply round to a new answer,
                 * even while dragging across the boundaries without stepping over any panels.
                 * 
                 */
                m_startPosition = newPosition; //where did we start the transition?

                // Otherwise choose the page whose band holds the release point: a rightward
                // release at 0.6 falls in 0.167 to 0.667 around 0.5. If no band matches, the
                // previous end position is kept.
                for (int pageNumber = 0; pageNumber < m_pageCount; pageNumber++)
                {
                    float center = pageNumber / m_paginator;
                    if (direction > 0)
                    {   //Dragged right - Snap Left
                        if (newPosition >= (center - m_spacing + m_snapDistance) && newPosition <= (center + m_snapDistance))
                        {
                            m_endPosition = center;
                            break;
                        }

                    }
                    else if (direction < 0)
                    {   //Dragged Left
                        if (newPosition <= (center + m_spacing - m_snapDistance) && newPosition >= (center - m_snapDistance))
                        {
                            m_endPosition = center;
                            break;
                        }
                    }
                }

                //Launch that ScrollRect!
                if (!CloseEnough(m_startPosition, m_endPosition))
                {
                    if (m_positionAnimator != null)
                    {
                        StopCoroutine(m_positionAnimator);
                    }
                    m_positionAnimator = StartCoroutine(MoveScrollRect());
                }
            }
        }
    }

    private IEnumerator MoveScrollRect()
    {

        float progress = 0;
        // Duration scales with distance: one page step of 0.5 takes 0.125 s, the full 0 to 1 takes
        // 0.25 s.
        float durationDelta = Mathf.Abs(m_startPosition - m_endPosition) * m_transitionDuration;

        do
        {
            float t = progress / durationDelta;
            t = ApplyEasingStyle(t);
            m_contentScroller.horizontalNormalizedPosition = Mathf.Lerp(m_startPosition, m_endPosition, t);

            yield return null;
            // Time is added after the yield, so the first frame draws the start position.
            progress += Time.deltaTime;

        } while (progress <= durationDelta);

        //Make sure we are where we think we are.
        m_contentScroller.horizontalNormalizedPosition = m_endPosition;
        // Snaps exactly onto a page; landing on an outer page reloads the images one ad back or
        // forward.
        m_pageNumber = DockedToPageNumber();

        if (m_pageNumber == 1)
        {
            RefreshContent(PreviousAd);
        }
        else if (m_pageNumber == 3)
        {
            RefreshContent(NextAd);
        }
    }

    private float ApplyEasingStyle(float t)
    {
        // Cubic ease in and out: t of 0.25 gives 0.0625, 0.5 gives 0.5 and 1 gives 1.
        t = t * 2;

        //In reverse
        if (t < 1)
        {
            return 0.5f * t * t * t;
        }
        t -= 2;

        // > Back        
        return 0.5f * (t * t * t + 2);
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Determines whether the scrollrect off the panel and return a pageNumber index if so.
    /// </summary>
    /// <returns>Page number index of 1, 2, or 3 if found, zero otherwise.</returns>
    private int DockedToPageNumber()
    {
        float pagePosition = 0;
        float position = m_contentScroller.horizontalNormalizedPosition;  //Where did we land?
        int results = 0;

        for (int i = 0; i < m_pageCount; i++)
        {
            // Page i sits at i times 0.5; a match also writes the exact position back.
            pagePosition = i * m_spacing;
            if (CloseEnough(position, pagePosition))
            {
                m_contentScroller.horizontalNormalizedPosition = pagePosition;
                results = i + 1;
                break;
            }
        }

        return results;
    }

    private void StartScrollAnimation(float targetPosition)
    {
        this.m_endPosition = targetPosition; //Paginator = 2, targetPosition range from 0 thru 1. (center two bounds)
        this.m_startPosition = m_contentScroller.horizontalNormalizedPosition;

        //In case of fast taps after a move.
        if (m_positionAnimator != null)
        {
            StopCoroutine(m_positionAnimator);
        }
        m_positionAnimator = StartCoroutine(MoveScrollRect());
    }

    /// <summary>
    /// Determines whether the scroll rect positions match the specifications.
    /// </summary>
    /// <returns><c>true</c> if is accurate enough the specified float a float b; otherwise, <c>false</c>.</returns>
    /// <param name="a">The float value a.</param>
    /// <param name="b">The float value b.</param>
    private bool CloseEnough(float a, float b)
    {
        if (Mathf.Abs(a - b) < accuracy)
        {
            return true;
        }
        return false;
    }

    private void MoveToPage(int pageNumber)
    {
        // m_pageNumber is 1-based: page 1 is position 0, page 2 is 0.5, page 3 is 1.
        if (pageNumber == m_pageNumber)
        {
            return; // no move, no animation
        }

        //Fast page taps after moving can go out of bounds.
        if (pageNumber > 0 && pageNumber <= m_pageCount)
        {
            StartScrollAnimation(((pageNumber - 1) / m_paginator)); //Parituclar to this game using 2 spacers
        }
    }

    #endregion


    #region Public methods

    /// <summary>
    /// Button Receiver for panning to the left one panel
    /// </summary>
    public void LeftButtonClicked()
    {
        // Scrolls to the left panel; on arrival the content reloads one ad back.
        StartScrollAnimation(0);
    }

    /// <summary>
    /// Button Receiver for panning to the right one panel
    /// </summary>
    public void RightButtonClicked()
    {
        // Scrolls to the right panel; on arrival the content reloads one ad forward.
        StartScrollAnimation(1);
    }

    /// <summary>
    /// Event Listener for the button "A call to Action"
    /// </summary>
    public void PlayForFreeButtonClicked()
    {
        // currentAd is the ad in the centre panel.
        PTXPromo.PlayForFreeButtonClicked(m_ads[currentAd]);
    }

    public void PrepareButtonText(string localisedText)
    {
        // Only null falls back to the default; an empty string is used as given.
        if (localisedText != null)
        {
            for (int i = 0; i < m_buttonTextField.Length; i++)
            {
                m_buttonTextField[i].text = localisedText;
            }
        }
        else
        {
            //Game didn't set the text for us, so use defaulted localisation
            for (int i = 0; i < m_buttonTextField.Length; i++)
            {
                m_buttonTextField[i].text = m_defualtButtonLocalisation;
            }
        }

    }

    #endregion
}
