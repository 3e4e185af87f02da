/*
 * Lets the user link one sensor, identified by its mac, to a CCTV on the sensor's floor, or remove
 * that link. The CCTV list is read from PostgreSQL whenever the window loads, a search runs or the
 * sort column changes. Each read uses the name filter in TxtNameSearch and the ordering fragment
 * held in sortQuery. Mapping and unmapping write to the database first. Only when rows were
 * affected is the result mirrored into the SOLDERASensorDataObject passed in, so whoever holds
 * that object sees the change without reloading.
 */
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Pages.Settings;
using BraveTor.Views.Windows;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace BraveTor.ViewModels.Windows
{
    internal class CCTVMappingWindowViewModel : NotifyPropertyChanged
    {
        private string _Title;
        private ObservableCollection<CCTVDataObject> _cctvs = new ObservableCollection<CCTVDataObject>();
        private CCTVDataObject _selectedCCTV;

        private int _total;
        private string _TxtMappingCCTV = "";
        private string _txtNameSearch = "";

        private bool _isEnabledMappingCCTV;
        private int _listOrderColumnIndex;

        /// <summary>
        /// One direction flag per column. At most the column clicked last is true, so the first
        /// click on a different column always sorts ascending.
        /// </summary>
        private bool _isAscending_NameColumn;
        private bool _isAscending_IPColumn;
        private bool _isAscending_PortColumn;
        private bool _isAscending_ChannelColumn;
        private bool _isAscending_CompanyColumn;


        internal MainWindowViewModel _mainWindowViewModel;
        private SettingCCTVViewModel_DeviceMapping _settingCCTVViewModel_DeviceMapping;
        private CCTVMappingWindow _cctvMappingWindow;

        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
        private DeleteQuery_Postgre deleteQuery_Postgre = new DeleteQuery_Postgre();

        private SOLDERASensorDataObject _sensorData;
        /// <summary>
        /// Empty until a column header is clicked, so the first load uses whatever default order
        /// the select query applies. Afterwards it holds a fragment such as " name asc, ", passed
        /// as is to GetCCTVDataListAsync.
        /// </summary>
        private string sortQuery = "";

        public string Title { get => _Title; set { if (_Title != value) { _Title = value; OnPropertyChanged(nameof(Title)); } } }
        public ObservableCollection<CCTVDataObject> CCTVs { get => _cctvs; set { if (_cctvs != value) { _cctvs = value; OnPropertyChanged(nameof(CCTVs)); } } }
        public CCTVDataObject SelectedCCTV { get => _selectedCCTV; set { if (_selectedCCTV != value) { _selectedCCTV = value; OnPropertyChanged(nameof(SelectedCCTV)); } } }
        public int Total { get => _total; set { _total = value; OnPropertyChanged(nameof(Total)); } }
        public string TxtMappingCCTV { get => _TxtMappingCCTV; set { _TxtMappingCCTV = value; OnPropertyChanged(nameof(TxtMappingCCTV)); } }
        public string TxtNameSearch { get => _txtNameSearch; set { _txtNameSearch = value; OnPropertyChanged(nameof(TxtNameSearch)); } }
        public bool isEnabledMappingCCTV { get => _isEnabledMappingCCTV; set { _isEnabledMappingCCTV = value; OnPropertyChanged(nameof(isEnabledMappingCCTV)); } }
        public ICommand SearchCommand { get; set; }
        public ICommand SearchResetCommand { get; set; }
        public ICommand RemoveMappingCommand { get; set; }
        public ICommand CCTVChangedCommand { get; set; }
        public ICommand ListOrderChangeCommand { get; set; }

        public CCTVMappingWindowViewModel(SettingCCTVViewModel_DeviceMapping settingCCTVViewModel_DeviceMapping, CCTVMappingWindow cctvMappingWindow, SOLDERASensorDataObject sensorData)
        {
            _mainWindowViewModel = settingCCTVViewModel_DeviceMapping._mainWindowViewModel;

            _settingCCTVViewModel_DeviceMapping = settingCCTVViewModel_DeviceMapping;
            _cctvMappingWindow = cctvMappingWindow;
            _sensorData = sensorData;

            SearchCommand = new RelayCommand(CmdSearch);
            SearchResetCommand = new RelayCommand(CmdSearchReset);
            RemoveMappingCommand = new RelayCommand(CmdRemoveMapping);
            CCTVChangedCommand = new RelayCommand(CmdCCTVChanged);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);

            Title = "디바이스 - CCTV 매핑 (" + sensorData.name + ")";
            TxtMappingCCTV = sensorData.mapping_cctv_name;
            // The remove-mapping control is enabled only when the sensor already carries a mapped
            // CCTV name.
            isEnabledMappingCCTV = TxtMappingCCTV != "" ? true : false;

            // The list is fetched on Loaded rather than here, so the constructor does no database
            // work.
            _cctvMappingWindow.Loaded += _cctvMappingWindow_Loaded;
        }

        private void _cctvMappingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            GetCCTVs();
        }

        private void CmdSearch()
        {
            GetCCTVs();
        }

        private void CmdSearchReset()
        {
            // Clears the filter before reloading, so every CCTV on the floor returns in the
            // current sort order.
            TxtNameSearch = "";
            GetCCTVs();
        }

        private async void CmdRemoveMapping()
        {
            // Deletes the mapping by the sensor's mac. A positive count means at least one row
            // changed.
            int ResultQuery = await deleteQuery_Postgre.DeleteCCTVMapping(_sensorData.mac);
            if (ResultQuery > 0)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("알림", "CCTV 매핑을 해제했습니다.", "");
                messageBoxWindow.ShowDialog();

                TxtMappingCCTV = "";
                isEnabledMappingCCTV = false;
                // Mirrors the removal into the shared sensor object: id 0 with empty name and IP
                // stands for no mapping.
                _sensorData.mapping_cctv_id = 0;
                _sensorData.mapping_cctv_name = "";
                _sensorData.mapping_cctv_ip = "";
            }
            else
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("실패", "CCTV 해제을 실패하였습니다.", "다시 시도해주세요.");
                messageBoxWindow.ShowDialog();
            }
        }

        private async void CmdCCTVChanged()
        {
            // Does nothing when no CCTV is selected, including after the resets below set
            // SelectedCCTV to null.
            if (SelectedCCTV != null)
            {
                string selectedCCTVName = SelectedCCTV.name;
                MessageBoxYesNoWindow messageBoxYesNoWindow = new MessageBoxYesNoWindow("", "'" + SelectedCCTV.name + "' CCTV를 매핑하시겠습니까?", "");
                if (messageBoxYesNoWindow.ShowDialog() == true)
                {
                    // Maps the sensor's mac to the chosen CCTV id. Only a positive affected-row
                    // count counts as success.
                    int ResultQuery = await updateQuery_Postgre.UpdateCCTVMapping(_sensorData.mac, SelectedCCTV.id);
                    if (ResultQuery > 0)
                    {
                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow("알림", "CCTV 매핑을 완료하였습니다.", "");
                        messageBoxWindow.ShowDialog();

                        // Copies id, name and IP into the caller's sensor object, then closes.
                        // TxtMappingCCTV is left as it was because the window is going away.
                        _sensorData.mapping_cctv_id = SelectedCCTV.id;
                        _sensorData.mapping_cctv_name = SelectedCCTV.name;
                        _sensorData.mapping_cctv_ip = SelectedCCTV.ip;
                        _cctvMappingWindow.Close();

                    }
                    else
                    {
                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow("실패", "CCTV 매핑을 실패하였습니다.", "다시 시도해주세요.");
                        messageBoxWindow.ShowDialog();
                        // Clears the selection after a failed write; the same happens below when
                        // the prompt is declined.
                        SelectedCCTV = null;
                    }
                }
                else
                {
                    SelectedCCTV = null;
                }
            }
        }

        private async void GetCCTVs()
        {
            // Cleared before the await, so the grid empties at once while the query runs. Rows are
            // then rebuilt from the results.
            CCTVs.Clear();
            var cctvList = await selectQuery_Postgre.GetCCTVDataListAsync(_sensorData.floor_id, TxtNameSearch, sortQuery);
            foreach (CCTVDataObject cctv in cctvList)
            {
                // SequenceNum is the 1-based position in result order: the first CCTV gets 1 and
                // the third gets 3. Only these columns are copied into a fresh object.
                var data = new CCTVDataObject()
                {
                    SequenceNum = CCTVs.Count() + 1,
                    id = cctv.id,
                    name = cctv.name,
                    ip = cctv.ip,
                    port = cctv.port,
                    channel = cctv.channel,
                    company = cctv.company
                };
                CCTVs.Add(data);
            }
            // Set after the loop, so it equals the number of rows just added; an empty result
            // gives 0.
            Total = CCTVs.Count;
        }

        private void CmdListOrderChange(string parameter)
        {
            // The parameter is the column number from the view: 1 name, 2 IP, 3 port, 4 channel, 5
            // company. Convert.ToInt32 turns a null parameter into 0. Any value outside 1–5 keeps
            // the previous sortQuery but still reloads.
            int SortColumn = Convert.ToInt32(parameter);
            _listOrderColumnIndex = SortColumn;
            switch (SortColumn)
            {
                case 1:     // 이름으로 정렬
                    // Repeated clicks alternate. The first click on the name column gives " name
                    // asc, ", the second " name desc, " and the third ascending again.
                    if (_isAscending_NameColumn) { _isAscending_NameColumn = false; sortQuery = " name" + " desc, "; }
                    else { _isAscending_NameColumn = true; sortQuery = " name" + " asc, "; }

                    // Resetting the other flags means that returning to a column after clicking
                    // another starts again at ascending.
                    _isAscending_IPColumn = false;
                    _isAscending_PortColumn = false;
                    _isAscending_ChannelColumn = false;
                    _isAscending_CompanyColumn = false;

                    break;
                case 2:     // IP로 정렬
                    if (_isAscending_IPColumn) { _isAscending_IPColumn = false; sortQuery = " ip" + " desc, "; }
                    else { _isAscending_IPColumn = true; sortQuery = " ip" + " asc, "; }

                    _isAscending_NameColumn = false;
                    _isAscending_PortColumn = false;
                    _isAscending_ChannelColumn = false;
                    _isAscending_CompanyColumn = false;

                    break;
                case 3:     // PORT로 정렬
                    if (_isAscending_PortColumn) { _isAscending_PortColumn = false; sortQuery = " port" + " desc, "; }
                    else { _isAscending_PortColumn = true; sortQuery = " port" + " asc, "; }

                    _isAscending_NameColumn = false;
                    _isAscending_IPColumn = false;
                    _isAscending_ChannelColumn = false;
                    _isAscending_CompanyColumn = false;

                    break;
                case 4:     // 채널로 정렬
                    if (_isAscending_ChannelColumn) { _isAscending_ChannelColumn = false; sortQuery = " channel" + " desc, "; }
                    else { _isAscending_ChannelColumn = true; sortQuery = " channel" + " asc, "; }

                    _isAscending_NameColumn = false;
                    _isAscending_IPColumn = false;
                    _isAscending_PortColumn = false;
                    _isAscending_CompanyColumn = false;

                    break;

                case 5:     // 데이터보관장소 사업자명으로 정렬
                    if (_isAscending_CompanyColumn) { _isAscending_CompanyColumn = false; sortQuery = " company" + " desc, "; }
                    else { _isAscending_CompanyColumn = true; sortQuery = " company" + " asc, "; }

                    _isAscending_NameColumn = false;
                    _isAscending_IPColumn = false;
                    _isAscending_PortColumn = false;
                    _isAscending_ChannelColumn = false;

                    break;
            }
            // Reloads from the database so the new order is applied together with the current name
            // filter.
            GetCCTVs();
        }
    }
}
