namespace BraveTor.Models {
    /// <summary>
    /// Account in a login reply, with the server's JSON keys: no is the user_id row key and id the
    /// login id.
    /// </summary>
    public class LoginUserDataObject {
        public int no { get; set; }
        public string id { get; set; }
        public int site { get; set; }
        public string? name { get; set; }
        public string? phone { get; set; }
        public int level { get; set; }
        public bool sms { get; set; }
        public string? company { get; set; }
        public string? site_name { get; set; }
        public int building { get; set; }
        public string? building_name { get; set; }
    }
}
