/*
 * Game-specific ad behaviour that polls emulated memory through _PhoenixManager and uses the
 * values it reads to decide when to show interstitial ads and when reward offers are allowed. A
 * reward request follows a fixed chain. OnButtonClick picks the reward, and a
 * ShowRewardVideotoGetMore method checks a cap and stores the address, current value and amount in
 * the paired fields. AskForAdWatchConfirmation then shows a yes/no dialog, and ShowRewardVideo
 * registers the matching Add method as the ad callback, which writes current plus amount back into
 * memory. These stored fields are the only link between request and reward, so a newer request
 * overwrites what an earlier pending one would use.
 */
using System.Collections;
using CaldeZa;
using MyClasses;
using UnityEngine;

public class SORBehaviour : InGameAdsBehaviour
{
    /// <summary>
    /// Set by ShowRewardVideotoGetMoreLife and read by AddLife: the address, the value seen when
    /// the offer was made, and the amount to add.
    /// </summary>
    private uint _addressLife { get; set; }
    private int _currentLife { get; set; }
    private int _numLife { get; set; }

    /// <summary>
    /// The same triple for special attacks, read and written as a single byte rather than as a
    /// 16-bit value.
    /// </summary>
    private uint _addressSA { get; set; }
    private int _currentSA { get; set; }
    private int _numSA { get; set; }

    /// <summary>
    /// The same triple for continues, filled by ShowRewardVideotoGetMoreContinue and consumed by
    /// AddContinue.
    /// </summary>
    private uint _addressC { get; set; }
    private int _currentC { get; set; }
    private int _numC { get; set; }

    /// <summary>
    /// Compared with the value at addressRound; when the two are equal, special-attack rewards are
    /// refused.
    /// </summary>
    private readonly int lastRound = 7;
    private readonly uint addressRound = 0xFFFF02;
    /// <summary>
    /// Both polling loops and OnButtonClick read this address as a short with isDecimal false, and
    /// each branches on an exact value.
    /// </summary>
    private readonly uint addressState = 0xFFFF00;

    protected override void LoadConfigs()
    {
        // JSON map from button position to a localization key and a UI path; positions 0 and 1 are
        // the values OnButtonClick switches on.
        ConfigsButtons = "{\"0\":\"_DIALOG_REWARDS_MC,UI/Reward_MC\",\"1\":\"_DIALOG_REWARDS_MSA,UI/Reward_MSA\"}";
    }

    public override IEnumerator ShowInterstitialAdsOnEndLevel()
    {
        // Waits 3 seconds, then checks once per second with no end. Example: the state reads 26
        // and no ad has been shown for this level, so one ad is shown and the flag is set. Later
        // ticks that still read 26 do nothing. Once the state reads anything else the flag clears,
        // so the next time it reads 26 another ad follows.
        yield return new WaitForSeconds(3);
        while (true)
        {
            if (_PhoenixManager != null)
            {
                if (_PhoenixManager.GetValueAtAddress(addressState, true, false) == 26)
                {
                    if (!_IsAlreadyShowAdsForThisLevel)
                    {
                        _shouldShowAds = true;
                    }
                }
                else
                {
                    _IsAlreadyShowAdsForThisLevel = false;
                }
                if (_shouldShowAds)
                {
                    ShowInterstitialAds();
                    _shouldShowAds = false;
                    _IsAlreadyShowAdsForThisLevel = true;
                }
            }
            yield return new WaitForSeconds(1f);
        }
    }

    public override IEnumerator SetEasyLevelOnLaunchGame()
    {
        // Polls each second until the state reads 18, then writes 0 as a 16-bit value at 0xFFFFC6
        // once and ends. While _PhoenixManager is null or the state differs, it keeps looping.
        yield return new WaitForSeconds(3);
        bool shouldStop = false;

        while (!shouldStop)
        {
            if (_PhoenixManager != null) {
                if (_PhoenixManager.GetValueAtAddress(addressState, true, false) == 18)
                {
                    _PhoenixManager.SetValueAtAddress(0xFFFFC6, 0x00, true);
                    shouldStop = true;
                }
            }
            yield return new WaitForSeconds(1f);
        }
    }

