/*
 * Backs a window that lists tags under one area scope, loads them from PostgreSQL through
 * SelectQuery_Postgre, and opens message-sending dialogs for one row or for the whole scope. Each
 * constructor sets root_level, root_id, search_type and Title from its own inputs, wires the two
 * commands and leaves loading to the window's Loaded event. GetDevices fetches rows with the
 * current sortQuery, gives each row a send command and updates Total. Column header clicks go
 * through CmdListOrderChange, which rewrites sortQuery from per-column direction flags and
 * reloads, so the sort state lives only in this instance and starts unsorted for every new window.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using BraveTor.Commons;
using BraveTor.Views;
using BraveTor.ViewModels.Pages;
using BraveTor.Views.Windows;
using BraveTor.Models;
using BraveTor.DataBaseQueryBuilding;

namespace BraveTor.ViewModels.Windows
{
    /// <summary>
    /// One instance serves one window, and the window reference passed to any constructor is the
    /// one whose Loaded event triggers the first query.
    /// </summary>
    public class TagUserListWindowViewModel : NotifyPropertyChanged
    {
        private string _Title;
        public string Title
        {
            get { return _Title; }
            set
            {
                if (_Title != value)
                {
                    _Title = value;
                    OnPropertyChanged("Title");
                }
            }
        }


        /// <summary>
        /// Starts as an empty collection so bindings have a list before the first load completes.
        /// GetDevices replaces the whole instance rather than filling it, so the setter's reference
        /// check passes and Devices is raised on every reload.
        /// </summary>
        private ObservableCollection<TagUserListDataObject> _devices = new ObservableCollection<TagUserListDataObject>();
        public ObservableCollection<TagUserListDataObject> Devices
        {
            get { return _devices; }
            set
            {
                if (_devices != value)
                {
                    _devices = value;
                    OnPropertyChanged("Devices");
                }
            }
        }
        /// <summary>
        /// Selection slot for the list; it raises PropertyChanged only when a different row object
        /// is assigned, so reselecting the same row is silent.
        /// </summary>
        private TagUserListDataObject _selectedDevice;
        public TagUserListDataObject SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                if (_selectedDevice != value)
                {
                    _selectedDevice = value;
                    OnPropertyChanged("SelectedDevice");
                }
            }
        }

        /// <summary>
        /// Row count from the last load. Unlike the other setters here, it raises PropertyChanged
        /// even when the value is unchanged, e.g. a reload that again returns 12 rows still
        /// notifies.
        /// </summary>
        private int _total = 0;
        public int Total
        {
            get { return _total; }
            set
            {
                _total = value;
                OnPropertyChanged("Total");
            }
        }

        // Commands
        public ICommand DeviceChangedCommand { get; set; }
        /// <summary>
        /// Takes the column number as a string, such as "3" for the receive date column;
        /// CmdListOrderChange converts it and maps it to a sort column.
        /// </summary>
        public ICommand ListOrderChangeCommand { get; set; }
        /// <summary>
        /// Sends to the window's whole scope, as opposed to the per-row MessageSendCommand that
        /// GetDevices attaches to each row.
        /// </summary>
        public ICommand AllMessageSendCommand { get; set; }

        // local variables
        SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        /// <summary>
        /// Filter value from the constructor's type argument, passed unchanged to every tag query
        /// this instance makes.
        /// </summary>
        string search_type = "";
        /// <summary>
        /// Sort fragment handed to the query as-is. It stays empty until a column header is used,
        /// and once set it always has the form " column asc, " or " column desc, " with a trailing
        /// comma and space.
        /// </summary>
        string sortQuery = "";

        private TagUserListWindow _tagUserListWindow = null;
        /// <summary>
        /// Used for its TcpAsyncClient, which both message dialogs receive.
        /// </summary>
        internal MainWindowViewModel _mainWindowViewModel = null;

        /// <summary>
        /// Scope of the list; root_level and root_id are sent together to the tag query and to the
        /// bulk message dialog, so they must always describe the same area.
        /// </summary>
        int root_level = 0;
        int root_id = 0;

        /// <summary>
        /// Builds the title from site and building names according to level. The level and id are
        /// stored as given, and the names are only used for the title.
        /// </summary>
        public TagUserListWindowViewModel(TagUserListWindow tagUserListWindow, MainWindowViewModel mainWindowViewModel, int level, int id, string site_name, string building_name, string type)
        {
            _tagUserListWindow = tagUserListWindow;
            _mainWindowViewModel = mainWindowViewModel;
            search_type = type;

            root_level = level;
            root_id = id;

            // Admin and Site both show only the site name, Building appends the building name, and
            // any other level matches no branch and leaves Title null.
            if (root_level == AreaLevel.Admin)
                Title = "TAG 목록 (" + site_name + ")";
            else if (root_level == AreaLevel.Site)
                Title = "TAG 목록 (" + site_name + ")";
            else if (root_level == AreaLevel.Building)
                Title = "TAG 목록 (" + site_name + " 〉 " + building_name + ")";

            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);
            AllMessageSendCommand = new RelayCommand(CmdAllMessageSend);

            // The query waits for Loaded rather than running in the constructor; every constructor
            // subscribes this same handler.
            tagUserListWindow.Loaded += TagUserListWindow_Loaded;
        }

        /// <summary>
        /// Variant for callers that already have one display name for the scope; level is stored
        /// without any check against the AreaLevel values.
        /// </summary>
        public TagUserListWindowViewModel(TagUserListWindow tagUserListWindow, MainWindowViewModel mainWindowViewModel, int level, int id, string root_name, string type)
        {
            _tagUserListWindow = tagUserListWindow;
            _mainWindowViewModel = mainWindowViewModel;
            search_type = type;

            root_level = level;
            root_id = id;

            Title = "TAG 목록 (" + root_name + ")";

            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);
            AllMessageSendCommand = new RelayCommand(CmdAllMessageSend);

            tagUserListWindow.Loaded += TagUserListWindow_Loaded;
        }

        /// <summary>
        /// Copies the main view model, level and id from the monitoring page's state instead of
        /// taking them as arguments, so this window follows whatever scope that page has when it is
        /// opened.
        /// </summary>
        public TagUserListWindowViewModel(TagUserListWindow tagUserListWindow, MonitoringPageViewModel_Total monitoringPageViewModel_Total, string type)
        {
            _tagUserListWindow = tagUserListWindow;
            _mainWindowViewModel = monitoringPageViewModel_Total.mainWindowViewModel;

            root_level = monitoringPageViewModel_Total.ROOT_LEVEL;
            root_id = monitoringPageViewModel_Total.root_id;

            search_type = type;

            // Site shows the site name only, Building appends the building name, and every other
            // level, floor included, appends both building and floor names.
            if (root_level == AreaLevel.Site)
                Title = "TAG 목록 (" + monitoringPageViewModel_Total.SITE_NAME + ")";
            else if (root_level == AreaLevel.Building)
                Title = "TAG 목록 (" + monitoringPageViewModel_Total.SITE_NAME + " > " + monitoringPageViewModel_Total.BUILDING_NAME + ")";
            else
                Title = "TAG 목록 (" + monitoringPageViewModel_Total.SITE_NAME + " > " + monitoringPageViewModel_Total.BUILDING_NAME + " > " + monitoringPageViewModel_Total.FLOOR_NAME + ")";
            
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);
            AllMessageSendCommand = new RelayCommand(CmdAllMessageSend);

            tagUserListWindow.Loaded += TagUserListWindow_Loaded;
        }

        /// <summary>
        /// Gateway variant. The id comes from parsing mac as a decimal integer: "1024" gives
        /// root_id 1024, a null string gives 0, and text that is not a decimal integer makes
        /// Convert.ToInt32 throw FormatException before the window is shown.
        /// </summary>
        public TagUserListWindowViewModel(TagUserListWindow tagUserListWindow, MainWindowViewModel mainWindowViewModel, string mac, string name, string type)
        {
            _tagUserListWindow = tagUserListWindow;
            _mainWindowViewModel = mainWindowViewModel;
            search_type = type;

            root_level = AreaLevel.Gateway;
            root_id = Convert.ToInt32(mac);

            Title = "TAG 목록 (" + name + ")";

            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);
            AllMessageSendCommand = new RelayCommand(CmdAllMessageSend);

            tagUserListWindow.Loaded += TagUserListWindow_Loaded;
        }

        /// <summary>
        /// The handler is never removed, so each time the window raises Loaded the list is queried
        /// again with the current sort.
        /// </summary>
        private void TagUserListWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            GetDevices();
        }

        /// <summary>
        /// async void, so callers do not wait for it; Devices, the row commands and Total change
        /// later, on the UI context, when the query completes.
        /// </summary>
        async void GetDevices()
        {            
            // The query result replaces Devices outright, so earlier row objects and the commands
            // attached to them are dropped with the old collection.
            Devices = await selectQuery_Postgre.GetTagUserDataListAsync(root_id, root_level, search_type, sortQuery);
            
            // Row commands are attached here because the rows arrive straight from the query
            // without one; CmdMessageSend receives whatever int the view binds as each row's
            // command parameter.
            for (int i = 0; i < Devices.Count; i++)
            {
                Devices[i].MessageSendCommand = new RelayCommand<int>(CmdMessageSend);
            }
            
            // Set after the commands are attached, so an empty result gives Total 0 and no loop
            // iterations.
            Total = Devices.Count;            
        }

        /// <summary>
        /// Passes this window's root_level and root_id, so the dialog addresses the same scope the
        /// list shows. ShowDialog blocks here until the dialog closes, and Topmost keeps it above
        /// the list window.
        /// </summary>
        private void CmdAllMessageSend()
        {
            var messageSendWindow = new TagMessageSendWindow();
            var messageSendWindowViewModel = new TagMessageSendWindowViewModel(messageSendWindow, _mainWindowViewModel.TcpAsyncClient, root_level, root_id);            

            messageSendWindow.DataContext = messageSendWindowViewModel;
            messageSendWindow.Topmost = true;
            messageSendWindow.ShowDialog();
        }

        /// <summary>
        /// Single-row variant: it passes a fixed level of 5 with the row's int parameter as the id,
        /// instead of this window's level and id.
        /// </summary>
        private void CmdMessageSend(int para)
        {            
            var messageSendWindow = new TagMessageSendWindow();
            var messageSendWindowViewModel = new TagMessageSendWindowViewModel(messageSendWindow, _mainWindowViewModel.TcpAsyncClient, 5, para);

            messageSendWindow.DataContext = messageSendWindowViewModel;
            messageSendWindow.Topmost = true;
            messageSendWindow.ShowDialog();
        }

        /// <summary>
        /// One direction flag per sortable column, true when that column's last sort was ascending.
        /// At most one flag can be true, because every case clears all the others.
        /// </summary>
        bool _isAscending_MacColumn = false;
        bool _isAscending_NameColumn = false;
        bool _isAscending_RecvDateColumn = false;
        bool _isAscending_BatteryColumn = false;
        bool _isAscending_WorkerColumn = false;
        bool _isAscending_WorkerTypeColumn = false;
        bool _isAscending_InOutColumn = false;
        bool _isAscending_AccelColumn = false;
        bool _isAscending_AlarmColumn = false;
        bool _isAscending_WorkerPhoneColumn = false;
        /// <summary>
        /// Maps column numbers 1 to 10 to mac, name, recv_date, bat, worker, worker_type, inout,
        /// accel, alarm_code and phone, then reloads. A number outside 1 to 10 leaves sortQuery as
        /// it was; a null parameter converts to 0 and takes that path, and non-numeric text throws
        /// FormatException.
        /// </summary>
        private void CmdListOrderChange(string parameter)
        {
            switch (Convert.ToInt32(parameter))
            {
                case 1:
                    // A false flag covers both "never sorted" and "last sorted descending", so a
                    // column clicked for the first time always sorts ascending.
                    if (_isAscending_MacColumn)     // 오름차순 이면
                    {
                        _isAscending_MacColumn = false;
                        sortQuery = " mac desc, ";
                    }
                    else                            // 내림차순 이면
                    {
                        _isAscending_MacColumn = true;
                        sortQuery = " mac asc, ";
                    }

                    // Clearing the other flags makes a column that was left and then clicked again
                    // start ascending: name, then mac, then name gives " name asc, " the second
                    // time too.
                    _isAscending_NameColumn = false;
                    _isAscending_RecvDateColumn = false;
                    _isAscending_BatteryColumn = false;
                    _isAscending_WorkerColumn = false;
                    _isAscending_WorkerTypeColumn = false;
                    _isAscending_InOutColumn = false;
                    _isAscending_AccelColumn = false;
                    _isAscending_AlarmColumn = false;
                    _isAscending_WorkerPhoneColumn = false;

                    break;
                case 2:
                    if (_isAscending_NameColumn)     // 오름차순 이면
                    {
                        _isAscending_NameColumn = false;
                        sortQuery = " name desc, ";
                    }
                    else                            // 내림차순 이면
                    {
                        _isAscending_NameColumn = true;
                        sortQuery = " name asc, ";
                    }

                    _isAscending_MacColumn = false;
                    _isAscending_RecvDateColumn = false;
                    _isAscending_BatteryColumn = false;
                    _isAscending_WorkerColumn = false;
                    _isAscending_WorkerTypeColumn = false;
                    _isAscending_InOutColumn = false;
                    _isAscending_AccelColumn = false;
                    _isAscending_AlarmColumn = false;
                    _isAscending_WorkerPhoneColumn = false;

                    break;
                case 3:
                    // recv_date follows the same toggle as the other columns; the first click
                    // sorts the oldest receive time first when the column holds dates.
                    if (_isAscending_RecvDateColumn)     // 오름차순 이면
                    {
                        _isAscending_RecvDateColumn = false;
                        sortQuery = " recv_date desc, ";
                    }
                    else                            // 내림차순 이면
                    {
                        _isAscending_RecvDateColumn = true;
                        sortQuery = " recv_date asc, ";
                    }

                    _isAscending_MacColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_BatteryColumn = false;
                    _isAscending_WorkerColumn = false;
                    _isAscending_WorkerTypeColumn = false;
                    _isAscending_InOutColumn = false;
                    _isAscending_AccelColumn = false;
                    _isAscending_AlarmColumn = false;
                    _isAscending_WorkerPhoneColumn = false;

                    break;
                case 4:
                    // Worked case for column 4: the flag starts false, so the first click gives "
                    // bat asc, " and sets it true, the second click gives " bat desc, " and sets
                    // it false, and a third click returns to ascending.
                    if (_isAscending_BatteryColumn)     // 오름차순 이면
                    {
                        _isAscending_BatteryColumn = false;
                        sortQuery = " bat desc, ";
                    }
                    else                            // 내림차순 이면
                    {
                        _isAscending_BatteryColumn = true;
                        sortQuery = " bat asc, ";
                    }

                    _isAscending_MacColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_RecvDateColumn = false;
                    _isAscending_WorkerColumn = false;
                    _isAscending_WorkerTypeColumn = false;
                    _isAscending_InOutColumn = false;
                    _isAscending_AccelColumn = false;
                    _isAscending_AlarmColumn = false;
                    _isAscending_WorkerPhoneColumn = false;

                    break;

                case 5:
                    if (_isAscending_WorkerColumn)     // 오름차순 이면
                    {
                        _isAscending_WorkerColumn = false;
                        sortQuery = " worker desc, ";
                    }
                    else                            // 내림차순 이면
                    {
                        _isAscending_WorkerColumn = true;
                        sortQuery = " worker asc, ";
                    }

                    _isAscending_MacColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_RecvDateColumn = false;
                    _isAscending_BatteryColumn = false;
                    _isAscending_WorkerTypeColumn = false;
                    _isAscending_InOutColumn = false;
                    _isAscending_AccelColumn = false;
                    _isAscending_AlarmColumn = false;
                    _isAscending_WorkerPhoneColumn = false;

                    break;
                case 6:
                    if (_isAscending_WorkerTypeColumn)     // 오름차순 이면
                    {
                        _isAscending_WorkerTypeColumn = false;
                        sortQuery = " worker_type desc, ";
                    }
                    else                            // 내림차순 이면
                    {
                        _isAscending_WorkerTypeColumn = true;
                        sortQuery = " worker_type asc, ";
                    }

                    _isAscending_MacColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_RecvDateColumn = false;
                    _isAscending_BatteryColumn = false;
                    _isAscending_WorkerColumn = false;
                    _isAscending_InOutColumn = false;
                    _isAscending_AccelColumn = false;
                    _isAscending_AlarmColumn = false;
                    _isAscending_WorkerPhoneColumn = false;

                    break;
                case 7:
                    // Column 7 sorts on inout and column 8 on accel; both toggle exactly as the
                    // cases above.
                    if (_isAscending_InOutColumn)     // 오름차순 이면
                    {
                        _isAscending_InOutColumn = false;
                        sortQuery = " inout desc, ";
                    }
                    else                            // 내림차순 이면
                    {
                        _isAscending_InOutColumn = true;
                        sortQuery = " inout asc, ";
                    }

                    _isAscending_MacColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_RecvDateColumn = false;
                    _isAscending_BatteryColumn = false;
                    _isAscending_WorkerColumn = false;
                    _isAscending_WorkerTypeColumn = false;                    
                    _isAscending_AccelColumn = false;
                    _isAscending_AlarmColumn = false;
                    _isAscending_WorkerPhoneColumn = false;

                    break;
                case 8:
                    if (_isAscending_AccelColumn)     // 오름차순 이면
                    {
                        _isAscending_AccelColumn = false;
                        sortQuery = " accel desc, ";
                    }
                    else                            // 내림차순 이면
                    {
                        _isAscending_AccelColumn = true;
                        sortQuery = " accel asc, ";
                    }

                    _isAscending_MacColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_RecvDateColumn = false;
                    _isAscending_BatteryColumn = false;
                    _isAscending_WorkerColumn = false;
                    _isAscending_WorkerTypeColumn = false;
                    _isAscending_InOutColumn = false;                    
                    _isAscending_AlarmColumn = false;
                    _isAscending_WorkerPhoneColumn = false;

                    break;
                case 9:
                    // Header 9 sorts on alarm_code, so the order follows the stored code values,
                    // not any displayed alarm text.
                    if (_isAscending_AlarmColumn)     // 오름차순 이면
                    {
                        _isAscending_AlarmColumn = false;
                        sortQuery = " alarm_code desc, ";
                    }
                    else                            // 내림차순 이면
                    {
                        _isAscending_AlarmColumn = true;
                        sortQuery = " alarm_code asc, ";
                    }

                    _isAscending_MacColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_RecvDateColumn = false;
                    _isAscending_BatteryColumn = false;
                    _isAscending_WorkerColumn = false;
                    _isAscending_WorkerTypeColumn = false;
                    _isAscending_InOutColumn = false;
                    _isAscending_AccelColumn = false;                    
                    _isAscending_WorkerPhoneColumn = false;

                    break;
                case 10:
                    // Header 10 sorts on phone; this last case needs no reset of its own flag
                    // because the toggle above already set it.
                    if (_isAscending_WorkerPhoneColumn)     // 오름차순 이면
                    {
                        _isAscending_WorkerPhoneColumn = false;
                        sortQuery = " phone desc, ";
                    }
                    else                            // 내림차순 이면
                    {
                        _isAscending_WorkerPhoneColumn = true;
                        sortQuery = " phone asc, ";
                    }

                    _isAscending_MacColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_RecvDateColumn = false;
                    _isAscending_BatteryColumn = false;
                    _isAscending_WorkerColumn = false;
                    _isAscending_WorkerTypeColumn = false;
                    _isAscending_InOutColumn = false;
                    _isAscending_AccelColumn = false;
                    _isAscending_AlarmColumn = false;
                    break;
            }

            // The reload runs after every call, including one whose number matched no case, and it
            // uses search_type and the scope fixed at construction.
            GetDevices();
        }
    }
}
