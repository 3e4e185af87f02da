using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.Views.Windows;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace BraveTor.ViewModels.Windows
{
    /// <summary>
    /// Lists the 4-in-1 and hybrid sensors that have a detection schedule under one root area, and
    /// opens a sensor's schedule window, which reloads this list after a save or delete. The list
    /// loads when the window's Loaded event fires.
    /// </summary>
    internal class ScheduleDeviceListWindowViewModel : NotifyPropertyChanged
    {
        private ObservableCollection<FilterDataObject> _devices = new ();
        private FilterDataObject _selectedDevice;
        private int _total;
        private SelectQuery_Postgre selectQuery_Postgre = new ();
        private MainWindowViewModel _mainWindowViewModel;
        private ScheduleDeviceListWindow _scheduleDeviceListWindow;
        private FloorDeviceScheduleWindow floorDeviceScheduleWindow;
        private int _root_level;
        private int _root_id;

        public ObservableCollection<FilterDataObject> Devices
        {
            get => _devices;
            set
            {
                if (_devices != value)
                {
                    _devices = value;
                    OnPropertyChanged(nameof(Devices));
                }
            }
        }

        public FilterDataObject SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                if (_selectedDevice != value)
                {
                    _selectedDevice = value;
                    OnPropertyChanged(nameof(SelectedDevice));
                }
            }
        }

        public int Total
        {
            get => _total;
            set
            {
                _total = value;
                OnPropertyChanged(nameof(Total));
            }
        }

        public ICommand ScheduleEditCommand { get; set; }

        public ScheduleDeviceListWindowViewModel(MainWindowViewModel mainWindowViewModel, ScheduleDeviceListWindow scheduleDeviceListWindow, int root_level, int root_id)
        {
            _mainWindowViewModel = mainWindowViewModel;
            _scheduleDeviceListWindow = scheduleDeviceListWindow;
            _root_level = root_level;
            _root_id = root_id;

            ScheduleEditCommand = new RelayCommand<FilterDataObject>(CmdScheduleEdit);

            _scheduleDeviceListWindow.Loaded += ScheduleDeviceListWindow_Loaded;
        }

        private void ScheduleDeviceListWindow_Loaded(object sender, RoutedEventArgs e)
        {
            GetDevices();
        }

        /// <summary>
        /// Both detector families are listed, in the query's default order (by mac).
        /// </summary>
        internal async void GetDevices()
        {
            Devices = await selectQuery_Postgre.GetMainFilterSensorDataListAsync(_root_level, _root_id, true, true, "");
            Total = Devices.Count;
        }

        /// <summary>
        /// Opens the schedule window for one listed sensor without a monitoring page: 1 is sent for
        /// 4-in-1 sensors and 2 for hybrid sensors, as the floor map does.
        /// </summary>
        private void CmdScheduleEdit(FilterDataObject para)
        {
            if (para == null)
                return;

            if (floorDeviceScheduleWindow == null || !floorDeviceScheduleWindow.IsLoaded)
            {
                int deviceType = para.deviceType == "ASN-400M" ? 1 : 2;
                floorDeviceScheduleWindow = new FloorDeviceScheduleWindow();
                floorDeviceScheduleWindow.DataContext = new FloorDeviceScheduleWindowViewModel(null, floorDeviceScheduleWindow, this, para.mac, _mainWindowViewModel.user.id, deviceType);
                floorDeviceScheduleWindow.Topmost = true;
                floorDeviceScheduleWindow.Closed += (s, e) => { floorDeviceScheduleWindow = null; };
                floorDeviceScheduleWindow.Show();
            }
            else
            {
                new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.").ShowDialog();
            }
        }
    }
}
