namespace BraveTor.Commons
{
    /// <summary>
    /// Fields of the CSV exports.
    /// </summary>
    public static class CsvText
    {
        /// <summary>
        /// The value as one CSV field: a value holding a comma, a quote or a line break is wrapped
        /// in quotes, with inner quotes doubled.
        /// </summary>
        public static string Field(object value)
        {
            string text = value?.ToString() ?? "";
            if (text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
                return text;
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }
    }
}
