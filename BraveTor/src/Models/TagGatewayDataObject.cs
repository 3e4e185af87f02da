using System;

namespace BraveTor.Models {
    /// <summary>
    /// Tag gateway placed in a zone (area_id) of a floor, with the counts of tags inside it
    /// (indoor), their open alarms and the tags that went silent (drop). total and normal carry
    /// gateway counts when the object holds a summary row.
    /// </summary>
    public class TagGatewayDataObject {
        public uint mac { get; }
        public string name { get; }
        public int area_id { get; }
        public int floor_id { get; set; }
        public string type { get; set; }
        public double xpos { get; set; }
        public double ypos { get; set; }
        public int status { get; set; }
        public DateTime recv_date { get; set; }
        public DateTime updt_date { get; set; }
        public int indoor { get; set; }
        public int alarm { get; set; }
        public int drop { get; set; }
        public int total { get; set; }
        public int normal { get; set; }

        public TagGatewayDataObject(uint _mac, string _name, int mapping_area_id) {
            mac = _mac;
            name = _name;
            area_id = mapping_area_id;
        }
    }
}
