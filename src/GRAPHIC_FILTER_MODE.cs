/// <summary>
/// How the game picture is drawn, stored as key_classic_filter (0, 1, 2). Each name is also the
/// localization key of the mode's label.
/// </summary>
public enum GRAPHIC_FILTER_MODE
{
    /// <summary>Sharp pixels, no smoothing.</summary>
    _SETTINGS_FILTER_SHARP = 0,
    /// <summary>Smoothed picture.</summary>
    _SETTINGS_FILTER_SMOOTH = 1,
    /// <summary>Smoothed picture with the classic screen look.</summary>
    _SETTINGS_FILTER_CLASSIC = 2
}
