/*
 * Backs a window that lists the workers of one evacuation training, filtered by a type string,
 * with sortable columns and a per-worker floor location popup. The constructor stores the training
 * id and type and wires two commands. Loading waits for the window's Loaded event, which picks the
 * title and runs the async database query that fills Workers and Total. Sort requests toggle a
 * per-column direction flag, reset the other flags and replace Workers with a newly ordered
 * collection. The location command finds a floor image from local settings, then a URL, then a
 * transparent fallback, and keeps at most one location window open through a field that is cleared
 * on close.
 */
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.Views.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BraveTor.ViewModels.Windows
{
    internal class EvacuationTrainingUserListWindowViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Loading and sorting both assign a new collection instead of editing this one, so the
        /// setter's reference check passes and bindings get a change notification each time.
        /// </summary>
        private ObservableCollection<TagUserListDataObject> _workers = new ObservableCollection<TagUserListDataObject>();
        public ObservableCollection<TagUserListDataObject> Workers
        {
            get
            {
                return _workers;
            }

            set
            {
                if (_workers != value)
                {
                    _workers = value;
                    OnPropertyChanged(nameof(Workers));
                }
            }
        }

        private TagUserListDataObject _selectedWorker;

        /// <summary>
        /// Sorting replaces Workers but never touches this property, so it can keep pointing at an
        /// item from the previous collection instance.
        /// </summary>
        public TagUserListDataObject SelectedWorker
        {
            get
            {
                return _selectedWorker;
            }

            set
            {
                if (_selectedWorker != value)
                {
                    _selectedWorker = value;
                    OnPropertyChanged(nameof(SelectedWorker));
                }
            }
        }
        
        private int _total;

        /// <summary>
        /// Raises a notification on every assignment, even an unchanged value; it is set only after
        /// the query finishes and is not recounted on sort.
        /// </summary>
        public int Total
        {
            get
            {
                return _total;
            }

            set
            {
                _total = value;
                OnPropertyChanged(nameof(Total));
            }
        }

        public ICommand LocationWindowCommand { get; set; }
        public ICommand ListOrderChangeCommand { get; set; }

        /// <summary>
        /// Holds the last index passed to the sort command, including indexes outside 0 to 6 that
        /// cause no sort.
        /// </summary>
        private int _listOrderColumnIndex;
        /// <summary>
        /// One direction flag per sortable column; this one starts true, so the first click on
        /// column 0 sorts descending, while every other column starts false and its first click
        /// sorts ascending.
        /// </summary>
        private bool _isAscending_NumColumn = true;
        private bool _isAscending_SafetyYNColumn;
        private bool _isAscending_NameColumn;
        private bool _isAscending_PhoneColumn;
        private bool _isAscending_WorkerTypeColumn;
        private bool _isAscending_AccelColumn;
        private bool _isAscending_LocationColumn;

        private EvacuationTrainingUserListWindow _evacuationTrainingUserListWindow;
        /// <summary>
        /// Null or an unloaded window means no location window is open; the Closed handler sets it
        /// back to null so a new one can be created.
        /// </summary>
        private TagLocationWindow tagLocationWindow;
        private TagLocationWindowViewModel tagLocationWindowViewModel;

        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();

        private int _training_id;
        /// <summary>
        /// Compared against "Safety" and "NotSafety" to choose the title, and passed unchanged to
        /// the query as its filter.
        /// </summary>
        private string _type = "";
        private string _Title;
        public string Title
        {
            get
            {
                return _Title;
            }

            set
            {
                if (_Title != value)
                {
                    _Title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        public EvacuationTrainingUserListWindowViewModel(EvacuationTrainingUserListWindow evacuationTrainingUserListWindow, int training_id, string type)
        {
            _evacuationTrainingUserListWindow = evacuationTrainingUserListWindow;

            _training_id = training_id;
            _type = type;

            LocationWindowCommand = new RelayCommand<TagUserListDataObject>(CmdLocationWindow);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);

            // The title and the query are deferred to Loaded, so they run against a live window;
            // if Loaded is raised again, both run again.
            _evacuationTrainingUserListWindow.Loaded += _evacuationTrainingUserListWindow_Loaded;
        }

        private void _evacuationTrainingUserListWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // "Safety" and "NotSafety" each get their own title; any other value, including the
            // empty default, falls through to the third title.
            if (_type == "Safety")
            {
                Title = "대피 완료 인원";
            }
            else if (_type == "NotSafety")
            {
                Title = "미 대피 인원";
            }
            else
            {
                Title = "전체 훈련 인원";
            }

            GetWorkers();
        }

        private async void GetWorkers()
        {
            // Control returns to the UI while the query runs; Workers is replaced only when it
            // completes, and Total is then read from the new collection.
            Workers = await selectQuery_Postgre.GetTagUserTrainingLogDataListAsync(_training_id, _type);

            Total = Workers.Count;
        }

        private void CmdListOrderChange(string parameter)
        {
            // Convert.ToInt32 turns a null parameter into 0 (the number column) and throws
            // FormatException for non-numeric text.
            int index = Convert.ToInt32(parameter);
            _listOrderColumnIndex = index;

            // Each case flips only its own flag and clears the others. For example, with column 2
            // ascending, clicking column 5 clears column 2's flag and flips column 5 from false to
            // true, so it sorts ascending. Clicking column 5 again flips it to false, giving
            // descending.
            switch (index)
            {
                case 0:
                    if (_isAscending_NumColumn)
                    {
                        _isAscending_NumColumn = false;
                    }
                    else
                    {
                        _isAscending_NumColumn = true;
                    }
                    // Because the other columns are reset to false, switching to a column other
                    // than 0 always starts ascending, and switching back to column 0 also starts
                    // ascending, since its flag was cleared too.
                    _isAscending_SafetyYNColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_PhoneColumn = false;
                    _isAscending_WorkerTypeColumn = false;
                    _isAscending_AccelColumn = false;
                    _isAscending_LocationColumn = false;

                    SortDeviceTableData(_listOrderColumnIndex, _isAscending_NumColumn);
                    break;


                case 1:
                    if (_isAscending_SafetyYNColumn)
                    {
                        _isAscending_SafetyYNColumn = false;
                    }
                    else
                    {
                        _isAscending_SafetyYNColumn = true;
                    }

                    _isAscending_NumColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_PhoneColumn = false;
                    _isAscending_WorkerTypeColumn = false;
                    _isAscending_AccelColumn = false;
                    _isAscending_LocationColumn = false;

                    SortDeviceTableData(_listOrderColumnIndex, _isAscending_SafetyYNColumn);
                    break;

                case 2:
                    if (_isAscending_NameColumn)
                    {
                        _isAscending_NameColumn = false;
                    }
                    else
                    {
                        _isAscending_NameColumn = true;
                    }

                    _isAscending_NumColumn = false;
                    _isAscending_SafetyYNColumn = false;
                    _isAscending_PhoneColumn = false;
                    _isAscending_WorkerTypeColumn = false;
                    _isAscending_AccelColumn = false;
                    _isAscending_LocationColumn = false;

                    SortDeviceTableData(_listOrderColumnIndex, _isAscending_NameColumn);
                    break;

                case 3:
                    if (_isAscending_PhoneColumn)
                    {
                        _isAscending_PhoneColumn = false;
                    }
                    else
                    {
                        _isAscending_PhoneColumn = true;
                    }

                    _isAscending_NumColumn = false;
                    _isAscending_SafetyYNColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_WorkerTypeColumn = false;
                    _isAscending_AccelColumn = false;
                    _isAscending_LocationColumn = false;

                    SortDeviceTableData(_listOrderColumnIndex, _isAscending_PhoneColumn);
                    break;

                case 4:
                    if (_isAscending_WorkerTypeColumn)
                    {
                        _isAscending_WorkerTypeColumn = false;
                    }
                    else
                    {
                        _isAscending_WorkerTypeColumn = true;
                    }

                    _isAscending_NumColumn = false;
                    _isAscending_SafetyYNColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_PhoneColumn = false;
                    _isAscending_AccelColumn = false;
                    _isAscending_LocationColumn = false;

                    SortDeviceTableData(_listOrderColumnIndex, _isAscending_WorkerTypeColumn);
                    break;

                case 5:
                    if (_isAscending_AccelColumn)
                    {
                        _isAscending_AccelColumn = false;
                    }
                    else
                    {
                        _isAscending_AccelColumn = true;
                    }

                    _isAscending_NumColumn = false;
                    _isAscending_SafetyYNColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_PhoneColumn = false;
                    _isAscending_WorkerTypeColumn = false;
                    _isAscending_LocationColumn = false;

                    SortDeviceTableData(_listOrderColumnIndex, _isAscending_AccelColumn);
                    break;

                case 6:
                    if (_isAscending_LocationColumn)
                    {
                        _isAscending_LocationColumn = false;
                    }
                    else
                    {
                        _isAscending_LocationColumn = true;
                    }

                    _isAscending_NumColumn = false;
                    _isAscending_SafetyYNColumn = false;
                    _isAscending_NameColumn = false;
                    _isAscending_PhoneColumn = false;
                    _isAscending_WorkerTypeColumn = false;
                    _isAscending_AccelColumn = false;

                    SortDeviceTableData(_listOrderColumnIndex, _isAscending_LocationColumn);
                    break;

            }
        }

        /// <summary>
        /// Maps the column index to a key (0 sequence number, 1 area_safe_zone, 2 name, 3 phone, 4
        /// worker type, 5 Accel, 6 area_id) and orders the current Workers by it.
        /// </summary>
        private void SortDeviceTableData(int sortColumn, bool isAscending)
        {
            // An empty or not yet loaded list is left alone, but the direction flags have already
            // been flipped by the caller.
            if (Workers == null || Workers.Count == 0)
            {
                return;
            }

            IOrderedEnumerable<TagUserListDataObject> sortedUsers;

            switch (sortColumn)
            {
                case 0:
                    sortedUsers = isAscending
                        ? Workers.OrderBy(x => x.SequenceNum)
                        : Workers.OrderByDescending(x => x.SequenceNum);
                    break;

                case 1:
                    sortedUsers = isAscending
                        ? Workers.OrderBy(x => x.area_safe_zone)
                        : Workers.OrderByDescending(x => x.area_safe_zone);
                    break;

                case 2:
                    sortedUsers = isAscending
                        ? Workers.OrderBy(x => x.MappingWorker)
                        : Workers.OrderByDescending(x => x.MappingWorker);
                    break;

                case 3:
                    sortedUsers = isAscending
                        ? Workers.OrderBy(x => x.MappingWorkerPhone)
                        : Workers.OrderByDescending(x => x.MappingWorkerPhone);
                    break;

                case 4:
                    sortedUsers = isAscending
                        ? Workers.OrderBy(x => x.MappingWorkerType)
                        : Workers.OrderByDescending(x => x.MappingWorkerType);
                    break;

                case 5:
                    sortedUsers = isAscending
                        ? Workers.OrderBy(x => x.Accel)
                        : Workers.OrderByDescending(x => x.Accel);
                    break;

                case 6:
                    sortedUsers = isAscending
                        ? Workers.OrderBy(x => x.area_id)
                        : Workers.OrderByDescending(x => x.area_id);
                    break;

                // Unknown indexes return without replacing Workers, so the list and its
                // notification stay untouched.
                default:
                    return;
            }

            // OrderBy is stable, so rows with equal keys keep their current order. Sorting by
            // worker type right after sorting by name therefore leaves names ordered within each
            // type.
            Workers = new ObservableCollection<TagUserListDataObject>(sortedUsers);
        }

        /// <summary>
        /// Opens a location window for the clicked worker, with that floor's image as the
        /// background brush. Only one such window can be open; another request while it is open
        /// shows a modal message instead.
        /// </summary>
        private async void CmdLocationWindow(TagUserListDataObject tagUserListDataObject)
        {
            // A window that has been created but is not yet loaded counts as not open, so a new
            // one is created in its place.
            if (tagLocationWindow == null || !tagLocationWindow.IsLoaded)
            {
                var mainWindow = Application.Current.MainWindow;
                // If the main window's DataContext is not a MainWindowViewModel, the command does
                // nothing.
                var mainWindowViewModel = mainWindow.DataContext as MainWindowViewModel;
                if (mainWindowViewModel != null)
                {
                    byte[] imageData = null;
                    string path = "";
                    string filename = "";

                    try
                    {
                        // Floor settings are looked up as "FloorSetting_" plus the floor id. For
                        // floor_id 3 the key is "FloorSetting_3" inside the "Local" section of the
                        // settings.
                        var Local = (Dictionary<string, object>)mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local");
                        if (Local.ContainsKey("FloorSetting_" + tagUserListDataObject.floor_id.ToString()))
                        {
                            var Floor = (Dictionary<string, object>)Local["FloorSetting_" + tagUserListDataObject.floor_id.ToString()];

                            if (Floor.ContainsKey("LocalImgPath"))
                            {
                                StringBuilder sb = new StringBuilder();
                                // A local path is built only on Windows; on other platforms the
                                // builder stays empty, so the image is fetched from floor_url.
                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                {
                                    // Windows 환경일 때
                                    var paths = Floor["LocalImgPath"] as List<object>;

                                    if (paths != null)
                                    {
                                        int length = paths.Count;

                                        // Path segments become a drive prefix plus
                                        // backslash-joined folders. For ["C", "maps", "f1"] the
                                        // result is "C:\maps\f1", with no trailing backslash. A
                                        // blank first segment drops the drive part, and a single
                                        // segment yields just "C:\".
                                        for (int i = 0; i < length; i++)
                                        {
                                            if (i == 0)
                                            {
                                                string value = Convert.ToString(paths[i]).Trim();
                                                if (value != null && !value.Equals(""))
                                                {
                                                    sb.Append(value).Append(":\\");
                                                }
                                            }
                                            else if (i == (length - 1))
                                            {
                                                sb.Append(paths[i]);
                                            }
                                            else
                                            {
                                                sb.Append(paths[i]).Append('\\');
                                            }
                                        }
                                    }
                                }

                                // The path is kept only when a file name is also configured;
                                // without LocalImgFile the path stays empty and the URL route is
                                // used.
                                if (Floor.ContainsKey("LocalImgFile"))
                                {
                                    path = sb.ToString();
                                    filename = Convert.ToString(Floor["LocalImgFile"]);
                                }
                            }
                        }
                    }
                    catch { }

                    // Any exception in the settings lookup above, such as a failed cast, is
                    // swallowed and leaves path empty. That empty value, or one made only of
                    // whitespace, sends control to the download branch.
                    if (path != null && !path.Trim().Equals(""))
                    {
                        try
                        {
                            // The file name is appended directly to the built path, with no
                            // separator added between them. A read failure yields null, which
                            // triggers the transparent fallback below.
                            imageData = File.ReadAllBytes(path + filename);
                        }
                        catch
                        {
                            imageData = null;
                        }
                    }
                    else
                    {
                        HttpClient client = new HttpClient();
                        try
                        {
                            // Any download failure, such as a bad URL or a network error, becomes
                            // null, so the transparent image is used instead.
                            imageData = await client.GetByteArrayAsync(tagUserListDataObject.floor_url);
                        }
                        catch
                        {
                            imageData = null;
                        }
                    }

                    if (imageData == null)
                    {
                        // Fallback image read from the configured image folder, joined with a
                        // backslash. It is read outside any try, so a missing file throws out of
                        // this command.
                        imageData = File.ReadAllBytes(mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + @"\" + "Transparent.png");
                    }

                    if (imageData != null)
                    {
                        ImageBrush floorImageBrush = null;
                        try
                        {
                            // The image is decoded from the bytes in memory. If decoding fails,
                            // the brush stays null and no window opens, with no message shown.
                            BitmapImage bitmap = new BitmapImage();
                            bitmap.BeginInit();
                            bitmap.StreamSource = new MemoryStream(imageData);
                            bitmap.EndInit();
                            floorImageBrush = new ImageBrush(bitmap);
                            floorImageBrush.Stretch = Stretch.UniformToFill;
                        }
                        catch (Exception)
                        {

                        }

                        if (floorImageBrush != null)
                        {
                            // The window, its view model and its DataContext are set before Show,
                            // so the bindings see the worker and brush from the first render.
                            tagLocationWindow = new TagLocationWindow();
                            tagLocationWindowViewModel = new TagLocationWindowViewModel(tagLocationWindow, tagUserListDataObject, floorImageBrush);
                            tagLocationWindow.DataContext = tagLocationWindowViewModel;
                            tagLocationWindow.Topmost = true;

                            // Clears the field when the window closes, so the next click passes
                            // the open-window check and creates a fresh window.
                            tagLocationWindow.Closed += (s, e) =>
                            {
                                tagLocationWindow = null;
                            };

                            tagLocationWindow.Show();
                        }


                    }
                }
            }
            else
            {
                // 이미 창이 생성되어 있으면 경고창 표시
                var messageBox = new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "");
                // Modal, so the list window cannot be used until the message is dismissed.
                messageBox.ShowDialog();
            }
        }
    }
}
