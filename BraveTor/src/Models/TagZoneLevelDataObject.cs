/*
 * Holds one zone access grade row: its id, its name, and who created and last updated it, with
 * both dates kept as text.
 */
namespace BraveTor.Models {
    /// <summary>
    /// Zone access grade.
    /// </summary>
    public class TagZoneLevelDataObject {
        public int id { get; set; }
        public string zone_level_name { get; set; }
        public string create_date { get; set; }
        public string create_user { get; set; }
        public string update_date { get; set; }
        public string update_user { get; set; }
    }
}
