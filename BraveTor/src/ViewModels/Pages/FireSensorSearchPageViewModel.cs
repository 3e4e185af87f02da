/*
 * Backs a WPF page that searches fire sensor records by many filters, shows the results 15 rows
 * per page with a five-button pager, and opens a floor monitoring view when a row is
 * double-clicked. Bound text fields and checkboxes hold the filter. Before each query, CodeRefresh
 * folds the four code checkboxes into the NumCode bit sum and StatusRefresh turns the three status
 * checkboxes into TxtStatus. The search, reset and paging commands set _currentPage and the sort
 * fields, then call LoadDataAsync. That method runs one list query and one count query with the
 * same filters, numbers the rows, refills Devices and lays out the pager from Total. A column
 * header click runs the same pair of queries directly with the chosen sort column, and the
 * double-click handler swaps a new monitoring page into the main window.
 */
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Services;
using BraveTor.Views.Pages;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Windows;
using Wpf.Ui.Controls;
using System.Windows;
using System.Threading;

namespace BraveTor.ViewModels.Pages
{
    /// <summary>
    /// Command handlers share _currentPage, _orderByflagIndex, _isAscending_flag and the filter
    /// properties. Each handler sets the paging and sort fields first and then starts a load,
    /// because LoadDataAsync reads them only once it holds the semaphore. Setters raise change
    /// notifications with a literal property-name string. If you rename a property, change its
    /// string as well, or bindings to it stop refreshing.
    /// </summary>
    internal class FireSensorSearchPageViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Holds the TxtMac filter text. It is passed unchanged as the first string filter to both
        /// the list query and the count query, so the row list and Total are filtered alike.
        /// </summary>
        private string _TxtMac = "";
        public string TxtMac
        {
            get { return _TxtMac; }
            set
            {
                // The equality guard skips the notification when a binding writes back the same
                // text. This avoids extra refreshes of every control bound to this property. The
                // same guard repeats in every notifying setter in this class.
                if (_TxtMac != value)
                {
                    _TxtMac = value;
                    OnPropertyChanged("TxtMac");
                }
            }
        }

        /// <summary>
        /// Lower end of a battery range filter, paired with TxtBatteryEnd. Like every Start/End
        /// pair here, both ends stay raw strings. This class never parses them or checks that start
        /// is at most end; the query methods get them exactly as typed.
        /// </summary>
        private string _TxtBatteryStart = "";
        public string TxtBatteryStart
        {
            get { return _TxtBatteryStart; }
            set
            {
                if (_TxtBatteryStart != value)
                {
                    _TxtBatteryStart = value;
                    OnPropertyChanged("TxtBatteryStart");
                }
            }
        }

        private string _TxtBatteryEnd = "";
        public string TxtBatteryEnd
        {
            get { return _TxtBatteryEnd; }
            set
            {
                if (_TxtBatteryEnd != value)
                {
                    _TxtBatteryEnd = value;
                    OnPropertyChanged("TxtBatteryEnd");
                }
            }
        }

        /// <summary>
        /// NumCode raises no change notification because it is a derived value, not user input.
        /// CodeRefresh resets it to 0 and rebuilds it from the code checkboxes right before every
        /// list and count query. A value set from outside is therefore overwritten before it can
        /// reach a search.
        /// </summary>
        private int _NumCode = 0;
        public int NumCode
        {
            get { return _NumCode; }
            set { _NumCode = value; }
        }

        /// <summary>
        /// When checked, CodeRefresh adds 4 to NumCode. StatusSearchChange with parameter 1 or 3
        /// clears it, as does SearchClear.
        /// </summary>
        private bool _IsCheck_FlameCode = false;
        public bool IsCheck_FlameCode
        {
            get { return _IsCheck_FlameCode; }
            set
            {
                if (_IsCheck_FlameCode != value)
                {
                    _IsCheck_FlameCode = value;
                    OnPropertyChanged("IsCheck_FlameCode");
                }
            }
        }

        /// <summary>
        /// When checked, CodeRefresh adds 1 to NumCode, the lowest bit of the code sum.
        /// </summary>
        private bool _IsCheck_SmokeCode = false;
        public bool IsCheck_SmokeCode
        {
            get { return _IsCheck_SmokeCode; }
            set
            {
                if (_IsCheck_SmokeCode != value)
                {
                    _IsCheck_SmokeCode = value;
                    OnPropertyChanged("IsCheck_SmokeCode");
                }
            }
        }

        /// <summary>
        /// When checked, CodeRefresh adds 2 to NumCode.
        /// </summary>
        private bool _IsCheck_TemperCode = false;
        public bool IsCheck_TemperCode
        {
            get { return _IsCheck_TemperCode; }
            set
            {
                if (_IsCheck_TemperCode != value)
                {
                    _IsCheck_TemperCode = value;
                    OnPropertyChanged("IsCheck_TemperCode");
                }
            }
        }

        /// <summary>
        /// When checked, CodeRefresh adds 16 to NumCode. No checkbox in this class contributes 8,
        /// so that bit stays clear in every NumCode built here.
        /// </summary>
        private bool _IsCheck_DiffTemperCode = false;
        public bool IsCheck_DiffTemperCode
        {
            get { return _IsCheck_DiffTemperCode; }
            set
            {
                if (_IsCheck_DiffTemperCode != value)
                {
                    _IsCheck_DiffTemperCode = value;
                    OnPropertyChanged("IsCheck_DiffTemperCode");
                }
            }
        }


        /// <summary>
        /// Start of the flame value range filter. It is forwarded as a string beside TxtFlameEnd,
        /// in the position after NumCode in both query calls.
        /// </summary>
        private string _TxtFlameStart = "";
        public string TxtFlameStart
        {
            get { return _TxtFlameStart; }
            set
            {
                if (_TxtFlameStart != value)
                {
                    _TxtFlameStart = value;
                    OnPropertyChanged("TxtFlameStart");
                }
            }
        }

        private string _TxtFlameEnd = "";
        public string TxtFlameEnd
        {
            get { return _TxtFlameEnd; }
            set
            {
                if (_TxtFlameEnd != value)
                {
                    _TxtFlameEnd = value;
                    OnPropertyChanged("TxtFlameEnd");
                }
            }
        }

        /// <summary>
        /// Start of the flame threshold range filter, sent after the flame value range in both
        /// queries and cleared by SearchClear.
        /// </summary>
        private string _TxtFlameThreshStart = "";
        public string TxtFlameThreshStart
        {
            get { return _TxtFlameThreshStart; }
            set
            {
                if (_TxtFlameThreshStart != value)
                {
                    _TxtFlameThreshStart = value;
                    OnPropertyChanged("TxtFlameThreshStart");
                }
            }
        }

        private string _TxtFlameThreshEnd = "";
        public string TxtFlameThreshEnd
        {
            get { return _TxtFlameThreshEnd; }
            set
            {
                if (_TxtFlameThreshEnd != value)
                {
                    _TxtFlameThreshEnd = value;
                    OnPropertyChanged("TxtFlameThreshEnd");
                }
            }
        }

        /// <summary>
        /// Name filter text, sent third among the string filters in both query calls.
        /// </summary>
        private string _TxtName = "";
        public string TxtName
        {
            get { return _TxtName; }
            set
            {
                if (_TxtName != value)
                {
                    _TxtName = value;
                    OnPropertyChanged("TxtName");
                }
            }
        }

        /// <summary>
        /// Start of the RSSI range filter, sent with TxtRssiEnd right before TxtStatus in the query
        /// argument list.
        /// </summary>
        private string _TxtRssiStart = "";
        public string TxtRssiStart
        {
            get { return _TxtRssiStart; }
            set
            {
                if (_TxtRssiStart != value)
                {
                    _TxtRssiStart = value;
                    OnPropertyChanged("TxtRssiStart");
                }
            }
        }

