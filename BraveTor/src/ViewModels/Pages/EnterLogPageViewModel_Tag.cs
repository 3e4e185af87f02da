/*
 * Drives a WPF page that lists tag entry log rows from a database query, filtered by a date range
 * and a MAC search, 30 rows at a time, with a five-button pager, column sorting and Excel or CSV
 * export. A search validates the date fields, copies them into the recv* snapshot fields, resets
 * paging and calls LoadEnterLogDataAsync. That load counts the matching rows when mTotalRefresh is
 * set, derives LastPage and button visibility, and then fetches the current page. The paging
 * commands move CurrentPage, the checked button and the button numbers, clear mTotalRefresh and
 * reload only the rows. The export methods take the loading window's view model, read its cancel
 * flag while writing on a background thread, and close its window when they finish.
 */
using Microsoft.Win32;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages;
using BraveTor.Views.Windows;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace BraveTor.ViewModels.Pages
{
    /// <summary>
    /// View model for the tag entry log page. Every bindable property raises change notification by
    /// its own name string, so renaming a property also means changing that string.
    /// </summary>
    public class EnterLogPageViewModel_Tag : NotifyPropertyChanged
    {
        /// <summary>
        /// Holds the rows of the page on screen. Each query replaces the whole collection through
        /// the Enters setter rather than editing it in place.
        /// </summary>
        private ObservableCollection<TagNormalLogDataObject> _Enters = new ObservableCollection<TagNormalLogDataObject>();
        /// <summary>
        /// Dates are kept as strings bound to text fields. They default to today as yyyy-MM-dd and
        /// are normalised by IsValidDateFormatRetStr before any search uses them.
        /// </summary>
        private string _StartDate = DateTime.Now.ToString("yyyy-MM-dd");
        private string _EndDate = DateTime.Now.ToString("yyyy-MM-dd");
        /// <summary>
        /// Read only when a search snapshots it into recvSearchMac. CmdSearchReset sets it back to
        /// empty.
        /// </summary>
        private string _MacSearch = "";
        /// <summary>
        /// Count of matching rows from the last count query. It sets LastPage and gates the Excel
        /// size limit, and it changes only when mTotalRefresh is true during a load.
        /// </summary>
        private int _Total;
        /// <summary>
        /// The list and the pager stay collapsed until a load finds at least one row, or more than
        /// one page in the case of the pager.
        /// </summary>
        private Visibility _visi_ListUI = Visibility.Collapsed;
        private Visibility _visi_PageMove = Visibility.Collapsed;
        /// <summary>
        /// Visibility of the five page buttons. Only getPageVisibility sets these.
        /// </summary>
        private Visibility _visi_PageBtn1;
        private Visibility _visi_PageBtn2;
        private Visibility _visi_PageBtn3;
        private Visibility _visi_PageBtn4;
        private Visibility _visi_PageBtn5;
        /// <summary>
        /// Which of the five page buttons is checked. The code here only ever assigns true to these
        /// fields and never false.
        /// </summary>
        private bool _isCheckPageBtn1 = true;
        private bool _isCheckPageBtn2;
        private bool _isCheckPageBtn3;
        private bool _isCheckPageBtn4;
        private bool _isCheckPageBtn5;
        /// <summary>
        /// Page numbers printed on the five buttons. They start at 1 to 5 and always cover a run of
        /// five consecutive pages.
        /// </summary>
        private int _numPageBtn1 = 1;
        private int _numPageBtn2 = 2;
        private int _numPageBtn3 = 3;
        private int _numPageBtn4 = 4;
        private int _numPageBtn5 = 5;
        /// <summary>
        /// The page shown, counted from 1. Only Search_Click clamps it to the valid range.
        /// </summary>
        private int _currentPage = 1;
        /// <summary>
        /// Stays 0 until the first count; a count of 0 rows also gives 0.
        /// </summary>
        private int _lastPage;

        /// <summary>
        /// Used to switch frames and to pass the current user to every query.
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;
        private EnterLogPage_Tag _enterLogPage_Tag;

        /// <summary>
        /// Runs both the count query and the row queries. Every call gets the recv* snapshot,
        /// dateNow, sortQuery and the current user.
        /// </summary>
        private SelectLogQuery_Postgre selectLogQuery_Postgre = new SelectLogQuery_Postgre();

        /// <summary>
        /// This is the number of rows per page sent to the list query. The LastPage calculation
        /// divides by it too.
        /// </summary>
        private int mListPageRow = 30; //row 30개씩 보여줌
        /// <summary>
        /// The 1-based group of five pages the pager shows, where group n covers pages 5n-4 to 5n.
        /// For example, page 7 is in group 2. getPageVisibility compares LastPage with group * 5.
        /// </summary>
        public int mPageBtnGroupCount = 1;
        /// <summary>
        /// True makes the next load re-run the count query. ListPaginationReset sets it to true,
        /// and the page-move and page-button handlers set it to false, so sorting and paging never
        /// recount.
        /// </summary>
        public bool mTotalRefresh = true;

        /// <summary>
        /// These are empty until the first accepted search. The exports do nothing while they are
        /// empty, and the page-number and column-header handlers return early because TryParse
        /// fails.
        /// </summary>
        private string recvStartTime = "";
        private string recvEndTime = "";
        private string recvSearchMac = "";
        /// <summary>
        /// Set by searchEnterLog to the current time with seconds when the end date is today, and
        /// otherwise to empty. It is passed unchanged to every query.
        /// </summary>
        private string dateNow = "";

        /// <summary>
        /// A flag is true while its column is sorted ascending. The next click on that column sorts
        /// descending and clears every flag, so a third click sorts ascending again.
        /// </summary>
        private bool NameOrderByflag = false;
        private bool DeptOrderByflag = false;
        private bool MacOrderByflag = false;
        private bool AreaOrderByflag = false;
        private bool TimeOrderByflag = false;

        /// <summary>
        /// A column order fragment such as " name asc, ", ending in a comma and a space, that is
        /// handed to the query. Empty means no column sort; a new search clears it.
        /// </summary>
        private string sortQuery = "";

        /// <summary>
        /// Only LoadEnterLogDataAsync takes this semaphore. The column-header query and the
        /// page-number query run without it.
        /// </summary>
        private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);  // 한 번에 하나의 작업만 실행
        /// <summary>
        /// Replaced at the start of every load. Its token is not passed to any query; it is only
        /// read after the row query returns.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// The setter has no equality check, so it notifies even when the same collection is
        /// assigned again.
        /// </summary>
        public ObservableCollection<TagNormalLogDataObject> Enters
        {
            get => _Enters;
            set
            {
                _Enters = value;
                OnPropertyChanged("Enters");
            }
        }
        /// <summary>
        /// Notifies only on a real change. Save_Click and searchEnterLog write back the normalised
        /// text, or empty when it fails to parse.
        /// </summary>
        public string StartDate
        {
            get => _StartDate;
            set
            {
                if (_StartDate != value)
                {
                    _StartDate = value;
                    OnPropertyChanged("StartDate");
                }
            }
        }
        public string EndDate
        {
            get => _EndDate;
            set
            {
                if (_EndDate != value)
                {
                    _EndDate = value;
                    OnPropertyChanged("EndDate");
                }
            }
        }
        public string MacSearch
        {
            get => _MacSearch;
            set
            {
                if (_MacSearch != value)
                {
                    _MacSearch = value;
                    OnPropertyChanged("MacSearch");
                }
            }
        }
        /// <summary>
        /// Notifies only on change, so a new search with the same count raises no event.
        /// </summary>
        public int Total
        {
            get => _Total;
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
        /// The same pattern repeats for buttons 2 to 5. Each setter always notifies.
        /// </summary>
        public Visibility VISI_PageBtn1
        {
            get => _visi_PageBtn1;
            set
            {
                _visi_PageBtn1 = value;
                OnPropertyChanged("VISI_PageBtn1");
            }
        }
        public Visibility VISI_PageBtn2
        {
            get => _visi_PageBtn2;
            set
            {
                _visi_PageBtn2 = value;
                OnPropertyChanged("VISI_PageBtn2");
            }
        }
        public Visibility VISI_PageBtn3
        {
            get => _visi_PageBtn3;
            set
            {
                _visi_PageBtn3 = value;
                OnPropertyChanged("VISI_PageBtn3");
            }
        }
        public Visibility VISI_PageBtn4
        {
            get => _visi_PageBtn4;
            set
            {
                _visi_PageBtn4 = value;
                OnPropertyChanged("VISI_PageBtn4");
            }
        }

        public Visibility VISI_PageBtn5
        {
            get => _visi_PageBtn5;
            set
            {
                _visi_PageBtn5 = value;
                OnPropertyChanged("VISI_PageBtn5");
            }
        }
        /// <summary>
        /// Visible only after a count of at least one row. It hides both the list and the pager
        /// buttons.
        /// </summary>
        public Visibility VISI_ListUI
        {
            get => _visi_ListUI;
            set
            {
                _visi_ListUI = value;
                OnPropertyChanged("VISI_ListUI");
            }
        }
        /// <summary>
        /// Visible only while LastPage is greater than 1.
        /// </summary>
        public Visibility VISI_PageMove
        {
            get => _visi_PageMove;
            set
            {
                _visi_PageMove = value;
                OnPropertyChanged("VISI_PageMove");
            }
        }
        /// <summary>
        /// Set to true to move the check highlight. The handlers below decide where the page is by
        /// testing these fields in order from button 1 to button 5.
        /// </summary>
        public bool IsCheckPageBtn1
        {
            get => _isCheckPageBtn1;
            set
            {
                _isCheckPageBtn1 = value;
                OnPropertyChanged("IsCheckPageBtn1");
            }
        }

        public bool IsCheckPageBtn2
        {
            get => _isCheckPageBtn2;
            set
            {
                _isCheckPageBtn2 = value;
                OnPropertyChanged("IsCheckPageBtn2");
            }
        }
        public bool IsCheckPageBtn3
        {
            get => _isCheckPageBtn3;
            set
            {
                _isCheckPageBtn3 = value;
                OnPropertyChanged("IsCheckPageBtn3");
            }
        }
        public bool IsCheckPageBtn4
        {
            get => _isCheckPageBtn4;
            set
            {
                _isCheckPageBtn4 = value;
                OnPropertyChanged("IsCheckPageBtn4");
            }
        }
        public bool IsCheckPageBtn5
        {
            get => _isCheckPageBtn5;
            set
            {
                _isCheckPageBtn5 = value;
                OnPropertyChanged("IsCheckPageBtn5");
            }
        }
        /// <summary>
        /// Numbers on the page buttons. getPageVisibility, InitializePageButtons,
        /// ListPaginationReset and PageMove_Click all overwrite them.
        /// </summary>
        public int NumPageBtn1
        {
            get => _numPageBtn1;
            set
            {
                _numPageBtn1 = value;
                OnPropertyChanged("NumPageBtn1");
            }
        }
        public int NumPageBtn2
        {
            get => _numPageBtn2;
            set
            {
                _numPageBtn2 = value;
                OnPropertyChanged("NumPageBtn2");
            }
        }
        public int NumPageBtn3
        {
            get => _numPageBtn3;
            set
            {
                _numPageBtn3 = value;
                OnPropertyChanged("NumPageBtn3");
            }
        }
        public int NumPageBtn4
        {
            get => _numPageBtn4;
            set
            {
                _numPageBtn4 = value;
                OnPropertyChanged("NumPageBtn4");
            }
        }
        public int NumPageBtn5
        {
            get => _numPageBtn5;
            set
            {
                _numPageBtn5 = value;
                OnPropertyChanged("NumPageBtn5");
            }
        }
        /// <summary>
        /// The setter does not clamp. ListPageChange and PageMove_Click rely on their own guards,
        /// and Search_Click clamps only for its page-number case.
        /// </summary>
        public int CurrentPage
        {
            get => _currentPage;
            set
            {
                _currentPage = value;
                OnPropertyChanged("CurrentPage");
            }
        }
        /// <summary>
        /// Holds ceiling(Total / 30), for example 3 for 61 rows. It is written only after a count
        /// query.
        /// </summary>
        public int LastPage
        {
            get => _lastPage;
            set
            {
                _lastPage = value;
                OnPropertyChanged("LastPage");
            }
        }

        /// <summary>
        /// The view binds these. Every handler turns its parameter into an int with
        /// Convert.ToInt32, so parameter text that is not a number throws.
        /// </summary>
        public ICommand NavigationPageCommand { get; set; }
        public ICommand Save_Click_Command { get; set; }
        public ICommand Search_Click_Command { get; set; }
        public ICommand ColumnHeader_Click_Command { get; set; }
        public ICommand PageMove_Click_Command { get; set; }
        public ICommand ListPageChangeCommand { get; set; }
        /// <summary>
        /// Get-only; the constructor assigns it once.
        /// </summary>
        public ICommand SearchResetCommand { get; }

        /// <summary>
        /// Stores the owning window view model and the page, then wires each command to its
        /// handler. Nothing is queried until a search runs.
        /// </summary>
        public EnterLogPageViewModel_Tag(MainWindowViewModel mainWindowViewModel, EnterLogPage_Tag enterLogPage_Tag)
        {
            _mainWindowViewModel = mainWindowViewModel;
            _enterLogPage_Tag = enterLogPage_Tag;

            NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);
            Save_Click_Command = new RelayCommand(Save_Click);
            // The lambdas call async void handlers, so the command returns before their queries
            // finish.
            Search_Click_Command = new RelayCommand<string>((string param) =>
            {
                Search_Click(param);
            });
            ColumnHeader_Click_Command = new RelayCommand<string>((string param) =>
            {
                ColumnHeader_Click(param);
            });
            PageMove_Click_Command = new RelayCommand<string>((string param) =>
            {
                PageMove_Click(param);
            });
            ListPageChangeCommand = new RelayCommand<object>((object param) =>
            {
                ListPageChange(param);
            });
            SearchResetCommand = new RelayCommand(CmdSearchReset);
        }

        /// <summary>
        /// Parameter 0 switches the main frame to the log history page, and other values do
        /// nothing. Convert.ToInt32 of a null object gives 0, so a null parameter also navigates.
        /// </summary>
        private void CmdNavigateCommand(object para)
        {
            if (Convert.ToInt32(para) == 0)
            {
                _mainWindowViewModel.FramePage = _mainWindowViewModel.logHistoryPage;
            }
        }
        /// <summary>
        /// Validates the date fields the same way a search does, but does not check the end date
        /// against today and does not update the recv* snapshot. The export itself uses the
        /// snapshot from the last search.
        /// </summary>
        private void Save_Click()
        {
            // A date typed in any layout that parses is rewritten as yyyy-MM-dd. Text that fails
            // to parse becomes empty, which the next check rejects.
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);

            //포맷에 안맞으면 실패
            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                var messageBoxWindow = new MessageBoxWindow("에러", "올바르지 않은 형식의 날짜입니다.", "");
                messageBoxWindow.ShowDialog();

                return;
            }

            // The loading window gets this view model and is shown modally, so this method returns
            // only after that window closes.
            LogSaveLoadingWindow logSaveLoadingWindow = new LogSaveLoadingWindow();
            LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel = new LogSaveLoadingWindowViewModel(this, logSaveLoadingWindow);
            logSaveLoadingWindow.DataContext = logSaveLoadingWindowViewModel;
            logSaveLoadingWindow.ShowDialog();
        }

        /// <summary>
        /// Parameter 0 runs a new search. Parameter 1 jumps to the page number bound to
        /// CurrentPage. Any other value does nothing.
        /// </summary>
        private async void Search_Click(string param)
        {
            int paramNum = Convert.ToInt32(param);
            switch (paramNum)
            {
                //검색버튼 클릭 시
                case 0:
                    searchEnterLog();
                    break;

                //페이지버튼 클릭 시
                case 1:
                    // Clamps a typed page into 1 to LastPage. When LastPage is 0, the first branch
                    // sets CurrentPage to 0 and the else-if does not run.
                    if (CurrentPage > LastPage)
                    {
                        CurrentPage = LastPage;
                    }
                    else if (CurrentPage <= 0)
                    {
                        CurrentPage = 1;
                    }

                    // Fails when no search has run yet, because the recv* fields are empty.
                    if (!DateTime.TryParse(recvStartTime, out DateTime startDate) || !DateTime.TryParse(recvEndTime, out DateTime endDate))
                    {
                        return;
                    }

                    // Re-queries only when the list already has rows. It neither recounts nor
                    // takes the load semaphore.
                    if (Enters.Count > 0)
                    {
                        Enters = await selectLogQuery_Postgre.GetTagEnterLogDataListAsync(CurrentPage, mListPageRow, recvSearchMac, startDate, endDate, dateNow, 1, sortQuery, _mainWindowViewModel.user);
                    }

                    // This is ceiling(CurrentPage / 5). For example, page 10 gives group 2 and
                    // page 11 gives group 3.
                    if (CurrentPage % 5 == 0)
                    {
                        mPageBtnGroupCount = CurrentPage / 5;
                    }
                    else
                    {
                        mPageBtnGroupCount = (CurrentPage / 5) + 1;
                    }

                    // getPageVisibility sets visibility for the new group. InitializePageButtons
                    // then renumbers all five buttons to the group's pages and checks the button
                    // for CurrentPage.
                    getPageVisibility();
                    InitializePageButtons(CurrentPage);
                    break;
            }
        }

        /// <summary>
        /// Sets both dates back to today, clears the MAC filter and runs a full search with those
        /// values.
        /// </summary>
        private void CmdSearchReset()
        {
            StartDate = DateTime.Now.ToString(("yyyy-MM-dd"));
            EndDate = DateTime.Now.ToString(("yyyy-MM-dd"));
            MacSearch = "";

            searchEnterLog();
        }

        /// <summary>
        /// The full search path. It validates the fields, snapshots them, derives dateNow, resets
        /// paging and sorting, and then loads with a fresh count.
        /// </summary>
        private async void searchEnterLog()
        {
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);

            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                var messageBoxWindow = new MessageBoxWindow("에러", "시작날짜 또는 종료날짜를 확인해주세요.", "");
                messageBoxWindow.ShowDialog();

                return;
            }

            // Convert.ToDateTime gives midnight of the end date, so today passes and any later day
            // is refused. A start date after the end date is not checked here.
            if (Convert.ToDateTime(EndDate) > DateTime.Now)
            {
                var messageBoxWindow = new MessageBoxWindow("에러", "오늘날짜보다 이후의 로그는 검색 할 수 없습니다.", "");
                messageBoxWindow.ShowDialog();

                return;
            }

            // These snapshot the filters of the last accepted search. Paging, sorting and the
            // exports use these values, not whatever is typed in the fields later.
            recvStartTime = StartDate;
            // Snapshot of the end date for later paging, sorting and exports.
            recvEndTime = EndDate;
            recvSearchMac = MacSearch;

            // EndDate is already yyyy-MM-dd here, so this compares it as text with today's date in
            // the same layout.
            if (EndDate == (DateTime.Now.ToString(("yyyy-MM-dd"))))
            {
                dateNow = (DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            else
            {
                dateNow = "";
            }

            // The reset must run before the load so that mTotalRefresh is true and the load
            // recounts and starts on page 1 with no sort.
            ListPaginationReset();
            await LoadEnterLogDataAsync();
        }

        /// <summary>
        /// Parameters 1 to 5 pick the sort column. Parameter 0, or any value without a case, keeps
        /// the current sortQuery and only re-queries. The page number is kept, so the same page
        /// comes back in the new order.
        /// </summary>
        private async void ColumnHeader_Click(string param)
        {
            int paramNum = Convert.ToInt32(param);
            // This uses the dates of the last accepted search, not the text now in the fields.
            if (!DateTime.TryParse(recvStartTime, out DateTime startDate) || !DateTime.TryParse(recvEndTime, out DateTime endDate))
            {
                return;
            }
            

            switch (paramNum)
            {
                //사용자명
                case 1:
                    // The first click on a column clears every flag, then marks this one and sorts
                    // ascending. Because switching columns clears the other flags, a newly clicked
                    // column always starts ascending.
                    if (!NameOrderByflag)
                    {
                        initSortingFlag();
                        NameOrderByflag = true;
                        sortQuery = " name asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " name desc, ";
                    }
                    break;
                //부서명
                case 2:
                    if (!DeptOrderByflag)
                    {
                        initSortingFlag();
                        DeptOrderByflag = true;
                        sortQuery = " department asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " department desc, ";
                    }
                    break;
                //태그 Mac
                case 3:
                    if (!MacOrderByflag)
                    {
                        initSortingFlag();
                        MacOrderByflag = true;
                        sortQuery = " mac asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " mac desc, ";
                    }
                    break;
                //구역
                case 4:
                    if (!AreaOrderByflag)
                    {
                        initSortingFlag();
                        AreaOrderByflag = true;
                        sortQuery = " area_name asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " area_name desc, ";
                    }
                    break;
                //위치 확인시간
                case 5:
                    if (!TimeOrderByflag)
                    {
                        initSortingFlag();
                        TimeOrderByflag = true;
                        sortQuery = " insert_date asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " insert_date desc, ";
                    }
                    break;
                // Leaves sortQuery and the flags as they are.
                case 0:
                    break;
            }

            // Re-queries only when rows are shown. It does not take the load semaphore.
            if (Enters.Count > 0)
            {
                Enters = await selectLogQuery_Postgre.GetTagEnterLogDataListAsync(CurrentPage, mListPageRow, recvSearchMac, startDate, endDate, dateNow, 1, sortQuery, _mainWindowViewModel.user);
            }
        }

        /// <summary>
        /// Parameter 1 goes to the first page, 2 to the previous, 3 to the next and 4 to the last,
        /// and other values return at once. Each branch sets CurrentPage, the checked button and
        /// the numbers, and then the rows reload without a recount.
        /// </summary>
        private async void PageMove_Click(string param)
        {
            int paramNum = Convert.ToInt32(param);

            //첫 페이지
            if (paramNum == 1)
            {
                // Already on the first page, so nothing reloads.
                if (CurrentPage == 1)
                {
                    return;
                }

                CurrentPage = 1;
                // Group 1 is set before getPageVisibility so that it sizes the pager for pages 1
                // to 5. The numbers are then set to 1 to 5.
                mPageBtnGroupCount = 1;


                getPageVisibility();

                NumPageBtn1 = CurrentPage;
                NumPageBtn2 = CurrentPage + 1;
                NumPageBtn3 = CurrentPage + 2;
                NumPageBtn4 = CurrentPage + 3;
                NumPageBtn5 = CurrentPage + 4;

                IsCheckPageBtn1 = true;
            }
            //이전 페이지
            else if (paramNum == 2)
            {
                // Already on page 1, so nothing reloads.
                if (CurrentPage == 1)
                {
                    return;
                }

                // Going back from button 1 crosses into the previous group. For example, from page
                // 6 the page becomes 5, button 5 is checked and the buttons read 1 to 5.
                if (IsCheckPageBtn1)
                {
                    IsCheckPageBtn5 = true;

                    CurrentPage -= 1;
                    mPageBtnGroupCount -= 1;

                    // The previous group is always complete, so this shows all five buttons.
                    getPageVisibility();

                    NumPageBtn5 = CurrentPage;
                    NumPageBtn4 = CurrentPage - 1;
                    NumPageBtn3 = CurrentPage - 2;
                    NumPageBtn2 = CurrentPage - 3;
                    NumPageBtn1 = CurrentPage - 4;
                }
                else if (IsCheckPageBtn2)
                {
                    // Inside a group, going back only moves the check one button to the left.
                    IsCheckPageBtn1 = true;
                    CurrentPage -= 1;
                }
                else if (IsCheckPageBtn3)
                {
                    IsCheckPageBtn2 = true;
                    CurrentPage -= 1;
                }
                else if (IsCheckPageBtn4)
                {
                    IsCheckPageBtn3 = true;
                    CurrentPage -= 1;
                }
                else if (IsCheckPageBtn5)
                {
                    IsCheckPageBtn4 = true;
                    CurrentPage -= 1;
                }
            }
            //다음 페이지
            else if (paramNum == 3)
            {
                // Already on the last page, so nothing reloads.
                if (CurrentPage == LastPage)
                {
                    return;
                }

                // Inside a group, going forward moves the check one button to the right.
                if (IsCheckPageBtn1)
                {
                    IsCheckPageBtn2 = true;
                    CurrentPage += 1;
                }
                else if (IsCheckPageBtn2)
                {
                    IsCheckPageBtn3 = true;
                    CurrentPage += 1;
                }
                else if (IsCheckPageBtn3)
                {
                    IsCheckPageBtn4 = true;
                    CurrentPage += 1;
                }
                else if (IsCheckPageBtn4)
                {
                    IsCheckPageBtn5 = true;
                    CurrentPage += 1;
                }

                else if (IsCheckPageBtn5)
                {
                    // Going forward from button 5 starts the next group. For example, from page 5
                    // the page becomes 6, group 2 is set and the buttons read 6 to 10.
                    // getPageVisibility hides any button past LastPage.
                    IsCheckPageBtn1 = true;
                    CurrentPage += 1;
                    mPageBtnGroupCount += 1;

                    getPageVisibility();

                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    NumPageBtn4 = CurrentPage + 3;
                    NumPageBtn5 = CurrentPage + 4;
                }
            }
            //마지막 페이지
            else if (paramNum == 4)
            {
                // Already on the last page, so nothing reloads.
                if (CurrentPage == LastPage)
                {
                    return;
                }

                CurrentPage = LastPage;
                // For example, LastPage 12 gives group 3, which covers pages 11 to 15. LastPage 10
                // also gives group 3, and the branches below still number the buttons 6 to 10.
                mPageBtnGroupCount = (LastPage / 5) + 1;

                // With five pages or fewer, the visibility set by the last count is kept.
                if (LastPage > 5)
                {
                    getPageVisibility();
                }

                // Checks the rightmost visible button and numbers leftwards from the last page.
                // For example, with LastPage 12 only buttons 1 and 2 are visible, so button 2
                // shows 12 and button 1 shows 11. With LastPage 10 all five are visible and they
                // read 6 to 10.
                if (VISI_PageBtn5 == Visibility.Visible)
                {
                    IsCheckPageBtn5 = true;
                    NumPageBtn5 = CurrentPage;
                    NumPageBtn4 = CurrentPage - 1;
                    NumPageBtn3 = CurrentPage - 2;
                    NumPageBtn2 = CurrentPage - 3;
                    NumPageBtn1 = CurrentPage - 4;
                }
                else if (VISI_PageBtn4 == Visibility.Visible)
                {
                    IsCheckPageBtn4 = true;
                    NumPageBtn4 = CurrentPage;
                    NumPageBtn3 = CurrentPage - 1;
                    NumPageBtn2 = CurrentPage - 2;
                    NumPageBtn1 = CurrentPage - 3;
                }
                else if (VISI_PageBtn3 == Visibility.Visible)
                {
                    IsCheckPageBtn3 = true;
                    NumPageBtn3 = CurrentPage;
                    NumPageBtn2 = CurrentPage - 1;
                    NumPageBtn1 = CurrentPage - 2;
                }
                else if (VISI_PageBtn2 == Visibility.Visible)
                {
                    IsCheckPageBtn2 = true;
                    NumPageBtn2 = CurrentPage;
                    NumPageBtn1 = CurrentPage - 1;
                }
                else
                {
                    IsCheckPageBtn1 = true;
                    NumPageBtn1 = CurrentPage;
                }
            }
            else
            {
                return;
            }

            // A page move keeps Total and LastPage and fetches only the new page's rows.
            mTotalRefresh = false;
            await LoadEnterLogDataAsync();
        }

        /// <summary>
        /// The parameter is the page number of the clicked button. Negative values are ignored.
        /// Neither the checked button nor the numbers are changed here, and there is no upper bound
        /// check.
        /// </summary>
        private async void ListPageChange(object param)
        {
            int paramNum = Convert.ToInt32(param);

            if (paramNum > -1)
            {
                CurrentPage = paramNum;
                mTotalRefresh = false;
                await LoadEnterLogDataAsync();
            }
        }

        /// <summary>
        /// Shared loader. If mTotalRefresh is set, it counts the rows, shows or hides the list,
        /// derives LastPage and sets the pager visibility. It then fetches CurrentPage with the
        /// current sort.
        /// </summary>
        private async Task LoadEnterLogDataAsync()
        {
            // The semaphore is static, so every instance of this page shares it. A load requested
            // while another is still running waits for it, so the last requested page is shown.
            await _semaphore.WaitAsync();

            try
            {
                // 기존 데이터 로딩 작업이 실행 중이면 취소
                _cancellationTokenSource.Cancel();  // 현재 실행 중인 태스크 취소

                // 새로운 CancellationTokenSource 객체 생성
                _cancellationTokenSource = new CancellationTokenSource();
                CancellationToken token = _cancellationTokenSource.Token;

                // These throw FormatException when the snapshot is empty. The general catch below
                // takes that case.
                DateTime startDate = Convert.ToDateTime(recvStartTime);
                DateTime endDate = Convert.ToDateTime(recvEndTime);

                //토탈 갯수 업데이트(페이지번호 변환 시에는 하지 않음)
                if (mTotalRefresh)
                {
                    // The count query also receives CurrentPage and the row count, along with the
                    // same filters as the row query.
                    Total = await selectLogQuery_Postgre.GetTagEnterLogCountDataListAsync(CurrentPage, mListPageRow, recvSearchMac, startDate, endDate, dateNow, _mainWindowViewModel.user);

                    if (Total < 1)
                    {
                        // No matching rows: the list and its buttons are hidden, and LastPage
                        // becomes 0 below.
                        VISI_ListUI = Visibility.Collapsed;  //버튼과 리스트 UI숨김
                    }
                    else
                    {
                        VISI_ListUI = Visibility.Visible;  //버튼과 리스트 UI표시
                    }

                    //총 로그갯수를 30으로 나눴을 때 나머지가 0이 아니면 마지막 페이지는 몫 + 1
                    if (Total % mListPageRow > 0)
                    {
                        LastPage = (Total / mListPageRow) + 1;
                    }
                    else
                    {
                        // For example, Total 60 gives 2 pages and Total 0 gives 0, which keeps
                        // VISI_PageMove collapsed.
                        LastPage = (Total / mListPageRow);
                    }

                    // Runs with the group number left by the caller. After a search that is group
                    // 1.
                    getPageVisibility();
                }

                // 데이터 로딩
                Enters = await selectLogQuery_Postgre.GetTagEnterLogDataListAsync(CurrentPage, mListPageRow, recvSearchMac, startDate, endDate, dateNow, 1, sortQuery, _mainWindowViewModel.user);

                // 취소 체크
                if (token.IsCancellationRequested)
                {
                    // Enters has already been replaced by the time this check runs.
                    return;
                }
            }
            catch (TaskCanceledException)
            {
                // 작업 취소 처리
            }
            catch (Exception ex)
            {
                // Other failures are only written to the console. The page keeps its previous rows
                // and counts.
                Console.WriteLine("Error: " + ex.Message);
            }
            finally
            {
                // Released in finally, so a failed load does not block later loads.
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Parses with the current culture and returns the date part as yyyy-MM-dd, dropping any
        /// time. It returns empty when parsing fails, and callers treat empty as invalid.
        /// </summary>
        private string IsValidDateFormatRetStr(string input)
        {
            if (DateTime.TryParse(input, out DateTime parsedDate))
            {
                return parsedDate.ToString("yyyy-MM-dd");
            }
            return "";
        }

        /// <summary>
        /// When LastPage falls before the end of the current group, only LastPage % 5 buttons are
        /// shown, numbered up from CurrentPage. Otherwise all five are shown. For example, LastPage
        /// 12 in group 3 shows buttons 1 and 2. LastPage 0 in group 1 leaves a remainder of 0 and
        /// shows all five, while the pager itself collapses.
        /// </summary>
        public void getPageVisibility()
        {
            if (LastPage < (mPageBtnGroupCount * 5)) //나누어 떨어지지 않음
            {
                if (LastPage % 5 == 1)
                {
                    // These numbers assume CurrentPage is the group's first page. Callers that are
                    // elsewhere in the group overwrite the numbers afterwards.
                    NumPageBtn1 = CurrentPage;

                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Collapsed;
                    VISI_PageBtn3 = Visibility.Collapsed;
                    VISI_PageBtn4 = Visibility.Collapsed;
                    VISI_PageBtn5 = Visibility.Collapsed;
                }
                else if (LastPage % 5 == 2)
                {
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;

                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Visible;
                    VISI_PageBtn3 = Visibility.Collapsed;
                    VISI_PageBtn4 = Visibility.Collapsed;
                    VISI_PageBtn5 = Visibility.Collapsed;
                }
                else if (LastPage % 5 == 3)
                {
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;

                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Visible;
                    VISI_PageBtn3 = Visibility.Visible;
                    VISI_PageBtn4 = Visibility.Collapsed;
                    VISI_PageBtn5 = Visibility.Collapsed;
                }
                else if (LastPage % 5 == 4)
                {
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    NumPageBtn4 = CurrentPage + 3;

                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Visible;
                    VISI_PageBtn3 = Visibility.Visible;
                    VISI_PageBtn4 = Visibility.Visible;
                    VISI_PageBtn5 = Visibility.Collapsed;
                }
                else
                {
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    NumPageBtn4 = CurrentPage + 3;
                    NumPageBtn5 = CurrentPage + 4;

                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Visible;
                    VISI_PageBtn3 = Visibility.Visible;
                    VISI_PageBtn4 = Visibility.Visible;
                    VISI_PageBtn5 = Visibility.Visible;
                }
            }
            else
            {
                // A complete group: visibility is set and the numbers are left unchanged.
                VISI_PageBtn1 = Visibility.Visible;
                VISI_PageBtn2 = Visibility.Visible;
                VISI_PageBtn3 = Visibility.Visible;
                VISI_PageBtn4 = Visibility.Visible;
                VISI_PageBtn5 = Visibility.Visible;
            }

            // A single page or none needs no pager.
            if (LastPage > 1)
            {
                VISI_PageMove = Visibility.Visible;  //페이징버튼을 표시함
            }
            else
            {
                VISI_PageMove = Visibility.Collapsed; //페이징버튼을 표시하지 않음
            }

        }
        /// <summary>
        /// Places CurrentPage on the button given by its remainder mod 5 and numbers the rest of
        /// its group around it. For example, page 13 has remainder 3, so the buttons read 11 to 15
        /// and button 3 is checked. Visibility is left to getPageVisibility.
        /// </summary>
        private void InitializePageButtons(int currentPage)
        {
            int remainder = currentPage % 5; // currentPage를 5로 나눈 나머지

            if (remainder == 1)
            {
                NumPageBtn1 = currentPage;
                NumPageBtn2 = currentPage + 1;
                NumPageBtn3 = currentPage + 2;
                NumPageBtn4 = currentPage + 3;
                NumPageBtn5 = currentPage + 4;
                IsCheckPageBtn1 = true;
            }
            else if (remainder == 2)
            {
                NumPageBtn1 = currentPage - 1;
                NumPageBtn2 = currentPage;
                NumPageBtn3 = currentPage + 1;
                NumPageBtn4 = currentPage + 2;
                NumPageBtn5 = currentPage + 3;
                IsCheckPageBtn2 = true;
            }
            else if (remainder == 3)
            {
                NumPageBtn1 = currentPage - 2;
                NumPageBtn2 = currentPage - 1;
                NumPageBtn3 = currentPage;
                NumPageBtn4 = currentPage + 1;
                NumPageBtn5 = currentPage + 2;
                IsCheckPageBtn3 = true;
            }
            else if (remainder == 4)
            {
                NumPageBtn1 = currentPage - 3;
                NumPageBtn2 = currentPage - 2;
                NumPageBtn3 = currentPage - 1;
                NumPageBtn4 = currentPage;
                NumPageBtn5 = currentPage + 1;
                IsCheckPageBtn4 = true;
            }
            else if (remainder == 0)
            {
                NumPageBtn1 = currentPage - 4;
                NumPageBtn2 = currentPage - 3;
                NumPageBtn3 = currentPage - 2;
                NumPageBtn4 = currentPage - 1;
                NumPageBtn5 = currentPage;
                IsCheckPageBtn5 = true;
            }
        }

        /// <summary>
        /// Used only by a new search. It clears sortQuery but not the sort flags. If a column was
        /// left ascending, its next click after the search sorts it descending.
        /// </summary>
        private void ListPaginationReset()
        {
            NumPageBtn1 = 1;
            NumPageBtn2 = 2;
            NumPageBtn3 = 3;
            NumPageBtn4 = 4;
            NumPageBtn5 = 5;

            mPageBtnGroupCount = 1;
            CurrentPage = 1;
            sortQuery = "";

            IsCheckPageBtn1 = true;
            mTotalRefresh = true;
        }

        /// <summary>
        /// Clears every column's ascending flag so that only the column just clicked can hold one.
        /// </summary>
        private void initSortingFlag()
        {
            NameOrderByflag = false;
            DeptOrderByflag = false;
            MacOrderByflag = false;
            AreaOrderByflag = false;
            TimeOrderByflag = false;
        }

        /// <summary>
        /// Exports every matching row to .xlsx. It refuses when the last count reached one million,
        /// asks for a path, fetches the rows and writes them on a background thread. It reports
        /// success, cancel or failure, and it closes the loading window on each of these paths.
        /// </summary>
        internal async Task ShowSaveFileDialog_Excel(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // Total comes from the last count, which only a search refreshes. For example, 999,999
            // rows pass and 1,000,000 are refused.
            if (Convert.ToInt64(Total) >= 1000000)
            {
                var messageBoxWindow = new MessageBoxWindow("에러", "Excel은 백만 개 이상의 로그를 저장할 수 없습니다.", "");
                messageBoxWindow.ShowDialog();
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();

                return;
            }

            // Requires a completed search, because the fetch below reads the snapshot dates.
            if (recvStartTime != "" && recvEndTime != "")
            {
                // The timestamp in the default file name uses the invariant culture, so the file
                // name is the same in every locale.
                string currentDateTime = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "Excel 파일 (*.xlsx)|*.xlsx",
                    Title = "엑셀 파일 저장",
                    FileName = $"작업자안전_출입로그_{currentDateTime}.xlsx"
                };

                // ShowDialog returns true only when the user confirms a path. Cancelling closes
                // the loading window.
                if (saveFileDialog.ShowDialog() == true)
                {
                    // The close button stays hidden while the rows are fetched, because the fetch
                    // does not check the cancel flag.
                    logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;

                    // 데이터를 ObservableCollection으로 받아옴
                    ObservableCollection<TagNormalLogDataObject> logData = await selectLogQuery_Postgre.GetTagEnterLogDataListAsync(CurrentPage, mListPageRow, recvSearchMac, Convert.ToDateTime(recvStartTime), Convert.ToDateTime(recvEndTime), dateNow, 0, sortQuery, _mainWindowViewModel.user);

                    // 데이터가 null이거나 비어있을 경우 처리
                    if (logData == null || logData.Count == 0)
                    {
                        var messageBoxWindow = new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.", "");
                        messageBoxWindow.ShowDialog();
                        logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();

                        return;
                    }

                    // The close button is shown again for the write phase. SaveToExcelAsync reads
                    // isCancel on this same view model between rows.
                    logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;

                    string outVarFilePath = saveFileDialog.FileName;

                    // A return of true means the file was written and false means the user
                    // cancelled. An exception counts as failure, and the finally closes the
                    // loading window in every case.
                    try
                    {
                        // 백그라운드 스레드에서 엑셀 파일 작성하고 저장
                        if (await SaveToExcelAsync(logData, outVarFilePath, logSaveLoadingWindowViewModel))
                        {

                            var messageBoxWindow = new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.", "");
                            messageBoxWindow.ShowDialog();
                        }
                        else
                        {
                            var messageBoxWindow = new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.", "");
                            messageBoxWindow.ShowDialog();
                        }
                    }
                    catch
                    {
                        var messageBoxWindow = new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.", "");
                        messageBoxWindow.ShowDialog();
                    }
                    finally
                    {
                        logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                    }
                }
                else
                {
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It builds an XSSF workbook with a header at row 0 and one
        /// row per log entry, then writes the file. A cancel returns false before the FileStream is
        /// opened, so no file is created or overwritten.
        /// </summary>
        private async Task<bool> SaveToExcelAsync(ObservableCollection<TagNormalLogDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // 백그라운드에서 처리
            return await Task.Run(() =>
            {
                IWorkbook workbook = new XSSFWorkbook();
                ISheet sheet = workbook.CreateSheet("LogData");

                IRow headerRow = sheet.CreateRow(0);
                // The header order must match the cell indexes set in the loop below.
                string[] headers = { "no", "id", "name", "department", "mac", "area_name", "insert_date", "gwmac", "lf_id", "location_mac" };
                for (int i = 0; i < headers.Length; i++)
                {
                    headerRow.CreateCell(i).SetCellValue(headers[i]);
                }

                for (int i = 0; i < logData.Count; i++)
                {
                    // 취소 체크
                    if (logSaveLoadingWindowViewModel.isCancel)
                    {
                        return false;
                    }

                    var row = sheet.CreateRow(i + 1);
                    var log = logData[i];

                    // The no column is the row's 1-based position in the fetched list, not a
                    // stored value.
                    row.CreateCell(0).SetCellValue(i + 1);
                    row.CreateCell(1).SetCellValue(log.id);
                    row.CreateCell(2).SetCellValue(log.mapping_user_name);
                    row.CreateCell(3).SetCellValue(log.mapping_user_dept);
                    row.CreateCell(4).SetCellValue(log.mac);
                    row.CreateCell(5).SetCellValue(log.location_area_name);
                    // The timestamp is written as text, so the cell holds a string rather than an
                    // Excel date.
                    row.CreateCell(6).SetCellValue(log.insert_date.ToString("yyyy-MM-dd HH:mm:ss"));
                    row.CreateCell(7).SetCellValue(log.gwmac);
                    row.CreateCell(8).SetCellValue(log.lf_id);
                    row.CreateCell(9).SetCellValue(log.location_mac);

                    // Progress as a whole percent. For example, with 3 rows it goes 33, 66, 100.
                    int percent = (int)((i + 1) * 100.0 / logData.Count);
                    // Invoke waits for the UI thread on every row, so the worker pauses until the
                    // progress bar is updated.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        logSaveLoadingWindowViewModel.ProgressValue = percent;
                    });
                }

                // 셀 너비 조정
                sheet.SetColumnWidth(0, 2000);
                // Widths are in 1/256ths of a character, so 6000 is about 23 characters wide.
                sheet.SetColumnWidth(1, 3000);
                sheet.SetColumnWidth(2, 6000);
                sheet.SetColumnWidth(3, 6000);
                sheet.SetColumnWidth(4, 6000);
                sheet.SetColumnWidth(5, 6000);
                sheet.SetColumnWidth(6, 6000);
                sheet.SetColumnWidth(7, 6000);
                sheet.SetColumnWidth(8, 4000);
                sheet.SetColumnWidth(9, 6000);



                // The close button is hidden again before the file write, because cancel is no
                // longer checked after the loop.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });


                // 파일 저장
                using (var exportData = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(exportData, false);
                }

                // Closes the workbook after its stream has been written.
                workbook.Close();
                return true;
            });
        }


        /// <summary>
        /// Same flow as the Excel export, but with no row limit. The rows are written as UTF-8 CSV.
        /// </summary>
        internal async Task ShowSaveFileDialog_CSV(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            if (recvStartTime != "" && recvEndTime != "")
            {
                string currentDateTime = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "CSV 파일 (*.csv)|*.csv",
                    Title = "CSV 파일 저장",
                    FileName = $"작업자안전_출입로그_{currentDateTime}.csv"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;

                    // 데이터를 ObservableCollection으로 받아옴
                    ObservableCollection<TagNormalLogDataObject> logData = await selectLogQuery_Postgre.GetTagEnterLogDataListAsync(CurrentPage, mListPageRow, recvSearchMac, Convert.ToDateTime(recvStartTime), Convert.ToDateTime(recvEndTime), dateNow, 0, sortQuery, _mainWindowViewModel.user);

                    // 데이터가 null이거나 비어있을 경우 처리
                    if (logData == null || logData.Count == 0)
                    {
                        var messageBoxWindow = new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.", "");
                        messageBoxWindow.ShowDialog();
                        logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();

                        return;
                    }

                    logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;

                    string outVarFilePath = saveFileDialog.FileName;

                    try
                    {
                        // 백그라운드 스레드에서 CSV 파일 작성하고 저장
                        if (await SaveToCsvAsync(logData, outVarFilePath, logSaveLoadingWindowViewModel))
                        {
                            var messageBoxWindow = new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.", "");
                            messageBoxWindow.ShowDialog();
                        }
                        else
                        {
                            var messageBoxWindow = new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.", "");
                            messageBoxWindow.ShowDialog();
                        }
                    }
                    catch
                    {
                        var messageBoxWindow = new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.", "");
                        messageBoxWindow.ShowDialog();
                    }
                    finally
                    {
                        logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                    }
                }
                else
                {
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It builds the whole CSV in memory and writes it in one
        /// call at the end. A cancel returns false before File.WriteAllText, so no file is created
        /// or overwritten.
        /// </summary>
        private async Task<bool> SaveToCsvAsync(ObservableCollection<TagNormalLogDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // 백그라운드에서 처리
            return await Task.Run(() =>
            {
                var csvBuilder = new StringBuilder();

                // 헤더
                csvBuilder.AppendLine("no,id,name,department,mac,area_name,insert_date,gwmac,lfid,location_mac");

                // The header row is in place before this loop, so data lines follow it in fetch
                // order.
                for (int i = 0; i < logData.Count; i++)
                {
                    // 취소 체크
                    if (logSaveLoadingWindowViewModel.isCancel)
                    {
                        return false; // 파일 저장 취소
                    }

                    // Only the name, department, area and location_mac text go through
                    // CsvText.Field; id, mac, gwmac and lf_id are written as they are.
                    var log = logData[i];
                    // Text values are quoted when they hold a comma, a quote or a line break.
                    csvBuilder.AppendLine($"{i + 1},{log.id},{CsvText.Field(log.mapping_user_name)},{CsvText.Field(log.mapping_user_dept)},{log.mac},{CsvText.Field(log.location_area_name)},{log.insert_date.ToString("yyyy-MM-dd HH:mm:ss")},{log.gwmac},{log.lf_id},{CsvText.Field(log.location_mac)}");

                    // 진행률 업데이트
                    int percent = (int)((i + 1) * 100.0 / logData.Count);
                    // Invoke waits for the UI thread on every row, the same as in the Excel path.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        logSaveLoadingWindowViewModel.ProgressValue = percent;
                    });
                }

                // UI 스레드에서 상태 갱신
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Hides the close button before the write, because cancel is no longer checked
                    // after the loop.
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                // 파일 저장
                File.WriteAllText(filePath, csvBuilder.ToString(), Encoding.UTF8);
                // File.WriteAllText with Encoding.UTF8 writes a byte order mark at the start of
                // the file and replaces any existing file at the path.
                return true; // 파일 저장 성공 시 true 반환
            });
        }

    }
}
