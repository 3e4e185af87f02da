/*
 * Loads and shows a filtered, sortable list of low-battery devices for one window, read through
 * SelectQuery_Postgre and scoped by the root level and id given at construction. The window's
 * Loaded event starts the first load. After that, the checkbox command and the column sort command
 * each reload with the current inputs. Every load passes the four Check_ flags and the current
 * sort fragment, replaces Devices as a whole and recomputes Total from the result. Sort direction
 * is tracked per column in the _isAscending_ flags, of which at most one is true after any sort
 * command.
 */
using System;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using System.Collections.ObjectModel;
using BraveTor.Models;
using System.Windows;
using System.Windows.Input;
using BraveTor.Views.Windows;

namespace BraveTor.ViewModels.Windows
{
    internal class LowBatteryDeviceWindowViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Replaced as a whole on every load rather than edited in place, so the setter's change
        /// notification is what refreshes bound lists.
        /// </summary>
        private ObservableCollection<DeviceListDataObject> _devices = new ObservableCollection<DeviceListDataObject>();
        public ObservableCollection<DeviceListDataObject> Devices
        {
            get { return _devices; }
            set
            {
                // Compares references, so assigning the same collection instance raises no
                // notification, while a new instance always does.
                if (_devices != value)
                {
                    _devices = value;
                    OnPropertyChanged("Devices");
                }
            }
        }
        private DeviceListDataObject _selectedDevice;
        public DeviceListDataObject SelectedDevice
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
        /// Mirrors Devices.Count after each load and is not updated if the collection is edited
        /// elsewhere.
        /// </summary>
        private int _total;
        public int Total
        {
            get { return _total; }
            // Raises the notification on every set, even when the count is unchanged.
            set { _total = value; OnPropertyChanged("Total"); }
        }

        /// <summary>
        /// The four Check_ flags start true, so the first load asks for every category; each is
        /// passed as its own argument to the query.
        /// </summary>
        private bool _Check_Oblalix4in1 = true;
        public bool Check_Oblalix4in1
        {
            get { return _Check_Oblalix4in1; }
            set { _Check_Oblalix4in1 = value; OnPropertyChanged("Check_Oblalix4in1"); }
        }
        private bool _Check_OblalixHybrid = true;
        public bool Check_OblalixHybrid
        {
            get { return _Check_OblalixHybrid; }
            set { _Check_OblalixHybrid = value; OnPropertyChanged("Check_OblalixHybrid"); }
        }
        private bool _Check_Tag = true;
        public bool Check_Tag
        {
            get { return _Check_Tag; }
            set { _Check_Tag = value; OnPropertyChanged("Check_Tag"); }
        }
        private bool _Check_Addition = true;
        public bool Check_Addition
        {
            get { return _Check_Addition; }
            set { _Check_Addition = value; OnPropertyChanged("Check_Addition"); }
        }

