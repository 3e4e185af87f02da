/*
 * Backs the window that lists controllable sensor devices under one area. On window load it
 * fetches the list from PostgreSQL through the select query object, scoped by the root level and
 * id given at construction, and shows the row count. Column header clicks go through
 * ListOrderChangeCommand, which flips that column's direction, clears every other column's flag
 * and reloads with the new ORDER BY fragment. ControlResetCommand runs two updates for one
 * device's mac and reloads the list when both succeed. Every load reads the shared sortQuery
 * field, so the last chosen order carries over to later reloads.
 */
using Microsoft.Extensions.Configuration;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.Views.Pages;
using BraveTor.Views.Windows;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace BraveTor.ViewModels.Windows
{
    internal class ControlDeviceListWindowViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Each load replaces this collection as a whole through the Devices setter rather than
        /// editing its items.
        /// </summary>
        private ObservableCollection<SOLDERASensorDataObject> _devices = new ();
        private SOLDERASensorDataObject _selectedDevice;
        private int _total;
        private UpdateQuery_Postgre updateQuery_Postgre = new ();
        private SelectQuery_Postgre selectQuery_Postgre = new ();
        /// <summary>
        /// Sort direction flags, one per sortable column, where true means that column's last click
        /// sorted ascending. Each sort case clears all flags but its own, so at most one is true at
        /// a time.
        /// </summary>
        private bool _isAscending_LocationColumn;
        private bool _isAscending_NameColumn;
        private bool _isAscending_MacColumn;
        private bool _isAscending_RequestDateColumn;
        private bool _isAscending_ControlStatusColumn;
        /// <summary>
        /// ORDER BY fragment handed to every query. It is empty until the first header click, and
        /// each value set below ends with ', '.
        /// </summary>
        private string sortQuery = "";
        private MainWindowViewModel _mainWindowViewModel;
        private ControlDeviceListWindow _controlDeviceListWindow;
        /// <summary>
        /// Area level and id are fixed at construction and scope every load to the same part of the
        /// hierarchy.
        /// </summary>
        private int _root_level;
        private int _root_id;

        public ObservableCollection<SOLDERASensorDataObject> Devices
        {
            get => _devices;
            set
            {
                // Compares by reference, so assigning a different collection instance raises the
                // notification even when the contents are equal.
                if (_devices != value)
                {
                    _devices = value;
                    OnPropertyChanged(nameof(Devices));
                }
            }
        }

        public SOLDERASensorDataObject SelectedDevice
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
                // Raises the notification on every assignment, even when the count is unchanged.
                _total = value;
                OnPropertyChanged(nameof(Total));
            }
        }

        public ICommand ControlResetCommand { get; set; }
        public ICommand ListOrderChangeCommand { get; set; }

        public ControlDeviceListWindowViewModel(MainWindowViewModel mainWindowViewModel, ControlDeviceListWindow controlDeviceListWindow, int root_level, int root_id)
        {
            _mainWindowViewModel = mainWindowViewModel;
            _controlDeviceListWindow = controlDeviceListWindow;
            _root_level = root_level;
            _root_id = root_id;

            ControlResetCommand = new RelayCommand<SOLDERASensorDataObject>(CmdControlReset);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);

            // The first load waits for the window's Loaded event.
            _controlDeviceListWindow.Loaded += ControlDeviceListWindow_Loaded;
        }

        private void ControlDeviceListWindow_Loaded(object sender, RoutedEventArgs e)
        {
            GetDevices();
        }

        /// <summary>
        /// Being async void, this cannot be awaited, so the sort and reset handlers return before
        /// the new list arrives. Called from the UI thread, it resumes there after the await, so
        /// replacing Devices at that point is allowed.
        /// </summary>
        internal async void GetDevices()
        {
            Devices = await selectQuery_Postgre.GetMainControlSensorDataListAsync(_root_level, _root_id, sortQuery);
            // Total follows the fetched row count; for example, 12 returned devices gives 12.
            Total = Devices.Count;
        }

        private void CmdListOrderChange(string parameter)
        {
            // The header passes its column number as a string. A null parameter converts to 0, and
            // non-numeric text throws FormatException.
            int index = Convert.ToInt32(parameter);

            // Only 1 to 4 and 6 are handled. Any other number leaves sortQuery and the flags as
            // they were, so the list reloads in its previous order.
            switch (index)
            {
                case 1:
                    // Example: the first click on Location finds the flag false, sorts ascending
                    // and sets the flag true. A second click sorts descending and clears it.
                    // Clicking any other column also clears it, so the next click here starts
                    // ascending again.
                    if (_isAscending_LocationColumn)
                    {
                        _isAscending_LocationColumn = false;
                        // Location sorts by three columns, so ties are broken from site down to
                        // building and then floor.
                        sortQuery = " site_name desc, building_name desc, floor_name desc, ";
                    }
                    else
                    {
                        _isAscending_LocationColumn = true;
                        sortQuery = " site_name asc, building_name asc, floor_name asc, ";
                    }

                    _isAscending_NameColumn = false;
                    _isAscending_MacColumn = false;
                    _isAscending_RequestDateColumn = false;
                    _isAscending_ControlStatusColumn = false;
                    break;
                case 2:
                    if (_isAscending_NameColumn)
                    {
                        _isAscending_NameColumn = false;
                        sortQuery = " sen.name desc, ";
                    }
                    else
                    {
                        _isAscending_NameColumn = true;
                        sortQuery = " sen.name asc, ";
                    }
                    _isAscending_LocationColumn = false;
                    _isAscending_MacColumn = false;
                    _isAscending_RequestDateColumn = false;
                    _isAscending_ControlStatusColumn = false;
                    break;
                case 3:
                    if (_isAscending_MacColumn)
                    {
                        _isAscending_MacColumn = false;
                        sortQuery = " sen.mac desc, ";
                    }
                    else
                    {
                        _isAscending_MacColumn = true;
                        sortQuery = " sen.mac asc, ";
                    }
                    _isAscending_LocationColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_RequestDateColumn = false;
                    _isAscending_ControlStatusColumn = false;
                    break;
                case 4:
                    if (_isAscending_RequestDateColumn)
                    {
                        _isAscending_RequestDateColumn = false;
                        sortQuery = " request_date desc, ";
                    }
                    else
                    {
                        _isAscending_RequestDateColumn = true;
                        sortQuery = " request_date asc, ";
                    }
                    _isAscending_LocationColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_MacColumn = false;
                    _isAscending_ControlStatusColumn = false;
                    break;
                case 6:
                    if (_isAscending_ControlStatusColumn)
                    {
                        _isAscending_ControlStatusColumn = false;
                        sortQuery = " sen.control_status desc, ";
                    }
                    else
                    {
                        _isAscending_ControlStatusColumn = true;
                        sortQuery = " sen.control_status asc, ";
                    }
                    _isAscending_LocationColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_MacColumn = false;
                    _isAscending_RequestDateColumn = false;
                    break;
            };

            // The reload runs for every parameter, including numbers no case handles.
            GetDevices();
        }

        /// <summary>
        /// Resets control for one device identified by its mac. The log update runs first, and the
        /// control-data update runs only if the first reports more than zero affected rows.
        /// </summary>
        private async void CmdControlReset(SOLDERASensorDataObject? para)
        {
            // If this update affects no rows, the method ends with no message and no reload.
            if(await updateQuery_Postgre.UpdateControlLogDataAsync(para.mac, 5) > 0)
            {
                if(await updateQuery_Postgre.UpdateControlDataAsync(para.mac, 0) > 0)
                {
                    // On success it shows a modal message and then reloads, so the device's new
                    // control status appears in the list.
                    var _alarmWindow = new MessageBoxWindow("에러", "제어 리셋을 완료하였습니다.", "");
                    _alarmWindow.ShowDialog();
                    
                    GetDevices();
                }
                else
                {
                    // By this point the log update has already been applied; only the second
                    // update affected no rows.
                    var _alarmWindow = new MessageBoxWindow("에러", "제어 리셋에 실패했습니다.", "");
                    _alarmWindow.ShowDialog();
                }
            }
        }
    }
}
