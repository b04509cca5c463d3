/*
 * Static logging facade with the overload shapes of Unity's Debug class plus tagged variants.
 * Initialise loads a tag list from Resources. ignoreUntaggedLogs reports whether that text
 * contains "_*". Every Log, LogError and LogWarning body here is empty, so calls to them produce
 * no output.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public static class PhoenixDebug
{
    public static string tagsList = string.Empty;

    public static bool ignoreUntaggedLogs
    {
        get { return tagsList.Contains("_*"); }
    }

    /// <summary>
    /// Tags for Log(string tag, object message), the same texts other callers pass as literals.
    /// </summary>
    public static class LogTag
    {
        public const string IAP = "IAP";
        public const string CONTROL = "CONTROL";
    }

    public static void Initialise()
    {
        // Resources.Load returns null for a missing asset, so the asset must exist or reading
        // .text throws. Until this runs, tagsList is empty and ignoreUntaggedLogs is false.
        TextAsset textAsset = Resources.Load<TextAsset>("Configs/debugTags");
        tagsList = textAsset.text;
    }


    public static void Log(object message, Object context)
    {
    }

    public static void Log(object message)
    {
    }

    public static void Log(string tag, object message)
    {
    }

    public static void Log(string tag, object message, Object context)
    {
    }

    public static void LogFormat(string format, params object[] args)
    {
    }

    public static void LogFormat(string tag, string format, params object[] args)
    {
    }

    public static void LogError(object message, Object context, string calledClass = "")
    {
    }

    public static void LogError(object message)
    {
    }

    public static void LogError(string tag, object message)
    {
    }

    public static void LogErrorFormat(string format, params object[] args)
    {
    }

    public static void LogErrorFormat(string tag, string format, params object[] args)
    {
    }

    public static void LogWarning(object message, Object context, string calledClass = "")
    {
    }

    public static void LogWarning(object message, string calledClass = "")
    {
    }

    public static void LogWarningFormat(string format, params object[] args)
    {
    }
}
