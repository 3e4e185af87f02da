using System;
using System.Windows.Input;

using BraveTor.Commons;
using BraveTor.ViewModels.Windows;

namespace BraveTor.ViewModels.Pages.Settings
{
    /// <summary>
    /// 4-in-1 control settings page. Remote control itself is sent per sensor from the floor map
    /// and reset from the control device list; this page only leads back to the settings menu.
    /// </summary>
    internal class SettingMultiFireViewModel_Control : NotifyPropertyChanged
    {
        MainWindowViewModel _mainWindowViewModel;

        /// <summary>
        /// 페이지 이동
        /// </summary>
        public ICommand NavigationPageCommand { get; set; }

        public SettingMultiFireViewModel_Control(MainWindowViewModel mainWindowViewModel)
        {
            _mainWindowViewModel = mainWindowViewModel;

            NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);
        }

        private void CmdNavigateCommand(object para)
        {
            // 뒤로가기 버튼 눌렀을 때
            if (Convert.ToInt32(para) == (int)Enums.NavigationFlag.Back)
            {
                _mainWindowViewModel.FramePage = _mainWindowViewModel.settingsPage;
            }
        }
    }
}
