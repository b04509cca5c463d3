// Stand-in support, not part of any SDK: the one place every stand-in reads its settings from.
// host/settings.json holds them; an environment variable of the same name wins over the file.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public static class Settings
    {
        static JObject file;

        /// <summary>The project folder: the one that holds host/settings.json.</summary>
        public static string Root { get; private set; }

        static Settings()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    string path = Path.Combine(d.FullName, "host", "settings.json");
                    if (File.Exists(path))
                    {
                        Root = d.FullName;
                        file = JObject.Parse(File.ReadAllText(path));
                        return;
                    }
                }
            }
            Root = Directory.GetCurrentDirectory();
            file = new JObject();
        }

        /// <summary>Values set by code for this process (tests, the host's command line); they win over both.</summary>
        public static readonly Dictionary<string, string> Overrides = new Dictionary<string, string>();

        public static string Get(string name, string fallback = null)
        {
            if (Overrides.TryGetValue(name, out string o)) return o;
            string env = Environment.GetEnvironmentVariable(name);
            if (!string.IsNullOrEmpty(env)) return env;
            JToken t = file[name];
            return t == null || t.Type == JTokenType.Null ? fallback : t.ToString();
        }

        public static int GetInt(string name, int fallback = 0)
        {
            return int.TryParse(Get(name), out int v) ? v : fallback;
        }

        public static bool GetBool(string name, bool fallback = false)
        {
            return bool.TryParse(Get(name), out bool v) ? v : fallback;
        }

        /// <summary>A folder setting, made absolute against the project folder.</summary>
        public static string GetPath(string name, string fallback = null)
        {
            string p = Get(name, fallback);
            return p == null ? null : Path.GetFullPath(Path.Combine(Root, p));
        }
    }
}
