/*
 * A click counter that turns extra logging on every seventh click and off on every other click.
 */
using UnityEngine;
using MyClasses;
using DragonU3DSDK.Network.API.ILib;
using DragonU3DSDK.Network.API;
using DragonU3DSDK;

public class EnableDebugLog : MonoBehaviour {
	
    int count;

	public void OnClick ()
    {
        count = count + 1;
        // Clicks 7 and 14 turn logging on, while clicks 8 through 13 turn it off again.
        if (count % 7 == 0)
        {
            PhoenixDebug.Log("ENABLE DEBUG LOG");
            MyLogger.ENABLE_LOG = true;
        }
        else
        {
            PhoenixDebug.Log("disable debug log");
            MyLogger.ENABLE_LOG = false;
        }
    }
}
