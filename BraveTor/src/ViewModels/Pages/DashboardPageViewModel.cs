/*
 * Runs a WPF dashboard page that lists sites for a map picker and polls device status counts on a
 * five second timer. It turns those counts into bound counts, percentages, progress bar animations
 * and a solid gauge for the overall operation ratio. The constructor builds the gauge and hooks
 * the page's Loaded event; each load fetches sites, then WhatIsSolution restarts the timer and
 * runs one fetch at once. On demand and on each tick, the first true of five check flags, tested
 * in a fixed order, picks a GetData_* method. That method stores query results in per-category
 * lists, and its CodeSetData_* partner copies the first row of those lists into the shared
 * properties before setOperationRatio combines end devices and gateways.
 */
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Extensions;
using LiveChartsCore.SkiaSharpView.Painting;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;


namespace BraveTor.ViewModels.Pages
{
    /// <summary>
    /// View model behind the dashboard page; it holds the page instance and reaches into it
    /// directly for the map grid and the progress bars, so it only works with that page's named
    /// elements.
    /// </summary>
    public class DashboardPageViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// One query object serves every site and device fetch in this class, so all queries go
        /// through the same instance.
        /// </summary>
        SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();

        /// <summary>
        /// Both arguments are kept for the view model's lifetime: the main window view model
        /// supplies the user level, the site id, the image path and the current frame page, and the
        /// page supplies the controls that get animated or painted.
        /// </summary>
        public DashboardPageViewModel(MainWindowViewModel mainWindowViewModel, DashboardPage dashboardPage)
        {
            this._mainWindowViewModel = mainWindowViewModel;
            this._dashboardPage = dashboardPage;

            SiteChangedCommand = new RelayCommand(CmdSiteChanged);

            ProgressBarAnimationCommand = new RelayCommand<string>(CmdProgressBarAnimation);

            WhatIsSolutionCommand = new RelayCommand(WhatIsSolution);

            // The gauge is bound to this value object rather than to a number property, so later
            // changes to its Value redraw the gauge without rebuilding OperationRatio_Series.
            OperationRatio_Value = new ObservableValue
            {
                Value = 0
            };

            // Builds two stacked gauge items: the first draws the operation ratio value, and the
            // second is the background track drawn behind it. Both use the same inner radius, so
            // the value arc sits exactly on the track.
            OperationRatio_Series = GaugeGenerator.BuildSolidGauge(

                 new GaugeItem(
                     OperationRatio_Value,
                     series =>
                     {
                         // A nine-stop radial gradient that mirrors its stops, so the outer and
                         // inner edges of the ring match. A small relative radius with the Repeat
                         // tile mode repeats the gradient in bands across the arc.
                         series.Fill = new RadialGradientPaint(new SkiaSharp.SKColor[]
                                                               {
                                                                   SkiaSharp.SKColor.Parse("#337CCF"),
                                                                   SkiaSharp.SKColor.Parse("#1450A3"),
                                                                   SkiaSharp.SKColor.Parse("#191d88"),
                                                                   SkiaSharp.SKColor.Parse("#191d88"),
                                                                   SkiaSharp.SKColor.Parse("#191d88"),
                                                                   SkiaSharp.SKColor.Parse("#191d88"),
                                                                   SkiaSharp.SKColor.Parse("#191d88"),
                                                                   SkiaSharp.SKColor.Parse("#1450A3"),
                                                                   SkiaSharp.SKColor.Parse("#337CCF")
                                                               },
                                                               null,
                                                               0.082f,
                                                               null,
                                                               SkiaSharp.SKShaderTileMode.Repeat
                                                               );


                         series.DataLabelsSize = 30;

                         series.DataLabelsPaint = new SolidColorPaint(SkiaSharp.SKColors.Black)
                         {
                             SKTypeface = SkiaSharp.SKTypeface.FromFamilyName("Malgun Gothic", SkiaSharp.SKFontStyleWeight.Normal, SkiaSharp.SKFontStyleWidth.Normal, SkiaSharp.SKFontStyleSlant.Upright)
                         };

                         // Putting the label at the chart centre makes the percentage text sit
                         // inside the ring instead of beside the arc.
                         series.DataLabelsPosition = LiveChartsCore.Measure.PolarLabelsPosition.ChartCenter;

                         series.DataLabelsPadding = new LiveChartsCore.Drawing.Padding(0, 0, 0, 10);

                         // The label shows the raw primary value with a percent sign, for example
                         // 87.5 becomes "87.5 %". The value is already rounded to one decimal in
                         // setOperationRatio, so no format string is needed here.
                         series.DataLabelsFormatter = val => $"{val.Coordinate.PrimaryValue} %";

                         series.InnerRadius = 72;
                     }),

                 new GaugeItem(GaugeItem.Background,
                     series =>
                     {
                         // Matches the value arc's inner radius of 72 so the track and the arc
                         // have the same thickness.
                         series.InnerRadius = 72;
                         series.Fill = new SolidColorPaint(new SkiaSharp.SKColor(245, 245, 245, 245));
                         series.CornerRadius = 10;
                     })
                        );
            // All data loading waits for the page's Loaded event, not the constructor. Loaded can
            // fire again each time the page is shown, and every time it does, the sites are
            // reloaded and the timer restarts.
            _dashboardPage.Loaded += _dashboardPage_Loaded;
        }

        /// <summary>
        /// Runs on every page load, in this order: load sites, set the site combo box visibility,
        /// select the all-solutions view, then run WhatIsSolution. The sites load first so the
        /// combo box has items before it can become visible.
        /// </summary>
        private async void _dashboardPage_Loaded(object sender, RoutedEventArgs e)
        {
            await GetSiteInfo();
            // Level 1 users get the combo box because GetSiteInfo loads every site for them; any
            // other level gets only its own site, so the picker is hidden.
            if(_mainWindowViewModel.user.level == 1)
            {
                VISI_SiteComboBox = Visibility.Visible;
            } else
            {
                VISI_SiteComboBox = Visibility.Collapsed;
            }
            

            // Forces the all-solutions view on each load. Because WhatIsSolution checks
            // IsCheck_SolutionALL first, this wins even if another check flag was left true.
            IsCheck_SolutionALL = true;
            // Called directly rather than through WhatIsSolutionCommand; it restarts the timer and
            // fetches the all-solutions counts immediately, without waiting five seconds.
            WhatIsSolution();

        }

