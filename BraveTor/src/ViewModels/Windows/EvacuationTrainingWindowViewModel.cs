/*
 * Runs an evacuation drill for one site. The start command launches a one-second DispatcherTimer.
 * Each tick advances the elapsed-time display, reloads the safe and not-safe tag user lists for
 * _site_id, and recomputes the headcount and evacuation percentage. The end command stops the
 * timer. Once a drill has started, the close command asks for a name and note in a modal result
 * window and writes a training log before closing. The bStart flag links these three commands. A
 * separate command opens a single floor-map window for a chosen tag user, taking the image from a
 * local settings path, a URL or a transparent placeholder.
 */
using HtmlAgilityPack;
using NPOI.XSSF.UserModel;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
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
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace BraveTor.ViewModels.Windows
{
    /// <summary>
    /// The owning main view model supplies the initial Total_Person (its NORMAL_TAG) and the
    /// logged-in user id used when saving. The window reference is what the close command shuts.
    /// </summary>
    class EvacuationTrainingWindowViewModel : NotifyPropertyChanged
    {
        #region Timer
        /// <summary>
        /// The three timer parts are two-digit strings, so the display reads 00:00:00 before the
        /// first tick.
        /// </summary>
        private string _timer_Hour = "00";
        public string Timer_Hour
        {
            get { return _timer_Hour; }
            set
            {
                _timer_Hour = value;
                OnPropertyChanged("Timer_Hour");
            }
        }

        private string _timer_Minute = "00";
        public string Timer_Minute
        {
            get { return _timer_Minute; }
            set
            {
                _timer_Minute = value;
                OnPropertyChanged("Timer_Minute");
            }
        }

        private string _timer_Second = "00";
        public string Timer_Second
        {
            get { return _timer_Second; }
            set
            {
                _timer_Second = value;
                OnPropertyChanged("Timer_Second");
            }
        }
        #endregion
        #region Fields
        /// <summary>
        /// Seeded on window load, then replaced by the live sum of both lists on every tick.
        /// </summary>
        private int _total_Person = 0;
        public int Total_Person
        {
            get { return _total_Person; }
            set
            {
                _total_Person = value;
                OnPropertyChanged("Total_Person");
            }
        }

        private int _safety_Person = 0;

        public int Safety_Person
        {
            get { return _safety_Person; }
            set
            {
                _safety_Person = value;
                OnPropertyChanged("Safety_Person");
            }
        }

        /// <summary>
        /// A whole-number percentage from 0 to 100, computed only in the tick handler, so it stays
        /// 0 until the first tick.
        /// </summary>
        private int _safety_Percent = 0;

        public int Safety_Percent
        {
            get { return _safety_Percent; }
            set
            {
                _safety_Percent = value;
                OnPropertyChanged("Safety_Percent");
            }
        }

        /// <summary>
        /// Starts light gray, becomes a clone of MainRedBrush while the drill runs, and turns dark
        /// gray once it ends.
        /// </summary>
        private Brush _font_Color = (Brush)Application.Current.Resources["LightGrayBrush"];

        public Brush Font_Color
        {
            get { return _font_Color; }
            set
            {
                _font_Color = value;
                OnPropertyChanged("Font_Color");
            }
        }
        #endregion
        #region Collections
        /// <summary>
        /// Replaced wholesale on every tick by the list queried with flag "Y". The setter raises a
        /// change only when a different collection instance arrives.
        /// </summary>
        private ObservableCollection<TagUserListDataObject> _safetys = new ObservableCollection<TagUserListDataObject>();
        public ObservableCollection<TagUserListDataObject> Safetys
        {
            get => _safetys;
            set
            {
                if (_safetys != value)
                {
                    _safetys = value;
                    OnPropertyChanged("Safetys");
                }
            }
        }

        private TagUserListDataObject _selectedSafety;
        public TagUserListDataObject SelectedSafety
        {
            get => _selectedSafety;
            set
            {
                if (_selectedSafety != value)
                {
                    _selectedSafety = value;
                    OnPropertyChanged("SelectedSafety");
                }
            }
        }

        /// <summary>
        /// Filled the same way as Safetys, but from the query with flag "N".
        /// </summary>
        private ObservableCollection<TagUserListDataObject> _notSafetys = new ObservableCollection<TagUserListDataObject>();
        public ObservableCollection<TagUserListDataObject> NotSafetys
        {
            get => _notSafetys;
            set
            {
                if (_notSafetys != value)
                {
                    _notSafetys = value;
                    OnPropertyChanged("NotSafetys");
                }
            }
        }

        private TagUserListDataObject _selectedNotSafety;
        public TagUserListDataObject SelectedNotSafety
        {
            get => _selectedNotSafety;
            set
            {
                if (_selectedNotSafety != value)
                {
                    _selectedNotSafety = value;
                    OnPropertyChanged("SelectedNotSafety");
                }
            }
        }
        #endregion
        #region Instance
        private MainWindowViewModel _mainWindowViewModel;
        private EvacuationTrainingWindow _evacuationTrainingWindow;
        /// <summary>
        /// Holds at most one open location window; its Closed handler sets this back to null.
        /// </summary>
        private TagLocationWindow tagLocationWindow;
        private TagLocationWindowViewModel tagLocationWindowViewModel;
        SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        InsertQuery_Postgre InsertQuery_Postgre = new InsertQuery_Postgre();
        /// <summary>
        /// CmdStartTraining replaces this with a fresh instance, and it is set to null when a saved
        /// drill closes the window.
        /// </summary>
        DispatcherTimer mTrainingTimer = new DispatcherTimer();
        /// <summary>
        /// Elapsed drill time, starting at zero. It grows by exactly one second per tick, so it
        /// counts ticks rather than reading the clock.
        /// </summary>
        TimeSpan mTimerValue;
        #endregion
        #region Command
        public ICommand WindowLoadedCommand { get; }
        public ICommand StartCommand { get; }
        public ICommand EndCommand { get; }
        public ICommand LocationWindowCommand { get; set; }
        public ICommand WindowCloseCommand { get; }
        #endregion
        #region Variables
        /// <summary>
        /// Local timestamps in yyyy-MM-dd HH:mm:ss form. end_date stays empty if the window is
        /// closed without using the end command.
        /// </summary>
        public string start_date = "";
        public string end_date = "";
        int _root_level;
        int _site_id;
        #endregion

        #region Constructor
        public EvacuationTrainingWindowViewModel(MainWindowViewModel mainWindowViewModel, EvacuationTrainingWindow evacuationTrainingWindow, int root_level, int site_id)
        {
            _mainWindowViewModel = mainWindowViewModel;
            _evacuationTrainingWindow = evacuationTrainingWindow;
            _root_level = root_level;
            _site_id = site_id;

            StartCommand = new RelayCommand(CmdStartTraining);
            EndCommand = new RelayCommand(CmdEndTraining);
            LocationWindowCommand = new RelayCommand<TagUserListDataObject>(CmdLocationWindow);
            WindowLoadedCommand = new RelayCommand(CmdWindowLoaded);
            WindowCloseCommand = new RelayCommand(CmdWindowClose);
        }
        #endregion
        #region DB_Methods
        /// <summary>
        /// Shows the main view model's NORMAL_TAG count before any drill data has been queried.
        /// </summary>
        private void CmdWindowLoaded()
        {
            Total_Person = _mainWindowViewModel.NORMAL_TAG;
        }
        /// <summary>
        /// Set by the first start and never cleared. A drill therefore cannot be restarted in the
        /// same window, and closing after the end command still goes through the save dialog.
        /// </summary>
        bool bStart;
        /// <summary>
        /// Ignored once a drill has started, so repeated clicks neither reset start_date nor attach
        /// a second tick handler.
        /// </summary>
        private void CmdStartTraining()
        {
            if (bStart == false)
            {
                start_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                mTrainingTimer = new DispatcherTimer();
                mTrainingTimer.Interval = TimeSpan.FromSeconds(1);
                mTrainingTimer.Tick += mTrainingTimer_Tick;
                mTrainingTimer.Start();
                bStart = true;

                Brush selectedBrush = (Brush)Application.Current.Resources["MainRedBrush"];
                Font_Color = selectedBrush.Clone();
            }
        }

        /// <summary>
        /// Does nothing before a start. Repeating it after the end overwrites end_date with the
        /// later time while the timer stays stopped.
        /// </summary>
        private void CmdEndTraining()
        {
            if (bStart == true)
            {
                end_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                mTrainingTimer.Stop();
                Font_Color = (Brush)Application.Current.Resources["DarkGrayBrush"];
            }
        }

        /// <summary>
        /// Before any start the window simply closes. After a start, closing is gated by the modal
        /// result dialog.
        /// </summary>
        private async void CmdWindowClose()
        {
            if (bStart == true)
            {
                var resultWindow = new EvacuationTrainingResultWindow();
                var model = new EvacuationTrainingResultWindowViewModel(resultWindow);
                resultWindow.DataContext = model;
                resultWindow.Topmost = true;
                var result = resultWindow.ShowDialog();
                // Any result other than true leaves the drill and the window open, with the timer
                // still in whatever state it was.
                if (result == true)
                {
                    // Detaches the tick handler before dropping the timer, so no further ticks
                    // update this view model.
                    if (mTrainingTimer != null)
                    {
                        mTrainingTimer.Stop();
                        mTrainingTimer.Tick -= mTrainingTimer_Tick;
                        mTrainingTimer = null;
                    }

                    // Passes the view model itself, the name and note typed in the result window,
                    // and the user id. A positive return counts as saved, and the window closes
                    // whether or not the insert succeeded.
                    if (await InsertQuery_Postgre.InsertEmerTrainingLogAsync(this, model.Name, model.Note, _mainWindowViewModel.user.id) > 0)
                    {
                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow("알림", "저장을 완료하였습니다.", "");
                            messageBoxWindow.ShowDialog();
                    }
                    else
                    {
                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "저장을 실패하였습니다.", "");
                            messageBoxWindow.ShowDialog();
                    }
                    _evacuationTrainingWindow.Close();
                }
            }
            else
            {
                _evacuationTrainingWindow.Close();
            }
        }

        /// <summary>
        /// Runs on the UI thread every second. The display is updated first, then both lists are
        /// fetched one after the other.
        /// </summary>
        private async void mTrainingTimer_Tick(object sender, EventArgs e)
        {
            mTimerValue = mTimerValue.Add(TimeSpan.FromSeconds(1));
            Timer_Hour = mTimerValue.Hours.ToString("00");
            Timer_Minute = mTimerValue.Minutes.ToString("00");
            Timer_Second = mTimerValue.Seconds.ToString("00");

            /* 해당 구역(Site)에 위치하는 사람 List */
            Safetys = await selectQuery_Postgre.GetTagUserTrainingDataListAsync(_site_id, "Y");
            NotSafetys = await selectQuery_Postgre.GetTagUserTrainingDataListAsync(_site_id, "N");

            // The total comes from the two queried lists, so it replaces the NORMAL_TAG value
            // shown on load.
            Total_Person = Safetys.Count() + NotSafetys.Count();
            // The percentage below uses Convert.ToInt32, which rounds half to even. For example, 2
            // safe of 3 gives 66.67 and shows 67, 1 of 8 gives 12.5 and shows 12, and an empty
            // site shows 100 instead of dividing by zero.
            Safety_Person = Safetys.Count();

            // 대피율 계산
            Safety_Percent = Total_Person == 0 ? 100 : Convert.ToInt32((double)Safety_Person / (double)Total_Person * 100);
        }
        /// <summary>
        /// Opens a modeless floor-map window for the given tag user. The image source is chosen in
        /// order: a local file from the settings, then the user's floor_url, then Transparent.png.
        /// </summary>
        private async void CmdLocationWindow(TagUserListDataObject tagUserListDataObject)
        {
            // A closed window fails IsLoaded, so a new one may open. While one is open, a message
            // box is shown instead.
            if (tagLocationWindow == null || tagLocationWindow.IsLoaded == false)
            {
                // Application.Current.MainWindow가 MainWindow인지 확인하지 않고 DataContext를 가져옴
                var mainWindowDataContext = Application.Current.MainWindow.DataContext;

                // If the main window's DataContext is not a MainWindowViewModel, nothing is shown.
                if (mainWindowDataContext is MainWindowViewModel mainWindowViewModel)
                {
                    byte[] floorImage = null;
                    string LocalFileUrl = "";
                    string floor_url = "";

                    // A missing key or wrong type in the nested settings throws here and is
                    // swallowed. LocalFileUrl then stays empty, so the image is downloaded from
                    // the URL instead.
                    try
                    {
                        // 로컬 이미지 처리
                        var Local_Setting = DictionaryExtensions.GetOrCreateNestedValue(mainWindowViewModel.setting_json, "Local") as Dictionary<string, object>;
                        if (Local_Setting.ContainsKey("FloorSetting_" + tagUserListDataObject.floor_id))
                        {
                            Dictionary<string, object> floorDict = Local_Setting["FloorSetting_" + tagUserListDataObject.floor_id] as Dictionary<string, object>;
                            if (floorDict.ContainsKey("LocalImgPath"))
                            {
                                StringBuilder builder = new StringBuilder();
                                // On other platforms the builder stays empty, so LocalFileUrl
                                // becomes empty and the URL branch is used.
                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                {
                                    // Builds a folder path from the list. For example, ["C",
                                    // "Maps", "Floors"] becomes C:\Maps\Floors. A one-element list
                                    // gives just C:\, and a blank first element omits the drive
                                    // part.
                                    if (floorDict["LocalImgPath"] is List<object> list)
                                    {
                                        int len = list.Count;
                                        for (int i = 0; i < len; i++)
                                        {
                                            if (i == 0)
                                            {
                                                string str = Convert.ToString(list[i]).Trim();
                                                if (str != null && !str.Equals(""))
                                                {
                                                    builder.Append(str).Append(":\\");
                                                }
                                            }
                                            else if (i == len - 1)
                                            {
                                                builder.Append(list[i]);
                                            }
                                            else
                                            {
                                                builder.Append(list[i]).Append("\\");
                                            }
                                        }
                                    }
                                }

                                // The folder and file name are kept only when LocalImgFile exists.
                                // They are joined with no separator between them.
                                if (floorDict.ContainsKey("LocalImgFile"))
                                {
                                    LocalFileUrl = builder.ToString();
                                    floor_url = Convert.ToString(floorDict["LocalImgFile"]);
                                }
                            }
                        }
                    }
                    catch { }

                    // Local File Url 이미지 추출
                    if (LocalFileUrl != null && !LocalFileUrl.Trim().Equals(""))
                    {
                        // A missing or unreadable local file falls through to the placeholder, not
                        // to the URL.
                        try
                        {
                            floorImage = File.ReadAllBytes(LocalFileUrl + floor_url);
                        }
                        catch
                        {
                            floorImage = null;
                        }
                    }
                    else // Local Img Path가 없으면 Cloud의 이미지를 다운로드
                    {
                        // A failed download (bad URL, network error) leaves floorImage null and
                        // triggers the placeholder.
                        HttpClient floor_httpClient = new HttpClient();
                        try
                        {
                            floorImage = await floor_httpClient.GetByteArrayAsync(tagUserListDataObject.floor_url);
                        }
                        catch
                        {
                            floorImage = null;
                        }
                    }

                    if (floorImage == null) // 그래도 빈값이면 대체 이미지
                    {
                        floorImage = File.ReadAllBytes(mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + "\\Transparent.png");
                    }

                    if (floorImage != null)
                    {
                        ImageBrush imageBrush = null;
                        // Decoding happens in EndInit. A corrupt or non-image byte array leaves
                        // imageBrush null, and then no window opens.
                        try
                        {
                            BitmapImage floorBitmapImage = new BitmapImage();
                            floorBitmapImage.BeginInit();
                            floorBitmapImage.StreamSource = new MemoryStream(floorImage);
                            floorBitmapImage.EndInit();

                            imageBrush = new ImageBrush(floorBitmapImage);
                            imageBrush.Stretch = Stretch.Uniform;
                        }
                        catch (Exception) { }

                        if (imageBrush != null)
                        {
                            tagLocationWindow = new TagLocationWindow();
                            tagLocationWindowViewModel = new TagLocationWindowViewModel(tagLocationWindow, tagUserListDataObject, imageBrush);
                            tagLocationWindow.DataContext = tagLocationWindowViewModel;

                            tagLocationWindow.Topmost = true;
                            // Clearing the field on close is what allows the next call to open a
                            // new location window.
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
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "");
                    messageBoxWindow.ShowDialog();
            }
        }
        #endregion
    }
}