        public ICommand CheckBoxClickCommand { get;set; }
        /// <summary>
        /// Shared by every load of this view model.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        /// <summary>
        /// Starts empty, so the first load is requested with no sort fragment. Each value set later
        /// ends in a comma and a space, and it is passed unchanged to the query call.
        /// </summary>
        private string sortQuery = "";
        /// <summary>
        /// Per-column toggle state for CmdListOrderChange. True means the column's last sort was
        /// ascending, so the next click on it switches to descending.
        /// </summary>
        private bool _isAscending_TypeColumn;
        private bool _isAscending_NameColumn;
        private bool _isAscending_MacColumn;
        private bool _isAscending_RecvDateColumn;
        private bool _isAscending_BatteryColumn;
        private bool _isAscending_LocationColumn;
        private bool _isAscending_TagUserColumn;
        private bool _isAscending_TagUserTypeColumn;
        public ICommand ListOrderChangeCommand { get; set; }
        private LowBatteryDeviceWindow _lowBatteryDeviceWindow;
        private int _root_level;
        private int _root_id;
        /// <summary>
        /// The window must not have raised Loaded yet when this runs, because the first load is
        /// only started from that event.
        /// </summary>
        public LowBatteryDeviceWindowViewModel(LowBatteryDeviceWindow lowBatteryDeviceWindow, int root_level, int root_id)
        {
            _lowBatteryDeviceWindow = lowBatteryDeviceWindow;
            _root_level = root_level;
            _root_id = root_id;
            CheckBoxClickCommand = new RelayCommand(CmdCheckBoxClick);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);
            // The first query is deferred from construction to the window's Loaded event.
            _lowBatteryDeviceWindow.Loaded += LowBatteryDeviceWindow_Loaded;
        }

        private void LowBatteryDeviceWindow_Loaded(object sender, RoutedEventArgs e)
        {
            GetDevices();
        }

        /// <summary>
        /// Each call fetches a fresh list using whatever flag and sort values are set at the moment
        /// it runs.
        /// </summary>
        private async void GetDevices()
        {
            Devices = await selectQuery_Postgre.GetLowBatteryDeviceListAsync(_root_level, _root_id, Check_Oblalix4in1, Check_OblalixHybrid, Check_Tag, Check_Addition, sortQuery);
            // Read after the assignment so Total matches the collection just bound.
            Total = Devices.Count;
        }

        /// <summary>
        /// The parameter is a column number as text, 1 to 8. A null string converts to 0 and
        /// non-numeric text throws. Any number outside 1 to 8 matches no case, so sortQuery stays
        /// as it was, but the list still reloads.
        /// </summary>
        private void CmdListOrderChange(string parameter)
        {
            switch (Convert.ToInt32(parameter))
            {
                case 1:
                    // Toggle example for this case: the first click finds the flag false, sets it
                    // true and sorts ascending. A second click finds it true, sets it false and
                    // sorts descending.
                    if (_isAscending_TypeColumn)
                    {
                        _isAscending_TypeColumn = false;
                        sortQuery = " type desc, ";
                    }
                    else
                    {
                        _isAscending_TypeColumn = true;
                        sortQuery = " type asc, ";
                    }
                    // Clearing every other column's flag means that returning to a column after
                    // sorting by another always starts again with ascending.
                    _isAscending_NameColumn = false;
                    _isAscending_MacColumn = false;
                    _isAscending_RecvDateColumn = false;
                    _isAscending_BatteryColumn = false;
                    _isAscending_LocationColumn = false;
                    _isAscending_TagUserColumn = false;
                    _isAscending_TagUserTypeColumn = false;
                    break;
                case 2:
                    if (_isAscending_NameColumn)
                    {
                        _isAscending_NameColumn = false;
                        sortQuery = " name desc, ";
                    }
                    else
                    {
                        _isAscending_NameColumn = true;
                        sortQuery = " name asc, ";
                    }
                    _isAscending_TypeColumn = false;
                    _isAscending_MacColumn = false;
                    _isAscending_RecvDateColumn = false;
                    _isAscending_BatteryColumn = false;
                    _isAscending_LocationColumn = false;
                    _isAscending_TagUserColumn = false;
                    _isAscending_TagUserTypeColumn = false;
                    break;
                case 3:
                    if (_isAscending_MacColumn)
                    {
                        _isAscending_MacColumn = false;
                        sortQuery = " mac desc, ";
                    }
                    else
                    {
                        _isAscending_MacColumn = true;
                        sortQuery = " mac asc, ";
                    }
                    _isAscending_TypeColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_RecvDateColumn = false;
                    _isAscending_BatteryColumn = false;
                    _isAscending_LocationColumn = false;
                    _isAscending_TagUserColumn = false;
                    _isAscending_TagUserTypeColumn = false;
                    break;
                case 4:
                    if (_isAscending_RecvDateColumn)
                    {
                        _isAscending_RecvDateColumn = false;
                        sortQuery = " recv_date desc, ";
                    }
                    else
                    {
                        _isAscending_RecvDateColumn = true;
                        sortQuery = " recv_date asc, ";
                    }
                    _isAscending_TypeColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_MacColumn = false;
                    _isAscending_BatteryColumn = false;
                    _isAscending_LocationColumn = false;
                    _isAscending_TagUserColumn = false;
                    _isAscending_TagUserTypeColumn = false;
                    break;
                case 5:
                    if (_isAscending_BatteryColumn)
                    {
                        _isAscending_BatteryColumn = false;
                        sortQuery = " bat desc, ";
                    }
                    else
                    {
                        _isAscending_BatteryColumn = true;
                        sortQuery = " bat asc, ";
                    }
                    _isAscending_TypeColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_MacColumn = false;
                    _isAscending_RecvDateColumn = false;
                    _isAscending_LocationColumn = false;
                    _isAscending_TagUserColumn = false;
                    _isAscending_TagUserTypeColumn = false;
                    break;
                case 6:
                    if (_isAscending_LocationColumn)
                    {
                        _isAscending_LocationColumn = false;
                        // The location column sorts by three fields in the same direction, so ties
                        // on the first field are ordered by the second and then the third.
                        sortQuery = " site_name desc, building_name desc, floor_name desc, ";
                    }
                    else
                    {
                        _isAscending_LocationColumn = true;
                        sortQuery = " site_name asc, building_name asc, floor_name asc, ";
                    }
                    _isAscending_TypeColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_MacColumn = false;
                    _isAscending_RecvDateColumn = false;
                    _isAscending_BatteryColumn = false;
                    _isAscending_TagUserColumn = false;
                    _isAscending_TagUserTypeColumn = false;
                    break;
                case 7:
                    if (_isAscending_TagUserColumn)
                    {
                        _isAscending_TagUserColumn = false;
                        sortQuery = " worker desc, ";
                    }
                    else
                    {
                        _isAscending_TagUserColumn = true;
                        sortQuery = " worker asc, ";
                    }
                    _isAscending_TypeColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_MacColumn = false;
                    _isAscending_RecvDateColumn = false;
                    _isAscending_BatteryColumn = false;
                    _isAscending_LocationColumn = false;
                    _isAscending_TagUserTypeColumn = false;
                    break;
                case 8:
                    if (_isAscending_TagUserTypeColumn)
                    {
                        _isAscending_TagUserTypeColumn = false;
                        sortQuery = " worker_type desc, ";
                    }
                    else
                    {
                        _isAscending_TagUserTypeColumn = true;
                        sortQuery = " worker_type asc, ";
                    }
                    _isAscending_TypeColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_MacColumn = false;
                    _isAscending_RecvDateColumn = false;
                    _isAscending_BatteryColumn = false;
                    _isAscending_LocationColumn = false;
                    _isAscending_TagUserColumn = false;
                    break;
            }
            // Reloads for every parameter, including ones that left sortQuery unchanged.
            GetDevices();
        }

        /// <summary>
        /// Takes no parameter. It reloads with the Check_ flags as they stand when the command
        /// runs.
        /// </summary>
        private void CmdCheckBoxClick()
        {
            GetDevices();
        }
    }
}