        private Visibility _VISI_MultiFireButton;
        /// <summary>
        /// The visibility and check-flag setters raise change notification on every assignment,
        /// even when the value is the same, unlike the count and percent setters further down.
        /// </summary>
        public Visibility VISI_MultiFireButton
        {
            get
            {
                return this._VISI_MultiFireButton;
            }
            set
            {
                this._VISI_MultiFireButton = value;
                OnPropertyChanged("VISI_MultiFireButton");
            }
        }
        private Visibility _VISI_HybridFireButton;
        public Visibility VISI_HybridFireButton
        {
            get
            {
                return this._VISI_HybridFireButton;
            }
            set
            {
                this._VISI_HybridFireButton = value;
                OnPropertyChanged("VISI_HybridFireButton");
            }
        }
        private Visibility _VISI_TagButton;
        public Visibility VISI_TagButton
        {
            get
            {
                return this._VISI_TagButton;
            }
            set
            {
                this._VISI_TagButton = value;
                OnPropertyChanged("VISI_TagButton");
            }
        }
        private Visibility _VISI_AdditionButton;
        public Visibility VISI_AdditionButton
        {
            get
            {
                return this._VISI_AdditionButton;
            }
            set
            {
                this._VISI_AdditionButton = value;
                OnPropertyChanged("VISI_AdditionButton");
            }
        }

        private bool _IsCheck_SolutionALL;
        /// <summary>
        /// The five IsCheck_* flags pick which device category is fetched. WhatIsSolution and the
        /// timer tick test them in the order SolutionALL, MultiFire, HybridFire, Tag, Addition, and
        /// only the first true flag is used.
        /// </summary>
        public bool IsCheck_SolutionALL
        {
            get
            {
                return this._IsCheck_SolutionALL;
            }
            set
            {
                this._IsCheck_SolutionALL = value;
                OnPropertyChanged("IsCheck_SolutionALL");
            }
        }

        private bool _IsCheck_MultiFire;
        public bool IsCheck_MultiFire
        {
            get
            {
                return this._IsCheck_MultiFire;
            }
            set
            {
                this._IsCheck_MultiFire = value;
                OnPropertyChanged("IsCheck_MultiFire");
            }
        }

        private bool _IsCheck_HybridFire;
        public bool IsCheck_HybridFire
        {
            get
            {
                return this._IsCheck_HybridFire;
            }
            set
            {
                this._IsCheck_HybridFire = value;
                OnPropertyChanged("IsCheck_HybridFire");
            }
        }

        private bool _IsCheck_Tag;
        public bool IsCheck_Tag
        {
            get
            {
                return this._IsCheck_Tag;
            }
            set
            {
                this._IsCheck_Tag = value;
                OnPropertyChanged("IsCheck_Tag");
            }
        }
        private bool _IsCheck_Addition;
        public bool IsCheck_Addition
        {
            get
            {
                return this._IsCheck_Addition;
            }
            set
            {
                this._IsCheck_Addition = value;
                OnPropertyChanged("IsCheck_Addition");
            }
        }

        private double _TotalEndDevice_Count;
        /// <summary>
        /// The count and percent setters raise change notification only when the value really
        /// changes, so a five second poll that returns the same numbers does not trigger rebinding.
        /// </summary>
        public double TotalEndDevice_Count
        {
            get
            {
                return _TotalEndDevice_Count;
            }
            set
            {
                if (_TotalEndDevice_Count != value)
                {
                    _TotalEndDevice_Count = value;
                    OnPropertyChanged("TotalEndDevice_Count");
                }
            }
        }
        private double _TotalEndDevice_Percent;
        /// <summary>
        /// Each *_Percent value is the share of its category total in the range 0 to 100, rounded
        /// to one decimal. The Total percent is 100 whenever the total is positive and 0 otherwise,
        /// so the total bar reads full or empty.
        /// </summary>
        public double TotalEndDevice_Percent
        {
            get
            {
                return _TotalEndDevice_Percent;
            }
            set
            {
                if (_TotalEndDevice_Percent != value)
                {
                    _TotalEndDevice_Percent = value;
                    OnPropertyChanged("TotalEndDevice_Percent");
                }
            }
        }

        private double _NormalEndDevice_Count;
        public double NormalEndDevice_Count
        {
            get
            {
                return _NormalEndDevice_Count;
            }
            set
            {
                if (_NormalEndDevice_Count != value)
                {
                    _NormalEndDevice_Count = value;
                    OnPropertyChanged("NormalEndDevice_Count");
                }
            }
        }
        private double _NormalEndDevice_Percent;
        public double NormalEndDevice_Percent
        {
            get
            {
                return _NormalEndDevice_Percent;
            }
            set
            {
                if (_NormalEndDevice_Percent != value)
                {
                    _NormalEndDevice_Percent = value;
                    OnPropertyChanged("NormalEndDevice_Percent");
                }
            }
        }

        private double _NoDataEndDevice_Count;
        public double NoDataEndDevice_Count
        {
            get
            {
                return _NoDataEndDevice_Count;
            }
            set
            {
                if (_NoDataEndDevice_Count != value)
                {
                    _NoDataEndDevice_Count = value;
                    OnPropertyChanged("NoDataEndDevice_Count");
                }
            }
        }
        private double _NoDataEndDevice_Percent;
        public double NoDataEndDevice_Percent
        {
            get
            {
                return _NoDataEndDevice_Percent;
            }
            set
            {
                if (_NoDataEndDevice_Percent != value)
                {
                    _NoDataEndDevice_Percent = value;
                    OnPropertyChanged("NoDataEndDevice_Percent");
                }
            }
        }

        private double _LowBatteryEndDevice_Count;
        public double LowBatteryEndDevice_Count
        {
            get
            {
                return _LowBatteryEndDevice_Count;
            }
            set
            {
                if (_LowBatteryEndDevice_Count != value)
                {
                    _LowBatteryEndDevice_Count = value;
                    OnPropertyChanged("LowBatteryEndDevice_Count");
                }
            }
        }
        private double _LowBatteryEndDevice_Percent;
        public double LowBatteryEndDevice_Percent
        {
            get
            {
                return _LowBatteryEndDevice_Percent;
            }
            set
            {
                if (_LowBatteryEndDevice_Percent != value)
                {
                    _LowBatteryEndDevice_Percent = value;
                    OnPropertyChanged("LowBatteryEndDevice_Percent");
                }
            }
        }

