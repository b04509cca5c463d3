/// <summary>
/// First-time hints, in the order they are stored as TUTORIAL_STEP_&lt;value&gt;. Each name is also
/// the end of the hint's text key "_TUTORIAL_STATE_&lt;name&gt;". NONE is outside 0..MAX-1, so it is
/// never a step.
/// </summary>
public enum TUTORIALACTION
{
    NONE = -1,
    REWINDBUTTON = 0,
    PAUSEBUTTON = 1,
    OPTIONBUTTON = 2,
    REWARDSBUTTON = 3,
    MAX = 4
}
