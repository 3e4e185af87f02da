/*
 * Drives a map page that shows a site, building or floor image with tag areas on it and, at floor
 * level, device, memo and CCTV icons read through the PostgreSQL query builders. On the page's
 * first Loaded event, PageInitMonitoring sizes the canvas to the image (setMap). setNode then
 * draws the areas, and for a floor, getFloorNode creates one control per device and
 * ApplyNodeUpdatesAsync fills in positions, scales, labels and alarm states. FastPageNodeUpdate
 * reruns that update pass later. A semaphore keeps it from overlapping a floor load, and a
 * generation counter drops loads overtaken by a newer navigation. Mouse handlers give Shift+wheel
 * zoom, Shift+drag panning, click or rubber-band selection into shared selection buffers, and node
 * dragging; the quick-menu commands act on that selection.
 */
using HtmlAgilityPack;
using Microsoft.Extensions.Configuration;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.Views.UserControls;
using BraveTor.Views.Windows;
using BraveTor.ViewModels.UserControls;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Wpf.Ui.Controls;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using static BraveTor.ViewModels.UserControls.TagGatewayUserControlViewModel;
using static BraveTor.ZoomAndPan.ZoomAndPanControl;
using Timer = System.Timers.Timer;

namespace BraveTor.ViewModels.Pages {
    public class MonitoringPageViewModel_Total : NotifyPropertyChanged {
            /// <summary>
            /// Windows psapi call that asks the OS to trim the given process's working set; only
            /// ShrinkWorkingSet calls it, after a forced collection.
            /// </summary>
            [DllImport("psapi.dll", EntryPoint = "EmptyWorkingSet")]
            private static extern bool EmptyWorkingSet(nint hProcess);
        #region OnPropertyChanged
        /// <summary>
        /// Each bindable property below stores its value and raises PropertyChanged with the
        /// property's name as a literal string, so renaming a property means renaming that string
        /// too, or bound views stop refreshing.
        /// </summary>
        private Visibility _VISI_EMP = Visibility.Collapsed; public Visibility VISI_EMP { get => _VISI_EMP; set { _VISI_EMP = value; OnPropertyChanged("VISI_EMP"); } }
        private Visibility _VISI_VISIT = Visibility.Collapsed; public Visibility VISI_VISIT { get => _VISI_VISIT; set { _VISI_VISIT = value; OnPropertyChanged("VISI_VISIT"); } }
        private Visibility _VISI_MEMO_EDIT = Visibility.Collapsed; public Visibility VISI_MEMO_EDIT { get => _VISI_MEMO_EDIT; set { _VISI_MEMO_EDIT = value; OnPropertyChanged("VISI_MEMO_EDIT"); } }
        /// <summary>
        /// Level of the area now shown, compared against the AreaLevel constants. setNode loads
        /// devices only when it equals AreaLevel.Floor, and navigation sets it before calling
        /// PageInitMonitoring.
        /// </summary>
        private int _ROOT_LEVEL = AreaLevel.Site; public int ROOT_LEVEL { get => _ROOT_LEVEL; set { _ROOT_LEVEL = value; OnPropertyChanged("ROOT_LEVEL"); } }

        // title region
        private string _SITE_NAME = ""; public string SITE_NAME { get => _SITE_NAME; set { _SITE_NAME = value; OnPropertyChanged("SITE_NAME"); } }
        /// <summary>
        /// Header titles; FLOOR_NAME is also quoted in the message shown after a successful
        /// icon-size save.
        /// </summary>
        private string _BUILDING_NAME = ""; public string BUILDING_NAME { get => _BUILDING_NAME; set { _BUILDING_NAME = value; OnPropertyChanged("BUILDING_NAME"); } }
        private string _FLOOR_NAME = ""; public string FLOOR_NAME { get => _FLOOR_NAME; set { _FLOOR_NAME = value; OnPropertyChanged("FLOOR_NAME"); } }

        // node region
        private bool _Checked_NodeMove = false; public bool Checked_NodeMove { get => _Checked_NodeMove; set { _Checked_NodeMove = value; OnPropertyChanged("Checked_NodeMove"); } }
        /// <summary>
        /// Checked_IconSize and Checked_NodeMove are reset to false by PageInitMonitoring.
        /// Checked_NodeMove decides whether a click or drag moves a node or only selects it.
        /// </summary>
        private bool _Checked_IconSize = false; public bool Checked_IconSize { get => _Checked_IconSize; set { _Checked_IconSize = value; OnPropertyChanged("Checked_IconSize"); } }
        /// <summary>
        /// Icon size as a percent. Icons are scaled by IconSizeValue × 0.01 × nodeScale, so 80 with
        /// a nodeScale of 1.25 gives a scale of 1.0. CmdIconSizeChange saves it for the floor.
        /// </summary>
        private int _IconSizeValue = 0; public int IconSizeValue { get => _IconSizeValue; set { _IconSizeValue = value; OnPropertyChanged("IconSizeValue"); } }
        /// <summary>
        /// Label mode read by TryGetNodeText: 0 shows no text, 1 the name, and 2 the MAC or, for
        /// CCTV, the IP. Any other value makes the update methods skip the node for that pass.
        /// </summary>
        private int _deviceInfoText = 0; public int deviceInfoText { get => _deviceInfoText; set { _deviceInfoText = value; OnPropertyChanged("deviceInfoText"); } }

        /// <summary>
        /// Per-type display flags. ApplyNodeUpdatesAsync refreshes a device type only while its
        /// flag is true. CmdIconToggleButton shows or collapses icons from the flag's current
        /// value. PageInitMonitoring sets all of them back to true.
        /// </summary>
        private bool _Toggle_Oblalix4in1 = true; public bool Toggle_Oblalix4in1 { get => _Toggle_Oblalix4in1; set { _Toggle_Oblalix4in1 = value; OnPropertyChanged("Toggle_Oblalix4in1"); } }
        private bool _Toggle_OblalixHybrid = true; public bool Toggle_OblalixHybrid { get => _Toggle_OblalixHybrid; set { _Toggle_OblalixHybrid = value; OnPropertyChanged("Toggle_OblalixHybrid"); } }
        private bool _Toggle_OblalixGateway = true; public bool Toggle_OblalixGateway { get => _Toggle_OblalixGateway; set { _Toggle_OblalixGateway = value; OnPropertyChanged("Toggle_OblalixGateway"); } }
        private bool _Toggle_ASN403 = true; public bool Toggle_ASN403 { get => _Toggle_ASN403; set { _Toggle_ASN403 = value; OnPropertyChanged("Toggle_ASN403"); } }
        private bool _Toggle_TagAP = true; public bool Toggle_TagAP { get => _Toggle_TagAP; set { _Toggle_TagAP = value; OnPropertyChanged("Toggle_TagAP"); } }
        private bool _Toggle_TagLF = true; public bool Toggle_TagLF { get => _Toggle_TagLF; set { _Toggle_TagLF = value; OnPropertyChanged("Toggle_TagLF"); } }
        // user
        private int _UserLevel = 0; public int UserLevel { get => _UserLevel; set { _UserLevel = value; OnPropertyChanged("UserLevel"); } }
        /// <summary>
        /// UserLevel and LoginID are copied from the logged-in user in the constructor. UserLevel 3
        /// blocks the Site tab and 1 enables the admin tab; LoginID goes with CCTV position saves.
        /// </summary>
        private string _LoginID = ""; public string LoginID { get => _LoginID; set { _LoginID = value; OnPropertyChanged("LoginID"); } }
        #endregion

        // db
        SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        /// <summary>
        /// Update and delete builders used by the drag-commit, icon-size, statistics-reset and
        /// delete paths; the select builder above serves every load.
        /// </summary>
        UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
        DeleteQuery_Postgre deleteQuery_Postgre = new DeleteQuery_Postgre();

        #region ICommand Handle
        /// <summary>
        /// Commands bound by the page. NavigateCommand takes an AreaLevel tab value,
        /// QuickMenuCommand and IconToggleCommand take a button index, and IconSizeCommand saves
        /// IconSizeValue.
        /// </summary>
        public ICommand NavigateCommand { get; set; }
        public ICommand QuickMenuCommand { get; set; }
        public ICommand IconSizeCommand { get; set; }
        public ICommand IconToggleCommand { get; set; }
        #endregion
        #region ZoomAndPan
        private double zoomAndPanScale = 1;
        #endregion

        // buf
        internal Dictionary<uint, FrameworkElement> buf_Nodes = new Dictionary<uint, FrameworkElement>();
        /// <summary>
        /// buf_Nodes above holds every device, memo and CCTV control of the loaded floor by MAC or
        /// id. The selection lives in buf_frameworkElement_dic (key to control) and buf_mac_list
        /// (the same keys in order). The quick menu treats buf_mac_list[0] as the single selected
        /// item, and SelectedReload clears both together.
        /// </summary>
        internal Dictionary<uint, FrameworkElement> buf_frameworkElement_dic = new Dictionary<uint, FrameworkElement>(); // 다중선택된 userControl_TDOA 저장
        internal List<uint> buf_mac_list = new List<uint>(); // 다중선택된 userControl_TDOA gateway mac 저장
        /// <summary>
        /// MACs loaded by getFloorNode; during updates a sensor in this list gets ScheduleOpacity
        /// "1", and others get "0".
        /// </summary>
        public List<uint> filter_mac_list = new List<uint>(); // 필터링 리스트

        // floor
        internal int root_id = 0, site_id = 0, building_id = 0, floor_id = 0;
        // img
        internal ImageBrush img; internal Uri site_uri, building_uri, floor_uri;

        // tag event
        public MonitoringPage_Total monitoringPage_Total;
        /// <summary>
        /// Owning window model, read for the user's id and level, the JSON settings, the local
        /// image path and the admin site page.
        /// </summary>
        internal MainWindowViewModel mainWindowViewModel;
        /// <summary>
        /// Quick-menu windows. Each field is reset to null by its window's Closed handler, which is
        /// how CmdQuickMenuButton tells whether one is still open.
        /// </summary>
        FloorDeviceSearchWindow floorDeviceSearchWindow; FloorDeviceSearchWindowViewModel floorDeviceSearchWindowViewModel;
        FloorDeviceEditWindow floorDeviceEditWindow; FloorDeviceEditWindowViewModel floorDeviceEditWindowViewModel;
        FloorDeviceScheduleWindow floorDeviceScheduleWindow; FloorDeviceScheduleWindowViewModel floorDeviceScheduleWindowViewModel;
        FloorDeviceControlWindow floorDeviceControlWindow; FloorDeviceControlWindowViewModel floorDeviceControlWindowViewModel;
        FloorDeviceInfoTextWindow floorDeviceInfoTextWindow; FloorDeviceInfoTextWindowViewModel floorDeviceInfoTextWindowViewModel;
        AlarmTestWindow alarmTestWindow; AlarmTestWindowViewModel alarmTestWindowViewModel;
        FloorMemoEditWindow floorMemoEditWindow; FloorMemoEditWindowViewModel floorMemoEditWindowViewModel;

        /// <summary>
        /// Event detail windows, created outside this file. Here they are only hidden through their
        /// view models, or disposed and closed in CleanInfoPage.
        /// </summary>
        internal EventASNWindow eventASN_Window; internal EventASNWindowViewModel eventASN_WindowViewModel;
        internal EventGWWindow eventGW_Window; internal EventGWWindowViewModel eventGW_WindowViewModel;
        internal EventLSNWindow eventLSN_Window; internal EventLSNWindowViewModel eventLSN_WindowViewModel;
        internal EventAdditionWindow eventAddition_Window; internal EventAdditionWindowViewModel eventAddition_WindowViewModel;
        internal EventCCTVWindow eventCCTV_Window; internal EventCCTVWindowViewModel eventCCTV_WindowViewModel;

        /// <summary>
        /// Names the event windows so CloseOtherEventWindows can keep one visible while hiding the
        /// rest.
        /// </summary>
        internal enum EventWindowKind
        {
            ASN,
            LSN,
            GW,
            Addition,
            CCTV
        }

        /// <summary>
        /// A filter shared by both hit tests, plus the result callbacks for a single click and for
        /// a rubber-band box.
        /// </summary>
        private HitTestFilterCallback hitTestFilterCallback;
        private HitTestResultCallback selectSingleNodeHitTestCallback;
        private HitTestResultCallback selectBoxHitTestCallback;
        /// <summary>
        /// Click point within the canvas from the last plain press; SelectSingleNodeHitTestCallback
        /// hands it to SelectSingleNodeMove when move mode is on.
        /// </summary>
        private System.Windows.Point position;
        /// <summary>
        /// Rubber-band start point in page coordinates, given to the SelectBoxAdorner.
        /// </summary>
        private System.Windows.Point start;
        private AdornerLayer? adornerLayer;
        /// <summary>
        /// Set from a rubber-band press until the dispatcher work queued by its release runs;
        /// FrameworkElement_MouseMove checks it to know whether a box is being drawn.
        /// </summary>
        private SelectBoxAdorner? selectBoxAdorner;
        
        /// <summary>
        /// Button of the Shift press that began a pan.
        /// </summary>
        private MouseButton mouseButtonDown;
        
        /// <summary>
        /// Becomes Panning on a Shift+left press and returns to None on a Shift release;
        /// Content_PreviewMouseMove pans only while it is Panning.
        /// </summary>
        private ZoomAndPan.MouseHandlingMode mouseHandlingMode = ZoomAndPan.MouseHandlingMode.None;
        
        /// <summary>
        /// Previous pan point in zoomAndPanControl coordinates. It moves forward on every pan step,
        /// so each move applies only the distance since the last one.
        /// </summary>
        private System.Windows.Point origContentMouseDownPoint;
        private System.Windows.Point origZoomAndPanControlMouseDownPoint;
        /// <summary>
        /// Canvas size in device-independent pixels. It starts as the work area less 373 wide and
        /// 43 high, and setMap then changes one side to keep the image's aspect ratio.
        /// </summary>
        public double contentWidth, contentHeight; internal Canvas content;
        /// <summary>
        /// Canvas size divided by the image's size on each axis, from the last setMap that had an
        /// image.
        /// </summary>
        public double pageScaleX, pageScaleY; // main page resize ratio scale
        /// <summary>
        /// Scales from the 1547 × 989 reference layout to the current canvas, set by setMap.
        /// nodeScale sizes icons, and areaScaleX and areaScaleY turn stored positions into canvas
        /// positions.
        /// </summary>
        internal double nodeScale, areaScaleX, areaScaleY;