        private double _TotalGateway_Count;
        public double TotalGateway_Count
        {
            get
            {
                return _TotalGateway_Count;
            }
            set
            {
                if (_TotalGateway_Count != value)
                {
                    _TotalGateway_Count = value;
                    OnPropertyChanged("TotalGateway_Count");
                }
            }
        }
        private double _TotalGateway_Percent;
        public double TotalGateway_Percent
        {
            get
            {
                return _TotalGateway_Percent;
            }
            set
            {
                if (_TotalGateway_Percent != value)
                {
                    _TotalGateway_Percent = value;
                    OnPropertyChanged("TotalGateway_Percent");
                }
            }
        }

        private double _NormalGateway_Count;
        public double NormalGateway_Count
        {
            get
            {
                return _NormalGateway_Count;
            }
            set
            {
                if (_NormalGateway_Count != value)
                {
                    _NormalGateway_Count = value;
                    OnPropertyChanged("NormalGateway_Count");
                }
            }
        }
        private double _NormalGateway_Percent;
        public double NormalGateway_Percent
        {
            get
            {
                return _NormalGateway_Percent;
            }
            set
            {
                if (_NormalGateway_Percent != value)
                {
                    _NormalGateway_Percent = value;
                    OnPropertyChanged("NormalGateway_Percent");
                }
            }
        }

        private double _NoDataGateway_Count;
        public double NoDataGateway_Count
        {
            get
            {
                return _NoDataGateway_Count;
            }
            set
            {
                if (_NoDataGateway_Count != value)
                {
                    _NoDataGateway_Count = value;
                    OnPropertyChanged("NoDataGateway_Count");
                }
            }
        }
        private double _NoDataGateway_Percent;
        public double NoDataGateway_Percent
        {
            get
            {
                return _NoDataGateway_Percent;
            }
            set
            {
                if (_NoDataGateway_Percent != value)
                {
                    _NoDataGateway_Percent = value;
                    OnPropertyChanged("NoDataGateway_Percent");
                }
            }
        }

        /// <summary>
        /// Private because only setOperationRatio writes it; the gauge reads it through
        /// OperationRatio_Series, which captured this same instance in the constructor.
        /// </summary>
        private ObservableValue OperationRatio_Value { get; set; }

        private IEnumerable<ISeries> _OperationRatio_Series;
        /// <summary>
        /// Set once in the constructor. The setter's reference check means only assigning a new
        /// series object would raise a change.
        /// </summary>
        public IEnumerable<ISeries> OperationRatio_Series
        {
            get
            {
                return _OperationRatio_Series;
            }
            set
            {
                if (_OperationRatio_Series != value)
                {
                    _OperationRatio_Series = value;
                    OnPropertyChanged("OperationRatio_Series");
                }
            }
        }

        private double _TotalDevice_Count;
        /// <summary>
        /// TotalDevice_Count, NormalDevice_Count and NoDataDevice_Count are sums of the end device
        /// and gateway values, written only by setOperationRatio.
        /// </summary>
        public double TotalDevice_Count
        {
            get
            {
                return _TotalDevice_Count;
            }
            set
            {
                if (_TotalDevice_Count != value)
                {
                    _TotalDevice_Count = value;
                    OnPropertyChanged("TotalDevice_Count");
                }
            }
        }

        private double _NormalDevice_Count;
        public double NormalDevice_Count
        {
            get
            {
                return _NormalDevice_Count;
            }
            set
            {
                if (_NormalDevice_Count != value)
                {
                    _NormalDevice_Count = value;
                    OnPropertyChanged("NormalDevice_Count");
                }
            }
        }

        private double _NoDataDevice_Count;
        public double NoDataDevice_Count
        {
            get
            {
                return _NoDataDevice_Count;
            }
            set
            {
                if (_NoDataDevice_Count != value)
                {
                    _NoDataDevice_Count = value;
                    OnPropertyChanged("NoDataDevice_Count");
                }
            }
        }

        /// <summary>
        /// Set from the end device rows only. Unlike the other device counts, it gets no gateway
        /// part and no percentage.
        /// </summary>
        private double _AlarmDevice_Count;
        public double AlarmDevice_Count
        {
            get
            {
                return _AlarmDevice_Count;
            }
            set
            {
                if (_AlarmDevice_Count != value)
                {
                    _AlarmDevice_Count = value;
                    OnPropertyChanged("AlarmDevice_Count");
                }
            }
        }

        /// <summary>
        /// Per-category result lists that each GetData_* method fills and its CodeSetData_* method
        /// reads. Each fetch replaces the list with the query's returned list, and only element 0
        /// is ever read, as one summary row of totals.
        /// </summary>
        private List<SOLDERASensorDataObject> _fireSensor = new List<SOLDERASensorDataObject>();
        private List<SOLDERASensorDataObject> _multiFireSensor = new List<SOLDERASensorDataObject>();
        private List<SOLDERASensorDataObject> _hybridFireSensor = new List<SOLDERASensorDataObject>();
        private List<SOLDERAGatewayDataObject> _fireGateway = new List<SOLDERAGatewayDataObject>();
        private List<SOLDERAGatewayDataObject> _multiFireGateway = new List<SOLDERAGatewayDataObject>();
        private List<SOLDERAGatewayDataObject> _hybridFireGateway = new List<SOLDERAGatewayDataObject>();
        /// <summary>
        /// _tag and _tagGateway are shared by the all-solutions view and the tag view, so both
        /// fetch paths overwrite them.
        /// </summary>
        private List<TagDataObject> _tag = new List<TagDataObject>();
        private List<TagGatewayDataObject> _tagGateway = new List<TagGatewayDataObject>();
        private List<SOLDERAAdditionDeviceDataObject> _addition = new List<SOLDERAAdditionDeviceDataObject>();
        private List<SOLDERAGatewayDataObject> _additionGateway = new List<SOLDERAGatewayDataObject>();
        // Raised at the start of every fetch. A fetch that resumes after a newer one has started
        // leaves the counts to the newer fetch.
        private int _fetchVersion;

