using System;

namespace BraveTor.Models {
    /// <summary>
    /// One period in which a device sent no data, from s_time to e_time. r_time is its length as
    /// hh:mm:ss, empty while the period has not ended.
    /// </summary>
    public class PendingLogDataObject {
        public int id { get; }
        public uint mac { get; }
        public string s_time { get; }
        public string e_time { get; set; }
        public string r_time {
            get {
                if (string.IsNullOrWhiteSpace(e_time)) {
                    return "";
                }
                TimeSpan timeSpan = Convert.ToDateTime(e_time) - Convert.ToDateTime(s_time);
                int totalHours = (int)timeSpan.TotalHours;
                return $"{totalHours:D2}:{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}";
            }
        }
        public uint Count { get; set; }
        public string device_name { get; set; }

        public PendingLogDataObject(int log_id, uint _mac, string start_time) {
            id = log_id;
            mac = _mac;
            s_time = start_time;
        }
    }
}
