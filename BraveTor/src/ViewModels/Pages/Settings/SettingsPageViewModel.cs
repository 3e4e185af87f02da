/*
 * Backs the settings page by exposing seven commands, each taking an index that selects one of the
 * page instances held by the main window view model and assigns it to that view model's FramePage.
 * Navigation therefore swaps which page object is shown rather than creating a new one. The
 * constructor wires the commands and subscribes to the page's Loaded and SizeChanged events.
 * Loaded copies the current user's level into USER_LEVEL, and SizeChanged recomputes
 * DynamicColumns from the page width; both properties raise change notifications for bindings.
 */
using System;

namespace BraveTor.ViewModels.Pages.Settings
{
    internal class SettingsPageViewModel : Commons.NotifyPropertyChanged
    {
        /// <summary>
        /// Stays 0 until the page's Loaded event fires, because the only assignment in this class
        /// comes from SettingsPage_Loaded.
        /// </summary>
        private int _USER_LEVEL;
        public int USER_LEVEL
        {
            get
            {
                return _USER_LEVEL;
            }
            set
            {
                // Notifies only on a real change, so reloading the page with the same user level
                // raises no event.
                if (_USER_LEVEL != value)
                {
                    _USER_LEVEL = value;
                    OnPropertyChanged(nameof(USER_LEVEL));
                }
            }
        }
        /// <summary>
        /// Starts at 3, the upper bound UpdateDynamicColumns allows, so the widest layout is used
        /// before the first SizeChanged arrives.
        /// </summary>
        private int dynamicColumns = 3;
        public int DynamicColumns
        {
            get
            {
                return dynamicColumns;
            }
            set
            {
                if (dynamicColumns != value)
                {
                    dynamicColumns = value;
                }
                // Unlike USER_LEVEL, this notifies on every assignment, even an unchanged one. A
                // clamped resize sets it twice: a width of 300 first sets 0, then 1, raising two
                // notifications, the first carrying 0.
                OnPropertyChanged(nameof(DynamicColumns));
            }
        }
        
        #region Private member
        private Views.Pages.Settings.SettingsPage _settingsPage;

        private Wpf.Ui.INavigationWindow _mainWindow;
        private ViewModels.Windows.MainWindowViewModel _mainWindowViewModel;

        #endregion
        
        public System.Windows.Input.ICommand SettingBasicPageCommand { get; }                   // 기본 설정 화면을 보여주는 명령 
        public System.Windows.Input.ICommand SettingMultiFirePageCommand { get; }               // 소화 설정(멀티형) 화면을 보여주는 명령 
        public System.Windows.Input.ICommand SettingHybridFirePageCommand { get; }              // 소화 설정(하이브리드형) 화면을 보여주는 명령 
        public System.Windows.Input.ICommand SettingTagPageCommand { get; }                     // 태그 설정 화면을 보여주는 명령 
        public System.Windows.Input.ICommand SettingAdditionPageCommand { get; }                // 추가 설정 화면을 보여주는 명령
        public System.Windows.Input.ICommand SettingCCTVPageCommand { get; }                    // CCTV 설정 화면을 보여주는 명령 
        public System.Windows.Input.ICommand SettingInfomationPageCommand { get; }              // 정보 화면을 보여주는 명령 
        
        /// <summary>
        /// The view model is given the page it serves and hooks that page's events itself, so the
        /// page must already exist when this runs.
        /// </summary>
        public SettingsPageViewModel(Views.Pages.Settings.SettingsPage settingsPage, Wpf.Ui.INavigationWindow mainWindow, ViewModels.Windows.MainWindowViewModel mainWindowViewModel)
        {
            #region Private member
            _settingsPage = settingsPage;
            _mainWindow = mainWindow;
            _mainWindowViewModel = mainWindowViewModel;
            #endregion

            // Each command forwards its raw parameter to a handler that converts it to an index.
            SettingBasicPageCommand = new Commons.RelayCommand<object>((o) => CmdSettingBasicPage(o));
            SettingMultiFirePageCommand = new Commons.RelayCommand<object>((o) => CmdSettingMultiFirePage(o));
            SettingHybridFirePageCommand = new Commons.RelayCommand<object>((o) => CmdSettingHybridFirePage(o));
            SettingTagPageCommand = new Commons.RelayCommand<object>((o) => CmdSettingTagPage(o));
            SettingAdditionPageCommand = new Commons.RelayCommand<object>((o) => CmdSettingAdditionPage(o));
            SettingCCTVPageCommand = new Commons.RelayCommand<object>((o) => CmdSettingCCTVPage(o));
            SettingInfomationPageCommand = new Commons.RelayCommand<object>((o) => CmdSettingInfomationPage(o));


            // Subscribed here, so any Loaded or SizeChanged raised before this constructor runs is
            // not seen.
            settingsPage.SizeChanged += SettingsPage_SizeChanged;
            settingsPage.Loaded += SettingsPage_Loaded;
        }

        #region • • • Command • • •

