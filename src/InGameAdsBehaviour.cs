/*
 * Base for per-game in-game ad and reward behaviour. Init finds the GameManager and stores the
 * AdsManager and PhoenixManager before calling the virtual LoadConfigs, so overrides can use those
 * fields there. The button config, clicks and the two coroutines are meant for overriding; here
 * they do nothing or end after one frame.
 */
using System.Collections;
using MyClasses;
using UnityEngine;

public class InGameAdsBehaviour
{
    protected PhoenixManager _PhoenixManager;
    protected AdsManager _AdsManager;
    protected GameManager gameManager;

    public bool _IsAlreadyShowAdsForThisLevel = false;
    protected bool _shouldShowAds = false;
    protected string ConfigsButtons = string.Empty;

    public InGameAdsBehaviour()
    {
    }

    protected void ShowInterstitialAds()
    {
        // Ads run only with a network connection and when the current game is not a no-ads
        // version; otherwise the game is not interrupted at all.
        if (NetworkManager.Instance.IsConnect && !AccountManager.Instance.IsNoAdsVersion(GameConfigs.indexGame))
        {
            //Stop Sound
            gameManager.PlayGameScene.InterruptGame();

            //Show Ads
            _AdsManager.onActionInterstitialDismissedEvent = (input) =>
            {
                // The handler removes itself first, so a single dismissal resumes the game once
                // and clears isInterruptedByRewardVideo.
                _AdsManager.onActionInterstitialDismissedEvent = null;
                gameManager.PlayGameScene.isInterruptedByRewardVideo = false;
                gameManager.PlayGameScene.ReturnToGame(string.Empty);
            };

            if (_AdsManager.IsInterstitialLoaded)
            {
                PhoenixDebug.Log("#ADS - InGameAdsFeature INTERSTITIAL LOADED, START CALLING SHOW");
                _AdsManager.ShowInterstitial(null);
            }
            else
            {
                PhoenixDebug.Log("#ADS - InGameAdsFeature INTERSTITIAL NOT LOADED, START CALLING IN FOREGROUND");
                _AdsManager.LoadInterstitial(true, true);
            }

            // Set after the show or load call has been made; the dismissal handler above resets it
            // to false.
            gameManager.PlayGameScene.isInterruptedByRewardVideo = true;
        }
    }

    public string GetConfigButtons()
    {
        return ConfigsButtons;
    }

    public virtual void OnButtonClick(int pos)
    {
    }

    public void Init(AdsManager ads, PhoenixManager phoenixmanager)
    {
        gameManager = GameObject.FindObjectOfType<GameManager>();
        _PhoenixManager = phoenixmanager;
        _AdsManager = ads;
        LoadConfigs();
    }

    protected virtual void LoadConfigs()
    {
        ConfigsButtons = string.Empty;
    }

    public virtual IEnumerator ShowInterstitialAdsOnEndLevel()
    {
        yield return null;
    }

    public virtual IEnumerator SetEasyLevelOnLaunchGame()
    {
        yield return null;
    }
}
