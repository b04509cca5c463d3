/*
 * Holds two enum lists, one for settings entries and one for push-notification topics, plus a
 * static cache that turns strings into enum values and keeps each parsed result for later lookups.
 */
using System;
using System.Collections.Generic;
using DragonU3DSDK;
using DragonU3DSDK.Network.API;
using MyClasses;
using UnityEngine;
using UnityEngine.UI;

public class EnumCollection
{
    public enum SettingsType
    {
        GameCenter,
        GooglePlus,
        Invite,
        CloudSave,
        RestorePurchases,
        Music,
        GraphicFilter,
        GraphicSetting,
        ControlSettings,
        GameVersion,
        Notification,
        Information,
        SendMessage
    }

    public enum SubscribedTopic
    {
        Under_13,
        Equal_Or_Greater_Than_13,
        Payers,
        Non_Payers,
        App_Version
    }
}

public class EnumParser
{
    /// <summary>
    /// Keys are the enum type's name, a dot and the lowercased name, so "Music" and "music" for the
    /// same type share one entry.
    /// </summary>
    public static Dictionary<string, object> EnumDB = new Dictionary<string, object>();

    public static object ConvertToEnum(Type enumType, string key)
    {
        string enumUniqueKey = enumType.Name + "." + key.ToLower();

        if (EnumDB.ContainsKey(enumUniqueKey))
        {
            return EnumDB[enumUniqueKey];
        }
        else
        {
            // Enum.Parse throws on a name it cannot match, and then nothing is stored.
            EnumDB[enumUniqueKey] = Enum.Parse(enumType, key);
            return EnumDB[enumUniqueKey];
        }
    }
}
