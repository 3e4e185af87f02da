/*
 * Drives a device settings page with two tabs, one for tag devices and one for gateways. Loading
 * the page builds a fresh view and child view model for each tab, gives each child this instance,
 * sets the child as the view's DataContext and publishes the view through a property that a frame
 * can bind to. The create, save and delete commands go to one child, chosen by TabSelectedIndex,
 * and save and delete pass the selected rows of that tab's list. Navigation either returns the
 * main window to its settings page or rebuilds both tabs. The child view models stay null until
 * the page has loaded, so the other commands depend on that step having run.
 */
using BraveTor.Commons;
using BraveTor.Views.Pages.Settings;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BraveTor.ViewModels.Pages.Settings
{
    internal class SettingTagViewModel_Device : NotifyPropertyChanged
    {
        #region Field
        /// <summary>
        /// Backing fields for the pages shown in the two tab frames; both are replaced on each
        /// load.
        /// </summary>
        private Page _SettingDeviceTagFrame;
        private Page _SettingDeviceGatewayFrame;

        /// <summary>
        /// Index of the active tab: 0 selects the tag tab and any other value selects the gateway
        /// tab.
        /// </summary>
        private int _TabSelectedIndex;

        /// <summary>
        /// Views created together with their view models in CmdPageLoaded; save and delete read the
        /// selections of their list controls.
        /// </summary>
        private SettingTag_Device_Tag? settingTag_Device_Tag;
        private SettingTag_Device_Gateway? settingTag_Device_Gateway;

        private SettingTagViewModel_Device_Tag? settingTagViewModel_Device_Tag;
        private SettingTagViewModel_Device_Gateway? settingTagViewModel_Device_Gateway;

        /// <summary>
        /// Held so that back navigation can swap the main window's current page.
        /// </summary>
        internal ViewModels.Windows.MainWindowViewModel mainWindowViewModel;
        #endregion

        #region Property
        /// <summary>
        /// Each setter raises change notification so that bound frame and tab controls pick up the
        /// new value.
        /// </summary>
        public Page SettingDeviceTagFrame
        {
            get { return _SettingDeviceTagFrame; }
            set { _SettingDeviceTagFrame = value; OnPropertyChanged("SettingDeviceTagFrame"); }
        }

        public Page SettingDeviceGatewayFrame
        {
            get { return _SettingDeviceGatewayFrame; }
            set { _SettingDeviceGatewayFrame = value; OnPropertyChanged("SettingDeviceGatewayFrame"); }
        }

        public int TabSelectedIndex
        {
            get { return _TabSelectedIndex; }
            set { _TabSelectedIndex = value; OnPropertyChanged("TabSelectedIndex"); }
        }
        #endregion

        #region Command
        public ICommand NavigationPageCommand { get; set; }
        public ICommand ShowExcelUploadWindowCommand { get; set; }

        public ICommand PageLoadedCommand { get; set; }

        public ICommand DeviceCreateCommand { get; set; }
        public ICommand DeviceSaveCommand { get; set; }
        public ICommand DeviceDeleteCommand { get; set; }
        #endregion

        /// <summary>
        /// Only wires commands here; the tab pages are built later, in CmdPageLoaded.
        /// </summary>
        public SettingTagViewModel_Device(ViewModels.Windows.MainWindowViewModel _mainWindowViewModel)
        {
            mainWindowViewModel = _mainWindowViewModel;

            NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);
            PageLoadedCommand = new RelayCommand(CmdPageLoaded);
            DeviceCreateCommand = new RelayCommand(CmdDeviceCreate);
            DeviceSaveCommand = new RelayCommand(CmdDeviceSave);
            DeviceDeleteCommand = new RelayCommand(CmdDeviceDelete);
        }

        #region Command Method
        private void CmdPageLoaded()
        {
            // Reset to the first tab, so a reload always opens on tag devices.
            TabSelectedIndex = 0;

            settingTag_Device_Tag = new SettingTag_Device_Tag();
            settingTagViewModel_Device_Tag = new SettingTagViewModel_Device_Tag(this, settingTag_Device_Tag);
            // The view model is attached before the page is published, so the frame receives a
            // page that is already wired.
            settingTag_Device_Tag.DataContext = settingTagViewModel_Device_Tag;
            SettingDeviceTagFrame = settingTag_Device_Tag;

            settingTag_Device_Gateway = new SettingTag_Device_Gateway();
            settingTagViewModel_Device_Gateway = new SettingTagViewModel_Device_Gateway(this, settingTag_Device_Gateway);
            settingTag_Device_Gateway.DataContext = settingTagViewModel_Device_Gateway;
            SettingDeviceGatewayFrame = settingTag_Device_Gateway;
        }

        private void CmdNavigateCommand(object para)
        {
            // The parameter is converted to an int flag, so a boxed number or a numeric string
            // both work, while a non-numeric string throws.
            var navigationFlag = Convert.ToInt32(para);
            if (navigationFlag == (int)Enums.NavigationFlag.Back) // btn_BackToSettings_Click
            {
                mainWindowViewModel.FramePage = mainWindowViewModel.settingsPage;
            }
            else
            {
                // Any flag other than Back rebuilds both tabs and discards their previous views
                // and view models.
                CmdPageLoaded();
            }
        }

        private void CmdDeviceCreate()
        {
            // For example, with TabSelectedIndex 1 the call goes to the gateway view model.
            if (TabSelectedIndex == 0)
            {
                settingTagViewModel_Device_Tag.deviceCreate();
            }
            else
            {
                settingTagViewModel_Device_Gateway.deviceCreate();
            }
        }

        private async void CmdDeviceSave()
        {
            if (TabSelectedIndex == 0)
            {
                // Only the active tab's list selection is passed on; the other tab's selection is
                // ignored.
                settingTagViewModel_Device_Tag.deviceSave(settingTag_Device_Tag.Tag_DeviceList.SelectedItems);
            }
            else
            {
                settingTagViewModel_Device_Gateway.deviceSave(settingTag_Device_Gateway.Gateway_GatewayList.SelectedItems);
            }
        }

        private void CmdDeviceDelete()
        {
            if (TabSelectedIndex == 0)
            {
                // Delete takes the same route as save: the active tab's child receives its own
                // list's selected items.
                settingTagViewModel_Device_Tag.deviceDelete(settingTag_Device_Tag.Tag_DeviceList.SelectedItems);
            }
            else
            {
                settingTagViewModel_Device_Gateway.deviceDelete(settingTag_Device_Gateway.Gateway_GatewayList.SelectedItems);
            }
        }
        #endregion
    }
}
