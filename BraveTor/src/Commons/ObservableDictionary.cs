namespace BraveTor.Commons
{
    /// <summary>
    /// One row of the device search lists: column name to value, bound by indexer ([mac]). A key
    /// that was never set reads as null, since optional columns are left out.
    /// </summary>
    public class ObservableDictionary : NotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public object this[string key]
        {
            get => _values.TryGetValue(key, out object value) ? value : null;
            set
            {
                _values[key] = value;
                // "Item[]" is the name bindings listen on for indexer changes.
                OnPropertyChanged("Item[]");
            }
        }
    }
}