    public override void OnButtonClick(int pos)
    {
        if (_PhoenixManager != null){
            // Rewards are offered only while the state reads 22, and any other value shows an
            // error dialog instead. While _PhoenixManager is null, a click does nothing.
            if (_PhoenixManager.GetValueAtAddress(addressState, true, false) == 22)
            {
                switch (pos)
                {
                    case 0:
                        // Adds one continue at 0xFFFF1A while the current count is below 5: from 4
                        // the reward writes 5, and at 5 the limit dialog appears.
                        ShowRewardVideotoGetMoreContinue(0xFFFF1A, 1, 5);
                        break;
                    case 1:
                        // Adds one special attack at the byte 0xFFFF21, under the same below-5
                        // cap.
                        ShowRewardVideotoGetMoreSpecialAttack(0xFFFF21, 1, 5);
                        break;				
                    default:
                        Debug.LogError("WrongPos");
                        break;
                }
            }
            else
            {
                gameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_REWARDS_ERROR"), MyLocalizationManager.LoadKey("_MORE_LIVES_ACTION_PHASE_REQUIRED"), null);
            }
        }
    }

    public void ShowRewardVideotoGetMoreLife(uint addressState, int stagenum, uint addressLife, int numlife, int caplife)
    {
        // The value is read as a short, compared with caplife and stored together with numlife, so
        // AddLife can use it after the ad.
        int currentLife = _PhoenixManager.GetValueAtAddress(addressLife, true, false);
        if (currentLife < caplife)
        {
            this._addressLife = addressLife;
            this._currentLife = currentLife;
            this._numLife = numlife;
            AskForAdWatchConfirmation("Life");
        }
        else
        {
            gameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_REWARDS_ERROR"), MyLocalizationManager.LoadKey("_DIALOG_REWARDS_REACHEDLIMIT"), null);
        }
    }

    public void ShowRewardVideotoGetMoreContinue(uint addressContinue, int numContinue, int capContinue)
    {
        int currentContinue = _PhoenixManager.GetValueAtAddress(addressContinue, true, false);
        if (currentContinue < capContinue)
        {
            this._addressC = addressContinue;
            this._currentC = currentContinue;
            this._numC = numContinue;
            AskForAdWatchConfirmation("Continues");
        }
        else
        {
            gameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_REWARDS_ERROR"), MyLocalizationManager.LoadKey("_DIALOG_REWARDS_REACHEDLIMIT"), null);
        }
    }

    public void ShowRewardVideotoGetMoreSpecialAttack(uint addressSA, int numsa, int capsa)
    {
        // The round check comes before the cap check, so when the round reads 7 the offer is
        // refused even if the count is below the cap.
        if (_PhoenixManager.GetValueAtAddress(addressRound, true, false) == lastRound)
        {
            gameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_REWARDS_ERROR"), MyLocalizationManager.LoadKey("_DIALOG_REWARDS_DISABLE_SA"), null);
        }
        else
        {
            // Special attacks are read as one byte, unlike lives and continues, and
            // AddSpecialAttack writes them back as one byte too.
            int currentSA = _PhoenixManager.GetByteAtAddress(addressSA);
            if (currentSA < capsa)
            {
                this._addressSA = addressSA;
                this._currentSA = currentSA;
                this._numSA = numsa;
                AskForAdWatchConfirmation("Special Attack");
            }
            else
            {
                gameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_REWARDS_ERROR"), MyLocalizationManager.LoadKey("_DIALOG_REWARDS_REACHEDLIMIT"), null);
            }
        }
    }

    void AddSpecialAttack(string data = null)
    {
        // Clearing the callback first means a reward is applied once per registration, and
        // ShowRewardVideo has to set it again for the next ad.
        _AdsManager.onActionRewardedVideoReceivedRewardEvent = null;
        // Writes the value captured when the offer was made plus the amount, not a fresh read. If
        // the count was 2 and numsa is 1, 3 is written even if the byte changed meanwhile. The
        // dialog shows the value read back after the write.
        _PhoenixManager.SetByteAtAddress(_addressSA, (uint)(_currentSA + _numSA));
        // Any granted reward sets CheatEnabled on the save; AddContinue and AddLife do the same.
        GameSave.Instance.CheatEnabled = true;
        string dialogTitle = MyLocalizationManager.LoadKey("_DIALOG_REWARDS_SUCCESS");
        string dialogContent = string.Format(MyLocalizationManager.LoadKey("_DIALOG_REWARDS_MSA_DONE"), _PhoenixManager.GetByteAtAddress(_addressSA));
        gameManager.CreateConfirmationDialog(data, dialogTitle, dialogContent);
    }

