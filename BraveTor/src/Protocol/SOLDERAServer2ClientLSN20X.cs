/*
 * Parses one server-to-client sensor frame from a byte array into header fields and sensor bytes,
 * turns them into a SOLDERASensorDataObject and pushes it onto the WPF monitoring view. The
 * constructor checks the 0xFE 0xCA start bytes and the length byte (27 or 29) before reading fixed
 * offsets, and a frame that fails any check leaves every parsed field at zero. The sensor-use byte
 * and the temperature, smoke and flame factor bytes each sit in a private field that the bool flag
 * properties read and write one bit at a time through the Get/Set...Bit helpers. GetSensor picks a
 * model name from the sensor-use bits and derives status and a signed temperature. UpdateSensorUI
 * queues that result onto the UI thread, copies it into the node view model keyed by SMAC, then
 * refreshes the event window and the event list.
 */
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Pages;
using BraveTor.ViewModels.UserControls;
using BraveTor.ViewModels.Windows;
using System;
using System.Windows;

namespace BraveTor.Protocol
{
    // Server -> Client
    // LSN-20X(L) Protocol
    internal class SOLDERAServer2ClientLSN20X
    {
        //Message Length 27 or 29
        public byte TYPE { get; set; }
        /// <summary>
        /// LENGTH is the frame's length byte at index 3; only 0x1B (27) and 0x1D (29) are
        /// recognised, and it decides whether FCS alone sits at index 30 or the two flame bytes
        /// plus FCS sit at indices 30 to 32.
        /// </summary>
        public byte LENGTH { get; set; }
        public byte CH { get; set; }
        public byte Group { get; set; }
        /// <summary>
        /// GMAC and SMAC are four bytes each, read most significant byte first; SMAC also keys the
        /// node lookup in UpdateSensorUI and becomes the sensor name in GetSensor.
        /// </summary>
        public UInt32 GMAC { get; set; }
        public UInt32 SMAC { get; set; }
        /// <summary>
        /// Two bytes at indices 14 and 15, high byte first, so 0x01, 0x2C gives 300.
        /// </summary>
        public UInt16 SEQ { get; set; }
        public byte VER { get; set; }
        /// <summary>
        /// RSSI, MODE and BAT are single bytes from indices 17 to 19, copied unchanged into the
        /// sensor object.
        /// </summary>
        public byte RSSI { get; set; }    // 0 ~ 255
        public byte MODE { get; set; }    // NON_BEACON | BEACON
        public byte BAT { get; set; }

        /// <summary>
        /// These are bits 0 to 6 of _senUse, the byte behind SEN_USE, so writing SEN_USE replaces
        /// every flag here at once while each setter changes only its own bit. Bits 0, 3 and 1
        /// choose the model name in GetSensor.
        /// </summary>
        public bool SenUseSmokeOutOfRangeBitFlag { get => GetSenUseBit(6); set => SetSenUseBit(6, value); }
        public bool SenUseTemperatureOutOfRangeBitFlag1 { get => GetSenUseBit(5); set => SetSenUseBit(5, value); }
        public bool SenUseBuzzerBitFlag { get => GetSenUseBit(4); set => SetSenUseBit(4, value); }
        public bool RateOfRiseHeatModelBitFlag { get => GetSenUseBit(3); set => SetSenUseBit(3, value); }
        public bool SenUseFlameBitFlag { get => GetSenUseBit(2); set => SetSenUseBit(2, value); }
        public bool FixedTemperatureModelBitFlag { get => GetSenUseBit(1); set => SetSenUseBit(1, value); }
        public bool PhotoelectricModelBitFlag { get => GetSenUseBit(0); set => SetSenUseBit(0, value); }

        private byte _senUse; // SenUse (byte)
        /// <summary>
        /// Filled from frame index 20; its getter and setter pass straight through to _senUse.
        /// </summary>
        public byte SEN_USE  // Or 'sensor_use'
        {
            get { return _senUse; }
            set { _senUse = value; }
        }

