using System;

namespace BraveTor.Models {
    /// <summary>
    /// Floor of a building. no is the floor label as stored, uri or str_uri plus file_name point
    /// to its map image, and icon_size and device_info are the floor's display settings.
    /// </summary>
    public class FloorDataObject {
        public int id { get; }
        public int site_id { get; }
        public int building_id { get; }
        public string no { get; set; }
        public string? name { get; set; }
        public Uri? uri { get; set; }
        public string? str_uri { get; set; }
        public string? file_name { get; set; }
        public int icon_size { get; set; }
        public int device_info { get; set; }

        public FloorDataObject(int _site_id, int _building_id, int floor_id) {
            site_id = _site_id;
            building_id = _building_id;
            id = floor_id;
        }
    }
}
