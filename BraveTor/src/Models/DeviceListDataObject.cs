namespace BraveTor.Models {
    /// <summary>
    /// One device in a device list or search box. Location joins the site, building and floor
    /// names, and SuggestionDevice is the "name(mac)" text offered while searching.
    /// </summary>
    public class DeviceListDataObject {
        public int SequenceNum { get; set; }
        public int DeviceMac { get; set; }
        public string DeviceName { get; set; }
        public string DeviceType { get; set; }
        public string Recv_date { get; set; }
        public int Battery { get; set; }
        public int Status { get; set; }
        public string Location { get; set; }
        public double GatewayMac { get; set; }
        public string SuggestionDevice { get; set; }
        public string tag_mapping_user { get; set; }
        public string tag_mapping_user_type { get; set; }
    }
}