        /// <summary>
        /// Indices 21 to 25 of the frame, kept as read and only handed back out through GetDATA.
        /// </summary>
        public byte FLAME_S { get; set; }   // Not Use(Unknown)
        public byte FLAME_T { get; set; }   // Not Use(Unknown)
        public byte SMOKE_T { get; set; }   // Not Use(Unknown)
        public byte TEMPER_T { get; set; }  // Not Use(Unknown)
        public byte TEMPER_DT { get; set; } // Not Use(Unknown)

        /// <summary>
        /// Bit 7 of the temperature factor gives the sign of TEMPER_V; bits 6 and 5 are the
        /// differential and fixed temperature event flags that GetSensor copies out and counts
        /// toward status.
        /// </summary>
        public bool TemperFactorSignBitFlag { get => GetTemperFactorBit(7); set => SetTemperFactorBit(7, value); }
        public bool DiffTemperFactorTypeBitFlag { get => GetTemperFactorBit(6); set => SetTemperFactorBit(6, value); }
        public bool TemperFactorTypeBitFlag { get => GetTemperFactorBit(5); set => SetTemperFactorBit(5, value); }

        /// <summary>
        /// Type is bits 5 and 6 (mask 0x60) and value is bits 0 to 4 (mask 0x1F) of the factor
        /// byte. The type setter ignores values outside 0x20 to 0x7F. The value setter ignores 0x20
        /// and above and keeps the top three bits, so setting 0x0A on 0xA3 gives 0xAA.
        /// </summary>
        byte temper_Factor_Type { get => (byte)(_temper_Factor & 0x60); set { if (0x1F < value && value < 0x80) { _temper_Factor = (byte)((_temper_Factor & 0x60) | value); } } }
        byte temper_Factor_Value { get => (byte)(_temper_Factor & 0x1F); set { if (value < 0x20) { _temper_Factor = (byte)((_temper_Factor & 0xE0) | value); } } }

        /// <summary>
        /// Backing byte for TEMPER_F, read from frame index 26.
        /// </summary>
        private byte _temper_Factor; // Temper Factor (byte)
        private byte TEMPER_F  // Not Use(Unknown)
        {
            get { return _temper_Factor; }
            set { _temper_Factor = value; }
        }

        /// <summary>
        /// Magnitude of the temperature from index 27; GetSensor negates it when bit 7 of the
        /// temperature factor is set.
        /// </summary>
        public byte TEMPER_V { get; set; }

        /// <summary>
        /// Same layout as the temperature factor: bit 7 sign, bit 6 differential, bit 5 event type,
        /// bits 0 to 4 value. Of these, GetSensor reads only bit 5.
        /// </summary>
        public bool SmokeFactorSignBitFlag { get => GetSmokeFactorBit(7); set => SetSmokeFactorBit(7, value); }
        public bool DiffSmokeFactorTypeBitFlag { get => GetSmokeFactorBit(6); set => SetSmokeFactorBit(6, value); }
        public bool SmokeFactorTypeBitFlag { get => GetSmokeFactorBit(5); set => SetSmokeFactorBit(5, value); }
        byte smoke_Factor_Type { get => (byte)(_smoke_Factor & 0x60); set { if (0x1F < value && value < 0x80) { _smoke_Factor = (byte)((_smoke_Factor & 0x60) | value); } } }
        byte smoke_Factor_Value { get => (byte)(_smoke_Factor & 0x1F); set { if (value < 0x20) { _smoke_Factor = (byte)((_smoke_Factor & 0xE0) | value); } } }

        /// <summary>
        /// Backing byte for SMOKE_F, read from frame index 28, with SMOKE_V following at index 29.
        /// </summary>
        private byte _smoke_Factor; // Smoke Factor (byte)
        private byte SMOKE_F  // Not Use(Unknown)
        {
            get { return _smoke_Factor; }
            set { _smoke_Factor = value; }
        }

