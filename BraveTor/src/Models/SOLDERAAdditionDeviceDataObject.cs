namespace BraveTor.Models {
    /// <summary>
    /// Addition device (temperature controller or particle sensor) with its last readings, its
    /// place on the floor map and where it is installed. mac, type and create_date are fixed when
    /// it is created. total, normal, alarm, drop and lowbat carry device counts when the object
    /// holds a summary row.
    /// </summary>
    public class SOLDERAAdditionDeviceDataObject {
        public uint mac { get; }
        public string type { get; }
        public string create_date { get; }
        public ulong SequenceNum { get; set; }
        public string? name { get; set; }
        public string recv_date { get; set; }
        public string update_date { get; set; }
        public string ver { get; set; }
        public byte code { get; set; }
        public byte status { get; set; }
        public byte bat { get; set; }
        public byte rssi { get; set; }
        public byte mode { get; set; }
        public uint gwmac { get; set; }
        public long seq_start { get; set; }
        public long seq_current { get; set; }
        public long seq_recv_num { get; set; }
        public int temper_threshold { get; set; }
        public int temper_set { get; set; }
        public int temper_value { get; set; }
        public byte tic_alarm { get; set; }
        public double tic_temper_value { get; set; }
        public double tic_target_temper { get; set; }
        public int tic_heating { get; set; }
        public byte pm_status { get; set; }
        public byte pm_value { get; set; }
        public double x_pos { get; set; }
        public double y_pos { get; set; }
        public int site_id { get; set; }
        public string site_name { get; set; }
        public int building_id { get; set; }
        public string building_name { get; set; }
        public int floor_id { get; set; }
        public int floor_no { get; set; }
        public string floor_name { get; set; }

        public int total { get; set; }
        public int normal { get; set; }
        public int alarm { get; set; }
        public int drop { get; set; }
        public int lowbat { get; set; }

        public SOLDERAAdditionDeviceDataObject(uint _mac, string _type, string _create_date) {
            mac = _mac;
            type = _type;
            create_date = _create_date;
        }
    }
}
