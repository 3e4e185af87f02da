/*
 * Describes one area of a floor. Its site, building, floor and area ids are fixed at construction.
 * The name, tag layout, tag bubble position and safe_zone flag can be set later.
 */
using BraveTor.Commons;

namespace BraveTor.Models {
    public class AreaDataObject {
        public int id { get; }
        public string? name { get; set; }
        public int site_id { get; }
        public int building_id { get; }
        public int floor_id { get; }
        public string? tag_strct_layout { get; set; }
        public double tag_bubble_xpos { get; set; }
        public double tag_bubble_ypos { get; set; }
        public bool safe_zone { get; set; }
        /// <summary>
        /// Arguments come in the order site, building, floor, then area, and the area id is stored
        /// as id.
        /// </summary>
        public AreaDataObject(int _site_id, int _building_id, int _floor_id, int _area_id) {
            site_id = _site_id;
            building_id = _building_id;
            floor_id = _floor_id;
            id = _area_id;
        }
    }
}
