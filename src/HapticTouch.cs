/*
 * Keeps one global haptic intensity (0 off, 1 weak, 2 strong) and turns it into vibration pulses
 * through an Android Java class. The mode is loaded from PlayerPrefs on first use.
 * SetTemporaryVibrationMode changes it for the session only, while SaveVibrationSetting and
 * SwitchMode also store it.
 */
using MyClasses;
using UnityEngine;

public class HapticTouch : MonoBehaviour
{
	public static int mode = 0;

	private const int OFF = 0;
	private const int WEAK = 1;
	private const int STRONG = 2;

	private static AndroidJavaClass hapticTouchClass = null;
	private static bool initialised = false;

	void OnEnable()
	{
		if (!initialised)
		{
			Initialise();
		}
	}

	public static string ModeName
	{
		get
		{
			string modeName = "";
			switch (mode)
			{
				// Any value outside 0 to 2 shows the strong label.
				default:
					modeName = MyLocalizationManager.LoadKey("_HAPTIC_STRONG");
					break;
				case OFF:
					modeName = MyLocalizationManager.LoadKey("_HAPTIC_OFF");
					break;
				case WEAK:
					modeName = MyLocalizationManager.LoadKey("_HAPTIC_WEAK");
					break;
				case STRONG:
					modeName = MyLocalizationManager.LoadKey("_HAPTIC_STRONG");
					break;
			}
			return modeName;
		}
	}

	private static void Initialise()
	{
		hapticTouchClass = new AndroidJavaClass("net.caldeza.customvibrationcontroller.VibratorController");
		AndroidJavaClass actUnity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = actUnity.GetStatic<AndroidJavaObject>("currentActivity");
		
		// Load intensity
		mode = PlayerPrefs.GetInt("KEY_VIBRATION_MODE", OFF);

		initialised = true;
	}

	private static void Vibrate(long miliseconds = 10, int amplitude = -1)
	{
		if (hapticTouchClass == null)
		{
			Initialise();
		}

		if (mode == OFF)
		{
			return;
		}

		// Default vibration strength is 10ms
		if (hapticTouchClass != null)
		{
			hapticTouchClass.CallStatic("Vibrate", miliseconds, amplitude);
		}
	}

	public static void Vibrate()
	{
		if (hapticTouchClass == null)
		{
			Initialise();
		}

		if (mode == OFF)
		{
			return;
		}

		int duration = 0;
		// Strong pulses last 20 ms and weak ones 10 ms; an unknown nonzero mode gives 0. The call
		// below resolves to the private overload with the default amplitude of -1.
		if (mode == STRONG)
		{
			duration = 20;
		}
		else if (mode == WEAK)
		{
			duration = 10;
		}
		Vibrate(duration);
	}

	public static void SetTemporaryVibrationMode(int tempMode)
	{
		mode = tempMode;
	}

	public static void SaveVibrationSetting(int vibrationMode)
	{
		mode = vibrationMode;
		PlayerPrefs.SetInt("KEY_VIBRATION_MODE", vibrationMode);
	}
	
	public static void SwitchMode()
	{
		mode++;
		// Cycles 0 to 1 to 2 and back to 0; any value of 3 or more wraps to 0 and is saved.
		if (mode >= 3)
		{
			mode = 0;
		}
		SaveVibrationSetting(mode);
	}
}