        /// <summary>
        /// Replaced as a whole by SetSiteInfo, not edited in place, so the setter's notification
        /// makes the combo box rebind to the new list.
        /// </summary>
        private ObservableCollection<SiteDataObject> _siteCategories;
        public ObservableCollection<SiteDataObject> SiteCategories
        {
            get => _siteCategories;
            set
            {
                _siteCategories = value;
                OnPropertyChanged(nameof(SiteCategories));
            }
        }

        private SiteDataObject _selectedSite;
        /// <summary>
        /// Setting SelectedSite only raises notification. The map background changes only when
        /// SiteChangedCommand runs CmdSiteChanged.
        /// </summary>
        public SiteDataObject SelectedSite
        {
            get => _selectedSite;
            set
            {
                _selectedSite = value;
                OnPropertyChanged(nameof(SelectedSite));
            }
        }
        public ICommand SiteChangedCommand { get; }

        private Visibility _VISI_SiteComboBox;
        public Visibility VISI_SiteComboBox
        {
            get
            {
                return this._VISI_SiteComboBox;
            }
            set
            {
                this._VISI_SiteComboBox = value;
                OnPropertyChanged("VISI_SiteComboBox");
            }
        }
        /// <summary>
        /// Paints the site's map image as the MapGrid background. If there is no site or no uri,
        /// the background is cleared. If the download fails, a transparent image from the
        /// configured image folder is used instead.
        /// </summary>
        private async void CmdSiteChanged()
        {
            // A null uri is treated the same as no selection, and the else branch clears the map.
            if (SelectedSite != null && SelectedSite.uri != null)
            {
                // 이미지 다운로드 처리
                System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();
                byte[] imgData = null;
                // Any download error is swallowed, so a failed request leaves imgData null and the
                // local fallback file is loaded below.
                try
                {
                    imgData = await httpClient.GetByteArrayAsync(SelectedSite.uri.ToString());
                }
                catch
                {

                }
                if (imgData == null)
                {
                    // The fallback path is IMAGE_PATH plus a backslash and the file name, so
                    // IMAGE_PATH is expected to have no trailing separator.
                    imgData = File.ReadAllBytes(_mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + "\\Transparent.png");
                }
                if (imgData != null)
                {
                    ImageBrush brush = null;
                    // If the bytes cannot be decoded as an image, the catch leaves brush null, and
                    // the assignment below then clears the map background instead of keeping the
                    // old image.
                    try
                    {
                        System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource = new MemoryStream(imgData);
                        bitmapImage.EndInit();

                        // ImageBrush 생성, 배경으로 사용, 비율 유지
                        brush = new ImageBrush(bitmapImage);
                        // Uniform scaling keeps the image's aspect ratio, so a map that does not
                        // match the grid's shape gets empty margins rather than distortion.
                        brush.Stretch = Stretch.Uniform;
                    } catch
                    {
                        imgData = null;
                    }

                    // Runs whether decoding succeeded or not: a valid brush shows the image, and a
                    // null brush removes any earlier background.
                    _dashboardPage.MapGrid.Background = brush;
                }
            }
            else
            {
                // 이미지 지우기
                _dashboardPage.MapGrid.Background = null;
            }
        }

