namespace BraveTor.Models {
    /// <summary>
    /// Tag counts for the dashboard: total, normal, alarm, no data (drop) and low battery.
    /// </summary>
    public class TagDataObject {
        public int mac { get; }
        public string name { get; }
        public int total { get; set; }
        public int normal { get; set; }
        public int alarm { get; set; }
        public int drop { get; set; }
        public int lowbat { get; set; }

        public TagDataObject(int _mac, string _name) {
            mac = _mac;
            name = _name;
        }
    }
}
