using FFmpeg.AutoGen;
using HtmlAgilityPack;
using Microsoft.Win32;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.Views.Windows;
using BraveTor.ViewModels;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages;
using SkiaSharp;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using ComboBoxItem = System.Windows.Controls.ComboBoxItem;
using System.IO;
using Window = System.Windows.Window;
using Button = System.Windows.Controls.Button;
using System.Windows;

namespace BraveTor.ViewModels.Pages
{
    /// <summary>
    /// Each bindable property below raises OnPropertyChanged from the NotifyPropertyChanged base,
    /// which is how the page sees values that the async methods assign after their awaits.
    /// </summary>
    internal class VisitorLogPageViewModel_Tag : NotifyPropertyChanged
    {
        //property
        //시작 종료 기간
        private ObservableCollection<VisitorDataObject> _Visitors = new ObservableCollection<VisitorDataObject>();
        /// <summary>
        /// Both dates start as today in yyyy-MM-dd form, the same form IsValidDateFormatRetStr
        /// produces and searchVisitorLog compares against as text.
        /// </summary>
        private string _StartDate=DateTime.Now.ToString("yyyy-MM-dd");
        private string _EndDate= DateTime.Now.ToString("yyyy-MM-dd");
        private string _VisitorSearch = "";
        /// <summary>
        /// Row count from the last count query; it sets LastPage and is the figure the Excel export
        /// checks against its row limit.
        /// </summary>
        private int _total;
        /// <summary>
        /// Visibility of the five numbered page slots. getPageVisibility is the only code that sets
        /// these, and the last-page branch of PageMove_Click reads them to find the right-most
        /// visible slot.
        /// </summary>
        private Visibility _visi_PageBtn1;
        private Visibility _visi_PageBtn2;
        private Visibility _visi_PageBtn3;
        private Visibility _visi_PageBtn4;
        private Visibility _visi_PageBtn5;
        /// <summary>
        /// The list and the first/previous/next/last row start collapsed; LoadMessageLogDataAsync
        /// shows the list once the count is at least 1, and getPageVisibility shows the move row
        /// once there is more than one page.
        /// </summary>
        private Visibility _visi_ListUI = Visibility.Collapsed;
        private Visibility _visi_PageMove = Visibility.Collapsed;
        /// <summary>
        /// Marks which of the five slots holds the current page. PageMove_Click tests slots 1 to 5
        /// in order and acts on the first one that reads true, and the code here only ever sets a
        /// flag to true, never back to false.
        /// </summary>
        private bool _isCheckPageBtn1 = true;
        private bool _isCheckPageBtn2 = false;
        private bool _isCheckPageBtn3 = false;
        private bool _isCheckPageBtn4 = false;
        private bool _isCheckPageBtn5 = false;
        /// <summary>
        /// Page numbers printed on the five slots, starting as 1 to 5; they always hold a run of
        /// consecutive numbers whose position depends on CurrentPage.
        /// </summary>
        private int _numPageBtn1 = 1;
        private int _numPageBtn2 = 2;
        private int _numPageBtn3 = 3;
        private int _numPageBtn4 = 4;
        private int _numPageBtn5 = 5;
        /// <summary>
        /// One-based page number handed to every page query.
        /// </summary>
        private int _currentPage = 1;
        /// <summary>
        /// Number of pages, computed as Total divided by mListPageRow and rounded up; it is 0 when
        /// the count is 0.
        /// </summary>
        private int _lastPage;
        //SelectLogQuery_Postgre sql 관리 클래스
        private SelectLogQuery_Postgre selectLogQuery_Postgre = new SelectLogQuery_Postgre();

        /// <summary>
        /// Page size used both for each page query and as the divisor when LastPage is derived.
        /// </summary>
        private int mListPageRow = 15; // 보여지는 로그개수.
        /// <summary>
        /// One-based index of the block of five page numbers shown in the bar: pages 1-5 are group
        /// 1, 6-10 group 2. getPageVisibility compares LastPage with this value times 5 to decide
        /// whether the last block is partial.
        /// </summary>
        public int mPageBtnGroupCount = 1;
        /// <summary>
        /// When true, the next LoadMessageLogDataAsync also reruns the count query and recomputes
        /// Total and LastPage; ListPaginationReset sets it, page moves clear it.
        /// </summary>
        public bool mTotalRefresh = true;

        //검색을 하고 이전 검색어가 기억됨을 해소하기 위한 변수        
        private string recvStartTime = "";
        private string recvEndTime = "";
        private string recvSearchMsg = "";

        //검색을 할 때 오늘 보다 미래로 검색시 처리 하기 위한 변수
        private string dateNow = "";

        //정렬을 위한 칼럼 플래그 변수(토글 가능.)
        private bool VisitDateOrderByflag = false;
        private bool VisitorNameOrderByflag = false;
        private bool CompanyOrderByflag = false;
        private bool PhoneOrderByflag = false;
        private bool GateOrderByflag = false;
        private bool GuardOrderByflag = false;
        private bool VisitCauseOrderByflag = false;
        private bool VehicleKindOrderByflag = false;
        private bool VehicleNumberOrderByflag = false;
        private bool InTimeOrderByflag = false;
        private bool OutTimeOrderByflag = false;
        private bool StickerOrderByflag = false;
        private bool PpePayOrderByflag = false;
        private bool PpeReturnOrderByflag = false;

        /// <summary>
        /// Ordering fragment holding a column name, a direction and a trailing comma, passed to
        /// every query; ListPaginationReset empties it on each new search.
        /// </summary>
        private string sortQuery = "";
        /// <summary>
        /// Replaced with a fresh source at the start of every LoadMessageLogDataAsync after the old
        /// one is cancelled.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Static with a count of 1, so row loads from every instance of this view model run one at
        /// a time.
        /// </summary>
        private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);


        //bindinding property.
        public ObservableCollection<VisitorDataObject> Visitors 
        { 
            get => _Visitors; 
            set
            {
                _Visitors = value;
                OnPropertyChanged(nameof(Visitors));
            }
        }

