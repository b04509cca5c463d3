/*
 * MonoBehaviour front for the per-game ad behaviour. Init picks and initialises the behaviour
 * object; the other methods forward to it and run its two IEnumerator routines as Unity coroutines
 * on this component. Init must come first, because every other method dereferences the behaviour
 * it creates.
 */
using UnityEngine;

public class InGameAdsFeature : MonoBehaviour
{
    private Coroutine CoroutineShowInterstitialAdsOnEndLevel;
    private Coroutine CoroutineEasyLevelOnLaunchGame;
    private InGameAdsBehaviour inGameAdsBehaviour;

    public void Init(AdsManager ads, PhoenixManager phoenixmanager)
    {
        // The game's own behaviour, picked by game code and number as GameSave names its files;
        // other games get the base, whose button config is empty and whose coroutines end after one frame.
        string game = GameConfigs.GameCode + (GameConfigs.indexGame + 1);
        inGameAdsBehaviour = game == "SOR1" ? new SORBehaviour() : game == "SOR2" ? new SOR2Behaviour() : new InGameAdsBehaviour();
        inGameAdsBehaviour.Init(ads, phoenixmanager);
    }

    public string GetConfigButtons()
    {
        return inGameAdsBehaviour.GetConfigButtons();
    }

    public void StartEventShowInterstitialAdsOnEndLevel()
    {
        // The handle is kept so the matching Stop method can end the run. Starting again
        // overwrites it, leaving only the newest run stoppable.
        CoroutineShowInterstitialAdsOnEndLevel = StartCoroutine(inGameAdsBehaviour.ShowInterstitialAdsOnEndLevel());
    }

    public void StopEventShowInterstitialAdsOnEndLevel()
    {
        StopCoroutine(CoroutineShowInterstitialAdsOnEndLevel);
    }

    public bool IsAlreadyShowInterstitialAdsOnEndLevel()
    {
        // Reads the flag that the behaviour's end-of-level routine sets after showing an
        // interstitial.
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
