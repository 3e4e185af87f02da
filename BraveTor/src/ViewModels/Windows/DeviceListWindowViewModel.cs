/*
 * Backs a window that lists devices of one type within an area and search category, titled from
 * the area's names. The constructor stores the level, id, device type and search type, then waits
 * for the window's Loaded event before the first fetch. Each fetch calls the PostgreSQL select
 * query object with the current sortQuery, replaces Devices and recounts Total. Header clicks run
 * ListOrderChangeCommand, which flips one of eight columns' direction, clears the others and
 * fetches again. Sort state lives only in this instance's fields.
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
    public class DeviceListWindowViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Bound window title, set once in the constructor from the area level.
        /// </summary>
        private string _Title;
        public string Title
        {
            get => _Title;
            set
            {
                if (_Title != value)
                {
                    _Title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        /// <summary>
        /// Each fetch swaps in a whole new collection through the setter below instead of changing
        /// items in place.
        /// </summary>
        private ObservableCollection<DeviceListDataObject> _devices = new ();
        public ObservableCollection<DeviceListDataObject> Devices
        {
            get => _devices;
            set
            {
                // Compares by reference, so a different collection instance always raises the
                // notification, even with equal contents.
                if (_devices != value)
                {
                    _devices = value;
                    OnPropertyChanged(nameof(Devices));
                }
            }
        }

        private DeviceListDataObject _selectedDevice;
        public DeviceListDataObject SelectedDevice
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

        private int _total;
        public int Total
        {
            get => _total;
            set
            {
                // Raises the notification on every assignment, even when the value is the same.
                _total = value;
                OnPropertyChanged(nameof(Total));
            }
        }

        /// <summary>
        /// A single query object is kept for the instance's lifetime and reused by every fetch.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new();

        public ICommand DeviceChangedCommand { get; set; }
        public ICommand ListOrderChangeCommand { get; set; }

        /// <summary>
        /// Sort direction flags, one per sortable column, where true means the column's last click
        /// was ascending. Each sort case clears all flags but its own, so at most one is true.
        /// </summary>
        private bool _isAscending_NameColumn;
        private bool _isAscending_MacColumn;
        private bool _isAscending_TypeColumn;
        private bool _isAscending_RecvDateColumn;
        private bool _isAscending_BatteryColumn;
        private bool _isAscending_StatusColumn;
        private bool _isAscending_LocationColumn;
        private bool _isAscending_GatewayColumn;
        /// <summary>
        /// These filters are fixed at construction from the device and type arguments; device_type
        /// also appears in the title.
        /// </summary>
        private string device_type = "";
        private string search_type = "";
        /// <summary>
        /// ORDER BY fragment for the next fetch. It is empty until the first header click, and each
        /// value set below ends with ', '.
        /// </summary>
        private string sortQuery = "";

        private DeviceListWindow _deviceListWindow;


        /// <summary>
        /// Area scope taken from the level and id arguments; neither changes after construction.
        /// </summary>
        private int root_level;
        private int root_id;

        public DeviceListWindowViewModel(DeviceListWindow deviceListWindow, int level, int id, string site_name, string building_name, string device, string type)
        {
            _deviceListWindow = deviceListWindow;

            search_type = type;
            root_level = level;
            root_id = id;
            device_type = device;

            // Admin and Site give the same title with only the site name, while Building adds the
            // building name after a separator. For example, device "Sensor", site "A" and building
            // "B" at Building level give "Sensor 목록 (A 〉 B)". Any other level leaves Title unset.
            if(root_level == AreaLevel.Admin)
            {
                Title = device_type + " 목록 (" + site_name + ")";
            }
            else if (root_level == AreaLevel.Site)
            {
                Title = device_type + " 목록 (" + site_name + ")";
            }
            else if (root_level == AreaLevel.Building)
            {
                Title = device_type + " 목록 (" + site_name + " 〉 " + building_name + ")";
            }

            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);

            // The first load runs once the window is shown.
            _deviceListWindow.Loaded += DeviceListWindow_Loaded;
        }

        private void DeviceListWindow_Loaded(object sender, RoutedEventArgs e)
        {
            GetDevices();
        }

        /// <summary>
        /// Being async void, this returns to its caller before the data arrives; the caller cannot
        /// wait for the result.
        /// </summary>
        private async void GetDevices()
        {
            // Arguments go id first and then level, the reverse of the constructor's order,
            // followed by the two filters and the sort fragment.
            Devices = await selectQuery_Postgre.GetDeviceDataListAsync(root_id, root_level, device_type, search_type, sortQuery);
            // Total mirrors the fetched count, so an empty result shows 0.
            Total = Devices.Count;
        }

        private void CmdListOrderChange(string parameter)
        {
            // The header passes its column number as a string. A null parameter converts to 0, and
            // non-numeric text throws FormatException.
            int index = Convert.ToInt32(parameter);

            // Cases 1 to 8 map to name, mac, type, recv_date, bat, status, location and gwmac. Any
            // other number changes nothing but still reloads.
            switch (index)
            {
                case 1:
                    // Example: the first click on Name finds the flag false, sorts ascending and
                    // sets the flag true. A second click sorts descending and clears it. A click
                    // on another column clears it too, so the next click on Name starts ascending
                    // again.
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
                    _isAscending_MacColumn = false;
                    _isAscending_TypeColumn = false;
                    _isAscending_RecvDateColumn = false;
                    _isAscending_BatteryColumn = false;
                    _isAscending_StatusColumn = false;
                    _isAscending_LocationColumn = false;
                    _isAscending_GatewayColumn = false;
                    break;
                case 2:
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
                    _isAscending_NameColumn = false;
                    _isAscending_TypeColumn = false;
                    _isAscending_RecvDateColumn = false;
                    _isAscending_BatteryColumn = false;
                    _isAscending_StatusColumn = false;
                    _isAscending_LocationColumn = false;
                    _isAscending_GatewayColumn = false;
                    break;
                case 3:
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
                    _isAscending_NameColumn = false;
                    _isAscending_MacColumn = false;
                    _isAscending_RecvDateColumn = false;
                    _isAscending_BatteryColumn = false;
                    _isAscending_StatusColumn = false;
                    _isAscending_LocationColumn = false;
                    _isAscending_GatewayColumn = false;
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
                    _isAscending_NameColumn = false;
                    _isAscending_MacColumn = false;
                    _isAscending_TypeColumn = false;
                    _isAscending_BatteryColumn = false;
                    _isAscending_StatusColumn = false;
                    _isAscending_LocationColumn = false;
                    _isAscending_GatewayColumn = false;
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
                    _isAscending_NameColumn = false;
                    _isAscending_MacColumn = false;
                    _isAscending_TypeColumn = false;
                    _isAscending_RecvDateColumn = false;
                    _isAscending_StatusColumn = false;
                    _isAscending_LocationColumn = false;
                    _isAscending_GatewayColumn = false;
                    break;
                case 6:
                    if (_isAscending_StatusColumn)
                    {
                        _isAscending_StatusColumn = false;
                        sortQuery = " status desc, ";
                    }
                    else
                    {
                        _isAscending_StatusColumn = true;
                        sortQuery = " status asc, ";
                    }
                    _isAscending_NameColumn = false;
                    _isAscending_MacColumn = false;
                    _isAscending_TypeColumn = false;
                    _isAscending_RecvDateColumn = false;
                    _isAscending_BatteryColumn = false;
                    _isAscending_LocationColumn = false;
                    _isAscending_GatewayColumn = false;
                    break;
                case 7:
                    if (_isAscending_LocationColumn)
                    {
                        _isAscending_LocationColumn = false;
                        // Location sorts by three columns, so ties are broken from site to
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
                    _isAscending_TypeColumn = false;
                    _isAscending_RecvDateColumn = false;
                    _isAscending_BatteryColumn = false;
                    _isAscending_StatusColumn = false;
                    _isAscending_GatewayColumn = false;
                    break;
                case 8:
                    if (_isAscending_GatewayColumn)
                    {
                        _isAscending_GatewayColumn = false;
                        // Gateway order uses the gateway's mac column.
                        sortQuery = " gwmac desc, ";
                    }
                    else
                    {
                        _isAscending_GatewayColumn = true;
                        sortQuery = " gwmac asc, ";
                    }
                    _isAscending_NameColumn = false;
                    _isAscending_MacColumn = false;
                    _isAscending_TypeColumn = false;
                    _isAscending_RecvDateColumn = false;
                    _isAscending_BatteryColumn = false;
                    _isAscending_StatusColumn = false;
                    _isAscending_LocationColumn = false;
                    break;
            };

            // Reloads after every click, reading the sortQuery just set above.
            GetDevices();
        }
    }
}
