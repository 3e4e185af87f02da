namespace BraveTor.Models {
    /// <summary>
    /// One change of a user account: id is the user_id and login_id the login, site_id the site
    /// at that time. str_user_level names user_level.
    /// </summary>
    public class UserLogDataObject {
        public int id { get; }
        public string login_id { get; }
        public int site_id { get; }
        public string insert_date { get; }
        public uint Count { get; set; }
        public string name { get; set; }
        public string phone { get; set; }
        public byte user_level { get; set; }
        public string str_user_level {
            get { return ConvertUserLevelToString(user_level); }
        }
        public string ipv4 { get; set; }
        public string ipv6 { get; set; }
        public string note { get; set; }

        public UserLogDataObject(int user_id, string _login_id, int _site_id, string _insert_date) {
            id = user_id;
            login_id = _login_id;
            site_id = _site_id;
            insert_date = _insert_date;
        }

        /// <summary>
        /// Same names as the user settings list: 1, 2, 3 and 100, any other level "Error".
        /// </summary>
        private string ConvertUserLevelToString(byte level) {
            switch (level) {
                case 1: return "전체관리자";
                case 2: return "사이트관리자";
                case 3: return "시설관리자";
                case 100: return "SUPERVISOR";
                default: return "Error";
            }
        }
    }
}
