/*
 * Backs a device-addition settings page with two tabs: index 0 is the sensor tab and index 1 is
 * the gateway tab. On page load it creates a sensor page and a gateway page, each with its own
 * view model, and shows them through two frame properties. It keeps these four objects and reuses
 * them on later loads. The create, save and delete commands check the selected tab and pass the
 * call to that tab's view model. Save and delete also pass the items selected in that page's
 * device list. Before the first load, the page and view-model fields are null, so these commands
 * do nothing.
 */
using BraveTor.Commons;

using System;
using System.Net.NetworkInformation;
using System.Windows.Controls;
using System.Windows.Input;
using BraveTor.Views.Pages.Settings;
using BraveTor.ViewModels.Pages.Settings;
using BraveTor.ViewModels.Windows;

namespace BraveTor.ViewModels.Pages.Settings
{
    internal class SettingAdditionViewModel_Device : NotifyPropertyChanged
    {
        /// <summary>
        /// The setter raises a change notification on every assignment, even when the same page is
        /// assigned again.
        /// </summary>
        public Page SettingDeviceAdditionGatewayFrame
        {
            get { return _SettingDeviceAdditionGatewayFrame; }
            set
            {
                _SettingDeviceAdditionGatewayFrame = value;
                OnPropertyChanged(nameof(SettingDeviceAdditionGatewayFrame));
            }
        }
        private Page _SettingDeviceAdditionGatewayFrame;

        
        public Page SettingDeviceAdditionSensorFrame
        {
            get { return _SettingDeviceAdditionSensorFrame; }
            set
            {
                _SettingDeviceAdditionSensorFrame = value;
                OnPropertyChanged(nameof(SettingDeviceAdditionSensorFrame));
            }
        }
        private Page _SettingDeviceAdditionSensorFrame;

        
        /// <summary>
        /// Only 0 and 1 have meaning to the command handlers. Any other value makes create, save
        /// and delete do nothing.
        /// </summary>
        public int TabSelectedIndex
        {
            get { return _TabSelectedIndex; }
            set
            {
                _TabSelectedIndex = value;
                OnPropertyChanged(nameof(TabSelectedIndex));
            }
        }
        private int _TabSelectedIndex;
        private SettingAddition_Device_Sensor _addition_Device_Sensor;
        private SettingAddition_Device_Gateway _addition_Device_Gateway;

        /// <summary>
        /// Used only for back navigation, which swaps the main window's frame to its settings page.
        /// </summary>
        internal MainWindowViewModel _mainWindowViewModel;
        private SettingAdditionViewModel_Device_Sensor _additionViewModel_Device_Sensor;
        private SettingAdditionViewModel_Device_Gateway _additionViewModel_Device_Gateway;

        public ICommand NavigationPageCommand { get; set; }
        public ICommand PageLoadedCommand { get; }

        public ICommand DeviceCreateCommand { get; }
        public ICommand DeviceSaveCommand { get; }
        public ICommand DeviceDeleteCommand { get; }

        public SettingAdditionViewModel_Device(MainWindowViewModel mainWindowViewModel)
        {
            _mainWindowViewModel = mainWindowViewModel;
            NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);
            PageLoadedCommand = new RelayCommand(CmdPageLoaded);
            DeviceCreateCommand= new RelayCommand(CmdDeviceCreate);
            DeviceSaveCommand = new RelayCommand(CmdDeviceSave);
            DeviceDeleteCommand = new RelayCommand(CmdDeviceDelete);
        }


        #region Command
        private void CmdPageLoaded()
        {
            // Each load, and each non-back navigation, resets the view to the sensor tab.
            TabSelectedIndex = 0;
            // Each child page and view model is built once. Later loads reuse the same instances,
            // and each child view model gets this parent and its own page.
            if (_addition_Device_Sensor == null)
            {
                _addition_Device_Sensor = new SettingAddition_Device_Sensor();
                _additionViewModel_Device_Sensor = new SettingAdditionViewModel_Device_Sensor(this, _addition_Device_Sensor);
                // Setting DataContext lets the sensor page bind to the view model created above.
                _addition_Device_Sensor.DataContext = _additionViewModel_Device_Sensor;
            }

            SettingDeviceAdditionSensorFrame = _addition_Device_Sensor;

            if (_addition_Device_Gateway == null)
            {
                _addition_Device_Gateway = new SettingAddition_Device_Gateway();
                _additionViewModel_Device_Gateway = new SettingAdditionViewModel_Device_Gateway(this, _addition_Device_Gateway);
                _addition_Device_Gateway.DataContext = _additionViewModel_Device_Gateway;
            }

            SettingDeviceAdditionGatewayFrame = _addition_Device_Gateway;
            
        }

        private void CmdNavigateCommand(object para)
        {
            // The parameter is converted with Convert.ToInt32, so a null parameter counts as 0 and
            // a non-numeric string throws. Any value other than Back reruns CmdPageLoaded.
            if (Convert.ToInt32(para) == (int)Enums.NavigationFlag.Back)
            {
                _mainWindowViewModel.FramePage = _mainWindowViewModel.settingsPage;
            }
            else
            {
                CmdPageLoaded();
            }
        }

        private void CmdDeviceCreate()
        {
            // The branch is chosen by the current tab. If the page has not loaded yet, the view
            // model is null and the command returns without doing anything.
            if (TabSelectedIndex == 0)
            {
                if (_additionViewModel_Device_Sensor == null) return;
                _additionViewModel_Device_Sensor.deviceCreate();
            }
            else if (TabSelectedIndex == 1)
            {
                if (_additionViewModel_Device_Gateway == null) return;
                _additionViewModel_Device_Gateway.deviceCreate();
            }
        }

        private void CmdDeviceSave()
        {
            if(TabSelectedIndex == 0)
            {
                // Both fields must be set, because the selected items are read from the page's
                // Sensor_DeviceList control.
                if (_additionViewModel_Device_Sensor == null || _addition_Device_Sensor == null) return;
                _additionViewModel_Device_Sensor.deviceSave(_addition_Device_Sensor.Sensor_DeviceList.SelectedItems);
            }
            else if(TabSelectedIndex == 1)
            {
                if (_additionViewModel_Device_Gateway == null || _addition_Device_Gateway == null) return;
                _additionViewModel_Device_Gateway.deviceSave(_addition_Device_Gateway.Gateway_DeviceList.SelectedItems);
            }
        }

        private void CmdDeviceDelete()
        {
            if (TabSelectedIndex == 0)
            {
                if (_additionViewModel_Device_Sensor == null || _addition_Device_Sensor == null) return;
                // Passes the items currently selected in the sensor list, which may be an empty
                // selection.
                _additionViewModel_Device_Sensor.deviceDelete(_addition_Device_Sensor.Sensor_DeviceList.SelectedItems);
            }
            else if (TabSelectedIndex == 1)
            {
                if (_additionViewModel_Device_Gateway == null || _addition_Device_Gateway == null) return;
                _additionViewModel_Device_Gateway.deviceDelete(_addition_Device_Gateway.Gateway_DeviceList.SelectedItems);
            }
        }
        #endregion
    }
}
