/*
 * Turns received byte packets into three message objects: a sensor report, a plain gateway report,
 * and a gateway report whose body is AES-CBC decrypted first. Each packet must start with 0xFE
 * 0xCA, or its fields stay zero. Each constructor reads fixed byte offsets into properties, and
 * the sensor's factor bytes keep their flags as single bits. Later, the Update...UI method queues
 * work on the WPF dispatcher. That work builds a fresh data object from the parsed fields, copies
 * it into the node view model keyed by SMAC or GMAC in the monitoring page's buf_Nodes, and
 * refreshes that node and, if it is selected, the open event window.
 */
using BraveTor.Commons;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using System;
using System.Net.Sockets;
using System.Text;

namespace BraveTor.Protocol
{
    /// <summary>
    /// Holds one decoded sensor report. The constructor fills the fields, GetSensor maps them into
    /// a SOLDERASensorDataObject, and UpdateSensorUI pushes that object into the matching node on
    /// the UI thread.
    /// </summary>
    internal class SOLDERAServer2ClientASN40XM
    {
        // SensorASN-400M
        // 패킷 구조
        // 0. 시작 (2)
        // 2. 타입 (1)
        // 3. 길이 (1)
        // 4. CH (1)
        // 5. GroupID (1)
        // 6. GMAC (4)
        // 10. SMAC (4)
        // 14. Seq (2)
        // 16. HWver (1)
        // 17. RSSI (1)
        // 18. MODE (1)
        // 19. BAT (1)
        // 20. SEN_USE (1)
        // 21. FSENSOR (1)
        // 22. FS_TH (1)
        // 23. SS_TH (1)
        // 24. TS_TH (1)
        // 25. DT_TH (1)
        // 26. TEMPF (1)
        // 27. TEMP (1)
        // 28. SMOKEF (1)
        // 29. SMOKE (1)
        // 30. FCS (1)

        // 도난 경보를 제외한 감지기(화재, 온도(비교차), 차동)에서 
        // 접점이 개방되어 있다면 Bit Flag로 경보 발생여부 처리
        // d7	d6	d5	d4	d3	d2	d1	d0
        // -	SMOKE_E	TEMP_E3	BUZZER	TEMP_3	FSENSOR	TEMP_1	SMOKE
        // SMOKE_E : 감지기 연기 감지
        // TEMP_E3 : 감지기 온도 감지
        // BUZZER : 경보부저 정지
        // TEMP_3 : 감지기 차동 감지
        // FSENSOR : 감지기 불꽃 감지
        // TEMP_1 : 감지기 온도 감지
        // FSENSOR_VALID : 감지기 불꽃 값 유효성 판단 ( 0 : 유효 , 1 : 무효 )
        // 감지기 불꽃 감지시 d0~d5 센서 손상 또는 이상으로 값이 무효하다면 표시
        public byte TYPE { get; set; }
        /// <summary>
        /// This is the packet's length byte, not the array length. 0x1B (27) plus the 4 header
        /// bytes gives a 31-byte packet, and 0x1D (29) gives 33 bytes with the extra flame factor
        /// and value.
        /// </summary>
        public byte LENGTH { get; set; }
        public byte CH { get; set; }
        public byte Group { get; set; }
        public uint GMAC { get; set; }
        public uint SMAC { get; set; }
        public ushort SEQ { get; set; }
        public byte VER { get; set; }
        public byte RSSI { get; set; }
        public byte MODE { get; set; }
        public byte BAT { get; set; }
        /// <summary>
        /// Backing byte for SEN_USE. The SenUse...BitFlag properties read and write its bits 0 to 6
        /// in place, so setting SEN_USE replaces all of them at once.
        /// </summary>
        private byte _senUse;

        /// <summary>
        /// Bit 6 of SEN_USE. The bit properties below map bits 5, 4, 3, 2, 1 and 0 in the same way.
        /// </summary>
        public bool SenUseSmokeOutOfRangeBitFlag
        {
            get => GetSenUseBit(6);
            set => SetSenUseBit(6, value);
        }

        public bool SenUseTemperatureOutOfRangeBitFlag1
        {
            get => GetSenUseBit(5);
            set => SetSenUseBit(5, value);
        }

        public bool SenUseBuzzerBitFlag
        {
            get => GetSenUseBit(4);
            set => SetSenUseBit(4, value);
        }

        public bool SenUseTemperatureOutOfRangeBitFlag0
        {
            get => GetSenUseBit(3);
            set => SetSenUseBit(3, value);
        }

        public bool SenUseFlameBitFlag
        {
            get => GetSenUseBit(2);
            set => SetSenUseBit(2, value);
        }

        public bool SenUseTemperatureBitFlag
        {
            get => GetSenUseBit(1);
            set => SetSenUseBit(1, value);
        }

        public bool SenUseSmokeBitFlag
        {
            get => GetSenUseBit(0);
            set => SetSenUseBit(0, value);
        }

        /// <summary>
        /// Raw sensor-use byte (packet offset 20), copied into GetDATA and into sensor_use in
        /// GetSensor.
        /// </summary>
        public byte SEN_USE { get => _senUse; set => _senUse = value; }
        public byte FLAME_S { get; set; }
        public byte FLAME_T { get; set; }
        public byte SMOKE_T { get; set; }
        public byte TEMPER_T { get; set; }
        public byte TEMPER_DT { get; set; }
        /// <summary>
        /// Backing byte for TEMPER_F (packet offset 26). Bit 7 is read as the sign of TEMPER_V, and
        /// bits 6 and 5 are read as flags.
        /// </summary>
        private byte _temper_Factor;

