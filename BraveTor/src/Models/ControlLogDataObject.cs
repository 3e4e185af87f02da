/*
 * Carries a sensor setting request next to the sensor's response, so the two can be shown side by
 * side. Every SenUse flag is worked out from its byte on each read through GetBit: none is stored
 * and none can be set. Assigning req_sensor_use or res_sensor_use changes the matching flags at
 * once. No property here raises change notifications.
 */
namespace BraveTor.Models {
    /// <summary>
    /// One sensor setting request and its response. The req_/res_ SenUse flags read the bits of
    /// req_sensor_use and res_sensor_use: bit 0 smoke, 1 temperature, 2 flame, 3 temperature
    /// rise, 4 buzzer.
    /// </summary>
    public class ControlLogDataObject {
        public uint no { get; set; }
        public int log_id { get; set; }
        public uint mac { get; set; }
        public string device_name { get; set; }
        public int control_status { get; set; }

        public string request_date { get; set; }
        public byte req_sensor_use { get; set; }
        public bool req_SenUseSmokeBitFlag {
            get { return GetBit(req_sensor_use, 0); }
        }
        public bool req_SenUseTemperatureBitFlag {
            get { return GetBit(req_sensor_use, 1); }
        }
        public bool req_SenUseFlameBitFlag {
            get { return GetBit(req_sensor_use, 2); }
        }
        public bool req_SenUseTemperatureOutOfRangeBitFlag {
            get { return GetBit(req_sensor_use, 3); }
        }
        public bool req_SenUseBuzzerBitFlag {
            get { return GetBit(req_sensor_use, 4); }
        }
        /// <summary>
        /// The request values are raw bytes from 0 to 255. They sit apart from the res_ values so
        /// that what was asked for and what the sensor reported back can be compared field by
        /// field.
        /// </summary>
        public byte req_flame_value { get; set; }
        public byte req_flame_keep_time_value { get; set; }
        public byte req_smoke_value { get; set; }
        public byte req_temper_value { get; set; }
        public byte req_diff_temper_value { get; set; }

        public string response_date { get; set; }
        public byte res_sensor_use { get; set; }
        public bool res_SenUseSmokeBitFlag {
            get { return GetBit(res_sensor_use, 0); }
        }
        public bool res_SenUseTemperatureBitFlag {
            get { return GetBit(res_sensor_use, 1); }
        }
        public bool res_SenUseFlameBitFlag {
            get { return GetBit(res_sensor_use, 2); }
        }
        public bool res_SenUseTemperatureOutOfRangeBitFlag {
            get { return GetBit(res_sensor_use, 3); }
        }
        public bool res_SenUseBuzzerBitFlag {
            get { return GetBit(res_sensor_use, 4); }
        }
        public byte res_flame_value { get; set; }
        public byte res_flame_keep_time_value { get; set; }
        public byte res_smoke_value { get; set; }
        public byte res_temper_value { get; set; }
        public byte res_diff_temper_value { get; set; }

        public string login_id { get; set; }
        public string cause { get; set; }

        /// <summary>
        /// Shifts 1 left by index and masks the byte with it. For 19 (binary 10011), indexes 0, 1
        /// and 4 give true and indexes 2 and 3 give false, so smoke, temperature and buzzer read
        /// on. No flag ever reads bits 5 to 7.
        /// </summary>
        private static bool GetBit(byte bits, int index) {
            return (bits & (1 << index)) != 0;
        }
    }
}
