namespace BraveTor.Models {
    /// <summary>
    /// Alarm counts of one device for the analysis table, per alarm kind and in total.
    /// </summary>
    public class AlarmCountInfoObject {
        public int no { get; set; }
        public uint dev_mac { get; set; }
        public string dev_name { get; set; }
        public string dev_type { get; set; }
        public string site_name { get; set; }
        public string building_name { get; set; }
        public string floor_name { get; set; }
        public int flame_alarm_count { get; set; }
        public int smoke_alarm_count { get; set; }
        public int temper_alarm_count { get; set; }
        public int diffTemper_alarm_count { get; set; }
        public int total_alarm_count { get; set; }
    }
}
