/*
 * Backs the evacuation-drill log page: it validates a date range and search text, pages through
 * drill records fifteen at a time, applies column sorting, and exports the current search to an
 * .xlsx or .csv file. A search normalizes the dates, snapshots them into the recv fields, resets
 * the five-button pager and calls LoadMessageLogDataAsync, which recounts rows, derives LastPage
 * and button visibility, then fetches one page. Page moves and page-button clicks change
 * CurrentPage and the button numbers, then reload without recounting. Export runs from a modal
 * loading window whose view model calls back into the save methods here, and row commands open one
 * shared user-list window.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Timers;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages;
using BraveTor.Views.Windows;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using NPOI.SS.Formula.Functions;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using DataGrid = Wpf.Ui.Controls.DataGrid;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application; // Wpf.Ui.Controls.DataGrid Import

namespace BraveTor.ViewModels.Pages
{
    /// <summary>
    /// Holds pager state as five parallel sets of properties, one per page button: a page number, a
    /// visibility and a checked flag, all raised to the view by name.
    /// </summary>
    internal class EvacuationTrainingLogPageViewModel : NotifyPropertyChanged
    {
        
        /// <summary>
        /// Query object that runs the count, page and export queries; one instance serves this view
        /// model for its lifetime.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();


        /// <summary>
        /// Rows shown in the grid. Each load replaces the whole collection through the setter,
        /// which raises the change notice for the new instance, rather than editing items in place.
        /// </summary>
        private ObservableCollection<EvacuationTrainingDataObject> _Trainings = new ObservableCollection<EvacuationTrainingDataObject>();
        public ObservableCollection<EvacuationTrainingDataObject> Trainings
        {
            get { return _Trainings; }
            set
            {
                _Trainings = value;
                OnPropertyChanged("Trainings");
            }
        }

        /// <summary>
        /// Start of the search range as text bound to the view; defaults to today in yyyy-MM-dd and
        /// is rewritten in that format by each search or save, or to empty when it does not parse.
        /// </summary>
        private string _searchStartTime = DateTime.Now.ToString("yyyy-MM-dd");
        public string searchStartTime
        {
            get { return _searchStartTime; }
            set
            {
                if (_searchStartTime != value)
                {
                    _searchStartTime = value;
                    OnPropertyChanged("searchStartTime");
                }
            }
        }

        /// <summary>
        /// End of the search range, with the same format and default as the start. A search rejects
        /// an end date later than now, so today is the newest allowed value.
        /// </summary>
        private string _searchEndTime = DateTime.Now.ToString("yyyy-MM-dd");
        public string searchEndTime
        {
            get { return _searchEndTime; }
            set
            {
                if (_searchEndTime != value)
                {
                    _searchEndTime = value;
                    OnPropertyChanged("searchEndTime");
                }
            }
        }

        /// <summary>
        /// Free-text filter passed to the count and page queries; reset clears it to an empty
        /// string.
        /// </summary>
        private string _searchText = "";
        public string searchText
        {
            get { return _searchText; }
            set
            {
                if (_searchText != value)
                {
                    _searchText = value;
                    OnPropertyChanged("searchText");
                }
            }
        }

        /// <summary>
        /// Row count from the last total refresh; it drives LastPage and the Excel size limit. Only
        /// LoadMessageLogDataAsync sets it, and only when mTotalRefresh is true.
        /// </summary>
        private int _total;
        public int Total
        {
            get { return _total; }
            set
            {
                if (_total != value)
                {
                    _total = value;
                    OnPropertyChanged("Total");
                }
            }
        }

        #region List UI
        /// <summary>
        /// Visibility of page button 1; getPageVisibility sets all five together from LastPage and
        /// the current button group.
        /// </summary>
        private Visibility _visi_PageBtn1;
        public Visibility VISI_PageBtn1
        {
            get { return _visi_PageBtn1; }
            set
            {
                _visi_PageBtn1 = value;
                OnPropertyChanged("VISI_PageBtn1");
            }
        }

        private Visibility _visi_PageBtn2;
        public Visibility VISI_PageBtn2
        {
            get { return _visi_PageBtn2; }
            set
            {
                _visi_PageBtn2 = value;
                OnPropertyChanged("VISI_PageBtn2");
            }
        }

        private Visibility _visi_PageBtn3;
        public Visibility VISI_PageBtn3
        {
            get { return _visi_PageBtn3; }
            set
            {
                _visi_PageBtn3 = value;
                OnPropertyChanged("VISI_PageBtn3");
            }
        }

        private Visibility _visi_PageBtn4;
        public Visibility VISI_PageBtn4
        {
            get { return _visi_PageBtn4; }
            set
            {
                _visi_PageBtn4 = value;
                OnPropertyChanged("VISI_PageBtn4");
            }
        }

        private Visibility _visi_PageBtn5;
        public Visibility VISI_PageBtn5
        {
            get { return _visi_PageBtn5; }
            set
            {
                _visi_PageBtn5 = value;
                OnPropertyChanged("VISI_PageBtn5");
            }
        }

        /// <summary>
        /// Whole list area, pager included; collapsed until a count returns at least one row.
        /// </summary>
        private Visibility _visi_ListUI = Visibility.Collapsed;
        public Visibility VISI_ListUI
        {
            get { return _visi_ListUI; }
            set
            {
                _visi_ListUI = value;
                OnPropertyChanged("VISI_ListUI");
            }
        }

        /// <summary>
        /// Checked state of the first page button, where the pager starts. PageMove_Click reads
        /// these flags in order 1 to 5 and acts on the first one found true to know which button
        /// holds CurrentPage.
        /// </summary>
        private bool _isCheckPageBtn1 = true;
        public bool IsCheckPageBtn1
        {
            get { return _isCheckPageBtn1; }
            set
            {
                _isCheckPageBtn1 = value;
                OnPropertyChanged("IsCheckPageBtn1");
            }
        }

        private bool _isCheckPageBtn2;
        public bool IsCheckPageBtn2
        {
            get { return _isCheckPageBtn2; }
            set
            {
                _isCheckPageBtn2 = value;
                OnPropertyChanged("IsCheckPageBtn2");
            }
        }

        private bool _isCheckPageBtn3;
        public bool IsCheckPageBtn3
        {
            get { return _isCheckPageBtn3; }
            set
            {
                _isCheckPageBtn3 = value;
                OnPropertyChanged("IsCheckPageBtn3");
            }
        }

        private bool _isCheckPageBtn4;
        public bool IsCheckPageBtn4
        {
            get { return _isCheckPageBtn4; }
            set
            {
                _isCheckPageBtn4 = value;
                OnPropertyChanged("IsCheckPageBtn4");
            }
        }

        private bool _isCheckPageBtn5;
        public bool IsCheckPageBtn5
        {
            get { return _isCheckPageBtn5; }
            set
            {
                _isCheckPageBtn5 = value;
                OnPropertyChanged("IsCheckPageBtn5");
            }
        }

        /// <summary>
        /// Page number shown on button 1. Buttons 1 to 5 start at pages 1 to 5 and are renumbered
        /// as the pager moves between groups of five.
        /// </summary>
        private int _numPageBtn1 = 1;
        public int NumPageBtn1
        {
            get { return _numPageBtn1; }
            set
            {
                _numPageBtn1 = value;
                OnPropertyChanged("NumPageBtn1");
            }
        }

        private int _numPageBtn2 = 2;
        public int NumPageBtn2
        {
            get { return _numPageBtn2; }
            set
            {
                _numPageBtn2 = value;
                OnPropertyChanged("NumPageBtn2");
            }
        }

        private int _numPageBtn3 = 3;
        public int NumPageBtn3
        {
            get { return _numPageBtn3; }
            set
            {
                _numPageBtn3 = value;
                OnPropertyChanged("NumPageBtn3");
            }
        }

        private int _numPageBtn4 = 4;
        public int NumPageBtn4
        {
            get { return _numPageBtn4; }
            set
            {
                _numPageBtn4 = value;
                OnPropertyChanged("NumPageBtn4");
            }
        }

        private int _numPageBtn5 = 5;
        public int NumPageBtn5
        {
            get { return _numPageBtn5; }
            set
            {
                _numPageBtn5 = value;
                OnPropertyChanged("NumPageBtn5");
            }
        }

        /// <summary>
        /// 1-based page being shown; sent with mListPageRow to the page query.
        /// </summary>
        private int _currentPage = 1;
        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;
                OnPropertyChanged("CurrentPage");
            }
        }

        /// <summary>
        /// Number of pages: Total divided by mListPageRow, rounded up; 0 when there are no rows.
        /// </summary>
        private int _lastPage;
        public int LastPage
        {
            get { return _lastPage; }
            set
            {
                _lastPage = value;
                OnPropertyChanged("LastPage");
            }
        }
        #endregion
        /// <summary>
        /// Also used to derive LastPage: with 15 rows per page, a Total of 31 gives 3 pages.
        /// </summary>
        private int mListPageRow = 15; //수신 페이지 라인 수
        /// <summary>
        /// Group g covers pages 5g-4 to 5g, so group 2 shows pages 6 to 10; getPageVisibility
        /// compares LastPage with g * 5 to see whether the group is full.
        /// </summary>
        public int mPageBtnGroupCount = 1; //페이지 버튼 그룹 개수

        public ICommand NavigationPageCommand { get; set; }

        public ICommand Save_Click_Command { get; set; }

        public ICommand Search_Click_Command { get; set; } //FromDate ToDate 검색
        public ICommand ColumnHeader_Click_Command { get; set; }
        public ICommand PageMove_Click_Command { get; set; } //Prev Next 버튼
        public ICommand ListPageChangeCommand { get; set; } //1 2 3 4 5 버튼

        /// <summary>
        /// When true, the next load recounts Total and rebuilds LastPage and button visibility. A
        /// new search sets it; page moves and page clicks clear it so only the page query runs.
        /// </summary>
        public bool mTotalRefresh = true;
        public ICommand SearchResetCommand { get; }
        public ICommand SafetyUserListCommand { get; }
        public ICommand NotSafetyUserListCommand { get; }
        public ICommand AllUserListCommand { get; }
        private MainWindowViewModel _mainWindowViewModel;
        private EvacuationTrainingLogPage _evacuationTrainingLogPage;
        /// <summary>
        /// Only one user-list window is kept. The safety, not-safety and all commands share it, and
        /// it is cleared when the window closes.
        /// </summary>
        private EvacuationTrainingUserListWindow _evacuationTrainingUserListWindow;
        private EvacuationTrainingUserListWindowViewModel _evacuationTrainingUserListWindowViewModel;
        /// <summary>
        /// Wires each command to its handler. The main view model supplies the current user for
        /// every query and the frame used for navigation. Nothing loads here; the first load comes
        /// from a search or reset.
        /// </summary>
        public EvacuationTrainingLogPageViewModel(MainWindowViewModel mainWindowViewModel, EvacuationTrainingLogPage evacuationTrainingLogPage)
        {
            _mainWindowViewModel = mainWindowViewModel;
            _evacuationTrainingLogPage = evacuationTrainingLogPage;
            
            NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);

            Save_Click_Command = new RelayCommand(new Action(Save_Click));
            // String parameters from the view are converted with Convert.ToInt32 in the handlers,
            // except Search_Click, which ignores its parameter.
            Search_Click_Command = new RelayCommand<string>((param) => { Search_Click(param); });
            ColumnHeader_Click_Command = new RelayCommand<string>((param) => { ColumnHeader_Click(param); });
            PageMove_Click_Command = new RelayCommand<string>((param) => { PageMove_Click(param); });
            ListPageChangeCommand = new RelayCommand<object>((param) => { ListPageChange(param); });

            SearchResetCommand = new RelayCommand(CmdSearchReset);
            SafetyUserListCommand = new RelayCommand<EvacuationTrainingDataObject>(CmdUserListWindow_Safety);
            NotSafetyUserListCommand = new RelayCommand<EvacuationTrainingDataObject>(CmdUserListWindow_NotSafety);
            AllUserListCommand = new RelayCommand<EvacuationTrainingDataObject>(CmdUserListWindow_All);

        }
        /// <summary>
        /// Held by LoadMessageLogDataAsync for a whole load, with an initial and maximum count of
        /// 1, so counts and pages from overlapping requests never interleave.
        /// </summary>
        private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Snapshot of the dates and text from the last search that passed validation. The export
        /// methods read these, not the bound fields, so edits made after searching do not change
        /// what is saved. They stay empty until the first such search.
        /// </summary>
        string recvStartTime = "";
        string recvEndTime = "";
        string recvSearchMsg = "";
        /// <summary>
        /// Set by each search: the current timestamp when the end date is today, otherwise empty.
        /// Every later page, sort and export query reuses this value until the next search.
        /// </summary>
        string dateNow = "";

        /// <summary>
        /// Replaced at the start of each load, after the previous source is cancelled.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        #region UI
        /// <summary>
        /// Parameter 0 switches the main frame back to the log history page; any other number does
        /// nothing, and a non-numeric parameter throws from Convert.ToInt32.
        /// </summary>
        private void CmdNavigateCommand(object para)
        {
            if (Convert.ToInt32(para) == 0)
            {
                _mainWindowViewModel.FramePage = _mainWindowViewModel.logHistoryPage;
            }
        }

        /// <summary>
        /// Validates both dates the same way a search does, then opens the save-progress window
        /// modally, so this method blocks until that window closes. The window's view model is
        /// given this instance, and the export methods below take that view model back.
        /// </summary>
        private void Save_Click()
        {
            // Writing back through the setters normalizes the text shown to yyyy-MM-dd, or empties
            // it when it does not parse, which the check below catches.
            searchStartTime = IsValidDateFormatRetStr(searchStartTime);
            searchEndTime = IsValidDateFormatRetStr(searchEndTime);

            if (string.IsNullOrWhiteSpace(searchStartTime) || string.IsNullOrWhiteSpace(searchEndTime))
            {
                var dialog = new MessageBoxWindow("에러", "올바르지 않은 형식의 날짜입니다.");
                dialog.ShowDialog();
                return;
            }

            LogSaveLoadingWindow logSaveLoadingWindow = new LogSaveLoadingWindow();
            LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel = new LogSaveLoadingWindowViewModel(this, logSaveLoadingWindow);
            logSaveLoadingWindow.DataContext = logSaveLoadingWindowViewModel;
            logSaveLoadingWindow.ShowDialog();
            return;
        }

        /// <summary>
        /// Runs a new search; the command parameter is not used.
        /// </summary>
        private void Search_Click(string param)
        {
            searchMessageLog();
        }

        /// <summary>
        /// Restores both dates to today and clears the text, then searches, so the list returns to
        /// today's drills from page 1 with no column sort.
        /// </summary>
        private void CmdSearchReset()
        {
            searchStartTime = DateTime.Now.ToString("yyyy-MM-dd");
            searchEndTime = DateTime.Now.ToString("yyyy-MM-dd");
            searchText = "";
            searchMessageLog();
        }

        /// <summary>
        /// async void, so its caller does not wait for the load. Validates, snapshots the criteria,
        /// resets paging and sorting, then loads with a total recount.
        /// </summary>
        private async void searchMessageLog()
        {
            searchStartTime = IsValidDateFormatRetStr(searchStartTime);
            searchEndTime = IsValidDateFormatRetStr(searchEndTime);

            if (string.IsNullOrWhiteSpace(searchStartTime) || string.IsNullOrWhiteSpace(searchEndTime))
            {
                var dialog = new MessageBoxWindow("에러", "시작날짜 또는 종료날짜를 확인해주세요.");
                dialog.ShowDialog();
                return;
            }

            // Convert.ToDateTime on a yyyy-MM-dd string gives midnight, so today's date passes and
            // any later date is refused.
            if (Convert.ToDateTime(searchEndTime) > DateTime.Now)
            {
                var dialog = new MessageBoxWindow("에러", "오늘날짜보다 이후의 로그는 검색 할 수 없습니다.");
                dialog.ShowDialog();
                return;
            }
            
            // The snapshot is taken only after validation, so export never sees rejected input.
            recvStartTime = searchStartTime;
            recvEndTime = searchEndTime;
            recvSearchMsg = searchText;

            // The string comparison works because the end date was just normalized to the same
            // yyyy-MM-dd format.
            if (searchEndTime == DateTime.Now.ToString("yyyy-MM-dd"))
            {
                dateNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                dateNow = "";
            }




            // Must run before the load: it sets CurrentPage to 1 and mTotalRefresh to true, which
            // LoadMessageLogDataAsync relies on to recount rows and number the buttons from 1.
            ListPaginationReset();
            await LoadMessageLogDataAsync();
        }

        //list 페이지 그룹 초기화
        private void ListPaginationReset()
        {
            // Returns the buttons to pages 1 to 5 in group 1 and checks button 1. It clears the
            // sort text and index, but leaves the per-column toggle flags as they were.
            NumPageBtn1 = 1;
            NumPageBtn2 = 2;
            NumPageBtn3 = 3;
            NumPageBtn4 = 4;
            NumPageBtn5 = 5;
            mPageBtnGroupCount = 1;
            CurrentPage = 1;
            OrderByflagIndex = 0;
            sortQuery = "";
            IsCheckPageBtn1 = true;
            mTotalRefresh = true;
        }

        #endregion
       
        #region Sorting

        /// <summary>
        /// Per-column toggle state: true means the column's last click sorted ascending, so its
        /// next click sorts descending. At most one is true, because each click clears all of them
        /// first.
        /// </summary>
        private bool TrainingNameOrderByflag = false;
        private bool TrainingDateOrderByflag = false;
        private bool StartTimeOrderByflag = false;
        private bool EndTimeOrderByflag = false;
        private bool DurationOrderByflag = false;
        private bool InsertUserOrderByflag = false;
        private bool SafetyOrderByflag = false;
        private bool NotSafetyOrderByflag = false;
        private bool SafetyPercentOrderByflag = false;

        /// <summary>
        /// Column index of the last header click, 0 to 9; reset to 0 by a new search.
        /// </summary>
        private int OrderByflagIndex = 0;
        /// <summary>
        /// Ordering fragment of column, direction and trailing comma, passed unchanged to every
        /// page and export query; empty means no column sort.
        /// </summary>
        private string sortQuery = ""; // Declare the field to hold the query.
        /// <summary>
        /// Checks only that both date texts parse, not the later-than-today rule. Toggles the
        /// clicked column's direction, then re-queries using the current bound text and dates
        /// rather than the search snapshot. Example: the first click on column 3 gives start_time
        /// asc, the second gives desc, the third gives asc again.
        /// </summary>
        private async void ColumnHeader_Click(string param)
        {
            if (!DateTime.TryParse(searchStartTime, out _) || !DateTime.TryParse(searchEndTime, out _))
            {
                var dialog = new MessageBoxWindow("에러", "시작날짜 또는 종료날짜를 확인해주세요.");
                dialog.ShowDialog();
                return;
            }
            // The column number from the view: 1 to 9 map to the cases below, and anything else
            // keeps the current sort.
            int orderIndex = Convert.ToInt32(param);
            OrderByflagIndex = orderIndex;
            switch (orderIndex)
            {
                case 1: // Name
                {
                    // Clearing every flag first restarts any other column's toggle at ascending.
                    if (!TrainingNameOrderByflag) // desc click Change asc
                    {
                        initSortingFlag();
                        TrainingNameOrderByflag = true;
                        sortQuery = " training_name asc, ";
                    }
                    else // asc click Change desc
                    {
                        // Clearing without setting this column's flag means its next click goes
                        // back to ascending.
                        initSortingFlag();
                        sortQuery = "training_name desc, ";
                    }

                    break;
                }
                case 2: // Date
                {
                    if (!TrainingDateOrderByflag) // desc click Change asc
                    {
                        initSortingFlag();
                        TrainingDateOrderByflag = true;
                        sortQuery = " insert_date asc, ";
                    }
                    else // asc click Change desc
                    {
                        initSortingFlag();
                        sortQuery = " insert_date desc, ";
                    }

                    break;
                }
                case 3: // START TIME
                {
                    if (!StartTimeOrderByflag) // desc click Change asc
                    {
                        initSortingFlag();
                        StartTimeOrderByflag = true;
                        sortQuery = " start_time asc, ";
                    }
                    else // asc click Change desc
                    {
                        initSortingFlag();
                        sortQuery = " start_time desc, ";
                    }

                    break;
                }
                case 4: // END TIME
                {
                    if (!EndTimeOrderByflag) // desc click Change asc
                    {
                        initSortingFlag();
                        EndTimeOrderByflag = true;
                        sortQuery = " end_time asc, ";
                    }
                    else // asc click Change desc
                    {
                        initSortingFlag();
                        sortQuery = " end_time desc, ";
                    }

                    break;
                }
                case 5: // DURATION
                {
                    if (!DurationOrderByflag) // desc click Change asc
                    {
                        initSortingFlag();
                        DurationOrderByflag = true;
                        // Duration is ordered by the difference of the two time columns rather
                        // than by a stored value.
                        sortQuery = " (end_time - start_time) asc, ";
                    }
                    else // asc click Change desc
                    {
                        initSortingFlag();
                        sortQuery = " (end_time - start_time) desc, ";
                    }

                    break;
                }
                case 6: // INSERT USER
                {
                    if (!InsertUserOrderByflag) // desc click Change asc
                    {
                        initSortingFlag();
                        InsertUserOrderByflag = true;
                        sortQuery = " insert_user asc, ";
                    }
                    else // asc click Change desc
                    {
                        initSortingFlag();
                        sortQuery = " insert_user desc, ";
                    }

                    break;
                }
                case 7: // SAFETY
                {
                    if (!SafetyOrderByflag) // desc click Change asc
                    {
                        initSortingFlag();
                        SafetyOrderByflag = true;
                        sortQuery = " safety_cnt asc, ";
                    }
                    else // asc click Change desc
                    {
                        initSortingFlag();
                        sortQuery = " safety_cnt desc, ";
                    }

                    break;
                }
                case 8: // NOT SAFETY
                {
                    if (!NotSafetyOrderByflag) // desc click Change asc
                    {
                        initSortingFlag();
                        NotSafetyOrderByflag = true;
                        sortQuery = " not_safety_cnt asc, ";
                    }
                    else // asc click Change desc
                    {
                        initSortingFlag();
                        sortQuery = " not_safety_cnt desc, ";
                    }

                    break;
                }
                case 9: // PERCENT
                {
                    if (!SafetyPercentOrderByflag) // desc click Change asc
                    {
                        initSortingFlag();
                        SafetyPercentOrderByflag = true;
                        sortQuery = " safety_percent asc, ";
                    }
                    else // asc click Change desc
                    {
                        initSortingFlag();
                        sortQuery = " safety_percent desc, ";
                    }

                    break;
                }
                // 0 keeps the previous sortQuery, but the grid is still re-queried below.
                case 0:
                {
                    break;
                }
                default:
                    break;
            }

            // No query runs while the grid is empty. CurrentPage is kept, so the new order applies
            // to the page already shown; Total and LastPage are not recounted.
            if (Trainings.Count > 0)
                Trainings = await selectQuery_Postgre.GetEvacuationTrainingLogDataListAsync(CurrentPage, mListPageRow, searchText, searchStartTime, searchEndTime,dateNow,1,sortQuery,_mainWindowViewModel.user);
        }

        #endregion

        #region Pagination

        
        /// <summary>
        /// param 1 is first, 2 previous, 3 next and 4 last; other values return. Each branch
        /// updates CurrentPage and the checked button and, when the move crosses a group edge, the
        /// group number, button numbers and visibility. One load without a recount then follows.
        /// </summary>
        private async void PageMove_Click(string param)
        {
            int pageMoveType = Convert.ToInt32(param);
            if (pageMoveType == 1) //first
            {
                // Already on page 1, so there is no reload.
                if (CurrentPage == 1)
                {
                    return;
                }

                // getPageVisibility numbers the buttons from CurrentPage, so CurrentPage must be 1
                // before it runs.
                CurrentPage = 1;
                mPageBtnGroupCount = 1;
                getPageVisibility();

                NumPageBtn1 = CurrentPage;
                NumPageBtn2 = CurrentPage + 1;
                NumPageBtn3 = CurrentPage + 2;
                NumPageBtn4 = CurrentPage + 3;
                NumPageBtn5 = CurrentPage + 4;
                IsCheckPageBtn1 = true;
            }
            else if (pageMoveType == 2) //prev
            {
                if (CurrentPage == 1)
                {
                    return;
                }

                // Button 1 holds the first page of its group, so moving back enters the previous
                // group with its last button checked. Example: from page 6 in group 2, CurrentPage
                // becomes 5, the group becomes 1, and the buttons read 1 to 5 with button 5
                // checked.
                if (IsCheckPageBtn1)
                {
                    IsCheckPageBtn5 = true;
                    CurrentPage = CurrentPage - 1;

                    mPageBtnGroupCount--;
                    // The previous group always holds five pages, so this shows all buttons; the
                    // numbers are set right after.
                    getPageVisibility();
                    NumPageBtn5 = CurrentPage;
                    NumPageBtn4 = CurrentPage - 1;
                    NumPageBtn3 = CurrentPage - 2;
                    NumPageBtn2 = CurrentPage - 3;
                    NumPageBtn1 = CurrentPage - 4;
                }
                else if (IsCheckPageBtn2)
                {
                    IsCheckPageBtn1 = true;
                    CurrentPage = CurrentPage - 1;
                }
                else if (IsCheckPageBtn3)
                {
                    IsCheckPageBtn2 = true;
                    CurrentPage = CurrentPage - 1;
                }
                else if (IsCheckPageBtn4)
                {
                    IsCheckPageBtn3 = true;
                    CurrentPage = CurrentPage - 1;
                }
                else if (IsCheckPageBtn5)
                {
                    IsCheckPageBtn4 = true;
                    CurrentPage = CurrentPage - 1;
                }
            }
            else if (pageMoveType == 3) //next
            {
                if (CurrentPage == LastPage)
                {
                    return;
                }

                // Within a group, next only moves the check one button to the right.
                if (IsCheckPageBtn1)
                {
                    IsCheckPageBtn2 = true;
                    CurrentPage = CurrentPage + 1;
                }
                else if (IsCheckPageBtn2)
                {
                    IsCheckPageBtn3 = true;
                    CurrentPage = CurrentPage + 1;
                }
                else if (IsCheckPageBtn3)
                {
                    IsCheckPageBtn4 = true;
                    CurrentPage = CurrentPage + 1;
                }
                else if (IsCheckPageBtn4)
                {
                    IsCheckPageBtn5 = true;
                    CurrentPage = CurrentPage + 1;
                }
                else if (IsCheckPageBtn5)
                {
                    // Past button 5 the next group starts: CurrentPage becomes its first page, and
                    // getPageVisibility, run with the larger group, shows only as many buttons as
                    // pages remain. Example: LastPage 7 on page 5 moves to page 6 in group 2; 7 <
                    // 10 and 7 % 5 = 2, so buttons for 6 and 7 show.
                    IsCheckPageBtn1 = true;
                    CurrentPage = CurrentPage + 1;
                    mPageBtnGroupCount++;
                    getPageVisibility();
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    NumPageBtn4 = CurrentPage + 3;
                    NumPageBtn5 = CurrentPage + 4;
                }
            }
            else if (pageMoveType == 4) //last
            {
                if (CurrentPage == LastPage)
                {
                    return;
                }

                // The last page's group is LastPage / 5 + 1; LastPage 12 gives group 3, which
                // covers pages 11 to 15.
                CurrentPage = LastPage;
                mPageBtnGroupCount = (LastPage / 5) + 1;
                // With five pages or fewer, the visibility set by the last recount already fits.
                if (LastPage > 5)
                {
                    getPageVisibility();
                }

                // The rightmost visible button takes the last page and the others count down from
                // it. Example: LastPage 12 leaves buttons 1 and 2 visible, so button 2 shows 12,
                // button 1 shows 11, and button 2 is checked. LastPage 10 gives group 3 and, with
                // 10 % 5 = 0, all five buttons, numbered 6 to 10.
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

            // Page moves never recount; Total and LastPage stay from the last search.
            mTotalRefresh = false;
           await LoadMessageLogDataAsync();
        }

        /// <summary>
        /// param is the clicked button's page number, and negative values are ignored. CurrentPage
        /// changes here, but the IsCheckPageBtn flags are not touched.
        /// </summary>
        private async void ListPageChange(object param)
        {
            int pageNumber = Convert.ToInt32(param);
            if (pageNumber > -1)
            {
                CurrentPage = pageNumber;
                mTotalRefresh = false;
                await LoadMessageLogDataAsync();
            }
        }

        #endregion
        /// <summary>
        /// Loads one page of drill records and, when mTotalRefresh is set, recounts the total first
        /// and rebuilds the page count and button visibility. A call made while another load is
        /// still running waits for it and then runs, so the list ends on the last request.
        /// </summary>
        private async Task LoadMessageLogDataAsync()
        {
            // The semaphore is static, so it is shared by every instance of this view model.
            await _semaphore.WaitAsync();

            try
            {

                _cancellationTokenSource.Cancel(); // 이전 작업 취소
                _cancellationTokenSource = new CancellationTokenSource();
                var token = _cancellationTokenSource.Token;

                // The recount and pager rebuild happen only after a search; page moves and page
                // clicks skip them.
                if (mTotalRefresh)
                {

                    // The count query gets the same filters as the page query, dateNow included,
                    // so Total matches the rows being paged.
                    Total = await selectQuery_Postgre.GetEvacuationTrainingLogCountDataListAsync(CurrentPage, mListPageRow, searchText, searchStartTime, searchEndTime, dateNow, _mainWindowViewModel.user);
                    if (Total < 1)
                    {
                        VISI_ListUI = Visibility.Collapsed;
                    }
                    else
                    {
                        VISI_ListUI = Visibility.Visible;
                    }


                    // Rounds up: 31 rows give 31 % 15 = 1, so 31 / 15 + 1 = 3 pages; 30 rows give
                    // 2 pages; 0 rows give 0.
                    if (Total % mListPageRow > 0)
                    {
                        LastPage = (Total / mListPageRow) + 1;
                    }
                    else
                    {
                        LastPage = Total / mListPageRow;
                    }

                    // Runs with the group and CurrentPage set by ListPaginationReset, so the
                    // visible buttons are numbered from 1.
                    getPageVisibility();
                }

                // Runs on every load, after any recount, with the current sortQuery; it passes 1
                // where the export calls pass 0.
                Trainings = await selectQuery_Postgre.GetEvacuationTrainingLogDataListAsync(CurrentPage, mListPageRow, searchText, searchStartTime, searchEndTime, dateNow,1,sortQuery,_mainWindowViewModel.user);

                if (token.IsCancellationRequested)
                    return;
            }
            catch (TaskCanceledException)
            {
                // A cancelled query ends the load quietly, and the finally block still releases
                // the semaphore.
                return;
            }
            catch (Exception ex)
            {
                // Any other failure is written to the console and swallowed, so Trainings keeps
                // its previous rows.
                Console.WriteLine($"Error: {ex.Message}");
            }
            finally
            {
                // Released on every path, including early returns and errors, so the next load can
                // start.
                _semaphore.Release();
            }

        }

        #region 수신 UI 관련

        /// <summary>
        /// Parses with the current culture and returns the date as yyyy-MM-dd, or an empty string
        /// when the input (null included) does not parse; callers treat empty as invalid.
        /// </summary>
        string IsValidDateFormatRetStr(string input)
        {
            if (DateTime.TryParse(input, out DateTime date))
            {
                return date.ToString("yyyy-MM-dd");
            }

            return "";
        }
        /// <summary>
        /// Shows as many page buttons as the current group holds. When LastPage is below group * 5
        /// the group is partial: LastPage % 5 buttons show, numbered upward from CurrentPage, and a
        /// remainder of 0 falls to the five-button branch. Otherwise the group is full, all five
        /// show, and the numbers are left alone. Example: LastPage 3 in group 1 gives 3 &lt; 5 and
        /// remainder 3, so buttons 1 to 3 show.
        /// </summary>
        public void getPageVisibility()
        {
            if (LastPage < (mPageBtnGroupCount * 5)) //1그룹 1, 2, 3, 4, 5
            {
                if (LastPage % 5 == 1)
                {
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
                    // Reached with a remainder of 0, as with LastPage 0, or LastPage 10 after
                    // PageMove_Click has set group 3.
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
                // Full group: every button shows, and callers set the numbers themselves.
                VISI_PageBtn1 = Visibility.Visible;
                VISI_PageBtn2 = Visibility.Visible;
                VISI_PageBtn3 = Visibility.Visible;
                VISI_PageBtn4 = Visibility.Visible;
                VISI_PageBtn5 = Visibility.Visible;
            }
        }

        #endregion

        #region Sorting
        /// <summary>
        /// Clears every column toggle so that only the column being clicked can end up flagged
        /// ascending.
        /// </summary>
        void initSortingFlag()
        {
            TrainingNameOrderByflag = false;
            TrainingDateOrderByflag = false;
            StartTimeOrderByflag = false;
            EndTimeOrderByflag = false;
            DurationOrderByflag = false;
            InsertUserOrderByflag = false;
            SafetyOrderByflag = false;
            NotSafetyOrderByflag = false;
            SafetyPercentOrderByflag = false;
        }

        #endregion

        #region LogSave
        /// <summary>
        /// Export to .xlsx. Refuses a Total of one million or more. After the file dialog it
        /// re-queries with the search snapshot and the current sort, writes the workbook off the UI
        /// thread, and reports success, cancellation or failure. The loading window is closed on
        /// each of those paths and when the dialog is dismissed.
        /// </summary>
        internal async Task ShowSaveFileDialog_Excel(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // Total comes from the last recount, not from the rows about to be fetched.
            if (Convert.ToInt64(Total) >= 1000000)
            {
                var dialog = new MessageBoxWindow("에러", "Excel은 백만 개 이상의 로그를 저장할 수 없습니다.");
                dialog.ShowDialog();
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                return;
            }

            // Both snapshots stay empty until a search passes validation, so nothing happens
            // before the first search.
            if (recvStartTime != "" && recvEndTime != "")
            {
                // The invariant culture keeps the timestamp in the suggested file name in plain
                // digits.
                string currentTimeString = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "Excel 파일 (*.xlsx)|*.xlsx",
                    Title = "엑셀 파일 저장",
                    FileName = "일반로그_비상대피훈련 로그_" + currentTimeString + ".xlsx"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    // The close button is hidden while the query runs, shown again while rows are
                    // written, and hidden once more by the save task before the file is written.
                    logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;

                    // Uses recvSearchMsg, recvStartTime and recvEndTime rather than the bound
                    // fields, and passes 0 where the grid queries pass 1.
                    var data = await selectQuery_Postgre.GetEvacuationTrainingLogDataListAsync(CurrentPage, mListPageRow, recvSearchMsg, recvStartTime, recvEndTime, dateNow,0,sortQuery,_mainWindowViewModel.user);

                    // A null or empty result shows an error and closes the loading window before
                    // any file is created.
                    if (data == null || data.Count == 0)
                    {
                        var dialog = new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.");
                        dialog.ShowDialog();
                        logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                        return;
                    }

                    logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;

                    string filePath = saveFileDialog.FileName;

                    try
                    {
                        // true means every row was written and the file saved; false means
                        // isCancel was seen and no file was written. Exceptions thrown inside the
                        // background task surface here and show the failure message.
                        if (await SaveToExcelAsync(data, filePath, logSaveLoadingWindowViewModel))
                        {
                            var dialog = new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.");
                            dialog.ShowDialog();
                        }
                        else
                        {
                            var dialog = new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.");
                            dialog.ShowDialog();
                        }
                    }
                    catch
                    {
                        var dialog = new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.");
                        dialog.ShowDialog();
                    }

                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                }
                else
                {
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                }
            }
        }

        

        /// <summary>
        /// Builds the workbook on a thread-pool thread: a header row, then one row per record with
        /// No counting from 1 and the percent stored as text with a % sign. Progress and status
        /// updates go to the UI thread through Dispatcher.Invoke.
        /// </summary>
        private async Task<bool> SaveToExcelAsync(ObservableCollection<EvacuationTrainingDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            return await Task.Run(() =>
            {
                IWorkbook workbook = new XSSFWorkbook();
                ISheet sheet = workbook.CreateSheet("LogData");

                // Add header row
                IRow headerRow = sheet.CreateRow(0);
                string[] headers = { "No", "훈련이름", "훈련일자", "시작시간", "종료시간", "경과시간", "등록자", "대피자수", "미대피자수", "대피 진도율(%)", "메모" };
                for (int i = 0; i < headers.Length; i++)
                {
                    headerRow.CreateCell(i).SetCellValue(headers[i]);
                }

                // Add data rows
                for (int i = 0; i < logData.Count; i++)
                {
                    // Checked before each row; a cancel returns false before any file is written.
                    if (logSaveLoadingWindowViewModel.isCancel)
                        return false;

                    var row = sheet.CreateRow(i + 1);
                    var log = logData[i];

                    // Data rows start at sheet row 1 because row 0 holds the headers.
                    row.CreateCell(0).SetCellValue(i + 1);
                    row.CreateCell(1).SetCellValue(log.TrainingName);
                    row.CreateCell(2).SetCellValue(log.StartDate);
                    row.CreateCell(3).SetCellValue(log.StartTime);
                    row.CreateCell(4).SetCellValue(log.EndTime);
                    row.CreateCell(5).SetCellValue(log.Duration);
                    row.CreateCell(6).SetCellValue(log.InsertUser);
                    row.CreateCell(7).SetCellValue(log.Safety);
                    row.CreateCell(8).SetCellValue(log.NotSafety);
                    row.CreateCell(9).SetCellValue(log.SafetyPercent.ToString() + "%");
                    row.CreateCell(10).SetCellValue(log.Note);

                    // Update progress
                    int percent = (int)((i + 1) * 100.0 / logData.Count);
                    // Percent of rows done, truncated: with 3 rows the bar gets 33, 66 and 100.
                    // Invoke waits for the UI thread to apply each value.
                    Application.Current.Dispatcher.Invoke(() => logSaveLoadingWindowViewModel.ProgressValue = percent);
                }

                // Widths are in 1/256ths of a character: 2000 is about 7.8 characters for No and
                // 6000 about 23 for the others. Widths are set for columns 0 to 14 while data fill
                // 0 to 10.
                sheet.SetColumnWidth(0, 2000);
                sheet.SetColumnWidth(1, 6000);
                sheet.SetColumnWidth(2, 6000);
                sheet.SetColumnWidth(3, 6000);
                sheet.SetColumnWidth(4, 6000);
                sheet.SetColumnWidth(5, 6000);
                sheet.SetColumnWidth(6, 6000);
                sheet.SetColumnWidth(7, 6000);
                sheet.SetColumnWidth(8, 6000);
                sheet.SetColumnWidth(9, 6000);
                sheet.SetColumnWidth(10, 6000);
                sheet.SetColumnWidth(11, 6000);
                sheet.SetColumnWidth(12, 6000);
                sheet.SetColumnWidth(13, 6000);
                sheet.SetColumnWidth(14, 6000);

                // The last cancel check has passed, so the close button is hidden before the file
                // write.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                // FileMode.Create replaces any existing file at the chosen path.
                using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(fs);
                }
                workbook.Close();

                return true;
            });
        }

        /// <summary>
        /// CSV counterpart of ShowSaveFileDialog_Excel, with the same flow and messages but no row
        /// limit.
        /// </summary>
        internal async Task ShowSaveFileDialog_CSV(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            if (recvStartTime != "" && recvEndTime != "")
            {
                string currentTimeString = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "CSV 파일 (*.csv)|*.csv",
                    Title = "CSV 파일 저장",
                    FileName = "일반로그_비상대피훈련 로그_" + currentTimeString + ".csv"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;

                    // Same snapshot, sort and 0 argument as the Excel export, so both formats hold
                    // the same rows.
                    var data = await selectQuery_Postgre.GetEvacuationTrainingLogDataListAsync(CurrentPage, mListPageRow, recvSearchMsg, recvStartTime, recvEndTime, dateNow, 0, sortQuery, _mainWindowViewModel.user);

                    if (data == null || data.Count == 0)
                    {
                        var dialog = new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.");
                        dialog.ShowDialog();
                        logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                        return;
                    }

                    logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;

                    string filePath = saveFileDialog.FileName;

                    try
                    {
                        if (await SaveToCsvAsync(data, filePath, logSaveLoadingWindowViewModel))
                        {
                            var dialog = new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.");
                            dialog.ShowDialog();
                        }
                        else
                        {
                            var dialog = new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.");
                            dialog.ShowDialog();
                        }
                    }
                    catch
                    {
                        var dialog = new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.");
                        dialog.ShowDialog();
                    }

                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                }
                else
                {
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                }
            }
        }

        /// <summary>
        /// Builds the whole CSV in a StringBuilder on a thread-pool thread and writes it in one
        /// call, so a cancel before the end leaves no file.
        /// </summary>
        private async Task<bool> SaveToCsvAsync(ObservableCollection<EvacuationTrainingDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            return await Task.Run(() =>
            {
                StringBuilder csvContent = new StringBuilder();

                // Add header row
                csvContent.AppendLine("No,훈련이름,훈련일자,시작시간,종료시간,경과시간,등록자,대피자수,미대피자수,대피 진도율(%),메모");

                // Add data rows
                for (int i = 0; i < logData.Count; i++)
                {
                    // A cancel returns false; the caller then shows the cancellation notice.
                    if (logSaveLoadingWindowViewModel.isCancel)
                        return false;

                    var log = logData[i];
                    // Values containing a comma, quote or line break are quoted, in the same
                    // column order as the header line.
                    csvContent.AppendLine($"{i + 1},{CsvText.Field(log.TrainingName)},{CsvText.Field(log.StartDate)},{CsvText.Field(log.StartTime)},{CsvText.Field(log.EndTime)},{CsvText.Field(log.Duration)},{CsvText.Field(log.InsertUser)},{log.Safety},{log.NotSafety},{log.SafetyPercent.ToString() + "%"},{CsvText.Field(log.Note)}");

                    // Update progress
                    int percent = (int)((i + 1) * 100.0 / logData.Count);
                    // Same truncated percent as the Excel export, applied through a blocking
                    // Invoke on the UI thread.
                    Application.Current.Dispatcher.Invoke(() => logSaveLoadingWindowViewModel.ProgressValue = percent);
                }

                // Update to say it's almost done
                Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                // File.WriteAllText replaces any existing file, and Encoding.UTF8 writes a
                // byte-order mark before the text.
                File.WriteAllText(filePath, csvContent.ToString(), Encoding.UTF8);
                return true;
            });
        }

        #endregion

        /// <summary>
        /// Opens the user list for one drill in Safety mode, keyed by its Log_id. While the shared
        /// window is open, any of the three commands shows an error dialog instead.
        /// </summary>
        private void CmdUserListWindow_Safety(EvacuationTrainingDataObject evacuationTrainingDataObject)
        {
            if (_evacuationTrainingUserListWindow == null || !_evacuationTrainingUserListWindow.IsLoaded)
            {
                _evacuationTrainingUserListWindow = new EvacuationTrainingUserListWindow();

                // The window gets its own view model, built from the row's Log_id and a mode
                // string, which is the only difference between the three commands.
                _evacuationTrainingUserListWindowViewModel = new EvacuationTrainingUserListWindowViewModel(_evacuationTrainingUserListWindow, evacuationTrainingDataObject.Log_id,"Safety");

                _evacuationTrainingUserListWindow.DataContext = _evacuationTrainingUserListWindowViewModel;
                // Topmost keeps the list above the other windows while it is open.
                _evacuationTrainingUserListWindow.Topmost = true;

                // Clearing the field on close lets any of the three commands open a new window
                // next time.
                _evacuationTrainingUserListWindow.Closed += (s, e) => _evacuationTrainingUserListWindow = null;
                _evacuationTrainingUserListWindow.Show();
            }
            else
            {
                var dialog = new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.");
                dialog.ShowDialog();
            }
        }
        /// <summary>
        /// Same flow as the safety command, but passes the NotSafety mode.
        /// </summary>
        private void CmdUserListWindow_NotSafety(EvacuationTrainingDataObject evacuationTrainingDataObject)
        {
            if (_evacuationTrainingUserListWindow == null || !_evacuationTrainingUserListWindow.IsLoaded)
            {
                _evacuationTrainingUserListWindow = new EvacuationTrainingUserListWindow();
                _evacuationTrainingUserListWindowViewModel = new EvacuationTrainingUserListWindowViewModel(_evacuationTrainingUserListWindow, evacuationTrainingDataObject.Log_id,"NotSafety");

                _evacuationTrainingUserListWindow.DataContext = _evacuationTrainingUserListWindowViewModel;
                _evacuationTrainingUserListWindow.Topmost = true;

                _evacuationTrainingUserListWindow.Closed += (s, e) => _evacuationTrainingUserListWindow = null;
                _evacuationTrainingUserListWindow.Show();
            }
            else
            {
                var dialog = new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.");
                dialog.ShowDialog();
            }
        }
        /// <summary>
        /// Same flow again with the All mode.
        /// </summary>
        private void CmdUserListWindow_All(EvacuationTrainingDataObject evacuationTrainingDataObject)
        {
            if (_evacuationTrainingUserListWindow == null || !_evacuationTrainingUserListWindow.IsLoaded)
            {
                _evacuationTrainingUserListWindow = new EvacuationTrainingUserListWindow();
                _evacuationTrainingUserListWindowViewModel = new EvacuationTrainingUserListWindowViewModel(_evacuationTrainingUserListWindow, evacuationTrainingDataObject.Log_id,"All");

                _evacuationTrainingUserListWindow.DataContext = _evacuationTrainingUserListWindowViewModel;
                _evacuationTrainingUserListWindow.Topmost = true;

                _evacuationTrainingUserListWindow.Closed += (s, e) => _evacuationTrainingUserListWindow = null;
                _evacuationTrainingUserListWindow.Show();
            }
            else
            {
                var dialog = new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.");
                dialog.ShowDialog();
            }
        }
    }
}
