/*
 * Lets the player cycle the graphics filter and toggle pixel-perfect rendering, keeping both
 * labels localized. The filter mode is stored in PlayerPrefs as an integer and turned into a
 * GRAPHIC_FILTER_MODE whose name is also the localization key. Each change raises an event through
 * EventManager so other code can apply it.
 */
using System;
using MyClasses;
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using HyperLink;
using DG.Tweening;

public class DialogGraphicsSettings : BaseGameDialog 
{

	const string KEY_FPS_CAP				    = "key_fps_cap";
	const string KEY_SHOW_FPS				    = "key_show_fps";

	public Text mTxtGraphicFilter;
    public Text mTxtPixelPerfect;

	private void OnEnable()                    
	{
		InitialiseFilterSettingLabel();

        mTxtPixelPerfect.text = MyLocalizationManager.LoadKey(GraphicFilterS.isUsePixelPerfect ? "_SETTINGS_PIXEL_PERFECT_ON" : "_SETTINGS_PIXEL_PERFECT_OFF");
    }

    public override void OnOpen(string data)    
	{
		base.OnOpen (data);
    }

    public void InitialiseFilterSettingLabel()
    {
        int filterMode =                    PlayerPrefs.GetInt("key_classic_filter", 0);
        // Enum.Parse reads the stored number as text and returns the enum value with that number,
        // and the value's name is then used as the localization key.
        GRAPHIC_FILTER_MODE currentMode =   (GRAPHIC_FILTER_MODE)Enum.Parse(typeof(GRAPHIC_FILTER_MODE), filterMode.ToString());
        mTxtGraphicFilter.text =            MyLocalizationManager.LoadKey(currentMode.ToString());
    }

    public void OnFilterOptionPressed()
    {
        int filterMode = PlayerPrefs.GetInt("key_classic_filter", 0);

        // Steps through 0, 1 and 2, then wraps: a stored 2 becomes 3, meets the check and is saved
        // as 0.
        filterMode++;

        if(filterMode >= 3)
        {
            filterMode = 0;
        }

        PlayerPrefs.SetInt("key_classic_filter", filterMode);

        GRAPHIC_FILTER_MODE currentMode = (GRAPHIC_FILTER_MODE)Enum.Parse(typeof(GRAPHIC_FILTER_MODE), filterMode.ToString());
        mTxtGraphicFilter.text =          currentMode.ToString();

        mTxtGraphicFilter.text = MyLocalizationManager.LoadKey(currentMode.ToString());

        // The new mode is saved before the event fires, so any listener that reads PlayerPrefs
        // sees the new value.
        EventManager.TriggerEvent("ChangeFilter");

        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.SELECT);
        }
    }

    public void OnPixelPerfectPressed()
    {
        Debug.Log("PixelPerfect Pressed");

        // The flag is a static setting kept in PlayerPrefs, so the change is shared by everything
        // that reads it and survives a restart.
        GraphicFilterS.isUsePixelPerfect = !GraphicFilterS.isUsePixelPerfect;
        mTxtPixelPerfect.text = MyLocalizationManager.LoadKey(GraphicFilterS.isUsePixelPerfect ? "_SETTINGS_PIXEL_PERFECT_ON" : "_SETTINGS_PIXEL_PERFECT_OFF");

        EventManager.TriggerEvent("TogglePixelPerfect");



        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.SELECT);
        }
    }
}
