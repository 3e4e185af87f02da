using System;

namespace BraveTor.Models {
    /// <summary>
    /// Site with its map image (uri, or str_uri plus file_name), its alarm and drop settings, and
    /// the device counts by kind that the overview shows.
    /// </summary>
    public class SiteDataObject {
        public int id { get; }
        public string? name { get; set; }
        public Uri? uri { get; set; }
        public string? str_uri { get; set; }
        public string? file_name { get; set; }
        public bool single_alarm_filter { get; set; }
        public int asn_drop_time { get; set; }
        public int lsn_drop_time { get; set; }
        public int gw_drop_time { get; set; }
        public bool low_battery_filter { get; set; }
        public int low_battery_range { get; set; }

        public int oblalix_4in1_total { get; set; }
        public int oblalix_4in1_normal { get; set; }
        public int oblalix_4in1_alarm { get; set; }
        public int oblalix_4in1_drop { get; set; }
        public int oblalix_hybrid_total { get; set; }
        public int oblalix_hybrid_normal { get; set; }
        public int oblalix_hybrid_alarm { get; set; }
        public int oblalix_hybrid_drop { get; set; }
        public int asn403_total { get; set; }
        public int asn403_normal { get; set; }
        public int asn403_alarm { get; set; }
        public int asn403_drop { get; set; }

        public SiteDataObject(int site_id) {
            id = site_id;
        }
    }
}
