namespace BraveTor.Models {
    /// <summary>
    /// One hybrid sensor log row as received through a gateway (gwmac), with the LSN-L model
    /// readings of its sensor and 24V lines.
    /// </summary>
    public class LSNLogDataObject {
        public int id { get; }
        public uint mac { get; }
        public uint gwmac { get; }
        public string recv_date { get; }
        public uint Count { get; set; }
        public string type { get; set; }
        public string device_name { get; set; }
        public byte flame { get; set; }
        public byte smoke { get; set; }
        public int temper { get; set; }
        public byte bat { get; set; }
        public byte rssi { get; set; }
        public long seq_current { get; set; }
        public byte code { get; set; }
        public long status { get; set; }
        public string str_status {
            get { return ConvertStatusToString(status); }
        }
        public byte lsnl_model { get; set; }
        public string lsnl_24v_status { get; set; }
        public double lsnl_24v_value { get; set; }
        public ushort lsnl_sen_adc { get; set; }
        public ushort lsnl_24v_adc { get; set; }
        public ushort lsnl_sen_ran_h { get; set; }
        public ushort lsnl_sen_ran_l { get; set; }
        public ushort lsnl_24v_ran_h { get; set; }
        public ushort lsnl_24v_ran_l { get; set; }
        public byte lsnl_range_over { get; set; }

        public LSNLogDataObject(int log_id, uint _mac, uint _gwmac, string time) {
            id = log_id;
            mac = _mac;
            gwmac = _gwmac;
            recv_date = time;
        }

        /// <summary>
        /// Same labels as the sensor log: 0 normal, 1 alarm, 99 bad reception, any other value
        /// "Error".
        /// </summary>
        private string ConvertStatusToString(long num) {
            string result = "";
            switch (num) {
                case 0: result = "정상"; break;
                case 1: result = "알람"; break;
                case 99: result = "수신불량"; break;
                default: result = "Error"; break;
            }
            return result;
        }
    }
}