        /// <summary>
        /// When set, GetSensor negates TEMPER_V. For example, a factor byte of 0x80 with TEMPER_V
        /// 25 yields a temperature of -25.
        /// </summary>
        public bool TemperFactorSignBitFlag
        {
            get => GetTemperFactorBit(7);
            set => SetTemperFactorBit(7, value);
        }

        /// <summary>
        /// Bit 6 of the temperature factor. It becomes CodeDiffTemperBitFlag and is one of the four
        /// bits that set status to 1.
        /// </summary>
        public bool DiffTemperFactorTypeBitFlag
        {
            get => GetTemperFactorBit(6);
            set => SetTemperFactorBit(6, value);
        }

        /// <summary>
        /// Bit 5 of the temperature factor. It becomes CodeTemperBitFlag and counts toward status.
        /// </summary>
        public bool TemperFactorTypeBitFlag
        {
            get => GetTemperFactorBit(5);
            set => SetTemperFactorBit(5, value);
        }

        private byte temper_Factor_Type
        {
            // 0110 0000
            get => (byte)(_temper_Factor & 0x60);
            set
            {
                if (0x1F < value && value < 0x80)
                {
                    _temper_Factor = (byte)((_temper_Factor & 0x60) | value);
                }
            }
        }

        private byte temper_Factor_Value
        {
            // 0001 1111
            get => (byte)(_temper_Factor & 0x1F);
            set
            {
                if (value < 0x20)
                {
                    _temper_Factor = (byte)((_temper_Factor & 0xE0) | value);
                }
            }
        }

        /// <summary>
        /// Private setter target used only by the constructor (offset 26) and by GetDATA, index 6.
        /// </summary>
        private byte TEMPER_F { get => _temper_Factor; set => _temper_Factor = value; }
        public byte TEMPER_V { get; set; }
        /// <summary>
        /// Backing byte for SMOKE_F (offset 28). Bit 5 is read by GetSensor as the smoke flag.
        /// </summary>
        private byte _smoke_Factor;

        public bool SmokeFactorSignBitFlag
        {
            get => GetSmokeFactorBit(7);
            set => SetSmokeFactorBit(7, value);
        }

        public bool DiffSmokeFactorTypeBitFlag
        {
            get => GetSmokeFactorBit(6);
            set => SetSmokeFactorBit(6, value);
        }

        public bool SmokeFactorTypeBitFlag
        {
            get => GetSmokeFactorBit(5);
            set => SetSmokeFactorBit(5, value);
        }

        private byte smoke_Factor_Type
        {
            // 0110 0000
            get => (byte)(_smoke_Factor & 0x60);
            set
            {
                if (0x1F < value && value < 0x80)
                {
                    _smoke_Factor = (byte)((_smoke_Factor & 0x60) | value);
                }
            }
        }

        private byte smoke_Factor_Value
        {
            // 0001 1111
            get => (byte)(_smoke_Factor & 0x1F);
            set
            {
                if (value < 0x20)
                {
                    _smoke_Factor = (byte)((_smoke_Factor & 0xE0) | value);
                }
            }
        }

        private byte SMOKE_F { get => _smoke_Factor; set => _smoke_Factor = value; }
        public byte SMOKE_V { get; set; }

        /// <summary>
        /// Bit 5 of the flame factor. The flame factor is only filled when LENGTH is 0x1D, so for
        /// 0x1B packets this reads false.
        /// </summary>
        public bool FlameFactorTypeBitFlag
        {
            get => GetFlameFactorBit(5);
            set => SetFlameFactorBit(5, value);
        }

        private byte flame_Factor_Type
        {
            // 0110 0000
            get => (byte)(_flame_Factor & 0x60);
            set
            {
                if (0x1F < value && value < 0x80)
                {
                    _flame_Factor = (byte)((_flame_Factor & 0x60) | value);
                }
            }
        }

        private byte flame_Factor_Value
        {
            // 0001 1111
            get => (byte)(_flame_Factor & 0x1F);
            set
            {
                if (value < 0x20)
                {
                    _flame_Factor = (byte)((_flame_Factor & 0xE0) | value);
                }
            }
        }

        /// <summary>
        /// Stays 0 unless the packet carries the extended 0x1D layout.
        /// </summary>
        private byte _flame_Factor;
        private byte FLAME_F { get => _flame_Factor; set => _flame_Factor = value; }
        public byte FLAME_V { get; set; }
        /// <summary>
        /// Recomputed on every read. It is null when LENGTH is neither 0x1B nor 0x1D.
        /// </summary>
        public byte[] DATA { get => GetDATA(); }
        public byte FCS { get; set; }

        /// <summary>
        /// Tests one bit with a shifted mask. Index 6 tests 0x40, so an _senUse of 0x41 returns
        /// true for 6 and 0, and false for every other index.
        /// </summary>
        private bool GetSenUseBit(int index)
        {
            return (_senUse & (1 << index)) != 0;
        }

