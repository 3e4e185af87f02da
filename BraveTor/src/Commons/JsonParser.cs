/*
 * Turns JSON text into a tree of plain .NET dictionaries, lists and values, and serializes such a
 * tree back to text. Parse walks the document recursively through ToObject, and Stringify hands
 * the tree to System.Text.Json.
 */
using System.Text.Json;

namespace BraveTor.Commons
{
    /// <summary>
    /// The settings string (Properties.Settings.Default.str_conn_setting) as plain objects: an
    /// object becomes Dictionary&lt;string, object&gt;, an array List&lt;object&gt;, a number int,
    /// long or double (the smallest that holds it), plus string, bool and null.
    /// </summary>
    public static class JsonParser
    {
        /// <summary>
        /// The whole tree is built before the JsonDocument is disposed, so the result keeps nothing
        /// from the document.
        /// </summary>
        public static object Parse(string json)
        {
            using JsonDocument document = JsonDocument.Parse(json);
            return ToObject(document.RootElement);
        }

        public static string Stringify(object value)
        {
            return JsonSerializer.Serialize(value);
        }

        private static object ToObject(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        // A repeated property name keeps its last value, because the indexer
                        // overwrites.
                        dictionary[property.Name] = ToObject(property.Value);
                    }
                    return dictionary;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(ToObject(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    // For example, 5 becomes int, 3000000000 becomes long because it is above
                    // int's maximum 2147483647, and 1.5 becomes double.
                    if (element.TryGetInt32(out int intValue)) return intValue;
                    if (element.TryGetInt64(out long longValue)) return longValue;
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                // JSON null lands here and becomes null.
                default:
                    return null;
            }
        }
    }
}
