/*
 * Drives the employee settings page: it holds the add/edit form fields, the search boxes, a
 * five-button pager and the rows of the current page, and every bound property reports its changes
 * through OnPropertyChanged. Commands from the view do all the work. Search, paging and sorting
 * each adjust CurrentPage, mPageBtnGroupCount, mTotalRefresh or sortQuery and then call
 * GetEmployees, which builds PostgreSQL query text for ds_employee, runs it through
 * SOLDERAQueryClient and hands the raw rows to SetEmployees to rebuild Employees. Saving and
 * deleting validate the form, ask for confirmation, run an INSERT, UPDATE or DELETE and reload the
 * list. The same search filter also feeds an unpaged query whose rows are written on a background
 * task to an .xlsx file through NPOI or to a CSV file, sharing progress and cancellation with a
 * loading window's view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NPOI.HPSF;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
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
    /// <summary>
    /// Derives from NotifyPropertyChanged, and each bound setter passes its own property name as a
    /// string to OnPropertyChanged, so renaming a property also means changing that string or the
    /// view stops updating.
    /// </summary>
    class SettingTagViewModel_Employee : NotifyPropertyChanged
    {
        /// <summary>
        /// Checked state of the five page buttons, starting with button 1. CmdListPageControl tests
        /// these flags in order from 1 to 5 and acts on the first true one to find which button the
        /// current page sits on.
        /// </summary>
        private bool _isCheckPageBtn1 = true;
        public bool IsCheckPageBtn1
        {
            get { return _isCheckPageBtn1; }
            set { _isCheckPageBtn1 = value; OnPropertyChanged("IsCheckPageBtn1"); }
        }
        /// <summary>
        /// Visibility of the five page buttons, set only by getPageVisibility; the jump-to-last
        /// branch of CmdListPageControl reads them back to choose which button receives the last
        /// page.
        /// </summary>
        private Visibility _visi_PageBtn1;
        public Visibility VISI_PageBtn1
        {
            get { return _visi_PageBtn1; }
            set { _visi_PageBtn1 = value; OnPropertyChanged("VISI_PageBtn1"); }
        }
        private Visibility _visi_PageBtn2;
        public Visibility VISI_PageBtn2
        {
            get { return _visi_PageBtn2; }
            set { _visi_PageBtn2 = value; OnPropertyChanged("VISI_PageBtn2"); }
        }
        private Visibility _visi_PageBtn3;
        public Visibility VISI_PageBtn3
        {
            get { return _visi_PageBtn3; }
            set { _visi_PageBtn3 = value; OnPropertyChanged("VISI_PageBtn3"); }
        }
        private Visibility _visi_PageBtn4;
        public Visibility VISI_PageBtn4
        {
            get { return _visi_PageBtn4; }
            set { _visi_PageBtn4 = value; OnPropertyChanged("VISI_PageBtn4"); }
        }
        private Visibility _visi_PageBtn5;
        public Visibility VISI_PageBtn5
        {
            get { return _visi_PageBtn5; }
            set { _visi_PageBtn5 = value; OnPropertyChanged("VISI_PageBtn5"); }
        }

        private bool _isCheckPageBtn2 = false;
        public bool IsCheckPageBtn2
        {
            get { return _isCheckPageBtn2; }
            set { _isCheckPageBtn2 = value; OnPropertyChanged("IsCheckPageBtn2"); }
        }

        /// <summary>
        /// Page numbers shown on the five buttons, 1 to 5 at start; getPageVisibility,
        /// CmdListPageControl and ListPaginationReset rewrite them as runs of consecutive numbers.
        /// </summary>
        private int _numPageBtn1 = 1;
        public int NumPageBtn1
        {
            get { return _numPageBtn1; }
            set { _numPageBtn1 = value; OnPropertyChanged("NumPageBtn1"); }
        }
        private int _numPageBtn2 = 2;
        public int NumPageBtn2
        {
            get { return _numPageBtn2; }
            set { _numPageBtn2 = value; OnPropertyChanged("NumPageBtn2"); }
        }
        private int _numPageBtn3 = 3;
        public int NumPageBtn3
        {
            get { return _numPageBtn3; }
            set { _numPageBtn3 = value; OnPropertyChanged("NumPageBtn3"); }
        }
        private int _numPageBtn4 = 4;
        public int NumPageBtn4
        {
            get { return _numPageBtn4; }
            set { _numPageBtn4 = value; OnPropertyChanged("NumPageBtn4"); }
        }
        private int _numPageBtn5 = 5;
        public int NumPageBtn5
        {
            get { return _numPageBtn5; }
            set { _numPageBtn5 = value; OnPropertyChanged("NumPageBtn5"); }
        }

        private bool _isCheckPageBtn3 = false;
        public bool IsCheckPageBtn3
        {
            get { return _isCheckPageBtn3; }
            set { _isCheckPageBtn3 = value; OnPropertyChanged("IsCheckPageBtn3"); }
        }
        private bool _isCheckPageBtn4 = false;
        public bool IsCheckPageBtn4
        {
            get { return _isCheckPageBtn4; }
            set { _isCheckPageBtn4 = value; OnPropertyChanged("IsCheckPageBtn4"); }
        }
        private bool _isCheckPageBtn5 = false;
        public bool IsCheckPageBtn5
        {
            get { return _isCheckPageBtn5; }
            set { _isCheckPageBtn5 = value; OnPropertyChanged("IsCheckPageBtn5"); }
        }
        /*------------------------------------리스트 페이징--------------------------*/
        public int mListPageRow = 10;
        /// <summary>
        /// Group k covers pages 5k-4 to 5k, and getPageVisibility compares LastPage with 5 times
        /// this value to decide how many buttons to show.
        /// </summary>
        public int mPageBtnGroupCount = 1; //ex) 51~55,56~60 각각 1 등으로 그룹별로 카운트 됩니다.

        /// <summary>
        /// Number of rows matching the current search, taken from the COUNT query in SetEmployees;
        /// it stays unchanged while mTotalRefresh is false, and ShowSaveFileDialog_Excel checks it
        /// against its one-million limit.
        /// </summary>
        private int _total = 0;
        public int Total
        {
            get { return _total; }
            set { _total = value; OnPropertyChanged("Total"); }
        }
        /// <summary>
        /// One-based page being shown; GetEmployees turns it into the OFFSET of the page query.
        /// </summary>
        private int _currentPage = 1;
        public int CurrentPage
        {
            get { return _currentPage; }
            set { _currentPage = value; OnPropertyChanged("CurrentPage"); }
        }
        /// <summary>
        /// Ceiling of Total divided by mListPageRow, so 0 when nothing matches; forward and
        /// jump-to-last moves in CmdListPageControl stop when CurrentPage equals it.
        /// </summary>
        private int _lastPage = 0;
        public int LastPage
        {
            get { return _lastPage; }
            set { _lastPage = value; OnPropertyChanged("LastPage"); }
        }

        /// <summary>
        /// When true, the next GetEmployees also runs the COUNT query and SetEmployees recomputes
        /// Total, LastPage and button visibility and rechecks button 1. Page moves and updates set
        /// it to false because the row count does not change; ListPaginationReset sets it back to
        /// true.
        /// </summary>
        public bool mTotalRefresh = true; //기본적으로 처리해야한다.
        /*--------------------------------------------------------------------------*/
        private bool _showDetailSearch = false;
        /// <summary>
        /// Chooses the filter that GetEmployees and both exports build: true uses the three
        /// per-column search boxes, false uses the single box matched against name or section.
        /// </summary>
        public bool ShowDetailSearch
        {
            get { return _showDetailSearch; }
            set { _showDetailSearch = value; OnPropertyChanged("ShowDetailSearch"); }
        }

        private string _txtEmployeeName = "";
        public string TxtEmployeeName
        {
            get { return _txtEmployeeName; }
            set { _txtEmployeeName = value; OnPropertyChanged("TxtEmployeeName"); }
        }
        private string _txtEmployeeBirth = "";
        public string TxtEmployeeBirth
        {
            get { return _txtEmployeeBirth; }
            set { _txtEmployeeBirth = value; OnPropertyChanged("TxtEmployeeBirth"); }
        }
        private string _txtEmployeePhone = "";
        public string TxtEmployeePhone
        {
            get { return _txtEmployeePhone; }
            set { _txtEmployeePhone = value; OnPropertyChanged("TxtEmployeePhone"); }
        }
        private string _txtEmployeeSection = "";
        public string TxtEmployeeSection
        {
            get { return _txtEmployeeSection; }
            set { _txtEmployeeSection = value; OnPropertyChanged("TxtEmployeeSection"); }
        }
        private string _txtEmployeeDept = "";
        public string TxtEmployeeDept
        {
            get { return _txtEmployeeDept; }
            set { _txtEmployeeDept = value; OnPropertyChanged("TxtEmployeeDept"); }
        }
        /// <summary>
        /// Text of the single search box, matched in the queries against the name and section
        /// columns only.
        /// </summary>
        private string _txtMacAndNameSearch = "";
        public string TxtMacAndNameSearch
        {
            get { return _txtMacAndNameSearch; }
            set { _txtMacAndNameSearch = value; OnPropertyChanged("TxtMacAndNameSearch"); }
        }
        private string _txtEmployeeNameSearch = "";
        public string TxtEmployeeNameSearch
        {
            get { return _txtEmployeeNameSearch; }
            set { _txtEmployeeNameSearch = value; OnPropertyChanged("TxtEmployeeNameSearch"); }
        }
        private string _txtEmployeeSectionSearch = "";
        public string TxtEmployeeSectionSearch
        {
            get { return _txtEmployeeSectionSearch; }
            set { _txtEmployeeSectionSearch = value; OnPropertyChanged("TxtEmployeeSectionSearch"); }
        }
        private string _txtEmployeeDeptSearch = "";
        public string TxtEmployeeDeptSearch
        {
            get { return _txtEmployeeDeptSearch; }
            set { _txtEmployeeDeptSearch = value; OnPropertyChanged("TxtEmployeeDeptSearch"); }
        }
        /// <summary>
        /// Kept as the inverse of ShowDetailSearch by CmdShowDetailSearch, so only one search mode
        /// accepts input at a time.
        /// </summary>
        private bool _enableMacAndNameSearch = true;
        public bool EnableMacAndNameSearch
        {
            get { return _enableMacAndNameSearch; }
            set { _enableMacAndNameSearch = value; OnPropertyChanged("EnableMacAndNameSearch"); }
        }

        /*--------------------------------------임시 데이터 테이블-------------------------------*/


        private ObservableCollection<TagSettingEmployeeDataObject> _Employees;
        /// <summary>
        /// Rows of the current page. SetEmployees assigns a new collection on every load instead of
        /// clearing the old one, and the setter raises a change only when a different instance is
        /// assigned.
        /// </summary>
        public ObservableCollection<TagSettingEmployeeDataObject> Employees
        {
            get { return _Employees; }
            set
            {
                if (_Employees != value)
                {
                    _Employees = value;
                    OnPropertyChanged("Employees");
                }
            }
        }

        private ObservableCollection<TagSettingEmployeeDataObject> _selectedEmployee_List;
        /// <summary>
        /// Rebuilt from the grid's selected items at the start of each save and delete;
        /// DeleteEmployee removes every row collected here.
        /// </summary>
        public ObservableCollection<TagSettingEmployeeDataObject> SelectedEmployee_List
        {
            get { return _selectedEmployee_List; }
            set
            {
                if (_selectedEmployee_List != value)
                {
                    _selectedEmployee_List = value;
                    OnPropertyChanged("SelectedEmployee_List");
                }
            }
        }

        private TagSettingEmployeeDataObject _selectedEmployee;
        /// <summary>
        /// Single selected row. Null puts the form in insert mode, so CmdEmployeeSave inserts
        /// instead of updating, and CmdEmployeeDelete refuses to run.
        /// </summary>
        public TagSettingEmployeeDataObject SelectedEmployee
        {
            get { return _selectedEmployee; }
            set
            {
                if (_selectedEmployee != value)
                {
                    _selectedEmployee = value;
                    OnPropertyChanged("SelectedEmployee");
                }
            }
        }

        /// <summary>
        /// Choice lists for the section and department inputs, filled by resetSectionAndDept.
        /// </summary>
        private ObservableCollection<string> _EmployeeSections;
        public ObservableCollection<string> EmployeeSections
        {
            get { return _EmployeeSections; }
            set
            {
                _EmployeeSections = value;
                OnPropertyChanged("EmployeeSections");
            }
        }
        private ObservableCollection<string> _EmployeeDepts;
        public ObservableCollection<string> EmployeeDepts
        {
            get { return _EmployeeDepts; }
            set
            {
                _EmployeeDepts = value;
                OnPropertyChanged("EmployeeDepts");
            }
        }
        /// <summary>
        /// The department input switches between a combo box and a text box depending on the chosen
        /// section, through CmdEmployeeSectionChanged; the text box starts hidden.
        /// </summary>
        private Visibility _IsVisiCmbUserDept;
        public Visibility IsVisiCmbUserDept
        {
            get { return _IsVisiCmbUserDept; }
            set
            {
                _IsVisiCmbUserDept = value;
                OnPropertyChanged("IsVisiCmbUserDept");
            }
        }
        private Visibility _IsVisiTbUserDept = Visibility.Hidden;
        public Visibility IsVisiTbUserDept
        {
            get { return _IsVisiTbUserDept; }
            set
            {
                _IsVisiTbUserDept = value;
                OnPropertyChanged("IsVisiTbUserDept");
            }
        }

        /*-----------------------------빌더 객체 구문--------------------------*/
        SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();

        /*--------------------------쿼리 텍스트-------------------------*/
        private List<List<string>> lstEmployees = new List<List<string>>();
        /// <summary>
        /// Raw query results as rows of string columns whose positions follow the SELECT order,
        /// which SetEmployees and the exports index by number. lstEmployees holds the current page,
        /// or the full result after an export; lstEmployeeTotal holds the single COUNT row.
        /// </summary>
        private List<List<string>> lstEmployeeTotal = new List<List<string>>();


        /*------------------------MainWindowViewModel 프로퍼티 바인딩--------------------*/
        internal MainWindowViewModel _mainWindowViewModel;
        private SettingTag_Employee _settingTag_Employee;
        /// <summary>
        /// The one open tag mapping window, or null; CmdEmployeeTagMapping uses it to allow only
        /// one such window at a time.
        /// </summary>
        TagEmployeeMappingWindow tagEmployeeMappingWindow;
        /*--------------------------커맨드바인딩 선언-------------------------*/
        public ICommand NavigationPageCommand { get; set; }
        /// <summary>
        /// Each of these commands assigned in the constructor is bound to one Cmd method below.
        /// </summary>
        public ICommand PageLoadedCommand { get; set; }
        public ICommand EmployeeCreateCommand { get; set; }
        public ICommand EmployeeSaveCommand { get; set; }
        public ICommand EmployeeDeleteCommand { get; set; }
        public ICommand ShowExcelUploadWindowCommand { get; set; }
        public ICommand EmployeeChangedCommand { get; set; }
        public ICommand EmployeeSectionChanged { get; set; }
        public ICommand EmployeeTypeSearchChangedCommand { get; set; }
        public ICommand SearchCommand { get; set; }
        public ICommand ShowDetailSearchCommand { get; set; }
        public ICommand SearchResetCommand { get; set; }
        public ICommand ListPageControlCommand { get; set; }
        public ICommand ListPageChangeCommand { get; set; }
        public ICommand ListOrderChangeCommand { get; set; }
        public ICommand LogSaveCommand { get; }
        /*------------------------생성자 구문--------------------------*/
        public SettingTagViewModel_Employee(MainWindowViewModel mainWindowViewModel, SettingTag_Employee settingTag_Employee)
        {
            // Keeps the main window view model, which supplies page navigation and the user id
            // written to update_user, then wires each command to its handler.
            _mainWindowViewModel = mainWindowViewModel;
            _settingTag_Employee = settingTag_Employee;

            NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);
            PageLoadedCommand = new RelayCommand(CmdPageLoaded);
            EmployeeCreateCommand = new RelayCommand(CmdEmployeeCreate);
            EmployeeSaveCommand = new RelayCommand<System.Collections.IEnumerable>(CmdEmployeeSave);
            EmployeeDeleteCommand = new RelayCommand<System.Collections.IEnumerable>(CmdEmployeeDelete);
            EmployeeChangedCommand = new RelayCommand(CmdEmployeeChanged);
            EmployeeSectionChanged = new RelayCommand<object>(CmdEmployeeSectionChanged);
            SearchCommand = new RelayCommand(CmdSearch);
            ShowDetailSearchCommand = new RelayCommand(CmdShowDetailSearch);
            SearchResetCommand = new RelayCommand(CmdSearchReset);
            ListPageControlCommand = new RelayCommand<string>(CmdListPageControl);
            ListPageChangeCommand = new RelayCommand<object>(CmdListPageChange);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);
            LogSaveCommand = new RelayCommand(CmdLogSave);


        }

        /*-----------------------------커맨드 실행-----------------------------*/


        private async void CmdPageLoaded()
        {
            // Clears the form, restores the choice lists and loads the list. Search text, sort
            // order, CurrentPage and mTotalRefresh are left as they were, so the count is rerun
            // only if mTotalRefresh is still true.
            PageClear();
            resetSectionAndDept();
            await GetEmployees();
        }

        private void CmdNavigateCommand(object para)
        {
            // Back returns the main frame to the settings page; any other value reloads this page
            // through CmdPageLoaded.
            if (Convert.ToInt32(para) == (int)Enums.NavigationFlag.Back)
            {
                _mainWindowViewModel.FramePage = _mainWindowViewModel.settingsPage;
            }
            else
            {
                CmdPageLoaded();
            }
        }

        #region 직원등록 및 수정

        /// <summary>
        /// A new entry is just an empty form: clearing SelectedEmployee makes the next save take
        /// the insert path.
        /// </summary>
        private void CmdEmployeeCreate()
        {
            PageClear();
        }

        private void resetSectionAndDept()
        {
            // Assigns new fixed collections on each call, so bound combo boxes receive a fresh
            // items source every time.
            EmployeeSections = new ObservableCollection<string>()
            {
                "직원","상주 외부인력","장기 외부인력","정기 방문자","일반 방문자","작업/업무 방문자","특수 방문자"
            };
            EmployeeDepts = new ObservableCollection<string>()
            {
                "반도체사업부/개발팀","반도체사업부/영업팀","반도체사업부/외주 TF팀","반도체사업부/PE팀","반도체사업부/TEST팀","SSN사업부/영업팀",
                "SSN사업부/마케팅팀","SSN사업부/사업지원팀","SSN사업부/디바이스팀","SSN사업부/솔루션팀","SSN사업부/수행팀","SSN사업부/생산기술팀",
                "QM실/SCM팀","QM실/QA팀","경영지원실/인사총무팀","경영지원실/재무회계팀"
            };
        }

        /*---------------------------테이블에 직원데이터 조회--------------*/
        public async Task GetEmployees()
        {
            // Filter text is escaped by doubling single quotes and wrapped in % for ILIKE,
            // PostgreSQL's case-insensitive LIKE. An empty box gives '%%', which matches every
            // non-null value, so blank fields do not narrow the search. The count and page queries
            // share this filter so that Total agrees with the rows being paged.
            string searchQuery = "";
            if (ShowDetailSearch)
            {
                searchQuery += $" AND name ILIKE '%{EscapeSql(TxtEmployeeNameSearch)}%' ";
                searchQuery += $" AND section ILIKE '%{EscapeSql(TxtEmployeeSectionSearch)}%' ";
                searchQuery += $" AND department ILIKE '%{EscapeSql(TxtEmployeeDeptSearch)}%' ";
            }
            else
            {
                searchQuery += $" AND ( name ILIKE '%{EscapeSql(TxtMacAndNameSearch)}%' OR section ILIKE '%{EscapeSql(TxtMacAndNameSearch)}%' ) ";
            }
            // The count query runs only when mTotalRefresh is set; otherwise lstEmployeeTotal
            // keeps the earlier count.
            if (mTotalRefresh)
            {
                string select_totalQuery = $@"
                                    SELECT COUNT(*) AS ""TotalRows""
                                    FROM (
                                        SELECT 
                                            emp.id, emp.name, emp.birth,
                                            emp.phone, emp.section, emp.department,
                                            emp.create_date, emp.update_date, emp.update_user,
                                            emp.mapping_yn, emp.mapping_tag
                                        FROM ds_employee emp
                                        WHERE 1=1
                                    ) AS ""Employee""
                                    WHERE 1=1 {searchQuery};";
                lstEmployeeTotal = await SOLDERAQueryClient.Instance.TrySelectQuery(select_totalQuery);

            }
            // mListPageRow rows per page with one-based pages: page 4 gives OFFSET 30 LIMIT 10.
            int startValue = (CurrentPage - 1) * mListPageRow;
            int countValue = mListPageRow;
            // Birth is stored as eight characters yyyyMMdd and shown as yyyy-MM-dd, so 19900102
            // becomes 1990-01-02, while an empty value stays empty. sortQuery comes from
            // CmdListOrderChange and defaults to create_date desc.
            string select_Query = $@"
                               SELECT
                                   id, name, birth,
                                   phone, section, department,
                                   create_date, update_date, update_user,
                                   mapping_yn, mapping_tag
                               FROM (
                                   SELECT 
                                       emp.id, emp.name,
                                       CASE WHEN emp.birth = '' THEN ''
                                            ELSE CONCAT(SUBSTRING(emp.birth, 1, 4), '-', SUBSTRING(emp.birth, 5, 2), '-', SUBSTRING(emp.birth, 7, 2))
                                       END AS birth,
                                       emp.phone, emp.section, emp.department,
                                       emp.create_date, emp.update_date, emp.update_user,
                                       emp.mapping_yn, emp.mapping_tag
                                   FROM ds_employee emp
                                   WHERE 1=1
                               ) AS ""Employee""
                               WHERE 1=1 {searchQuery}
                               ORDER BY {sortQuery} OFFSET {startValue.ToString()} LIMIT {countValue.ToString()};";
            lstEmployees = await SOLDERAQueryClient.Instance.TrySelectQuery(select_Query);
            // SetEmployees reads both result lists, so it must run after both queries have
            // finished.
            SetEmployees();
        }

        private void SetEmployees()
        {
            // Total comes from the first column of the first COUNT row. LastPage is the ceiling of
            // Total divided by mListPageRow: Total 23 gives 2 with remainder 3, so LastPage is 3;
            // Total 20 gives exactly 2.
            if (mTotalRefresh)
            {
                Total = Convert.ToInt32(lstEmployeeTotal[0][0]);

                if ((Total % mListPageRow) > 0)
                    LastPage = (Total / mListPageRow) + 1;
                else
                    LastPage = (Total / mListPageRow);
                // Button visibility for the current group is worked out before button 1 is
                // checked.
                getPageVisibility();
                IsCheckPageBtn1 = true;
            }
            // An empty page or an empty count result still gets a fresh empty Employees, so rows
            // from the previous search are dropped.
            if (lstEmployeeTotal.Count > 0 && lstEmployees.Count > 0)
            {
                Employees = new ObservableCollection<TagSettingEmployeeDataObject>();
                for (int i = 0; i < lstEmployees.Count; i++)
                {
                    // SequenceNum numbers rows across pages: on page 3 the first row (i = 0) gets
                    // 3 × 10 − 10 + 0 + 1 = 21. MappingYN is true only for the exact string Y, and
                    // each row gets its own command that opens the tag mapping window for that
                    // row.
                    Employees.Add(new TagSettingEmployeeDataObject
                    {
                        SequenceNum = CurrentPage * mListPageRow - mListPageRow + i + 1,
                        ID = Convert.ToInt32(lstEmployees[i][0]),
                        EmployeeName = lstEmployees[i][1].ToString(),
                        EmployeeBirth = lstEmployees[i][2].ToString(),
                        Phone = lstEmployees[i][3].ToString(),
                        Section = lstEmployees[i][4].ToString(),
                        Department = lstEmployees[i][5].ToString(),
                        CreateDate = lstEmployees[i][6].ToString(),
                        UpdateDate = lstEmployees[i][7].ToString(),
                        UpdateID = lstEmployees[i][8].ToString(),
                        MappingYN = lstEmployees[i][9].ToString() == "Y" ? true : false,
                        MappingTag = lstEmployees[i][10].ToString(),
                        TagMappingCommand = new RelayCommand<object>(CmdEmployeeTagMapping),
                    }); ;
                }
            }
            else
            {
                Employees = new ObservableCollection<TagSettingEmployeeDataObject>();
            }
        }

        /*------------------저장된 직원 데이터 변경사항 저장---------------*/
        internal async void CmdEmployeeSave(System.Collections.IEnumerable selectedItems)
        {
            // Only TagSettingEmployeeDataObject items are kept from the selection, and editing two
            // or more rows at once is refused before any field is checked.
            SelectedEmployee_List = new ObservableCollection<TagSettingEmployeeDataObject>();
            foreach (var item in selectedItems)
            {
                if (item is TagSettingEmployeeDataObject employee_item)
                {
                    SelectedEmployee_List.Add(employee_item);
                }
            }
            if (SelectedEmployee_List.Count >= 2)
            {
                MessageBoxWindow msg = new MessageBoxWindow("에러", "2명 이상의 직원을 동시에 수정할 수 없습니다.");
                msg.ShowDialog();
                return;
            }

            // The checks run in form order and stop at the first failure, with one error dialog
            // each.
            if (string.IsNullOrEmpty(TxtEmployeeName))
            {
                MessageBoxWindow msg = new MessageBoxWindow("에러", "직원을 입력해주세요.");
                msg.ShowDialog();
                return;
            }
            if (string.IsNullOrEmpty(TxtEmployeeBirth))
            {
                MessageBoxWindow msg = new MessageBoxWindow("에러", "생년월일을 입력해주세요.");
                msg.ShowDialog();
                return;
            }
            DateTime tempBirth;
            // DateTime.TryParse uses the current culture; the insert and update later convert the
            // same text with Convert.ToDateTime, which also uses the current culture.
            if (!DateTime.TryParse(TxtEmployeeBirth, out tempBirth))
            {
                MessageBoxWindow msg = new MessageBoxWindow("에러", "생년월일 형식이 올바르지 않습니다.");
                msg.ShowDialog();
                return;
            }
            if (string.IsNullOrEmpty(TxtEmployeePhone))
            {
                MessageBoxWindow msg = new MessageBoxWindow("에러", "전화번호을 입력해주세요.");
                msg.ShowDialog();
                return;
            }

            // Two phone forms are accepted. A value of exactly 10 or 11 characters must parse as a
            // whole number, such as 01012345678, and getPhoneNumHypen adds the hyphens later. Any
            // other length must match three digits, three or four digits and four digits separated
            // by hyphens, such as 010-1234-5678, and is stored as typed.
            string phonePattern = @"^\d{3}-\d{3,4}-\d{4}$";
            if (TxtEmployeePhone.Length == 10 || TxtEmployeePhone.Length == 11)
            {
                long tempPhoneNum = 0L;
                if (!long.TryParse(TxtEmployeePhone, out tempPhoneNum))
                {
                    MessageBoxWindow msg = new MessageBoxWindow("에러", "올바른 전화번호 형식이 아닙니다.");
                    msg.ShowDialog();
                    return;
                }
            }
            else if (!Regex.IsMatch(TxtEmployeePhone, phonePattern))
            {
                MessageBoxWindow msg = new MessageBoxWindow("에러", "전화번호가 올바르지 않습니다.");
                msg.ShowDialog();
                return;
            }
            if (string.IsNullOrEmpty(TxtEmployeeSection))
            {
                MessageBoxWindow msg = new MessageBoxWindow("에러", "직원 구분을 선택해주세요.");
                msg.ShowDialog();
                return;
            }
            if (string.IsNullOrEmpty(TxtEmployeeDept))
            {
                MessageBoxWindow msg = new MessageBoxWindow("에러", "부서를 선택해주세요.");
                msg.ShowDialog();
                return;
            }

            // After confirmation, a null SelectedEmployee means insert; otherwise the row with
            // that ID is updated.
            MessageBoxYesNoWindow checkMsgBox = new MessageBoxYesNoWindow("", "해당 직원을 저장하시겠습니까?");
            if (checkMsgBox.ShowDialog() == true)
            {
                if (SelectedEmployee == null)
                {
                    // A new row changes the count and can land anywhere in the order, so paging
                    // returns to page 1 with a recount. Name, birth and phone are cleared here,
                    // while section and department stay filled in.
                    int result = await InsertEmployee();
                    if (!InsertResult(result))
                    {
                        return;
                    }
                    ListPaginationReset();
                    TxtEmployeeName = "";
                    TxtEmployeeBirth = "";
                    TxtEmployeePhone = "";
                }
                else
                {
                    int result = await UpdateEmployee();
                    if (!UpdateResult(result))
                    {
                        return;
                    }

                    // An update leaves the row count unchanged, so the count is skipped and the
                    // current page is reloaded; PageClear also drops SelectedEmployee, which
                    // returns the form to insert mode.
                    mTotalRefresh = false;
                    PageClear();
                }
                // Runs after either path; when the insert or update failed, the method has already
                // returned without reloading.
                await GetEmployees();
            }
        }

        /*-----------------------저장된 직원 데이터 삭제 송신---------------------*/
        internal async void CmdEmployeeDelete(System.Collections.IEnumerable selectedItems)
        {
            // The guard checks the single SelectedEmployee, but the rows actually deleted are all
            // of those collected into SelectedEmployee_List.
            SelectedEmployee_List = new ObservableCollection<TagSettingEmployeeDataObject>();
            foreach (var item in selectedItems)
            {
                if (item is TagSettingEmployeeDataObject employee_item)
                {
                    SelectedEmployee_List.Add(employee_item);
                }
            }
            if (SelectedEmployee == null)
            {
                MessageBoxWindow msg = new MessageBoxWindow("에러", "삭제할 직원을 선택해주세요.");
                msg.ShowDialog();
                return;
            }

            MessageBoxYesNoWindow checkMsgBox;
            // With one row the confirmation names the employee; with several it shows the count
            // instead.
            if (SelectedEmployee_List.Count == 1)
            {
                checkMsgBox = new MessageBoxYesNoWindow("", $"{SelectedEmployee.EmployeeName} 직원을 삭제하시겠습니까?");

            }
            else
            {
                checkMsgBox = new MessageBoxYesNoWindow("", $"{SelectedEmployee_List.Count.ToString()}명의 직원을 삭제하시겠습니까?");
            }
            if (checkMsgBox.ShowDialog() == true)
            {
                int result = await DeleteEmployee(SelectedEmployee_List);
                if (!DeleteResult(result))
                {
                    return;
                }
                // Deleting can shrink the page count, so paging resets to page 1 with a recount
                // before the reload.
                PageClear();
                ListPaginationReset();
                await GetEmployees();
            }
        }

        private void CmdEmployeeChanged()
        {
            // Copies the selected row into the form, so a following save updates that row.
            if (SelectedEmployee != null)
            {
                TxtEmployeeName = SelectedEmployee.EmployeeName;
                TxtEmployeeBirth = SelectedEmployee.EmployeeBirth;
                TxtEmployeePhone = SelectedEmployee.Phone;
                TxtEmployeeDept = SelectedEmployee.Department;
                TxtEmployeeSection = SelectedEmployee.Section;
            }
            else
            {
                // With no selection the choice lists are rebuilt, and the form text is left as it
                // is.
                resetSectionAndDept();
            }
        }

        private void CmdEmployeeSectionChanged(object section)
        {
            // Only the section value 직원 uses the fixed department combo box; every other section
            // shows the free-text box.
            if (section.ToString() == "직원")
            {
                IsVisiCmbUserDept = Visibility.Visible;
                IsVisiTbUserDept = Visibility.Hidden;
            }
            else
            {
                IsVisiCmbUserDept = Visibility.Hidden;
                IsVisiTbUserDept = Visibility.Visible;
            }
        }

        //페이지 버튼 조건
        private async void CmdListPageControl(string parameter)
        {
            // Parameter 1 jumps to the first page, 2 moves back one page, 3 moves forward one page
            // and 4 jumps to the last page; any other value returns without loading. Every move
            // that goes through ends with a reload that skips the recount.
            int pageBtnParameter = Convert.ToInt32(parameter);

            if (pageBtnParameter == 1)
            {
                if (CurrentPage == 1)//현재 페이지가 1페이지인데 맨앞으로 가는 버튼을 누른다면
                {
                    return;
                }
                // Jumping to the first page restores group 1 with buttons numbered 1 to 5 and
                // button 1 checked. getPageVisibility still hides buttons past LastPage: with
                // LastPage 3, buttons 4 and 5 stay collapsed.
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
            else if (pageBtnParameter == 2)
            {
                if (CurrentPage == 1)//현재 페이지가 1페이지인데 이전 버튼을 누른다면
                {
                    return;
                }


                // When button 1 is checked, a back step crosses into the previous group. For
                // example, page 6 in group 2 becomes page 5 in group 1, and the buttons are
                // renumbered 1 to 5 with button 5 checked. On any other button the check simply
                // moves one button to the left.
                if (IsCheckPageBtn1 == true)
                {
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
                else
                {

                    if (IsCheckPageBtn2 == true)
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
                }
            }
            else if (pageBtnParameter == 3)
            {
                // A forward step stops at LastPage. Inside a group the check moves one button to
                // the right; from button 5 it opens the next group with the new page on button 1.
                if (CurrentPage == LastPage)//마지막 페이지인데 다음 버튼을 누른다면
                {
                    return;
                }
                if (IsCheckPageBtn1 == true)
                {
                    IsCheckPageBtn2 = true;
                    CurrentPage += 1;
                }
                else
                {
                    if (IsCheckPageBtn2 == true)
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
                        // For example, with LastPage 7 and page 5 on button 5, this gives page 6
                        // in group 2. getPageVisibility finds 7 < 10 and 7 % 5 = 2, so only
                        // buttons 1 and 2 show, numbered 6 and 7.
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
            }
            else if (pageBtnParameter == 4)
            {
                if (CurrentPage == LastPage)
                {
                    return;
                }
                // The last page's group is LastPage / 5 + 1 in integer division, so LastPage 7
                // gives group 2 and LastPage 10 gives group 3. For LastPage 10, getPageVisibility
                // sees 10 % 5 = 0 and shows all five buttons, which the branch below numbers 6 to
                // 10. Visibility is recomputed only beyond 5 pages; up to 5, the visibility set by
                // SetEmployees stays.
                CurrentPage = LastPage;
                mPageBtnGroupCount = LastPage / 5 + 1;
                if (LastPage > 5)
                {
                    getPageVisibility();
                }

                // The rightmost visible button gets the last page, and the buttons to its left
                // count down from it. With LastPage 7 only buttons 1 and 2 are visible, so button
                // 2 is checked showing 7 and button 1 shows 6.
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
            // Page moves keep the count from the last search instead of rerunning it.
            mTotalRefresh = false;
            await GetEmployees();
        }
        //현재 페이지 파라미터에 따른 이동
        private async void CmdListPageChange(object parameter)
        {
            // A clicked page number loads that page directly, and clicking the current page does
            // nothing. Button numbers, checks and the group are left unchanged.
            if (Convert.ToInt32(parameter) == CurrentPage)
            {
                return;
            }
            CurrentPage = Convert.ToInt32(parameter);
            mTotalRefresh = false;
            await GetEmployees();
        }
        private void CmdListOrderChange(string parameter)
        {
            // Columns 1 to 6 sort by name, section, phone, department, birth and mapping_yn, with
            // create_date desc breaking ties.
            int argPar = Convert.ToInt32(parameter);
            _listOrderColumnIndex = argPar;
            switch (argPar)
            {
                case 1:
                    // Each column toggles through its flag. If the flag is set, all flags are
                    // cleared and the order is descending, leaving the flag false so the next
                    // click sorts ascending. If it is not set, the flags are cleared, this one is
                    // set and the order is ascending. Clicking a different column therefore starts
                    // ascending.
                    if (_isAscending_NameColumn == true)
                    {
                        initSortingFlag();
                        sortQuery = $@"name desc, create_date desc ";

                    }
                    else
                    {
                        initSortingFlag();
                        _isAscending_NameColumn = true;
                        sortQuery = $@" name asc, create_date desc ";
                    }
                    break;
                case 2:
                    if (_isAscending_SectionColumn == true)
                    {
                        initSortingFlag();
                        sortQuery = $@"section desc, create_date desc ";
                    }
                    else
                    {
                        initSortingFlag();
                        _isAscending_SectionColumn = true;
                        sortQuery = $@" section asc, create_date desc ";
                    }
                    break;
                case 3:
                    if (_isAscending_PhoneColumn == true)
                    {
                        initSortingFlag();
                        sortQuery = $@"phone desc, create_date desc ";
                    }
                    else
                    {
                        initSortingFlag();
                        _isAscending_PhoneColumn = true;
                        sortQuery = $@" phone asc, create_date desc ";
                    }
                    break;
                case 4:
                    if (_isAscending_DeptColumn == true)
                    {
                        initSortingFlag();
                        sortQuery = $@"department desc, create_date desc ";
                    }
                    else
                    {
                        initSortingFlag();
                        _isAscending_DeptColumn = true;
                        sortQuery = $@" department asc, create_date desc ";
                    }
                    break;
                case 5:
                    if (_isAscending_BirthColumn == true)
                    {
                        initSortingFlag();
                        sortQuery = $@"birth desc, create_date desc ";
                    }
                    else
                    {
                        initSortingFlag();
                        _isAscending_BirthColumn = true;
                        sortQuery = $@" birth asc, create_date desc ";
                    }
                    break;
                case 6:
                    if (_isAscending_MappingColumn == true)
                    {
                        initSortingFlag();
                        sortQuery = $@"mapping_yn desc, create_date desc ";
                    }
                    else
                    {
                        initSortingFlag();
                        _isAscending_MappingColumn = true;
                        sortQuery = $@" mapping_yn asc, create_date desc ";
                    }
                    break;
            }
            // Reloads only when the last loaded result had rows. Page and count are kept, so the
            // same page number is shown under the new order.
            if (lstEmployees.Count > 0)
            {
                GetEmployees();
            }
        }

        /// <summary>
        /// If LastPage reaches the end of the current group (5 × mPageBtnGroupCount), all five
        /// buttons show. Otherwise this is the last group, and only LastPage % 5 buttons show,
        /// numbered upward from CurrentPage. For example, LastPage 13 in group 3 gives 13 &lt; 15
        /// and 13 % 5 = 3, so buttons 1 to 3 show. A remainder of 0 falls through to the final
        /// branch, which shows all five.
        /// </summary>
        public void getPageVisibility()
        {
            if (LastPage >= mPageBtnGroupCount * 5)
            {
                VISI_PageBtn1 = Visibility.Visible;
                VISI_PageBtn2 = Visibility.Visible;
                VISI_PageBtn3 = Visibility.Visible;
                VISI_PageBtn4 = Visibility.Visible;
                VISI_PageBtn5 = Visibility.Visible;
            }
            else
            {
                // The numbers set here count up from CurrentPage; the callers in
                // CmdListPageControl overwrite them right after this call.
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
        }
        /*--------- DB 처리 하위 함수 ---------*/
        private async Task<int> InsertEmployee()
        {
            // Values go straight into the SQL text with quotes doubled by EscapeSql. Birth is
            // normalized to yyyyMMdd and the phone to its hyphenated form. create_date comes from
            // NOW() on the database side, update_user is the id of _mainWindowViewModel.user, and
            // mapping_yn starts as N.
            string query = "";
            query = $"INSERT INTO ds_employee ( name, birth, phone, section, department, create_date, update_user, mapping_yn) VALUES ( '{EscapeSql(TxtEmployeeName)}', '{Convert.ToDateTime(TxtEmployeeBirth).ToString("yyyyMMdd")}', '{EscapeSql(getPhoneNumHypen(TxtEmployeePhone))}', '{EscapeSql(TxtEmployeeSection)}', '{EscapeSql(TxtEmployeeDept)}', NOW(), '{_mainWindowViewModel.user.id}', 'N' ); ";
            return await SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        /// <summary>
        /// A result of zero or less from TryExecuteQuery counts as failure; either way the outcome
        /// is shown in a dialog before the method returns.
        /// </summary>
        private bool InsertResult(int result)
        {
            //해당 작업 실패
            if (result <= 0)
            {
                MessageBoxWindow messageBox = new MessageBoxWindow("에러", "신규저장을 실패하였습니다.", "중복된 MAC이 있는지 확인해주세요.");
                messageBox.ShowDialog();
                return false;
            }
            else
            {
                MessageBoxWindow messageBox = new MessageBoxWindow("알림", "신규저장을 완료하였습니다.");
                messageBox.ShowDialog();
                return true;
            }
        }

        /*---------업데이트-----------------*/
        private async Task<int> UpdateEmployee()
        {
            string query = "";
            // Uses the same value conversions as the insert. The row is chosen by
            // SelectedEmployee.ID, so SelectedEmployee must still be set here; CmdEmployeeSave
            // clears the form only after this returns.
            query = $"Update ds_employee SET name = '{EscapeSql(TxtEmployeeName)}', birth = '{Convert.ToDateTime(TxtEmployeeBirth).ToString("yyyyMMdd")}', phone = '{EscapeSql(getPhoneNumHypen(TxtEmployeePhone))}', section = '{EscapeSql(TxtEmployeeSection)}', department = '{EscapeSql(TxtEmployeeDept)}', update_date = NOW(), update_user = '{_mainWindowViewModel.user.id}' WHERE id = {SelectedEmployee.ID.ToString()}; ";
            return await SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }
        /// <summary>
        /// Same rule as InsertResult: a result of zero or less is a failure, and the dialog is
        /// shown before returning.
        /// </summary>
        private bool UpdateResult(int result)
        {
            //해당 작업 실패
            if (result <= 0)
            {
                MessageBoxWindow messageBox = new MessageBoxWindow("에러", "저장을 실패하였습니다.");
                messageBox.ShowDialog();
                return false;
            }
            else
            {
                MessageBoxWindow messageBox = new MessageBoxWindow("알림", "저장을 완료하였습니다.");
                messageBox.ShowDialog();
                return true;
            }
        }

        private async Task<int> DeleteEmployee(ObservableCollection<TagSettingEmployeeDataObject> Employees)
        {
            string query = "";

            // All deletes are sent as one batch of text, one statement per ID, and DeleteResult
            // judges the single result returned for the whole batch.
            for (int i = 0; i < Employees.Count; i++)
            {
                query += $"delete from ds_employee WHERE id = {Employees[i].ID.ToString()}; ";
            }
            return await SOLDERAQueryClient.Instance.TryExecuteQuery(query);
        }

        private bool DeleteResult(int result)
        {
            //해당 작업 실패
            if (result <= 0)
            {
                MessageBoxWindow messageBox = new MessageBoxWindow("에러", "삭제를 실패하였습니다.");
                messageBox.ShowDialog();
                return false;
            }
            else
            {
                MessageBoxWindow messageBox = new MessageBoxWindow("알림", "삭제를 완료하였습니다.");
                messageBox.ShowDialog();
                return true;
            }
        }

        /// <summary>
        /// A new search starts at page 1 with a recount, because both the total and the rows depend
        /// on the filter.
        /// </summary>
        private async void CmdSearch()
        {
            ListPaginationReset();

            await GetEmployees();
        }

        private void CmdShowDetailSearch()
        {
            // Switching the search mode changes which filter GetEmployees builds but does not
            // reload; the next search does.
            if (ShowDetailSearch == false)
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

        private void CmdEmployeeTagMapping(object obj)
        {
            // Allows only one mapping window at a time. A new window is created only if none is
            // stored or the stored one is not loaded, and Closed clears the field so the next
            // click opens a fresh one. The window is modeless and kept on top, and its view model
            // receives this instance and the clicked row.
            TagSettingEmployeeDataObject employee = (TagSettingEmployeeDataObject)obj;
            if (tagEmployeeMappingWindow == null || !tagEmployeeMappingWindow.IsLoaded)
            {
                tagEmployeeMappingWindow = new TagEmployeeMappingWindow();
                tagEmployeeMappingWindow.DataContext = new TagEmployeeMappingWindowViewModel(this, tagEmployeeMappingWindow, employee);
                tagEmployeeMappingWindow.Topmost = true;
                tagEmployeeMappingWindow.Closed += (s, e) =>
                {
                    tagEmployeeMappingWindow = null;  // 창이 닫히면 인스턴스를 null로 설정
                };
                tagEmployeeMappingWindow.Show();
            }
            else
            {
                MessageBoxWindow messageBox = new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.");
                messageBox.ShowDialog();
            }
        }

        private async void CmdSearchReset()
        {
            // Pagination is reset and the boxes are cleared before the reload, so it fetches page
            // 1 with empty filters and a recount.
            ListPaginationReset();
            SearchClear();
            await GetEmployees();
        }


        private void PageClear()
        {
            // Clearing SelectedEmployee is what returns the form to insert mode.
            TxtEmployeeName = "";
            TxtEmployeeBirth = "";
            TxtEmployeePhone = "";
            TxtEmployeeSection = "";
            TxtEmployeeDept = "";
            SelectedEmployee = null;
        }


        private void SearchClear()
        {
            TxtMacAndNameSearch = "";
            TxtEmployeeNameSearch = "";
            TxtEmployeeDeptSearch = "";
            TxtEmployeeSectionSearch = "";
        }

        //리스트 페이징 초기화 리셋
        private void ListPaginationReset()
        {
            // Restores the initial paging state: buttons numbered 1 to 5, group 1, page 1, and a
            // recount on the next load, during which SetEmployees resets visibility and checks
            // button 1.
            NumPageBtn1 = 1;
            NumPageBtn2 = 2;
            NumPageBtn3 = 3;
            NumPageBtn4 = 4;
            NumPageBtn5 = 5;
            mPageBtnGroupCount = 1;
            CurrentPage = 1;
            mTotalRefresh = true;

        }
        #endregion


        private string getPhoneNumHypen(string phone)
        {
            string tempPhone = phone;
            // Inserts hyphens by position. Eleven characters: 01012345678 becomes 010-12345678,
            // then 010-1234-5678, because the second insert at index 8 counts the first hyphen.
            // Ten characters: 0212345678 becomes 021-2345678, then 021-234-5678. Any other length
            // is returned unchanged.
            if (phone.Length == 11)
            {
                tempPhone = phone.Insert(3, "-");
                tempPhone = tempPhone.Insert(8, "-");
            }
            else if (phone.Length == 10)
            {
                tempPhone = phone.Insert(3, "-");
                tempPhone = tempPhone.Insert(7, "-");
            }

            return tempPhone;
        }

        private string EscapeSql(string value)
        {
            // Doubles single quotes so the value stays inside a SQL string literal, for example
            // it's becomes it''s; null becomes an empty string.
            return value == null ? "" : value.Replace("'", "''");
        }

        /*------------------------리스트 정렬 초기 설정 작업--------------------*/
        private string sortQuery = "create_date desc";
        private int _listOrderColumnIndex = 0; //1,2,3,4,5,6    
        /// <summary>
        /// At most one of these flags is true at a time, marking the column currently sorted
        /// ascending, which CmdListOrderChange flips to descending on the next click.
        /// </summary>
        private bool _isAscending_NameColumn = false;
        private bool _isAscending_SectionColumn = false;
        private bool _isAscending_PhoneColumn = false;
        private bool _isAscending_DeptColumn = false;
        private bool _isAscending_BirthColumn = false;
        private bool _isAscending_MappingColumn = false;
        private void initSortingFlag()
        {
            _isAscending_NameColumn = false;
            _isAscending_SectionColumn = false;
            _isAscending_PhoneColumn = false;
            _isAscending_DeptColumn = false;
            _isAscending_BirthColumn = false;
            _isAscending_MappingColumn = false;

        }

        private void CmdLogSave()
        {
            // Opens the export progress window modally, and its view model is given this instance
            // so it can call back into it.
            LogSaveLoadingWindow logSaveLoadingWindow = new LogSaveLoadingWindow();
            LogSaveLoadingWindowViewModel viewModel = new LogSaveLoadingWindowViewModel(this, logSaveLoadingWindow);
            logSaveLoadingWindow.DataContext = viewModel;
            logSaveLoadingWindow.ShowDialog();
        }

        /// <summary>
        /// Checks the limit, asks for a path, loads every matching row, then writes them through
        /// SaveToExcelAsync and reports the outcome; every exit path closes the loading window.
        /// </summary>
        internal async Task ShowSaveFileDialog_Excel(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // Total is the count from the last refreshed search, so the limit applies to that
            // filter; the check happens before the file dialog opens.
            if (Total >= 1000000)
            {
                MessageBoxWindow mwindow = new MessageBoxWindow("에러", "Excel은 백만 개 이상의 로그를 저장할 수 없습니다.");
                mwindow.ShowDialog();
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                return;
            }
            // The invariant culture keeps the yyyyMMdd_HHmmss digits in the default file name
            // independent of the user's locale.
            string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
            // 로그 파일 경로 선택
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Excel 파일 (*.xlsx)|*.xlsx",
                Title = "엑셀 파일 저장",
                FileName = $"작업자안전_직원관리_{timestamp}.xlsx"
            };
            // Cancelling the file dialog only closes the loading window.
            if (saveFileDialog.ShowDialog() == true)
            {
                // The close button is hidden while the query runs and shown again just before the
                // row loop, which checks isCancel on every row.
                logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                // Uses the same filter as GetEmployees but no OFFSET or LIMIT and a fixed
                // create_date desc order, so the file holds every matching row whatever the list's
                // sort.
                string searchQuery = "";
                if (ShowDetailSearch)
                {
                    searchQuery += $" AND name ILIKE '%{EscapeSql(TxtEmployeeNameSearch)}%' ";
                    searchQuery += $" AND section ILIKE '%{EscapeSql(TxtEmployeeSectionSearch)}%' ";
                    searchQuery += $" AND department ILIKE '%{EscapeSql(TxtEmployeeDeptSearch)}%' ";
                }
                else
                {
                    searchQuery += $" AND ( name ILIKE '%{EscapeSql(TxtMacAndNameSearch)}%' OR section ILIKE '%{EscapeSql(TxtMacAndNameSearch)}%' ) ";
                }


                string select_Query = $@"
                               SELECT
                                   id, name, birth,
                                   phone, section, department,
                                   create_date, update_date, update_user,
                                   mapping_yn, mapping_tag
                               FROM (
                                   SELECT 
                                       emp.id, emp.name,
                                       CASE WHEN emp.birth = '' THEN ''
                                            ELSE CONCAT(SUBSTRING(emp.birth, 1, 4), '-', SUBSTRING(emp.birth, 5, 2), '-', SUBSTRING(emp.birth, 7, 2))
                                       END AS birth,
                                       emp.phone, emp.section, emp.department,
                                       emp.create_date, emp.update_date, emp.update_user,
                                       emp.mapping_yn, emp.mapping_tag
                                   FROM ds_employee emp
                               ) AS ""Employee""
                               WHERE 1=1 {searchQuery}
                               ORDER BY create_date desc ";
                // The result overwrites lstEmployees, the same field that holds the current page,
                // so after an export it holds the full result until the next load.
                lstEmployees = await SOLDERAQueryClient.Instance.TrySelectQuery(select_Query);
                if (lstEmployees.Count < 1)
                {
                    MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.");
                    messageBoxWindow.ShowDialog();
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                    return;
                }
                // Only the fields written to the file are mapped; the mapping columns and
                // SequenceNum are left unset.
                List<TagSettingEmployeeDataObject> employeesList = new List<TagSettingEmployeeDataObject>();

                for (int i = 0; i < lstEmployees.Count; i++)
                {
                    employeesList.Add(new TagSettingEmployeeDataObject
                    {
                        ID = Convert.ToInt32(lstEmployees[i][0]),
                        EmployeeName = lstEmployees[i][1].ToString(),
                        EmployeeBirth = lstEmployees[i][2].ToString(),
                        Phone = lstEmployees[i][3].ToString(),
                        Section = lstEmployees[i][4].ToString(),
                        Department = lstEmployees[i][5].ToString(),
                        CreateDate = lstEmployees[i][6].ToString(),
                        UpdateDate = lstEmployees[i][7].ToString(),
                        UpdateID = lstEmployees[i][8].ToString(),
                    }); ;
                }
                // The loading text and close button are reset before the write loop starts.
                logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;
                string filePath = saveFileDialog.FileName;

                // Any exception while writing shows a failure dialog. A true result means the file
                // was written, and false means isCancel stopped the loop; the loading window is
                // closed either way.
                try
                {
                    bool isSaved = await SaveToExcelAsync(employeesList, filePath, logSaveLoadingWindowViewModel);
                    if (isSaved)
                    {
                        MessageBoxWindow mWindow = new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.");
                        mWindow.ShowDialog();
                    }
                    else
                    {
                        MessageBoxWindow mWindow = new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.");
                        mWindow.ShowDialog();
                    }
                }
                catch
                {
                    MessageBoxWindow mWindow = new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.");
                    mWindow.ShowDialog();
                }
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
            else
            {
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
        }

        private async Task<bool> SaveToExcelAsync(List<TagSettingEmployeeDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // Builds the workbook on a thread-pool thread with NPOI's XSSFWorkbook (.xlsx). Row 0
            // holds the headers and record j goes to row j + 1. Cancellation is checked before
            // each row and returns false before anything reaches the disk.
            return await Task.Run(() =>
            {
                IWorkbook workbook = new XSSFWorkbook();
                ISheet sheet = workbook.CreateSheet("LogData");

                // 헤더 추가
                IRow headerRow = sheet.CreateRow(0);
                string[] headers = { "No", "직원명", "구분", "연락처", "부서", "생년월일" };
                for (int i = 0; i < headers.Length; i++)
                {
                    headerRow.CreateCell(i).SetCellValue(headers[i]);
                }

                // 데이터 추가
                for (int j = 0; j < logData.Count; j++)
                {

                    if (logSaveLoadingWindowViewModel.isCancel)
                    {
                        return false; // 작업 취소 감지
                    }
                    IRow row = sheet.CreateRow(j + 1);
                    var record = logData[j];
                    // The No column is written as a text cell, not a numeric one.
                    row.CreateCell(0).SetCellValue((j + 1).ToString());
                    row.CreateCell(1).SetCellValue(record.EmployeeName);
                    row.CreateCell(2).SetCellValue(record.Section);
                    row.CreateCell(3).SetCellValue(record.Phone);
                    row.CreateCell(4).SetCellValue(record.Department);
                    row.CreateCell(5).SetCellValue(record.EmployeeBirth);

                    // UI 스레드에서 진행 상황 업데이트
                    int percent = (int)((j + 1) * 100.0 / logData.Count);
                    // Dispatcher.Invoke blocks until the UI thread applies the value. percent is
                    // (j + 1) × 100 / count, truncated, so 250 rows at j = 124 give 50.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        logSaveLoadingWindowViewModel.ProgressValue = percent;
                    });
                }
                // NPOI column widths are in 1/256 of a character, so 2000 is about 7.8 characters
                // and 6000 about 23.
                sheet.SetColumnWidth(0, 2000);
                sheet.SetColumnWidth(1, 3000);
                sheet.SetColumnWidth(2, 6000);
                sheet.SetColumnWidth(3, 6000);
                sheet.SetColumnWidth(4, 6000);
                sheet.SetColumnWidth(5, 6000);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    logSaveLoadingWindowViewModel.LoadingText = "거의 완료되었습니다...";
                    logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                });

                // FileMode.Create replaces any existing file, and the workbook is written in full
                // before it is closed.
                using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(fs);
                }
                workbook.Close();

                return true;
            });

        }

        /// <summary>
        /// Follows the same flow as the Excel export but without the row-count limit check.
        /// </summary>
        internal async Task ShowSaveFileDialog_CSV(LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
            // 로그 파일 경로 선택
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "CSV 파일 (*.csv)|*.csv",
                Title = "CSV 파일 저장",
                FileName = $"작업자안전_직원관리_{timestamp}.csv"
            };
            if (saveFileDialog.ShowDialog() == true)
            {
                logSaveLoadingWindowViewModel.LoadingText = "데이터를 가져오는 중입니다...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Hidden;
                // The filter is built exactly as in GetEmployees and the Excel export.
                string searchQuery = "";
                if (ShowDetailSearch)
                {
                    searchQuery += $" AND name ILIKE '%{EscapeSql(TxtEmployeeNameSearch)}%' ";
                    searchQuery += $" AND section ILIKE '%{EscapeSql(TxtEmployeeSectionSearch)}%' ";
                    searchQuery += $" AND department ILIKE '%{EscapeSql(TxtEmployeeDeptSearch)}%' ";
                }
                else
                {
                    searchQuery += $" AND ( name ILIKE '%{EscapeSql(TxtMacAndNameSearch)}%' OR section ILIKE '%{EscapeSql(TxtMacAndNameSearch)}%' ) ";
                }


                string select_Query = $@"
                               SELECT
                                   id, name, birth,
                                   phone, section, department,
                                   create_date, update_date, update_user,
                                   mapping_yn, mapping_tag
                               FROM (
                                   SELECT 
                                       emp.id, emp.name,
                                       CASE WHEN emp.birth = '' THEN ''
                                            ELSE CONCAT(SUBSTRING(emp.birth, 1, 4), '-', SUBSTRING(emp.birth, 5, 2), '-', SUBSTRING(emp.birth, 7, 2))
                                       END AS birth,
                                       emp.phone, emp.section, emp.department,
                                       emp.create_date, emp.update_date, emp.update_user,
                                       emp.mapping_yn, emp.mapping_tag
                                   FROM ds_employee emp
                               ) AS ""Employee""
                               WHERE 1=1 {searchQuery}
                               ORDER BY create_date desc ";
                // lstEmployees is overwritten here as well, replacing the current page's rows.
                lstEmployees = await SOLDERAQueryClient.Instance.TrySelectQuery(select_Query);
                if (lstEmployees.Count < 1)
                {
                    MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "저장할 데이터가 존재하지 않습니다.");
                    messageBoxWindow.ShowDialog();
                    logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
                    return;
                }
                List<TagSettingEmployeeDataObject> employeesList = new List<TagSettingEmployeeDataObject>();
                for (int i = 0; i < lstEmployees.Count; i++)
                {
                    employeesList.Add(new TagSettingEmployeeDataObject
                    {
                        ID = Convert.ToInt32(lstEmployees[i][0]),
                        EmployeeName = lstEmployees[i][1].ToString(),
                        EmployeeBirth = lstEmployees[i][2].ToString(),
                        Phone = lstEmployees[i][3].ToString(),
                        Section = lstEmployees[i][4].ToString(),
                        Department = lstEmployees[i][5].ToString(),
                        CreateDate = lstEmployees[i][6].ToString(),
                        UpdateDate = lstEmployees[i][7].ToString(),
                        UpdateID = lstEmployees[i][8].ToString(),
                    }); ;
                }

                logSaveLoadingWindowViewModel.LoadingText = "Loading...";
                logSaveLoadingWindowViewModel.VISI_CloseBtn = Visibility.Visible;
                string filePath = saveFileDialog.FileName;

                try
                {
                    bool isSaved = await SaveToCsvAsync(employeesList, filePath, logSaveLoadingWindowViewModel);
                    if (isSaved)
                    {
                        MessageBoxWindow mWindow = new MessageBoxWindow("알림", "로그파일 저장에 성공했습니다.");
                        mWindow.ShowDialog();
                    }
                    else
                    {
                        MessageBoxWindow mWindow = new MessageBoxWindow("알림", "로그파일 저장을 취소하였습니다.");
                        mWindow.ShowDialog();
                    }
                }
                catch
                {
                    MessageBoxWindow mWindow = new MessageBoxWindow("에러", "로그파일 저장에 실패했습니다.");
                    mWindow.ShowDialog();
                }
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
            else
            {
                logSaveLoadingWindowViewModel._logSaveLoadingWindow.Close();
            }
        }

        private async Task<bool> SaveToCsvAsync(List<TagSettingEmployeeDataObject> logData, string filePath, LogSaveLoadingWindowViewModel logSaveLoadingWindowViewModel)
        {
            // Builds the whole file in memory and writes it only after the loop, so a cancel
            // leaves no file behind. No is the raw row number, and each text field goes through
            // CsvText.Field.
            return await Task.Run(() =>
            {
                StringBuilder csv = new StringBuilder();

                // 헤더 추가
                csv.AppendLine("No,직원명,구분,연락처,부서,생년월일");

                // 데이터 추가
                for (int i = 0; i < logData.Count; i++)
                {

                    if (logSaveLoadingWindowViewModel.isCancel)
                    {
                        return false; // 작업 취소 감지
                    }
                    var record = logData[i];
                    csv.AppendLine($"{i + 1},{CsvText.Field(record.EmployeeName)},{CsvText.Field(record.Section)},{CsvText.Field(record.Phone)},{CsvText.Field(record.Department)},{CsvText.Field(record.EmployeeBirth)}");
                    // UI 스레드에서 진행 상황 업데이트
                    int percent = (int)((i + 1) * 100.0 / logData.Count);
                    // Same truncated percentage and blocking UI-thread update as the Excel loop.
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

                // With Encoding.UTF8, WriteAllText writes a byte order mark before the text, and
                // any existing file at the path is overwritten.
                File.WriteAllText(filePath, csv.ToString(), Encoding.UTF8);
                return true;
            });
        }

    }
}
