/*
 * Backs a dialog that sends a simulated fire alarm for one sensor node to the server. The
 * constructor reads the node's identity from the device object it is given, and the bound checkbox
 * and value properties choose which alarm kinds and readings go out. On send, a yes/no
 * confirmation runs first, then a connection check on the main window's TCP client. CmdSendAlarm
 * then packs these properties into a fixed 16-byte frame, has the client fill the last byte, and
 * hands the frame to the client. The window closes afterwards unless no connection was found.
 */
using BraveTor.Commons;
using BraveTor.ViewModels.Pages;
using BraveTor.ViewModels.UserControls;
using BraveTor.Views.Windows;
using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Windows.Input;
using Wpf.Ui.Controls;

namespace BraveTor.ViewModels.Windows
{
    internal class AlarmTestWindowViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Holds the node identifier as text; CmdSendAlarm later parses it as a decimal int to
        /// build bytes 4 to 7 of the frame.
        /// </summary>
        private string _MAC;
        private string _NAME;
        private string _TYPE;

        /// <summary>
        /// Stays 0 until the constructor recognises the device; the 1 or 2 set there is written
        /// into frame byte 14.
        /// </summary>
        private int _TYPE_CODE = 0;

        /// <summary>
        /// Each flag sets one bit of the alarm byte in CmdSendAlarm; all start cleared, so an
        /// unchanged dialog sends an alarm byte of 0x00.
        /// </summary>
        private bool _CHECK_FLAME = false;
        private bool _CHECK_SMOKE = false;
        private bool _CHECK_TEMPERATURE = false;
        private bool _CHECK_DIFF_TEMPERATURE = false;

        /// <summary>
        /// Initial readings for frame bytes 9 to 12; each is cast to byte when sent, so only its
        /// low 8 bits survive (300 would go out as 44).
        /// </summary>
        private int _FLAME_VALUE = 1;
        private int _SMOKE_VALUE = 90;
        private int _TEMPERATURE_VALUE = 60;
        private int _BATTERY_VALUE = 100;


        /// <summary>
        /// Every property setter below raises PropertyChanged only when the value actually differs,
        /// so assigning the same value causes no binding update.
        /// </summary>
        public string MAC
        {
            get => _MAC;
            set
            {
                if (_MAC != value)
                {
                    _MAC = value;
                    OnPropertyChanged(nameof(MAC));
                }
            }
        }
        public string NAME
        {
            get => _NAME;
            set
            {
                if (_NAME != value)
                {
                    _NAME = value;
                    OnPropertyChanged(nameof(NAME));
                }
            }
        }
        public string TYPE
        {
            get => _TYPE;
            set
            {
                if (_TYPE != value)
                {
                    _TYPE = value;
                    OnPropertyChanged(nameof(TYPE));
                }
            }
        }
        public int TYPE_CODE
        {
            get => _TYPE_CODE;
            set
            {
                if (_TYPE_CODE != value)
                {
                    _TYPE_CODE = value;
                    OnPropertyChanged(nameof(TYPE_CODE));
                }
            }
        }

        public bool CHECK_FLAME
        {
            get => _CHECK_FLAME;
            set
            {
                if (_CHECK_FLAME != value)
                {
                    _CHECK_FLAME = value;
                    OnPropertyChanged(nameof(CHECK_FLAME));
                }
            }
        }
        public bool CHECK_SMOKE
        {
            get => _CHECK_SMOKE;
            set
            {
                if (_CHECK_SMOKE != value)
                {
                    _CHECK_SMOKE = value;
                    OnPropertyChanged(nameof(CHECK_SMOKE));
                }
            }
        }
        public bool CHECK_TEMPERATURE
        {
            get => _CHECK_TEMPERATURE;
            set
            {
                if (_CHECK_TEMPERATURE != value)
                {
                    _CHECK_TEMPERATURE = value;
                    OnPropertyChanged(nameof(CHECK_TEMPERATURE));
                }
            }
        }
        public bool CHECK_DIFF_TEMPERATURE
        {
            get => _CHECK_DIFF_TEMPERATURE;
            set
            {
                if (_CHECK_DIFF_TEMPERATURE != value)
                {
                    _CHECK_DIFF_TEMPERATURE = value;
                    OnPropertyChanged(nameof(CHECK_DIFF_TEMPERATURE));
                }
            }
        }

        public int FLAME_VALUE
        {
            get => _FLAME_VALUE;
            set
            {
                if (_FLAME_VALUE != value)
                {
                    _FLAME_VALUE = value;
                    OnPropertyChanged(nameof(FLAME_VALUE));
                }
            }
        }
        public int SMOKE_VALUE
        {
            get => _SMOKE_VALUE;
            set
            {
                if (_SMOKE_VALUE != value)
                {
                    _SMOKE_VALUE = value;
                    OnPropertyChanged(nameof(SMOKE_VALUE));
                }
            }
        }
        public int TEMPERATURE_VALUE
        {
            get => _TEMPERATURE_VALUE;
            set
            {
                if (_TEMPERATURE_VALUE != value)
                {
                    _TEMPERATURE_VALUE = value;
                    OnPropertyChanged(nameof(TEMPERATURE_VALUE));
                }
            }
        }
        public int BATTERY_VALUE
        {
            get => _BATTERY_VALUE;
            set
            {
                if (_BATTERY_VALUE != value)
                {
                    _BATTERY_VALUE = value;
                    OnPropertyChanged(nameof(BATTERY_VALUE));
                }
            }
        }

