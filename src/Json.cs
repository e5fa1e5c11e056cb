/*
 * Deserialize parses the text once with System.Text.Json, and ToObject then walks the element tree
 * recursively, turning each object, array and value into plain .NET containers and primitives.
 * Callers get a tree that no longer depends on the parsed document.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace Protection
{
    /// <summary>
    /// Reads JSON text as Dictionary&lt;string, object&gt;, List&lt;object&gt;, string, long, double,
    /// bool or null. Text that is not JSON gives null.
    /// </summary>
    public static class Json
    {
        public static object Deserialize(string json)
        {
            try
            {
                // The document holds pooled memory, so the whole tree is converted to plain
                // objects before the using block disposes it.
                using (JsonDocument document = JsonDocument.Parse(json))
                    return ToObject(document.RootElement);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object ToObject(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var dictionary = new Dictionary<string, object>();
                    // A repeated property name overwrites the earlier entry, so the last value
                    // wins.
                    foreach (JsonProperty property in element.EnumerateObject())
                        dictionary[property.Name] = ToObject(property.Value);
                    return dictionary;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                        list.Add(ToObject(item));
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    // Whole numbers that fit a long come back as long, for example 42; others,
                    // such as 1.5, come back as double.
                    return element.TryGetInt64(out long number) ? number : (object)element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
