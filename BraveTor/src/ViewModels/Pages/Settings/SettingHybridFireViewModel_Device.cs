/*
 * Hosts the hybrid fire device settings page, which shows a sensor tab and a gateway tab, each a
 * separate page with its own view model. On page load both pages and their view models are created
 * once and then reused, and the tab index returns to the first tab. The create, save and delete
 * commands pick the child view model by TabSelectedIndex, 0 for sensors and 1 for gateways, and
 * hand it the items selected in that page's device list. After a confirmed Excel upload, both
 * child lists are reset and reloaded.
 */
using System;
using System.Net.Sockets;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages;
using BraveTor.Views.Pages.Settings;
using BraveTor.Views.Windows;
using static System.Net.Mime.MediaTypeNames;

namespace BraveTor.ViewModels.Pages.Settings
{
    internal class SettingHybridFireViewModel_Device : NotifyPropertyChanged
    {
        #region "속성(페이지 프레임)"

        /// <summary>
        /// No equality check, so every assignment raises PropertyChanged, including CmdPageLoaded's
        /// reassignment of the same cached page.
        /// </summary>
        private Page _SettingDeviceHybridFireSensorFrame;
        public Page SettingDeviceHybridFireSensorFrame
        {
            get => _SettingDeviceHybridFireSensorFrame;
            set
            {
                _SettingDeviceHybridFireSensorFrame = value;

                OnPropertyChanged(nameof(SettingDeviceHybridFireSensorFrame));
            }
        }

        private Page _SettingDeviceHybridFireGatewayFrame;
        public Page SettingDeviceHybridFireGatewayFrame
        {
            get => _SettingDeviceHybridFireGatewayFrame;
            set
            {
                _SettingDeviceHybridFireGatewayFrame = value;

                OnPropertyChanged(nameof(SettingDeviceHybridFireGatewayFrame));
            }
        }

        /// <summary>
        /// Bound to the tab control; the command handlers act only for 0 and 1 and ignore any other
        /// value.
        /// </summary>
        private int _TabSelectedIndex;
        public int TabSelectedIndex
        {
            get => _TabSelectedIndex;
            set
            {
                _TabSelectedIndex = value;

                OnPropertyChanged(nameof(TabSelectedIndex));
            }
        }

		#endregion

		#region "Command"
		public ICommand NavigationPageCommand { get; set; }
        public ICommand ShowExcelUploadWindowCommand { get; set; }
        public ICommand PageLoadedCommand { get; set; }
        public ICommand DeviceCreateCommand { get; set; }
        public ICommand DeviceSaveCommand { get; set; }
        public ICommand DeviceDeleteCommand { get; set; }

        #endregion

        // 상위 ViewModel (공유 데이터)
        internal MainWindowViewModel _mainWindowViewModel;

        /// <summary>
        /// Created on first page load and kept for the life of this view model, so the child pages
        /// and their state survive navigating away and back.
        /// </summary>
        private SettingHybridFire_Device_Sensor _hybridFire_Device_Sensor;
        private SettingHybridFire_Device_Gateway _hybridFire_Device_Gateway;

        // 설정 하이브리드 화재 장치 뷰모델
        private SettingHybridFireViewModel_Device_Sensor _hybridFireViewModel_Device_Sensor;
        private SettingHybridFireViewModel_Device_Gateway _hybridFireViewModel_Device_Gateway;

        /// <summary>
        /// Only wires the commands; the child pages are built when PageLoadedCommand runs.
        /// </summary>
        public SettingHybridFireViewModel_Device(MainWindowViewModel mainWindowViewModel)
        {
            _mainWindowViewModel = mainWindowViewModel;

            NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);
            PageLoadedCommand = new RelayCommand(CmdPageLoaded);
            ShowExcelUploadWindowCommand = new RelayCommand(CmdShowExcelUploadWindow);
            DeviceCreateCommand = new RelayCommand(CmdDeviceCreate);
            DeviceSaveCommand = new RelayCommand(CmdDeviceSave);
            DeviceDeleteCommand = new RelayCommand(CmdDeviceDelete);
        }

        private void CmdPageLoaded()
        {
            // Each load starts on the first tab.
            TabSelectedIndex = 0;

            if (_hybridFire_Device_Sensor == null)
            {
                // 설정 하이브리드 화재 장치 센서
                _hybridFire_Device_Sensor = new SettingHybridFire_Device_Sensor();
                // The child view model receives this parent and its page, and becomes the page's
                // DataContext.
                _hybridFireViewModel_Device_Sensor = new SettingHybridFireViewModel_Device_Sensor(this, _hybridFire_Device_Sensor);
                _hybridFire_Device_Sensor.DataContext = _hybridFireViewModel_Device_Sensor;
            }
            // Assigned on every load, even when the page already exists, so the frame shows the
            // cached page.
            SettingDeviceHybridFireSensorFrame = _hybridFire_Device_Sensor;

            if (_hybridFire_Device_Gateway == null)
            {
                // 설정 하이브리드 화재 장치 게이트웨이
                _hybridFire_Device_Gateway = new SettingHybridFire_Device_Gateway();
                _hybridFireViewModel_Device_Gateway = new SettingHybridFireViewModel_Device_Gateway(this, _hybridFire_Device_Gateway);
                _hybridFire_Device_Gateway.DataContext = _hybridFireViewModel_Device_Gateway;
            }
            SettingDeviceHybridFireGatewayFrame = _hybridFire_Device_Gateway;
        }

