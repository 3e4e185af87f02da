/*
 * Holds one fire sensor's state for binding. Most report, setting and LSN-L values keep a backing
 * field, and their setters call the inherited OnPropertyChanged. Identity, sequence, position,
 * location and count properties are plain, so changing them raises nothing. The alarm code byte is
 * also exposed as four bool flags: each flag reads its bit through GetBit and writes it through
 * SetCodeBit, which edits the backing byte and raises a change for both the flag and code.
 */
using BraveTor.Commons;

namespace BraveTor.Models {
    /// <summary>
    /// Fire sensor with its last report, its settings, its place on the floor map and where it is
    /// installed. type and create_date are fixed when it is created. The values a new report
    /// brings raise a change, so a node already shown follows them. total, normal, alarm, drop
    /// and lowbat carry sensor counts when the object holds a summary row.
    /// </summary>
    public class SOLDERASensorDataObject : NotifyPropertyChanged {
        /// <summary>
        /// Unlike type and create_date, mac has a setter, so it can be filled in after the
        /// parameterless constructor.
        /// </summary>
        public uint mac { get; set; }
        /// <summary>
        /// type and create_date are get-only, so only the three-argument constructor can set them.
        /// </summary>
        public string? type { get; }
        public string create_date { get; }
        public int SequenceNum { get; set; }
        /// <summary>
        /// name raises no change, so a renamed sensor already on screen keeps its old label until
        /// it is bound again.
        /// </summary>
        public string name { get; set; }
        public string recv_date { get => _recv_date; set { _recv_date = value; OnPropertyChanged(); } } private string _recv_date;
        public string update_date { get; set; }
        public string ver { get => _ver; set { _ver = value; OnPropertyChanged(); } } private string _ver;
        public byte mode { get => _mode; set { _mode = value; OnPropertyChanged(); } } private byte _mode;
        public uint gwmac { get => _gwmac; set { _gwmac = value; OnPropertyChanged(); } } private uint _gwmac;
        public int status { get => _status; set { _status = value; OnPropertyChanged(); } } private int _status;
        public byte bat { get => _bat; set { _bat = value; OnPropertyChanged(); } } private byte _bat;
        public byte rssi { get => _rssi; set { _rssi = value; OnPropertyChanged(); } } private byte _rssi;
        public byte flame { get => _flame; set { _flame = value; OnPropertyChanged(); } } private byte _flame;
        public byte smoke { get => _smoke; set { _smoke = value; OnPropertyChanged(); } } private byte _smoke;
        public int temper { get => _temper; set { _temper = value; OnPropertyChanged(); } } private int _temper;
        /// <summary>
        /// The seq_ counters are plain properties and raise no change when a new report updates
        /// them.
        /// </summary>
        public long seq_start { get; set; }
        public long seq_current { get; set; }
        public long seq_recv_num { get; set; }

        /// <summary>
        /// Alarm code bits: 0 smoke, 1 fixed temperature, 2 flame, 4 temperature rise. Setting a
        /// flag changes only its bit and raises the change for the flag and for code.
        /// </summary>
        public byte code { get => _code; set { _code = value; OnPropertyChanged(); } } private byte _code;
        /// <summary>
        /// Each flag setter passes no third argument, so CallerMemberName gives SetCodeBit the
        /// flag's own name. Starting from code 0, setting CodeFlameBitFlag to true gives 4, then
        /// CodeSmokeBitFlag to true gives 5, then CodeFlameBitFlag to false gives 1.
        /// </summary>
        public bool CodeSmokeBitFlag { get => GetBit(_code, 0); set { SetCodeBit(0, value); } }
        public bool CodeTemperBitFlag { get => GetBit(_code, 1); set { SetCodeBit(1, value); } }
        public bool CodeFlameBitFlag { get => GetBit(_code, 2); set { SetCodeBit(2, value); } }
        /// <summary>
        /// Bit 3 and bits 5 to 7 have no flag, and the flag setters leave them as they are.
        /// Assigning code as a whole raises only its own change, not a change for the four flags.
        /// </summary>
        public bool CodeDiffTemperBitFlag { get => GetBit(_code, 4); set { SetCodeBit(4, value); } }

        /// <summary>
        /// Bits of the detections in use: 0 smoke, 1 temperature, 2 flame, 3 temperature rise,
        /// 4 buzzer.
        /// </summary>
        public byte sensor_use { get => _sensor_use; set { _sensor_use = value; OnPropertyChanged(); } } private byte _sensor_use;
        /// <summary>
        /// The SenUse flags are read-only and raise no change of their own; a view bound to them
        /// only sees a new value once it reads them again.
        /// </summary>
        public bool SenUseSmokeBitFlag { get => GetBit(_sensor_use, 0); }
        public bool SenUseTemperatureBitFlag { get => GetBit(_sensor_use, 1); }
        public bool SenUseFlameBitFlag { get => GetBit(_sensor_use, 2); }
        public bool SenUseTemperatureOutOfRangeBitFlag { get => GetBit(_sensor_use, 3); }
        public bool SenUseBuzzerBitFlag { get => GetBit(_sensor_use, 4); }
        /// <summary>
        /// The thresholds are single bytes, so each holds 0 to 255.
        /// </summary>
        public byte flame_thresh { get => _flame_thresh; set { _flame_thresh = value; OnPropertyChanged(); } } private byte _flame_thresh;
        public byte flame_keep_thresh { get => _flame_keep_thresh; set { _flame_keep_thresh = value; OnPropertyChanged(); } } private byte _flame_keep_thresh;
        public byte smoke_thresh { get => _smoke_thresh; set { _smoke_thresh = value; OnPropertyChanged(); } } private byte _smoke_thresh;
        public byte temper_thresh { get => _temper_thresh; set { _temper_thresh = value; OnPropertyChanged(); } } private byte _temper_thresh;
        public byte difftemper_thresh { get => _difftemper_thresh; set { _difftemper_thresh = value; OnPropertyChanged(); } } private byte _difftemper_thresh;
        /// <summary>
        /// control_status and control_request_date do not notify, unlike the threshold values.
        /// </summary>
        public int control_status { get; set; }
        public string control_request_date { get; set; }

