/*
 * Parses an LSN-40X server-to-client frame with the same header layout as the LSN-20X parser up to
 * index 19, then reads a model number at index 20 in place of the sensor-use and factor bytes.
 * GetSensor maps that model number (4, 5 or 6) to a name and builds a SOLDERASensorDataObject from
 * the header fields and factor flags. UpdateSensorUI queues the copy of that object into the
 * matching node view model onto the UI thread, then refreshes the event window and the event list.
 * The constructor never reads the temperature and smoke factor and value bytes, so they stay 0
 * unless set through their public properties.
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
    // LSN-40X(L) Protocol
    internal class SOLDERAServer2ClientLSN40X
    {
        //Message Length 27 or 29
        public byte TYPE { get; set; }
        /// <summary>
        /// 0x1B (27) or 0x1D (29) selects the trailing bytes read from index 30 onward; other
        /// values are stored, but then nothing is read there.
        /// </summary>
        public byte LENGTH { get; set; }
        public byte CH { get; set; }
        public byte Group { get; set; }
        /// <summary>
        /// Four bytes each, most significant first; SMAC names the sensor and keys the node lookup.
        /// </summary>
        public UInt32 GMAC { get; set; }
        public UInt32 SMAC { get; set; }
        public UInt16 SEQ { get; set; }
        public byte VER { get; set; }
        /// <summary>
        /// RSSI, MODE and BAT come from indices 17 to 19 and are copied unchanged into the sensor
        /// object.
        /// </summary>
        public byte RSSI { get; set; }    // 0 ~ 255
        public byte MODE { get; set; }    // NON_BEACON | BEACON
        public byte BAT { get; set; }
        /// <summary>
        /// Read from index 20; GetSensor accepts 4, 5 and 6 and returns null for anything else.
        /// </summary>
        public byte LSN_MODEL { get; set; }

        /// <summary>
        /// Bit 7 is the sign, bit 6 the differential event and bit 5 the temperature event; the
        /// constructor never fills this byte.
        /// </summary>
        public bool TemperFactorSignBitFlag { get => GetTemperFactorBit(7); set => SetTemperFactorBit(7, value); }
        public bool DiffTemperFactorTypeBitFlag { get => GetTemperFactorBit(6); set => SetTemperFactorBit(6, value); }
        public bool TemperFactorTypeBitFlag { get => GetTemperFactorBit(5); set => SetTemperFactorBit(5, value); }

        /// <summary>
        /// Type is bits 5 and 6 (0x60) and value is bits 0 to 4 (0x1F). The setters ignore a type
        /// outside 0x20 to 0x7F and a value of 0x20 or above.
        /// </summary>
        byte temper_Factor_Type { get => (byte)(_temper_Factor & 0x60); set { if (0x1F < value && value < 0x80) { _temper_Factor = (byte)((_temper_Factor & 0x60) | value); } } }
        byte temper_Factor_Value { get => (byte)(_temper_Factor & 0x1F); set { if (value < 0x20) { _temper_Factor = (byte)((_temper_Factor & 0xE0) | value); } } }

        private byte _temper_Factor; // Temper Factor (byte)
        private byte TEMPER_F  // Not Use(Unknown)
        {
            get { return _temper_Factor; }
            set { _temper_Factor = value; }
        }

        /// <summary>
        /// Not read from the frame; it stays 0 unless assigned, so GetSensor reports a temperature
        /// of 0 by default.
        /// </summary>
        public byte TEMPER_V { get; set; }

        /// <summary>
        /// Same bit layout as the temperature factor; GetSensor reads only bit 5.
        /// </summary>
        public bool SmokeFactorSignBitFlag { get => GetSmokeFactorBit(7); set => SetSmokeFactorBit(7, value); }
        public bool DiffSmokeFactorTypeBitFlag { get => GetSmokeFactorBit(6); set => SetSmokeFactorBit(6, value); }
        public bool SmokeFactorTypeBitFlag { get => GetSmokeFactorBit(5); set => SetSmokeFactorBit(5, value); }
        byte smoke_Factor_Type { get => (byte)(_smoke_Factor & 0x60); set { if (0x1F < value && value < 0x80) { _smoke_Factor = (byte)((_smoke_Factor & 0x60) | value); } } }
        byte smoke_Factor_Value { get => (byte)(_smoke_Factor & 0x1F); set { if (value < 0x20) { _smoke_Factor = (byte)((_smoke_Factor & 0xE0) | value); } } }

        private byte _smoke_Factor; // Smoke Factor (byte)
        private byte SMOKE_F  // Not Use(Unknown)
        {
            get { return _smoke_Factor; }
            set { _smoke_Factor = value; }
        }

        /// <summary>
        /// Not read from the frame either, so it stays 0 unless assigned.
        /// </summary>
        public byte SMOKE_V { get; set; }

        /// <summary>
        /// Filled only from 29-byte frames, from index 30.
        /// </summary>
        private byte _flame_Factor;
        public bool FlameFactorTypeBitFlag { get => GetFlameFactorBit(5); set => SetFlameFactorBit(5, value); }

        byte flame_Factor_Type { get => (byte)(_flame_Factor & 0x60); set { if (0x1F < value && value < 0x80) { _flame_Factor = (byte)((_flame_Factor & 0x60) | value); } } }
        byte flame_Factor_Value { get => (byte)(_flame_Factor & 0x1F); set { if (value < 0x20) { _flame_Factor = (byte)((_flame_Factor & 0xE0) | value); } } }

        private byte FLAME_F  // Not Use(Unknown)
        {
            get { return _flame_Factor; }
            set { _flame_Factor = value; }
        }

        /// <summary>
        /// FLAME_V comes from index 31 on 29-byte frames. FCS comes from index 30 on 27-byte frames
        /// and from index 32 on 29-byte frames.
        /// </summary>
        public byte FLAME_V { get; set; }
        public byte FCS { get; set; }

        /// <summary>
        /// Setting ORs the mask in and clearing ANDs with its complement, so setting bit 5 on 0x80
        /// gives 0xA0.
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
        /// Expected as 0xFE at index 0 and 0xCA at index 1.
        /// </summary>
        public UInt16 SOF { get; } = 0xFECA;

        /// <summary>
        /// Loads filter data for the event window in UpdateSensorUI.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();

        /// <summary>
        /// Each check returns before any assignment, so a rejected frame leaves every parsed field
        /// at 0.
        /// </summary>
        public SOLDERAServer2ClientLSN40X(byte[] data)
        {
            // 21 bytes covers the reads up to LSN_MODEL at index 20.
            if (data == null || data.Length < 0x15)
                return;
            if (data[0] != (byte)((SOF >> 8) & 0xFF))
                return;
            if (data[1] != (byte)(SOF & 0xFF))
                return;
            // The length byte must fit the array: 27 needs 31 bytes for FCS at index 30, and 29
            // needs 33 bytes for indices 30 to 32.
            if ((data[3] == 0x1B && data.Length < 0x1F) ||
                (data[3] == 0x1D && data.Length < 0x21))
                return;
            TYPE = data[2];
            LENGTH = data[3];
            // Relies on LENGTH being stored on the line above.
            if (LENGTH == 0x1B)
            {
                FCS = data[0x1E];
            }
            else if (LENGTH == 0x1D)
            {
                FLAME_F = data[0x1E];
                FLAME_V = data[0x1F];
                FCS = data[0x20];
            }
            CH = data[4];
            Group = data[5];

            // Big-endian assembly into fields that start at 0, so 0x00, 0x00, 0x01, 0x02 gives
            // 258.
            GMAC += (UInt32)((data[6] & 0xff) << 0x18);
            GMAC += (UInt32)((data[7] & 0xff) << 0x10);
            GMAC += (UInt32)((data[8] & 0xff) << 8);
            GMAC += (UInt32)(data[9] & 0xff);

            SMAC += (UInt32)((data[10] & 0xff) << 0x18);
            SMAC += (UInt32)((data[11] & 0xff) << 0x10);
            SMAC += (UInt32)((data[12] & 0xff) << 8);
            SMAC += (UInt32)(data[13] & 0xff);

            // High byte first, so 0x01, 0x2C gives 300.
            SEQ += (UInt16)(data[14] << 8);
            SEQ += (UInt16)(data[15] & 0xff);
            VER = data[16];
            RSSI = data[17];
            MODE = data[18];
            BAT = data[19];
            LSN_MODEL = data[20];
        }

        // GetSensor : Single -> object
        private SOLDERASensorDataObject GetSensor()
        {
            // Model 6 gives "LSN-406L", 5 gives "LSN-405L" and 4 gives "LSN-404L"; any other value
            // returns null and the caller skips the node update. Timestamps are local time.
            SOLDERASensorDataObject? sensor = null;
            if (LSN_MODEL == 6)
            {
                sensor = new SOLDERASensorDataObject(SMAC, "LSN-406L", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            else if (LSN_MODEL == 5)
            {
                sensor = new SOLDERASensorDataObject(SMAC, "LSN-405L", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            else if (LSN_MODEL == 4)
            {
                sensor = new SOLDERASensorDataObject(SMAC, "LSN-404L", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            if (sensor != null)
            {
                // The name is SMAC in decimal, and the receive and update dates copy the creation
                // time.
                sensor.name = SMAC.ToString();
                sensor.recv_date = sensor.create_date;
                sensor.update_date = sensor.create_date;

                sensor.CodeFlameBitFlag = FlameFactorTypeBitFlag;
                sensor.flame = FLAME_V;
                sensor.CodeSmokeBitFlag = SmokeFactorTypeBitFlag;
                sensor.smoke = SMOKE_V;
                sensor.CodeTemperBitFlag = TemperFactorTypeBitFlag;
                sensor.CodeDiffTemperBitFlag = DiffTemperFactorTypeBitFlag;


                // Sign-magnitude decoding: bit 7 set turns TEMPER_V 12 into -12.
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
                // The version is stored as the decimal text of the byte.
                sensor.ver = VER.ToString();
                sensor.mode = MODE;
                sensor.gwmac = GMAC;
            }

            return sensor;
        }

        // UI Update
        internal void UpdateSensorUI()
        {
            // Queued with BeginInvoke, so the lambda runs later on the UI thread and the try block
            // covers only the queuing call.
            try
            {
                Application.Current.Dispatcher.BeginInvoke(async () =>
                {
                    var dataContext = Application.Current.MainWindow.DataContext;
                    if (dataContext is MainWindowViewModel mainWindowViewModel)
                    {
                        var sensor = GetSensor();
                        MonitoringPageViewModel_Total? mv = mainWindowViewModel.homePageViewModel_Total.monitoringPageViewModel_Total;
                        // The event list below is refreshed even when this view model is missing.
                        if (mv != null)
                        {
                            // Only a SMAC already in buf_Nodes, with a model number the parser
                            // recognised, is updated.
                            if (sensor != null && mv.buf_Nodes.ContainsKey(SMAC))
                            {
                                if (mv.buf_Nodes[SMAC].DataContext is LSNNodeUserControlViewModel nodevm)
                                {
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

                                    // These come from the object's defaults, because GetSensor
                                    // never assigns them.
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
                                    // differential temperature; temperature plus differential
                                    // gives 0x12.
                                    byte bMsg = (byte)((sensor.CodeSmokeBitFlag ? 0x01 : 0x00) | // 연기 값 발생
                                                       (sensor.CodeTemperBitFlag ? 0x02 : 0x00) | // 온도 값 발생
                                                       (sensor.CodeFlameBitFlag ? 0x04 : 0x00) | // 불꽃 값 발생
                                                       (sensor.CodeDiffTemperBitFlag ? 0x10 : 0x00) // 차동식 온도 값 발생
                                    );

                                    // A non-zero mask raises the alarm display and passes the mask
                                    // on; otherwise the status is updated without a mask.
                                    if (bMsg != 0x00 || sensor.status == 1)
                                    {
                                        nodevm.AlarmUpdateUI();
                                        nodevm.lsnNodeUserControl_StatusUpdate(bMsg);
                                        if (nodevm.sensorData.status != 1)
                                        {
                                            nodevm.StopScaleAlertAnimation();
                                        }
                                    }
                                    else
                                    {
                                        nodevm.lsnNodeUserControl_StatusUpdate();
                                    }

                                    // The event window is refreshed only when it exists and this
                                    // node is selected, and the database filter lookup for SMAC is
                                    // awaited first.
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
                        // Runs for every frame handled here, whether or not a node matched.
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
