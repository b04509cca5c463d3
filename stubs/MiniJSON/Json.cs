// Stand-in for the three MiniJSON copies (MiniJSON, Fabric.Internal.ThirdParty.MiniJSON, PTXPMiniJSON): real JSON through Newtonsoft.Json, in MiniJSON's shapes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
    /// <summary>Objects come back as Dictionary&lt;string,object&gt;, arrays as List&lt;object&gt;, integers as long,
    /// other numbers as double, plus string, bool and null. Malformed text gives null.</summary>
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
                {
                    JToken token = JToken.ReadFrom(reader);
                    while (reader.Read()) if (reader.TokenType != JsonToken.Comment) return null;
                    // If anything other than a comment follows the first value, this stub returns
                    // null, while MiniJSON parses the first value and ignores the rest.
                    return ToPlain(token);
                }
            }
            catch (JsonException) { return null; }
        }

        static object ToPlain(JToken t)
        {
            switch (t.Type)
            {
                case JTokenType.Object:
                    Dictionary<string, object> d = new Dictionary<string, object>();
                    foreach (JProperty p in ((JObject)t).Properties()) d[p.Name] = ToPlain(p.Value);
                    return d;
                case JTokenType.Array:
                    List<object> l = new List<object>();
                    foreach (JToken e in (JArray)t) l.Add(ToPlain(e));
                    return l;
                case JTokenType.Integer:
                    object v = ((JValue)t).Value;
                    return v is long ? v : (object)Convert.ToDouble(v, CultureInfo.InvariantCulture);
                case JTokenType.Float: return Convert.ToDouble(((JValue)t).Value, CultureInfo.InvariantCulture);
                case JTokenType.Boolean: return (bool)t;
                case JTokenType.Null: case JTokenType.Undefined: return null;
                default: return t.ToString();
            }
        }

        public static string Serialize(object obj)
        {
            return ToToken(obj).ToString(Formatting.None);
        }

        static JToken ToToken(object o)
        {
            switch (o)
            {
                case null: return JValue.CreateNull();
                case string s: return new JValue(s);
                case bool b: return new JValue(b);
                case char c: return new JValue(c.ToString());
                case IDictionary dict:
                    JObject obj = new JObject();
                    foreach (DictionaryEntry e in dict) obj[e.Key.ToString()] = ToToken(e.Value);
                    return obj;
                case IList list:
                    JArray arr = new JArray();
                    foreach (object e in list) arr.Add(ToToken(e));
                    return arr;
                case float or double or decimal: return new JValue(Convert.ToDouble(o, CultureInfo.InvariantCulture));
                case sbyte or byte or short or ushort or int or uint or long: return new JValue(Convert.ToInt64(o, CultureInfo.InvariantCulture));
                case ulong u: return new JValue(u);
                default: return new JValue(o.ToString());
            }
        }
    }
}

namespace Fabric.Internal.ThirdParty.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json) { return global::MiniJSON.Json.Deserialize(json); }
        public static string Serialize(object obj) { return global::MiniJSON.Json.Serialize(obj); }
    }
}

namespace PTXPMiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json) { return global::MiniJSON.Json.Deserialize(json); }
    }
}