        /// <summary>
        /// Sets with OR, or clears with AND of the inverted mask. Other bits are kept, so clearing
        /// bit 6 of 0x41 leaves 0x01.
        /// </summary>
        private void SetSenUseBit(int index, bool on)
        {
            if (on) _senUse |= (byte)(1 << index);
            else _senUse &= (byte)(~(1 << index));
        }

        private bool GetTemperFactorBit(int index)
        {
            return (_temper_Factor & (1 << index)) != 0;
        }

        private void SetTemperFactorBit(int index, bool on)
        {
            if (on) _temper_Factor |= (byte)(1 << index);
            else _temper_Factor &= (byte)(~(1 << index));
        }

        private bool GetSmokeFactorBit(int index)
        {
            return (_smoke_Factor & (1 << index)) != 0;
        }

        private void SetSmokeFactorBit(int index, bool on)
        {
            if (on) _smoke_Factor |= (byte)(1 << index);
            else _smoke_Factor &= (byte)(~(1 << index));
        }

        private bool GetFlameFactorBit(int index)
        {
            return (_flame_Factor & (1 << index)) != 0;
        }

        private void SetFlameFactorBit(int index, bool on)
        {
            if (on) _flame_Factor |= (byte)(1 << index);
            else _flame_Factor &= (byte)(~(1 << index));
        }

        /// <summary>
        /// Re-packs the payload in wire order from SEN_USE onward. For 0x1B it returns 10 bytes
        /// (offsets 20 to 29), and for 0x1D it returns 12 bytes, adding FLAME_F and FLAME_V. Any
        /// other LENGTH leaves arr null.
        /// </summary>
        private byte[] GetDATA()
        {
            byte[]? arr = null;
            if (LENGTH == 0x1B) // SEN_USE ~ SMOKE_V
            {
                arr = new byte[10];
                arr[0] = SEN_USE;
                arr[1] = FLAME_S;
                arr[2] = FLAME_T;
                arr[3] = SMOKE_T;
                arr[4] = TEMPER_T;
                arr[5] = TEMPER_DT;
                arr[6] = TEMPER_F;
                arr[7] = TEMPER_V;
                arr[8] = SMOKE_F;
                arr[9] = SMOKE_V;
            }
            else if (LENGTH == 0x1D) // SEN_USE ~ FLAME_V
            {
                arr = new byte[12];
                arr[0] = SEN_USE;
                arr[1] = FLAME_S;
                arr[2] = FLAME_T;
                arr[3] = SMOKE_T;
                arr[4] = TEMPER_T;
                arr[5] = TEMPER_DT;
                arr[6] = TEMPER_F;
                arr[7] = TEMPER_V;
                arr[8] = SMOKE_F;
                arr[9] = SMOKE_V;
                arr[10] = FLAME_F;
                arr[11] = FLAME_V;
            }
            return arr;
        }

        /// <summary>
        /// Start-of-frame marker. The constructors compare its high byte 0xFE with data[0] and its
        /// low byte 0xCA with data[1].
        /// </summary>
        public ushort SOF { get; } = 0xFECA;

        /// <summary>
        /// Used by UpdateSensorUI to load filter data for the selected node.
        /// </summary>
        BraveTor.DataBaseQueryBuilding.SelectQuery_Postgre selectQuery_Postgre = new BraveTor.DataBaseQueryBuilding.SelectQuery_Postgre();
        BraveTor.DataBaseQueryBuilding.UpdateQuery_Postgre updateQuery_Postgre = new BraveTor.DataBaseQueryBuilding.UpdateQuery_Postgre();

        /// <summary>
        /// Decodes a big-endian packet by fixed offsets. Any failed check returns early and leaves
        /// every property at its default of 0.
        /// </summary>
        public SOLDERAServer2ClientASN40XM(byte[] data)
        {
            // Four bytes are the minimum needed to read the marker, type and length before
            // anything else.
            if (data == null || data.Length < 4) return;
            if (data[0] != ((SOF >> 8) & 0xFF)) return;
            if (data[1] != ((SOF >> 0) & 0xFF)) return;
            // The minimum array size follows the length byte. 0x1D needs 33 bytes (indices 0 to
            // 32), 0x1B needs 31, and any other value needs 30, which covers offsets up to SMOKE_V
            // at 29 but leaves FCS unread.
            int requiredLength = data[3] == 0x1D ? 33 : (data[3] == 0x1B ? 31 : 30);
            if (data.Length < requiredLength) return;
            TYPE = data[2];
            LENGTH = data[3];
            // The FCS position moves with the layout. It is at 30 for 0x1B, but for 0x1D bytes 30
            // and 31 hold the flame factor and value, so FCS moves to 32.
            if (LENGTH == 0x1B)
            {
                FCS = data[30];
            }
            else if (LENGTH == 0x1D)
            {
                FLAME_F = data[30];
                FLAME_V = data[31];
                FCS = data[32];
            }
            CH = data[4];
            Group = data[5];
            // Builds a big-endian uint by adding shifted bytes onto the initial 0. Bytes 0x12 0x34
            // 0x56 0x78 give 0x12345678. SMAC below is built the same way from offsets 10 to 13.
            GMAC += ((uint)data[6]) << 24;
            GMAC += ((uint)data[7]) << 16;
            GMAC += ((uint)data[8]) << 8;
            GMAC += ((uint)data[9]) << 0;
            SMAC += ((uint)data[10]) << 24;
            SMAC += ((uint)data[11]) << 16;
            SMAC += ((uint)data[12]) << 8;
            SMAC += ((uint)data[13]) << 0;
            // SEQ is big-endian from offsets 14 and 15. For example, 0x01 0x02 gives 0x0102 (258).
            SEQ += (ushort)(data[14] << 8);
            SEQ += (ushort)(data[15] << 0);
            VER = data[16];
            RSSI = data[17];
            MODE = data[18];
            BAT = data[19];
            SEN_USE = data[20];
            FLAME_S = data[21];
            FLAME_T = data[22];
            SMOKE_T = data[23];
            TEMPER_T = data[24];
            TEMPER_DT = data[25];
            TEMPER_F = data[26];
            TEMPER_V = data[27];
            SMOKE_F = data[28];
            SMOKE_V = data[29];
        }

