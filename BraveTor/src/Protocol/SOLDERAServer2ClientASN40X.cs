/*
 * Parses one binary frame into header fields and three sensor readings (temperature, smoke,
 * flame), then pushes those readings into the running WPF window. The constructor checks the start
 * bytes and the length, then reads every field by fixed offset, with multi-byte fields in
 * big-endian order. A frame that fails a check leaves every property at zero. Each factor byte
 * packs flags into its top bits, which the bit helpers and the flag properties read. GetSensor
 * turns the parsed fields into a sensor data object. UpdateSensorUI queues work on the UI
 * dispatcher that copies that object into the matching node view model, sets its alarm state and
 * refreshes the event views.
 */
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using System;

namespace BraveTor.Protocol
{
    internal class SOLDERAServer2ClientASN40X
    {
        /// <summary>
        /// Used by UpdateSensorUI to load filter data for the selected node.
        /// </summary>
        private readonly SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private readonly UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();

        /// <summary>
        /// Builds the object from one raw frame; short or malformed input makes it return early
        /// with every property still at its default rather than throw.
        /// </summary>
        public SOLDERAServer2ClientASN40X(byte[] data)
        {
            // Bytes 0 to 23 are read for every accepted frame, so anything shorter is rejected
            // here.
            if (data == null || data.Length < 24)
            {
                return;
            }
            // SOF is matched high byte first: data[0] must be 0xFE and data[1] 0xCA.
            if (data[0] != (SOF >> 8 & 0xFF))
            {
                return;
            }
            if (data[1] != (SOF & 0xFF))
            {
                return;
            }
            // LENGTH counts the bytes from index 4 through the FCS byte: with 21 the frame ends at
            // index 24 (25 bytes), and with 23 it ends at index 26 (27 bytes).
            byte length = data[3];
            // Rejects a frame that announces 21 or 23 but is too short for its FCS or flame bytes;
            // any other LENGTH value passes, and the frame is parsed without FCS or flame, which
            // stay 0.
            if ((length == 21 && data.Length < 25) || (length == 23 && data.Length < 27))
            {
                return;
            }
            TYPE = data[2];
            LENGTH = length;

            // FCS is the last byte, at index LENGTH + 3 (21 + 3 = 24); the 23-byte form places the
            // flame factor and value just before it.
            if (LENGTH == 21)
            {
                FCS = data[24];
            }
            else if (LENGTH == 23)
            {
                FLAME_F = data[24];
                FLAME_V = data[25];
                FCS = data[26];
            }

            // The += form gives the right value only because each property starts at 0 on this new
            // object; bytes 0x12 0x34 give PANID 0x1234.
            PANID += (ushort)(data[4] << 8);
            PANID += data[5];

            // Casting to uint before shifting keeps the top byte unsigned; bytes 01 02 03 04 give
            // 0x01020304.
            GMAC += (uint)data[6] << 24;
            GMAC += (uint)data[7] << 16;
            GMAC += (uint)data[8] << 8;
            GMAC += data[9];

            // The sensor address, which UpdateSensorUI uses as the key into buf_Nodes and for the
            // filter query.
            SMAC += (uint)data[10] << 24;
            SMAC += (uint)data[11] << 16;
            SMAC += (uint)data[12] << 8;
            SMAC += data[13];

            SEQ += (ushort)(data[14] << 8);
            SEQ += data[15];

            VER = data[16];

            RSSI = data[17];
            MODE = data[18];
            BAT = data[19];

            // Each sensor arrives as a factor byte holding flags, followed by a value byte.
            TEMPER_F = data[20];
            TEMPER_V = data[21];
            SMOKE_F = data[22];
            SMOKE_V = data[23];
        }

        /// <summary>
        /// Returns the temperature and smoke pairs (4 bytes) for LENGTH 21, those plus the flame
        /// pair (6 bytes) for LENGTH 23, and null for any other LENGTH.
        /// </summary>
        private byte[] GetDATA()
        {
            byte[]? result = null;
            if(LENGTH == 21)
            {
                result = new byte[4] { TEMPER_F, TEMPER_V, SMOKE_F, SMOKE_V };
            }
            else if (LENGTH == 23)
            {
                result = new byte[6] { TEMPER_F, TEMPER_V, SMOKE_F, SMOKE_V , FLAME_F, FLAME_V};
            }
            return result;
        }

        /// <summary>
        /// Tests one bit of the temperature factor byte: 7 is the sign flag, 6 the diff flag and 5
        /// the type flag.
        /// </summary>
        private bool GetTemperFactorBit(int index)
        {
            return ((_temper_Factor & (1 << index)) != 0);
        }

