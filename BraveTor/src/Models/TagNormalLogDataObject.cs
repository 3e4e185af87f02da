using System;

namespace BraveTor.Models {
    /// <summary>
    /// One tag report, or one enter record with the zone it entered (location_*) and the worker
    /// the tag is mapped to. Values missing in a row are -99.
    /// </summary>
    public class TagNormalLogDataObject {
        public int no { get; set; }
        public int id { get; set; }
        public int mac { get; set; }
        public DateTime insert_date { get; set; }
        public int gwmac { get; set; }
        public int code { get; set; }
        public int status { get; set; }
        public int lf_id { get; set; }
        public int lf_rssi { get; set; }
        public int temper { get; set; }
        public int seq { get; set; }
        public int channel { get; set; }
        public int group { get; set; }
        public int rssi { get; set; }
        public int tag_type { get; set; }
        public int bat { get; set; }
        public int accel { get; set; }
        public string mapping_user_name { get; set; }
        public string mapping_user_dept { get; set; }
        public string location_mac { get; set; }
        public string location_area_name { get; set; }
    }
}
