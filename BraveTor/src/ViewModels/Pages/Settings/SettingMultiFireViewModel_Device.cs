/*
 * Backs a two-tab device settings page, one tab for sensors and one for gateways. On load it
 * builds each tab's page and view model once, binds them, and publishes the pages through the two
 * frame properties. Later loads reuse those instances. The create, save and delete commands go to
 * the child view model of the selected tab, and save and delete pass the rows currently selected
 * in that tab's list control. After a successful Excel upload, both loaded lists reset their
 * paging and fetch their devices again.
 */
using BraveTor.Commons;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages.Settings;
using BraveTor.Views.Windows;
using System;
using System.Text.Json;
using System.Windows.Input;

namespace BraveTor.ViewModels.Pages.Settings
{
    /// <summary>
    /// Parent of the sensor and gateway child view models, which receive this instance when they
    /// are created.
    /// </summary>
    class SettingMultiFireViewModel_Device : NotifyPropertyChanged
    {
        private System.Windows.Controls.Page _SettingDeviceMultiFireSensorFrame;
        public System.Windows.Controls.Page SettingDeviceMultiFireSensorFrame
        {
            get => _SettingDeviceMultiFireSensorFrame;
            set
            {
                _SettingDeviceMultiFireSensorFrame = value;
                this.OnPropertyChanged(nameof(SettingDeviceMultiFireSensorFrame));
            }
        }
        private System.Windows.Controls.Page _SettingDeviceMultiFireGatewayFrame;
        public System.Windows.Controls.Page SettingDeviceMultiFireGatewayFrame
        {
            get => _SettingDeviceMultiFireGatewayFrame;
            set
            {
                _SettingDeviceMultiFireGatewayFrame = value;
                this.OnPropertyChanged(nameof(SettingDeviceMultiFireGatewayFrame));
            }
        }
                /// <summary>
                /// Index 0 routes commands to the sensor tab and 1 to the gateway tab; any other
                /// value makes create, save and delete do nothing.
                /// </summary>
                private int _TabSelectedIndex = 0;
        public int TabSelectedIndex
        {
            get => _TabSelectedIndex;
            set
            {
                _TabSelectedIndex = value;
                this.OnPropertyChanged(nameof(TabSelectedIndex));
            }
        }
        public ICommand NavigationPageCommand { get; set; }
        public ICommand ShowExcelUploadWindowCommand { get; set; }
        public ICommand PageLoadedCommand { get; set; }

        public ICommand DeviceCreateCommand { get; set; }
        public ICommand DeviceSaveCommand { get; set; }
        public ICommand DeviceDeleteCommand { get; set; }

        /// <summary>
        /// Null until the first page load and then kept for the life of this view model, so the
        /// commands return early if they run before any load.
        /// </summary>
        SettingMultiFire_Device_Sensor _multiFire_Device_Sensor = null;
        SettingMultiFire_Device_Gateway _multiFire_Device_Gateway = null;
        /// <summary>
        /// Used by back navigation to hand the main frame back to the settings page.
        /// </summary>
        internal MainWindowViewModel _mainWindowViewModel = null;
        SettingMultiFireViewModel_Device_Sensor _multiFireViewModel_Device_Sensor = null;
        SettingMultiFireViewModel_Device_Gateway _multiFireViewModel_Device_Gateway = null;

        public SettingMultiFireViewModel_Device(MainWindowViewModel mainWindowViewModel)
        {
            _mainWindowViewModel = mainWindowViewModel;
            NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);
            PageLoadedCommand = new RelayCommand(CmdPageLoaded);
            ShowExcelUploadWindowCommand = new RelayCommand(CmdShowExcelUploadWindow);

            DeviceCreateCommand = new RelayCommand(CmdDeviceCreate);
            DeviceSaveCommand = new RelayCommand(CmdDeviceSave);
            DeviceDeleteCommand = new RelayCommand(CmdDeviceDelete);
        }

        /// <summary>
        /// Switches to the sensor tab on every load. Each child is built only when its page field
        /// is null, so repeated loads keep the same pages, view models and list state. The frame
        /// properties are assigned on every call and raise change notifications even when the page
        /// is unchanged.
        /// </summary>
        void CmdPageLoaded()
        {
            this.TabSelectedIndex = 0;

            if (_multiFire_Device_Sensor == null)
            {
                _multiFire_Device_Sensor = new SettingMultiFire_Device_Sensor();
                // The child view model gets this parent and its own page; the page's DataContext
                // is then set to it so its bindings resolve.
                _multiFireViewModel_Device_Sensor = new SettingMultiFireViewModel_Device_Sensor(this, _multiFire_Device_Sensor);
                _multiFire_Device_Sensor.DataContext = _multiFireViewModel_Device_Sensor;
            }
            this.SettingDeviceMultiFireSensorFrame = _multiFire_Device_Sensor;

            if (_multiFire_Device_Gateway == null)
            {
                _multiFire_Device_Gateway = new SettingMultiFire_Device_Gateway();
                _multiFireViewModel_Device_Gateway = new SettingMultiFireViewModel_Device_Gateway(this, _multiFire_Device_Gateway);
                _multiFire_Device_Gateway.DataContext = _multiFireViewModel_Device_Gateway;
            }
            this.SettingDeviceMultiFireGatewayFrame = _multiFire_Device_Gateway;
        }


