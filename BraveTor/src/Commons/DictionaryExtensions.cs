namespace BraveTor.Commons
{
    /// <summary>
    /// Paths into the settings tree (setting_json), e.g. { "Local", "FloorSetting_3" }.
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Returns the value at the path. Missing levels, the last one included, are created as
        /// empty dictionaries.
        /// </summary>
        public static object GetOrCreateNestedValue(this Dictionary<string, object> dictionary, params string[] keys)
        {
            Dictionary<string, object> current = dictionary;
            for (int i = 0; i < keys.Length - 1; i++)
            {
                current = GetOrCreateChild(current, keys[i]);
            }
            string lastKey = keys[keys.Length - 1];
            if (!current.TryGetValue(lastKey, out object value))
            {
                value = new Dictionary<string, object>();
                current[lastKey] = value;
            }
            return value;
        }

        /// <summary>
        /// Sets the value at the path, creating missing levels as empty dictionaries.
        /// </summary>
        public static void SetNestedValue(this Dictionary<string, object> dictionary, string[] keys, object value)
        {
            Dictionary<string, object> current = dictionary;
            for (int i = 0; i < keys.Length - 1; i++)
            {
                current = GetOrCreateChild(current, keys[i]);
            }
            current[keys[keys.Length - 1]] = value;
        }

        private static Dictionary<string, object> GetOrCreateChild(Dictionary<string, object> parent, string key)
        {
            if (parent.TryGetValue(key, out object value) && value is Dictionary<string, object> child)
            {
                return child;
            }
            child = new Dictionary<string, object>();
            parent[key] = child;
            return child;
        }
    }
}
