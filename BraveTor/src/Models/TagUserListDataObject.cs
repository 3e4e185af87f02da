using System.Windows.Input;

namespace BraveTor.Models {
    /// <summary>
    /// Tag with the worker it is mapped to and where it was last seen. DropYN is true when it sent
    /// nothing for ten minutes. MessageSendCommand is the row's send button.
    /// </summary>
    public class TagUserListDataObject {
        public int SequenceNum { get; set; }
        public int TagMac { get; set; }
        public string TagName { get; set; }
        public string Type { get; set; }
        public string Recv_date { get; set; }
        public int Battery { get; set; }
        public int Accel { get; set; }
        public string Alarm { get; set; }
        public string InOut { get; set; }
        public bool DropYN { get; set; }
        public bool MappingYN { get; set; }
        public string MappingWorker { get; set; }
        public string MappingWorkerPhone { get; set; }
        public string MappingWorkerType { get; set; }
        public int site_id { get; set; }
        public string site_name { get; set; }
        public int building_id { get; set; }
        public string building_name { get; set; }
        public int floor_id { get; set; }
        public string floor_name { get; set; }
        public string floor_url { get; set; }
        public int area_id { get; set; }
        public string area_name { get; set; }
        public bool area_safe_zone { get; set; }
        public ICommand MessageSendCommand { get; set; }
    }
}
