/*
 * Lists visitor records from ds_visitor page by page, issues a tag to a selected visitor, and
 * releases a tag found by its MAC, for a WPF settings page. GetVisitors builds a filtered, sorted
 * and paged SQL query and runs it through SOLDERAQueryClient; SetVisitors then turns the returned
 * string rows into VisitorDataObject items, and recomputes Total and LastPage only while
 * mTotalRefresh is true. Paging state is shared by CurrentPage, LastPage, mPageBtnGroupCount and
 * the five NumPageBtn, VISI_PageBtn and IsCheckPageBtn triples, and getPageVisibility needs
 * LastPage set before it runs. GetMappingTag and GetRemoveTag fill the text fields that
 * CmdMappingTag and CmdRemoveTag check before calling UpdateQuery_Postgre. Each successful update
 * reloads the list and clears the form it came from.
 */
using BraveTor.Commons;
using BraveTor.Connections;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages.Settings;
using BraveTor.Views.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace BraveTor.ViewModels.Pages.Settings
{
    /// <summary>
    /// Holds both the issue tab (selected visitor, department, gate, tag MAC) and the release tab
    /// (TxtRemove* fields) in one view model, so the two tabs share TxtGuard and the lstVisitors
    /// buffer.
    /// </summary>
    class SettingTagViewModel_VisitorTagMapping : NotifyPropertyChanged
    {
        #region Field

        /// <summary>
        /// List Page 번호 노출 여부 필드
        /// </summary>
        private Visibility _visi_PageBtn1;
        /// <summary>
        /// Buttons 2 to 5 are shown or Hidden by getPageVisibility, so that the last group of page
        /// buttons never offers a page number beyond LastPage.
        /// </summary>
        private Visibility _visi_PageBtn2;
        private Visibility _visi_PageBtn3;
        private Visibility _visi_PageBtn4;
        private Visibility _visi_PageBtn5;

        /// <summary>
        /// List Page 번호 해당여부 필드
        /// </summary>
        private bool _isCheckPageBtn2;
        /// <summary>
        /// The paging commands read these flags in order from 1 to 5 and act on the first true one,
        /// so that flag marks the button of the current page; the flag for button 1 is declared in
        /// the Variable region and starts as true.
        /// </summary>
        private bool _isCheckPageBtn3;
        private bool _isCheckPageBtn4;
        private bool _isCheckPageBtn5;

        /// <summary>
        /// Row count from the COUNT(*) query; it changes only on loads run while mTotalRefresh is
        /// true.
        /// </summary>
        private int _total;
        /// <summary>
        /// Number of pages, computed in SetVisitors as Total divided by mListPageRow and rounded
        /// up.
        /// </summary>
        private int _lastPage;
        /// <summary>
        /// Hex colour bound to the tag name text; GetMappingTag resets it to black on each lookup
        /// and sets it to red when the tag cannot be issued.
        /// </summary>
        private string _mappingTagNameClolor = "#000000";

        /// <summary>
        /// Rows of the current page only; SetVisitors assigns a new collection on every load
        /// instead of editing this one.
        /// </summary>
        private ObservableCollection<VisitorDataObject> _Visitors;
        /// <summary>
        /// 리스트에서 선택된 아이템 필드
        /// </summary>
        private VisitorDataObject _selectedVisitor;

        /// <summary>
        /// Choices for the department and gate pickers; CmdPageLoaded rebuilds both lists on every
        /// load.
        /// </summary>
        private ObservableCollection<string> _VisitDepts;
        private ObservableCollection<string> _VisitGates;

        /// <summary>
        /// Whether the PPE return box is ticked on the release tab; its value goes to
        /// UpdateTagVisitorRemoveDataAsync and is reset to false after each lookup and each clear.
        /// </summary>
        private bool _RemoveVisitorPpeReturnCheck;
        private bool _IsMacFocused;

        #endregion
        #region Property

        /// <summary>
        /// Bound as a colour string, so any value set here must be a hex colour such as "#000000"
        /// or "#FF0000".
        /// </summary>
        public string MappingTagNameClolor
        {
            get { return _mappingTagNameClolor; }
            set
            {
                _mappingTagNameClolor = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// List Page 번호 노출 여부 필드
        /// </summary>
        public Visibility VISI_PageBtn1
        {
            get { return _visi_PageBtn1; }
            set
            {
                _visi_PageBtn1 = value;
                OnPropertyChanged();
            }
        }
        public Visibility VISI_PageBtn2
        {
            get { return _visi_PageBtn2; }
            set
            {
                _visi_PageBtn2 = value;
                OnPropertyChanged();
            }
        }
        public Visibility VISI_PageBtn3
        {
            get { return _visi_PageBtn3; }
            set
            {
                _visi_PageBtn3 = value;
                OnPropertyChanged();
            }
        }
        public Visibility VISI_PageBtn4
        {
            get { return _visi_PageBtn4; }
            set
            {
                _visi_PageBtn4 = value;
                OnPropertyChanged();
            }
        }
        public Visibility VISI_PageBtn5
        {
            get { return _visi_PageBtn5; }
            set
            {
                _visi_PageBtn5 = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// List Page 번호 해당여부 필드
        /// </summary>
        public bool IsCheckPageBtn1
        {
            get { return _isCheckPageBtn1; }
            set
            {
                _isCheckPageBtn1 = value;
                OnPropertyChanged();
            }
        }
        public bool IsCheckPageBtn2
        {
            get { return _isCheckPageBtn2; }
            set
            {
                _isCheckPageBtn2 = value;
                OnPropertyChanged();
            }
        }
        public bool IsCheckPageBtn3
        {
            get { return _isCheckPageBtn3; }
            set
            {
                _isCheckPageBtn3 = value;
                OnPropertyChanged();
            }
        }
        public bool IsCheckPageBtn4
        {
            get { return _isCheckPageBtn4; }
            set
            {
                _isCheckPageBtn4 = value;
                OnPropertyChanged();
            }
        }

        public bool IsCheckPageBtn5
        {
            get { return _isCheckPageBtn5; }
            set
            {
                _isCheckPageBtn5 = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// List Page 버튼 번호 필드
        /// </summary>
        public int NumPageBtn1
        {
            get { return _numPageBtn1; }
            set
            {
                _numPageBtn1 = value;
                OnPropertyChanged();
            }
        }
        public int NumPageBtn2
        {
            get { return _numPageBtn2; }
            set
            {
                _numPageBtn2 = value;
                OnPropertyChanged();
            }
        }
        public int NumPageBtn3
        {
            get { return _numPageBtn3; }
            set
            {
                _numPageBtn3 = value;
                OnPropertyChanged();
            }
        }
        public int NumPageBtn4
        {
            get { return _numPageBtn4; }
            set
            {
                _numPageBtn4 = value;
                OnPropertyChanged();
            }
        }
        public int NumPageBtn5
        {
            get { return _numPageBtn5; }
            set
            {
                _numPageBtn5 = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// List Page 필드
        /// </summary>
        public int Total
        {
            get { return _total; }
            set
            {
                _total = value;
                OnPropertyChanged();
            }
        }

        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;
                OnPropertyChanged();
            }
        }
        public int LastPage
        {
            get { return _lastPage; }
            set
            {
                _lastPage = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// 방문자 정보 리스트 콜렉션 필드
        /// </summary>
        public ObservableCollection<VisitorDataObject> Visitors
        {
            // Notifies only when the reference changes; SetVisitors always assigns a new
            // collection, so every load refreshes the bound list.
            get { return _Visitors; }
            set
            {
                if (_Visitors != value)
                {
                    _Visitors = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 리스트에서 선택된 아이템 필드
        /// </summary>
        public VisitorDataObject SelectedVisitor
        {
            // PageClear sets this to null, which is also how CmdVisitorChanged drops a visitor who
            // still holds a tag.
            get { return _selectedVisitor; }
            set
            {
                if (_selectedVisitor != value)
                {
                    _selectedVisitor = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 리스트 조건 검색 텍스트 필드
        /// </summary>
        public string TxtVisitorNameSearch
        {
            get { return _txtVisitorNameSearch; }
            set
            {
                _txtVisitorNameSearch = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 리스트 조건 검색 텍스트 필드
        /// </summary>
        public string TxtVisitorPhoneSearch
        {
            get { return _txtVisitorPhoneSearch; }
            set
            {
                _txtVisitorPhoneSearch = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// 리스트 조건 검색 텍스트 필드
        /// </summary>
        public string TxtVisitorCompanyNameSearch
        {
            get { return _txtVisitorCompanyNameSearch; }
            set
            {
                _txtVisitorCompanyNameSearch = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 리스트 조건 검색 텍스트 필드
        /// </summary>
        public ObservableCollection<string> VisitDepts
        {
            get { return _VisitDepts; }
            set
            {
                _VisitDepts = value;
                OnPropertyChanged();
            }
        }
        public ObservableCollection<string> VisitGates
        {
            get { return _VisitGates; }
            set
            {
                _VisitGates = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Copied from the selected visitor in CmdVisitorChanged, and sent as the visit department
        /// when a tag is issued; an empty value blocks CmdMappingTag.
        /// </summary>
        public string TxtVisitDept
        {
            get { return _txtVisitDept; }
            set
            {
                _txtVisitDept = value;
                OnPropertyChanged();
            }
        }
        public string TxtVisitGate
        {
            get { return _txtVisitGate; }
            set
            {
                _txtVisitGate = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// MAC typed on the issue tab; CmdInputMappingTag looks it up and CmdMappingTag sends it as
        /// the tag to assign.
        /// </summary>
        public string TxtMappingTag
        {
            get { return _txtMappingTag; }
            set
            {
                _txtMappingTag = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Either the tag name found for TxtMappingTag or the red "배포 불가능" marker; CmdMappingTag
        /// compares against that exact literal, so it must match GetMappingTag.
        /// </summary>
        public string TxtMappingTagName
        {
            get { return _txtMappingTagName; }
            set
            {
                _txtMappingTagName = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// MAC typed on the release tab; CmdInputRemoveTag looks it up, and only CmdRemoveTag
        /// clears it after a successful release.
        /// </summary>
        public string TxtRemoveTagMac
        {
            get { return _TxtRemoveTagMac; }
            set
            {
                _TxtRemoveTagMac = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Filled by GetRemoveTag; CmdRemoveTag refuses to run while it is empty, so a failed or
        /// cleared lookup blocks the release.
        /// </summary>
        public string TxtRemoveTagName
        {
            get { return _TxtRemoveTagName; }
            set
            {
                _TxtRemoveTagName = value;
                OnPropertyChanged();
            }
        }
        public string TxtRemoveVisitorName
        {
            get { return _TxtRemoveVisitorName; }
            set
            {
                _TxtRemoveVisitorName = value;
                OnPropertyChanged();
            }
        }
        public string TxtRemoveVisitorCompany
        {
            get { return _TxtRemoveVisitorCompany; }
            set
            {
                _TxtRemoveVisitorCompany = value;
                OnPropertyChanged();
            }
        }
        public string TxtRemoveVisitorSection
        {
            get { return _TxtRemoveVisitorSection; }
            set
            {
                _TxtRemoveVisitorSection = value;
                OnPropertyChanged();
            }
        }
        public string TxtRemoveVisitorDept
        {
            get { return _TxtRemoveVisitorDept; }
            set
            {
                _TxtRemoveVisitorDept = value;
                OnPropertyChanged();
            }
        }
        public string TxtRemoveVisitorPhone
        {
            get { return _TxtRemoveVisitorPhone; }
            set
            {
                _TxtRemoveVisitorPhone = value;
                OnPropertyChanged();
            }
        }
        public string TxtRemoveVisitorBirth
        {
            get { return _TxtRemoveVisitorBirth; }
            set
            {
                _TxtRemoveVisitorBirth = value;
                OnPropertyChanged();
            }
        }
        public string TxtRemoveVisitorPpePay
        {
            get { return _TxtRemoveVisitorPpePay; }
            set
            {
                _TxtRemoveVisitorPpePay = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Exposes the PPE return tick box; GetRemoveTag sets it false for each new lookup.
        /// </summary>
        public bool RemoveVisitorPpeReturnCheck
        {
            get { return _RemoveVisitorPpeReturnCheck; }
            set
            {
                _RemoveVisitorPpeReturnCheck = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Guard name shared by both tabs; CmdMappingTag and CmdRemoveTag both require it, and
        /// neither clear method resets it.
        /// </summary>
        public string TxtGuard
        {
            get { return _txtGuard; }
            set
            {
                _txtGuard = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Visitor id from GetRemoveTag, kept as text and passed as-is to
        /// UpdateTagVisitorRemoveDataAsync.
        /// </summary>
        public string TxtRemoveVisitorId
        {
            get { return _TxtRemoveVisitorId; }
            set
            {
                _TxtRemoveVisitorId = value;
                OnPropertyChanged();
            }
        }
        public bool IsMacFocused
        {
            get { return _IsMacFocused; }
            set
            {
                _IsMacFocused = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Command

        /// <summary>
        /// 접속 계정으로 방문자 정보 리스트 조회 Command
        /// </summary>
        public ICommand NavigationPageCommand { get; set; }
        /// <summary>
        /// Page 로드 시 Command
        /// </summary>
        public ICommand PageLoadedCommand { get; set; }
        /// <summary>
        /// 조건검색 Command
        /// </summary>
        public ICommand SearchCommand { get; set; }
        /// <summary>
        /// 조건검색 초기화 Command
        /// </summary>
        public ICommand SearchResetCommand { get; set; }
        /// <summary>
        /// 페이지 관련 항목 Command
        /// </summary>
        public ICommand ListPageControlCommand { get; set; }
        /// <summary>
        /// Takes the clicked page number as its parameter, while ListPageControlCommand takes 1 to
        /// 4 for first, previous, next and last.
        /// </summary>
        public ICommand ListPageChangeCommand { get; set; }
        /// <summary>
        /// Takes a column number from 1 to 7; see CmdListOrderChange for how each one maps to a
        /// column.
        /// </summary>
        public ICommand ListOrderChangeCommand { get; set; }
        /// <summary>
        /// 방문자 변경 Command
        /// </summary>
        public ICommand VisitorChangedCommand { get; set; }
        /// <summary>
        /// 개인정보동의 체크 Command
        /// </summary>
        public ICommand IndividualAddCommand { get; set; }
        /// <summary>
        /// 방문자 태그등록
        /// </summary>
        public ICommand MappingTagCommand { get; set; }
        /// <summary>
        /// 방문자 접수 - 입력
        /// </summary>
        public ICommand InputMappingTagCommand { get; set; }
        /// <summary>
        /// Fires when the release MAC is entered, while RemoveTagCommand performs the release
        /// itself.
        /// </summary>
        public ICommand InputRemoveTagCommand { get; set; }
        public ICommand RemoveTagCommand { get; set; }

        #endregion

        #region Variable

        //등록된 페이지 버튼 Visible 여부
        private bool _isCheckPageBtn1 = true;

        //리스트 페이지 버튼 숫자
        private int _numPageBtn1 = 1;
        /// <summary>
        /// Default numbers of the first button group; ListPaginationReset restores the same 1 to 5.
        /// </summary>
        private int _numPageBtn2 = 2;
        private int _numPageBtn3 = 3;
        private int _numPageBtn4 = 4;
        private int _numPageBtn5 = 5;

        //현재 페이지 번호
        private int _currentPage = 1;

        /// <summary>
        /// Search filters start empty, so GetVisitors builds ILIKE '%%' for each one, which matches
        /// every non-null value.
        /// </summary>
        private string _txtVisitorNameSearch = "";
        private string _txtVisitorPhoneSearch = "";
        private string _txtVisitorCompanyNameSearch = "";
        private string _txtVisitDept = "";
        private string _txtVisitGate = "";
        private string _txtMappingTag = "";
        private string _txtMappingTagName = "";
        private string _TxtRemoveTagMac = "";
        private string _TxtRemoveTagName = "";
        private string _TxtRemoveVisitorName = "";
        private string _TxtRemoveVisitorCompany = "";
        private string _TxtRemoveVisitorSection = "";
        private string _TxtRemoveVisitorDept = "";
        private string _TxtRemoveVisitorPhone = "";
        private string _TxtRemoveVisitorBirth = "";
        private string _TxtRemoveVisitorPpePay = "";
        private string _txtGuard = "";
        private string _TxtRemoveVisitorId = "";

        //페이지별 리스트 갯수
        public int mListPageRow = 5;
        /// <summary>
        /// One-based index of the button group on screen; group g covers pages 5g-4 to 5g, and
        /// getPageVisibility compares LastPage against g*5.
        /// </summary>
        public int mPageBtnGroupCount = 1;
        //페이지 리프레시 여부
        public bool mTotalRefresh = true;

        /// <summary>
        /// 정렬 상태 여부
        /// </summary>
        private bool _isAscending_NameColumn = false;
        /// <summary>
        /// CmdListOrderChange calls initSortingFlag before it sets any flag, so at most one column
        /// is marked ascending at a time.
        /// </summary>
        private bool _isAscending_CompanyColumn = false;
        private bool _isAscending_SectionColumn = false;
        private bool _isAscending_DepartmentColumn = false;
        private bool _isAscending_PhoneColumn = false;
        private bool _isAscending_DuplicateColumn = false;
        private bool _isAscending_MappingTagColumn = false;

        /// <summary>
        /// Records the last column number passed to CmdListOrderChange.
        /// </summary>
        private int _listOrderColumnIndex = 0;
        /// <summary>
        /// Raw ORDER BY text spliced into the page query; the default lists the newest rows first.
        /// </summary>
        private string sortQuery = "create_date desc";
        #endregion

        #region Default DataTable

        /// <summary>
        /// List 데이터 전체 개수
        /// </summary>
        private List<List<string>> lstVisitors = new List<List<string>>();
        /// <summary>
        /// lstVisitorTotal holds the single COUNT row, while lstVisitors is reused for page rows
        /// and for both tag lookups.
        /// </summary>
        private List<List<string>> lstVisitorTotal = new List<List<string>>();
        private List<List<string>> lstMappingTag = new List<List<string>>();

        /// <summary>
        /// Used for navigation back to the settings page and for the signed-in user's id and level.
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;
        private SettingTag_VisitorTagMapping _settingTag_VisitorTagMapping;

        #endregion

        /// <summary>
        /// Created once per view model and shared by every command that reads or writes the
        /// database.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();

        /// <summary>
        /// 생성자
        /// </summary>
        public SettingTagViewModel_VisitorTagMapping(MainWindowViewModel? mainWindowViewModel, SettingTag_VisitorTagMapping? settingTag_VisitorTagMapping)
        {
            // Both arguments are stored as given; the commands that read user data dereference
            // _mainWindowViewModel.
            _mainWindowViewModel = mainWindowViewModel;
            _settingTag_VisitorTagMapping = settingTag_VisitorTagMapping;

            // Generic RelayCommands receive the view's CommandParameter, which the handlers
            // convert with Convert.ToInt32.
            NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);
            PageLoadedCommand = new RelayCommand(CmdPageLoaded);
            SearchCommand = new RelayCommand(CmdSearch);
            SearchResetCommand = new RelayCommand(CmdSearchReset);
            VisitorChangedCommand = new RelayCommand(CmdVisitorChanged);
            ListPageControlCommand = new RelayCommand<string>(CmdListPageControl);
            ListPageChangeCommand = new RelayCommand<object>(CmdListPageChange);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);
            MappingTagCommand = new RelayCommand(CmdMappingTag);
            InputMappingTagCommand = new RelayCommand(CmdInputMappingTag);
            IndividualAddCommand = new RelayCommand(CmdIndividualAdd);
            InputRemoveTagCommand = new RelayCommand(CmdInputRemoveTag);
            RemoveTagCommand = new RelayCommand(CmdRemoveTag);
        }

        #region Method

        /// <summary>
        /// Rebuilds the picker lists, clears the issue form and then loads the list with the
        /// current search, sort and paging state; PageClear runs first so that no stale selection
        /// survives the reload.
        /// </summary>
        private async void CmdPageLoaded()
        {
            // Fixed department labels offered to the picker; the chosen text is stored as-is in
            // the visitor record.
            VisitDepts = new ObservableCollection<string>
            {
                "반도체사업부/개발팀",
                "반도체사업부/영업팀",
                "반도체사업부/외주 TF팀",
                "반도체사업부/PE팀",
                "반도체사업부/TEST팀",
                "SSN사업부/영업팀",
                "SSN사업부/마케팅팀",
                "SSN사업부/사업지원팀",
                "SSN사업부/디바이스팀",
                "SSN사업부/솔루션팀",
                "SSN사업부/수행팀",
                "SSN사업부/생산기술팀",
                "QM실/SCM팀",
                "QM실/QA팀",
                "경영지원실/인사총무팀",
                "경영지원실/재무회계팀"
            };
            VisitGates = new ObservableCollection<string>
            {
                "정문",
                "후문"
            };

            // Clears only the issue tab; the release tab and the search fields keep their values.
            PageClear();
            await GetVisitors();
        }

        /// <summary>
        /// A parameter equal to Enums.NavigationFlag.Back returns to the settings page; any other
        /// value reloads this page in place.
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

        /// <summary>
        /// A visitor who already holds a tag cannot be picked: a message shows the held tag and
        /// PageClear drops the selection, otherwise the visitor's stored department and gate fill
        /// the form.
        /// </summary>
        private void CmdVisitorChanged()
        {
            if (SelectedVisitor != null)
            {
                // MappingYN comes from the mapping_yn column, where "Y" means a tag is assigned.
                if (SelectedVisitor.MappingYN)
                {
                    MessageBoxWindow msg = new MessageBoxWindow("실패", "미반납된 태그가 존재합니다.(" + SelectedVisitor.MappingTag + ")", "태그를 해제 후 다시 진행해주세요.");
                    msg.ShowDialog();

                    PageClear();
                }
                else
                {
                    TxtVisitDept = SelectedVisitor.VisitDept;
                    TxtVisitGate = SelectedVisitor.VisitGate;
                }
            }
        }

        /// <summary>
        /// Returns to page 1 with mTotalRefresh set, so that the count and page buttons are
        /// recomputed for the new filter.
        /// </summary>
        private async void CmdSearch()
        {
            ListPaginationReset();
            await GetVisitors();
        }

        /// <summary>
        /// Same as a search, but the filters are emptied first so the reload lists every visitor.
        /// </summary>
        private async void CmdSearchReset()
        {
            ListPaginationReset();
            SearchClear();
            await GetVisitors();
        }
        /// <summary>
        /// Runs only for a selected visitor who has not given consent; after the dialog is
        /// confirmed, the update must report exactly one changed row, and only then is the local
        /// flag set, without reloading the list.
        /// </summary>
        public async void CmdIndividualAdd() {
            if (SelectedVisitor != null && !SelectedVisitor.IndividualCheck) {
                IndividualInformationConfirmWindow msg = new IndividualInformationConfirmWindow();
                if (msg.ShowDialog() == true) {
                    if (await updateQuery_Postgre.UpdateTagVisitorIndividualCheckDataAsync(SelectedVisitor.ID, _mainWindowViewModel.user.id) == 1) {
                        SelectedVisitor.IndividualCheck = true;
                    } else {
                        MessageBoxWindow msg2 = new MessageBoxWindow("실패", "관리자에게 문의하세요.", "UpdateTagVisitorIndividualCheckDataAsync Error");
                        msg2.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// A non-empty MAC starts GetMappingTag without awaiting it, so this method returns before
        /// TxtMappingTagName changes; an empty MAC just clears the name.
        /// </summary>
        public async void CmdInputMappingTag()
        {
            if (TxtMappingTag.Length > 0)
            {
                GetMappingTag();
            }
            else
            {
                TxtMappingTagName = "";
            }
        }
        /// <summary>
        /// Looks up the release tag when a MAC is present, otherwise clears every release field
        /// except the MAC.
        /// </summary>
        private async void CmdInputRemoveTag()
        {
            if (TxtRemoveTagMac.Length > 0)
            {
                GetRemoveTag();
            }
            else
            {
                PageClearRemoveTab();
            }
        }
        /// <summary>
        /// Checks run in a fixed order and the first one that fails shows its message and stops:
        /// user level, selection, consent, department, visited person, gate, guard, purpose, tag
        /// name, then the "cannot issue" marker.
        /// </summary>
        public async void CmdMappingTag() {
            //권한체크
            if (_mainWindowViewModel.user.level == 1) {
                MessageBoxWindow msg = new MessageBoxWindow("실패", "사이트관리자만 사용 가능한 기능입니다.", "");
                msg.ShowDialog();

                return;
            }
            if (SelectedVisitor == null) {
                MessageBoxWindow msg = new MessageBoxWindow("실패", "방문자를 선택해주세요.", "");
                msg.ShowDialog();

                return;
            }
            if (!SelectedVisitor.IndividualCheck) {
                MessageBoxWindow msg = new MessageBoxWindow("실패", "개인정보동의를 해 주시기 바랍니다.", "");
                msg.ShowDialog();
                return;
            }
            if (TxtVisitDept == "") {
                MessageBoxWindow msg = new MessageBoxWindow("실패", "방문부서를 선택해주세요.", "");
                msg.ShowDialog();
                return;
            }
            if (SelectedVisitor.A_visitor == "") {
                MessageBoxWindow msg = new MessageBoxWindow("실패", "피방문자를 입력해주세요.", "");
                msg.ShowDialog();
                return;
            }
            if (TxtVisitGate == "") {
                MessageBoxWindow msg = new MessageBoxWindow("실패", "Gate를 선택해주세요.", "");
                msg.ShowDialog();
                return;
            }
            if (TxtGuard == "") {
                MessageBoxWindow msg = new MessageBoxWindow("실패", "경비근무자를 입력해주세요.", "");
                msg.ShowDialog();
                return;
            }
            if (SelectedVisitor.VisitPurpose == "") {
                MessageBoxWindow msg = new MessageBoxWindow("실패", "방문목적을 입력해주세요.", "");
                msg.ShowDialog();
                return;
            }
            if (TxtMappingTagName == "") {
                MessageBoxWindow msg = new MessageBoxWindow("실패", "배포할 태그를 입력해 주시기 바랍니다.", "또는 제대로 입력되었는지 확인해주세요.");
                msg.ShowDialog();
                return;
            }
            if (TxtMappingTagName == "배포 불가능") {
                MessageBoxWindow msg = new MessageBoxWindow("실패", "배포할 수 없는 태그입니다.", "등록된 태그가 없거나 이미 배포된 태그입니다.");
                msg.ShowDialog();
                return;
            }

            // The update runs only after the yes/no dialog returns true; cancelling leaves every
            // field unchanged.
            MessageBoxYesNoWindow msg4 = new MessageBoxYesNoWindow("", "태그를 배포하시겠습니까?", "");
            if (msg4.ShowDialog() == true) {
                // Guard is written into the visitor object because that object is passed whole to
                // the update, next to the department, gate and MAC taken from the form.
                SelectedVisitor.Guard = TxtGuard;
                if (await updateQuery_Postgre.UpdateTagVisitorMappingDataAsync(SelectedVisitor, TxtVisitDept, TxtVisitGate, TxtMappingTag, _mainWindowViewModel.user.id) == 1) {
                    // The reload keeps the current page and mTotalRefresh state, and PageClear
                    // then empties the issue form while the list loads.
                    GetVisitors();
                    PageClear();

                    MessageBoxWindow msg2 = new MessageBoxWindow("알림", "태그 배포가 완료되었습니다.", "");
                    msg2.ShowDialog();
                } else {
                    MessageBoxWindow msg3 = new MessageBoxWindow("실패", "태그 배포에 실패했습니다.", "UpdateTagVisitorMappingDataAsync Error");
                    msg3.ShowDialog();
                }
            }
        }
        /// <summary>
        /// Same user level rule as issuing; the release then needs a tag name, which only a
        /// successful GetRemoveTag provides, and a guard name.
        /// </summary>
        private async void CmdRemoveTag() {
            if (_mainWindowViewModel.user.level == 1) {
                MessageBoxWindow msg = new MessageBoxWindow("실패", "사이트관리자만 사용 가능한 기능입니다.", "");
                msg.ShowDialog();
                return;
            }

            if (TxtRemoveTagName == "") {
                MessageBoxWindow msg = new MessageBoxWindow("실패", "해제할 태그를 입력해주시기 바랍니다.", "또는 제대로 입력되었는지 확인해주세요.");
                msg.ShowDialog();
                return;
            }
            if (TxtGuard == "") {
                MessageBoxWindow msg = new MessageBoxWindow("실패", "경비근무자를 입력해주세요.", "");
                msg.ShowDialog();
                return;
            }

            MessageBoxYesNoWindow msg2 = new MessageBoxYesNoWindow("", "태그를 해제하시겠습니까?", "");
            if (msg2.ShowDialog() == true) {
                // Releases by the visitor id found in the lookup, not by the MAC, and passes the
                // PPE return choice and the guard.
                if (await updateQuery_Postgre.UpdateTagVisitorRemoveDataAsync(TxtRemoveVisitorId, RemoveVisitorPpeReturnCheck, TxtGuard, _mainWindowViewModel.user.id) == 1) {
                    GetVisitors();
                    // The MAC is cleared here because PageClearRemoveTab leaves it as it is.
                    TxtRemoveTagMac = "";
                    TxtRemoveTagName = "";
                    PageClearRemoveTab();
                    MessageBoxWindow msg3 = new MessageBoxWindow("알림", "태그 해제가 완료되었습니다.", "");
                    msg3.ShowDialog();
                } else {
                    MessageBoxWindow msg3 = new MessageBoxWindow("실패", "태그 해제에 실패했습니다.", "UpdateTagVisitorMappingDataAsync Error");
                    msg3.ShowDialog();
                }
            }
        }
        /// <summary>
        /// 리스트 아이템 클릭 시 정렬변경
        /// </summary>
        private void CmdListOrderChange(string parameter)
        {
            int iParameter = Convert.ToInt32(parameter);
            _listOrderColumnIndex = iParameter;
            // A number outside 1 to 7 leaves sortQuery unchanged but still reloads the list.
            switch (iParameter)
            {
                case 1:
                    if (_isAscending_NameColumn)
                    {
                        initSortingFlag();

                        sortQuery = "name desc, create_date desc ";
                    }
                    else
                    {
                        initSortingFlag();

                        _isAscending_NameColumn = true;

                        sortQuery = " name asc, create_date desc ";
                    }
                    break;
                case 2:
                    if (_isAscending_CompanyColumn)
                    {
                        initSortingFlag();

                        sortQuery = "company_name desc, create_date desc ";
                    }
                    else
                    {
                        initSortingFlag();

                        _isAscending_CompanyColumn = true;

                        sortQuery = " company_name asc, create_date desc ";
                    }
                    break;
                case 3:
                    if (_isAscending_SectionColumn)
                    {
                        initSortingFlag();

                        sortQuery = "section desc, create_date desc ";
                    }
                    else
                    {
                        initSortingFlag();

                        _isAscending_SectionColumn = true;

                        sortQuery = " section asc, create_date desc ";
                    }
                    break;
                case 4:
                    if (_isAscending_DepartmentColumn)
                    {
                        initSortingFlag();

                        sortQuery = "visit_dept desc, create_date desc ";
                    }
                    else
                    {
                        initSortingFlag();

                        _isAscending_DepartmentColumn = true;

                        sortQuery = " visit_dept asc, create_date desc ";
                    }
                    break;
                case 5:
                    if (_isAscending_PhoneColumn)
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
                case 6:
                    if (_isAscending_DuplicateColumn)
                    {
                        initSortingFlag();

                        sortQuery = "individual_check desc, create_date desc ";
                    }
                    else
                    {
                        initSortingFlag();

                        _isAscending_DuplicateColumn = true;

                        sortQuery = " individual_check asc, create_date desc ";
                    }
                    break;
                case 7:
                    if (_isAscending_MappingTagColumn)
                    {
                        initSortingFlag();

                        sortQuery = "mapping_tag desc, create_date desc ";
                    }
                    else
                    {
                        initSortingFlag();

                        _isAscending_MappingTagColumn = true;

                        sortQuery = " mapping_tag asc, create_date desc ";
                    }
                    break;
            }
            // Reloads only when the list has rows; CurrentPage and mTotalRefresh are left as they
            // are, so the same page is shown in the new order.
            if (Visitors.Count > 0)
            {
                GetVisitors();
            }
        }

        /// <summary>
        /// 리스트 페이지 관련 Command
        /// </summary>
        /// <param name="parameter"></param>
        private async void CmdListPageControl(string parameter)
        {
            int iParameter = Convert.ToInt32(parameter);
            if (iParameter == 1)
            {
                //처음
                if (CurrentPage == 1)
                {
                    return;
                }

                // Going to page 1 resets to group 1; getPageVisibility hides buttons past
                // LastPage, and the buttons are then numbered 1 to 5.
                CurrentPage = 1;

                //현재 리스트페이지 그룹 개수
                mPageBtnGroupCount = 1;
                getPageVisibility();

                //버튼 재정의
                NumPageBtn1 = CurrentPage;
                NumPageBtn2 = CurrentPage + 1;
                NumPageBtn3 = CurrentPage + 2;
                NumPageBtn4 = CurrentPage + 3;
                NumPageBtn5 = CurrentPage + 4;
                IsCheckPageBtn1 = true;
            }
            else if (iParameter == 2)
            {
                //왼쪽
                if (CurrentPage == 1)
                {
                    return;
                }
                // Stepping back from the first button moves to the previous group and checks its
                // last button. For example, page 6 on button 1 of group 2 becomes page 5, group 1,
                // buttons 1 to 5 with button 5 checked.
                if (IsCheckPageBtn1)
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
            else if (iParameter == 3)
            {
                //오른쪽
                if (CurrentPage == LastPage)
                {
                    return;
                }
                // Inside a group, stepping forward moves the check one button right; the
                // CurrentPage == LastPage guard keeps it from moving onto a hidden button.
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
                    // Stepping forward from button 5 opens the next group. For example, page 5
                    // becomes page 6, group 2, buttons 6 to 10, and getPageVisibility hides those
                    // past LastPage.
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
            else if (iParameter == 4)
            {
                //마지막
                if (CurrentPage == LastPage)
                {
                    return;
                }
                CurrentPage = LastPage;

                // With LastPage 12 this gives group 3; 12 < 15 and 12 % 5 = 2, so two buttons stay
                // visible and the branch below numbers them 11 and 12 with button 2 checked.
                mPageBtnGroupCount = LastPage / 5 + 1;
                // When LastPage is 5 or less, the visibility from the last full refresh is kept.
                // For example, LastPage 3 leaves three buttons, numbered 1 to 3 below with button
                // 3 checked.
                if (LastPage > 5)
                {
                    getPageVisibility();
                }

                //마지막 페이지는 개수에 따라서 Visibility가 5당 1의 배수의 차이로 Hidden으로 변경되기 때문에 체크하여 일괄 나눠서 숫자 재정의
                if (VISI_PageBtn5 == System.Windows.Visibility.Visible)
                {
                    IsCheckPageBtn5 = true;
                    NumPageBtn5 = CurrentPage;
                    NumPageBtn4 = CurrentPage - 1;
                    NumPageBtn3 = CurrentPage - 2;
                    NumPageBtn2 = CurrentPage - 3;
                    NumPageBtn1 = CurrentPage - 4;
                }
                else if (VISI_PageBtn4 == System.Windows.Visibility.Visible)
                {
                    IsCheckPageBtn4 = true;
                    NumPageBtn4 = CurrentPage;
                    NumPageBtn3 = CurrentPage - 1;
                    NumPageBtn2 = CurrentPage - 2;
                    NumPageBtn1 = CurrentPage - 3;
                }
                else if (VISI_PageBtn3 == System.Windows.Visibility.Visible)
                {
                    IsCheckPageBtn3 = true;
                    NumPageBtn3 = CurrentPage;
                    NumPageBtn2 = CurrentPage - 1;
                    NumPageBtn1 = CurrentPage - 2;
                }
                else if (VISI_PageBtn2 == System.Windows.Visibility.Visible)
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
            //List 갱신
            mTotalRefresh = false;
            await GetVisitors();

        }
        /// <summary>
        /// The parameter is the number on the clicked button; clicking the current page does
        /// nothing, and any other page is loaded without recounting.
        /// </summary>
        private async void CmdListPageChange(object parameter)
        {
            if (Convert.ToInt32(parameter) == CurrentPage)
            {
                return;
            }
            CurrentPage = Convert.ToInt32(parameter);
            //List 갱신
            mTotalRefresh = false;
            await GetVisitors();
        }

        /// <summary>
        /// Visitors 리스트 조회
        /// </summary>
        /// <returns></returns>
        public async Task GetVisitors()
        {
            string query;
            string searchQuery = "";
            // Each filter is wrapped in % for a case-insensitive substring match, and single
            // quotes are doubled by EscapeSqlLiteral before the text is spliced in.
            searchQuery += " AND name ILIKE '%" + EscapeSqlLiteral(TxtVisitorNameSearch) + "%' ";
            // The phone filter first gets hyphens from getPhoneNumHypen, so 10 or 11 plain digits
            // match numbers stored with hyphens.
            searchQuery += " AND phone ILIKE '%" + EscapeSqlLiteral(getPhoneNumHypen(TxtVisitorPhoneSearch)) + "%' ";
            searchQuery += " AND company_name ILIKE '%" + EscapeSqlLiteral(TxtVisitorCompanyNameSearch) + "%' ";

            if (mTotalRefresh)
            {
                // Only the row count matters here: the inner select just exposes the columns, and
                // the outer WHERE applies the search filters.
                query = @"
                                    SELECT COUNT(*) AS ""TotalRows""
                                    FROM (
                                        SELECT 
                                            v.id, v.name, v.birth, v.phone, v.section, v.company_name,
                                            v.create_date, v.update_date, v.update_user,
                                            v.mapping_yn, v.mapping_tag,
                                            v.individual_check, v.visit_dept,
                                            v.vehicle_kind, v.vehicle_number,
                                            v.visit_ppe_pay, v.phone_sticker, v.visit_gate,
                                            v.guard, v.a_visitor, v.visit_purpose
                                        FROM ds_visitor v
                                        WHERE 1=1
                                    ) AS ""Visitor""
                                    WHERE 1=1 " + searchQuery + @";";

                // Stored rows are lists of strings; SetVisitors reads the count from the first
                // cell.
                lstVisitorTotal = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
            }

            int offset = (CurrentPage - 1) * mListPageRow;
            int limit = mListPageRow;

            // The select list fixes the column positions that SetVisitors reads by index, so any
            // change to it must be matched there. Birth is reshaped from eight digits to dashed
            // form, for example 19900115 becomes 1990-01-15, and an empty birth stays empty.
            query = @"
                           SELECT 
                               id, name, birth, phone, section, company_name,
                               zone_level_id, create_date, create_user, update_date, update_user,
                               mapping_yn, mapping_tag,
                               individual_check, visit_dept,
                               vehicle_kind, vehicle_number,
                               visit_ppe_pay, phone_sticker, visit_gate,
                               guard, a_visitor, visit_purpose
                           FROM (
                               SELECT 
                                   v.id, v.name,
                                   CASE WHEN v.birth = '' THEN ''
                                        ELSE CONCAT(SUBSTRING(v.birth, 1, 4), '-', SUBSTRING(v.birth, 5, 2), '-', SUBSTRING(v.birth, 7, 2))
                                   END AS birth,
                                   v.phone, v.section, v.company_name,
                                   v.zone_level_id, v.create_date, v.create_user,
                                   v.update_date, v.update_user,
                                   v.mapping_yn, v.mapping_tag,
                                   v.individual_check, v.visit_dept,
                                   v.vehicle_kind, v.vehicle_number,
                                   v.visit_ppe_pay, v.phone_sticker, v.visit_gate,
                                   v.guard, v.a_visitor, v.visit_purpose
                               FROM ds_visitor v
                               WHERE 1=1
                           ) AS ""Visitor""
                           WHERE 1=1 " + searchQuery + @"
                           ORDER BY " + sortQuery + @" OFFSET " + offset.ToString() + @" LIMIT " + limit.ToString() + @";";


            // SetVisitors runs right after the rows arrive and reads both lstVisitors and the
            // count kept in lstVisitorTotal.
            lstVisitors = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
            SetVisitors();

        }

        /// <summary>
        /// On a full refresh it recomputes Total, LastPage and button visibility and checks button
        /// 1; it then rebuilds Visitors from lstVisitors, or leaves it empty when either the count
        /// or the page returned no rows.
        /// </summary>
        private void SetVisitors()
        {
            if (mTotalRefresh)
            {
                //Visitors 총 개수 확인
                Total = Convert.ToInt32(lstVisitorTotal[0][0]);

                //리스트 페이지 개수 확인
                if (Total % mListPageRow > 0)
                {
                    LastPage = Total / mListPageRow + 1;

                }
                else
                {
                    LastPage = Total / mListPageRow;
                }

                //리스트 버튼 개수 확인
                getPageVisibility();
                IsCheckPageBtn1 = true;
            }

            /// 리스트 ObservableCollection 로드
            if (lstVisitorTotal.Count > 0)
            {
                if (lstVisitors.Count > 0)
                {
                    Visitors = new ObservableCollection<VisitorDataObject>();

                    for (int i = 0; i < lstVisitors.Count; i++)
                    {
                        // SequenceNum numbers rows across pages, for example page 3, i = 0 gives
                        // 3*5 - 5 + 0 + 1 = 11. Indexes follow the page query's select list;
                        // columns 17 and 18 are not read, and both of those flags are set to true
                        // instead.
                        Visitors.Add(new VisitorDataObject()
                        {
                            SequenceNum = CurrentPage * mListPageRow - mListPageRow + i + 1,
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
                            MappingYN = lstVisitors[i][11].ToString() == "Y" ? true : false,
                            MappingTag = lstVisitors[i][12].ToString(),
                            IndividualCheck = lstVisitors[i][13].ToString() == "Y" ? true : false,
                            VisitDept = lstVisitors[i][14].ToString(),
                            VehicleKind = lstVisitors[i][15].ToString(),
                            VehicleNumber = lstVisitors[i][16].ToString(),
                            Visit_ppe_pay_n = true,
                            Phone_sticker_n = true,
                            VisitGate = lstVisitors[i][19].ToString(),
                            Guard = lstVisitors[i][20].ToString(),
                            A_visitor = lstVisitors[i][21].ToString(),
                            VisitPurpose = lstVisitors[i][22].ToString()
                        });
                    }
                }
                else
                {
                    Visitors = new ObservableCollection<VisitorDataObject>();
                }
            }
            else
            {
                Visitors = new ObservableCollection<VisitorDataObject>();
            }
        }

        /// <summary>
        /// Resets the colour, then counts how many employees and visitors already hold this MAC.
        /// One row with a count of 0 gives the tag's name; a count above 0 or no tag row gives the
        /// red marker; more than one row shows an error and clears the name.
        /// </summary>
        public async Task GetMappingTag() {
            MappingTagNameClolor = "#000000";
            string query = "select t.name, t.mac, ((select count(*) from ds_employee where mapping_tag = t.mac) + (select count(*) from ds_visitor where mapping_tag = t.mac)) as cnt from DS_TAG t where mac = '" + EscapeSqlLiteral(TxtMappingTag) + "'";
            // Overwrites the page rows buffer; Visitors is unaffected because it was already built
            // from those rows.
            lstVisitors = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
            if (lstVisitors.Count == 1)
            {
                if (Convert.ToInt32(lstVisitors[0][2]) > 0)
                {
                    MappingTagNameClolor = "#FF0000";
                    TxtMappingTagName = "배포 불가능";
                }
                else {
                    TxtMappingTagName = lstVisitors[0][0].ToString();
                }
            }
            else if (lstVisitors.Count == 0)
            {
                MappingTagNameClolor = "#FF0000";
                TxtMappingTagName = "배포 불가능";
            }
            else {
                MessageBoxWindow msg = new MessageBoxWindow("실패", "관리자에게 문의바랍니다.", "태그 다수 검색 에러");
                msg.ShowDialog();

                TxtMappingTagName = "";
            }
        }
        /// <summary>
        /// Joins the tag to any visitor holding it, so a known tag with no visitor still returns
        /// one row. An empty first column is treated as not issued and clears the release tab, as
        /// do no rows at all.
        /// </summary>
        public async Task GetRemoveTag() {
            string query = "select v.id, v.name as \"visitor_name\", v.company_name, v.section, v.visit_dept, v.phone, v.birth, v.visit_ppe_pay, t.name as \"tag_name\"from DS_TAG t left outer join ds_visitor v on t.mac = v.mapping_tag where t.mac = '" + EscapeSqlLiteral(TxtRemoveTagMac) + "'";
            lstVisitors = await SOLDERAQueryClient.Instance.TrySelectQuery(query);
            if (lstVisitors.Count == 1)
            {
                if (lstVisitors[0][0].ToString() != "")
                {
                    TxtRemoveVisitorId = lstVisitors[0][0].ToString();
                    TxtRemoveVisitorName = lstVisitors[0][1].ToString();
                    TxtRemoveVisitorCompany = lstVisitors[0][2].ToString();
                    TxtRemoveVisitorSection = lstVisitors[0][3].ToString();
                    TxtRemoveVisitorDept = lstVisitors[0][4].ToString();
                    TxtRemoveVisitorPhone = lstVisitors[0][5].ToString();
                    TxtRemoveVisitorBirth = lstVisitors[0][6].ToString();
                    // "Y" maps to the first label and any other value to the second.
                    TxtRemoveVisitorPpePay = lstVisitors[0][7].ToString() == "Y" ? "지급": "미지급";
                    TxtRemoveTagName = lstVisitors[0][8].ToString();

                    RemoveVisitorPpeReturnCheck = false;
                }
                else {
                    PageClearRemoveTab();
                }
            }
            else if (lstVisitors.Count == 0)
            {
                PageClearRemoveTab();
            }
            else {
                MessageBoxWindow msg = new MessageBoxWindow("실패", "관리자에게 문의바랍니다.", "태그 다수 검색 에러");
                msg.ShowDialog();
                
                // With more than one match this clears the issue tab's tag name, not a release
                // field.
                TxtMappingTagName = "";
            }
        }

        /// <summary>
        /// PageBtn Visibility 체크
        /// </summary>
        public void getPageVisibility()
        {
            if (LastPage < mPageBtnGroupCount * 5)
            {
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
        /// Clears the issue tab, including the selection; TxtGuard and the search fields are kept.
        /// </summary>
        private void PageClear()
        {
            SelectedVisitor = null;
            TxtVisitDept = "";
            TxtVisitGate = "";
            TxtMappingTag = "";
            TxtMappingTagName = "";
        }
        /// <summary>
        /// Clears every release field except the MAC and resets the PPE return tick box.
        /// </summary>
        private void PageClearRemoveTab()
        {
            TxtRemoveTagName = "";
            TxtRemoveVisitorName = "";
            TxtRemoveVisitorCompany = "";
            TxtRemoveVisitorSection = "";
            TxtRemoveVisitorDept = "";
            TxtRemoveVisitorPhone = "";
            TxtRemoveVisitorBirth = "";
            TxtRemoveVisitorPpePay = "";
            TxtRemoveVisitorId = "";

            RemoveVisitorPpeReturnCheck = false;
        }

        private void SearchClear()
        {
            TxtVisitorNameSearch = "";
            TxtVisitorCompanyNameSearch = "";
            TxtVisitorPhoneSearch = "";
        }

        /// <summary>
        /// Restores group 1 and page 1 numbering and sets mTotalRefresh, so that the next
        /// SetVisitors recomputes visibility and checks button 1.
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
        /// Adds hyphens by length: 11 characters such as 01012345678 become 010-1234-5678, and 10
        /// such as 0311234567 become 031-123-4567; any other length, including empty, is returned
        /// unchanged.
        /// </summary>
        private string getPhoneNumHypen(string phone)
        {
            string phone_num = phone;
            if (phone.Length == 11)
            {
                phone_num = phone.Insert(3, "-");
                phone_num = phone_num.Insert(8, "-");
            }
            else if (phone.Length == 10)
            {
                phone_num = phone.Insert(3, "-");
                phone_num = phone_num.Insert(7, "-");
            }
            return phone_num;
        }

        /// <summary>
        /// SQL 문자열 리터럴용 작은따옴표 이스케이프
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            // Doubles each single quote so the text stays inside its SQL literal, and turns null
            // into an empty string.
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Clears every ascending flag; CmdListOrderChange calls it before setting the one for the
        /// clicked column.
        /// </summary>
        private void initSortingFlag()
        {
            _isAscending_NameColumn = false;
            _isAscending_CompanyColumn = false;
            _isAscending_SectionColumn = false;
            _isAscending_DepartmentColumn = false;
            _isAscending_PhoneColumn = false;
            _isAscending_DuplicateColumn = false;
            _isAscending_MappingTagColumn = false;
        }
        #endregion
    }
}
