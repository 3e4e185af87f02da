namespace BraveTor.Models {
    /// <summary>
    /// Alarm schedule of one sensor. For each of flame, smoke and temperature it holds an on flag,
    /// the set and release time (hour and minute) and a week byte with Monday in bit 0 through
    /// Sunday in bit 6. The location fields describe where the sensor is installed.
    /// </summary>
    public class FilterDataObject {
        public uint mac { get; }
        public int SequenceNum { get; set; }
        public string name { get; set; }
        public string deviceType { get; set; }
        public string location { get; set; }
        public int site_id { get; set; }
        public string site_name { get; set; }
        public int building_id { get; set; }
        public string building_name { get; set; }
        public int floor_id { get; set; }
        public int floor_no { get; set; }
        public string floor_name { get; set; }

        public bool filter_flame { get; set; }
        public byte filter_flame_set_time { get; set; }
        public byte filter_flame_set_min { get; set; }
        public byte filter_flame_rel_time { get; set; }
        public byte filter_flame_rel_min { get; set; }
        public byte filter_flame_week { get; set; }
        public bool filter_smoke { get; set; }
        public byte filter_smoke_set_time { get; set; }
        public byte filter_smoke_set_min { get; set; }
        public byte filter_smoke_rel_time { get; set; }
        public byte filter_smoke_rel_min { get; set; }
        public byte filter_smoke_week { get; set; }
        public bool filter_temper { get; set; }
        public byte filter_temper_set_time { get; set; }
        public byte filter_temper_set_min { get; set; }
        public byte filter_temper_rel_time { get; set; }
        public byte filter_temper_rel_min { get; set; }
        public byte filter_temper_week { get; set; }

        public FilterDataObject(uint _mac) {
            mac = _mac;
        }
    }
}