        public byte SMOKE_V { get; set; }

        /// <summary>
        /// Filled only from 29-byte frames at index 30; on 27-byte frames it stays 0, so
        /// FlameFactorTypeBitFlag reads false.
        /// </summary>
        private byte _flame_Factor; // (Optional : LENGTH 29)
        public bool FlameFactorTypeBitFlag { get => GetFlameFactorBit(5); set => SetFlameFactorBit(5, value); }

        byte flame_Factor_Type { get => (byte)(_flame_Factor & 0x60); set { if (0x1F < value && value < 0x80) { _flame_Factor = (byte)((_flame_Factor & 0x60) | value); } } }
        byte flame_Factor_Value { get => (byte)(_flame_Factor & 0x1F); set { if (value < 0x20) { _flame_Factor = (byte)((_flame_Factor & 0xE0) | value); } } }

        private byte FLAME_F  // Not Use(Unknown)
        {
            get { return _flame_Factor; }
            set { _flame_Factor = value; }
        }

        /// <summary>
        /// Index 31 on 29-byte frames, otherwise 0.
        /// </summary>
        public byte FLAME_V { get; set; }

        /// <summary>
        /// Rebuilt on each read; null when LENGTH is neither 27 nor 29.
        /// </summary>
        public byte[] DATA { get => GetDATA(); }
        /// <summary>
        /// Read from index 30 on 27-byte frames and from index 32 on 29-byte frames, and stored as
        /// is.
        /// </summary>
        public byte FCS { get; set; }

        /// <summary>
        /// Tests a single bit; index 6 gives mask 0x40.
        /// </summary>
        private bool GetSenUseBit(int index)
        {
            return (_senUse & (byte)(1 << index)) != 0;
        }