    void AddContinue(string data = null)
    {
        _AdsManager.onActionRewardedVideoReceivedRewardEvent = null;
        // Written as a 16-bit value, matching how ShowRewardVideotoGetMoreContinue read it.
        _PhoenixManager.SetValueAtAddress(_addressC, (uint)(_currentC + _numC), true);
        GameSave.Instance.CheatEnabled = true;
        string dialogTitle = MyLocalizationManager.LoadKey("_DIALOG_REWARDS_SUCCESS");
        string dialogContent = string.Format(MyLocalizationManager.LoadKey("_DIALOG_REWARDS_MC_DONE"), _PhoenixManager.GetValueAtAddress(_addressC, true, false));
        gameManager.CreateConfirmationDialog(data, dialogTitle, dialogContent);
    }
           
    void AddLife(string data = null)
    {
        _AdsManager.onActionRewardedVideoReceivedRewardEvent = null;
        _PhoenixManager.SetValueAtAddress(_addressLife, (uint)(_currentLife + _numLife), true);
        GameSave.Instance.CheatEnabled = true;
        string dialogTitle = MyLocalizationManager.LoadKey("_DIALOG_REWARDS_SUCCESS");
        string dialogContent = string.Format(MyLocalizationManager.LoadKey("_DIALOG_IN_GAME_ADS_REWARDED"), _PhoenixManager.GetValueAtAddress(_addressLife, true, false));
        gameManager.CreateConfirmationDialog(data, dialogTitle, dialogContent);
    }
            
    void ShowRewardVideo(string data = null)
    {
        // With no connection, a no-internet dialog is created and this same method and data are
        // passed to it.
        if (!NetworkManager.Instance.IsConnect)
        {
            gameManager.CreateNoInternetDialog(data, ShowRewardVideo, null, true);
        }
        else
        {
            // data selects which Add method the rewarded-video event will call. These strings must
            // match the ones the ShowRewardVideotoGetMore methods pass to
            // AskForAdWatchConfirmation.
            if (data.Equals("Life"))
            {
                _AdsManager.onActionRewardedVideoReceivedRewardEvent = AddLife;
            }
            else if (data.Equals("Continues"))
            {
                _AdsManager.onActionRewardedVideoReceivedRewardEvent = AddContinue;
            } else if (data.Equals("Special Attack"))
            {
                _AdsManager.onActionRewardedVideoReceivedRewardEvent = AddSpecialAttack;
            }
            _AdsManager.skipShowingAdOnResume = true;
            _AdsManager.ShowRewardedVideoButtonClicked();
        }
    }

    void AskForAdWatchConfirmation(string data = null)
    {
        string topDialog = MyLocalizationManager.LoadKey("_DIALOG_IN_GAME_ADS_TITLE");
        string content = MyLocalizationManager.LoadKey("_DIALOG_IN_GAME_ADS_CONTENT");
        string lftButton = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_YES");
        string rgtButton = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_NO");
        // The same data string picks the dialog text here and is handed to CreateYesNoDialog
        // together with ShowRewardVideo.
        if (data.Equals("Life"))
        {
            content = MyLocalizationManager.LoadKey("_DIALOG_IN_GAME_ADS_CONTENT");
        } else if (data.Equals("Continues"))
        {
            content = MyLocalizationManager.LoadKey("_DIALOG_REWARDS_MC_CONTENT");
        } else if (data.Equals("Special Attack"))
        {
            content = MyLocalizationManager.LoadKey("_DIALOG_REWARDS_MSA_CONTENT");
        }
        gameManager.CreateYesNoDialog(data, topDialog, content, lftButton, rgtButton, ShowRewardVideo, null);
    }
}
