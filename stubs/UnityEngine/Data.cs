// Stand-in for Unity's PlayerPrefs (kept in prefs.json in the player's data folder) and JsonUtility.FromJson.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static string file;

        static PlayerPrefs()
        {
            Host.OnReset += () => prefs = null;
        }

        static Dictionary<string, object> All
        {
            get
            {
                string f = Path.Combine(Host.DataFolder, "prefs.json");
                if (prefs != null && f == file) return prefs;
                file = f;
                prefs = new Dictionary<string, object>();
                if (File.Exists(f))
                {
                    foreach (JProperty p in ((JObject)JsonUtility.Parse(File.ReadAllText(f))).Properties())
                    {
                        prefs[p.Name] = p.Value.Type == JTokenType.Integer ? (object)(int)p.Value : p.Value.Type == JTokenType.Float ? (object)(float)p.Value : (string)p.Value;
                    }
                }
                return prefs;
            }
        }

        static T Get<T>(string key, T defaultValue)
        {
            object v;
            return All.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
        }

        static void Set(string key, object value)
        {
            All[key] = value;
            // Every setter and both delete calls write the whole of prefs.json to disk at once in
            // this stub, while Unity keeps changes in memory and writes them only on Save or when
            // the application quits.
            Save();
        }

        public static string GetString(string key) { return Get(key, ""); }
        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key) { return Get(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static bool HasKey(string key) { return All.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            All.Remove(key);
            Save();
        }

        public static void DeleteAll()
        {
            All.Clear();
            Save();
        }

        public static void Save()
        {
            Dictionary<string, object> all = All;
            Directory.CreateDirectory(Host.DataFolder);
            File.WriteAllText(file, JsonConvert.SerializeObject(all, Formatting.Indented));
        }
    }

    public static class JsonUtility
    {
        internal static JToken Parse(string json)
        {
            using (JsonTextReader r = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return JToken.ReadFrom(r);
            }
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            JToken t;
            try
            {
                t = Parse(json);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
            if (!(t is JObject)) throw new ArgumentException("JSON must represent an object type.");
            return Fill(type, t, null, 0);
        }

        static bool Nested(Type t)
        {
            return !t.IsPrimitive && !t.IsEnum && !t.IsArray && !t.IsAbstract && t.Assembly != typeof(object).Assembly
                && !typeof(Object).IsAssignableFrom(t) && (t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false));
        }

        // Public fields by exact name; a nested serializable class is created empty when the JSON lacks it or holds null.
        static object Fill(Type t, JToken v, object old, int depth)
        {
            object o = old ?? Activator.CreateInstance(t, true);
            JObject jo = v as JObject;
            // Only public fields are read here, so a private field marked SerializeField keeps its
            // old value, while Unity's JsonUtility fills such fields from the JSON too.
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                JToken fv = jo == null ? null : jo[f.Name];
                bool nested = Nested(f.FieldType);
                if (nested && depth < 7) f.SetValue(o, Fill(f.FieldType, fv, f.GetValue(o), depth + 1));
                else if (fv != null && !nested) f.SetValue(o, Read(f.FieldType, fv, f.GetValue(o), depth));
            }
            return o;
        }

        static object Read(Type t, JToken v, object old, int depth)
        {
            JValue jv = v as JValue;
            if (t == typeof(string))
            {
                return v.Type == JTokenType.Null ? null : v.Type == JTokenType.String ? (string)v : jv != null ? jv.ToString(Formatting.None) : old;
            }
            if (t.IsPrimitive || t.IsEnum)
            {
                if (jv == null || jv.Value == null) return old;
                try
                {
                    return t.IsEnum ? Enum.ToObject(t, Convert.ToInt64(jv.Value, CultureInfo.InvariantCulture)) : Convert.ChangeType(jv.Value, t, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return old;
                }
            }
            bool list = t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
            if (t.IsArray || list)
            {
                JArray a = v as JArray;
                if (a == null) return v.Type == JTokenType.Null ? null : old;
                Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(e));
                foreach (JToken x in a)
                {
                    object d = e.IsValueType ? Activator.CreateInstance(e) : null;
                    items.Add(Nested(e) ? Fill(e, x, null, depth + 1) : Read(e, x, d, depth));
                }
                if (list) return items;
                Array arr = Array.CreateInstance(e, items.Count);
                items.CopyTo(arr, 0);
                return arr;
            }
            return old;
        }
    }
}
