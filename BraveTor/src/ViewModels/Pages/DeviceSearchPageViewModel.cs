/*
 * Backs a device search page by building four child search pages (fire sensor, fire gateway, tag
 * sensor and tag gateway) and exposing them as Page properties alongside a selected tab index. The
 * constructor does all the wiring. It stores the window references and the main window view model,
 * then creates the loaded command. Next it builds each child page, gives it its own view model as
 * DataContext, and publishes it through a property setter so change notification fires. Every
 * child view model receives the same main window view model instance, which is the state they
 * share.
 */
using BraveTor.Commons;
using BraveTor.Views.Pages;
using BraveTor.Views.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BraveTor.ViewModels.Pages
{
    internal class DeviceSearchPageViewModel : NotifyPropertyChanged
    {
        #region Field
        private int _TabSelectedIndex;
        /// <summary>
        /// Index of the selected tab. The setter raises a change notification on every assignment,
        /// even when the value is unchanged.
        /// </summary>
        public int TabSelectedIndex
        {
            get
            {
                return _TabSelectedIndex;
            }
            set
            {
                _TabSelectedIndex = value;
                OnPropertyChanged(nameof(TabSelectedIndex));
            }
        }
        private Page _SearchDeviceFireSensorFrame;
        /// <summary>
        /// Each Page property holds one child page built in the constructor. Assigning through the
        /// setter rather than the backing field is what tells bindings that the page has arrived.
        /// </summary>
        public Page SearchDeviceFireSensorFrame
        {
            get => _SearchDeviceFireSensorFrame;

            set
            {
                _SearchDeviceFireSensorFrame = value;
                OnPropertyChanged(nameof(SearchDeviceFireSensorFrame));
            }
        }
        private Page _SearchDeviceFireGatewayFrame;
        public Page SearchDeviceFireGatewayFrame
        {
            get => _SearchDeviceFireGatewayFrame;

            set
            {
                _SearchDeviceFireGatewayFrame = value;
                OnPropertyChanged(nameof(SearchDeviceFireGatewayFrame));
            }
        }
        private Page _SearchDeviceTagFrame;
        public Page SearchDeviceTagFrame
        {
            get => _SearchDeviceTagFrame;

            set
            {
                _SearchDeviceTagFrame = value;
                OnPropertyChanged(nameof(SearchDeviceTagFrame));
            }
        }

        private Page _SearchDeviceTagGatewayFrame;
        public Page SearchDeviceTagGatewayFrame
        {
            get => _SearchDeviceTagGatewayFrame;

            set
            {
                _SearchDeviceTagGatewayFrame = value;
                OnPropertyChanged(nameof(SearchDeviceTagGatewayFrame));
            }
        }
        //Page
        private FireSensorSearchPage _fireSensorSearchPage;
        /// <summary>
        /// Each page field is paired with the view model that becomes that page's DataContext.
        /// </summary>
        private FireSensorSearchPageViewModel _fireSensorSearchPageViewModel;
        //Page
        private FireGateWaySearchPage _fireGateWaySearchPage;
        private FireGateWaySearchPageViewModel _fireGateWaySearchPageViewModel;
        //Page
        private TagSensorSearchPage _tagSensorSearchPage;
        private TagSensorSearchPageViewModel _tagSensorSearchPageViewModel;
        //Page
        private TagGateWaySearchPage _tagGateWaySearchPage;
        private TagGateWaySearchPageViewModel _tagGateWaySearchPageViewModel;
        #endregion Field

        #region Command
        /// <summary>
        /// Created once in the constructor and routed to CmdPageLoaded.
        /// </summary>
        public ICommand PageLoadedCommand { get; }
        #endregion Command
        #region constructor
        private DeviceSearchPage _deviceSearchPage;
        private MainWindow _mainWindow;
        private ViewModels.Windows.MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Within each page block the order matters. The page is created first because its view
        /// model constructor takes the page. Then DataContext is set. Only then is the page
        /// assigned to its property, so bindings receive a fully wired page.
        /// </summary>
        public DeviceSearchPageViewModel(DeviceSearchPage deviceSearchPage, MainWindow mainWindow, ViewModels.Windows.MainWindowViewModel mainWindowViewModel)
        {
            this._deviceSearchPage = deviceSearchPage;
            this._mainWindow = mainWindow;
            this._mainWindowViewModel = mainWindowViewModel;
            #region Command
            PageLoadedCommand = new RelayCommand(CmdPageLoaded, null);
            #endregion Command
            #region Page
            // Fields start null in a new instance, so this block builds the page and its view
            // model during construction.
            if (_fireSensorSearchPage == null)
            {
                _fireSensorSearchPage = new FireSensorSearchPage();
                _fireSensorSearchPageViewModel = new FireSensorSearchPageViewModel(_mainWindowViewModel, _fireSensorSearchPage);
                _fireSensorSearchPage.DataContext = _fireSensorSearchPageViewModel;
            }
            SearchDeviceFireSensorFrame = _fireSensorSearchPage;
            if (_fireGateWaySearchPage == null)
            {
                _fireGateWaySearchPage = new FireGateWaySearchPage();
                _fireGateWaySearchPageViewModel = new FireGateWaySearchPageViewModel(_mainWindowViewModel, _fireGateWaySearchPage);
                _fireGateWaySearchPage.DataContext = _fireGateWaySearchPageViewModel;
            }
            SearchDeviceFireGatewayFrame = _fireGateWaySearchPage;
            if (_tagSensorSearchPage == null)
            {
                _tagSensorSearchPage = new TagSensorSearchPage();
                _tagSensorSearchPageViewModel = new TagSensorSearchPageViewModel(_mainWindowViewModel, _tagSensorSearchPage);
                _tagSensorSearchPage.DataContext = _tagSensorSearchPageViewModel;
            }
            SearchDeviceTagFrame = _tagSensorSearchPage;
            if (_tagGateWaySearchPage == null)
            {
                _tagGateWaySearchPage = new TagGateWaySearchPage();
                _tagGateWaySearchPageViewModel = new TagGateWaySearchPageViewModel(_mainWindowViewModel, _tagGateWaySearchPage);
                _tagGateWaySearchPage.DataContext = _tagGateWaySearchPageViewModel;
            }
            SearchDeviceTagGatewayFrame = _tagGateWaySearchPage;
            #endregion Page
        }
        #endregion constructor
        /// <summary>
        /// Target of PageLoadedCommand. Its body is empty, so executing the command has no effect.
        /// </summary>
        private void CmdPageLoaded()
        {

        }
    }
}
