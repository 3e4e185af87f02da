/*
 * Backs a WPF page that searches gateway records through SelectQuery_Postgre and shows them
 * fifteen to a page, with a five-button pager and sortable column headers. The filter text boxes
 * and two status check boxes feed every query, and StatusRefresh turns the check boxes into
 * TxtStatus just before each query runs. The search, reset, pager and page-number commands set
 * _currentPage and the button flags, then call LoadDataAsync. That method runs one load at a time
 * under a semaphore, fetches one page and the total count, numbers the rows and refills Devices,
 * and then UpdatePageButtons fits the pager to the total. A column header click changes the sort
 * key and reloads the current page itself, and double-clicking a row opens a monitoring page for
 * that row's floor.
 */
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BraveTor.ViewModels.Pages
{
    /// <summary>
    /// Bindable state for the page. Most setters skip the change notification when the value is
    /// unchanged. TxtStatus is the exception: its setter stores the value without raising any
    /// notification.
    /// </summary>
    internal class FireGateWaySearchPageViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// The filter fields (mac, name, type, ip address, status) are passed in the same order to
        /// both the list query and the count query. This keeps Total and the shown rows describing
        /// one filter.
        /// </summary>
        private string _TxtMac = "";
        public string TxtMac
        {
            get { return _TxtMac; }
            set
            {
                if (_TxtMac != value)
                {
                    _TxtMac = value;
                    OnPropertyChanged(nameof(TxtMac));
                }
            }
        }

        /// <summary>
        /// Never bound as input. StatusRefresh derives it from the two check boxes at the start of
        /// every load, so any value written here is overwritten before the next query.
        /// </summary>
        private string _TxtStatus = "";
        public string TxtStatus
        {
            get { return _TxtStatus; }
            set
            {
                _TxtStatus = value;
            }
        }

        /// <summary>
        /// When this box and IsCheck_DropStatus are both checked, StatusRefresh lets this one
        /// decide the status filter.
        /// </summary>
        private bool _IsCheck_NormalStatus = false;
        public bool IsCheck_NormalStatus
        {
            get { return _IsCheck_NormalStatus; }
            set
            {
                if (_IsCheck_NormalStatus != value)
                {
                    _IsCheck_NormalStatus = value;
                    OnPropertyChanged(nameof(IsCheck_NormalStatus));
                }
            }
        }

        private bool _IsCheck_DropStatus = false;
        public bool IsCheck_DropStatus
        {
            get { return _IsCheck_DropStatus; }
            set
            {
                if (_IsCheck_DropStatus != value)
                {
                    _IsCheck_DropStatus = value;
                    OnPropertyChanged(nameof(IsCheck_DropStatus));
                }
            }
        }

        private string _TxtName = "";
        public string TxtName
        {
            get { return _TxtName; }
            set
            {
                if (_TxtName != value)
                {
                    _TxtName = value;
                    OnPropertyChanged(nameof(TxtName));
                }
            }
        }

        private string _TxtIpAddr = "";
        public string TxtIpAddr
        {
            get { return _TxtIpAddr; }
            set
            {
                if (_TxtIpAddr != value)
                {
                    _TxtIpAddr = value;
                    OnPropertyChanged(nameof(TxtIpAddr));
                }
            }
        }

        private string _TxtType = "";
        public string TxtType
        {
            get { return _TxtType; }
            set
            {
                if (_TxtType != value)
                {
                    _TxtType = value;
                    OnPropertyChanged(nameof(TxtType));
                }
            }
        }

        /// <summary>
        /// Held as a string for display. The pager code parses it back with int.TryParse. It starts
        /// at "0" so that Next and Last have a parsable value before the first load, which makes
        /// Next stop at page 0 and Last go to page 0.
        /// </summary>
        private string _Total = "0";
        public string Total
        {
            get { return _Total; }
            set
            {
                if (_Total != value)
                {
                    _Total = value;
                    OnPropertyChanged(nameof(Total));
                }
            }
        }

        /// <summary>
        /// LoadDataAsync and ColumnHeader_Click clear this instance and refill it item by item
        /// rather than assigning a new collection. Each row is an ObservableDictionary keyed by
        /// column name, plus a "no" row number that this class adds.
        /// </summary>
        private ObservableCollection<ObservableDictionary> _devices = new ObservableCollection<ObservableDictionary>();
        public ObservableCollection<ObservableDictionary> Devices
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
        /// Bound to the list's selected row. The double-click handler reads the row from here
        /// instead of from the event arguments.
        /// </summary>
        private ObservableDictionary _selectedDevice;
        public ObservableDictionary SelectedDevice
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
        /// Runs the list, count, site, building and floor queries used by this page.
        /// </summary>
        SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        /// <summary>
        /// Page size used for the query offset, the row numbers and every page-count calculation
        /// below. It is a byte, so the arithmetic promotes it to int.
        /// </summary>
        byte _recordsPerPage = 15;
        /// <summary>
        /// Supplies the logged-in user passed to each query, the settings JSON, the image folder,
        /// and the home frame that the double-click handler switches to.
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Supplies the device list control whose MouseDoubleClick event the constructor subscribes
        /// to.
        /// </summary>
        private FireGateWaySearchPage _fireGateWaySearchPage;

        //-- 리스트 하단 페이지 버튼 텍스트 
        private string _NumPageBtn1 = "1";
        public string NumPageBtn1
        {
            get { return _NumPageBtn1; }
            set
            {
                if (_NumPageBtn1 != value)
                {
                    _NumPageBtn1 = value;
                    OnPropertyChanged(nameof(NumPageBtn1));
                }
            }
        }
        /// <summary>
        /// The five IsCheckPageBtn flags mark which pager button shows the current page.
        /// AdjustPageButtons tests them in a fixed order to decide whether to move the mark to a
        /// neighbouring button or renumber all five.
        /// </summary>
        private bool _IsCheckPageBtn1 = true;
        public bool IsCheckPageBtn1
        {
            get { return _IsCheckPageBtn1; }
            set
            {
                if (_IsCheckPageBtn1 != value)
                {
                    _IsCheckPageBtn1 = value;
                    OnPropertyChanged(nameof(IsCheckPageBtn1));
                }
            }
        }

        /// <summary>
        /// The pager buttons start collapsed. Only UpdatePageButtons shows them, and only once
        /// Total parses to at least 1.
        /// </summary>
        private Visibility _VISI_PageBtn1 = Visibility.Collapsed;
        public Visibility VISI_PageBtn1
        {
            get { return _VISI_PageBtn1; }
            set
            {
                if (_VISI_PageBtn1 != value)
                {
                    _VISI_PageBtn1 = value;
                    OnPropertyChanged(nameof(VISI_PageBtn1));
                }
            }
        }

        private string _NumPageBtn2 = "2";
        public string NumPageBtn2
        {
            get { return _NumPageBtn2; }
            set
            {
                if (_NumPageBtn2 != value)
                {
                    _NumPageBtn2 = value;
                    OnPropertyChanged(nameof(NumPageBtn2));
                }
            }
        }
        private bool _IsCheckPageBtn2 = true;
        public bool IsCheckPageBtn2
        {
            get { return _IsCheckPageBtn2; }
            set
            {
                if (_IsCheckPageBtn2 != value)
                {
                    _IsCheckPageBtn2 = value;
                    OnPropertyChanged(nameof(IsCheckPageBtn2));
                }
            }
        }
        private Visibility _VISI_PageBtn2 = Visibility.Collapsed;
        public Visibility VISI_PageBtn2
        {
            get { return _VISI_PageBtn2; }
            set
            {
                if (_VISI_PageBtn2 != value)
                {
                    _VISI_PageBtn2 = value;
                    OnPropertyChanged(nameof(VISI_PageBtn2));
                }
            }
        }

        private string _NumPageBtn3 = "3";
        public string NumPageBtn3
        {
            get { return _NumPageBtn3; }
            set
            {
                if (_NumPageBtn3 != value)
                {
                    _NumPageBtn3 = value;
                    OnPropertyChanged(nameof(NumPageBtn3));
                }
            }
        }
        private bool _IsCheckPageBtn3 = true;
        public bool IsCheckPageBtn3
        {
            get { return _IsCheckPageBtn3; }
            set
            {
                if (_IsCheckPageBtn3 != value)
                {
                    _IsCheckPageBtn3 = value;
                    OnPropertyChanged(nameof(IsCheckPageBtn3));
                }
            }
        }
        private Visibility _VISI_PageBtn3 = Visibility.Collapsed;
        public Visibility VISI_PageBtn3
        {
            get { return _VISI_PageBtn3; }
            set
            {
                if (_VISI_PageBtn3 != value)
                {
                    _VISI_PageBtn3 = value;
                    OnPropertyChanged(nameof(VISI_PageBtn3));
                }
            }
        }

        private string _NumPageBtn4 = "4";
        public string NumPageBtn4
        {
            get { return _NumPageBtn4; }
            set
            {
                if (_NumPageBtn4 != value)
                {
                    _NumPageBtn4 = value;
                    OnPropertyChanged(nameof(NumPageBtn4));
                }
            }
        }
        private bool _IsCheckPageBtn4 = true;
        public bool IsCheckPageBtn4
        {
            get { return _IsCheckPageBtn4; }
            set
            {
                if (_IsCheckPageBtn4 != value)
                {
                    _IsCheckPageBtn4 = value;
                    OnPropertyChanged(nameof(IsCheckPageBtn4));
                }
            }
        }
        private Visibility _VISI_PageBtn4 = Visibility.Collapsed;
        public Visibility VISI_PageBtn4
        {
            get { return _VISI_PageBtn4; }
            set
            {
                if (_VISI_PageBtn4 != value)
                {
                    _VISI_PageBtn4 = value;
                    OnPropertyChanged(nameof(VISI_PageBtn4));
                }
            }
        }

        private string _NumPageBtn5 = "5";
        public string NumPageBtn5
        {
            get { return _NumPageBtn5; }
            set
            {
                if (_NumPageBtn5 != value)
                {
                    _NumPageBtn5 = value;
                    OnPropertyChanged(nameof(NumPageBtn5));
                }
            }
        }
        private bool _IsCheckPageBtn5 = true;
        public bool IsCheckPageBtn5
        {
            get { return _IsCheckPageBtn5; }
            set
            {
                if (_IsCheckPageBtn5 != value)
                {
                    _IsCheckPageBtn5 = value;
                    OnPropertyChanged(nameof(IsCheckPageBtn5));
                }
            }
        }
        private Visibility _VISI_PageBtn5 = Visibility.Collapsed;
        public Visibility VISI_PageBtn5
        {
            get { return _VISI_PageBtn5; }
            set
            {
                if (_VISI_PageBtn5 != value)
                {
                    _VISI_PageBtn5 = value;
                    OnPropertyChanged(nameof(VISI_PageBtn5));
                }
            }
        }

        /// <summary>
        /// Replaced at the start of each LoadDataAsync run. The new token is checked once, after
        /// the queries, before Devices is touched.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Has a count of one, so LoadDataAsync bodies run strictly one after another.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// The 1-based page sent to the list query. The row numbering uses it as (_currentPage - 1)
        /// * 15 as the offset.
        /// </summary>
        private long _currentPage;

        /// <summary>
        /// The page view is passed in so that the row double-click can be wired here. Each command
        /// forwards its string parameter to a handler that converts it with Convert.ToInt32.
        /// </summary>
        public FireGateWaySearchPageViewModel(MainWindowViewModel mainWindowViewModel, FireGateWaySearchPage fireGateWaySearchPage)
        {
            _mainWindowViewModel = mainWindowViewModel;
            _fireGateWaySearchPage = fireGateWaySearchPage;

            SearchCommand = new RelayCommand(Search);
            SearchResetCommand = new RelayCommand(SearchReset);
            PageMove_Click_Command = new RelayCommand<string>((param) => PageMove_Click(param));
            ListPageChangeCommand = new RelayCommand<string>((param) => ListPageChange(param));
            ColumnHeader_Click_Command = new RelayCommand<string>((param) => ColumnHeader_Click(param));

            // The handler reads SelectedDevice. It relies on the list's selection binding having
            // already moved to the clicked row.
            _fireGateWaySearchPage.Gateway_DeviceList.MouseDoubleClick += Sensor_DeviceList_MouseDoubleClick;
        }

        public ICommand SearchCommand { get; }
        public ICommand SearchResetCommand { get; }
        public ICommand PageMove_Click_Command { get; }

        // 페이지 번호에 이동 명령어 
        public ICommand ListPageChangeCommand { get; set; }
        /// <summary>
        /// The parameter picks the move: 0 first, 1 previous, 2 next, 3 last. Each case sets
        /// _currentPage and the pager buttons. A reload then follows in every case, including when
        /// a guard blocks the move.
        /// </summary>
        private async void PageMove_Click(string param)
        {
            int event_num = Convert.ToInt32(param);
            int tempCurrentPage = -1;

            switch (event_num)
            {
                case 0: //-- 처음
                    _currentPage = 1;
                    InitializePageButtons();
                    break;

                // Previous stops at page 1. Otherwise the check moves one button left, or the
                // numbers shift down when button 1 was checked.
                case 1: //-- 이 전
                    if (_currentPage > 1)
                    {
                        tempCurrentPage = (int)_currentPage - 1;
                        _currentPage = tempCurrentPage;
                        AdjustPageButtons(tempCurrentPage, -1);
                    }
                    break;

                case 2: //-- 다 음
                    // Skipped when Total is not an integer. The last page is totalPages, plus one
                    // when a partial page remains.
                    if (_currentPage > -1 && IsValidInteger(Total))
                    {
                        // Example: Total 31 gives 2 full pages with 1 left over, so Next may go up
                        // to page 3. Total 30 gives 2 pages with nothing left over, so it stops at
                        // page 2.
                        int totalPages = Convert.ToInt32(Total) / _recordsPerPage;
                        int totalRemainder = Convert.ToInt32(Total) % _recordsPerPage;

                        tempCurrentPage = (int)_currentPage + 1;
                        if (totalRemainder > 0)
                        {
                            if (tempCurrentPage <= totalPages + 1)
                            {
                                _currentPage = tempCurrentPage;
                                AdjustPageButtons(tempCurrentPage, 1);
                            }
                        }
                        else
                        {
                            if (tempCurrentPage <= totalPages)
                            {
                                _currentPage = tempCurrentPage;
                                AdjustPageButtons(tempCurrentPage, 1);
                            }
                        }
                    }
                    break;

                case 3: //-- 마 지 막
                    if (IsValidInteger(Total))
                    {
                        // Example: Total 100 is 6 full pages of 15 with 10 left over, so the last
                        // page is 7.
                        tempCurrentPage = Convert.ToInt32(Total) / _recordsPerPage;
                        int totalRemainder = Convert.ToInt32(Total) % _recordsPerPage;
                        if (totalRemainder > 0)
                        {
                            tempCurrentPage++;
                        }

                        _currentPage = tempCurrentPage;

                        // For a last page of 7, the buttons become 3–7 with button 5 checked.
                        // UpdatePageButtons, run by the reload below, then replaces them with the
                        // tail group 6–10 and shows only 6 and 7.
                        if (tempCurrentPage >= 5)
                        {
                            PreShiftPageNumbers(tempCurrentPage);
                        }
                    }
                    break;
            }

            // Runs whichever branch was taken. If the move was blocked, this simply reloads the
            // same page.
            await LoadDataAsync();
        }

        // 페이지 번호에 이동 명령어 함수 
        private async void ListPageChange(string param)
        {
            // The parameter is the page number shown on the clicked button. Negative values are
            // ignored, and the button numbering itself is left for UpdatePageButtons to redo after
            // the load.
            int event_num = Convert.ToInt32(param);
            if (event_num > -1)
            {
                _currentPage = event_num;
                await LoadDataAsync();
            }
        }

        /// <summary>
        /// 0 selects the default ordering by create_date. Values 1 to 8 are the header indices
        /// handled by the switches below.
        /// </summary>
        private int _orderByflagIndex = 0;
        private bool _isAscending_flag = true;
        public ICommand ColumnHeader_Click_Command { get; set; }

        // 컬럼 헤더 클릭 시 정렬 
        private async void ColumnHeader_Click(string param)
        {
            // Clicking the header that is already the sort key flips the direction. Any other
            // header becomes the sort key in ascending order. The page number is kept, so the same
            // page index is reloaded under the new order.
            int event_num = Convert.ToInt32(param);

            if (_orderByflagIndex == event_num)
            {
                _isAscending_flag = !_isAscending_flag;
            }
            else
            {
                _isAscending_flag = true;
                _orderByflagIndex = event_num;
            }

            List<ObservableDictionary> gatewayDataObjectList = null;

            int count_list1 = 0;
            int begin_page_num = 0;
            // Recomputes TxtStatus from the check boxes, because the queries below read it
            // directly.
            StatusRefresh();
            // Calls the queries itself rather than going through LoadDataAsync, so it neither
            // waits on the semaphore nor calls UpdatePageButtons. Headers 1 to 8 map to mac, name,
            // type, site_name, building_name, floor_name, status and ip_addr.
            switch (_orderByflagIndex)
            {
                case 1:
                    gatewayDataObjectList = await selectQuery_Postgre.GetFireGatewayDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr, _currentPage, _recordsPerPage, nameof(GatewayDataModel.mac), _isAscending_flag);

                    Total = (await selectQuery_Postgre.GetFireGatewayDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr)).ToString();
                    count_list1 = gatewayDataObjectList.Count;
                    begin_page_num = (int)(_currentPage - 1);
                    for (int i = 0; i < count_list1; i++)
                    {
                        // Row numbers continue across pages. For example, on page 3 the rows are
                        // numbered 2 × 15 + 1 to 2 × 15 + 15, which is 31 to 45.
                        gatewayDataObjectList[i]["no"] = begin_page_num * _recordsPerPage + (i + 1);
                    }
                    break;

                case 2:
                    gatewayDataObjectList = await selectQuery_Postgre.GetFireGatewayDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr, _currentPage, _recordsPerPage, nameof(GatewayDataModel.name), _isAscending_flag);

                    Total = (await selectQuery_Postgre.GetFireGatewayDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr)).ToString();
                    count_list1 = gatewayDataObjectList.Count;
                    begin_page_num = (int)(_currentPage - 1);
                    for (int i = 0; i < count_list1; i++)
                    {
                        gatewayDataObjectList[i]["no"] = begin_page_num * _recordsPerPage + (i + 1);
                    }
                    break;

                case 3:
                    gatewayDataObjectList = await selectQuery_Postgre.GetFireGatewayDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr, _currentPage, _recordsPerPage, nameof(GatewayDataModel.type), _isAscending_flag);

                    Total = (await selectQuery_Postgre.GetFireGatewayDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr)).ToString();
                    count_list1 = gatewayDataObjectList.Count;
                    begin_page_num = (int)(_currentPage - 1);
                    for (int i = 0; i < count_list1; i++)
                    {
                        gatewayDataObjectList[i]["no"] = begin_page_num * _recordsPerPage + (i + 1);
                    }
                    break;

                case 4:
                    gatewayDataObjectList = await selectQuery_Postgre.GetFireGatewayDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr, _currentPage, _recordsPerPage, nameof(GatewayDataModel.site_name), _isAscending_flag);

                    Total = (await selectQuery_Postgre.GetFireGatewayDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr)).ToString();

                    count_list1 = gatewayDataObjectList.Count;
                    begin_page_num = (int)(_currentPage - 1);
                    for (int i = 0; i < count_list1; i++)
                    {
                        gatewayDataObjectList[i]["no"] = begin_page_num * _recordsPerPage + (i + 1);
                    }
                    break;

                case 5:
                    gatewayDataObjectList = await selectQuery_Postgre.GetFireGatewayDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr, _currentPage, _recordsPerPage, nameof(GatewayDataModel.building_name), _isAscending_flag);

                    Total = (await selectQuery_Postgre.GetFireGatewayDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr)).ToString();
                    count_list1 = gatewayDataObjectList.Count;
                    begin_page_num = (int)(_currentPage - 1);
                    for (int i = 0; i < count_list1; i++)
                    {
                        gatewayDataObjectList[i]["no"] = begin_page_num * _recordsPerPage + (i + 1);
                    }
                    break;

                case 6:
                    gatewayDataObjectList = await selectQuery_Postgre.GetFireGatewayDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr, _currentPage, _recordsPerPage, nameof(GatewayDataModel.floor_name), _isAscending_flag);

                    Total = (await selectQuery_Postgre.GetFireGatewayDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr)).ToString();
                    count_list1 = gatewayDataObjectList.Count;
                    begin_page_num = (int)(_currentPage - 1);
                    for (int i = 0; i < count_list1; i++)
                    {
                        gatewayDataObjectList[i]["no"] = begin_page_num * _recordsPerPage + (i + 1);
                    }
                    break;

                case 7:
                    gatewayDataObjectList = await selectQuery_Postgre.GetFireGatewayDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr, _currentPage, _recordsPerPage, nameof(GatewayDataModel.status), _isAscending_flag);

                    Total = (await selectQuery_Postgre.GetFireGatewayDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr)).ToString();
                    count_list1 = gatewayDataObjectList.Count;
                    begin_page_num = (int)(_currentPage - 1);
                    for (int i = 0; i < count_list1; i++)
                    {
                        gatewayDataObjectList[i]["no"] = begin_page_num * _recordsPerPage + (i + 1);
                    }
                    break;
                case 8:
                    gatewayDataObjectList = await selectQuery_Postgre.GetFireGatewayDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr, _currentPage, _recordsPerPage, nameof(GatewayDataModel.ip_addr), _isAscending_flag);

                    Total = (await selectQuery_Postgre.GetFireGatewayDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr)).ToString();
                    count_list1 = gatewayDataObjectList.Count;
                    begin_page_num = (int)(_currentPage - 1);
                    for (int i = 0; i < count_list1; i++)
                    {
                        gatewayDataObjectList[i]["no"] = begin_page_num * _recordsPerPage + (i + 1);
                    }
                    break;
                default:
                    // With no header chosen, rows are ordered by create_date and always ascending,
                    // whatever _isAscending_flag holds.
                    gatewayDataObjectList = await selectQuery_Postgre.GetFireGatewayDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr, _currentPage, _recordsPerPage, nameof(GatewayDataModel.create_date), true);

                    Total = (await selectQuery_Postgre.GetFireGatewayDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr)).ToString();
                    count_list1 = gatewayDataObjectList.Count;
                    begin_page_num = (int)(_currentPage - 1);
                    for (int i = 0; i < count_list1; i++)
                    {
                        gatewayDataObjectList[i]["no"] = begin_page_num * _recordsPerPage + (i + 1);
                    }
                    break;
            }

            // Clears the old rows first. The new ones are added in one dispatcher call, so the
            // list ends up holding only the fetched page.
            Devices.Clear();
            //-- UI 스레드에서 Devices에 접근 시도(앱 UI를 생성한 스레드)
            await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (var device in gatewayDataObjectList)
                {
                    Devices.Add(device);
                }
            }));
        }

        /// <summary>
        /// Finds a background image for the clicked row's floor. It uses a local file when the
        /// settings name one, otherwise the row's URL, and otherwise a transparent image from the
        /// app's image folder. It then builds a floor-level monitoring page and shows it in the
        /// main window's home frame.
        /// </summary>
        private async void Sensor_DeviceList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var data = SelectedDevice;
            if (data != null)
            {
                byte[]? image_bytes = null;
                string local_path = "";
                string local_file = "";
                // The three ids are required both for the image settings key and for the site,
                // building and floor queries, so a row missing any of them does nothing.
                if (data["site_id"] == null || data["building_id"] == null || data["floor_id"] == null) return;

                int site_id = (int)data["site_id"];
                int building_id = (int)data["building_id"];
                int floor_id = (int)data["floor_id"];

                try
                {
                    // Per-floor settings live under Local as "FloorSetting_{floor_id}". Any
                    // exception while reading them is swallowed and leaves local_path empty, which
                    // sends the code to the URL download.
                    var localSetting = (Dictionary<string, object>)_mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local");
                    if (localSetting.ContainsKey($"FloorSetting_{floor_id}"))
                    {
                        var floorSetting = localSetting[$"FloorSetting_{floor_id}"] as Dictionary<string, object>;
                        if (floorSetting.ContainsKey("LocalImgPath"))
                        {
                            // The path is assembled only on Windows. Elsewhere localImgPath stays
                            // empty, so local_path is empty and the image is downloaded.
                            StringBuilder localImgPath = new StringBuilder();
                            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                            {
                                var values = floorSetting["LocalImgPath"] as List<object>;
                                if (values != null)
                                {
                                    // Builds the folder from the LocalImgPath list. The first item
                                    // is a drive letter followed by ":\", middle items are each
                                    // followed by "\", and the last item is added bare. For
                                    // example, ["C", "maps", "floor1"] gives C:\maps\floor1.
                                    for (int i = 0, iLen = values.Count; i < iLen; i++)
                                    {
                                        if (i == 0)
                                        {
                                            string disk_name = Convert.ToString(values[i]).Trim();
                                            if (disk_name != null && !disk_name.Equals(""))
                                            {
                                                localImgPath.Append(disk_name).Append(":\\");
                                            }
                                        }
                                        else if (i == iLen - 1)
                                        {
                                            localImgPath.Append(values[i]);
                                        }
                                        else
                                        {
                                            localImgPath.Append(values[i]).Append('\\');
                                        }
                                    }
                                }
                            }

                            // local_path is set only when LocalImgFile is present too. Without it,
                            // the folder alone is ignored and the URL is used.
                            if (floorSetting.ContainsKey("LocalImgFile"))
                            {
                                local_path = localImgPath.ToString();
                                local_file = Convert.ToString(floorSetting["LocalImgFile"]);
                            }
                        }
                    }
                }
                catch
                {
                }

                // The file name is appended to the folder as it is, with no separator added
                // between them. A read failure sets the bytes to null so that the fallback image
                // is used.
                if (local_path != null && !local_path.Trim().Equals(""))
                {
                    try
                    {
                        image_bytes = File.ReadAllBytes(local_path + local_file);
                    }
                    catch
                    {
                        image_bytes = null;
                    }
                }
                else
                {
                    // Downloads from the row's url_path followed directly by its file_name. Any
                    // failure leaves the bytes null.
                    HttpClient client = new HttpClient();
                    try
                    { 
                        image_bytes = await client.GetByteArrayAsync((string)data["url_path"] + (string)data["file_name"]);
                    }
                    catch
                    {
                        image_bytes = null;
                    }
                }

                if (image_bytes == null)
                {
                    // The fallback makes image_bytes non-null whenever this read succeeds, so the
                    // check below mainly guards the decode path.
                    image_bytes = File.ReadAllBytes(_mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + @"\" + "Transparent.png");
                }

                if (image_bytes != null)
                {
                    //-- 배경 이미지
                    System.Windows.Media.ImageBrush? img = null;

                    // Decoding from a MemoryStream over the bytes. If the bytes are not a valid
                    // image, img stays null and nothing further happens.
                    try
                    {
                        BitmapImage bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource = new MemoryStream(image_bytes);
                        bitmapImage.EndInit();
                        img = new System.Windows.Media.ImageBrush(bitmapImage)
                        {
                            Stretch = Stretch.Uniform
                        };
                    }
                    catch (Exception)
                    {
                    }

                    if (img != null)
                    {
                        // All three lookups must return a record. Otherwise no page is opened.
                        var siteDataObject = await selectQuery_Postgre.GetSiteDataAsync(site_id);
                        var buildingDataObject = await selectQuery_Postgre.GetBuildingDataAsync(building_id);
                        var floorDataObject = await selectQuery_Postgre.GetFloorDataAsync(floor_id, site_id);

                        if (siteDataObject != null && buildingDataObject != null && floorDataObject != null)
                        {
                            var totalPage = new MonitoringPage_Total();
                            // The view model gets the floor id, floor name and background brush in
                            // its constructor. The ids, uris, display names, icon size and device
                            // info are set on it afterwards.
                            MonitoringPageViewModel_Total filterVM = new MonitoringPageViewModel_Total(_mainWindowViewModel, totalPage, floorDataObject.id, AreaLevel.Floor, floorDataObject.name, img);

                            filterVM.site_id = siteDataObject.id;
                            filterVM.building_id = buildingDataObject.id;
                            filterVM.floor_id = floorDataObject.id;

                            filterVM.site_uri = siteDataObject.uri;
                            filterVM.building_uri = buildingDataObject.uri;
                            filterVM.floor_uri = floorDataObject.uri;

                            filterVM.SITE_NAME = siteDataObject.name;
                            filterVM.BUILDING_NAME = buildingDataObject.name;
                            filterVM.FLOOR_NAME = floorDataObject.name;
                            filterVM.IconSizeValue = floorDataObject.icon_size;
                            filterVM.deviceInfoText = floorDataObject.device_info;
                            // Called only after every field above has been assigned.
                            filterVM.PageInitMonitoring();
                            // The new page and view model replace the ones held by the home view
                            // model, and the page is placed in the home frame. Only then is the
                            // main frame switched to the home page.
                            _mainWindowViewModel.homePageViewModel_Total.monitoringPage_Total = totalPage;
                            _mainWindowViewModel.homePageViewModel_Total.monitoringPage_Total.DataContext = filterVM;
                            _mainWindowViewModel.homePageViewModel_Total.monitoringPageViewModel_Total = filterVM;
                            _mainWindowViewModel.homePageViewModel_Total.TotalHomeFrameContent = totalPage;
                            
                            _mainWindowViewModel.FramePage = _mainWindowViewModel.homePage_Total;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts a new search from page 1 with the button numbers reset to 1–5. The current sort
        /// key and direction are kept.
        /// </summary>
        private async void Search()
        {
            _currentPage = 1;
            InitializePageButtons();
            await LoadDataAsync();
        }

        /// <summary>
        /// Clears every filter and returns the sort to the default create_date order before loading
        /// page 1.
        /// </summary>
        private async void SearchReset()
        {
            SearchClear();
            _isAscending_flag = true;
            _orderByflagIndex = 0;
            _currentPage = 1;
            InitializePageButtons();
            await LoadDataAsync();
        }

        /// <summary>
        /// TxtStatus is not cleared here. It follows from the two check boxes, which are reset, the
        /// next time StatusRefresh runs.
        /// </summary>
        private void SearchClear()
        {
            TxtMac = "";
            TxtName = "";
            TxtType = "";
            TxtIpAddr = "";
            IsCheck_NormalStatus = false;
            IsCheck_DropStatus = false;
        }

        /// <summary>
        /// Puts the pager back to 1–5 with button 1 checked. Visibility is left for
        /// UpdatePageButtons to set after the load.
        /// </summary>
        private void InitializePageButtons()
        {
            NumPageBtn1 = "1";
            NumPageBtn2 = "2";
            NumPageBtn3 = "3";
            NumPageBtn4 = "4";
            NumPageBtn5 = "5";
            IsCheckPageBtn1 = true;
        }

        /// <summary>
        /// Direction -1 moves the check one button to the left. Direction 1 moves it one button to
        /// the right. At an edge it renumbers all five buttons so that page_index sits on the edge
        /// button. The first true flag, in the order tested, decides the move.
        /// </summary>
        private void AdjustPageButtons(int page_index, int direction)
        {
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
                    PreShiftPageNumbers(page_index);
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
                    NextShiftPageNumbers(page_index);
                }
            }
        }

        /// <summary>
        /// Puts page_index on button 5 and the four pages before it on buttons 1–4. For example,
        /// going back to page 5 from page 6 on button 1 shows 1–5 with button 5 checked.
        /// </summary>
        private void PreShiftPageNumbers(int page_index)
        {
            NumPageBtn5 = page_index.ToString();
            NumPageBtn4 = (page_index - 1).ToString();
            NumPageBtn3 = (page_index - 2).ToString();
            NumPageBtn2 = (page_index - 3).ToString();
            NumPageBtn1 = (page_index - 4).ToString();
            IsCheckPageBtn5 = true;
        }

        /// <summary>
        /// Puts page_index on button 1 and the next four pages after it. For example, moving to
        /// page 6 from page 5 on button 5 shows 6–10 with button 1 checked.
        /// </summary>
        private void NextShiftPageNumbers(int page_index)
        {
            NumPageBtn1 = page_index.ToString();
            NumPageBtn2 = (page_index + 1).ToString();
            NumPageBtn3 = (page_index + 2).ToString();
            NumPageBtn4 = (page_index + 3).ToString();
            NumPageBtn5 = (page_index + 4).ToString();
            IsCheckPageBtn1 = true;
        }

        /// <summary>
        /// Guards the Convert.ToInt32(Total) calls in the pager. Convert.ToInt32 would throw on a
        /// string that does not parse.
        /// </summary>
        private bool IsValidInteger(string input)
        {
            return int.TryParse(input, out _);
        }

        private async Task LoadDataAsync()
        {
            // If a load is already running, this request waits for it and then runs, so a page
            // change made mid-load refreshes the list after it.
            await _semaphore.WaitAsync();

            try
            {
                // Cancel the previous task
                _cancellationTokenSource.Cancel();
                // A fresh source for this run. The earlier source is cancelled first, and its
                // token is no longer read once its run has passed the semaphore.
                _cancellationTokenSource = new CancellationTokenSource();
                var token = _cancellationTokenSource.Token;


                List<ObservableDictionary> gatewayDataObjectList = null;
                // Must run before the switch, because every query reads TxtStatus.
                StatusRefresh();
                // Uses the same header-to-column mapping as ColumnHeader_Click. Index 0 or any
                // unknown index orders by create_date ascending.
                switch (_orderByflagIndex)
                {
                    case 1:
                        gatewayDataObjectList = await selectQuery_Postgre.GetFireGatewayDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr, _currentPage, _recordsPerPage, nameof(GatewayDataModel.mac), _isAscending_flag);
                        break;
                    case 2:
                        gatewayDataObjectList = await selectQuery_Postgre.GetFireGatewayDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr, _currentPage, _recordsPerPage, nameof(GatewayDataModel.name), _isAscending_flag);
                        break;
                    case 3:
                        gatewayDataObjectList = await selectQuery_Postgre.GetFireGatewayDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr, _currentPage, _recordsPerPage, nameof(GatewayDataModel.type), _isAscending_flag);
                        break;
                    case 4:
                        gatewayDataObjectList = await selectQuery_Postgre.GetFireGatewayDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr, _currentPage, _recordsPerPage, nameof(GatewayDataModel.site_name), _isAscending_flag);
                        break;
                    case 5:
                        gatewayDataObjectList = await selectQuery_Postgre.GetFireGatewayDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr, _currentPage, _recordsPerPage, nameof(GatewayDataModel.building_name), _isAscending_flag);
                        break;
                    case 6:
                        gatewayDataObjectList = await selectQuery_Postgre.GetFireGatewayDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr, _currentPage, _recordsPerPage, nameof(GatewayDataModel.floor_name), _isAscending_flag);
                        break;
                    case 7:
                        gatewayDataObjectList = await selectQuery_Postgre.GetFireGatewayDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr, _currentPage, _recordsPerPage, nameof(GatewayDataModel.status), _isAscending_flag);
                        break;
                    case 8:
                        gatewayDataObjectList = await selectQuery_Postgre.GetFireGatewayDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr, _currentPage, _recordsPerPage, nameof(GatewayDataModel.ip_addr), _isAscending_flag);
                        break;
                    default:
                        gatewayDataObjectList = await selectQuery_Postgre.GetFireGatewayDataListAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr, _currentPage, _recordsPerPage, nameof(GatewayDataModel.create_date), true);
                        break;
                }

                // The count uses the same filters as the list but no paging, so Total is the
                // number of matching records across all pages.
                Total = (await selectQuery_Postgre.GetFireGatewayDataCountAsync(_mainWindowViewModel.user, TxtMac, TxtName, TxtType, TxtStatus, TxtIpAddr)).ToString();

                int count_list1 = gatewayDataObjectList.Count;
                int begin_page_num = (int)(_currentPage - 1);
                for (int i = 0; i < count_list1; i++)
                {
                    // Row numbers continue across pages. For example, page 2 numbers its rows 16
                    // to 30.
                    gatewayDataObjectList[i]["no"] = begin_page_num * _recordsPerPage + (i + 1);
                }

                // Skips the display when the token was cancelled during the queries.
                if (token.IsCancellationRequested) return;

                Devices.Clear();
                //-- UI 스레드에서 Devices에 접근 시도(앱 UI를 생성한 스레드)
                await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (var device in gatewayDataObjectList)
                    {
                        Devices.Add(device);
                    }
                }));
                // Runs after the rows are shown, so the pager reflects the Total just fetched. On
                // an exception this is skipped and the pager stays as it was.
                UpdatePageButtons(_currentPage);
            }
            catch (TaskCanceledException)
            {
                // 이전 작업 취소
            }
            catch (Exception)
            {
                // 예외 처리
            }
            finally
            {
                // Released in every case, including early return and exceptions. Otherwise the
                // next load would wait forever.
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Shows only the buttons that fall within the real page count. When the current page is in
        /// a final group of fewer than five pages, it also renumbers the buttons to start that
        /// group and checks the matching one. Otherwise the numbers and checks set by the
        /// navigation methods are left alone. An unparsable Total, or a Total below 1, changes
        /// nothing.
        /// </summary>
        private void UpdatePageButtons(long currentPage)
        {
            if (!int.TryParse(Total, out int totalRecords) || totalRecords < 1)
            {
                return;
            }

            // Ceiling division by the page size. For example, (100 + 14) / 15 gives 7 pages.
            int maxPages = (totalRecords + Convert.ToInt32(_recordsPerPage.ToString()) - 1) / Convert.ToInt32(_recordsPerPage.ToString());

            // Clamps the page into the range 1 to maxPages. This only affects the local copy used
            // for the button layout, not _currentPage.
            if (currentPage < 1) currentPage = 1;
            if (currentPage > maxPages) currentPage = maxPages;

            int startPage = 1;
            // The last full group of five ends at maxPages minus maxPages % 5. For example, with 7
            // pages the tail group starts after page 5. Page 6 or 7 then gives startPage 6, so the
            // buttons show 6–10 and only 6 and 7 are visible. When maxPages is a multiple of five,
            // the condition is never true after clamping.
            if (currentPage > (maxPages - maxPages % 5))
            {
                int remainder = maxPages % 5;
                if (remainder == 1)
                {
                    startPage = maxPages;
                }
                else if (remainder == 2)
                {
                    startPage = maxPages - 1;
                }
                else if (remainder == 3)
                {
                    startPage = maxPages - 2;
                }
                else if (remainder == 4)
                {
                    startPage = maxPages - 3;
                }

                IsCheckPageBtn1 = currentPage == startPage;
                IsCheckPageBtn2 = currentPage == startPage + 1;
                IsCheckPageBtn3 = currentPage == startPage + 2;
                IsCheckPageBtn4 = currentPage == startPage + 3;
                IsCheckPageBtn5 = currentPage == startPage + 4;

                NumPageBtn1 = startPage.ToString();
                NumPageBtn2 = (startPage + 1).ToString();
                NumPageBtn3 = (startPage + 2).ToString();
                NumPageBtn4 = (startPage + 3).ToString();
                NumPageBtn5 = (startPage + 4).ToString();
            }

            // Outside the tail branch, startPage stays 1, so these tests only compare pages 1 to 5
            // against maxPages, whatever numbers the buttons currently show.
            VISI_PageBtn1 = startPage <= maxPages ? Visibility.Visible : Visibility.Collapsed;
            VISI_PageBtn2 = startPage + 1 <= maxPages ? Visibility.Visible : Visibility.Collapsed;
            VISI_PageBtn3 = startPage + 2 <= maxPages ? Visibility.Visible : Visibility.Collapsed;
            VISI_PageBtn4 = startPage + 3 <= maxPages ? Visibility.Visible : Visibility.Collapsed;
            VISI_PageBtn5 = startPage + 4 <= maxPages ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The status filter comes from the two check boxes. Normal gives "0" and takes precedence,
        /// Drop gives "99", and neither gives an empty string.
        /// </summary>
        private void StatusRefresh()
        {
            if (IsCheck_NormalStatus == true) TxtStatus = "0";
            else if (IsCheck_DropStatus == true) TxtStatus = "99";
            else TxtStatus = "";
        }

        // Gateway list columns; only their names are used, as ORDER BY columns through nameof.
        private class GatewayDataModel
        {
            public uint mac { get; set; }
            public string name { get; set; }
            public string type { get; set; }
            public string site_name { get; set; }
            public string building_name { get; set; }
            public string floor_name { get; set; }
            public int status { get; set; }
            public string ip_addr { get; set; }
            /// <summary>
            /// The default sort column, always ascending, used when no header has been chosen.
            /// </summary>
            public string create_date { get; set; }
        }
    }
}
