/// <summary>
/// Steps of LoadDataGameFlow: sign-in check, the ad shown before loading, then the load itself.
/// NONE is the idle step.
/// </summary>
public enum LoadGameFlow
{
    NONE,
    START_LOAD,
    CHECKING_SIGNIN,
    SHOW_ADS,
    LOAD
}
