using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using MyClasses;

public class NofiticationPermission : MonoBehaviour {

    public GameObject MainMenu;

    void Start()
    {
       
    }

    void Next()
    {
		gameObject.SetActive (false);
		MainMenu.SetActive (true);
    }

    /// <summary>
    /// Define property show notification pop-up
    /// </summary>
    const string key_show_notification_permission = "key_show_notification_permission";
    /// <summary>
    /// Defaults to true, so the prompt is shown until the callback has run once.
    /// </summary>
    public static bool ShowNotification
    {
        get
        {
            return PlayerPrefs.GetInt(key_show_notification_permission, 1) > 0 ? true : false;
        }
        set
        {
            PlayerPrefs.SetInt(key_show_notification_permission, value ? 1 : 0);
        }
    }

    /// <summary>
    /// Define property save value permission of user for push notification
    /// </summary>
	const string key_allow_notification_permission = "key_allow_notification_permission";
    /// <summary>
    /// Defaults to true, so notifications count as allowed before the player answers.
    /// </summary>
    public static bool AllowNotification
    {
        get
        {
            return PlayerPrefs.GetInt(key_allow_notification_permission, 1) > 0 ? true : false;
        }
        set
        {
            PlayerPrefs.SetInt(key_allow_notification_permission, value ? 1 : 0);
        }
    }

   
    /// <summary>
    /// Save file contain app data
    /// </summary>
    void SaveAppDataToFile()
    {
        // The constructor throws, rather than returning null, when the plugin class is missing or
        // the platform is not Android.
        AndroidJavaClass pluginClass = null;
        try { pluginClass = new AndroidJavaClass("net.caldeza.games.unity.plugins.pushnotification.NativeNotification"); } catch (System.Exception) { }
        if (pluginClass != null)
        {
            string jsonData = Json.Serialize(new Dictionary<string, object>(){{"AppName", Application.productName}});
            pluginClass.CallStatic("SaveData", "AppData.txt", jsonData);
        }
    }

    #region << NOTIFICATION PERMISSION CALLBACK >>
    void ShowNotificationPermission()
    {
        // The constructor throws, rather than returning null, when the plugin class is missing or
        // the platform is not Android; the main menu then follows at once.
        AndroidJavaClass pluginClass = null;
        try { pluginClass = new AndroidJavaClass("net.caldeza.games.unity.plugins.pushnotification.NativeNotification"); } catch (System.Exception) { }
        if (pluginClass != null)
        {
            string diaTitle = MyLocalizationManager.LoadKey("_DIALOG_TITLE_PUSH_NOTIFICATION_PERMISSION");
            string appName = "\"" + Application.productName + "\"";
            string diaContent = string.Format(MyLocalizationManager.LoadKey("_DIALOG_CONTENT_PUSH_NOTIFICATION_PERMISSION"), appName);
            string diaPositveButton = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_ALLOW");
            string diaNegativeButton = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_DENY");

            // The plugin is given this GameObject's name and the callback method name. Renaming
            // either one stops the answer from arriving.
            pluginClass.CallStatic("ShowMessagePopup", diaTitle, diaContent, diaPositveButton, diaNegativeButton, name, "OnNotificationPermissionCallback");
        }
        else
        {
            Next();
        }
    }  

    /// <summary>
    /// This is callback handle event when player touch Notification Permission Button, Allow or Deny
    /// </summary>
    /// <param name="data"></param>
    void OnNotificationPermissionCallback(string data)
    {
        // Any answer clears ShowNotification so the prompt is not shown again. Only "1" means
        // allow.
        ShowNotification = false;
        AllowNotification = data.Equals("1") ? true : false;
        Next();
    }

#endregion
}
