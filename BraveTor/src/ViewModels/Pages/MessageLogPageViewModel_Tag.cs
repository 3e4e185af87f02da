/*
 * Backs a WPF page that lists tag message log rows from a database ten at a time, with date-range
 * and text filters, column sorting, a five-button pager and export of the whole result to Excel or
 * CSV. A search checks the dates, copies the filters into the private recv fields and resets the
 * pager. Every later page move, sort or export reads those copied fields rather than the bound
 * properties, so edits in the input boxes only take effect on the next search.
 * LoadMessageLogDataAsync is the shared fetch path: behind a static semaphore it may recount the
 * total to rebuild LastPage and button visibility, then loads the current page into Messages. The
 * pager state lives in CurrentPage, LastPage, mPageBtnGroupCount and five sets of number,
 * selection and visibility properties, which the move handlers keep in step by hand. Save_Click
 * opens a loading window whose view model is given this instance; the internal export methods take
 * that view model to report progress and close the window.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages;
using BraveTor.Views.Windows;
using BraveTor.Views;
using Microsoft.Extensions.Configuration;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using Microsoft.Win32;
using System.Text;


namespace BraveTor.ViewModels.Pages
{
    /// <summary>
    /// Every setter below raises OnPropertyChanged with the property name as a string literal, so
    /// renaming a property also means changing its literal, or bindings stop updating.
    /// </summary>
    public class MessageLogPageViewModel_Tag : NotifyPropertyChanged
    {

        //-----------------------< command >-----------------------
        public ICommand NavigationPageCommand { get; set; }
        public ICommand Save_Click_Command { get; set; }
        public ICommand Search_Click_Command { get; set; }  // 검색 command
        public ICommand ColumnHeader_Click_Command { get; set; }  // 컬럼명 Click command
        public ICommand PageMove_Click_Command { get; set; }  // 페이지 이동 Click command
        public ICommand ListPageChangeCommand { get; set; }  // 테이블 하단페이지 버튼 command
        /// <summary>
        /// Get-only, unlike the other commands, so it can only be assigned in the constructor.
        /// </summary>
        public ICommand SearchResetCommand { get; }

        //-----------------------< 사용되고 있는 프로퍼티 >-----------------------
        private ObservableCollection<TagMessageLogDataObject> _Messages = new ObservableCollection<TagMessageLogDataObject>();
        /// <summary>
        /// The setter raises the change even when given the same reference. Each load replaces the
        /// whole collection instead of editing it, and this is how the grid is refreshed.
        /// </summary>
        public ObservableCollection<TagMessageLogDataObject> Messages
        {
            get => _Messages;
            set
            {
                _Messages = value;
                OnPropertyChanged("Messages");
            }
        }

        // 로그 검색 시작
        private string _StartDate = DateTime.Now.ToString("yyyy-MM-dd");
        /// <summary>
        /// Bound as text and starts as today in yyyy-MM-dd form. A search or save rewrites it
        /// through IsValidDateFormatRetStr, which turns unparsable text into an empty string.
        /// </summary>
        public string StartDate
        {
            get { return _StartDate; }
            set
            {
                if (_StartDate != value)
                {
                    _StartDate = value;
                    OnPropertyChanged("StartDate");
                }
            }
        }

        // 로그 검색 종료
        private string _EndDate = DateTime.Now.ToString("yyyy-MM-dd");
        public string EndDate
        {
            get { return _EndDate; }
            set
            {
                if (_EndDate != value)
                {
                    _EndDate = value;
                    OnPropertyChanged("EndDate");
                }
            }
        }

        /// <summary>
        /// Free-text filter; it reaches the query only after a search copies it into recvSearchMsg.
        /// </summary>
        private string _MessageSearch = "";
        public string MessageSearch
        {
            get { return _MessageSearch; }
            set
            {
                if (_MessageSearch != value)
                {
                    _MessageSearch = value;
                    OnPropertyChanged("MessageSearch");
                }
            }
        }

        private int _Total;
        /// <summary>
        /// Row count from the count query. It is refreshed only when mTotalRefresh is set. The
        /// Excel export also reads it for its one-million-row limit.
        /// </summary>
        public int Total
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

        // 목록 하단 페이징 버튼
        private Visibility _visi_PageBtn1;
        /// <summary>
        /// Visibility of the five pager slots, set together by getPageVisibility from LastPage and
        /// the current button group.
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
        private Visibility _visi_PageBtn2;
        public Visibility VISI_PageBtn2
        {
            get => _visi_PageBtn2;
            set
            {
                _visi_PageBtn2 = value;
                OnPropertyChanged("VISI_PageBtn2");
            }
        }
        private Visibility _visi_PageBtn3;
        public Visibility VISI_PageBtn3
        {
            get => _visi_PageBtn3;
            set
            {
                _visi_PageBtn3 = value;
                OnPropertyChanged("VISI_PageBtn3");
            }
        }
        private Visibility _visi_PageBtn4;
        public Visibility VISI_PageBtn4
        {
            get => _visi_PageBtn4;
            set
            {
                _visi_PageBtn4 = value;
                OnPropertyChanged("VISI_PageBtn4");
            }
        }
        private Visibility _visi_PageBtn5;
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
        /// Starts collapsed, so the table stays hidden until a load counts at least one row.
        /// </summary>
        private Visibility _visi_ListUI = Visibility.Collapsed;
        public Visibility VISI_ListUI
        {
            get => _visi_ListUI;
            set
            {
                _visi_ListUI = value;
                OnPropertyChanged("VISI_ListUI");
            }
        }

        // 페이지 이동 버튼 VISI_
        private Visibility _visi_PageMove = Visibility.Collapsed;
        /// <summary>
        /// Controls the first/previous/next/last arrows. getPageVisibility shows them only when
        /// LastPage is above 1.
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

        private bool _isCheckPageBtn1 = true;
        /// <summary>
        /// Selection state of the five pager slots. The handlers only ever assign true to one slot
        /// and never assign false. PageMove_Click checks these flags in order 1 to 5, and the first
        /// true one decides which slot it treats as selected.
        /// </summary>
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
        private int _numPageBtn1 = 1;
        /// <summary>
        /// Page number shown on slot 1. The slots start at 1 to 5 and are renumbered whenever the
        /// pager moves to another group of five.
        /// </summary>
        public int NumPageBtn1
        {
            get
            {
                return _numPageBtn1;
            }
            set
            {
                _numPageBtn1 = value;
                OnPropertyChanged("NumPageBtn1");
            }
        }
        private int _numPageBtn2 = 2;
        public int NumPageBtn2
        {
            get
            {
                return _numPageBtn2;
            }
            set
            {
                _numPageBtn2 = value;
                OnPropertyChanged("NumPageBtn2");
            }
        }
        private int _numPageBtn3 = 3;
        public int NumPageBtn3
        {
            get
            {
                return _numPageBtn3;
            }
            set
            {
                _numPageBtn3 = value;
                OnPropertyChanged("NumPageBtn3");
            }
        }
        private int _numPageBtn4 = 4;
        public int NumPageBtn4
        {
            get
            {
                return _numPageBtn4;
            }
            set
            {
                _numPageBtn4 = value;
                OnPropertyChanged("NumPageBtn4");
            }
        }
        private int _numPageBtn5 = 5;
        public int NumPageBtn5
        {
            get
            {
                return _numPageBtn5;
            }
            set
            {
                _numPageBtn5 = value;
                OnPropertyChanged("NumPageBtn5");
            }
        }
        private int _currentPage = 1;
        /// <summary>
        /// One-based page number sent to the page query; the Search_Click page-jump path clamps it
        /// to the range 1 to LastPage.
        /// </summary>
        public int CurrentPage
        {
            get
            {
                return _currentPage;
            }
            set
            {
                _currentPage = value;
                OnPropertyChanged("CurrentPage");
            }
        }

        private int _lastPage;
        /// <summary>
        /// Ceiling of Total divided by the page size, as computed in LoadMessageLogDataAsync; it is
        /// 0 when Total is 0.
        /// </summary>
        public int LastPage
        {
            get
            {
                return _lastPage;
            }
            set
            {
                _lastPage = value;
                OnPropertyChanged("LastPage");
            }
        }

        //-----------------------< instance >-----------------------
        private SelectLogQuery_Postgre selectLogQuery_Postgre = new SelectLogQuery_Postgre();
        /// <summary>
        /// Static, so all instances of this view model share it and only one
        /// LoadMessageLogDataAsync body runs at a time across them.
        /// </summary>
        private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        private MainWindowViewModel _mainWindowViewModel;
        private MessageLogPage_Tag _messageLogPageTag;
        //-----------------------< private 변수 >-----------------------
        private int mListPageRow = 10; // 테이블 Row 출력 갯수
        /// <summary>
        /// One-based index of the five-page group the slots show: group g covers pages 5g-4 to 5g.
        /// For example, page 7 is in group 2, which covers pages 6 to 10.
        /// </summary>
        public int mPageBtnGroupCount = 1;  // 페이지버튼 그룹 : 5의 배수 -> +5
        /// <summary>
        /// Only ListPaginationReset sets it to true. Page moves set it to false, so paging reuses
        /// the stored Total and LastPage.
        /// </summary>
        public bool mTotalRefresh = true;  // 잦은 total쿼리에 의한 DB부하를 줄이기 위해, 페이지, 조회 버튼 클릭 or 하드리셋시 갱신하지 않고 현재값 전송함
        //=======검색조건=======
        private string recvStartTime = "";
        /// <summary>
        /// Along with recvStartTime and recvSearchMsg, this is a snapshot of the filters from the
        /// last search that passed checks. They stay empty until then, and the empty value is what
        /// the export methods test.
        /// </summary>
        private string recvEndTime = "";
        private string recvSearchMsg = "";
        /// <summary>
        /// When the search end date is today, holds the current time to the second; otherwise it is
        /// empty. It is passed through to every query.
        /// </summary>
        private string dateNow = "";
        /// <summary>
        /// Sort fragment such as " mac asc, " that is handed to the query; each new search resets
        /// it to a single space.
        /// </summary>
        private string sortQuery = "";
        // 컬럼명 정렬 플래그
        private bool TypeOrderByflag;
        /// <summary>
        /// ColumnHeader_Click keeps at most one of these flags true. A true flag means the last
        /// click on that column sorted it ascending, so the next click on it sorts descending.
        /// </summary>
        private bool TagMacOrderByflag;
        private bool GwMacOrderByflag;
        private bool InsertDateOrderByflag;
        private bool TimeOrderByflag;
        private bool IdOrderByflag;
        private bool MessageOrderByflag;
        // CancellationTokenSource 선언
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        
        //-----------------------< 생성자 >-----------------------
        public MessageLogPageViewModel_Tag(MainWindowViewModel mainWindowViewModel, MessageLogPage_Tag messageLogPageTag)
        {
            // Each command parameter carries a number that the handler turns into an int with
            // Convert.ToInt32 to pick a branch.
            this.NavigationPageCommand = new RelayCommand<object>(new Action<object>(this.CmdNavigateCommand), null);
            this.Save_Click_Command = new RelayCommand(new Action(Save_Click), null);
            this.Search_Click_Command = new RelayCommand<string>(param => Search_Click(param), null);
            this.ColumnHeader_Click_Command = new RelayCommand<string>(param => ColumnHeader_Click(param), null);
            this.PageMove_Click_Command = new RelayCommand<string>(param => PageMove_Click(param), null);
            this.ListPageChangeCommand = new RelayCommand<object>(param => ListPageChange(param), null);
            this.SearchResetCommand = new RelayCommand(new Action(CmdSearchReset), null);
            _mainWindowViewModel = mainWindowViewModel;
            _messageLogPageTag = messageLogPageTag;
        }
        //-----------------------< command Class >-----------------------
        private void CmdNavigateCommand(object para)  // PageNavigateCommand
        {
            int recvNum = Convert.ToInt32(para);
            // Only 0 is handled: it swaps the main window frame back to its log history page.
            // Other values do nothing.
            if (recvNum == 0)
            {
                _mainWindowViewModel.FramePage = _mainWindowViewModel.logHistoryPage;
            }
        }
        private void Save_Click()
        {

            // Checks and rewrites the bound dates before opening the export window. The export
            // itself uses the recv snapshot from the last search, not these values.
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);
            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                MessageBoxWindow mbox = new MessageBoxWindow("에러", "올바르지 않은 형식의 날짜입니다.", "");
                mbox.ShowDialog();
            }
            else
            {
                var loagSaveLoadingWindow = new LogSaveLoadingWindow();
                var logSaveLoadingWindowViewModel = new LogSaveLoadingWindowViewModel(this, loagSaveLoadingWindow);
                loagSaveLoadingWindow.DataContext = logSaveLoadingWindowViewModel;
                // ShowDialog blocks here until the loading window is closed; the export methods
                // close it when they finish.
                loagSaveLoadingWindow.ShowDialog();
            }
        }
        private async void Search_Click(string param)
        {
            int recvNum = Convert.ToInt32(param);
            // 0 is the search button. 1 reloads the page number already held in CurrentPage, such
            // as one typed into a page box.
            if (recvNum == 0) // 조회 버튼 클릭
            {
                searchMessageLog();
            }
            else if (recvNum == 1) // 숫자 페이지 버튼 클릭
            {
                // Clamps CurrentPage into 1 to LastPage before querying, so an out-of-range page
                // number never reaches the query.
                if (CurrentPage > LastPage)
                {
                    CurrentPage = LastPage;
                }
                else if (CurrentPage <= 0)
                {
                    CurrentPage = 1;
                }

                // 시작-종료 날짜
                DateTime start;
                DateTime end;
                // Returns when no search has run yet, because the recv snapshot is still empty and
                // will not parse.
                if (!DateTime.TryParse(recvStartTime, out start) || !DateTime.TryParse(recvEndTime, out end)) return;

                // Reloads only when the current list has rows. This path calls the query directly,
                // not through LoadMessageLogDataAsync, so it skips the semaphore and does not
                // recount Total.
                if (Messages.Count > 0)
                {
                    Messages = await selectLogQuery_Postgre.GetTagMessageLogDataListAsync(CurrentPage, mListPageRow, recvSearchMsg, start, end, dateNow, 1, sortQuery, _mainWindowViewModel.user);
                }

                // 버튼그룹 수 초기화
                if (CurrentPage % 5 == 0) mPageBtnGroupCount = (CurrentPage / 5);
                else mPageBtnGroupCount = (CurrentPage / 5) + 1;

                // The lines above set mPageBtnGroupCount to the ceiling of CurrentPage divided by
                // 5; for example, page 10 gives 2 and page 11 gives 3. getPageVisibility uses that
                // group to show or hide slots, then InitializePageButtons renumbers the slots
                // around CurrentPage.
                getPageVisibility();

                // 버튼의 배경색 초기화
                InitializePageButtons(CurrentPage);
            }
        }
        private void CmdSearchReset()
        {
            // Resets the filters to today and an empty text, then runs a full search, which also
            // resets the pager and sort fragment.
            StartDate = DateTime.Now.ToString("yyyy-MM-dd");
            EndDate = DateTime.Now.ToString("yyyy-MM-dd");
            MessageSearch = "";

            searchMessageLog();
        }

        //=============================================================================================
        // 메세지 로그 읽기 기능
        private async void searchMessageLog()
        {
            //날짜 형식 체크
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);
            // After the rewrite above, an unparsable date becomes an empty string, so this one
            // check catches both blank and invalid input.
            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                MessageBoxWindow mbox = new MessageBoxWindow("에러", "시작날짜 또는 종료날짜를 확인해주세요.", "");
                mbox.ShowDialog();
                return;
            }
            // EndDate parses to midnight of its day, so today passes this check and any later day
            // is rejected.
            if (Convert.ToDateTime(EndDate) > DateTime.Now)
            {
                MessageBoxWindow mbox = new MessageBoxWindow("에러", "오늘날짜보다 이후의 로그는 검색 할 수 없습니다.", "");
                mbox.ShowDialog();
                return;
            }
            //검색조건
            recvStartTime = StartDate;
            // Fixes the filters for later page moves, sorts and exports; editing the boxes
            // afterward has no effect until the next search.
            recvEndTime = EndDate;
            recvSearchMsg = MessageSearch;

            // The compare uses the same yyyy-MM-dd form the rewrite above produces, so it matches
            // exactly when the end date is today.
            if (EndDate == DateTime.Now.ToString("yyyy-MM-dd")) dateNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            else dateNow = "";

            // Must run before the load so that CurrentPage is 1, the sort fragment is blank and
            // mTotalRefresh is true when LoadMessageLogDataAsync reads them.
            ListPaginationReset(); // 페이지네이션 값 초기화
            await LoadMessageLogDataAsync();
        }
        // 컬럼 클릭(정렬기능) 이벤트
        private async void ColumnHeader_Click(string param)
        {
            // Values 1 to 7 pick the column to sort by; 0 keeps the current sort fragment and just
            // reloads.
            int recvNum = Convert.ToInt32(param);

            // 날짜
            DateTime start;
            DateTime end;
            // Sorting does nothing before the first search, because the recv snapshot will not
            // parse yet.
            if (!DateTime.TryParse(recvStartTime, out start) || !DateTime.TryParse(recvEndTime, out end)) return;

            // Each case toggles its own column. Take mac: the first click clears all flags, sets
            // the mac flag and sorts ascending. A second click sees the flag set, clears it and
            // sorts descending, and a third click sorts ascending again. Clicking another column
            // in between clears the mac flag, so coming back to mac starts ascending.
            switch (recvNum)
            {
                case 1: // type 컬럼 클릭시
                    if (TypeOrderByflag == false) // 플래그가 false이면
                    {
                        initSortingFlag();
                        TypeOrderByflag = true;
                        sortQuery = " msg_type asc, "; //오름차순
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " msg_type desc, "; //내림차순
                    }
                    break;
                case 2: // mac 컬럼 클릭시
                    if (TagMacOrderByflag == false) // 플래그가 false이면
                    {
                        initSortingFlag();
                        TagMacOrderByflag = true;
                        sortQuery = " mac asc, "; //오름차순
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " mac desc, "; //내림차순
                    }
                    break;
                case 3: // gwmac 컬럼 클릭시
                    if (GwMacOrderByflag == false) // 플래그가 false이면
                    {
                        initSortingFlag();
                        GwMacOrderByflag = true;
                        sortQuery = " gwmac asc, "; //오름차순
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " gwmac desc, "; //내림차순
                    }
                    break;
                case 4: // insert_date 컬럼 클릭시
                    if (InsertDateOrderByflag == false) // 플래그가 false이면
                    {
                        initSortingFlag();
                        InsertDateOrderByflag = true;
                        sortQuery = " insert_date asc, "; //오름차순
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " insert_date desc, "; //내림차순
                    }
                    break;
                case 5: // time 컬럼 클릭시
                    if (TimeOrderByflag == false) // 플래그가 false이면
                    {
                        initSortingFlag();
                        TimeOrderByflag = true;
                        sortQuery = " time asc, "; //오름차순
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " time desc, "; //내림차순
                    }
                    break;
                case 6: // msg_id 컬럼 클릭시
                    if (IdOrderByflag == false) // 플래그가 false이면
                    {
                        initSortingFlag();
                        IdOrderByflag = true;
                        sortQuery = " msg_id asc, "; //오름차순
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " msg_id desc, "; //내림차순
                    }
                    break;
                case 7: // message 컬럼 클릭시
                    if (MessageOrderByflag == false) // 플래그가 false이면
                    {
                        initSortingFlag();
                        MessageOrderByflag = true;
                        sortQuery = " message asc, "; //오름차순
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " message desc, "; //내림차순
                    }
                    break;
                case 0: break;
            }

            // Refetches the same page with the new sort. CurrentPage, Total and the pager are left
            // as they were.
            if (Messages.Count > 0)
            {
                Messages = await selectLogQuery_Postgre.GetTagMessageLogDataListAsync(CurrentPage, mListPageRow, recvSearchMsg, start, end, dateNow, 1, sortQuery, _mainWindowViewModel.user);
            }
        } // ColumnHeader_Click Func

        // 페이지 이동 버튼 클릭 이벤트
        private async void PageMove_Click(string param)
        {
            // 1 goes to the first page, 2 to the previous page, 3 to the next page and 4 to the
            // last page. Any other value returns without loading.
            int recvNum = Convert.ToInt32(param);

            if (recvNum == 1) // 시작 페이지로 이동
            {
                // Returns early on page 1, so no query runs for a move that changes nothing.
                if (CurrentPage == 1) return;
                CurrentPage = 1;
                // 버튼그룹 수 초기화
                mPageBtnGroupCount = 1;
                // With the group reset to 1, the slots become pages 1 to 5 and slot 1 is selected.
                getPageVisibility();
                NumPageBtn1 = CurrentPage;
                NumPageBtn2 = CurrentPage + 1;
                NumPageBtn3 = CurrentPage + 2;
                NumPageBtn4 = CurrentPage + 3;
                NumPageBtn5 = CurrentPage + 4;
                IsCheckPageBtn1 = true;
            }
            else if (recvNum == 2) // 이전 페이지로 이동
            {
                if (CurrentPage == 1) return;
                else if (IsCheckPageBtn1)
                {
                    // Going back from slot 1 crosses into the previous group: slot 5 is selected
                    // and the slots are renumbered so the new page sits in slot 5. For example,
                    // page 6 becomes page 5 with slots 1 to 5. An earlier group is always full, so
                    // getPageVisibility shows all five slots here.
                    IsCheckPageBtn5 = true;
                    CurrentPage -= 1;
                    mPageBtnGroupCount -= 1;
                    getPageVisibility();
                    NumPageBtn5 = CurrentPage;
                    NumPageBtn4 = CurrentPage - 1;
                    NumPageBtn3 = CurrentPage - 2;
                    NumPageBtn2 = CurrentPage - 3;
                    NumPageBtn1 = CurrentPage - 4;
                }
                else if (IsCheckPageBtn2)
                {
                    // Inside a group, only the selected slot and CurrentPage move; the slot
                    // numbers stay as they are.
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
            else if (recvNum == 3) // 다음 페이지로 이동
            {
                // Stops at LastPage, so next never goes past the last counted page.
                if (CurrentPage == LastPage) return;
                else if (IsCheckPageBtn1)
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
                    // Going on from slot 5 starts the next group. For example, page 5 becomes page
                    // 6, the group becomes 2 and the slots become 6 to 10. getPageVisibility then
                    // hides slots past LastPage: with LastPage 7, 7 % 5 is 2, so only the slots
                    // for pages 6 and 7 stay visible.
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
            else if (recvNum == 4) // 마지막 페이지로 이동
            {
                if (CurrentPage == LastPage) return;
                CurrentPage = LastPage;
                // Worked example with LastPage 12: the group becomes 3 (pages 11 to 15).
                // getPageVisibility sees 12 % 5 as 2 and leaves two slots visible, and the branch
                // below puts page 12 in slot 2 and page 11 in slot 1. When LastPage is 5 or less,
                // the visibility from the last count is kept.
                mPageBtnGroupCount = (LastPage / 5) + 1;// 버튼그룹 수
                if (LastPage > 5) getPageVisibility();

                // Puts the last page in the highest visible slot and numbers the lower slots
                // downward from it.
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
                return; // 버튼 클릭 오류
            }
            // Page moves reuse the stored Total and LastPage, so no count query runs for them.
            mTotalRefresh = false;
            await LoadMessageLogDataAsync();
        } // PageMove_Click Func

        // 페이지 버튼(하단 숫자버튼) 클릭 이벤트
        private async void ListPageChange(object param)
        {
            // Negative values are ignored. The page number is taken as given, and the group and
            // selection flags are not changed here.
            int recvListPage = Convert.ToInt32(param);
            if (recvListPage > -1)
            {
                CurrentPage = recvListPage;
                mTotalRefresh = false;
                await LoadMessageLogDataAsync();
            }
        } // ListPageChange Func

        // 데이터세트 읽기
        private async Task LoadMessageLogDataAsync()
        {
            // 진행 중인 작업이 있으면 끝날 때까지 대기
            await _semaphore.WaitAsync();

            // The semaphore is taken just above and released in finally, so a failing query cannot
            // leave later loads waiting forever. The token is checked only after the page query
            // returns.
            try
            {
                // 기존 작업 취소
                _cancellationTokenSource.Cancel();
                // A new source is created for each load, so the token below belongs only to this
                // call.
                _cancellationTokenSource = new CancellationTokenSource();
                var token = _cancellationTokenSource.Token;

                // 날짜
                DateTime start = Convert.ToDateTime(recvStartTime);
                // The recv snapshot was checked when the search ran, so these conversions parse
                // the same dates that passed that check.
                DateTime end = Convert.ToDateTime(recvEndTime);


                // SelectLogQuery_Postgre 클래스에서 데이터베이스 작업을 처리
                if (mTotalRefresh)
                {
                    // The count query runs only when mTotalRefresh is set. LastPage below is the
                    // ceiling of Total divided by 10: 25 rows give 3 pages, 20 rows give 2, and 0
                    // rows give 0 and hide the table.
                    Total = await selectLogQuery_Postgre.GetTagMessageLogCountDataListAsync(CurrentPage, mListPageRow, recvSearchMsg, start, end, dateNow, _mainWindowViewModel.user);
          
                    // Total 행이 데이터가 없으면 테이블 영역이 사라지게 함.
                    if (Total < 1) VISI_ListUI = Visibility.Collapsed;
                    // 데이터가 있으면 테이블 영역을 보여줌.
                    else VISI_ListUI = Visibility.Visible;
                    

                    // 마지막 페이지 값 수정
                    if ((Total % mListPageRow) > 0) LastPage = (Total / mListPageRow) + 1;
                    else LastPage = (Total / mListPageRow);

                    // 페이지 네이션 버튼 출력 횟수 수정
                    getPageVisibility();
                }

                // Page query with the same filters plus the sort fragment. The exports pass 0
                // where this call passes 1.
                Messages = await selectLogQuery_Postgre.GetTagMessageLogDataListAsync(CurrentPage, mListPageRow, recvSearchMsg, start, end, dateNow, 1, sortQuery, _mainWindowViewModel.user);

                if (token.IsCancellationRequested)
                {
                    // 취소된 경우 UI 업데이트를 하지 않음
                    return;
                }
            }
            catch (TaskCanceledException)
            {
                // 예외 처리
            }
            catch (Exception ex)
            {
                // Other errors are written to the console and not rethrown, so a failed query
                // leaves the previous Messages on screen.
                Console.WriteLine("Error: " + ex.Message);
            }
            finally
            {
                _semaphore.Release();
            }
        }  // LoadMessageLogDataAsync 함수 끝

        // 날짜 형식 체크 함수
        private string IsValidDateFormatRetStr(string input)
        {
            // Parses with DateTime.TryParse under the current culture and returns only the date
            // part in yyyy-MM-dd form, dropping any time of day. Text that will not parse comes
            // back as an empty string.
            DateTime date;
            if (DateTime.TryParse(input, out date))
            {
                return date.ToString("yyyy-MM-dd");
            }
            else
            {
                return "";
            }
        }

        // 페이지 네이션 버튼 visibility 함수
        public void getPageVisibility()
        {
            // When the current group lies fully within LastPage, all five slots show and their
            // numbers are left alone; otherwise, slots past LastPage are hidden.
            if (LastPage >= (mPageBtnGroupCount * 5)) // 현재 버튼그룹의 페이지가 모두 있을때,
            {
                VISI_PageBtn1 = Visibility.Visible;
                VISI_PageBtn2 = Visibility.Visible;
                VISI_PageBtn3 = Visibility.Visible;
                VISI_PageBtn4 = Visibility.Visible;
                VISI_PageBtn5 = Visibility.Visible;
            }
            else
            {
                // The partial branches number the visible slots up from CurrentPage, which matches
                // the group layout when CurrentPage is the group's first page. For example,
                // LastPage 13 in group 3 gives remainder 3 and shows three slots.
                if (LastPage % 5 == 1) // 마지막페이지가 1자리일때,
                {
                    NumPageBtn1 = CurrentPage;
                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Collapsed;
                    VISI_PageBtn3 = Visibility.Collapsed;
                    VISI_PageBtn4 = Visibility.Collapsed;
                    VISI_PageBtn5 = Visibility.Collapsed;
                }
                else if (LastPage % 5 == 2) // 마지막페이지가 2자리일때,
                {
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Visible;
                    VISI_PageBtn3 = Visibility.Collapsed;
                    VISI_PageBtn4 = Visibility.Collapsed;
                    VISI_PageBtn5 = Visibility.Collapsed;
                }
                else if (LastPage % 5 == 3) // 마지막페이지가 3자리일때,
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
                else if (LastPage % 5 == 4) // 마지막페이지가 4자리일때,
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
                    // Reached when LastPage % 5 is 0. For example, LastPage 10 with group 3 falls
                    // here and shows all five slots numbered from CurrentPage.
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
            // The arrows are only useful with more than one page, so they hide on a single page or
            // none.
            if (LastPage > 1) VISI_PageMove = Visibility.Visible; // 페이지 버튼 넘기는 화살표 처리 (1로, 이전, 다음, 마지막으로)
            else VISI_PageMove = Visibility.Collapsed;
        }

        private void InitializePageButtons(int currentPage)
        {
            // Places CurrentPage in slot ((CurrentPage - 1) % 5) + 1 of its group. For example,
            // page 8 gives remainder 3, so the slots become 6 to 10 with slot 3 selected, and page
            // 10 gives remainder 0, so page 10 sits in slot 5. Visibility is not changed here,
            // which is why callers run getPageVisibility first.
            int remaind = currentPage % 5;
            if (remaind == 1)
            {
                NumPageBtn1 = currentPage;
                NumPageBtn2 = currentPage + 1;
                NumPageBtn3 = currentPage + 2;
                NumPageBtn4 = currentPage + 3;
                NumPageBtn5 = currentPage + 4;
                IsCheckPageBtn1 = true;
            }
            else if (remaind == 2)
            {
                NumPageBtn1 = currentPage - 1;
                NumPageBtn2 = currentPage;
                NumPageBtn3 = currentPage + 1;
                NumPageBtn4 = currentPage + 2;
                NumPageBtn5 = currentPage + 3;
                IsCheckPageBtn2 = true;
            }
            else if (remaind == 3)
            {
                NumPageBtn1 = currentPage - 2;
                NumPageBtn2 = currentPage - 1;
                NumPageBtn3 = currentPage;
                NumPageBtn4 = currentPage + 1;
                NumPageBtn5 = currentPage + 2;
                IsCheckPageBtn3 = true;
            }
            else if (remaind == 4)
            {
                NumPageBtn1 = currentPage - 3;
                NumPageBtn2 = currentPage - 2;
                NumPageBtn3 = currentPage - 1;
                NumPageBtn4 = currentPage;
                NumPageBtn5 = currentPage + 1;
                IsCheckPageBtn4 = true;
            }
            else if (remaind == 0)
            {
                NumPageBtn1 = currentPage - 4;
                NumPageBtn2 = currentPage - 3;
                NumPageBtn3 = currentPage - 2;
                NumPageBtn4 = currentPage - 1;
                NumPageBtn5 = currentPage;
                IsCheckPageBtn5 = true;
            }
        }

        // 페이지네이션 버튼 초기화
        private void ListPaginationReset()
        {
            //버튼 초기화
            NumPageBtn1 = 1;
            // Puts the pager back to group 1 with slots 1 to 5 and page 1 selected, blanks the
            // sort fragment and sets mTotalRefresh so the next load recounts.
            NumPageBtn2 = 2;
            NumPageBtn3 = 3;
            NumPageBtn4 = 4;
            NumPageBtn5 = 5;
            //버튼그룹 초기화
            mPageBtnGroupCount = 1;
            //현재페이지 초기화
            CurrentPage = 1;
            // 정렬(sort) 여부
            sortQuery = " ";
            // 선택버튼 초기화
            IsCheckPageBtn1 = true;
            // total refresh
            mTotalRefresh = true;
        }

        // 컬럼명 정렬 플래이그 초기화 함수
        private void initSortingFlag()
        {
            // Clearing every flag before one is set keeps at most one column flagged, so only the
            // column last sorted ascending gets the descending toggle.
            TypeOrderByflag = false;
            TagMacOrderByflag = false;
            GwMacOrderByflag = false;
            InsertDateOrderByflag = false;
            TimeOrderByflag = false;
            IdOrderByflag = false;
            MessageOrderByflag = false;
        }
        // 엑셀로 저장 버튼
        internal async Task ShowSaveFileDialog_Excel(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // Total comes from the last recount, which matches the snapshot filters this export
            // uses. At one million rows or more, the export is refused and the loading window is
            // closed.
            if (Convert.ToInt64(Total) >= 1000000)
            {
                MessageBoxWindow mbox = new MessageBoxWindow("에러", "Excel은 백만 개 이상의 로그를 저장할 수 없습니다.", "");
                mbox.ShowDialog();
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                return;
            }


            // Goes ahead only when a search has stored both dates in the snapshot.
            if (!(recvStartTime == "" || recvEndTime == ""))
            {
                DateTime now = DateTime.Now;
                // Invariant culture keeps the timestamp in the file name made of plain digits
                // whatever the user's locale.
                string datetime = now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture);

                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "Excel 파일 (*.xlsx)|*.xlsx",
                    Title = "엑셀 파일 저장",
                    FileName = "작업자안전_메세지전송로그_" + datetime + ".xlsx"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    // The close button is hidden while the rows are fetched.
                    logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;

                    // Uses the search snapshot and the current sort, passing 0 where page loads
                    // pass 1.
                    var logData = await selectLogQuery_Postgre.GetTagMessageLogDataListAsync(CurrentPage, mListPageRow, recvSearchMsg, Convert.ToDateTime(recvStartTime), Convert.ToDateTime(recvEndTime), dateNow, 0, sortQuery, _mainWindowViewModel.user);

                    // A null or empty result shows an error, closes the loading window and writes
                    // no file.
                    if (logData == null || logData.Count == 0)
                    {
                        MessageBoxWindow mbox = new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.", "");
                        mbox.ShowDialog();
                        logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                        return;
                    }

                    // The close button shows again while the file is written; the save loop checks
                    // the view model's isCancel flag before each row.
                    logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;

                    string filePath = saveFileDialog.FileName;

                    try
                    {
                        // true means the file was written and false means the save was cancelled.
                        // Any exception, such as the target file being locked, is caught below as
                        // a failure. The loading window is closed in all three cases.
                        if(await SaveToExcelAsync(logData, filePath, logSaveLoadingWindowViewModel) == true)
                        {
                            MessageBoxWindow mbox = new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.", "");
                            mbox.ShowDialog();
                        }
                        else
                        {
                            MessageBoxWindow mbox = new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.", "");
                            mbox.ShowDialog();
                        }
                    }
                    catch
                    {
                        MessageBoxWindow mbox = new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.", "");
                        mbox.ShowDialog();
                    }
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                }
                else logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
        }
        private async Task<bool> SaveToExcelAsync(ObservableCollection<TagMessageLogDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // Runs on a thread-pool thread, so the UI stays responsive. The whole workbook is
            // built in memory before any file is opened.
            return await Task.Run(() =>
            {
                IWorkbook workbook = new XSSFWorkbook();
                var sheet = workbook.CreateSheet("LogData");
                var headerRow = sheet.CreateRow(0);
                // Header names in the same order as the cell indexes 0 to 7 written for each row
                // below; the two lists must stay aligned.
                string[] headers = { "no", "type", "mac", "gwmac", "insert_date", "time", "msg_id", "message" };
                
                
                for (int i = 0; i < headers.Length; i++)
                {
                    headerRow.CreateCell(i).SetCellValue(headers[i]);
                }
                
                for (int i = 0; i < logData.Count; i++)
                {
                    // Checked before each row. Returning false here happens before any file is
                    // created, so a cancelled save leaves no partial file.
                    if (logSaveLoadingWindowViewModel.isCancel)
                    {
                        return false; // 파일 저장 취소
                    }

                    var row = sheet.CreateRow(i + 1);
                    var log = logData[i];
                    // Row i+1 keeps row 0 for the header, and the "no" column is a 1-based counter
                    // rather than a database value.
                    row.CreateCell(0).SetCellValue(i + 1);
                    row.CreateCell(1).SetCellValue(log.msg_type);
                    row.CreateCell(2).SetCellValue(log.mac);               
                    row.CreateCell(3).SetCellValue(log.gwmac);
                    row.CreateCell(4).SetCellValue(log.insert_date.ToString("yyyy-MM-dd HH:mm:ss"));
                    row.CreateCell(5).SetCellValue(log.time);
                    row.CreateCell(6).SetCellValue(log.msg_id);
                    row.CreateCell(7).SetCellValue(log.message);

                    // 진행률 업데이트
                    int percent = (int)((i + 1) * 100d / logData.Count);
                    // The progress property belongs to a view model bound to UI, so it is set on
                    // the dispatcher thread; Invoke waits for each update.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        logSaveLoadingWindowViewModel.ProgressValue = percent;
                    });
                }

                // Widths are in units of 1/256 of a character width, so 2000 is about 7.8
                // characters and 16000 is about 62.
                sheet.SetColumnWidth(0, 2000);
                sheet.SetColumnWidth(1, 4000);
                sheet.SetColumnWidth(2, 6000);
                sheet.SetColumnWidth(3, 6000);
                sheet.SetColumnWidth(4, 6000);
                sheet.SetColumnWidth(5, 4000);
                sheet.SetColumnWidth(6, 4000);
                sheet.SetColumnWidth(7, 16000);

                // From here on, isCancel is no longer checked, so the close button is hidden for
                // the final write.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                // 파일 저장 중
                using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    // FileMode.Create replaces any file already at that path.
                    workbook.Write(stream, false); // 파일을 저장
                }

                // Runs after the using block has flushed and disposed the stream.
                workbook.Close();

                return true;

            });
        }

        internal async Task ShowSaveFileDialog_CSV(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // Same flow as the Excel export: snapshot check, file dialog, fetch, empty check,
            // write, and close the loading window. It has no row-count limit.
            if (!(recvStartTime == "" || recvEndTime == ""))
            {
                DateTime now = DateTime.Now;
                string datetime = now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture);

                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "CSV 파일 (*.csv)|*.csv",
                    Title = "CSV 파일 저장",
                    FileName = "작업자안전_메세지전송로그_" + datetime + ".csv"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;

                    var logData = await selectLogQuery_Postgre.GetTagMessageLogDataListAsync(CurrentPage, mListPageRow, recvSearchMsg, Convert.ToDateTime(recvStartTime), Convert.ToDateTime(recvEndTime), dateNow, 0, sortQuery, _mainWindowViewModel.user);

                    if (logData == null || logData.Count == 0)
                    {
                        MessageBoxWindow mbox = new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.", "");
                        mbox.ShowDialog();
                        logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                        return;
                    }

                    logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;

                    string filePath = saveFileDialog.FileName;

                    try
                    {
                        if (await SaveToCsvAsync(logData, filePath, logSaveLoadingWindowViewModel) == true)
                        {
                            MessageBoxWindow mbox = new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.", "");
                            mbox.ShowDialog();
                        }
                        else
                        {
                            MessageBoxWindow mbox = new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.", "");
                            mbox.ShowDialog();
                        }
                    }
                    catch
                    {
                        MessageBoxWindow mbox = new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.", "");
                        mbox.ShowDialog();
                    }
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                }
                else logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
        }

        private async Task<bool> SaveToCsvAsync(ObservableCollection<TagMessageLogDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // The CSV text is built in a StringBuilder and written in one call at the end, so
            // nothing reaches disk until every row is added.
            return await Task.Run<bool>(() =>
            {
                StringBuilder sb = new StringBuilder();
                // Header order must match the field order in the interpolated line below.
                sb.AppendLine("no,type,mac,gwmac,insert_date,time,msg_id,message");
                
                for (int i = 0; i < logData.Count; i++)
                {
                    // Returns before File.WriteAllText runs, so a cancelled export creates no
                    // file.
                    if (logSaveLoadingWindowViewModel.isCancel)
                    {
                        return false;
                    }

                    var log = logData[i];
                    // msg_type and message go through CsvText.Field; the other fields are inserted
                    // as they are, and insert_date uses the same format as the Excel export.
                    sb.AppendLine($"{i + 1},{CsvText.Field(log.msg_type)},{log.mac},{log.gwmac},{log.insert_date.ToString("yyyy-MM-dd HH:mm:ss")},{log.time},{log.msg_id},{CsvText.Field(log.message)}");
                    
                    // Same truncated integer percent as the Excel loop, pushed through the
                    // dispatcher for the bound progress value.
                    int percent = (int)((i + 1) * 100d / logData.Count);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        logSaveLoadingWindowViewModel.ProgressValue = percent;
                    });
                }
                
                Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                // Encoding.UTF8 makes File.WriteAllText write a byte-order mark first, and any
                // existing file at the path is replaced.
                File.WriteAllText(filePath, sb.ToString(), Encoding.UTF8);
                 return true;
            });
        } // SaveToCsvAsync 함수 끝
    }
}
