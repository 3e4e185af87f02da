/*
 * Parses one framed sensor report, decrypts its payload into typed fields, and pushes those values
 * into the WPF monitoring views. The constructor checks a two-byte start marker and reads the type
 * and length bytes. For frames that are long enough, it AES-CBC-decrypts a 32-byte block using an
 * IV carried in the frame, then spreads the plaintext over the header, sensor-use and factor
 * fields. The flag properties read and write single bits of the shared SEN_USE and factor bytes,
 * and GetSensor turns them into a SOLDERASensorDataObject with a derived alarm status.
 * UpdateSensorUI is called on a constructed instance and queues UI-thread work that copies that
 * object into the matching node tile, sets or clears its alarm look, and refreshes the event
 * views.
 */
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using System;
using System.Text;
using System.Windows;

namespace BraveTor.Protocol
{
    /// <summary>
    /// One instance holds one frame: the constructor fills the fields, and the raw factor bytes are
    /// private, reachable outside only through their flag properties.
    /// </summary>
    internal class SOLDERAServer2ClientASN40XA
    {
        /// <summary>
        /// Start-of-frame marker, sent high byte first, so the constructor expects 0xFE at index 0
        /// and 0xCA at index 1.
        /// </summary>
        public ushort SOF { get; } = 0xfeca;

        /// <summary>
        /// TYPE and LENGTH come straight from frame bytes 2 and 3. LENGTH decides whether the
        /// constructor decrypts (0x50 or more) and which layout GetDATA builds (27 or 29).
        /// </summary>
        public byte TYPE { get; set; }
        public byte LENGTH { get; set; }
        public byte CH { get; set; }
        public byte Group { get; set; }
        public uint GMAC { get; set; }
        /// <summary>
        /// SMAC is also the sensor's displayed name and the key into the monitoring page's node
        /// dictionary and the filter-data lookup.
        /// </summary>
        public uint SMAC { get; set; }
        public ushort SEQ { get; set; }
        public byte VER { get; set; }
        public byte RSSI { get; set; }
        public byte MODE { get; set; }
        public byte BAT { get; set; }

        /// <summary>
        /// Backing byte for the sensor-use flags below; bits 0 to 6 each have a property, while bit
        /// 7 is reachable only through SEN_USE.
        /// </summary>
        private byte _senUse;
        public bool SenUseSmokeOutOfRangeBitFlag
        {
            get
            {
                return GetSenUseBit(6);
            }
            set
            {
                SetSenUseBit(6, value);
            }
        }
        /// <summary>
        /// Bit 5, separate from SenUseTemperatureOutOfRangeBitFlag, which uses bit 3.
        /// </summary>
        public bool SenUseTemperatureOutOfRangeBitFlag1
        {
            get
            {
                return GetSenUseBit(5);
            }
            set
            {
                SetSenUseBit(5, value);
            }
        }
        public bool SenUseBuzzerBitFlag
        {
            get
            {
                return GetSenUseBit(4);
            }
            set
            {
                SetSenUseBit(4, value);
            }
        }
        public bool SenUseTemperatureOutOfRangeBitFlag
        {
            get
            {
                return GetSenUseBit(3);
            }
            set
            {
                SetSenUseBit(3, value);
            }
        }
        public bool SenUseFlameBitFlag
        {
            get
            {
                return GetSenUseBit(2);
            }
            set
            {
                SetSenUseBit(2, value);
            }
        }
        public bool SenUseTemperatureBitFlag
        {
            get
            {
                return GetSenUseBit(1);
            }
            set
            {
                SetSenUseBit(1, value);
            }
        }
        public bool SenUseSmokeBitFlag
        {
            get
            {
                return GetSenUseBit(0);
            }
            set
            {
                SetSenUseBit(0, value);
            }
        }
        /// <summary>
        /// Replaces all eight bits at once, so setting it after individual flags overwrites them;
        /// the constructor sets it from decrypted byte 16.
        /// </summary>
        public byte SEN_USE
        {
            get
            {
                return _senUse;
            }
            set
            {
                _senUse = value;
            }
        }
        public byte FLAME_S { get; set; }
        public byte FLAME_T { get; set; }
        public byte SMOKE_T { get; set; }
        public byte TEMPER_T { get; set; }
        public byte TEMPER_DT { get; set; }