        /// <summary>
        /// Set to true on the first Loaded event.
        /// </summary>
        internal bool isFrist = false;
        /// <summary>
        /// Node being dragged on its own, assigned outside this file. Content_MouseMove moves it
        /// while it holds mouse capture, and Content_MouseLeftButtonUp releases it and sets the
        /// field to null.
        /// </summary>
        internal System.Windows.FrameworkElement? buf_frameworkElement = null;
        /// <summary>
        /// Bumped by every setNode. Async loads remember the value they started with and stop once
        /// it has changed, so a slow load can't draw over a newer page.
        /// </summary>
        private int _navGeneration = 0;
        /// <summary>
        /// Alarm MACs from the last fetch, each with a status byte; a node found here takes the
        /// alarm path in its update method.
        /// </summary>
        private Dictionary<uint, byte> macDic = new Dictionary<uint, byte>();
        /// <summary>
        /// One-slot lock shared by getFloorNode, which waits for it, and FastPageNodeUpdate, which
        /// gives up at once when it is taken.
        /// </summary>
        private readonly SemaphoreSlim _fastUpdateLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Wires the commands and hit-test delegates, stores the starting area and image, finds the
        /// canvas and attaches the mouse handlers; nothing is drawn until the page's Loaded event.
        /// The handler lines dereference content, so zoomAndPanControl's content must be a Grid
        /// whose first child is a Canvas.
        /// </summary>
        public MonitoringPageViewModel_Total(MainWindowViewModel _mainWindowViewModel, MonitoringPage_Total _monitoringPage_Total, int _root_id, int _root_level, string root_name, ImageBrush _img)
        {
            // common
            NavigateCommand = new RelayCommand<object>(TabMonitoringPageNavigateCommand);
            QuickMenuCommand = new RelayCommand<object>(CmdQuickMenuButton);
            IconSizeCommand = new RelayCommand(CmdIconSizeChange);
            IconToggleCommand = new RelayCommand<object>(CmdIconToggleButton);
            
            // The callbacks are kept in fields, so every VisualTreeHelper.HitTest call gets the
            // same delegate instances.
            hitTestFilterCallback = new(HitTestFilter);
            selectSingleNodeHitTestCallback = new(SelectSingleNodeHitTestCallback);
            selectBoxHitTestCallback = new(SelectBoxHitTestCallback);
            // site
            monitoringPage_Total = _monitoringPage_Total;
            mainWindowViewModel = _mainWindowViewModel;
            root_id = _root_id; 
            ROOT_LEVEL = _root_level; SITE_NAME = root_name;
            img = _img;
            // Copied once here; later changes to the user object aren't picked up by this view
            // model.
            UserLevel = _mainWindowViewModel.user.level;
            LoginID = _mainWindowViewModel.user.id;

            // content size
            contentWidth = SystemParameters.WorkArea.Width - 373;
            // Same starting size that setMap computes again on every rebuild.
            contentHeight = SystemParameters.WorkArea.Height - 43;

            // content canvas
            System.Windows.Controls.Grid contentGrid = _monitoringPage_Total.zoomAndPanControl.Content as System.Windows.Controls.Grid;
            // If the content isn't a Grid whose first child is a Canvas, content keeps its default
            // null and the handler lines below fail on it.
            if (contentGrid != null && contentGrid.Children.Count > 0)
            {
                Canvas contentCanvas = contentGrid.Children[0] as Canvas;
                if (contentCanvas != null) { content = contentCanvas; }
            }

            //1. page load event (init)
            monitoringPage_Total.Loaded -= Frist_MonitoringPage_Total_Loaded;

            //2. control event
            monitoringPage_Total.zoomAndPanControl.MouseLeftButtonDown -= Content_MouseLeftButtonDown;

            //2.5 mouse event
            monitoringPage_Total.PreviewMouseWheel -= MonitoringPage_Total_PreviewMouseWheel; // Shift + wheel = ZoomAndPanControl Content zoom in/out
            // Removing a handler that isn't attached does nothing. Delegates match only when they
            // are bound to this same instance, so these removals don't touch handlers of other
            // view models on the page.
            monitoringPage_Total.PreviewMouseLeftButtonDown -= FrameworkElement_MouseLeftButtonDown;
            monitoringPage_Total.MouseMove -= FrameworkElement_MouseMove;
            monitoringPage_Total.MouseLeftButtonUp -= FrameworkElement_MouseLeftButtonUp;
            content.MouseMove -= Content_MouseMove;
            content.MouseLeftButtonUp -= Content_MouseLeftButtonUp;
            content.PreviewMouseMove -= Content_PreviewMouseMove;
            content.PreviewMouseLeftButtonDown -= Content_PreviewMouseLeftButtonDown;
            content.PreviewMouseLeftButtonUp -= Content_PreviewMouseLeftButtonUp;
            //2-2. page load event
            monitoringPage_Total.Loaded += Frist_MonitoringPage_Total_Loaded;
            //2-3. control event
            monitoringPage_Total.zoomAndPanControl.MouseLeftButtonDown += Content_MouseLeftButtonDown; // node 선택 초기화
            
            // 2-4. mouse event
            monitoringPage_Total.PreviewMouseWheel += MonitoringPage_Total_PreviewMouseWheel; // Shift + wheel = ZoomAndPanControl Content zoom in/out
            // The page's preview handler sees a press before the canvas's preview handlers,
            // because preview events tunnel from the page down. The page handlers run the rubber
            // band, while the canvas handlers run panning, node clicks and node dragging.
            monitoringPage_Total.PreviewMouseLeftButtonDown += FrameworkElement_MouseLeftButtonDown;
            monitoringPage_Total.MouseMove += FrameworkElement_MouseMove;
            monitoringPage_Total.MouseLeftButtonUp += FrameworkElement_MouseLeftButtonUp;
            content.MouseMove += Content_MouseMove;
            content.MouseLeftButtonUp += Content_MouseLeftButtonUp;
            content.PreviewMouseMove += Content_PreviewMouseMove; // Shift + drag = ZoomAndPanControl Content pin drag
            content.PreviewMouseLeftButtonDown += Content_PreviewMouseLeftButtonDown;
            content.PreviewMouseLeftButtonUp += Content_PreviewMouseLeftButtonUp;
        }

        /// <summary>
        /// Runs on the first Loaded only. It builds the page when the canvas was found, then
        /// detaches itself so that later Loaded events, such as the page being shown again, don't
        /// rebuild it.
        /// </summary>
        private void Frist_MonitoringPage_Total_Loaded(object sender, RoutedEventArgs e)
        {
            isFrist = true;
            if (content != null) { PageInitMonitoring(); }
            monitoringPage_Total.Loaded -= Frist_MonitoringPage_Total_Loaded;
        }

        /// <summary>
        /// Hides every event window except the kind given by collapsing its view model's
        /// visibility. Windows not yet created are skipped, and none are closed.
        /// </summary>
        internal void CloseOtherEventWindows(EventWindowKind keep) {
            if (keep != EventWindowKind.ASN && eventASN_WindowViewModel != null) { eventASN_WindowViewModel.VISI_EventASNWindow = Visibility.Collapsed; }
            if (keep != EventWindowKind.LSN && eventLSN_WindowViewModel != null) { eventLSN_WindowViewModel.VISI_EventLSNWindow = Visibility.Collapsed; }
            if (keep != EventWindowKind.GW && eventGW_WindowViewModel != null) { eventGW_WindowViewModel.VISI_EventGWWindow = Visibility.Collapsed; }
            if (keep != EventWindowKind.Addition && eventAddition_WindowViewModel != null) { eventAddition_WindowViewModel.VISI_EventAdditionWindow = Visibility.Collapsed; }
            if (keep != EventWindowKind.CCTV && eventCCTV_WindowViewModel != null) { eventCCTV_WindowViewModel.VISI_EventCCTVWindow = Visibility.Collapsed; }
        }

        /// <summary>
        /// Resets the page for the area now held in root_id, ROOT_LEVEL and img. It hides event
        /// windows, turns move and icon-size modes off, sets every type flag back to true, then
        /// rebuilds the map. The flag resets alone don't change existing icons; CmdIconToggleButton
        /// is what applies a flag to icons.
        /// </summary>
        public void PageInitMonitoring() {
            // event window close
            if (eventASN_WindowViewModel != null) { eventASN_WindowViewModel.VISI_EventASNWindow = Visibility.Collapsed; }
            if (eventLSN_WindowViewModel != null) { eventLSN_WindowViewModel.VISI_EventLSNWindow = Visibility.Collapsed; }
            if (eventAddition_WindowViewModel != null) { eventAddition_WindowViewModel.VISI_EventAdditionWindow = Visibility.Collapsed; }
            if (eventGW_WindowViewModel != null) { eventGW_WindowViewModel.VISI_EventGWWindow = Visibility.Collapsed; }
            if (eventCCTV_WindowViewModel != null) { eventCCTV_WindowViewModel.VISI_EventCCTVWindow = Visibility.Collapsed; }

            // node re-check init
            Checked_IconSize = false;
            Checked_NodeMove = false;
            Toggle_Oblalix4in1 = true; Toggle_OblalixHybrid = true; Toggle_ASN403 = true; Toggle_OblalixGateway = true; Toggle_TagAP = true; Toggle_TagLF = true;

            setMap();
        }

        // zoomOut, Panning 설정
        private void setMap() {
            // float map image
            double imageWidth = 1547; double imageHeight = 989;

            // default content size
            contentWidth = SystemParameters.WorkArea.Width - 373;
            // Restarting from the work-area size on each call keeps one image's adjusted size from
            // carrying over to the next image.
            contentHeight = SystemParameters.WorkArea.Height - 43;

            // content size reset
            content.Width = contentWidth;
            content.Height = contentHeight;

            // view model
            PageUserControlViewModel pageUserControlViewModel = new PageUserControlViewModel(monitoringPage_Total.zoomAndPanControl);

            // view size
            if (img != null)
            {
                // Keeps the image's aspect ratio by scaling one side from the other. For a 3000 ×
                // 2000 image on a 1547 × 997 canvas, pageScaleX is about 0.516, so the height
                // becomes about 1031 and nodeScale about 1031 / 989 ≈ 1.04; the height can end up
                // larger than the work area allows.
                pageScaleX = content.Width / img.ImageSource.Width;
                pageScaleY = content.Height / img.ImageSource.Height;

                // A taller-than-wide image keeps the canvas height and narrows the width. A 1000 ×
                // 2000 image on 1547 × 997 gives width 498.5 and nodeScale ≈ 0.32, measured
                // against the 1547 reference width instead of the height.
                if (img.ImageSource.Height > img.ImageSource.Width) { // File Layout Floor Width > Height, File Layout IndexBuilding Width < Height
                    content.Width = img.ImageSource.Width * pageScaleY;
                    contentWidth = content.Width;
                    nodeScale = contentWidth / imageWidth;
                } else {
                    content.Height = img.ImageSource.Height * pageScaleX;
                    contentHeight = content.Height;
                    nodeScale = contentHeight / imageHeight;
                }
            }
            // Computed after the branch, so these follow the adjusted size. With no image, the
            // canvas keeps the work-area size, nodeScale and the page scales keep their earlier
            // values, and these come from the work-area size.
            areaScaleX = contentWidth / imageWidth;
            areaScaleY = contentHeight / imageHeight;

            monitoringPage_Total.zoomAndPanControl.DataContext = pageUserControlViewModel; // datacontext put on zoomAndPanControl

            System.Windows.Point contentZoomCenter = new Point(content.Width / 2, content.Height / 2);
            // Zooms to 1 first, then queues a fit at Loaded priority so it runs after layout has
            // measured the child; any exception from the fit is swallowed.
            monitoringPage_Total.zoomAndPanControl.ZoomAboutPoint(1, contentZoomCenter); // content zoom scale put on zoomAndPanControl
            monitoringPage_Total.zoomAndPanControl.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (Action)(() => {
                try { monitoringPage_Total.zoomAndPanControl.ScaleToFill(); } catch {/* child not ready */ }
            }));
            content.Background = img; // background onto zoomAndPanControl
            setNode(); // set tag area and gateway icon
        }

        // set areaNode & gatewayNode
        private async void setNode() {
            // Takes a new generation and empties the canvas before the first await, so any load
            // still running can tell it is stale. Each tag area adds two controls, the area shape
            // and its info bubble, which refreshMonitoring later finds again by type.
            int myGen = ++_navGeneration;
            content.Children.Clear();

            // The same query serves site, building and floor, since it is keyed by root_id and
            // ROOT_LEVEL.
            List<TagAreaDataObject> tagAreaDataList = await selectQuery_Postgre.GetTagAreaInfoDataListAsync(root_id, ROOT_LEVEL);
            // Another setNode ran while the query was pending, so this one stops before adding
            // anything.
            if (myGen != _navGeneration) return;
            for (int i = 0; i < tagAreaDataList.Count; i++)
            {
                TagAreaUserControl tagAreaUserControl = new TagAreaUserControl();
                // Area shapes use the areaScaleX and areaScaleY values that setMap computed just
                // before.
                TagAreaUserControlViewModel viewModel = new TagAreaUserControlViewModel(this, tagAreaUserControl, tagAreaDataList[i], areaScaleX, areaScaleY);
                tagAreaUserControl.DataContext = viewModel;
                content.Children.Add(tagAreaUserControl);

                TagAreaInfoUserControl tagAreaInfoUserControl = new TagAreaInfoUserControl();
                TagAreaInfoUserControlViewModel infoViewModel = new TagAreaInfoUserControlViewModel(this, tagAreaInfoUserControl, tagAreaDataList[i]);
                tagAreaInfoUserControl.DataContext = infoViewModel;
                content.Children.Add(tagAreaInfoUserControl);
            }

            // ROOT_LEVEL match when LocalImgFile is null : Platform_img.sqlite file but DB setting 
            if (ROOT_LEVEL == AreaLevel.Floor) { getFloorNode(myGen); }
        }