        /// <summary>
        /// Both are assigned in the constructor and route to CmdSendAlarm and Cancel.
        /// </summary>
        public ICommand SendCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        private MonitoringPageViewModel_Total _monitoringPageViewModel_Total;
        private AlarmTestWindow _alarmTestWindow;

        /// <summary>
        /// deviceData fills the identity fields: an ASN node view model gives TYPE_CODE 1, an LSN
        /// one gives 2 plus a hybrid suffix, and any other object leaves MAC, NAME and TYPE null
        /// and TYPE_CODE 0.
        /// </summary>
        public AlarmTestWindowViewModel(MonitoringPageViewModel_Total monitoringPageViewModel_Total, AlarmTestWindow alarmTestWindow, object deviceData)
        {
            _monitoringPageViewModel_Total = monitoringPageViewModel_Total;

            _alarmTestWindow = alarmTestWindow;



            SendCommand = new RelayCommand(() => CmdSendAlarm(), null);
            CancelCommand = new RelayCommand(() => Cancel(), null);

            ASNNodeUserControlViewModel asn = deviceData as ASNNodeUserControlViewModel;
            if ( asn != null )
            {
                MAC = asn.sensorData.mac.ToString();
                NAME = asn.sensorData.name.ToString();
                TYPE = "Oblalix 4-in-1";
                TYPE_CODE = 1;
            }

            LSNNodeUserControlViewModel lsn = deviceData as LSNNodeUserControlViewModel;
            if ( lsn != null )
            {
                MAC = lsn.sensorData.mac.ToString();
                NAME = lsn.sensorData.name.ToString();
                TYPE = "Oblalix Hybrid " + getHybridType(lsn.sensorData.type);
                TYPE_CODE = 2;
            }
        }

        /// <summary>
        /// Maps an LSN model string to the label suffix; any other string, null included, falls to
        /// the default "Smoke".
        /// </summary>
        private string getHybridType( string deviceType )
        {
            switch ( deviceType )
            {
                case "LSN-404L":
                    return "Heat";
                case "LSN-405L":
                    return "Diff";
                default:
                    return "Smoke";
            }
        }

        private async void CmdSendAlarm()
        {
            MessageBoxYesNoWindow mw = new MessageBoxYesNoWindow("", "'" + NAME + "' 가상알람을 전송하시겠습니까?", "");
            if (mw.ShowDialog() == true)
            {
                // The null-conditional turns a missing client into null, which is not true, so a
                // null client and a disconnected one both show the failure box; the early return
                // skips Cancel, leaving the dialog open for another try.
                if ( _monitoringPageViewModel_Total.mainWindowViewModel.TcpAsyncClient.client?.Connected != true )
                {
                    MessageBoxWindow messageBoxWindow = new MessageBoxWindow("전송 실패", "서버에 연결 할 수 없습니다.", "");
                    messageBoxWindow.ShowDialog();
                    return;
                }

                // Convert.ToInt32 reads MAC as decimal text; the shifts below write it big-endian
                // into bytes 4 to 7, so 258 becomes 00 00 01 02.
                int mac = Convert.ToInt32(MAC);
                // Smoke, temperature, flame and differential temperature map to 0x01, 0x02, 0x04
                // and 0x10; with smoke and flame checked the byte is 0x05, and bit 0x08 is never
                // set here.
                int alarm = ((CHECK_SMOKE == true ? 0x01 : 0x00) | (CHECK_TEMPERATURE == true ? 0x02 : 0x00) | (CHECK_FLAME == true ? 0x04 : 0x00) | (CHECK_DIFF_TEMPERATURE == true ? 0x10 : 0x00));
                byte[] msg = new byte[16] {
                0xA7, 0xCA, 0xAA, 0x0C,             // 헤더
                (byte)((mac >> 24) & 0xFF),         // facp id
                (byte)((mac >> 16) & 0xFF),
                (byte)((mac >> 8) & 0xFF),
                (byte)((mac >> 0) & 0xFF),
                (byte)alarm,                                        // 알람 종류
                (byte)FLAME_VALUE,
                (byte)SMOKE_VALUE,
                (byte)TEMPERATURE_VALUE,
                (byte)BATTERY_VALUE,
                0x00,   // reset
                (byte)TYPE_CODE,   //  1 : ASN , 2 : LSN
                0x00    // reserved
                };
                // CalcFCS receives the frame and a count of 15; its result replaces the 0x00
                // placeholder in the last slot, so this must run after every other byte is filled.
                msg[15] = _monitoringPageViewModel_Total.mainWindowViewModel.TcpAsyncClient.CalcFCS(msg, msg.Length - 1);
                _monitoringPageViewModel_Total.mainWindowViewModel.TcpAsyncClient.SendFromClient(msg, msg.Length);
            }

            // Reached both after a declined confirmation and after a send, so the window closes in
            // either case.
            Cancel();
        }

        /// <summary>
        /// Closes the owning window if one was supplied; CmdSendAlarm also ends through here.
        /// </summary>
        private void Cancel()
        {
            if (_alarmTestWindow != null)
                _alarmTestWindow.Close();
        }
    }
}
