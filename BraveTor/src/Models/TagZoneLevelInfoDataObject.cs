namespace BraveTor.Models {
    /// <summary>
    /// One place a zone access grade (id) covers; the ids are kept as the text read.
    /// </summary>
    public class TagZoneLevelInfoDataObject {
        public int id { get; set; }
        public string site_id { get; set; }
        public string building_id { get; set; }
        public string floor_id { get; set; }
        public string area_id { get; set; }
    }
}
