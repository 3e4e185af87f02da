/*
 * Backs a WPF settings page that lists tag devices from the ds_tag table, joined to
 * ds_view_workers for a mapping flag, and lets the user add, edit and delete them. When the view
 * raises Loaded, and after searches, saves, deletes, page moves and sorts, GetDevices builds a
 * WHERE fragment from either the simple or the detailed search fields. It then optionally runs a
 * COUNT query and fetches one page with ORDER BY, OFFSET and LIMIT, and SetDevices turns the
 * string rows into the bound Devices collection. Paging is shared state: CurrentPage, LastPage,
 * mPageBtnGroupCount and five numbered radio buttons move in groups of five, and mTotalRefresh
 * decides whether the next fetch recounts rows and redraws the buttons. Actions that change the
 * row set call ListPaginationReset before GetDevices, while page moves clear mTotalRefresh so the
 * button layout they set survives the fetch.
 */
using BraveTor.Commons;
using BraveTor.Connections;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.Views.Pages.Settings;
using BraveTor.Views.Windows;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace BraveTor.ViewModels.Pages.Settings
{
    /// <summary>
    /// View model for the tag device page. All list data reaches it as rows of strings from
    /// SOLDERAQueryClient, and every write is SQL text built from the editor fields.
    /// </summary>
    internal class SettingTagViewModel_Device_Tag : NotifyPropertyChanged
    {
        #region [ Designer 관계 데이터 ]
        /// <summary>
        /// Visibility of the five numbered page buttons. getPageVisibility collapses the trailing
        /// ones when the last page falls inside the current group of five; for example, LastPage 3
        /// in group 1 leaves buttons 1 to 3 visible.
        /// </summary>
        private Visibility _visi_PageBtn1;
        public Visibility VISI_PageBtn1
        {
            get { return _visi_PageBtn1; }
            set { _visi_PageBtn1 = value; OnPropertyChanged(nameof(VISI_PageBtn1)); }
        }

        private Visibility _visi_PageBtn2;
        public Visibility VISI_PageBtn2
        {
            get { return _visi_PageBtn2; }
            set { _visi_PageBtn2 = value; OnPropertyChanged(nameof(VISI_PageBtn2)); }
        }

        private Visibility _visi_PageBtn3;
        public Visibility VISI_PageBtn3
        {
            get { return _visi_PageBtn3; }
            set { _visi_PageBtn3 = value; OnPropertyChanged(nameof(VISI_PageBtn3)); }
        }

        private Visibility _visi_PageBtn4;
        public Visibility VISI_PageBtn4
        {
            get { return _visi_PageBtn4; }
            set { _visi_PageBtn4 = value; OnPropertyChanged(nameof(VISI_PageBtn4)); }
        }

        private Visibility _visi_PageBtn5;
        public Visibility VISI_PageBtn5
        {
            get { return _visi_PageBtn5; }
            set { _visi_PageBtn5 = value; OnPropertyChanged(nameof(VISI_PageBtn5)); }
        }

        /// <summary>
        /// Tracks which of the five page buttons is checked. The previous and next branches of
        /// CmdListPageControl test these in order from 1 to 5 and act on the first true one, so the
        /// checked position, not CurrentPage, decides when the group of five shifts.
        /// </summary>
        private bool _isCheckPageBtn1 = true;
        public bool IsCheckPageBtn1
        {
            get { return _isCheckPageBtn1; }
            set { _isCheckPageBtn1 = value; OnPropertyChanged(nameof(IsCheckPageBtn1)); }
        }

        private bool _isCheckPageBtn2;
        public bool IsCheckPageBtn2
        {
            get { return _isCheckPageBtn2; }
            set { _isCheckPageBtn2 = value; OnPropertyChanged(nameof(IsCheckPageBtn2)); }
        }

        private bool _isCheckPageBtn3;
        public bool IsCheckPageBtn3
        {
            get { return _isCheckPageBtn3; }
            set { _isCheckPageBtn3 = value; OnPropertyChanged(nameof(IsCheckPageBtn3)); }
        }

        private bool _isCheckPageBtn4;
        public bool IsCheckPageBtn4
        {
            get { return _isCheckPageBtn4; }
            set { _isCheckPageBtn4 = value; OnPropertyChanged(nameof(IsCheckPageBtn4)); }
        }

        private bool _isCheckPageBtn5;
        public bool IsCheckPageBtn5
        {
            get { return _isCheckPageBtn5; }
            set { _isCheckPageBtn5 = value; OnPropertyChanged(nameof(IsCheckPageBtn5)); }
        }

        /// <summary>
        /// Page numbers shown on the five buttons, starting at 1 to 5. They are renumbered when the
        /// group shifts, on first and last jumps, and by getPageVisibility.
        /// </summary>
        private int _numPageBtn1 = 1;
        public int NumPageBtn1
        {
            get { return _numPageBtn1; }
            set { _numPageBtn1 = value; OnPropertyChanged(nameof(NumPageBtn1)); }
        }

        private int _numPageBtn2 = 2;
        public int NumPageBtn2
        {
            get { return _numPageBtn2; }
            set { _numPageBtn2 = value; OnPropertyChanged(nameof(NumPageBtn2)); }
        }

        private int _numPageBtn3 = 3;
        public int NumPageBtn3
        {
            get { return _numPageBtn3; }
            set { _numPageBtn3 = value; OnPropertyChanged(nameof(NumPageBtn3)); }
        }

        private int _numPageBtn4 = 4;
        public int NumPageBtn4
        {
            get { return _numPageBtn4; }
            set { _numPageBtn4 = value; OnPropertyChanged(nameof(NumPageBtn4)); }
        }

        private int _numPageBtn5 = 5;
        public int NumPageBtn5
        {
            get { return _numPageBtn5; }
            set { _numPageBtn5 = value; OnPropertyChanged(nameof(NumPageBtn5)); }
        }

        /// <summary>
        /// Matching row count from the COUNT query, refreshed only when mTotalRefresh is true.
        /// </summary>
        private int _total;
        public int Total
        {
            get { return _total; }
            set { _total = value; OnPropertyChanged(nameof(Total)); }
        }

        /// <summary>
        /// The 1-based page being shown. GetDevices derives the OFFSET from it and SetDevices the
        /// running row numbers.
        /// </summary>
        private int _currentPage = 1;
        public int CurrentPage
        {
            get { return _currentPage; }
            set { _currentPage = value; OnPropertyChanged(nameof(CurrentPage)); }
        }

        /// <summary>
        /// Number of pages, the ceiling of Total over mListPageRow: 23 rows at 10 per page give 3,
        /// 20 give 2, and 0 rows give 0.
        /// </summary>
        private int _lastPage;
        public int LastPage
        {
            get { return _lastPage; }
            set { _lastPage = value; OnPropertyChanged(nameof(LastPage)); }
        }

        /// <summary>
        /// Chooses the filter GetDevices builds: true uses the Search* detail fields, false uses
        /// TxtMacAndNameSearch only.
        /// </summary>
        private bool _showDetailSearch;
        public bool ShowDetailSearch
        {
            get { return _showDetailSearch; }
            set { _showDetailSearch = value; OnPropertyChanged(nameof(ShowDetailSearch)); }
        }

        /// <summary>
        /// Editor field for the device being created or edited. InsertDevice and UpdateDevice read
        /// it, and UpdateDevice also uses it as the key to match the row.
        /// </summary>
        private string _txtDeviceMac = "";
        public string TxtDeviceMac
        {
            get { return _txtDeviceMac; }
            set { _txtDeviceMac = value; OnPropertyChanged(nameof(TxtDeviceMac)); }
        }

        private string _txtDeviceName = "";
        public string TxtDeviceName
        {
            get { return _txtDeviceName; }
            set { _txtDeviceName = value; OnPropertyChanged(nameof(TxtDeviceName)); }
        }

        private string _txtDeviceType = "";
        public string TxtDeviceType
        {
            get { return _txtDeviceType; }
            set { _txtDeviceType = value; OnPropertyChanged(nameof(TxtDeviceType)); }
        }

        private string _selectedDeviceTypeSearch = "전체";
        public string SelectedDeviceTypeSearch
        {
            get { return _selectedDeviceTypeSearch; }
            set { _selectedDeviceTypeSearch = value; OnPropertyChanged(nameof(SelectedDeviceTypeSearch)); }
        }

        /// <summary>
        /// Simple search text, matched case-insensitively as a substring of either mac or name.
        /// </summary>
        private string _txtMacAndNameSearch = "";
        public string TxtMacAndNameSearch
        {
            get { return _txtMacAndNameSearch; }
            set { _txtMacAndNameSearch = value; OnPropertyChanged(nameof(TxtMacAndNameSearch)); }
        }

        /// <summary>
        /// CmdShowDetailSearch keeps this opposite to ShowDetailSearch, so the simple search box is
        /// disabled while the detail panel is open.
        /// </summary>
        private bool _enableMacAndNameSearch = true;
        public bool EnableMacAndNameSearch
        {
            get { return _enableMacAndNameSearch; }
            set { _enableMacAndNameSearch = value; OnPropertyChanged(nameof(EnableMacAndNameSearch)); }
        }

        /// <summary>
        /// Set false when an existing device is loaded into the editor, because UpdateDevice finds
        /// the row by MAC and an edited MAC would match a different row or none. PageClear sets it
        /// back to true.
        /// </summary>
        private bool _enableDeviceMac = true;
        public bool EnableDeviceMac
        {
            get { return _enableDeviceMac; }
            set { _enableDeviceMac = value; OnPropertyChanged(nameof(EnableDeviceMac)); }
        }

        /// <summary>
        /// Current page of devices for the grid. SetDevices assigns a new collection on every fetch
        /// instead of editing this one, and the setter raises the change only when the reference
        /// differs.
        /// </summary>
        private ObservableCollection<TagSettingDeviceDataObject> _devices;
        public ObservableCollection<TagSettingDeviceDataObject> Devices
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
        /// Rebuilt from the grid's selected items at the start of deviceSave and deviceDelete.
        /// deviceDelete removes every device in it.
        /// </summary>
        private ObservableCollection<TagSettingDeviceDataObject> _selectedDevice_List;
        public ObservableCollection<TagSettingDeviceDataObject> SelectedDevice_List
        {
            get { return _selectedDevice_List; }
            set
            {
                if (_selectedDevice_List != value)
                {
                    _selectedDevice_List = value;
                    OnPropertyChanged(nameof(SelectedDevice_List));
                }
            }
        }

        /// <summary>
        /// Grid row loaded into the editor. deviceSave inserts when it is null and updates when it
        /// is set, and deviceDelete refuses to run while it is null.
        /// </summary>
        private TagSettingDeviceDataObject _selectedDevice;
        public TagSettingDeviceDataObject SelectedDevice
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
        /// Choices for the editor's type field. They are filled with two fixed entries on Loaded
        /// and again when the selection becomes null.
        /// </summary>
        private ObservableCollection<string> _deviceTypes;
        public ObservableCollection<string> DeviceTypes
        {
            get { return _deviceTypes; }
            set { _deviceTypes = value; OnPropertyChanged(nameof(DeviceTypes)); }
        }
        /// <summary>
        /// Mapping filter choices for detailed search. GetDevices reads only SearchMappingAll and
        /// SearchMappingTrue: with All off, True adds mapping_yn = 'Y', and anything else adds
        /// mapping_yn IS NULL.
        /// </summary>
        private bool _SearchMappingTrue;
        private bool _SearchMappingFalse;
        private ObservableCollection<string> _SearchdeviceTypes;
        /// <summary>
        /// Rows per page. With the default of 10, page 3 starts at OFFSET 20.
        /// </summary>
        public int mListPageRow = 10;
        /// <summary>
        /// The 1-based group of five page buttons being shown. Group g covers pages 5g-4 to 5g, and
        /// getPageVisibility compares LastPage against 5g.
        /// </summary>
        public int mPageBtnGroupCount = 1;
        /// <summary>
        /// When true, the next GetDevices reruns the COUNT query, and SetDevices recomputes
        /// LastPage, redraws the buttons and checks button 1. Page moves set it false so their own
        /// button layout and check survive the fetch.
        /// </summary>
        public bool mTotalRefresh = true;
        /// <summary>
        /// Detail search text. Like the simple search, it is matched against both mac and name.
        /// </summary>
        public string SearchTxtDeviceMac
        {
            get { return _SearchtxtDeviceMac; }
            set { _SearchtxtDeviceMac = value; OnPropertyChanged(nameof(SearchTxtDeviceMac)); }
        }
        /// <summary>
        /// True means detailed search applies no mapping filter, and the True and False flags are
        /// then ignored.
        /// </summary>
        public bool SearchMappingAll
        {
            get { return _SearchMappingAll; }
            set { _SearchMappingAll = value; OnPropertyChanged(nameof(SearchMappingAll)); }
        }

        public bool SearchMappingTrue
        {
            get { return _SearchMappingTrue; }
            set { _SearchMappingTrue = value; OnPropertyChanged(nameof(SearchMappingTrue)); }
        }

        public bool SearchMappingFalse
        {
            get { return _SearchMappingFalse; }
            set { _SearchMappingFalse = value; OnPropertyChanged(nameof(SearchMappingFalse)); }
        }
        /// <summary>
        /// Detail type filter. Empty adds no condition; otherwise the type must equal it exactly.
        /// </summary>
        public string SearchTxtDeviceType
        {
            get { return _SearchtxtDeviceType; }
            set { _SearchtxtDeviceType = value; OnPropertyChanged(nameof(SearchTxtDeviceType)); }
        }

        public ObservableCollection<string> SearchDeviceTypes
        {
            get { return _SearchdeviceTypes; }
            set { _SearchdeviceTypes = value; OnPropertyChanged(nameof(SearchDeviceTypes)); }
        }
        #endregion
        #region [ 커맨드 ]
        public ICommand ShowExcelUploadWindowCommand { get; set; }

        public ICommand DeviceChangedCommand { get; set; }
        public ICommand DeviceTypeSearchChangedCommand { get; set; }

        public ICommand SearchCommand { get; set; }

        public ICommand ShowDetailSearchCommand { get; set; }

        public ICommand SearchResetCommand { get; set; }

        /// <summary>
        /// Takes "1" to "4" for first, previous, next and last page.
        /// </summary>
        public ICommand ListPageControlCommand { get; set; }

        /// <summary>
        /// Takes the number shown on a clicked page button.
        /// </summary>
        public ICommand ListPageChangeCommand { get; set; }

        /// <summary>
        /// Takes a column index "1" to "6" as a string.
        /// </summary>
        public ICommand ListOrderChangeCommand { get; set; }
        #endregion

        #region [ 데이터 ]
        private string _SearchtxtDeviceMac = "";
        private bool _SearchMappingAll = true;
        private string _SearchtxtDeviceType = "";

        /// <summary>
        /// Per-column sort direction flags. At most one is true, because initSortingFlag clears all
        /// of them before a column sets its own, so a column picked after another always starts
        /// ascending.
        /// </summary>
        private int _listOrderColumnIndex = 0;
        private bool _isAscending_TypeColumn = false;
        private bool _isAscending_MacColumn = false;
        private bool _isAscending_NameColumn = false;
        private bool _isAscending_MatchingColumn = false;
        private bool _isAscending_CreateDateColumn = false;
        private bool _isAscending_UpdateDateColumn = false;

        /// <summary>
        /// ORDER BY clause pasted into the page query. Sorts on other columns add create_date asc
        /// as a tie breaker, so rows with equal keys keep a fixed order from page to page.
        /// </summary>
        private string sortQuery = "create_date asc";

        private SettingTagViewModel_Device settingTagViewModel_Device;
        private SettingTag_Device_Tag settingTag_Device_Tag;
        /// <summary>
        /// Raw result rows, each a list of column strings. lstDeviceTotal holds the COUNT result
        /// and is kept between fetches while mTotalRefresh is false; SetDevices reads both lists.
        /// </summary>
        private List<List<string>> lstDevices = new List<List<string>>();
        private List<List<string>> lstDeviceTotal = new List<List<string>>();
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        #endregion
        /// <summary>
        /// Stores the parent view model and the view and binds the commands to their handlers. The
        /// first query waits until the view raises Loaded.
        /// </summary>
        public SettingTagViewModel_Device_Tag(SettingTagViewModel_Device _settingTagViewModel_Device,
                                               SettingTag_Device_Tag _settingTag_Device_Tag)
        {
            settingTagViewModel_Device = _settingTagViewModel_Device;
            settingTag_Device_Tag = _settingTag_Device_Tag;

            DeviceChangedCommand = new RelayCommand(CmdDeviceChanged);
            SearchCommand = new RelayCommand(CmdSearch);
            ShowDetailSearchCommand = new RelayCommand(CmdShowDetailSearch);
            SearchResetCommand = new RelayCommand(CmdSearchReset);
            ListPageControlCommand = new RelayCommand<string>(CmdListPageControl);
            ListPageChangeCommand = new RelayCommand<object>(CmdListPageChange);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);

            // WPF can raise Loaded more than once for the same view. Each time it does, the type
            // list is rebuilt and the current page is fetched again with the current filters and
            // paging.
            settingTag_Device_Tag.Loaded += SettingTag_Device_Tag_Loaded;
        }

        private async void SettingTag_Device_Tag_Loaded(object sender, RoutedEventArgs e)
        {
            DeviceTypes = new ObservableCollection<string>
            {
                "신분증 태그",
                "헬멧형 태그"
            };
            await GetDevices();
        }

        /// <summary>
        /// Builds one filter fragment and appends it to both a COUNT query and a paged SELECT, so
        /// Total and the page agree, then hands the string rows to SetDevices. Every condition
        /// starts with AND and follows WHERE 1=1, so any number of them can be appended. User text
        /// passes through EscapeSql before it is placed inside quotes.
        /// </summary>
        private async System.Threading.Tasks.Task GetDevices()
        {
            string totalSearchQuery = "";

            if (ShowDetailSearch)
            {
                // mac is cast to text so ILIKE applies to it. An empty search gives '%%', which
                // matches every row whose mac or name is not null.
                totalSearchQuery += $" AND ( mac::text ILIKE '%{EscapeSql(SearchTxtDeviceMac)}%' OR name ILIKE '%{EscapeSql(SearchTxtDeviceMac)}%' ) ";

                if (!string.IsNullOrEmpty(SearchTxtDeviceType))
                {
                    totalSearchQuery += $" AND type = '{EscapeSql(SearchTxtDeviceType)}' ";
                }

                // mapping_yn comes from the LEFT OUTER JOIN, so a tag with no matching worker row
                // has NULL there, and that is what the IS NULL branch selects.
                if (SearchMappingAll == false)
                {
                    if (SearchMappingTrue) totalSearchQuery += $" AND mapping_yn = 'Y' ";
                    else totalSearchQuery += $" AND mapping_yn IS NULL ";
                }


            }
            else
            {
                totalSearchQuery += $" AND ( mac::text ILIKE '%{EscapeSql(TxtMacAndNameSearch)}%' OR name ILIKE '%{EscapeSql(TxtMacAndNameSearch)}%' ) ";
            }

            // D/T 총 갯수 구하기
            if (mTotalRefresh == true)
            {
                // Wraps the same joined subquery as the page query, so the filter columns,
                // including mapping_yn, are available by their bare names in the outer WHERE.
                string lSql_Total = $@"
                                    SELECT COUNT(*) AS ""TotalRows""
                                    FROM (
                                        SELECT 
                                            tag.mac, tag.name, tag.type,
                                            tag.create_date, tag.update_date,
                                            emp.mapping_yn
                                        FROM ds_tag tag
                                        LEFT OUTER JOIN ds_view_workers emp
                                        ON tag.mac = emp.mapping_tag
                                        WHERE 1=1
                                    ) AS ""TagDevice""
                                    WHERE 1=1 {totalSearchQuery};";


                // The count comes back as the first column of the first row, which SetDevices
                // reads as lstDeviceTotal[0][0].
                lstDeviceTotal = await SOLDERAQueryClient.Instance.TrySelectQuery(lSql_Total);
            }

            // D/T 데이터 구하기
            int offset = (CurrentPage - 1) * mListPageRow;
            int rows = mListPageRow;
            // Selects the six columns in the order SetDevices reads them by index: mac, name,
            // type, create_date, update_date, mapping_yn.
            string lSql = $@"
                               SELECT
                                   mac, name, type,
                                   create_date, update_date, mapping_yn
                               FROM (
                                   SELECT 
                                       tag.mac, tag.name, tag.type,
                                       tag.create_date, tag.update_date,
                                       peo.mapping_yn
                                   FROM ds_tag tag
                                   LEFT OUTER JOIN ds_view_workers peo
                                   ON tag.mac = peo.mapping_tag
                                   WHERE 1=1
                               ) AS ""TagDevice""
                               WHERE 1=1 {totalSearchQuery}
                               ORDER BY {sortQuery} OFFSET {offset.ToString()} LIMIT {rows.ToString()};";


            lstDevices = await SOLDERAQueryClient.Instance.TrySelectQuery(lSql);

            // D/T 데이터 세팅
            SetDevices();
        }

        /// <summary>
        /// Applies the fetched rows to the bound properties. With mTotalRefresh set, it first
        /// derives LastPage by rounding up; for example, Total 23 at 10 per page gives 23 / 10 = 2,
        /// plus 1 for the remainder 3, so 3. It then redraws the buttons for the current group and
        /// checks button 1.
        /// </summary>
        private void SetDevices()
        {
            if (mTotalRefresh == true)
            {
                Total = Convert.ToInt32(lstDeviceTotal[0][0]);
                if (Total % mListPageRow > 0)
                    LastPage = (Total / mListPageRow) + 1;
                else
                    LastPage = Total / mListPageRow;
                getPageVisibility();
                IsCheckPageBtn1 = true;
            }

            // Any empty result, including a page past the end, leaves Devices as a new empty
            // collection.
            if (lstDeviceTotal.Count > 0 && lstDevices.Count > 0)
            {
                Devices = new ObservableCollection<TagSettingDeviceDataObject>();

                for (int i = 0; i < lstDevices.Count; i++)
                {
                    // SequenceNum is a running row number across pages: page 3 with i = 0 gives 30
                    // - 10 + 0 + 1 = 21. Blank date strings stay blank, other dates are
                    // reformatted, and only "Y" counts as mapped.
                    Devices.Add(new TagSettingDeviceDataObject
                    {
                        SequenceNum = (CurrentPage * mListPageRow) - mListPageRow + i + 1,
                        DeviceMac = lstDevices[i][0].ToString(),
                        DeviceName = lstDevices[i][1].ToString(),
                        DeviceType = lstDevices[i][2].ToString(),
                        CreateDate = (lstDevices[i][3].ToString() != "") ? Convert.ToDateTime(lstDevices[i][3]).ToString("yyyy-MM-dd HH:mm:ss") : "",
                        UpdateDate = (lstDevices[i][4].ToString() != "") ? Convert.ToDateTime(lstDevices[i][4]).ToString("yyyy-MM-dd HH:mm:ss") : "",
                        MappingYN = (lstDevices[i][5].ToString() == "Y") ? true : false
                    });
                }
            }
            else
            {
                Devices = new ObservableCollection<TagSettingDeviceDataObject>();
            }

        }
        #region [ 삭제/수정/저장 기능 ]
        /// <summary>
        /// Clearing the editor drops SelectedDevice, which makes the next deviceSave insert instead
        /// of update.
        /// </summary>
        internal void deviceCreate()
        {
            PageClear();
        }

        /// <summary>
        /// Validates the editor, asks for confirmation, then inserts or updates depending on
        /// SelectedDevice and refreshes the list. Nothing is written if two or more rows are
        /// selected, a field is empty, or the user declines.
        /// </summary>
        internal async void deviceSave(IEnumerable selectedItems)
        {
            SelectedDevice_List = new ObservableCollection<TagSettingDeviceDataObject>();

            // Items of other types are ignored, so Count reflects only device rows.
            foreach (var item in selectedItems)
            {
                if (item is TagSettingDeviceDataObject settingTag_deviceDataObject)
                {
                    SelectedDevice_List.Add(settingTag_deviceDataObject);
                }
            }

            if (SelectedDevice_List.Count >= 2)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "2개 이상의 디바이스를 동시에 수정할 수 없습니다.", "");
                messageBoxWindow.ShowDialog();

                return;
            }

            // Fields are checked in the order MAC, name, type, and only the first empty one is
            // reported.
            if (string.IsNullOrEmpty(TxtDeviceMac))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "MAC을 입력해주세요.", "");
                messageBoxWindow.ShowDialog();

                return;
            }

            if (string.IsNullOrEmpty(TxtDeviceName))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "장비명을 입력해주세요.", "");
                messageBoxWindow.ShowDialog();

                return;
            }

            if (string.IsNullOrEmpty(TxtDeviceType))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "장비타입을 선택해주세요.", "");
                messageBoxWindow.ShowDialog();

                return;
            }

            MessageBoxYesNoWindow messageBoxYesNoWindow = new MessageBoxYesNoWindow("", "해당 장비를 저장하시겠습니까?", "");
            // GetValueOrDefault treats a dialog closed without a result as No.
            if (messageBoxYesNoWindow.ShowDialog().GetValueOrDefault())
            {
                if (SelectedDevice == null)
                {
                    // 신규 Device 저장
                    int insertResult = await InsertDevice();
                    if (!InsertResult(insertResult)) return;

                    // 페이지네이션 , 입력항목 초기화
                    ListPaginationReset();
                    // ListPaginationReset just above returns to page 1 with a recount, since the
                    // insert added a row. Only MAC and name are cleared, so the type choice stays
                    // for the next entry.
                    TxtDeviceMac = "";
                    TxtDeviceName = "";
                }
                else
                {
                    // Device 수정
                    int updateResult = await UpdateDevice();
                    if (!UpdateResult(updateResult)) return;

                    // 입력항목 초기화
                    mTotalRefresh = false;
                    // mTotalRefresh was just cleared because an update leaves the row count
                    // unchanged, so the current page and button layout are kept. Clearing the
                    // editor ends edit mode.
                    PageClear();
                }

                // Reached after either branch. Both branches return early on a failed write, so
                // the list is refetched only after a successful one.
                await GetDevices();
            }
        }

        /// <summary>
        /// Deletes every selected device row in one batch after confirmation. SelectedDevice must
        /// be set even when several rows are selected. The prompt names that device for a single
        /// selection and shows the count otherwise.
        /// </summary>
        internal async void deviceDelete(IEnumerable selectedItems)
        {
            SelectedDevice_List = new ObservableCollection<TagSettingDeviceDataObject>();

            foreach (var item in selectedItems)
            {
                if (item is TagSettingDeviceDataObject settingTag_deviceDataObject)
                {
                    SelectedDevice_List.Add(settingTag_deviceDataObject);
                }
            }

            if (SelectedDevice == null)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "삭제할 디바이스를 선택해주세요.", "");
                messageBoxWindow.ShowDialog();

                return;
            }

            MessageBoxYesNoWindow messageBoxYesNoWindow;
            if (SelectedDevice_List.Count == 1)
                messageBoxYesNoWindow = new MessageBoxYesNoWindow("", SelectedDevice.DeviceName + "(" + SelectedDevice.DeviceMac + ") 장비를 삭제하시겠습니까?", "");
            else
                messageBoxYesNoWindow = new MessageBoxYesNoWindow("", SelectedDevice_List.Count.ToString() + "개 디바이스를 삭제하시겠습니까?", "");

            if (messageBoxYesNoWindow.ShowDialog().GetValueOrDefault())
            {
                // Device 삭제
                int deleteResult = await DeleteDevice(SelectedDevice_List);
                if (!DeleteResult(deleteResult)) return;

                // 입력항목 초기화
                PageClear();

                // 페이지네이션 초기화
                ListPaginationReset();

                // The editor was cleared and paging reset to page 1 with a recount, because the
                // delete changed the row count.
                await GetDevices();
            }
        }
        /// <summary>
        /// Copies the selected row into the editor and locks the MAC field, so a save becomes an
        /// update of that row. A null selection only refills DeviceTypes and leaves the editor
        /// fields as they are.
        /// </summary>
        private void CmdDeviceChanged()
        {
            if (SelectedDevice != null)
            {
                TxtDeviceMac = SelectedDevice.DeviceMac;
                TxtDeviceName = SelectedDevice.DeviceName;
                TxtDeviceType = SelectedDevice.DeviceType;
                EnableDeviceMac = false;
            }
            else
            {
                DeviceTypes = new ObservableCollection<string>
                {
                    "신분증 태그",
                    "헬멧형 태그"
                };
            }
        }
        #endregion
        #region [ 페이지 컨트롤 로직 ]
        /// <summary>
        /// Handles the first, previous, next and last controls. It moves CurrentPage and keeps the
        /// five buttons, their numbers and the checked one in step. Any other parameter returns
        /// without a query.
        /// </summary>
        private async void CmdListPageControl(string parameter)
        {
            int clickedRadioButtonIndex = Convert.ToInt32(parameter);

            // Jumping to page 1 also resets the group to 1 and numbers the buttons 1 to 5.
            if (clickedRadioButtonIndex == 1)
            {
                // 이미 페이지 처음이면 변화 없음
                if (CurrentPage == 1) return;

                // 현재 페이지 1로 세팅
                CurrentPage = 1;

                // 페이지 1 그룹으로 Visibility 변경
                mPageBtnGroupCount = 1;
                getPageVisibility();

                // 페이지버튼들의 내용 세팅
                NumPageBtn1 = CurrentPage;
                NumPageBtn2 = CurrentPage + 1;
                NumPageBtn3 = CurrentPage + 2;
                NumPageBtn4 = CurrentPage + 3;
                NumPageBtn5 = CurrentPage + 4;

                // 체크표시 변경
                IsCheckPageBtn1 = true;

            }
            else if (clickedRadioButtonIndex == 2)
            {
                // 이미 페이지 처음이면 변화 없음
                if (CurrentPage == 1) return;

                // 이전
                if (IsCheckPageBtn1)
                {
                    // Stepping back from the first button of a group moves to the previous group
                    // with its last button checked: page 6 in group 2 becomes page 5 in group 1,
                    // with buttons numbered 1 to 5. The new CurrentPage is 5 times the new group
                    // and not above LastPage, so getPageVisibility takes its all-visible branch
                    // and leaves the numbering to the lines below.
                    IsCheckPageBtn5 = true;
                    CurrentPage -= 1;

                    // 버튼 그룹 한단계 이전 셋팅 4,3,2,1,5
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
                    // Inside a group, previous only moves the check one button left along with the
                    // page.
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
            else if (clickedRadioButtonIndex == 3)
            {
                // 이미 페이지 마지막이면 변화 없음
                if (CurrentPage >= LastPage) return;

                // 다음
                if (IsCheckPageBtn1)
                {
                    // Inside a group, next only moves the check one button right along with the
                    // page.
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
                    // Stepping on from the fifth button starts the next group: page 5 becomes 6 in
                    // group 2, with buttons numbered 6 to 10 and button 1 checked.
                    // getPageVisibility then hides buttons past LastPage; for example, LastPage 7
                    // gives 7 % 5 = 2, so only 6 and 7 stay visible.
                    IsCheckPageBtn1 = true;
                    CurrentPage += 1;

                    // 버튼 그룹 한단계 증가
                    mPageBtnGroupCount++;
                    getPageVisibility();

                    NumPageBtn1 = CurrentPage;
                    NumPageBtn2 = CurrentPage + 1;
                    NumPageBtn3 = CurrentPage + 2;
                    NumPageBtn4 = CurrentPage + 3;
                    NumPageBtn5 = CurrentPage + 4;

                }
            }
            else if (clickedRadioButtonIndex == 4)
            {
                // 이미 페이지 마지막이면 변화 없음
                if (CurrentPage >= LastPage) return;

                // Jumping to the last page sets the group to LastPage / 5 + 1, checks the
                // rightmost visible button and numbers leftwards from LastPage. For LastPage 12:
                // group 3, and 12 % 5 = 2 leaves two buttons, with button 2 checked showing 12 and
                // button 1 showing 11. With LastPage 5 or less, visibility is left as the last
                // count refresh drew it.
                CurrentPage = LastPage;

                mPageBtnGroupCount = (LastPage / 5) + 1;

                // 페이지 수에 따른 라디오 버튼 보임/숨김
                if (LastPage > 5) getPageVisibility();

                // 체크표시, 페이지버튼들의 내용 세팅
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
            else return;

            // Page moves keep the count and the button state set above. With mTotalRefresh true,
            // SetDevices would reset the check to button 1.
            mTotalRefresh = false;

            await GetDevices();
        }
        /// <summary>
        /// Jumps to the page number shown on a clicked button; clicking the current page again does
        /// nothing. The group and button numbers stay unchanged because the button is already on
        /// screen.
        /// </summary>
        private async void CmdListPageChange(object parameter)
        {
            int clickedPageButton = Convert.ToInt32(parameter);

            if (clickedPageButton == CurrentPage) return;

            CurrentPage = Convert.ToInt32(parameter);

            mTotalRefresh = false;

            await GetDevices();
        }
        #endregion
        #region [ 리스트 컨트롤 기능 ]
        /// <summary>
        /// Sorts by column index 1 to 6 (type, mac, name, mapping, create date, update date). The
        /// first click sorts ascending and sets that column's flag. The next click sees the flag,
        /// clears it and sorts descending, and a third click is ascending again. An unknown index
        /// keeps the current order, the page number is not reset, and the list is fetched again
        /// only when the current page has rows.
        /// </summary>
        private void CmdListOrderChange(string parameter)
        {
            int columnIndex = Convert.ToInt32(parameter);
            _listOrderColumnIndex = columnIndex;

            switch (columnIndex)
            {
                case 1:
                    if (_isAscending_TypeColumn == true)
                    {
                        initSortingFlag();
                        sortQuery = "type desc, create_date asc ";
                    }
                    else
                    {
                        initSortingFlag();
                        _isAscending_TypeColumn = true;
                        sortQuery = " type asc, create_date asc ";
                    }
                    break;

                case 2:
                    if (_isAscending_MacColumn == true)
                    {
                        initSortingFlag();
                        sortQuery = "mac desc, create_date asc ";
                    }
                    else
                    {
                        initSortingFlag();
                        _isAscending_MacColumn = true;
                        sortQuery = "mac asc, create_date asc ";
                    }
                    break;

                case 3:
                    if (_isAscending_NameColumn == true)
                    {
                        initSortingFlag();
                        sortQuery = "name desc, create_date asc ";
                    }
                    else
                    {
                        initSortingFlag();
                        _isAscending_NameColumn = true;
                        sortQuery = "name asc, create_date asc ";
                    }
                    break;

                case 4:

                    if (_isAscending_MatchingColumn == true)
                    {
                        initSortingFlag();
                        sortQuery = "mapping_yn desc, create_date asc ";
                    }
                    else
                    {
                        initSortingFlag();
                        _isAscending_MatchingColumn = true;
                        sortQuery = "mapping_yn asc, create_date asc ";
                    }
                    break;

                case 5:

                    if (_isAscending_CreateDateColumn == true)
                    {
                        initSortingFlag();
                        sortQuery = "create_date desc ";
                    }
                    else
                    {
                        initSortingFlag();
                        _isAscending_CreateDateColumn = true;
                        sortQuery = "create_date asc ";
                    }
                    break;

                case 6:

                    if (_isAscending_UpdateDateColumn == true)
                    {
                        initSortingFlag();
                        sortQuery = "update_date desc, create_date asc ";
                    }
                    else
                    {
                        initSortingFlag();
                        _isAscending_UpdateDateColumn = true;
                        sortQuery = "update_date asc, create_date asc ";
                    }
                    break;

                default:
                    break;
            }

            // 리스트 재조회
            if (Devices.Count > 0) GetDevices();
        }
        #endregion
        #region [ 기능 함수 ]

        /// <summary>
        /// Shows or collapses the five buttons for group mPageBtnGroupCount. If LastPage falls
        /// inside the group (LastPage &lt; 5 × group), it shows LastPage % 5 buttons, or one when
        /// LastPage is 0, numbered upward from CurrentPage; the last-page jump renumbers them
        /// afterwards. Otherwise all five are shown and their numbers are left alone. LastPage 3 in
        /// group 1 shows three buttons, and LastPage 5 shows all five.
        /// </summary>
        public void getPageVisibility()
        {
            if (LastPage < mPageBtnGroupCount * 5)
            {
                if (LastPage % 5 == 1 || LastPage == 0)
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
        /// Doubles each single quote so the text stays inside the quoted SQL literal it is placed
        /// in; for example, ab'c becomes ab''c. Null becomes an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''") ?? "";
        }

        /// <summary>
        /// Inserts the editor fields as a new ds_tag row with both timestamps set to NOW(). The
        /// result of TryExecuteQuery is returned for InsertResult to judge.
        /// </summary>
        private async System.Threading.Tasks.Task<int> InsertDevice()
        {
            string lSql = "";
            lSql = $"INSERT INTO ds_tag ( mac, name, type, create_date, update_date ) VALUES ( '{EscapeSql(TxtDeviceMac)}', '{EscapeSql(TxtDeviceName)}', '{EscapeSql(TxtDeviceType)}', NOW(), NOW() ); ";

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(lSql);
        }

        /// <summary>
        /// A result of zero or less is a failure, and the message suggests a duplicate MAC. The
        /// user sees a dialog either way, and the return value tells deviceSave whether to go on.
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
        /// Updates name, type and update_date of the row whose mac equals the editor MAC. The MAC
        /// itself is never changed here, which is why the field is locked while editing.
        /// </summary>
        private async System.Threading.Tasks.Task<int> UpdateDevice()
        {
            string lSql = "";
            lSql = $"Update ds_tag SET name = '{EscapeSql(TxtDeviceName)}', type = '{EscapeSql(TxtDeviceType)}', update_date = NOW() WHERE mac = '{EscapeSql(TxtDeviceMac)}'; ";

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(lSql);
        }

        /// <summary>
        /// Same rule as InsertResult: zero or less shows an error and stops deviceSave.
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
        /// Builds one DELETE per device, concatenated into a single SQL string and sent in one
        /// call; two devices give two statements separated by semicolons.
        /// </summary>
        private async System.Threading.Tasks.Task<int> DeleteDevice(ObservableCollection<TagSettingDeviceDataObject> devices)
        {
            string lSql = "";
            for (int i = 0; i < devices.Count; i++)
                lSql = lSql + $"delete from ds_tag WHERE mac = '{EscapeSql(devices[i].DeviceMac)}'; ";

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(lSql);
        }

        /// <summary>
        /// Zero or less is reported as a failed delete and stops deviceDelete before the editor and
        /// paging are reset.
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
        /// Resets paging before fetching, so the new filter is counted and shown from page 1.
        /// </summary>
        private async void CmdSearch()
        {
            // 페이지네이션 초기화
            ListPaginationReset();

            await GetDevices();
        }

        /// <summary>
        /// Toggles the detail panel and keeps the simple search box enabled only while the panel is
        /// closed. GetDevices picks its filter from the same flag.
        /// </summary>
        private void CmdShowDetailSearch()
        {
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

        /// <summary>
        /// Clears both sets of search fields and refetches from page 1 with a recount. The panel
        /// stays open or closed as it was.
        /// </summary>
        private async void CmdSearchReset()
        {
            // 페이지네이션 초기화
            ListPaginationReset();

            // 검색항목 초기화
            SearchClear();

            await GetDevices();
        }

        /// <summary>
        /// Returns the editor to new-device mode with empty fields, an editable MAC and no
        /// SelectedDevice, so the next save inserts.
        /// </summary>
        private void PageClear()
        {
            TxtDeviceMac = "";
            TxtDeviceName = "";
            TxtDeviceType = "";
            EnableDeviceMac = true;
            SelectedDevice = null;
        }

        /// <summary>
        /// Setting SearchMappingAll back to true is enough to drop the mapping filter, since
        /// GetDevices ignores the other mapping flags while it is true.
        /// </summary>
        private void SearchClear()
        {
            // 간단조회 항목 초기화
            TxtMacAndNameSearch = "";

            // 상세조회 항목 초기화
            SearchTxtDeviceMac = "";
            SearchTxtDeviceType = "";
            SearchMappingAll = true;
        }

        /// <summary>
        /// Puts paging back on page 1 of group 1 and requests a recount, but runs no query and does
        /// not change visibility. Callers follow it with GetDevices, whose SetDevices redraws the
        /// buttons and checks button 1.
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
        /// Clears every column's ascending flag so that only the column being sorted can hold one.
        /// </summary>
        private void initSortingFlag()
        {
            _isAscending_TypeColumn = false;
            _isAscending_MacColumn = false;
            _isAscending_NameColumn = false;
            _isAscending_MatchingColumn = false;
            _isAscending_CreateDateColumn = false;
            _isAscending_UpdateDateColumn = false;
        }
        #endregion
    }
}
