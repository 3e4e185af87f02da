using BraveTor.ViewModels.Pages;
using BraveTor.ViewModels.UserControls;
using BraveTor.ViewModels.Windows;
using System;
using System.Windows;

namespace BraveTor.Protocol
{
    // Server -> Client
    // Sensor parameter response (type 0xA1), the answer to the 0xA2 control request
    /// <summary>
    /// The data bytes follow the control request that FloorDeviceControlWindowViewModel sends:
    /// [4..7] MAC big-endian, [8] flame keep time, [9] sensor use, [10] smoke, [11] temperature,
    /// [12] differential temperature, [13] flame threshold.
    /// </summary>
    internal class SOLDERAServer2ClientSensorACK
    {
        public byte TYPE { get; set; }
        public byte LENGTH { get; set; }
        public UInt32 SMAC { get; set; }
        public byte FLAME_KEEP_T { get; set; }
        public byte SEN_USE { get; set; }
        public byte SMOKE_T { get; set; }
        public byte TEMPER_T { get; set; }
        public byte TEMPER_DT { get; set; }
        public byte FLAME_T { get; set; }

        public UInt16 SOF { get; } = 0xFECA;

        /// <summary>
        /// A frame that is too short or does not start with the SOF leaves SMAC at 0, which
        /// matches no node.
        /// </summary>
        public SOLDERAServer2ClientSensorACK(byte[] data)
        {
            // 0x0E (14) bytes covers the flame threshold at index 13.
            if (data == null || data.Length < 0x0E)
                return;
            if (data[0] != (byte)((SOF >> 8) & 0xFF))
                return;
            if (data[1] != (byte)(SOF & 0xFF))
                return;
            TYPE = data[2];
            LENGTH = data[3];
            SMAC = (UInt32)((data[4] << 24) | (data[5] << 16) | (data[6] << 8) | data[7]);
            FLAME_KEEP_T = data[8];
            SEN_USE = data[9];
            SMOKE_T = data[10];
            TEMPER_T = data[11];
            TEMPER_DT = data[12];
            FLAME_T = data[13];
        }

        /// <summary>
        /// Puts the parameters the sensor reports into its node on the monitoring page.
        /// </summary>
        internal void UpdateSensor()
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (Application.Current.MainWindow.DataContext is MainWindowViewModel mainWindowViewModel)
                    {
                        MonitoringPageViewModel_Total mv = mainWindowViewModel.homePageViewModel_Total.monitoringPageViewModel_Total;
                        if (mv != null && mv.buf_Nodes.ContainsKey(SMAC) &&
                            mv.buf_Nodes[SMAC].DataContext is ASNNodeUserControlViewModel nodevm)
                        {
                            nodevm.sensorData.sensor_use = SEN_USE;
                            nodevm.sensorData.flame_keep_thresh = FLAME_KEEP_T;
                            nodevm.sensorData.smoke_thresh = SMOKE_T;
                            nodevm.sensorData.temper_thresh = TEMPER_T;
                            nodevm.sensorData.difftemper_thresh = TEMPER_DT;
                            nodevm.sensorData.flame_thresh = FLAME_T;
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