        #region DataTemplate
        public ICommand ProgressBarAnimationCommand { get; }
        /// <summary>
        /// Animates one progress bar to its bound percent. The string parameter picks the bar: 0 to
        /// 3 are the end device total, normal, no-data and low battery bars, and 4 to 6 are the
        /// gateway total, normal and no-data bars.
        /// </summary>
        private void CmdProgressBarAnimation(string parameter)
        {
            // The parameter arrives as a string, normally from a XAML CommandParameter. A
            // non-numeric string makes Convert.ToInt32 throw, and a null string becomes 0.
            int idx = Convert.ToInt32(parameter);

            // Numbers outside 0 to 6 match no case, so nothing is animated.
            switch (idx)
            {
                case 0:
                    // No From value is given, so each animation starts at the bar's current value
                    // and moves to the new percent over one second. For example, a bar at 40 that
                    // is given 55 slides up by 15.
                    DoubleAnimation doubleAnimation = new DoubleAnimation()
                    {
                        To = TotalEndDevice_Percent,
                        Duration = TimeSpan.FromMilliseconds(1000)
                    };
                    _dashboardPage.EndDevice_TotalBar.BeginAnimation(System.Windows.Controls.Primitives.RangeBase.ValueProperty, doubleAnimation);
                    break;
                case 1:
                    doubleAnimation = new DoubleAnimation()
                    {
                        To = NormalEndDevice_Percent,
                        Duration = TimeSpan.FromMilliseconds(1000)
                    };
                    _dashboardPage.EndDevice_NormalBar.BeginAnimation(System.Windows.Controls.Primitives.RangeBase.ValueProperty, doubleAnimation);
                    break;
                case 2:
                    doubleAnimation = new DoubleAnimation()
                    {
                        To = NoDataEndDevice_Percent,
                        Duration = TimeSpan.FromMilliseconds(1000)
                    };
                    _dashboardPage.EndDevice_NoDataBar.BeginAnimation(System.Windows.Controls.Primitives.RangeBase.ValueProperty, doubleAnimation);
                    break;
                // Low battery has no gateway counterpart, so the gateway bars use only 4 to 6.
                case 3:
                    doubleAnimation = new DoubleAnimation()
                    {
                        To = LowBatteryEndDevice_Percent,
                        Duration = TimeSpan.FromMilliseconds(1000)
                    };
                    _dashboardPage.EndDevice_LowBatteryBar.BeginAnimation(System.Windows.Controls.Primitives.RangeBase.ValueProperty, doubleAnimation);
                    break;
                case 4:
                    doubleAnimation = new DoubleAnimation()
                    {
                        To = TotalGateway_Percent,
                        Duration = TimeSpan.FromMilliseconds(1000)
                    };
                    _dashboardPage.Gateway_TotalBar.BeginAnimation(System.Windows.Controls.Primitives.RangeBase.ValueProperty, doubleAnimation);
                    break;
                case 5:
                    doubleAnimation = new DoubleAnimation()
                    {
                        To = NormalGateway_Percent,
                        Duration = TimeSpan.FromMilliseconds(1000)
                    };
                    _dashboardPage.Gateway_NormalBar.BeginAnimation(System.Windows.Controls.Primitives.RangeBase.ValueProperty, doubleAnimation);
                    break;
                case 6:
                    doubleAnimation = new DoubleAnimation()
                    {
                        To = NoDataGateway_Percent,
                        Duration = TimeSpan.FromMilliseconds(1000)
                    };
                    _dashboardPage.Gateway_NoDataBar.BeginAnimation(System.Windows.Controls.Primitives.RangeBase.ValueProperty, doubleAnimation);
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Combines end device and gateway counts into the device totals and sets the gauge to the
        /// normal share of all devices. For example, 40 end devices with 35 normal and 10 gateways
        /// with 9 normal give 44 of 50, which is 88.0.
        /// </summary>
        private void setOperationRatio()
        {
            TotalDevice_Count = TotalEndDevice_Count + TotalGateway_Count;
            NormalDevice_Count = NormalEndDevice_Count + NormalGateway_Count;
            NoDataDevice_Count = NoDataEndDevice_Count + NoDataGateway_Count;

            // Guards against dividing by zero: with no devices at all, the gauge shows 0 instead
            // of NaN.
            if (TotalDevice_Count > 0)
            {
                // Rounded to one decimal so the gauge label formatter shows at most one fractional
                // digit, for example 7 of 9 gives 77.8.
                OperationRatio_Value.Value = Math.Round((NormalDevice_Count / TotalDevice_Count) * 100, 1);
            }
            else
            {
                OperationRatio_Value.Value = 0;
            }
        }

        /// <summary>
        /// Loads the sites the user may see and hands them to SetSiteInfo; the user level decides
        /// whether the query is limited to the user's own site.
        /// </summary>
        private async System.Threading.Tasks.Task GetSiteInfo()
        {
            List<SiteDataObject> sites = new List<SiteDataObject>();
            // Level 1 calls the query with no argument; every other level passes its own site,
            // which matches the combo box being hidden for them.
            if (_mainWindowViewModel.user.level == 1)
            {
                sites = await selectQuery_Postgre.GetSiteDataListAsync();
            }
            else
            {
                sites = await selectQuery_Postgre.GetSiteDataListAsync(_mainWindowViewModel.user.site);
            }

            SetSiteInfo(sites);
        }

        /// <summary>
        /// Rebuilds SiteCategories from the query result and selects the first site. With an empty
        /// result, the collection becomes empty but SelectedSite keeps its previous value.
        /// </summary>
        private void SetSiteInfo(List<SiteDataObject> siteDataList)
        {
            if (siteDataList.Count > 0)
            {
                // SiteCategories 컬렉션에 데이터 추가
                SiteCategories = new ObservableCollection<SiteDataObject>();

                for (int i = 0; i < siteDataList.Count; i++)
                {
                    // Each site is copied into a new object built from its id, with name, both uri
                    // forms and the file name copied across, so the combo box does not share
                    // instances with the query result.
                    SiteCategories.Add(new SiteDataObject(siteDataList[i].id)
                    {
                        name = siteDataList[i].name,
                        str_uri = siteDataList[i].str_uri,
                        file_name = siteDataList[i].file_name,
                        uri = siteDataList[i].uri
                    });
                }
                // Selecting the first item gives the combo box an initial choice; this alone does
                // not load the map image.
                SelectedSite = SiteCategories[0];
            }
            else
            {
                // An empty collection rather than null, so bindings to SiteCategories always have
                // a list to show.
                SiteCategories = new ObservableCollection<SiteDataObject>();
            }
        }

        public ICommand WhatIsSolutionCommand { get; }
        /// <summary>
        /// Reruns the selected category fetch at once and restarts the five second polling. This is
        /// the handler for WhatIsSolutionCommand and is also called on page load.
        /// </summary>
        private async void WhatIsSolution()
        {
            // Stopping and then starting restarts the DispatcherTimer's interval, so the next tick
            // comes a full five seconds after this immediate fetch rather than right after it.
            Dashboard_StopTimer();
            Dashboard_StartTimer();
            // Same priority chain as the timer tick: the first true flag wins, and if none is
            // true, nothing is fetched here.
            if (IsCheck_SolutionALL)
            {
                await GetData_SolutionALL();
            }
            else if (IsCheck_MultiFire)
            {
                await GetData_MultiFire();
            }
            else if (IsCheck_HybridFire)
            {
                await GetData_HybridFire();
            }
            else if (IsCheck_Tag)
            {
                await GetData_Tag();
            }
            else if (IsCheck_Addition)
            {
                await GetData_Addition();
            }
        }

        internal MainWindowViewModel _mainWindowViewModel;
        DashboardPage _dashboardPage;
        /// <summary>
        /// A single timer whose interval and Tick handler are set up once by Dashboard_Work and
        /// then only stopped and restarted.
        /// </summary>
        DispatcherTimer _dashboard_timer = new DispatcherTimer();
        /// <summary>
        /// The first call sets up the timer through Dashboard_Work and marks it with
        /// _dashboard_IsTimerTick; later calls just restart it. Without the flag, every call would
        /// add another Tick handler and run each fetch several times per tick.
        /// </summary>
        private void Dashboard_StartTimer()
        {
            if (!_dashboard_IsTimerTick)
            {
                Dashboard_Work();
                _dashboard_timer.Start();
                _dashboard_IsTimerTick = true;
            }
            else
            {
                // Restarting a timer that is already running is harmless, so this branch does not
                // check IsEnabled.
                _dashboard_timer.Start();
            }
        }
        /// <summary>
        /// Stops only an enabled timer. The Tick handler stays attached, so a later
        /// Dashboard_StartTimer resumes polling without subscribing again.
        /// </summary>
        private void Dashboard_StopTimer()
        {
            if (_dashboard_timer != null && _dashboard_timer.IsEnabled)
            {
                _dashboard_timer.Stop();
            }
        }
        /// <summary>
        /// True once Dashboard_Work has attached the Tick handler; it is never reset, so the
        /// handler is attached exactly once per view model.
        /// </summary>
        bool _dashboard_IsTimerTick;
        /// <summary>
        /// Sets a five second interval and attaches the polling handler. It must run before the
        /// first Start, which Dashboard_StartTimer ensures by calling it first.
        /// </summary>
        private void Dashboard_Work()
        {
            //work define
            _dashboard_timer.Interval = TimeSpan.FromSeconds(5);

            //work action
            _dashboard_timer.Tick += async (s, e) =>
            {
                // Each tick runs the same flag priority as WhatIsSolution, so changing a flag
                // without running the command still takes effect on the next tick.
                if (IsCheck_SolutionALL)
                {
                    await GetData_SolutionALL();
                }
                else if (IsCheck_MultiFire)
                {
                    await GetData_MultiFire();
                }
                else if (IsCheck_HybridFire)
                {
                    await GetData_HybridFire();
                }
                else if (IsCheck_Tag)
                {
                    await GetData_Tag();
                }
                else if (IsCheck_Addition)
                {
                    await GetData_Addition();
                }

                // After each fetch the timer stops itself once the main frame shows another page,
                // so polling ends after leaving the dashboard; the next Loaded event starts it
                // again through WhatIsSolution.
                if (this._mainWindowViewModel.FramePage != _dashboardPage)
                {
                    Dashboard_StopTimer();
                }
            };
        }

        /// <summary>
        /// Fetches sensor, gateway, tag and addition summaries and writes their combined values.
        /// The fire and addition queries use the all or site scope, while both tag queries are
        /// called with no scope argument.
        /// </summary>
        private async System.Threading.Tasks.Task GetData_SolutionALL()
        {
            // Takes a new version number before any await; if a newer fetch starts while this one
            // waits, the check below stops this one from writing the shared properties.
            int version = ++_fetchVersion;
            // fire list clear
            _fireSensor.Clear();
            _fireGateway.Clear();
            _tag.Clear();
            _tagGateway.Clear();
            _addition.Clear();

            // Tag queries are made in both branches without the user's site, so tag counts do not
            // follow the level check below.
            _tag = await selectQuery_Postgre.GetTag();
            _tagGateway = await selectQuery_Postgre.GetTagGateway();


            // 일반 화재
            List<SOLDERASensorDataObject> fire = new List<SOLDERASensorDataObject>();
            List<SOLDERAGatewayDataObject> fireGateway = new List<SOLDERAGatewayDataObject>();
            List<SOLDERAAdditionDeviceDataObject> addition = new List<SOLDERAAdditionDeviceDataObject>();
            // Level 1 uses the "all" scope with "0" as the value; other levels use the "site"
            // scope with their own site id as a string. The same pattern is used in every category
            // fetch.
            if (_mainWindowViewModel.user.level == 1)
            {
                fire = await selectQuery_Postgre.GetFireSensor("all", "0");
                _fireSensor = fire;
                fireGateway = await selectQuery_Postgre.GetFireGateway("all", "0");
                _fireGateway = fireGateway;

                addition = await selectQuery_Postgre.GetAdditionDevice("all", "0");
                _addition = addition;
            }
            else
            {
                fire = await selectQuery_Postgre.GetFireSensor("site", _mainWindowViewModel.user.site.ToString());
                _fireSensor = fire;
                fireGateway = await selectQuery_Postgre.GetFireGateway("site", _mainWindowViewModel.user.site.ToString());
                _fireGateway = fireGateway;

                addition = await selectQuery_Postgre.GetAdditionDevice("site", _mainWindowViewModel.user.site.ToString());
                _addition = addition;
            }


            // Drops a stale result. For example, a tick fetch numbered 3 that finishes after the
            // user starts fetch 4 returns here, leaving fetch 4 to set the counts.
            if (version != _fetchVersion) return;
            CodeSetData_SOLUTIONALL();
        }
        /// <summary>
        /// Sums the first row of the fire sensor, tag and addition lists into the end device
        /// counts, and the first row of the fire gateway and tag gateway lists into the gateway
        /// counts. Every list it reads must hold at least one row.
        /// </summary>
        private void CodeSetData_SOLUTIONALL()
        {
            // Each list is read only at index 0, so each query is expected to return one summary
            // row of totals per category.
            TotalEndDevice_Count = _fireSensor[0].total + _tag[0].total + _addition[0].total;
            NormalEndDevice_Count = _fireSensor[0].normal + _tag[0].normal + _addition[0].normal;
            AlarmDevice_Count = _fireSensor[0].alarm + _tag[0].alarm + _addition[0].alarm;
            NoDataEndDevice_Count = _fireSensor[0].drop + _tag[0].drop + _addition[0].drop;
            LowBatteryEndDevice_Count = _fireSensor[0].lowbat + _tag[0].lowbat + _addition[0].lowbat;


            // Percentages are computed only for a positive total; a zero total sets all of them to
            // 0 instead of dividing by zero.
            if (TotalEndDevice_Count > 0)
            {
                TotalEndDevice_Percent = 100;
                NormalEndDevice_Percent = Math.Round((NormalEndDevice_Count / TotalEndDevice_Count) * 100, 1);
                NoDataEndDevice_Percent = Math.Round((NoDataEndDevice_Count / TotalEndDevice_Count) * 100, 1);
                LowBatteryEndDevice_Percent = Math.Round((LowBatteryEndDevice_Count / TotalEndDevice_Count) * 100, 1);
            }
            else
            {
                TotalEndDevice_Percent = 0;
                NormalEndDevice_Percent = 0;
                NoDataEndDevice_Percent = 0;
                LowBatteryEndDevice_Percent = 0;
            }

            // In this view the gateway totals come from fire and tag gateways only; addition
            // gateways are not fetched on this path.
            TotalGateway_Count = _fireGateway[0].total + _tagGateway[0].total;
            NormalGateway_Count = _fireGateway[0].normal + _tagGateway[0].normal;
            NoDataGateway_Count = _fireGateway[0].drop + _tagGateway[0].drop;

            if (TotalGateway_Count > 0)
            {
                TotalGateway_Percent = 100;
                NormalGateway_Percent = Math.Round((NormalGateway_Count / TotalGateway_Count) * 100, 1);
                NoDataGateway_Percent = Math.Round((NoDataGateway_Count / TotalGateway_Count) * 100, 1);
            }
            else
            {
                TotalGateway_Percent = 0;
                NormalGateway_Percent = 0;
                NoDataGateway_Percent = 0;
            }

            // Runs last because it reads the end device and gateway counts that were just set
            // above.
            setOperationRatio();
        }


        /// <summary>
        /// Fetches the multi fire sensor and gateway summaries for the user's scope and hands them
        /// to CodeSetData_MultiFire, unless a newer fetch has started in the meantime.
        /// </summary>
        private async System.Threading.Tasks.Task GetData_MultiFire()
        {
            int version = ++_fetchVersion;
            // fire list clear
            _multiFireSensor.Clear();
            _multiFireGateway.Clear();


            // 다중 화재
            List<SOLDERASensorDataObject> multi = new List<SOLDERASensorDataObject>();
            List<SOLDERAGatewayDataObject> multiGateway = new List<SOLDERAGatewayDataObject>();
            if (_mainWindowViewModel.user.level == 1)
            {
                multi = await selectQuery_Postgre.GetMultiFireSensor("all", "0");
                _multiFireSensor = multi;
                multiGateway = await selectQuery_Postgre.GetMultiFireGateway("all", "0");
                _multiFireGateway = multiGateway;
            }
            else
            {
                multi = await selectQuery_Postgre.GetMultiFireSensor("site", _mainWindowViewModel.user.site.ToString());
                _multiFireSensor = multi;
                multiGateway = await selectQuery_Postgre.GetMultiFireGateway("site", _mainWindowViewModel.user.site.ToString());
                _multiFireGateway = multiGateway;
            }


            // Same stale-fetch check as the other categories: only the most recently started fetch
            // writes the shared properties.
            if (version != _fetchVersion) return;
            CodeSetData_MultiFire();
        }
        /// <summary>
        /// Copies the first multi fire sensor row into the end device values and the first gateway
        /// row into the gateway values, then computes percentages and the operation ratio.
        /// </summary>
        private void CodeSetData_MultiFire()
        {
            // Unlike the all-solutions view, nothing is summed here; each count comes from a
            // single row.
            TotalEndDevice_Count = _multiFireSensor[0].total;
            NormalEndDevice_Count = _multiFireSensor[0].normal;
            AlarmDevice_Count = _multiFireSensor[0].alarm;
            NoDataEndDevice_Count = _multiFireSensor[0].drop;
            LowBatteryEndDevice_Count = _multiFireSensor[0].lowbat;

            if (TotalEndDevice_Count > 0)
            {
                TotalEndDevice_Percent = 100;
                NormalEndDevice_Percent = Math.Round((NormalEndDevice_Count / TotalEndDevice_Count) * 100, 1);
                NoDataEndDevice_Percent = Math.Round((NoDataEndDevice_Count / TotalEndDevice_Count) * 100, 1);
                LowBatteryEndDevice_Percent = Math.Round((LowBatteryEndDevice_Count / TotalEndDevice_Count) * 100, 1);
            }
            else
            {
                TotalEndDevice_Percent = 0;
                NormalEndDevice_Percent = 0;
                NoDataEndDevice_Percent = 0;
                LowBatteryEndDevice_Percent = 0;
            }

            TotalGateway_Count = _multiFireGateway[0].total;
            NormalGateway_Count = _multiFireGateway[0].normal;
            NoDataGateway_Count = _multiFireGateway[0].drop;

            if (TotalGateway_Count > 0)
            {
                TotalGateway_Percent = 100;
                NormalGateway_Percent = Math.Round((NormalGateway_Count / TotalGateway_Count) * 100, 1);
                NoDataGateway_Percent = Math.Round((NoDataGateway_Count / TotalGateway_Count) * 100, 1);
            }
            else
            {
                TotalGateway_Percent = 0;
                NormalGateway_Percent = 0;
                NoDataGateway_Percent = 0;
            }

            setOperationRatio();
        }

        /// <summary>
        /// Same flow as the multi fire fetch, but it uses the hybrid fire sensor and gateway
        /// queries.
        /// </summary>
        private async System.Threading.Tasks.Task GetData_HybridFire()
        {
            int version = ++_fetchVersion;
            // fire list clear
            _hybridFireSensor.Clear();
            _hybridFireGateway.Clear();


            // 복합 화재
            List<SOLDERASensorDataObject> hybrid = new List<SOLDERASensorDataObject>();
            List<SOLDERAGatewayDataObject> hybridGateway = new List<SOLDERAGatewayDataObject>();
            if (_mainWindowViewModel.user.level == 1)
            {
                hybrid = await selectQuery_Postgre.GetHybridFireSensor("all", "0");
                _hybridFireSensor = hybrid;
                hybridGateway = await selectQuery_Postgre.GetHybridFireGateway("all", "0");
                _hybridFireGateway = hybridGateway;
            }
            else
            {
                hybrid = await selectQuery_Postgre.GetHybridFireSensor("site", _mainWindowViewModel.user.site.ToString());
                _hybridFireSensor = hybrid;
                hybridGateway = await selectQuery_Postgre.GetHybridFireGateway("site", _mainWindowViewModel.user.site.ToString());
                _hybridFireGateway = hybridGateway;
            }


            if (version != _fetchVersion) return;
            CodeSetData_HybridFire();
        }
        /// <summary>
        /// Reads the first hybrid fire sensor row and gateway row into the shared values, with the
        /// same zero-total guard and one-decimal rounding as the other categories.
        /// </summary>
        private void CodeSetData_HybridFire()
        {
            TotalEndDevice_Count = _hybridFireSensor[0].total;
            NormalEndDevice_Count = _hybridFireSensor[0].normal;
            AlarmDevice_Count = _hybridFireSensor[0].alarm;
            NoDataEndDevice_Count = _hybridFireSensor[0].drop;
            LowBatteryEndDevice_Count = _hybridFireSensor[0].lowbat;

            if (TotalEndDevice_Count > 0)
            {
                TotalEndDevice_Percent = 100;
                NormalEndDevice_Percent = Math.Round((NormalEndDevice_Count / TotalEndDevice_Count) * 100, 1);
                NoDataEndDevice_Percent = Math.Round((NoDataEndDevice_Count / TotalEndDevice_Count) * 100, 1);
                LowBatteryEndDevice_Percent = Math.Round((LowBatteryEndDevice_Count / TotalEndDevice_Count) * 100, 1);
            }
            else
            {
                TotalEndDevice_Percent = 0;
                NormalEndDevice_Percent = 0;
                NoDataEndDevice_Percent = 0;
                LowBatteryEndDevice_Percent = 0;
            }

            TotalGateway_Count = _hybridFireGateway[0].total;
            NormalGateway_Count = _hybridFireGateway[0].normal;
            NoDataGateway_Count = _hybridFireGateway[0].drop;

            if (TotalGateway_Count > 0)
            {
                TotalGateway_Percent = 100;
                NormalGateway_Percent = Math.Round((NormalGateway_Count / TotalGateway_Count) * 100, 1);
                NoDataGateway_Percent = Math.Round((NoDataGateway_Count / TotalGateway_Count) * 100, 1);
            }
            else
            {
                TotalGateway_Percent = 0;
                NormalGateway_Percent = 0;
                NoDataGateway_Percent = 0;
            }

            setOperationRatio();
        }


        /// <summary>
        /// Fetches the tag and tag gateway summaries. These queries take no scope argument, so,
        /// unlike the other categories, no user level check happens here.
        /// </summary>
        private async System.Threading.Tasks.Task GetData_Tag()
        {
            int version = ++_fetchVersion;
            // fire list clear
            _tag.Clear();
            _tagGateway.Clear();

            // Replaces the lists that were just cleared; the Clear calls above act on the old list
            // objects, not on these results.
            _tag = await selectQuery_Postgre.GetTag();
            _tagGateway = await selectQuery_Postgre.GetTagGateway();


            if (version != _fetchVersion) return;
            CodeSetData_Tag();
        }
        /// <summary>
        /// Same mapping as the other categories, but all counts are set before any percentage; the
        /// result is the same because each percent reads only counts set earlier.
        /// </summary>
        private void CodeSetData_Tag()
        {
            TotalEndDevice_Count = _tag[0].total;
            NormalEndDevice_Count = _tag[0].normal;
            AlarmDevice_Count = _tag[0].alarm;
            NoDataEndDevice_Count = _tag[0].drop;
            LowBatteryEndDevice_Count = _tag[0].lowbat;

            TotalGateway_Count = _tagGateway[0].total;
            NormalGateway_Count = _tagGateway[0].normal;
            NoDataGateway_Count = _tagGateway[0].drop;

            if (TotalEndDevice_Count > 0)
            {
                TotalEndDevice_Percent = 100;
                NormalEndDevice_Percent = Math.Round((NormalEndDevice_Count / TotalEndDevice_Count) * 100, 1);
                NoDataEndDevice_Percent = Math.Round((NoDataEndDevice_Count / TotalEndDevice_Count) * 100, 1);
                LowBatteryEndDevice_Percent = Math.Round((LowBatteryEndDevice_Count / TotalEndDevice_Count) * 100, 1);
            }
            else
            {
                TotalEndDevice_Percent = 0;
                NormalEndDevice_Percent = 0;
                NoDataEndDevice_Percent = 0;
                LowBatteryEndDevice_Percent = 0;
            }

            if (TotalGateway_Count > 0)
            {
                TotalGateway_Percent = 100;
                NormalGateway_Percent = Math.Round((NormalGateway_Count / TotalGateway_Count) * 100, 1);
                NoDataGateway_Percent = Math.Round((NoDataGateway_Count / TotalGateway_Count) * 100, 1);
            }
            else
            {
                TotalGateway_Percent = 0;
                NormalGateway_Percent = 0;
                NoDataGateway_Percent = 0;
            }

            setOperationRatio();
        }

        /// <summary>
        /// Fetches the addition device and addition gateway summaries for the user's scope; it is
        /// the only path that reads addition gateways.
        /// </summary>
        private async System.Threading.Tasks.Task GetData_Addition()
        {
            int version = ++_fetchVersion;
            // fire list clear
            _addition.Clear();
            _additionGateway.Clear();


            // ADDITION
            List<SOLDERAAdditionDeviceDataObject> addition = new List<SOLDERAAdditionDeviceDataObject>();
            List<SOLDERAGatewayDataObject> additionGateway = new List<SOLDERAGatewayDataObject>();
            if (_mainWindowViewModel.user.level == 1)
            {
                addition = await selectQuery_Postgre.GetAdditionDevice("all", "0");
                _addition = addition;
                additionGateway = await selectQuery_Postgre.GetAdditionGateway("all", "0");
                _additionGateway = additionGateway;
            }
            else
            {
                addition = await selectQuery_Postgre.GetAdditionDevice("site", _mainWindowViewModel.user.site.ToString());
                _addition = addition;
                additionGateway = await selectQuery_Postgre.GetAdditionGateway("site", _mainWindowViewModel.user.site.ToString());
                _additionGateway = additionGateway;
            }



            // Drops this result if a newer fetch started while the queries were running.
            if (version != _fetchVersion) return;
            CodeSetData_Addition();
        }
        /// <summary>
        /// Reads the first addition device row and the first addition gateway row into the shared
        /// values, then updates the percentages and the gauge.
        /// </summary>
        private void CodeSetData_Addition()
        {
            TotalEndDevice_Count = _addition[0].total;
            NormalEndDevice_Count = _addition[0].normal;
            AlarmDevice_Count = _addition[0].alarm;
            NoDataEndDevice_Count = _addition[0].drop;
            LowBatteryEndDevice_Count = _addition[0].lowbat;

            if (TotalEndDevice_Count > 0)
            {
                TotalEndDevice_Percent = 100;
                NormalEndDevice_Percent = Math.Round((NormalEndDevice_Count / TotalEndDevice_Count) * 100, 1);
                NoDataEndDevice_Percent = Math.Round((NoDataEndDevice_Count / TotalEndDevice_Count) * 100, 1);
                LowBatteryEndDevice_Percent = Math.Round((LowBatteryEndDevice_Count / TotalEndDevice_Count) * 100, 1);
            }
            else
            {
                TotalEndDevice_Percent = 0;
                NormalEndDevice_Percent = 0;
                NoDataEndDevice_Percent = 0;
                LowBatteryEndDevice_Percent = 0;
            }

            // Here the gateway values come from the addition gateway query, while the
            // all-solutions view builds its gateway totals without it.
            TotalGateway_Count = _additionGateway[0].total;
            NormalGateway_Count = _additionGateway[0].normal;
            NoDataGateway_Count = _additionGateway[0].drop;

            if (TotalGateway_Count > 0)
            {
                TotalGateway_Percent = 100;
                NormalGateway_Percent = Math.Round((NormalGateway_Count / TotalGateway_Count) * 100, 1);
                NoDataGateway_Percent = Math.Round((NoDataGateway_Count / TotalGateway_Count) * 100, 1);
            }
            else
            {
                TotalGateway_Percent = 0;
                NormalGateway_Percent = 0;
                NoDataGateway_Percent = 0;
            }

            // Combines the addition end device and gateway values into the gauge ratio, using the
            // same calculation as every other category.
            setOperationRatio();
        }
    }
}
