// Stand-in for the Unity engine (UnityEngine.PlayerPrefs): typed keys kept in PlayerPrefs.json in the data folder (setting "dataFolder").
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using StandIn;

namespace UnityEngine
{
    /// <summary>Each Set is written through to the file, so what a run stored is there for the next run.</summary>
    public class PlayerPrefs
    {
        static readonly object gate = new object();
        static string loadedFrom;
        static Dictionary<string, object> values = new Dictionary<string, object>();

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (path == loadedFrom) return values;
                values = new Dictionary<string, object>();
                loadedFrom = path;
                if (File.Exists(path))
                {
                    foreach (KeyValuePair<string, JToken> p in JObject.Parse(File.ReadAllText(path)))
                    {
                        switch (p.Value.Type)
                        {
                            case JTokenType.Integer: values[p.Key] = (int)p.Value; break;
                            case JTokenType.Float: values[p.Key] = (float)p.Value; break;
                            default: values[p.Key] = (string)p.Value; break;
                        }
                    }
                }
                return values;
            }
        }

        static void Set(string key, object value) { lock (gate) { Values[key] = value; Write(); } }
        static T Get<T>(string key, T fallback) { lock (gate) return Values.TryGetValue(key, out object v) && v is T t ? t : fallback; }

        static void Write()
        {
            var o = new JObject();
            foreach (KeyValuePair<string, object> p in values)
                o[p.Key] = p.Value is float f ? new JValue((double)(decimal)f) : JToken.FromObject(p.Value);
            File.WriteAllText(loadedFrom, o.ToString());
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static bool HasKey(string key) { lock (gate) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (gate) { if (Values.Remove(key)) Write(); } }
        public static void DeleteAll() { lock (gate) { Values.Clear(); Write(); } }
        public static void Save() { lock (gate) { if (Values != null) Write(); } }
    }
}