        /// <summary>
        /// Builds a new data object stamped with the local time as "yyyy-MM-dd HH:mm:ss". The same
        /// string is reused for the create, receive and update dates, so all three match.
        /// </summary>
        private SOLDERASensorDataObject GetSensor()
        {
            SOLDERASensorDataObject sensorDataObject = new SOLDERASensorDataObject(SMAC, "ASN-400M", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sensorDataObject.recv_date = sensorDataObject.create_date;
            sensorDataObject.update_date = sensorDataObject.create_date;

            sensorDataObject.CodeFlameBitFlag = FlameFactorTypeBitFlag;
            sensorDataObject.flame = FLAME_V;
            sensorDataObject.CodeSmokeBitFlag = SmokeFactorTypeBitFlag;
            sensorDataObject.smoke = SMOKE_V;
            sensorDataObject.CodeTemperBitFlag = TemperFactorTypeBitFlag;
            sensorDataObject.CodeDiffTemperBitFlag = DiffTemperFactorTypeBitFlag;

            // The unsigned TEMPER_V becomes a signed reading through bit 7 of the temperature
            // factor, not through a two's-complement byte.
            if (TemperFactorSignBitFlag)
                sensorDataObject.temper = -TEMPER_V;
            else
                sensorDataObject.temper = TEMPER_V;
            // Status is 1 if any of the four alarm bits is set: flame bit 5, smoke bit 5,
            // temperature bit 5, or temperature bit 6. Otherwise it is 0.
            if (FlameFactorTypeBitFlag || SmokeFactorTypeBitFlag || TemperFactorTypeBitFlag || DiffTemperFactorTypeBitFlag) sensorDataObject.status = 1;
            else sensorDataObject.status = 0;

            sensorDataObject.bat = BAT;
            sensorDataObject.rssi = RSSI;
            sensorDataObject.ver = VER.ToString();
            sensorDataObject.mode = MODE;
            sensorDataObject.gwmac = GMAC;
            // Byte 22 (FS_TH in the layout above) is the flame threshold. Byte 21 (FSENSOR) is no
            // keep time, so the node keeps its own flame_keep_thresh.
            sensorDataObject.sensor_use = SEN_USE;
            sensorDataObject.flame_thresh = FLAME_T;
            sensorDataObject.smoke_thresh = SMOKE_T;
            sensorDataObject.temper_thresh = TEMPER_T;
            sensorDataObject.difftemper_thresh = TEMPER_DT;

            return sensorDataObject;
        }

        /// <summary>
        /// Queues the update with BeginInvoke and returns at once. The try covers only the
        /// queueing, so exceptions inside the delegate surface on the dispatcher thread.
        /// </summary>
        internal void UpdateSensorUI()
        {
            try
            {
                // UI objects and bound view models are touched only from the dispatcher thread,
                // which is why all the work below runs inside this delegate.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(async () =>
                {
                    var mainWindowViewModel = System.Windows.Application.Current.MainWindow.DataContext as MainWindowViewModel;
                    if (mainWindowViewModel != null)
                    {
                        SOLDERASensorDataObject sensorDataObject = GetSensor();
                        // The node must already be registered in buf_Nodes under this packet's
                        // SMAC and be an ASN node view model. Otherwise nothing on the monitoring
                        // page changes, though the event page list is still refreshed below.
                        if (mainWindowViewModel.homePageViewModel_Total.monitoringPageViewModel_Total is ViewModels.Pages.MonitoringPageViewModel_Total monitoringPageViewModel_Total)
                        {
                            if (monitoringPageViewModel_Total.buf_Nodes.ContainsKey(SMAC))
                            {
                                if (monitoringPageViewModel_Total.buf_Nodes[SMAC].DataContext is ViewModels.UserControls.ASNNodeUserControlViewModel asnNodeUserControlViewModel)
                                {
                                    // Fields are copied one by one into the existing sensorData
                                    // object rather than replacing it, so the event window, which
                                    // shares that same object, sees the new values.
                                    asnNodeUserControlViewModel.sensorData.recv_date = sensorDataObject.recv_date;
                                    asnNodeUserControlViewModel.sensorData.CodeFlameBitFlag = sensorDataObject.CodeFlameBitFlag;
                                    asnNodeUserControlViewModel.sensorData.flame = sensorDataObject.flame;
                                    asnNodeUserControlViewModel.sensorData.CodeSmokeBitFlag = sensorDataObject.CodeSmokeBitFlag;
                                    asnNodeUserControlViewModel.sensorData.smoke = sensorDataObject.smoke;
                                    asnNodeUserControlViewModel.sensorData.CodeTemperBitFlag = sensorDataObject.CodeTemperBitFlag;
                                    asnNodeUserControlViewModel.sensorData.CodeDiffTemperBitFlag = sensorDataObject.CodeDiffTemperBitFlag;
                                    asnNodeUserControlViewModel.sensorData.temper = sensorDataObject.temper;
                                    asnNodeUserControlViewModel.sensorData.status = sensorDataObject.status;
                                    asnNodeUserControlViewModel.sensorData.bat = sensorDataObject.bat;
                                    asnNodeUserControlViewModel.sensorData.rssi = sensorDataObject.rssi;
                                    asnNodeUserControlViewModel.sensorData.ver = sensorDataObject.ver;
                                    asnNodeUserControlViewModel.sensorData.mode = sensorDataObject.mode;
                                    asnNodeUserControlViewModel.sensorData.gwmac = sensorDataObject.gwmac;
                                    asnNodeUserControlViewModel.sensorData.sensor_use = sensorDataObject.sensor_use;
                                    asnNodeUserControlViewModel.sensorData.flame_thresh = sensorDataObject.flame_thresh;
                                    asnNodeUserControlViewModel.sensorData.smoke_thresh = sensorDataObject.smoke_thresh;
                                    asnNodeUserControlViewModel.sensorData.temper_thresh = sensorDataObject.temper_thresh;
                                    asnNodeUserControlViewModel.sensorData.difftemper_thresh = sensorDataObject.difftemper_thresh;
                                    // GetSensor never sets the lsnl_ fields, so these copy
                                    // whatever a freshly constructed SOLDERASensorDataObject
                                    // starts with.
                                    asnNodeUserControlViewModel.sensorData.lsnl_model = sensorDataObject.lsnl_model;
                                    asnNodeUserControlViewModel.sensorData.lsnl_24v_status = sensorDataObject.lsnl_24v_status;
                                    asnNodeUserControlViewModel.sensorData.lsnl_24v_value = sensorDataObject.lsnl_24v_value;
                                    asnNodeUserControlViewModel.sensorData.lsnl_sen_adc = sensorDataObject.lsnl_sen_adc;
                                    asnNodeUserControlViewModel.sensorData.lsnl_24v_adc = sensorDataObject.lsnl_24v_adc;
                                    asnNodeUserControlViewModel.sensorData.lsnl_sen_ran_h = sensorDataObject.lsnl_sen_ran_h;
                                    asnNodeUserControlViewModel.sensorData.lsnl_sen_ran_l = sensorDataObject.lsnl_sen_ran_l;
                                    asnNodeUserControlViewModel.sensorData.lsnl_24v_ran_h = sensorDataObject.lsnl_24v_ran_h;
                                    asnNodeUserControlViewModel.sensorData.lsnl_24v_ran_l = sensorDataObject.lsnl_24v_ran_l;
                                    asnNodeUserControlViewModel.sensorData.lsnl_range_over = sensorDataObject.lsnl_range_over;
                                    // Packs the alarm flags into the mask passed to the status
                                    // update: smoke 1, temperature 2, flame 4, and difference
                                    // temperature 16. A packet with smoke and flame set gives 5.
                                    byte state = (byte)((sensorDataObject.CodeSmokeBitFlag ? 1 : 0) | (sensorDataObject.CodeTemperBitFlag ? 2 : 0) | (sensorDataObject.CodeFlameBitFlag ? 4 : 0) | (sensorDataObject.CodeDiffTemperBitFlag ? 16 : 0));
                                    // An alarm refreshes the error UI and passes the mask. With no
                                    // alarm, the parameterless overload is called.
                                    if (state != 0 || sensorDataObject.status == 1)
                                    {
                                        asnNodeUserControlViewModel.ErrorUpdateUI();
                                        asnNodeUserControlViewModel.asnNodeUserControl_StatusUpdate(state);
                                        if (asnNodeUserControlViewModel.sensorData.status != 1)
                                        {
                                            asnNodeUserControlViewModel.StopScaleAlertAnimation();
                                        }
                                    }
                                    else
                                    {
                                        asnNodeUserControlViewModel.asnNodeUserControl_StatusUpdate();
                                    }
                                    // The event window is refreshed only if it exists and its
                                    // DataContext is the expected view model.
                                    if (mainWindowViewModel.homePageViewModel_Total.monitoringPageViewModel_Total.eventASN_Window is System.Windows.FrameworkElement eventASNWindow)
                                    {
                                        if (eventASNWindow.DataContext is EventASNWindowViewModel eventASNWindowViewModel)
                                        {
                                            // Only the currently selected node drives the event
                                            // window. Its view model is given the node's own
                                            // sensorData object, then filter rows for this SMAC
                                            // are loaded before the window redraws.
                                            if (asnNodeUserControlViewModel.isSelected)
                                            {
                                                eventASNWindowViewModel.sensorData = asnNodeUserControlViewModel.sensorData;
                                                // Awaited inside the dispatcher delegate, so the
                                                // window update below always sees the loaded filter
                                                // data.
                                                eventASNWindowViewModel.filterDataObject = await selectQuery_Postgre.GetFilterDataListAsync(SMAC);

                                                await eventASNWindowViewModel.EventASN_WindowUpdate();
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Runs for every decoded sensor packet, even when no matching node was
                        // found.
                        if (mainWindowViewModel.eventPageViewModel is ViewModels.Pages.EventPageViewModel eventPageViewModel)
                            await eventPageViewModel.ListViewUpdate();
                    }
                });
            }
            catch (Exception ex)
            {
            }
        }
    }

    /// <summary>
    /// Holds one unencrypted gateway report. The constructor fills it, and UpdateGateWayUI copies
    /// it into the gateway node keyed by GMAC.
    /// </summary>
    internal class SOLDERAServer2ClientGW
    {
        // Gateway
        // 패킷 구조
        // 0. 시작 (2)
        // 2. 타입 (1)
        // 3. 길이 (1)
        // 6. GMAC (4)
        // 10. VER (1)
        // 11. ID (1)
        // 12. PLUG (1)
        // 13. RSV (1)
        // 14. GroupID (1)
        // 15. CH (1)
        // 16. FCS (1)

        public byte TYPE { get; set; }
        public byte LENGTH { get; set; }
        /// <summary>
        /// Read big-endian from offsets 6 to 9. Bytes 4 and 5 of the packet are not read.
        /// </summary>
        public UInt32 GMAC { get; set; }
        public byte VER { get; set; }
        public byte ID { get; set; }
        public byte Plug { get; set; }
        public byte Reserve { get; set; }
        public byte GID { get; set; }
        public byte CH { get; set; }
        public byte[] DATA { get => GetDATA(); }
        public byte FCS { get; set; }

        public ushort SOF { get; } = 0xFECA;

        BraveTor.DataBaseQueryBuilding.UpdateQuery_Postgre updateQuery_Postgre = new BraveTor.DataBaseQueryBuilding.UpdateQuery_Postgre();

        /// <summary>
        /// All fields sit at fixed offsets through 16, so a single 17-byte minimum guards every
        /// read. A short packet or a wrong marker leaves all fields at 0.
        /// </summary>
        public SOLDERAServer2ClientGW(byte[] data)
        {
            if (data == null || data.Length < 17) return;
            if (data[0] != ((SOF >> 8) & 0xFF)) return;
            if (data[1] != ((SOF >> 0) & 0xFF)) return;
            TYPE = data[2];
            LENGTH = data[3];
            // Each byte is shifted and masked into its own lane, then summed from 0. Bytes 0xAB
            // 0x00 0x00 0x01 give 0xAB000001.
            GMAC += (UInt32)((data[6] << 24) & 0xFF000000);
            GMAC += (UInt32)((data[7] << 16) & 0x00FF0000);
            GMAC += (UInt32)((data[8] << 8) & 0x0000FF00);
            GMAC += (UInt32)((data[9] << 0) & 0x000000FF);
            VER = data[10];
            ID = data[11];
            Plug = data[12];
            Reserve = data[13];
            GID = data[14];
            CH = data[15];
            FCS = data[16];
        }

        /// <summary>
        /// Returns the 10 payload bytes from GMAC to CH in wire order, with GMAC split back into
        /// big-endian bytes. It does this only when LENGTH is 0x0F (15), which is 10 payload bytes
        /// plus the remaining header bytes. Otherwise it returns null.
        /// </summary>
        private byte[] GetDATA()
        {
            byte[] arr = new byte[10];
            if(LENGTH == 0x00F)
            {
                arr[0] = (byte)((GMAC >> 24) & 0xFF);
                arr[1] = (byte)((GMAC >> 16) & 0xFF);
                arr[2] = (byte)((GMAC >> 8) & 0xFF);
                arr[3] = (byte)((GMAC >> 0) & 0xFF);
                arr[4] = VER;
                arr[5] = ID;
                arr[6] = Plug;
                arr[7] = Reserve;
                arr[8] = GID;
                arr[9] = CH;
            }
            else
            {
                return default;
            }
            return arr;
        }

        /// <summary>
        /// Builds a fresh gateway object stamped with the current local time. The name is the
        /// decimal form of GMAC, so 0x00000102 becomes "258".
        /// </summary>
        private SOLDERAGatewayDataObject GetGateway()
        {
            SOLDERAGatewayDataObject gatewayDataObject = new SOLDERAGatewayDataObject(GMAC, "AGW-400", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            gatewayDataObject.name = GMAC.ToString();
            gatewayDataObject.recv_date = gatewayDataObject.create_date;
            gatewayDataObject.update_date = gatewayDataObject.create_date;
            // Status is set to 1 for every gateway packet. Nothing in this packet can produce
            // another value.
            gatewayDataObject.status = 1;
            gatewayDataObject.ver = VER;
            gatewayDataObject.id = ID;
            gatewayDataObject.plug = Plug;
            gatewayDataObject.gid = GID;
            gatewayDataObject.ch = CH;
            return gatewayDataObject;
        }

        /// <summary>
        /// Same dispatcher pattern as the sensor path, but synchronous inside the delegate. The
        /// gateway object is built only after a matching node is found.
        /// </summary>
        internal void UpdateGateWayUI()
        {
            try
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    var mainWindowViewModel = System.Windows.Application.Current.MainWindow.DataContext as MainWindowViewModel;
                    if (mainWindowViewModel != null)
                    {
                        if (mainWindowViewModel.homePageViewModel_Total.monitoringPageViewModel_Total is ViewModels.Pages.MonitoringPageViewModel_Total monitoringPageViewModel_Total)
                        {
                            // Gateways and sensors share buf_Nodes, so the type check on
                            // DataContext below separates a gateway entry from a sensor under the
                            // same key.
                            if (monitoringPageViewModel_Total.buf_Nodes.ContainsKey(GMAC))
                            {
                                if (monitoringPageViewModel_Total.buf_Nodes[GMAC].DataContext is ViewModels.UserControls.GWNodeUserControlViewModel gwNodeUserControlViewModel)
                                {
                                    SOLDERAGatewayDataObject gatewayDataObject = GetGateway();
                                    // Fields are copied into the node's existing gatewayData
                                    // rather than replacing it. update_date and create_date are
                                    // not copied.
                                    gwNodeUserControlViewModel.gatewayData.name = gatewayDataObject.name;
                                    gwNodeUserControlViewModel.gatewayData.recv_date = gatewayDataObject.recv_date;
                                    gwNodeUserControlViewModel.gatewayData.status = gatewayDataObject.status;
                                    gwNodeUserControlViewModel.gatewayData.ver = gatewayDataObject.ver;
                                    gwNodeUserControlViewModel.gatewayData.id = gatewayDataObject.id;
                                    gwNodeUserControlViewModel.gatewayData.plug = gatewayDataObject.plug;
                                    gwNodeUserControlViewModel.gatewayData.gid = gatewayDataObject.gid;
                                    gwNodeUserControlViewModel.gatewayData.ch = gatewayDataObject.ch;
                                    gwNodeUserControlViewModel.gwNodeUserControl_Update();

                                    if (mainWindowViewModel.homePageViewModel_Total.monitoringPageViewModel_Total.eventGW_Window is System.Windows.FrameworkElement eventGWWindow)
                                    {
                                        if (eventGWWindow.DataContext is EventGWWindowViewModel eventGWWindowViewModel)
                                        {
                                            // Only the selected node feeds the open event window.
                                            // The window gets a reference to the node's own
                                            // gatewayData object.
                                            if (gwNodeUserControlViewModel.isSelected)
                                            {
                                                eventGWWindowViewModel.gatewayData = gwNodeUserControlViewModel.gatewayData;
                                                eventGWWindowViewModel.EventGW_WindowUpdate();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                });
            }
            catch (Exception ex)
            {
            }
        }
    }

    /// <summary>
    /// Carries the same gateway fields as SOLDERAServer2ClientGW, but they arrive inside an AES-CBC
    /// encrypted block. This report has no FCS field.
    /// </summary>
    internal class SOLDERAServer2ClientGWA
    {
        // Gateway (암호화)
        // 패킷 구조
        // 0. 시작 (2)
        // 2. 타입 (1)
        // 3. 길이 (1)
        // 4. 암호화 데이터 (32)
        // 36. IV (16)
        // 복호화 데이터
        // 2. GMAC (4)
        // 6. VER (1)
        // 7. ID (1)
        // 8. PLUG (1)
        // 9. RSV (1)
        // 10. GroupID (1)
        // 11. CH (1)

        public byte TYPE { get; set; }
        public byte LENGTH { get; set; }
        public UInt32 GMAC { get; set; }
        public byte VER { get; set; }
        public byte ID { get; set; }
        public byte Plug { get; set; }
        public byte Reserve { get; set; }
        public byte GID { get; set; }
        public byte CH { get; set; }
        /// <summary>
        /// Same packing rule as the plain gateway: 10 bytes when LENGTH is 0x0F, otherwise null. A
        /// packet accepted by this constructor has LENGTH of at least 0x50, so after a successful
        /// decode this reads null.
        /// </summary>
        public byte[] DATA { get => GetDATA(); }

        private byte[] GetDATA()
        {
            byte[] arr = new byte[10];
            if (LENGTH == 0x00F)
            {
                arr[0] = (byte)((GMAC >> 24) & 0xFF);
                arr[1] = (byte)((GMAC >> 16) & 0xFF);
                arr[2] = (byte)((GMAC >> 8) & 0xFF);
                arr[3] = (byte)((GMAC >> 0) & 0xFF);
                arr[4] = VER;
                arr[5] = ID;
                arr[6] = Plug;
                arr[7] = Reserve;
                arr[8] = GID;
                arr[9] = CH;
            }
            else
            {
                return default;
            }
            return arr;
        }

        public ushort SOF { get; } = 0xFECA;

        BraveTor.DataBaseQueryBuilding.UpdateQuery_Postgre updateQuery_Postgre = new BraveTor.DataBaseQueryBuilding.UpdateQuery_Postgre();

        /// <summary>
        /// Only the 4-byte header is checked before the marker. The encrypted body is read only
        /// when both the length byte and the array size allow it. Otherwise all gateway fields stay
        /// 0, and a later UI update looks up node key 0.
        /// </summary>
        public SOLDERAServer2ClientGWA(byte[] data)
        {
            if (data == null || data.Length < 4) return;
            if (data[0] != ((SOF >> 8) & 0xFF)) return;
            if (data[1] != ((SOF >> 0) & 0xFF)) return;
            TYPE = data[2];
            LENGTH = data[3];

            // 52 bytes covers the header (4), the ciphertext (32, offsets 4 to 35) and the IV (16,
            // offsets 36 to 51).
            if(LENGTH >= 0x50 && data.Length >= 52)
            {
                // Copies the 32 ciphertext bytes starting right after the 4-byte header.
                byte[] cipherText = new byte[32];
                for(int i = 0; i < 32; i++)
                {
                    cipherText[i] = data[i + 4];
                }

                // SecretKey
                string key = "AES_KEY_16_BYTES";

                // IV
                var iv = new byte[16];
                // The IV travels in the clear after the ciphertext and is copied from offsets 36
                // to 51.
                for (int i = 0; i < 16; i++)
                {
                    iv[i] = data[i + 36];
                }

                // Decrypt Message
                Crypto aesCbc = new Crypto();
                // The key bytes are the UTF-8 encoding of the fixed string above. The same IV and
                // ciphertext must reach this call unchanged, or the plaintext offsets below are
                // meaningless.
                byte[] decrypted = aesCbc.Algorithm_AES_CBC_Decrypt(cipherText, Encoding.UTF8.GetBytes(key), iv);
                // Twelve bytes are needed to read offsets 2 to 11. A null or short result returns
                // with the fields still 0.
                if (decrypted == null || decrypted.Length < 12) return;

                // GMAC is big-endian at plaintext offsets 2 to 5, and the plaintext bytes 0 and 1
                // are skipped. The remaining fields follow one byte each at offsets 6 to 11.
                GMAC += (UInt32)((decrypted[2] << 24) & 0xFF000000);
                GMAC += (UInt32)((decrypted[3] << 16) & 0x00FF0000);
                GMAC += (UInt32)((decrypted[4] << 8) & 0x0000FF00);
                GMAC += (UInt32)((decrypted[5] << 0) & 0x000000FF);
                VER = decrypted[6];
                ID = decrypted[7];
                Plug = decrypted[8];
                Reserve = decrypted[9];
                GID = decrypted[10];
                CH = decrypted[11];
            }
        }

        /// <summary>
        /// Same mapping as the plain gateway: GMAC as the decimal name, one timestamp for all
        /// dates, and status 1.
        /// </summary>
        private SOLDERAGatewayDataObject GetGateway()
        {
            SOLDERAGatewayDataObject gatewayDataObject = new SOLDERAGatewayDataObject(GMAC, "AGW-400", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            gatewayDataObject.name = GMAC.ToString();
            gatewayDataObject.recv_date = gatewayDataObject.create_date;
            gatewayDataObject.update_date = gatewayDataObject.create_date;
            gatewayDataObject.status = 1;
            gatewayDataObject.ver = VER;
            gatewayDataObject.id = ID;
            gatewayDataObject.plug = Plug;
            gatewayDataObject.gid = GID;
            gatewayDataObject.ch = CH;
            return gatewayDataObject;
        }

        /// <summary>
        /// Same flow as the plain gateway's UpdateGateWayUI. It finds the node by GMAC, copies the
        /// fields, refreshes the node, and refreshes the event window only for the selected node.
        /// </summary>
        internal void UpdateGateWayUI()
        {
            try
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    var mainWindowViewModel = System.Windows.Application.Current.MainWindow.DataContext as MainWindowViewModel;
                    if (mainWindowViewModel != null)
                    {
                        if (mainWindowViewModel.homePageViewModel_Total.monitoringPageViewModel_Total is ViewModels.Pages.MonitoringPageViewModel_Total monitoringPageViewModel_Total)
                        {
                            // When decryption was skipped or failed, GMAC is 0, so this matches
                            // only a node registered under key 0.
                            if (monitoringPageViewModel_Total.buf_Nodes.ContainsKey(GMAC))
                            {
                                if (monitoringPageViewModel_Total.buf_Nodes[GMAC].DataContext is ViewModels.UserControls.GWNodeUserControlViewModel gwNodeUserControlViewModel)
                                {
                                    SOLDERAGatewayDataObject gatewayDataObject = GetGateway();
                                    gwNodeUserControlViewModel.gatewayData.name = gatewayDataObject.name;
                                    gwNodeUserControlViewModel.gatewayData.recv_date = gatewayDataObject.recv_date;
                                    gwNodeUserControlViewModel.gatewayData.status = gatewayDataObject.status;
                                    gwNodeUserControlViewModel.gatewayData.ver = gatewayDataObject.ver;
                                    gwNodeUserControlViewModel.gatewayData.id = gatewayDataObject.id;
                                    gwNodeUserControlViewModel.gatewayData.plug = gatewayDataObject.plug;
                                    gwNodeUserControlViewModel.gatewayData.gid = gatewayDataObject.gid;
                                    gwNodeUserControlViewModel.gatewayData.ch = gatewayDataObject.ch;
                                    gwNodeUserControlViewModel.gwNodeUserControl_Update();

                                    if (mainWindowViewModel.homePageViewModel_Total.monitoringPageViewModel_Total.eventGW_Window is System.Windows.FrameworkElement eventGWWindow)
                                    {
                                        if (eventGWWindow.DataContext is EventGWWindowViewModel eventGWWindowViewModel)
                                        {
                                            if (gwNodeUserControlViewModel.isSelected)
                                            {
                                                eventGWWindowViewModel.gatewayData = gwNodeUserControlViewModel.gatewayData;
                                                eventGWWindowViewModel.EventGW_WindowUpdate();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                });
            }
            catch (Exception ex)
            {
            }
        }
    }
}
