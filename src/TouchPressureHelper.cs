/*
 * Looks up a touch by finger ID among Unity's Input touches and reports whether it is held, its
 * pressure and its maximum pressure. Each lookup scans the current touches, so the answers hold
 * for the current frame only.
 */
using UnityEngine;
using InControl;

public class TouchPressureHelper : SingletonMonoBehavior<TouchPressureHelper>
{
    public float deltaPressurePerSecond = 2f; //change rate of pressure within each second
    public float maximumPossiblePressure = 2f; //maximum pressure it can has

    public TouchPressureHelper()
    {
    }

    public float currentPressure;

    public bool touchPressureSupported
    {
		get { return Input.touchPressureSupported; }
        internal set
        {

        }
    }

    /// <summary>
    /// Returns the given ID itself, not an index, when a touch with that finger ID is present, and
    /// -1 otherwise.
    /// </summary>
    public int getTouchID(int pointerID)
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
			if (Input.GetTouch (i).fingerId == pointerID)
				return pointerID;
		}
        return -1;
    }

    //isPressed
    public bool isPressed(int pointerID)
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
			// Any phase other than Ended, including Canceled, counts as pressed.
			if (Input.GetTouch (i).fingerId == pointerID)
				return Input.GetTouch (i).phase != TouchPhase.Ended;
		}
        return false;
    }

    public float getPressure(int pointerID)
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
			if (Input.GetTouch (i).fingerId == pointerID)
				return Input.GetTouch (i).pressure;
		}
        // Returns 1 when the finger isn't found, the same value Unity reports on devices without
        // pressure support.
        return 1f;
    }

    public float getMaximumPossiblePressure(int pointerID)
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
			if (Input.GetTouch (i).fingerId == pointerID)
				return Input.GetTouch (i).maximumPossiblePressure;
		}
        return 1f;
    }
    
    public static void touch3DVibrate(int value)
    {
        PhoenixDebug.Log("DEVICE VIBRATE");
    }

    public const int POP = 1002;
    public const int PEEK = 1001;
    // Update is called once per frame
    void Update()
    {
    }
}