        /// <summary>
        /// Bound to free text; it can hold anything until Save_Click or searchVisitorLog rewrites
        /// it through IsValidDateFormatRetStr.
        /// </summary>
        public string StartDate 
        { 
            get => _StartDate; 
            set
            {
                if(_StartDate != value)
                {
                    _StartDate = value;
                    OnPropertyChanged(nameof(StartDate));
                }
            }
        }
        public string EndDate 
        { 
            get => _EndDate; 
            set
            {
                if(_EndDate != value)
                {
                    _EndDate = value;
                    OnPropertyChanged(nameof(EndDate));
                }
            }
        }
        /// <summary>
        /// Search keyword; it reaches queries only after a search copies it into recvSearchMsg.
        /// </summary>
        public string VisitorSearch 
        { 
            get => _VisitorSearch;
            set
            {
                if(_VisitorSearch != value)
                {
                    _VisitorSearch = value;
                    OnPropertyChanged(nameof(VisitorSearch));
                }
            }
        }
        public int Total
        {
            get => _total;
            set
            {
                if (_total != value)
                {
                    _total = value;
                    OnPropertyChanged(nameof(Total));
                }
            }
        }
        

        public Visibility VISI_PageBtn1
        {
            get => _visi_PageBtn1;
            set
            {
                _visi_PageBtn1 = value;
                OnPropertyChanged(nameof(VISI_PageBtn1));
            }
        }

        public Visibility VISI_PageBtn2
        {
            get => _visi_PageBtn2;
            set
            {
                _visi_PageBtn2 = value;
                OnPropertyChanged(nameof(VISI_PageBtn2));
            }
        }

        public Visibility VISI_PageBtn3
        {
            get => _visi_PageBtn3;
            set
            {
                _visi_PageBtn3 = value;
                OnPropertyChanged(nameof(VISI_PageBtn3));
            }
        }

        public Visibility VISI_PageBtn4
        {
            get => _visi_PageBtn4;
            set
            {
                _visi_PageBtn4 = value;
                OnPropertyChanged(nameof(VISI_PageBtn4));
            }
        }

        public Visibility VISI_PageBtn5
        {
            get => _visi_PageBtn5;
            set
            {
                _visi_PageBtn5 = value;
                OnPropertyChanged(nameof(VISI_PageBtn5));
            }
        }

        public Visibility VISI_ListUI
        {
            get => _visi_ListUI;
            set
            {
                _visi_ListUI = value;
                OnPropertyChanged(nameof(VISI_ListUI));
            }
        }

        public Visibility VISI_PageMove
        {
            get => _visi_PageMove;
            set
            {
                _visi_PageMove = value;
                OnPropertyChanged(nameof(VISI_PageMove));
            }
        }