        // 네비게이션 Command 설정
        private void CmdNavigateCommand(object para)
        {
            // The parameter must convert to an int; a Back flag returns to the settings page, and
            // any other value reruns the page load.
            int idx = Convert.ToInt32(para);

            if (idx == (int)Enums.NavigationFlag.Back)
            {
                _mainWindowViewModel.FramePage = _mainWindowViewModel.settingsPage;
            }
            else
            {
                CmdPageLoaded();
            }
        }

        private async void CmdShowExcelUploadWindow()
        {
            // A new upload window and view model are made on each call.
            ExcelUploadWindow excelUploadWindow = new();

            ExcelUploadWindowViewModel excelUploadViewModel = new ExcelUploadWindowViewModel(excelUploadWindow, 2); // Hybrid Fire

            excelUploadWindow.DataContext = excelUploadViewModel;


            // ShowDialog returns true only when the window's DialogResult was set to true; on
            // false or null nothing is reloaded.
            if (excelUploadWindow.ShowDialog() == true) // ShowDialog는 모달 형태로 먼저 불러온 창이 닫히기 전까지 다른 작업을 할 수 없도록 함.
            {   //모달 형태을 제외한 경우, Show()를 호출하는 경우에는 다른 작업을 하고 창을 닫아도 다른 작업이 막히지 않는다.

                // The null checks cover an upload made before page load has created the child view
                // models; each list has its pagination reset before its devices are reloaded,
                // sensors first, then gateways.
                if (_hybridFireViewModel_Device_Sensor != null)
                {
                    _hybridFireViewModel_Device_Sensor.ListPaginationReset();
                    await _hybridFireViewModel_Device_Sensor.GetDevices();
                }
                if (_hybridFireViewModel_Device_Gateway != null)
                {
                    _hybridFireViewModel_Device_Gateway.ListPaginationReset();
                    await _hybridFireViewModel_Device_Gateway.GetDevices();
                }
            }
        }

        // 장치를 생성
        private void CmdDeviceCreate()
        {
            // Sensor Tab
            if (TabSelectedIndex == 0)
            {
                // Creating needs only the child view model, not its page.
                if (_hybridFireViewModel_Device_Sensor == null) return;

                _hybridFireViewModel_Device_Sensor.deviceCreate();
            }
            // Gateway Tab
            else if (TabSelectedIndex == 1)
            {
                if (_hybridFireViewModel_Device_Gateway == null) return;

                _hybridFireViewModel_Device_Gateway.deviceCreate();
            }
        }

        // 장치를 저장
        private void CmdDeviceSave()
        {
            // Sensor Tab
            if (TabSelectedIndex == 0)
            {
                // Save and delete also need the page, since the selection comes from its device
                // list control.
                if (_hybridFireViewModel_Device_Sensor == null) return;
                if (_hybridFire_Device_Sensor == null) return;

                // SelectedItems is the list control's current selection, so the rows the user has
                // highlighted are what deviceSave receives.
                _hybridFireViewModel_Device_Sensor.deviceSave(_hybridFire_Device_Sensor.Sensor_DeviceList.SelectedItems);
            }
            // Gateway Tab
            else if (TabSelectedIndex == 1)
            {
                if (_hybridFireViewModel_Device_Gateway == null) return;
                if (_hybridFire_Device_Gateway == null) return;

                _hybridFireViewModel_Device_Gateway.deviceSave(_hybridFire_Device_Gateway.Gateway_DeviceList.SelectedItems);
            }
        }

        // 장치를 삭제
        private void CmdDeviceDelete()
        {
            // Sensor Tab
            if (TabSelectedIndex == 0)
            {
                if (_hybridFireViewModel_Device_Sensor == null) return;
                if (_hybridFire_Device_Sensor == null) return;

                // Same selection source as saving; the child view model decides how the selected
                // devices are deleted.
                _hybridFireViewModel_Device_Sensor.deviceDelete(_hybridFire_Device_Sensor.Sensor_DeviceList.SelectedItems);
            }
            // Gateway Tab
            else if (TabSelectedIndex == 1)
            {
                if (_hybridFireViewModel_Device_Gateway == null) return;
                if (_hybridFire_Device_Gateway == null) return;

                _hybridFireViewModel_Device_Gateway.deviceDelete(_hybridFire_Device_Gateway.Gateway_DeviceList.SelectedItems);
            }
        }
    }
}
