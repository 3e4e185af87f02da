using BraveTor.Commons;

namespace BraveTor.Models {
    /// <summary>
    /// Gateway with its last report, its place on the floor map and where it is installed. mac,
    /// type and create_date are fixed when it is created. The values a new report brings raise a
    /// change, so a node already shown follows them. total, normal and drop carry gateway counts
    /// when the object holds a summary row.
    /// </summary>
    public class SOLDERAGatewayDataObject : NotifyPropertyChanged {
        public uint mac { get; }
        public string type { get; }
        public string create_date { get; }
        public int SequenceNum { get; set; }
        public string name {
            get { return _name; }
            set { _name = value; OnPropertyChanged(); }
        } private string _name;
        public string recv_date {
            get { return _recv_date; }
            set { _recv_date = value; OnPropertyChanged(); }
        } private string _recv_date;
        public string update_date { get; set; }
        public byte status {
            get { return _status; }
            set { _status = value; OnPropertyChanged(); }
        } private byte _status;
        public byte ver {
            get { return _ver; }
            set { _ver = value; OnPropertyChanged(); }
        } private byte _ver;
        public byte id {
            get { return _id; }
            set { _id = value; OnPropertyChanged(); }
        } private byte _id;
        public byte plug {
            get { return _plug; }
            set { _plug = value; OnPropertyChanged(); }
        } private byte _plug;
        public byte gid {
            get { return _gid; }
            set { _gid = value; OnPropertyChanged(); }
        } private byte _gid;
        public byte ch {
            get { return _ch; }
            set { _ch = value; OnPropertyChanged(); }
        } private byte _ch;
        public string ip_addr { get; set; }
        public double x_pos { get; set; }
        public double y_pos { get; set; }
        public int site_id { get; set; }
        public string site_name { get; set; }
        public int building_id { get; set; }
        public string building_name { get; set; }
        public int floor_id { get; set; }
        public int floor_no { get; set; }
        public string floor_name { get; set; }

        public int total { get; set; }
        public int normal { get; set; }
        public int drop { get; set; }

        public SOLDERAGatewayDataObject(uint _mac, string _type, string _create_date) {
            mac = _mac;
            type = _type;
            create_date = _create_date;
        }
    }
}
