/*
 * Shows a live camera stream in a window. On load, or when the window becomes visible, it queries
 * the camera record for the floor and id and builds a stream URL from that record. It then starts
 * a background task that decodes frames with FFmpeg, converts each one to BGR24 and copies it into
 * a WriteableBitmap on the UI dispatcher. That bitmap is exposed through CAMERAIMAGE. Hiding or
 * closing the window calls StopDecode, which cancels the loop, waits briefly and clears the image.
 * Each new start cancels the previous loop before launching another.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FFmpeg.AutoGen;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.FFmpeg;
using BraveTor.FFmpeg.Decoder;
using BraveTor.Models;
using BraveTor.Views.Windows;
using AVPixelFormat = FFmpeg.AutoGen.AVPixelFormat;
using MessageBox = System.Windows.MessageBox;
using Window = System.Windows.Window;

namespace BraveTor.ViewModels.Windows
{
    /// <summary>
    /// MVVM Pattern
    /// EventCCTVWindow 카메라 영상 디코딩 및 화면 표시 처리
    /// </summary>
    internal class EventCCTVWindowViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Backing value for the window's visibility; CmdWindowVisibilityChanged reads it to decide
        /// between restarting and stopping the stream.
        /// </summary>
        private Visibility _VISI_EventCCTVWindow;

        private CCTVDataObject _cctvData;

        public Visibility VISI_EventCCTVWindow
        {
            get { return _VISI_EventCCTVWindow; }
            set
            {
                if (_VISI_EventCCTVWindow != value)
                {
                    _VISI_EventCCTVWindow = value;
                    OnPropertyChanged(nameof(VISI_EventCCTVWindow));
                }
            }
        }

        private string _site_name = "";

        public string site_name
        {
            get { return _site_name; }
            set
            {
                if (_site_name != value)
                {
                    _site_name = value;
                    OnPropertyChanged(nameof(site_name));
                }
            }
        }

        private string _building_name = "";

        public string building_name
        {
            get { return _building_name; }
            set
            {
                if (_building_name != value)
                {
                    _building_name = value;
                    OnPropertyChanged(nameof(building_name));
                }
            }
        }

        private string _floor_name = "";

        public string floor_name
        {
            get { return _floor_name; }
            set
            {
                if (_floor_name != value)
                {
                    _floor_name = value;
                    OnPropertyChanged(nameof(floor_name));
                }
            }
        }


        public CCTVDataObject cctvData
        {
            get { return _cctvData; }
            set
            {
                if (_cctvData != value)
                {
                    _cctvData = value;
                    OnPropertyChanged(nameof(cctvData));
                }
            }
        }

        private ImageSource _CAMERAIMAGE;
        /// <summary>
        /// Unlike the other setters, this one raises a change notification even when the value is
        /// unchanged; later frames are written into the same bitmap in place without reassigning
        /// it.
        /// </summary>
        public ImageSource CAMERAIMAGE
        {
            get { return _CAMERAIMAGE; }
            set
            {
                _CAMERAIMAGE = value;
                OnPropertyChanged("CAMERAIMAGE");
            }
        }


        /// <summary>
        /// The token source and decode task are created together in StartDecodeAsync and cleared
        /// together in StopDecode; both are null while no loop runs.
        /// </summary>
        private System.Threading.CancellationTokenSource? cts;
        private System.Threading.Tasks.Task? decodeTask;

        private System.Windows.Media.Imaging.WriteableBitmap? _writeableBitmap;

        private System.Windows.Threading.Dispatcher dispatcher;
        /// <summary>
        /// Set by getCameraView, read once by the decode task when it starts, and handed to the
        /// full-screen window.
        /// </summary>
        public string url;


        private ObservableCollection<MaintenanceDataObject> _recentMaintenance = new ObservableCollection<MaintenanceDataObject>();
        public ObservableCollection<MaintenanceDataObject> RecentMaintenance
        {
            get => _recentMaintenance;
            set
            {
                if (_recentMaintenance != value)
                {
                    _recentMaintenance = value;
                    OnPropertyChanged(nameof(RecentMaintenance));
                }
            }
        }

        public ICommand WindowVisibilityChangedCommand { get; }
        public ICommand CloseButtonClickCommand { get; }
        public ICommand? FullScreenCommand { get; set; }
        
        private EventCCTVWindow _eventCCTV_Window;
        private CCTVFullScreenWindow cctvFullScreenWindow;
        private uint _id;
        internal string _login_id;

        internal int _site_id;
        internal int _building_id;
        internal int _floor_id;

        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();

        public EventCCTVWindowViewModel(EventCCTVWindow eventCCTV_Window, uint id, string site_name, string building_name, string floor_name, int site_id, int building_id, int floor_id, string login_id)
        {
            // The application dispatcher is captured here so the decode thread can marshal bitmap
            // creation and pixel copies onto the UI thread.
            dispatcher = System.Windows.Application.Current.Dispatcher;
            _eventCCTV_Window = eventCCTV_Window;
            _id = id;
            _login_id = login_id;
            this.site_name = site_name;
            this.building_name = building_name;
            this.floor_name = floor_name;

            _site_id = site_id;
            _building_id = building_id;
            _floor_id = floor_id;

            // FFmpeg 라이브러리 path 등록해야 됨
            FFmpegBinariesHelper.RegisterFFmpegBinaries();

            // The first load runs the query and starts the stream; later showings go through the
            // visibility command instead.
            eventCCTV_Window.Loaded += EventCCTV_WindowLoaded;

            WindowVisibilityChangedCommand = new RelayCommand(CmdWindowVisibilityChanged);
            CloseButtonClickCommand = new RelayCommand(CmdCloseButtonClick);
            FullScreenCommand = new RelayCommand(CmdFullScreenClick);
        }

        /// <summary>
        /// Runs as an async void event handler, so exceptions from the query are not caught here.
        /// </summary>
        private async void EventCCTV_WindowLoaded(object sender, RoutedEventArgs e)
        {
            await GetEventCCTVData();
            getCameraView();
        }

        /// <summary>
        /// Visible means re-query and restart the stream; any other state stops decoding so no
        /// background thread keeps running while the window is hidden.
        /// </summary>
        private async void CmdWindowVisibilityChanged()
        {
            if (VISI_EventCCTVWindow == Visibility.Visible)
            {
                await GetEventCCTVData();
                getCameraView();
            }
            else
            {
                StopDecode();
            }
        }

        /// <summary>
        /// CCTV Data를 검색하여 창 정보를 갱신하는 함수
        /// </summary>
        private async Task GetEventCCTVData()
        {
            // If the query yields null, getCameraView later returns without starting a stream.
            cctvData = await selectQuery_Postgre.GetCCTVDataAsync(_floor_id, _id);
            await EventCCTV_WindowUpdate();
        }

        internal async Task EventCCTV_WindowUpdate()
        {
            if (cctvData != null)
            {
                // Adopts the id from the fetched record so later queries use it.
                _id = cctvData.id;

                if (_floor_id > 0)
                {
                    // Each assignment passes the property's current value back to itself, so the
                    // setter's equality check raises no notification.
                    site_name = _site_name;
                    building_name = _building_name;
                    floor_name = _floor_name;
                }
            }
        }


        private void CmdCloseButtonClick()
        {
            // Stops and hides only when the application's main window is a MainWindow whose
            // DataContext is a MainWindowViewModel; otherwise the click does nothing.
            if (System.Windows.Application.Current.MainWindow is MainWindow mainWindow && mainWindow.DataContext is MainWindowViewModel mainViewModel)
            {
                StopDecode();
                VISI_EventCCTVWindow = Visibility.Hidden;
            }
        }

        public void Dispose()
        {
            // Detaches the drag and load handlers so the window no longer calls into this
            // instance.
            _eventCCTV_Window.MouseLeftButtonDown -= _eventCCTV_Window.Window_MouseLeftButtonDown;
            _eventCCTV_Window.Loaded -= EventCCTV_WindowLoaded;
        }

        private async Task StartDecodeAsync()
        {
            // Stopping first means at most one decode task is owned by this instance at a time.
            StopDecode();
            cts = new CancellationTokenSource();
            decodeTask = Task.Run(() =>
            {
                // The URL is read inside the task, so the value in the field when the task starts
                // is the one used.
                string currentUrl = url;
                DecodeLoop(currentUrl, cts.Token);
            });
            await Task.CompletedTask;
        }

        /// <summary>
        /// Exceptions from Cancel or Wait are swallowed so the finally block always resets the
        /// fields and clears the image; Wait gives the loop at most one second to exit.
        /// </summary>
        private void StopDecode()
        {
            try
            {
                cts?.Cancel();
                decodeTask?.Wait(1000);
            }
            catch { }
            finally
            {
                decodeTask = null;
                cts?.Dispose();
                cts = null;
                CAMERAIMAGE = null;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. A null, empty or whitespace URL returns immediately
        /// without touching the image.
        /// </summary>
        private unsafe void DecodeLoop(string currentUrl, CancellationToken token)
        {
            if (string.IsNullOrWhiteSpace(currentUrl))
                return;
            try
            {
                using (var decoder = new VideoStreamDecoder(currentUrl))
                {
                    var size = decoder.FrameSize;
                    // The bitmap is sized to the decoder's frame size and created on the UI thread
                    // before any frame is copied into it.
                    dispatcher.Invoke(() => InitWriteableBitmap((int)size.Width, (int)size.Height));

                    var sourceSize = decoder.FrameSize;
                    var sourcePixelFormat = decoder.PixelFormat;
                    var destinationSize = sourceSize;
                    // BGR24 matches the WriteableBitmap's Bgr24 format and the GDI+ Format24bppRgb
                    // layout, which stores bytes blue, green, red, so pixels are copied without
                    // reordering.
                    var destinationPixelFormat = AVPixelFormat.AV_PIX_FMT_BGR24;

                    using (var vfc = new VideoFrameConverter(sourceSize, sourcePixelFormat, destinationSize, destinationPixelFormat))
                    {
                        while (!token.IsCancellationRequested)
                        {
                            try
                            {
                                // When no frame is ready, the loop sleeps 1 ms and retries instead
                                // of spinning.
                                if (!decoder.TryDecodeNextFrame(out var frame))
                                {
                                    Thread.Sleep(1);
                                    continue;
                                }

                                var convertedFrame = vfc.Convert(frame);

                                // The GDI+ bitmap wraps the converted frame's first plane pointer
                                // and row stride without copying, so it is used and disposed
                                // within this iteration.
                                using (var bitmap = new System.Drawing.Bitmap(convertedFrame.width, convertedFrame.height,
                                    convertedFrame.linesize[0], System.Drawing.Imaging.PixelFormat.Format24bppRgb,
                                    (IntPtr)convertedFrame.data[0]))
                                {
                                    // The copy runs through dispatcher.Invoke, which blocks this
                                    // thread until the UI thread finishes, so decoding is paced by
                                    // the UI thread.
                                    BitmapToImageSource(bitmap);
                                }
                            }
                            catch
                            {
                                // 개별 프레임 디코딩 실패 → 계속 시도
                                Thread.Sleep(10);
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                // Failures raised after cancellation was requested are treated as part of shutdown
                // and not logged.
                if (token.IsCancellationRequested)
                    return;

                // 카메라 연결/스트림 실패는 Client ERROR 로그로 남긴다.
                string safeUrl = Regex.Replace(currentUrl, "//[^/@]*@", "//");
                UpdateLogger.AppError($"CCTV DecodeLoop 실패({safeUrl}): {ex.Message}");
                // Clearing goes through the dispatcher because the bound property must change on
                // the UI thread.
                try { dispatcher.Invoke(() => CAMERAIMAGE = null); } catch { }
            }
        }

        public async void getCameraView()
        {
            if (cctvData == null)
                return;

            url = FFmpegBinariesHelper.getCameraUrl(cctvData.account, cctvData.password, cctvData.ip, cctvData.port, cctvData.channel, cctvData.company);

            await StartDecodeAsync();
        }

        // WriteableBitmap 초기화
        private void InitWriteableBitmap(int width, int height)
        {
            // This method is already called from a dispatcher.Invoke on the UI thread, where a
            // nested Invoke runs inline; the bitmap uses 96 DPI and no palette.
            dispatcher.Invoke(() =>
            {
                _writeableBitmap = new System.Windows.Media.Imaging.WriteableBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Bgr24, null);
                CAMERAIMAGE = _writeableBitmap;
            });
        }

        // Bitmap -> ImageSource 변환 (픽셀 복사)
        private void BitmapToImageSource(System.Drawing.Bitmap bitmap)
        {
            // Copies Stride * Height bytes; e.g. a 1920x1080 frame has stride 5760, so 6,220,800
            // bytes. The source frame must match the bitmap's size.
            dispatcher.Invoke(() =>
            {
                var rect = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
                var wRect = new System.Windows.Int32Rect(0, 0, bitmap.Width, bitmap.Height);
                var data = bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                _writeableBitmap.Lock();
                _writeableBitmap.WritePixels(wRect, data.Scan0, data.Stride * bitmap.Height, data.Stride);
                _writeableBitmap.Unlock();
                bitmap.UnlockBits(data);
            });
        }

        private void CmdFullScreenClick()
        {
            // Allows one full-screen window at a time; the Closed handler clears the reference so
            // the next click can open a new one.
            if (cctvFullScreenWindow == null || !cctvFullScreenWindow.IsLoaded)
            {
                cctvFullScreenWindow = new CCTVFullScreenWindow();

                CCTVFullScreenWindowViewModel cctvFullScreenWindowViewModel = new CCTVFullScreenWindowViewModel(cctvFullScreenWindow, url);
                cctvFullScreenWindow.DataContext = cctvFullScreenWindowViewModel;

                cctvFullScreenWindow.Topmost = true;
                cctvFullScreenWindow.Closed += (s, e) => { cctvFullScreenWindow = null; };
                cctvFullScreenWindow.Show();
            }
            else
            {
                MessageBoxWindow custommsg = new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.");
                custommsg.ShowDialog();
            }
        }
    }
}
