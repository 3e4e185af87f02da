/*
 * Hosts five data-analysis sub-pages in one frame and switches between them by a numeric menu code
 * (1, 11, 12, 21 or 22). The constructor builds each sub-page once, gives it a new view model, and
 * binds the two through DataContext. MenuClickCommand turns its string parameter into a code and
 * stores it in SelectedMenu. NavItemAutoActive then reads that code to set the matching IsActive
 * flag, and the matching page is placed in DataAnalysisFrame. PageLoadedCommand resets the view to
 * code 1. Each sub-page view model also receives this instance and the main window view model.
 */
using BraveTor.Commons;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages.DataAnalyses;
using BraveTor.Views.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BraveTor.ViewModels.Pages.DataAnalyses
{
    internal class DataAnalysisPageViewModel : NotifyPropertyChanged
    {
        private Page? _dataAnalysisFrame;
        public Page? DataAnalysisFrame
        {
            get { return _dataAnalysisFrame; }
            // Notification is raised on every assignment, even when the same page is set again, so
            // the bound frame is refreshed each time.
            set { _dataAnalysisFrame = value; OnPropertyChanged(nameof(DataAnalysisFrame)); }
        }
        /// <summary>
        /// Holds the last menu code set by a command; NavItemAutoActive reads it to decide which
        /// IsActive flag is true.
        /// </summary>
        private int _selectedMenu;
        public int SelectedMenu
        {
            get { return _selectedMenu; }
            set { _selectedMenu = value; OnPropertyChanged(nameof(SelectedMenu)); }
        }
        /// <summary>
        /// 화재발생현황 메뉴 활성 여부
        /// </summary>
        private Boolean _IsActive_1;
        /// <summary>
        /// The five IsActive flags mirror SelectedMenu for the view's menu highlighting; for a
        /// known code, exactly one of them is true.
        /// </summary>
        public Boolean IsActive_1
        {
            get { return _IsActive_1; }
            set { _IsActive_1 = value; OnPropertyChanged(nameof(IsActive_1)); }
        }

        /// <summary>
        /// 복합형(열감지기형) 메뉴 활성 여부
        /// </summary>
        private Boolean _IsActive_11;
        public Boolean IsActive_11
        {
            get { return _IsActive_11; }
            set { _IsActive_11 = value; OnPropertyChanged(nameof(IsActive_11)); }
        }
        /// <summary>
        /// 복합형(발신기형) 메뉴 활성 여부
        /// </summary>
        private Boolean _IsActive_12;
        public Boolean IsActive_12
        {
            get { return _IsActive_12; }
            set { _IsActive_12 = value; OnPropertyChanged(nameof(IsActive_12)); }
        }

        /// <summary>
        /// 혼합형(열감지기형) 메뉴 활성 여부
        /// </summary>
        private Boolean _IsActive_21;
        public Boolean IsActive_21
        {
            get { return _IsActive_21; }
            set { _IsActive_21 = value; OnPropertyChanged(nameof(IsActive_21)); }
        }
        /// <summary>
        /// 혼합형(발신기형) 메뉴 활성 여부
        /// </summary>
        private Boolean _IsActive_22;
        public Boolean IsActive_22
        {
            get { return _IsActive_22; }
            set { _IsActive_22 = value; OnPropertyChanged(nameof(IsActive_22)); }
        }
        #region Field
        /// <summary>
        /// Each page is paired with the view model that serves as its DataContext; the pages are
        /// kept so switching menus reuses them rather than rebuilding them.
        /// </summary>
        private DataAnalysis_Report_Fire? _dataAnalysis_Report_Fire;
        private DataAnalysisViewModel_Report_Fire? _dataAnalysisViewModel_Report_Fire;
        private DataAnalysis_MultiFire_Sensor? _dataAnalysis_MultiFire_Sensor;
        private DataAnalysisViewModel_MultiFire_Sensor? _dataAnalysisViewModel_MultiFire_Sensor;
        private DataAnalysis_MultiFire_Alarm? _dataAnalysis_MultiFire_Alarm;
        private DataAnalysisViewModel_MultiFire_Alarm? _dataAnalysisViewModel_MultiFire_Alarm;
        private DataAnalysis_HybridFire_Sensor? _dataAnalysis_HybridFire_Sensor;
        private DataAnalysisViewModel_HybridFire_Sensor? _dataAnalysisViewModel_HybridFire_Sensor;
        private DataAnalysis_HybridFire_Alarm? _dataAnalysis_HybridFire_Alarm;
        private DataAnalysisViewModel_HybridFire_Alarm? _dataAnalysisViewModel_HybridFire_Alarm;
        private DataAnalysisPage _dataAnalysisPage;
        private MainWindow _mainWindow;
        private MainWindowViewModel _mainWindowViewModel;
        #endregion
        #region ICommand
        public ICommand PageLoadedCommand { get; }
        public ICommand MenuClickCommand { get; }
        #endregion
        #region Constructor
        public DataAnalysisPageViewModel(DataAnalysisPage dataAnalysisPage, MainWindow mainWindow, MainWindowViewModel mainWindowViewModel)
        {
            _dataAnalysisPage = dataAnalysisPage;
            _mainWindow = mainWindow;
            _mainWindowViewModel = mainWindowViewModel;

            // MenuClickCommand uses the generic RelayCommand so the view's command parameter
            // arrives as a string holding the menu code.
            PageLoadedCommand = new RelayCommand(CmdPageLoaded);
            MenuClickCommand = new RelayCommand<string>(CmdMenuClick);

            // The fields are still null when the constructor runs, so each of these checks passes
            // and every page pair is created exactly once per instance of this view model.
            if (_dataAnalysis_Report_Fire == null)
            {
                _dataAnalysis_Report_Fire = new DataAnalysis_Report_Fire();
                // Unlike the other four view models, this one takes its page as the first argument
                // and this instance last; keep that order if the call is changed.
                _dataAnalysisViewModel_Report_Fire = new DataAnalysisViewModel_Report_Fire(_dataAnalysis_Report_Fire, _mainWindowViewModel, this);
                // Setting DataContext lets the page's bindings resolve against its own view model.
                _dataAnalysis_Report_Fire.DataContext = _dataAnalysisViewModel_Report_Fire;
            }

            if (_dataAnalysis_MultiFire_Sensor == null)
            {
                _dataAnalysis_MultiFire_Sensor = new DataAnalysis_MultiFire_Sensor();
                _dataAnalysisViewModel_MultiFire_Sensor = new DataAnalysisViewModel_MultiFire_Sensor(this, _mainWindowViewModel, _dataAnalysis_MultiFire_Sensor);
                _dataAnalysis_MultiFire_Sensor.DataContext = _dataAnalysisViewModel_MultiFire_Sensor;
            }

            if (_dataAnalysis_MultiFire_Alarm == null)
            {
                _dataAnalysis_MultiFire_Alarm = new DataAnalysis_MultiFire_Alarm();
                _dataAnalysisViewModel_MultiFire_Alarm = new DataAnalysisViewModel_MultiFire_Alarm(this, _mainWindowViewModel, _dataAnalysis_MultiFire_Alarm);
                _dataAnalysis_MultiFire_Alarm.DataContext = _dataAnalysisViewModel_MultiFire_Alarm;
            }

            if (_dataAnalysis_HybridFire_Sensor == null)
            {
                _dataAnalysis_HybridFire_Sensor = new DataAnalysis_HybridFire_Sensor();
                _dataAnalysisViewModel_HybridFire_Sensor = new DataAnalysisViewModel_HybridFire_Sensor(this, _mainWindowViewModel, _dataAnalysis_HybridFire_Sensor);
                _dataAnalysis_HybridFire_Sensor.DataContext = _dataAnalysisViewModel_HybridFire_Sensor;
            }

            if (_dataAnalysis_HybridFire_Alarm == null)
            {
                _dataAnalysis_HybridFire_Alarm = new DataAnalysis_HybridFire_Alarm();
                _dataAnalysisViewModel_HybridFire_Alarm = new DataAnalysisViewModel_HybridFire_Alarm(this, _mainWindowViewModel, _dataAnalysis_HybridFire_Alarm);
                _dataAnalysis_HybridFire_Alarm.DataContext = _dataAnalysisViewModel_HybridFire_Alarm;
            }
        }
        #endregion
        #region Method
        /// <summary>
        /// Every page load returns to menu 1, the fire report page, whatever was selected before.
        /// </summary>
        private void CmdPageLoaded()
        {
            // SelectedMenu must be set before NavItemAutoActive runs, because that method switches
            // on SelectedMenu rather than taking a parameter.
            SelectedMenu = 1;
            NavItemAutoActive();
            DataAnalysisFrame = _dataAnalysis_Report_Fire;
        }
        private void CmdMenuClick(string? parameter)
        {
            // int.Parse throws on a null or non-numeric parameter, so each menu item in the view
            // must pass one of the codes as text.
            int menu = int.Parse(parameter);
            SelectedMenu = menu;
            NavItemAutoActive();
            // A parsed code outside the five cases still overwrites SelectedMenu, but it leaves
            // the frame and all IsActive flags unchanged. For example, "21" selects the
            // HybridFire_Sensor page, and NavItemAutoActive has already set only IsActive_21 to
            // true.
            switch (menu)
            {
                case 1:
                    DataAnalysisFrame = _dataAnalysis_Report_Fire;
                    break;
                case 11:
                    DataAnalysisFrame = _dataAnalysis_MultiFire_Sensor;
                    break;
                case 12:
                    DataAnalysisFrame = _dataAnalysis_MultiFire_Alarm;
                    break;
                case 21:
                    DataAnalysisFrame = _dataAnalysis_HybridFire_Sensor;
                    break;
                case 22:
                    DataAnalysisFrame = _dataAnalysis_HybridFire_Alarm;
                    break;
            }
        }
        /// <summary>
        /// Sets all five flags from SelectedMenu, and each assignment raises a change notification.
        /// Writing the whole set in every case clears the previous highlight, so the view never
        /// shows two active items.
        /// </summary>
        private void NavItemAutoActive()
        {
            switch (SelectedMenu)
            {
                case 1:
                    IsActive_1 = true;
                    IsActive_11 = false;
                    IsActive_12 = false;
                    IsActive_21 = false;
                    IsActive_22 = false;

                    break;
                case 11:
                    IsActive_1 = false;
                    IsActive_11 = true;
                    IsActive_12 = false;
                    IsActive_21 = false;
                    IsActive_22 = false;

                    break;
                case 12:
                    IsActive_1 = false;
                    IsActive_11 = false;
                    IsActive_12 = true;
                    IsActive_21 = false;
                    IsActive_22 = false;

                    break;
                case 21:
                    IsActive_1 = false;
                    IsActive_11 = false;
                    IsActive_12 = false;
                    IsActive_21 = true;
                    IsActive_22 = false;

                    break;
                case 22:
                    IsActive_1 = false;
                    IsActive_11 = false;
                    IsActive_12 = false;
                    IsActive_21 = false;
                    IsActive_22 = true;

                    break;
            }
        }
        #endregion
    }
}
