namespace BraveTor.Models {
    /// <summary>
    /// Tag or tag gateway row of the device settings lists. Gate_yn marks a gateway at an
    /// entrance, and MappingYN a tag handed to a worker.
    /// </summary>
    public class TagSettingDeviceDataObject {
        public int SequenceNum { get; set; }
        public string DeviceMac { get; set; }
        public string DeviceName { get; set; }
        public string DeviceType { get; set; }
        public bool Gate_yn { get; set; }
        public bool MappingYN { get; set; }
        public string Site { get; set; }
        public string Building { get; set; }
        public string Floor { get; set; }
        public string Area { get; set; }
        public string CreateDate { get; set; }
        public string UpdateDate { get; set; }
    }
}
