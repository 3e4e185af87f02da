/*
 * Plays a camera stream full screen. When the window loads, a background task opens the URL with
 * the FFmpeg decoder, converts each frame to BGR24 and copies its pixels into one WriteableBitmap
 * that the view reads through CAMERAIMAGE. The cancellation source and task fields tie that loop
 * to the window's lifetime. StopDecode cancels the loop and waits for it; it runs before each new
 * start, on the close command and on the Closed event. Every touch of the bitmap is sent to the UI
 * dispatcher, because WPF objects belong to the thread that created them.
 */
using FFmpeg.AutoGen;
using BraveTor.Commons;
using BraveTor.FFmpeg;
using BraveTor.FFmpeg.Decoder;
using BraveTor.Views.Windows;
using System;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BraveTor.ViewModels.Windows
{
    internal class CCTVFullScreenWindowViewModel : NotifyPropertyChanged
    {
        private ImageSource _CAMERAIMAGE;
        private System.Threading.CancellationTokenSource cts;
        private System.Threading.Tasks.Task decodeTask;
        private System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
        /// <summary>
        /// Created once per stream from the decoder's frame size. Every frame is written into this
        /// same bitmap instead of building a new image, so the view keeps one ImageSource.
        /// </summary>
        private WriteableBitmap _writeableBitmap;

        public ImageSource CAMERAIMAGE
        {
            get { return _CAMERAIMAGE; }
            set
            {
                _CAMERAIMAGE = value;
                OnPropertyChanged(nameof(CAMERAIMAGE));
            }
        }

        public string _url;
        private CCTVFullScreenWindow _cctvFullScreenWindow;

        public System.Windows.Input.ICommand CloseCommand { get; set; }

        public CCTVFullScreenWindowViewModel(CCTVFullScreenWindow cctvFullScreenWindow, string url)
        {
            _cctvFullScreenWindow = cctvFullScreenWindow;
            _url = url;
            // Runs in the constructor, before the Loaded handler can start DecodeLoop, so this
            // FFmpeg setup precedes any decoder construction.
            FFmpegBinariesHelper.RegisterFFmpegBinaries();
            CloseCommand = new RelayCommand(CmdCloseButtonClick);
            _cctvFullScreenWindow.Loaded += CCTVFullScreenWindow_Loaded;
            _cctvFullScreenWindow.Closed += CCTVFullScreenWindow_Closed;
        }

        private void CCTVFullScreenWindow_Closed(object sender, EventArgs e)
        {
            _cctvFullScreenWindow.Closed -= CCTVFullScreenWindow_Closed;
            StopDecode();
        }

        private async void CCTVFullScreenWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            await StartDecodeAsync();
        }

        private async System.Threading.Tasks.Task StartDecodeAsync()
        {
            // Ends any running loop first, so at most one decode task writes into the bitmap at a
            // time.
            StopDecode();
            cts = new System.Threading.CancellationTokenSource();

            // The loop blocks while decoding and sleeps between polls, so it runs on a pool thread
            // rather than the dispatcher.
            decodeTask = System.Threading.Tasks.Task.Run(() =>
            {
                string captureUrl = _url;

                DecodeLoop(captureUrl, cts.Token);
            });

            await System.Threading.Tasks.Task.CompletedTask;
        }

        private void StopDecode()
        {
            try
            {
                cts?.Cancel();
                // Gives the loop up to 1000 ms to notice the token and exit; past that the wait
                // gives up. Any exception from Wait is swallowed.
                decodeTask?.Wait(1000);
            }
            catch { }
            // Clearing both fields turns a repeated call into a no-op. The close command and the
            // Closed event both reach this method.
            decodeTask = null;
            cts?.Dispose();
            cts = null;
        }

        private unsafe void DecodeLoop(string currentUrl, System.Threading.CancellationToken token)
        {
            // A null or blank URL leaves CAMERAIMAGE unset and ends the task at once.
            if (string.IsNullOrWhiteSpace(currentUrl))
                return;

            try
            {
                using var vsd = new VideoStreamDecoder(currentUrl);
                var size = vsd.FrameSize;
                // Invoke blocks this worker until the bitmap exists, so the first frame's copy
                // never finds _writeableBitmap null.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    InitWriteableBitmap(
                        (int)size.Width,
                        (int)size.Height
                    );
                });

                var sourceSize = vsd.FrameSize;
                var sourceFormat = vsd.PixelFormat;
                var destinationSize = sourceSize;
                // BGR24 matches the Bgr24 WriteableBitmap and the B,G,R byte order GDI+ uses for
                // Format24bppRgb, so pixels are copied without swapping channels.
                var destinationFormat = AVPixelFormat.AV_PIX_FMT_BGR24;
                using var vfc = new VideoFrameConverter(sourceSize, sourceFormat, destinationSize, destinationFormat);

                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // No frame is ready yet. The loop waits 1 ms and polls again instead of
                        // spinning the CPU.
                        if (!vsd.TryDecodeNextFrame(out AVFrame frame))
                        {
                            System.Threading.Thread.Sleep(1);
                            continue;
                        }

                        var convertedFrame = vfc.Convert(frame);

                        // Wraps the converter's output buffer without copying it. The stride comes
                        // from linesize[0], which can exceed width × 3 when rows are padded.
                        using var bitmap = new Bitmap(
                            convertedFrame.width,
                            convertedFrame.height,
                            convertedFrame.linesize[0],
                            System.Drawing.Imaging.PixelFormat.Format24bppRgb,
                            (IntPtr)convertedFrame.data[0]
                        );

                        // This is a synchronous copy on the UI thread. The using declaration
                        // disposes the wrapper only after the copy returns.
                        BitmapToImageSource(bitmap);
                    }
                    catch
                    {
                        // A failing frame is skipped. The loop pauses 10 ms and continues until
                        // cancelled, so one bad frame does not end the stream.
                        System.Threading.Thread.Sleep(10);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // 취소는 정상 종료
            }
            catch (Exception ex)
            {
                // ✅ 취소로 인해 난 예외는 로그 찍지 않고 조용히 종료
                if (token.IsCancellationRequested)
                    return;

                // Reached when opening the stream or creating the converter throws, since
                // per-frame errors are caught inside the loop.
                UpdateLogger.AppError($"CCTV FullScreen DecodeLoop 실패({currentUrl}): {ex.Message}");

                // 스트림 자체가 실패하면 이미지 비우기
                try
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        CAMERAIMAGE = null;
                    });
                }
                catch { }

                return;
            }
        }

        private void InitWriteableBitmap(int width, int height)
        {
            dispatcher.Invoke(() =>
            {
                _writeableBitmap = new WriteableBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Bgr24, null);
                CAMERAIMAGE = _writeableBitmap;
            });
        }

        private void BitmapToImageSource(Bitmap bitmap)
        {
            dispatcher.Invoke(() =>
            {
                // Both rectangles have the same size: the first is in GDI+ types to lock the
                // source, the second in WPF types to address the target. For 1920×1080 with a
                // 5760-byte stride, the copy is 5760 × 1080 = 6,220,800 bytes.
                var rect = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
                var rect2 = new System.Windows.Int32Rect(0, 0, bitmap.Width, bitmap.Height);
                var bitmapData = bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, bitmap.PixelFormat);

                _writeableBitmap.Lock();
                _writeableBitmap.WritePixels(rect2, bitmapData.Scan0, bitmapData.Stride * bitmap.Height, bitmapData.Stride);
                _writeableBitmap.Unlock();

                // Unlocked only after WritePixels has finished, because Scan0 is valid only while
                // the bits are locked.
                bitmap.UnlockBits(bitmapData);
            });
        }

        private void CmdCloseButtonClick()
        {
            // Stops and closes only when the main window is a MainWindow whose DataContext is a
            // MainWindowViewModel; otherwise the command does nothing.
            var rootWindow = System.Windows.Application.Current.MainWindow as MainWindow;
            if (rootWindow != null && rootWindow.DataContext is MainWindowViewModel mainWindowViewModel)
            {
                StopDecode();
                _cctvFullScreenWindow.Close();
            }
        }
    }
}
