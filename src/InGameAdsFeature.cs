using UnityEngine;

/// <summary>
/// MonoBehaviour host that runs the behaviour's coroutines. Init must be called before any other
/// member.
/// </summary>
public class InGameAdsFeature : MonoBehaviour
{
    private Coroutine CoroutineShowInterstitialAdsOnEndLevel;
    private Coroutine CoroutineEasyLevelOnLaunchGame;
    private InGameAdsBehaviour inGameAdsBehaviour;

    public void Init(AdsManager ads, PhoenixManager phoenixmanager)
    {
        // This is always the base behaviour, so its button config is empty and its coroutines end
        // after one frame.
        inGameAdsBehaviour = new InGameAdsBehaviour();
        inGameAdsBehaviour.Init(ads, phoenixmanager);
    }

    public string GetConfigButtons()
    {
        return inGameAdsBehaviour.GetConfigButtons();
    }

    public void StartEventShowInterstitialAdsOnEndLevel()
    {
        CoroutineShowInterstitialAdsOnEndLevel = StartCoroutine(inGameAdsBehaviour.ShowInterstitialAdsOnEndLevel());
    }

    public void StopEventShowInterstitialAdsOnEndLevel()
    {
        // Stops only the coroutine from the most recent Start call.
        StopCoroutine(CoroutineShowInterstitialAdsOnEndLevel);
    }

    public bool IsAlreadyShowInterstitialAdsOnEndLevel()
    {
        return inGameAdsBehaviour._IsAlreadyShowAdsForThisLevel;
    }

    public void StartEventSetEasyLevelOnLaunchGame()
    {
        CoroutineEasyLevelOnLaunchGame = StartCoroutine(inGameAdsBehaviour.SetEasyLevelOnLaunchGame());
    }

    public void OnButtonClick(int pos)
    {
        Debug.LogError("OnButtonClick" + pos);
        inGameAdsBehaviour.OnButtonClick(pos);
    }

    public void StopEventSetEasyLevelOnLaunchGame()
    {
        StopCoroutine(CoroutineEasyLevelOnLaunchGame);
    }
}
