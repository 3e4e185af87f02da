/*
 * Backs the dialog that links one employee to one tag. On window load it fetches the tag list,
 * filtered by the search text, from a Postgres select helper. Picking a tag asks for confirmation
 * and writes the mapping to the employee's row in `ds_employee`. The remove command clears that
 * employee's mapping instead. Column-header clicks re-sort the loaded list in memory. When the
 * window closes, the parent employee settings view model reloads its employee list so the grid
 * there shows the new mapping.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using BraveTor.Commons;
using BraveTor.Connections;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Pages.Settings;
using BraveTor.Views.Windows;

namespace BraveTor.ViewModels.Windows
{
    internal class TagEmployeeMappingWindowViewModel : NotifyPropertyChanged
    {
        private string _Title;
        /// <summary>
        /// Replaced wholesale by both `GetDevices` and `SortDeviceTableData` rather than edited in
        /// place, so the `Devices` setter's change notification is what refreshes the bound list.
        /// </summary>
        private ObservableCollection<TagUserListDataObject> _devices = new ObservableCollection<TagUserListDataObject>();
        private TagUserListDataObject _selectedDevice;
        private int _total;
        /// <summary>
        /// Holds the MAC of the tag currently mapped to this employee. It is seeded from the
        /// employee object in the constructor and cleared after a successful unmapping.
        /// </summary>
        private string _txtMappingTagMac = "";
        private string _txtMacAndNameSearch = "";
        private bool _isEnabledMappingTag = false;

        /// <summary>
        /// Remembers the last clicked column. It is updated on every click, including for indices
        /// no sort case handles.
        /// </summary>
        private int _listOrderColumnIndex;
        /// <summary>
        /// Only one of these flags is meaningful at a time, because clicking a column resets every
        /// other flag to false. The Num flag starts true, so the first click on column 0 flips it
        /// and sorts descending. The first click on any other column sorts ascending. For example:
        /// click 0 gives descending, then click 1 gives ascending by MAC, then click 0 again gives
        /// ascending by number, because its flag was reset to false.
        /// </summary>
        private bool _isAscending_NumColumn = true;
        private bool _isAscending_MacColumn;
        private bool _isAscending_NameColumn;
        private bool _isAscending_TypeColumn;
        private bool _isAscending_MappingYNColumn;
        private bool _isAscending_MappingWorkerTypeColumn;
        private bool _isAscending_MappingWorkerColumn;

        /// <summary>
        /// Taken from the parent employee view model. Only its `user.id` is read here, as the
        /// `update_user` value in both SQL statements.
        /// </summary>
        internal MainWindowViewModel _mainWindowViewModel;
        private SettingTagViewModel_Employee _settingTagViewModel_Employee;
        private TagEmployeeMappingWindow _tagEmployeeMappingWindow;
        private TagSettingEmployeeDataObject _tagSettingEmployeeDataObject;

        /// <summary>
        /// Only used by `GetDevices` to load the tag list.
        /// </summary>
        SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();

        public string Title
        {
            get => _Title;
            set
            {
                if (_Title != value)
                {
                    _Title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }
        public ObservableCollection<TagUserListDataObject> Devices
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
        public TagUserListDataObject SelectedDevice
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
        /// <summary>
        /// Raises a change notification on every assignment, even when the count is unchanged.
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

        public string TxtMappingTagMac
        {
            get => _txtMappingTagMac;
            set
            {
                _txtMappingTagMac = value;
                OnPropertyChanged(nameof(TxtMappingTagMac));
            }
        }
        public string TxtMacAndNameSearch
        {
            get => _txtMacAndNameSearch;
            set
            {
                _txtMacAndNameSearch = value;
                OnPropertyChanged(nameof(TxtMacAndNameSearch));
            }
        }

        /// <summary>
        /// Reflects whether the employee currently has a tag mapped. It is set in the constructor
        /// and turned off after a successful removal.
        /// </summary>
        public bool isEnabledMappingTag
        {
            get => _isEnabledMappingTag;
            set
            {
                _isEnabledMappingTag = value;
                OnPropertyChanged(nameof(isEnabledMappingTag));
            }
        }


        public ICommand SearchCommand { get; set; }
        public ICommand SearchResetCommand { get; set; }
        public ICommand RemoveMappingCommand { get; set; }
        public ICommand DeviceChangedCommand { get; set; }
        public ICommand ListOrderChangeCommand { get; set; }


        /// <summary>
        /// Needs the parent view model both for the main window view model and to refresh the
        /// parent list on close. The data object supplies the employee name, current tag and row ID
        /// used throughout. Data is loaded on the window's `Loaded` event, not here, so the
        /// constructor performs no query.
        /// </summary>
        public TagEmployeeMappingWindowViewModel(SettingTagViewModel_Employee settingTagViewModel_Employee, TagEmployeeMappingWindow tagEmployeeMappingWindow, TagSettingEmployeeDataObject tagSettingEmployeeDataObject)
        {
            _mainWindowViewModel = settingTagViewModel_Employee._mainWindowViewModel;
            _settingTagViewModel_Employee = settingTagViewModel_Employee;
            _tagEmployeeMappingWindow = tagEmployeeMappingWindow;
            _tagSettingEmployeeDataObject = tagSettingEmployeeDataObject;

            SearchCommand = new RelayCommand(CmdSearch);
            SearchResetCommand = new RelayCommand(CmdSearchReset);
            RemoveMappingCommand = new RelayCommand(CmdRemoveMapping);
            DeviceChangedCommand = new RelayCommand(CmdDeviceChanged);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);

            Title = "TAG - 직원 매핑 (" + _tagSettingEmployeeDataObject.EmployeeName + ")";
            TxtMappingTagMac = _tagSettingEmployeeDataObject.MappingTag;
            // The removal UI is enabled whenever the current mapping tag is anything other than
            // the empty string.
            isEnabledMappingTag = TxtMappingTagMac != "" ? true : false;

            _tagEmployeeMappingWindow.Loaded += _tagEmployeeMappingWindow_Loaded;
            _tagEmployeeMappingWindow.Closed += _tagEmployeeMappingWindow_Closed;
        }

        /// <summary>
        /// First load of the tag list uses the search text as initialised, an empty string.
        /// </summary>
        private void _tagEmployeeMappingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            GetDevices();
        }
        /// <summary>
        /// Runs after both a manual close and the automatic close that follows a successful
        /// mapping, so the parent list always reloads after this dialog ends.
        /// </summary>
        private async void _tagEmployeeMappingWindow_Closed(object sender, EventArgs e)
        {
            await _settingTagViewModel_Employee.GetEmployees();
        }

        private void CmdSearch()
        {
            GetDevices();
        }
        /// <summary>
        /// Clears the filter before reloading, so the full list comes back.
        /// </summary>
        private void CmdSearchReset()
        {
            TxtMacAndNameSearch = "";
            GetDevices();
        }
        /// <summary>
        /// Treats a positive result from `DeleteMapping` as success. On success it clears the local
        /// tag text, disables removal and reloads the list so the freed tag appears as unmapped.
        /// Any result of zero or below only shows the failure message and leaves state untouched.
        /// </summary>
        private async void CmdRemoveMapping()
        {
            int result = await DeleteMapping();
            if (result > 0)
            {
                MessageBoxWindow window = new MessageBoxWindow("알림", "태그 매핑을 해제했습니다.", "");
                window.ShowDialog();

                TxtMappingTagMac = "";
                isEnabledMappingTag = false;

                GetDevices();
            }
            else
            {
                MessageBoxWindow window = new MessageBoxWindow("실패", "매핑 해제을 실패하였습니다.", "다시 시도해주세요.");
                window.ShowDialog();
            }
        }
        /// <summary>
        /// Does nothing when the selection is null, which also covers the cases below that clear
        /// the selection themselves. The already-mapped check runs after the confirmation dialog,
        /// so the user confirms first and is only then told the tag is taken.
        /// </summary>
        private async void CmdDeviceChanged()
        {
            if (SelectedDevice != null)
            {
                MessageBoxYesNoWindow window = new MessageBoxYesNoWindow("", "'" + SelectedDevice.TagName + "' 태그를 매핑하시겠습니까?", "");
                if (window.ShowDialog() == true)
                {
                    // Refuses tags already mapped to someone, so one tag is not written to two
                    // employees from this dialog. The selection is cleared so the same row can be
                    // clicked again.
                    if(SelectedDevice.MappingYN == true)
                    {
                        MessageBoxWindow MessageBoxWindow = new MessageBoxWindow("실패", "이미 매핑중인 태그입니다.", "");
                        MessageBoxWindow.ShowDialog();
                        SelectedDevice = null;
                        return;
                    }
                    // Writes the mapping only after the user confirmed and the tag was not already
                    // mapped.
                    int result = await UpdateMapping();
                    if (result > 0)
                    {
                        MessageBoxWindow MessageBoxWindow = new MessageBoxWindow("알림", "태그 매핑을 완료하였습니다.", "");
                        MessageBoxWindow.ShowDialog();

                        // Closing the window fires the `Closed` handler, which reloads the parent
                        // employee list; the tag list here is not reloaded.
                        _tagEmployeeMappingWindow.Close();
                    }
                    else
                    {
                        MessageBoxWindow MessageBoxWindow = new MessageBoxWindow("실패", "태그 매핑을 실패하였습니다.", "다시 시도해주세요.");
                        MessageBoxWindow.ShowDialog();

                        SelectedDevice = null;
                    }
                }
                else
                {
                    // Cancelling the confirmation clears the selection so nothing stays
                    // highlighted as if it were mapped.
                    SelectedDevice = null;
                    return;
                }
            }
        }


        /// <summary>
        /// This method is async void, so callers do not wait for it and cannot catch its
        /// exceptions. `Total` is set only after the query returns, from the new collection's
        /// count.
        /// </summary>
        private async void GetDevices()
        {
            Devices = await selectQuery_Postgre.GetTagEmployeeMappingDataListAsync(TxtMacAndNameSearch);
            Total = Devices.Count;
        }
        /// <summary>
        /// Converts the value to text and doubles each single quote so it can sit inside a quoted
        /// SQL literal. A null value becomes an empty string. For example, `O'Neil` becomes
        /// `O''Neil`.
        /// </summary>
        private static string EscapeSqlText(object value)
        {
            return (Convert.ToString(value) ?? "").Replace("'", "''");
        }
        /// <summary>
        /// Builds a single UPDATE that marks the employee as mapped, stores the selected tag's MAC
        /// and stamps the update time and user. The employee ID goes into the WHERE clause
        /// unquoted, from the data object's `ID.ToString()`. It assumes `SelectedDevice` is
        /// non-null, which `CmdDeviceChanged` checks before calling. Callers treat a result above
        /// zero as success.
        /// </summary>
        private async Task<int> UpdateMapping()
        {
            string updateQuery = "";

            updateQuery += "Update ds_employee SET mapping_yn = 'Y', mapping_tag = '" + EscapeSqlText(SelectedDevice.TagMac.ToString()) + "', update_date = NOW(), update_user = '" + EscapeSqlText(_mainWindowViewModel.user.id) + "' WHERE id = " + _tagSettingEmployeeDataObject.ID.ToString() + "; ";

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(updateQuery);
        }
        /// <summary>
        /// Mirror of `UpdateMapping` for the same employee row: it sets the flag to 'N' and
        /// `mapping_tag` to SQL NULL, and stamps the update time and user.
        /// </summary>
        private async Task<int> DeleteMapping()
        {
            string updateQuery = "";

            updateQuery += "Update ds_employee SET mapping_yn = 'N', mapping_tag = null, update_date = NOW(), update_user = '" + EscapeSqlText(_mainWindowViewModel.user.id) + "' WHERE id = " + _tagSettingEmployeeDataObject.ID.ToString() + "; ";

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(updateQuery);
        }
        /// <summary>
        /// `Convert.ToInt32` returns 0 for a null parameter, so a null click sorts by number.
        /// Non-numeric text throws a format exception. Each case flips its own column's flag,
        /// resets the other six to false, then sorts by that column.
        /// </summary>
        private void CmdListOrderChange(string parameter)
        {
            int columnIndex = Convert.ToInt32(parameter);

            // The comparison has no effect on its own; either way `_listOrderColumnIndex` ends up
            // equal to `columnIndex`.
            if (_listOrderColumnIndex == columnIndex)
            { }
            else
            {
                _listOrderColumnIndex = columnIndex;
            }

            // Indices outside 0 to 6 match no case, so nothing is sorted or reset.
            switch (columnIndex)
            {
                case 0:
                    if (_isAscending_NumColumn == true)
                    {
                        _isAscending_NumColumn = false;
                    }
                    else
                    {
                        _isAscending_NumColumn = true;
                    }
                    _isAscending_MacColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_TypeColumn = false;
                    _isAscending_MappingYNColumn = false;
                    _isAscending_MappingWorkerColumn = false;
                    _isAscending_MappingWorkerTypeColumn = false;
                    SortDeviceTableData(_listOrderColumnIndex, _isAscending_NumColumn); //마우스로 눌렀을때
                    break;
                case 1:
                    if (_isAscending_MacColumn == true)
                    {
                        _isAscending_MacColumn = false;
                    }
                    else
                    {
                        _isAscending_MacColumn = true;
                    }
                    _isAscending_NumColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_TypeColumn = false;
                    _isAscending_MappingYNColumn = false;
                    _isAscending_MappingWorkerColumn = false;
                    _isAscending_MappingWorkerTypeColumn = false;
                    SortDeviceTableData(_listOrderColumnIndex, _isAscending_MacColumn); //마우스로 눌렀을때
                    break;
                case 2:
                    if (_isAscending_NameColumn == true)
                    {
                        _isAscending_NameColumn = false;
                    }
                    else
                    {
                        _isAscending_NameColumn = true;
                    }
                    _isAscending_NumColumn = false;
                    _isAscending_MacColumn = false;
                    _isAscending_TypeColumn = false;
                    _isAscending_MappingYNColumn = false;
                    _isAscending_MappingWorkerColumn = false;
                    _isAscending_MappingWorkerTypeColumn = false;
                    SortDeviceTableData(_listOrderColumnIndex, _isAscending_NameColumn); //마우스로 눌렀을때
                    break;
                case 3:
                    if (_isAscending_TypeColumn == true)
                    {
                        _isAscending_TypeColumn = false;
                    }
                    else
                    {
                        _isAscending_TypeColumn = true;
                    }
                    _isAscending_NumColumn = false;
                    _isAscending_MacColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_MappingYNColumn = false;
                    _isAscending_MappingWorkerColumn = false;
                    _isAscending_MappingWorkerTypeColumn = false;
                    SortDeviceTableData(_listOrderColumnIndex, _isAscending_TypeColumn); //마우스로 눌렀을때
                    break;
                case 4:
                    if (_isAscending_MappingYNColumn == true)
                    {
                        _isAscending_MappingYNColumn = false;
                    }
                    else
                    {
                        _isAscending_MappingYNColumn = true;
                    }
                    _isAscending_NumColumn = false;
                    _isAscending_MacColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_TypeColumn = false;
                    _isAscending_MappingWorkerColumn = false;
                    _isAscending_MappingWorkerTypeColumn = false;
                    SortDeviceTableData(_listOrderColumnIndex, _isAscending_MappingYNColumn); //마우스로 눌렀을때
                    break;
                // Index 5 pairs with the worker-type flag and index 6 with the worker flag. This
                // matches the key order in `SortDeviceTableData`.
                case 5:
                    if (_isAscending_MappingWorkerTypeColumn == true)
                    {
                        _isAscending_MappingWorkerTypeColumn = false;
                    }
                    else
                    {
                        _isAscending_MappingWorkerTypeColumn = true;
                    }
                    _isAscending_NumColumn = false;
                    _isAscending_MacColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_TypeColumn = false;
                    _isAscending_MappingYNColumn = false;
                    _isAscending_MappingWorkerColumn = false;
                    SortDeviceTableData(_listOrderColumnIndex, _isAscending_MappingWorkerTypeColumn); //마우스로 눌렀을때
                    break;
                case 6:
                    if (_isAscending_MappingWorkerColumn == true)
                    {
                        _isAscending_MappingWorkerColumn = false;
                    }
                    else
                    {
                        _isAscending_MappingWorkerColumn = true;
                    }
                    _isAscending_NumColumn = false;
                    _isAscending_MacColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_TypeColumn = false;
                    _isAscending_MappingYNColumn = false;
                    _isAscending_MappingWorkerTypeColumn = false;
                    SortDeviceTableData(_listOrderColumnIndex, _isAscending_MappingWorkerColumn); //마우스로 눌렀을때
                    break;
            }
        }
        /// <summary>
        /// Sorts the currently loaded list only; it issues no new query. A null or empty list is
        /// left as it is.
        /// </summary>
        private void SortDeviceTableData(int sortColumn, bool isAscending)
        {
            if (Devices == null || Devices.Count == 0)
            {
                return;
            }

            IOrderedEnumerable<TagUserListDataObject> sortData;
            // Column indices map to keys as: 0 sequence number, 1 MAC, 2 tag name, 3 type, 4
            // mapped flag, 5 worker type, 6 worker. LINQ `OrderBy` is stable, so rows with equal
            // keys keep their current relative order.
            switch (sortColumn)
            {
                case 0:
                    sortData = isAscending ? Devices.OrderBy(x => x.SequenceNum) : Devices.OrderByDescending(x => x.SequenceNum);
                    break;
                case 1:
                    sortData = isAscending ? Devices.OrderBy(x => x.TagMac) : Devices.OrderByDescending(x => x.TagMac);
                    break;
                case 2:
                    sortData = isAscending ? Devices.OrderBy(x => x.TagName) : Devices.OrderByDescending(x => x.TagName);
                    break;
                case 3:
                    sortData = isAscending ? Devices.OrderBy(x => x.Type) : Devices.OrderByDescending(x => x.Type);
                    break;
                case 4:
                    sortData = isAscending ? Devices.OrderBy(x => x.MappingYN) : Devices.OrderByDescending(x => x.MappingYN);
                    break;
                case 5:
                    sortData = isAscending ? Devices.OrderBy(x => x.MappingWorkerType) : Devices.OrderByDescending(x => x.MappingWorkerType);
                    break;
                case 6:
                    sortData = isAscending ? Devices.OrderBy(x => x.MappingWorker) : Devices.OrderByDescending(x => x.MappingWorker);
                    break;
                // An unknown index returns before `Devices` is reassigned, so the list and its
                // notification are untouched.
                default:
                    return;
            }

            // Materialises the sorted sequence into a new collection and assigns it through the
            // property. The change notification makes the view rebind to the reordered list.
            Devices = new ObservableCollection<TagUserListDataObject>(sortData);
        }
    }
}
