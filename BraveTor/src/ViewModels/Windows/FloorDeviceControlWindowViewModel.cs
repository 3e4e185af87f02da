/*
 * Backs a window that edits one device's sensor switches and thresholds and sends them as a
 * control command. The constructor starts a database load by the device's mac, and
 * GetControlSensor copies the row's use flags and thresholds into bindable properties that the
 * window edits. CmdControlSend checks the ranges and asks for a confirmation and a memo. It then
 * writes a 16-byte frame through the main window's TCP client, records the request in the control
 * tables, refreshes the monitoring page and closes the window. CmdControlUndo restores the fields
 * from the loaded row, and CmdControlReset writes reset statuses to the control tables and reloads
 * the device's stored values.
 */
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Pages;
using BraveTor.Views.Windows;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace BraveTor.ViewModels.Windows
{
    internal class FloorDeviceControlWindowViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Bit masks for the sensor_use byte built in CmdControlSend; each enabled switch ORs in
        /// its own bit.
        /// </summary>
        private enum SENSOR_FLAG
        {
            NONE_SENSOR = 0b_0000_0000,
            SMOKE_SENSOR = 0b_0000_0001,
            TEMPER_SENSOR = 0b_0000_0010,
            FLAME_SENSOR = 0b_0000_0100,
            DIFF_TEMPER_SENSOR = 0b_0000_1000,
            BUZZER = 0b_0001_0000,
            DIFF_SMOKE_SENSOR = 0b_0010_0000,
            ALL_SENSOR = 0b_1011_1111,
        }

        string _Title = "";
        public string Title
        {
            get { return _Title; }
            set { _Title = value; OnPropertyChanged("Title"); }
        }

        SOLDERASensorDataObject _ControlSensor = null;
        public SOLDERASensorDataObject ControlSensor
        {
            get { return _ControlSensor; }
            set
            {
                if (_ControlSensor != value)
                {
                    _ControlSensor = value;
                    OnPropertyChanged("ControlSensor");
                }
            }
        }

        /// <summary>
        /// Threshold text as bound to the window. The setter accepts an empty string or any text
        /// Int32.TryParse reads, including a sign or surrounding spaces. Any other text is dropped
        /// silently, so the old value stays and no change is raised. The smoke range of 0 to 99 is
        /// checked only when sending.
        /// </summary>
        string _threshold_Smoke = "";
        public string threshold_Smoke
        {
            get { return _threshold_Smoke; }
            set
            {
                if(value == "" || Int32.TryParse(value, out int temp))
                    if (_threshold_Smoke != value)
                    {
                        _threshold_Smoke = value;
                        OnPropertyChanged("threshold_Smoke");
                    }
            }
        }

        /// <summary>
        /// Same acceptance rule as threshold_Smoke; the 40 to 100 range is checked only when
        /// sending.
        /// </summary>
        string _threshold_Temperature = "";
        public string threshold_Temperature
        {
            get { return _threshold_Temperature; }
            set
            {
                if (value == "" || Int32.TryParse(value, out int temp))
                    if (_threshold_Temperature != value)
                    {
                        _threshold_Temperature = value;
                        OnPropertyChanged("threshold_Temperature");
                    }
            }
        }

        /// <summary>
        /// Same acceptance rule; when sending it must lie between 10 and the temperature threshold
        /// minus 10.
        /// </summary>
        string _threshold_DiffTemperature = "";
        public string threshold_DiffTemperature
        {
            get { return _threshold_DiffTemperature; }
            set
            {
                if (value == "" || Int32.TryParse(value, out int temp))
                    if (_threshold_DiffTemperature != value)
                    {
                        _threshold_DiffTemperature = value;
                        OnPropertyChanged("threshold_DiffTemperature");
                    }
            }
        }
        /// <summary>
        /// Same acceptance rule; the range 1 to 5 is checked when sending.
        /// </summary>
        string _threshold_Flame = "";
        public string threshold_Flame
        {
            get { return _threshold_Flame; }
            set
            {
                if (value == "" || Int32.TryParse(value, out int temp))
                    if (_threshold_Flame != value)
                    {
                        _threshold_Flame = value;
                        OnPropertyChanged("threshold_Flame");
                    }
            }
        }

        /// <summary>
        /// Same acceptance rule; the range 1 to 15 is checked when sending.
        /// </summary>
        string _threshold_FlameKeepTime = "";
        public string threshold_FlameKeepTime
        {
            get { return _threshold_FlameKeepTime; }
            set
            {
                if (value == "" || Int32.TryParse(value, out int temp))
                    if (_threshold_FlameKeepTime != value)
                    {
                        _threshold_FlameKeepTime = value;
                        OnPropertyChanged("threshold_FlameKeepTime");
                    }
            }
        }

        /// <summary>
        /// Switch states edited in the window; each maps to one SENSOR_FLAG bit when the command is
        /// built, and each setter raises a change only when the value differs.
        /// </summary>
        bool _use_Smoke = false;
        public bool use_Smoke
        {
            get { return _use_Smoke; }
            set
            {
                if (_use_Smoke != value)
                {
                    _use_Smoke = value;
                    OnPropertyChanged("use_Smoke");
                }
            }
        }
        bool _use_Temperature = false;
        public bool use_Temperature
        {
            get { return _use_Temperature; }
            set
            {
                if (_use_Temperature != value)
                {
                    _use_Temperature = value;
                    OnPropertyChanged("use_Temperature");
                }
            }
        }
        bool _use_Flame = false;
        public bool use_Flame
        {
            get { return _use_Flame; }
            set
            {
                if (_use_Flame != value)
                {
                    _use_Flame = value;
                    OnPropertyChanged("use_Flame");
                }
            }
        }
        bool _use_DiffTemperature = false;
        public bool use_DiffTemperature
        {
            get { return _use_DiffTemperature; }
            set
            {
                if (_use_DiffTemperature != value)
                {
                    _use_DiffTemperature = value;
                    OnPropertyChanged("use_DiffTemperature");
                }
            }
        }
        bool _use_Buzzer = false;
        public bool use_Buzzer
        {
            get { return _use_Buzzer; }
            set
            {
                if (_use_Buzzer != value)
                {
                    _use_Buzzer = value;
                    OnPropertyChanged("use_Buzzer");
                }
            }
        }



        /// <summary>
        /// Bound to the window's buttons; all four are assigned once in the constructor.
        /// </summary>
        public ICommand ControlSendCommand { get; set; }
        public ICommand ControlUndoCommand { get; set; }
        public ICommand ControlResetCommand { get; set; }
        public ICommand CancelCommand { get; set; }


        /// <summary>
        /// Owner page whose main window view model supplies the TCP client, and whose nodes are
        /// refreshed after a successful send.
        /// </summary>
        private MonitoringPageViewModel_Total _monitoringPageViewModel_Total;
        private FloorDeviceControlWindow _floorDeviceControlWindow;

        /// <summary>
        /// Query helpers for the device, control and control-log rows that are read and written
        /// below.
        /// </summary>
        private InsertQuery_Postgre insertQuery_Postgre = new InsertQuery_Postgre();
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();

        /// <summary>
        /// Device id given by the caller; only the title and the load query use it, while the
        /// commands use ControlSensor.mac.
        /// </summary>
        private uint _mac = 0;
        private string _user_id = "";

        public FloorDeviceControlWindowViewModel(MonitoringPageViewModel_Total monitoringPageViewModel_Total, FloorDeviceControlWindow floorDeviceControlWindow, uint mac, string user_id)
        {
            _monitoringPageViewModel_Total = monitoringPageViewModel_Total;
            _floorDeviceControlWindow = floorDeviceControlWindow;
            _user_id = user_id;
            _mac = mac;
            Title = "제어 설정(" + _mac.ToString() + ")";

            ControlSendCommand = new RelayCommand(CmdControlSend);
            ControlUndoCommand = new RelayCommand(CmdControlUndo);
            ControlResetCommand = new RelayCommand(CmdControlReset);
            CancelCommand = new RelayCommand(()=>Cancel());
            // The load is started without being awaited, so the constructor returns before
            // ControlSensor and the bound fields are filled; until the query completes they keep
            // their defaults.
            _ = GetControlSensor();
        }

        internal async Task GetControlSensor()
        {
            // Looks up control rows for this mac; the first match, if any, becomes ControlSensor.
            var temp = await selectQuery_Postgre.GetControlSensorDataListAsync("mac", "asc", null, null, null, _mac);

            // This placeholder is replaced straight away by the query result. If no row matches,
            // the placeholder is kept.
            ControlSensor = new SOLDERASensorDataObject();
            ControlSensor = temp.FirstOrDefault() ?? ControlSensor;

            // Copies the row into the editable properties; the same assignments recur in
            // CmdControlUndo and CmdControlReset, so a new field has to be added in all three
            // places.
            use_Smoke = ControlSensor.SenUseSmokeBitFlag;
            use_Temperature = ControlSensor.SenUseTemperatureBitFlag;
            use_DiffTemperature = ControlSensor.SenUseTemperatureOutOfRangeBitFlag;
            use_Flame = ControlSensor.SenUseFlameBitFlag;
            use_Buzzer = ControlSensor.SenUseBuzzerBitFlag;

            threshold_Smoke = ControlSensor.smoke_thresh.ToString();
            threshold_Temperature = ControlSensor.temper_thresh.ToString();
            threshold_DiffTemperature = ControlSensor.difftemper_thresh.ToString();
            threshold_Flame = ControlSensor.flame_thresh.ToString();
            threshold_FlameKeepTime = ControlSensor.flame_keep_thresh.ToString();
        }

        private async void CmdControlSend()
        {
            // Every threshold must be present and in range: smoke 0–99, temperature 40–100,
            // difference 10 up to temperature minus 10, flame 1–5 and keep time 1–15. With
            // temperature 50 the difference may be 10 to 40; with temperature 40 only 10 to 30.
            // The empty checks come first and short-circuit, so Convert.ToInt32 never sees an
            // empty string. These bounds also keep each value within a byte for the frame.
            if (string.IsNullOrEmpty(threshold_Smoke) || string.IsNullOrEmpty(threshold_Temperature) || string.IsNullOrEmpty(threshold_DiffTemperature) ||
                    string.IsNullOrEmpty(threshold_Flame) || string.IsNullOrEmpty(threshold_FlameKeepTime) ||
                    Convert.ToInt32(threshold_Smoke) < 0 || Convert.ToInt32(threshold_Smoke) > 99 ||
                    Convert.ToInt32(threshold_Temperature) < 40 || Convert.ToInt32(threshold_Temperature) > 100 ||
                    Convert.ToInt32(threshold_DiffTemperature) < 10 || Convert.ToInt32(threshold_DiffTemperature) > (Convert.ToInt32(threshold_Temperature) - 10) ||
                    Convert.ToInt32(threshold_Flame) < 1 || Convert.ToInt32(threshold_Flame) > 5 ||
                    Convert.ToInt32(threshold_FlameKeepTime) < 1 || Convert.ToInt32(threshold_FlameKeepTime) > 15
                )
            {
                // Out-of-range input stops here after a dialog, with nothing sent or written.
                MessageBoxWindow temp = new MessageBoxWindow("에러", "임계값 범위를 잘못 임력하였습니다.", "");
                temp.ShowDialog();
                return;
            }

            MessageBoxYesNoWindow message = new MessageBoxYesNoWindow("", "제어명령을 전송하시겠습니까?", "");
            if (message.ShowDialog() == true)
            {
                // Starts with bit 7 already set and ORs in one SENSOR_FLAG bit per enabled switch;
                // for example, smoke and buzzer on give 128 | 1 | 16 = 145.
                int sensor_use = 128;
                if (use_Smoke == true)
                    sensor_use |= (int)SENSOR_FLAG.SMOKE_SENSOR;

                if (use_Temperature == true)
                    sensor_use |= (int)SENSOR_FLAG.TEMPER_SENSOR;

                if (use_Flame == true)
                    sensor_use |= (int)SENSOR_FLAG.FLAME_SENSOR;

                if (use_DiffTemperature == true)
                    sensor_use |= (int)SENSOR_FLAG.DIFF_TEMPER_SENSOR;

                if (use_Buzzer == true)
                    sensor_use |= (int)SENSOR_FLAG.BUZZER;

                // Cancelling the memo dialog abandons the send with nothing transmitted or stored;
                // the memo text is saved with the control log row.
                MemoNoteWindow memoWindow = new MemoNoteWindow();
                memoWindow.Topmost = true;
                if (memoWindow.ShowDialog() == true)
                {
                    // Fixed 16-byte frame: four constant header bytes and the mac in bytes 4–7.
                    // Then come the keep time, sensor_use, the smoke, temperature, difference and
                    // flame thresholds, a zero byte and a check byte last.
                    byte[] sendMsg = new byte[16];
                    sendMsg[0] = 167;
                    sendMsg[1] = 202;
                    sendMsg[2] = 162;
                    sendMsg[3] = 12;

                    // Highest byte first: the shifts take bits 31–24, 23–16, 15–8 and 7–0 of the
                    // mac.
                    sendMsg[4] = (byte)(ControlSensor.mac >> 24);
                    sendMsg[5] = (byte)(ControlSensor.mac >> 16);
                    sendMsg[6] = (byte)(ControlSensor.mac >> 8);
                    sendMsg[7] = (byte)(ControlSensor.mac);

                    sendMsg[8] = Convert.ToByte(threshold_FlameKeepTime);
                    sendMsg[9] = (byte)sensor_use;
                    sendMsg[10] = Convert.ToByte(threshold_Smoke);
                    sendMsg[11] = Convert.ToByte(threshold_Temperature);
                    sendMsg[12] = Convert.ToByte(threshold_DiffTemperature);
                    sendMsg[13] = Convert.ToByte(threshold_Flame);
                    sendMsg[14] = 0;
                    // CalcFCS receives the count 15, one less than the frame length, and its
                    // result goes in the last slot; it runs after bytes 0–14 are set so it sees
                    // their final values.
                    sendMsg[15] = _monitoringPageViewModel_Total.mainWindowViewModel.TcpAsyncClient.CalcFCS(sendMsg, sendMsg.Length - 1);
                    // The frame goes out before any database write. If a later write returns zero
                    // or less, the method returns without a dialog and the window stays open.
                    _monitoringPageViewModel_Total.mainWindowViewModel.TcpAsyncClient.SendFromClient(sendMsg, sendMsg.Length);

                    // Sets the device's control state to 1; a result of zero or less ends the
                    // method here.
                    if (await updateQuery_Postgre.UpdateControlDataAsync(ControlSensor.mac, 1) <= 0)
                        return;

                    int logResult = 1;
                    // A control log update with status 3 runs first only when the loaded row's
                    // control_status is 1 or 2; otherwise logResult stays 1 and the check below
                    // passes.
                    if (ControlSensor.control_status == 1 || ControlSensor.control_status == 2)
                    {
                        logResult = await updateQuery_Postgre.UpdateControlLogDataAsync(ControlSensor.mac, 3);
                    }
                    if (logResult <= 0)
                        return;

                    // Inserts a new control log row with the flag byte, the five thresholds, the
                    // user id and the memo.
                    int result = await insertQuery_Postgre.InsertControlLogAsync(ControlSensor.mac, sensor_use, Convert.ToInt32(threshold_Flame), Convert.ToInt32(threshold_FlameKeepTime), Convert.ToInt32(threshold_Smoke),
                                                                                                                        Convert.ToInt32(threshold_Temperature), Convert.ToInt32(threshold_DiffTemperature), _user_id, memoWindow.MemoContent);

                    // SendResult shows the outcome dialog; only on success does the page refresh
                    // and the window close.
                    if (SendResult(result) != true)
                        return;

                    if (_monitoringPageViewModel_Total != null)
                    {
                        await _monitoringPageViewModel_Total.FastPageNodeUpdate();
                    }
                    Cancel();
                }
            }
        }

        /// <summary>
        /// Restores the editable fields from ControlSensor. CmdControlSend never changes that
        /// object, so after a send it still holds the values loaded or last reset.
        /// </summary>
        private void CmdControlUndo()
        {
            use_Smoke = ControlSensor.SenUseSmokeBitFlag;
            use_Temperature = ControlSensor.SenUseTemperatureBitFlag;
            use_DiffTemperature = ControlSensor.SenUseTemperatureOutOfRangeBitFlag;
            use_Flame = ControlSensor.SenUseFlameBitFlag;
            use_Buzzer = ControlSensor.SenUseBuzzerBitFlag;

            threshold_Smoke = ControlSensor.smoke_thresh.ToString();
            threshold_Temperature = ControlSensor.temper_thresh.ToString();
            threshold_DiffTemperature = ControlSensor.difftemper_thresh.ToString();
            threshold_Flame = ControlSensor.flame_thresh.ToString();
            threshold_FlameKeepTime = ControlSensor.flame_keep_thresh.ToString();
        }

        /// <summary>
        /// Runs two database steps in order: the control log update with status 5, then the control
        /// data update with status 0; if the first step fails, the method returns with no dialog.
        /// </summary>
        private async void CmdControlReset()
        {
            // 제어 실패 리셋
            var resultLogFail = await updateQuery_Postgre.UpdateControlLogDataAsync(ControlSensor.mac, 5);
            if (resultLogFail <= 0)
                return;

            var result = await updateQuery_Postgre.UpdateControlDataAsync(ControlSensor.mac, 0);
            if (result > 0)
            {
                MessageBoxWindow temp = new MessageBoxWindow("에러", "제어 리셋을 완료하였습니다.", "");
                temp.ShowDialog();

                // Rereads the device's stored sensor row by floor and mac and copies its flags and
                // thresholds into ControlSensor, so a later Undo restores these values.
                var sensorResult = await selectQuery_Postgre.GetSensorDataAsync(ControlSensor.floor_id, ControlSensor.mac);
                // ControlSensor is changed field by field, not replaced, so no ControlSensor
                // change is raised; the window gets the new values through the use_ and threshold_
                // setters below.
                ControlSensor.control_status = 0;
                ControlSensor.sensor_use = sensorResult.sensor_use;
                ControlSensor.flame_thresh = sensorResult.flame_thresh;
                ControlSensor.flame_keep_thresh = sensorResult.flame_keep_thresh;
                ControlSensor.temper_thresh = sensorResult.temper_thresh;
                ControlSensor.difftemper_thresh = sensorResult.difftemper_thresh;
                ControlSensor.smoke_thresh = sensorResult.smoke_thresh;
                ControlSensor.control_request_date = "";

                use_Smoke = ControlSensor.SenUseSmokeBitFlag;
                use_Temperature = ControlSensor.SenUseTemperatureBitFlag;
                use_DiffTemperature = ControlSensor.SenUseTemperatureOutOfRangeBitFlag;
                use_Flame = ControlSensor.SenUseFlameBitFlag;
                use_Buzzer = ControlSensor.SenUseBuzzerBitFlag;

                threshold_Smoke = ControlSensor.smoke_thresh.ToString();
                threshold_Temperature = ControlSensor.temper_thresh.ToString();
                threshold_DiffTemperature = ControlSensor.difftemper_thresh.ToString();
                threshold_Flame = ControlSensor.flame_thresh.ToString();
                threshold_FlameKeepTime = ControlSensor.flame_keep_thresh.ToString();

                return;
            }

            MessageBoxWindow temp1 = new MessageBoxWindow("에러", "제어 리셋에 실패했습니다.", "");
            temp1.ShowDialog();
        }

        /// <summary>
        /// Closes the owning window if one was given; CmdControlSend calls it as its last step
        /// after success.
        /// </summary>
        private void Cancel()
        {
            if (_floorDeviceControlWindow != null)
            {
                _floorDeviceControlWindow.Close();
            }
        }

        /// <summary>
        /// Maps the insert result to a dialog: zero or less counts as failure and returns false,
        /// and anything above counts as success.
        /// </summary>
        private bool SendResult(int result)
        {
            if (result <= 0)
            {
                MessageBoxWindow temp = new MessageBoxWindow("에러", "제어 명령을 실패하였습니다.", "");
                temp.ShowDialog();
                return false;
            }

            MessageBoxWindow temp1 = new MessageBoxWindow("에러", "제어 명령을 전송하였습니다.", "");
            temp1.ShowDialog();
            return true;
        }
    }
}
