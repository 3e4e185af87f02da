namespace BraveTor.Models {
    /// <summary>
    /// One tag alarm with its confirmation and the worker the tag is mapped to.
    /// </summary>
    public class TagAlarmLogDataObject {
        public int no { get; set; }
        public int id { get; set; }
        public int mac { get; set; }
        public int code { get; set; }
        public string start_date { get; set; }
        public string confirm_date { get; set; }
        public string confirm_cause { get; set; }
        public string confirm_user { get; set; }
        public string worker_name { get; set; }
        public string worker_type { get; set; }
    }
}