        private void CmdSettingBasicPage(object parameter)
        {
            // Convert.ToInt32 turns null into 0, which selects the case 0 page, and parses numeric
            // strings such as "3". A non-numeric string throws FormatException. Indexes with no
            // case leave FramePage unchanged.
            int pageIndex = Convert.ToInt32(parameter);
            switch (pageIndex) 
            {
                case 0:
                    _mainWindowViewModel.FramePage = _mainWindowViewModel.settingPage_User;
                    break;
                case 1:
                    _mainWindowViewModel.FramePage = _mainWindowViewModel.settingPage_Zone;
                    break;
                // Index 2 deliberately assigns nothing, so the current page stays shown.
                case 2: // 화재감지설정 -> 소화설정 화면에 추가
                    break;
                case 3: // 알림 설정 -> UI설정 추가
                    _mainWindowViewModel.FramePage = _mainWindowViewModel.settingPage_UI;
                    break;
                case 4:
                    _mainWindowViewModel.FramePage = _mainWindowViewModel.settingPage_Local;
                    break;
                case 5:
                    _mainWindowViewModel.FramePage = _mainWindowViewModel.settingPage_SiteAlarm;
                    break;
            }
        }

        /// <summary>
        /// Same index-to-page mapping, with valid indexes 0 to 2.
        /// </summary>
        private void CmdSettingMultiFirePage(object parameter)
        {
            int pageIndex = Convert.ToInt32(parameter);
            switch (pageIndex)
            {
                case 0:
                    _mainWindowViewModel.FramePage = _mainWindowViewModel.settingMultiFire_Device;
                    break;
                case 1:
                    _mainWindowViewModel.FramePage = _mainWindowViewModel.settingMultiFire_Schedule;
                    break;
                case 2:
                    _mainWindowViewModel.FramePage = _mainWindowViewModel.settingMultiFire_Control;
                    break;
            }
        }

        /// <summary>
        /// Valid indexes are 0 and 1; anything else leaves the frame as it is.
        /// </summary>
        private void CmdSettingHybridFirePage(object parameter)
        {
            int pageIndex = Convert.ToInt32(parameter);
            switch (pageIndex)
            {
                case 0:
                    _mainWindowViewModel.FramePage = _mainWindowViewModel.settingHybridFire_Device;
                    break;
                case 1:
                    _mainWindowViewModel.FramePage = _mainWindowViewModel.settingHybridFire_Schedule;
                    break;
            }
        }

        /// <summary>
        /// Valid indexes are 0 to 5, each mapped to one tag-related page.
        /// </summary>
        private void CmdSettingTagPage(object parameter)
        {
            int pageIndex = Convert.ToInt32(parameter);
            switch (pageIndex)
            {
                case 0:
                    _mainWindowViewModel.FramePage = _mainWindowViewModel.settingTag_Device;
                    break;
                case 1:
                    _mainWindowViewModel.FramePage = _mainWindowViewModel.settingTag_Employee;
                    break;
                case 2:
                    _mainWindowViewModel.FramePage = _mainWindowViewModel.settingTag_Visitor;
                    break;
                case 3:
                    _mainWindowViewModel.FramePage = _mainWindowViewModel.settingTag_Company;
                    break;
                case 4:
                    _mainWindowViewModel.FramePage = _mainWindowViewModel.settingTag_ZoneLevel;
                    break;
                case 5:
                    _mainWindowViewModel.FramePage = _mainWindowViewModel.settingTag_VisitorTagMapping;
                    break;
            }
        }

        /// <summary>
        /// Only index 0 is handled.
        /// </summary>
        private void CmdSettingAdditionPage(object parameter)
        {
            int pageIndex = Convert.ToInt32(parameter);
            switch (pageIndex) 
            {
                case 0:
                    _mainWindowViewModel.FramePage = _mainWindowViewModel.settingAddition_Device;
                    break;
            }

        }

        /// <summary>
        /// Valid indexes are 0 and 1.
        /// </summary>
        private void CmdSettingCCTVPage(object parameter)
        {
            int pageIndex = Convert.ToInt32(parameter);
            switch (pageIndex)
            {
                case 0:
                    _mainWindowViewModel.FramePage = _mainWindowViewModel.settingCCTV_Device;
                    break;
                case 1:
                    _mainWindowViewModel.FramePage = _mainWindowViewModel.settingCCTV_DeviceMapping;
                    break;
            }

        }

        /// <summary>
        /// Only index 0 is handled.
        /// </summary>
        private void CmdSettingInfomationPage(object parameter)
        {
            int pageIndex = Convert.ToInt32(parameter);
            switch (pageIndex)
            {
                case 0:
                    _mainWindowViewModel.FramePage = _mainWindowViewModel.settingInfomation_BraveTor;
                    break;
            }
        }
        #endregion
        /// <summary>
        /// The level is reread on every load, so a change of user shows the next time the page is
        /// loaded.
        /// </summary>
        private void SettingsPage_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            USER_LEVEL = _mainWindowViewModel.user.level;
        }

        private void SettingsPage_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Uses the new size from the event, not the page's current ActualWidth.
            UpdateDynamicColumns(e.NewSize.Width);
        }

        /// <summary>
        /// Integer division by 500 with truncation, then a clamp to 1 to 3. For example, 1250 gives
        /// 2, 1800 gives 3, 2100 gives 4 and is clamped to 3, and 400 gives 0 and is raised to 1.
        /// </summary>
        private void UpdateDynamicColumns(double pageWidth)
        {
            // Adjust the column count based on the page width
            
            DynamicColumns = (int)(pageWidth / 500);

            if(DynamicColumns < 1)
            {
                DynamicColumns = 1;
            }
            if (DynamicColumns > 3)
            {
                DynamicColumns = 3;
            }
            
        }

    }
}
