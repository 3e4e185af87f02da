namespace BraveTor.Models {
    /// <summary>
    /// Body of the register call, with the server's JSON keys.
    /// </summary>
    public class UserRegisterDataObject {
        public string login_id { get; set; }
        public string login_pw { get; set; }
        public string name { get; set; }
        public string phone { get; set; }
        public int user_level { get; set; }
        public bool sms_yn { get; set; }
        public int site_id { get; set; }
        public string company { get; set; }
    }
}
