/// <summary>
/// Steps of SaveDataGameFlow. NONE is the idle step; FORCE_SAVE overwrites a slot without the
/// confirmation.
/// </summary>
public enum SaveGameFlow
{
    NONE,
    START_SAVE,
    CHECKING_SIGNIN,
    CHECKING_SHOW_ADS,
    SHOW_ADS,
    FORCE_SAVE,
    SAVE
}
