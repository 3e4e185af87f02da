namespace BraveTor.Models {
    /// <summary>
    /// One log row of an addition device (temperature controller or particle sensor) as received
    /// through a gateway (gwmac). itemIndex and sequenceNum only serve the list view.
    /// </summary>
    public class AdditionDeviceLogDataObject {
        public int id { get; }
        public int itemIndex { get; set; }
        public long sequenceNum { get; set; }
        public uint mac { get; set; }
        public string device_name { get; set; }
        public string recv_date { get; set; }
        public byte code { get; set; }
        public byte status { get; set; }
        public byte bat { get; set; }
        public byte rssi { get; set; }
        public byte ver { get; set; }
        public byte mode { get; set; }
        public uint gwmac { get; set; }
        public long seq_current { get; set; }
        public int temper_threshold { get; set; }
        public int temper_set { get; set; }
        public int temper_value { get; set; }
        public byte tic_alarm { get; set; }
        public double tic_temper_value { get; set; }
        public double tic_target_temper { get; set; }
        public int tic_heating { get; set; }
        public byte pm_status { get; set; }
        public double pm_value { get; set; }

        public AdditionDeviceLogDataObject(int log_id) {
            id = log_id;
        }
    }
}
