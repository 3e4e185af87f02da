/*
 * Displays a gateway's details in a window and refreshes them every two seconds. A load, an
 * OpenForGateway call or a timer tick queries the gateway record by floor and mac, then that
 * gateway's recent maintenance records. The fields are copied into string properties formatted for
 * display. _gatewayRequestVersion is incremented on each OpenForGateway and compared after every
 * await, so results from a query begun for a previous gateway are dropped. Hiding the window stops
 * the timer, and Dispose also detaches its handler and the window's handlers.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.Views.Windows;

namespace BraveTor.ViewModels.Windows
{
    /// <summary>
    /// MVVM Pattern
    /// EventGWWindow Gateway 정보 표시 및 주기적 갱신 처리
    /// </summary>
    internal class EventGWWindowViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Backing value for the window's visibility; CmdWindowVisibilityChanged stops the refresh
        /// timer whenever it is not Visible.
        /// </summary>
        private Visibility _VISI_EventGWWindow;

        private SOLDERAGatewayDataObject _gatewayData;

        public Visibility VISI_EventGWWindow
        {
            get { return _VISI_EventGWWindow; }
            set
            {
                if (_VISI_EventGWWindow != value)
                {
                    _VISI_EventGWWindow = value;
                    OnPropertyChanged(nameof(VISI_EventGWWindow));
                }
            }
        }

        #region Member
        private string _StatusMsg = "";
        public string StatusMsg
        {
            get { return _StatusMsg; }
            set
            {
                if (_StatusMsg != value)
                {
                    _StatusMsg = value;
                    OnPropertyChanged(nameof(StatusMsg));
                }
            }
        }

        private string _GateWayMAC = "";
        public string GateWayMAC
        {
            get { return _GateWayMAC; }
            set
            {
                if (_GateWayMAC != value)
                {
                    _GateWayMAC = value;
                    OnPropertyChanged(nameof(GateWayMAC));
                }
            }
        }

        private string _CreateDate = "";
        public string CreateDate
        {
            get { return _CreateDate; }
            set
            {
                if (_CreateDate != value)
                {
                    _CreateDate = value;
                    OnPropertyChanged(nameof(CreateDate));
                }
            }
        }

        private string _GateWayType = "";
        public string GateWayType
        {
            get { return _GateWayType; }
            set
            {
                if (_GateWayType != value)
                {
                    _GateWayType = value;
                    OnPropertyChanged(nameof(GateWayType));
                }
            }
        }

        private string _GateWayName = "";
        public string GateWayName
        {
            get { return _GateWayName; }
            set
            {
                if (_GateWayName != value)
                {
                    _GateWayName = value;
                    OnPropertyChanged(nameof(GateWayName));
                }
            }
        }

        private string _GateWayXPos = "";
        public string GateWayXPos
        {
            get { return _GateWayXPos; }
            set
            {
                if (_GateWayXPos != value)
                {
                    _GateWayXPos = value;
                    OnPropertyChanged(nameof(GateWayXPos));
                }
            }
        }

        private string _GateWayYPos = "";

        public string GateWayYPos
        {
            get { return _GateWayYPos; }
            set
            {
                if (_GateWayYPos != value)
                {
                    _GateWayYPos = value;
                    OnPropertyChanged(nameof(GateWayYPos));
                }
            }
        }

        private string _GateWayGID = "";
        public string GateWayGID
        {
            get { return _GateWayGID; }
            set
            {
                if (_GateWayGID != value)
                {
                    _GateWayGID = value;
                    OnPropertyChanged(nameof(GateWayGID));
                }
            }
        }

        private string _GateWayID = "";

        public string GateWayID
        {
            get { return _GateWayID; }
            set
            {
                if (_GateWayID != value)
                {
                    _GateWayID = value;
                    OnPropertyChanged(nameof(GateWayID));
                }
            }
        }

        private string _GateWayCH = "";
        public string GateWayCH
        {
            get { return _GateWayCH; }
            set
            {
                if (_GateWayCH != value)
                {
                    _GateWayCH = value;
                    OnPropertyChanged(nameof(GateWayCH));
                }
            }
        }

        private string _GateWayIP = "";
        public string GateWayIP
        {
            get { return _GateWayIP; }
            set
            {
                if (_GateWayIP != value)
                {
                    _GateWayIP = value;
                    OnPropertyChanged(nameof(GateWayIP));
                }
            }
        }

        private string _UpdateDate = "";
        public string UpdateDate
        {
            get { return _UpdateDate; }
            set
            {
                if (_UpdateDate != value)
                {
                    _UpdateDate = value;
                    OnPropertyChanged(nameof(UpdateDate));
                }
            }
        }

        private string _GateWayVersion = "";
        public string GateWayVersion
        {
            get { return _GateWayVersion; }
            set
            {
                if (_GateWayVersion != value)
                {
                    _GateWayVersion = value;
                    OnPropertyChanged(nameof(GateWayVersion));
                }
            }
        }

        private string _GateWaySite = "";
        public string GateWaySite
        {
            get { return _GateWaySite; }
            set
            {
                if (_GateWaySite != value)
                {
                    _GateWaySite = value;
                    OnPropertyChanged(nameof(GateWaySite));
                }
            }
        }

        private string _GateWayBuilding = "";
        public string GateWayBuilding
        {
            get { return _GateWayBuilding; }
            set
            {
                if (_GateWayBuilding != value)
                {
                    _GateWayBuilding = value;
                    OnPropertyChanged(nameof(GateWayBuilding));
                }
            }
        }

        private string _GateWayFloor = "";
        public string GateWayFloor
        {
            get { return _GateWayFloor; }
            set
            {
                if (_GateWayFloor != value)
                {
                    _GateWayFloor = value;
                    OnPropertyChanged(nameof(GateWayFloor));
                }
            }
        }

        private string _RecvDate = "";
        public string RecvDate
        {
            get { return _RecvDate; }
            set
            {
                if (_RecvDate != value)
                {
                    _RecvDate = value;
                    OnPropertyChanged(nameof(RecvDate));
                }
            }
        }

        private string _GateWayPlug = "";
        public string GateWayPlug
        {
            get { return _GateWayPlug; }
            set
            {
                if (_GateWayPlug != value)
                {
                    _GateWayPlug = value;
                    OnPropertyChanged(nameof(GateWayPlug));
                }
            }
        }
        #endregion

        /// <summary>
        /// Holds the most recently accepted query result; it can be null, and EventGW_WindowUpdate
        /// skips display updates while it is.
        /// </summary>
        public SOLDERAGatewayDataObject gatewayData
        {
            get { return _gatewayData; }
            set
            {
                if (_gatewayData != value)
                {
                    _gatewayData = value;
                    OnPropertyChanged(nameof(gatewayData));
                }
            }
        }

        private ObservableCollection<MaintenanceDataObject> _recentMaintenance = new ObservableCollection<MaintenanceDataObject>();
        public ObservableCollection<MaintenanceDataObject> RecentMaintenance
        {
            get => _recentMaintenance;
            set
            {
                if (_recentMaintenance != value)
                {
                    _recentMaintenance = value;
                    OnPropertyChanged(nameof(RecentMaintenance));
                }
            }
        }

        /// <summary>
        /// Invoked when the window's visibility changes; becoming visible does not restart the
        /// timer here, OpenForGateway does.
        /// </summary>
        public ICommand WindowVisibilityChangedCommand { get; }
        public ICommand CloseButtonClickCommand { get; }
        public ICommand MaintenanceAddCommand { get; set; }
        

        private EventGWWindow _eventGW_Window;
        /// <summary>
        /// Key of the gateway being shown; replaced by OpenForGateway and by the mac of each
        /// fetched record.
        /// </summary>
        private uint _mac;
        /// <summary>
        /// Location names passed in by the caller; they are copied to the display only when
        /// _floor_id is positive.
        /// </summary>
        internal string _site_name;
        internal string _building_name;
        internal string _floor_name;
        internal string _login_id;

        internal int _site_id;
        internal int _building_id;
        internal int _floor_id;

        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();

        /// <summary>
        /// Only stores the context and wires commands; no query runs until the window loads or
        /// OpenForGateway is called.
        /// </summary>
        public EventGWWindowViewModel(EventGWWindow eventGW_Window, uint mac, string site_name, string building_name, string floor_name, int site_id, int building_id, int floor_id, string login_id)
        {
            _eventGW_Window = eventGW_Window;
            _mac = mac;
            _login_id = login_id;
            _site_name = site_name;
            _building_name = building_name;
            _floor_name = floor_name;

            _site_id = site_id;
            _building_id = building_id;
            _floor_id = floor_id;

            eventGW_Window.Loaded += EventGW_WindowLoaded;

            WindowVisibilityChangedCommand = new RelayCommand(CmdWindowVisibilityChanged);
            CloseButtonClickCommand = new RelayCommand(CmdCloseButtonClick);
            MaintenanceAddCommand = new RelayCommand(CmdMaintenanceAdd);
        }

        /// <summary>
        /// The timer starts even if the first query fails, so a later tick can still fill the
        /// window.
        /// </summary>
        private async void EventGW_WindowLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                await GetEventGWData();
            }
            catch (Exception ex)
            {
                Commons.UpdateLogger.AppError($"EventGW EventGW_WindowLoaded 실패: {ex.Message}");
            }
            Gateway_StartTimer();
        }

        private void CmdWindowVisibilityChanged()
        {
            if (VISI_EventGWWindow != Visibility.Visible)
            {
                // 닫힐 때 정확한 타이머 정지
                StopTimer();
            }
        }

        /// <summary>
        /// Rebinds the view model to another gateway and reuses the same window. Incrementing the
        /// version invalidates any query still in flight for the previous gateway, including ones
        /// started by timer ticks.
        /// </summary>
        internal async Task OpenForGateway(uint mac, string site_name, string building_name, string floor_name, int floor_id)
        {
            try
            {
                _mac = mac;
                _site_name = site_name;
                _building_name = building_name;
                _floor_name = floor_name;
                _floor_id = floor_id;
                _gatewayRequestVersion++;

                // 표시할 데이터를 먼저 채운 뒤 창을 띄운다.
                // (열린 뒤에 데이터를 채우면 재오픈 시 이전 Gateway 정보가 잠깐 보일 수 있음)
                await GetEventGWData();
                // Starts the timer, or restarts it if StopTimer paused it while the window was
                // hidden.
                Gateway_StartTimer();

                // Made visible only after the data is loaded, so the new gateway's values are
                // already in place when the window appears.
                VISI_EventGWWindow = Visibility.Visible;
            }
            catch (Exception ex)
            {
                Commons.UpdateLogger.AppError($"EventGW OpenForGateway 실패: {ex.Message}");
            }
        }

        /// <summary>
        /// The flag ensures Gateway_Work runs once, so the Tick handler is attached a single time;
        /// attaching it again would run two queries per tick.
        /// </summary>
        private void Gateway_StartTimer()
        {
            if (!_gateway_IsTimerTick)
            {
                Gateway_Work();
                _gateway_timer.Start();
                _gateway_IsTimerTick = true;

            }
            else
            {
                _gateway_timer.Start();
            }
        }

        private void StopTimer()
        {
            // The null check covers the state after Dispose, which sets the timer to null.
            if (_gateway_timer != null && _gateway_timer.IsEnabled)
            {
                _gateway_timer.Stop();
            }
        }


        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so the handler and the property updates
        /// it causes run there.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _gateway_timer = new System.Windows.Threading.DispatcherTimer();
        private bool _gateway_IsTimerTick;
        /// <summary>
        /// Incremented only by OpenForGateway; queries compare a captured copy with it after each
        /// await.
        /// </summary>
        private int _gatewayRequestVersion;
        private void Gateway_Work()
        {
            // 정확한 간격으로 작업 실행 설정
            _gateway_timer.Interval = TimeSpan.FromSeconds(2);// Interval 설정
            _gateway_timer.Tick += OnGatewayTimerTick;// 타이머 이벤트 핸들러 설정
        }

        /// <summary>
        /// Each tick starts a new query without waiting for an earlier one to finish; because the
        /// handler is async void, exceptions are caught and logged here.
        /// </summary>
        private async void OnGatewayTimerTick(object sender, EventArgs e)
        {
            try
            {
                await GetEventGWData();
            }
            catch (Exception ex)
            {
                Commons.UpdateLogger.AppError($"EventGW OnGatewayTimerTick 실패: {ex.Message}");
            }
        }


        /// <summary>
        /// Gateway Data를 검색하여 창 정보를 갱신하는 함수
        /// </summary>
        private async Task GetEventGWData()
        {
            // E.g. a query captures version 3, OpenForGateway raises it to 4 during the await, and
            // the stale result is discarded.
            int version = _gatewayRequestVersion;
            var data = await selectQuery_Postgre.GetGatewayDataAsync(_floor_id, _mac);
            if (version != _gatewayRequestVersion)
            {
                return;
            }
            // The result is stored even when it is null, so a gateway that is not found leaves
            // gatewayData null.
            gatewayData = data;
            await EventGW_WindowUpdate();
        }

        /// <summary>
        /// Replaces the whole collection, which raises one change notification for the list rather
        /// than per item.
        /// </summary>
        internal async Task GetRecentMaintenanceData(uint mac, string device_type)
        {
            RecentMaintenance = await selectQuery_Postgre.GetRecentMaintenanceDataAsync(mac, device_type);
        }

        internal async Task EventGW_WindowUpdate()
        {
            if (gatewayData != null)
            {
                // A second version check is needed because the maintenance query is another await,
                // during which the gateway can change or gatewayData can be set to null.
                int version = _gatewayRequestVersion;
                await GetRecentMaintenanceData(gatewayData.mac, gatewayData.type);
                if (version != _gatewayRequestVersion || gatewayData == null)
                {
                    return;
                }

                // Adopts the record's mac so later ticks query the same gateway.
                _mac = gatewayData.mac;
                GateWayMAC = gatewayData.mac.ToString();

                // Parsing uses the current culture; if it fails, the previously shown date stays
                // in place.
                if (DateTime.TryParse(gatewayData.create_date, out DateTime cdate))
                {
                    CreateDate = cdate.ToString("yyyy-MM-dd");
                }

                GateWayType = gatewayData.type.ToString();
                GateWayName = gatewayData.name.ToString();
                GateWayXPos = gatewayData.x_pos.ToString();
                GateWayYPos = gatewayData.y_pos.ToString();
                GateWayGID = gatewayData.gid.ToString();
                GateWayID = gatewayData.id.ToString();
                GateWayCH = gatewayData.ch.ToString();
                GateWayIP = gatewayData.ip_addr.ToString();

                if (DateTime.TryParse(gatewayData.update_date, out DateTime udate))
                {
                    UpdateDate = udate.ToString("yyyy-MM-dd HH:mm:ss");
                }
                GateWayVersion = gatewayData.ver.ToString();

                // With a floor id of zero or less, the location fields keep their previous values.
                if (_floor_id > 0)
                {
                    GateWaySite = _site_name;
                    GateWayBuilding = _building_name;
                    GateWayFloor = _floor_name;
                }

                if (DateTime.TryParse(gatewayData.recv_date, out DateTime rdate))
                {
                    RecvDate = rdate.ToString("yyyy-MM-dd HH:mm:ss");
                }
                GateWayPlug = gatewayData.plug.ToString();
            }
        }

        private MaintenanceEditWindow maintenanceEditWindow;
        private MaintenanceEditWindowViewModel maintenanceEditWindowViewModel;
        private void CmdMaintenanceAdd()
        {
            // Allows one editor at a time; the Closed handler clears the reference so the next
            // command can create a new window.
            if (maintenanceEditWindow == null || !maintenanceEditWindow.IsLoaded)
            {
                maintenanceEditWindow = new MaintenanceEditWindow();

                // The editor receives this view model and the login id along with its window.
                maintenanceEditWindowViewModel = new MaintenanceEditWindowViewModel(this, maintenanceEditWindow, _login_id);
                maintenanceEditWindow.DataContext = maintenanceEditWindowViewModel;

                maintenanceEditWindow.Topmost = true;
                maintenanceEditWindow.Closed += (s, e) => { maintenanceEditWindow = null; };
                // ShowDialog blocks this command until the editor is closed.
                maintenanceEditWindow.ShowDialog();
            }
            else
            {
                MessageBoxWindow custommsg = new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.");
                custommsg.ShowDialog();
            }

        }

        private void CmdCloseButtonClick()
        {
            // Hides the window only when the application's main window is a MainWindow whose
            // DataContext is a MainWindowViewModel; otherwise the click does nothing.
            if (System.Windows.Application.Current.MainWindow is MainWindow mainWindow && mainWindow.DataContext is MainWindowViewModel mainViewModel)
            {
                VISI_EventGWWindow = Visibility.Hidden;
            }
        }

        public void Dispose()
        {
            // 타이머 정지 및 리소스 해제
            StopTimer();
            // Detaching the handler before dropping the timer means a tick can no longer query
            // after disposal.
            _gateway_timer.Tick -= OnGatewayTimerTick;
            _gateway_timer = null;
            // Resetting the flag records that no Tick handler is attached.
            _gateway_IsTimerTick = false; // 상태 초기화

            _eventGW_Window.MouseLeftButtonDown -= _eventGW_Window.Window_MouseLeftButtonDown;
            _eventGW_Window.Loaded -= EventGW_WindowLoaded;
        }
    }
}