        public bool IsCheckPageBtn1 
        { 
            get => _isCheckPageBtn1;
            set
            {
                _isCheckPageBtn1 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn1));
            }
        }
        public bool IsCheckPageBtn2
        {
            get => _isCheckPageBtn2;
            set
            {
                _isCheckPageBtn2 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn2));
            }
        }
        public bool IsCheckPageBtn3 
        {
            get => _isCheckPageBtn3;
            set
            {
                _isCheckPageBtn3 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn3));
            }
        }
        public bool IsCheckPageBtn4 
        { 
            get => _isCheckPageBtn4;
            set
            {
                _isCheckPageBtn4 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn4));
            }
        }
        public bool IsCheckPageBtn5 
        { 
            get => _isCheckPageBtn5;
            set
            {
                _isCheckPageBtn5 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn5));
            }
        }

        public int NumPageBtn1
        {
            get => _numPageBtn1;
            set
            {
                _numPageBtn1 = value;
                OnPropertyChanged(nameof(NumPageBtn1));
            }
        }
        public int NumPageBtn2
        {
            get => _numPageBtn2;
            set
            {
                _numPageBtn2 = value;
                OnPropertyChanged(nameof(NumPageBtn2));
            }
        }
        public int NumPageBtn3
        {
            get => _numPageBtn3;
            set
            {
                _numPageBtn3 = value;
                OnPropertyChanged(nameof(NumPageBtn3));
            }
        }
        public int NumPageBtn4
        {
            get => _numPageBtn4;
            set
            {
                _numPageBtn4 = value;
                OnPropertyChanged(nameof(NumPageBtn4));
            }
        }
        public int NumPageBtn5
        {
            get => _numPageBtn5;
            set
            {
                _numPageBtn5 = value;
                OnPropertyChanged(nameof(NumPageBtn5));
            }
        }

        /// <summary>
        /// Raises the notification on every assignment, even when the value is unchanged.
        /// </summary>
        public int CurrentPage
        {
            get => _currentPage;
            set
            {
                _currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
            }
        }

        /// <summary>
        /// Written only by LoadMessageLogDataAsync's count step; the navigation methods use it as
        /// the upper bound.
        /// </summary>
        public int LastPage
        {
            get => _lastPage;
            set
            {
                _lastPage = value;
                OnPropertyChanged(nameof(LastPage));
            }
        }

        /// <summary>
        /// Command parameters arrive as strings or objects and are turned into numbers with
        /// Convert.ToInt32, so a non-numeric parameter throws FormatException inside the handler.
        /// </summary>
        public ICommand NavigationPageCommand { get; set; }
        public ICommand Save_Click_Command { get; set; }
        public ICommand Search_Click_Command { get; set; }
        public ICommand ColumnHeader_Click_Command { get; set; }
        public ICommand PageMove_Click_Command { get; set; }
        public ICommand ListPageChangeCommand { get; set; }
        public ICommand SearchResetCommand { get; }


        //Module Variable

        private MainWindowViewModel _mainWindowViewModel;

        private VisitorLogPage_Tag _visitorLogPage_Tag;




        //Intance.===========================================================================================================
        public VisitorLogPageViewModel_Tag(MainWindowViewModel mainWindowViewModel, VisitorLogPage_Tag visitorLogPage_Tag)
        {
            // The constructor only wires commands; no query runs here, so the list stays empty and
            // collapsed until a search command executes.
            _mainWindowViewModel = mainWindowViewModel;
            _visitorLogPage_Tag = visitorLogPage_Tag;

            //command, relayCommand---------------------------------------
            NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);
            Save_Click_Command = new RelayCommand(Save_Click);
            Search_Click_Command = new RelayCommand<string>(param => Search_Click(param));
            ColumnHeader_Click_Command = new RelayCommand<string>(param => ColumnHeader_Click(param));
            PageMove_Click_Command = new RelayCommand<string>(param => PageMove_Click(param));
            ListPageChangeCommand = new RelayCommand<object>(param => ListPageChange(param));
            SearchResetCommand = new RelayCommand(CmdSearchReset);
        }

        //Methods --------------------------------------------------------------

        //버튼에 해당 파라메터의 페이지로 이동하기.
        private void CmdNavigateCommand(object para)
        {
            // Only parameter 0 is handled, switching the main window's frame to its
            // logHistoryPage; any other number does nothing.
            int num = Convert.ToInt32(para);

            if (num == 0)
            {
                _mainWindowViewModel.FramePage = _mainWindowViewModel.logHistoryPage;
            }
        }

        //엑셀,CSV저장 버튼 클릭
        private void Save_Click()
        {

            // Normalising rewrites the bound text, so a parseable entry is shown back in
            // yyyy-MM-dd form and an unparseable one is cleared, which then triggers the error
            // dialog below.
            StartDate = IsValidDateFormatRetStr(this.StartDate);
            EndDate = IsValidDateFormatRetStr(this.EndDate);
            //날짜 입력 형식 오류 검증.
            if (string.IsNullOrWhiteSpace(this.StartDate) || string.IsNullOrWhiteSpace(this.EndDate))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "올바르지 않은 형식의 날짜입니다.", "");
                messageBoxWindow.ShowDialog();
                return;
            }

            // ShowDialog blocks here until the loading window closes. Its view model receives this
            // instance, and ShowSaveFileDialog_Excel and ShowSaveFileDialog_CSV take that view
            // model as their argument. The export queries use the stored search snapshot, not the
            // dates just checked.
            LogSaveLoadingWindow saveLoading = new LogSaveLoadingWindow();
            LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel = new LogSaveLoadingWindowViewModel(this, saveLoading);
            saveLoading.DataContext= logSaveLoadingWindowViewModel;
            saveLoading.ShowDialog();
        }
        //조회 버튼 클릭,  0 = 조회버튼, 1= 로그 UI
        private async void Search_Click(string param)
        {
            // Parameter 0 runs a full search; parameter 1 re-reads the current page with the
            // stored criteria and rebuilds the page bar; other values do nothing.
            int flag = Convert.ToInt32(param);

            switch (flag)
            {
                case 0:
                    this.searchVisitorLog();
                    break;

                case 1:
                    // Pulls CurrentPage back inside 1..LastPage before it is used as a query page.
                    if (CurrentPage > LastPage) { CurrentPage = LastPage; }
                    else if (CurrentPage <= 0) { CurrentPage = 1; }
                    // A failed parse leaves DateTime.MinValue in the out variable, which is then
                    // passed to the query as is.
                    DateTime.TryParse(recvStartTime, out DateTime datedt);
                    DateTime.TryParse(recvEndTime, out DateTime enddt);
                    if (this.Visitors.Count > 0)
                    {
                        // Queries directly instead of through LoadMessageLogDataAsync, so it
                        // neither waits on the semaphore nor refreshes Total and LastPage.
                        this.Visitors = await selectLogQuery_Postgre.GetTagVisitorLogDataListAsync(CurrentPage, mListPageRow, recvSearchMsg, datedt, enddt, dateNow, 1, sortQuery
                            , this._mainWindowViewModel.user);
                    }

                        // Maps the page to its block of five: page 7 gives 7 % 5 = 2, so the group
                        // is 7 / 5 + 1 = 2; page 10 gives remainder 0, so the group is 10 / 5 = 2.
                        if (CurrentPage % 5 == 0) { mPageBtnGroupCount = CurrentPage / 5; }
                        else { mPageBtnGroupCount = CurrentPage / 5 + 1; }//페이지 번호 버튼 소속 그룹수 갱신.



                    // getPageVisibility runs first because it may also write NumPageBtn values
                    // from CurrentPage upward. InitializePageButtons then overwrites all five
                    // numbers, so the final labels put CurrentPage in the slot its remainder
                    // selects.
                    getPageVisibility();
                    InitializePageButtons(CurrentPage);

                    break;
            }
        }

        //검색 리셋
        private void CmdSearchReset()
        {
            // Resets the criteria to today and an empty keyword and then runs the normal search,
            // so the reset goes through the same validation, snapshot and pagination reset.
            StartDate = System.DateTime.Now.ToString("yyyy-MM-dd");
            EndDate = System.DateTime.Now.ToString("yyyy-MM-dd");
            VisitorSearch = "";
            searchVisitorLog();
        }
        //리스트 검색.
        private async void searchVisitorLog()
        {
            // Normalising first means the checks below and the stored snapshot always see either
            // yyyy-MM-dd text or an empty string.
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);
            //날짜 입력 형식 오류 검증.
            if (string.IsNullOrWhiteSpace(this.StartDate) || string.IsNullOrWhiteSpace(this.EndDate))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "시작날짜 또는 종료날짜를 확인해주세요.", "");
                messageBoxWindow.ShowDialog();
                return;
            }            

            // The normalised end date converts to midnight of that day, so today passes this check
            // and any later day is rejected before anything is stored.
            if (Convert.ToDateTime(EndDate) > DateTime.Now)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "오늘날짜보다 이후의 로그는 검색 할 수 없습니다.", "");
                messageBoxWindow.ShowDialog();
                return;
            }

            // Snapshot taken only after both checks pass; paging, sorting and export read these
            // fields from now on.
            recvStartTime = this.StartDate;
            recvEndTime = this.EndDate;
            recvSearchMsg = this.VisitorSearch;

            // A plain text comparison, which works because EndDate was just normalised to the same
            // yyyy-MM-dd form used here.
            if (this.EndDate == DateTime.Now.ToString("yyyy-MM-dd"))
            {
                this.dateNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }

            else
            {
                this.dateNow = "";
            }            

            // The reset must come before the load: it sets CurrentPage to 1 and mTotalRefresh to
            // true, so the load recounts rows and fetches page 1.
            ListPaginationReset();
            await LoadMessageLogDataAsync();
        }

        //리스트 컬럼 헤더 클릭.
        //param 각각의 클릭된 컬럼이 무엇인지에 대한 파라메터 값
        private async void ColumnHeader_Click(string param)
        {
            // Parameters 1 to 14 choose a sort column; 0 or any other number leaves sortQuery
            // unchanged and only reloads.
            int flag = Convert.ToInt32(param);

            // Dates come from the search snapshot. A failed parse, as before any search has run,
            // gives DateTime.MinValue.
            DateTime.TryParse(recvStartTime, out DateTime dt);
            DateTime.TryParse(recvEndTime, out DateTime et);
            switch (flag)
            {
                case 1: //visit_date

                    // Each column toggles the same way. With the name column (2), the first click
                    // clears all flags, sets its own and sorts ascending; the second finds the
                    // flag true, clears every flag and sorts descending; the third sorts ascending
                    // again. Clicking another column clears the previous column's flag, so that
                    // column starts from ascending next time.
                    if(VisitDateOrderByflag == false)
                    {
                        initSortingFlag();
                        this.VisitDateOrderByflag = true;
                        this.sortQuery = " visit_date asc, ";
                        
                    }

                    else
                    {
                        initSortingFlag();
                        this.sortQuery = "visit_date desc, ";
                        
                    }
                    break;

                case 2: //name


                    if(VisitorNameOrderByflag == false)
                    {
                        initSortingFlag();
                        this.VisitorNameOrderByflag = true;
                        this.sortQuery = " name asc, ";
                        
                    }

                    else
                    {
                        initSortingFlag();
                        this.sortQuery = " name desc, ";
                        
                    }
                    break;

                case 3:
                    if (CompanyOrderByflag == false)
                    {
                        initSortingFlag();
                        this.CompanyOrderByflag = true;
                        this.sortQuery = " company_name asc, ";
                        
                    }

                    else
                    {
                        initSortingFlag();
                        this.sortQuery = " company_name desc, ";
                        
                    }
                    break;

                case 4:
                    if(PhoneOrderByflag == false)
                    {
                        initSortingFlag();
                        this.PhoneOrderByflag = true;
                        this.sortQuery = " phone asc, ";
                        
                    }

                    else
                    {
                        initSortingFlag();
                        this.sortQuery = " phone desc, ";
                        
                    }
                    break;

                case 5:
                    if (GateOrderByflag == false)
                    {
                        initSortingFlag();
                        this.GateOrderByflag = true;
                        this.sortQuery = " visit_gate asc, ";
                        
                    }

                    else
                    {
                        initSortingFlag();
                        this.sortQuery = " visit_gate desc, ";
                        
                    }
                    break;

                case 6:
                    if (GuardOrderByflag == false)
                    {
                        initSortingFlag();
                        this.GuardOrderByflag = true;
                        this.sortQuery = " guard asc, ";
                        
                    }

                    else
                    {
                        initSortingFlag();
                        this.sortQuery = " guard desc, ";
                        
                    }
                    break;

                case 7:
                    if (VisitCauseOrderByflag == false)
                    {
                        initSortingFlag();
                        this.VisitCauseOrderByflag = true;
                        this.sortQuery = " visit_purpose asc, ";
                        
                    }

                    else
                    {
                        initSortingFlag();
                        this.sortQuery = " visit_purpose desc, ";
                        
                    }
                    break;

                case 8:
                    if (VehicleKindOrderByflag == false)
                    {
                        initSortingFlag();
                        this.VehicleKindOrderByflag = true;
                        this.sortQuery = " vehicle_kind asc, ";
                        
                    }

                    else
                    {
                        initSortingFlag();
                        this.sortQuery = " vehicle_kind desc, ";
                        
                    }
                    break;

                case 9:
                    if (VehicleNumberOrderByflag == false)
                    {
                        initSortingFlag();
                        this.VehicleNumberOrderByflag = true;
                        this.sortQuery = " vehicle_number asc, ";
                        
                    }

                    else
                    {
                        initSortingFlag();
                        this.sortQuery = " vehicle_number desc, ";
                        
                    }
                    break;

                case 10:
                    if (InTimeOrderByflag == false)
                    {
                        initSortingFlag();
                        this.InTimeOrderByflag = true;
                        this.sortQuery = " in_time asc, ";
                        
                    }

                    else
                    {
                        initSortingFlag();
                        this.sortQuery = " in_time desc, ";
                        
                    }
                    break;

                case 11:
                    if (OutTimeOrderByflag == false)
                    {
                        initSortingFlag();
                        this.OutTimeOrderByflag = true;
                        this.sortQuery = " out_time asc, ";
                        
                    }

                    else
                    {
                        initSortingFlag();
                        this.sortQuery = " out_time desc, ";
                        
                    }
                    break;

                case 12:
                    if (StickerOrderByflag == false)
                    {
                        initSortingFlag();
                        this.StickerOrderByflag = true;
                        this.sortQuery = " phone_sticker asc, ";
                        
                    }

                    else
                    {
                        initSortingFlag();
                        this.sortQuery = " phone_sticker desc, ";
                        
                    }
                    break;

                case 13:
                    if (PpePayOrderByflag == false)
                    {
                        initSortingFlag();
                        this.PpePayOrderByflag = true;
                        this.sortQuery = " visit_ppe_pay asc, ";
                        
                    }

                    else
                    {
                        initSortingFlag();
                        this.sortQuery = " visit_ppe_pay desc, ";
                        
                    }
                    break;

                case 14:
                    if (PpeReturnOrderByflag == false)
                    {
                        initSortingFlag();
                        this.PpeReturnOrderByflag = true;
                        this.sortQuery = " visit_ppe_rtr asc, ";
                        
                    }

                    else
                    {
                        initSortingFlag();
                        this.sortQuery = " visit_ppe_rtr desc, ";
                        
                    }
                    break;

                case 0: 
                    break;
            }
            // Reloads the page the user is already on; CurrentPage is not reset, so the new order
            // applies from that page's offset.
            if(this.Visitors.Count > 0)
            {
                this.Visitors = await selectLogQuery_Postgre.GetTagVisitorLogDataListAsync(CurrentPage, mListPageRow, recvSearchMsg, dt, et, dateNow, 1, sortQuery
                            , this._mainWindowViewModel.user);
            }
        }

        //로그 리스트 페이지 이동 버튼 클릭, param 1은 처음, 2는 이전, 3은 다음, 4는 마지막 페이지 버튼.
        private async void PageMove_Click(string param)
        {
            // 1 = first page, 2 = previous, 3 = next, 4 = last; any other value returns before any
            // load.
            int flag = Convert.ToInt32(param);

            if (flag == 1)
            {
                // Goes back to block 1 and labels the slots 1 to 5. The later call to
                // getPageVisibility writes the same labels when the last block is partial, since
                // CurrentPage is already 1.
                if (this.CurrentPage == 1) { return; }
                this.CurrentPage = 1;
                mPageBtnGroupCount = 1;

                getPageVisibility();

                //페이지 번호 버튼 1~5 
                NumPageBtn1 = CurrentPage;
                NumPageBtn2 = CurrentPage + 1;
                NumPageBtn3 = CurrentPage + 2;
                NumPageBtn4 = CurrentPage + 3;
                NumPageBtn5 = CurrentPage + 4;
                //페이지 번호 버튼 활성 비활성 개별 바인딩
                IsCheckPageBtn1 = true;
            }

            else if (flag == 2)
            {
                // Previous page. From slot 1 the move crosses into the previous block: with
                // CurrentPage 6, the page becomes 5, the group goes from 2 to 1, the slots read 1
                // to 5 and slot 5 is selected. From any other slot only the selection moves one
                // slot left.
                if (CurrentPage == 1) { return; }
                if (IsCheckPageBtn1 == true)
                {
                    IsCheckPageBtn5 = true;
                    CurrentPage--;
                    mPageBtnGroupCount--;
                    getPageVisibility();
                    NumPageBtn5 = CurrentPage;
                    NumPageBtn4 = CurrentPage - 1;
                    NumPageBtn3 = CurrentPage - 2;
                    NumPageBtn2 = CurrentPage - 3;
                    NumPageBtn1 = CurrentPage - 4;
                }
                else if (IsCheckPageBtn2 == true)
                {
                    IsCheckPageBtn1 = true;
                    CurrentPage--;
                }
                else if (IsCheckPageBtn3 == true)
                {
                    IsCheckPageBtn2 = true;
                    CurrentPage--;
                }
                else if (IsCheckPageBtn4 == true)
                {
                    IsCheckPageBtn3 = true;
                    CurrentPage--;
                }
                else if (IsCheckPageBtn5 == true)
                {
                    IsCheckPageBtn4 = true;
                    CurrentPage--;
                }

            }

            else if (flag == 3)
            {
                
                // Next page. From slots 1 to 4 only the selection moves right. From slot 5 the
                // move opens the next block: CurrentPage 5 becomes 6, the group becomes 2, and the
                // slots are relabelled 6 to 10 after getPageVisibility has set which slots show.
                if (CurrentPage == LastPage) { return; }

                if (IsCheckPageBtn1 == true)
                {
                    IsCheckPageBtn2 = true;
                    CurrentPage++;
                }
                else if (IsCheckPageBtn2 == true)
                {
                    IsCheckPageBtn3 = true;
                    CurrentPage++;
                }
                else if (IsCheckPageBtn3 == true)
                {
                    IsCheckPageBtn4 = true;
                    CurrentPage++;
                }
                else if (IsCheckPageBtn4 == true)
                {
                    IsCheckPageBtn5 = true;
                    CurrentPage++;
                }
                else if (IsCheckPageBtn5 == true)
                {
                    IsCheckPageBtn1 = true;
                    CurrentPage++;
                    mPageBtnGroupCount++;

                    getPageVisibility();
                    //페이지 번호 버튼 1~5 
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    NumPageBtn4 = CurrentPage + 3;
                    NumPageBtn5 = CurrentPage + 4;
                }
            }

            else if (flag == 4)
            {
                // Last page. With LastPage 12, the group becomes 12 / 5 + 1 = 3 and
                // getPageVisibility shows two slots, since 12 < 15 and 12 % 5 = 2. The chain below
                // then finds slot 2 as the right-most visible one, selects it and labels slots 1
                // and 2 as 11 and 12.
                if (CurrentPage == LastPage) { return; }
                CurrentPage = LastPage;
                mPageBtnGroupCount = LastPage / 5 + 1;

                // With five pages or fewer, visibility is left as the last count set it and only
                // the labels and selection are changed.
                if (LastPage > 5) { getPageVisibility(); }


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
            else { return; }

            // Paging never changes the row count, so the load skips the count query and fetches
            // only the rows of the new CurrentPage.
            mTotalRefresh = false;
            await LoadMessageLogDataAsync();
        }

        //리스트 페이지 클릭, -1 이면 무시.
        private async void ListPageChange(object param)
        {
            // Called with the number shown on a clicked slot; negative values are ignored, and 0
            // passes the check. Only CurrentPage changes here; the group and slot flags are not
            // touched.
            int pageNumber = Convert.ToInt32(param);
            if (pageNumber > -1)
            {
                this.CurrentPage = pageNumber;
                mTotalRefresh = false;
                await LoadMessageLogDataAsync();
            }
        }

        //리스트 검색
        private async Task LoadMessageLogDataAsync()
        {
            // 세마포어를 사용하여 동시 호출을 제한
            await _semaphore.WaitAsync(); // 다른 호출이 진행 중이라면 끝날 때까지 대기
            
            try
            {
                // Runs only after any earlier load has left the semaphore, then installs a fresh
                // source for this load.
                _cancellationTokenSource.Cancel(); // 이전 작업 취소
                _cancellationTokenSource = new CancellationTokenSource();
                var token = _cancellationTokenSource.Token;
                // If no search has stored dates yet, these conversions throw FormatException. The
                // general catch below handles it, so the list keeps its previous rows and only a
                // console line is written.
                DateTime dt = Convert.ToDateTime(recvStartTime);
                DateTime et = Convert.ToDateTime(recvEndTime);
                
                    if (mTotalRefresh == true) //전체 리스트 갯수 행 갯수에 관한 종속성 가짐. 다른 요인으로 호출될 필요 없음.
                    {
                        // The count uses the same criteria as the page query but no sort fragment.
                        this.Total = await selectLogQuery_Postgre.GetTagVisitorLogCountDataListAsync(this.CurrentPage, mListPageRow, recvSearchMsg, dt, et, dateNow
                            , this._mainWindowViewModel.user);
                        if (this.Total < 1)
                        {
                            this.VISI_ListUI = Visibility.Collapsed;
                        }
                        else
                        {
                            this.VISI_ListUI = Visibility.Visible;
                        }

                        // Rounds up: Total 31 with 15 rows per page leaves 31 % 15 = 1, so
                        // LastPage is 31 / 15 + 1 = 3; Total 30 gives exactly 2, and Total 0 gives
                        // 0.
                        if (this.Total % mListPageRow > 0) { this.LastPage = this.Total / mListPageRow + 1; }
                        else { this.LastPage = this.Total / mListPageRow; }

                        // Runs after LastPage is set so the slot visibility and the page-move row
                        // match the new page count.
                        getPageVisibility();
                    }
                    // This query sits inside the semaphore, so two quick page clicks assign
                    // Visitors one after the other instead of overlapping.
                    this.Visitors = await selectLogQuery_Postgre.GetTagVisitorLogDataListAsync(this.CurrentPage, mListPageRow, recvSearchMsg, dt, et, dateNow, 1, sortQuery
                            , this._mainWindowViewModel.user);
                
                



                if (token.IsCancellationRequested)
                {
                    return;
                }
            }
            catch (TaskCanceledException)
            {
                // Task가 취소된 경우를 처리
            }
            catch (Exception ex)
            {
                // 기타 예외 처리
                Console.WriteLine($"Error: {ex.Message}");
            }
            finally
            {
                // Release sits in finally, so the semaphore is always freed, even when a query
                // throws. If it were missed, every later load would wait forever.
                _semaphore.Release(); // 세마포어 해제
            }
        }

        //문자열 날짜 검증.
        private string IsValidDateFormatRetStr(string input)
        {
            // Parses with the current culture's rules and returns the date alone in yyyy-MM-dd
            // form, dropping any time part. An unparseable input returns an empty string, which
            // callers treat as invalid.
            DateTime parsedDate;
            if(DateTime.TryParse(input,out parsedDate))
            {
                return parsedDate.ToString("yyyy-MM-dd");
            }
            return "";
        }


        //페이지 버튼을 보이게 할지 말지. 버튼 숨김 보임
        public void getPageVisibility()
        {
            // When LastPage falls inside the current block, only LastPage % 5 slots are shown and
            // labelled upward from CurrentPage. With LastPage 8, group 2 and CurrentPage 6, three
            // slots show 6, 7 and 8. Otherwise all five show and their labels are left alone.
            // Callers that land mid-block write the labels again afterwards.
            if (this.LastPage < mPageBtnGroupCount*5)
            {
                if (this.LastPage % 5 == 1)
                {
                    //페이지 번호 버튼 1~5 
                    NumPageBtn1 = CurrentPage;
                    //페이지 번호 버튼 보임 여부 바인딩
                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Collapsed;
                    VISI_PageBtn3 = Visibility.Collapsed;
                    VISI_PageBtn4 = Visibility.Collapsed;
                    VISI_PageBtn5 = Visibility.Collapsed;
                }
                else if (this.LastPage % 5 == 2)
                {
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Visible;
                    VISI_PageBtn3 = Visibility.Collapsed;
                    VISI_PageBtn4 = Visibility.Collapsed;
                    VISI_PageBtn5 = Visibility.Collapsed;
                }
                else if (this.LastPage % 5 == 3)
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
                else if (this.LastPage % 5 == 4)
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
                VISI_PageBtn1 = Visibility.Visible;
                VISI_PageBtn2 = Visibility.Visible;
                VISI_PageBtn3 = Visibility.Visible;
                VISI_PageBtn4 = Visibility.Visible;
                VISI_PageBtn5 = Visibility.Visible;
            }

            // The first/previous/next/last row appears only when there is more than one page.
            if (this.LastPage > 1)
            {
                VISI_PageMove = Visibility.Visible;
            }
            else
            {
                VISI_PageMove = Visibility.Collapsed;
            }
        }

        //현재 페이지 값에 따라서 그에 알맞은 번호 페이지버튼 초기값 지정.
        private void InitializePageButtons(int currentPage)
        {
            // The remainder picks which slot CurrentPage occupies, so each block starts at a
            // multiple of five plus one. Page 8 has remainder 3, so the slots read 6 to 10 and
            // slot 3 is selected; page 10 has remainder 0, so the slots read 6 to 10 with slot 5
            // selected.
            int mod = currentPage % 5;

            if(mod == 1)
            {
                NumPageBtn1 = currentPage;
                NumPageBtn2 = currentPage + 1;
                NumPageBtn3 = currentPage + 2;
                NumPageBtn4 = currentPage + 3;
                NumPageBtn5 = currentPage + 4;
                IsCheckPageBtn1 = true;
            }
            else if(mod == 2)
            {
                NumPageBtn1= currentPage - 1;
                NumPageBtn2 = currentPage;
                NumPageBtn3 = currentPage + 1;
                NumPageBtn4 = currentPage + 2;
                NumPageBtn5 = currentPage + 3;
                IsCheckPageBtn2 = true;
            }
            else if(mod == 3)
            {
                NumPageBtn1 = currentPage - 2;
                NumPageBtn2 = currentPage - 1;
                NumPageBtn3 = currentPage;
                NumPageBtn4 = currentPage + 1;
                NumPageBtn5 = currentPage + 2;
                IsCheckPageBtn3 = true;
            }
            else if(mod == 4)
            {
                NumPageBtn1 = currentPage - 3;
                NumPageBtn2 = currentPage - 2;
                NumPageBtn3 = currentPage - 1;
                NumPageBtn4 = currentPage;
                NumPageBtn5 = currentPage + 1;
                IsCheckPageBtn4 = true;
            }
            else if(mod == 0)
            {
                NumPageBtn1 = currentPage-4;
                NumPageBtn2 = currentPage - 3;
                NumPageBtn3 = currentPage - 2;
                NumPageBtn4 = currentPage - 1;
                NumPageBtn5 = currentPage;
                IsCheckPageBtn5 = true;
            }
        }

        //검색 타 메소드 호출 시 리스트 페이지 초기화
        private void ListPaginationReset()
        {
            // Puts the bar back to slots 1 to 5 with slot 1 selected and empties sortQuery. The
            // sort flags are not cleared, so a column whose flag is still true sorts descending on
            // its next click.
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

        //정렬 플래그 초기화
        private void initSortingFlag()
        {
            // Called before every new sort choice so at most one column's flag remains true.
            VisitDateOrderByflag = false;
            VisitorNameOrderByflag = false;
            CompanyOrderByflag = false;
            PhoneOrderByflag = false;
            GateOrderByflag = false;
            GuardOrderByflag = false;
            VisitCauseOrderByflag = false;
            VehicleKindOrderByflag = false;
            VehicleNumberOrderByflag = false;
            InTimeOrderByflag = false;
            OutTimeOrderByflag = false;
            StickerOrderByflag = false;
            PpePayOrderByflag = false;
            PpeReturnOrderByflag = false;
        }

        internal async Task ShowSaveFileDialog_Excel(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // Refuses export when the last count reached one million rows, closing the progress
            // window after the error dialog; Total is whatever the last count query returned.
            if (Convert.ToInt64(this.Total) >= 1000000)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러" ,"Excel은 백만 개 이상의 로그를 저장할 수 없습니다.","");
                messageBoxWindow.ShowDialog();
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close() ;
                return;
            }
            // Without a stored search the method returns at once without opening the file dialog
            // or closing the progress window.
            if (recvStartTime != "" && recvEndTime != "")
            {
                // The invariant-culture timestamp keeps the suggested file name free of
                // locale-specific digits or separators.
                string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture);
                //파일 창 이름 설정
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "Excel 파일 (*.xlsx)|*.xlsx",
                    Title = "엑셀 파일 저장",
                    FileName = $"작업자안전_방문자 및 출입차량 로그_{timestamp}.xlsx"
                };


                if (saveFileDialog.ShowDialog() == true)
                {
                    logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                    // Uses the page query with the stored criteria and current sort, but passes 0
                    // where page loads pass 1; the returned collection is what gets written. The
                    // close button stays hidden while it runs, and this call is outside the try
                    // below.
                    ObservableCollection<VisitorDataObject> result = await selectLogQuery_Postgre.GetTagVisitorLogDataListAsync
                (CurrentPage, mListPageRow, recvSearchMsg, Convert.ToDateTime(recvStartTime), Convert.ToDateTime(recvEndTime), dateNow, 0, sortQuery,
               this._mainWindowViewModel.user);

                    // An empty or null result shows an error dialog and closes the progress window
                    // without creating a file.
                    if(result == null || result.Count == 0)
                    {
                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러" , "저장할 데이터가 존재하지 않습니다.", "");
                        messageBoxWindow.ShowDialog();
                        logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                       
                        return;
                    }
                    logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;
                    string filePath = saveFileDialog.FileName;

                    try
                    { 
                        // The file dialog has already returned the path, so an existing file there
                        // is overwritten. A false result means the loop saw isCancel before
                        // opening the file, so no file was written and the cancellation message is
                        // shown.
                        bool answer = await SaveToExcelAsync(result, filePath, logSaveLoadingWindowViewModel);

                        if(answer == true)
                        {
                            MessageBoxWindow messageBoxWindow = new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.", "");
                            messageBoxWindow.ShowDialog();
                        }
                        else
                        {
                            MessageBoxWindow messageBoxWindow = new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.", "");
                            messageBoxWindow.ShowDialog();
                        }
                        
                    }
                    catch
                    {
                        // Any exception from writing, for example a file held open elsewhere, ends
                        // here, and the progress window is still closed below.
                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러" , "로그파일 저장에 실패했습니다.", "");
                        messageBoxWindow.ShowDialog();
                        
                    }
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();

                }
                else
                {
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                    
                }
            }
        }

        //excel 저장 시작
        private async Task<bool> SaveToExcelAsync(ObservableCollection<VisitorDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // The whole workbook is built in memory on a thread-pool thread. Every change to the
            // progress view model goes through Dispatcher.Invoke because those properties are
            // bound to the loading window on the UI thread.
            return await Task.Run(() =>
            {
                IWorkbook workbook = new XSSFWorkbook();
                ISheet sheet = workbook.CreateSheet("LogData");

                // 헤더 생성
                IRow headerRow = sheet.CreateRow(0);
                // Header text order must match the cell indexes used for each data row below; both
                // run from column 0 to 14.
                string[] headers = { "No", "방문날짜", "성명", "회사/소속", "연락처", "GATE", "경비근무자", "방문목적", "차종",  "차량번호", "들어온 시간", "나간 시간", "스티커 부착","보호구 지급", "보호구 회수" };
                for (int i = 0; i < headers.Length; i++)
                {
                    ICell cell = headerRow.CreateCell(i);
                    cell.SetCellValue(headers[i]);
                }

                //데이터 입력
                for (int i = 0; i < logData.Count; i++)
                {
                    // Cancellation is checked before each row and returns false before the file is
                    // opened, so a cancelled export never creates or truncates the target file.
                    if (logSaveLoadingWindowViewModel.isCancel== true)
                    {
                        return false;
                    }
                    IRow dataRow = sheet.CreateRow(i + 1);
                    VisitorDataObject log = logData[i];

                    // The first column is the one-based position of the row in the exported list.
                    dataRow.CreateCell(0).SetCellValue(i + 1);
                    dataRow.CreateCell(1).SetCellValue(log.VisitDate);
                    dataRow.CreateCell(2).SetCellValue(log.VisitorName);
                    dataRow.CreateCell(3).SetCellValue(log.Company);
                    dataRow.CreateCell(4).SetCellValue(log.Phone);
                    dataRow.CreateCell(5).SetCellValue(log.VisitGate);
                    dataRow.CreateCell(6).SetCellValue(log.Guard);
                    dataRow.CreateCell(7).SetCellValue(log.VisitPurpose);
                    dataRow.CreateCell(8).SetCellValue(log.VehicleKind);
                    dataRow.CreateCell(9).SetCellValue(log.VehicleNumber);
                    dataRow.CreateCell(10).SetCellValue(log.InTime);
                    dataRow.CreateCell(11).SetCellValue(log.OutTime);
                    dataRow.CreateCell(12).SetCellValue(log.Phone_sticker_y);
                    dataRow.CreateCell(13).SetCellValue(log.Visit_ppe_pay_y);
                    dataRow.CreateCell(14).SetCellValue(log.Visit_ppe_rtr_y);
                    

                    // Whole-number percentage of rows written: with 200 rows, the 50th row gives
                    // 50 * 100.0 / 200 = 25.
                    int percent = (int)((i + 1) * 100.0 / logData.Count);

                    // Invoke waits for the UI thread on every row, so the row loop cannot run
                    // ahead of the progress updates.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        logSaveLoadingWindowViewModel.ProgressValue = percent;
                    });
                }

                // 셀 너비 지정
                sheet.SetColumnWidth(0, 2000);
                // NPOI column widths are in 1/256ths of a character width, so 6000 is roughly 23
                // characters and the 2000 used for the number column roughly 8.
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

                // Once the rows are done the close button is hidden again, so from here to the
                // file write isCancel is not checked.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                // 파일 저장
                using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    // FileMode.Create replaces any existing file at the chosen path; the workbook
                    // is serialised only after every row is in place.
                    workbook.Write(fileStream, false);
                }

                // 리소스 정리
                workbook.Close();

                return true;
            });
        }

        internal async Task ShowSaveFileDialog_CSV(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // Follows the same steps as the Excel export, with the same messages and
            // progress-window handling, but has no row limit before the file dialog.
            if (recvStartTime != "" && recvEndTime != "")
            {
                string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture);
                //파일 창 이름 설정
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "CSV 파일 (*.csv)|*.csv",
                    Title = "CSV 파일 저장",
                    FileName = $"작업자안전_방문자 및 출입차량 로그_{timestamp}.csv"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                    // Same query and arguments as the Excel export, including 0 in place of the 1
                    // used for page loads.
                    ObservableCollection<VisitorDataObject> result = await selectLogQuery_Postgre.GetTagVisitorLogDataListAsync
                (CurrentPage, mListPageRow, recvSearchMsg, Convert.ToDateTime(recvStartTime), Convert.ToDateTime(recvEndTime), dateNow, 0, sortQuery,
               this._mainWindowViewModel.user);

                    if (result == null || result.Count == 0)
                    {
                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.", "");
                        messageBoxWindow.ShowDialog();
                        logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();

                        return;
                    }
                    logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;
                    string filePath = saveFileDialog.FileName;

                    try
                    {
                        // False again means isCancel was seen before any file was written;
                        // exceptions from the write are caught below and reported in a dialog.
                        bool answer = await SaveToCsvAsync(result, filePath, logSaveLoadingWindowViewModel);

                        if (answer == true)
                        {
                            MessageBoxWindow messageBoxWindow = new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.", "");
                            messageBoxWindow.ShowDialog();
                        }
                        else
                        {
                            MessageBoxWindow messageBoxWindow = new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.", "");
                            messageBoxWindow.ShowDialog();
                        }

                    }
                    catch
                    {
                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.", "");
                        messageBoxWindow.ShowDialog();

                    }
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                }
                else
                {
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                }
            }
        }
        //CSV 파일 저장 시작
        private async Task<bool> SaveToCsvAsync(ObservableCollection<VisitorDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // The whole CSV text is assembled in a StringBuilder on a thread-pool thread and
            // written to disk in one call at the end.
            return await Task.Run(() =>
            {
                // StringBuilder를 사용하여 CSV 데이터 작성
                var csvBuilder = new System.Text.StringBuilder();

                // 헤더 추가
                csvBuilder.AppendLine("No,방문날짜,성명,회사/소속,연락처,GATE,경비근무자,방문목적,차종,차량번호,들어온 시간,나간 시간,스티커 부착,보호구 지급,보호구 회수");

                // 데이터 작성
                for (int i = 0; i < logData.Count; i++)
                {
                    // Returning false here happens before File.WriteAllText, so a cancelled export
                    // leaves no file at the target path.
                    if (logSaveLoadingWindowViewModel.isCancel == true)
                    {
                        return false;
                    }
                    var log = logData[i];
                    // Fields are joined with commas. A value that holds a comma, a quote or a
                    // line break is quoted so the columns of that row stay in place.
                    csvBuilder.AppendLine($"{i + 1},{CsvText.Field(log.VisitDate)},{CsvText.Field(log.VisitorName)},{CsvText.Field(log.Company)},{CsvText.Field(log.Phone)},{CsvText.Field(log.VisitGate)},{CsvText.Field(log.Guard)},{CsvText.Field(log.VisitPurpose)},{CsvText.Field(log.VehicleKind)},{CsvText.Field(log.VehicleNumber)},{CsvText.Field(log.InTime)},{CsvText.Field(log.OutTime)},{log.Phone_sticker_y},{log.Visit_ppe_pay_y},{log.Visit_ppe_rtr_y}");
                    // Same whole-number progress as the Excel export, pushed to the UI thread once
                    // per row.
                    int percent = (int)((i + 1) * 100.0 / logData.Count);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        logSaveLoadingWindowViewModel.ProgressValue = percent;
                    });
                }
                // After the last row the close button is hidden, and the text is then written in
                // one call using Encoding.UTF8, which puts a byte-order mark at the start of the
                // file.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                // CSV 파일 저장
                File.WriteAllText(filePath, csvBuilder.ToString(), System.Text.Encoding.UTF8);
                return true;
            });
        }
    }
}
