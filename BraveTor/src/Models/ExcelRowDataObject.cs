namespace BraveTor.Models {
    /// <summary>
    /// One device row read from an upload sheet. The site, building and floor ids are filled in
    /// once the names are found in the database.
    /// </summary>
    public class ExcelRowDataObject {
        public string device_mac { get; set; }
        public string device_name { get; set; }
        public string device_type { get; set; }
        public string site_name { get; set; }
        public string building_name { get; set; }
        public string floor_name { get; set; }
        public int site_id { get; set; }
        public int building_id { get; set; }
        public int floor_id { get; set; }
    }
}