        /// <summary>
        /// Layout of this byte: bit 7 is read as the sign, bit 6 the difference type, bit 5 the
        /// type, and bits 0 to 4 hold a value from 0 to 31.
        /// </summary>
        private byte _temper_Factor;
        public bool TemperFactorSignBitFlag
        {
            get
            {
                return GetTemperFactorBit(7);
            }
            set
            {
                SetTemperFactorBit(7, value);
            }
        }
        public bool DiffTemperFactorTypeBitFlag
        {
            get
            {
                return GetTemperFactorBit(6);
            }
            set
            {
                SetTemperFactorBit(6, value);
            }
        }
        public bool TemperFactorTypeBitFlag
        {
            get
            {
                return GetTemperFactorBit(5);
            }
            set
            {
                SetTemperFactorBit(5, value);
            }
        }
        /// <summary>
        /// Bits 5 and 6 are returned in place, not shifted down, so both set reads as 0x60, not 3.
        /// The setter ignores values outside 0x20 to 0x7F.
        /// </summary>
        private byte temper_Factor_Type
        {
            get
            {
                return (byte)(_temper_Factor & 0x60);
            }
            set
            {
                if (value > 0x1F && value < 0x80)
                {
                    _temper_Factor = (byte)((_temper_Factor & 0x60) | value);
                }
            }
        }
        /// <summary>
        /// Values of 32 or more are ignored; otherwise the top three bits are kept. Example: a byte
        /// of 0xA3 given 5 becomes (0xA3 &amp; 0xE0) | 5 = 0xA5.
        /// </summary>
        private byte temper_Factor_Value
        {
            get
            {
                return (byte)(_temper_Factor & 0x1F);
            }
            set
            {
                if (value < 0x20)
                {
                    _temper_Factor = (byte)((_temper_Factor & 0xE0) | value);
                }
            }
        }
        /// <summary>
        /// Raw byte accessor used by the constructor and GetDATA, so the sign and type bits stay
        /// together with the value bits.
        /// </summary>
        private byte TEMPER_F
        {
            get
            {
                return _temper_Factor;
            }
            set
            {
                _temper_Factor = value;
            }
        }
        public byte TEMPER_V { get; set; }

        /// <summary>
        /// Same bit layout as the temperature factor byte: sign at bit 7, difference type at bit 6,
        /// type at bit 5, and a value in bits 0 to 4.
        /// </summary>
        private byte _smoke_Factor;
        public bool SmokeFactorSignBitFlag
        {
            get
            {
                return GetSmokeFactorBit(7);
            }
            set
            {
                SetSmokeFactorBit(7, value);
            }
        }
        public bool DiffSmokeFactorTypeBitFlag
        {
            get
            {
                return GetSmokeFactorBit(6);
            }
            set
            {
                SetSmokeFactorBit(6, value);
            }
        }
        public bool SmokeFactorTypeBitFlag
        {
            get
            {
                return GetSmokeFactorBit(5);
            }
            set
            {
                SetSmokeFactorBit(5, value);
            }
        }
        private byte smoke_Factor_Type
        {
            get
            {
                return (byte)(_smoke_Factor & 0x60);
            }
            set
            {
                if (value > 0x1F && value < 0x80)
                {
                    _smoke_Factor = (byte)((_smoke_Factor & 0x60) | value);
                }
            }
        }
        private byte smoke_Factor_Value
        {
            get
            {
                return (byte)(_smoke_Factor & 0x1F);
            }
            set
            {
                if (value < 0x20)
                {
                    _smoke_Factor = (byte)((_smoke_Factor & 0xE0) | value);
                }
            }
        }
        private byte SMOKE_F
        {
            get
            {
                return _smoke_Factor;
            }
            set
            {
                _smoke_Factor = value;
            }
        }
        public byte SMOKE_V { get; set; }

