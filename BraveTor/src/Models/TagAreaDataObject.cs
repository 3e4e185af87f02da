using System;

namespace BraveTor.Models {
    /// <summary>
    /// Zone shown on the tag monitoring map, at the AreaLevel given by level: a site, building,
    /// floor or area. Its ids, name and level are fixed when it is created. The *_num fields are
    /// the tag and alarm counts inside it, and the uris point to the map images of the levels
    /// above it.
    /// </summary>
    public class TagAreaDataObject {
        public int id { get; }
        public int building_id { get; }
        public int floor_id { get; }
        public int site_id { get; }
        public string name { get; }
        public int level { get; }
        public int floor_icon_size { get; set; }
        public int floor_device_info { get; set; }
        public int total_num { get; set; }
        public int in_num { get; set; }
        public int out_num { get; set; }
        public int drop_num { get; set; }
        public int alarm_num { get; set; }
        public int fire_alarm_num { get; set; }
        public int asn403_alarm_num { get; set; }
        public string? tag_strct_layout { get; set; }
        public double tag_bubble_xpos { get; set; }
        public double tag_bubble_ypos { get; set; }
        public string? root_str_uri { get; set; }
        public string? root_file_name { get; set; }
        public Uri? uri { get; set; }
        public Uri? site_uri { get; set; }
        public Uri? building_uri { get; set; }
        public Uri? floor_uri { get; set; }

        public TagAreaDataObject(int area_id, int _building_id, int _floor_id, int _site_id, string _name, int _level) {
            id = area_id;
            building_id = _building_id;
            floor_id = _floor_id;
            site_id = _site_id;
            name = _name;
            level = _level;
        }
    }
}
