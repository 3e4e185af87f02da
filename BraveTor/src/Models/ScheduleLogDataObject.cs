using System.Collections.Generic;

namespace BraveTor.Models {
    /// <summary>
    /// One change of a sensor's alarm schedule. The *_time texts are "hh:mm-hh:mm" and the
    /// *_day_of_week bytes hold Monday in bit 0 through Sunday in bit 6. code is 1 for a new
    /// schedule, 2 for an edit and 3 for a removal.
    /// </summary>
    public class ScheduleLogDataObject {
        public int id { get; }
        public uint mac { get; }
        public byte type { get; }
        public string insert_date { get; }
        public uint Count { get; set; }
        public string device_name { get; set; }
        public string flame_time { get; set; }
        public byte flame_day_of_week { get; set; }
        public string str_flame_week {
            get { return ConvertWeekBitToString(flame_day_of_week); }
        }
        public string smoke_time { get; set; }
        public byte smoke_day_of_week { get; set; }
        public string str_smoke_week {
            get { return ConvertWeekBitToString(smoke_day_of_week); }
        }
        public string temper_time { get; set; }
        public byte temper_day_of_week { get; set; }
        public string str_temper_week {
            get { return ConvertWeekBitToString(temper_day_of_week); }
        }
        public byte code { get; set; }
        public string str_code {
            get { return ConvertCodeToString(code); }
        }
        public string login_id { get; set; }
        public string note { get; set; }

        public ScheduleLogDataObject(int sch_id, uint _mac, byte _type, string _insert_date) {
            id = sch_id;
            mac = _mac;
            type = _type;
            insert_date = _insert_date;
        }

        /// <summary>
        /// Day labels joined by ':' from Monday to Sunday, e.g. 65 gives "월:일". Bit 7 is
        /// ignored and 0 gives an empty string.
        /// </summary>
        private string ConvertWeekBitToString(byte bitMask) {
            string[] days = { "월", "화", "수", "목", "금", "토", "일" };
            List<string> result = new List<string>();
            for (int i = 0; i < days.Length; i++) {
                if ((bitMask & (1 << i)) != 0) {
                    result.Add(days[i]);
                }
            }
            return string.Join(":", result);
        }

        private string ConvertCodeToString(byte num) {
            string result = "";
            switch (num) {
                case 1: result = "생성"; break;
                case 2: result = "편집"; break;
                case 3: result = "제거"; break;
            }
            return result;
        }
    }
}
