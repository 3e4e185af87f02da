/*
 * Shows details of one added device identified by a MAC number. On window load, and every two
 * seconds while the panel is visible, it queries node data for the current floor and MAC, then
 * that device's recent maintenance records, and copies the results into bindable text properties.
 * OpenForAddition retargets the same view model to another device. A request version counter makes
 * loads started for the old device drop their results. The close command collapses the panel, and
 * a visibility change to anything but Visible stops the timer. Dispose detaches the timer and
 * window handlers.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.Views.Windows;

namespace BraveTor.ViewModels.Windows
{
    /// <summary>
    /// Constructed with the window, the initial device, its location names and ids, and the login
    /// id that is later handed to the maintenance editor.
    /// </summary>
    class EventAdditionWindowViewModel : NotifyPropertyChanged
    {
        #region Collections
        private ObservableCollection<MaintenanceDataObject> _recentMaintenance = new ObservableCollection<MaintenanceDataObject>();
        public ObservableCollection<MaintenanceDataObject> RecentMaintenance
        {
            get => _recentMaintenance;
            set
            {
                if (_recentMaintenance != value)
                {
                    _recentMaintenance = value;
                    OnPropertyChanged("RecentMaintenance");
                }
            }
        }
        #endregion
        #region Fields
        private string _StatusMsg = "";
        public string StatusMsg
        {
            get { return _StatusMsg; }
            set
            {
                if (_StatusMsg != value)
                {
                    _StatusMsg = value;
                    OnPropertyChanged("StatusMsg");
                }
            }
        }

        private string _AdditionMAC = "";
        public string AdditionMAC
        {
            get => _AdditionMAC;
            set
            {
                if (_AdditionMAC != value)
                {
                    _AdditionMAC = value;
                    OnPropertyChanged("AdditionMAC");
                }
            }
        }

        private string _CreateDate = "";
        public string CreateDate
        {
            get => _CreateDate;
            set
            {
                if (_CreateDate != value)
                {
                    _CreateDate = value;
                    OnPropertyChanged("CreateDate");
                }
            }
        }

        private string _AdditionType = "";
        public string AdditionType
        {
            get => _AdditionType;
            set
            {
                if (_AdditionType != value)
                {
                    _AdditionType = value;
                    OnPropertyChanged("AdditionType");
                }
            }
        }

        private string _AdditionName = "";
        public string AdditionName
        {
            get => _AdditionName;
            set
            {
                if (_AdditionName != value)
                {
                    _AdditionName = value;
                    OnPropertyChanged("AdditionName");
                }
            }
        }

        private string _RecvDate = "";
        public string RecvDate
        {
            get => _RecvDate;
            set
            {
                if (_RecvDate != value)
                {
                    _RecvDate = value;
                    OnPropertyChanged("RecvDate");
                }
            }
        }

        private string _AdditionSite = "";
        public string AdditionSite
        {
            get => _AdditionSite;
            set
            {
                if (_AdditionSite != value)
                {
                    _AdditionSite = value;
                    OnPropertyChanged("AdditionSite");
                }
            }
        }

        private string _AdditionBuilding = "";
        public string AdditionBuilding
        {
            get => _AdditionBuilding;
            set
            {
                if (_AdditionBuilding != value)
                {
                    _AdditionBuilding = value;
                    OnPropertyChanged("AdditionBuilding");
                }
            }
        }

        private string _AdditionFloor = "";
        public string AdditionFloor
        {
            get => _AdditionFloor;
            set
            {
                if (_AdditionFloor != value)
                {
                    _AdditionFloor = value;
                    OnPropertyChanged("AdditionFloor");
                }
            }
        }

        /// <summary>
        /// The default value is Visible (the first member of the enum), so the panel shows until
        /// the close command collapses it.
        /// </summary>
        private Visibility _VISI_EventAdditionWindow;
        public Visibility VISI_EventAdditionWindow
        {
            get { return _VISI_EventAdditionWindow; }
            set
            {
                if (_VISI_EventAdditionWindow != value)
                {
                    _VISI_EventAdditionWindow = value;
                    OnPropertyChanged("VISI_EventAdditionWindow");
                }
            }
        }

        /// <summary>
        /// Replaced by each accepted query result, which may be null. The setter raises a change
        /// even when the same instance is assigned again.
        /// </summary>
        private SOLDERAAdditionDeviceDataObject _additionData;
        public SOLDERAAdditionDeviceDataObject additionData
        {
            get => _additionData;
            set
            {
                _additionData = value;
                OnPropertyChanged("additionData");
            }
        }
        #endregion
        #region Instance
        SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        EventAdditionWindow _eventAddition_Window;
        /// <summary>
        /// Key for the node query. OpenForAddition sets it, and each successful update copies the
        /// MAC back from the returned data.
        /// </summary>
        private uint _mac;
        internal string _site_name;
        internal string _building_name;
        internal string _floor_name;
        internal string _login_id;
        /// <summary>
        /// _site_id and _building_id are set only by the constructor; OpenForAddition leaves them
        /// unchanged.
        /// </summary>
        internal int _site_id;
        internal int _building_id;
        internal int _floor_id;
        /// <summary>
        /// Ticks every two seconds once configured. Stopped and started again as the panel is
        /// hidden and reopened.
        /// </summary>
        private DispatcherTimer _addition_timer = new DispatcherTimer();
        /// <summary>
        /// Stays false until Addition_Work has configured the timer, so the tick handler is
        /// attached only once however often the timer is restarted.
        /// </summary>
        private bool _addition_IsTimerTick;
        /// <summary>
        /// Raised by OpenForAddition, so a load that started for the previous device drops its
        /// result.
        /// </summary>
        private int _additionRequestVersion;
        private MaintenanceEditWindow maintenanceEditWindow;
        private MaintenanceEditWindowViewModel maintenanceEditWindowViewModel;
        #endregion
        #region Command
        public ICommand WindowVisibilityChangedCommand { get; }
        public ICommand CloseButtonClickCommand { get; }
        public ICommand MaintenanceAddCommand { get; set; }
        #endregion
        #region Constructor
        public EventAdditionWindowViewModel(EventAdditionWindow eventAddition_Window, uint mac, string site_name, string building_name, string floor_name, int site_id, int building_id, int floor_id, string login_id)
        {
            _eventAddition_Window = eventAddition_Window;
            _mac = mac;
            _login_id = login_id;
            _site_name = site_name;
            _building_name = building_name;
            _floor_name = floor_name;
            _site_id = site_id;
            _building_id = building_id;
            _floor_id = floor_id;

            // The first load waits for the window's Loaded event rather than running in the
            // constructor.
            eventAddition_Window.Loaded += EventAddition_WindowLoaded;
            WindowVisibilityChangedCommand = new RelayCommand(CmdWindowVisibilityChanged);
            CloseButtonClickCommand = new RelayCommand(CmdCloseButtonClick);
            MaintenanceAddCommand = new RelayCommand(CmdMaintenanceAdd);
        }
        #endregion
        #region DB_Methods
        /// <summary>
        /// A failed first load is only logged. The timer starts regardless, so later ticks retry
        /// the query.
        /// </summary>
        private async void EventAddition_WindowLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                await GetEventAdditionData();
            }
            catch (Exception ex)
            {
                UpdateLogger.AppError("EventAddition EventAddition_WindowLoaded 실패: " + ex.Message);
            }
            Addition_StartTimer();
        }

        /// <summary>
        /// Hiding the panel stops polling. Reopening through OpenForAddition starts the timer
        /// again.
        /// </summary>
        private void CmdWindowVisibilityChanged()
        {
            if (VISI_EventAdditionWindow != Visibility.Visible)
            {
                StopTimer();
            }
        }

        /// <summary>
        /// Reuses this view model and window for another device instead of creating new ones.
        /// </summary>
        internal async Task OpenForAddition(uint mac, string site_name, string building_name, string floor_name, int floor_id)
        {
            try
            {
                _mac = mac;
                _site_name = site_name;
                _building_name = building_name;
                _floor_name = floor_name;
                _floor_id = floor_id;
                // Raised before the query, so any load still in flight for the previous device
                // sees a different version and discards its data.
                _additionRequestVersion++;

                await GetEventAdditionData();
                Addition_StartTimer();

                // The panel becomes visible only after the first load for the new device finishes.
                // An exception before this point is logged and leaves visibility as it was.
                VISI_EventAdditionWindow = Visibility.Visible;
            }
            catch (Exception ex)
            {
                UpdateLogger.AppError("EventAddition OpenForAddition 실패: " + ex.Message);
            }
        }

        /// <summary>
        /// The first call configures and starts the timer. Later calls only restart it, because the
        /// interval and handler are already in place.
        /// </summary>
        private void Addition_StartTimer()
        {
            if (_addition_IsTimerTick == false)
            {
                Addition_Work();
                _addition_timer.Start();
                _addition_IsTimerTick = true;
                return;
            }
            _addition_timer.Start();
        }

        private void StopTimer()
        {
            if (_addition_timer != null && _addition_timer.IsEnabled)
            {
                _addition_timer.Stop();
            }
        }

        /// <summary>
        /// Sets the two-second interval and attaches the tick handler. Its only caller runs it
        /// once, guarded by _addition_IsTimerTick.
        /// </summary>
        private void Addition_Work()
        {
            _addition_timer.Interval = TimeSpan.FromSeconds(2);
            _addition_timer.Tick += OnAdditionTimerTick;
        }

        /// <summary>
        /// Errors are logged per tick, so one failed query does not stop polling.
        /// </summary>
        private async void OnAdditionTimerTick(object sender, EventArgs e)
        {
            try
            {
                await GetEventAdditionData();
            }
            catch (Exception ex)
            {
                UpdateLogger.AppError("EventAddition OnAdditionTimerTick 실패: " + ex.Message);
            }
        }

        /// <summary>
        /// For example, a tick captures version 3, OpenForAddition raises it to 4 while the query
        /// runs, and the tick's result is discarded so it cannot overwrite the new device's data.
        /// </summary>
        private async Task GetEventAdditionData()
        {
            int version = _additionRequestVersion;
            var data = await selectQuery_Postgre.GetAdditionNodeDataAsync(_floor_id, _mac);
            if (version != _additionRequestVersion)
            {
                return;
            }
            additionData = data;
            await EventAddition_WindowUpdate();
        }

        /// <summary>
        /// Replaces RecentMaintenance with the list the query returns for this MAC and device type.
        /// </summary>
        internal async Task GetRecentMaintenanceData(uint mac, string device_type)
        {
            RecentMaintenance = await selectQuery_Postgre.GetRecentMaintenanceDataAsync(mac, device_type);
        }

        /// <summary>
        /// Null data leaves all the displayed values unchanged.
        /// </summary>
        internal async Task EventAddition_WindowUpdate()
        {
            if (additionData != null)
            {
                int version = _additionRequestVersion;
                await GetRecentMaintenanceData(additionData.mac, additionData.type);
                // additionData is checked again because another load may have assigned null, or
                // retargeted the view model, during the await.
                if (version != _additionRequestVersion || additionData == null)
                {
                    return;
                }

                _mac = additionData.mac;
                // uint.ToString gives the decimal form of the MAC number.
                AdditionMAC = additionData.mac.ToString();
                DateTime create_date;
                // An unparsable or null create_date clears the field rather than keeping the old
                // value. The same applies to recv_date, type and name below.
                if (DateTime.TryParse(additionData.create_date, out create_date))
                {
                    CreateDate = create_date.ToString("yyyy-MM-dd");
                }
                else
                {
                    CreateDate = "";
                }
                DateTime recv_date;
                if (DateTime.TryParse(additionData.recv_date, out recv_date))
                {
                    RecvDate = recv_date.ToString("yyyy-MM-dd HH:mm:ss");
                }
                else
                {
                    RecvDate = "";
                }
                if (additionData.type != null)
                {
                    AdditionType = additionData.type;
                }
                else
                {
                    AdditionType = "";
                }
                if (additionData.name != null)
                {
                    AdditionName = additionData.name;
                }
                else
                {
                    AdditionName = "";
                }
                // Without a positive floor id, the three location fields keep their previous
                // values.
                if (_floor_id > 0)
                {
                    AdditionSite = _site_name;
                    AdditionBuilding = _building_name;
                    AdditionFloor = _floor_name;
                }
            }
        }

        private void CmdMaintenanceAdd()
        {
            if (maintenanceEditWindow == null || maintenanceEditWindow.IsLoaded == false)
            {
                maintenanceEditWindow = new MaintenanceEditWindow();
                // Passes this view model and the login id to the editor.
                maintenanceEditWindowViewModel = new MaintenanceEditWindowViewModel(this, maintenanceEditWindow, _login_id);
                maintenanceEditWindow.DataContext = maintenanceEditWindowViewModel;
                maintenanceEditWindow.Topmost = true;
                maintenanceEditWindow.Closed += (s, e) =>
                {
                    maintenanceEditWindow = null;
                };
                // ShowDialog blocks until the editor closes. The Closed handler then resets the
                // field, so the next click opens a fresh editor.
                maintenanceEditWindow.ShowDialog();
                return;
            }
            else
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "");
                messageBoxWindow.ShowDialog();
            }
        }

        private void CmdCloseButtonClick()
        {
            // Collapses the panel only when the application's main window is a MainWindow whose
            // DataContext is a MainWindowViewModel. Otherwise the click does nothing.
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            if (mainWindow != null)
            {
                if (mainWindow.DataContext is MainWindowViewModel mainWindowViewModel)
                {
                    VISI_EventAdditionWindow = Visibility.Collapsed;
                }
            }
        }
        #endregion

        /// <summary>
        /// Undoes the subscriptions made on the timer and the window and leaves the timer field
        /// null.
        /// </summary>
        public void Dispose()
        {
            StopTimer();

            // Timer 이벤트 핸들러 해제
            _addition_timer.Tick -= OnAdditionTimerTick;
            _addition_timer = null;
            _addition_IsTimerTick = false;

            // 창 드래그 이벤트 해제
            _eventAddition_Window.MouseLeftButtonDown -= _eventAddition_Window.Window_MouseLeftButtonDown;

            // 창 로드 이벤트 해제
            _eventAddition_Window.Loaded -= EventAddition_WindowLoaded;
        }
    }
}
