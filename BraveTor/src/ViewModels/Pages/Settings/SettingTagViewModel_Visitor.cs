/*
 * Backs a visitor management page: it lists rows of the ds_visitor table a page at a time, filters
 * and sorts them, creates, edits and deletes visitors after validating the form, and exports the
 * filtered list to Excel or CSV. Loading runs PageClear, resetSectionAndDept and then GetVisitors,
 * which builds SQL from the search boxes, sortQuery and CurrentPage and hands the rows to
 * SetVisitors to fill the bound collection. Paging state is shared by CurrentPage, LastPage,
 * mPageBtnGroupCount, the five NumPageBtn/IsCheckPageBtn/VISI_PageBtn triples and mTotalRefresh.
 * The count query runs only while mTotalRefresh is true, so ListPaginationReset must precede any
 * reload whose total may have changed. SelectedVisitor decides whether a save inserts or updates.
 */
using HtmlAgilityPack;
using LiveChartsCore.Defaults;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.Content.Objects;
using BraveTor.Commons;
using BraveTor.Connections;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using BraveTor.Views;
using BraveTor.Views.Pages.Settings;
using BraveTor.Views.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Xps;
using static BraveTor.Connections.SOLDERAQueryClient;

namespace BraveTor.ViewModels.Pages.Settings
{
    /// <summary>
    /// Page view model whose settable properties each store a backing field and then raise
    /// OnPropertyChanged from NotifyPropertyChanged, so a bound view refreshes after every
    /// assignment, even one that writes the same value again. Commands are wired in the
    /// constructor, and most handlers end by awaiting GetVisitors so the grid reflects the latest
    /// database state.
    /// </summary>
    internal class SettingTagViewModel_Visitor : NotifyPropertyChanged
    {
        #region << SET PROPERTIES >>

        /// <summary>
        /// Visibility of the first of five numbered page buttons; getPageVisibility sets all five
        /// together, hiding the tail buttons when the last group of pages has fewer than five
        /// entries.
        /// </summary>
        public Visibility VISI_PageBtn1
        {
            get { return _visi_PageBtn1; }
            set
            {
                _visi_PageBtn1 = value;
                OnPropertyChanged(nameof(VISI_PageBtn1));
            }
        }
        public Visibility VISI_PageBtn2
        {
            get { return _visi_PageBtn2; }
            set
            {
                _visi_PageBtn2 = value;
                OnPropertyChanged(nameof(VISI_PageBtn2));
            }
        }
        public Visibility VISI_PageBtn3
        {
            get { return _visi_PageBtn3; }
            set
            {
                _visi_PageBtn3 = value;
                OnPropertyChanged(nameof(VISI_PageBtn3));
            }
        }
        public Visibility VISI_PageBtn4
        {
            get { return _visi_PageBtn4; }
            set
            {
                _visi_PageBtn4 = value;
                OnPropertyChanged(nameof(VISI_PageBtn4));
            }
        }
        public Visibility VISI_PageBtn5
        {
            get { return _visi_PageBtn5; }
            set
            {
                _visi_PageBtn5 = value;
                OnPropertyChanged(nameof(VISI_PageBtn5));
            }
        }