        /// <summary>
        /// Only bit 5 has a flag property here; bits 6 and 7 are reachable only through the raw
        /// FLAME_F byte.
        /// </summary>
        private byte _flame_Factor;
        public bool FlameFactorTypeBitFlag
        {
            get
            {
                return GetFlameFactorBit(5);
            }
            set
            {
                SetFlameFactorBit(5, value);
            }
        }
        private byte flame_Factor_Type
        {
            get
            {
                return (byte)(_flame_Factor & 0x60);
            }
            set
            {
                if (value > 0x1F && value < 0x80)
                {
                    _flame_Factor = (byte)((_flame_Factor & 0x60) | value);
                }
            }
        }
        private byte flame_Factor_Value
        {
            get
            {
                return (byte)(_flame_Factor & 0x1F);
            }
            set
            {
                if (value < 0x20)
                {
                    _flame_Factor = (byte)((_flame_Factor & 0xE0) | value);
                }
            }
        }
        private byte FLAME_F
        {
            get
            {
                return _flame_Factor;
            }
            set
            {
                _flame_Factor = value;
            }
        }
        public byte FLAME_V { get; set; }
        /// <summary>
        /// Rebuilt by GetDATA on every read, so it reflects the current property values, and it is
        /// null unless LENGTH is 27 or 29.
        /// </summary>
        public byte[] DATA
        {
            get
            {
                return GetDATA();
            }
        }
        /// <summary>
        /// Holds the exact array passed to the constructor, stored before any check, so it is set
        /// even for frames that fail validation.
        /// </summary>
        public byte[] ENC_DATA { get; }

        /// <summary>
        /// The index counts from the least significant bit. Because 1 &lt;&lt; index is computed as
        /// an int and then masked or cast to byte, indices 8 to 31 never read as set and leave the
        /// byte unchanged when written.
        /// </summary>
        private bool GetSenUseBit(int index)
        {
            return (_senUse & (1 << index)) != 0;
        }
        private void SetSenUseBit(int index, bool on)
        {
            if (on)
            {
                _senUse |= (byte)(1 << index);
            }
            else
            {
                _senUse &= (byte)~(1 << index);
            }
        }
        /// <summary>
        /// Same bit logic as the SEN_USE helpers, applied to the temperature factor byte.
        /// </summary>
        private bool GetTemperFactorBit(int index)
        {
            return (_temper_Factor & (1 << index)) != 0;
        }
        private void SetTemperFactorBit(int index, bool on)
        {
            if (on)
            {
                _temper_Factor |= (byte)(1 << index);
            }
            else
            {
                _temper_Factor &= (byte)~(1 << index);
            }
        }
        /// <summary>
        /// Same bit logic, applied to the smoke factor byte.
        /// </summary>
        private bool GetSmokeFactorBit(int index)
        {
            return (_smoke_Factor & (1 << index)) != 0;
        }
        private void SetSmokeFactorBit(int index, bool on)
        {
            if (on)
            {
                _smoke_Factor |= (byte)(1 << index);
            }
            else
            {
                _smoke_Factor &= (byte)~(1 << index);
            }
        }
        /// <summary>
        /// Same bit logic, applied to the flame factor byte.
        /// </summary>
        private bool GetFlameFactorBit(int index)
        {
            return (_flame_Factor & (1 << index)) != 0;
        }
        private void SetFlameFactorBit(int index, bool on)
        {
            if (on)
            {
                _flame_Factor |= (byte)(1 << index);
            }
            else
            {
                _flame_Factor &= (byte)~(1 << index);
            }
        }
        /// <summary>
        /// Emits the sensor-use, threshold and factor bytes in the same order the constructor reads
        /// them from decrypted bytes 16 onward. A LENGTH of 27 gives 10 bytes ending with SMOKE_V,
        /// and 29 gives 12 bytes that add FLAME_F and FLAME_V.
        /// </summary>
        private byte[] GetDATA()
        {
            byte[] array = null;
            if (LENGTH == 27)
            {
                array = new byte[] {
                    SEN_USE,
                    FLAME_S,
                    FLAME_T,
                    SMOKE_T,
                    TEMPER_T,
                    TEMPER_DT,
                    TEMPER_F,
                    TEMPER_V,
                    SMOKE_F,
                    SMOKE_V,
                };
            }
            else if (LENGTH == 29)
            {
                array = new byte[] {
                    SEN_USE,
                    FLAME_S,
                    FLAME_T,
                    SMOKE_T,
                    TEMPER_T,
                    TEMPER_DT,
                    TEMPER_F,
                    TEMPER_V,
                    SMOKE_F,
                    SMOKE_V,
                    FLAME_F,
                    FLAME_V,
                };
            }
            // Any other LENGTH leaves the array null, so readers of DATA must check for null.
            return array;
        }

