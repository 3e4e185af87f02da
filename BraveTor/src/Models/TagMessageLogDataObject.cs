using System;

namespace BraveTor.Models {
    /// <summary>
    /// One message sent to a tag through a gateway (gwmac); time is how long it is shown.
    /// </summary>
    public class TagMessageLogDataObject {
        public int no { get; set; }
        public int msg_id { get; set; }
        public int mac { get; set; }
        public int gwmac { get; set; }
        public DateTime insert_date { get; set; }
        public int time { get; set; }
        public string message { get; set; }
        public string msg_type { get; set; }
    }
}
