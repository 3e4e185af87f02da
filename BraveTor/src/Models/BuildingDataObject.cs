/*
 * Describes one building of a site. Its id and site_id are fixed at construction. The name,
 * position, tag layout, bubble position and image location (uri, str_uri, file_name) can be set
 * later.
 */
using System;
using BraveTor.Commons;

namespace BraveTor.Models {
    public class BuildingDataObject {
        public int id { get; }
        public string? name { get; set; }
        public int site_id { get; }
        public double x_pos { get; set; }
        public double y_pos { get; set; }
        public string? tag_strct_layout { get; set; }
        public double tag_bubble_xpos { get; set; }
        public double tag_bubble_ypos { get; set; }
        public Uri? uri { get; set; }
        public string? str_uri { get; set; }
        public string file_name { get; set; }

        /// <summary>
        /// The building id comes first and the site id second.
        /// </summary>
        public BuildingDataObject(int building_id, int _site_id) {
            id = building_id;
            site_id = _site_id;
        }
    }
}
