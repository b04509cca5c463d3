using System.Collections.Generic;
using System.Text;
using InControl;
using UnityEngine;

/// <summary>
/// The active gamepad's mapping. mappingData binds each game action (BTN_A … BTN_REWIND) to two
/// controller keys, primary and secondary, named "A", "B", "X", "Y", "L1", "L2", "R1", "R2", or
/// "NONE" when unbound; it is kept in PlayerPrefs. buttonData holds the labels the pad prints on
/// its buttons, keyed by the InputControlType number as text, plus "Name" for the device.
/// </summary>
public static class ActiveController
{
    public const string UNBOUND = "NONE";
    private const string KEY_CONTROLLER_MAPPING = "KEY_CONTROLLER_MAPPING";

    /// <summary>
    /// Every action the mapping dialog shows, with its default keys. The layout follows the
    /// Genesis pad on a modern controller: A, B, C on the face keys X, A, B. X, Y and Z, which
    /// the games don't use, are rows 4-6, the rows the dialog hides.
    /// </summary>
    private static readonly string[] ACTION_CODES = { "BTN_A", "BTN_B", "BTN_C", "BTN_START", "BTN_X", "BTN_Y", "BTN_Z", "BTN_REWIND" };
    private static readonly string[] DEFAULT_KEYS = { "X", "A", "B", "Y", "L1", "R1", "L2", "R2" };

    public static ButtonLabels buttonData = new ButtonLabels();
    public static Dictionary<string, string[]> mappingData = new Dictionary<string, string[]>();

    /// <summary>
    /// True while DialogControllerMapping is open, so nothing reloads the mapping being edited.
    /// </summary>
    public static bool isInMappingMode;

    static ActiveController()
    {
        FillDefaults();
    }

    public static void AddMappingWithName(InputControlType control, string label)
    {
        buttonData.Add(((int)control).ToString(), label);
    }

    /// <summary>
    /// The label of a control; a control without one is named after its InputControlType.
    /// </summary>
    public static string GetButtonNameFromID(int inputControlType)
    {
        string label;
        if (buttonData.TryGetValue(inputControlType.ToString(), out label))
        {
            return label;
        }
        return ((InputControlType)inputControlType).ToString();
    }

    public static void PrintControllerMapping()
    {
        StringBuilder text = new StringBuilder("Controller mapping:");
        foreach (KeyValuePair<string, string> pair in buttonData)
        {
            text.Append(' ').Append(pair.Key).Append('=').Append(pair.Value);
        }
        PhoenixDebug.Log("CONTROL", text.ToString());
    }

    /// <summary>
    /// Puts the default mapping back when resetToDefault is true, otherwise the saved one. Saved
    /// entries that are missing or malformed keep their default. Every action gets new arrays, so
    /// edits made to the old ones are dropped.
    /// </summary>
    public static void LoadMappingData(bool resetToDefault)
    {
        FillDefaults();
        if (resetToDefault)
        {
            return;
        }
        string saved = PlayerPrefs.GetString(KEY_CONTROLLER_MAPPING, string.Empty);
        if (string.IsNullOrEmpty(saved))
        {
            return;
        }
        Dictionary<string, object> data = MiniJSON.Json.Deserialize(saved) as Dictionary<string, object>;
        if (data == null)
        {
            PhoenixDebug.LogError("CONTROL", "Saved controller mapping is unreadable; using the default.");
            return;
        }
        foreach (string code in ACTION_CODES)
        {
            object value;
            List<object> keys = data.TryGetValue(code, out value) ? value as List<object> : null;
            if (keys != null && keys.Count == 2 && keys[0] is string && keys[1] is string)
            {
                mappingData[code] = new string[] { (string)keys[0], (string)keys[1] };
            }
        }
    }

    /// <summary>
    /// Keeps the current mapping as a JSON object of action → [primary, secondary].
    /// </summary>
    public static void SaveMappingData()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        foreach (KeyValuePair<string, string[]> pair in mappingData)
        {
            data[pair.Key] = new List<object> { pair.Value[0], pair.Value[1] };
        }
        PlayerPrefs.SetString(KEY_CONTROLLER_MAPPING, MiniJSON.Json.Serialize(data));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// The mapping is cleared and refilled in the same order, which decides the first match when
    /// GameInputController looks a key up.
    /// </summary>
    private static void FillDefaults()
    {
        mappingData.Clear();
        for (int i = 0; i < ACTION_CODES.Length; i++)
        {
            mappingData.Add(ACTION_CODES[i], new string[] { DEFAULT_KEYS[i], UNBOUND });
        }
    }

    /// <summary>
    /// Labels by control number. Adding a number that is already there replaces its label: a
    /// controller read back from the saved config repeats the numbers its preset added.
    /// </summary>
    public class ButtonLabels : Dictionary<string, string>
    {
        public new void Add(string key, string label)
        {
            this[key] = label;
        }
    }
}
