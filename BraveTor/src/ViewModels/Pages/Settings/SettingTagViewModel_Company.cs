/*
 * Lists, searches, pages, sorts, creates, edits, deletes and exports company rows in the
 * ds_company table. Commands wired in the constructor lead to GetCompanys, which builds a filter
 * from the normal or detail search fields, optionally recounts matches, fetches one page and hands
 * the string rows to SetCompanys to fill Companys and the five page buttons. Paging state in
 * CurrentPage, LastPage, mPageBtnGroupCount and mTotalRefresh is read directly, so callers set it
 * before reloading. Saving validates the form, then inserts when SelectedCompany is null and
 * updates otherwise. Exports fetch every match and write Excel or CSV on a worker thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using BraveTor.Commons;
using BraveTor.Connections;
using BraveTor.DataBaseQueryBuilding;

using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages.Settings;
using BraveTor.Views.Windows;

namespace BraveTor.ViewModels.Pages.Settings
{
    public class SettingTagViewModel_Company : NotifyPropertyChanged
    {

        /// <summary>
        /// Visibility of the first of five page-number buttons. getPageVisibility and the &gt;&gt;
        /// branch of CmdListPageControl set all five of these together, collapsing buttons past
        /// LastPage when the last group is shown.
        /// </summary>
        private Visibility _visi_PageBtn1;
        /// <summary>
        /// 목록 페이지버튼1 표시여부
        /// </summary>
        public Visibility VISI_PageBtn1
        {
            get => _visi_PageBtn1;
            set
            {
                _visi_PageBtn1 = value;
                OnPropertyChanged(nameof(VISI_PageBtn1));
            }
        }

        private Visibility _visi_PageBtn2;
        /// <summary>
        /// 목록 페이지버튼2 표시여부
        /// </summary>
        public Visibility VISI_PageBtn2
        {
            get => _visi_PageBtn2;
            set
            {
                _visi_PageBtn2 = value;
                OnPropertyChanged(nameof(VISI_PageBtn2));
            }
        }

        private Visibility _visi_PageBtn3;
        /// <summary>
        /// 목록 페이지버튼3 표시여부
        /// </summary>
        public Visibility VISI_PageBtn3
        {
            get => _visi_PageBtn3;
            set
            {
                _visi_PageBtn3 = value;
                OnPropertyChanged(nameof(VISI_PageBtn3));
            }
        }

        private Visibility _visi_PageBtn4;
        /// <summary>
        /// 목록 페이지버튼4 표시여부
        /// </summary>
        public Visibility VISI_PageBtn4
        {
            get => _visi_PageBtn4;
            set
            {
                _visi_PageBtn4 = value;
                OnPropertyChanged(nameof(VISI_PageBtn4));
            }
        }

        private Visibility _visi_PageBtn5;
        /// <summary>
        /// 목록 페이지버튼5 표시여부
        /// </summary>
        public Visibility VISI_PageBtn5
        {
            get => _visi_PageBtn5;
            set
            {
                _visi_PageBtn5 = value;
                OnPropertyChanged(nameof(VISI_PageBtn5));
            }
        }

        /// <summary>
        /// Starts true to match CurrentPage 1. CmdListPageControl reads the five checked flags in
        /// order from 1 to 5, and the first one that is true tells it which button holds
        /// CurrentPage before it moves left or right.
        /// </summary>
        private bool _isCheckPageBtn1 = true;
        /// <summary>
        /// 목록 페이지버튼1 선택여부
        /// </summary>
        public bool IsCheckPageBtn1
        {
            get => _isCheckPageBtn1;
            set
            {
                _isCheckPageBtn1 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn1));
            }
        }

        private bool _isCheckPageBtn2 = false;
        /// <summary>
        /// 목록 페이지버튼2 선택여부
        /// </summary>
        public bool IsCheckPageBtn2
        {
            get => _isCheckPageBtn2;
            set
            {
                _isCheckPageBtn2 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn2));
            }
        }

        private bool _isCheckPageBtn3 = false;
        /// <summary>
        /// 목록 페이지버튼3 선택여부
        /// </summary>
        public bool IsCheckPageBtn3
        {
            get => _isCheckPageBtn3;
            set
            {
                _isCheckPageBtn3 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn3));
            }
        }

        private bool _isCheckPageBtn4 = false;
        /// <summary>
        /// 목록 페이지버튼4 선택여부
        /// </summary>
        public bool IsCheckPageBtn4
        {
            get => _isCheckPageBtn4;
            set
            {
                _isCheckPageBtn4 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn4));
            }
        }

        private bool _isCheckPageBtn5 = false;
        /// <summary>
        /// 목록 페이지버튼5 선택여부
        /// </summary>
        public bool IsCheckPageBtn5
        {
            get => _isCheckPageBtn5;
            set
            {
                _isCheckPageBtn5 = value;
                OnPropertyChanged(nameof(IsCheckPageBtn5));
            }
        }

        /// <summary>
        /// Buttons 1 to 5 start numbered 1 to 5, ListPaginationReset restores those values, and the
        /// paging code renumbers all five relative to CurrentPage whenever a group boundary is
        /// crossed.
        /// </summary>
        private int _numPageBtn1 = 1;
        /// <summary>
        /// 목록 페이지버튼1 페이지번호
        /// </summary>
        public int NumPageBtn1
        {
            get => _numPageBtn1;
            set
            {
                _numPageBtn1 = value;
                OnPropertyChanged(nameof(NumPageBtn1));
            }
        }

        private int _numPageBtn2 = 2;
        /// <summary>
        /// 목록 페이지버튼2 페이지번호
        /// </summary>
        public int NumPageBtn2
        {
            get => _numPageBtn2;
            set
            {
                _numPageBtn2 = value;
                OnPropertyChanged(nameof(NumPageBtn2));
            }
        }

        private int _numPageBtn3 = 3;
        /// <summary>
        /// 목록 페이지버튼3 페이지번호
        /// </summary>
        public int NumPageBtn3
        {
            get => _numPageBtn3;
            set
            {
                _numPageBtn3 = value;
                OnPropertyChanged(nameof(NumPageBtn3));
            }
        }

        private int _numPageBtn4 = 4;
        /// <summary>
        /// 목록 페이지버튼4 페이지번호
        /// </summary>
        public int NumPageBtn4
        {
            get => _numPageBtn4;
            set
            {
                _numPageBtn4 = value;
                OnPropertyChanged(nameof(NumPageBtn4));
            }
        }

        private int _numPageBtn5 = 5;
        /// <summary>
        /// 목록 페이지버튼5 페이지번호
        /// </summary>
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
        /// Count of rows matching the current filter. It is taken from the COUNT(*) query only
        /// while mTotalRefresh is true, and the Excel export also reads it to refuse a million rows
        /// or more.
        /// </summary>
        private int _total = 0;
        /// <summary>
        /// 목록 총 항목수
        /// </summary>
        public int Total
        {
            get => _total;
            set
            {
                _total = value;
                OnPropertyChanged(nameof(Total));
            }
        }

        /// <summary>
        /// 1-based page that GetCompanys fetches and that SetCompanys numbers rows from; every
        /// paging command changes it before reloading.
        /// </summary>
        private int _currentPage = 1;
        /// <summary>
        /// 목록 현재 페이지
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
        /// Number of pages, rounded up. SetCompanys computes it from Total and mListPageRow, and
        /// the &gt; and &gt;&gt; buttons do nothing once CurrentPage equals it.
        /// </summary>
        private int _lastPage = 0;
        /// <summary>
        /// 목록 마지막 페이지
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
        /// When true, GetCompanys and both exports filter with the three detail fields joined by
        /// AND; when false they match TxtNormalSearch against three columns joined by OR.
        /// </summary>
        private bool _showDetailSearch = false;
        /// <summary>
        /// 상세검색 표시여부
        /// </summary>
        public bool ShowDetailSearch
        {
            get => _showDetailSearch;
            set
            {
                _showDetailSearch = value;
                OnPropertyChanged(nameof(ShowDetailSearch));
            }
        }

        /// <summary>
        /// Form fields for the company being entered or edited; PageClear empties them and
        /// CmdCompanyChanged fills them from SelectedCompany.
        /// </summary>
        private string _txtCompanyName = "";
        /// <summary> 
        /// 업체명 
        /// </summary> 
        public string TxtCompanyName
        {
            get => _txtCompanyName;
            set
            {
                _txtCompanyName = value;
                OnPropertyChanged(nameof(TxtCompanyName));
            }
        }

        private string _txtCompanyCeoName = "";
        /// <summary> 
        /// 대표자명 
        /// </summary> 
        public string TxtCompanyCeoName
        {
            get => _txtCompanyCeoName;
            set
            {
                _txtCompanyCeoName = value;
                OnPropertyChanged(nameof(TxtCompanyCeoName));
            }
        }

        /// <summary>
        /// Accepted either as 10 bare digits or in 3-2-5 hyphenated form. Save checks it only while
        /// EnableCompanyBusinessNumber is true, and getBusinessNumHypen stores it hyphenated.
        /// </summary>
        private string _txtCompanyBusinessNumber = "";
        /// <summary> 
        /// 사업자번호 
        /// </summary> 
        public string TxtCompanyBusinessNumber
        {
            get => _txtCompanyBusinessNumber;
            set
            {
                _txtCompanyBusinessNumber = value;
                OnPropertyChanged(nameof(TxtCompanyBusinessNumber));
            }
        }

        /// <summary>
        /// Accepted as 10 or 11 bare digits or in a 3-3-4 or 3-4-4 hyphenated form;
        /// getPhoneNumHypen adds hyphens to the bare forms before the value is written.
        /// </summary>
        private string _txtCompanyPhone = "";
        /// <summary> 
        /// 연락처 
        /// </summary> 
        public string TxtCompanyPhone
        {
            get => _txtCompanyPhone;
            set
            {
                _txtCompanyPhone = value;
                OnPropertyChanged(nameof(TxtCompanyPhone));
            }
        }

        private string _txtCompanyBigo = "";
        /// <summary> 
        /// 비고 
        /// </summary> 
        public string TxtCompanyBigo
        {
            get => _txtCompanyBigo;
            set
            {
                _txtCompanyBigo = value;
                OnPropertyChanged(nameof(TxtCompanyBigo));
            }
        }

        /// <summary>
        /// Search inputs are read each time a query is built, so typing alone changes nothing until
        /// a search, reset, paging or sort command reloads the list.
        /// </summary>
        private string _txtNormalSearch = "";
        /// <summary> 
        /// 일반 검색어
        /// </summary> 
        public string TxtNormalSearch
        {
            get => _txtNormalSearch;
            set
            {
                _txtNormalSearch = value;
                OnPropertyChanged(nameof(TxtNormalSearch));
            }
        }

        private string _txtCompanyNameSearch = "";
        /// <summary> 
        /// 업체명 검색어
        /// </summary> 
        public string TxtCompanyNameSearch
        {
            get => _txtCompanyNameSearch;
            set
            {
                _txtCompanyNameSearch = value;
                OnPropertyChanged(nameof(TxtCompanyNameSearch));
            }
        }

        private string _txtCompanyCeoNameSearch = "";
        /// <summary> 
        /// 대표자명 검색어
        /// </summary> 
        public string TxtCompanyCeoNameSearch
        {
            get => _txtCompanyCeoNameSearch;
            set
            {
                _txtCompanyCeoNameSearch = value;
                OnPropertyChanged(nameof(TxtCompanyCeoNameSearch));
            }
        }

        private string _txtCompanyPhoneSearch = "";
        /// <summary> 
        /// 연락처 검색어
        /// </summary> 
        public string TxtCompanyPhoneSearch
        {
            get => _txtCompanyPhoneSearch;
            set
            {
                _txtCompanyPhoneSearch = value;
                OnPropertyChanged(nameof(TxtCompanyPhoneSearch));
            }
        }

        /// <summary>
        /// True for a new entry and false once an existing company is loaded into the form. While
        /// false, saving skips every business-number check, and UpdateCompany leaves
        /// business_number out of its SET list, so the stored number is kept.
        /// </summary>
        private bool _enableCompanyBusinessNumber = true;
        /// <summary>
        /// 업체 사업자번호 사용 여부
        /// </summary>
        public bool EnableCompanyBusinessNumber
        {
            get => _enableCompanyBusinessNumber;
            set
            {
                _enableCompanyBusinessNumber = value;
                OnPropertyChanged(nameof(EnableCompanyBusinessNumber));
            }
        }

        /// <summary>
        /// CmdShowDetailSearch keeps this the opposite of ShowDetailSearch, so exactly one of the
        /// two search modes is enabled.
        /// </summary>
        private bool _enableNormalSearch = true;
        /// <summary>
        /// 일반 검색 사용 여부
        /// </summary>
        public bool EnableNormalSearch
        {
            get => _enableNormalSearch;
            set
            {
                _enableNormalSearch = value;
                OnPropertyChanged(nameof(EnableNormalSearch));
            }
        }

        /// <summary>
        /// Rows of the current page. SetCompanys replaces the whole collection on every load rather
        /// than editing it, and the setter raises a change only when a different instance is
        /// assigned.
        /// </summary>
        private ObservableCollection<CompanyDataObject> _Companys;
        /// <summary>
        /// 업체 리스트
        /// </summary>
        public ObservableCollection<CompanyDataObject> Companys
        {
            get => _Companys;
            set
            {
                if (_Companys != value)
                {
                    _Companys = value;
                    OnPropertyChanged(nameof(Companys));
                }
            }
        }

        /// <summary>
        /// Null means the form holds a new company, so CmdCompanySave inserts; a value means edit,
        /// so it updates by that object's id. PageClear resets it to null.
        /// </summary>
        private CompanyDataObject _selectedCompany;
        /// <summary>
        /// 선택된 업체
        /// </summary>
        public CompanyDataObject SelectedCompany
        {
            get => _selectedCompany;
            set
            {
                if (_selectedCompany != value)
                {
                    _selectedCompany = value;
                    OnPropertyChanged(nameof(SelectedCompany));
                }
            }
        }

        public ICommand NavigationPageCommand { get; set; }
        public ICommand PageLoadedCommand { get; set; }

        
        public ICommand CompanyCreateCommand { get; set; }
        public ICommand CompanySaveCommand { get; set; }
        public ICommand CompanyDeleteCommand { get; set; }
        public ICommand CompanyChangedCommand { get; set; }
        public ICommand SearchCommand { get; set; }
        public ICommand ShowDetailSearchCommand { get; set; }
        public ICommand SearchResetCommand { get; set; }
        /// <summary>
        /// ListPageControlCommand takes "1" to "4" for the first, previous, next and last buttons;
        /// ListPageChangeCommand takes a page number; ListOrderChangeCommand takes a column code
        /// from 1 to 4.
        /// </summary>
        public ICommand ListPageControlCommand { get; set; }
        public ICommand ListPageChangeCommand { get; set; }
        public ICommand ListOrderChangeCommand { get; set; }
        /// <summary>
        /// Opens the export loading window through CmdLogSave; the Excel and CSV methods further
        /// down do the actual work.
        /// </summary>
        public ICommand LogSaveCommand { get; }

        /// <summary>
        /// Used to navigate back to the settings page and to supply the user id written into
        /// create_user and update_user.
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Page whose tbBusinessNumber and tbPhone boxes get input filters attached in the
        /// constructor.
        /// </summary>
        private SettingTag_Company _settingTag_Company;


        /// <summary>
        /// Rows per page: the LIMIT in GetCompanys, the divisor for LastPage and the step used for
        /// SequenceNum.
        /// </summary>
        public int mListPageRow = 10;

        /// <summary>
        /// 1-based index of the group of five page buttons on screen, so group 2 covers pages 6 to
        /// 10. getPageVisibility compares LastPage with this index times five to decide whether the
        /// last group is shown.
        /// </summary>
        public int mPageBtnGroupCount = 1;

        /// <summary>
        /// When true, the next GetCompanys also runs the COUNT(*) query and SetCompanys recomputes
        /// Total, LastPage and the button layout. Paging and edits set it false, and only
        /// ListPaginationReset sets it back to true, so it stays false across loads until then.
        /// </summary>
        public bool mTotalRefresh = true;

        /// <summary>
        /// Spliced after ORDER BY in GetCompanys. CmdListOrderChange replaces it, always keeping
        /// create_date desc as a second key so rows with equal sort values fall back to newest
        /// first.
        /// </summary>
        private string sortQuery = "create_date desc";

        /// <summary>
        /// Raw rows from the last select, one list of strings per row in SELECT column order, so
        /// index 0 is id and index 5 is bigo. The export methods overwrite it with every matching
        /// row, and CmdListOrderChange reloads only when it is non-empty.
        /// </summary>
        private List <List<string>> lstCompanys = new List<List<string>>();
        /// <summary>
        /// Result of the last COUNT(*) query, one row whose first cell is the total; it keeps the
        /// earlier value while mTotalRefresh is false.
        /// </summary>
        private List<List<string>> lstCompanyTotal = new List<List<string>>();

        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();

        /// <summary>
        /// Wires every command to its handler and attaches the digit filters; the page passed in
        /// must already have its tbBusinessNumber and tbPhone controls created, since they are used
        /// right away.
        /// </summary>
        public SettingTagViewModel_Company(MainWindowViewModel mainWindowViewModel, SettingTag_Company settingTag_Company)
        {
            _mainWindowViewModel = mainWindowViewModel;
            _settingTag_Company = settingTag_Company;

            NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);
            PageLoadedCommand = new RelayCommand(CmdPageLoaded);

            CompanyCreateCommand = new RelayCommand(CmdCompanyCreate);       
            CompanySaveCommand = new RelayCommand<System.Collections.IEnumerable>(CmdCompanySave);
            CompanyDeleteCommand = new RelayCommand<System.Collections.IEnumerable>(CmdCompanyDelete);
            CompanyChangedCommand = new RelayCommand(CmdCompanyChanged);
            SearchCommand = new RelayCommand(CmdSearch);
            ShowDetailSearchCommand = new RelayCommand(CmdShowDetailSearch);
            SearchResetCommand = new RelayCommand(CmdSearchReset);
            ListPageControlCommand = new RelayCommand<string>(CmdListPageControl);
            ListPageChangeCommand = new RelayCommand<object>(CmdListPageChange);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);
            LogSaveCommand = new RelayCommand(CmdLogSave);

            // These handlers see each typed chunk before it reaches the text box, so setting
            // Handled there stops it from being entered.
            _settingTag_Company.tbBusinessNumber.PreviewTextInput += TbBusinessNumber_PreviewTextInput;
            _settingTag_Company.tbPhone.PreviewTextInput += TbPhone_PreviewTextInput;
        }

        /// <summary>
        /// Lets a typed chunk through when it contains a hyphen or has no non-digit character, and
        /// blocks it otherwise by marking the event handled. For example "7" and "-" pass, while
        /// "a" is blocked.
        /// </summary>
        private void TbPhone_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            Regex regex = new Regex(@"[^0-9]+");
            if (e.Text.Contains("-") || !regex.IsMatch(e.Text))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same filter as the phone box, so both the bare-digit and hyphenated business-number
        /// forms that save accepts can be typed.
        /// </summary>
        private void TbBusinessNumber_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            Regex regex = new Regex(@"[^0-9]+");
            if (e.Text.Contains("-") || !regex.IsMatch(e.Text))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Clears the form and reloads using the page, sort and filter state already set;
        /// pagination is not reset here, so the same page is fetched again.
        /// </summary>
        private async void CmdPageLoaded()
        {
            PageClear();

            await GetCompanys();

        }

        /// <summary>
        /// The Back flag returns to the settings page held by the main view model; any other value
        /// reloads this page in place.
        /// </summary>
        private void CmdNavigateCommand(object para)
        {
            if (System.Convert.ToInt32(para) == (int)Enums.NavigationFlag.Back)
            {
                _mainWindowViewModel.FramePage = _mainWindowViewModel.settingsPage;
            }
            else
            {
                CmdPageLoaded();
            }
        }

        /// <summary>
        /// A new entry only needs an empty form and SelectedCompany set to null, which makes the
        /// next save an insert.
        /// </summary>
        private void CmdCompanyCreate()
        {
            PageClear();
        }


        
        /// <summary>
        /// Builds the WHERE filter, optionally refreshes the total, fetches one page and passes
        /// both results to SetCompanys. It reads CurrentPage, mListPageRow, mTotalRefresh,
        /// ShowDetailSearch and sortQuery as they stand, so callers set those first.
        /// </summary>
        public async Task GetCompanys()
        {
            int pageNo = CurrentPage;
            int pageRow = mListPageRow;

            string searchQuery = "";

            // Detail mode ANDs three substring filters. An empty field gives ILIKE '%%', which
            // matches any non-null value, so a blank field does not narrow the list.
            if (ShowDetailSearch == true)
            {
                // EscapeSql doubles single quotes so a quote typed into a search field stays
                // inside the string literal.
                searchQuery = searchQuery + (" AND company_name ILIKE '%" + EscapeSql(TxtCompanyNameSearch) + "%' ");
                searchQuery = searchQuery + (" AND ceo_name ILIKE '%" + EscapeSql(TxtCompanyCeoNameSearch) + "%' ");
                searchQuery = searchQuery + (" AND phone ILIKE '%" + EscapeSql(TxtCompanyPhoneSearch) + "%' ");
            }
            else
            {
                // Normal mode matches one text against name, CEO name or phone; ILIKE is
                // PostgreSQL's case-insensitive LIKE, so "abc" also finds "ABC".
                searchQuery = searchQuery + $" AND ( company_name ILIKE '%{EscapeSql(TxtNormalSearch)}%' OR ceo_name ILIKE '%{EscapeSql(TxtNormalSearch)}%' OR phone ILIKE '%{EscapeSql(TxtNormalSearch)}%' ) ";
            }


            // ------ Total 리프레쉬
            if (mTotalRefresh == true)
            {
                // WHERE 1=1 lets every filter start with AND, so the same searchQuery string works
                // whether it holds one condition or three.
                string query_Total = $@"
                                    SELECT COUNT(*) AS ""TotalRows""
                                    FROM ds_company c
                                    WHERE 1=1 " + searchQuery + ";";


                // Kept in lstCompanyTotal, whose first cell SetCompanys reads as the total.
                lstCompanyTotal = await SOLDERAQueryClient.Instance.TrySelectQuery(query_Total);


            }


            // ------ 리스트
            int offset = ((pageNo) - 1) * pageRow;
            // OFFSET skips the rows of earlier pages: page 3 with 10 rows per page gives (3 - 1) *
            // 10 = 20, so rows 21 to 30 of the sorted result come back.
            string query = $@"
                           SELECT 
                               id,
                               company_name,
                               ceo_name,
                               business_number,
                               phone,
                               bigo,
                               create_date,
                               create_user,
                               update_date,
                               update_user
                           FROM ds_company c
                           WHERE 1=1 " + searchQuery + $@"
                           ORDER BY " + sortQuery + $" OFFSET {offset} LIMIT {pageRow};";

            // Each row arrives as strings in SELECT order; SetCompanys maps the first six columns
            // and does not read the create and update columns.
            lstCompanys = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            SetCompanys();
        }

        /// <summary>
        /// Turns the raw query results into Companys and, when a fresh count was taken, into Total,
        /// LastPage and the page-button layout.
        /// </summary>
        private void SetCompanys()
        {
            if (mTotalRefresh == true)
            {
                // Expects the count query to have returned a row; its first cell holds the total
                // as text.
                Total = Convert.ToInt32(lstCompanyTotal[0][0]);

                // Rounds up to whole pages: 23 rows at 10 per page gives 23 % 10 = 3, so LastPage
                // = 2 + 1 = 3, while 30 rows gives exactly 3.
                if (Total % mListPageRow > 0)
                {
                    LastPage = (Total / mListPageRow) + 1;
                }
                else
                {
                    LastPage = (Total / mListPageRow);
                }


                // Lays out the buttons for the current group, then marks button 1 as holding
                // CurrentPage, which is where ListPaginationReset leaves it.
                getPageVisibility();
                IsCheckPageBtn1 = true;
            }


            // Without rows Companys becomes an empty collection. lstCompanyTotal is also checked
            // because, while mTotalRefresh is false, it still holds the count from an earlier
            // refresh.
            if (lstCompanyTotal.Count > 0 && lstCompanys.Count > 0)
            {
                Companys = new ObservableCollection<CompanyDataObject>();

                for (int i = 0; i < lstCompanys.Count; i++)
                {

                    // SequenceNum is the row's position across all pages in the current sort: on
                    // page 3 with 10 rows per page, the first row gets 3 * 10 - 10 + 0 + 1 = 21.
                    // The id is the database key that update and delete use.
                    Companys.Add(new CompanyDataObject()
                    {
                        SequenceNum = (CurrentPage * mListPageRow) - mListPageRow + i + 1,
                        id = Convert.ToInt32(lstCompanys[i][0]),
                        CompanyName = lstCompanys[i][1].ToString(),
                        CeoName = lstCompanys[i][2].ToString(),
                        BusinessNumber = lstCompanys[i][3].ToString(),
                        Phone = lstCompanys[i][4].ToString(),
                        Bigo = lstCompanys[i][5].ToString(),
                    });
                }

            }
            else
            {
                Companys = new ObservableCollection<CompanyDataObject>();
            }
        }

        /// <summary>
        /// Validates the form, asks for confirmation, then inserts or updates depending on
        /// SelectedCompany and reloads the list. Checks run in a fixed order and stop at the first
        /// failure with an error box, so the user sees one problem per attempt.
        /// </summary>
        internal async void CmdCompanySave(System.Collections.IEnumerable selectedItems)
        {
            
            //저장시 체크
            if (String.IsNullOrEmpty(TxtCompanyName))
            {
                MessageBoxWindow mbw = new MessageBoxWindow("에러", "업체명을 입력해주세요.", "");
                mbw.ShowDialog();
                return;
            }
            else if (String.IsNullOrEmpty(TxtCompanyCeoName))
            {
                MessageBoxWindow mbw = new MessageBoxWindow("에러", "대표자명을 입력해주세요.", "");
                mbw.ShowDialog();
                return;
            }
            else if (String.IsNullOrEmpty(TxtCompanyBusinessNumber))
            {
                MessageBoxWindow mbw = new MessageBoxWindow("에러", "사업자번호를 입력해주세요.", "");
                mbw.ShowDialog();
                return;
            }
            else if (String.IsNullOrEmpty(TxtCompanyPhone))
            {
                MessageBoxWindow mbw = new MessageBoxWindow("에러", "연락처를 입력해주세요.", "");
                mbw.ShowDialog();
                return;
            }
            else
            {
                string pattern = "";

                // Business-number checks run only for a new entry; in edit mode the number is not
                // written by UpdateCompany, so the whole block is skipped.
                if (EnableCompanyBusinessNumber == true)
                {
                    pattern = @"^\d{3}-\d{2}-\d{5}$";
                    // A 10-character value is treated as bare digits: TryParse rejects letters,
                    // the checksum verifies the last digit, and the duplicate lookup hyphenates it
                    // so it compares against the stored 3-2-5 form.
                    if (_txtCompanyBusinessNumber.Length == 10)
                    {
                        long businessNumPackage = 0;
                        if (!long.TryParse(TxtCompanyBusinessNumber, out businessNumPackage))
                        {
                            MessageBoxWindow mbw = new MessageBoxWindow("에러", "올바른 사업자번호 형식이 아닙니다.", "");
                            mbw.ShowDialog();
                            return;
                        }
                        if (CheckCompanyBusinessNumber(TxtCompanyBusinessNumber) == false)
                        {
                            MessageBoxWindow mbw = new MessageBoxWindow("에러", "올바른 사업자번호 형식이 아닙니다.", "");
                            mbw.ShowDialog();
                            return;
                        }

                        // A count above zero means a row already holds the same hyphenated number.
                        int bizNum = await CheckSameBusinessNumber(TxtCompanyBusinessNumber);
                        if (bizNum > 0)
                        {
                            MessageBoxWindow mbw = new MessageBoxWindow("에러", "중복된 사업자번호가 존재합니다.", "");
                            mbw.ShowDialog();
                            return;
                        }
                    }
                    else
                    {
                        // Any other length must already be in 3-2-5 hyphenated form, such as
                        // 123-45-67891, before the same checksum and duplicate checks run.
                        if (!Regex.IsMatch(_txtCompanyBusinessNumber, pattern)) 
                        {
                            MessageBoxWindow mbw = new MessageBoxWindow("에러", "올바른 사업자번호 형식이 아닙니다.", "");
                            mbw.ShowDialog();
                            return;
                        }
                        if (CheckCompanyBusinessNumber(TxtCompanyBusinessNumber) == false)
                        {
                            MessageBoxWindow mbw = new MessageBoxWindow("에러", "올바른 사업자번호 형식이 아닙니다.", "");
                            mbw.ShowDialog();
                            return;
                        }

                        int bizNum = await CheckSameBusinessNumber(TxtCompanyBusinessNumber);
                        if (bizNum > 0)
                        {
                            MessageBoxWindow mbw = new MessageBoxWindow("에러", "중복된 사업자번호가 존재합니다.", "");
                            mbw.ShowDialog();
                            return;
                        }
                    }


                }

                // The phone check runs for both new entries and edits: 10 or 11 characters must
                // parse as a number and get hyphenated on save, and anything else must already
                // look like 123-456-7890 or 123-4567-8901.
                pattern = @"^\d{3}-\d{3,4}-\d{4}$";
                if (TxtCompanyPhone.Length == 10 || TxtCompanyPhone.Length == 11)
                {
                    long phone = 0;
                    if (!long.TryParse(TxtCompanyPhone, out phone))
                    {
                        MessageBoxWindow mbw2 = new MessageBoxWindow("에러", "올바른 전화번호 형식이 아닙니다.", "");
                        mbw2.ShowDialog();
                        return;
                    }
                }
                else if (!Regex.IsMatch(TxtCompanyPhone, pattern))
                {
                    MessageBoxWindow mbw2 = new MessageBoxWindow("에러", "전화번호가 올바르지 않습니다.", "");
                    mbw2.ShowDialog();
                    return;
                }

            }

            // Nothing is written unless the user confirms; both branches below still rely on
            // SelectedCompany holding the row being edited at this point.
            if (new MessageBoxYesNoWindow("", "해당 업체를 저장하시겠습니까?", "").ShowDialog() == true)
            {
                if (SelectedCompany == null) //신규등록
                {
                    // After a successful insert the total has grown, so pagination returns to page
                    // 1 with a fresh count before the form is cleared for the next entry.
                    int result = await InsertCompany();
                    if (InsertResult(result) == false)
                    {
                        return;
                    }

                    ListPaginationReset();
                    PageClear();            
                }
                else //수정
                {
                    // UpdateCompany reads SelectedCompany.id, so PageClear, which nulls the
                    // selection, has to come after it.
                    int result = await UpdateCompany();
                    if (UpdateResult(result) == false)
                    {
                        return;
                    }

                    // An edit does not change the row count, so the count query is skipped and the
                    // reload stays on the same page.
                    mTotalRefresh = false;
                    PageClear();
                }


                // Shared reload for both branches, which fetches either the reset first page or
                // the unchanged current page.
                await GetCompanys();
            }
        }

        /// <summary>
        /// Deletes SelectedCompany after confirmation, then clears the form, returns to page 1 with
        /// a fresh count and reloads. The selection is passed to DeleteCompany before PageClear
        /// nulls it.
        /// </summary>
        internal async void CmdCompanyDelete(System.Collections.IEnumerable selectedItems)
        {
            if (SelectedCompany == null)
            {
                MessageBoxWindow mbw = new MessageBoxWindow("에러", "삭제할 업체를 선택해주세요.", "");
                mbw.ShowDialog();
                return;
            }

            if (new MessageBoxYesNoWindow("", SelectedCompany.CompanyName + " 업체를 삭제하시겠습니까?", "").ShowDialog() == true)
            {
                int result = await DeleteCompany(SelectedCompany);
                if (DeleteResult(result) == false)
                {
                    return;
                }

                PageClear();
                ListPaginationReset();
                await GetCompanys();
            }
        }

        /// <summary>
        /// Copies the selected row into the form and locks the business number, switching the form
        /// into edit mode. A null selection, such as after Companys is replaced, leaves the form as
        /// it is.
        /// </summary>
        private void CmdCompanyChanged()
        {
            if (SelectedCompany != null)
            {
                TxtCompanyName = SelectedCompany.CompanyName;
                TxtCompanyCeoName = SelectedCompany.CeoName;
                TxtCompanyBusinessNumber = SelectedCompany.BusinessNumber;
                TxtCompanyPhone = SelectedCompany.Phone;
                TxtCompanyBigo = SelectedCompany.Bigo;

                EnableCompanyBusinessNumber = false;
            }
        }

        /// <summary>
        /// Handles the first, previous, next and last buttons. The checked flags, read from 1 to 5,
        /// tell which button holds CurrentPage; moving within a group only shifts the flag, while
        /// crossing a group edge changes mPageBtnGroupCount and renumbers all five buttons.
        /// </summary>
        private async void CmdListPageControl(string parameter)
        {
            //1: <<버튼 , 2: <버튼   , 3:>버튼   , 4:>>버튼
            int numDistinguish = Convert.ToInt32(parameter);
            switch (numDistinguish)
            {
                // Jumps back to group 1 and numbers the buttons 1 to 5; getPageVisibility
                // collapses any button past LastPage.
                case 1: //<<버튼
                    if (CurrentPage == 1)
                    {
                        return;
                    }
                    else
                    {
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
                    break;
                case 2: //<버튼
                    if (CurrentPage == 1) { return; }

                    // Stepping left from button 1 crosses into the previous group: CurrentPage 6
                    // becomes 5 on button 5, and the buttons are renumbered 1 to 5 counting back
                    // from it.
                    if (IsCheckPageBtn1 == true)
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
                    else if (IsCheckPageBtn2 == true)
                    {
                        IsCheckPageBtn1 = true;
                        CurrentPage -= 1;
                    }
                    else if (IsCheckPageBtn3 == true)
                    {
                        IsCheckPageBtn2 = true;
                        CurrentPage -= 1;
                    }
                    else if (IsCheckPageBtn4 == true)
                    {
                        IsCheckPageBtn3 = true;
                        CurrentPage -= 1;
                    }
                    else if (IsCheckPageBtn5 == true)
                    {
                        IsCheckPageBtn4 = true;
                        CurrentPage -= 1;
                    }
                    break;
                case 3: //>버튼
                    if (CurrentPage == LastPage) { return; }

                    // Each step right moves the checked flag one button along. From button 5 it
                    // opens the next group, so page 5 becomes page 6 on button 1 of group 2, and
                    // getPageVisibility shows only the pages that exist, such as 6 and 7 when
                    // LastPage is 7.
                    if (IsCheckPageBtn1 == true)
                    {
                        IsCheckPageBtn2 = true;
                        CurrentPage += 1;
                    }
                    else if (IsCheckPageBtn2 == true)
                    {
                        IsCheckPageBtn3 = true;
                        CurrentPage += 1;
                    }
                    else if (IsCheckPageBtn3 == true)
                    {
                        IsCheckPageBtn4 = true;
                        CurrentPage += 1;
                    }
                    else if (IsCheckPageBtn4 == true)
                    {
                        IsCheckPageBtn5 = true;
                        CurrentPage += 1;
                    }
                    else if (IsCheckPageBtn5 == true)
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
                    break;
                case 4: //>>버튼
                    if (CurrentPage == LastPage) { return; }

                    CurrentPage = LastPage;
                    // The group index is LastPage / 5 + 1, so LastPage 7 gives group 2.
                    // getPageVisibility then shows buttons 1 and 2, and the branch below checks
                    // button 2 and renumbers them 6 and 7, counting back from the last page.
                    mPageBtnGroupCount = (LastPage / 5) + 1;

                    // With five pages or fewer, the layout set by SetCompanys already covers every
                    // page, so it is left unchanged.
                    if (LastPage > 5)
                    {
                        getPageVisibility();
                    }

                    // The rightmost visible button gets CurrentPage and the buttons to its left
                    // count down from it.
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

            // Every move above only needs a different page of rows, so the count query is skipped.
            mTotalRefresh = false;
            await GetCompanys();
        }

        /// <summary>
        /// Jumps straight to the clicked button's page; clicking the page already shown does
        /// nothing. The checked flags and group index are not changed here.
        /// </summary>
        private async void CmdListPageChange(object parameter)
        {
            if (Convert.ToInt32(parameter) == CurrentPage) { return; }
            CurrentPage = Convert.ToInt32(parameter);
            mTotalRefresh = false;
            await GetCompanys();
        }

        /// <summary>
        /// Column code from the last sort click; codes 1 to 4 stand for company name, CEO name,
        /// business number and phone.
        /// </summary>
        private int _listOrderColumnIndex = 0;
        /// <summary>
        /// True means that column is currently sorted ascending. At most one of the four is true
        /// because initSortingFlag clears all of them before any is set.
        /// </summary>
        private bool _isAscending_CompanyNameColumn = false;
        private bool _isAscending_CeoNameColumn = false;
        private bool _isAscending_BusinessNumberColumn = false;
        private bool _isAscending_PhoneColumn = false;

        /// <summary>
        /// Toggles the clicked column: the first click on company name sorts ascending and sets its
        /// flag, the next sorts descending and clears all flags, so a third click is ascending
        /// again. Clicking another column starts ascending. Unknown codes keep the previous order,
        /// and the page number is not reset.
        /// </summary>
        private void CmdListOrderChange(string parameter)
        {
            int order = Convert.ToInt32(parameter);
            _listOrderColumnIndex = order;
            switch (order)
            {
                case 1:
                    if (_isAscending_CompanyNameColumn == true)
                    {
                        initSortingFlag();
                        sortQuery = "company_name desc, create_date desc ";
                    }
                    else
                    {
                        initSortingFlag();
                        _isAscending_CompanyNameColumn = true;
                        sortQuery = " company_name asc, create_date desc ";
                    }
                    break;
                case 2:
                    if (_isAscending_CeoNameColumn == true)
                    {
                        initSortingFlag();
                        sortQuery = "ceo_name desc, create_date desc ";
                    }
                    else
                    {
                        initSortingFlag();
                        _isAscending_CeoNameColumn = true;
                        sortQuery = " ceo_name asc, create_date desc ";
                    }
                    break;
                case 3:
                    if (_isAscending_BusinessNumberColumn == true)
                    {
                        initSortingFlag();
                        sortQuery = "business_number desc, create_date desc ";
                    }
                    else
                    {
                        initSortingFlag();
                        _isAscending_BusinessNumberColumn = true;
                        sortQuery = " business_number asc, create_date desc ";
                    }
                    break;
                case 4:
                    if (_isAscending_PhoneColumn == true)
                    {
                        initSortingFlag();
                        sortQuery = "phone desc, create_date desc ";
                    }
                    else
                    {
                        initSortingFlag();
                        _isAscending_PhoneColumn = true;
                        sortQuery = " phone asc, create_date desc ";
                    }
                    break;
                default:
                    break;
            }

            // Reloads only when the last fetch returned rows; otherwise the new order is just
            // stored for the next load.
            if (lstCompanys.Count > 0)
            {
                GetCompanys();
            }
        }

        /// <summary>
        /// Decides which of the five buttons show. When the last page falls inside the current
        /// group, only LastPage % 5 buttons are shown and numbered up from CurrentPage; otherwise
        /// all five show and the caller sets their numbers.
        /// </summary>
        public void getPageVisibility()
        {
            //마지막 그룹일때, 남은 페이지만 표시
            if (LastPage < (mPageBtnGroupCount * 5))
            {
                //1개만 남았을때
                if (LastPage % 5 == 1)
                {
                    // LastPage 11 in group 3 lands here: 11 < 15 and 11 % 5 = 1, so only button 1,
                    // numbered with CurrentPage, stays visible.
                    NumPageBtn1 = CurrentPage;
                    VISI_PageBtn1 = Visibility.Visible;
                    VISI_PageBtn2 = Visibility.Collapsed;
                    VISI_PageBtn3 = Visibility.Collapsed;
                    VISI_PageBtn4 = Visibility.Collapsed;
                    VISI_PageBtn5 = Visibility.Collapsed;
                }
                //2개 남았을때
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
                //3개 남았을때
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
                //4개 남았을때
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
                //5개 남았을때
                else
                {
                    // A remainder of 0 means the last group is full, as with LastPage 10 in group
                    // 3 after the >> jump (10 / 5 + 1 = 3), so all five are shown.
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
                // Not the last group, for example LastPage 12 while in group 2 (12 is not below
                // 10), so all five stay visible.
                VISI_PageBtn1 = Visibility.Visible;
                VISI_PageBtn2 = Visibility.Visible;
                VISI_PageBtn3 = Visibility.Visible;
                VISI_PageBtn4 = Visibility.Visible;
                VISI_PageBtn5 = Visibility.Visible;
            }
        }


        /// <summary>
        /// Counts rows whose business_number equals the hyphenated input, so 1234567891 is looked
        /// up as 123-45-67891. The loop keeps the last row's first cell, and 0 comes back when no
        /// row is returned.
        /// </summary>
        private async Task<int> CheckSameBusinessNumber(string businessNum)
        {
            string query = "";
            query = "SELECT COUNT(*) as cnt FROM ds_company WHERE business_number = '" + EscapeSql(getBusinessNumHypen(businessNum)) + "'; ";

            List<List<string>> res = await SOLDERAQueryClient.Instance.TrySelectQuery(query);

            int count = 0;

            foreach (List<string> list in res)
            {
                count = Convert.ToInt32(list[0]);
            }

            return count;
        }

        /// <summary>
        /// Inserts the form as a new row with the business number and phone hyphenated, create_date
        /// set by NOW() and create_user from the main view model's user. InsertResult treats a
        /// result of 0 or less as failure.
        /// </summary>
        private async Task<int> InsertCompany()
        {
            string query = "";

            query = "INSERT INTO ds_company ( company_name, ceo_name, business_number, phone, bigo, create_date, create_user) VALUES ( '" + EscapeSql(TxtCompanyName) + "', '" + EscapeSql(TxtCompanyCeoName) + "', '" + EscapeSql(getBusinessNumHypen(TxtCompanyBusinessNumber)) + "', '" + EscapeSql(getPhoneNumHypen(TxtCompanyPhone)) + "', '" + EscapeSql(TxtCompanyBigo) + "', NOW(), '" + _mainWindowViewModel.user.id + "' ); ";

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

       

        /// <summary>
        /// Reports the outcome and returns whether the caller should go on; any result of 0 or less
        /// counts as a failed insert.
        /// </summary>
        private bool InsertResult(int result)
        {
            if (result <= 0)
            {
                MessageBoxWindow mbw = new MessageBoxWindow("에러", "신규저장을 실패하였습니다.", "");
                mbw.ShowDialog();
                return false;
            }
            else
            {
                MessageBoxWindow mbw1 = new MessageBoxWindow("알림", "신규저장을 완료하였습니다.", "");
                mbw1.ShowDialog();
                return true;
            }
        }

        /// <summary>
        /// Updates the row with SelectedCompany.id. business_number is not in the SET list, so the
        /// stored number is kept, and update_date and update_user are stamped instead of the create
        /// columns.
        /// </summary>
        private async Task<int> UpdateCompany()
        {
            string query = "";

            query = "Update ds_company SET company_name = '" + EscapeSql(TxtCompanyName) + "', ceo_name = '" + EscapeSql(TxtCompanyCeoName) + "', phone = '" + EscapeSql(getPhoneNumHypen(TxtCompanyPhone)) + "', bigo = '" + EscapeSql(TxtCompanyBigo) + "', update_date = NOW(), update_user = '" + _mainWindowViewModel.user.id + "' WHERE id = " + SelectedCompany.id.ToString() + "; ";

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// Same reporting as InsertResult, with the wording for an edit.
        /// </summary>
        private bool UpdateResult(int result)
        {
            if (result <= 0)
            {
                MessageBoxWindow mbw = new MessageBoxWindow("에러", "저장을 실패하였습니다.", "");
                mbw.ShowDialog();
                return false;
            }
            else
            {
                MessageBoxWindow mbw1 = new MessageBoxWindow("알림", "저장을 완료하였습니다.", "");
                mbw1.ShowDialog();
                return true;
            }
        }

        /// <summary>
        /// Deletes by id only, so the passed object must carry the id loaded from the database.
        /// </summary>
        private async Task<int> DeleteCompany(CompanyDataObject Company)
        {
            string query = "";

            query = "delete from ds_company WHERE id = " + Company.id.ToString() + "; ";

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

    

        /// <summary>
        /// A result of 0 or less, such as when no row has that id, is reported as a failed delete.
        /// </summary>
        private bool DeleteResult(int result)
        {
            if (result <= 0)
            {
                MessageBoxWindow mbw = new MessageBoxWindow("에러", "삭제를 실패하였습니다.", "");
                mbw.ShowDialog();
                return false;
            }
            else
            {
                MessageBoxWindow mbw1 = new MessageBoxWindow("알림", "삭제를 완료하였습니다.", "");
                mbw1.ShowDialog();
                return true;
            }
        }

        /// <summary>
        /// A new search starts at page 1 with a fresh count, since the number of matches may have
        /// changed.
        /// </summary>
        private async void CmdSearch()
        {
            ListPaginationReset();
            await GetCompanys();
        }

        /// <summary>
        /// Flips between normal and detail search. The texts of both modes are kept, and the next
        /// load uses whichever mode is active.
        /// </summary>
        private void CmdShowDetailSearch()
        {
            if (ShowDetailSearch == false)
            {
                ShowDetailSearch = true;
                EnableNormalSearch = false;
            }
            else
            {
                ShowDetailSearch = false;
                EnableNormalSearch = true;
            }
        }

        /// <summary>
        /// Resets to page 1 with a fresh count and empties every search text before reloading, so
        /// the filter no longer narrows by anything typed; the search mode itself is kept.
        /// </summary>
        private async void CmdSearchReset()
        {
            ListPaginationReset();
            SearchClear();
            await GetCompanys();
        }

        /// <summary>
        /// Puts the form in new-entry mode: empty fields, the business number enabled and no
        /// selection, so the next save inserts.
        /// </summary>
        private void PageClear()
        {
            TxtCompanyName = "";
            TxtCompanyCeoName = "";
            TxtCompanyBusinessNumber = "";
            TxtCompanyPhone = "";
            TxtCompanyBigo = "";
            EnableCompanyBusinessNumber = true;
            SelectedCompany = null;
        }

        private void SearchClear()
        {
            TxtNormalSearch = "";
            TxtCompanyNameSearch = "";
            TxtCompanyCeoNameSearch = "";
            TxtCompanyPhoneSearch = "";
        }

        /// <summary>
        /// Returns paging to page 1 of group 1 and asks the next GetCompanys for a new count, after
        /// which SetCompanys also redoes the button layout and checks button 1.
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
        /// Doubles each single quote so text can sit inside a single-quoted SQL literal, for
        /// example it's becomes it''s; null comes back as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }


        /// <summary>
        /// Adds hyphens only to a 10-character value: "1234567891" becomes "123-4567891", then
        /// "123-45-67891" because the second insert counts the first hyphen. Other lengths,
        /// including already hyphenated 12-character input, come back unchanged.
        /// </summary>
        private string getBusinessNumHypen(string businessNum) //사업자번호에 -추가
        {
            string businessNumFormat = businessNum;
            if (businessNum.Length == 10)
            {
                businessNumFormat = businessNumFormat.Insert(3, "-");
                businessNumFormat = businessNumFormat.Insert(6, "-");
            }

            return businessNumFormat;
        }


        /// <summary>
        /// 11 characters: "12345678901" becomes "123-45678901", then "123-4567-8901". 10
        /// characters: "1234567890" becomes "123-456-7890". Any other length, such as already
        /// hyphenated input, comes back unchanged.
        /// </summary>
        private string getPhoneNumHypen(string phone) //전화번호에 -추가
        {
            string phoneNumFormat = phone;

            if (phone.Length == 11)
            {
                phoneNumFormat = phone.Insert(3, "-");
                phoneNumFormat = phoneNumFormat.Insert(8, "-");
            }
            else if (phone.Length == 10)
            {
                phoneNumFormat = phone.Insert(3, "-");
                phoneNumFormat = phoneNumFormat.Insert(7, "-");
            }

            return phoneNumFormat;
        }

        /// <summary>
        /// Checks a business number's last digit against the first nine. After hyphens are removed
        /// it must be 10 characters and not all zeros. Each of the first nine digits is multiplied
        /// by the matching digit of weight, the ninth digit times 5 divided by 10 is added, and the
        /// last digit of that sum is subtracted from 10, with 0 staying 0.
        /// </summary>
        public bool CheckCompanyBusinessNumber(string businessNum)
        {
            businessNum = businessNum.Replace("-", "");
            if (businessNum.Length != 10 || Convert.ToDouble(businessNum) == 0)
            {
                return false;
            }

            int sum = 0;
            string weight = "137137135";

            for (int i = 0; i < weight.Length; i++)
            {
                int digit = (int)Char.GetNumericValue(businessNum[i]);
                int factor = (int)Char.GetNumericValue(weight[i]);
                sum += digit * factor;
            }

            // For 1234567891 the weighted sum is 1+6+21+4+15+42+7+24+45 = 165, and the ninth digit
            // adds 9 * 5 / 10 = 4 by integer division, giving 169; 169 % 10 = 9 and 10 - 9 = 1,
            // which matches the last digit, so it passes.
            int carry = (int)Char.GetNumericValue(businessNum[8]) * 5 / 10;
            sum += carry;
            sum = sum % 10;
            // A remainder of 0 stays 0 rather than becoming 10, so the expected digit is always 0
            // to 9.
            if (sum != 0)
            {
                sum = 10 - sum;
            }
            if (sum != (int)Char.GetNumericValue(businessNum[9]))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clears the ascending flag of every column so the next click on any column starts
        /// ascending.
        /// </summary>
        private void initSortingFlag()
        {
            _isAscending_CompanyNameColumn = false;
            _isAscending_CeoNameColumn = false;
            _isAscending_BusinessNumberColumn = false;
            _isAscending_PhoneColumn = false;
        }

        /// <summary>
        /// Opens the export loading window modally. Its view model receives this instance, and the
        /// export methods below take that view model back to drive its text, progress and closing.
        /// </summary>
        private void CmdLogSave()
        {
            LogSaveLoadingWindow logSaveLoadingWindow = new LogSaveLoadingWindow();
            LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel = new LogSaveLoadingWindowViewModel(this
	, logSaveLoadingWindow);
            logSaveLoadingWindow.DataContext = logSaveLoadingWindowViewModel;
            logSaveLoadingWindow.ShowDialog();
        }

        /// <summary>
        /// Refuses when Total is a million or more, then asks for a path, fetches every row
        /// matching the current filter without paging, converts the rows and writes them on a
        /// worker thread. The loading window is closed on every path, including an empty result,
        /// cancel and failure.
        /// </summary>
        internal async Task ShowSaveFileDialog_Excel(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // 데이터 개수 제한 
            if (Total >= 1000000)
            {
                // Total comes from the last count refresh, so it reflects the filter as of that
                // refresh.
                MessageBoxWindow mbw = new MessageBoxWindow("에러", "Excel은 백만 개 이상의 로그를 저장할 수 없습니다.", "");
                mbw.ShowDialog();
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                return;
            }

            // Timestamp for the suggested file name, with HH giving 24-hour time and the invariant
            // culture keeping the digits the same under any locale.
            string date = DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture);

            var saveFileDialog = new SaveFileDialog
            {
                Filter = "Excel 파일 (*.xlsx)|*.xlsx",
                Title = "엑셀 파일 저장",
                FileName = "작업자안전_업체관리_" + date + ".xlsx"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                // The close button is hidden while the query runs and shown again once the rows
                // are converted.
                logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                string searchQuery = "";

                if (ShowDetailSearch == true)
                {
                    searchQuery = searchQuery + (" AND company_name ILIKE '%" + EscapeSql(TxtCompanyNameSearch) + "%' ");
                    searchQuery = searchQuery + (" AND ceo_name ILIKE '%" + EscapeSql(TxtCompanyCeoNameSearch) + "%' ");
                    searchQuery = searchQuery + (" AND phone ILIKE '%" + EscapeSql(TxtCompanyPhoneSearch) + "%' ");
                }
                else
                {
                    searchQuery = searchQuery + $" AND ( company_name ILIKE '%{EscapeSql(TxtNormalSearch)}%' OR ceo_name ILIKE '%{EscapeSql(TxtNormalSearch)}%' OR phone ILIKE '%{EscapeSql(TxtNormalSearch)}%' ) ";
                }


                // Same filter as GetCompanys but with no OFFSET or LIMIT and a fixed newest-first
                // order, so the file holds every match regardless of the page or column sort on
                // screen.
                string query = $@"
                           SELECT 
                               id,
                               company_name,
                               ceo_name,
                               business_number,
                               phone,
                               bigo,
                               create_date,
                               create_user,
                               update_date,
                               update_user
                           FROM ds_company c
                           WHERE 1=1 " + searchQuery + $@"
                           ORDER BY create_date desc ";

                // This replaces the page rows in lstCompanys, which CmdListOrderChange checks,
                // until the next GetCompanys refills it.
                lstCompanys = await SOLDERAQueryClient.Instance.TrySelectQuery(query); //저장할 모든 업체리스트 받아오기

                if (lstCompanys.Count < 1)
                {
                    MessageBoxWindow mbw1 = new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.", "");
                    mbw1.ShowDialog();
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                    return;
                }

                // Mirrors the mapping in SetCompanys without SequenceNum, because the file numbers
                // its rows itself.
                List<CompanyDataObject> logData = new List<CompanyDataObject>();
                for (int i = 0; i < lstCompanys.Count; i++)
                {
                    logData.Add(new CompanyDataObject()
                    {
                        id = Convert.ToInt32(lstCompanys[i][0]),
                        CompanyName = lstCompanys[i][1].ToString(),
                        CeoName = lstCompanys[i][2].ToString(),
                        BusinessNumber = lstCompanys[i][3].ToString(),
                        Phone = lstCompanys[i][4].ToString(),
                        Bigo = lstCompanys[i][5].ToString(),
                    });
                }
                logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;

                string filePath = saveFileDialog.FileName;
                // A false result means the user cancelled during writing; an exception from
                // building or writing the file lands in the catch and is reported as a failure.
                try
                {

                    if (await SaveToExcelAsync(logData, filePath, logSaveLoadingWindowViewModel))
                    {
                        MessageBoxWindow mbw = new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.", "");
                        mbw.ShowDialog();
                    }
                    else
                    {
                        MessageBoxWindow mbw = new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.", "");
                        mbw.ShowDialog();
                    }
                }
                catch
                {
                    MessageBoxWindow mbw = new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.", "");
                    mbw.ShowDialog();
                }
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
            else
            {
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
        }

        /// <summary>
        /// Builds the workbook on a thread-pool thread and sends progress and text changes through
        /// the dispatcher so the view model changes on the UI thread. Returns false as soon as
        /// isCancel is seen, and since the file is opened only after the loop, a cancel leaves no
        /// file.
        /// </summary>
        private async Task<bool> SaveToExcelAsync(List<CompanyDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            return await Task.Run(() =>
            {
                // XSSFWorkbook을 사용하여 .xlsx 파일 작성
                var workbook = new XSSFWorkbook();
                var sheet = workbook.CreateSheet("LogData"); // 시트 생성
                // 헤더 행 생성
                var headerRow = sheet.CreateRow(0);
                // Header order matches the cells written per row: cell 0 is the 1-based row number
                // and cells 1 to 5 the company fields.
                string[] headers = { "No", "업체명", "대표자명", "사업자번호", "연락처", "비고" };
                for (int i = 0; i < headers.Length; i++)
                {
                    headerRow.CreateCell(i).SetCellValue(headers[i]);
                }
                for (int rowIndex = 0; rowIndex < logData.Count; rowIndex++)
                {
                    if (logSaveLoadingWindowViewModel.isCancel) { return false; }

                    // 데이터 행 생성
                    var dataRow = sheet.CreateRow(rowIndex + 1);
                    var entry = logData[rowIndex];
                    // Row numbers are passed as strings, so the sheet stores them as text cells.
                    dataRow.CreateCell(0).SetCellValue((rowIndex + 1).ToString());
                    dataRow.CreateCell(1).SetCellValue(entry.CompanyName);
                    dataRow.CreateCell(2).SetCellValue(entry.CeoName);
                    dataRow.CreateCell(3).SetCellValue(entry.BusinessNumber);
                    dataRow.CreateCell(4).SetCellValue(entry.Phone);
                    dataRow.CreateCell(5).SetCellValue(entry.Bigo);

                    // 퍼센트 계산 후 UI 스레드에서 업데이트
                    int percent = (int)(((rowIndex + 1) * 100.0) / logData.Count);
                    // Percent is computed in floating point and truncated: row 50 of 200 gives 50
                    // * 100.0 / 200 = 25. Invoke waits for the UI thread to apply the value, once
                    // per row.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        logSaveLoadingWindowViewModel.ProgressValue = percent;
                    });

                }

                // Widths are in units of 1/256 of a character, so 2000 is about 8 characters wide
                // and 6000 about 23.
                sheet.SetColumnWidth(0, 2000);
                sheet.SetColumnWidth(1, 6000);
                sheet.SetColumnWidth(2, 6000);
                sheet.SetColumnWidth(3, 6000);
                sheet.SetColumnWidth(4, 6000);
                sheet.SetColumnWidth(5, 8000);

                // Writing the file cannot be cancelled, so the close button is hidden again for
                // this last step.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                // 파일 저장
                using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    // FileMode.Create replaces any existing file at the path chosen in the save
                    // dialog.
                    workbook.Write(fileStream);
                }

                workbook.Close();
                return true;
            });
        }


        /// <summary>
        /// Follows the same steps as the Excel export, but has no row-count limit and writes text
        /// instead of a workbook.
        /// </summary>
        internal async Task ShowSaveFileDialog_CSV(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            string date = DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture);

            var saveFileDialog = new SaveFileDialog
            {
                Filter = "CSV 파일 (*.csv)|*.csv",
                Title = "CSV 파일 저장",
                FileName = "작업자안전_업체관리_" + date + ".csv"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                string searchQuery = "";

                if (ShowDetailSearch == true)
                {
                    searchQuery = searchQuery + (" AND company_name ILIKE '%" + EscapeSql(TxtCompanyNameSearch) + "%' ");
                    searchQuery = searchQuery + (" AND ceo_name ILIKE '%" + EscapeSql(TxtCompanyCeoNameSearch) + "%' ");
                    searchQuery = searchQuery + (" AND phone ILIKE '%" + EscapeSql(TxtCompanyPhoneSearch) + "%' ");
                }
                else
                {
                    searchQuery = searchQuery + $" AND ( company_name ILIKE '%{EscapeSql(TxtNormalSearch)}%' OR ceo_name ILIKE '%{EscapeSql(TxtNormalSearch)}%' OR phone ILIKE '%{EscapeSql(TxtNormalSearch)}%' ) ";
                }


                string query = $@"
                           SELECT 
                               id,
                               company_name,
                               ceo_name,
                               business_number,
                               phone,
                               bigo,
                               create_date,
                               create_user,
                               update_date,
                               update_user
                           FROM ds_company c
                           WHERE 1=1 " + searchQuery + $@"
                           ORDER BY create_date desc ";

                lstCompanys = await SOLDERAQueryClient.Instance.TrySelectQuery(query); //저장할 모든 업체리스트 받아오기

                // An empty result closes the window without asking the worker to write anything.
                if (lstCompanys.Count < 1)
                {
                    MessageBoxWindow mbw1 = new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.", "");
                    mbw1.ShowDialog();
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                    return;
                }

                List<CompanyDataObject> logData = new List<CompanyDataObject>();
                for (int i = 0; i < lstCompanys.Count; i++)
                {
                    logData.Add(new CompanyDataObject()
                    {
                        id = Convert.ToInt32(lstCompanys[i][0]),
                        CompanyName = lstCompanys[i][1].ToString(),
                        CeoName = lstCompanys[i][2].ToString(),
                        BusinessNumber = lstCompanys[i][3].ToString(),
                        Phone = lstCompanys[i][4].ToString(),
                        Bigo = lstCompanys[i][5].ToString(),    
                    });
                }
                logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;

                string filePath = saveFileDialog.FileName;
                try
                {
                    if (await SaveToCsvAsync(logData, filePath, logSaveLoadingWindowViewModel))
                    {
                        MessageBoxWindow mbw = new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.", "");
                        mbw.ShowDialog();
                    }
                    else
                    {
                        MessageBoxWindow mbw = new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.", "");
                        mbw.ShowDialog();
                    }
                }
                catch
                {
                    MessageBoxWindow mbw = new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.", "");
                    mbw.ShowDialog();
                }
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
            else
            {
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
        }

        /// <summary>
        /// Builds the whole CSV in memory on a thread-pool thread and writes it in one call at the
        /// end; a cancel before the last row returns false with nothing written. Text fields pass
        /// through CsvText.Field, while the row number is written as is.
        /// </summary>
        private async Task<bool> SaveToCsvAsync(List<CompanyDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            return await Task.Run(() =>
            {
                // WriteAllText at the end uses Encoding.UTF8, which puts a byte order mark at the
                // start of the file, and it replaces any existing file at that path.
                var csvBuilder = new StringBuilder();
                // 헤더 추가
                csvBuilder.AppendLine("No,업체명,대표자명,사업자번호,연락처,비고");

                // 데이터 추가
                for (int rowIndex = 0; rowIndex < logData.Count; rowIndex++)
                {
                    if (logSaveLoadingWindowViewModel.isCancel) { return false; }

                    var entry = logData[rowIndex];
                    var line = $"{rowIndex + 1},{CsvText.Field(entry.CompanyName)},{CsvText.Field(entry.CeoName)},{CsvText.Field(entry.BusinessNumber)},{CsvText.Field(entry.Phone)},{CsvText.Field(entry.Bigo)}";
                    csvBuilder.AppendLine(line);

                    // 퍼센트 계산 후 UI 스레드에서 업데이트
                    int percent = (int)(((rowIndex + 1) * 100.0) / logData.Count);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        logSaveLoadingWindowViewModel.ProgressValue = percent;
                    });
                }

                // The file write that follows cannot be cancelled, so the close button is hidden
                // before it starts.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                // 파일 저장
                File.WriteAllText(filePath, csvBuilder.ToString(), Encoding.UTF8);

                return true;
            });
        }

    }
}
