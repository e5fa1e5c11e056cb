using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using UnityEngine;

namespace Protection
{
    /// <summary>
    /// The profile store: typed values (int, long, float, bool, string) by key. The whole store is
    /// kept as one JSON text in PlayerPrefs, so it persists between runs, and ToJson/FromJson move it
    /// to and from the server as the profile body. The JSON groups the values by type name, e.g.
    /// {"Int32":{"Chips":3},"String":{"Player Alias":"Guest12345"}}, so FromJson restores each
    /// value with its type.
    /// </summary>
    public static class ProtectedPlayerPrefs
    {
        private const string PrefsKey = "ProtectedPlayerPrefs";

        private static Dictionary<string, object> store = new Dictionary<string, object>();
        private static string storeJson = "";

        /// <summary>
        /// The values as PlayerPrefs holds them now; parsed again only when that text changed.
        /// </summary>
        private static Dictionary<string, object> Store
        {
            get
            {
                string json = PlayerPrefs.GetString(PrefsKey, "");
                if (json != storeJson)
                {
                    store = Parse(json);
                    storeJson = json;
                }
                return store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object value;
            return Store.TryGetValue(key, out value) ? Convert.ToInt32(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static long GetLong(string key, long defaultValue = 0)
        {
            object value;
            return Store.TryGetValue(key, out value) ? Convert.ToInt64(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            object value;
            return Store.TryGetValue(key, out value) ? Convert.ToSingle(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static bool GetBool(string key, bool defaultValue = false)
        {
            object value;
            return Store.TryGetValue(key, out value) ? Convert.ToBoolean(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object value;
            return Store.TryGetValue(key, out value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetLong(string key, long value) { Set(key, value); }
        public static void SetBool(string key, bool value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }

        public static void SetValue(string key, int value) { Set(key, value); }
        public static void SetValue(string key, long value) { Set(key, value); }
        public static void SetValue(string key, float value) { Set(key, value); }
        public static void SetValue(string key, bool value) { Set(key, value); }
        public static void SetValue(string key, string value) { Set(key, value); }

        public static void DeleteKey(string key)
        {
            if (Store.Remove(key))
                Commit();
        }

        /// <summary>
        /// The whole store as JSON; prettyPrint indents it.
        /// </summary>
        public static string ToJson(bool prettyPrint)
        {
            return Serialize(Store, prettyPrint);
        }

        private static string Serialize(Dictionary<string, object> values, bool prettyPrint)
        {
            var groups = new SortedDictionary<string, SortedDictionary<string, object>>(StringComparer.Ordinal);
            foreach (KeyValuePair<string, object> pair in values)
            {
                string type = pair.Value.GetType().Name;
                if (!groups.ContainsKey(type))
                    groups[type] = new SortedDictionary<string, object>(StringComparer.Ordinal);
                groups[type][pair.Key] = pair.Value;
            }
            return JsonSerializer.Serialize(groups, new JsonSerializerOptions { WriteIndented = prettyPrint });
        }

        /// <summary>
        /// Replaces the whole store with the one in json. null, "" or "null" (no profile on the
        /// server yet) give an empty store, so the profile loads its defaults.
        /// </summary>
        public static void FromJson(string json)
        {
            store = Parse(json);
            Commit();
        }

        private static void Set(string key, object value)
        {
            // A null string is kept as "", since GetString never returns null for a stored key.
            Store[key] = value ?? "";
            Commit();
        }

        private static void Commit()
        {
            storeJson = Serialize(store, false);
            PlayerPrefs.SetString(PrefsKey, storeJson);
        }

        private static Dictionary<string, object> Parse(string json)
        {
            var values = new Dictionary<string, object>();
            if (string.IsNullOrEmpty(json))
                return values;
            var groups = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, JsonElement>>>(json);
            if (groups == null)
                return values;
            foreach (KeyValuePair<string, Dictionary<string, JsonElement>> group in groups)
                foreach (KeyValuePair<string, JsonElement> pair in group.Value)
                    values[pair.Key] = Read(group.Key, pair.Value);
            return values;
        }

        private static object Read(string type, JsonElement value)
        {
            switch (type)
            {
                case "Int32": return value.GetInt32();
                case "Int64": return value.GetInt64();
                case "Single": return value.GetSingle();
                case "Boolean": return value.GetBoolean();
                default: return value.GetString();
            }
        }
    }
}