        /// <summary>
        /// Sets or clears a single bit and leaves the rest of the byte unchanged; clearing bit 5 of
        /// 0xE0 gives 0xC0.
        /// </summary>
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
        /// Uses the same bit layout as the temperature helpers, applied to the smoke factor byte.
        /// </summary>
        private bool GetSmokeFactorBit(int index)
        {
            return ((_smoke_Factor & (1 << index)) != 0);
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
        /// Of the flame factor byte, only bit 5 is exposed as a flag.
        /// </summary>
        private bool GetFlameFactorBit(int index)
        {
            return ((_flame_Factor & (1 << index)) != 0);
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
        /// Maps the parsed frame onto a new sensor data object stamped with the local time as text
        /// in yyyy-MM-dd HH:mm:ss form; that stamp is also copied into recv_date and update_date.
        /// </summary>
        private SOLDERASensorDataObject GetSensor()
        {
            SOLDERASensorDataObject result = new SOLDERASensorDataObject(SMAC, "ASN-400", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            result.recv_date = result.create_date;
            result.update_date = result.create_date;
            result.CodeFlameBitFlag = FlameFactorTypeBitFlag;
            result.flame = FLAME_V;
            result.CodeSmokeBitFlag = SmokeFactorTypeBitFlag;
            result.smoke = SMOKE_V;
            result.CodeTemperBitFlag = TemperFactorTypeBitFlag;
            result.CodeDiffTemperBitFlag = DiffTemperFactorTypeBitFlag;
            // Bit 7 of the temperature factor gives the sign: factor 0xA0 with value 25 yields
            // -25, and the same byte also sets TemperFactorTypeBitFlag.
            result.temper = TemperFactorSignBitFlag ? -TEMPER_V : TEMPER_V;

            // status is 1 exactly when at least one of the four type flags is set.
            if (FlameFactorTypeBitFlag || SmokeFactorTypeBitFlag || TemperFactorTypeBitFlag || DiffTemperFactorTypeBitFlag)
            {
                result.status = 1;
            }
            else
            {
                result.status = 0;
            }

            result.bat = BAT;
            result.rssi = RSSI;
            result.ver = VER.ToString();
            result.mode = MODE;
            result.gwmac = GMAC;

            return result;
        }

        /// <summary>
        /// Queues the update on the WPF dispatcher and returns at once; the queued lambda does
        /// nothing unless the main window's DataContext is a MainWindowViewModel.
        /// </summary>
        internal void UpdateSensorUI()
        {
            // This catch covers only reaching the dispatcher and queuing the work; exceptions
            // thrown inside the lambda, once it runs on the UI thread, never reach it.
            try
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(async () =>
                {
                    object mainWindowDataContext = System.Windows.Application.Current.MainWindow.DataContext;
                    if (mainWindowDataContext is ViewModels.Windows.MainWindowViewModel mainWindowViewModel)
                    {
                        SOLDERASensorDataObject solderaSensorData = GetSensor();

                        ViewModels.Pages.MonitoringPageViewModel_Total? tempMonitoringPageVM = mainWindowViewModel.homePageViewModel_Total.monitoringPageViewModel_Total;
                        // Nodes are looked up by SMAC; a frame from an address that is not in
                        // buf_Nodes updates no node, but it still refreshes the event page below.
                        if (tempMonitoringPageVM != null && tempMonitoringPageVM.buf_Nodes.ContainsKey(SMAC))
                        {
                            if (tempMonitoringPageVM.buf_Nodes[SMAC].DataContext is ViewModels.UserControls.ASNNodeUserControlViewModel asnNodeUserControlViewModel)
                            {
                                // Copies field by field into the node's existing sensorData
                                // instead of replacing it, so any field not assigned here keeps
                                // its current value.
                                asnNodeUserControlViewModel.sensorData.recv_date = solderaSensorData.recv_date;
                                asnNodeUserControlViewModel.sensorData.CodeFlameBitFlag = solderaSensorData.CodeFlameBitFlag;
                                asnNodeUserControlViewModel.sensorData.flame = solderaSensorData.flame;
                                asnNodeUserControlViewModel.sensorData.CodeSmokeBitFlag = solderaSensorData.CodeSmokeBitFlag;
                                asnNodeUserControlViewModel.sensorData.smoke = solderaSensorData.smoke;
                                asnNodeUserControlViewModel.sensorData.CodeTemperBitFlag = solderaSensorData.CodeTemperBitFlag;
                                asnNodeUserControlViewModel.sensorData.CodeDiffTemperBitFlag = solderaSensorData.CodeDiffTemperBitFlag;
                                asnNodeUserControlViewModel.sensorData.temper = solderaSensorData.temper;
                                asnNodeUserControlViewModel.sensorData.status = solderaSensorData.status;
                                asnNodeUserControlViewModel.sensorData.bat = solderaSensorData.bat;
                                asnNodeUserControlViewModel.sensorData.rssi = solderaSensorData.rssi;
                                asnNodeUserControlViewModel.sensorData.ver = solderaSensorData.ver;
                                asnNodeUserControlViewModel.sensorData.mode = solderaSensorData.mode;
                                asnNodeUserControlViewModel.sensorData.gwmac = solderaSensorData.gwmac;
                                // This frame carries no use flags or thresholds, so the node keeps
                                // its own. GetSensor never sets the lsnl fields, so these copy
                                // whatever the SOLDERASensorDataObject constructor leaves.
                                asnNodeUserControlViewModel.sensorData.lsnl_model = solderaSensorData.lsnl_model;
                                asnNodeUserControlViewModel.sensorData.lsnl_24v_status = solderaSensorData.lsnl_24v_status;
                                asnNodeUserControlViewModel.sensorData.lsnl_24v_value = solderaSensorData.lsnl_24v_value;
                                asnNodeUserControlViewModel.sensorData.lsnl_sen_adc = solderaSensorData.lsnl_sen_adc;
                                asnNodeUserControlViewModel.sensorData.lsnl_24v_adc = solderaSensorData.lsnl_24v_adc;
                                asnNodeUserControlViewModel.sensorData.lsnl_sen_ran_h = solderaSensorData.lsnl_sen_ran_h;
                                asnNodeUserControlViewModel.sensorData.lsnl_sen_ran_l = solderaSensorData.lsnl_sen_ran_l;
                                asnNodeUserControlViewModel.sensorData.lsnl_24v_ran_h = solderaSensorData.lsnl_24v_ran_h;
                                asnNodeUserControlViewModel.sensorData.lsnl_24v_ran_l = solderaSensorData.lsnl_24v_ran_l;
                                asnNodeUserControlViewModel.sensorData.lsnl_range_over = solderaSensorData.lsnl_range_over;


                                // Packs the four flags into one byte (smoke 1, temperature 2,
                                // flame 4, diff temperature 16), so smoke plus flame gives 5.
                                byte status = (byte)((solderaSensorData.CodeSmokeBitFlag ? 1 : 0) |
                                            (solderaSensorData.CodeTemperBitFlag ? 2 : 0) |
                                            (solderaSensorData.CodeFlameBitFlag ? 4 : 0) |
                                            (solderaSensorData.CodeDiffTemperBitFlag ? 16 : 0));
                                // Given how GetSensor sets status, status is 1 exactly when this
                                // byte is non-zero, so both tests pick the same frames.
                                if (status != 0 || solderaSensorData.status == 1)
                                {
                                    asnNodeUserControlViewModel.ErrorUpdateUI();
                                    asnNodeUserControlViewModel.asnNodeUserControl_StatusUpdate(status);

                                    // The node's stored status, read after the two calls above,
                                    // decides whether the scale alert animation stops.
                                    if (asnNodeUserControlViewModel.sensorData.status != 1)
                                    {
                                        asnNodeUserControlViewModel.StopScaleAlertAnimation();
                                    }
                                }
                                else
                                {
                                    asnNodeUserControlViewModel.asnNodeUserControl_StatusUpdate();
                                }

                                // The event window is updated only while it is open and only for
                                // the selected node.
                                if (mainWindowViewModel.homePageViewModel_Total.monitoringPageViewModel_Total.eventASN_Window != null)
                                {
                                    object eventASNWindowDataContext = mainWindowViewModel.homePageViewModel_Total.monitoringPageViewModel_Total.eventASN_Window.DataContext;
                                    if (eventASNWindowDataContext is ViewModels.Windows.EventASNWindowViewModel eventASNWindowModel)
                                    {
                                        if (asnNodeUserControlViewModel.isSelected)
                                        {
                                            eventASNWindowModel.sensorData = asnNodeUserControlViewModel.sensorData;
                                            // The query is awaited on the UI thread, so the window
                                            // update below runs only after the filter data for
                                            // SMAC has loaded.
                                            eventASNWindowModel.filterDataObject = await this.selectQuery_Postgre.GetFilterDataListAsync(SMAC);

                                            await eventASNWindowModel.EventASN_WindowUpdate();
                                        }
                                    }
                                }
                            }
                        }

                        // Runs for every frame that reaches this point, whether or not a node
                        // matched.
                        ViewModels.Pages.EventPageViewModel? eventPageViewModel = mainWindowViewModel.eventPageViewModel;
                        if (eventPageViewModel != null)
                        {
                            await eventPageViewModel.ListViewUpdate();
                        }
                    }
                });
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Header fields, filled by the constructor from bytes 2 to 19.
        /// </summary>
        public byte TYPE { get; set; }
        public byte LENGTH { get; set; }
        public ushort PANID { get; set; }
        public uint GMAC { get; set; }
        public uint SMAC { get; set; }
        public ushort SEQ { get; set; }
        public byte VER { get; set; }
        public byte RSSI { get; set; }
        public byte MODE { get; set; }
        public byte BAT { get; set; }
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
        /// Returns bits 5 and 6 of the factor, so 0xE5 gives 0x60.
        /// </summary>
        private byte temper_Factor_Type
        {
            get
            {
                return (byte)(_temper_Factor & 0b0110_0000);
            }
            set
            {
                // Values outside 32 to 127 are ignored; an accepted value is ORed onto bits 5 and
                // 6 of the old byte, so the sign bit and the low five bits come from value alone.
                if (value > 0x1f && value < 128)
                {
                    _temper_Factor = (byte)((_temper_Factor & 0b0110_0000) | value);
                }
            }
        }
        /// <summary>
        /// Returns the low five bits, so 0xE5 gives 0x05.
        /// </summary>
        private byte temper_Factor_Value
        {
            get
            {
                return (byte)(_temper_Factor & 0b0001_1111);
            }
            set
            {
                // Values of 32 or more are ignored; the top three flag bits are kept.
                if (value < 32)
                {
                    _temper_Factor = (byte)((_temper_Factor & 0b1110_0000) | value);
                }
            }
        }
        /// <summary>
        /// The whole temperature factor byte, as stored from data[20], with flags and low bits
        /// together.
        /// </summary>
        private byte TEMPER_F { get { return _temper_Factor; } set { _temper_Factor = value; } }
        public byte TEMPER_V { get; set; }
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
                return (byte)(_smoke_Factor & 0b0110_0000);
            }
            set
            {
                if (value > 0x1f && value < 128)
                {
                    _smoke_Factor = (byte)((_smoke_Factor & 0b0110_0000) | value);
                }
            }
        }
        private byte smoke_Factor_Value
        {
            get
            {
                return (byte)(_smoke_Factor & 0b0001_1111);
            }
            set
            {
                if (value < 32)
                {
                    _smoke_Factor = (byte)((_smoke_Factor & 0b1110_0000) | value);
                }
            }
        }
        /// <summary>
        /// The whole smoke factor byte, as stored from data[22].
        /// </summary>
        private byte SMOKE_F { get { return _smoke_Factor; } set { _smoke_Factor = value; } }
        public byte SMOKE_V { get; set; }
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
                return (byte)(_flame_Factor & 0b0110_0000);
            }
            set
            {
                if (value > 0x1f && value < 128)
                {
                    _flame_Factor = (byte)((_flame_Factor & 0b0110_0000) | value);
                }
            }
        }
        private byte flame_Factor_Value
        {
            get
            {
                return (byte)(_flame_Factor & 0b0001_1111);
            }
            set
            {
                if (value < 32)
                {
                    _flame_Factor = (byte)((_flame_Factor & 0b1110_0000) | value);
                }
            }
        }
        /// <summary>
        /// The whole flame factor byte, stored from data[24] only when LENGTH is 23.
        /// </summary>
        private byte FLAME_F { get { return _flame_Factor; } set { _flame_Factor = value; } }
        public byte FLAME_V { get; set; }
        /// <summary>
        /// Built fresh by GetDATA on every read.
        /// </summary>
        public byte[] DATA
        {
            get
            {
                return GetDATA();
            }
        }

        public byte FCS { get; set; }
        /// <summary>
        /// Start-of-frame marker, read-only, that the constructor checks against the first two
        /// bytes.
        /// </summary>
        public ushort SOF { get;} = 0xFECA;
        /// <summary>
        /// Backing bytes for the three factors, which the bit helpers and flag properties read and
        /// write.
        /// </summary>
        private byte _temper_Factor;
        private byte _smoke_Factor;
        private byte _flame_Factor;
    }
}