        /// <summary>
        /// Checked state of the first page button. The if-else chains in CmdListPageControl test
        /// these flags in order 1 to 5 and act on the first true one, treating it as the position
        /// of CurrentPage inside the visible group of five.
        /// </summary>
        public bool IsCheckPageBtn1
        {
            get { return _isCheckPageBtn1; }
            set
            {
                _isCheckPageBtn1 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn1));
            }
        }
        public bool IsCheckPageBtn2
        {
            get { return _isCheckPageBtn2; }
            set
            {
                _isCheckPageBtn2 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn2));
            }
        }
        public bool IsCheckPageBtn3
        {
            get { return _isCheckPageBtn3; }
            set
            {
                _isCheckPageBtn3 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn3));
            }
        }
        public bool IsCheckPageBtn4
        {
            get { return _isCheckPageBtn4; }
            set
            {
                _isCheckPageBtn4 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn4));
            }
        }
        public bool IsCheckPageBtn5
        {
            get { return _isCheckPageBtn5; }
            set
            {
                _isCheckPageBtn5 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn5));
            }
        }

        /// <summary>
        /// Page number shown on the first button. CmdListPageControl and getPageVisibility rewrite
        /// all five labels whenever the visible group shifts, for example to 6 through 10 when
        /// paging forward past page 5.
        /// </summary>
        public int NumPageBtn1
        {
            get { return _numPageBtn1; }
            set
            {
                _numPageBtn1 = value;
                OnPropertyChanged(nameof(NumPageBtn1));
            }
        }
        public int NumPageBtn2
        {
            get { return _numPageBtn2; }
            set
            {
                _numPageBtn2 = value;
                OnPropertyChanged(nameof(NumPageBtn2));
            }
        }
        public int NumPageBtn3
        {
            get { return _numPageBtn3; }
            set
            {
                _numPageBtn3 = value;
                OnPropertyChanged(nameof(NumPageBtn3));
            }
        }
        public int NumPageBtn4
        {
            get { return _numPageBtn4; }
            set
            {
                _numPageBtn4 = value;
                OnPropertyChanged(nameof(NumPageBtn4));
            }
        }
        public int NumPageBtn5
        {
            get { return _numPageBtn5; }
            set
            {
                _numPageBtn5 = value;
                OnPropertyChanged(nameof(NumPageBtn5));
            }
        }


        /// <summary>
        /// Number of rows matching the current search, taken from the count query in SetVisitors;
        /// it also sets the size limit checked before an Excel export.
        /// </summary>
        public int Total
        {
            get { return _total; }
            set
            {
                _total = value;
                OnPropertyChanged(nameof(Total));
            }
        }
        /// <summary>
        /// One-based page index; GetVisitors turns it into the OFFSET of the list query and
        /// SetVisitors into each row's sequence number.
        /// </summary>
        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
            }
        }
        /// <summary>
        /// Number of pages for Total, rounded up in SetVisitors; the Next and Last paging buttons
        /// stop here.
        /// </summary>
        public int LastPage
        {
            get { return _lastPage; }
            set
            {
                _lastPage = value;
                OnPropertyChanged(nameof(LastPage));
            }
        }


        /// <summary>
        /// Chooses between the three-field detail search and the single combined search box;
        /// GetVisitors and both exports build their WHERE clause from whichever set this flag
        /// selects.
        /// </summary>
        public bool ShowDetailSearch
        {
            get { return _showDetailSearch; }
            set
            {
                _showDetailSearch = value;
                OnPropertyChanged(nameof(ShowDetailSearch));
            }
        }

        /// <summary>
        /// Form field for the visitor name; it is written to the database only by InsertVisitor,
        /// since UpdateVisitor leaves the name unchanged.
        /// </summary>
        public string TxtVisitorName
        {
            get { return _txtVisitorName; }
            set
            {
                _txtVisitorName = value;
                OnPropertyChanged(nameof(TxtVisitorName));
            }
        }
        /// <summary>
        /// Birth date as typed; save requires DateTime.TryParse to accept it, and insert and update
        /// store it reformatted as yyyyMMdd.
        /// </summary>
        public string TxtVisitorBirth
        {
            get { return _txtVisitorBirth; }
            set
            {
                _txtVisitorBirth = value;
                OnPropertyChanged(nameof(TxtVisitorBirth));
            }
        }
        /// <summary>
        /// Phone as typed; save accepts 10 or 11 numeric characters or a 3-3/4-4 hyphenated form,
        /// and getPhoneNumHypen normalises it before it is stored or compared.
        /// </summary>
        public string TxtVisitorPhone
        {
            get { return _txtVisitorPhone; }
            set
            {
                _txtVisitorPhone = value;
                OnPropertyChanged(nameof(TxtVisitorPhone));
            }
        }
        /// <summary>
        /// Section chosen from VisitorSections; save refuses an empty value.
        /// </summary>
        public string TxtVisitorSection
        {
            get { return _txtVisitorSection; }
            set
            {
                _txtVisitorSection = value;
                OnPropertyChanged(nameof(TxtVisitorSection));
            }
        }
        /// <summary>
        /// Company name for the form; save refuses an empty value.
        /// </summary>
        public string TxtVisitorCompany
        {
            get { return _txtVisitorCompany; }
            set
            {
                _txtVisitorCompany = value;
                OnPropertyChanged(nameof(TxtVisitorCompany));
            }
        }
        public string TxtVisitorZoneLevel
        {
            get { return _txtVisitorZoneLevel; }
            set
            {
                _txtVisitorZoneLevel = value;
                OnPropertyChanged(nameof(TxtVisitorZoneLevel));
            }
        }

        /// <summary>
        /// Single search box used when ShowDetailSearch is false; its text is matched against both
        /// name and company_name.
        /// </summary>
        public string TxtMacAndNameSearch
        {
            get { return _txtMacAndNameSearch; }
            set
            {
                _txtMacAndNameSearch = value;
                OnPropertyChanged(nameof(TxtMacAndNameSearch));
            }
        }
        /// <summary>
        /// Detail search on name; combined with AND with the section and company detail boxes.
        /// </summary>
        public string TxtVisitorNameSearch
        {
            get { return _txtVisitorNameSearch; }
            set
            {
                _txtVisitorNameSearch = value;
                OnPropertyChanged(nameof(TxtVisitorNameSearch));
            }
        }
        public string TxtVisitorSectionSearch
        {
            get { return _txtVisitorSectionSearch; }
            set
            {
                _txtVisitorSectionSearch = value;
                OnPropertyChanged(nameof(TxtVisitorSectionSearch));
            }
        }
        public string TxtVisitorCompanyNameSearch
        {
            get { return _txtVisitorCompanyNameSearch; }
            set
            {
                _txtVisitorCompanyNameSearch = value;
                OnPropertyChanged(nameof(TxtVisitorCompanyNameSearch));
            }
        }


        /// <summary>
        /// Editable state of the name box; CmdVisitorChanged turns it off while an existing visitor
        /// is loaded and PageClear turns it back on.
        /// </summary>
        public bool EnableVisitorName
        {
            get { return _enableVisitorName; }
            set
            {
                _enableVisitorName = value;
                OnPropertyChanged(nameof(EnableVisitorName));
            }
        }
        /// <summary>
        /// Editable state of the single search box; CmdShowDetailSearch always sets it to the
        /// opposite of ShowDetailSearch.
        /// </summary>
        public bool EnableMacAndNameSearch
        {
            get { return _enableMacAndNameSearch; }
            set
            {
                _enableMacAndNameSearch = value;
                OnPropertyChanged(nameof(EnableMacAndNameSearch));
            }
        }





        /// <summary>
        /// Rows shown in the grid; SetVisitors replaces the whole collection on every load instead
        /// of editing it in place, so a change notification is raised each time.
        /// </summary>
        public ObservableCollection<VisitorDataObject> Visitors
        {
            get => _Visitors;
            set
            {
                if (_Visitors != value)
                {
                    _Visitors = value;
                    OnPropertyChanged(nameof(Visitors));
                }
            }
        }
        /// <summary>
        /// Grid selection; null means the form describes a new visitor so save inserts, otherwise
        /// save updates this row's ID and delete removes it.
        /// </summary>
        public VisitorDataObject SelectedVisitor
        {
            get => _selectedVisitor;
            set
            {
                if (_selectedVisitor != value)
                {
                    _selectedVisitor = value;
                    OnPropertyChanged(nameof(SelectedVisitor));
                }
            }
        }
        /// <summary>
        /// Section choices offered to the form, filled with fixed labels by resetSectionAndDept.
        /// </summary>
        public ObservableCollection<string> VisitorSections
        {
            get => _VisitorSections;
            set
            {
                _VisitorSections = value;
                OnPropertyChanged(nameof(VisitorSections));
            }
        }

        /// <summary>
        /// Zone level choices loaded from the database by resetSectionAndDept.
        /// </summary>
        public ObservableCollection<TagZoneLevelDataObject> ZoneLevels
        {
            get => _ZoneLevels;
            set
            {
                _ZoneLevels = value;
                OnPropertyChanged(nameof(ZoneLevels));
            }
        }
        /// <summary>
        /// Zone level for a new visitor; InsertVisitor writes its id, and save demands it while the
        /// zone level control is visible.
        /// </summary>
        public TagZoneLevelDataObject SelectedZoneLevel
        {
            get => _SelectedZoneLevel;
            set
            {
                _SelectedZoneLevel = value;
                OnPropertyChanged(nameof(SelectedZoneLevel));
            }
        }

        /// <summary>
        /// Visible in new-visitor mode and Hidden while editing; save requires a zone level only
        /// when this is Visible.
        /// </summary>
        public Visibility IsVisiVisitorZoneLevel
        {
            get => _IsVisiVisitorZoneLevel;
            set
            {
                _IsVisiVisitorZoneLevel = value;
                OnPropertyChanged(nameof(IsVisiVisitorZoneLevel));
            }
        }


        /// <summary>
        /// Visible in new-visitor mode and Hidden while editing; save enforces the duplicate check
        /// only when this is Visible.
        /// </summary>
        public Visibility IsVisiDuplicateCheck
        {
            get => _IsVisiDuplicateCheck;
            set
            {
                _IsVisiDuplicateCheck = value;
                OnPropertyChanged(nameof(IsVisiDuplicateCheck));
            }
        }


        /// <summary>
        /// Commands bound by the view; the constructor assigns each one to its handler below.
        /// </summary>
        public ICommand NavigationPageCommand { get; set; }
        public ICommand PageLoadedCommand { get; set; }
        public ICommand VisitorCreateCommand { get; set; }
        public ICommand VisitorSaveCommand { get; set; }
        public ICommand VisitorDeleteCommand { get; set; }
        public ICommand VisitorChangedCommand { get; set; }
        public ICommand CompanyDuplicateCheckCommand { get; set; }
        public ICommand CompanySearchCommand { get; set; }
        public ICommand SearchCommand { get; set; }
        public ICommand ShowDetailSearchCommand { get; set; }
        public ICommand SearchResetCommand { get; set; }
        public ICommand ListPageControlCommand { get; set; }
        public ICommand ListPageChangeCommand { get; set; }
        public ICommand ListOrderChangeCommand { get; set; }




        /// <summary>
        /// Get-only command opening the export dialog; it can be assigned only in the constructor.
        /// </summary>
        public ICommand LogSaveCommand { get; }

        #endregion





        #region << PROPERTY VALUES >>

        //Visibility
        private Visibility _visi_PageBtn1;
        private Visibility _visi_PageBtn2;
        private Visibility _visi_PageBtn3;
        private Visibility _visi_PageBtn4;
        private Visibility _visi_PageBtn5;

        //isCheck
        private bool _isCheckPageBtn1 = true;
        private bool _isCheckPageBtn2;
        private bool _isCheckPageBtn3;
        private bool _isCheckPageBtn4;
        private bool _isCheckPageBtn5;

        //Numbering
        private int _numPageBtn1 = 1;
        private int _numPageBtn2 = 2;
        private int _numPageBtn3 = 3;
        private int _numPageBtn4 = 4;
        private int _numPageBtn5 = 5;

        //pagenation
        private int _total;
        /// <summary>
        /// Paging starts on page 1, giving an OFFSET of 0.
        /// </summary>
        private int _currentPage = 1;
        private int _lastPage;

        //text
        private bool _showDetailSearch;

        /// <summary>
        /// Form and search fields start as empty strings, so an untouched search box gives the
        /// pattern '%%' rather than a null interpolation.
        /// </summary>
        private string _txtVisitorName = "";
        private string _txtVisitorBirth = "";
        private string _txtVisitorPhone = "";
        private string _txtVisitorSection = "";
        private string _txtVisitorCompany = "";
        private string _txtVisitorZoneLevel = "";

        private string _txtMacAndNameSearch = "";
        private string _txtVisitorNameSearch = "";
        private string _txtVisitorSectionSearch = "";
        private string _txtVisitorCompanyNameSearch = "";

        //isEnable
        private bool _enableVisitorName = true;
        private bool _enableMacAndNameSearch = true;

        //etc
        private ObservableCollection<VisitorDataObject> _Visitors;
        private VisitorDataObject _selectedVisitor;
        private ObservableCollection<string> _VisitorSections;
        private ObservableCollection<TagZoneLevelDataObject> _ZoneLevels;
        private TagZoneLevelDataObject _SelectedZoneLevel;
        private Visibility _IsVisiVisitorZoneLevel;
        private Visibility _IsVisiDuplicateCheck;

        /// <summary>
        /// Rows per page; it fixes the OFFSET/LIMIT of the list query, LastPage and each row's
        /// sequence number.
        /// </summary>
        public int mListPageRow = 10;
        /// <summary>
        /// One-based index of the group of five page buttons currently shown; group 3 covers pages
        /// 11 to 15.
        /// </summary>
        public int mPageBtnGroupCount = 1;
        /// <summary>
        /// When true, GetVisitors reruns the count query and SetVisitors recomputes Total and
        /// LastPage, refreshes button visibility and checks the first button; moves within the same
        /// result set set it to false.
        /// </summary>
        public bool mTotalRefresh = true;

        //duplicate check
        bool duplicateCheck = false;
        string duplicateName = "";
        string duplicateBirth = "";
        /// <summary>
        /// Stored already hyphenated so it compares with getPhoneNumHypen of the current text
        /// regardless of how the phone was typed.
        /// </summary>
        string duplicatePhone = "";

        /// <summary>
        /// ORDER BY clause inserted into the list query; CmdListOrderChange rewrites it and the
        /// default shows the newest visitors first.
        /// </summary>
        string sortQuery = "create_date desc";

        //list column sort
        private int _listOrderColumnIndex;
        /// <summary>
        /// At most one of these flags is true: the column last sorted ascending, so the next click
        /// on that column sorts it descending.
        /// </summary>
        private bool _isAscending_NameColumn = false;
        private bool _isAscending_SectionColumn = false;
        private bool _isAscending_PhoneColumn = false;
        private bool _isAscending_CompanyColumn = false;
        private bool _isAscending_BirthColumn = false;
        private bool _isAscending_MappingColumn = false;

        /// <summary>
        /// Raw rows of the last query, one string per selected column in SELECT order; the exports
        /// also overwrite it with the full unpaged result.
        /// </summary>
        List<List<string>> lstVisitors = new List<List<string>>();
        /// <summary>
        /// Result of the count query: a single row whose first cell holds the number of matching
        /// visitors.
        /// </summary>
        List<List<string>> lstVisitorTotal = new List<List<string>>();
        SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private MainWindowViewModel _mainWindowViewModel;
        private SettingTag_Visitor _settingTag_Visitor;

        /// <summary>
        /// Company search window while it is open; the Closed handler resets it to null so only one
        /// instance is shown at a time.
        /// </summary>
        private CompanySearchWindow _companySearchWindow;

        #endregion



        /// <summary>
        /// Keeps the main window view model, used to navigate back and to stamp the user id on
        /// inserts and updates, and the page view, then binds every command to its handler.
        /// </summary>
        public SettingTagViewModel_Visitor(MainWindowViewModel mainWindowViewModel, SettingTag_Visitor settingTag_Visitor)
        {
            _mainWindowViewModel = mainWindowViewModel;
            _settingTag_Visitor = settingTag_Visitor;

            NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);
            PageLoadedCommand = new RelayCommand(CmdPageLoaded);
            VisitorCreateCommand = new RelayCommand(CmdVisitorCreate);
            VisitorSaveCommand = new RelayCommand<System.Collections.IEnumerable>(CmdVisitorSave);
            VisitorDeleteCommand = new RelayCommand<System.Collections.IEnumerable>(CmdVisitorDelete);
            VisitorChangedCommand = new RelayCommand(CmdVisitorChanged);
            CompanyDuplicateCheckCommand = new RelayCommand(CmdDuplicateCheck);
            CompanySearchCommand = new RelayCommand(CmdCompanySearch);
            SearchCommand = new RelayCommand(CmdSearch);
            ShowDetailSearchCommand = new RelayCommand(CmdShowDetailSearch);
            SearchResetCommand = new RelayCommand(CmdSearchReset);
            ListPageControlCommand = new RelayCommand<string>(CmdListPageControl);
            ListPageChangeCommand = new RelayCommand<object>(CmdListPageChange);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);
            LogSaveCommand = new RelayCommand(CmdLogSave);
        }

        #region << PageLoaded Move, Reset, Something >>

        /// <summary>
        /// Resets the form to new-visitor mode, refills the section and zone level lists and
        /// reloads the grid. resetSectionAndDept is async void, so the zone level query may still
        /// be running when GetVisitors starts; paging is not reset, so CurrentPage and
        /// mTotalRefresh keep their previous values.
        /// </summary>
        private async void CmdPageLoaded()
        {
            PageClear();
            resetSectionAndDept();
            await GetVisitors();
        }

        /// <summary>
        /// The parameter is converted to an int and compared with NavigationFlag.Back; that value
        /// swaps the main frame back to the settings page, and any other value reloads this page.
        /// </summary>
        private void CmdNavigateCommand(object para)
        {
            if (Convert.ToInt32(para) == (int)Enums.NavigationFlag.Back)
            {
                _mainWindowViewModel.FramePage = _mainWindowViewModel.settingsPage;
            }
            else
            {
                CmdPageLoaded();
            }
        }

        private void CmdVisitorCreate()
        {
            PageClear();
        }

        /// <summary>
        /// Opens the company search as a non-modal topmost window whose view model receives this
        /// view model. IsLoaded also covers a window that has already closed, so a new one is
        /// created in that case; otherwise an error box reports that the window is already open.
        /// </summary>
        private void CmdCompanySearch()
        {
            if (_companySearchWindow == null || !_companySearchWindow.IsLoaded)
            {
                _companySearchWindow = new CompanySearchWindow();
                _companySearchWindow.DataContext = new CompanySearchWindowViewModel(this, _companySearchWindow);
                _companySearchWindow.Topmost = true;
                _companySearchWindow.Closed += (s, e) =>
                {
                    _companySearchWindow = null;
                };
                _companySearchWindow.Show();
            }
            else
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "");
                messageBoxWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Rebuilds the seven fixed section labels, then awaits the zone level list; both
        /// collections are replaced whole so their bindings refresh.
        /// </summary>
        private async void resetSectionAndDept()
        {
            VisitorSections = new ObservableCollection<string>()
            {
                 "직원",
                 "상주 외부인력",
                 "장기 외부인력",
                 "정기 방문자",
                 "일반 방문자",
                 "작업/업무 방문자",
                 "특수 방문자"
            };
            ZoneLevels = await selectQuery_Postgre.GetZoneLevelDataListAsync();
        }

        #endregion



        #region << Visitors Search, Change >>

        /// <summary>
        /// Loads one page of visitors into lstVisitors, and when mTotalRefresh is set also the
        /// matching total, then hands both to SetVisitors. The search filter is shared by both
        /// queries so the count and the page agree.
        /// </summary>
        public async Task GetVisitors()
        {
            //검색, 상세검색
            string searchQuery = string.Empty;
            // Detail mode ANDs three substring filters; ILIKE is case-insensitive, and an empty
            // box gives '%%', which matches any non-null value, so blank boxes do not narrow the
            // result.
            if (ShowDetailSearch)
            {
                searchQuery += $" AND name ILIKE '%{EscapeSqlText(TxtVisitorNameSearch)}%' ";
                searchQuery += $" AND section ILIKE '%{EscapeSqlText(TxtVisitorSectionSearch)}%' ";
                searchQuery += $" AND company_name ILIKE '%{EscapeSqlText(TxtVisitorCompanyNameSearch)}%' ";
            }
            else
            {
                // Simple mode matches the one search text against name or company name, with the
                // OR grouped in parentheses so it combines correctly with the 1=1 prefix.
                searchQuery += $" AND ( name ILIKE '%{EscapeSqlText(TxtMacAndNameSearch)}%' OR company_name ILIKE '%{EscapeSqlText(TxtMacAndNameSearch)}%' ) ";
            }

            if (mTotalRefresh)
            {
                // Counts the rows of the same subquery under the same filter; the subquery exposes
                // plain column names so the interpolated conditions can refer to name, section and
                // company_name directly.
                string queryTotal =
                                $@"
                                    SELECT COUNT(*) AS ""TotalRows""
                                    FROM (
                                        SELECT 
                                            v.id, v.name, v.birth, v.phone,
                                            v.section, v.company_name,
                                            v.create_date, v.update_date, v.update_user,
                                            v.mapping_yn, v.mapping_tag
                                        FROM ds_visitor v
                                        WHERE 1=1
                                    ) AS ""Visitor""
                                    WHERE 1=1 {searchQuery};";
                lstVisitorTotal = await SOLDERAQueryClient.Instance.TrySelectQuery(queryTotal);
            }


            // Zero-based row offset; with page 3 and 10 rows per page it is 20, so rows 21 to 30
            // come back.
            int startRow = (CurrentPage - 1) * mListPageRow;
            int rowCount = mListPageRow;
            // The inner select turns a stored yyyyMMdd birth into yyyy-MM-dd, for example 19900115
            // into 1990-01-15, and leaves an empty birth empty; the column order here fixes the
            // indexes SetVisitors reads.
            string query =
                           $@"
                           SELECT
                               id, name, birth,
                               phone, section, company_name, zone_level_id,
                               create_date, create_user, update_date, update_user,
                               mapping_yn, mapping_tag
                           FROM (
                               SELECT
                                   v.id, v.name,
                                   CASE WHEN v.birth = '' THEN ''
                                        ELSE CONCAT(SUBSTRING(v.birth, 1, 4), '-', SUBSTRING(v.birth, 5, 2), '-', SUBSTRING(v.birth, 7, 2))
                                   END AS birth,
                                   v.phone, v.section, v.company_name, v.zone_level_id,
                                   v.create_date, v.create_user, v.update_date, v.update_user,
                                   v.mapping_yn, v.mapping_tag
                               FROM ds_visitor v
                               WHERE 1=1
                           ) AS ""Visitor""
                           WHERE 1=1 {searchQuery}
                           ORDER BY {sortQuery} OFFSET {startRow} LIMIT {rowCount};";
            lstVisitors = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
            SetVisitors();
        }

        /// <summary>
        /// Converts the raw rows in lstVisitors into VisitorDataObject items and, when
        /// mTotalRefresh is set, recomputes the paging totals from lstVisitorTotal first.
        /// </summary>
        private void SetVisitors()
        {
            if (mTotalRefresh)
            {
                // COUNT(*) yields one row with one cell, so index [0][0] holds the total.
                Total = Convert.ToInt32(lstVisitorTotal[0][0]);

                // Rounds the page count up: Total 23 with 10 rows per page leaves remainder 3 and
                // gives 3 pages, Total 20 gives exactly 2, and Total 0 gives 0.
                if (Total % mListPageRow > 0)
                {
                    LastPage = (Total / mListPageRow) + 1;
                }
                else
                {
                    LastPage = Total / mListPageRow;
                }

                // Refreshes which page buttons show for the current group, then checks the first
                // button.
                getPageVisibility();
                IsCheckPageBtn1 = true;
            }

            // Both lists must be non-empty; otherwise the grid is replaced by an empty collection.
            if (lstVisitorTotal.Count > 0 && lstVisitors.Count > 0)
            {
                Visitors = new ObservableCollection<VisitorDataObject>();
                for (int i = 0; i < lstVisitors.Count; i++)
                {
                    // SequenceNum continues across pages: page 3 with 10 rows gives 21 for its
                    // first row. MappingYN is true only for the exact text Y, and each row gets
                    // the tag mapping command.
                    Visitors.Add(new VisitorDataObject
                    {
                        SequenceNum = (CurrentPage * mListPageRow) - mListPageRow + i + 1,
                        ID = Convert.ToInt32(lstVisitors[i][0]),
                        VisitorName = lstVisitors[i][1].ToString(),
                        VisitorBirth = lstVisitors[i][2].ToString(),
                        Phone = lstVisitors[i][3].ToString(),
                        Section = lstVisitors[i][4].ToString(),
                        Company = lstVisitors[i][5].ToString(),
                        ZoneLevel_ID = lstVisitors[i][6].ToString(),
                        CreateDate = lstVisitors[i][7].ToString(),
                        CreateUser = lstVisitors[i][8].ToString(),
                        UpdateDate = lstVisitors[i][9].ToString(),
                        UpdateUser = lstVisitors[i][10].ToString(),
                        MappingYN = (lstVisitors[i][11].ToString()) == "Y" ? true : false,
                        MappingTag = lstVisitors[i][12].ToString(),
                        TagMappingCommand = new RelayCommand<object>(CmdVisitorTagMapping)
                    });
                }
            }
            else
            {
                Visitors = new ObservableCollection<VisitorDataObject>();
            }
        }

        #endregion





        #region << Visitors Change, Save, delete >>

        /// <summary>
        /// Counts stored visitors with the same name, birth and phone. When none exist it records
        /// the checked values, which lets CmdVisitorSave go ahead as long as these three fields
        /// stay unchanged.
        /// </summary>
        private async void CmdDuplicateCheck()
        {
            int duplicateCount = await CheckDuplicateVisitor(TxtVisitorName, TxtVisitorBirth, TxtVisitorPhone);

            if (duplicateCount > 0)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "방문자명, 생년월일, 연락처가 중복된 방문자가 존재합니다.", "방문자를 생성할 수 없습니다.");
                messageBoxWindow.ShowDialog();
            }
            else
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("성공", "중복된 방문자가 없습니다.", "신규 생성을 진행해주세요.");
                messageBoxWindow.ShowDialog();
                duplicateCheck = true;
                duplicateName = TxtVisitorName;
                duplicateBirth = TxtVisitorBirth;
                // Name and birth are kept as typed while the phone is kept normalised, matching
                // how CmdVisitorSave compares them.
                duplicatePhone = getPhoneNumHypen(TxtVisitorPhone);
            }
        }

        /// <summary>
        /// Validates the form field by field, showing one error and stopping at the first failure,
        /// then asks for confirmation and inserts or updates depending on SelectedVisitor before
        /// reloading the list.
        /// </summary>
        internal async void CmdVisitorSave(System.Collections.IEnumerable selectedItems)
        {
            if (string.IsNullOrEmpty(TxtVisitorName))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "방문자명을 입력해주세요.", "");
                messageBoxWindow.ShowDialog();
                return;
            }
            if (string.IsNullOrEmpty(TxtVisitorBirth))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "생년월일을 입력해주세요.", "");
                messageBoxWindow.ShowDialog();
                return;
            }
            // DateTime.TryParse uses the current culture, so 1990-01-15 is accepted while free
            // text such as 19900115 without separators is rejected here.
            if (!DateTime.TryParse(TxtVisitorBirth, out _))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "방문자 생년월일 형식이 올바르지 않습니다.", "");
                messageBoxWindow.ShowDialog();
                return;
            }
            if (string.IsNullOrEmpty(TxtVisitorPhone))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "연락처를 입력해주세요.", "");
                messageBoxWindow.ShowDialog();
                return;
            }
            // The duplicate gate applies only in new-visitor mode, since editing hides the check
            // button.
            if (IsVisiDuplicateCheck == Visibility.Visible)
            {
                if (!duplicateCheck)
                {
                    MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "방문자 중복확인 후 저장이 가능합니다.", "");
                    messageBoxWindow.ShowDialog();
                    return;
                }

                // Any edit to name, birth or phone after a successful check forces a new one;
                // typing 01012345678 or 010-1234-5678 still counts as unchanged because both
                // normalise to the same hyphenated text.
                if (duplicateName != TxtVisitorName || duplicateBirth != TxtVisitorBirth || duplicatePhone != getPhoneNumHypen(TxtVisitorPhone))
                {
                    MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "방문자 정보가 변경되었습니다.", "중복확인을 다시 진행해주세요.");
                    messageBoxWindow.ShowDialog();
                    return;
                }
            }

            // Hyphenated form needs exactly 3 digits, then 3 or 4, then 4, so 010-123-4567 and
            // 010-1234-5678 pass.
            string pattern = @"^\d{3}-\d{3,4}-\d{4}$";
            // Inputs of 10 or 11 characters must parse as a 64-bit integer; every other length
            // must match the hyphenated pattern instead.
            if (TxtVisitorPhone.Length == 10 || TxtVisitorPhone.Length == 11)
            {
                long value = 0;
                if (!Int64.TryParse(TxtVisitorPhone, out value))
                {
                    MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "올바른 연락처 형식이 아닙니다.", "");
                    messageBoxWindow.ShowDialog();
                    return;
                }
            }
            else
            {
                if (!Regex.IsMatch(TxtVisitorPhone, pattern))
                {
                    MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "올바른 연락처 형식이 아닙니다.", "");
                    messageBoxWindow.ShowDialog();
                    return;
                }
            }
            if (string.IsNullOrEmpty(TxtVisitorSection))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "방문자 구분을 선택해주세요.", "");
                messageBoxWindow.ShowDialog();
                return;
            }
            if (string.IsNullOrEmpty(TxtVisitorCompany))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "업체명을 선택해주세요.", "");
                messageBoxWindow.ShowDialog();
                return;
            }
            // Zone level is required only while its control is visible, which is new-visitor mode.
            if (IsVisiVisitorZoneLevel == Visibility.Visible && SelectedZoneLevel == null)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "구역등급을 선택해주세요.", "");
                messageBoxWindow.ShowDialog();
                return;
            }

            MessageBoxYesNoWindow messageBox = new MessageBoxYesNoWindow("", "해당 방문자를 저장하시겠습니까?", "");

            if (messageBox.ShowDialog().GetValueOrDefault())
            {
                // No selection means a new visitor. After a successful insert, paging returns to
                // page 1 with a fresh count so the new row, newest by create_date under the
                // default order, is in view.
                if (SelectedVisitor == null)
                {
                    int result1 = await InsertVisitor();
                    if (!InsertResult(result1))
                    {
                        return;
                    }

                    ListPaginationReset();
                    // Clears only the identity fields, keeping section, company and zone level for
                    // the next entry, and drops the duplicate flag so the next visitor must be
                    // checked again.
                    TxtVisitorName = "";
                    TxtVisitorBirth = "";
                    TxtVisitorPhone = "";
                    duplicateCheck = false;
                }
                else
                {
                    // An update does not change the row count, so the total is not recounted and
                    // the current page stays; PageClear returns the form to new-visitor mode.
                    int result1 = await UpdateVisitor();
                    if (!UpdateResult(result1))
                    {
                        return;
                    }
                    mTotalRefresh = false;
                    PageClear();
                }

                await GetVisitors();
            }
        }

        /// <summary>
        /// Deletes the selected visitor after confirmation, then clears the form and returns to
        /// page 1 with a fresh count, since the total has shrunk and the current page may no longer
        /// exist.
        /// </summary>
        internal async void CmdVisitorDelete(System.Collections.IEnumerable selectedItems)
        {
            if (SelectedVisitor == null)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "삭제할 방문자를 선택해주세요.", "");
                messageBoxWindow.ShowDialog();
                return;
            }

            MessageBoxYesNoWindow messageBox = new MessageBoxYesNoWindow("", $"{SelectedVisitor.VisitorName} 방문자를 삭제하시겠습니까?", "");

            if (messageBox.ShowDialog().GetValueOrDefault())
            {
                int result = await DeleteVisitor(SelectedVisitor);
                if (!DeleteResult(result))
                {
                    return;
                }

                PageClear();
                ListPaginationReset();
                await GetVisitors();
            }
        }

        /// <summary>
        /// Copies the selected row into the form and switches it to edit mode: the name becomes
        /// read-only and the zone level and duplicate check controls are hidden, which also turns
        /// off their checks in CmdVisitorSave.
        /// </summary>
        private void CmdVisitorChanged()
        {
            if (SelectedVisitor != null)
            {
                TxtVisitorName = SelectedVisitor.VisitorName;
                // The grid birth is already in yyyy-MM-dd form from the list query, so
                // DateTime.TryParse accepts it on save.
                TxtVisitorBirth = SelectedVisitor.VisitorBirth;
                TxtVisitorPhone = SelectedVisitor.Phone;
                TxtVisitorCompany = SelectedVisitor.Company;
                TxtVisitorSection = SelectedVisitor.Section;
                EnableVisitorName = false;

                IsVisiVisitorZoneLevel = Visibility.Hidden;
                IsVisiDuplicateCheck = Visibility.Hidden;
            }
        }

        #endregion






        #region << ListPage Controls >>

        /// <summary>
        /// Handles the four arrow buttons, with parameter 1 for first, 2 for previous, 3 for next
        /// and 4 for last, by moving CurrentPage and, when the move leaves the visible group of
        /// five, shifting the group and relabelling the buttons; it then reloads without
        /// recounting.
        /// </summary>
        private async void CmdListPageControl(string parameter)
        {
            int controlButton = Convert.ToInt32(parameter);

            if (controlButton == 1)//First : [<<]
            {
                if (CurrentPage == 1)
                {
                    return;
                }

                // Jumps to group 1 with labels 1 to 5; getPageVisibility runs first so a result
                // with fewer than five pages hides the extra buttons.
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
            else if (controlButton == 2)//Before : [<]
            {
                if (CurrentPage == 1)
                {
                    return;
                }

                // Leaving the first button of a group moves to the previous group with the new
                // page on the fifth button: page 6 on group 2 becomes page 5, group 1, labels 1 to
                // 5.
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
            else if (controlButton == 3)//Next : [>]
            {
                // Next stops at LastPage.
                if (CurrentPage == LastPage)
                {
                    return;
                }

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
            }
            else if (controlButton == 4)//Last : [>>]
            {
                if (CurrentPage == LastPage)
                {
                    return;
                }
                else
                {
                    CurrentPage = LastPage;
                    // Group holding the last page: LastPage 12 gives group 3 and LastPage 10 also
                    // gives group 3, since integer division ignores the remainder.
                    mPageBtnGroupCount = (LastPage / 5) + 1;
                    // With five pages or fewer the visibility set by SetVisitors is kept.
                    if (LastPage > 5)
                    {
                        getPageVisibility();
                    }
                    // Labels count back from the last page on the rightmost visible button.
                    // LastPage 12 leaves two buttons visible, so the second shows 12 and the first
                    // 11; LastPage 10 shows all five with labels 6 to 10.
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
            }
            else
            {
                return;
            }
            // Moving between pages of the same result does not change the total, so the count
            // query is skipped.
            mTotalRefresh = false;
            await GetVisitors();
        }

        /// <summary>
        /// Jumps to the page number passed in, which is converted to an int; choosing the current
        /// page does nothing, otherwise the list reloads without recounting.
        /// </summary>
        private async void CmdListPageChange(System.Object parameter)
        {
            if (Convert.ToInt32(parameter) == CurrentPage)
            {
                return;
            }
            else
            {
                CurrentPage = Convert.ToInt32(parameter);
            }

            mTotalRefresh = false;
            await GetVisitors();
        }

        /// <summary>
        /// Sorts by the clicked column index 1 to 6. A first click sorts ascending and a second
        /// descending, and because the descending branch clears every flag, a third click goes back
        /// to ascending; create_date ascending breaks ties. An unknown index leaves the order
        /// unchanged.
        /// </summary>
        private void CmdListOrderChange(string parameter)
        {
            Int32 columnIndex = Convert.ToInt32(parameter);

            _listOrderColumnIndex = columnIndex;

            switch (columnIndex)
            {
                case 1:
                    {
                        if (_isAscending_NameColumn)
                        {
                            initSortingFlag();
                            sortQuery = "name desc, create_date asc ";
                        }
                        else
                        {
                            initSortingFlag();
                            _isAscending_NameColumn = true;
                            sortQuery = " name asc, create_date asc ";
                        }
                        break;
                    }
                case 2:
                    {
                        if (_isAscending_SectionColumn)
                        {
                            initSortingFlag();
                            sortQuery = "section desc, create_date asc ";
                        }
                        else
                        {
                            initSortingFlag();

                            _isAscending_SectionColumn = true;
                            sortQuery = " section asc, create_date asc ";
                        }
                        break;
                    }
                case 3:
                    {
                        if (_isAscending_PhoneColumn)
                        {
                            initSortingFlag();
                            sortQuery = "phone desc, create_date asc ";
                        }
                        else
                        {
                            initSortingFlag();
                            _isAscending_PhoneColumn = true;
                            sortQuery = " phone asc, create_date asc ";
                        }
                        break;
                    }
                case 4:
                    {
                        if (_isAscending_CompanyColumn)
                        {
                            initSortingFlag();
                            sortQuery = "company_name desc, create_date asc ";
                        }
                        else
                        {
                            initSortingFlag();
                            _isAscending_CompanyColumn = true;
                            sortQuery = " company_name asc, create_date asc ";
                        }
                        break;
                    }
                case 5:
                    {
                        if (_isAscending_BirthColumn)
                        {
                            initSortingFlag();
                            sortQuery = "birth desc, create_date asc ";
                        }
                        else
                        {
                            initSortingFlag();
                            _isAscending_BirthColumn = true;
                            sortQuery = " birth asc, create_date asc ";
                        }
                        break;
                    }
                case 6:
                    {
                        if (_isAscending_MappingColumn)
                        {
                            initSortingFlag();
                            sortQuery = "mapping_yn desc, create_date asc ";
                        }
                        else
                        {
                            initSortingFlag();
                            _isAscending_MappingColumn = true;
                            sortQuery = " mapping_yn asc, create_date asc ";
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            // Reloads at the current page only when rows are held; nothing is recounted because
            // sorting does not change the total.
            if (lstVisitors.Count > 0)
            {
                GetVisitors();
            }
        }

        #endregion







        /// <summary>
        /// Decides how many of the five page buttons show for group mPageBtnGroupCount. When the
        /// last page falls inside this group, only LastPage % 5 buttons show, numbered up from
        /// CurrentPage, and a remainder of 0 shows all five. Example: LastPage 13 in group 3 shows
        /// three buttons. A full group shows all five and keeps the labels.
        /// </summary>
        public void getPageVisibility()
        {
            // LastPage 15 with group 3 is not below 15, so it falls to the all-visible branch;
            // LastPage 0 in group 1 has remainder 0 and also shows five buttons.
            if (LastPage < mPageBtnGroupCount * 5)//90/5=18,(18*5) = 90
            {
                if (LastPage % 5 == 1)// 91page / remainder =(1page Btn)
                {
                    NumPageBtn1 = CurrentPage;
                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Collapsed;
                    VISI_PageBtn3 = Visibility.Collapsed;
                    VISI_PageBtn4 = Visibility.Collapsed;
                    VISI_PageBtn5 = Visibility.Collapsed;
                }
                else if (LastPage % 5 == 2)// 92page / remainder =(2page Btn)
                {
                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Visible;
                    VISI_PageBtn3 = Visibility.Collapsed;
                    VISI_PageBtn4 = Visibility.Collapsed;
                    VISI_PageBtn5 = Visibility.Collapsed;
                }
                else if (LastPage % 5 == 3)// 93page / remainder =(3page Btn)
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
                else if (LastPage % 5 == 4)// 94page / remainder =(4page Btn)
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
                else//default(5page Btn)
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
        }





        /// <summary>
        /// Inserts the form as a new visitor and returns the executor's result, which InsertResult
        /// treats as failure when zero or below. Birth is stored as yyyyMMdd, for example
        /// 1990-01-15 becomes 19900115; phone_sticker and mapping_yn start as N and the creator is
        /// the logged-in user.
        /// </summary>
        async Task<int> InsertVisitor()
        {
            string query = "";
            DateTime parsedDate;
            string formattedDate = "";
            if (!string.IsNullOrWhiteSpace(TxtVisitorBirth) && DateTime.TryParse(TxtVisitorBirth, out parsedDate))
            {
                formattedDate = parsedDate.ToString("yyyyMMdd");
            }
            else
            {
                // CmdVisitorSave has already validated the birth with DateTime.TryParse, so this
                // throw covers other callers.
                throw new Exception("방문자 생년월일 형식이 올바르지 않습니다.");
            }

            string phoneNumHypen = getPhoneNumHypen(TxtVisitorPhone);
            // SelectedZoneLevel must be non-null here; CmdVisitorSave ensures that in new-visitor
            // mode, the only mode that calls this method.
            query = $@"INSERT INTO ds_visitor ( name, birth, phone, phone_sticker, section, company_name, zone_level_id, create_date, create_user, mapping_yn ) VALUES ( '{EscapeSqlText(TxtVisitorName)}', '{formattedDate}', '{EscapeSqlText(phoneNumHypen)}', 'N', '{EscapeSqlText(TxtVisitorSection)}', '{EscapeSqlText(TxtVisitorCompany)}', {SelectedZoneLevel.id}, NOW(), '{_mainWindowViewModel.user.id}', 'N' );";
            return await SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }
        /// <summary>
        /// Shows a failure box and returns false when no row was affected, otherwise shows a
        /// completion box and returns true so the caller can continue.
        /// </summary>
        private bool InsertResult(int result)
        {
            if (result <= 0)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "신규저장을 실패하였습니다.", "중복된 MAC이 있는지 확인해주세요.");
                messageBoxWindow.ShowDialog();
                return false;
            }

            MessageBoxWindow messageBoxWindow2 = new MessageBoxWindow("알림", "신규저장을 완료하였습니다.", "");
            messageBoxWindow2.ShowDialog();
            return true;
        }

        /// <summary>
        /// Updates the selected visitor's birth, phone, section, company and update stamp by ID;
        /// the name and zone level are not written. Convert.ToDateTime throws on unparseable text,
        /// which CmdVisitorSave rules out beforehand.
        /// </summary>
        async Task<int> UpdateVisitor()
        {
            string query = "";
            query = "Update ds_visitor SET birth = '" + Convert.ToDateTime(TxtVisitorBirth).ToString("yyyyMMdd") + "', phone = '" + EscapeSqlText(getPhoneNumHypen(TxtVisitorPhone)) + "', section = '" + EscapeSqlText(TxtVisitorSection) + "', company_name = '" + EscapeSqlText(TxtVisitorCompany) + "', update_date = NOW(), update_user = '" + _mainWindowViewModel.user.id + "' WHERE id = " + SelectedVisitor.ID + "; ";
            return await SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }
        /// <summary>
        /// Same pattern as InsertResult: a result of zero or below reports failure and returns
        /// false.
        /// </summary>
        private bool UpdateResult(int result)
        {
            if (result <= 0)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "저장을 실패하였습니다.", "");
                messageBoxWindow.ShowDialog();
                return false;
            }

            MessageBoxWindow messageBoxWindow2 = new MessageBoxWindow("알림", "저장을 완료하였습니다.", "");
            messageBoxWindow2.ShowDialog();
            return true;
        }

        /// <summary>
        /// Deletes the row with the given visitor's ID and returns the executor's result.
        /// </summary>
        async Task<int> DeleteVisitor(VisitorDataObject Visitor)
        {
            string query = "";
            query = query + "delete from ds_visitor WHERE id = " + Visitor.ID + "; ";
            return await SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }
        /// <summary>
        /// A result of zero or below reports failure and returns false; otherwise it confirms and
        /// returns true.
        /// </summary>
        private bool DeleteResult(int result)
        {
            if (result <= 0)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "삭제를 실패하였습니다.", "");
                messageBoxWindow.ShowDialog();
                return false;
            }

            MessageBoxWindow messageBoxWindow2 = new MessageBoxWindow("알림", "삭제를 완료하였습니다.", "");
            messageBoxWindow2.ShowDialog();
            return true;
        }

        /// <summary>
        /// Counts stored visitors matching name, birth and phone, first converting birth to
        /// yyyyMMdd and phone to its hyphenated form so the comparison uses the stored shapes. An
        /// unparseable birth compares as an empty string.
        /// </summary>
        async Task<int> CheckDuplicateVisitor(string name, string birth, string phone)
        {
            string parsedBirth;
            DateTime parsedDate;
            if (!string.IsNullOrWhiteSpace(birth) && DateTime.TryParse(birth, out parsedDate))
            {
                parsedBirth = parsedDate.ToString("yyyyMMdd");
            }
            else
            {
                parsedBirth = "";
            }

            string parsedPhone = getPhoneNumHypen(phone);
            string query = $@"
                           SELECT COUNT(*) AS cnt
                           FROM ds_visitor
                           WHERE name = '{EscapeSqlText(name)}'
                             AND birth = '{parsedBirth}'
                             AND phone = '{EscapeSqlText(parsedPhone)}';";

            List<List<string>> result = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            int count = 0;
            // COUNT returns a single row, so the loop reads that one value; an empty result leaves
            // the count at 0.
            foreach (List<string> row in result)
            {
                count = Convert.ToInt32(row[0]);
            }

            return count;
        }



        // 세부검색
        private async void CmdSearch()
        {
            ListPaginationReset();
            await GetVisitors();
        }
        /// <summary>
        /// Toggles between detail and simple search, keeping the simple box editable only in simple
        /// mode.
        /// </summary>
        private void CmdShowDetailSearch()
        {
            if (!ShowDetailSearch)
            {
                ShowDetailSearch = true;
                EnableMacAndNameSearch = false;
            }
            else
            {
                ShowDetailSearch = false;
                EnableMacAndNameSearch = true;
            }

        }

        private void CmdVisitorTagMapping(object obj)
        {
        }

        /// <summary>
        /// Returns to page 1, clears all four search boxes and reloads with a fresh count.
        /// </summary>
        private async void CmdSearchReset()
        {
            ListPaginationReset();
            SearchClear();
            await GetVisitors();
        }









        #region << Common Function >>

        /// <summary>
        /// Returns the form to new-visitor mode: empties the fields, drops both selections,
        /// re-enables the name and shows the zone level and duplicate check controls. Search text
        /// and paging are left as they are.
        /// </summary>
        private void PageClear()
        {
            TxtVisitorName = "";
            TxtVisitorBirth = "";
            TxtVisitorPhone = "";
            TxtVisitorSection = "";
            TxtVisitorCompany = "";

            SelectedVisitor = null;
            SelectedZoneLevel = null;

            EnableVisitorName = true;
            duplicateCheck = false;

            IsVisiVisitorZoneLevel = Visibility.Visible;
            IsVisiDuplicateCheck = Visibility.Visible;
        }

        private void SearchClear()
        {
            TxtMacAndNameSearch = "";
            TxtVisitorNameSearch = "";
            TxtVisitorCompanyNameSearch = "";
            TxtVisitorSectionSearch = "";
        }

        /// <summary>
        /// Back to page 1 and group 1 with labels 1 to 5, and marks the next load to recount; the
        /// first button is checked again by SetVisitors when it sees mTotalRefresh.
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
            mTotalRefresh = true;
        }

        /// <summary>
        /// 전화번호 Hypen(-) 주입
        /// </summary>
        /// <param name="phone"></param>
        string getPhoneNumHypen(string phone)
        {
            string tmpPhone = phone;

            // 11 characters split 3-4-4: 01012345678 becomes 010-1234-5678. 10 characters split
            // 3-3-4: 0311234567 becomes 031-123-4567. Other lengths, including text already
            // hyphenated, come back unchanged.
            if (phone.Length == 11)
            {
                tmpPhone = phone.Insert(3, "-");
                tmpPhone = tmpPhone.Insert(8, "-");
            }
            else if (phone.Length == 10)
            {
                tmpPhone = phone.Insert(3, "-");
                tmpPhone = tmpPhone.Insert(7, "-");
            }

            return tmpPhone;
        }

        /// <summary>
        /// Doubles each single quote so the text stays inside a quoted SQL literal, for example
        /// it's becomes it''s; null passes through as null.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Clears every column's ascending flag before CmdListOrderChange sets at most one again.
        /// </summary>
        private void initSortingFlag()
        {
            _isAscending_NameColumn = false;
            _isAscending_SectionColumn = false;
            _isAscending_PhoneColumn = false;
            _isAscending_CompanyColumn = false;
            _isAscending_BirthColumn = false;
            _isAscending_MappingColumn = false;
        }

        #endregion




        #region << Save Log >>

        /// <summary>
        /// Opens the export loading window modally; its view model receives this view model, and
        /// the export methods below close that window themselves on every path.
        /// </summary>
        private void CmdLogSave()
        {
            LogSaveLoadingWindow logSaveLoadingWindow = new LogSaveLoadingWindow();
            LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel = new LogSaveLoadingWindowViewModel(this, logSaveLoadingWindow);
            logSaveLoadingWindow.DataContext = logSaveLoadingWindowViewModel;
            logSaveLoadingWindow.ShowDialog();


            return;
        }

        /// <summary>
        /// Asks for a file name, reloads every visitor matching the current search, unpaged and
        /// ordered newest first regardless of sortQuery, and writes them with SaveToExcelAsync. The
        /// loading window is closed on every exit path, including cancel and error.
        /// </summary>
        internal async Task ShowSaveFileDialog_Excel(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // Total comes from the last count on screen, so the limit reflects the current search.
            if (Total >= 1000000) //excel은 최대 1,048,576 행까지 가능하다.
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "Excel은 백만 개 이상의 로그를 저장할 수 없습니다.", "");
                messageBoxWindow.ShowDialog();
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                return;
            }

            // The invariant culture keeps the yyyyMMdd_HHmmss timestamp in the default file name
            // free of culture-specific digits or separators.
            string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture);
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "Excel 파일 (*.xlsx)|*.xlsx",
                Title = "엑셀 파일 저장",
                FileName = "작업자안전_방문자관리_" + timestamp + ".xlsx"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                // The close button stays hidden while the query runs and returns once writing
                // starts, when cancelling is honoured.
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                string searchQuery = string.Empty;
                if (ShowDetailSearch)
                {
                    searchQuery += $" AND name ILIKE '%{EscapeSqlText(TxtVisitorNameSearch)}%' ";
                    searchQuery += $" AND section ILIKE '%{EscapeSqlText(TxtVisitorSectionSearch)}%' ";
                    searchQuery += $" AND company_name ILIKE '%{EscapeSqlText(TxtVisitorCompanyNameSearch)}%' ";
                }
                else
                {
                    searchQuery += $" AND ( name ILIKE '%{EscapeSqlText(TxtMacAndNameSearch)}%' OR company_name ILIKE '%{EscapeSqlText(TxtMacAndNameSearch)}%' ) ";
                }
                string query =
                           $@"
                           SELECT
                               id, name, birth,
                               phone, section, company_name, zone_level_id,
                               create_date, create_user, update_date, update_user,
                               mapping_yn, mapping_tag
                           FROM (
                               SELECT
                                   v.id, v.name,
                                   CASE WHEN v.birth = '' THEN ''
                                        ELSE CONCAT(SUBSTRING(v.birth, 1, 4), '-', SUBSTRING(v.birth, 5, 2), '-', SUBSTRING(v.birth, 7, 2))
                                   END AS birth,
                                   v.phone, v.section, v.company_name, v.zone_level_id,
                                   v.create_date, v.create_user, v.update_date, v.update_user,
                                   v.mapping_yn, v.mapping_tag
                               FROM ds_visitor v
                           ) AS ""Visitor""
                           WHERE 1=1 {searchQuery}
                           ORDER BY create_date desc ";
                // This overwrites the page rows held in lstVisitors with the full result.
                lstVisitors = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

                if (lstVisitors.Count < 1)
                {
                    MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", $"저장할 데이터가 존재하지 않습니다.", "");
                    messageBoxWindow.ShowDialog();
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                    return;
                }

                // Only the fields the sheet uses plus IDs and audit columns are copied; mapping
                // fields are not read.
                List<VisitorDataObject> tmpList = new List<VisitorDataObject>();
                for (int i = 0; i < lstVisitors.Count; i++)
                {
                    tmpList.Add(new VisitorDataObject
                    {
                        ID = Convert.ToInt32(lstVisitors[i][0]),
                        VisitorName = lstVisitors[i][1].ToString(),
                        VisitorBirth = lstVisitors[i][2].ToString(),
                        Phone = lstVisitors[i][3].ToString(),
                        Section = lstVisitors[i][4].ToString(),
                        Company = lstVisitors[i][5].ToString(),
                        ZoneLevel_ID = lstVisitors[i][6].ToString(),
                        CreateDate = lstVisitors[i][7].ToString(),
                        CreateUser = lstVisitors[i][8].ToString(),
                        UpdateDate = lstVisitors[i][9].ToString(),
                        UpdateUser = lstVisitors[i][10].ToString(),
                    });
                }

                logSaveLoadingWindowViewModel.LoadingText = $"Loading...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;
                string filePath = saveFileDialog.FileName;
                // true means written, false means cancelled through isCancel, and any exception
                // from the query-free write path is caught and reported as a failure.
                try
                {
                    if (await SaveToExcelAsync(tmpList, filePath, logSaveLoadingWindowViewModel))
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
                return;
            }
            else
            {
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
        }

        /// <summary>
        /// Builds the workbook on a thread-pool thread so the UI stays responsive: a header row,
        /// then one row per visitor with a running number, checking isCancel before each row and
        /// pushing progress to the window. A cancel returns false before anything is written to
        /// disk.
        /// </summary>
        private async Task<bool> SaveToExcelAsync(
        List<VisitorDataObject> logData, string filePath,
        LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            return await Task.Run(() =>
            {
                var workbook = new XSSFWorkbook();
                var sheet = workbook.CreateSheet("LogData");

                // 헤더 행 생성
                var headerRow = sheet.CreateRow(0);
                string[] headers = { "No", "방문자명", "구분", "연락처", "업체명", "생년월일" };

                for (int i = 0; i < headers.Length; i++)
                {
                    headerRow.CreateCell(i).SetCellValue(headers[i]);
                }

                // 로그 데이터 삽입
                for (int i = 0; i < logData.Count; i++)
                {
                    if (logSaveLoadingWindowViewModel.isCancel)
                    {
                        return false;
                    }

                    // Row 0 is the header, so visitor i goes to row i + 1.
                    var dataRow = sheet.CreateRow(i + 1);
                    var log = logData[i];

                    dataRow.CreateCell(0).SetCellValue((i + 1).ToString());
                    dataRow.CreateCell(1).SetCellValue(log.VisitorName);
                    dataRow.CreateCell(2).SetCellValue(log.Section);
                    dataRow.CreateCell(3).SetCellValue(log.Phone);
                    dataRow.CreateCell(4).SetCellValue(log.Company);
                    dataRow.CreateCell(5).SetCellValue(log.VisitorBirth);

                    //proccessbar
                    int percent = (int)((i + 1) * 100.0 / logData.Count);
                    // Bound properties are updated through the UI dispatcher because this loop
                    // runs off the UI thread.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        logSaveLoadingWindowViewModel.ProgressValue = percent;
                    });
                }

                // NPOI widths are in 1/256 of a character, so 2000 is about 8 characters and 6000
                // about 23.
                sheet.SetColumnWidth(0, 2000);
                sheet.SetColumnWidth(1, 3000);
                sheet.SetColumnWidth(2, 6000);
                sheet.SetColumnWidth(3, 6000);
                sheet.SetColumnWidth(4, 6000);
                sheet.SetColumnWidth(5, 6000);

                // 거의 완료 메시지 출력
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = $"거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                //파일 스트림 연결하여 파일로 저장
                using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(fs);
                }
                workbook.Close();

                return true;
            });
        }




        /// <summary>
        /// Same flow as the Excel export, reusing the current search and a timestamped default
        /// name, but with no row limit check before asking for the file.
        /// </summary>
        internal async Task ShowSaveFileDialog_CSV(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture);
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "CSV 파일 (*.csv)|*.csv",
                Title = "CSV 파일 저장",
                FileName = "작업자안전_방문자관리_" + timestamp + ".csv"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                string searchQuery = string.Empty;
                if (ShowDetailSearch)
                {
                    searchQuery += $" AND name ILIKE '%{EscapeSqlText(TxtVisitorNameSearch)}%' ";
                    searchQuery += $" AND section ILIKE '%{EscapeSqlText(TxtVisitorSectionSearch)}%' ";
                    searchQuery += $" AND company_name ILIKE '%{EscapeSqlText(TxtVisitorCompanyNameSearch)}%' ";
                }
                else
                {
                    searchQuery += $" AND ( name ILIKE '%{EscapeSqlText(TxtMacAndNameSearch)}%' OR company_name ILIKE '%{EscapeSqlText(TxtMacAndNameSearch)}%' ) ";
                }
                // Unpaged and ordered newest first, independent of sortQuery.
                string query =
                           $@"
                           SELECT
                               id, name, birth,
                               phone, section, company_name, zone_level_id,
                               create_date, create_user, update_date, update_user,
                               mapping_yn, mapping_tag
                           FROM (
                               SELECT
                                   v.id, v.name,
                                   CASE WHEN v.birth = '' THEN ''
                                        ELSE CONCAT(SUBSTRING(v.birth, 1, 4), '-', SUBSTRING(v.birth, 5, 2), '-', SUBSTRING(v.birth, 7, 2))
                                   END AS birth,
                                   v.phone, v.section, v.company_name, v.zone_level_id,
                                   v.create_date, v.create_user, v.update_date, v.update_user,
                                   v.mapping_yn, v.mapping_tag
                               FROM ds_visitor v
                           ) AS ""Visitor""
                           WHERE 1=1 {searchQuery}
                           ORDER BY create_date desc ";
                lstVisitors = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

                if (lstVisitors.Count < 1)
                {
                    MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", $"저장할 데이터가 존재하지 않습니다.", "");
                    messageBoxWindow.ShowDialog();
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                    return;
                }

                List<VisitorDataObject> tmpList = new List<VisitorDataObject>();
                for (int i = 0; i < lstVisitors.Count; i++)
                {
                    tmpList.Add(new VisitorDataObject
                    {
                        ID = Convert.ToInt32(lstVisitors[i][0]),
                        VisitorName = lstVisitors[i][1].ToString(),
                        VisitorBirth = lstVisitors[i][2].ToString(),
                        Phone = lstVisitors[i][3].ToString(),
                        Section = lstVisitors[i][4].ToString(),
                        Company = lstVisitors[i][5].ToString(),
                        ZoneLevel_ID = lstVisitors[i][6].ToString(),
                        CreateDate = lstVisitors[i][7].ToString(),
                        CreateUser = lstVisitors[i][8].ToString(),
                        UpdateDate = lstVisitors[i][9].ToString(),
                        UpdateUser = lstVisitors[i][10].ToString(),
                    });
                }

                logSaveLoadingWindowViewModel.LoadingText = $"Loading...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;
                string filePath = saveFileDialog.FileName;
                try
                {
                    if (await SaveToCsvAsync(tmpList, filePath, logSaveLoadingWindowViewModel))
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
                return;
            }
        }

        /// <summary>
        /// Builds the whole CSV in memory on a thread-pool thread, one line per visitor after a
        /// header, checking isCancel before each line and reporting progress through the
        /// dispatcher. Text fields go through CsvText.Field while the running number is written as
        /// is.
        /// </summary>
        private async Task<bool> SaveToCsvAsync(
        List<VisitorDataObject> logData, string filePath,
        LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            return await Task.Run(() =>
            {
                StringBuilder csv = new StringBuilder();

                // 헤더 행 추가
                csv.AppendLine("No,방문자명,구분,연락처,업체명,생년월일");

                // 로그 데이터 추가
                for (int i = 0; i < logData.Count; i++)
                {
                    // A cancel returns false before any file is created.
                    if (logSaveLoadingWindowViewModel.isCancel)
                    {
                        return false;
                    }

                    var log = logData[i];
                    csv.AppendLine($"{i + 1},{CsvText.Field(log.VisitorName)},{CsvText.Field(log.Section)},{CsvText.Field(log.Phone)},{CsvText.Field(log.Company)},{CsvText.Field(log.VisitorBirth)}");

                    //proccessbar
                    int percent = (int)((i + 1) * 100.0 / logData.Count);
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        logSaveLoadingWindowViewModel.ProgressValue = percent;
                    });
                }

                // 거의 완료 메시지 출력
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = $"거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                //파일 스트림 연결하여 파일로 저장
                File.WriteAllText(filePath, csv.ToString(), Encoding.UTF8);

                return true;
            });
        }

        #endregion

    }




}