        public byte lsnl_model { get => _lsnl_model; set { _lsnl_model = value; OnPropertyChanged(); } } private byte _lsnl_model;
        public byte lsnl_24v_status { get => _lsnl_24v_status; set { _lsnl_24v_status = value; OnPropertyChanged(); } } private byte _lsnl_24v_status;
        public double lsnl_24v_value { get => _lsnl_24v_value; set { _lsnl_24v_value = value; OnPropertyChanged(); } } private double _lsnl_24v_value;
        public ushort lsnl_sen_adc { get => _lsnl_sen_adc; set { _lsnl_sen_adc = value; OnPropertyChanged(); } } private ushort _lsnl_sen_adc;
        public ushort lsnl_24v_adc { get => _lsnl_24v_adc; set { _lsnl_24v_adc = value; OnPropertyChanged(); } } private ushort _lsnl_24v_adc;
        public ushort lsnl_sen_ran_h { get => _lsnl_sen_ran_h; set { _lsnl_sen_ran_h = value; OnPropertyChanged(); } } private ushort _lsnl_sen_ran_h;
        public ushort lsnl_sen_ran_l { get => _lsnl_sen_ran_l; set { _lsnl_sen_ran_l = value; OnPropertyChanged(); } } private ushort _lsnl_sen_ran_l;
        public ushort lsnl_24v_ran_h { get => _lsnl_24v_ran_h; set { _lsnl_24v_ran_h = value; OnPropertyChanged(); } } private ushort _lsnl_24v_ran_h;
        public ushort lsnl_24v_ran_l { get => _lsnl_24v_ran_l; set { _lsnl_24v_ran_l = value; OnPropertyChanged(); } } private ushort _lsnl_24v_ran_l;
        public byte lsnl_range_over { get => _lsnl_range_over; set { _lsnl_range_over = value; OnPropertyChanged(); } } private byte _lsnl_range_over;

        /// <summary>
        /// The low-battery values do not notify.
        /// </summary>
        public int low_battery_filter { get; set; }
        public int low_battery_range { get; set; }
        public int low_battery_alarm { get; set; }

        // Notifying: CCTVMappingWindowViewModel links or unlinks a camera on the mapping page's own row object.
        public uint mapping_cctv_id { get => _mapping_cctv_id; set { _mapping_cctv_id = value; OnPropertyChanged(); } } private uint _mapping_cctv_id;
        public string mapping_cctv_name { get => _mapping_cctv_name; set { _mapping_cctv_name = value; OnPropertyChanged(); } } private string _mapping_cctv_name;
        public string mapping_cctv_ip { get => _mapping_cctv_ip; set { _mapping_cctv_ip = value; OnPropertyChanged(); } } private string _mapping_cctv_ip;

        /// <summary>
        /// Map position and location are plain, so moving a node or changing its place raises no
        /// change through this object.
        /// </summary>
        public double x_pos { get; set; }
        public double y_pos { get; set; }
        public int site_id { get; set; }
        public string site_name { get; set; }
        public int building_id { get; set; }
        public string building_name { get; set; }
        public int floor_id { get; set; }
        public int floor_no { get; set; }
        public string floor_name { get; set; }

        /// <summary>
        /// The counts are set only when the object holds a summary row, and they do not notify.
        /// </summary>
        public int total { get; set; }
        public int normal { get; set; }
        public int alarm { get; set; }
        public int drop { get; set; }
        public int lowbat { get; set; }

        /// <summary>
        /// Leaves type and create_date null and mac at 0 until mac is assigned.
        /// </summary>
        public SOLDERASensorDataObject() {
        }

        public SOLDERASensorDataObject(uint _mac, string? _type, string _create_date) {
            mac = _mac;
            type = _type;
            create_date = _create_date;
        }

        /// <summary>
        /// Masks the byte with 1 shifted left by index. For code 22 (binary 10110), bits 1, 2 and 4
        /// are set, so the temperature, flame and temperature-rise flags read true and the smoke
        /// flag reads false.
        /// </summary>
        private static bool GetBit(byte bits, int index) {
            return (bits & (1 << index)) != 0;
        }

        /// <summary>
        /// To set a bit it ORs in the bit. To clear it, it ANDs with the complement, cast back to a
        /// byte; for index 2 that mask is 251 (11111011). It writes _code directly, not through the
        /// code setter, so the change for code has to be raised here.
        /// </summary>
        private void SetCodeBit(int index, bool on, [System.Runtime.CompilerServices.CallerMemberName] string flag = null) {
            if (on) {
                _code |= (byte)(1 << index);
            }
            else {
                _code &= (byte)~(1 << index);
            }
            // The flag's change is raised first, then code's, so both the flag and the raw byte
            // update in a bound view.
            OnPropertyChanged(flag);
            OnPropertyChanged(nameof(code));
        }
    }
}
