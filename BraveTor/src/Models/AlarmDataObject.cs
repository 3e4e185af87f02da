namespace BraveTor.Models {
    /// <summary>
    /// One alarm of a device. Its id and mac are fixed when it is created; confirm_id is the
    /// confirm reason, 99 while the alarm is unconfirmed.
    /// </summary>
    public class AlarmDataObject {
        public uint id { get; }
        public uint mac { get; }
        public string start_date { get; set; }
        public string confirm_date { get; set; }
        public string message { get; set; }
        public byte code { get; set; }
        public int user_id { get; set; }
        public int confirm_id { get; set; }

        public AlarmDataObject(uint alarm_id, uint _mac) {
            id = alarm_id;
            mac = _mac;
        }
    }
}