        private string _TxtRssiEnd = "";
        public string TxtRssiEnd
        {
            get { return _TxtRssiEnd; }
            set
            {
                if (_TxtRssiEnd != value)
                {
                    _TxtRssiEnd = value;
                    OnPropertyChanged("TxtRssiEnd");
                }
            }
        }

        /// <summary>
        /// TxtStatus has no change notification because StatusRefresh rewrites it from the three
        /// status checkboxes before every query. The value that is sent is one of "0", "1", "99" or
        /// the empty string.
        /// </summary>
        private string _TxtStatus = "";
        public string TxtStatus
        {
            get { return _TxtStatus; }
            set { _TxtStatus = value; }
        }

        /// <summary>
        /// Highest-priority status choice: when checked, StatusRefresh sends "0" whatever the other
        /// two status boxes say.
        /// </summary>
        private bool _IsCheck_NormalStatus = false;
        public bool IsCheck_NormalStatus
        {
            get { return _IsCheck_NormalStatus; }
            set
            {
                if (_IsCheck_NormalStatus != value)
                {
                    _IsCheck_NormalStatus = value;
                    OnPropertyChanged("IsCheck_NormalStatus");
                }
            }
        }

        /// <summary>
        /// Sends "1" as TxtStatus, but only while the normal-status box is unchecked, because
        /// StatusRefresh tests that box first.
        /// </summary>
        private bool _IsCheck_AlarmStatus = false;
        public bool IsCheck_AlarmStatus
        {
            get { return _IsCheck_AlarmStatus; }
            set
            {
                if (_IsCheck_AlarmStatus != value)
                {
                    _IsCheck_AlarmStatus = value;
                    OnPropertyChanged("IsCheck_AlarmStatus");
                }
            }
        }

        /// <summary>
        /// Sends "99" only when neither the normal nor the alarm box is checked, since it is the
        /// last branch StatusRefresh reaches.
        /// </summary>
        private bool _IsCheck_DropStatus = false;
        public bool IsCheck_DropStatus
        {
            get { return _IsCheck_DropStatus; }
            set
            {
                if (_IsCheck_DropStatus != value)
                {
                    _IsCheck_DropStatus = value;
                    OnPropertyChanged("IsCheck_DropStatus");
                }
            }
        }

        /// <summary>
        /// Start of the smoke value range filter. Like the other threshold and value pairs below,
        /// it is cleared by SearchClear and sent without conversion.
        /// </summary>
        private string _TxtSmokeStart = "";
        public string TxtSmokeStart
        {
            get { return _TxtSmokeStart; }
            set
            {
                if (_TxtSmokeStart != value)
                {
                    _TxtSmokeStart = value;
                    OnPropertyChanged("TxtSmokeStart");
                }
            }
        }

        private string _TxtSmokeEnd = "";
        public string TxtSmokeEnd
        {
            get { return _TxtSmokeEnd; }
            set
            {
                if (_TxtSmokeEnd != value)
                {
                    _TxtSmokeEnd = value;
                    OnPropertyChanged("TxtSmokeEnd");
                }
            }
        }

        /// <summary>
        /// Start of the flame keep-threshold range, sent between the smoke range and the
        /// temperature range in both query calls.
        /// </summary>
        private string _TxtFlameKeepThreshStart = "";
        public string TxtFlameKeepThreshStart
        {
            get { return _TxtFlameKeepThreshStart; }
            set
            {
                if (_TxtFlameKeepThreshStart != value)
                {
                    _TxtFlameKeepThreshStart = value;
                    OnPropertyChanged("TxtFlameKeepThreshStart");
                }
            }
        }

        private string _TxtFlameKeepThreshEnd = "";
        public string TxtFlameKeepThreshEnd
        {
            get { return _TxtFlameKeepThreshEnd; }
            set
            {
                if (_TxtFlameKeepThreshEnd != value)
                {
                    _TxtFlameKeepThreshEnd = value;
                    OnPropertyChanged("TxtFlameKeepThreshEnd");
                }
            }
        }

        /// <summary>
        /// Type filter text, sent fourth among the string filters, after TxtName.
        /// </summary>
        private string _TxtType = "";
        public string TxtType
        {
            get { return _TxtType; }
            set
            {
                if (_TxtType != value)
                {
                    _TxtType = value;
                    OnPropertyChanged("TxtType");
                }
            }
        }

        /// <summary>
        /// TxtGmac filter text, sent second, right after TxtMac, in both the list and count calls.
        /// </summary>
        private string _TxtGmac = "";
        public string TxtGmac
        {
            get { return _TxtGmac; }
            set
            {
                if (_TxtGmac != value)
                {
                    _TxtGmac = value;
                    OnPropertyChanged("TxtGmac");
                }
            }
        }

        /// <summary>
        /// Start of the temperature value range filter, paired with TxtTemperEnd.
        /// </summary>
        private string _TxtTemperStart = "";
        public string TxtTemperStart
        {
            get { return _TxtTemperStart; }
            set
            {
                if (_TxtTemperStart != value)
                {
                    _TxtTemperStart = value;
                    OnPropertyChanged("TxtTemperStart");
                }
            }
        }

        private string _TxtTemperEnd = "";
        public string TxtTemperEnd
        {
            get { return _TxtTemperEnd; }
            set
            {
                if (_TxtTemperEnd != value)
                {
                    _TxtTemperEnd = value;
                    OnPropertyChanged("TxtTemperEnd");
                }
            }
        }

        /// <summary>
        /// Start of the smoke threshold range, sent after the temperature value range.
        /// </summary>
        private string _TxtSmokeThreshStart = "";
        public string TxtSmokeThreshStart
        {
            get { return _TxtSmokeThreshStart; }
            set
            {
                if (_TxtSmokeThreshStart != value)
                {
                    _TxtSmokeThreshStart = value;
                    OnPropertyChanged("TxtSmokeThreshStart");
                }
            }
        }

        private string _TxtSmokeThreshEnd = "";
        public string TxtSmokeThreshEnd
        {
            get { return _TxtSmokeThreshEnd; }
            set
            {
                if (_TxtSmokeThreshEnd != value)
                {
                    _TxtSmokeThreshEnd = value;
                    OnPropertyChanged("TxtSmokeThreshEnd");
                }
            }
        }

        /// <summary>
        /// Start of the temperature threshold range, paired with TxtTemperThreshEnd.
        /// </summary>
        private string _TxtTemperThreshStart = "";
        public string TxtTemperThreshStart
        {
            get { return _TxtTemperThreshStart; }
            set
            {
                if (_TxtTemperThreshStart != value)
                {
                    _TxtTemperThreshStart = value;
                    OnPropertyChanged("TxtTemperThreshStart");
                }
            }
        }

        private string _TxtTemperThreshEnd = "";
        public string TxtTemperThreshEnd
        {
            get { return _TxtTemperThreshEnd; }
            set
            {
                if (_TxtTemperThreshEnd != value)
                {
                    _TxtTemperThreshEnd = value;
                    OnPropertyChanged("TxtTemperThreshEnd");
                }
            }
        }

        /// <summary>
        /// Start of the TxtDiffTemper threshold range. This pair is the last filter argument before
        /// the paging and sort arguments in the list query, and the last argument of the count
        /// query.
        /// </summary>
        private string _TxtDiffTemperThreshStart = "";
        public string TxtDiffTemperThreshStart
        {
            get { return _TxtDiffTemperThreshStart; }
            set
            {
                if (_TxtDiffTemperThreshStart != value)
                {
                    _TxtDiffTemperThreshStart = value;
                    OnPropertyChanged("TxtDiffTemperThreshStart");
                }
            }
        }

        private string _TxtDiffTemperThreshEnd = "";
        public string TxtDiffTemperThreshEnd
        {
            get { return _TxtDiffTemperThreshEnd; }
            set
            {
                if (_TxtDiffTemperThreshEnd != value)
                {
                    _TxtDiffTemperThreshEnd = value;
                    OnPropertyChanged("TxtDiffTemperThreshEnd");
                }
            }
        }

