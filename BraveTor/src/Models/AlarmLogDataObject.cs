/*
 * Gives a read-only view of one alarm log entry. The id, alarm id, mac, type and insert date are
 * fixed by the constructor. The code byte is shown both as labels joined with ":" through str_code
 * and as four flags, each reading one bit. The readings, count and device name are set afterwards.
 */
using BraveTor.Commons;
using System.Collections.Generic;
using System.Linq;

namespace BraveTor.Models
{
    public class AlarmLogDataObject
    {
        public int id { get; }
        public int alarm_id { get; }
        public uint mac { get; }
        public byte type { get; }
        public string insert_date { get; }
        public byte flame { get; set; }
        public byte smoke { get; set; }
        public int temper { get; set; }
        public byte bat { get; set; }
        public byte rssi { get; set; }
        /// <summary>
        /// Plain storage for the bit mask. This class raises no change notifications, so a binding
        /// does not see later changes to code or to its derived properties.
        /// </summary>
        private byte _code;
        public byte code
        {
            get { return _code; }
            set { _code = value; }
        }
        public string str_code
        {
            get { return ConvertCodeBitToString(code); }
        }

        public bool CodeDiffTemperBitFlag
        {
            get { return GetCodeBit(4); }
        }
        public bool CodeFlameBitFlag
        {
            get { return GetCodeBit(2); }
        }
        public bool CodeTemperBitFlag
        {
            get { return GetCodeBit(1); }
        }
        public bool CodeSmokeBitFlag
        {
            get { return GetCodeBit(0); }
        }
        public ulong Count { get; set; }
        public string device_name { get; set; }


        public AlarmLogDataObject(int _id, int _alarm_id, uint _mac, byte _type, string _insert_date)
        {
            id = _id;
            alarm_id = _alarm_id;
            mac = _mac;
            type = _type;
            insert_date = _insert_date;
        }

        /// <summary>
        /// Checks bits 0, 1, 2 and 4 in order and joins the matching labels with ":". Unlike the
        /// ASN log version, a zero mask gives an empty string. For example, mask 19 (binary 10011)
        /// gives "연기:정온:차온".
        /// </summary>
        private string ConvertCodeBitToString(byte bitMask)
        {
            List<string> result = new List<string>();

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
        /// Masks one bit of _code. With code 16, index 4 gives true and every other index gives
        /// false.
        /// </summary>
        private bool GetCodeBit(int index)
        {
            return (_code & (1 << index)) != 0;
        }

    }
}
