namespace BraveTor.Models {
    /// <summary>
    /// Device counts by kind (4-in-1, hybrid, ASN-403 and tag) and by state: total, normal,
    /// alarm (emer), no data (drop) and, for 4-in-1, control.
    /// </summary>
    public class DeviceStatusDataObject {
        public int total_4in1 { get; set; }
        public int normal_4in1 { get; set; }
        public int emer_4in1 { get; set; }
        public int drop_4in1 { get; set; }
        public int control_4in1 { get; set; }
        public int total_hybrid { get; set; }
        public int normal_hybrid { get; set; }
        public int emer_hybrid { get; set; }
        public int drop_hybrid { get; set; }
        public int total_asn403 { get; set; }
        public int normal_asn403 { get; set; }
        public int emer_asn403 { get; set; }
        public int drop_asn403 { get; set; }
        public int total_tag { get; set; }
        public int normal_tag { get; set; }
        public int emer_tag { get; set; }
        public int drop_tag { get; set; }
    }
}