        #region pan, zoom
        /// <summary>
        /// Only Shift+wheel zooms, and only then is the event marked handled; a plain wheel passes
        /// on. Each notch changes the scale by 0.01 about the canvas centre, whatever the size of
        /// the wheel delta.
        /// </summary>
        private void MonitoringPage_Total_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Shift) // Zoom with Shift+MouseWheel
            {
                e.Handled = true;
                System.Windows.Point contentZoomCenter = new Point(content.Width / 2, content.Height / 2);
                if (e.Delta > 0)
                {
                    ZoomIn(contentZoomCenter);
                }
                else if (e.Delta < 0)
                {
                    ZoomOut(contentZoomCenter);
                }
            }
        }

        /// <summary>
        /// Steps down only while the scale is above 0.5, so it can end just under 0.5: 0.505
        /// becomes 0.495 and further notches do nothing.
        /// </summary>
        private void ZoomOut(System.Windows.Point contentZoomCenter)
        {
            if(monitoringPage_Total.zoomAndPanControl.ContentScale > 0.5)
            {
                monitoringPage_Total.zoomAndPanControl.ZoomAboutPoint(monitoringPage_Total.zoomAndPanControl.ContentScale - 0.01, contentZoomCenter);
            }
        }

        /// <summary>
        /// Steps up only while the scale is below 2, so 1.995 becomes 2.005 and further notches do
        /// nothing.
        /// </summary>
        private void ZoomIn(System.Windows.Point contentZoomCenter)
        {
            if (monitoringPage_Total.zoomAndPanControl.ContentScale < 2)
            {
                monitoringPage_Total.zoomAndPanControl.ZoomAboutPoint(monitoringPage_Total.zoomAndPanControl.ContentScale + 0.01, contentZoomCenter);
            }
        }
        /// <summary>
        /// Without Shift, a press hit-tests the canvas at the click point, and
        /// SelectSingleNodeHitTestCallback handles the topmost hit. With Shift, it focuses the
        /// canvas and starts a pan from the press point.
        /// </summary>
        private void Content_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (System.Windows.Input.Keyboard.Modifiers != ModifierKeys.Shift) { // click node
                // The position is taken relative to the canvas, the same visual the hit test runs
                // on.
                position = e.GetPosition(sender as IInputElement);
                VisualTreeHelper.HitTest(sender as Visual, hitTestFilterCallback, selectSingleNodeHitTestCallback, new PointHitTestParameters(position));
            } else if (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Shift) // Drag pin to pan zoomAndPanControls' autoPanScrollViewer
            {
                content.Focus();
                System.Windows.Input.Keyboard.Focus(content);

                mouseButtonDown = e.ChangedButton;
                origZoomAndPanControlMouseDownPoint = e.GetPosition(monitoringPage_Total.zoomAndPanControl);
                // Both points are read relative to zoomAndPanControl; the pan step measures the
                // drag in the same coordinates.
                origContentMouseDownPoint = e.GetPosition(monitoringPage_Total.zoomAndPanControl);

                // A left press switches to Panning; the move handler does the rest.
                if (mouseButtonDown == MouseButton.Left) {
                    mouseHandlingMode = ZoomAndPan.MouseHandlingMode.Panning;
                }
                else if (mouseHandlingMode != ZoomAndPan.MouseHandlingMode.None)
                {
                    monitoringPage_Total.zoomAndPanControl.CaptureMouse();
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Pans while Shift is held and a pan has started. It moves the content offset against the
        /// drag and clamps it between 0 and scaled content minus viewport. Example: content 1000 ×
        /// 600 at scale 1.5 is 1500 × 900, and with a 1200 × 800 viewport the limits are 300 and
        /// 100; an offset of 50 dragged 80 to the right gives −30, clamped to 0.
        /// </summary>
        private void Content_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
            if (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Shift && mouseHandlingMode == ZoomAndPan.MouseHandlingMode.Panning)
            {
                // The user is left-dragging the mouse.
                // Pan the viewport by the appropriate amount.
                System.Windows.Point curContentMousePoint = e.GetPosition(monitoringPage_Total.zoomAndPanControl);
                System.Windows.Vector dragOffset = curContentMousePoint - origContentMouseDownPoint;

                double scale = monitoringPage_Total.zoomAndPanControl.ContentScale;

                double viewportWidth = monitoringPage_Total.zoomAndPanControl.ViewportWidth;
                double viewportHeight = monitoringPage_Total.zoomAndPanControl.ViewportHeight;
                // These locals shadow the fields of the same names and hold the scaled rendered
                // size, not the stored canvas size.
                double contentWidth = content.RenderSize.Width * scale;
                double contentHeight = content.RenderSize.Height * scale;

                // When the scaled content is no larger than the viewport, the limit is 0 and that
                // axis doesn't pan.
                double maxOffsetX = Math.Max(0, contentWidth - viewportWidth);
                double maxOffsetY = Math.Max(0, contentHeight - viewportHeight);

                // Dragging right lowers the offset, which shows content further left, so the map
                // follows the pointer.
                double newOffsetX = monitoringPage_Total.zoomAndPanControl.ContentOffsetX - dragOffset.X;
                double newOffsetY = monitoringPage_Total.zoomAndPanControl.ContentOffsetY - dragOffset.Y;

                newOffsetX = Math.Max(0, Math.Min(newOffsetX, maxOffsetX));
                newOffsetY = Math.Max(0, Math.Min(newOffsetY, maxOffsetY));

                monitoringPage_Total.zoomAndPanControl.ContentOffsetX = newOffsetX;
                monitoringPage_Total.zoomAndPanControl.ContentOffsetY = newOffsetY;
                // Moving the anchor each step makes the next step use only the new movement.
                origContentMouseDownPoint = curContentMousePoint;
                // Input preview and bubbling events share their arguments, so marking this handled
                // also keeps the page's rubber-band MouseMove handler from seeing pan moves.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ends a pan only when Shift is still held and the release is a single click; in that case
        /// the page cursor is also set back to an arrow.
        /// </summary>
        private void Content_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Shift && e.ClickCount == 1) {
                if (mouseHandlingMode != ZoomAndPan.MouseHandlingMode.None) {
                    monitoringPage_Total.zoomAndPanControl.ReleaseMouseCapture();
                    mouseHandlingMode = ZoomAndPan.MouseHandlingMode.None;
                    e.Handled = true;
                }
                monitoringPage_Total.Cursor = Cursors.Arrow;
            }
        }
        #endregion pan, zoom

        #region fast update node List
        /// <summary>
        /// Returns false at once when a floor load or another update holds the lock, so calls never
        /// queue up. Otherwise it runs one update pass and returns true. The lock is released in
        /// finally even if a query throws.
        /// </summary>
        internal async Task<bool> FastPageNodeUpdate()
        {
            if (!await _fastUpdateLock.WaitAsync(0)) return false;
            try { await ApplyNodeUpdatesAsync(); }
            finally { _fastUpdateLock.Release(); }
            return true;
        }

        /// <summary>
        /// Results of one fetch. getFloorNode hands them to ApplyNodeUpdatesAsync so a floor load
        /// doesn't query twice.
        /// </summary>
        private sealed class FloorNodeData
        {
            public Dictionary<uint, byte> macDic;
            public List<SOLDERAGatewayDataObject> gwAsn;
            public List<SOLDERASensorDataObject> sensorAsn;
            public List<SOLDERAGatewayDataObject> gwLsn;
            public List<SOLDERASensorDataObject> sensorLsn;
            public List<SOLDERAAdditionDeviceDataObject> addition;
            public List<TagGatewayDataObject> gwTag;
            public List<MemoDataObject> memo;
            public List<CCTVDataObject> cctv;
        }

        /// <summary>
        /// Starts all nine floor queries before awaiting any, so they run concurrently, then reads
        /// each Result, which no longer blocks once WhenAll has finished. Every query uses
        /// floor_id, not root_id. If any query fails, WhenAll rethrows and nothing is returned.
        /// </summary>
        private async Task<FloorNodeData> FetchFloorNodeDataAsync()
        {
            var macTask = selectQuery_Postgre.GetAlarmMacDicAsync(floor_id);
            var gwAsnTask = selectQuery_Postgre.GetASNGatewayDataListAsync(floor_id);
            var sensorAsnTask = selectQuery_Postgre.GetASNSensorDataListAsync(floor_id);
            var gwLsnTask = selectQuery_Postgre.GetLSNGatewayDataListAsync(floor_id);
            var sensorLsnTask = selectQuery_Postgre.GetLSNSensorDataListAsync(floor_id);
            var additionTask = selectQuery_Postgre.GetAdditionNodeDataListAsync(floor_id);
            var gwTagTask = selectQuery_Postgre.GetTagGatewayDataListAsync(floor_id);
            var memoTask = selectQuery_Postgre.GetMemoDataListAsync(floor_id);
            var cctvTask = selectQuery_Postgre.GetCCTVDataListAsync(floor_id, "", "");

            await Task.WhenAll(macTask, gwAsnTask, sensorAsnTask, gwLsnTask, sensorLsnTask, additionTask, gwTagTask, memoTask, cctvTask);

            return new FloorNodeData
            {
                macDic = macTask.Result,
                gwAsn = gwAsnTask.Result,
                sensorAsn = sensorAsnTask.Result,
                gwLsn = gwLsnTask.Result,
                sensorLsn = sensorLsnTask.Result,
                addition = additionTask.Result,
                gwTag = gwTagTask.Result,
                memo = memoTask.Result,
                cctv = cctvTask.Result,
            };
        }

        /// <summary>
        /// One refresh pass. It starts refreshMonitoring for the tag areas without awaiting it. At
        /// floor level, it then updates existing controls from given or newly fetched data. It
        /// creates and removes no controls: each update method looks its key up in buf_Nodes and
        /// skips keys that have no control.
        /// </summary>
        private async Task ApplyNodeUpdatesAsync(FloorNodeData data = null)
        {
            refreshMonitoring();

            if (ROOT_LEVEL == AreaLevel.Floor)
            {
                // Example: IconSizeValue 80 and nodeScale 1.04 give 0.832, which goes to every
                // device icon's ScaleX and ScaleY; memos get nodeScale alone.
                double scaleRate = IconSizeValue * 0.01 * nodeScale;

                // Data passed in by getFloorNode is reused; otherwise a fresh fetch runs here.
                if (data == null) data = await FetchFloorNodeDataAsync();
                // Replacing macDic before the loops lets every update method see the current alarm
                // set.
                macDic = data.macDic;

                // A type whose flag is off isn't refreshed at all. Its controls keep their last
                // data until the flag is on again and another pass runs.
                foreach (var o in data.gwAsn) { if (Toggle_OblalixGateway) UpdateGWNode(o.mac, o, scaleRate); }
                foreach (var o in data.sensorAsn) { if (Toggle_Oblalix4in1) UpdateASNNode(o.mac, o, scaleRate); }
                foreach (var o in data.gwLsn) { if (Toggle_OblalixGateway) UpdateGWNode(o.mac, o, scaleRate); }
                foreach (var o in data.sensorLsn) { if (Toggle_OblalixHybrid) UpdateLSNNode(o.mac, o, scaleRate); }
                foreach (var o in data.addition) { if (Toggle_ASN403) UpdateASN403Node(o.mac, o, scaleRate); }
                foreach (var o in data.gwTag)
                {
                    // Tag gateways are split by type: exactly "AP" follows Toggle_TagAP, and every
                    // other type follows Toggle_TagLF.
                    if (o.type == "AP") { if (Toggle_TagAP) UpdateTagGWNode(o.mac, o, scaleRate); }
                    else { if (Toggle_TagLF) UpdateTagGWNode(o.mac, o, scaleRate); }
                }
                foreach (var o in data.memo) UpdateMemo(o.id, o, nodeScale);
                foreach (var o in data.cctv) UpdateCCTV(o.id, o, scaleRate);

                // Above 800 MiB of private memory (838,860,800 bytes), it waits 100 ms and sets a
                // one-time large object heap compaction. It then forces a blocking full
                // collection, waits for finalizers, collects again and trims the working set.
                const long RAM_THRESHOLD_BYTES = 800L * 1024 * 1024; // 800 MB
                long ramUsage = Process.GetCurrentProcess().PrivateMemorySize64;
                if (ramUsage > RAM_THRESHOLD_BYTES)
                {
                    // Cleanup Code
                    await Task.Delay(100);
                    GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                    GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true);
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                    ShrinkWorkingSet();
                }
            }
        }

        /// <summary>
        /// Trims the current process's working set through psapi; the returned bool is discarded.
        /// </summary>
        void ShrinkWorkingSet()
        {
            EmptyWorkingSet(System.Diagnostics.Process.GetCurrentProcess().Handle);
        }
        #endregion

        #region CleanInfoPage
        /// <summary>
        /// Tears down all five event windows. Each view model is disposed before its window is
        /// closed, and both fields are set to null so the next use creates them fresh.
        /// </summary>
        internal void CleanInfoPage() {
            if (eventASN_WindowViewModel != null) { eventASN_WindowViewModel.Dispose(); }
            eventASN_WindowViewModel = null;
            if (eventASN_Window != null) { eventASN_Window.Close(); }
            eventASN_Window = null;
            if (eventGW_WindowViewModel != null) { eventGW_WindowViewModel.Dispose(); }
            eventGW_WindowViewModel = null;
            if (eventGW_Window != null) { eventGW_Window.Close(); }
            eventGW_Window = null;
            if (eventLSN_WindowViewModel != null) { eventLSN_WindowViewModel.Dispose(); }
            eventLSN_WindowViewModel = null;
            if (eventLSN_Window != null) { eventLSN_Window.Close(); }
            eventLSN_Window = null;
            if (eventAddition_WindowViewModel != null) { eventAddition_WindowViewModel.Dispose(); }
            eventAddition_WindowViewModel = null;
            if (eventAddition_Window != null) { eventAddition_Window.Close(); }
            eventAddition_Window = null;
            if (eventCCTV_WindowViewModel != null) { eventCCTV_WindowViewModel.Dispose(); }
            eventCCTV_WindowViewModel = null;
            if (eventCCTV_Window != null) { eventCCTV_Window.Close(); }
            eventCCTV_Window = null;
        }
        #endregion CleanInfoPage

        // 싱글 TDOA gateway
        private void UpdateGWNode(uint mac, SOLDERAGatewayDataObject data, double scaleRate) {
            // Looks the control up by data.mac, swaps in the new gateway data and refreshes its
            // layout, then moves and rescales it. Gateways get no label or alarm handling here.
            if (buf_Nodes.TryGetValue(data.mac, out FrameworkElement element)) {
                GWNodeUserControlViewModel viewModel = element.DataContext as GWNodeUserControlViewModel;
                if (viewModel != null) {
                    viewModel.gatewayData = data;
                    viewModel.gwNodeUserControl_Update(); // layoutData update
                    // Gateways position through XPOS and YPOS, sensors through X and Y; the scale
                    // goes to the view model's sct transform.
                    viewModel.XPOS = data.x_pos; viewModel.YPOS = data.y_pos;
                    viewModel.sct.ScaleX = scaleRate; viewModel.sct.ScaleY = scaleRate;
                }
            }
        }

        /// <summary>
        /// Same steps as UpdateGWNode for tag gateways, plus the info panel. INFO_SCALE = 1 /
        /// scaleRate cancels the icon scale, so the panel keeps its own size while the icon grows
        /// or shrinks.
        /// </summary>
        private void UpdateTagGWNode(uint mac, TagGatewayDataObject data, double scaleRate) {
            if (buf_Nodes.TryGetValue(data.mac, out FrameworkElement element)) {
                TagGatewayUserControlViewModel viewModel = element.DataContext as TagGatewayUserControlViewModel;
                if (viewModel != null) {
                    viewModel._tagGatewayData = data;
                    viewModel.gwNodeUserControl_Update(); // layoutData update
                    viewModel.XPOS = data.xpos; viewModel.YPOS = data.ypos;
                    viewModel.sct.ScaleX = scaleRate; viewModel.sct.ScaleY = scaleRate;
                    // 우측(스크린) 고정 : 16(아이콘 원원본 크기) 고정, 텍스트만 가로 크기 방향 조절, 비례적으로 마진 처리
                    viewModel.INFO_SCALE = 1 / scaleRate;
                    // The left margin shifts by half of 38 × scaleRate: at 0.8 it is −150 + 15.2 =
                    // −134.8, and at 1.0 it is −131.
                    viewModel.INFO_MARGIN = new Thickness(-150 + (38 * scaleRate / 2), -170, 0, 0); // default(176, 236)
                }
            }
        }

        // node text : 0 none, 1 name, 2 identifier
        private bool TryGetNodeText(string name, string identifier, out string nodeText) {
            // Maps deviceInfoText to a label. A false return makes UpdateASNNode, UpdateLSNNode,
            // UpdateASN403Node and UpdateCCTV return early, leaving position, scale and status as
            // they were for that pass.
            switch (deviceInfoText) {
                case 0: nodeText = ""; return true;
                case 1: nodeText = name; return true;
                case 2: nodeText = identifier; return true;
                default: nodeText = ""; return false;
            }
        }

        /// <summary>
        /// Updates an ASN sensor icon: data, label, battery marker from low_battery_alarm,
        /// position, scale, schedule marker and status. The data object is swapped before the label
        /// check, so it changes even when the label mode is out of range.
        /// </summary>
        private void UpdateASNNode(uint mac, SOLDERASensorDataObject data, double scaleRate) {
            if (buf_Nodes.TryGetValue(mac, out FrameworkElement element))
            {
                ASNNodeUserControlViewModel viewModel = element.DataContext as ASNNodeUserControlViewModel;
                if(viewModel != null)
                {
                    viewModel.sensorData = data;
                    string nodeText;
                    // The identifier label is the MAC's decimal text.
                    if (!TryGetNodeText(data.name, data.mac.ToString(), out nodeText))
                        return;
                    viewModel.NodeText = nodeText;
                    viewModel.RawBatteryOpacity = viewModel.sensorData.low_battery_alarm.ToString();
                    viewModel.X = data.x_pos; viewModel.Y = data.y_pos;
                    viewModel.sct.ScaleX = scaleRate; viewModel.sct.ScaleY = scaleRate;
                    viewModel.OriginalScale = scaleRate;

                    // The schedule marker shows "1" for MACs in filter_mac_list and "0" for the
                    // rest.
                    if (filter_mac_list.Contains(mac)) { viewModel.ScheduleOpacity = "1"; }
                    else { viewModel.ScheduleOpacity = "0"; }

                    // A MAC in macDic gets the error look and its status byte, and its scale
                    // animation stops unless sensorData.status is 1. Other sensors get the default
                    // status update.
                    if (macDic.ContainsKey(mac))
                    {
                        viewModel.ErrorUpdateUI();
                        viewModel.asnNodeUserControl_StatusUpdate(macDic[mac]);
                        if (viewModel.sensorData.status != 1) viewModel.StopScaleAlertAnimation();
                    }
                    else
                    {
                        viewModel.asnNodeUserControl_StatusUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as UpdateASNNode for LSN sensors, except that the alarm branch calls
        /// AlarmUpdateUI instead of ErrorUpdateUI.
        /// </summary>
        private void UpdateLSNNode(uint mac, SOLDERASensorDataObject data, double scaleRate) {
            if (buf_Nodes.TryGetValue(mac, out FrameworkElement element))
            {
                LSNNodeUserControlViewModel viewModel = element.DataContext as LSNNodeUserControlViewModel;
                if (viewModel != null)
                {
                    viewModel.sensorData = data;
                    string nodeText;
                    if (!TryGetNodeText(data.name, data.mac.ToString(), out nodeText))
                        return;
                    viewModel.NodeText = nodeText;
                    viewModel.RawBatteryOpacity = viewModel.sensorData.low_battery_alarm.ToString();
                    viewModel.X = data.x_pos; viewModel.Y = data.y_pos;
                    viewModel.sct.ScaleX = scaleRate; viewModel.sct.ScaleY = scaleRate;
                    viewModel.OriginalScale = scaleRate;

                    if (filter_mac_list.Contains(mac)) { viewModel.ScheduleOpacity = "1"; }
                    else { viewModel.ScheduleOpacity = "0"; }

                    if (macDic.ContainsKey(mac))
                    {
                        viewModel.AlarmUpdateUI(); 
                        viewModel.lsnNodeUserControl_StatusUpdate(macDic[mac]);
                        if (viewModel.sensorData.status != 1) viewModel.StopScaleAlertAnimation();
                    }
                    else
                    {
                        viewModel.lsnNodeUserControl_StatusUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Like UpdateASNNode for addition devices, without the battery and schedule markers, and
        /// with the status check read from _additionData.
        /// </summary>
        private void UpdateASN403Node(uint mac, SOLDERAAdditionDeviceDataObject data, double scaleRate) {
            if (buf_Nodes.TryGetValue(mac, out FrameworkElement element))
            {
                AdditionNodeUserControlViewModel viewModel = element.DataContext as AdditionNodeUserControlViewModel;
                if (viewModel != null) {
                    viewModel._additionData = data;
                    string nodeText;
                    if (!TryGetNodeText(data.name, data.mac.ToString(), out nodeText))
                        return;
                    viewModel.NodeText = nodeText;
                    viewModel.X = data.x_pos; viewModel.Y = data.y_pos;
                    viewModel.sct.ScaleX = scaleRate; viewModel.sct.ScaleY = scaleRate;
                    viewModel.OriginalScale = scaleRate;

                    if (macDic.ContainsKey(mac))
                    {
                        viewModel.ErrorUpdateUI();
                        viewModel.additionNodeUserControl_StatusUpdate(macDic[mac]);
                        if (viewModel._additionData.status != 1) viewModel.StopScaleAlertAnimation();
                    }
                    else
                    {
                        viewModel.additionNodeUserControl_StatusUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Memos are keyed by id and scaled by the nodeScale that ApplyNodeUpdatesAsync passes, not
        /// by IconSizeValue; no label or status is set.
        /// </summary>
        private void UpdateMemo(uint id, MemoDataObject data, double scaleRate) {
            if (buf_Nodes.TryGetValue(data.id, out FrameworkElement element))
            {
                MemoUserControlViewModel viewModel = element.DataContext as MemoUserControlViewModel;
                if (viewModel != null)
                {
                    viewModel._memoData = data;
                    viewModel.memoUserControl_Update();
                    viewModel.XPOS = data.xpos; viewModel.YPOS = data.ypos;
                    viewModel.sct.ScaleX = scaleRate; viewModel.sct.ScaleY = scaleRate;
                }
            }
        }

        /// <summary>
        /// CCTV icons are keyed by data.id. The identifier label uses the IP text, and no alarm
        /// state is set here.
        /// </summary>
        private void UpdateCCTV(uint mac, CCTVDataObject data, double scaleRate) {
            if (buf_Nodes.TryGetValue(data.id, out FrameworkElement element))
            {
                CCTVUserControlViewModel viewModel = element.DataContext as CCTVUserControlViewModel;
                if (viewModel != null) {
                    viewModel.cctvData = data;
                    string nodeText;
                    if (!TryGetNodeText(data.name, data.ip.ToString(), out nodeText))
                        return;
                    viewModel.NodeText = nodeText;
                    viewModel.X = data.xpos; viewModel.Y = data.ypos;
                    viewModel.sct.ScaleX = scaleRate; viewModel.sct.ScaleY = scaleRate;
                    viewModel.OriginalScale = scaleRate;
                }
            }
        }

        #region frameworkElement event handler
        /// <summary>
        /// Starts a rubber-band box on a plain press whose source is inside zoomAndPanControl and
        /// inherits PageUserControlViewModel as its DataContext. That rules out nodes and areas,
        /// which each carry their own view model. The page captures the mouse even when no adorner
        /// layer is found and no box is drawn.
        /// </summary>
        private void FrameworkElement_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (System.Windows.Input.Keyboard.Modifiers != ModifierKeys.Shift)
            {
                FrameworkElement frameworkElement = e.OriginalSource as FrameworkElement;
                if (frameworkElement != null) {
                    ZoomAndPan.ZoomAndPanControl zoomPanControl = frameworkElement.FindParent<ZoomAndPan.ZoomAndPanControl>(); // null or zoomAndPanControl
                    object dataContext = frameworkElement.DataContext; // null or site,building, floor, node dataContext
                    if (zoomPanControl != null && dataContext is PageUserControlViewModel) {
                        start = e.GetPosition(monitoringPage_Total);
                        adornerLayer = AdornerLayer.GetAdornerLayer(monitoringPage_Total);

                        if (adornerLayer != null) {
                            selectBoxAdorner = new SelectBoxAdorner(monitoringPage_Total, start);
                            adornerLayer.Add(selectBoxAdorner);
                        }
                        // 시작 위치 설정 및 마우스 캡처
                        monitoringPage_Total.CaptureMouse();
                    }
                }
            }
        }

        /// <summary>
        /// Grows the box while one is being drawn; moves without a box do nothing.
        /// </summary>
        private void FrameworkElement_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (selectBoxAdorner != null)
            {
                System.Windows.Point end = e.GetPosition(monitoringPage_Total);
                selectBoxAdorner.Update(end);
            }
        }

        /// <summary>
        /// The selection test and adorner cleanup are queued on the main window's dispatcher, so
        /// the capture release below runs first. The box is hit-tested against the whole page, and
        /// afterwards every adorner on the page is removed, not only the box.
        /// </summary>
        private void FrameworkElement_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (adornerLayer != null && selectBoxAdorner != null)
            {
                _ = Application.Current.MainWindow.Dispatcher.InvokeAsync(() =>
                {
                    Rect selectBoxRect = selectBoxAdorner.Rectangle;
                    if (selectBoxAdorner != null) { VisualTreeHelper.HitTest(monitoringPage_Total, hitTestFilterCallback, selectBoxHitTestCallback, new GeometryHitTestParameters(new RectangleGeometry(selectBoxRect))); }

                    Adorner[] adorners = adornerLayer.GetAdorners(monitoringPage_Total);
                    if(adorners != null) { foreach (Adorner adorner in adorners) { adornerLayer.Remove(adorner); } }
                    selectBoxAdorner = null;
                });
            }
            // Runs at once on every left release that reaches the page, whether or not a box was
            // drawn.
            monitoringPage_Total.ReleaseMouseCapture(); // mouse leave
        }

        /// <summary>
        /// Called once per visual the box overlaps, and it always continues, so every node in the
        /// box is reached. Each hit is matched against the node view-model types in a fixed order,
        /// then selected through the no-argument SelectSingleNodeMove and captured. VISIBILITY_ICON
        /// and Checked_NodeMove aren't consulted here, unlike the single-click path.
        /// </summary>
        private HitTestResultBehavior SelectBoxHitTestCallback(HitTestResult hit)
        {
            FrameworkElement frameworkElement = hit?.VisualHit as FrameworkElement;
            if (frameworkElement != null)
            {
                ASNNodeUserControlViewModel asnNodeUserControlViewModel = frameworkElement.DataContext as ASNNodeUserControlViewModel;
                if (asnNodeUserControlViewModel != null) // 4in1
                {
                    asnNodeUserControlViewModel.SelectSingleNodeMove();
                    asnNodeUserControlViewModel.SelectSingleCaptureMouse();
                }
                else
                {
                    LSNNodeUserControlViewModel lsnNodeUserControlViewModel = frameworkElement.DataContext as LSNNodeUserControlViewModel;
                    if (lsnNodeUserControlViewModel != null) // Trans
                    {
                        lsnNodeUserControlViewModel.SelectSingleNodeMove();
                        lsnNodeUserControlViewModel.SelectSingleCaptureMouse();
                    }
                    else
                    {
                        AdditionNodeUserControlViewModel additionNodeUserControlViewModel = frameworkElement.DataContext as AdditionNodeUserControlViewModel;
                        if (additionNodeUserControlViewModel != null) // ASN-403,Oblalix LiDAR
                        {
                            additionNodeUserControlViewModel.SelectSingleNodeMove();
                            additionNodeUserControlViewModel.SelectSingleCaptureMouse();
                        }
                        else
                        {
                            GWNodeUserControlViewModel gwNodeUserControlViewModel = frameworkElement.DataContext as GWNodeUserControlViewModel;
                            if (gwNodeUserControlViewModel != null)
                            {
                                gwNodeUserControlViewModel.SelectSingleNodeMove();
                                gwNodeUserControlViewModel.SelectSingleCaptureMouse();
                            }
                            else
                            {
                                TagGatewayUserControlViewModel tagGatewayUserControlViewModel = frameworkElement.DataContext as TagGatewayUserControlViewModel;
                                if (tagGatewayUserControlViewModel != null)
                                {
                                    tagGatewayUserControlViewModel.SelectSingleNodeMove();
                                    tagGatewayUserControlViewModel.SelectSingleCaptureMouse();
                                }
                                else
                                {
                                    MemoUserControlViewModel memoUserControlViewModel = frameworkElement.DataContext as MemoUserControlViewModel;
                                    if (memoUserControlViewModel != null)
                                    {
                                        memoUserControlViewModel.SelectSingleNodeMove();
                                        memoUserControlViewModel.SelectSingleCaptureMouse();
                                    }
                                    else // cctv
                                    {
                                        CCTVUserControlViewModel cctvUserControlViewModel = frameworkElement.DataContext as CCTVUserControlViewModel;
                                        if (cctvUserControlViewModel != null)
                                        {
                                            cctvUserControlViewModel.SelectSingleNodeMove();
                                            cctvUserControlViewModel.SelectSingleCaptureMouse();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return HitTestResultBehavior.Continue;
        }

        /// <summary>
        /// Skips an element with IsHitTestVisible off together with all its children, so such
        /// elements never reach either callback.
        /// </summary>
        private HitTestFilterBehavior HitTestFilter(System.Windows.DependencyObject potentialHitTestTarget)
        {
            UIElement? targetElement = potentialHitTestTarget as UIElement;
            if (targetElement != null && !targetElement.IsHitTestVisible) { return HitTestFilterBehavior.ContinueSkipSelfAndChildren; }
            return HitTestFilterBehavior.Continue;
        }

        /// <summary>
        /// Handles only the topmost hit, since it returns Stop in every case. A hit inside a button
        /// is left to that button. For a device icon, it starts a move in move mode or a plain
        /// selection otherwise, then captures the mouse; device icons react only while
        /// VISIBILITY_ICON is Visible.
        /// </summary>
        private HitTestResultBehavior SelectSingleNodeHitTestCallback(HitTestResult hit)
        {
            FrameworkElement frameworkElement = hit?.VisualHit as FrameworkElement;
            // A button of a map panel (an area's or a tag gateway's counts, 지도 보기) takes its own click.
            if (frameworkElement != null && frameworkElement.FindParent<System.Windows.Controls.Primitives.ButtonBase>() == null)
            {
                ASNNodeUserControlViewModel asnNodeUserControlViewModel = frameworkElement.DataContext as ASNNodeUserControlViewModel;
                if (asnNodeUserControlViewModel != null)
                {
                    if(asnNodeUserControlViewModel.VISIBILITY_ICON == Visibility.Visible)
                    {
                        if (Checked_NodeMove) { asnNodeUserControlViewModel.SelectSingleNodeMove(position); } // 노드 이동
                        else { asnNodeUserControlViewModel.SelectSingleNode(); } // 노드 선택
                        asnNodeUserControlViewModel.SelectSingleCaptureMouse();
                    }
                }
                else
                {
                    // 클릭 Terminal 이동
                    LSNNodeUserControlViewModel lsnNodeUserControlViewModel = frameworkElement.DataContext as LSNNodeUserControlViewModel;
                    if (lsnNodeUserControlViewModel != null)
                    {
                        if (lsnNodeUserControlViewModel.VISIBILITY_ICON == Visibility.Visible)
                        {
                            if (Checked_NodeMove) { lsnNodeUserControlViewModel.SelectSingleNodeMove(position); } // 노드 이동
                            else { lsnNodeUserControlViewModel.SelectSingleNode(); } // 노드 선택
                            lsnNodeUserControlViewModel.SelectSingleCaptureMouse();
                        }
                    }
                    // 클릭 보조장치 이동
                    else
                    {
                        AdditionNodeUserControlViewModel additionNodeUserControlViewModel = frameworkElement.DataContext as AdditionNodeUserControlViewModel;
                        if (additionNodeUserControlViewModel != null)
                        {
                            if (additionNodeUserControlViewModel.VISIBILITY_ICON == Visibility.Visible)
                            {
                                if (Checked_NodeMove) { additionNodeUserControlViewModel.SelectSingleNodeMove(position); } // 노드 이동
                                else { additionNodeUserControlViewModel.SelectSingleNode(); } // 노드 선택
                                additionNodeUserControlViewModel.SelectSingleCaptureMouse();
                            }
                        }
                        else
                        {
                            GWNodeUserControlViewModel gwNodeUserControlViewModel = frameworkElement.DataContext as GWNodeUserControlViewModel;
                            if (gwNodeUserControlViewModel != null)
                            {
                                if (gwNodeUserControlViewModel.VISIBILITY_ICON == Visibility.Visible)
                                {
                                    if (Checked_NodeMove) { gwNodeUserControlViewModel.SelectSingleNodeMove(position); } // 노드 이동
                                    else { gwNodeUserControlViewModel.SelectSingleNode(); } // 노드 선택
                                    gwNodeUserControlViewModel.SelectSingleCaptureMouse();
                                }
                            }
                            else
                            {
                                TagAreaInfoUserControlViewModel tagAreaInfoUserControlViewModel = frameworkElement.DataContext as TagAreaInfoUserControlViewModel;
                                // Area info bubbles are matched here only so they don't fall
                                // through to the reset branch below.
                                if (tagAreaInfoUserControlViewModel != null) {
                                } else {
                                    TagGatewayUserControlViewModel tagGatewayUserControlViewModel = frameworkElement.DataContext as TagGatewayUserControlViewModel;
                                    if (tagGatewayUserControlViewModel != null) {
                                        if (tagGatewayUserControlViewModel.VISIBILITY_ICON == Visibility.Visible) {
                                            if (Checked_NodeMove) { tagGatewayUserControlViewModel.SelectSingleNodeMove(position); } // 노드 이동
                                            else { tagGatewayUserControlViewModel.SelectSingleNode(); } // 노드 선택
                                            tagGatewayUserControlViewModel.SelectSingleCaptureMouse();
                                        }
                                    }
                                    else
                                    {
                                        MemoUserControlViewModel memoUserControlViewModel = frameworkElement.DataContext as MemoUserControlViewModel;
                                        // Memos and CCTV react whether or not an icon flag hides
                                        // their type, since there is no VISIBILITY_ICON check for
                                        // them.
                                        if (memoUserControlViewModel != null)
                                        {
                                            if (Checked_NodeMove) { memoUserControlViewModel.SelectSingleNodeMove(position); } // 노드 이동
                                            else { memoUserControlViewModel.SelectSingleNode(); } // 노드 선택
                                            memoUserControlViewModel.SelectSingleCaptureMouse();
                                        }
                                        else
                                        {
                                            // 클릭 CCTV 이동
                                            CCTVUserControlViewModel cctvUserControlViewModel = frameworkElement.DataContext as CCTVUserControlViewModel;
                                            if (cctvUserControlViewModel != null)
                                            {
                                                if (Checked_NodeMove) { cctvUserControlViewModel.SelectSingleNodeMove(position); } // 노드 이동
                                                else { cctvUserControlViewModel.SelectSingleNode(); } // 노드 선택
                                                cctvUserControlViewModel.SelectSingleCaptureMouse();
                                            }
                                            else
                                            {
                                                // A hit that matches no node, such as an area shape
                                                // or the background, ends up here. The local name
                                                // shadows the field.
                                                MonitoringPage_Total monitoringPage_Total = frameworkElement.FindParent<MonitoringPage_Total>(); // 투명버튼 없는 달력 조회시 실패
                                                if (monitoringPage_Total != null)
                                                {
                                                    // The page's DataContext must be this view model
                                                    // type; otherwise the click does nothing.
                                                    MonitoringPageViewModel_Total monitoringPageViewModel_Total = monitoringPage_Total.DataContext as MonitoringPageViewModel_Total;
                                                    if (monitoringPageViewModel_Total != null)
                                                    {
                                                        // Clears the selection, then closes area and gateway
                                                        // panels, then hides the event windows through each
                                                        // window's own DataContext rather than through the
                                                        // view model fields.
                                                        SelectedReload();
                                                        contentChildrenAllClose();
                                                        if (monitoringPageViewModel_Total.eventASN_Window != null) {
                                                            EventASNWindowViewModel eventASNWindowViewModel = monitoringPageViewModel_Total.eventASN_Window.DataContext as EventASNWindowViewModel;
                                                            if (eventASNWindowViewModel != null) { eventASNWindowViewModel.VISI_EventASNWindow = Visibility.Collapsed; }
                                                        }
                                                        if (monitoringPageViewModel_Total.eventLSN_Window != null)
                                                        {
                                                            EventLSNWindowViewModel eventLSNWindowViewModel = monitoringPageViewModel_Total.eventLSN_Window.DataContext as EventLSNWindowViewModel;
                                                            if (eventLSNWindowViewModel != null) { eventLSNWindowViewModel.VISI_EventLSNWindow = Visibility.Collapsed; }
                                                        }
                                                        if (monitoringPageViewModel_Total.eventAddition_Window != null)
                                                        {
                                                            EventAdditionWindowViewModel eventAdditionWindowViewModel = monitoringPageViewModel_Total.eventAddition_Window.DataContext as EventAdditionWindowViewModel;
                                                            if (eventAdditionWindowViewModel != null) { eventAdditionWindowViewModel.VISI_EventAdditionWindow = Visibility.Collapsed; }
                                                        }
                                                        if (monitoringPageViewModel_Total.eventGW_Window != null)
                                                        {
                                                            EventGWWindowViewModel eventGWWindowViewModel = monitoringPageViewModel_Total.eventGW_Window.DataContext as EventGWWindowViewModel;
                                                            if (eventGWWindowViewModel != null) { eventGWWindowViewModel.VISI_EventGWWindow = Visibility.Collapsed; }
                                                        }
                                                        if (monitoringPageViewModel_Total.eventCCTV_Window != null)
                                                        {
                                                            EventCCTVWindowViewModel eventCCTVWindowViewModel = monitoringPageViewModel_Total.eventCCTV_Window.DataContext as EventCCTVWindowViewModel;
                                                            if (eventCCTVWindowViewModel != null) { eventCCTVWindowViewModel.VISI_EventCCTVWindow = Visibility.Collapsed; }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return HitTestResultBehavior.Stop;
        }
        /// <summary>
        /// Drags the single held node. While move mode is on and the node holds mouse capture, its
        /// view model gets its start point minus the pointer position in the node's parent. With
        /// Shift held, nothing moves.
        /// </summary>
        private void Content_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (System.Windows.Input.Keyboard.Modifiers != ModifierKeys.Shift && buf_frameworkElement != null)
            {
                // The dragged node's parent is the frame in which pointer positions are measured.
                FrameworkElement buf_ontentParent = (FrameworkElement)buf_frameworkElement.Parent;
                int count = buf_mac_list.Count;
                ASNNodeUserControlViewModel asnNodeViewModel = buf_frameworkElement.DataContext as ASNNodeUserControlViewModel;
                if (asnNodeViewModel != null)
                {
                    if (Checked_NodeMove && buf_frameworkElement.IsMouseCaptured) { asnNodeViewModel.SelectSingleNodeMove(asnNodeViewModel.start - e.GetPosition(buf_ontentParent)); }
                }
                else
                {
                    LSNNodeUserControlViewModel lsnNodeViewModel = buf_frameworkElement.DataContext as LSNNodeUserControlViewModel;
                    if (lsnNodeViewModel != null)
                    {
                        if (Checked_NodeMove && buf_frameworkElement.IsMouseCaptured) { lsnNodeViewModel.SelectSingleNodeMove(lsnNodeViewModel.start - e.GetPosition(buf_ontentParent)); }
                    }
                    else
                    {
                        AdditionNodeUserControlViewModel additionNodeViewModel = buf_frameworkElement.DataContext as AdditionNodeUserControlViewModel;
                        if (additionNodeViewModel != null)
                        {
                            if (Checked_NodeMove && buf_frameworkElement.IsMouseCaptured) { additionNodeViewModel.SelectSingleNodeMove(additionNodeViewModel.start - e.GetPosition(buf_ontentParent)); }
                        }
                        else
                        {
                            GWNodeUserControlViewModel gwNodeViewModel = buf_frameworkElement.DataContext as GWNodeUserControlViewModel;
                            if (gwNodeViewModel != null)
                            {
                                if (Checked_NodeMove && buf_frameworkElement.IsMouseCaptured) { gwNodeViewModel.SelectSingleNodeMove(gwNodeViewModel.start - e.GetPosition(buf_ontentParent)); }
                            }
                            else
                            {
                                TagGatewayUserControlViewModel tagGWNodeViewModel = buf_frameworkElement.DataContext as TagGatewayUserControlViewModel;
                                if (tagGWNodeViewModel != null)
                                {
                                    if (Checked_NodeMove && buf_frameworkElement.IsMouseCaptured) { tagGWNodeViewModel.SelectSingleNodeMove(tagGWNodeViewModel.start - e.GetPosition(buf_ontentParent)); }
                                }
                                else
                                {
                                    MemoUserControlViewModel memoNodeViewModel = buf_frameworkElement.DataContext as MemoUserControlViewModel;
                                    if (memoNodeViewModel != null)
                                    {
                                        if (Checked_NodeMove && buf_frameworkElement.IsMouseCaptured) { memoNodeViewModel.SelectSingleNodeMove(memoNodeViewModel.start - e.GetPosition(buf_ontentParent)); }
                                    }
                                    else
                                    {
                                        CCTVUserControlViewModel cctvNodeViewModel = buf_frameworkElement.DataContext as CCTVUserControlViewModel;
                                        if (cctvNodeViewModel != null)
                                        {
                                            if (Checked_NodeMove && buf_frameworkElement.IsMouseCaptured) { cctvNodeViewModel.SelectSingleNodeMove(cctvNodeViewModel.start - e.GetPosition(buf_ontentParent)); }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shifts the i-th selected node by v from its origin and writes the new position into its
        /// data object without saving. Icons divide by ARX/ARY, and gateways by their area scales,
        /// to get stored coordinates. Memos store their centre, so tt.X 100, WIDTH 200, ScaleX 0.5
        /// and areaScaleX 1.5 give (100 + 50) / 1.5 = 100. UpdateMultipleSensors is what saves.
        /// </summary>
        internal void MoveMultipleNodes(int i, Vector v)
        {
            // The i-th key in buf_mac_list must be present in buf_frameworkElement_dic, because
            // this indexes it directly.
            var elem = buf_frameworkElement_dic[buf_mac_list[i]];
            if (elem.DataContext is ASNNodeUserControlViewModel asn) { asn.tt.X = asn.origin.X - v.X; asn.tt.Y = asn.origin.Y - v.Y; asn.X = asn.tt.X / asn.ARX; asn.Y = asn.tt.Y / asn.ARY; asn.sensorData.x_pos = asn.X; asn.sensorData.y_pos = asn.Y; return; }
            if (elem.DataContext is LSNNodeUserControlViewModel lsn) { lsn.tt.X = lsn.origin.X - v.X; lsn.tt.Y = lsn.origin.Y - v.Y; lsn.X = lsn.tt.X / lsn.ARX; lsn.Y = lsn.tt.Y / lsn.ARY; lsn.sensorData.x_pos = lsn.X; lsn.sensorData.y_pos = lsn.Y; return; }
            if (elem.DataContext is AdditionNodeUserControlViewModel add) { add.tt.X = add.origin.X - v.X; add.tt.Y = add.origin.Y - v.Y; add.X = add.tt.X / add.ARX; add.Y = add.tt.Y / add.ARY; add._additionData.x_pos = add.X; add._additionData.y_pos = add.Y; return; }
            if (elem.DataContext is GWNodeUserControlViewModel gw) { gw.tt.X = gw.origin.X - v.X; gw.tt.Y = gw.origin.Y - v.Y; gw.XPOS = gw.tt.X / gw.areaScaleX; gw.YPOS = gw.tt.Y / gw.areaScaleY; gw.gatewayData.x_pos = gw.XPOS; gw.gatewayData.y_pos = gw.YPOS; return; }
            if (elem.DataContext is TagGatewayUserControlViewModel tgw) { tgw.tt.X = tgw.origin.X - v.X; tgw.tt.Y = tgw.origin.Y - v.Y; tgw.XPOS = tgw.tt.X / tgw._areaScaleX; tgw.YPOS = tgw.tt.Y / tgw._areaScaleY; tgw._tagGatewayData.xpos = tgw.XPOS; tgw._tagGatewayData.ypos = tgw.YPOS; return; }
            if (elem.DataContext is MemoUserControlViewModel m) { m.tt.X = m.origin.X - v.X; m.tt.Y = m.origin.Y - v.Y; m.XPOS = (m.tt.X + (m.WIDTH * m.sct.ScaleX / 2)) / m.areaScaleX; m.YPOS = (m.tt.Y + (m.HEIGHT * m.sct.ScaleY / 2)) / m.areaScaleY; m._memoData.xpos = m.XPOS; m._memoData.ypos = m.YPOS; return; }
            if (elem.DataContext is CCTVUserControlViewModel c) { c.tt.X = c.origin.X - v.X; c.tt.Y = c.origin.Y - v.Y; c.X = c.tt.X / c.ARX; c.Y = c.tt.Y / c.ARY; c.cctvData.xpos = c.X; c.cctvData.ypos = c.Y; }
        }

        /// <summary>
        /// Ends a single-node drag. In move mode, the captured node's view model releases capture.
        /// After that, the held element's capture is released and buf_frameworkElement cleared in
        /// every mode.
        /// </summary>
        private void Content_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (System.Windows.Input.Keyboard.Modifiers != ModifierKeys.Shift) {
                if (buf_frameworkElement != null) {
                    FrameworkElement buf_ontentParent = (FrameworkElement)buf_frameworkElement.Parent;
                    int count = buf_mac_list.Count;
                    ASNNodeUserControlViewModel asnNodeViewModel = buf_frameworkElement.DataContext as ASNNodeUserControlViewModel;
                    if (asnNodeViewModel != null) {
                        if (Checked_NodeMove && buf_frameworkElement.IsMouseCaptured) { asnNodeViewModel.SelectReleaseCaptureMouse(); }
                    } else {
                        LSNNodeUserControlViewModel lsnNodeViewModel = buf_frameworkElement.DataContext as LSNNodeUserControlViewModel;
                        if (lsnNodeViewModel != null) {
                            if (Checked_NodeMove && buf_frameworkElement.IsMouseCaptured) { lsnNodeViewModel.SelectReleaseCaptureMouse(); }
                        } else {
                            AdditionNodeUserControlViewModel additionNodeViewModel = buf_frameworkElement.DataContext as AdditionNodeUserControlViewModel;
                            if (additionNodeViewModel != null) {
                                if (Checked_NodeMove && buf_frameworkElement.IsMouseCaptured) { additionNodeViewModel.SelectReleaseCaptureMouse(); }
                            } else {
                                GWNodeUserControlViewModel gwNodeViewModel = buf_frameworkElement.DataContext as GWNodeUserControlViewModel;
                                if (gwNodeViewModel != null) {
                                    if (Checked_NodeMove && buf_frameworkElement.IsMouseCaptured) { gwNodeViewModel.SelectReleaseCaptureMouse(); }
                                } else {
                                    TagGatewayUserControlViewModel tagGWNodeViewModel = buf_frameworkElement.DataContext as TagGatewayUserControlViewModel;
                                    if (tagGWNodeViewModel != null) {
                                        if (Checked_NodeMove && buf_frameworkElement.IsMouseCaptured) { tagGWNodeViewModel.SelectReleaseCaptureMouse(); }
                                    } else {
                                        MemoUserControlViewModel memoNodeViewModel = buf_frameworkElement.DataContext as MemoUserControlViewModel;
                                        if (memoNodeViewModel != null) {
                                            if (Checked_NodeMove && buf_frameworkElement.IsMouseCaptured) { memoNodeViewModel.SelectReleaseCaptureMouse(); }
                                        } else {
                                            CCTVUserControlViewModel cctvNodeViewModel = buf_frameworkElement.DataContext as CCTVUserControlViewModel;
                                            if (cctvNodeViewModel != null) {
                                                if (Checked_NodeMove && buf_frameworkElement.IsMouseCaptured) { cctvNodeViewModel.SelectReleaseCaptureMouse(); }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (buf_frameworkElement != null) { buf_frameworkElement.ReleaseMouseCapture(); buf_frameworkElement = null; }
            }
        }

        /// <summary>
        /// Commits the i-th selected node's move. It makes the current translation the new origin
        /// and recomputes stored coordinates the same way MoveMultipleNodes does. It then starts
        /// the matching position update without awaiting it, so its result isn't read. Memo and
        /// CCTV saves also send a user id.
        /// </summary>
        internal void UpdateMultipleSensors(int i)
        {
            var elem = buf_frameworkElement_dic[buf_mac_list[i]];
            if (elem.DataContext is ASNNodeUserControlViewModel asn) { asn.origin = new System.Windows.Point(asn.tt.X, asn.tt.Y); asn.X = asn.tt.X / asn.ARX; asn.Y = asn.tt.Y / asn.ARY; asn.sensorData.x_pos = asn.X; asn.sensorData.y_pos = asn.Y; updateQuery_Postgre.SetSensorPosAsync(asn.sensorData.x_pos, asn.sensorData.y_pos, asn.sensorData.mac); return; }
            if (elem.DataContext is LSNNodeUserControlViewModel lsn) { lsn.origin = new System.Windows.Point(lsn.tt.X, lsn.tt.Y); lsn.X = lsn.tt.X / lsn.ARX; lsn.Y = lsn.tt.Y / lsn.ARY; lsn.sensorData.x_pos = lsn.X; lsn.sensorData.y_pos = lsn.Y; updateQuery_Postgre.SetSensorPosAsync(lsn.sensorData.x_pos, lsn.sensorData.y_pos, lsn.sensorData.mac); return; }
            if (elem.DataContext is AdditionNodeUserControlViewModel add) { add.origin = new System.Windows.Point(add.tt.X, add.tt.Y); add.X = add.tt.X / add.ARX; add.Y = add.tt.Y / add.ARY; add._additionData.x_pos = add.X; add._additionData.y_pos = add.Y; updateQuery_Postgre.SetAdditionPosAsync(add._additionData.x_pos, add._additionData.y_pos, add._additionData.mac); return; }
            if (elem.DataContext is GWNodeUserControlViewModel gw) { gw.origin = new System.Windows.Point(gw.tt.X, gw.tt.Y); gw.XPOS = gw.tt.X / gw.areaScaleX; gw.YPOS = gw.tt.Y / gw.areaScaleY; gw.gatewayData.x_pos = gw.XPOS; gw.gatewayData.y_pos = gw.YPOS; updateQuery_Postgre.SetGWPosAsync(gw.gatewayData.x_pos, gw.gatewayData.y_pos, gw.gatewayData.mac); return; }
            if (elem.DataContext is TagGatewayUserControlViewModel tgw) { tgw.origin = new System.Windows.Point(tgw.tt.X, tgw.tt.Y); tgw.XPOS = tgw.tt.X / tgw._areaScaleX; tgw.YPOS = tgw.tt.Y / tgw._areaScaleY; tgw._tagGatewayData.xpos = tgw.XPOS; tgw._tagGatewayData.ypos = tgw.YPOS; updateQuery_Postgre.SetTagGWPosAsync(tgw._tagGatewayData.xpos, tgw._tagGatewayData.ypos, tgw._tagGatewayData.mac); return; }
            if (elem.DataContext is MemoUserControlViewModel m) { m.origin = new System.Windows.Point(m.tt.X, m.tt.Y); m.XPOS = (m.tt.X + (m.WIDTH * m.sct.ScaleX / 2)) / m.areaScaleX; m.YPOS = (m.tt.Y + (m.HEIGHT * m.sct.ScaleY / 2)) / m.areaScaleY; m._memoData.xpos = m.XPOS; m._memoData.ypos = m.YPOS; updateQuery_Postgre.SetMemoPosAsync(m._memoData.xpos, m._memoData.ypos, m._memoData.id, mainWindowViewModel.user.id); return; }
            if (elem.DataContext is CCTVUserControlViewModel c) { c.origin = new System.Windows.Point(c.tt.X, c.tt.Y); c.X = c.tt.X / c.ARX; c.Y = c.tt.Y / c.ARY; c.cctvData.xpos = c.X; c.cctvData.ypos = c.Y; updateQuery_Postgre.SetCCTVPosAsync(c.cctvData.xpos, c.cctvData.ypos, c.cctvData.id, LoginID); }
        }

        #endregion frameworkElement event handler

        /// <summary>
        /// Unselects every selected node, restoring each type's unselected look, then empties both
        /// selection buffers. Every key in buf_mac_list must still be in buf_frameworkElement_dic,
        /// since each lookup indexes it directly.
        /// </summary>
        internal void SelectedReload() {

            // Walks the list backwards; the buffers are cleared only after the loop, so the
            // indexes stay valid.
            for (int i = buf_mac_list.Count - 1; i >= 0; i--)
            {
                ASNNodeUserControlViewModel asnNodeUserControlViewModel = buf_frameworkElement_dic[buf_mac_list[i]].DataContext as ASNNodeUserControlViewModel;
                if (asnNodeUserControlViewModel != null)
                {
                    asnNodeUserControlViewModel.isSelected = false;
                    asnNodeUserControlViewModel.ASN_OUTLINE_BRUSH = asnNodeUserControlViewModel.ASN_DARK_BRUSH;
                }
                else
                {
                    LSNNodeUserControlViewModel lsnNodeUserControlViewModel = buf_frameworkElement_dic[buf_mac_list[i]].DataContext as LSNNodeUserControlViewModel;
                    if (lsnNodeUserControlViewModel != null) {
                        lsnNodeUserControlViewModel.isSelected = false;
                        lsnNodeUserControlViewModel.LSN_OUTLINE_BRUSH = lsnNodeUserControlViewModel.LSN_DARK_BRUSH;
                    } else {
                        AdditionNodeUserControlViewModel additionNodeUserControlViewModel = buf_frameworkElement_dic[buf_mac_list[i]].DataContext as AdditionNodeUserControlViewModel;
                        if (additionNodeUserControlViewModel != null) {
                            additionNodeUserControlViewModel.isSelected = false;
                            additionNodeUserControlViewModel.Addition_OUTLINE_BRUSH = additionNodeUserControlViewModel.Addition_DARK_BRUSH;
                        } else {
                            GWNodeUserControlViewModel gwNodeUserControlViewModel = buf_frameworkElement_dic[buf_mac_list[i]].DataContext as GWNodeUserControlViewModel;
                            if (gwNodeUserControlViewModel != null) {
                                gwNodeUserControlViewModel.isSelected = false;
                                gwNodeUserControlViewModel.gwNodeUserControl_Update();
                            } else {
                                TagGatewayUserControlViewModel tagGWNodeUserControlViewModel = buf_frameworkElement_dic[buf_mac_list[i]].DataContext as TagGatewayUserControlViewModel;
                                if (tagGWNodeUserControlViewModel != null) {
                                    tagGWNodeUserControlViewModel.isSelected = false;
                                    tagGWNodeUserControlViewModel.gwNodeUserControl_Update();
                                } else {
                                    MemoUserControlViewModel memoNodeUserControlViewModel = buf_frameworkElement_dic[buf_mac_list[i]].DataContext as MemoUserControlViewModel;
                                    if (memoNodeUserControlViewModel != null) {
                                        memoNodeUserControlViewModel.isSelected = false;
                                        memoNodeUserControlViewModel.memoUserControl_Update();
                                        // Unselecting a memo also hides the memo edit panel.
                                        VISI_MEMO_EDIT = Visibility.Collapsed;
                                    } else {
                                        // CCTV
                                        CCTVUserControlViewModel cctvNodeUserControlViewModel = buf_frameworkElement_dic[buf_mac_list[i]].DataContext as CCTVUserControlViewModel;
                                        if (cctvNodeUserControlViewModel != null) {
                                            cctvNodeUserControlViewModel.isSelected = false;
                                            cctvNodeUserControlViewModel.CCTV_OUTLINE_BRUSH = System.Windows.Media.Brushes.Transparent;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // 다중선택된 데이터 포인터(buf_frameworkElement_dic) 및 gateway mac list(buf_mac_list) 초기화
            buf_frameworkElement_dic.Clear(); 
            buf_mac_list.Clear();
        }
        #region  Floor pp,db query
        /// <summary>
        /// Refreshes the tag-area and tag-gateway controls already on the canvas from fresh data.
        /// Area controls are matched by ID, and gateways by their MAC converted to uint; rows with
        /// no matching control are ignored. It is async void, so callers can't await it.
        /// </summary>
        private async void refreshMonitoring()
        {
            #region Floor 통계 DB 조회
            int nTotal = 0, nIndoor = 0, nOutDoor = 0, nAlarm = 0, nDrop = 0;
            List<TagAreaDataObject> tagAreaDataList = await selectQuery_Postgre.GetTagAreaInfoDataListAsync(root_id, ROOT_LEVEL);
            // Tag gateways are fetched by root_id here, while getFloorNode fetches them by
            // floor_id.
            List<TagGatewayDataObject> tagGateawayDataList = await selectQuery_Postgre.GetTagGatewayDataListAsync(root_id);
            // Controls are told apart by cast: area shapes first, then info bubbles, then tag
            // gateways; any other child is skipped.
            for (int i = 0; i < content.Children.Count; i++) {
                TagAreaUserControl tagAreaUserControl = content.Children[i] as TagAreaUserControl;
                if (tagAreaUserControl != null) {
                    var dataContext = tagAreaUserControl.DataContext;
                    TagAreaUserControlViewModel viewModel = dataContext as TagAreaUserControlViewModel;
                    if (viewModel != null)
                    {
                        int index = tagAreaDataList.FindIndex(item => item.id.Equals(viewModel.ID));
                        if (index >= 0)
                        {
                            viewModel.POSITION = viewModel.getAreaPosition(tagAreaDataList[index].tag_strct_layout);
                            // An area shape is in alarm when its alarm, fire-alarm or asn403-alarm
                            // count is above 0, while the bubble's ALARM_YN below looks at
                            // alarm_num alone.
                            if (tagAreaDataList[index].alarm_num > 0 || tagAreaDataList[index].fire_alarm_num > 0 || tagAreaDataList[index].asn403_alarm_num > 0)
                            {
                                viewModel.ALARM = true;
                            }
                            else { viewModel.ALARM = false; }
                            viewModel.tagAreaData = tagAreaDataList[index];
                        }
                    }
                }
                else
                {
                    TagAreaInfoUserControl tagAreaInfoUserControl = content.Children[i] as TagAreaInfoUserControl;
                    if (tagAreaInfoUserControl != null) {
                        var dataContext = tagAreaInfoUserControl.DataContext;
                        TagAreaInfoUserControlViewModel infoViewModel = dataContext as TagAreaInfoUserControlViewModel;
                        if (infoViewModel != null)
                        {
                            int index = tagAreaDataList.FindIndex(item => item.id.Equals(infoViewModel.ID));
                            if (index >= 0)
                            {
                                // The bubble takes name, counts and bubble position from the row,
                                // then setPosition places it.
                                infoViewModel.NAME = tagAreaDataList[index].name; infoViewModel.TOTAL = tagAreaDataList[index].total_num; infoViewModel.INDOOR = tagAreaDataList[index].in_num; infoViewModel.OUTDOOR = tagAreaDataList[index].out_num; infoViewModel.ALARM = tagAreaDataList[index].alarm_num; infoViewModel.DROP = tagAreaDataList[index].drop_num; infoViewModel.XPOS = tagAreaDataList[index].tag_bubble_xpos; infoViewModel.YPOS = tagAreaDataList[index].tag_bubble_ypos;
                                infoViewModel.ALARM_YN = tagAreaDataList[index].alarm_num > 0;
                                infoViewModel._tagAreaData = tagAreaDataList[index];
                                infoViewModel.setPosition();
                                nTotal += infoViewModel.TOTAL; nIndoor += infoViewModel.INDOOR; nOutDoor += infoViewModel.OUTDOOR; nAlarm += infoViewModel.ALARM; nDrop += infoViewModel.DROP;
                            }
                        }
                    }
                    else
                    {
                        TagGatewayUserControl tagGatewayUserControl = content.Children[i] as TagGatewayUserControl;
                        if (tagGatewayUserControl != null) {
                            var dataContext = tagGatewayUserControl.DataContext;
                            TagGatewayUserControlViewModel gatewayViewModel = dataContext as TagGatewayUserControlViewModel;
                            if (gatewayViewModel != null) {
                                int index = tagGateawayDataList.FindIndex(item => item.mac.Equals(Convert.ToUInt32(gatewayViewModel.MAC)));
                                if (index >= 0)
                                {
                                    gatewayViewModel.TYPE = tagGateawayDataList[index].type;
                                    gatewayViewModel.NAME = tagGateawayDataList[index].name;
                                    gatewayViewModel.INDOOR = tagGateawayDataList[index].indoor;
                                    gatewayViewModel.ALARM = tagGateawayDataList[index].alarm;
                                    gatewayViewModel.DROP = tagGateawayDataList[index].drop;
                                    gatewayViewModel.XPOS = tagGateawayDataList[index].xpos;
                                    gatewayViewModel.YPOS = tagGateawayDataList[index].ypos;
                                    gatewayViewModel._tagGatewayData = tagGateawayDataList[index];
                                    gatewayViewModel.setPosition();
                                }
                            }
                        }
                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// Builds a floor's device, memo and CCTV controls. It waits for the update lock, so
        /// FastPageNodeUpdate returns false while this runs, and it checks the generation before
        /// and after its queries. Controls are collected first and added to the canvas together.
        /// ApplyNodeUpdatesAsync(data) then runs inside the same lock with the fetched data, so
        /// nothing is fetched twice.
        /// </summary>
        private async void getFloorNode(int myGen)
        {
            await _fastUpdateLock.WaitAsync();
            try
            {
                if (myGen != _navGeneration) return;
                double scaleRate = IconSizeValue * 0.01 * this.nodeScale;
                // filter_mac_list is reloaded only here, on a floor load, not by
                // FastPageNodeUpdate.
                this.filter_mac_list = await selectQuery_Postgre.GetFilterMacListAsync();
                FloorNodeData data = await FetchFloorNodeDataAsync();
                macDic = data.macDic;
                // Second generation check, after the queries. Returning inside try still releases
                // the lock in finally.
                if (myGen != _navGeneration) return;

                List<UIElement> deferredContentElements = new List<UIElement>();
                // Only the key map is reset here; setNode already cleared the canvas for this
                // generation.
                buf_Nodes.Clear();

                // 1. Create GW view model
                foreach (var i in data.gwAsn)
                {
                    // ASN and LSN gateways skip a MAC already in the map, so the first list wins
                    // for a shared MAC. The loops below use the indexer, so a repeated key
                    // replaces the map entry while both controls still go on the canvas.
                    if (!buf_Nodes.ContainsKey(i.mac))
                    {
                        GWNodeUserControl userControl = new GWNodeUserControl();
                        GWNodeUserControlViewModel viewModel = new GWNodeUserControlViewModel(this, userControl, i, contentWidth, contentHeight, scaleRate, areaScaleX, areaScaleY);
                        userControl.DataContext = viewModel;
                        buf_Nodes[i.mac] = userControl;
                        deferredContentElements.Add(userControl);
                    }
                }
                foreach (var i in data.gwLsn)
                {
                    if (!buf_Nodes.ContainsKey(i.mac))
                    {
                        GWNodeUserControl userControl = new GWNodeUserControl();
                        GWNodeUserControlViewModel viewModel = new GWNodeUserControlViewModel(this, userControl, i, contentWidth, contentHeight, scaleRate, areaScaleX, areaScaleY);
                        userControl.DataContext = viewModel;
                        buf_Nodes[i.mac] = userControl;
                        deferredContentElements.Add(userControl);
                    }
                }

                // Gateway (tag)
                foreach (var i in data.gwTag)
                {
                    // Tag gateways have no duplicate check.
                    TagGatewayUserControl userControl = new TagGatewayUserControl();
                    TagGatewayUserControlViewModel viewModel = new TagGatewayUserControlViewModel(this, userControl, i, contentWidth, contentHeight, scaleRate, areaScaleX, areaScaleY);
                    userControl.DataContext = viewModel;
                    buf_Nodes[i.mac] = userControl;
                    deferredContentElements.Add(userControl);
                }

                // Node
                foreach (var i in data.sensorAsn)
                {
                    // Sensors and addition devices whose type is null get no control.
                    if (i.type != null)
                    {
                        ASNNodeUserControl userControl = new ASNNodeUserControl();
                        ASNNodeUserControlViewModel viewModel = new ASNNodeUserControlViewModel(this, userControl, i, contentWidth, contentHeight, scaleRate, areaScaleX, areaScaleY);
                        userControl.DataContext = viewModel;
                        buf_Nodes[i.mac] = userControl;
                        deferredContentElements.Add(userControl);
                    }
                }
                foreach (var i in data.sensorLsn)
                {
                    if (i.type != null)
                    {
                        LSNNodeUserControl userControl = new LSNNodeUserControl();
                        LSNNodeUserControlViewModel viewModel = new LSNNodeUserControlViewModel(this, userControl, i, contentWidth, contentHeight, scaleRate, areaScaleX, areaScaleY);
                        userControl.DataContext = viewModel;
                        buf_Nodes[i.mac] = userControl;
                        deferredContentElements.Add(userControl);
                    }
                }
                foreach (var i in data.addition)
                {
                    if (i.type != null)
                    {
                        AdditionNodeUserControl userControl = new AdditionNodeUserControl();
                        AdditionNodeUserControlViewModel viewModel = new AdditionNodeUserControlViewModel(this, userControl, i, contentWidth, contentHeight, scaleRate, areaScaleX, areaScaleY);
                        userControl.DataContext = viewModel;
                        buf_Nodes[i.mac] = userControl;
                        deferredContentElements.Add(userControl);
                    }
                }
                // Memos and CCTV are keyed by id in the same map as the MACs, so an id equal to a
                // MAC replaces that entry.
                foreach (var i in data.memo)
                {
                    MemoUserControl userControl = new MemoUserControl();
                    // Memo view models get no size or scale arguments, unlike every other type
                    // here.
                    MemoUserControlViewModel viewModel = new MemoUserControlViewModel(this, userControl, i);
                    userControl.DataContext = viewModel;
                    buf_Nodes[i.id] = userControl;
                    deferredContentElements.Add(userControl);
                }
                foreach (var i in data.cctv)
                {
                    CCTVUserControl userControl = new CCTVUserControl();
                    CCTVUserControlViewModel viewModel = new CCTVUserControlViewModel(this, userControl, i, contentWidth, contentHeight, scaleRate, areaScaleX, areaScaleY);
                    userControl.DataContext = viewModel;
                    buf_Nodes[i.id] = userControl;
                    deferredContentElements.Add(userControl);
                }

                // 2. Apply
                foreach (UIElement element in deferredContentElements) { content.Children.Add(element); }
                await ApplyNodeUpdatesAsync(data);
            }
            finally { _fastUpdateLock.Release(); }
        }
        /// <summary>
        /// Loads an area image. It downloads uri, and on any download failure reads a local file
        /// named in setting_json Local[settingKey]. If nothing was read, it reads Transparent.png
        /// from IMAGE_PATH outside any try, so a missing file there throws. The bytes become a
        /// uniformly stretched ImageBrush, and a decode failure returns null.
        /// </summary>
        private async Task<ImageBrush?> LoadAreaImageAsync(Uri uri, string settingKey)
        {
            byte[]? imgData = null;
            using HttpClient client = new HttpClient();
            try { imgData = await client.GetByteArrayAsync(uri); }
            catch { var localSetting = (Dictionary<string, object>)mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local"); if(localSetting != null && localSetting.ContainsKey(settingKey)) { var dic = (Dictionary<string, object>)localSetting[settingKey]; if (dic.ContainsKey("LocalImgPath")) { StringBuilder sb = new StringBuilder();
                        // On Windows, the LocalImgPath list becomes a path. The first item is a
                        // drive letter followed by ":\", middle items end with "\", and the last
                        // is added bare, so D, maps, floor gives D:\maps\floor. A blank first item
                        // adds no drive. On other systems the path stays empty and no local file
                        // is tried.
                        if(RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) { List<object>? listValue = dic["LocalImgPath"] as List<object>; if (listValue != null) { int count = listValue.Count; for (int i = 0; i < count; i++) { if(i == 0) { string roots = Convert.ToString(listValue[i]).Trim(); if(roots != null && !roots.Equals("")) { sb.Append(roots).Append(':').Append('\\'); } } else if(i == count-1) { sb.Append(listValue[i]); } else { sb.Append(listValue[i]).Append('\\'); } } } }
                        if (dic.ContainsKey("LocalImgPath") && dic.ContainsKey("LocalImgFile"))
                        {
                            string imgPath = sb.ToString(); string imgFile = Convert.ToString(dic["LocalImgFile"]);
                            if (imgPath != null && !imgPath.Trim().Equals("")) {
                                // The joined path and LocalImgFile are concatenated as they stand.
                                // If that read fails, the same file name is tried in IMAGE_PATH.
                                try { imgData = System.IO.File.ReadAllBytes(imgPath + imgFile); }
                                catch { imgData = null; }
                                // 시설도 RootPath equal site.imgfile except floor
                                if (imgData == null) { try { imgData = System.IO.File.ReadAllBytes(mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + @"\" + imgFile); }
                                    catch { imgData = null; } }
                            }
                        }
                    } } }
            if (imgData == null) { imgData = System.IO.File.ReadAllBytes(mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + @"\" + "Transparent.png"); }
            ImageBrush? imgBrush = null;
            if (imgData != null) {
                try {
                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = new MemoryStream(imgData);
                    bitmapImage.EndInit();
                    imgBrush = new ImageBrush(bitmapImage);
                    imgBrush.Stretch = Stretch.Uniform;
                } catch (Exception) {  }
            }
            return imgBrush;
        }

        /// <summary>
        /// Switches the page to another level by tab value. Site, Building and Floor load that
        /// level's image; once a brush comes back, they set img, root_id and ROOT_LEVEL and rebuild
        /// the page. A null brush leaves the page as it was. Admin opens the site list, for level-1
        /// users only.
        /// </summary>
        private async void TabMonitoringPageNavigateCommand(object parameter)
        {
            // The parameter is converted to an int and compared with the AreaLevel constants.
            int tabIndex = Convert.ToInt32(parameter);
            if (tabIndex == AreaLevel.Site) { // siteTag 화면 호출
                // Level-3 users can't open the Site view. Site is also skipped whenever any site
                // is already shown, without comparing ids.
                if (UserLevel == 3) { return; } // customer 회원 home -> site 화면 호출
                else {
                    if (ROOT_LEVEL == AreaLevel.Site) { return; } // 이미 열려 있는 경우 return
                    // Local image settings are looked up under "SiteSetting_" plus the id, and
                    // under the same pattern for buildings and floors.
                    var imgBrush = await LoadAreaImageAsync(site_uri, "SiteSetting_" + site_id.ToString()); // site_uri, site_id
                    if (imgBrush != null) { img = imgBrush; this.root_id = site_id; ROOT_LEVEL = AreaLevel.Site; PageInitMonitoring(); }
                }
            } else if (tabIndex == AreaLevel.Building) { // buildingTag 화면 호출
                // Building and Floor are skipped only when the same level and the same id are
                // already shown.
                if (ROOT_LEVEL == AreaLevel.Building && this.building_id == this.root_id) { return; } // 이미 열려 있는 경우 return
                var imgBrush = await LoadAreaImageAsync(building_uri, "BuildingSetting_" + building_id.ToString()); // building_uri
                if (imgBrush != null) { img = imgBrush; this.root_id = building_id; ROOT_LEVEL = AreaLevel.Building; PageInitMonitoring(); }
            } else if (tabIndex == AreaLevel.Floor) { // floorTag 화면 호출
                if (ROOT_LEVEL == AreaLevel.Floor && floor_id == this.root_id) { return; } // 이미 열려 있는 경우 return
                var imgBrush = await LoadAreaImageAsync(floor_uri, "FloorSetting_" + floor_id.ToString()); // floor_uri
                if (imgBrush != null) { img = imgBrush; this.root_id = floor_id; ROOT_LEVEL = AreaLevel.Floor; PageInitMonitoring(); }
            } else if (tabIndex == AreaLevel.Admin) { // admin site 목록 화면 호출
                if (UserLevel == 1) { // admin 회원
                    mainWindowViewModel.homePageViewModel_Total.openSitePage_Total();
                }
            }
        }

        /// <summary>
        /// Press on zoomAndPanControl, with or without Shift. Over a tag area shape it closes the
        /// panels, over any other canvas child it only stops the event, and on empty space it
        /// closes the panels. A pressed button always leaves the event handled.
        /// </summary>
        private void Content_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (e.ButtonState == MouseButtonState.Pressed) {
                for (int i = 0; i < content.Children.Count; i++) {
                    if (content.Children[i].IsMouseOver) {
                        if (content.Children[i].GetType().Equals(typeof(TagAreaUserControl))) { contentChildrenAllClose(); }
                        e.Handled = true;
                        return;
                    }
                }
                contentChildrenAllClose();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Collapses every visible area info bubble and tag-gateway AP panel on the canvas. Types
        /// are compared exactly with GetType, so subclasses aren't matched.
        /// </summary>
        private void contentChildrenAllClose() {
            for (int i = 0; i < content.Children.Count; i++) {
                if (!content.Children[i].GetType().Equals(typeof(TagAreaUserControl))) {
                    if (content.Children[i].GetType().Equals(typeof(TagAreaInfoUserControl))) {
                        TagAreaInfoUserControl tagAreaInfoUserControl = content.Children[i] as TagAreaInfoUserControl;
                        if (tagAreaInfoUserControl != null) {
                            var dataContext = tagAreaInfoUserControl.DataContext;
                            // This is a direct cast, so an info bubble with another DataContext
                            // type would throw here.
                            TagAreaInfoUserControlViewModel infoViewModel = (TagAreaInfoUserControlViewModel)dataContext;
                            if (infoViewModel.VISI_AREA == Visibility.Visible) { infoViewModel.VISI_AREA = Visibility.Collapsed; }
                        }
                    }
                    else if (content.Children[i].GetType().Equals(typeof(TagGatewayUserControl))) {
                        TagGatewayUserControl tagGatewayUserControl = content.Children[i] as TagGatewayUserControl;
                        if (tagGatewayUserControl != null) {
                            var dataContext = tagGatewayUserControl.DataContext;
                            TagGatewayUserControlViewModel gatewayViewModel = (TagGatewayUserControlViewModel)dataContext;
                            if (gatewayViewModel.VISI_AP == Visibility.Visible) { gatewayViewModel.VISI_AP = Visibility.Collapsed; }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Deletes the selected devices in the database one at a time, awaiting each call. ASN
        /// sensors pass 1 and LSN sensors 2; addition devices and gateways use their own queries.
        /// On success the control leaves the canvas, buf_Nodes and the selection, and its view
        /// model is disposed; a negative return shows an error and keeps it. Memos and CCTV only
        /// show a message, and tag gateways are left as they are.
        /// </summary>
        private async void deleteSelectedDevice() {
            uint mac = 0; bool result = false;
            foreach(FrameworkElement item in buf_frameworkElement_dic.Values) {
                result = false;
                var dataContext = item.DataContext;
                ASNNodeUserControlViewModel asnVM = dataContext as ASNNodeUserControlViewModel;
                if (asnVM != null)
                {
                    int rtnVal = await deleteQuery_Postgre.DeleteFireSensorDataAsync(asnVM.sensorData, 1, mainWindowViewModel.user.id); if (rtnVal < 0) {
                        new MessageBoxWindow("에러", "'" + asnVM.sensorData.name + "' 삭제를 실패했습니다.", "").ShowDialog(); result = false; 
                    } else { result = true; mac = asnVM.sensorData.mac; }
                }
                else
                {
                    dataContext = item.DataContext;
                    LSNNodeUserControlViewModel lsnVM = dataContext as LSNNodeUserControlViewModel;
                    if (lsnVM != null)
                    {
                        int rtnVal = await deleteQuery_Postgre.DeleteFireSensorDataAsync(lsnVM.sensorData, 2, mainWindowViewModel.user.id); if (rtnVal < 0) {
                            result = false; var message = new MessageBoxWindow("에러", "'" + lsnVM.sensorData.name + "' 삭제를 실패했습니다.", ""); message.ShowDialog();
                        } else { result = true; mac = lsnVM.sensorData.mac; }
                    }
                    else
                    {
                        dataContext = item.DataContext;
                        AdditionNodeUserControlViewModel additionVM = dataContext as AdditionNodeUserControlViewModel;
                        if (additionVM != null)
                        {
                            int rtnVal = await deleteQuery_Postgre.DeleteAdditionSensorDataAsync(additionVM._additionData); if (rtnVal < 0) {
                                result = false; new MessageBoxWindow("에러", "'" + additionVM._additionData.name + "' 삭제를 실패했습니다.", "").ShowDialog();
                            } else { result = true; mac = additionVM._additionData.mac; }
                        }
                        else
                        {
                            dataContext = item.DataContext;
                            GWNodeUserControlViewModel gwVM = dataContext as GWNodeUserControlViewModel;
                            if (gwVM != null)
                            {
                                int rtnVal = await deleteQuery_Postgre.DeleteFireGatewayDataAsync(gwVM.gatewayData); if (rtnVal < 0) {
                                    result = false; new MessageBoxWindow("에러", "'" + gwVM.gatewayData.name + "' 삭제를 실패했습니다.", "").ShowDialog();
                                } else { result = true; mac = gwVM.gatewayData.mac; }
                            }
                            else if (item.DataContext is MemoUserControlViewModel) { new MessageBoxWindow("에러", "삭제를 실패했습니다.", "메모 삭제 버튼을 사용해주세요.").ShowDialog(); result = false; }
                            else if (item.DataContext is CCTVUserControlViewModel) { new MessageBoxWindow("에러", "삭제를 실패했습니다.", "CCTV는 설정 메뉴에서 삭제할 수 있습니다.").ShowDialog(); result = false; }
                        }
                    }
                }
                // result is reset at the top of each pass and mac is set only by a successful
                // branch, so removal uses this item's key.
                if (result) {
                    content.Children.Remove(item);
                    buf_Nodes.Remove(mac);
                    buf_frameworkElement_dic.Remove(mac);
                    buf_mac_list.Remove(mac); // 선택된 gw mac list
                    // TrimExcess shrinks the list's capacity after each removal.
                    buf_mac_list.TrimExcess();
                    var disposable = item.DataContext as IDisposable;
                    if (disposable != null) disposable.Dispose();
                    item.DataContext = null;
                }
            }
        }

        /// <summary>
        /// Deletes one memo in the database. On success, every memo in the current selection is
        /// removed from the canvas, the maps and the selection, not only memoData's own control,
        /// and then a success message shows.
        /// </summary>
        private async void deleteMemo(MemoDataObject memoData) {
            int rtnVal = await deleteQuery_Postgre.DeleteMemoDataAsync(memoData);
            if (rtnVal < 0)
            {
                new MessageBoxWindow("에러", "삭제를 실패했습니다.", "").ShowDialog();
            }
            else
            {
                foreach (FrameworkElement item in this.buf_frameworkElement_dic.Values)
                {
                    MemoUserControlViewModel memoVM = item.DataContext as MemoUserControlViewModel;
                    if(memoVM != null)
                    {
                        content.Children.Remove(item);
                        buf_Nodes.Remove(memoVM._memoData.id);
                        this.buf_frameworkElement_dic.Remove(memoVM._memoData.id);
                        buf_mac_list.Remove(memoVM._memoData.id); // 선택된 gw mac list
                        buf_mac_list.TrimExcess();
                        var disposable = item.DataContext as IDisposable;
                        if (disposable != null) disposable.Dispose();
                        item.DataContext = null;
                    }
                }
                new MessageBoxWindow("성공", "메모가 삭제되었습니다.", "").ShowDialog();
            }
        }

        /// <summary>
        /// Sends the comma-separated MAC list for a statistics reset and reports the outcome; a
        /// negative return counts as failure.
        /// </summary>
        private async void sequenceReset(string mac_list)
        {
            int rtnVal = await updateQuery_Postgre.UpdateSequenceResetAsync(mac_list);
            if (rtnVal < 0) {
                MessageBoxWindow message = new MessageBoxWindow("성공", "통계리셋에 실패했습니다.", ""); message.ShowDialog();
            } else {
                MessageBoxWindow message = new MessageBoxWindow("성공", "통계리셋을 완료했습니다.", ""); message.ShowDialog();
            }
        }

        // quickmenu command, 중복 방지 start
        private void CmdQuickMenuButton(object parameter) // quickmenu command, 중복 방지
        {
            // Quick-menu actions by button index: 0 search, 1 register, 2 delete, 3 edit, 4
            // schedule, 5 control, 7 label mode, 8 alarm test, 9 new memo, 10 delete memo, 11 edit
            // memo and 12 statistics reset; other values do nothing. Each window is
            // single-instance: it opens only when its field is null or not loaded.
            int btnIndex = Convert.ToInt32(parameter);
            if (btnIndex == 0) { // 디바이스 검색
                if (floorDeviceSearchWindow == null || !floorDeviceSearchWindow.IsLoaded) {
                    floorDeviceSearchWindow = new FloorDeviceSearchWindow(); floorDeviceSearchWindowViewModel = new FloorDeviceSearchWindowViewModel(this, floorDeviceSearchWindow);
                    floorDeviceSearchWindow.DataContext = floorDeviceSearchWindowViewModel; floorDeviceSearchWindow.Topmost = true;
                    // Closed clears the field, so the next click can open a new window.
                    floorDeviceSearchWindow.Closed += (s, e) => { floorDeviceSearchWindow = null; }; floorDeviceSearchWindow.Show();
                }  else { new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "").ShowDialog(); }
            }
            else if (btnIndex == 1) { // 디바이스 등록 
                if (floorDeviceEditWindow == null || !floorDeviceEditWindow.IsLoaded) {
                    floorDeviceEditWindow = new FloorDeviceEditWindow(); floorDeviceEditWindowViewModel = new FloorDeviceEditWindowViewModel(this, floorDeviceEditWindow, btnIndex);
                    floorDeviceEditWindow.DataContext = floorDeviceEditWindowViewModel; floorDeviceEditWindow.Topmost = true;
                    floorDeviceEditWindow.Closed += (s, e) => { floorDeviceEditWindow = null; }; floorDeviceEditWindow.Show();
                } else { new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "").ShowDialog(); }
            } else if (btnIndex == 2) { // 디바이스 삭제
                // Delete asks for confirmation, quoting the count when several devices are
                // selected. The refresh below runs even when nothing was selected or the user
                // declined, and it starts as soon as deleteSelectedDevice reaches its first await.
                if (buf_frameworkElement_dic.Count == 0) { new MessageBoxWindow("실패", "삭제할 디바이스를 선택해주세요.", "").ShowDialog(); }
                else if (buf_frameworkElement_dic.Count == 1) {
                    if (new MessageBoxYesNoWindow("", "디바이스를 삭제하시겠습니까?", "").ShowDialog() == true) { deleteSelectedDevice(); } 
                } else {
                    if (new MessageBoxYesNoWindow("", buf_frameworkElement_dic.Count.ToString() + "개 디바이스들을 삭제하시겠습니까?", "").ShowDialog() == true) { deleteSelectedDevice();
                    }
                }
                _ = FastPageNodeUpdate();
            }
            else if (btnIndex == 3) { // 디바이스 수정
                // Edit needs exactly one selected item that is neither a tag gateway nor a memo.
                // The edit window gets index 3, where registration passes 1.
                if (buf_frameworkElement_dic.Count == 0) { new MessageBoxWindow("실패", "편집할 디바이스를 선택해주세요.", "").ShowDialog(); }
                else if (buf_frameworkElement_dic.Count == 1) {
                    // With one item selected, buf_mac_list[0] is that item's key.
                    if (buf_frameworkElement_dic[buf_mac_list[0]].DataContext is TagGatewayUserControlViewModel || buf_frameworkElement_dic[buf_mac_list[0]].DataContext is MemoUserControlViewModel)
                    { new MessageBoxWindow("에러", "해당 디바이스는 편집을 지원하지 않습니다.", "").ShowDialog(); } // .Parent : TDOA & Node not gateway
                    else {
                        if (floorDeviceEditWindow == null || !floorDeviceEditWindow.IsLoaded) {
                            floorDeviceEditWindow = new FloorDeviceEditWindow(); floorDeviceEditWindowViewModel = new FloorDeviceEditWindowViewModel(this, floorDeviceEditWindow, btnIndex);
                            floorDeviceEditWindow.DataContext = floorDeviceEditWindowViewModel; floorDeviceEditWindow.Topmost = true;
                            floorDeviceEditWindow.Closed += (s, e) => { floorDeviceEditWindow = null; }; floorDeviceEditWindow.Show();
                        } else { new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "").ShowDialog(); }
                    } } else {
                    new MessageBoxWindow("실패", "1개의 디바이스만 선택해주세요.", "").ShowDialog();
                }
            } else if (btnIndex == 4) { // 디바이스 스케줄
                // Schedule takes one ASN or LSN sensor. deviceType is 1 for ASN and 2 for LSN, and
                // the window gets buf_mac_list[0] and the user id.
                int deviceType = 1;
                if (buf_frameworkElement_dic.Count == 0) { new MessageBoxWindow("실패", "스케줄을 설정할 디바이스를 선택해주세요.", "").ShowDialog(); }
                else if (buf_frameworkElement_dic.Count == 1) {
                    if (buf_frameworkElement_dic[buf_mac_list[0]].DataContext is AdditionNodeUserControlViewModel || buf_frameworkElement_dic[buf_mac_list[0]].DataContext is GWNodeUserControlViewModel || buf_frameworkElement_dic[buf_mac_list[0]].DataContext is TagGatewayUserControlViewModel
                        || buf_frameworkElement_dic[buf_mac_list[0]].DataContext is MemoUserControlViewModel || buf_frameworkElement_dic[buf_mac_list[0]].DataContext is CCTVUserControlViewModel)
                    { new MessageBoxWindow("에러", "해당 디바이스는 스케줄 설정을 지원하지 않습니다.", "").ShowDialog(); } // .Parent : TDOA & Node not gateway
                    else {
                        if (buf_frameworkElement_dic[buf_mac_list[0]].DataContext is ASNNodeUserControlViewModel) { deviceType = 1; }
                        else if(buf_frameworkElement_dic[buf_mac_list[0]].DataContext is LSNNodeUserControlViewModel) { deviceType = 2; }
                        if (floorDeviceScheduleWindow == null || !floorDeviceScheduleWindow.IsLoaded) {
                            floorDeviceScheduleWindow = new FloorDeviceScheduleWindow(); floorDeviceScheduleWindowViewModel = new FloorDeviceScheduleWindowViewModel(this, floorDeviceScheduleWindow, null, buf_mac_list[0], mainWindowViewModel.user.id, deviceType);
                            floorDeviceScheduleWindow.DataContext = floorDeviceScheduleWindowViewModel; floorDeviceScheduleWindow.Topmost = true;
                            floorDeviceScheduleWindow.Closed += (s, e) => { floorDeviceScheduleWindow = null; }; floorDeviceScheduleWindow.Show();
                        } else { new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "").ShowDialog(); }
                    } }
                else { new MessageBoxWindow("실패", "1개의 디바이스만 선택해주세요.", "").ShowDialog(); }
            } else if (btnIndex == 5) { // 디바이스 다기능 제어 설정
                // Control settings are offered only for ASN sensors and CCTV, since every other
                // type is rejected just below.
                if (buf_frameworkElement_dic.Count == 0) { new MessageBoxWindow("실패", "제어를 설정할 디바이스를 선택해주세요.", "").ShowDialog(); }
                else if (buf_frameworkElement_dic.Count == 1) {
                    if (buf_frameworkElement_dic[buf_mac_list[0]].DataContext is AdditionNodeUserControlViewModel || buf_frameworkElement_dic[buf_mac_list[0]].DataContext is GWNodeUserControlViewModel || buf_frameworkElement_dic[buf_mac_list[0]].DataContext is TagGatewayUserControlViewModel
                        || buf_frameworkElement_dic[buf_mac_list[0]].DataContext is MemoUserControlViewModel || buf_frameworkElement_dic[buf_mac_list[0]].DataContext is LSNNodeUserControlViewModel)
                    { new MessageBoxWindow("에러", "해당 디바이스는 제어 설정을 지원하지 않습니다.", "").ShowDialog(); } // .Parent : TDOA & Node not gateway
                    else {
                        if (floorDeviceControlWindow == null || !floorDeviceControlWindow.IsLoaded) {
                            floorDeviceControlWindow = new FloorDeviceControlWindow(); floorDeviceControlWindowViewModel = new FloorDeviceControlWindowViewModel(this, floorDeviceControlWindow, buf_mac_list[0], mainWindowViewModel.user.id);
                            floorDeviceControlWindow.DataContext = floorDeviceControlWindowViewModel; floorDeviceControlWindow.Topmost = true;
                            floorDeviceControlWindow.Closed += (s, e) => { floorDeviceControlWindow = null; }; floorDeviceControlWindow.Show();
                        } else { new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "").ShowDialog(); }
                    } }
                else { new MessageBoxWindow("실패", "1개의 디바이스만 선택해주세요.", "").ShowDialog(); }
            } else if (btnIndex == 7) {
                if (floorDeviceInfoTextWindow == null || !floorDeviceInfoTextWindow.IsLoaded)
                {
                    floorDeviceInfoTextWindow = new FloorDeviceInfoTextWindow();
                    floorDeviceInfoTextWindowViewModel = new FloorDeviceInfoTextWindowViewModel(this, floorDeviceInfoTextWindow, deviceInfoText);
                    floorDeviceInfoTextWindow.DataContext = floorDeviceInfoTextWindowViewModel; floorDeviceInfoTextWindow.Topmost = true;
                    floorDeviceInfoTextWindow.Closed += (s, e) => { floorDeviceInfoTextWindow = null; }; floorDeviceInfoTextWindow.Show();
                }
                else { new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "").ShowDialog(); }
            } else if (btnIndex == 8) { // 가상 알람
                // The alarm test accepts ASN, LSN and CCTV, and hands the window the selected view
                // model itself.
                if (buf_frameworkElement_dic.Count == 0) { new MessageBoxWindow("실패", "가상 알람을 발생할 디바이스를 선택해주세요.", "").ShowDialog(); }
                else if (buf_frameworkElement_dic.Count == 1) {
                    if (buf_frameworkElement_dic[buf_mac_list[0]].DataContext is AdditionNodeUserControlViewModel || buf_frameworkElement_dic[buf_mac_list[0]].DataContext is GWNodeUserControlViewModel || buf_frameworkElement_dic[buf_mac_list[0]].DataContext is TagGatewayUserControlViewModel
                        || buf_frameworkElement_dic[buf_mac_list[0]].DataContext is MemoUserControlViewModel)
                    { new MessageBoxWindow("에러", "해당 디바이스는 가상 알람을 지원하지 않습니다.", "").ShowDialog(); } // .Parent : TDOA & Node not gateway
                    else {
                        if (alarmTestWindow == null || !alarmTestWindow.IsLoaded) {
                            alarmTestWindow = new AlarmTestWindow();
                            alarmTestWindowViewModel = new AlarmTestWindowViewModel(this, alarmTestWindow, buf_frameworkElement_dic[buf_mac_list[0]].DataContext); // hold log 서비스에서 메시지 비교할 떄 필요
                            alarmTestWindow.DataContext = alarmTestWindowViewModel; alarmTestWindow.Topmost = true;
                            alarmTestWindow.Closed += (s, e) => { alarmTestWindow = null; }; alarmTestWindow.Show();
                        } else { new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "").ShowDialog(); }
                    } }
                else { new MessageBoxWindow("실패", "1개의 디바이스만 선택해주세요.", "").ShowDialog(); }
            } else if (btnIndex == 9) { // 메모 등록
                    // A new memo needs no selection, and the edit window opens without memo data.
                    if (floorMemoEditWindow == null || !floorMemoEditWindow.IsLoaded) {
                        floorMemoEditWindow = new FloorMemoEditWindow();
                        floorMemoEditWindowViewModel = new FloorMemoEditWindowViewModel(this, floorMemoEditWindow);
                        floorMemoEditWindow.DataContext = floorMemoEditWindowViewModel; floorMemoEditWindow.Topmost = true;
                        floorMemoEditWindow.Closed += (s, e) => { floorMemoEditWindow = null; }; floorMemoEditWindow.Show();
                    } else { new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "").ShowDialog(); }
            } else if (btnIndex == 10) { // 메모 삭제
                    // Memo delete needs exactly one selected memo and a confirmation.
                    if (buf_frameworkElement_dic.Count == 0) { new MessageBoxWindow("실패", "삭제를 진행할 메모를 선택해주세요.", "").ShowDialog(); }
                    else if (buf_frameworkElement_dic.Count == 1) {
                        MemoUserControlViewModel memoUserControlViewModel = buf_frameworkElement_dic[buf_mac_list[0]].DataContext as MemoUserControlViewModel;
                        if (memoUserControlViewModel != null) { if (new MessageBoxYesNoWindow("", "메모를 삭제하시겠습니까?", "").ShowDialog() == true) { deleteMemo(memoUserControlViewModel._memoData); } }
                        else { new MessageBoxWindow("에러", "해당 디바이스는 메모 편집을 지원하지 않습니다.", "").ShowDialog(); }
                    } else { new MessageBoxWindow("실패", "1개의 디바이스만 선택해주세요.", "").ShowDialog(); }
            } else if (btnIndex == 11) { // 메모 수정
                    if (buf_frameworkElement_dic.Count == 0) { new MessageBoxWindow("실패", "편집을 진행할 메모를 선택해주세요.", "").ShowDialog(); }
                    else if (buf_frameworkElement_dic.Count == 1) {
                        MemoUserControlViewModel memoUserControlViewModel = buf_frameworkElement_dic[buf_mac_list[0]].DataContext as MemoUserControlViewModel;
                        if (memoUserControlViewModel != null) {
                            if (floorMemoEditWindow == null || !floorMemoEditWindow.IsLoaded) {
                                floorMemoEditWindow = new FloorMemoEditWindow();
                                floorMemoEditWindowViewModel = new FloorMemoEditWindowViewModel(this, floorMemoEditWindow, memoUserControlViewModel._memoData);
                                floorMemoEditWindow.DataContext = floorMemoEditWindowViewModel; floorMemoEditWindow.Topmost = true;
                                floorMemoEditWindow.Closed += (s, e) => { floorMemoEditWindow = null; }; floorMemoEditWindow.Show();
                            } else { new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "").ShowDialog(); }
                        } else { new MessageBoxWindow("에러", "해당 디바이스는 메모 편집을 지원하지 않습니다.", "").ShowDialog(); }
                    } else { new MessageBoxWindow("실패", "1개의 디바이스만 선택해주세요.", "").ShowDialog(); }
            } else if (btnIndex == 12) { // 통계 리셋
                // Statistics reset collects the MACs of the selected ASN and LSN sensors only, in
                // selection order, joins them as "1, 2, 3" and asks once. A selection with no such
                // sensors gets an error.
                if (buf_frameworkElement_dic.Count == 0) { new MessageBoxWindow("실패", "통계 리셋을 진행할 디바이스를 선택해주세요.", "").ShowDialog(); }
                else {
                        List<uint> mac_list = new List<uint>();
                        for (int i=0; i<buf_mac_list.Count; i++)
                        {
                            ASNNodeUserControlViewModel asnNodeUserControlViewModel = buf_frameworkElement_dic[buf_mac_list[i]].DataContext as ASNNodeUserControlViewModel;
                            if (asnNodeUserControlViewModel != null) { mac_list.Add(asnNodeUserControlViewModel.sensorData.mac); }
                            else
                            {
                                LSNNodeUserControlViewModel lsnNodeUserControlViewModel = buf_frameworkElement_dic[buf_mac_list[i]].DataContext as LSNNodeUserControlViewModel;
                                if(lsnNodeUserControlViewModel != null) { mac_list.Add(lsnNodeUserControlViewModel.sensorData.mac); }
                            }
                        }
                        if (mac_list.Count > 0) {
                            if (new MessageBoxYesNoWindow("", "통계리셋을 진행하시겠습니까?", "").ShowDialog() == true) {
                                string result = string.Join(", ", mac_list);
                                sequenceReset(result);
                            }
                        }
                        else { new MessageBoxWindow("실패", "통계 리셋을 진행할 디바이스를 선택해주세요.", "'ASN-400M, LSN-40XL' 디바이스를 선택해주세요.").ShowDialog(); }
                }
            }
        }

        /// <summary>
        /// Saves IconSizeValue for floor_id and, on success, refreshes the icons. If a floor load
        /// or another update holds the lock, FastPageNodeUpdate returns false and this refresh
        /// doesn't happen.
        /// </summary>
        private async void CmdIconSizeChange() // quickmenu command, 중복 방지
        {
            int rtnVal = await updateQuery_Postgre.UpdateFloorIconSizeDataAsync(floor_id, IconSizeValue);
            if (rtnVal < 0) {
                MessageBoxWindow message = new MessageBoxWindow("에러", "아이콘 크기 변경이 실패했습니다.", ""); message.ShowDialog();
            } else {
                MessageBoxWindow message = new MessageBoxWindow("성공", "'" + FLOOR_NAME + "' 의 아이콘 크기가 변경되었습니다.", ""); message.ShowDialog();
                await FastPageNodeUpdate();
            }
        }

        /// <summary>
        /// Applies one type flag to every matching icon in buf_Nodes: 1 ASN, 2 LSN, 3 addition, 4
        /// gateway, 5 tag gateways of type AP and 6 of type LF. It reads the flag as it stands when
        /// the command runs, and only controls registered in buf_Nodes are reached.
        /// </summary>
        private void CmdIconToggleButton(object para) {
            int btnIndex = Convert.ToInt32(para);
            if (btnIndex == 1) {
                foreach (FrameworkElement element in buf_Nodes.Values) {
                    ASNNodeUserControlViewModel asnNodeUserControlViewModel = element.DataContext as ASNNodeUserControlViewModel;
                    if (asnNodeUserControlViewModel != null)
                    {
                        if (Toggle_Oblalix4in1) { asnNodeUserControlViewModel.VISIBILITY_ICON = Visibility.Visible; } else { asnNodeUserControlViewModel.VISIBILITY_ICON = Visibility.Collapsed; }
                    }
                }
            }
            else if (btnIndex == 2) {
                foreach (FrameworkElement element in buf_Nodes.Values) {
                    LSNNodeUserControlViewModel lsnNodeUserControlViewModel = element.DataContext as LSNNodeUserControlViewModel;
                    if (lsnNodeUserControlViewModel != null) {
                        if (Toggle_OblalixHybrid) { lsnNodeUserControlViewModel.VISIBILITY_ICON = Visibility.Visible; } else { lsnNodeUserControlViewModel.VISIBILITY_ICON = Visibility.Collapsed; }
                    }
                }
            }
            else if (btnIndex == 3) {
                foreach (FrameworkElement element in buf_Nodes.Values) {
                    AdditionNodeUserControlViewModel additionNodeUserControlViewModel = element.DataContext as AdditionNodeUserControlViewModel;
                    if (additionNodeUserControlViewModel != null) {
                        if (Toggle_ASN403) { additionNodeUserControlViewModel.VISIBILITY_ICON = Visibility.Visible; } else { additionNodeUserControlViewModel.VISIBILITY_ICON = Visibility.Collapsed; }
                    }
                }
            }
            else if (btnIndex == 4) {
                foreach (FrameworkElement element in buf_Nodes.Values) {
                    GWNodeUserControlViewModel gwNodeUserControlViewModel = element.DataContext as GWNodeUserControlViewModel;
                    if (gwNodeUserControlViewModel != null)
                    {
                        if (Toggle_OblalixGateway) { gwNodeUserControlViewModel.VISIBILITY_ICON = Visibility.Visible; } else { gwNodeUserControlViewModel.VISIBILITY_ICON = Visibility.Collapsed; }
                    }
                }
            }
            else if (btnIndex == 5) {
                foreach (FrameworkElement element in buf_Nodes.Values) {
                    TagGatewayUserControlViewModel tagGWNodeUserControlViewModel = element.DataContext as TagGatewayUserControlViewModel;
                    if (tagGWNodeUserControlViewModel != null && tagGWNodeUserControlViewModel.TYPE == "AP")
                    {
                        if (Toggle_TagAP) { tagGWNodeUserControlViewModel.VISIBILITY_ICON = Visibility.Visible; } else { tagGWNodeUserControlViewModel.VISIBILITY_ICON = Visibility.Collapsed; }
                    }
                }
            }
            else if (btnIndex == 6) {
                foreach (FrameworkElement element in buf_Nodes.Values) {
                    TagGatewayUserControlViewModel tagGWNodeUserControlViewModel = element.DataContext as TagGatewayUserControlViewModel;
                    if (tagGWNodeUserControlViewModel != null && tagGWNodeUserControlViewModel.TYPE == "LF")
                    {
                        if (Toggle_TagLF) { tagGWNodeUserControlViewModel.VISIBILITY_ICON = Visibility.Visible; } else { tagGWNodeUserControlViewModel.VISIBILITY_ICON = Visibility.Collapsed; }
                    }
                }
            }
        }
        #endregion
    }
}
