/*
 * Holds one received sensor log row and turns its raw bytes into display labels. The id, mac,
 * gwmac and recv_date values are set once by the constructor. The readings, thresholds, count and
 * device name are assigned afterwards through setters. str_code and str_status are worked out
 * again on every read from code and status, so they always match the current bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BraveTor.Models {
    public class ASNLogDataObject {
        public int id { get; }
        public uint mac { get; }
        public uint gwmac { get; }
        public string recv_date { get; }
        public byte flame { get; set; }
        public byte smoke { get; set; }
        public int temper { get; set; }
        public byte bat { get; set; }
        public byte rssi { get; set; }
        public Int64 seq_current { get; set; }
        public byte code { get; set; }
        /// <summary>
        /// Reads of this property decode the current code byte each time; nothing is cached, so
        /// changing code changes the label at once.
        /// </summary>
        public string? str_code {
            get { return ConvertCodeBitToString(code); }
        }
        public byte status { get; set; }
        public string str_status {
            get { return ConvertStatusBitToString(status); }
        }
        public byte sensor_use { get; set; }
        public byte flame_thresh { get; set; }
        public byte flame_keep_thresh { get; set; }
        public byte smoke_thresh { get; set; }
        public int temper_thresh { get; set; }
        public byte difftemper_thresh { get; set; }
        public ulong Count { get; set; }
        public string device_name { get; set; }


        public ASNLogDataObject(int log_id, uint _mac, uint _gwmac, string time) {
            id = log_id;
            mac = _mac;
            gwmac = _gwmac;
            recv_date = time;
        }


        /// <summary>
        /// Checks bits 0, 1, 2 and 4 in that order and joins the matching labels with ":". A zero
        /// mask returns "정상" before any bit is checked. For example, mask 5 (binary 101) sets bits
        /// 0 and 2 and gives "연기:불꽃". Bit 3 and bits 5 to 7 have no label, so mask 8 gives an empty
        /// string rather than "정상".
        /// </summary>
        private string ConvertCodeBitToString(byte bitMask)
        {
            List<string> result = new List<string>();
            if (bitMask== 0)
            {
                return "정상";
            }
            if ((bitMask & (1 << 0)) != 0)
            {
                result.Add("연기");
            }
            if ((bitMask & (1 << 1)) != 0)
            {
                result.Add("정온");
            }
            if ((bitMask & (1 << 2)) != 0)
            {
                result.Add("불꽃");
            }
            if ((bitMask & (1 << 4)) != 0)
            {
                result.Add("차온");
            }

            return string.Join(":", result);
        }

        /// <summary>
        /// Maps 0 to "정상", 1 to "알람" and 99 to "수신불량". Every other value, such as 2 or 255, gives
        /// "Error".
        /// </summary>
        private string ConvertStatusBitToString(Byte num) {
            string result = "";
            switch (num) {
                case 0: result = "정상"; break;
                case 1: result = "알람"; break;
                case 99: result = "수신불량"; break;
                default: result = "Error"; break;
            }
            return result;
        }
    }
}
