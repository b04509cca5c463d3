/*
 * Ad and reward behaviour for one game, reading and writing emulated memory through
 * PhoenixManager. One coroutine polls a memory word each second and shows an interstitial when it
 * changes; another writes a fixed value once at launch. Two reward buttons lead through a yes/no
 * dialog and a rewarded video to either adding a life or switching the character. The pending
 * change waits in fields between these callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using MyClasses;
using UnityEngine;

public class SOR2Behaviour : InGameAdsBehaviour
{
    private int currentRound;
    private readonly uint addressState = 0xFFFC02;
    private readonly uint addressChar = 0xFFEF0C;
    private uint _addressLife;
    private int _currentLife;
    private int _numLife;

    /// <summary>
    /// Keys are values stored at addressChar. The confirmation texts need charnew to be 0, 2, 4 or
    /// 6, or the lookup throws KeyNotFoundException.
    /// </summary>
    private Dictionary<int, string> CHARMAP = new Dictionary<int, string>()
    {
        { 0, "MAX" },
        { 2, "AXEL" },
        { 4, "BLAZE" },
        { 6, "SKATE" },
    };

    private readonly string dialogPath = "UI/DialogChooseCharacter";
    private BaseGameDialog prefabdialogChooseChar;
    private DialogChooseCharacter dialogChooseChar;
    private uint charnew;

    public override IEnumerator ShowInterstitialAdsOnEndLevel()
    {
        //Lag Fix
        yield return new WaitForSeconds(3f);

        // Snapshot taken after the 3 s wait; no ad shows until the word differs from it.
        currentRound = _PhoenixManager.GetValueAtAddress(0xFFFC42, true, false);

        while (true)
        {
            if (_PhoenixManager != null)
            {
                // Example: the word goes from 1 to 2, so currentRound becomes 2, an ad shows and
                // the flag is set. The next poll reads 2 again and clears the flag, ready for the
                // next change.
                if (_PhoenixManager.GetValueAtAddress(0xFFFC42, true, false) != currentRound)
                {
                    if (!_IsAlreadyShowAdsForThisLevel)
                    {
                        currentRound = _PhoenixManager.GetValueAtAddress(0xFFFC42, true, false);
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

    protected override void LoadConfigs()
    {
        // Positions 0 and 1 match the cases in OnButtonClick. Each entry pairs a key with a UI
        // resource path.
        ConfigsButtons =
            "{\"0\":\"_AP_MORE_LIFE,UI/Reward_MC\",\"1\":\"_SOR2_CHEAT_SWITCH_CHARACTER,UI/Reward_MSA\"}";
        // Loaded once here and opened by ShowDiaLogChooseCharacter.
        prefabdialogChooseChar = Resources.Load<BaseGameDialog>(dialogPath);
    }

    public override void OnButtonClick(int pos)
    {
        if (_PhoenixManager != null)
        {
            // Rewards work only while the word at addressState reads 32788; any other value shows
            // an error dialog instead.
            if (_PhoenixManager.GetValueAtAddress(addressState, true, false) == 32788)
            {
                switch (pos)
                {
                    case 0:
                        // Adds 1 life at 0xFFEF82 only when the current count is below 5.
                        ShowRewardVideotoGetMoreLife(0xFFEF82, 1, 5);
                        break;
                    case 1:
                        ShowDiaLogChooseCharacter();
                        break;
                    default:
                        Debug.LogError("WrongPos");
                        break;
                }
            }
            else
            {
                gameManager.CreateConfirmationDialog(string.Empty,
                    MyLocalizationManager.LoadKey("_DIALOG_REWARDS_ERROR"),
                    MyLocalizationManager.LoadKey("_MORE_LIVES_ACTION_PHASE_REQUIRED"));
            }
        }
    }

    private void ShowRewardVideotoGetMoreLife(uint addressLife, int numlife, int caplife)
    {
        // The request waits in fields because AddLife runs later from the ad callback. Example:
        // with 3 lives it stores 3 and 1, and AddLife writes 4.
        int currentLife = _PhoenixManager.GetValueAtAddress(addressLife);
        if (currentLife < caplife)
        {
            _addressLife = addressLife;
            _currentLife = currentLife;
            _numLife = numlife;
            AskForAdWatchConfirmation("Life");
        }
        else
        {
            gameManager.CreateConfirmationDialog(string.Empty,
                MyLocalizationManager.LoadKey("_DIALOG_REWARDS_ERROR"),
                MyLocalizationManager.LoadKey("_DIALOG_REWARDS_REACHEDLIMIT"));
        }
    }

    private void AskForAdWatchConfirmation(string data = null)
    {
        string title = MyLocalizationManager.LoadKey("_DIALOG_IN_GAME_ADS_TITLE");
        string content = MyLocalizationManager.LoadKey("_DIALOG_IN_GAME_ADS_CONTENT");
        string btnYes = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_YES");
        string btnNo = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_NO");
        // data must not be null. "Life" keeps the default text; "Change Character" names the
        // chosen character.
        if (data.Equals("Life"))
        {
            content = MyLocalizationManager.LoadKey("_DIALOG_IN_GAME_ADS_CONTENT");
        }
        else if (data.Equals("Change Character"))
        {
            content = string.Format(MyLocalizationManager.LoadKey("_SOR2_CHEAT_SWITCH_CHARACTER_CONFIRM"),
                CHARMAP[int.Parse(charnew.ToString())]);
        }

        // ShowRewardVideo is the Yes callback and branches on the same data strings.
        gameManager.CreateYesNoDialog(data, title, content, btnYes, btnNo, ShowRewardVideo);
    }

    private void AddLife(string data = null)
    {
        // Clearing the handler first grants the life once. The save is then marked as
        // cheat-enabled.
        _AdsManager.onActionRewardedVideoReceivedRewardEvent = null;
        _PhoenixManager.SetValueAtAddress(_addressLife, (uint) (_currentLife + _numLife));
        GameSave.Instance.CheatEnabled = true;

        string title = MyLocalizationManager.LoadKey("_DIALOG_REWARDS_SUCCESS");
        string content = string.Format(MyLocalizationManager.LoadKey("_DIALOG_IN_GAME_ADS_REWARDED"),
            _PhoenixManager.GetValueAtAddress(_addressLife));
        gameManager.CreateConfirmationDialog(data, title, content);
    }

    private void ShowRewardVideo(string data = null)
    {
        if (!NetworkManager.Instance.IsConnect)
        {
            // Without a connection, the no-internet dialog gets this method back as its callback.
            gameManager.CreateNoInternetDialog(data, ShowRewardVideo);
        }
        else
        {
            //Show Ads
            if (data.Equals("Life"))
            {
                _AdsManager.onActionRewardedVideoReceivedRewardEvent = AddLife;
            }
            else if (data.Equals("Change Character"))
            {
                // The character is written only when the video grants the reward, using charnew as
                // it stands at that moment.
                _AdsManager.onActionRewardedVideoReceivedRewardEvent = (obj) =>
                {
                    gameManager.CreateConfirmationDialog(string.Empty,
                        string.Format(MyLocalizationManager.LoadKey("_SOR2_CHEAT_SWITCH_CHARACTER_DONE"),
                            CHARMAP[int.Parse(charnew.ToString())]), false);
                    _PhoenixManager.SetValueAtAddress(addressChar, charnew);
                };
            }

            _AdsManager.skipShowingAdOnResume = true;
            _AdsManager.ShowRewardedVideoButtonClicked();
        }
    }


    private void ShowDiaLogChooseCharacter(string data = null)
    {
        int value = _PhoenixManager.GetValueAtAddress(addressChar);
        // The dialog receives half the stored value; for example, 4 becomes "2".
        dialogChooseChar =
            gameManager.DIALOG_OPENER.OpenDialog(prefabdialogChooseChar, (value / 2).ToString()) as
                DialogChooseCharacter;
        dialogChooseChar.ChoosedCallBack = OnChoosedCharCallback;
    }

    private void OnChoosedCharCallback(int charpos)
    {
        // The picked position is stored as is and must be a CHARMAP key for the confirmation text.
        charnew = uint.Parse(charpos.ToString());
        AskForAdWatchConfirmation("Change Character");
    }

    public override IEnumerator SetEasyLevelOnLaunchGame()
    {
        // Writes 2 to 0xFFFD04 once. shouldStop is set on the first pass, so the loop ends after
        // its 1 s wait.
        yield return new WaitForSeconds(3f);
        bool shouldStop = false;
        while (!shouldStop)
        {
            _PhoenixManager.SetValueAtAddress(0xFFFD04, 2);
            shouldStop = true;
            yield return new WaitForSeconds(1f);
        }
    }
}