        /// <summary>
        /// Total holds the matching-record count as text, taken from the count query's ToString. It
        /// starts at "0". PageMove_Click parses it for next and last, and UpdatePageButtons parses
        /// it to size the pager. If it is not a valid int, next and last do nothing and the pager
        /// layout is left unchanged.
        /// </summary>
        private string _Total = "0";
        public string Total
        {
            get { return _Total; }
            set
            {
                if (_Total != value)
                {
                    _Total = value;
                    OnPropertyChanged("Total");
                }
            }
        }

        /// <summary>
        /// Loads call Clear and Add on this same instance rather than assigning a new collection.
        /// The bound list view therefore sees item-level change notifications, and the instance it
        /// bound to stays current.
        /// </summary>
        private ObservableCollection<ObservableDictionary> _devices = new ObservableCollection<ObservableDictionary>();
        public ObservableCollection<ObservableDictionary> Devices
        {
            get { return _devices; }
            set
            {
                if (_devices != value)
                {
                    _devices = value;
                    OnPropertyChanged("Devices");
                }
            }
        }
        /// <summary>
        /// Bound to the list's selected row. The double-click handler reads it and returns at once
        /// when it is null, for example when the click lands on an empty area with nothing
        /// selected.
        /// </summary>
        private ObservableDictionary _selectedDevice;
        public ObservableDictionary SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                if (_selectedDevice != value)
                {
                    _selectedDevice = value;
                    OnPropertyChanged("SelectedDevice");
                }
            }
        }

        /// <summary>
        /// Label text of the first of five page buttons. InitializePageButtons, both shift methods
        /// and UpdatePageButtons overwrite it. It is text, so ListPageChange converts it back to a
        /// page number.
        /// </summary>
        private string _NumPageBtn1 = "1";
        public string NumPageBtn1
        {
            get { return _NumPageBtn1; }
            set
            {
                if (_NumPageBtn1 != value)
                {
                    _NumPageBtn1 = value;
                    OnPropertyChanged("NumPageBtn1");
                }
            }
        }

        /// <summary>
        /// All five IsCheckPageBtn flags start as true. AdjustPageButtons acts on the first true
        /// flag it meets in its if/else chain, so this starting state decides which branch runs on
        /// the first previous or next move.
        /// </summary>
        private bool _IsCheckPageBtn1 = true;
        public bool IsCheckPageBtn1
        {
            get { return _IsCheckPageBtn1; }
            set
            {
                if (_IsCheckPageBtn1 != value)
                {
                    _IsCheckPageBtn1 = value;
                    OnPropertyChanged("IsCheckPageBtn1");
                }
            }
        }

        /// <summary>
        /// All five button visibilities start Collapsed. Only UpdatePageButtons changes them, and
        /// only after a load whose Total parses to at least 1, so the pager stays hidden until
        /// results exist.
        /// </summary>
        private Visibility _VISI_PageBtn1 = Visibility.Collapsed;
        public Visibility VISI_PageBtn1
        {
            get { return _VISI_PageBtn1; }
            set
            {
                if (_VISI_PageBtn1 != value)
                {
                    _VISI_PageBtn1 = value;
                    OnPropertyChanged("VISI_PageBtn1");
                }
            }
        }

        private string _NumPageBtn2 = "2";
        public string NumPageBtn2
        {
            get { return _NumPageBtn2; }
            set
            {
                if (_NumPageBtn2 != value)
                {
                    _NumPageBtn2 = value;
                    OnPropertyChanged("NumPageBtn2");
                }
            }
        }

        private bool _IsCheckPageBtn2 = true;
        public bool IsCheckPageBtn2
        {
            get { return _IsCheckPageBtn2; }
            set
            {
                if (_IsCheckPageBtn2 != value)
                {
                    _IsCheckPageBtn2 = value;
                    OnPropertyChanged("IsCheckPageBtn2");
                }
            }
        }

        private Visibility _VISI_PageBtn2 = Visibility.Collapsed;
        public Visibility VISI_PageBtn2
        {
            get { return _VISI_PageBtn2; }
            set
            {
                if (_VISI_PageBtn2 != value)
                {
                    _VISI_PageBtn2 = value;
                    OnPropertyChanged("VISI_PageBtn2");
                }
            }
        }

        private string _NumPageBtn3 = "3";
        public string NumPageBtn3
        {
            get { return _NumPageBtn3; }
            set
            {
                if (_NumPageBtn3 != value)
                {
                    _NumPageBtn3 = value;
                    OnPropertyChanged("NumPageBtn3");
                }
            }
        }

        private bool _IsCheckPageBtn3 = true;
        public bool IsCheckPageBtn3
        {
            get { return _IsCheckPageBtn3; }
            set
            {
                if (_IsCheckPageBtn3 != value)
                {
                    _IsCheckPageBtn3 = value;
                    OnPropertyChanged("IsCheckPageBtn3");
                }
            }
        }

        private Visibility _VISI_PageBtn3 = Visibility.Collapsed;
        public Visibility VISI_PageBtn3
        {
            get { return _VISI_PageBtn3; }
            set
            {
                if (_VISI_PageBtn3 != value)
                {
                    _VISI_PageBtn3 = value;
                    OnPropertyChanged("VISI_PageBtn3");
                }
            }
        }

        private string _NumPageBtn4 = "4";
        public string NumPageBtn4
        {
            get { return _NumPageBtn4; }
            set
            {
                if (_NumPageBtn4 != value)
                {
                    _NumPageBtn4 = value;
                    OnPropertyChanged("NumPageBtn4");
                }
            }
        }

        private bool _IsCheckPageBtn4 = true;
        public bool IsCheckPageBtn4
        {
            get { return _IsCheckPageBtn4; }
            set
            {
                if (_IsCheckPageBtn4 != value)
                {
                    _IsCheckPageBtn4 = value;
                    OnPropertyChanged("IsCheckPageBtn4");
                }
            }
        }

        private Visibility _VISI_PageBtn4 = Visibility.Collapsed;
        public Visibility VISI_PageBtn4
        {
            get { return _VISI_PageBtn4; }
            set
            {
                if (_VISI_PageBtn4 != value)
                {
                    _VISI_PageBtn4 = value;
                    OnPropertyChanged("VISI_PageBtn4");
                }
            }
        }

        private string _NumPageBtn5 = "5";
        public string NumPageBtn5
        {
            get { return _NumPageBtn5; }
            set
            {
                if (_NumPageBtn5 != value)
                {
                    _NumPageBtn5 = value;
                    OnPropertyChanged("NumPageBtn5");
                }
            }
        }

        private bool _IsCheckPageBtn5 = true;
        public bool IsCheckPageBtn5
        {
            get { return _IsCheckPageBtn5; }
            set
            {
                if (_IsCheckPageBtn5 != value)
                {
                    _IsCheckPageBtn5 = value;
                    OnPropertyChanged("IsCheckPageBtn5");
                }
            }
        }

        private Visibility _VISI_PageBtn5 = Visibility.Collapsed;
        public Visibility VISI_PageBtn5
        {
            get { return _VISI_PageBtn5; }
            set
            {
                if (_VISI_PageBtn5 != value)
                {
                    _VISI_PageBtn5 = value;
                    OnPropertyChanged("VISI_PageBtn5");
                }
            }
        }

        public ICommand SearchCommand { get; }
        public ICommand SearchResetCommand { get; }
        public ICommand StatusSearchChangeCommand { get; }
        public ICommand PageMove_Click_Command { get; }
        public ICommand ListPageChangeCommand { get; set; }
        public ICommand ColumnHeader_Click_Command { get; set; }

        /// <summary>
        /// One query object serves every call in this class: the list query, the count query and
        /// the site, building and floor lookups in the double-click handler.
        /// </summary>
        SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();

        /// <summary>
        /// Page size of 15 rows. It is used as the list query's page length, in the row numbering,
        /// and in the page count maths. Example: Total 31 gives 2 full pages plus 1 leftover row,
        /// so 3 pages.
        /// </summary>
        byte _recordsPerPage = 15;

        /// <summary>
        /// One-based page number. Paging commands set it and every load sends it to the list query.
        /// Row numbers are derived from it as (page - 1) * 15 + position.
        /// </summary>
        long _currentPage = 1;
        /// <summary>
        /// Chosen sort column index. 1 to 19 map to named columns in the switch statements. 0, or
        /// any other value, selects the default create_date sort, which ignores _isAscending_flag
        /// and passes true.
        /// </summary>
        int _orderByflagIndex = 0;

        /// <summary>
        /// Replaced with a fresh source at the start of each LoadDataAsync run after the previous
        /// one is cancelled.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Single slot, so at most one LoadDataAsync runs and extra calls wait their turn.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Sort direction flag. ColumnHeader_Click flips it when the same column is clicked again
        /// and resets it to true for a new column; SearchReset also restores true.
        /// </summary>
        private bool _isAscending_flag = true;

        /// <summary>
        /// Source of the logged-in user passed to every query, of the local settings and image path
        /// used by the double-click handler, and of the home page objects that handler swaps
        /// content into.
        /// </summary>
        MainWindowViewModel _mainWindowViewModel;
        FireSensorSearchPage _fireSensorSearchPage;
        /// <summary>
        /// Wires every command to its handler and hooks the list's double-click event. The page's
        /// Sensor_DeviceList control must already exist when this runs. No data is loaded here, so
        /// the list stays empty until a search, reset or paging command runs.
        /// </summary>
        public FireSensorSearchPageViewModel(MainWindowViewModel mainWindowViewModel, FireSensorSearchPage fireSensorSearchPage)
        {
            _mainWindowViewModel = mainWindowViewModel;
            _fireSensorSearchPage = fireSensorSearchPage;

            SearchCommand = new RelayCommand(Search);
            SearchResetCommand = new RelayCommand(SearchReset);
            StatusSearchChangeCommand = new RelayCommand<string>(StatusSearchChange);
            PageMove_Click_Command = new RelayCommand<string>((param) => PageMove_Click(param));
            ListPageChangeCommand = new RelayCommand<string>(param => ListPageChange(param));
            ColumnHeader_Click_Command = new RelayCommand<string>(param => ColumnHeader_Click(param));

            // A direct event subscription on the page's list control. Double-clicking a row opens
            // the monitoring view for that sensor's floor.
            _fireSensorSearchPage.Sensor_DeviceList.MouseDoubleClick += Sensor_DeviceList_MouseDoubleClick;
        }

        /// <summary>
        /// Paging buttons pass "0" for first, "1" for previous, "2" for next and "3" for last.
        /// Every parameter ends in LoadDataAsync, including those that leave _currentPage
        /// unchanged, so a click on next at the last page just reloads the same page.
        /// </summary>
        private async void PageMove_Click(string param)
        {
            // Convert.ToInt32 of a null string returns 0, which selects the first-page case.
            // Non-numeric text throws FormatException before any paging state changes.
            int flagIndex = Convert.ToInt32(param);
            int targetPage = -1;

            switch (flagIndex)
            {
                case 0:
                    // Going to the first page also resets the button labels to 1 to 5 and checks
                    // button 1, so the pager returns to its first block.
                    _currentPage = 1;
                    this.InitializePageButtons();
                    break;
                case 1:
                    // Previous is ignored on page 1. Otherwise the page drops by one and
                    // AdjustPageButtons moves the checked button left, or shifts the labels when
                    // the first button was checked.
                    if (_currentPage > 1)
                    {
                        targetPage = (int)_currentPage - 1;
                        _currentPage = targetPage;
                        this.AdjustPageButtons(targetPage, -1);
                    }
                    break;
                case 2:
                    // Next needs a parsable Total, so the upper bound can be worked out before
                    // moving.
                    if (_currentPage > -1 && this.IsValidInteger(Total))
                    {
                        // Example with Total 31 and 15 per page: fullPages is 2 and remainingInt
                        // is 1, so the last page is 3. From page 2, targetPage 3 is allowed; from
                        // page 3, targetPage 4 is rejected and the page stays put.
                        int fullPages = Convert.ToInt32(Total) / _recordsPerPage;
                        int remainingInt = Convert.ToInt32(Total) % _recordsPerPage;
                        targetPage = (int)_currentPage + 1;

                        // A partial last page adds one page to the limit. With Total 30,
                        // remainingInt is 0 and the limit stays at fullPages, 2, so no empty third
                        // page can be reached.
                        if (remainingInt > 0)
                        {
                            if (targetPage <= fullPages + 1)
                            {
                                _currentPage = targetPage;
                                this.AdjustPageButtons(targetPage, 1);
                            }
                        }
                        else
                        {
                            if (targetPage <= fullPages)
                            {
                                _currentPage = targetPage;
                                this.AdjustPageButtons(targetPage, 1);
                            }
                        }
                    }
                    break;
                case 3:
                    if (this.IsValidInteger(Total))
                    {
                        // Last page is the ceiling of Total divided by 15. Example: Total 31 gives
                        // 2, and the leftover 1 bumps it to 3; Total 30 stays at 2.
                        targetPage = Convert.ToInt32(Total) / _recordsPerPage;
                        if (Convert.ToInt32(Total) % _recordsPerPage > 0)
                        {
                            targetPage++;
                        }
                        _currentPage = targetPage;

                        // Relabelling only when the last page is at least 5 keeps button 1's label
                        // at 1 or above, since it shows targetPage - 4. For fewer pages,
                        // UpdatePageButtons after the load relabels from 1 and checks the right
                        // button.
                        if (targetPage >= 5)
                        {
                            this.PreShiftPageNumbers(targetPage);
                        }
                    }
                    break;
                default:
                    break;
            }
            // The load runs after every branch so that the rows and the pager reflect whatever
            // _currentPage is now.
            await LoadDataAsync();
        }

        /// <summary>
        /// Loads the page whose number a numbered page button carries as its parameter. Values of 0
        /// or more are stored as given. UpdatePageButtons clamps only its own local copy when it
        /// lays out the buttons, so _currentPage keeps the value passed here.
        /// </summary>
        private async void ListPageChange(string param)
        {
            Int32 pageNumber = Convert.ToInt32(param);
            if (pageNumber > -1)
            {
                _currentPage = pageNumber;
                await LoadDataAsync();
            }
        }

        /// <summary>
        /// Sorts by the clicked column and reloads the current page with the same filters. It runs
        /// its own list and count queries rather than LoadDataAsync. It does not wait on the
        /// semaphore and does not call UpdatePageButtons, so the pager keeps its labels, checks and
        /// visibility.
        /// </summary>
        private async void ColumnHeader_Click(string param)
        {
            int changedOrderByflagIndex = Convert.ToInt32(param);
            // Clicking the same column again reverses the direction. A different column starts
            // ascending and becomes the remembered sort, so later paging loads keep using it.
            if (_orderByflagIndex == changedOrderByflagIndex)
                _isAscending_flag = !_isAscending_flag;
            else
            {
                _isAscending_flag = true;
                _orderByflagIndex = changedOrderByflagIndex;
            }

            // Declared before the switch because every case fills it. The code after the switch
            // adds its rows to Devices.
            List<ObservableDictionary> sensorDataObjectList = null;
            int sensorDataObjectListCount = 0;
            int pagesBefore = 0;

            // Both refreshes must run before the queries, or NumCode and TxtStatus would still
            // hold values from the checkbox state of an earlier search.
            CodeRefresh();
            StatusRefresh();
            // Each numbered case differs only in the column name passed to the list query: 1 is
            // mac, 2 name, up to 19 difftemper_thresh. All cases then run the same count query and
            // numbering loop.
            switch (changedOrderByflagIndex)
            {
                case 1:
                    // The list query gets every filter, then the page number, page size, column
                    // name and direction, and returns at most one page of rows as dictionaries.
                    sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "mac", _isAscending_flag);
                    // The count uses the same filters without paging, so Total counts all matches,
                    // not just the rows shown.
                    Total = (await selectQuery_Postgre.GetFireSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd)).ToString();
                    sensorDataObjectListCount = sensorDataObjectList.Count;
                    // pagesBefore is the number of full pages before this one, used as the
                    // row-number offset.
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < sensorDataObjectListCount; i++)
                    {
                        // Writes a running row number into each row's "no" entry. Example: page 3
                        // with 15 per page gives 2 * 15 + 1 = 31 for the first row and 45 for the
                        // fifteenth.
                        sensorDataObjectList[i]["no"] = (pagesBefore * _recordsPerPage) + (i + 1);
                    }
                    break;
                case 2:
                    sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "name", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetFireSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd)).ToString();
                    sensorDataObjectListCount = sensorDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < sensorDataObjectListCount; i++)
                    {
                        sensorDataObjectList[i]["no"] = (pagesBefore * _recordsPerPage) + (i + 1);
                    }
                    break;
                case 3:
                    sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "type", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetFireSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd)).ToString();
                    sensorDataObjectListCount = sensorDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < sensorDataObjectListCount; i++)
                    {
                        sensorDataObjectList[i]["no"] = (pagesBefore * _recordsPerPage) + (i + 1);
                    }
                    break;
                case 4:
                    sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "site_name", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetFireSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd)).ToString();
                    sensorDataObjectListCount = sensorDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < sensorDataObjectListCount; i++)
                    {
                        sensorDataObjectList[i]["no"] = (pagesBefore * _recordsPerPage) + (i + 1);
                    }
                    break;
                case 5:
                    sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "building_name", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetFireSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd)).ToString();
                    sensorDataObjectListCount = sensorDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < sensorDataObjectListCount; i++)
                    {
                        sensorDataObjectList[i]["no"] = (pagesBefore * _recordsPerPage) + (i + 1);
                    }
                    break;
                case 6:
                    sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "floor_name", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetFireSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd)).ToString();
                    sensorDataObjectListCount = sensorDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < sensorDataObjectListCount; i++)
                    {
                        sensorDataObjectList[i]["no"] = (pagesBefore * _recordsPerPage) + (i + 1);
                    }
                    break;
                case 7:
                    sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "bat", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetFireSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd)).ToString();
                    sensorDataObjectListCount = sensorDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < sensorDataObjectListCount; i++)
                    {
                        sensorDataObjectList[i]["no"] = (pagesBefore * _recordsPerPage) + (i + 1);
                    }
                    break;
                case 8:
                    sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "rssi", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetFireSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd)).ToString();
                    sensorDataObjectListCount = sensorDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < sensorDataObjectListCount; i++)
                    {
                        sensorDataObjectList[i]["no"] = (pagesBefore * _recordsPerPage) + (i + 1);
                    }
                    break;
                case 9:
                    sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "gwmac", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetFireSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd)).ToString();
                    sensorDataObjectListCount = sensorDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < sensorDataObjectListCount; i++)
                    {
                        sensorDataObjectList[i]["no"] = (pagesBefore * _recordsPerPage) + (i + 1);
                    }
                    break;
                case 10:
                    sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "code", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetFireSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd)).ToString();
                    sensorDataObjectListCount = sensorDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < sensorDataObjectListCount; i++)
                    {
                        sensorDataObjectList[i]["no"] = (pagesBefore * _recordsPerPage) + (i + 1);
                    }
                    break;
                case 11:
                    sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "status", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetFireSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd)).ToString();
                    sensorDataObjectListCount = sensorDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < sensorDataObjectListCount; i++)
                    {
                        sensorDataObjectList[i]["no"] = (pagesBefore * _recordsPerPage) + (i + 1);
                    }
                    break;
                case 12:
                    sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "flame", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetFireSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd)).ToString();
                    sensorDataObjectListCount = sensorDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < sensorDataObjectListCount; i++)
                    {
                        sensorDataObjectList[i]["no"] = (pagesBefore * _recordsPerPage) + (i + 1);
                    }
                    break;
                case 13:
                    sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "smoke", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetFireSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd)).ToString();
                    sensorDataObjectListCount = sensorDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < sensorDataObjectListCount; i++)
                    {
                        sensorDataObjectList[i]["no"] = (pagesBefore * _recordsPerPage) + (i + 1);
                    }
                    break;
                case 14:
                    sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "temper", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetFireSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd)).ToString();
                    sensorDataObjectListCount = sensorDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < sensorDataObjectListCount; i++)
                    {
                        sensorDataObjectList[i]["no"] = (pagesBefore * _recordsPerPage) + (i + 1);
                    }
                    break;
                case 15:
                    sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "flame_thresh", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetFireSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd)).ToString();
                    sensorDataObjectListCount = sensorDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < sensorDataObjectListCount; i++)
                    {
                        sensorDataObjectList[i]["no"] = (pagesBefore * _recordsPerPage) + (i + 1);
                    }
                    break;
                case 16:
                    sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "flame_keep_thresh", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetFireSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd)).ToString();
                    sensorDataObjectListCount = sensorDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < sensorDataObjectListCount; i++)
                    {
                        sensorDataObjectList[i]["no"] = (pagesBefore * _recordsPerPage) + (i + 1);
                    }
                    break;
                case 17:
                    sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "smoke_thresh", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetFireSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd)).ToString();
                    sensorDataObjectListCount = sensorDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < sensorDataObjectListCount; i++)
                    {
                        sensorDataObjectList[i]["no"] = (pagesBefore * _recordsPerPage) + (i + 1);
                    }
                    break;
                case 18:
                    sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "temper_thresh", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetFireSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd)).ToString();
                    sensorDataObjectListCount = sensorDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < sensorDataObjectListCount; i++)
                    {
                        sensorDataObjectList[i]["no"] = (pagesBefore * _recordsPerPage) + (i + 1);
                    }
                    break;
                case 19:
                    sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "difftemper_thresh", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetFireSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd)).ToString();
                    sensorDataObjectListCount = sensorDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < sensorDataObjectListCount; i++)
                    {
                        sensorDataObjectList[i]["no"] = (pagesBefore * _recordsPerPage) + (i + 1);
                    }
                    break;
                default:
                    // Index 0, or any index outside 1 to 19, sorts by create_date and passes true
                    // as the direction, so _isAscending_flag has no effect on this sort.
                    sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "create_date", true);
                    Total = (await selectQuery_Postgre.GetFireSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd)).ToString();
                    sensorDataObjectListCount = sensorDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < sensorDataObjectListCount; i++)
                    {
                        sensorDataObjectList[i]["no"] = (pagesBefore * _recordsPerPage) + (i + 1);
                    }
                    break;
            }

            // The old rows are removed before the new rows are queued, so the list is briefly
            // empty between the two steps.
            Devices.Clear();
            // BeginInvoke queues the adding loop on the UI dispatcher. Awaiting the returned
            // operation keeps this handler from finishing until every row has been added.
            await System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
            {
                foreach (var item in sensorDataObjectList)
                {
                    Devices.Add(item);
                }
            });
        }

        /// <summary>
        /// Opens the monitoring view for the selected sensor's floor. The floor image comes from a
        /// local file named in settings if one is configured, otherwise from an HTTP download, and
        /// finally from a transparent placeholder file. The view opens only if the image decodes
        /// and the site, building and floor lookups all return data.
        /// </summary>
        private async void Sensor_DeviceList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The handler works from the selected row rather than from the clicked element, so a
            // double-click anywhere on the list uses whichever row is selected.
            ObservableDictionary sensorData = SelectedDevice;
            if (sensorData == null)
                return;
            byte[] imgFileByteArray = null;
            string floorImgFolder = "";
            string floorImgFile = "";

            // All three location ids are required. A row without any one of them cannot be placed
            // on a floor, so nothing opens.
            if (sensorData["site_id"] == null || sensorData["building_id"] == null || sensorData["floor_id"] == null)
            {
                return;
            }

            // These are unboxing casts. Each value must be stored as a boxed int; a boxed long or
            // a string throws InvalidCastException here, outside any try block.
            int site_id = (int)sensorData["site_id"];
            int building_id = (int)sensorData["building_id"];
            int floor_id = (int)sensorData["floor_id"];

            // Any failure while reading the settings, such as a value of the wrong type, is
            // swallowed. It leaves floorImgFolder empty, which sends control to the HTTP download
            // below.
            try
            {
                var localsetting = (Dictionary<string, object>)_mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local");

                // Each floor has its own settings entry keyed by its id. Example: floor 7 looks up
                // "FloorSetting_7".
                if (localsetting.ContainsKey("FloorSetting_" + floor_id))
                {
                    var floorsetting = (Dictionary<string, object>)localsetting["FloorSetting_" + floor_id];

                    if (floorsetting.ContainsKey("LocalImgPath"))
                    {
                        StringBuilder directoryPath = new StringBuilder();
                        // The local path is built only on Windows. On any other platform
                        // directoryPath stays empty, so floorImgFolder stays empty and the image
                        // is downloaded.
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        {
                            // LocalImgPath must hold a List<object> of path parts. Any other type
                            // gives null here and leaves the path empty.
                            var paths = floorsetting["LocalImgPath"] as List<object>;
                            if (paths != null)
                            {
                                int paths_count = paths.Count;
                                for (int i = 0; i < paths_count; i++)
                                {
                                    // The first part is a drive letter that becomes "X:\". If it
                                    // is blank, no drive prefix is written and the path begins
                                    // with the next part.
                                    if (i == 0)
                                    {
                                        string drive_name = Convert.ToString(paths[i]).Trim();
                                        if ((drive_name != null) && (!drive_name.Equals("")))
                                        {
                                            directoryPath.Append(drive_name).Append(":\\");
                                        }
                                    }
                                    else if (i == (paths_count - 1))
                                    {
                                        // The last part gets no trailing separator. Example: parts
                                        // "D", "maps", "floor3" build "D:\maps\floor3".
                                        directoryPath.Append(paths[i]);
                                    }
                                    else
                                    {
                                        // Middle parts are each followed by a backslash so that
                                        // the next part starts a new path segment.
                                        directoryPath.Append(paths[i]).Append('\\');
                                    }
                                }
                            }
                        }

                        // The folder is used only when a LocalImgFile entry also exists. Otherwise
                        // floorImgFolder stays empty and the download path runs instead.
                        if (floorsetting.ContainsKey("LocalImgFile"))
                        {
                            floorImgFolder = directoryPath.ToString();
                            floorImgFile = Convert.ToString(floorsetting["LocalImgFile"]);
                        }
                    }
                }
            }
            catch
            {
            }

            // A folder that is non-empty after trimming selects the local file. A missing or
            // unreadable file sets the bytes to null, which triggers the placeholder below.
            if ((floorImgFolder != null) && (!floorImgFolder.Trim().Equals("")))
            {
                try
                {
                    imgFileByteArray = System.IO.File.ReadAllBytes(floorImgFolder + floorImgFile);
                }
                catch
                {
                    imgFileByteArray = null;
                }
            }
            else
            {
                // The download URL is the row's url_path followed directly by its file_name. Any
                // failure, including a non-string value in either entry, leaves the bytes null.
                HttpClient httpClient = new HttpClient();
                try
                {
                    imgFileByteArray = await httpClient.GetByteArrayAsync((string)sensorData["url_path"] + (string)sensorData["file_name"]);
                }
                catch
                {
                    imgFileByteArray = null;
                }
            }

            // Falls back to Transparent.png under the configured image folder. The monitoring view
            // can then still open with a blank floor image when neither the local file nor the
            // download worked.
            if (imgFileByteArray == null)
                imgFileByteArray = System.IO.File.ReadAllBytes(_mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + "\\Transparent.png");

            if (imgFileByteArray != null)
            {
                ImageBrush img = null;
                try
                {
                    // The bitmap decodes from an in-memory copy of the bytes at EndInit. Data that
                    // cannot be decoded throws there and is caught, leaving img null, and then
                    // nothing opens.
                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = new System.IO.MemoryStream(imgFileByteArray);
                    bitmapImage.EndInit();

                    img = new ImageBrush(bitmapImage);
                    // Fill stretches the floor image to the brush target's full area and ignores
                    // its aspect ratio.
                    img.Stretch = Stretch.Fill;
                }
                catch (Exception)
                {
                    // File Corrupt
                }

                if (img != null)
                {
                    // The three lookups run one after another, each awaited before the next. The
                    // floor lookup takes site_id as well as floor_id.
                    var siteDataObject = await selectQuery_Postgre.GetSiteDataAsync(site_id);
                    var buildingDataObject = await selectQuery_Postgre.GetBuildingDataAsync(building_id);
                    var floorDataObject = await selectQuery_Postgre.GetFloorDataAsync(floor_id, site_id);

                    // If any lookup returns null, the handler stops quietly and the current page
                    // stays on screen.
                    if (siteDataObject != null && buildingDataObject != null && floorDataObject != null)
                    {
                        MonitoringPage_Total monitoringPage_Total = new MonitoringPage_Total();
                        // The new view model is built for floor level with the floor's id, its
                        // name and the decoded image brush.
                        MonitoringPageViewModel_Total monitoringPageViewModel_Total = new MonitoringPageViewModel_Total(_mainWindowViewModel, monitoringPage_Total, floorDataObject.id, Commons.AreaLevel.Floor, floorDataObject.name, img);
                        // The ids, uris, names, icon size and device info are all assigned before
                        // PageInitMonitoring is called. Keep new settings above that call so they
                        // are in place when it runs.
                        monitoringPageViewModel_Total.site_id = siteDataObject.id;
                        monitoringPageViewModel_Total.building_id = buildingDataObject.id;
                        monitoringPageViewModel_Total.floor_id = floorDataObject.id;
                        monitoringPageViewModel_Total.site_uri = siteDataObject.uri;
                        monitoringPageViewModel_Total.building_uri = buildingDataObject.uri;
                        monitoringPageViewModel_Total.floor_uri = floorDataObject.uri;
                        monitoringPageViewModel_Total.SITE_NAME = siteDataObject.name;
                        monitoringPageViewModel_Total.BUILDING_NAME = buildingDataObject.name;
                        monitoringPageViewModel_Total.FLOOR_NAME = floorDataObject.name;
                        monitoringPageViewModel_Total.IconSizeValue = floorDataObject.icon_size;

                        monitoringPageViewModel_Total.deviceInfoText = floorDataObject.device_info;
                        monitoringPageViewModel_Total.PageInitMonitoring();

                        // The home page view model gets the new page, with its DataContext set to
                        // the new view model, and the page is placed as the home frame's content.
                        _mainWindowViewModel.homePageViewModel_Total.monitoringPage_Total = monitoringPage_Total;
                        _mainWindowViewModel.homePageViewModel_Total.monitoringPage_Total.DataContext = monitoringPageViewModel_Total;
                        _mainWindowViewModel.homePageViewModel_Total.monitoringPageViewModel_Total = monitoringPageViewModel_Total;
                        _mainWindowViewModel.homePageViewModel_Total.TotalHomeFrameContent = monitoringPage_Total;
                        // Navigation comes last, so the home page is shown only after its frame
                        // already holds the new monitoring page.
                        _mainWindowViewModel.FramePage = _mainWindowViewModel.homePage_Total;
                    }
                }
            }
        }

        /// <summary>
        /// A new search always starts at page 1 with the button labels reset to 1 to 5. It keeps
        /// the current sort column and direction.
        /// </summary>
        private async void Search()
        {
            _currentPage = 1;
            this.InitializePageButtons();
            await LoadDataAsync();
        }

        /// <summary>
        /// Clears every filter and restores the default create_date sort, with the direction flag
        /// back to true, then loads page 1.
        /// </summary>
        private async void SearchReset()
        {
            SearchClear();

            _isAscending_flag = true;
            _orderByflagIndex = 0;
            _currentPage = 1;
            this.InitializePageButtons();
            await LoadDataAsync();
        }

        /// <summary>
        /// Parameters 1 and 3 uncheck all four code checkboxes. 0, 2 and any other number leave
        /// them as they are. A non-numeric parameter throws FormatException.
        /// </summary>
        private void StatusSearchChange(string param)
        {
            switch (Convert.ToInt32(param))
            {
                case 0:
                    break;
                case 1:
                    IsCheck_FlameCode = false;
                    IsCheck_SmokeCode = false;
                    IsCheck_TemperCode = false;
                    IsCheck_DiffTemperCode = false;
                    break;
                case 2:
                    break;
                case 3:
                    IsCheck_FlameCode = false;
                    IsCheck_SmokeCode = false;
                    IsCheck_TemperCode = false;
                    IsCheck_DiffTemperCode = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Clears only the bound inputs. NumCode and TxtStatus need no reset because CodeRefresh
        /// and StatusRefresh rebuild them from these cleared checkboxes before the next query,
        /// giving 0 and "".
        /// </summary>
        private void SearchClear()
        {
            TxtMac = "";
            TxtName = "";
            TxtType = "";
            TxtBatteryStart = "";
            TxtBatteryEnd = "";
            TxtRssiStart = "";
            TxtRssiEnd = "";
            TxtGmac = "";
            TxtFlameStart = "";
            TxtFlameEnd = "";
            TxtSmokeStart = "";
            TxtSmokeEnd = "";
            TxtTemperStart = "";
            TxtTemperEnd = "";
            TxtFlameThreshStart = "";
            TxtFlameThreshEnd = "";
            TxtFlameKeepThreshStart = "";
            TxtFlameKeepThreshEnd = "";
            TxtSmokeThreshStart = "";
            TxtSmokeThreshEnd = "";
            TxtTemperThreshStart = "";
            TxtTemperThreshEnd = "";
            TxtDiffTemperThreshStart = "";
            TxtDiffTemperThreshEnd = "";

            IsCheck_FlameCode = false;
            IsCheck_SmokeCode = false;
            IsCheck_TemperCode = false;
            IsCheck_DiffTemperCode = false;
            IsCheck_NormalStatus = false;
            IsCheck_AlarmStatus = false;
            IsCheck_DropStatus = false;
        }

        /// <summary>
        /// Resets the labels to 1 to 5 and checks button 1. It leaves the other check flags and all
        /// visibilities alone; UpdatePageButtons sets visibility after the next load.
        /// </summary>
        private void InitializePageButtons()
        {
            NumPageBtn1 = "1";
            NumPageBtn2 = "2";
            NumPageBtn3 = "3";
            NumPageBtn4 = "4";
            NumPageBtn5 = "5";
            IsCheckPageBtn1 = true;
        }

        /// <summary>
        /// Moves the checked page button one step toward the new page. At the edge of the
        /// five-button block it shifts the labels instead. direction -1 means previous and 1 means
        /// next; any other value does nothing.
        /// </summary>
        private void AdjustPageButtons(int page_index, int direction)
        {
            // The chain tests the flags from button 5 down and acts on the first true one,
            // checking the button to its left.
            if (direction == -1)
            {
                if (IsCheckPageBtn5)
                {
                    IsCheckPageBtn4 = true;
                }
                else if (IsCheckPageBtn4)
                {
                    IsCheckPageBtn3 = true;
                }
                else if (IsCheckPageBtn3)
                {
                    IsCheckPageBtn2 = true;
                }
                else if (IsCheckPageBtn2)
                {
                    IsCheckPageBtn1 = true;
                }
                else if (IsCheckPageBtn1)
                {
                    // Button 1 was checked, so the previous page lies before the shown block. The
                    // labels shift so that page_index sits on button 5. Example: page_index 5
                    // relabels to 1 to 5.
                    PreShiftPageNumbers(page_index);
                }
            }
            else if (direction == 1)
            {
                // Going forward, the chain tests the flags from button 1 up and checks the button
                // to the right of the first true flag.
                if (IsCheckPageBtn1)
                {
                    IsCheckPageBtn2 = true;
                }
                else if (IsCheckPageBtn2)
                {
                    IsCheckPageBtn3 = true;
                }
                else if (IsCheckPageBtn3)
                {
                    IsCheckPageBtn4 = true;
                }
                else if (IsCheckPageBtn4)
                {
                    IsCheckPageBtn5 = true;
                }
                else if (IsCheckPageBtn5)
                {
                    // Button 5 was checked, so the next page lies after the block. The labels
                    // restart from page_index on button 1. Example: page_index 6 shows 6 to 10.
                    NextShiftPageNumbers(page_index);
                }
            }
        }

        /// <summary>
        /// Puts page_index on button 5 and the four pages before it on buttons 1 to 4, then checks
        /// button 5. Example: 12 gives labels 8, 9, 10, 11, 12.
        /// </summary>
        private void PreShiftPageNumbers(int page_index)
        {
            NumPageBtn5 = page_index.ToString();
            NumPageBtn4 = (page_index - 1).ToString();
            NumPageBtn3 = (page_index - 2).ToString();
            NumPageBtn2 = (page_index - 3).ToString();
            NumPageBtn1 = (page_index - 4).ToString();
            IsCheckPageBtn5 = true;
        }

        /// <summary>
        /// Puts page_index on button 1 and the four following pages on buttons 2 to 5, then checks
        /// button 1. Example: 6 gives labels 6 to 10.
        /// </summary>
        private void NextShiftPageNumbers(int page_index)
        {
            NumPageBtn1 = page_index.ToString();
            NumPageBtn2 = (page_index + 1).ToString();
            NumPageBtn3 = (page_index + 2).ToString();
            NumPageBtn4 = (page_index + 3).ToString();
            NumPageBtn5 = (page_index + 4).ToString();
            IsCheckPageBtn1 = true;
        }

        /// <summary>
        /// Reports whether the text parses as a 32-bit int; null, empty text and values past int
        /// range all give false. It guards the Convert.ToInt32 calls on Total in PageMove_Click.
        /// </summary>
        private bool IsValidInteger(string input)
        {
            int result;
            return int.TryParse(input, out result);
        }

        /// <summary>
        /// The shared reload path for search, reset and paging. It queries one page of rows with
        /// the current filters, sort and page, counts all matches into Total, numbers the rows,
        /// refills Devices and lays out the pager. Every exception is swallowed, so a failed query
        /// leaves the old rows and pager in place.
        /// </summary>
        private async Task LoadDataAsync()
        {
            // If a load is already running, this call waits for it and then loads with the
            // _currentPage and sort fields its caller has set.
            await _semaphore.WaitAsync();
            try
            {
                // The previous load's source is cancelled and replaced with a new source whose
                // token is captured for this run.
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource = new CancellationTokenSource();
                var token = _cancellationTokenSource.Token;

                List<ObservableDictionary> sensorDataObjectList = null;
                // Refreshing here means the query sees the checkbox state at the moment this load
                // gets the semaphore, not at the moment it was requested.
                CodeRefresh();
                StatusRefresh();
                // Same index-to-column mapping as ColumnHeader_Click: 1 to 19 choose a column, and
                // everything else falls to the create_date default.
                switch (_orderByflagIndex)
                {
                    case 1:
                        sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "mac", _isAscending_flag);
                        break;
                    case 2:
                        sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "name", _isAscending_flag);
                        break;
                    case 3:
                        sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "type", _isAscending_flag);
                        break;
                    case 4:
                        sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "site_name", _isAscending_flag);
                        break;
                    case 5:
                        sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "building_name", _isAscending_flag);
                        break;
                    case 6:
                        sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "floor_name", _isAscending_flag);
                        break;
                    case 7:
                        sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "bat", _isAscending_flag);
                        break;
                    case 8:
                        sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "rssi", _isAscending_flag);
                        break;
                    case 9:
                        sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "gwmac", _isAscending_flag);
                        break;
                    case 10:
                        sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "code", _isAscending_flag);
                        break;
                    case 11:
                        sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "status", _isAscending_flag);
                        break;
                    case 12:
                        sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "flame", _isAscending_flag);
                        break;
                    case 13:
                        sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "smoke", _isAscending_flag);
                        break;
                    case 14:
                        sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "temper", _isAscending_flag);
                        break;
                    case 15:
                        sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "flame_thresh", _isAscending_flag);
                        break;
                    case 16:
                        sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "flame_keep_thresh", _isAscending_flag);
                        break;
                    case 17:
                        sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "smoke_thresh", _isAscending_flag);
                        break;
                    case 18:
                        sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "temper_thresh", _isAscending_flag);
                        break;
                    case 19:
                        sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "difftemper_thresh", _isAscending_flag);
                        break;
                    default:
                        // The default sort passes true as the direction regardless of
                        // _isAscending_flag.
                        sensorDataObjectList = await selectQuery_Postgre.GetFireSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd, _currentPage, _recordsPerPage, "create_date", true);
                        break;
                }
                // Total must be set before UpdatePageButtons runs below, because the pager layout
                // is computed from this count.
                Total = (await selectQuery_Postgre.GetFireSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtGmac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, NumCode, TxtFlameStart, TxtFlameEnd, TxtFlameThreshStart, TxtFlameThreshEnd, TxtRssiStart, TxtRssiEnd, TxtStatus, TxtSmokeStart, TxtSmokeEnd, TxtFlameKeepThreshStart, TxtFlameKeepThreshEnd, TxtTemperStart, TxtTemperEnd, TxtSmokeThreshStart, TxtSmokeThreshEnd, TxtTemperThreshStart, TxtTemperThreshEnd, TxtDiffTemperThreshStart, TxtDiffTemperThreshEnd)).ToString();

                int sensorDataObjectListCount = sensorDataObjectList.Count;
                // Example: _currentPage 2 gives pagesBefore 1, so the rows are numbered 16 to 30.
                int pagesBefore = (int)(_currentPage - 1);
                for (int i = 0; i < sensorDataObjectListCount; i++)
                {
                    sensorDataObjectList[i]["no"] = (pagesBefore * _recordsPerPage) + (i + 1);
                }

                if (token.IsCancellationRequested)
                    return;

                // The old rows are cleared and the new ones added on the dispatcher only after
                // both queries succeed. A thrown query skips this and keeps the previous rows
                // visible.
                Devices.Clear();
                await System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    foreach (var item in sensorDataObjectList)
                    {
                        Devices.Add(item);
                    }
                });

                // Lays out the pager for the page just loaded, using the fresh Total.
                UpdatePageButtons(_currentPage);
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                // Releasing in finally frees the single slot even after an exception. Without it,
                // every later LoadDataAsync would wait forever at WaitAsync.
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Sets the pager's labels, the checked button and the visibility of each button from Total
        /// and the page just loaded. It relabels and rechecks only when that page falls in the last
        /// partial block of five, or when there are fewer than five pages in all. Otherwise it
        /// leaves labels and checks as the paging methods set them.
        /// </summary>
        private void UpdatePageButtons(long currentPage)
        {
            // A Total that does not parse, or a count below 1, leaves every button exactly as it
            // was, including visibility. An empty result therefore does not hide buttons that are
            // already shown.
            if (!int.TryParse(Total, out int totalRecords) || totalRecords < 1)
            {
                return;
            }

            // Ceiling division. Example: Total 31 gives (31 + 15 - 1) / 15 = 3; Total 30 gives 44
            // / 15 = 2.
            int totalPages = (totalRecords + Convert.ToInt32(_recordsPerPage.ToString()) - 1) / Convert.ToInt32(_recordsPerPage.ToString()); // 전체 페이지 수 계산
            // Clamping works on this local parameter only, so the labels stay within 1 to
            // totalPages even if _currentPage lies outside that range.
            if (currentPage < 1)
            {
                currentPage = 1;
            }
            if (currentPage > totalPages)
            {
                currentPage = totalPages;
            }

            // Remains 1 unless the page falls in the last partial block.
            int startPage = 1;
            // Example: with 13 pages, 13 % 5 is 3 and the threshold is 10, so pages 11 to 13 enter
            // this block. With fewer than five pages the threshold is 0, so every page enters it.
            if (currentPage > totalPages - (totalPages % 5))
            {
                // When totalPages is a multiple of 5, remainder is 0 and the condition above can never
                // hold after clamping. In that case startPage stays 1 and the numbers set
                // elsewhere are left as they are.
                int remainder = totalPages % 5;
                if (remainder == 1)
                {
                    // Each branch puts the first page of the last partial block on button 1. In
                    // general startPage = totalPages - remainder + 1.
                    startPage = totalPages - 0;
                }
                else if (remainder == 2)
                {
                    startPage = totalPages - 1;
                }
                else if (remainder == 3)
                {
                    startPage = totalPages - 2;
                }
                else if (remainder == 4)
                {
                    startPage = totalPages - 3;
                }

                // Exactly the button whose label matches the current page is checked. Example: 13
                // pages on page 12 gives startPage 11, so button 2 is checked.
                IsCheckPageBtn1 = currentPage == startPage;
                IsCheckPageBtn2 = currentPage == startPage + 1;
                IsCheckPageBtn3 = currentPage == startPage + 2;
                IsCheckPageBtn4 = currentPage == startPage + 3;
                IsCheckPageBtn5 = currentPage == startPage + 4;

                // Labels run from startPage upward even past totalPages. With 13 pages the buttons
                // read 11 to 15, and the visibility step below hides 14 and 15.
                NumPageBtn1 = startPage.ToString();
                NumPageBtn2 = (startPage + 1).ToString();
                NumPageBtn3 = (startPage + 2).ToString();
                NumPageBtn4 = (startPage + 3).ToString();
                NumPageBtn5 = (startPage + 4).ToString();
            }

            // Hides buttons labelled past the last page. Outside the last-block case startPage is
            // 1, so all five stay visible whenever there are at least five pages. Example: 3 pages
            // in all shows buttons 1 to 3 only.
            VISI_PageBtn1 = startPage <= totalPages ? Visibility.Visible : Visibility.Collapsed;
            VISI_PageBtn2 = (startPage + 1) <= totalPages ? Visibility.Visible : Visibility.Collapsed;
            VISI_PageBtn3 = (startPage + 2) <= totalPages ? Visibility.Visible : Visibility.Collapsed;
            VISI_PageBtn4 = (startPage + 3) <= totalPages ? Visibility.Visible : Visibility.Collapsed;
            VISI_PageBtn5 = (startPage + 4) <= totalPages ? Visibility.Visible : Visibility.Collapsed;

        }

        /// <summary>
        /// Builds NumCode as a bit sum of the checked code boxes: smoke 1, temper 2, flame 4, diff
        /// temper 16. Example: smoke, flame and diff temper checked gives 1 + 4 + 16 = 21, and no
        /// box checked gives 0.
        /// </summary>
        private void CodeRefresh()
        {
            NumCode = 0;
            if (IsCheck_SmokeCode)
            {
                NumCode += 1;
            }
            if (IsCheck_TemperCode)
            {
                NumCode += 2;
            }
            if (IsCheck_FlameCode)
            {
                NumCode += 4;
            }
            if (IsCheck_DiffTemperCode)
            {
                NumCode += 16;
            }
        }

        /// <summary>
        /// Maps the status checkboxes to one TxtStatus string, testing normal first, then alarm,
        /// then drop. Example: normal and drop both checked still sends "0". With none checked it
        /// sends the empty string.
        /// </summary>
        private void StatusRefresh()
        {
            if (IsCheck_NormalStatus)
            {
                TxtStatus = "0";
            }
            else if (IsCheck_AlarmStatus)
            {
                TxtStatus = "1";
            }
            else if (IsCheck_DropStatus)
            {
                TxtStatus = "99";
            }
            else
            {
                TxtStatus = "";
            }
        }
    }
}
