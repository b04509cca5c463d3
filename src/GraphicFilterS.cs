using UnityEngine;

/// <summary>
/// Applies the graphics settings to the game picture (PhoenixManager.mainTexture). It sits on the
/// game screen and follows the "ChangeFilter" and "TogglePixelPerfect" events that the graphics
/// settings dialog and PhoenixManager raise. The filter mode is stored as key_classic_filter;
/// pixel perfect draws the picture at the largest whole multiple of its size that fits.
/// </summary>
public class GraphicFilterS : MonoBehaviour
{
    private const string KEY_CLASSIC_FILTER = "key_classic_filter";
    private const string KEY_PIXEL_PERFECT = "key_pixel_perfect";

    public static bool isUsePixelPerfect
    {
        get { return PlayerPrefs.GetInt(KEY_PIXEL_PERFECT, 0) == 1; }
        set { PlayerPrefs.SetInt(KEY_PIXEL_PERFECT, value ? 1 : 0); }
    }

    public static GRAPHIC_FILTER_MODE CurrentMode
    {
        get
        {
            int mode = PlayerPrefs.GetInt(KEY_CLASSIC_FILTER, 0);
            return (mode >= 0 && mode <= (int)GRAPHIC_FILTER_MODE._SETTINGS_FILTER_CLASSIC) ? (GRAPHIC_FILTER_MODE)mode : GRAPHIC_FILTER_MODE._SETTINGS_FILTER_SHARP;
        }
    }

    public PhoenixManager phoenixManager;

    /// <summary>
    /// The picture's size before pixel perfect changed it; restored when it is switched off.
    /// </summary>
    private Vector2 mFreeSize;
    private bool mHasFreeSize;

    private void OnEnable()
    {
        EventManager.StartListening("ChangeFilter", ApplyFilter);
        EventManager.StartListening("TogglePixelPerfect", ApplyPixelPerfect);
        ApplyFilter();
    }

    private void OnDisable()
    {
        EventManager.StopListening("ChangeFilter", ApplyFilter);
        EventManager.StopListening("TogglePixelPerfect", ApplyPixelPerfect);
    }

    /// <summary>
    /// Sharp draws the pixels as they are; smooth and classic blend them, and classic also turns on
    /// the emulator's classic screen look. The size follows pixel perfect.
    /// </summary>
    public void ApplyFilter()
    {
        PhoenixManager manager = Manager;
        if (manager == null || manager.mainTexture == null)
        {
            return;
        }
        GRAPHIC_FILTER_MODE mode = CurrentMode;
        manager.isUsingClassicFilter = mode == GRAPHIC_FILTER_MODE._SETTINGS_FILTER_CLASSIC;
        Texture picture = manager.mainTexture.texture;
        if (picture != null)
        {
            picture.filterMode = mode == GRAPHIC_FILTER_MODE._SETTINGS_FILTER_SHARP ? FilterMode.Point : FilterMode.Bilinear;
        }
        ApplyPixelPerfect();
    }

    public void ApplyPixelPerfect()
    {
        PhoenixManager manager = Manager;
        if (manager == null || manager.mainTexture == null || manager.mainTexture.texture == null)
        {
            return;
        }
        RectTransform screen = manager.mainTexture.GetComponent<RectTransform>();
        if (screen == null)
        {
            return;
        }
        if (!mHasFreeSize)
        {
            mFreeSize = screen.sizeDelta;
            mHasFreeSize = true;
        }
        if (!isUsePixelPerfect)
        {
            screen.sizeDelta = mFreeSize;
            return;
        }
        Texture picture = manager.mainTexture.texture;
        RectTransform area = screen.parent as RectTransform;
        Vector2 room = area != null ? new Vector2(area.rect.width, area.rect.height) : mFreeSize;
        int scale = Mathf.Max(1, Mathf.FloorToInt(Mathf.Min(room.x / picture.width, room.y / picture.height)));
        screen.sizeDelta = new Vector2(picture.width * scale, picture.height * scale);
    }

    private PhoenixManager Manager
    {
        get
        {
            if (phoenixManager == null)
            {
                phoenixManager = FindObjectOfType<PhoenixManager>();
            }
            return phoenixManager;
        }
    }
}
