/*
 * Backs a paged, filterable list of tag gateways. Filter text and two status checkboxes feed a
 * database query object that returns one page of rows plus a total count, and a five-slot page bar
 * tracks where the user is. Search, reset, page moves and page-list clicks set _currentPage and
 * then call LoadDataAsync. That method runs one load at a time behind a semaphore, numbers the
 * rows, refills Devices and recomputes the page bar. Header clicks change or flip the sort and run
 * the same queries inline. Double-clicking a row finds a floor plan image and opens the monitoring
 * page for that row's floor.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BraveTor.Commons;
using System.Windows;
using System.Windows.Input;
using System.Threading;
using BraveTor.Views.Pages;
using System.Runtime.InteropServices;
using System.Text;
using BraveTor.DataBaseQueryBuilding;
using System.Net.Http;
using BraveTor.ViewModels.Windows;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using BraveTor.Models;

namespace BraveTor.ViewModels.Pages
{
    /// <summary>
    /// Every property setter here raises OnPropertyChanged only when the value actually changes,
    /// except TxtStatus, which never raises it.
    /// </summary>
    class TagGateWaySearchPageViewModel : NotifyPropertyChanged
    {
        //맥어드레스 입력
        private string _TxtMac = "";

        /// <summary>
        /// TxtMac, TxtName, TxtType, TxtStatus and TxtMappingAreaId go in this same order to both
        /// the list query and the count query, so Total is asked for with the same filters as the
        /// rows.
        /// </summary>
        public string TxtMac
        {
            get => _TxtMac;
            set
            {
                if (_TxtMac != value)
                {
                    _TxtMac = value;
                    OnPropertyChanged(nameof(TxtMac));
                }
            }
        }

        //태그상태 입력
        private string _TxtStatus = "";

        /// <summary>
        /// Within this class it is written only by StatusRefresh, just before each query, from the
        /// two status checkboxes. It raises no change notification, so a bound view is not told of
        /// its updates.
        /// </summary>
        public string TxtStatus
        {
            get => _TxtStatus;
            set
            {
                _TxtStatus = value;
            }
        }

        //단말상태 정상(Open) 선택
        private bool _IsCheck_NormalStatus = false;

        /// <summary>
        /// One of the two status checkboxes. StatusRefresh turns them into TxtStatus before each
        /// query.
        /// </summary>
        public bool IsCheck_NormalStatus
        {
            get => _IsCheck_NormalStatus;
            set
            {
                if (_IsCheck_NormalStatus != value)
                {
                    _IsCheck_NormalStatus = value;
                    OnPropertyChanged(nameof(IsCheck_NormalStatus));
                }
            }
        }

        //단말상태 미연결(Drop) 선택
        private bool _IsCheck_DropStatus = false;

        public bool IsCheck_DropStatus
        {
            get => _IsCheck_DropStatus;
            set
            {
                if (_IsCheck_DropStatus != value)
                {
                    _IsCheck_DropStatus = value;
                    OnPropertyChanged(nameof(IsCheck_DropStatus));
                }
            }
        }

        //맵핑명 입력
        private string _TxtName = "";

        public string TxtName
        {
            get => _TxtName;
            set
            {
                if (_TxtName != value)
                {
                    _TxtName = value;
                    OnPropertyChanged(nameof(TxtName));
                }
            }
        }

        //맵핑 AreaID 입력
        private string _TxtMappingAreaId = "";

        public string TxtMappingAreaId
        {
            get => _TxtMappingAreaId;
            set
            {
                if (_TxtMappingAreaId != value)
                {
                    _TxtMappingAreaId = value;
                    OnPropertyChanged(nameof(TxtMappingAreaId));
                }
            }
        }

        // 게이트웨이 종류 입력
        private string _TxtType = "";

        public string TxtType
        {
            get => _TxtType;
            set
            {
                if (_TxtType != value)
                {
                    _TxtType = value;
                    OnPropertyChanged(nameof(TxtType));
                }
            }
        }

        // 게수
        private string _Total = "0";

        /// <summary>
        /// Total row count for the current filters, kept as text and rewritten after each count
        /// query. PageMove_Click reads it to bound the next and last moves, and UpdatePageButtons
        /// parses it. A value that is not an integer makes both skip their page math.
        /// </summary>
        public string Total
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

        private ObservableCollection<ObservableDictionary> _devices = new ObservableCollection<ObservableDictionary>();

        /// <summary>
        /// Loads clear and refill this same instance rather than assigning a new collection.
        /// </summary>
        public ObservableCollection<ObservableDictionary> Devices
        {
            get => _devices;
            set
            {
                if (_devices != value)
                {
                    _devices = value;
                    OnPropertyChanged(nameof(Devices));
                }
            }
        }

        private ObservableDictionary _selectedDevice;

        /// <summary>
        /// The double-click handler reads this instead of the event arguments. It expects the row
        /// to carry site_id, building_id and floor_id values that cast to int, plus url_path and
        /// file_name strings.
        /// </summary>
        public ObservableDictionary SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                if (_selectedDevice != value)
                {
                    _selectedDevice = value;
                    OnPropertyChanged(nameof(SelectedDevice));
                }
            }
        }

        /* page 선택 Button 영역*/
        // 숫자 1
        private string _NumPageBtn1 = "1";

        /// <summary>
        /// Page bar slot 1 of 5. Each slot has a label (NumPageBtnN), a selected flag
        /// (IsCheckPageBtnN) and a visibility (VISI_PageBtnN), and slots 2 to 5 repeat this
        /// pattern. Labels start as 1 to 5 and shift in windows of five as the user pages.
        /// </summary>
        public string NumPageBtn1
        {
            get => _NumPageBtn1;
            set
            {
                if (_NumPageBtn1 != value)
                {
                    _NumPageBtn1 = value;
                    OnPropertyChanged(nameof(NumPageBtn1));
                }
            }
        }

        //page 선택 Button 체크
        private bool _IsCheckPageBtn1 = true;

        /// <summary>
        /// All five flags start true. AdjustPageButtons tests them in a fixed order and acts on the
        /// first true one. Within this class, only the tail branch of UpdatePageButtons ever sets
        /// any of them to false.
        /// </summary>
        public bool IsCheckPageBtn1
        {
            get => _IsCheckPageBtn1;
            set
            {
                if (_IsCheckPageBtn1 != value)
                {
                    _IsCheckPageBtn1 = value;
                    OnPropertyChanged(nameof(IsCheckPageBtn1));
                }
            }
        }
        private Visibility _VISI_PageBtn1 = Visibility.Hidden;

        /// <summary>
        /// Slots start hidden and only UpdatePageButtons shows them, so they stay hidden until a
        /// load returns a Total of at least 1.
        /// </summary>
        public Visibility VISI_PageBtn1
        {
            get => _VISI_PageBtn1;
            set
            {
                if (_VISI_PageBtn1 != value)
                {
                    _VISI_PageBtn1 = value;
                    OnPropertyChanged(nameof(VISI_PageBtn1));
                }
            }
        }

        // 숫자 2
        private string _NumPageBtn2 = "2";

        public string NumPageBtn2
        {
            get => _NumPageBtn2;
            set
            {
                if (_NumPageBtn2 != value)
                {
                    _NumPageBtn2 = value;
                    OnPropertyChanged(nameof(NumPageBtn2));
                }
            }
        }

        //page 선택 Button 체크
        private bool _IsCheckPageBtn2 = true;

        public bool IsCheckPageBtn2
        {
            get => _IsCheckPageBtn2;
            set
            {
                if (_IsCheckPageBtn2 != value)
                {
                    _IsCheckPageBtn2 = value;
                    OnPropertyChanged(nameof(IsCheckPageBtn2));
                }
            }
        }
        private Visibility _VISI_PageBtn2 = Visibility.Hidden;

        public Visibility VISI_PageBtn2
        {
            get => _VISI_PageBtn2;
            set
            {
                if (_VISI_PageBtn2 != value)
                {
                    _VISI_PageBtn2 = value;
                    OnPropertyChanged(nameof(VISI_PageBtn2));
                }
            }
        }

        // 숫자 3
        private string _NumPageBtn3 = "3";

        public string NumPageBtn3
        {
            get => _NumPageBtn3;
            set
            {
                if (_NumPageBtn3 != value)
                {
                    _NumPageBtn3 = value;
                    OnPropertyChanged(nameof(NumPageBtn3));
                }
            }
        }

        //page 선택 Button 체크
        private bool _IsCheckPageBtn3 = true;

        public bool IsCheckPageBtn3
        {
            get => _IsCheckPageBtn3;
            set
            {
                if (_IsCheckPageBtn3 != value)
                {
                    _IsCheckPageBtn3 = value;
                    OnPropertyChanged(nameof(IsCheckPageBtn3));
                }
            }
        }
        private Visibility _VISI_PageBtn3 = Visibility.Hidden;

        public Visibility VISI_PageBtn3
        {
            get => _VISI_PageBtn3;
            set
            {
                if (_VISI_PageBtn3 != value)
                {
                    _VISI_PageBtn3 = value;
                    OnPropertyChanged(nameof(VISI_PageBtn3));
                }
            }
        }

        // 숫자 4
        private string _NumPageBtn4 = "4";

        public string NumPageBtn4
        {
            get => _NumPageBtn4;
            set
            {
                if (_NumPageBtn4 != value)
                {
                    _NumPageBtn4 = value;
                    OnPropertyChanged(nameof(NumPageBtn4));
                }
            }
        }

        //page 선택 Button 체크
        private bool _IsCheckPageBtn4 = true;

        public bool IsCheckPageBtn4
        {
            get => _IsCheckPageBtn4;
            set
            {
                if (_IsCheckPageBtn4 != value)
                {
                    _IsCheckPageBtn4 = value;
                    OnPropertyChanged(nameof(IsCheckPageBtn4));
                }
            }
        }
        private Visibility _VISI_PageBtn4 = Visibility.Hidden;

        public Visibility VISI_PageBtn4
        {
            get => _VISI_PageBtn4;
            set
            {
                if (_VISI_PageBtn4 != value)
                {
                    _VISI_PageBtn4 = value;
                    OnPropertyChanged(nameof(VISI_PageBtn4));
                }
            }
        }

        // 숫자5
        private string _NumPageBtn5 = "5";

        public string NumPageBtn5
        {
            get => _NumPageBtn5;
            set
            {
                if (_NumPageBtn5 != value)
                {
                    _NumPageBtn5 = value;
                    OnPropertyChanged(nameof(NumPageBtn5));
                }
            }
        }

        //page 선택 Button 체크
        private bool _IsCheckPageBtn5 = true;

        public bool IsCheckPageBtn5
        {
            get => _IsCheckPageBtn5;
            set
            {
                if (_IsCheckPageBtn5 != value)
                {
                    _IsCheckPageBtn5 = value;
                    OnPropertyChanged(nameof(IsCheckPageBtn5));
                }
            }
        }
        private Visibility _VISI_PageBtn5 = Visibility.Hidden;

        public Visibility VISI_PageBtn5
        {
            get => _VISI_PageBtn5;
            set
            {
                if (_VISI_PageBtn5 != value)
                {
                    _VISI_PageBtn5 = value;
                    OnPropertyChanged(nameof(VISI_PageBtn5));
                }
            }
        }

        //조회하기
        public ICommand SearchCommand { get; }

        //초기화
        public ICommand SearchResetCommand { get; }

        /* page Navigation */
        // page 이동
        public ICommand PageMove_Click_Command { get; }
        /// <summary>
        /// Both commands take their argument as a string that the handlers parse with
        /// Convert.ToInt32.
        /// </summary>
        public ICommand ListPageChangeCommand { get; set; }
        public ICommand ColumnHeader_Click_Command { get; set; }

        //database 요청 객체
        SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();

        //한 화면당 보여지는 데이터 개수
        byte RecordsPerPage = 15;


        // CancellationTokenSource 선언
        CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// The count of 1 allows only one LoadDataAsync at a time. See the WaitAsync in
        /// LoadDataAsync.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        private MainWindowViewModel _mainWindowViewModel;
        private TagGateWaySearchPage _tagGateWaySearchPage;
        //필터링 결과 현재 page의 위치, a태그로 받기 때문에 long변수 처리
        private long _currentPage;

        // 오름/내림 차순 변수 true : 오른차순 false : 내림차순
        private bool _isAscending_flag = true;

        /// <summary>
        /// Sort column chosen by header number: 1 mac, 2 name, 3 type, 4 site_name, 5
        /// building_name, 6 floor_name, 7 status, 8 mapping_area_id. 0 or any other value sorts by
        /// create_date, with true passed as the direction.
        /// </summary>
        private int _orderByflagIndex = 0;

        /// <summary>
        /// Wires each command to its handler and subscribes to the double-click of the page's
        /// gateway list. Nothing in this class unsubscribes that handler.
        /// </summary>
        public TagGateWaySearchPageViewModel(MainWindowViewModel mainWindowViewModel, TagGateWaySearchPage tagGateWaySearchPage)
        {
            this._mainWindowViewModel = mainWindowViewModel;
            this._tagGateWaySearchPage = tagGateWaySearchPage;

            SearchCommand = new RelayCommand(Search);
            SearchResetCommand = new RelayCommand(SearchReset);
            PageMove_Click_Command = new RelayCommand<string>((param) => PageMove_Click(param));
            ListPageChangeCommand = new RelayCommand<string>((param) => ListPageChange(param));
            ColumnHeader_Click_Command = new RelayCommand<string>((param) => ColumnHeader_Click(param));

            _tagGateWaySearchPage.Gateway_DeviceList.MouseDoubleClick += Sensor_DeviceList_MouseDoubleClick;
        }

        /// <summary>
        /// Handles the four navigation buttons: 0 first, 1 previous, 2 next, 3 last. It sets
        /// _currentPage and the slot selection, then reloads.
        /// </summary>
        private async void PageMove_Click(string param)
        {
            int flag = Convert.ToInt32(param);
            int targetPage = -1;
            switch (flag)
            {
                // First page: the labels go back to 1 to 5, with slot 1 selected.
                case 0: //처음 page 버튼
                    _currentPage = 1;
                    this.InitializePageButtons();
                    break;
                // Previous: nothing changes on page 1. Otherwise the selection steps one slot
                // left, and from slot 1 the labels shift so the new page sits in slot 5.
                case 1: // 전 page 버튼
                    if(_currentPage > 1)
                    {
                        targetPage= (int)(_currentPage - 1);
                        _currentPage = targetPage;
                        this.AdjustPageButtons(targetPage, -1);
                    }
                    break;
                case 2: // 다음 page 버튼
                    // Next: the last page is Total/15 rounded up. With Total 32, page_count is 2
                    // and remain is 2, so pages up to 3 are allowed. With Total 30 the remainder
                    // is 0 and the limit is 2. At the limit, _currentPage stays put.
                    if (_currentPage > -1 && this.IsValidInteger(Total))
                    {
                        int page_count = Convert.ToInt32(Total) / RecordsPerPage;
                        int remain = Convert.ToInt32(Total) % RecordsPerPage;
                        targetPage = (int)(_currentPage + 1);
                        if (remain > 0)
                        {
                            if (targetPage <= (page_count + 1))
                            {
                                _currentPage = targetPage;
                                this.AdjustPageButtons(targetPage, 1);
                            }
                        }
                        else
                        {
                            if (targetPage <= page_count)
                            {
                                _currentPage = targetPage;
                                this.AdjustPageButtons(targetPage, 1);
                            }
                        }
                    }
                    break;
                case 3:// 끝 page 버튼
                    if (this.IsValidInteger(Total))
                    {
                        // Last: the same rounded-up count. For example, Total 46 gives 3 remainder
                        // 1, so the target is page 4.
                        targetPage = (Convert.ToInt32(Total) / RecordsPerPage);
                        int remain = Convert.ToInt32(Total) % RecordsPerPage;
                        if (remain > 0)
                        {
                            targetPage += 1;
                        }
                        _currentPage = targetPage;
                        // Only with five pages or more are the labels rebuilt to end at the last
                        // page. The load's UpdatePageButtons can still redo them. For 12 pages,
                        // PreShift labels 8 to 12, then the tail branch relabels 11 to 15 and
                        // selects slot 2.
                        if (targetPage >= 5)
                        {
                            this.PreShiftPageNumbers(targetPage);
                        }
                    }
                    break;
            }
            // The reload runs for every flag, including a refused move or an unknown flag, so the
            // current page is fetched again.
            await LoadDataAsync();
        }

        //page list 이동
        private async void ListPageChange(string param)
        {
            // Any value of 0 or more is taken as the page and loaded. A negative value is ignored
            // without a reload.
            int pageNumber = Convert.ToInt32(param);
            if (pageNumber > -1)
            {
                _currentPage = pageNumber;
                await LoadDataAsync();
            }
        }

        //column header 클릭
        private async void ColumnHeader_Click(string param)
        {
            // Clicking the already sorted header flips the direction, and a new header starts
            // ascending. _currentPage is kept, so the new order is shown from the current page.
            int flag = Convert.ToInt32(param);

            //동일 헤더 일때
            if (_orderByflagIndex == flag)
            {
                _isAscending_flag = !_isAscending_flag;
            }
            else
            {
                _isAscending_flag = true;
                _orderByflagIndex = flag;
            }

            List<ObservableDictionary> gatewayDataObjectList = null;
            int page_count = 0;
            int startIndex = 0;
            // Recomputes TxtStatus from the checkboxes before querying, as LoadDataAsync does.
            StatusRefresh();
            try
            {
            // This runs the queries itself rather than through LoadDataAsync, so it neither waits
            // on the semaphore nor checks a cancellation token. The cases differ only in the
            // column name given to the list query.
            switch (flag)
            {
                case 1://맥어드레스(mac) 정렬
                    gatewayDataObjectList = await selectQuery_Postgre.GetTagGatewayDataListAsync(this._mainWindowViewModel.user,
                        TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId, _currentPage, RecordsPerPage, "mac", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetTagGatewayDataCountAsync(this._mainWindowViewModel.user,
                        TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId)).ToString();
                    page_count = gatewayDataObjectList.Count;
                    startIndex = (int)(_currentPage - 1);
                    for (int i = 0; i < page_count; i++)
                    {
                        // Same numbering as in LoadDataAsync, so the row numbers continue across
                        // pages.
                        gatewayDataObjectList[i]["no"] = (startIndex * RecordsPerPage) + (i + 1);
                    }
                    break;
                case 2: // 이름 정렬
                    gatewayDataObjectList = await selectQuery_Postgre.GetTagGatewayDataListAsync(this._mainWindowViewModel.user,
                            TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId, _currentPage, RecordsPerPage, "name", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetTagGatewayDataCountAsync(this._mainWindowViewModel.user,
                       TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId)).ToString();
                    page_count = gatewayDataObjectList.Count;
                    startIndex = (int)(_currentPage - 1);
                    for (int i = 0; i < page_count; i++)
                    {
                        gatewayDataObjectList[i]["no"] = (startIndex * RecordsPerPage) + (i + 1);
                    }
                    break;
                case 3:// 타입 정렬
                    gatewayDataObjectList = await selectQuery_Postgre.GetTagGatewayDataListAsync(this._mainWindowViewModel.user,
                        TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId, _currentPage, RecordsPerPage, "type", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetTagGatewayDataCountAsync(this._mainWindowViewModel.user,
                       TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId)).ToString();
                    page_count = gatewayDataObjectList.Count;
                    startIndex = (int)(_currentPage - 1);
                    for (int i = 0; i < page_count; i++)
                    {
                        gatewayDataObjectList[i]["no"] = (startIndex * RecordsPerPage) + (i + 1);
                    }
                    break;
                case 4: // 설치사 이름 정렬
                    gatewayDataObjectList = await selectQuery_Postgre.GetTagGatewayDataListAsync(this._mainWindowViewModel.user,
                        TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId, _currentPage, RecordsPerPage, "site_name", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetTagGatewayDataCountAsync(this._mainWindowViewModel.user,
                       TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId)).ToString();
                    page_count = gatewayDataObjectList.Count;
                    startIndex = (int)(_currentPage - 1);
                    for (int i = 0; i < page_count; i++)
                    {
                        gatewayDataObjectList[i]["no"] = (startIndex * RecordsPerPage) + (i + 1);
                    }
                    break;
                case 5:// 건물 이름 정렬
                    gatewayDataObjectList = await selectQuery_Postgre.GetTagGatewayDataListAsync(this._mainWindowViewModel.user,
                        TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId, _currentPage, RecordsPerPage, "building_name", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetTagGatewayDataCountAsync(this._mainWindowViewModel.user,
                       TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId)).ToString();
                    page_count = gatewayDataObjectList.Count;
                    startIndex = (int)(_currentPage - 1);
                    for (int i = 0; i < page_count; i++)
                    {
                        gatewayDataObjectList[i]["no"] = (startIndex * RecordsPerPage) + (i + 1);
                    }
                    break;
                case 6:// 층 이름 정렬
                    gatewayDataObjectList = await selectQuery_Postgre.GetTagGatewayDataListAsync(this._mainWindowViewModel.user,
                        TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId, _currentPage, RecordsPerPage, "floor_name", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetTagGatewayDataCountAsync(this._mainWindowViewModel.user,
                       TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId)).ToString();
                    page_count = gatewayDataObjectList.Count;
                    startIndex = (int)(_currentPage - 1);
                    for (int i = 0; i < page_count; i++)
                    {
                        gatewayDataObjectList[i]["no"] = (startIndex * RecordsPerPage) + (i + 1);
                    }
                    break;
                case 7: // 단말 상태 정렬 정렬
                    gatewayDataObjectList = await selectQuery_Postgre.GetTagGatewayDataListAsync(this._mainWindowViewModel.user,
                        TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId, _currentPage, RecordsPerPage, "status", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetTagGatewayDataCountAsync(this._mainWindowViewModel.user,
                       TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId)).ToString();
                    page_count = gatewayDataObjectList.Count;
                    startIndex = (int)(_currentPage - 1);
                    for (int i = 0; i < page_count; i++)
                    {
                        gatewayDataObjectList[i]["no"] = (startIndex * RecordsPerPage) + (i + 1);
                    }
                    break;
                case 8: //맵핑 Area id 정렬
                    gatewayDataObjectList = await selectQuery_Postgre.GetTagGatewayDataListAsync(this._mainWindowViewModel.user,
                        TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId, _currentPage, RecordsPerPage, "mapping_area_id", _isAscending_flag);
                    Total = (await selectQuery_Postgre.GetTagGatewayDataCountAsync(this._mainWindowViewModel.user,
                       TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId)).ToString();
                    page_count = gatewayDataObjectList.Count;
                    startIndex = (int)(_currentPage - 1);
                    for (int i = 0; i < page_count; i++)
                    {
                        gatewayDataObjectList[i]["no"] = (startIndex * RecordsPerPage) + (i + 1);
                    }
                    break;
                // Any header number outside 1 to 8 sorts by create_date with true as the
                // direction, whatever _isAscending_flag holds.
                default: // 그외 조건의 정갈
                    gatewayDataObjectList = await selectQuery_Postgre.GetTagGatewayDataListAsync(this._mainWindowViewModel.user,
                        TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId, _currentPage, RecordsPerPage, "create_date", true);
                    Total = (await selectQuery_Postgre.GetTagGatewayDataCountAsync(this._mainWindowViewModel.user,
                       TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId)).ToString();
                    page_count = gatewayDataObjectList.Count;
                    startIndex = (int)(_currentPage - 1);
                    for (int i = 0; i < page_count; i++)
                    {
                        gatewayDataObjectList[i]["no"] = (startIndex * RecordsPerPage) + (i + 1);
                    }
                    break;
            }
            }
            catch
            {
                return;
            }
            // UpdatePageButtons is not called here, so the button state stays as it was before the
            // sort. If a query above throws, the handler returns and the list keeps its rows.
            Devices.Clear();
            // The rows are added through the dispatcher, and the call is awaited so the method
            // ends only after they are all in.
            await Application.Current.Dispatcher.BeginInvoke(() =>
            {
                foreach (var device in gatewayDataObjectList)
                {
                    Devices.Add(device);
                }
            });
        }


        /// <summary>
        /// Opens the monitoring view for the selected gateway's floor. It finds a floor plan image,
        /// turns it into a brush, loads the site, building and floor records, then points the main
        /// frame at the home page hosting a new monitoring page.
        /// </summary>
        private async void Sensor_DeviceList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var selectedItem = SelectedDevice;
            if (selectedItem != null)
            {
                byte[] imageData = null;
                string LocalImgPath = "";
                string LocalImgFile = "";

                // A row without a site, building or floor id has no floor to show, so the click is
                // ignored.
                if (selectedItem["site_id"] == null || selectedItem["building_id"] == null || selectedItem["floor_id"] == null)
                {
                    return;
                }

                int site_id = (int)selectedItem["site_id"];
                int building_id = (int)selectedItem["building_id"];
                int floor_id = (int)selectedItem["floor_id"];

                // 운영체제 창일 경우
                try
                {
                    // Looks up the per-floor settings under Local, keyed FloorSetting_ plus the
                    // floor id. Any exception here, such as a value of another type, is swallowed
                    // and leaves the path empty. An empty path sends the image lookup to the
                    // server branch below.
                    var settings = (Dictionary<string, object>)_mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local");
                    //키 값이 존재할 경우
                    if (settings.ContainsKey("FloorSetting_" + floor_id.ToString()))
                    {
                        //Floor Setting 설정 값
                        var floor_setting = (Dictionary<string, object>)settings["FloorSetting_" + floor_id.ToString()];
                        //도면 파일 위치 찾기
                        if (floor_setting.ContainsKey("LocalImgPath"))
                        {
                            // The folder is rebuilt from a list of parts only on Windows.
                            // Elsewhere, or when LocalImgPath is not a list, it stays empty and
                            // the image is fetched over HTTP.
                            StringBuilder folderPath = new StringBuilder();

                            //Check if the OS platform is Windows
                            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                            {
                                // Iterate through the items using the loop
                                if (floor_setting["LocalImgPath"] is List<object> directories)
                                {
                                    var directoriesCount = directories.Count;
                                    for (int i = 0; i < directoriesCount; i++)
                                    {
                                        if (i == 0)
                                        {
                                            // The first part is a drive letter. ["D", "maps",
                                            // "f1"] builds D:\maps\f1 and a lone ["D"] builds D:\.
                                            // A blank first part adds no drive prefix, and the
                                            // last part gets no trailing separator.
                                            string directory = Convert.ToString(directories[i]).Trim();
                                            //디렉토리 위치가 있는지 없는지 확인
                                            if (directory != null && !directory.Equals(""))
                                            {
                                                folderPath.Append(directory).Append(":\\");
                                            }
                                        }
                                        else if (i == directoriesCount - 1)
                                        {
                                            folderPath.Append(directories[i]);
                                        }
                                        else
                                        {
                                            folderPath.Append(directories[i]).Append('\\');
                                        }
                                    }
                                }
                            }
                            //파일 이름 위치 찾기
                            if (floor_setting.ContainsKey("LocalImgFile"))
                            {
                                // The folder is taken only when a file name is also configured.
                                // LocalImgFile is then appended to it as is when reading.
                                LocalImgPath = folderPath.ToString();
                                LocalImgFile = Convert.ToString(floor_setting["LocalImgFile"]);
                            }
                        }
                    }
                }
                catch
                {

                }

                // 로컬 이미지 파일 열기
                if (LocalImgPath != null && !LocalImgPath.Trim().Equals(""))
                {
                    // A configured local path wins over the server copy. A read failure becomes
                    // null, so the fallback below applies.
                    try
                    {
                        imageData = File.ReadAllBytes(LocalImgPath + LocalImgFile);
                    }
                    catch
                    {
                        imageData = null;
                    }
                }
                else // 서버에 저장소가 있을 경우, 요청해서 파일을 가져옴
                {
                    // With no local path, the image comes from the row's url_path followed by
                    // file_name. Any exception, such as an error status from the server, becomes
                    // null.
                    HttpClient httpClient = new HttpClient();
                    //확인을 하지 않고, 이미지를 불러오지 못하면 예외를 처리함.
                    try
                    {
                        imageData = await httpClient.GetByteArrayAsync((string)selectedItem["url_path"] + (string)selectedItem["file_name"]);
                    }
                    catch
                    {
                        imageData = null;
                    }
                }

                // Both sources failed, so a transparent image from the configured image folder
                // stands in and the flow goes on to open the monitoring page.
                if (imageData == null)
                {
                    // 원격 저장소, 로컬 저장소에 파일이 존재하지 않고, 404 Not Found 인 경우는 기본 공백 이미지를 요청함
                    imageData = File.ReadAllBytes(this._mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + "\\Transparent.png");
                }

                if (imageData != null)
                {
                    ImageBrush img = null;
                    try
                    {
                        // Decodes the bytes into a brush scaled to fit while keeping its aspect
                        // ratio. Bytes that do not decode leave img null, and the click does
                        // nothing more.
                        var bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource = new MemoryStream(imageData);
                        bitmapImage.EndInit();
                        img = new ImageBrush(bitmapImage);
                        img.Stretch = Stretch.Uniform;
                    }
                    catch (Exception)// 잘못된 경로에 대한 예외 처리
                    {

                    }
                    if (img != null)
                    {
                        // 사이트/건물/층 정보 select 하기
                        SiteDataObject siteDataObject = await selectQuery_Postgre.GetSiteDataAsync(site_id);
                        BuildingDataObject buildingDataObject = await selectQuery_Postgre.GetBuildingDataAsync(building_id);
                        FloorDataObject floorDataObject = await selectQuery_Postgre.GetFloorDataAsync(floor_id, site_id);
                        // All three records are needed. If any query returns null, the screen does
                        // not change.
                        if (siteDataObject != null && buildingDataObject != null && floorDataObject != null)
                        {
                            //모니터링 화면으로 넘어가기
                            var monitoringPage_Total = new MonitoringPage_Total();
                            // The new view model starts from the floor id, the Floor area level,
                            // the floor name and the brush. Ids, uris, names, icon size and device
                            // text are then copied onto it, and PageInitMonitoring runs only after
                            // all of them are set.
                            var monitoringPageViewModel_Total = new MonitoringPageViewModel_Total(this._mainWindowViewModel,
                                monitoringPage_Total, floorDataObject.id, AreaLevel.Floor, floorDataObject.name, img);

                            monitoringPageViewModel_Total.site_id = siteDataObject.id;
                            monitoringPageViewModel_Total.building_id = buildingDataObject.id;
                            monitoringPageViewModel_Total.floor_id = floorDataObject.id;
                            monitoringPageViewModel_Total.site_uri = siteDataObject.uri;
                            monitoringPageViewModel_Total.building_uri = buildingDataObject.uri;
                            monitoringPageViewModel_Total.floor_uri = floorDataObject.uri;
                            monitoringPageViewModel_Total.SITE_NAME = siteDataObject.name;
                            monitoringPageViewModel_Total.BUILDING_NAME = buildingDataObject.name;
                            monitoringPageViewModel_Total.FLOOR_NAME = floorDataObject.name;
                            monitoringPageViewModel_Total.IconSizeValue = floorDataObject.icon_size;
                            monitoringPageViewModel_Total.deviceInfoText = floorDataObject.device_info;

                            //초기 세팅
                            monitoringPageViewModel_Total.PageInitMonitoring();

                            // The new page and its view model replace the ones held by the home
                            // page view model. The home frame then shows the new page, and finally
                            // the main window's frame switches to the home page.
                            this._mainWindowViewModel.homePageViewModel_Total.monitoringPage_Total = monitoringPage_Total;
                            this._mainWindowViewModel.homePageViewModel_Total.monitoringPage_Total.DataContext = monitoringPageViewModel_Total;
                            this._mainWindowViewModel.homePageViewModel_Total.monitoringPageViewModel_Total = monitoringPageViewModel_Total;
                            this._mainWindowViewModel.homePageViewModel_Total.TotalHomeFrameContent = monitoringPage_Total;
                            this._mainWindowViewModel.FramePage = this._mainWindowViewModel.homePage_Total;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A new search always starts at page 1 with the labels reset, and keeps the current sort.
        /// </summary>
        private async void Search()
        {
            //항상 현재 page 위치는 처음 page로 돌림
            _currentPage = 1;

            this.InitializePageButtons();
            await LoadDataAsync();
        }

        /// <summary>
        /// Clears every filter and returns to the default create_date order and page 1 before
        /// loading.
        /// </summary>
        private async void SearchReset()
        {
            SearchClear();
            //내림차순 초기화
            _isAscending_flag = true;
            //조건 초기화
            _orderByflagIndex = 0;
            _currentPage = 1;

            this.InitializePageButtons();
            await LoadDataAsync();
        }

        /// <summary>
        /// TxtStatus is not cleared here. It follows from the two checkboxes, which are reset, when
        /// StatusRefresh runs during the load.
        /// </summary>
        private void SearchClear()
        {
            TxtMac = "";
            TxtName = "";
            TxtType = "";
            TxtMappingAreaId = "";
            IsCheck_NormalStatus = false;
            IsCheck_DropStatus = false;
        }

        //페이지 초기화
        private void InitializePageButtons()
        {
            // Only slot 1's flag is set here. The other flags keep whatever values they had.
            NumPageBtn1 = "1";
            NumPageBtn2 = "2";
            NumPageBtn3 = "3";
            NumPageBtn4 = "4";
            NumPageBtn5 = "5";
            IsCheckPageBtn1 = true;
        }

        // 페이지 전 후로 이동 했을 경우 버튼 조정
        private void AdjustPageButtons(int page_index, int direction)
        {
            // Moves the selected slot one step, for previous (-1) or next (1), after _currentPage
            // has been set. Previous tests slots 5 down to 1 and next tests 1 up to 5. The first
            // true flag in that order decides, and at the window edge the labels shift instead.
            if (direction == -1)
            {
                if (IsCheckPageBtn5)
                {
                    IsCheckPageBtn4 = true;
                }
                else if (IsCheckPageBtn4)
                {
                    IsCheckPageBtn3 = true;
                }
                else if (IsCheckPageBtn3)
                {
                    IsCheckPageBtn2 = true;
                }
                else if (IsCheckPageBtn2)
                {
                    IsCheckPageBtn1 = true;
                }
                else if (IsCheckPageBtn1)
                {
                    // Going back from slot 1, for example from page 6 to 5, the labels become 1 to
                    // 5 with slot 5 selected.
                    this.PreShiftPageNumbers(page_index);
                }
            }
            else if (direction == 1)
            {
                if (IsCheckPageBtn1)
                {
                    IsCheckPageBtn2 = true;
                }
                else if (IsCheckPageBtn2)
                {
                    IsCheckPageBtn3 = true;
                }
                else if (IsCheckPageBtn3)
                {
                    IsCheckPageBtn4 = true;
                }
                else if (IsCheckPageBtn4)
                {
                    IsCheckPageBtn5 = true;
                }
                else if (IsCheckPageBtn5)
                {
                    // Going forward from slot 5, for example from page 10 to 11, the labels become
                    // 11 to 15 with slot 1 selected.
                    this.NextShiftPageNumbers(page_index);
                }
            }
        }

        //페이지 버튼 번호 이동
        private void PreShiftPageNumbers(int page_index)
        {
            // For page_index below 5 this would produce zero or negative labels. The last-page
            // caller guards with targetPage >= 5.
            NumPageBtn5 = page_index.ToString();
            NumPageBtn4 = (page_index - 1).ToString();
            NumPageBtn3 = (page_index - 2).ToString();
            NumPageBtn2 = (page_index - 3).ToString();
            NumPageBtn1 = (page_index - 4).ToString();
            // Slot 5 holds page_index, so it is the slot selected. page_index 9 gives labels 5 to
            // 9.
            IsCheckPageBtn5 = true;
        }

        private void NextShiftPageNumbers(int page_index)
        {
            // Slot 1 holds page_index and the next four numbers follow, even past the last page.
            // UpdatePageButtons adjusts the window once it reaches the final partial group.
            NumPageBtn1 = page_index.ToString();
            NumPageBtn2 = (page_index + 1).ToString();
            NumPageBtn3 = (page_index + 2).ToString();
            NumPageBtn4 = (page_index + 3).ToString();
            NumPageBtn5 = (page_index + 4).ToString();
            IsCheckPageBtn1 = true;
        }

        // 해당 문자열이 정수 계열인지 판별
        private bool IsValidInteger(string input)
        {
            // Guards the page math on Total. A blank or non-numeric Total fails this check, and
            // the next and last moves are skipped.
            return int.TryParse(input, out _);
        }

        //db 데이터들 불러오기
        private async Task LoadDataAsync()
        {
            // A second load requested while one is running waits for it, so a quick second click
            // still ends with the list showing the page last asked for.
            await _semaphore.WaitAsync(); // 이미 데이터 로딩 중이면 끝날 때까지 대기

            // Each load gets a fresh token source and cancels the previous one. The token is
            // checked after the queries and before the list is touched.
            try
            {
                _cancellationTokenSource.Cancel(); // 이전 작업 취소
                _cancellationTokenSource = new CancellationTokenSource();
                var token = _cancellationTokenSource.Token;

                // 정렬 방식에 따라 다른 데이터 로드
                List<ObservableDictionary> gatewayDataObjectList = null;
                // TxtStatus must be refreshed before the queries below read it.
                StatusRefresh();
                // The sort column comes from _orderByflagIndex, and _currentPage with 15 rows per
                // page selects the slice.
                switch (_orderByflagIndex)
                {
                    case 1: // Mac Address 정렬
                        gatewayDataObjectList = await selectQuery_Postgre.GetTagGatewayDataListAsync(this._mainWindowViewModel.user,
                             TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId, _currentPage, RecordsPerPage, "mac", _isAscending_flag);
                        break;
                    case 2: // Name 정렬
                        gatewayDataObjectList = await selectQuery_Postgre.GetTagGatewayDataListAsync(this._mainWindowViewModel.user,
                            TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId, _currentPage, RecordsPerPage, "name", _isAscending_flag);
                        break;
                    case 3: // Type 정렬
                        gatewayDataObjectList = await selectQuery_Postgre.GetTagGatewayDataListAsync(this._mainWindowViewModel.user,
                            TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId, _currentPage, RecordsPerPage, "type", _isAscending_flag);
                        break;
                    case 4: // 설치사 이름 정렬
                        gatewayDataObjectList = await selectQuery_Postgre.GetTagGatewayDataListAsync(this._mainWindowViewModel.user,
                            TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId, _currentPage, RecordsPerPage, "site_name", _isAscending_flag);
                        break;
                    case 5:// 건물 이름 정렬
                        gatewayDataObjectList = await selectQuery_Postgre.GetTagGatewayDataListAsync(this._mainWindowViewModel.user,
                            TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId, _currentPage, RecordsPerPage, "building_name", _isAscending_flag);
                        break;
                    case 6:// 층 이름 정렬
                        gatewayDataObjectList = await selectQuery_Postgre.GetTagGatewayDataListAsync(this._mainWindowViewModel.user,
                            TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId, _currentPage, RecordsPerPage, "floor_name", _isAscending_flag);
                        break;
                    case 7: // 단말 상태 정렬 정렬
                        gatewayDataObjectList = await selectQuery_Postgre.GetTagGatewayDataListAsync(this._mainWindowViewModel.user,
                            TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId, _currentPage, RecordsPerPage, "status", _isAscending_flag);
                        break;
                    case 8: //맵핑 Area id 정렬
                        gatewayDataObjectList = await selectQuery_Postgre.GetTagGatewayDataListAsync(this._mainWindowViewModel.user,
                            TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId, _currentPage, RecordsPerPage, "mapping_area_id", _isAscending_flag);
                        break;
                    default: // 그외는 Create Date 기준으로 최신순 정렬
                        gatewayDataObjectList = await selectQuery_Postgre.GetTagGatewayDataListAsync(this._mainWindowViewModel.user,
                             TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId, _currentPage, RecordsPerPage, "create_date", true);
                        break;
                }

                // The count uses the same filters without sort or paging, so Total covers all
                // matches, not just this page.
                Total = (await selectQuery_Postgre.GetTagGatewayDataCountAsync(this._mainWindowViewModel.user,
                     TxtMac, TxtName, TxtType, TxtStatus, TxtMappingAreaId)).ToString();

                var dataCount = gatewayDataObjectList.Count;
                var startIndex = (int)(_currentPage - 1);
                // 리스트 페이지에 {no} 값 입력
                for (int i = 0; i < dataCount; i++)
                {
                    // Rows are numbered across pages. On page 3, startIndex is 2, so the 15 rows
                    // get 31 to 45.
                    gatewayDataObjectList[i]["no"] = (startIndex * RecordsPerPage) + (i + 1);
                }

                if (token.IsCancellationRequested)
                {
                    return; // 비동기 작업이 취소되었으면 리턴
                }
                // Clearing happens only after the token check, so a cancelled load leaves the old
                // rows in place.
                Devices.Clear();
                await Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    foreach (var device in gatewayDataObjectList)
                    {
                        Devices.Add(device);
                    }
                });

                // The page bar is recomputed from the fresh Total and the page just shown.
                UpdatePageButtons(_currentPage);
            }
            catch (TaskCanceledException)
            {
                // 비동기 작업이 취소되었습니다.
            }
            catch (Exception)
            {
                // Any other error that happens before Devices.Clear, such as a failed query, ends
                // the load with the list and the page bar unchanged.
                return;
            }
            finally
            {
                // Release must run on every path, including the early cancellation return.
                // Otherwise every later load would wait forever.
                _semaphore.Release();
            }
        }

        // 페이지 넘버링 갱신
        private void UpdatePageButtons(long currentPage)
        {
            // Recomputes the page bar after a load, and does nothing while Total is not a positive
            // integer. Selection and labels are set only when the page falls in the last group of
            // five that is not full. Otherwise only visibility is set, counted from page 1.
            int totalRecords = 0;

            if (!int.TryParse(Total, out totalRecords) || totalRecords < 1)
            {
                return;
            }

            // Ceiling division: Total 32 gives (32 + 14) / 15 = 3 pages, and Total 30 gives 44 /
            // 15 = 2.
            int totalPages = (totalRecords + Convert.ToInt32(RecordsPerPage.ToString()) - 1) / Convert.ToInt32(RecordsPerPage.ToString());
            // The clamp changes only this local copy. _currentPage itself keeps its value.
            if (currentPage < 1)
            {
                currentPage = 1;
            }
            if (currentPage > totalPages)
            {
                currentPage = totalPages;
            }
            int startPage = 1;
            // True only when the page lies in the final group that does not fill five slots. With
            // 12 pages, pages 11 and 12 enter. With 3 pages every page enters. With 10 pages no
            // clamped page passes, so the labels stay as the shifts left them.
            if (currentPage > totalPages - (totalPages % 5))
            {
                var startPage_remain = totalPages % 5;
                // The window starts at the first page of that partial group. Remainder 2 with 12
                // pages gives 11, and remainder 3 with 3 pages gives 1.
                switch (startPage_remain)
                {
                    case 1:
                        startPage = totalPages;
                        break;
                    case 2:
                        startPage = totalPages - 1;
                        break;
                    case 3:
                        startPage = totalPages - 2;
                        break;
                    case 4:
                        startPage = totalPages - 3;
                        break;
                }
                // Selection is set by equality, so exactly one slot is true, and this is where the
                // other flags get cleared.
                IsCheckPageBtn1 = currentPage == startPage;
                IsCheckPageBtn2 = currentPage == startPage + 1;
                IsCheckPageBtn3 = currentPage == startPage + 2;
                IsCheckPageBtn4 = currentPage == startPage + 3;
                IsCheckPageBtn5 = currentPage == startPage + 4;

                // Labels run past totalPages when the group is short. The visibility lines below
                // hide those slots.
                NumPageBtn1 = startPage.ToString();
                NumPageBtn2 = (startPage + 1).ToString();
                NumPageBtn3 = (startPage + 2).ToString();
                NumPageBtn4 = (startPage + 3).ToString();
                NumPageBtn5 = (startPage + 4).ToString();
            }
            // A button is shown only when its page number exists. With startPage 11 and totalPages 12,
            // buttons 3 to 5 are hidden.
            VISI_PageBtn1 = (startPage <= totalPages) ? Visibility.Visible : Visibility.Hidden;
            VISI_PageBtn2 = (startPage + 1 <= totalPages) ? Visibility.Visible : Visibility.Hidden;
            VISI_PageBtn3 = (startPage + 2 <= totalPages) ? Visibility.Visible : Visibility.Hidden;
            VISI_PageBtn4 = (startPage + 3 <= totalPages) ? Visibility.Visible : Visibility.Hidden;
            VISI_PageBtn5 = (startPage + 4 <= totalPages) ? Visibility.Visible : Visibility.Hidden;
        }

        private void StatusRefresh()
        {
            // Normal is tested first, so it wins when both boxes are checked. With neither
            // checked, the status filter is blank.
            if (IsCheck_NormalStatus)
            {
                TxtStatus = "0";
            }
            else if (IsCheck_DropStatus)
            {
                TxtStatus = "99";
            }
            else
            {
                TxtStatus = "";
            }
        }
    }

}
