/// <summary>
/// Outcome of an interstitial request.
/// </summary>
public enum InterstitialCallbackType
{
    SHOWED,
    FAILED,
    DISMISS
}
