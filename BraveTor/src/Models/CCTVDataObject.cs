/*
 * Holds one camera row: the list sequence number, id, name, floor, position, network address,
 * port, channel, login account, company and create or update stamps. It also keeps flat copies of
 * the site, building and floor ids and names for display.
 */
namespace BraveTor.Models
{
    class CCTVDataObject
    {
        public int SequenceNum { get; set; }
        public uint id { get; set; }
        public string? name { get; set; }
        public int floor_id { get; set; }
        public double xpos { get; set; }
        public double ypos { get; set; }
        public string ip { get; set; }
        public int port { get; set; }
        public int channel { get; set; }
        public string? account { get; set; }
        public string? password { get; set; }
        public string? company { get; set; }
        public int position { get; set; }
        public string? create_date { get; set; }
        public string? create_id { get; set; }
        public string? update_date { get; set; }
        public string? update_id { get; set; }

        /// <summary>
        /// These location fields sit beside floor_id as separate values, so each must be filled in
        /// by whoever builds the row.
        /// </summary>
        public int site_id { get; set; }
        public string site_name { get; set; }
        public int building_id { get; set; }
        public string? building_name { get; set; }
        public int floor_no { get; set; }
        public string? floor_name { get; set; }
    }
}
