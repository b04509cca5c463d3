/// <summary>
/// Sound effects of the menus. The value is the index of the clip in AudioController.sfxClip.
/// </summary>
public enum SFX_ID
{
    OPEN = 0,
    CLOSE = 1,
    SELECT = 2,
    CANCEL = 3
}
