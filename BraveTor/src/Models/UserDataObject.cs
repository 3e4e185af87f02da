using System;

namespace BraveTor.Models {
    /// <summary>
    /// User account. no is the user_id row key and id the login id. level is 1 for all sites, 2
    /// for one site and 3 for one building (site, building). url, or str_url plus file_name, point
    /// to the user's start map image.
    /// </summary>
    public class UserDataObject {
        public int no { get; }
        public string id { get; }
        public int site { get; }
        public int SequenceNum { get; set; }
        public string login_pw { get; set; }
        public string name { get; set; }
        public string phone { get; set; }
        public string company { get; set; }
        public int level { get; set; }
        public string user_level_name { get; set; }
        public bool sms { get; set; }
        public bool account_approval { get; set; }
        public string site_name { get; set; }
        public int building { get; set; }
        public string building_name { get; set; }
        public string jwt_token { get; set; }
        public Uri? url { get; set; }
        public string? str_url { get; set; }
        public string? file_name { get; set; }

        public UserDataObject(int user_id, string login_id, int site_id) {
            no = user_id;
            id = login_id;
            site = site_id;
        }
    }
}