        /// <summary>
        /// The navigation value is converted to an int and compared with the Back flag. Back
        /// returns the main frame to the settings page. Any other value reruns page load, which
        /// resets the tab to 0 but does not rebuild the children.
        /// </summary>
        void CmdNavigateCommand(object para)
        {
            if (Convert.ToInt32(para) == (int)Enums.NavigationFlag.Back)
            {
                this._mainWindowViewModel.FramePage = this._mainWindowViewModel.settingsPage;
                return;
            }

            CmdPageLoaded();
        }

        /// <summary>
        /// Runs as async void, so exceptions from the reloads are not returned to the command. Only
        /// a dialog result of true triggers a refresh. The sensor list finishes reloading before
        /// the gateway list starts, and a tab that was never loaded is skipped.
        /// </summary>
        private async void CmdShowExcelUploadWindow()
        {
            var window = new ExcelUploadWindow();
            var viewModel = new ExcelUploadWindowViewModel(window, 1);
            window.DataContext = viewModel;

            if (window.ShowDialog() == true)
            {
                if (_multiFireViewModel_Device_Sensor != null)
                {
                    _multiFireViewModel_Device_Sensor.ListPaginationReset();
                    await _multiFireViewModel_Device_Sensor.GetDevices();
                }

                if (_multiFireViewModel_Device_Gateway != null)
                {
                    _multiFireViewModel_Device_Gateway.ListPaginationReset();
                    await _multiFireViewModel_Device_Gateway.GetDevices();
                }
            }
        }

        /// <summary>
        /// Forwards to the selected tab's child view model; nothing happens if that child has not
        /// been created yet.
        /// </summary>
        void CmdDeviceCreate()
        {
            if (this.TabSelectedIndex == 0)
            {
                if (_multiFireViewModel_Device_Sensor == null)
                    return;

                _multiFireViewModel_Device_Sensor.deviceCreate();
            }
            else if (this.TabSelectedIndex == 1)
            {
                if (_multiFireViewModel_Device_Gateway == null)
                    return;

                _multiFireViewModel_Device_Gateway.deviceCreate();
            }

        }
        /// <summary>
        /// Both the page and the view model must exist, because the selection is read from the
        /// page's list control and then passed to the view model. The SelectedItems collection
        /// comes from the view, not from a bound property.
        /// </summary>
        void CmdDeviceSave()
        {
            if (this.TabSelectedIndex == 0)
            {
                if (_multiFireViewModel_Device_Sensor == null || _multiFire_Device_Sensor == null)
                    return;

                var selectedItems = _multiFire_Device_Sensor.Sensor_DeviceList.SelectedItems;

                _multiFireViewModel_Device_Sensor.deviceSave(selectedItems);
            }
            else if (this.TabSelectedIndex == 1)
            {
                if (_multiFireViewModel_Device_Gateway == null || _multiFire_Device_Gateway == null)
                    return;

                var selectedItems = _multiFire_Device_Gateway.Gateway_DeviceList.SelectedItems;

                _multiFireViewModel_Device_Gateway.deviceSave(selectedItems);
            }

        }
        /// <summary>
        /// Uses the same tab routing and selection source as save, but hands the selected rows to
        /// the child's delete routine.
        /// </summary>
        void CmdDeviceDelete()
        {
            if (this.TabSelectedIndex == 0)
            {
                if (_multiFireViewModel_Device_Sensor == null || _multiFire_Device_Sensor == null)
                    return;

                var selectedItems = _multiFire_Device_Sensor.Sensor_DeviceList.SelectedItems;

                _multiFireViewModel_Device_Sensor.deviceDelete(selectedItems);
            }
            else if (this.TabSelectedIndex == 1)
            {
                if (_multiFireViewModel_Device_Gateway == null || _multiFire_Device_Gateway == null)
                    return;

                var selectedItems = _multiFire_Device_Gateway.Gateway_DeviceList.SelectedItems;

                _multiFireViewModel_Device_Gateway.deviceDelete(selectedItems);
            }
        }
    }
}
