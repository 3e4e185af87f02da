/*
 * Backs a WPF page that searches tag sensor records through SelectQuery_Postgre, shows one
 * fifteen-row page of results at a time, and opens the monitoring view for a row's floor on
 * double-click. The Txt* filter strings, the sort column index and direction, and _currentPage are
 * shared state: every load reads all of them and sends them to both a list query and a count
 * query. Commands from the view route to the page-move, page-number, column-header and search
 * handlers, which change that state and then reload. After a LoadDataAsync run, Total feeds
 * UpdatePageButtons, which sets the labels, checked flags and visibility of the five page buttons.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages;

namespace BraveTor.ViewModels.Pages
{
    /// <summary>
    /// Each bindable property below keeps its value in a backing field and raises OnPropertyChanged
    /// only when the new value differs. Writing the same value again sends no notification, and the
    /// reset and page-button code often does exactly that.
    /// </summary>
    internal class TagSensorSearchPageViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Supplies the user passed to every query, the settings read when opening a floor, the
        /// folder of the fallback image, and the home page objects that the double-click handler
        /// swaps in.
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Kept so the constructor can subscribe to the MouseDoubleClick event of its
        /// Tag_DeviceList control.
        /// </summary>
        private TagSensorSearchPage _tagSensorSearchPage;

        /// <summary>
        /// Filter strings start empty rather than null. Each Txt* value goes unchanged, in a fixed
        /// argument order, to both GetTagSensorDataListAsync and GetTagSensorDataCountAsync. A new
        /// filter therefore has to be added to every list and count call in this class, or the
        /// shown page and Total would be filtered differently.
        /// </summary>
        private string _TxtMac = "";
        public string TxtMac
        {
            get { return _TxtMac; }
            set
            {
                if (_TxtMac != value)
                {
                    _TxtMac = value;
                    OnPropertyChanged(nameof(TxtMac));
                }
            }
        }

        /// <summary>
        /// Range filters come in Start and End pairs held as raw text. Nothing in this class checks
        /// that they parse as numbers or that Start is not above End before they reach the queries.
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
                    OnPropertyChanged(nameof(TxtBatteryStart));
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
                    OnPropertyChanged(nameof(TxtBatteryEnd));
                }
            }
        }

        private string _TxtCodeStart = "";
        public string TxtCodeStart
        {
            get { return _TxtCodeStart; }
            set
            {
                if (_TxtCodeStart != value)
                {
                    _TxtCodeStart = value;
                    OnPropertyChanged(nameof(TxtCodeStart));
                }
            }
        }

        private string _TxtCodeEnd = "";
        public string TxtCodeEnd
        {
            get { return _TxtCodeEnd; }
            set
            {
                if (_TxtCodeEnd != value)
                {
                    _TxtCodeEnd = value;
                    OnPropertyChanged(nameof(TxtCodeEnd));
                }
            }
        }

        private string _TxtLfId = "";
        public string TxtLfId
        {
            get { return _TxtLfId; }
            set
            {
                if (_TxtLfId != value)
                {
                    _TxtLfId = value;
                    OnPropertyChanged(nameof(TxtLfId));
                }
            }
        }

        private string _TxtName = "";
        public string TxtName
        {
            get { return _TxtName; }
            set
            {
                if (_TxtName != value)
                {
                    _TxtName = value;
                    OnPropertyChanged(nameof(TxtName));
                }
            }
        }

        private string _TxtRssiStart = "";
        public string TxtRssiStart
        {
            get { return _TxtRssiStart; }
            set
            {
                if (_TxtRssiStart != value)
                {
                    _TxtRssiStart = value;
                    OnPropertyChanged(nameof(TxtRssiStart));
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
                    OnPropertyChanged(nameof(TxtRssiEnd));
                }
            }
        }

        private string _TxtStatus = "";
        public string TxtStatus
        {
            get { return _TxtStatus; }
            set
            {
                if (_TxtStatus != value)
                {
                    _TxtStatus = value;
                    OnPropertyChanged(nameof(TxtStatus));
                }
            }
        }

        private string _TxtCh = "";
        public string TxtCh
        {
            get { return _TxtCh; }
            set
            {
                if (_TxtCh != value)
                {
                    _TxtCh = value;
                    OnPropertyChanged(nameof(TxtCh));
                }
            }
        }

        private string _TxtType = "";
        public string TxtType
        {
            get { return _TxtType; }
            set
            {
                if (_TxtType != value)
                {
                    _TxtType = value;
                    OnPropertyChanged(nameof(TxtType));
                }
            }
        }

        private string _TxtLfRssiStart = "";
        public string TxtLfRssiStart
        {
            get { return _TxtLfRssiStart; }
            set
            {
                if (_TxtLfRssiStart != value)
                {
                    _TxtLfRssiStart = value;
                    OnPropertyChanged(nameof(TxtLfRssiStart));
                }
            }
        }

        private string _TxtLfRssiEnd = "";
        public string TxtLfRssiEnd
        {
            get { return _TxtLfRssiEnd; }
            set
            {
                if (_TxtLfRssiEnd != value)
                {
                    _TxtLfRssiEnd = value;
                    OnPropertyChanged(nameof(TxtLfRssiEnd));
                }
            }
        }

        private string _TxtGrp = "";
        public string TxtGrp
        {
            get { return _TxtGrp; }
            set
            {
                if (_TxtGrp != value)
                {
                    _TxtGrp = value;
                    OnPropertyChanged(nameof(TxtGrp));
                }
            }
        }

        private string _TxtTemperStart = "";
        public string TxtTemperStart
        {
            get { return _TxtTemperStart; }
            set
            {
                if (_TxtTemperStart != value)
                {
                    _TxtTemperStart = value;
                    OnPropertyChanged(nameof(TxtTemperStart));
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
                    OnPropertyChanged(nameof(TxtTemperEnd));
                }
            }
        }

        private string _TxtTagAddress = "";
        public string TxtTagAddress
        {
            get { return _TxtTagAddress; }
            set
            {
                if (_TxtTagAddress != value)
                {
                    _TxtTagAddress = value;
                    OnPropertyChanged(nameof(TxtTagAddress));
                }
            }
        }

        private string _TxtGmac = "";
        public string TxtGmac
        {
            get { return _TxtGmac; }
            set
            {
                if (_TxtGmac != value)
                {
                    _TxtGmac = value;
                    OnPropertyChanged(nameof(TxtGmac));
                }
            }
        }

        private string _TxtMsgId = "";
        public string TxtMsgId
        {
            get { return _TxtMsgId; }
            set
            {
                if (_TxtMsgId != value)
                {
                    _TxtMsgId = value;
                    OnPropertyChanged(nameof(TxtMsgId));
                }
            }
        }

        private string _TxtLocationMac = "";
        public string TxtLocationMac
        {
            get { return _TxtLocationMac; }
            set
            {
                if (_TxtLocationMac != value)
                {
                    _TxtLocationMac = value;
                    OnPropertyChanged(nameof(TxtLocationMac));
                }
            }
        }

        private string _TxtAccel = "";
        public string TxtAccel
        {
            get { return _TxtAccel; }
            set
            {
                if (_TxtAccel != value)
                {
                    _TxtAccel = value;
                    OnPropertyChanged(nameof(TxtAccel));
                }
            }
        }

        /// <summary>
        /// Holds the count query's result as text, starting at "0". PageMove_Click and
        /// UpdatePageButtons parse it back to int. UpdatePageButtons treats text that doesn't
        /// parse, or a value below 1, as no results and leaves the buttons unchanged.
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
                    OnPropertyChanged(nameof(Total));
                }
            }
        }

        /// <summary>
        /// The grid's rows, each an ObservableDictionary keyed by column name. Loads clear and
        /// refill this same collection instead of assigning a new one, so the bound control keeps
        /// its source. Each load adds a "no" key to every row that holds its running row number.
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
                    OnPropertyChanged(nameof(Devices));
                }
            }
        }

        /// <summary>
        /// Set from the grid's selection and read once at the start of the double-click handler. A
        /// null selection makes that handler do nothing.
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
                    OnPropertyChanged(nameof(SelectedDevice));
                }
            }
        }

        /// <summary>
        /// One instance serves every query this view model makes: the tag list and count for the
        /// grid, and the site, building and floor lookups for the double-click navigation.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();

        /// <summary>
        /// Each of the five page buttons has three properties. NumPageBtnN is the page number it
        /// shows, IsCheckPageBtnN marks it as the current page, and VISI_PageBtnN hides it when its
        /// page lies past the last one. The labels start as 1 to 5.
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
                    OnPropertyChanged(nameof(NumPageBtn1));
                }
            }
        }
        /// <summary>
        /// All five checked flags start true. AdjustPageButtons bases its move on the first flag it
        /// finds true, so its result depends on which flags are set. In this class only the tail
        /// branch of UpdatePageButtons ever sets a flag to false.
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
                    OnPropertyChanged(nameof(IsCheckPageBtn1));
                }
            }
        }
        /// <summary>
        /// All buttons start collapsed and only UpdatePageButtons changes them. It does so only
        /// when Total is at least 1, so a search with no results leaves the buttons as they were.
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
                    OnPropertyChanged(nameof(VISI_PageBtn1));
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
                    OnPropertyChanged(nameof(NumPageBtn2));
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
                    OnPropertyChanged(nameof(IsCheckPageBtn2));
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
                    OnPropertyChanged(nameof(VISI_PageBtn2));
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
                    OnPropertyChanged(nameof(NumPageBtn3));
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
                    OnPropertyChanged(nameof(IsCheckPageBtn3));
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
                    OnPropertyChanged(nameof(VISI_PageBtn3));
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
                    OnPropertyChanged(nameof(NumPageBtn4));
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
                    OnPropertyChanged(nameof(IsCheckPageBtn4));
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
                    OnPropertyChanged(nameof(VISI_PageBtn4));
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
                    OnPropertyChanged(nameof(NumPageBtn5));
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
                    OnPropertyChanged(nameof(IsCheckPageBtn5));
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
                    OnPropertyChanged(nameof(VISI_PageBtn5));
                }
            }
        }

        /// <summary>
        /// Builds each command once. The page-move, page-number and column-header commands carry a
        /// string parameter from the view, and the handlers turn it into an int with
        /// Convert.ToInt32, so those parameters must be numeric text. The double-click is wired as
        /// a plain event on the grid, not as a command.
        /// </summary>
        public TagSensorSearchPageViewModel(MainWindowViewModel mainWindowViewModel, TagSensorSearchPage tagSensorSearchPage)
        {
            _mainWindowViewModel = mainWindowViewModel;
            _tagSensorSearchPage = tagSensorSearchPage;
            SearchCommand = new RelayCommand(Search);
            SearchResetCommand = new RelayCommand(SearchReset);
            PageMove_Click_Command = new RelayCommand<string>((param) => { PageMove_Click(param); });
            ListPageChangeCommand = new RelayCommand<string>((param) => { ListPageChange(param); });
            ColumnHeader_Click_Command = new RelayCommand<string>((param) => { ColumnHeader_Click(param); });
            _tagSensorSearchPage.Tag_DeviceList.MouseDoubleClick += Sensor_DeviceList_MouseDoubleClick;
        }

        /// <summary>
        /// The 1-based page shown in the grid. It is a long but is cast to int for arithmetic. The
        /// row numbering, the next and last bounds, and the query's page argument all depend on it.
        /// </summary>
        private long _currentPage = 1;
        /// <summary>
        /// Page size used in three places: the page length passed to the list query, the "no"
        /// numbering, and the page-count arithmetic. Changing it changes all three together. The
        /// group of five page buttons is a separate, fixed size.
        /// </summary>
        private byte _recordsPerPage = 15;
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Lets only one LoadDataAsync run at a time. ColumnHeader_Click runs its own queries and
        /// does not take it.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        public ICommand SearchCommand { get; }
        public ICommand SearchResetCommand { get; }
        public ICommand PageMove_Click_Command { get; }
        public ICommand ListPageChangeCommand { get; set; }
        public ICommand ColumnHeader_Click_Command { get; set; }
        /// <summary>
        /// The sort state is kept between calls, so paging after a header click keeps the same
        /// column and direction. Index 0, the starting value, means the default order, create_date
        /// ascending.
        /// </summary>
        private bool _isAscending_flag = true;
        private int _orderByflagIndex = 0;

        // 페이지 이동처리 함수
        private async void PageMove_Click(string param)
        {
            int idx = Convert.ToInt32(param);
            int NewPageIndex = -1;

            switch (idx)
            {
                // The first page resets the labels to 1 to 5 and checks button 1.
                // UpdatePageButtons can still redraw them after the load, for instance when there
                // are fewer than five pages.
                case 0:
                    _currentPage = 1;
                    InitializePageButtons();
                    break;
                // Previous decrements only above page 1. AdjustPageButtons then moves the check
                // one button to the left, or shifts the whole group down when the first button was
                // checked.
                case 1:
                    if (_currentPage > 1)
                    {
                        NewPageIndex = (int)--_currentPage;
                        AdjustPageButtons(NewPageIndex, -1);
                    }
                    break;
                // Next is allowed only up to the last page, which is Total divided by 15 and
                // rounded up. With Total 31, fullPages is 2 and the remainder is 1, so the limit
                // is 3. With Total 30 the remainder is 0 and the limit is 2. When Total is not an
                // integer string, nothing moves.
                case 2:
                    if (_currentPage > -1 && IsValidInteger(Total))
                    {
                        var fullPages = Convert.ToInt32(Total) / _recordsPerPage;
                        var remainder = Convert.ToInt32(Total) % _recordsPerPage;
                        NewPageIndex = (int)(_currentPage + 1);
                        if (remainder > 0)
                        {
                            if (NewPageIndex <= fullPages + 1)
                            {
                                _currentPage = NewPageIndex;
                                AdjustPageButtons(NewPageIndex, 1);
                            }
                        }
                        else
                        {
                            if (NewPageIndex <= fullPages)
                            {
                                _currentPage = NewPageIndex;
                                AdjustPageButtons(NewPageIndex, 1);
                            }
                        }
                    }
                    break;
                // Last page uses the same ceiling. Total 100 gives 6 full pages plus a remainder
                // of 10, so page 7.
                case 3:
                    if (IsValidInteger(Total))
                    {
                        NewPageIndex = Convert.ToInt32(Total) / _recordsPerPage;
                        if (Convert.ToInt32(Total) % _recordsPerPage > 0)
                        {
                            NewPageIndex++;
                        }
                        _currentPage = NewPageIndex;
                        // PreShiftPageNumbers runs only from five pages on, so the labels it
                        // writes here never drop below 1. For fewer pages the layout is left to
                        // UpdatePageButtons, which for 3 pages checks button 3 and hides buttons 4
                        // and 5. With 12 pages the labels first become 8 to 12, and the tail
                        // branch after the load redraws them as 11 to 15 with 12 checked.
                        if (NewPageIndex >= 5)
                        {
                            PreShiftPageNumbers(NewPageIndex);
                        }
                    }
                    break;
            }
            // The bounds checked above come from the count of the previous load. This reload
            // fetches the count again and overwrites Total.
            await LoadDataAsync();
        }

        /// <summary>
        /// Jumps straight to the page number carried by a clicked page button. Only negative
        /// numbers are refused. This method does not touch the labels or flags; UpdatePageButtons
        /// adjusts them after the load, and only for a tail block.
        /// </summary>
        private async void ListPageChange(string param)
        {
            var pageindex = Convert.ToInt32(param);
            if (pageindex > -1)
            {
                _currentPage = pageindex;
                await LoadDataAsync();
            }
        }

        /// <summary>
        /// Sorts the grid by the clicked column. Clicking the same column index again flips the
        /// direction, and clicking a different one starts ascending. Unlike LoadDataAsync, it runs
        /// its own queries without the semaphore, keeps _currentPage, and does not call
        /// UpdatePageButtons, so the page buttons keep their previous layout.
        /// </summary>
        private async void ColumnHeader_Click(string param)
        {
            int switch_index = Convert.ToInt32(param);
            if (_orderByflagIndex == switch_index)
            {
                _isAscending_flag = !_isAscending_flag;
            }
            else
            {
                _isAscending_flag = true;
                _orderByflagIndex = switch_index;
            }
            List<ObservableDictionary> tagDataObjectList = null;
            int tagDataObjectCount = 0;
            int pagesBefore;
            try
            {
            // Indices 1 to 15 map to the column name passed as the order key. Any other index,
            // including the starting 0, sorts by create_date and always passes true for the
            // direction, so toggling the flag for those indices does not change the order. Every
            // case sets Total and numbers the rows the same way.
            switch (switch_index)
            {
                case 1:
                    // Each case passes the same filters, page and page size as LoadDataAsync and
                    // differs only in the order column. Keep the two switches in step when adding
                    // a sortable column.
                    tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "mac", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetTagSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac)).ToString();
                    tagDataObjectCount = tagDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < tagDataObjectCount; i++)
                    {
                        // Rows are numbered across pages. On page 3 with 15 rows per page,
                        // pagesBefore is 2 and the rows get 31 to 45.
                        tagDataObjectList[i]["no"] = pagesBefore * _recordsPerPage + (i + 1);
                    }
                    break;
                case 2:
                    tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "name", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetTagSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac)).ToString();
                    tagDataObjectCount = tagDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < tagDataObjectCount; i++)
                    {
                        tagDataObjectList[i]["no"] = pagesBefore * _recordsPerPage + (i + 1);
                    }
                    break;
                case 3:
                    tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "type", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetTagSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac)).ToString();
                    tagDataObjectCount = tagDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < tagDataObjectCount; i++)
                    {
                        tagDataObjectList[i]["no"] = pagesBefore * _recordsPerPage + (i + 1);
                    }
                    break;
                case 4:
                    tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "site_name", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetTagSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac)).ToString();
                    tagDataObjectCount = tagDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < tagDataObjectCount; i++)
                    {
                        tagDataObjectList[i]["no"] = pagesBefore * _recordsPerPage + (i + 1);
                    }
                    break;
                case 5:
                    tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "building_name", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetTagSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac)).ToString();
                    tagDataObjectCount = tagDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < tagDataObjectCount; i++)
                    {
                        tagDataObjectList[i]["no"] = pagesBefore * _recordsPerPage + (i + 1);
                    }
                    break;
                case 6:
                    tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "floor_name", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetTagSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac)).ToString();
                    tagDataObjectCount = tagDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < tagDataObjectCount; i++)
                    {
                        tagDataObjectList[i]["no"] = pagesBefore * _recordsPerPage + (i + 1);
                    }
                    break;
                case 7:
                    tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "bat", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetTagSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac)).ToString();
                    tagDataObjectCount = tagDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < tagDataObjectCount; i++)
                    {
                        tagDataObjectList[i]["no"] = pagesBefore * _recordsPerPage + (i + 1);
                    }
                    break;
                case 8:
                    tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "rssi", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetTagSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac)).ToString();
                    tagDataObjectCount = tagDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < tagDataObjectCount; i++)
                    {
                        tagDataObjectList[i]["no"] = pagesBefore * _recordsPerPage + (i + 1);
                    }
                    break;
                case 9:
                    tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "lf_id", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetTagSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac)).ToString();
                    tagDataObjectCount = tagDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < tagDataObjectCount; i++)
                    {
                        tagDataObjectList[i]["no"] = pagesBefore * _recordsPerPage + (i + 1);
                    }
                    break;
                case 10:
                    tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "ch", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetTagSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac)).ToString();
                    tagDataObjectCount = tagDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < tagDataObjectCount; i++)
                    {
                        tagDataObjectList[i]["no"] = pagesBefore * _recordsPerPage + (i + 1);
                    }
                    break;
                case 11:
                    tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "temper", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetTagSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac)).ToString();
                    tagDataObjectCount = tagDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < tagDataObjectCount; i++)
                    {
                        tagDataObjectList[i]["no"] = pagesBefore * _recordsPerPage + (i + 1);
                    }
                    break;
                case 12:
                    tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "gwmac", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetTagSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac)).ToString();
                    tagDataObjectCount = tagDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < tagDataObjectCount; i++)
                    {
                        tagDataObjectList[i]["no"] = pagesBefore * _recordsPerPage + (i + 1);
                    }
                    break;
                case 13:
                    tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "grp", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetTagSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac)).ToString();
                    tagDataObjectCount = tagDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < tagDataObjectCount; i++)
                    {
                        tagDataObjectList[i]["no"] = pagesBefore * _recordsPerPage + (i + 1);
                    }
                    break;
                case 14:
                    tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "location_mac", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetTagSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac)).ToString();
                    tagDataObjectCount = tagDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < tagDataObjectCount; i++)
                    {
                        tagDataObjectList[i]["no"] = pagesBefore * _recordsPerPage + (i + 1);
                    }
                    break;
                case 15:
                    tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "accel", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetTagSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac)).ToString();
                    tagDataObjectCount = tagDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < tagDataObjectCount; i++)
                    {
                        tagDataObjectList[i]["no"] = pagesBefore * _recordsPerPage + (i + 1);
                    }
                    break;
                default:
                    tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "create_date", true);
                    Total = (await selectQuery_Postgre.GetTagSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac)).ToString();
                    tagDataObjectCount = tagDataObjectList.Count;
                    pagesBefore = (int)(_currentPage - 1);
                    for (int i = 0; i < tagDataObjectCount; i++)
                    {
                        tagDataObjectList[i]["no"] = pagesBefore * _recordsPerPage + (i + 1);
                    }
                    break;
            }
            }
            catch
            {
                return;
            }
            // Same pattern as LoadDataAsync: clear first, then refill on the dispatcher. If a
            // query above throws, the handler returns before the list is cleared.
            Devices.Clear();
            await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (var item in tagDataObjectList)
                {
                    Devices.Add(item);
                }
            }));
        }

        // Sensor 탐색기 화면 이동처리 함수
        private async void Sensor_DeviceList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var selectedDevice = SelectedDevice;

            if (selectedDevice != null)
            {
                BitmapImage bitmapImg = null;

                byte[] arr_file_byte = null;

                string sPathFloorImg = "";
                string sNameFloorImg = "";
                if (selectedDevice["site_id"] == null || selectedDevice["building_id"] == null || selectedDevice["floor_id"] == null)
                {
                    return;
                }
                int site_id = (int)selectedDevice["site_id"];
                int building_id = (int)selectedDevice["building_id"];
                int floor_id = (int)selectedDevice["floor_id"];

                try
                {
                    // Settings are read from the Local section. Any failure in this block, such as
                    // a value of an unexpected type, is swallowed and leaves the path empty, which
                    // sends the handler to the download branch.
                    var SettingObject = (Dictionary<string, object>)_mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local");
                    if (SettingObject.ContainsKey("FloorSetting_" + floor_id))
                    {
                        var floorSetting = (Dictionary<string, object>)SettingObject["FloorSetting_" + floor_id];
                        if (floorSetting.ContainsKey("LocalImgPath"))
                        {
                            StringBuilder sb_LocalImgPath = new StringBuilder();
                            // The local path is built only on Windows and only when LocalImgPath
                            // is a list. The first element is taken as a drive letter and followed
                            // by :\ unless it is blank, each middle element gets a trailing
                            // backslash, and the last element is appended bare. A list of D, maps,
                            // f1 becomes D:\maps\f1. A one-element list yields only the drive
                            // part, because the i == 0 branch is tested first.
                            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && floorSetting["LocalImgPath"] as List<Object> != null)
                            {
                                var LocalImgPathList = floorSetting["LocalImgPath"] as List<Object>;
                                int LocalImgPathListCnt = LocalImgPathList.Count;
                                for (int i = 0; i < LocalImgPathListCnt; i++)
                                {
                                    if (i == 0)
                                    {
                                        string sDrive = Convert.ToString(LocalImgPathList[i]).Trim();
                                        if (sDrive != null && !sDrive.Equals(""))
                                        {
                                            sb_LocalImgPath.Append(sDrive).Append(":\\");
                                        }
                                    }
                                    else if (i == LocalImgPathListCnt - 1)
                                    {

                                        sb_LocalImgPath.Append(LocalImgPathList[i]);
                                    }
                                    else
                                    {
                                        sb_LocalImgPath.Append(LocalImgPathList[i]).Append('\\');
                                    }
                                }
                            }

                            // The path counts only when LocalImgFile is also present. LocalImgFile
                            // is later appended to the path with no separator added.
                            if (floorSetting.ContainsKey("LocalImgFile"))
                            {
                                sPathFloorImg = sb_LocalImgPath.ToString();
                                sNameFloorImg = Convert.ToString(floorSetting["LocalImgFile"]);
                            }
                        }
                    }
                }
                catch { }

                // A blank path means no local image, so the download runs instead. A local read
                // error sets the bytes to null and goes straight to the fallback image without
                // trying the download.
                if(sPathFloorImg != null && !sPathFloorImg.Trim().Equals(""))
                {
                    try
                    {
                        arr_file_byte = File.ReadAllBytes(sPathFloorImg + sNameFloorImg);
                    }
                    catch
                    {
                        arr_file_byte = null;
                    }
                }
                else
                {
                    // A new HttpClient is created for this request. The URL is url_path and
                    // file_name joined as given. Any failure becomes null, including a file_name
                    // that is not a string, since that cast is inside the try.
                    HttpClient httpClient = new HttpClient();
                    try
                    {
                        arr_file_byte = await httpClient.GetByteArrayAsync(selectedDevice["url_path"] + (string)selectedDevice["file_name"]);
                    }
                    catch
                    {
                        arr_file_byte = null;
                    }
                }
                if (arr_file_byte == null)
                {
                    // Fallback when neither source produced bytes. This read sits outside any try,
                    // so Transparent.png has to exist under IMAGE_PATH.
                    arr_file_byte = File.ReadAllBytes(_mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + "\\Transparent.png");
                }

                if (arr_file_byte != null)
                {
                    ImageBrush img = null;
                    // A decoding error leaves img null, and the handler then stops without
                    // navigating.
                    try
                    {
                        bitmapImg = new BitmapImage();
                        bitmapImg.BeginInit();
                        bitmapImg.StreamSource = new MemoryStream(arr_file_byte);
                        bitmapImg.EndInit();

                        img = new ImageBrush(bitmapImg);
                        img.Stretch = Stretch.Uniform;
                    }
                    catch (Exception)
                    {

                    }

                    if (img != null)
                    {
                        // The three lookups run one after another, and GetFloorDataAsync also
                        // takes site_id. If any of them returns null, the handler stops and the
                        // current page stays on screen.
                        var siteData = await selectQuery_Postgre.GetSiteDataAsync(site_id);
                        var buildingData = await selectQuery_Postgre.GetBuildingDataAsync(building_id);
                        var floorData = await selectQuery_Postgre.GetFloorDataAsync(floor_id, site_id);
                        if (siteData != null && buildingData != null && floorData != null)
                        {
                            MonitoringPage_Total monitoringPage_Total = new MonitoringPage_Total();

                            // The view model is created with the floor id, AreaLevel.Floor, the
                            // floor name and the image brush. It is then given the site, building
                            // and floor ids, uris, names, icon size and device info. All of these
                            // are set before PageInitMonitoring runs, so whatever it reads from
                            // them is already in place; new fields belong above that call.
                            MonitoringPageViewModel_Total monitoringPageViewModel_Total = new MonitoringPageViewModel_Total(_mainWindowViewModel, monitoringPage_Total, floorData.id, AreaLevel.Floor, floorData.name, img);
                            monitoringPageViewModel_Total.site_id = siteData.id;
                            monitoringPageViewModel_Total.building_id = buildingData.id;
                            monitoringPageViewModel_Total.floor_id = floorData.id;
                            monitoringPageViewModel_Total.site_uri = siteData.uri;
                            monitoringPageViewModel_Total.building_uri = buildingData.uri;
                            monitoringPageViewModel_Total.floor_uri = floorData.uri;
                            monitoringPageViewModel_Total.SITE_NAME = siteData.name;
                            monitoringPageViewModel_Total.BUILDING_NAME = buildingData.name;
                            monitoringPageViewModel_Total.FLOOR_NAME = floorData.name;
                            monitoringPageViewModel_Total.IconSizeValue = floorData.icon_size;
                            monitoringPageViewModel_Total.deviceInfoText = floorData.device_info;
                            monitoringPageViewModel_Total.PageInitMonitoring();     //아이콘 정보 추가

                            // The new page and view model replace those held by the home page view
                            // model, and the page gets its DataContext. The home frame content is
                            // pointed at the page before the main frame switches to the home page,
                            // so the home page already holds the monitoring view when it is shown.
                            _mainWindowViewModel.homePageViewModel_Total.monitoringPage_Total = monitoringPage_Total;
                            _mainWindowViewModel.homePageViewModel_Total.monitoringPage_Total.DataContext = monitoringPageViewModel_Total;
                            _mainWindowViewModel.homePageViewModel_Total.monitoringPageViewModel_Total = monitoringPageViewModel_Total;
                            _mainWindowViewModel.homePageViewModel_Total.TotalHomeFrameContent = _mainWindowViewModel.homePageViewModel_Total.monitoringPage_Total;
                            _mainWindowViewModel.FramePage = _mainWindowViewModel.homePage_Total;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the current filters from page 1 and keeps the current sort column and direction.
        /// </summary>
        private async void Search()
        {
            _currentPage = 1;
            InitializePageButtons();
            await LoadDataAsync();
        }

        /// <summary>
        /// Clears the filters, returns the sort to the default create_date ascending order, goes to
        /// page 1 and reloads. SearchClear must run before the reload so the query sees the blank
        /// filters.
        /// </summary>
        private async void SearchReset()
        {
            SearchClear();

            _isAscending_flag = true;
            _orderByflagIndex = 0;

            _currentPage = 1;
            InitializePageButtons();

            await LoadDataAsync();
        }

        /// <summary>
        /// Blanks fifteen of the filter properties. TxtCodeStart, TxtCodeEnd, TxtStatus,
        /// TxtLfRssiStart, TxtLfRssiEnd, TxtMsgId and TxtTagAddress are not touched here and keep
        /// their text into the next query.
        /// </summary>
        private void SearchClear()
        {
            TxtMac = "";
            TxtName = "";
            TxtType = "";
            TxtBatteryStart = "";
            TxtBatteryEnd = ""; TxtRssiStart = "";
            TxtRssiEnd = "";
            TxtGmac = "";
            TxtLfId = "";
            TxtGrp = "";
            TxtLocationMac = "";
            TxtCh = "";
            TxtTemperStart = "";
            TxtTemperEnd = "";
            TxtAccel = "";
        }
        /// <summary>
        /// Resets the labels to 1 to 5 and checks button 1. It does not clear the other checked
        /// flags or change visibility; the load that follows sets visibility through
        /// UpdatePageButtons.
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
        /// Moves the checked button one step: -1 goes back, 1 goes forward, and other values do
        /// nothing. The scan runs from button 5 down when going back and from button 1 up when
        /// going forward. The first flag found true is taken as the current button, and the next
        /// one over is checked. Past either edge of the group, the labels shift instead.
        /// </summary>
        private void AdjustPageButtons(int page_index, int direction)
        {
            if (direction == -1) // 뒤로가기
            {
                if (IsCheckPageBtn5)
                {
                    IsCheckPageBtn4 = true;
                    return;
                }
                else if (IsCheckPageBtn4)
                {
                    IsCheckPageBtn3 = true;
                    return;
                }
                else if (IsCheckPageBtn3)
                {
                    IsCheckPageBtn2 = true;
                    return;
                }
                else if (IsCheckPageBtn2)
                {
                    IsCheckPageBtn1 = true;
                    return;
                }
                else if (IsCheckPageBtn1)
                {
                    // Going back from button 1 relabels the group so it ends on the new page and
                    // checks button 5. On page 6 with labels 6 to 10, moving to page 5 gives
                    // labels 1 to 5 with button 5 checked.
                    PreShiftPageNumbers(page_index);
                    return;
                }
            }
            else if (direction == 1) // 앞으로가기
            {
                if (IsCheckPageBtn1)
                {
                    IsCheckPageBtn2 = true;
                    return;
                }
                else if (IsCheckPageBtn2)
                {
                    IsCheckPageBtn3 = true;
                    return;
                }
                else if (IsCheckPageBtn3)
                {
                    IsCheckPageBtn4 = true;
                    return;
                }
                else if (IsCheckPageBtn4)
                {
                    IsCheckPageBtn5 = true;
                    return;
                }
                else if (IsCheckPageBtn5)
                {
                    // Going forward from button 5 relabels the group so it starts on the new page
                    // and checks button 1. On page 5 with labels 1 to 5, moving to page 6 gives
                    // labels 6 to 10 with button 1 checked.
                    NextShiftPageNumbers(page_index);
                    return;
                }
            }
        }
        /// <summary>
        /// Labels the buttons from page_index - 4 up to page_index and checks the last one; with
        /// page_index 12 the labels are 8 to 12. A value below 5 would produce labels below 1.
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
        /// Labels the buttons from page_index up to page_index + 4 and checks the first one. It
        /// does not look at the page count; buttons past the last page are collapsed later by
        /// UpdatePageButtons.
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
        /// True when the text parses as an Int32. The parsed value is discarded, and callers parse
        /// the text again with Convert.ToInt32.
        /// </summary>
        private bool IsValidInteger(string input)
        {
            return int.TryParse(input, out int result);
        }

        /// <summary>
        /// Loads one page for the current filters, sort and _currentPage. It runs the list query in
        /// the chosen order, then the count query for Total, then numbers the rows, refills the
        /// grid and updates the page buttons. Any exception is swallowed, so a failed query leaves
        /// the previous rows and page buttons on screen.
        /// </summary>
        private async Task LoadDataAsync()
        {
            // If a load is already running, this call waits for it to finish and then loads, so a
            // second click while a query is in flight is queued and the page last asked for is
            // shown.
            await _semaphore.WaitAsync();

            try
            {
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource = new CancellationTokenSource();
                var token = _cancellationTokenSource.Token;
                List<ObservableDictionary> tagDataObjectList = null;
                // Maps _orderByflagIndex to the same column names as ColumnHeader_Click. The
                // default branch ignores _isAscending_flag and always sorts create_date ascending.
                switch (_orderByflagIndex)
                {
                    case 1:
                        tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "mac", _isAscending_flag);
                        break;
                    case 2:
                        tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "name", _isAscending_flag);
                        break;
                    case 3:
                        tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "type", _isAscending_flag);
                        break;
                    case 4:
                        tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "site_name", _isAscending_flag);
                        break;
                    case 5:
                        tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "building_name", _isAscending_flag);
                        break;
                    case 6:
                        tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "floor_name", _isAscending_flag);
                        break;
                    case 7:
                        tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "bat", _isAscending_flag);
                        break;
                    case 8:
                        tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "rssi", _isAscending_flag);
                        break;
                    case 9:
                        tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "lf_id", _isAscending_flag);
                        break;
                    case 10:
                        tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "ch", _isAscending_flag);
                        break;
                    case 11:
                        tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "temper", _isAscending_flag);
                        break;
                    case 12:
                        tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "gwmac", _isAscending_flag);
                        break;
                    case 13:
                        tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "grp", _isAscending_flag);
                        break;
                    case 14:
                        tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "location_mac", _isAscending_flag);
                        break;
                    case 15:
                        tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "accel", _isAscending_flag);
                        break;

                    default:
                        tagDataObjectList = await selectQuery_Postgre.GetTagSensorDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac, _currentPage, _recordsPerPage, "create_date", true);
                        break;
                }
                // Total comes from a separate count query with the same filters but no page or
                // sort arguments, so it counts the whole result set, not just this page.
                Total = (await selectQuery_Postgre.GetTagSensorDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtBatteryStart, TxtBatteryEnd, TxtCodeStart, TxtCodeEnd, TxtStatus, TxtGmac, TxtLfId, TxtLfRssiStart, TxtLfRssiEnd, TxtCh, TxtGrp, TxtRssiStart, TxtRssiEnd, TxtAccel, TxtTemperStart, TxtTemperEnd, TxtMsgId, TxtTagAddress, TxtLocationMac)).ToString();
                int tagDataObjectCount = tagDataObjectList.Count;
                int pagesBefore = (int)(_currentPage - 1);
                for (int i = 0; i < tagDataObjectCount; i++)
                {
                    // Same numbering as in ColumnHeader_Click. It is written into each row
                    // dictionary under "no" before the rows reach Devices.
                    tagDataObjectList[i]["no"] = pagesBefore * _recordsPerPage + (i + 1);
                }
                
                if (token.IsCancellationRequested)
                {
                    return;
                }
                Devices.Clear();
                // The refill is queued on the UI dispatcher and awaited, so UpdatePageButtons runs
                // only after the rows are in Devices.
                await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (var item in tagDataObjectList)
                    {
                        Devices.Add(item);
                    }
                }));

                // Called after Total has been set, because it reads nothing else about the result.
                // Moving it above the count query would lay out the buttons for the old count.
                UpdatePageButtons(_currentPage);
            }
            catch
            {
            }
            finally
            {
                // Must stay in finally. Without the release, every later load would wait forever.
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Lays out the five page buttons from Total and the given page. When the page falls in the
        /// last, incomplete block of five, the labels restart at the first page of that block and
        /// the check moves to the matching button. Otherwise the labels and flags stay as the move
        /// handlers set them. Visibility is recomputed from startPage either way.
        /// </summary>
        private void UpdatePageButtons(long currentPage)
        {
            if (int.TryParse(Total, out int total) && total >= 1)
            {
                // totalPages is Total divided by 15, rounded up. Total 31 gives 2 plus 1, so 3
                // pages; Total 30 gives exactly 2; Total 100 gives 7.
                int totalPages = (total / Convert.ToInt32(_recordsPerPage.ToString())) + (total % Convert.ToInt32(_recordsPerPage.ToString()) == 0 ? 0 : 1);
                // The page is clamped to 1 .. totalPages for the layout only. _currentPage itself
                // is not changed here.
                if (currentPage < 1)
                {
                    currentPage = 1;
                }
                if (currentPage > totalPages)
                {
                    currentPage = totalPages;
                }
                int startPage = 1;
                // The tail branch runs only when the current page falls in the last, incomplete
                // block of five. With 7 pages the threshold is 7 - 2 = 5, so pages 6 and 7 use it,
                // while pages 1 to 5 keep the numbers set by the move handlers. When the page
                // count is a multiple of five the threshold equals totalPages, and the clamp above
                // means this branch never runs.
                if (currentPage > (totalPages - (totalPages % 5)))
                {
                    // startPage is the first page of the tail block, which is totalPages minus the
                    // remainder plus 1. With 7 pages the remainder is 2, so startPage is 6, the
                    // labels run 6 to 10, and only 6 and 7 stay visible.
                    var remainder = totalPages % 5;
                    // With fewer than five pages the threshold above is 0, so this branch always
                    // runs. With 3 pages the remainder is 3 and startPage is 1, and on page 3
                    // button 3 is checked.
                    if (remainder == 1)
                    {
                        startPage = totalPages;
                    }
                    else if (remainder == 2)
                    {
                        startPage = totalPages - 1;
                    }
                    else if (remainder == 3)
                    {
                        startPage = totalPages - 2;
                    }
                    else if(remainder == 4)
                    {
                        startPage = totalPages - 3;
                    }
                    // Exactly one of these comparisons is true, because currentPage lies between
                    // startPage and totalPages here. Each assignment goes through a setter, so
                    // only flags that change raise notifications.
                    IsCheckPageBtn1 = currentPage == startPage;
                    IsCheckPageBtn2 = currentPage == startPage + 1;
                    IsCheckPageBtn3 = currentPage == startPage + 2;
                    IsCheckPageBtn4 = currentPage == startPage + 3;
                    IsCheckPageBtn5 = currentPage == startPage + 4;

                    // The labels are rewritten from startPage even when they already match.
                    // Setters that receive an unchanged value raise no notification.
                    NumPageBtn1 = startPage.ToString();
                    NumPageBtn2 = (startPage + 1).ToString();
                    NumPageBtn3 = (startPage + 2).ToString();
                    NumPageBtn4 = (startPage + 3).ToString();
                    NumPageBtn5 = (startPage + 4).ToString();
                }
     
                // Outside the tail branch startPage stays 1. That branch is skipped only when at
                // least one full block of five pages exists, so all five buttons become visible.
                // In the tail branch, buttons whose label exceeds totalPages are collapsed, for
                // example 8 to 10 when there are 7 pages.
                VISI_PageBtn1 = (startPage) <= totalPages ? Visibility.Visible : Visibility.Collapsed;
                VISI_PageBtn2 = (startPage + 1) <= totalPages ? Visibility.Visible : Visibility.Collapsed;
                VISI_PageBtn3 = (startPage + 2) <= totalPages ? Visibility.Visible : Visibility.Collapsed;
                VISI_PageBtn4 = (startPage + 3) <= totalPages ? Visibility.Visible : Visibility.Collapsed;
                VISI_PageBtn5 = (startPage + 4) <= totalPages ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