        /// <summary>
        /// Setting ORs the mask in and clearing ANDs with its complement, so other bits are left
        /// alone: clearing bit 2 of 0x07 gives 0x03.
        /// </summary>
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
        /// Same single-bit test and update as the sen-use helpers, applied to the temperature
        /// factor byte.
        /// </summary>
        private bool GetTemperFactorBit(int index)
        {
            return (_temper_Factor & (byte)(1 << index)) != 0;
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
        /// Same single-bit test and update, applied to the smoke factor byte.
        /// </summary>
        private bool GetSmokeFactorBit(int index)
        {
            return (_smoke_Factor & (byte)(1 << index)) != 0;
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
        /// Same single-bit test and update, applied to the flame factor byte.
        /// </summary>
        private bool GetFlameFactorBit(int index)
        {
            return (_flame_Factor & (byte)(1 << index)) != 0;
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
        /// Returns the sensor bytes in frame order starting at index 20: ten bytes for a 27-byte
        /// frame, or twelve with FLAME_F and FLAME_V for a 29-byte frame. Any other LENGTH gives
        /// null.
        /// </summary>
        private byte[] GetDATA()
        {
            byte[]? rtnArr = null;
            if (LENGTH == 0x1B)
            {
                rtnArr = new byte[] { SEN_USE, FLAME_S, FLAME_T, SMOKE_T, TEMPER_T, TEMPER_DT, TEMPER_F, TEMPER_V, SMOKE_F, SMOKE_V };
            }
            else if (LENGTH == 0x1D)
            {
                rtnArr = new byte[] { SEN_USE, FLAME_S, FLAME_T, SMOKE_T, TEMPER_T, TEMPER_DT, TEMPER_F, TEMPER_V, SMOKE_F, SMOKE_V, FLAME_F, FLAME_V };
            }
            return rtnArr;
        }

        /// <summary>
        /// Start-of-frame marker; the constructor expects its high byte 0xFE at index 0 and its low
        /// byte 0xCA at index 1.
        /// </summary>
        public UInt16 SOF { get; } = 0xFECA;



        /// <summary>
        /// Used by UpdateSensorUI to load filter data for the selected node's event window.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();

        /// <summary>
        /// Each failed check returns before the first assignment, so a rejected frame leaves every
        /// parsed field at its default.
        /// </summary>
        public SOLDERAServer2ClientLSN20X(byte[] data)
        {
            // At least 30 bytes are needed for the unconditional reads up to index 29 below.
            if (data == null || data.Length < 0x1E)
                return;
            if (data[0] != (byte)((SOF >> 8) & 0xFF))
                return;
            if (data[1] != (byte)(SOF & 0xFF))
                return;
            // The length byte must fit the array: 27 needs 31 bytes for index 30, and 29 needs 33
            // bytes for indices 30 to 32. Any other length byte passes this check and is stored,
            // with FCS and the flame bytes left at 0.
            if ((data[3] == 0x1B && data.Length < 0x1F) ||
                (data[3] == 0x1D && data.Length < 0x21))
                return;
            TYPE = data[2];
            LENGTH = data[3];
            // LENGTH has to be stored before this branch, because it chooses which trailing bytes
            // are read.
            if (LENGTH == 0x1B)
            {
                FCS = data[0x1E];
            }
            else if(LENGTH == 0x1D)
            {
                FLAME_F = data[0x1E];
                FLAME_V = data[0x1F];
                FCS = data[0x20];
            }
            CH = data[4];
            Group = data[5];

            // Each += adds a shifted byte to a field that starts at 0 on a new object, so bytes
            // 0x12, 0x34, 0x56, 0x78 give 0x12345678.
            GMAC += (UInt32)((data[6] & 0xff) << 0x18);
            GMAC += (UInt32)((data[7] & 0xff) << 0x10);
            GMAC += (UInt32)((data[8] & 0xff) << 8);
            GMAC += (UInt32)(data[9] & 0xff);

            SMAC += (UInt32)((data[10] & 0xff) << 0x18);
            SMAC += (UInt32)((data[11] & 0xff) << 0x10);
            SMAC += (UInt32)((data[12] & 0xff) << 8);
            SMAC += (UInt32)(data[13] & 0xff);

            SEQ += (UInt16)(data[14] << 8);
            SEQ += (UInt16)(data[15] & 0xff);
            VER = data[16];
            RSSI = data[17];
            MODE = data[18];
            BAT = data[19];
            // Indices 20 to 29 fill the sensor-use byte and the factor and value bytes that the
            // flag properties decode.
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

        // GetSensor : Single -> object
        private SOLDERASensorDataObject GetSensor()
        {
            // Returns null when none of bits 0, 3 or 1 of SEN_USE is set. Bit 0 wins over bit 3,
            // which wins over bit 1, so SEN_USE 0x09 gives "LSN-206". The creation timestamp is
            // local time as text.
            SOLDERASensorDataObject? sensor = null;
            if (PhotoelectricModelBitFlag)
            {
                sensor = new SOLDERASensorDataObject(SMAC, "LSN-206", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            else if (RateOfRiseHeatModelBitFlag)
            {
                sensor = new SOLDERASensorDataObject(SMAC, "LSN-205", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            else if (FixedTemperatureModelBitFlag)
            {
                sensor = new SOLDERASensorDataObject(SMAC, "LSN-204", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            if (sensor != null)
            {
                // The name is SMAC in decimal, and the receive and update dates reuse the creation
                // timestamp so all three match.
                sensor.name = SMAC.ToString();
                sensor.recv_date = sensor.create_date;
                sensor.update_date = sensor.create_date;

                sensor.CodeFlameBitFlag = FlameFactorTypeBitFlag;
                sensor.flame = FLAME_V;
                sensor.CodeSmokeBitFlag = SmokeFactorTypeBitFlag;
                sensor.smoke = SMOKE_V;
                sensor.CodeTemperBitFlag = TemperFactorTypeBitFlag;
                sensor.CodeDiffTemperBitFlag = DiffTemperFactorTypeBitFlag;

                
                // Sign-magnitude decoding: TEMPER_V 25 with bit 7 set gives -25.
                if (TemperFactorSignBitFlag)
                {
                    sensor.temper = -TEMPER_V;
                }
                else
                {
                    sensor.temper = TEMPER_V;
                }

                // Status is 1 when any of the four event type bits is set and 0 otherwise.
                if (FlameFactorTypeBitFlag ||
                    SmokeFactorTypeBitFlag ||
                    TemperFactorTypeBitFlag ||
                    DiffTemperFactorTypeBitFlag)
                {
                    sensor.status = 1;
                }
                else
                {
                    sensor.status = 0;
                }

                sensor.bat = BAT;
                sensor.rssi = RSSI;
                // The version is stored as the decimal text of the byte, so 0x0A becomes "10".
                sensor.ver = VER.ToString();
                sensor.mode = MODE;
                sensor.gwmac = GMAC;
            }

            return sensor;
        }

        // UI Update
        internal void UpdateSensorUI()
        {
            // The work is queued with BeginInvoke and runs later on the UI thread, so this method
            // returns before the view changes and the try block covers only the queuing call.
            try
            {
                Application.Current.Dispatcher.BeginInvoke(async () =>
                {
                    // Nothing is updated unless the main window's DataContext is a
                    // MainWindowViewModel.
                    var dataContext = Application.Current.MainWindow.DataContext;
                    if (dataContext is MainWindowViewModel mainWindowViewModel)
                    {
                        var sensor = GetSensor();
                        MonitoringPageViewModel_Total? mv = mainWindowViewModel.homePageViewModel_Total.monitoringPageViewModel_Total;
                        if (mv != null && sensor != null)
                        {
                            // Only a node already present in buf_Nodes under this SMAC is updated;
                            // frames for other SMAC values still reach the event list refresh
                            // below.
                            if(mv.buf_Nodes.ContainsKey(SMAC))
                            {
                                if (mv.buf_Nodes[SMAC].DataContext is LSNNodeUserControlViewModel nodevm)
                                {
                                    // Fields are copied one by one into the node's existing
                                    // sensorData rather than replacing it.
                                    nodevm.sensorData.name = sensor.name;
                                    nodevm.sensorData.recv_date = sensor.recv_date;

                                    nodevm.sensorData.CodeFlameBitFlag = sensor.CodeFlameBitFlag;
                                    nodevm.sensorData.flame = sensor.flame;
                                    nodevm.sensorData.CodeSmokeBitFlag = sensor.CodeSmokeBitFlag;
                                    nodevm.sensorData.smoke = sensor.smoke;
                                    nodevm.sensorData.CodeTemperBitFlag = sensor.CodeTemperBitFlag;
                                    nodevm.sensorData.CodeDiffTemperBitFlag = sensor.CodeDiffTemperBitFlag;
                                    nodevm.sensorData.temper = sensor.temper;

                                    nodevm.sensorData.status = sensor.status;
                                    nodevm.sensorData.bat = sensor.bat;
                                    nodevm.sensorData.rssi = sensor.rssi;
                                    nodevm.sensorData.ver = sensor.ver;
                                    nodevm.sensorData.mode = sensor.mode;
                                    nodevm.sensorData.gwmac = sensor.gwmac;

                                    // These fields are copied from a sensor object whose values
                                    // are never set in this class, so they take whatever
                                    // SOLDERASensorDataObject gives by default.
                                    nodevm.sensorData.sensor_use = sensor.sensor_use;
                                    nodevm.sensorData.flame_thresh = sensor.flame_thresh;
                                    nodevm.sensorData.flame_keep_thresh = sensor.flame_keep_thresh;
                                    nodevm.sensorData.smoke_thresh = sensor.smoke_thresh;
                                    nodevm.sensorData.temper_thresh = sensor.temper_thresh;
                                    nodevm.sensorData.difftemper_thresh = sensor.difftemper_thresh;

                                    nodevm.sensorData.lsnl_model = sensor.lsnl_model;
                                    nodevm.sensorData.lsnl_24v_status = sensor.lsnl_24v_status;
                                    nodevm.sensorData.lsnl_24v_value = sensor.lsnl_24v_value;
                                    nodevm.sensorData.lsnl_sen_adc = sensor.lsnl_sen_adc;
                                    nodevm.sensorData.lsnl_24v_adc = sensor.lsnl_24v_adc;
                                    nodevm.sensorData.lsnl_sen_ran_h = sensor.lsnl_sen_ran_h;
                                    nodevm.sensorData.lsnl_sen_ran_l = sensor.lsnl_sen_ran_l;
                                    nodevm.sensorData.lsnl_24v_ran_h = sensor.lsnl_24v_ran_h;
                                    nodevm.sensorData.lsnl_24v_ran_l = sensor.lsnl_24v_ran_l;
                                    nodevm.sensorData.lsnl_range_over = sensor.lsnl_range_over;
                                    // Mask bits: 0x01 smoke, 0x02 temperature, 0x04 flame, 0x10
                                    // differential temperature; smoke plus flame gives 0x05. As
                                    // GetSensor sets status to 1 from the same four flags, bMsg is
                                    // non-zero exactly when status is 1.
                                    byte bMsg = (byte)((sensor.CodeSmokeBitFlag   ? 0x01 : 0x00) | // 연기 값 발생
                                                       (sensor.CodeTemperBitFlag  ? 0x02 : 0x00) | // 온도 값 발생
                                                       (sensor.CodeFlameBitFlag   ? 0x04 : 0x00) | // 불꽃 값 발생
                                                       (sensor.CodeDiffTemperBitFlag ? 0x10 : 0x00) // 차동식 온도 값 발생
                                    );

                                    if (bMsg != 0x00 || sensor.status == 1)
                                    {
                                        // The alarm path hands the mask to the node so its status
                                        // display can reflect which events are set.
                                        nodevm.AlarmUpdateUI();
                                        nodevm.lsnNodeUserControl_StatusUpdate(bMsg);
                                        // Checks the node's stored status after the two calls
                                        // above.
                                        if (nodevm.sensorData.status != 1)
                                        {
                                            nodevm.StopScaleAlertAnimation();
                                        }
                                    }
                                    else
                                    {
                                        // With no event bits set, the overload without a mask is
                                        // used.
                                        nodevm.lsnNodeUserControl_StatusUpdate();
                                    }

                                    // The event window is refreshed only while it exists and this
                                    // node is selected; the filter list for SMAC is loaded from
                                    // the database before the window update is awaited.
                                    if (mainWindowViewModel.homePageViewModel_Total.monitoringPageViewModel_Total.eventLSN_Window != null)
                                    {
                                        dataContext = mainWindowViewModel.homePageViewModel_Total.monitoringPageViewModel_Total.eventLSN_Window.DataContext;
                                        if (dataContext is EventLSNWindowViewModel eventLSNVM)
                                        {
                                            if (nodevm.isSelected)
                                            {
                                                eventLSNVM.sensorData = nodevm.sensorData;
                                                eventLSNVM.filterDataObject = await selectQuery_Postgre.GetFilterDataListAsync(SMAC);
                                                await eventLSNVM.EventLSN_WindowUpdate();
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        

                        // EventList
                        EventPageViewModel? ev = mainWindowViewModel.eventPageViewModel;
                        // The event list is refreshed for every frame that reaches this point,
                        // whether or not a node matched.
                        if (ev != null)
                        {
                                await ev.ListViewUpdate();
                                
                            
                        }

                    }

                });
            }
            catch (Exception ex)
            {
                // ABORT
            }
        }
    }
}
