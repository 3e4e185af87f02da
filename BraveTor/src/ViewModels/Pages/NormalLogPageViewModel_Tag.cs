/*
 * Backs a WPF page that lists tag log records with date and MAC filters, column sorting, paging,
 * and Excel or CSV export of the searched results, all driven through commands and notifying
 * properties. A search validates the filters, copies them into the recv fields, resets paging and
 * calls LoadNormalLogDataAsync, which counts matching rows to derive LastPage and then fetches one
 * page of mListPageRow rows into NormalLogs. Paging commands, the page picker and column-header
 * sorting reuse those stored filters: they change CurrentPage or sortQuery and reload without
 * recounting. Five page buttons show one group of five page numbers at a time, kept in step by
 * getPageVisibility and InitializePageButtons. Exports work through a loading window's view model,
 * which receives this instance in Save_Click; the export methods drive its ProgressValue,
 * LoadingText and close button, and read its isCancel flag.
 */
using LiveChartsCore.Defaults;
using NPOI.HSSF.UserModel;
using NPOI.Util;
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
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace BraveTor.ViewModels.Pages
{
    /// <summary>
    /// Holds the filter text, the paging state and the sort state of one log page instance. All of
    /// it is read and written on the UI thread, except for the export loops, which run on a worker
    /// and reach the UI only through the Dispatcher.
    /// </summary>
    public class NormalLogPageViewModel_Tag : NotifyPropertyChanged
    {
        //로그
        private ObservableCollection<TagNormalLogDataObject> _NormalLogs = new ObservableCollection<TagNormalLogDataObject>();

        //날짜 필터
        private string _StartDate = DateTime.Now.ToString("yyyy-MM-dd");

        /// <summary>
        /// Both date filters start as today's date in yyyy-MM-dd, the same shape that
        /// IsValidDateFormatRetStr produces. A search or reset that runs before the user edits
        /// anything therefore covers just today.
        /// </summary>
        private string _EndDate = DateTime.Now.ToString("yyyy-MM-dd");
        //MAC 필터
        private string _MacSearch = "";
        /// <summary>
        /// Row count from the last count query. It sets LastPage and VISI_ListUI, and
        /// ShowSaveFileDialog_Excel compares it with the Excel row limit, so it describes the last
        /// search, not the filter text now on screen.
        /// </summary>
        private long _Total;

        /// <summary>
        /// Stays hidden until getPageVisibility finds more than one page.
        /// </summary>
        private Visibility _VISI_PageMove = Visibility.Hidden;

        //페이지 버튼
        private Visibility _visi_PageBtn1;

        private Visibility _visi_PageBtn2;
        private Visibility _visi_PageBtn3;
        private Visibility _visi_PageBtn4;
        private Visibility _visi_PageBtn5;
        /// <summary>
        /// Hidden until a count query returns at least one row, so the list area stays hidden
        /// before the first search.
        /// </summary>
        private Visibility _visi_ListUI = Visibility.Hidden;

        /// <summary>
        /// Marks which of the five page-button slots holds CurrentPage. The paging code sets only
        /// the flag it moves to; it never clears the previous one itself.
        /// </summary>
        private bool _isCheckPageBtn1 = true;
        private bool _isCheckPageBtn2 = false;
        private bool _isCheckPageBtn3 = false;
        private bool _isCheckPageBtn4 = false;
        private bool _isCheckPageBtn5 = false;

        /// <summary>
        /// Page numbers shown on the five buttons. The paging code keeps them as consecutive
        /// numbers in one group, for example 6 to 10 for group 2.
        /// </summary>
        private int _numPageBtn1 = 1;
        private int _numPageBtn2 = 2;
        private int _numPageBtn3 = 3;
        private int _numPageBtn4 = 4;
        private int _numPageBtn5 = 5;

        /// <summary>
        /// CurrentPage is 1-based. LastPage stays 0 until a count query runs, and it is 0 again
        /// after a search that matches nothing.
        /// </summary>
        private int _currentPage = 1;
        private int _lastPage = 0;

        /// <summary>
        /// One query object serves the count query, the page query and both exports.
        /// </summary>
        private SelectLogQuery_Postgre selectLogQuery_Postgre = new SelectLogQuery_Postgre();
        /// <summary>
        /// Rows per page. It is used for the LastPage arithmetic and is passed to every page and
        /// export query.
        /// </summary>
        private int mListPageRow = 30;
        /// <summary>
        /// Which block of five page buttons is shown, 1-based. Page p falls in group ceil(p / 5),
        /// so page 7 is in group 2, and group n covers pages 5n-4 to 5n. getPageVisibility compares
        /// LastPage against mPageBtnGroupCount * 5.
        /// </summary>
        public int mPageBtnGroupCount = 1;
        /// <summary>
        /// When true, the next LoadNormalLogDataAsync recounts rows and recomputes LastPage. Paging
        /// actions clear it and ListPaginationReset sets it again.
        /// </summary>
        public bool mTotalRefresh = true;

        /// <summary>
        /// Snapshot of the filters from the last accepted search. Empty start and end strings mean
        /// no search has been accepted yet, and both export methods check for that.
        /// </summary>
        private string recvStartTime = "";
        private string recvEndTime = "";
        private string recvSearchMac = "";
        /// <summary>
        /// Holds the current timestamp when the searched end date is today, and an empty string
        /// otherwise. It is passed to every count, page and export query.
        /// </summary>
        private string dateNow = "";
        /// <summary>
        /// Static, so one load at a time runs across every instance of this view model, not just
        /// this page.
        /// </summary>
        private static readonly System.Threading.SemaphoreSlim _semaphore = new System.Threading.SemaphoreSlim(1, 1);
        /// <summary>
        /// Replaced at the start of every LoadNormalLogDataAsync run.
        /// </summary>
        private System.Threading.CancellationTokenSource _cancellationTokenSource = new System.Threading.CancellationTokenSource();
        /// <summary>
        /// The ORDER BY fragment chosen by the last column-header click, passed as is to the page
        /// and export queries. It starts empty and becomes a single space after each new search.
        /// </summary>
        private string sortQuery = "";

        /// <summary>
        /// At most one of these flags is true, because every branch in ColumnHeader_Click clears
        /// them all first. A true flag means that column was last sorted ascending, so the next
        /// click on it sorts descending.
        /// </summary>
        private bool MacOrderByflag = false;
        private bool TimeOrderByflag = false;
        private bool GwMacOrderByflag = false;
        private bool LfIDOrderByflag = false;
        private bool TemperOrderByflag = false;
        private bool SeqOrderByflag = false;
        private bool ChannelOrderByflag = false;
        private bool GroupOrderByflag = false;
        private bool RssiOrderByflag = false;
        private bool TypeOrderByflag = false;
        private bool BatOrderByflag = false;
        private bool AccelOrderByflag = false;

        /// <summary>
        /// Gives the navigation target for CmdNavigateCommand and the user object passed to every
        /// query.
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;
        private NormalLogPage_Tag _normalLogPageTag;
        #region Property
        //로그
        public ObservableCollection<TagNormalLogDataObject> NormalLogs
        {
            get { return _NormalLogs; }
            // The setter replaces the whole collection and raises the change, and every load
            // assigns a fresh query result here rather than editing the existing list. That
            // notification is what makes the bound grid redraw.
            set { _NormalLogs = value; OnPropertyChanged("NormalLogs"); }
        }

        //날짜 필터
        public string StartDate
        {
            // Kept as free text bound to the filter box. It is only checked and normalized when a
            // search or save runs, through IsValidDateFormatRetStr.
            get => _StartDate;
            set
            {
                if (_StartDate != value)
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
                if (_EndDate != value)
                {
                    _EndDate = value;
                    OnPropertyChanged(nameof(EndDate));
                }
            }
        }

        //MAC 필터
        public string MacSearch
        {
            get => _MacSearch;
            set
            {
                if (_MacSearch != value)
                {
                    _MacSearch = value;
                    OnPropertyChanged(nameof(MacSearch));
                }
            }
        }

        //데이터 카운트
        public long Total
        {
            // A long, because the count query can exceed the int range. LastPage converts the
            // quotient back to int.
            get => _Total;
            set
            {
                if (_Total != value)
                {
                    _Total = value;
                    OnPropertyChanged(nameof(Total));
                }
            }
        }

        public Visibility VISI_PageMove
        {
            get { return _VISI_PageMove; }
            set
            {
                if (_VISI_PageMove != value)
                {
                    _VISI_PageMove = value;
                    OnPropertyChanged(nameof(VISI_PageMove));
                }
            }
        }

        /// <summary>
        /// These visibility setters raise change notifications even when the value is unchanged.
        /// getPageVisibility sets all five on every call.
        /// </summary>
        public Visibility VISI_PageBtn1
        {
            get { return _visi_PageBtn1; }
            set { _visi_PageBtn1 = value; OnPropertyChanged("VISI_PageBtn1"); }
        }

        public Visibility VISI_PageBtn2
        {
            get { return _visi_PageBtn2; }
            set { _visi_PageBtn2 = value; OnPropertyChanged("VISI_PageBtn2"); }
        }

        public Visibility VISI_PageBtn3
        {
            get { return _visi_PageBtn3; }
            set { _visi_PageBtn3 = value; OnPropertyChanged("VISI_PageBtn3"); }
        }

        public Visibility VISI_PageBtn4
        {
            get { return _visi_PageBtn4; }
            set { _visi_PageBtn4 = value; OnPropertyChanged("VISI_PageBtn4"); }
        }
          
        public Visibility VISI_PageBtn5
        {
            get { return _visi_PageBtn5; }
            set { _visi_PageBtn5 = value; OnPropertyChanged("VISI_PageBtn5"); }
        }

        public Visibility VISI_ListUI
        {
            get => _visi_ListUI;
            set { _visi_ListUI = value; OnPropertyChanged("VISI_ListUI"); }
        }

        /// <summary>
        /// The checked state is bound to the page buttons, and the paging code sets only the flag
        /// of the slot it moves to.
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
        /// No range check here. Search_Click case 1 clamps a typed page into 1..LastPage before
        /// loading, while ListPageChange and the paging buttons assign the page directly.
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
        /// Derived in LoadNormalLogDataAsync as ceil(Total / mListPageRow). It is only recomputed
        /// when mTotalRefresh is true.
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
        #endregion

        #region Command
        /// <summary>
        /// Command parameters arrive from the view as strings or objects and are turned into ints
        /// with Convert.ToInt32. Text that is not a number throws, while a null parameter becomes
        /// 0.
        /// </summary>
        public ICommand NavigationPageCommand { get; set; }
        public ICommand Save_Click_Command { get; set; }
        public ICommand Search_Click_Command { get; set; }
        public ICommand ColumnHeader_Click_Command { get; set; }
        public ICommand PageMove_Click_Command { get; set; }
        public ICommand ListPageChangeCommand { get; set; }

        /// <summary>
        /// Get-only because it is assigned once in the constructor. The other commands have public
        /// setters.
        /// </summary>
        public ICommand SearchResetCommand { get; }
        #endregion

        /// <summary>
        /// Only wires the commands and stores references here; nothing is loaded. The list stays
        /// empty until a search, a reset or a paging action that reaches LoadNormalLogDataAsync.
        /// </summary>
        public NormalLogPageViewModel_Tag(MainWindowViewModel mainWindowViewModel, NormalLogPage_Tag normalLogPageTag)
        {
            NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);
            Save_Click_Command = new RelayCommand(Save_Click);

            // The lambdas forward the raw parameter. Each handler switches on its number, so an
            // unknown value falls through with no effect, except in ColumnHeader_Click, which
            // still reloads.
            Search_Click_Command = new RelayCommand<string>((param) => Search_Click(param));
            ColumnHeader_Click_Command = new RelayCommand<string>((param) => ColumnHeader_Click(param));
            PageMove_Click_Command = new RelayCommand<string>((param) => PageMove_Click(param));
            ListPageChangeCommand = new RelayCommand<object>(param => ListPageChange(param));

            SearchResetCommand = new RelayCommand(CmdSearchReset);


            _mainWindowViewModel = mainWindowViewModel;
            _normalLogPageTag = normalLogPageTag;
        }
        
        /// <summary>
        /// Switches the main window's frame to the log history page. Parameter 0 is the only
        /// handled value; any other number does nothing.
        /// </summary>
        private void CmdNavigateCommand(object para)
        {
            switch (Convert.ToInt32(para))
            {
                case 0:
                    _mainWindowViewModel.FramePage = _mainWindowViewModel.logHistoryPage;
                    break;
            }
        }

        #region 로그파일 저장하기
        /// <summary>
        /// Checks the date boxes, then opens the loading window modally. The window's view model
        /// gets this instance, and the export methods below take that view model back to report
        /// progress.
        /// </summary>
        private void Save_Click()
        {
            // Normalizes the boxes to yyyy-MM-dd, or to empty when they do not parse. The export
            // itself still uses the recv fields from the last search, not these boxes.
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);
            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "올바르지 않은 형식의 날짜입니다.", "");
                messageBoxWindow.ShowDialog();
                return;
            }
            // ShowDialog blocks here until the loading window closes. Every path through the
            // export methods that reaches a result closes it through _logSaveLoadingWindow.
            LogSaveLoadingWindow logSaveLoadingWindow = new LogSaveLoadingWindow();
            LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel = new LogSaveLoadingWindowViewModel(this, logSaveLoadingWindow);
            logSaveLoadingWindow.DataContext = logSaveLoadingWindowViewModel;
            logSaveLoadingWindow.ShowDialog();
        }
        #endregion

        #region 엑셀로 로그파일 저장하기
        /// <summary>
        /// Asks for a target file, fetches the rows for the last search and writes them as .xlsx
        /// through SaveToExcelAsync. It reports success, cancellation or failure in a message box
        /// and closes the loading window on each of those paths.
        /// </summary>
        internal async Task ShowSaveFileDialog_Excel(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // An .xlsx sheet holds at most 1,048,576 rows. Total comes from the last search's
            // count, so a search of a million or more rows is refused before any file dialog
            // opens.
            if (Total >= 1000000)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "Excel은 백만 개 이상의 로그를 저장할 수 없습니다.", "");
                messageBoxWindow.ShowDialog();
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                return;
            }

            // Does nothing until a search has been accepted, since the query needs the stored
            // start and end dates.
            if (recvStartTime != "" && recvEndTime != "")
            {
                // The timestamp is formatted with InvariantCulture, so the suggested file name has
                // the same digits whatever the machine culture. The "yyyyMMdd_HHmmss" pattern
                // sorts by time.
                string currentTime = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = "Excel 파일 (*.xlsx)|*.xlsx",
                    Title = "엑셀 파일 저장",
                    FileName = "작업자안전_일반로그_" + currentTime + ".xlsx"
                };

                // ShowDialog returns a nullable bool, so a cancelled or closed dialog (false or
                // null) takes the else branch and just closes the loading window.
                if (saveFileDialog.ShowDialog() == true)
                {
                    logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                    // The close button stays hidden while the query runs, so the window cannot be
                    // closed mid-fetch.
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                    // Uses the same page, row count, filter, dateNow and sort as the list, but
                    // passes 0 in the argument where page loads pass 1. Which rows come back for
                    // that value is decided by the query class.
                    var logData = await selectLogQuery_Postgre.GetTagNormalLogDataListAsync(CurrentPage, mListPageRow, recvSearchMac, Convert.ToDateTime(recvStartTime), Convert.ToDateTime(recvEndTime), dateNow, 0, sortQuery, _mainWindowViewModel.user);

                    // Both null and an empty result end here with an error box, and no file is
                    // created.
                    if (logData == null || logData.Count == 0)
                    {
                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.", "");
                        messageBoxWindow.ShowDialog();
                        logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                        return;
                    }

                    // The close button is shown only while rows are being built, the one stretch
                    // where the save loop checks isCancel.
                    logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;
                    string filePath = saveFileDialog.FileName;

                    // Any exception from building or writing the workbook, such as a locked or
                    // read-only target file, lands in the catch. It becomes a failure message
                    // instead of propagating.
                    try
                    {
                        bool result = await SaveToExcelAsync(logData, filePath, logSaveLoadingWindowViewModel);
                        if (result)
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
                    // Closing here covers success, cancellation and failure alike, once the user
                    // has chosen a file.
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                }
                else
                {
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                }
            }
        }

        /// <summary>
        /// Builds an XSSF workbook with one header row and one row per record on a worker thread,
        /// then writes it to filePath. It returns false as soon as isCancel is seen, and true after
        /// the file is written.
        /// </summary>
        private async Task<bool> SaveToExcelAsync(ObservableCollection<TagNormalLogDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // Runs on the thread pool so the UI stays responsive. Any UI-bound property it touches
            // is set through the Dispatcher.
            return await Task.Run(() =>
            {
                var workbook = new XSSFWorkbook();
                var sheet = workbook.CreateSheet("LogData");

                //헤더
                var headerRow = sheet.CreateRow(0);
                // Fourteen headers, matching cells 0 to 13 below in the same order. Adding a
                // column means changing both this array and the cell writes.
                string[] headers = { "No", "id", "mac","time", "gwmac", "lf_id", "lf_rssi", "seq", "channel", "group", "rssi", "type", "bat", "accel"};
                for (int i = 0; i < headers.Length; i++)
                {
                    headerRow.CreateCell(i).SetCellValue(headers[i]);
                }

                //데이터
                for (int i = 0; i < logData.Count; i++)
                {
                    // Checked once per row. A cancel returns before the FileStream is opened, so a
                    // cancelled export leaves no file behind.
                    if (logSaveLoadingWindowViewModel.isCancel)
                    {
                        return false;
                    }
                    // Row 0 holds the header, so record i goes to row i + 1.
                    var row = sheet.CreateRow(i + 1);
                    var log = logData[i];

                    // The No column is a running 1-based position in this export, not a value from
                    // the record.
                    row.CreateCell(0).SetCellValue(i + 1);
                    row.CreateCell(1).SetCellValue(log.id);
                    row.CreateCell(2).SetCellValue(log.mac);
                    // Written as text in a fixed pattern, so Excel shows it as a string rather
                    // than a date cell.
                    row.CreateCell(3).SetCellValue(log.insert_date.ToString("yyyy-MM-dd HH:mm:ss"));
                    row.CreateCell(4).SetCellValue(log.gwmac);
                    row.CreateCell(5).SetCellValue(log.lf_id);
                    row.CreateCell(6).SetCellValue(log.lf_rssi);
                    row.CreateCell(7).SetCellValue(log.seq);
                    row.CreateCell(8).SetCellValue(log.channel);
                    row.CreateCell(9).SetCellValue(log.group);
                    row.CreateCell(10).SetCellValue(log.rssi);
                    row.CreateCell(11).SetCellValue(log.tag_type);
                    row.CreateCell(12).SetCellValue(log.bat);
                    row.CreateCell(13).SetCellValue(log.accel);

                    // Whole-number percent of rows done. With 7 rows, after the third row (i = 2)
                    // the value is (int)(300.0 / 7) = 42, and after the last row it is exactly
                    // 100.
                    int percent = (int)(((i + 1) * 100.0) / logData.Count);
                    // Invoke is synchronous, so the worker waits for the UI thread on every row
                    // before going on.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        logSaveLoadingWindowViewModel.ProgressValue = percent;
                    });
                }
                // POI widths are in 1/256 of a character width, so 2000 is about 7.8 characters
                // and 6000 about 23.
                sheet.SetColumnWidth(0, 2000);
                sheet.SetColumnWidth(1, 2000);
                sheet.SetColumnWidth(2, 6000);
                sheet.SetColumnWidth(3, 6000);
                sheet.SetColumnWidth(4, 6000);
                sheet.SetColumnWidth(5, 3000);
                sheet.SetColumnWidth(6, 3000);
                sheet.SetColumnWidth(7, 3000);
                sheet.SetColumnWidth(8, 3000);
                sheet.SetColumnWidth(9, 3000);
                sheet.SetColumnWidth(10, 3000);
                sheet.SetColumnWidth(11, 3000);
                sheet.SetColumnWidth(12, 2000);
                sheet.SetColumnWidth(13, 3000);

                // Hides the close button again before the write, since isCancel is no longer
                // checked from here on.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                // FileMode.Create overwrites an existing file of the same name, which matches the
                // overwrite prompt of the save dialog.
                using (var fileWirter = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(fileWirter, false);
                }

                // Closing the workbook after the stream is disposed releases NPOI's internal
                // resources. The return value true means the file was fully written.
                workbook.Close();
                return true;
            });
        }
        #endregion

        #region CSV로 로그파일 저장하기
        /// <summary>
        /// Same flow as ShowSaveFileDialog_Excel, but it writes CSV through SaveToCsvAsync. It has
        /// no row limit, so it runs whatever Total is.
        /// </summary>
        internal async Task ShowSaveFileDialog_CSV(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            if (recvStartTime != "" && recvEndTime != "")
            {
                string currentTime = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
                Microsoft.Win32.SaveFileDialog savFileDialog = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = "CSV 파일 (*.csv)|*.csv",
                    Title = "CSV 파일 저장",
                    FileName = "작업자안전_일반로그_" + currentTime + ".csv"
                };

                // A cancelled dialog only closes the loading window.
                if (savFileDialog.ShowDialog() == true)
                {
                    logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                    // Same arguments as the Excel export, so both formats hold the same rows in
                    // the same order.
                    var logData = await selectLogQuery_Postgre.GetTagNormalLogDataListAsync(CurrentPage, mListPageRow, recvSearchMac, Convert.ToDateTime(recvStartTime), Convert.ToDateTime(recvEndTime), dateNow, 0, sortQuery, _mainWindowViewModel.user);

                    if (logData == null || logData.Count == 0)
                    {
                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.", "");
                        messageBoxWindow.ShowDialog();
                        logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                        return;
                    }

                    logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;
                    string filePath = savFileDialog.FileName;

                    try
                    {
                        bool result = await SaveToCsvAsync(logData, filePath, logSaveLoadingWindowViewModel);
                        if (result)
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

        /// <summary>
        /// Builds the whole CSV text in memory on a worker thread and writes it in one call at the
        /// end. A cancel returns false before anything touches the disk.
        /// </summary>
        private async Task<bool> SaveToCsvAsync(ObservableCollection<TagNormalLogDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            return await Task.Run(() =>
            {
                var csvBuilder = new StringBuilder();
                // Same column order as the Excel header, with the lf names written without
                // underscores.
                string headerLine = "no,id,mac,time,gwmac,lfid,lfrssi,seq,channel,group,rssi,type,bat,accel";
                csvBuilder.AppendLine(headerLine);

                for (int i = 0; i < logData.Count; i++)
                {
                    // Checked once per row, the same as the Excel loop.
                    if (logSaveLoadingWindowViewModel.isCancel)
                    {
                        return false;
                    }

                    var log = logData[i];

                    // Fields are joined with bare commas and no quoting. The values go in as
                    // written by string interpolation, with the time in the same fixed pattern as
                    // the Excel export.
                    string line = $"{i + 1}," +
                                    $"{log.id}," +
                                    $"{log.mac}," +
                                    $"{log.insert_date.ToString("yyyy-MM-dd HH:mm:ss")}," +
                                    $"{log.gwmac}," +
                                    $"{log.lf_id}," +
                                    $"{log.lf_rssi}," +
                                    $"{log.seq}," +
                                    $"{log.channel}," +
                                    $"{log.group}," +
                                    $"{log.rssi}," +
                                    $"{log.tag_type}," +
                                    $"{log.bat}," +
                                    $"{log.accel}";

                    csvBuilder.AppendLine(line);

                    // Same percent arithmetic as the Excel loop, so both exports report progress
                    // the same way.
                    int percent = (int)(((i + 1) * 100.0) / logData.Count);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        logSaveLoadingWindowViewModel.ProgressValue = percent;
                    });
                }

                // Marks the final write as not cancellable, because isCancel is no longer read
                // after the loop.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                // Encoding.UTF8 makes File.WriteAllText write a byte-order mark before the text,
                // and the file is created or overwritten in one call.
                File.WriteAllText(filePath, csvBuilder.ToString(), Encoding.UTF8);
                return true;
            });
        }
        #endregion

        #region 날짜 형식 변환
        //날짜형식 YYYY-MM-DD로 바로 넘겨줌
        private string IsValidDateFormatRetStr(string input)
        {
            // Any text that DateTime.TryParse accepts in the current culture, with or without a
            // time, comes back as yyyy-MM-dd with the time dropped. Text that does not parse comes
            // back as an empty string, which the callers test with IsNullOrWhiteSpace.
            if (DateTime.TryParse(input, out DateTime result))
            {
                return result.ToString("yyyy-MM-dd");
            }
            else
            {
                return "";
            }
        }
        #endregion

        #region 리스트 페이지 넘길 때 전량을 다시 계산할 것인지 검증 후 새로고침
        /// <summary>
        /// Case 0 runs a fresh search. Case 1 jumps to the page number typed into CurrentPage: it
        /// fetches that page directly with the stored filters and sort, realigns the page buttons,
        /// and leaves Total and LastPage as they are.
        /// </summary>
        private async void Search_Click(string param)
        {
            switch (Convert.ToInt32(param))
            {
                case 0:
                    // searchNormalLog is async void and is not awaited, so this handler returns
                    // before the search ends.
                    searchNormalLog();
                    break;
                case 1:
                    // Clamps the typed page into 1..LastPage. Because of the else-if, a LastPage
                    // of 0 clamps any positive page to 0 and the lower bound is not applied.
                    if (CurrentPage > LastPage)
                    {
                        CurrentPage = LastPage;
                    }
                    else if (CurrentPage <= 0)
                    {
                        CurrentPage = 1;
                    }
                    // An empty list means no search has produced rows, so there are no stored
                    // filters worth querying. The fetch is skipped, but the page buttons are still
                    // updated below.
                    if (NormalLogs.Count > 0)
                    {
                        DateTime startDate = Convert.ToDateTime(recvStartTime);
                        DateTime endDate = Convert.ToDateTime(recvEndTime);
                        NormalLogs = await selectLogQuery_Postgre.GetTagNormalLogDataListAsync(CurrentPage, mListPageRow, recvSearchMac, startDate, endDate, dateNow, 1, sortQuery, _mainWindowViewModel.user);
                    }

                    // Integer ceiling of CurrentPage / 5. Page 10 gives 10 / 5 = 2, and page 7
                    // gives 7 / 5 + 1 = 2.
                    if ((CurrentPage % 5) == 0)
                    {
                        mPageBtnGroupCount = CurrentPage / 5;
                    }
                    else
                    {
                        mPageBtnGroupCount = (CurrentPage / 5) + 1;
                    }

                    // getPageVisibility runs first and may write numbers based on CurrentPage;
                    // InitializePageButtons then overwrites them so the typed page sits in its
                    // slot, for example page 7 showing 6 to 10 with button 2 checked.
                    getPageVisibility();
                    InitializePageButtons(CurrentPage);
                    break;
            }
        }

        /// <summary>
        /// Puts both dates back to today, clears the MAC filter and searches, so the list shows all
        /// of today's records.
        /// </summary>
        private void CmdSearchReset()
        {
            StartDate = DateTime.Now.ToString("yyyy-MM-dd");
            EndDate = DateTime.Now.ToString("yyyy-MM-dd");
            MacSearch = "";
            searchNormalLog();
        }

        /// <summary>
        /// Validates the filter boxes, stores them as the active search, resets paging and sorting,
        /// then loads the first page with a fresh count. An invalid or future date shows an error
        /// and leaves the previous results and stored filters as they are.
        /// </summary>
        private async void searchNormalLog()
        {
            // Writing the normalized values back also updates the boxes on screen, so after a
            // search they always show yyyy-MM-dd.
            StartDate = IsValidDateFormatRetStr(StartDate);
            EndDate = IsValidDateFormatRetStr(EndDate);
            if (string.IsNullOrWhiteSpace(StartDate) || string.IsNullOrWhiteSpace(EndDate))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "시작날짜 또는 종료날짜를 확인해주세요.", "");
                messageBoxWindow.ShowDialog();
                return;
            }

            // EndDate parses to midnight of that day, so today always passes, since midnight is
            // earlier than now, while any later day fails.
            if (Convert.ToDateTime(EndDate) > DateTime.Now)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "오늘날짜보다 이후의 로그는 검색 할 수 없습니다.", "");
                messageBoxWindow.ShowDialog();
                return;
            }

            // The accepted filter is copied here so that paging, sorting and exports use the last
            // searched values, not whatever has since been typed into the filter boxes.
            recvStartTime = StartDate;
            recvEndTime = EndDate;
            recvSearchMac = MacSearch;

            // Only when the end date is today does dateNow get the search moment. The later page
            // loads and exports then reuse that same moment instead of reading the clock again.
            if (EndDate == DateTime.Now.ToString("yyyy-MM-dd"))
            {
                dateNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                dateNow = "";
            }

            // Must run before the load: it sets CurrentPage to 1 and mTotalRefresh to true, which
            // makes LoadNormalLogDataAsync recount rows and recompute LastPage.
            ListPaginationReset();
            await LoadNormalLogDataAsync();
        }
        #endregion

        #region DataGrid 헤더 클릭 시 오름차순, 내림차순 정렬하기
        /// <summary>
        /// Cycles the clicked column between ascending and descending order, then refetches the
        /// current page with the new order. Clicking a different column always starts with
        /// ascending order, because every branch clears all flags first.
        /// </summary>
        private async void ColumnHeader_Click(string param)
        {
            switch (Convert.ToInt32(param))
            {
                // Pattern for every case: if the flag is off, clear all flags, turn this one on
                // and sort ascending. If it is on, clear all flags, which leaves this one off, and
                // sort descending. So clicks go asc, desc, asc, and so on.
                case 1:
                    if (!MacOrderByflag)
                    {
                        initSortingFlag();
                        MacOrderByflag = true;
                        sortQuery = " mac asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = "mac desc, ";
                    }
                    break;
                case 2:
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
                case 3:
                    if (!GwMacOrderByflag)
                    {
                        initSortingFlag();
                        GwMacOrderByflag = true;
                        sortQuery = " gwmac asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " gwmac desc, ";
                    }
                    break;
                case 4:
                    if (!LfIDOrderByflag)
                    {
                        initSortingFlag();
                        LfIDOrderByflag = true;
                        sortQuery = " lf_id asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " lf_id desc, ";
                    }
                    break;
                case 5:
                    if (!TemperOrderByflag)
                    {
                        initSortingFlag();
                        TemperOrderByflag = true;
                        sortQuery = " temper asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " temper desc, ";
                    }
                    break;
                case 6:
                    if (!SeqOrderByflag)
                    {
                        initSortingFlag();
                        SeqOrderByflag = true;
                        sortQuery = " seq_current asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " seq_current desc, ";
                    }
                    break;
                case 7:
                    if (!ChannelOrderByflag)
                    {
                        initSortingFlag();
                        ChannelOrderByflag = true;
                        sortQuery = " ch asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " ch desc, ";
                    }
                    break;
                case 8:
                    if (!GroupOrderByflag)
                    {
                        initSortingFlag();
                        GroupOrderByflag = true;
                        sortQuery = " grp asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " grp desc, ";
                    }
                    break;
                case 9:
                    if (!RssiOrderByflag)
                    {
                        initSortingFlag();
                        RssiOrderByflag = true;
                        sortQuery = " rssi asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " rssi desc, ";
                    }
                    break;
                case 10:
                    if (!TypeOrderByflag)
                    {
                        initSortingFlag();
                        TypeOrderByflag = true;
                        sortQuery = " tag_type asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " tag_type desc, ";
                    }
                    break;
                case 11:
                    if (!BatOrderByflag)
                    {
                        initSortingFlag();
                        BatOrderByflag = true;
                        sortQuery = " bat asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " bat desc, ";
                    }
                    break;
                case 12:
                    if (!AccelOrderByflag)
                    {
                        initSortingFlag();
                        AccelOrderByflag = true;
                        sortQuery = " accel asc, ";
                    }
                    else
                    {
                        initSortingFlag();
                        sortQuery = " accel desc, ";
                    }
                    break;
                default:
                    break;
            }

            // Refetches only when a search has filled the list. The page number, count and buttons
            // stay as they are, because sorting does not change which rows match. A sort chosen
            // before any search is discarded when the search resets sortQuery.
            if (NormalLogs.Count > 0)
            {
                DateTime startDate = Convert.ToDateTime(recvStartTime);
                DateTime endDate = Convert.ToDateTime(recvEndTime);
                NormalLogs = await selectLogQuery_Postgre.GetTagNormalLogDataListAsync(CurrentPage, mListPageRow, recvSearchMac, startDate, endDate, dateNow, 1, sortQuery, _mainWindowViewModel.user);
            }
        }
        #endregion

        #region 페이지 이동버튼 이벤트처리
        /// <summary>
        /// Handles first, previous, next and last. Each case moves CurrentPage and realigns the
        /// five buttons, then falls through to one reload with mTotalRefresh off. A move that is
        /// not possible, or an unknown parameter, returns before any reload.
        /// </summary>
        private async void PageMove_Click(string param)
        {
            switch (Convert.ToInt32(param))
            {
                case 1: //맨처음 페이지로 가기
                    // Already on page 1 means nothing to reload.
                    if (CurrentPage == 1)
                    {
                        return;
                    }

                    // Goes back to group 1, showing buttons 1 to 5 with the first one checked.
                    CurrentPage = 1;
                    mPageBtnGroupCount = 1;
                    getPageVisibility();
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    NumPageBtn4 = CurrentPage + 3;
                    NumPageBtn5 = CurrentPage + 4;
                    IsCheckPageBtn1 = true;
                    break;

                case 2: //이전 페이지로 가기
                    if (CurrentPage == 1)
                    {
                        return;
                    }

                    // From the first slot, going back crosses into the previous group. With
                    // CurrentPage 6, it becomes page 5, the group drops from 2 to 1, and the
                    // buttons show 1 to 5 with button 5 checked.
                    if (IsCheckPageBtn1)
                    {
                        IsCheckPageBtn5 = true;
                        CurrentPage -= 1;
                        mPageBtnGroupCount--;
                        getPageVisibility();
                        NumPageBtn5 = CurrentPage;
                        NumPageBtn4 = CurrentPage - 1;
                        NumPageBtn3 = CurrentPage - 2;
                        NumPageBtn2 = CurrentPage - 3;
                        NumPageBtn1 = CurrentPage - 4;
                    }
                    else if (IsCheckPageBtn2)
                    {
                        // Within a group, going back only moves the checked slot one place left.
                        // The numbers on the buttons stay the same.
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
                    break;

                case 3: //다음 페이지로 가기
                    // On the last page nothing happens. This also matches when LastPage is 0 and
                    // CurrentPage has been clamped to 0.
                    if (CurrentPage == LastPage)
                    {
                        return;
                    }

                    // Within a group, going forward only moves the checked slot one place right.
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
                        // From the fifth slot, going forward crosses into the next group. With
                        // CurrentPage 5, it becomes page 6, the group goes from 1 to 2, and after
                        // getPageVisibility the buttons show 6 to 10 with button 1 checked.
                        IsCheckPageBtn1 = true;
                        CurrentPage += 1;
                        mPageBtnGroupCount++;
                        getPageVisibility();
                        NumPageBtn1 = CurrentPage;
                        NumPageBtn2 = CurrentPage + 1;
                        NumPageBtn3 = CurrentPage + 2;
                        NumPageBtn4 = CurrentPage + 3;
                        NumPageBtn5 = CurrentPage + 4;
                    }
                    break;

                case 4: //마지막 페이지로 가기
                    if (CurrentPage == LastPage)
                    {
                        return;
                    }

                    // Jumps to the last page. The group count is set to LastPage / 5 + 1, and
                    // getPageVisibility runs only when there is more than one group's worth of
                    // pages.
                    CurrentPage = LastPage;
                    mPageBtnGroupCount = (LastPage / 5) + 1;
                    if (LastPage > 5)
                    {
                        getPageVisibility();
                    }

                    // The rightmost visible button gets the last page and the buttons to its left
                    // count down. With LastPage 12, the group is 3 and getPageVisibility shows two
                    // buttons; this branch chain then sets button 2 to 12 and button 1 to 11, with
                    // button 2 checked.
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

                    break;

                default:
                    return;
            }

            // Paging never changes the match count, so the reload skips the count query.
            mTotalRefresh = false;
            await LoadNormalLogDataAsync();
        }
        #endregion

        #region 리스트 페이지 변경
        /// <summary>
        /// Jumps to the page chosen in the page picker. A selected index of -1, meaning no
        /// selection, is ignored. The index is used as the page number as it stands, and the page
        /// buttons are not realigned here.
        /// </summary>
        private async void ListPageChange(object param)
        {
            var selectedIndex = Convert.ToInt32(param);
            // A selection control reports -1 when its selection is cleared, which must not trigger
            // a load.
            if (selectedIndex > -1)
            {
                CurrentPage = selectedIndex;

                // Clearing mTotalRefresh reuses the current Total and LastPage. It stays false
                // until the next search resets paging.
                mTotalRefresh = false;
                await LoadNormalLogDataAsync();
            }
        }
        #endregion

        #region 쿼리로 로그데이터 가져오기
        /// <summary>
        /// Fetches the current page for the stored filters. When mTotalRefresh is set, it first
        /// recounts rows and refreshes LastPage, VISI_ListUI and the page buttons. Errors are
        /// swallowed here, so the async void callers never see them and the previous list stays on
        /// screen.
        /// </summary>
        private async Task LoadNormalLogDataAsync()
        {
            // A load requested while another is running waits for it, so the last requested page
            // is the one shown.
            await _semaphore.WaitAsync();

            try
            {
                // Cancels the source used by the previous load and makes a new one. The token is
                // only checked after the page query returns, and it is not passed to the query
                // calls.
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource = new System.Threading.CancellationTokenSource();
                var token = _cancellationTokenSource.Token;

                // Parses the stored yyyy-MM-dd strings. If no search has been accepted yet they
                // are empty, Convert.ToDateTime throws, and the generic catch handles it.
                DateTime startDate = Convert.ToDateTime(recvStartTime);
                DateTime endDate = Convert.ToDateTime(recvEndTime);

                // The count and the derived UI are recomputed only for a new search. Paging and
                // page jumps reuse the existing values.
                if (mTotalRefresh)
                {
                    // Receives CurrentPage and mListPageRow like the page query, but its result is
                    // treated as the total number of matching rows.
                    Total = await selectLogQuery_Postgre.GetTagNormalLogCountDataListAsync(CurrentPage, mListPageRow, recvSearchMac, startDate, endDate, dateNow, _mainWindowViewModel.user);
                    if (Total < 1)
                    {
                        VISI_ListUI = Visibility.Hidden;
                    }
                    else
                    {
                        VISI_ListUI = Visibility.Visible;
                    }

                    // Ceiling division. For example, Total 61 with 30 rows per page gives 61 / 30
                    // = 2, and the remainder 1 adds a page, so 3 pages; Total 60 gives exactly 2
                    // pages; Total 0 gives 0 pages.
                    if (Total % mListPageRow > 0)
                    {
                        LastPage = Convert.ToInt32(Total / mListPageRow) + 1;
                    }
                    else
                    {
                        LastPage = Convert.ToInt32(Total / mListPageRow);
                    }
                    // Runs after LastPage is updated, because the button count depends on it.
                    getPageVisibility();
                }

                // Each call replaces NormalLogs with the query result, which raises the change for
                // the grid.
                NormalLogs = await selectLogQuery_Postgre.GetTagNormalLogDataListAsync(CurrentPage, mListPageRow, recvSearchMac, startDate, endDate, dateNow, 1, sortQuery, _mainWindowViewModel.user);

                // Checked after the assignment, so at this point it can only skip what follows,
                // and nothing follows inside the try.
                if (token.IsCancellationRequested)
                {
                    return;
                }
            }
            catch (TaskCanceledException)
            {
                return;
            }
            catch (Exception ex)
            {
                // Any other failure is only written to the console. The list keeps its previous
                // contents and the method returns normally.
                Console.WriteLine("Error: " + ex.Message);
                return;
            }
            finally
            {
                // The release runs on success, on cancellation and on error alike, so a failed
                // query cannot block later loads.
                _semaphore.Release();
            }
        }
        #endregion



        #region 리스트페이지 버튼 관련 제어
        /// <summary>
        /// 페이지버튼 ui제어
        /// </summary>
        public void getPageVisibility()
        {
            // Shows only as many buttons as the last group needs. When the last page falls inside
            // the current group, the number of visible buttons is LastPage % 5, counted from
            // CurrentPage. For example, LastPage 3 in group 1 with CurrentPage 1 shows buttons 1
            // to 3. Otherwise all five are shown and the numbers are left as they are.
            if (LastPage < mPageBtnGroupCount * 5)
            {
                // LastPage % 5 is used here, not the page count within the group, so the count of
                // visible buttons is right only when the last group is being shown.
                if (LastPage % 5 == 1)
                {
                    NumPageBtn1 = CurrentPage;
                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Hidden;
                    VISI_PageBtn3 = Visibility.Hidden;
                    VISI_PageBtn4 = Visibility.Hidden;
                    VISI_PageBtn5 = Visibility.Hidden;
                }
                else if (LastPage % 5 == 2)
                {
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Visible;
                    VISI_PageBtn3 = Visibility.Hidden;
                    VISI_PageBtn4 = Visibility.Hidden;
                    VISI_PageBtn5 = Visibility.Hidden;
                }
                else if (LastPage % 5 == 3)
                {
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Visible;
                    VISI_PageBtn3 = Visibility.Visible;
                    VISI_PageBtn4 = Visibility.Hidden;
                    VISI_PageBtn5 = Visibility.Hidden;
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
                    VISI_PageBtn5 = Visibility.Hidden;
                }
                else
                {
                    // A LastPage that is a multiple of five, including 0, lands here and shows all
                    // five buttons numbered from CurrentPage.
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
                // The last page lies beyond this group, so every button is needed. The numbers are
                // left for the caller to set.
                VISI_PageBtn1 = Visibility.Visible;
                VISI_PageBtn2 = Visibility.Visible;
                VISI_PageBtn3 = Visibility.Visible;
                VISI_PageBtn4 = Visibility.Visible;
                VISI_PageBtn5 = Visibility.Visible;
            }

            //이동 버튼 제어
            if (LastPage > 1)
            {
                // The first, previous, next and last buttons appear only when there is more than
                // one page.
                VISI_PageMove = Visibility.Visible;
            }
            else
            {
                VISI_PageMove = Visibility.Hidden;
            }
        }

        /// <summary>
        /// 리스트페이지 버튼 초기화
        /// </summary>
        /// <param name="currentPage"></param>
        private void InitializePageButtons(int currentPage)
        {
            // Places currentPage in the slot given by its position within its group of five, and
            // numbers the other slots around it. For example, page 8 has mod 3 and shows 6 to 10
            // with button 3 checked. Page 10 has mod 0 and shows 6 to 10 with button 5 checked.
            int mod = currentPage % 5;

            // Page 1, 6, 11 and so on start a group, so the buttons count up from currentPage.
            if (mod == 1)
            {
                NumPageBtn1 = currentPage;
                NumPageBtn2 = currentPage + 1;
                NumPageBtn3 = currentPage + 2;
                NumPageBtn4 = currentPage + 3;
                NumPageBtn5 = currentPage + 4;
                IsCheckPageBtn1 = true;
            }
            else if (mod == 2)
            {
                NumPageBtn1 = currentPage - 1;
                NumPageBtn2 = currentPage;
                NumPageBtn3 = currentPage + 1;
                NumPageBtn4 = currentPage + 2;
                NumPageBtn5 = currentPage + 3;
                IsCheckPageBtn2 = true;
            }
            else if (mod == 3)
            {
                NumPageBtn1 = currentPage - 2;
                NumPageBtn2 = currentPage - 1;
                NumPageBtn3 = currentPage;
                NumPageBtn4 = currentPage + 1;
                NumPageBtn5 = currentPage + 2;
                IsCheckPageBtn3 = true;
            }
            else if (mod == 4)
            {
                NumPageBtn1 = currentPage - 3;
                NumPageBtn2 = currentPage - 2;
                NumPageBtn3 = currentPage - 1;
                NumPageBtn4 = currentPage;
                NumPageBtn5 = currentPage + 1;
                IsCheckPageBtn4 = true;
            }
            else if (mod == 0)
            {
                // A remainder of 0 means the page ends a group, such as 5, 10 or 15, so it sits in
                // the fifth slot.
                NumPageBtn1 = currentPage - 4;
                NumPageBtn2 = currentPage - 3;
                NumPageBtn3 = currentPage - 2;
                NumPageBtn4 = currentPage - 1;
                NumPageBtn5 = currentPage;
                IsCheckPageBtn5 = true;
            }
        }

        /// <summary>
        /// 리스트 첫번째페이지로 초기화하기
        /// </summary>
        private void ListPaginationReset()
        {
            // Returns the buttons, group and page to the state of a fresh list: buttons 1 to 5,
            // group 1, page 1.
            NumPageBtn1 = 1;
            NumPageBtn2 = 2;
            NumPageBtn3 = 3;
            NumPageBtn4 = 4;
            NumPageBtn5 = 5;
            mPageBtnGroupCount = 1;
            // Setting CurrentPage to 1 here is what makes the load after a search always start on
            // the first page.
            CurrentPage = 1;

            //혹시 몰라서 리스트페이지 초기화할때 정렬도 초기화 해줌 
            sortQuery = " ";

            IsCheckPageBtn1 = true;
            // Makes the next LoadNormalLogDataAsync recount rows, so Total, LastPage and the
            // button visibility match the new filters.
            mTotalRefresh = true;
        }
        #endregion

        /// <summary>
        /// 리스트 정렬 flage false로 초기화
        /// </summary>
        private void initSortingFlag()
        {
            // Clears every column's ascending flag. Each sort branch calls this before setting its
            // own flag, so no two columns ever keep a flag at once.
            MacOrderByflag = false;
            TimeOrderByflag = false;
            GwMacOrderByflag = false;
            LfIDOrderByflag = false;
            TemperOrderByflag = false;
            SeqOrderByflag = false;
            ChannelOrderByflag = false;
            GroupOrderByflag = false;
            RssiOrderByflag = false;
            TypeOrderByflag = false;
            BatOrderByflag = false;
            AccelOrderByflag = false;
        }

    }
}
