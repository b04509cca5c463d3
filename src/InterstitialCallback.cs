/// <summary>
/// Receives the outcome of an interstitial request.
/// </summary>
public delegate void InterstitialCallback(InterstitialCallbackType type);
