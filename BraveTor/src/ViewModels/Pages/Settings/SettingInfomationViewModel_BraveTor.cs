using System;
using System.Reflection;
using System.Windows.Input;

using BraveTor.Commons;
using BraveTor.ViewModels.Windows;

namespace BraveTor.ViewModels.Pages.Settings
{
    /// <summary>
    /// Program information page: shows the installed version, the same assembly version the
    /// update check compares against the server's.
    /// </summary>
    internal class SettingInfomationViewModel_BraveTor : NotifyPropertyChanged
    {
        MainWindowViewModel _mainWindowViewModel;

        public string Version { get; } = Convert.ToString(Assembly.GetExecutingAssembly().GetName().Version);

        /// <summary>
        /// 페이지 이동
        /// </summary>
        public ICommand NavigationPageCommand { get; set; }

        public SettingInfomationViewModel_BraveTor(MainWindowViewModel mainWindowViewModel)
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
