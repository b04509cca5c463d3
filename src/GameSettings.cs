/*
 * Keeps game settings in a static string-to-object dictionary, saved to and loaded from
 * PlayerPrefs as one JSON string. Also provides helpers that wipe PlayerPrefs and the local
 * save-slot files.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Fabric.Internal.ThirdParty.MiniJSON;


[System.Serializable]
public class GameSettings
{

    //--- PlayerPrefs Key
    private const string GameSettingKey = "GameSetting";

    public static Dictionary<string, object> Data = new Dictionary<string, object>();

    //---Save
    /// <summary>
    /// Write all game settings to player prefs as a JSON string
    /// </summary>
    public static void SaveSettings()
    {
        string strJson = Json.Serialize(Data);
        PlayerPrefs.SetString(GameSettingKey, strJson);
    }

    //--- LOAD
    public static void LoadSettings()
    {
        // Clearing the existing dictionary first also empties it for anyone still holding the old
        // reference, even though it is replaced below when a saved string exists.
        Data.Clear();

        if (PlayerPrefs.HasKey(GameSettingKey))
        {
            var strJsonData = PlayerPrefs.GetString(GameSettingKey);
            Data = Json.Deserialize(strJsonData) as Dictionary<string, object>;
        }

        // Data is null here when the saved string does not deserialize to a dictionary. Settings
        // then start out empty instead of leaving Data null.
        if (Data == null)
        {
            PhoenixDebug.LogError("[GameSetting::LoadSetting] Data is NULL !!!!");
            Data = new Dictionary<string, object>();
        }
    }

    //--delete cache data version game config
    public static void ClearCacheGameSetting()
    {
        if (PlayerPrefs.HasKey(GameSettingKey))
        {
            PlayerPrefs.DeleteKey(GameSettingKey);
        }
    }

    public static void ClearAllPlayerPrefs()
    {
        // Removes every PlayerPrefs key, not only the settings key.
        PlayerPrefs.DeleteAll();
    }

    public static void ClearSaveFiles()
    {
        // Local
        for (int i = 0; i < GameSave.MAX_SLOT; i++)
        {
            if (File.Exists(Application.persistentDataPath + "/Save/" + i + ".sav"))
            {
                File.Delete(Application.persistentDataPath + "/Save/" + i + ".sav");
            }
        }
    }
}
