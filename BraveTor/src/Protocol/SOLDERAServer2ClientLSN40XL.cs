/*
 * Turns a 40-byte server frame from an LSN-404L/405L/406L low-power sensor into typed fields, then
 * shows those readings on the UI. The constructor checks the length and the start bytes, then
 * decodes the fields. It must run before UpdateSensorUI, which reads those fields. UpdateSensorUI
 * runs on the WPF dispatcher. It uses GetSensor to build a sensor object, copies that object into
 * the node that buf_Nodes keys by SMAC, and sets the node's alarm or normal display. For the
 * selected node it also refreshes the open event window with filter data from PostgreSQL, and it
 * always reloads the event list.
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
    // LSN-40X(L) Low Power Protocol
    /// <summary>
    /// Message length 0x24 (36). Bytes 0..31 follow the LSN-40X layout (header, LSN_MODEL at 20,
    /// flame factor and value at 0x1E/0x1F); the bytes after them carry the low-power readings
    /// in the order the sensor data keeps them, 16-bit values big-endian; FCS is at 0x27.
    /// </summary>
    internal class SOLDERAServer2ClientLSN40XL
    {
        public byte TYPE { get; set; }
        public byte LENGTH { get; set; }
        public byte CH { get; set; }
        public byte Group { get; set; }
        public UInt32 GMAC { get; set; }
        public UInt32 SMAC { get; set; }
        public UInt16 SEQ { get; set; }
        public byte VER { get; set; }
        public byte RSSI { get; set; }    // 0 ~ 255
        public byte MODE { get; set; }    // NON_BEACON | BEACON
        public byte BAT { get; set; }
        /// <summary>
        /// 4, 5 or 6 for LSN-404L, LSN-405L, LSN-406L, as in LSN-40X.
        /// </summary>
        public byte LSN_MODEL { get; set; }

        /// <summary>
        /// Flame factor: bit 5 is the alarm type bit, as in the LSN-20X/40X layout.
        /// </summary>
        public byte FLAME_F { get; set; }
        /// <summary>
        /// Tests bit 5 with mask 0x20. For example, FLAME_F 0x25 gives true and 0x05 gives false.
        /// </summary>
        public bool FlameFactorTypeBitFlag { get => (FLAME_F & 0x20) != 0; }
        public byte FLAME_V { get; set; }

        public byte V24_STATUS { get; set; }
        /// <summary>
        /// Sent in tenths of a volt; 240 is 24.0 V.
        /// </summary>
        public UInt16 V24_VALUE { get; set; }
        public UInt16 SEN_ADC { get; set; }
        public UInt16 V24_ADC { get; set; }
        public byte FCS { get; set; }

        /// <summary>
        /// The start-of-frame marker: data[0] must equal its high byte 0xFE and data[1] its low
        /// byte 0xCA.
        /// </summary>
        public UInt16 SOF { get; } = 0xFECA;

        /// <summary>
        /// Used only in UpdateSensorUI, to load filter data for the selected node.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();

        /// <summary>
        /// Any failed check returns early and leaves every field at 0; GetSensor then yields null.
        /// </summary>
        public SOLDERAServer2ClientLSN40XL(byte[] data)
        {
            // 0x28 (40) bytes: 4 header bytes plus the 0x24 message bytes, FCS last.
            if (data == null || data.Length < 0x28)
                return;
            if (data[0] != (byte)((SOF >> 8) & 0xFF))
                return;
            if (data[1] != (byte)(SOF & 0xFF))
                return;
            TYPE = data[2];
            LENGTH = data[3];
            CH = data[4];
            Group = data[5];

            // The value is built big-endian from bytes 6..9. GMAC starts at 0 and the shifted
            // bytes do not overlap, so each += acts like an OR. For example, bytes 01 02 03 04
            // give 0x01020304.
            GMAC += (UInt32)((data[6] & 0xff) << 0x18);
            GMAC += (UInt32)((data[7] & 0xff) << 0x10);
            GMAC += (UInt32)((data[8] & 0xff) << 8);
            GMAC += (UInt32)(data[9] & 0xff);

            // SMAC is built the same way from bytes 10..13. It is the key used to find the node in
            // buf_Nodes.
            SMAC += (UInt32)((data[10] & 0xff) << 0x18);
            SMAC += (UInt32)((data[11] & 0xff) << 0x10);
            SMAC += (UInt32)((data[12] & 0xff) << 8);
            SMAC += (UInt32)(data[13] & 0xff);

            // SEQ is big-endian from bytes 14..15. For example, 0x12 0x34 gives 0x1234.
            SEQ += (UInt16)(data[14] << 8);
            SEQ += (UInt16)(data[15] & 0xff);
            VER = data[16];
            RSSI = data[17];
            MODE = data[18];
            BAT = data[19];
            LSN_MODEL = data[20];
            // Bytes 21..29 are not read by this parser.
            FLAME_F = data[0x1E];
            FLAME_V = data[0x1F];

            V24_STATUS = data[0x20];
            // Each 16-bit reading is big-endian. For example, 0x00 0xF0 gives 240, which GetSensor
            // turns into 24.0.
            V24_VALUE = (UInt16)((data[0x21] << 8) | data[0x22]);
            SEN_ADC = (UInt16)((data[0x23] << 8) | data[0x24]);
            V24_ADC = (UInt16)((data[0x25] << 8) | data[0x26]);
            FCS = data[0x27];
        }

        // GetSensor : Single -> object
        private SOLDERASensorDataObject GetSensor()
        {
            // Stays null unless LSN_MODEL is 4, 5 or 6. That includes a frame the constructor
            // rejected, where LSN_MODEL is still 0.
            SOLDERASensorDataObject sensor = null;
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
                // The name is the decimal text of SMAC. For example, 0x00000102 becomes "258".
                sensor.name = SMAC.ToString();
                // The receive and update dates copy create_date, so all three dates carry the same
                // time.
                sensor.recv_date = sensor.create_date;
                sensor.update_date = sensor.create_date;

                // status and CodeFlameBitFlag both come from the same bit, so status is 1 exactly
                // when the flag is true.
                sensor.CodeFlameBitFlag = FlameFactorTypeBitFlag;
                sensor.flame = FLAME_V;
                // Only the flame factor is carried in this format.
                sensor.status = FlameFactorTypeBitFlag ? 1 : 0;

                sensor.bat = BAT;
                sensor.rssi = RSSI;
                sensor.ver = VER.ToString();
                sensor.mode = MODE;
                sensor.gwmac = GMAC;

                sensor.lsnl_model = LSN_MODEL;
                sensor.lsnl_24v_status = V24_STATUS;
                // Converts tenths of a volt into volts. For example, 245 becomes 24.5.
                sensor.lsnl_24v_value = V24_VALUE / 10.0;
                sensor.lsnl_sen_adc = SEN_ADC;
                sensor.lsnl_24v_adc = V24_ADC;
            }

            return sensor;
        }

        // UI Update
        internal void UpdateSensorUI()
        {
            try
            {
                // The work is queued onto the UI thread, and this method returns at once. The
                // catch below covers only the queuing call, not the code that later runs inside
                // the lambda.
                Application.Current.Dispatcher.BeginInvoke(async () =>
                {
                    // Nothing is updated unless the main window's data context is a
                    // MainWindowViewModel.
                    var dataContext = Application.Current.MainWindow.DataContext;
                    if (dataContext is MainWindowViewModel mainWindowViewModel)
                    {
                        var sensor = GetSensor();
                        MonitoringPageViewModel_Total mv = mainWindowViewModel.homePageViewModel_Total.monitoringPageViewModel_Total;
                        // An unknown model gives no sensor; then only the event list is reloaded.
                        if (mv != null && sensor != null && mv.buf_Nodes.ContainsKey(SMAC))
                        {
                            // A node whose view model is not an LSNNodeUserControlViewModel is
                            // left unchanged.
                            if (mv.buf_Nodes[SMAC].DataContext is LSNNodeUserControlViewModel nodevm)
                            {
                                // The fields are copied into the node's existing sensorData
                                // object, so anything that holds that object sees the new values.
                                nodevm.sensorData.name = sensor.name;
                                nodevm.sensorData.recv_date = sensor.recv_date;

                                nodevm.sensorData.CodeFlameBitFlag = sensor.CodeFlameBitFlag;
                                nodevm.sensorData.flame = sensor.flame;
                                nodevm.sensorData.status = sensor.status;
                                nodevm.sensorData.bat = sensor.bat;
                                nodevm.sensorData.rssi = sensor.rssi;
                                nodevm.sensorData.ver = sensor.ver;
                                nodevm.sensorData.mode = sensor.mode;
                                nodevm.sensorData.gwmac = sensor.gwmac;

                                nodevm.sensorData.lsnl_model = sensor.lsnl_model;
                                nodevm.sensorData.lsnl_24v_status = sensor.lsnl_24v_status;
                                nodevm.sensorData.lsnl_24v_value = sensor.lsnl_24v_value;
                                nodevm.sensorData.lsnl_sen_adc = sensor.lsnl_sen_adc;
                                nodevm.sensorData.lsnl_24v_adc = sensor.lsnl_24v_adc;

                                // Same mask as LSN-40X; only the flame bit (0x04) can be set here.
                                byte bMsg = (byte)(sensor.CodeFlameBitFlag ? 0x04 : 0x00);
                                // The flag sets both values, so the two conditions are either both
                                // true or both false. For example, FLAME_F 0x20 gives bMsg 0x04
                                // and status 1, which takes the alarm branch. FLAME_F 0x00 takes
                                // the normal branch.
                                if (bMsg != 0x00 || sensor.status == 1)
                                {
                                    // The alarm display is updated before the status is drawn with
                                    // the flame mask.
                                    nodevm.AlarmUpdateUI();
                                    nodevm.lsnNodeUserControl_StatusUpdate(bMsg);
                                }
                                else
                                {
                                    // With no mask, the node is shown in its normal state.
                                    nodevm.lsnNodeUserControl_StatusUpdate();
                                }

                                if (mv.eventLSN_Window != null && mv.eventLSN_Window.DataContext is EventLSNWindowViewModel eventLSNVM)
                                {
                                    // Only the selected node pushes its data into the open detail
                                    // window.
                                    if (nodevm.isSelected)
                                    {
                                        // The window gets the same sensorData object as the node,
                                        // not a copy.
                                        eventLSNVM.sensorData = nodevm.sensorData;
                                        // Loads the filter data for this SMAC from the database.
                                        // The await happens inside the dispatcher lambda.
                                        eventLSNVM.filterDataObject = await selectQuery_Postgre.GetFilterDataListAsync(SMAC);
                                        await eventLSNVM.EventLSN_WindowUpdate();
                                    }
                                }
                            }
                        }

                        // EventList
                        EventPageViewModel ev = mainWindowViewModel.eventPageViewModel;
                        if (ev != null)
                        {
                            // Runs after every frame that reaches here, even when no node matched
                            // or the model was unknown.
                            await ev.ListViewUpdate();
                        }
                    }
                });
            }
            catch (Exception)
            {
                // ABORT
            }
        }
    }
}