        /// <summary>
        /// Query builder whose GetFilterDataListAsync loads filter data for the selected sensor
        /// inside UpdateSensorUI.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
        /// <summary>
        /// Rejection is silent: each early return leaves every field after the last one set at its
        /// default of zero, and no exception is raised for a malformed frame.
        /// </summary>
        public SOLDERAServer2ClientASN40XA(byte[] data)
        {
            ENC_DATA = data;
            // Fewer than four bytes cannot hold the marker, type and length.
            if (data.Length < 4)
            {
                return;
            }
            if (data[0] != (byte)((SOF >> 8) & 0xFF))
            {
                return;
            }
            if (data[1] != (byte)((SOF >> 0) & 0xFF))
            {
                return;
            }
            TYPE = data[2];
            LENGTH = data[3];
            // Decryption needs LENGTH of at least 0x50 (80) and 52 bytes in total: 4 header bytes,
            // 32 ciphertext bytes at indices 4 to 35, and 16 IV bytes at 36 to 51. Shorter frames
            // keep only TYPE and LENGTH.
            if (LENGTH >= 0x50 && data.Length >= 52)
            {
                // 32 bytes is exactly two 16-byte AES blocks, and the 16-byte IV matches the AES
                // block size that CBC requires.
                byte[] cipherText = new byte[32];
                byte[] iv = new byte[16];
                for (int i = 0; i < 32; i++)
                {
                    cipherText[i] = data[4 + i];
                }
                for (int i = 0; i < 16; i++)
                {
                    iv[i] = data[36 + i];
                }
                // The key bytes are the same for every frame; only the IV is taken from the frame
                // itself.
                byte[] key = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_");
                Crypto stl3000_crypto = new Crypto();
                byte[] dec_aes = stl3000_crypto.Algorithm_AES_CBC_Decrypt(cipherText, key, iv);
                // The field reads below go up to index 27, so a plaintext shorter than 28 bytes,
                // or a null result, is rejected, leaving CH onward at zero.
                if (dec_aes == null || dec_aes.Length < 28)
                {
                    return;
                }
                CH = dec_aes[0];
                Group = dec_aes[1];
                // Four bytes are combined high byte first into one value; this relies on GMAC
                // starting at zero on a new instance. Example: 0x0A 0x0B 0x0C 0x0D gives
                // 0x0A0B0C0D.
                GMAC |= (uint)(dec_aes[2] << 24);
                GMAC |= (uint)(dec_aes[3] << 16);
                GMAC |= (uint)(dec_aes[4] << 08);
                GMAC |= (uint)(dec_aes[5] << 00);
                SMAC |= (uint)(dec_aes[6] << 24);
                SMAC |= (uint)(dec_aes[7] << 16);
                SMAC |= (uint)(dec_aes[8] << 08);
                SMAC |= (uint)(dec_aes[9] << 00);
                // Two bytes, high byte first, so 0x01 0x02 gives 258.
                SEQ |= (ushort)(dec_aes[10] << 8);
                SEQ |= (ushort)(dec_aes[11] << 0);
                VER = dec_aes[12];
                RSSI = dec_aes[13];
                MODE = dec_aes[14];
                BAT = dec_aes[15];
                // Bytes 16 to 27 follow the order that GetDATA emits for a LENGTH of 29.
                SEN_USE = dec_aes[16];
                FLAME_S = dec_aes[17];
                FLAME_T = dec_aes[18];
                SMOKE_T = dec_aes[19];
                TEMPER_T = dec_aes[20];
                TEMPER_DT = dec_aes[21];
                // Factor bytes are assigned whole through the raw accessors, so the sign, type and
                // value bits all arrive in a single store.
                TEMPER_F = dec_aes[22];
                TEMPER_V = dec_aes[23];
                SMOKE_F = dec_aes[24];
                SMOKE_V = dec_aes[25];
                FLAME_F = dec_aes[26];
                FLAME_V = dec_aes[27];
            }
        }
        /// <summary>
        /// Builds a display object from the decoded fields, stamped with the local time. The flame
        /// keep time and lsnl fields are not set here, so they keep whatever values the
        /// constructor gives them.
        /// </summary>
        private SOLDERASensorDataObject GetSensor()
        {
            // The timestamp is local time rendered as text. recv_date and update_date are copied
            // from create_date, so all three hold the same string.
            SOLDERASensorDataObject solderaObj = new SOLDERASensorDataObject(SMAC, "ASN-400", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            solderaObj.name = SMAC.ToString();
            solderaObj.recv_date = solderaObj.create_date;
            solderaObj.update_date = solderaObj.create_date;
            // Each Code flag is bit 5 of its factor byte; the difference-temperature flag is bit 6
            // of the temperature factor.
            solderaObj.CodeFlameBitFlag = FlameFactorTypeBitFlag;
            solderaObj.flame = FLAME_V;
            solderaObj.CodeSmokeBitFlag = SmokeFactorTypeBitFlag;
            solderaObj.smoke = SMOKE_V;
            solderaObj.CodeTemperBitFlag = TemperFactorTypeBitFlag;
            solderaObj.CodeDiffTemperBitFlag = DiffTemperFactorTypeBitFlag;
            // The sign bit turns the unsigned value negative. Example: TEMPER_V of 25 with bit 7
            // set gives -25; without it the result ranges from 0 to 255.
            if (TemperFactorSignBitFlag == true)
            {
                solderaObj.temper = -TEMPER_V;
            }
            else
            {
                solderaObj.temper = TEMPER_V;
            }
            // Status is 1 when any of the four type bits is set. Example: a temperature factor of
            // 0x20 gives 1, while a factor of 0x80 with only the sign bit set gives 0.
            if (FlameFactorTypeBitFlag == true || SmokeFactorTypeBitFlag == true || TemperFactorTypeBitFlag == true || DiffTemperFactorTypeBitFlag == true)
            {
                solderaObj.status = 1;
            }
            else
            {
                solderaObj.status = 0;
            }
            solderaObj.bat = BAT;
            solderaObj.rssi = RSSI;
            // The version byte becomes its decimal text, so 12 becomes "12".
            solderaObj.ver = VER.ToString();
            solderaObj.mode = MODE;
            solderaObj.gwmac = GMAC;
            solderaObj.sensor_use = SEN_USE;
            solderaObj.flame_thresh = FLAME_T;
            solderaObj.smoke_thresh = SMOKE_T;
            solderaObj.temper_thresh = TEMPER_T;
            solderaObj.difftemper_thresh = TEMPER_DT;
            return solderaObj;
        }

        /// <summary>
        /// Queues the work on the application dispatcher and returns without waiting. The catch
        /// covers only that queuing call; exceptions thrown inside the lambda once it runs are not
        /// caught here.
        /// </summary>
        internal void UpdateSensorUI()
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(async () =>
                {
                    // If the main window's DataContext is some other type, nothing is updated,
                    // including the event page list.
                    if (Application.Current.MainWindow.DataContext is ViewModels.Windows.MainWindowViewModel mainWindowViewModel)
                    {
                        SOLDERASensorDataObject solderaObj = GetSensor();
                        // Per-tile updates happen only for sensors that already have a tile keyed
                        // by SMAC; other reports skip straight to the event page refresh.
                        if (mainWindowViewModel.homePageViewModel_Total.monitoringPageViewModel_Total != null && mainWindowViewModel.homePageViewModel_Total.monitoringPageViewModel_Total.buf_Nodes.ContainsKey(SMAC))
                        {
                            if (mainWindowViewModel.homePageViewModel_Total.monitoringPageViewModel_Total.buf_Nodes[SMAC].DataContext is ViewModels.UserControls.ASNNodeUserControlViewModel userControlViewModel)
                            {
                                // Values are copied field by field into the tile's existing
                                // sensorData object instead of replacing it; create_date and
                                // update_date are not copied.
                                userControlViewModel.sensorData.name = solderaObj.name;
                                userControlViewModel.sensorData.recv_date = solderaObj.recv_date;
                                userControlViewModel.sensorData.CodeFlameBitFlag = solderaObj.CodeFlameBitFlag;
                                userControlViewModel.sensorData.flame = solderaObj.flame;
                                userControlViewModel.sensorData.CodeSmokeBitFlag = solderaObj.CodeSmokeBitFlag;
                                userControlViewModel.sensorData.smoke = solderaObj.smoke;
                                userControlViewModel.sensorData.CodeTemperBitFlag = solderaObj.CodeTemperBitFlag;
                                userControlViewModel.sensorData.CodeDiffTemperBitFlag = solderaObj.CodeDiffTemperBitFlag;
                                userControlViewModel.sensorData.temper = solderaObj.temper;
                                userControlViewModel.sensorData.status = solderaObj.status;
                                userControlViewModel.sensorData.bat = solderaObj.bat;
                                userControlViewModel.sensorData.rssi = solderaObj.rssi;
                                userControlViewModel.sensorData.ver = solderaObj.ver;
                                userControlViewModel.sensorData.mode = solderaObj.mode;
                                userControlViewModel.sensorData.gwmac = solderaObj.gwmac;
                                // The lsnl fields below carry defaults from GetSensor, so each
                                // report overwrites whatever the tile held before.
                                userControlViewModel.sensorData.sensor_use = solderaObj.sensor_use;
                                userControlViewModel.sensorData.flame_thresh = solderaObj.flame_thresh;
                                userControlViewModel.sensorData.smoke_thresh = solderaObj.smoke_thresh;
                                userControlViewModel.sensorData.temper_thresh = solderaObj.temper_thresh;
                                userControlViewModel.sensorData.difftemper_thresh = solderaObj.difftemper_thresh;
                                userControlViewModel.sensorData.lsnl_model = solderaObj.lsnl_model;
                                userControlViewModel.sensorData.lsnl_24v_status = solderaObj.lsnl_24v_status;
                                userControlViewModel.sensorData.lsnl_24v_value = solderaObj.lsnl_24v_value;
                                userControlViewModel.sensorData.lsnl_sen_adc = solderaObj.lsnl_sen_adc;
                                userControlViewModel.sensorData.lsnl_24v_adc = solderaObj.lsnl_24v_adc;
                                userControlViewModel.sensorData.lsnl_sen_ran_h = solderaObj.lsnl_sen_ran_h;
                                userControlViewModel.sensorData.lsnl_sen_ran_l = solderaObj.lsnl_sen_ran_l;
                                userControlViewModel.sensorData.lsnl_24v_ran_h = solderaObj.lsnl_24v_ran_h;
                                userControlViewModel.sensorData.lsnl_24v_ran_l = solderaObj.lsnl_24v_ran_l;
                                userControlViewModel.sensorData.lsnl_range_over = solderaObj.lsnl_range_over;

                                // Bitmask passed to the tile: bit 0 is smoke, bit 1 temperature,
                                // bit 2 flame and bit 4 difference temperature, with bit 3 left
                                // clear. Example: smoke and flame set gives 0x05.
                                byte error = new byte();
                                error |= (byte)((solderaObj.CodeSmokeBitFlag ? 1 : 0) << 0);
                                error |= (byte)((solderaObj.CodeTemperBitFlag ? 1 : 0) << 1);
                                error |= (byte)((solderaObj.CodeFlameBitFlag ? 1 : 0) << 2);
                                error |= (byte)((solderaObj.CodeDiffTemperBitFlag ? 1 : 0) << 4);
                                // The alarm path first applies the error look, then passes the
                                // mask so the tile can reflect which conditions are set.
                                if (error != 0 || solderaObj.status == 1)
                                {
                                    userControlViewModel.ErrorUpdateUI();
                                    userControlViewModel.asnNodeUserControl_StatusUpdate(error);
                                    // sensorData.status was just copied from solderaObj.status, so
                                    // this is reached only when the mask is nonzero while the
                                    // status is not 1.
                                    if (userControlViewModel.sensorData.status != 1)
                                    {
                                        userControlViewModel.StopScaleAlertAnimation();
                                    }
                                }
                                else
                                {
                                    // With no condition set, the no-argument overload is used.
                                    userControlViewModel.asnNodeUserControl_StatusUpdate();
                                }
                                // The event window is refreshed only when it is open and this
                                // sensor's tile is selected.
                                if (mainWindowViewModel.homePageViewModel_Total.monitoringPageViewModel_Total.eventASN_Window != null)
                                {
                                    if (mainWindowViewModel.homePageViewModel_Total.monitoringPageViewModel_Total.eventASN_Window.DataContext is ViewModels.Windows.EventASNWindowViewModel eventASNWindowViewModel)
                                    {
                                        if (userControlViewModel.isSelected == true)
                                        {

                                            // sensorData is assigned first and the filter data is
                                            // awaited before EventASN_WindowUpdate, so the update
                                            // runs with both values in place.
                                            eventASNWindowViewModel.sensorData = userControlViewModel.sensorData;
                                            eventASNWindowViewModel.filterDataObject = await selectQuery_Postgre.GetFilterDataListAsync(SMAC);
                                            await eventASNWindowViewModel.EventASN_WindowUpdate();
                                        }
                                    }
                                }
                            }
                        }
                        // The event page list is refreshed for every report that reaches this
                        // point, whether or not a tile matched.
                        if (mainWindowViewModel.eventPageViewModel != null)
                        {
                            await mainWindowViewModel.eventPageViewModel.ListViewUpdate();
                        }
                    }
                });
            }
            catch (Exception)
            {

            }
        }

    }
}
