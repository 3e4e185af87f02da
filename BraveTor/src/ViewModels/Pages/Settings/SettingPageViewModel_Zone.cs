/*
 * Drives a zone settings page that shows a site, building, floor and area tree, draws the selected
 * node's floor plan as a canvas background, and places tag-area polygons, name labels and vertex
 * points over it. Selecting a node finds plan image bytes in one of three places: a path cached on
 * the node, the node's URI, or a path rebuilt from the persisted "Local" settings JSON. The bytes
 * go to getZoneInformation, which resizes the canvas, resets zoom and redraws the overlays.
 * refreshContentChildren repeats that redraw for the stored selectedTreeData and image after edits
 * and deletions. Context menus gated by user level open add and edit windows or delete records.
 * Shift with the wheel or a drag zooms and pans through transforms that the Loaded handler must
 * create before those handlers run.
 */
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.UserControls;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages.Settings;
using BraveTor.Views.UserControls;
using BraveTor.Views.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Wpf.Ui.Controls;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = Wpf.Ui.Controls.MenuItem;
using TextBlock = System.Windows.Controls.TextBlock;
using TreeView = System.Windows.Controls.TreeView;

namespace BraveTor.ViewModels.Pages.Settings
{
    /// <summary>
    /// Page view-model that owns the tree, the canvas overlays and the pan/zoom state. Other view
    /// models are given `this` in their constructors: the setting windows, and the tag-area, name
    /// and point overlay view models. Many members are internal so those classes can reach them.
    /// The only assignment this class makes to the two selected-overlay fields is null.
    /// </summary>
    public class SettingPageViewModel_Zone : NotifyPropertyChanged
    {
        #region properties
        /// <summary>
        /// Backing field for the tree's top-level collection. TreeNodeInit replaces it with a new
        /// collection holding one root node each time it runs.
        /// </summary>
        private ObservableCollection<TreeNode<object>> _Nodes;
        /// <summary>
        /// Text of the area-name box; CmdAreaSave sends it unchanged to the update query.
        /// </summary>
        private string _TxtAreaName;
        /// <summary>
        /// Layout text of the selected area's vertices. TbPoint_TextChanged passes it to
        /// getAreaPosition, and CmdAreaReset restores it from tag_strct_layout.
        /// </summary>
        private string _TxtAreaPoints;
        /// <summary>
        /// Label position as "x,y" text, built with the invariant culture in CmdAreaReset and
        /// clearAreaNameUserControl and handed to setPosition.
        /// </summary>
        private string _TxtAreaCenter;
        /// <summary>
        /// The declaration allows null, but TreeNodeInit, MenuInit, OnItemMouseRightButtonUp and
        /// the delete and image handlers read user, setting_json and settingPageViewModel_Local
        /// from it without checks. The page therefore needs a real instance.
        /// </summary>
        internal MainWindowViewModel? _mainWindowViewModel;
        /// <summary>
        /// The page view. The constructor reads zoomAndPanControl, tbPoint and tbCenter from it and
        /// subscribes to its mouse and Loaded events.
        /// </summary>
        SettingPage_Zone _settingPage_Zone;
        /// <summary>
        /// The area polygon whose points the text boxes edit. Save, reset and text-change syncing
        /// do nothing while it is null. clearAreaPointUserControl restores its geometry and sets it
        /// back to null.
        /// </summary>
        internal TagAreaUserControlViewModel tagAreaUserControlViewModel;
        /// <summary>
        /// The name label paired with the selected polygon. CmdAreaReset needs both this and the
        /// polygon view model to be non-null before it does anything.
        /// </summary>
        internal TagAreaNameUserControlViewModel tagAreaNameUserControlViewModel;

        /// <summary>
        /// Work-area size less fixed margins. getZoneInformation recomputes both values and then
        /// shrinks one of them so the canvas keeps the plan image's aspect ratio.
        /// </summary>
        public double contentWidth;
        public double contentHeight;
        /// <summary>
        /// The canvas that carries the plan brush and every overlay. The constructor takes it as
        /// the first child of the Grid inside zoomAndPanControl and subscribes to its events at
        /// once, so that layout is required before the constructor runs.
        /// </summary>
        internal Canvas content;
        /// <summary>
        /// Ratios of canvas size to image size, set in getZoneInformation and used only to fit the
        /// canvas to the image's aspect ratio.
        /// </summary>
        private double pageScaleX = 0;
        private double pageScaleY = 0;
        /// <summary>
        /// Ratio of the fitted canvas dimension to the 1547 or 989 reference size, chosen by the
        /// image's orientation in getZoneInformation.
        /// </summary>
        internal double nodeScale = 0;
        /// <summary>
        /// Canvas pixels per stored coordinate unit on each axis: canvas size divided by the
        /// 1547×989 reference size. Overlay view models receive these values, and setMousePoint
        /// divides by them to turn a click back into stored units.
        /// </summary>
        internal double areaScaleX = 0;
        internal double areaScaleY = 0;
        /// <summary>
        /// Coordinate bubble and its text, created by insertCenterPointBorder on each zone load. It
        /// stays null until the first load, which is why the click handler checks it before calling
        /// setMousePoint.
        /// </summary>
        private Border? bdMousePoint;
        private TextBlock? tbMousePoint;

        /// <summary>
        /// Bound tree source. The setter notifies only when a new collection is assigned;
        /// TreeNodeInit raises the change again after filling the nodes.
        /// </summary>
        public ObservableCollection<TreeNode<object>> Nodes { 
            get => _Nodes;
            set
            {
                _Nodes = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment, including the empty strings written by
        /// initPageTextBox.
        /// </summary>
        public string TxtAreaName {
            get => _TxtAreaName;
            set
            {
                _TxtAreaName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// TbPoint_TextChanged reads this property rather than the box text, so a change is seen
        /// only after the binding has written it here.
        /// </summary>
        public string TxtAreaPoints
        {
            get => _TxtAreaPoints;
            set
            {
                _TxtAreaPoints = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Read by TbCenter_TextChanged, which skips a null value before calling setPosition.
        /// </summary>
        public string TxtAreaCenter
        {
            get => _TxtAreaCenter;
            set
            {
                _TxtAreaCenter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gate that lets TextChanged push text into the overlays. The key and text-input filters
        /// set it to false and then back to true for accepted input. It keeps its value until the
        /// next key or text input, so a TextChanged event raised later by an assignment from code
        /// sees whatever the last keystroke left.
        /// </summary>
        internal bool changeTrue;

        /// <summary>
        /// The Site, Building or Floor data object whose plan is on the canvas. It is null after an
        /// area or root node is selected. Save and refresh use its runtime type to choose the id
        /// and the AreaLevel for getZoneInformation.
        /// </summary>
        internal object? selectedTreeData;

        /// <summary>
        /// Brush built from the last loaded plan. getZoneInformation reuses it on refresh and after
        /// a save, so the plan is not fetched again.
        /// </summary>
        internal ImageBrush image;
        #endregion properties

        #region Command Property
        /// <summary>
        /// The parameter is an int-convertible navigation flag: Back returns to the settings page,
        /// and any other value reloads this page's tree and canvas.
        /// </summary>
        public ICommand NavigationPageCommand { get; set; }
        /// <summary>
        /// Bound to the TreeView selection change; the handler receives the view and the old/new
        /// value arguments.
        /// </summary>
        public ICommand SelectedItemChangedCommand { get; set; }
        /// <summary>
        /// Right-click release on the tree opens the context menu that matches the clicked node's
        /// data type.
        /// </summary>
        public ICommand MouseRightButtonUpCommand { get; set; }
        /// <summary>
        /// Saves the selected area's name, points and center after a confirmation prompt.
        /// </summary>
        public ICommand AreaSaveCommand { get; set; }
        /// <summary>
        /// Restores the two position boxes from the selected area's stored data, with no database
        /// call.
        /// </summary>
        public ICommand AreaResetCommand { get; set; }
        /// <summary>
        /// Bound to an area node's check box; the node's IsChecked already holds the new state when
        /// the command runs.
        /// </summary>
        public ICommand SafeZoneCommand { get; set; }


        /// <summary>
        /// One menu per node kind, reused across clicks. MenuInit clears and refills them on each
        /// load. OnItemMouseRightButtonUp sets a menu's DataContext to the clicked tree element
        /// before opening it, and each click handler reads that DataContext to find its target
        /// node.
        /// </summary>
        ContextMenu rootContextMenu = new ContextMenu();
        ContextMenu siteContextMenu = new ContextMenu();
        ContextMenu buildingContextMenu = new ContextMenu();
        ContextMenu floorContextMenu = new ContextMenu();
        ContextMenu areaContextMenu = new ContextMenu();


        #endregion Command Property

        /// <summary>
        /// Query builders shared by every handler in this class; each call awaits its own result.
        /// </summary>
        SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
        InsertQuery_Postgre insertQuery_Postgre = new InsertQuery_Postgre();
        DeleteQuery_Postgre deleteQuery_Postgre = new DeleteQuery_Postgre();

        /// <summary>
        /// Pan anchors: start is the mouse position in page coordinates at drag start, and origin
        /// is the translation at that moment.
        /// </summary>
        private Point origin;
        private Point start;
        /// <summary>
        /// Parts of the canvas RenderTransform. The Loaded handler and navigation create new ones,
        /// and they stay null until one of those runs.
        /// </summary>
        private ScaleTransform sct;
        private SkewTransform skt;
        private RotateTransform rt;
        private TranslateTransform tt;

        /// <summary>
        /// Number of zoom steps above 1 plus one. A zoom-out removes 1/zoomcnt of the current
        /// translation, which walks the pan back toward 0 as the scale returns to 1.
        /// </summary>
        private int zoomcnt = 1;

        /// <summary>
        /// Load counter. getZoneInformation takes a new value before its query, and selecting a
        /// node with no plan also bumps it; an older load that finds a different value after its
        /// await adds no overlays.
        /// </summary>
        private int zoneLoadVersion = 0;

        /// <summary>
        /// Canvas centre used as the fixed point for wheel zoom and for the pan clamp.
        /// </summary>
        private double zoomX, zoomY;
        /// <summary>
        /// Wires the commands, sizes the canvas and subscribes to events. The page and its canvas
        /// must already be built, because the canvas is found and used here.
        /// </summary>
        public SettingPageViewModel_Zone(MainWindowViewModel? mainWindowViewModel, SettingPage_Zone settingPage_Zone)
        {
            _mainWindowViewModel = mainWindowViewModel;
            _settingPage_Zone = settingPage_Zone;
            #region ICommand 
            // Each lambda only forwards to a private handler, so the commands carry no CanExecute
            // logic.
            NavigationPageCommand = new RelayCommand<object>((para) => CmdNavigateCommand(para));
            SelectedItemChangedCommand = new RelayCommand<TreeView, RoutedPropertyChangedEventArgs<object>>((treeView,e) => SelectedItemChanged(treeView, e));
            MouseRightButtonUpCommand = new RelayCommand<TreeView, MouseButtonEventArgs>((treeView,e) => OnItemMouseRightButtonUp(treeView,e));
            AreaSaveCommand = new RelayCommand(() => CmdAreaSave());
            AreaResetCommand = new RelayCommand(() => CmdAreaReset());
            SafeZoneCommand = new RelayCommand<TreeNode<object>>((treeNode) => CmdSafeZone(treeNode));

            #endregion ICommand

            // Same formula getZoneInformation uses, so the first layout matches the sizing of a
            // later load.
            contentWidth = System.Windows.SystemParameters.WorkArea.Width - 373;
            contentHeight = System.Windows.SystemParameters.WorkArea.Height - 43;

            // The canvas is found by position: Content must be a Grid whose first child is a
            // Canvas, otherwise content stays null.
            System.Windows.Controls.Grid? grid = _settingPage_Zone.zoomAndPanControl.Content as System.Windows.Controls.Grid;
            if (grid != null && grid.Children.Count > 0)
            {
                Canvas? canvasChild = grid.Children[0] as Canvas;
                if (canvasChild != null)
                {
                    content = canvasChild;
                }
            }


            #region Event Init
            // Each -= removes only a delegate bound to this instance, so these pairs stop this
            // instance from being subscribed twice; delegates from any other view model on the
            // same page are untouched.
            _settingPage_Zone.Loaded -= _settingPage_Zone_Loaded;
            _settingPage_Zone.zoomAndPanControl.MouseLeftButtonDown -= ZoomAndPanControl_MouseLeftButtonDown;
            _settingPage_Zone.tbPoint.PreviewTextInput -= TbPoint_PreviewTextInput;
            _settingPage_Zone.tbPoint.PreviewKeyDown -= SettingTagZone_PreviewKeyDown;
            _settingPage_Zone.tbPoint.TextChanged -= TbPoint_TextChanged;
            _settingPage_Zone.tbCenter.PreviewTextInput -= TbCenter_PreviewTextInput;
            _settingPage_Zone.tbCenter.PreviewKeyDown -= SettingTagZone_PreviewKeyDown;
            _settingPage_Zone.tbCenter.TextChanged -= TbCenter_TextChanged;
            _settingPage_Zone.PreviewMouseWheel -= SettingPage_Zone_PreviewMouseWheel;
            // Page-level tunnelling preview lets a Shift+drag start before the zoom control's own
            // left-button handler marks the event handled.
            _settingPage_Zone.PreviewMouseLeftButtonDown -= FrameworkElement_MouseLeftButtonDown;
            _settingPage_Zone.MouseMove -= FrameworkElement_MouseMove;
            _settingPage_Zone.MouseLeftButtonUp -= FrameworkElement_MouseLeftButtonUp;

            // Drag movement and release are watched on the canvas itself, because it captures the
            // mouse during a pan.
            content.PreviewMouseMove -= Content_PreviewMouseMove;
            content.PreviewMouseLeftButtonUp -= Content_PreviewMouseLeftButtonUp;

            // Loaded can fire more than once for a page that is navigated away and back, so every
            // load resets the text, the tree, the menus and the transforms.
            _settingPage_Zone.Loaded += _settingPage_Zone_Loaded;
            _settingPage_Zone.zoomAndPanControl.MouseLeftButtonDown += ZoomAndPanControl_MouseLeftButtonDown;
            _settingPage_Zone.tbPoint.PreviewTextInput += TbPoint_PreviewTextInput;
            _settingPage_Zone.tbPoint.PreviewKeyDown += SettingTagZone_PreviewKeyDown;
            _settingPage_Zone.tbPoint.TextChanged += TbPoint_TextChanged;
            _settingPage_Zone.tbCenter.PreviewTextInput += TbCenter_PreviewTextInput;
            _settingPage_Zone.tbCenter.PreviewKeyDown += SettingTagZone_PreviewKeyDown;
            _settingPage_Zone.tbCenter.TextChanged += TbCenter_TextChanged;
            _settingPage_Zone.PreviewMouseWheel += SettingPage_Zone_PreviewMouseWheel;
            _settingPage_Zone.PreviewMouseLeftButtonDown += FrameworkElement_MouseLeftButtonDown;
            _settingPage_Zone.MouseMove += FrameworkElement_MouseMove;
            _settingPage_Zone.MouseLeftButtonUp += FrameworkElement_MouseLeftButtonUp;
            content.PreviewMouseMove += Content_PreviewMouseMove;
            content.PreviewMouseLeftButtonUp += Content_PreviewMouseLeftButtonUp;
            #endregion Event Init
        }

        /// <summary>
        /// Runs on each load. It clears the text boxes and overlays, starts the tree rebuild,
        /// rebuilds the menus and installs fresh transforms, which resets zoom and pan.
        /// </summary>
        private void _settingPage_Zone_Loaded(object sender, RoutedEventArgs e)
        {
            initPageTextBox();
            // Removes the old overlays and the coordinate bubble; getZoneInformation adds a new
            // bubble on the next plan load.
            content.Children.Clear();
            // Async void: it returns at its first database await, so the menus and transforms
            // below are set up while the tree is still filling.
            TreeNodeInit();
            // Menus depend on the user's level, so they are rebuilt on every load rather than
            // once.
            MenuInit();
            isFrist = true;
            if (content != null)
            {

                // The wheel and pan code assumes screen = canvas × scale + translation, which
                // holds only while the scale comes before the translate in this group.
                TransformGroup group = new TransformGroup();
                sct = new ScaleTransform();
                group.Children.Add(sct);
                skt = new SkewTransform();
                group.Children.Add(skt);
                rt = new RotateTransform();
                group.Children.Add(rt);
                tt = new TranslateTransform();
                group.Children.Add(tt);
                content.RenderTransform = group;
                // Top-left origin keeps the scale anchored at canvas (0,0), matching the
                // absolute-point formula in the wheel handler.
                content.RenderTransformOrigin = new Point(0.0, 0.0);
            }
        }

        /// <summary>
        /// Back switches the main frame to the settings page. Any other value repeats the Loaded
        /// reset except MenuInit, so the menus built at load stay in place.
        /// </summary>
        private void CmdNavigateCommand(object para)
        {
            // para must be convertible to Int32; an enum value or a numeric string both work with
            // Convert.ToInt32.
            if (Convert.ToInt32(para) == (int)Enums.NavigationFlag.Back)
            {
                _mainWindowViewModel.FramePage = _mainWindowViewModel.settingsPage;
                return;
            }

            // Reload path: clears the text and overlays, rebuilds the tree and replaces the
            // transforms, so zoom returns to 1.
            initPageTextBox();
            content.Children.Clear();
            TreeNodeInit();
            isFrist = true;
            if (content != null)
            {

                TransformGroup group = new TransformGroup();
                sct = new ScaleTransform();
                group.Children.Add(sct);
                skt = new SkewTransform();
                group.Children.Add(skt);
                rt = new RotateTransform();
                group.Children.Add(rt);
                tt = new TranslateTransform();
                group.Children.Add(tt);
                content.RenderTransform = group;
                content.RenderTransformOrigin = new Point(0.0, 0.0);
            }
        }

        #region CommandLine
        /// <summary>
        /// Asks for confirmation, then sends the selected area's id and current text boxes to the
        /// update query. One or more affected rows counts as success. After success, overlays for
        /// the plan in selectedTreeData are reloaded from the database with the cached image, which
        /// replaces any unsaved overlay state. Nothing happens when no area is selected.
        /// </summary>
        private async void CmdAreaSave()
        {
            // GetValueOrDefault turns a dialog closed without a choice (null) into false, the same
            // as declining.
            if (new MessageBoxYesNoWindow("", "변경내용을 저장하시겠습니까?","").ShowDialog().GetValueOrDefault())
            {
                if (tagAreaUserControlViewModel != null)
                {
                    // selectedTreeData goes to the query as well, so the plan's node is part of
                    // what the update receives alongside the area id.
                    if (await updateQuery_Postgre.UpdateTagAreaDataAsync(selectedTreeData, tagAreaUserControlViewModel.ID, TxtAreaName, TxtAreaPoints, TxtAreaCenter) >= 1)
                    {
                        new MessageBoxWindow("성공", "저장되었습니다.", "").ShowDialog();
                        // Same type dispatch as refreshContentChildren; an area or root selection
                        // leaves selectedTreeData null, and then no redraw happens.
                        if (selectedTreeData is SiteDataObject siteDataObject)
                        {
                            getZoneInformation(image, siteDataObject.id, AreaLevel.Site);
                        }
                        else if (selectedTreeData is BuildingDataObject buildingDataObject)
                        {
                            getZoneInformation(image, buildingDataObject.id, AreaLevel.Building);
                        }
                        else if (selectedTreeData is FloorDataObject floorDataObject)
                        {
                            getZoneInformation(image, floorDataObject.id, AreaLevel.Floor);
                        }
                    }
                    else
                    {
                        // A result below 1 row shows the failure box and leaves the edited overlay
                        // as it is.
                        new MessageBoxWindow("실패", "저장에 실패했습니다.", "").ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Copies the stored center and layout back into the text properties. It needs both the
        /// label and the polygon view models to be set.
        /// </summary>
        private async void CmdAreaReset()
        {
            if (tagAreaNameUserControlViewModel != null && tagAreaUserControlViewModel != null)
            {
                // Invariant formatting keeps '.' as the decimal mark, which the center filter
                // accepts. For example, xpos 12.5 and ypos 40 become "12.5,40".
                TxtAreaCenter = tagAreaNameUserControlViewModel.tagAreaData.tag_bubble_xpos.ToString(CultureInfo.InvariantCulture) + "," + tagAreaNameUserControlViewModel.tagAreaData.tag_bubble_ypos.ToString(CultureInfo.InvariantCulture);
                // Restores the layout string exactly as stored; whether the polygon redraws
                // depends on changeTrue at the time the TextChanged event arrives.
                TxtAreaPoints = tagAreaUserControlViewModel.tagAreaData.tag_strct_layout;
            }
        }

        /// <summary>
        /// The two branches mirror each other: confirm setting or clearing the flag, write it, and
        /// on a declined prompt put the check box back. A failed write only shows a message; the
        /// check box keeps the new state.
        /// </summary>
        private async void CmdSafeZone(TreeNode<object> treeNode)
        {
            // IsChecked is already the user's new choice, so true here means the area is being
            // marked.
            if (treeNode.IsChecked)
            {
                if(new MessageBoxYesNoWindow("", "대피구역을 지정하시겠습니까?", "").ShowDialog().GetValueOrDefault())
                {
                    // treeNode.No is the area id assigned in TreeNodeInit; a result below 1 row is
                    // treated as failure.
                    if(await updateQuery_Postgre.UpdateAreaSafeZoneDataAsync(treeNode.No, treeNode.IsChecked) < 1)
                    {
                        new MessageBoxWindow("실패", "대피구역 저장에 실패했습니다.","").ShowDialog();
                    }
                }
                else
                {
                    // Declined prompt: puts the check box back to its previous unchecked state.
                    treeNode.IsChecked = false;
                }
            }
            else
            {
                // Unchecking path: the same write is sent with IsChecked now false.
                if (new MessageBoxYesNoWindow("", "대피구역을 해제하시겠습니까?", "").ShowDialog().GetValueOrDefault())
                {
                    if (await updateQuery_Postgre.UpdateAreaSafeZoneDataAsync(treeNode.No, treeNode.IsChecked) < 1)
                    {
                        new MessageBoxWindow("실패", "대피구역 해제에 실패했습니다.", "").ShowDialog();
                    }
                }
                else
                {
                    // Declined prompt: puts the check box back to checked.
                    treeNode.IsChecked = true;
                }
            }
        }


        /// <summary>
        /// Moves the selected label while typing, but only after accepted input has set changeTrue;
        /// edits that the filters leave at false are not pushed.
        /// </summary>
        private void TbCenter_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (changeTrue && tagAreaNameUserControlViewModel != null && TxtAreaCenter != null)
            {
                tagAreaNameUserControlViewModel.setPosition(TxtAreaCenter);
            }
        }

        /// <summary>
        /// Re-parses the whole layout on each accepted change and replaces POSITION, so the polygon
        /// follows the text.
        /// </summary>
        private void TbPoint_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (changeTrue && tagAreaUserControlViewModel != null)
            {
                tagAreaUserControlViewModel.POSITION = tagAreaUserControlViewModel.getAreaPosition(TxtAreaPoints);
            }
        }
        /// <summary>
        /// Shared by both boxes. Each key first clears changeTrue, then Backspace and Ctrl+C/Z/X/V
        /// set it again. Delete and the other keys leave it false, so edits made that way do not
        /// reach the overlay. Typed characters are judged afterwards by the PreviewTextInput
        /// filters, which raise their own event.
        /// </summary>
        private void SettingTagZone_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            changeTrue = false;
            // The Ctrl tests mask the modifiers, so Ctrl+Shift+V also counts; the wheel handler
            // instead compares for Shift alone.
            if (e.Key == Key.Back)
            {
                changeTrue = true;
            }
            else if (e.Key == Key.C && (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control)
            {
                changeTrue = true;
            }
            else if (e.Key == Key.Z && (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control)
            {
                changeTrue = true;
            }
            else if (e.Key == Key.X && (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control)
            {
                changeTrue = true;
            }
            else if (e.Key == Key.V && (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control)
            {
                changeTrue = true;
            }
        }
        /// <summary>
        /// Filters input to the points box. The regex matches any run of non-digits, so input made
        /// only of digits passes. Text holding ',', '|' or '.' also passes as a whole. For example,
        /// "7" and "," pass, while "a" is blocked. Accepted input sets changeTrue.
        /// </summary>
        private void TbPoint_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            changeTrue = false;
            // A new Regex is built on every keystroke; the pattern has no state, so each call
            // gives the same result.
            Regex regex = new Regex("[^0-9]+");
            // An empty string also passes, since the regex finds no non-digit in it.
            if (e.Text.Contains(",") || e.Text.Contains("|") || e.Text.Contains(".") || !regex.IsMatch(e.Text))
            {
                e.Handled = false;
                changeTrue = true;
            }
            else
            {
                // Marking the input handled discards it before it reaches the text box.
                e.Handled = true;
            }
        }
        /// <summary>
        /// Same filter as the points box, except '|' is rejected, so the center box accepts digits,
        /// ',' and '.'.
        /// </summary>
        private void TbCenter_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            changeTrue = false;
            Regex regex = new Regex("[^0-9]+");
            if (e.Text.Contains(",") || e.Text.Contains(".") || !regex.IsMatch(e.Text))
            {
                e.Handled = false;
                changeTrue = true;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// A left press on an empty part of the canvas shows the coordinate bubble at the click. A
        /// press on any canvas child returns early so the overlay handles it. Both paths mark the
        /// event handled.
        /// </summary>
        private void ZoomAndPanControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            if (e.ButtonState == MouseButtonState.Pressed)
            {
                // The children include the bubble itself, so clicking the bubble also returns
                // without moving it.
                for (int i = 0; i < content.Children.Count; i++)
                {
                    if (content.Children[i].IsMouseOver)
                    {
                        e.Handled = true;
                        return;
                    }
                }
                // bdMousePoint is null until the first plan load, so clicks before that only mark
                // the event handled.
                if (bdMousePoint != null)
                    setMousePoint(e.GetPosition(content));
                // It still runs when the bubble is null, so the zoom control never sees a left
                // press on empty canvas.
                e.Handled = true;
            }
        }
        #endregion CommandLine

        #region initializing

        /// <summary>
        /// Rebuilds the tree from the database one level at a time: sites, then buildings per site,
        /// floors per building, and areas per floor, each awaited in turn. Queries therefore grow
        /// with the number of nodes. At each level a child with the same No is updated, otherwise a
        /// new one is added. A duplicate id in one result set therefore ends up as one node holding
        /// the last row's values.
        /// </summary>
        internal async void TreeNodeInit()
        {
            // The root has no data and id 0; OnItemMouseRightButtonUp relies on its null Data to
            // pick the root menu.
            TreeNode<object> rootNode = new TreeNode<object>("Root", null, 0, AreaLevel.Admin);
            // The root is visible before the queries finish; nodes are added under it as the
            // awaits complete.
            this.Nodes = new ObservableCollection<TreeNode<object>> { rootNode };

            List<SiteDataObject>? siteDataObjects = null;
            // Level 1 loads every site; any other level loads only the user's own site.
            if (_mainWindowViewModel.user.level == 1)
                siteDataObjects = await selectQuery_Postgre.GetSiteDataListAsync();
            else
                siteDataObjects = await selectQuery_Postgre.GetSiteDataListAsync(_mainWindowViewModel.user.site);

            // Nodes is read again after the await, and the last non-null entry is taken. If
            // another TreeNodeInit replaced the collection during the await, this call fills the
            // newer root.
            int len = Nodes.Count;
            for (int i = 0; i < len; i++)
            {
                if (Nodes[i] != null)
                    rootNode = Nodes[i];
            }

            // Sites are merged under the chosen root; the loop below reads the result list without
            // checking it for null.
            if (rootNode != null)
            {
                foreach (var siteDataObject in siteDataObjects)
                {
                    // Lookup by No keeps one node per id at this level.
                    var siteNode = rootNode.Children.FirstOrDefault(node => node.No == siteDataObject.id);

                    // Existing node: name, data and level are refreshed in place so bindings on it
                    // stay attached.
                    if (siteNode != null)
                    {
                        siteNode.Name = siteDataObject.name;
                        siteNode.Data = siteDataObject;
                        siteNode.AreaLevel = AreaLevel.Site;
                    }
                    else
                    {
                        siteNode = new TreeNode<object>(siteDataObject.name, siteDataObject, siteDataObject.id, AreaLevel.Site);
                        rootNode.AddChild(siteNode);
                    }

                    // Buildings are queried per site, so each site costs one round trip before its
                    // floors are queried.
                    var buildingDataObjects = await selectQuery_Postgre.GetBuildingDataListAsync(siteDataObject.id);
                    foreach (var buildingDataObject in buildingDataObjects)
                    {
                        var buildingNode = siteNode.Children.FirstOrDefault(node => node.No == buildingDataObject.id);

                        if (buildingNode != null)
                        {
                            buildingNode.Name = buildingDataObject.name;
                            buildingNode.Data = buildingDataObject;
                            buildingNode.AreaLevel = AreaLevel.Building;
                        }
                        else
                        {
                            buildingNode = new TreeNode<object>(buildingDataObject.name, buildingDataObject, buildingDataObject.id, AreaLevel.Building);
                            siteNode.AddChild(buildingNode);
                        }


                        // Floors are keyed by both building and site id.
                        var floorDataObjects = await selectQuery_Postgre.GetFloorDataListAsync(buildingDataObject.id, siteDataObject.id);
                        foreach (var floorDataObject in floorDataObjects)
                        {

                            var floorNode = buildingNode.Children.FirstOrDefault(node => node.No == floorDataObject.id);

                            if (floorNode != null)
                            {
                                floorNode.Name = floorDataObject.name;
                                floorNode.Data = floorDataObject;
                                floorNode.AreaLevel = AreaLevel.Floor;
                            }
                            else
                            {
                                floorNode = new TreeNode<object>(floorDataObject.name, floorDataObject, floorDataObject.id, AreaLevel.Floor);
                                buildingNode.AddChild(floorNode);
                            }

                            // Areas are keyed by floor, site and building id.
                            var areaDataObjects = await selectQuery_Postgre.GetAreaDataListAsync(floorDataObject.id, siteDataObject.id, buildingDataObject.id);
                            foreach (var areaDataObject in areaDataObjects)
                            {
                                var areaNode = floorNode.Children.FirstOrDefault(node => node.No == areaDataObject.id);

                                if (areaNode != null)
                                {
                                    areaNode.Name = areaDataObject.name;
                                    areaNode.Data = areaDataObject;
                                    areaNode.AreaLevel = AreaLevel.Area;
                                    // The check box mirrors the stored safe_zone flag; CmdSafeZone
                                    // later writes the user's changes to it.
                                    areaNode.IsChecked = areaDataObject.safe_zone;
                                }
                                else
                                {
                                    areaNode = new TreeNode<object>(areaDataObject.name, areaDataObject, areaDataObject.id, AreaLevel.Area);
                                    areaNode.IsChecked = areaDataObject.safe_zone;
                                    floorNode.AddChild(areaNode);
                                }
                            }
                        }
                    }

                }
            }            

            // Raised again for the same collection so bindings re-read Nodes once the awaits have
            // finished.
            OnPropertyChanged(nameof(Nodes));
        }

        /// <summary>
        /// Rebuilds the five menus with new items on each call. Building add, edit and delete go to
        /// any level below 3. Site building-add and site edit go to level 2 or below. Site add and
        /// site delete go to level 1 only. The floor and area menus are built for every level.
        /// Because the MenuItems are new, each -= beside a += has nothing to remove.
        /// </summary>
        private async void MenuInit()
        {
            // Clearing first keeps repeated loads from stacking duplicate items.
            rootContextMenu.Items.Clear();
            siteContextMenu.Items.Clear();
            buildingContextMenu.Items.Clear();
            floorContextMenu.Items.Clear();
            areaContextMenu.Items.Clear();

            // Header for children menu item. 
            MenuItem siteAdd = new MenuItem { Header = "Site Add", Icon = new SymbolIcon { Symbol = SymbolRegular.AddSquare24 } };
            MenuItem buildingAdd = new MenuItem { Header = "Building Add", Icon = new SymbolIcon { Symbol = SymbolRegular.AddSquare24 } };

            MenuItem siteEdit = new MenuItem { Header = "Site Edit", Icon = new SymbolIcon { Symbol = SymbolRegular.Edit24 } };
            MenuItem siteDel = new MenuItem { Header = "Site Del", Icon = new SymbolIcon { Symbol = SymbolRegular.Delete24 } };

            MenuItem floorAdd = new MenuItem { Header = "Floor Add", Icon = new SymbolIcon { Symbol = SymbolRegular.AddSquare24 } };
            MenuItem buildingEdit = new MenuItem { Header = "Building Edit", Icon = new SymbolIcon { Symbol = SymbolRegular.Edit24 } };
            MenuItem buildingDel = new MenuItem { Header = "Building Del", Icon = new SymbolIcon { Symbol = SymbolRegular.Delete24 } };

            MenuItem areaAdd = new MenuItem { Header = "Area Add", Icon = new SymbolIcon { Symbol = SymbolRegular.AddSquare24 } };
            MenuItem floorEdit = new MenuItem { Header = "Floor Edit", Icon = new SymbolIcon { Symbol = SymbolRegular.Edit24 } };
            MenuItem floorDel = new MenuItem { Header = "Floor Del", Icon = new SymbolIcon { Symbol = SymbolRegular.Delete24 } };

            MenuItem areaEdit = new MenuItem { Header = "Area Edit", Icon = new SymbolIcon { Symbol = SymbolRegular.Edit24 } };
            MenuItem areaDel = new MenuItem { Header = "Area Del", Icon = new SymbolIcon { Symbol = SymbolRegular.Delete24 } };
            // Levels 1 and 2 (and any lower number) get the building menu; for level 3 and up it
            // stays empty, though it can still be opened.
            if (_mainWindowViewModel.user.level < 3)
            {
                floorAdd.Click -= BuildingMenuItemFloorAdd_Click;
                floorAdd.Click += BuildingMenuItemFloorAdd_Click;
                buildingContextMenu.Items.Add(floorAdd);
                buildingEdit.Click -= BuildingMenuItemBuildingEdit_Click;
                buildingEdit.Click += BuildingMenuItemBuildingEdit_Click;
                buildingContextMenu.Items.Add(buildingEdit);
                buildingDel.Click -= BuildingMenuItemBuildingDel_Click;
                buildingDel.Click += BuildingMenuItemBuildingDel_Click;
                buildingContextMenu.Items.Add(buildingDel);
            }

            // Adding children   
            if (_mainWindowViewModel.user.level <= 2)
            {
                // Same level test as the site-menu check in OnItemMouseRightButtonUp, so levels
                // above 2 never see this menu at all.
                buildingAdd.Click -= SiteMenuItemBuildingAdd_Click;
                buildingAdd.Click += SiteMenuItemBuildingAdd_Click;
                siteContextMenu.Items.Add(buildingAdd);
                siteEdit.Click -= SiteMenuItemSiteEdit_Click;
                siteEdit.Click += SiteMenuItemSiteEdit_Click;
                siteContextMenu.Items.Add(siteEdit);
            }
            // Only level 1 may create or delete sites; the root menu also opens only for that
            // level.
            if(_mainWindowViewModel.user.level == 1)
            {
                siteAdd.Click -= RootMenuItemSiteAdd_Click;
                siteAdd.Click += RootMenuItemSiteAdd_Click;
                rootContextMenu.Items.Add(siteAdd);
                siteDel.Click -= SiteMenuItemSiteDel_Click;
                siteDel.Click += SiteMenuItemSiteDel_Click;
                siteContextMenu.Items.Add(siteDel);
            }

            // Area add, floor edit and floor delete have no level check here.
            areaAdd.Click -= FloorMenuItemAreaAdd_Click;
            areaAdd.Click += FloorMenuItemAreaAdd_Click;
            floorContextMenu.Items.Add(areaAdd);
            floorEdit.Click -= FloorMenuItemFloorEdit_Click;
            floorEdit.Click += FloorMenuItemFloorEdit_Click;
            floorContextMenu.Items.Add(floorEdit);
            floorDel.Click -= FloorMenuItemFloorDel_Click;
            floorDel.Click += FloorMenuItemFloorDel_Click;
            floorContextMenu.Items.Add(floorDel);

            // Area edit and delete are likewise offered to every level.
            areaEdit.Click -= AreaMenuItemAreaEdit_Click;
            areaEdit.Click += AreaMenuItemAreaEdit_Click;
            areaContextMenu.Items.Add(areaEdit);
            areaDel.Click -= AreaMenuItemAreaDel_Click;
            areaDel.Click += AreaMenuItemAreaDel_Click;
            areaContextMenu.Items.Add(areaDel);
        }

        #endregion initializing

        #region FloorContextClick

        /// <summary>
        /// Opens the area setting window for the floor row that was right-clicked. The menu item
        /// inherits the ContextMenu's DataContext, which is the tree element saved at right-click.
        /// Its header TextBlock, whose DataContext is the TreeNode, is handed to the window's view
        /// model. The dialog blocks until it closes.
        /// </summary>
        private void FloorMenuItemAreaAdd_Click(object sender, RoutedEventArgs e)
        {
            // OriginalSource is the part of the menu item that was clicked; its DataContext comes
            // from the ContextMenu.
            FrameworkElement? element = e.OriginalSource as FrameworkElement;
            if (element != null)
            {
                // Looks for a TextBlock inside a ContentPresenter under the stored element; the
                // cast requires that DataContext to be a FrameworkElement.
                TextBlock? targetTextBlock = ((FrameworkElement)element.DataContext).FindChild<ContentPresenter>().FindChild<TextBlock>();

                if (targetTextBlock != null)
                {
                    // The window receives this view model, so it can call back into the page, for
                    // example refreshContentChildren.
                    AreaSettingWindow? settingPage_Window = new AreaSettingWindow();
                    AreaSettingWindowViewModel? settingWindowViewModel = new AreaSettingWindowViewModel(_mainWindowViewModel, this, settingPage_Window, targetTextBlock);
                    settingPage_Window.DataContext = settingWindowViewModel;
                    settingPage_Window.ShowDialog();
                    return;
                }
                else
                {
                    // Fallback for a right-click that landed on the TextBlock itself: the stored
                    // element is used directly.
                    TextBlock textBlock = element.DataContext as TextBlock;
                    if (textBlock != null)
                    {
                        targetTextBlock = (TextBlock)element.DataContext;

                        AreaSettingWindow? settingPage_Window = new AreaSettingWindow();
                        AreaSettingWindowViewModel? settingWindowViewModel = new AreaSettingWindowViewModel(_mainWindowViewModel, this, settingPage_Window, targetTextBlock);
                        settingPage_Window.DataContext = settingWindowViewModel;
                        settingPage_Window.ShowDialog();
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Builds the same window with the same arguments as area add. Only the target row differs:
        /// here it is an area row rather than a floor row.
        /// </summary>
        private void AreaMenuItemAreaEdit_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement? element = e.OriginalSource as FrameworkElement;
            if (element != null)
            {
                TextBlock? targetTextBlock = ((FrameworkElement)element.DataContext).FindChild<ContentPresenter>().FindChild<TextBlock>();

                if (targetTextBlock != null)
                {
                    AreaSettingWindow? settingPage_Window = new AreaSettingWindow();
                    AreaSettingWindowViewModel? settingWindowViewModel = new AreaSettingWindowViewModel(_mainWindowViewModel, this, settingPage_Window, targetTextBlock);
                    settingPage_Window.DataContext = settingWindowViewModel;
                    settingPage_Window.ShowDialog();
                    return;
                }
                else
                {
                    TextBlock textBlock = element.DataContext as TextBlock;
                    if (textBlock != null)
                    {
                        targetTextBlock = (TextBlock)element.DataContext;

                        AreaSettingWindow? settingPage_Window = new AreaSettingWindow();
                        AreaSettingWindowViewModel? settingWindowViewModel = new AreaSettingWindowViewModel(_mainWindowViewModel, this, settingPage_Window, targetTextBlock);
                        settingPage_Window.DataContext = settingWindowViewModel;
                        settingPage_Window.ShowDialog();
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Deletes an area through a chain of checks: the node must have no children, hold an
        /// AreaDataObject, be confirmed, and have no mapped gateways. A delete result of 0 or more
        /// counts as success and the node is removed from the tree. The canvas is redrawn at the
        /// end on every path, including a declined prompt.
        /// </summary>
        private async void AreaMenuItemAreaDel_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement? element = e.OriginalSource as FrameworkElement;
            if (element != null)
            {
                // Same target lookup as the add handlers; the two branches below differ only in
                // how the TextBlock is reached.
                TextBlock? targetTextBlock = ((FrameworkElement)element.DataContext).FindChild<ContentPresenter>().FindChild<TextBlock>();
                TreeNode<object>? targetNode;
                if (targetTextBlock != null)
                {

                    targetNode = targetTextBlock.DataContext as TreeNode<object>;
                    if (targetNode != null)
                    {
                        // A node with children is refused before any prompt.
                        if (targetNode.Children.Count == 0)
                        {
                            // Any other data type falls through silently with no message.
                            if (targetNode.Data is AreaDataObject area)
                            {
                                if (new MessageBoxYesNoWindow("", "구역를 삭제하시겠습니까?", "").ShowDialog().GetValueOrDefault())
                                {
                                    // Any mapped gateway blocks the delete, and a message is shown
                                    // instead.
                                    if (await selectQuery_Postgre.GetTagAreaMappingGatewayCount(area.id) > 0)
                                        new MessageBoxWindow("실패", "매핑된 AP, LF가 존재합니다.", "구역을 삭제할 수 없습니다.").ShowDialog();
                                    else
                                    {
                                        // Only a negative result counts as failure, so a result of
                                        // 0 still removes the node from the tree.
                                        if (await deleteQuery_Postgre.DelTagAreaAsync(area.id) >= 0)
                                        {
                                            new MessageBoxWindow("성공","삭제되었습니다.","").ShowDialog();
                                            // Parent is the floor node; removal updates the tree
                                            // without a full reload.
                                            targetNode.Parent.RemoveChild(targetNode);
                                        }
                                        else
                                            new MessageBoxWindow("실패", "삭제에 실패했습니다.", "").ShowDialog();
                                    }
                                }
                            }
                        }
                        else
                        {
                            new MessageBoxWindow("에러", "삭제에 실패되었습니다.", "하위 객체가 남아있습니다.").ShowDialog();
                        }
                    }
                }
                else
                {
                    // Fallback branch for a right-click on the TextBlock itself; the logic matches
                    // the branch above.
                    TextBlock textBlock = element.DataContext as TextBlock;
                    if (textBlock != null)
                    {

                        targetTextBlock = (TextBlock)element.DataContext;
                        targetNode = targetTextBlock.DataContext as TreeNode<object>;
                        if (targetNode != null)
                        {
                            if (targetNode.Children.Count == 0)
                            {
                                if (targetNode.Data is AreaDataObject area)
                                {
                                    if (new MessageBoxYesNoWindow("", "구역를 삭제하시겠습니까?", "").ShowDialog().GetValueOrDefault())
                                    {
                                        if (await selectQuery_Postgre.GetTagAreaMappingGatewayCount(area.id) > 0)
                                            new MessageBoxWindow("실패", "매핑된 AP, LF가 존재합니다.", "구역을 삭제할 수 없습니다.").ShowDialog();
                                        else
                                        {
                                            if (await deleteQuery_Postgre.DelTagAreaAsync(area.id) >= 0)
                                            {
                                                new MessageBoxWindow("성공","삭제되었습니다.","").ShowDialog();
                                                targetNode.Parent.RemoveChild(targetNode);
                                            }
                                            else
                                                new MessageBoxWindow("실패", "삭제에 실패했습니다.", "").ShowDialog();
                                        }
                                    }
                                }
                            }
                            else
                            {
                                new MessageBoxWindow("에러", "삭제에 실패되었습니다.", "하위 객체가 남아있습니다.").ShowDialog();
                            }
                        }
                    }
                }
            }
            // Runs after every awaited step in this handler, so a deleted area's polygon
            // disappears from the current plan.
            refreshContentChildren();
            return;
        }
        #endregion FloorContextClick

        #region SiteContextClick

        /// <summary>
        /// Opens the site setting window for the root row; only level 1 ever gets this item.
        /// </summary>
        private void RootMenuItemSiteAdd_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement? element = e.OriginalSource as FrameworkElement;
            if (element != null)
            {
                TextBlock? targetTextBlock = ((FrameworkElement)element.DataContext).FindChild<ContentPresenter>().FindChild<TextBlock>();

                if (targetTextBlock != null)
                {
                    SiteSettingWindow? settingPage_Window = new SiteSettingWindow();
                    SiteSettingWindowViewModel? settingWindowViewModel = new SiteSettingWindowViewModel(_mainWindowViewModel, this, settingPage_Window, targetTextBlock);
                    settingPage_Window.DataContext = settingWindowViewModel;
                    settingPage_Window.ShowDialog();
                    return;
                }
                else
                {
                    TextBlock textBlock = element.DataContext as TextBlock;
                    if (textBlock != null)
                    {
                        targetTextBlock = (TextBlock)element.DataContext;

                        SiteSettingWindow? settingPage_Window = new SiteSettingWindow();
                        SiteSettingWindowViewModel? settingWindowViewModel = new SiteSettingWindowViewModel(_mainWindowViewModel, this, settingPage_Window, targetTextBlock);
                        settingPage_Window.DataContext = settingWindowViewModel;
                        settingPage_Window.ShowDialog();
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Same window as site add, targeted at a site row instead of the root.
        /// </summary>
        private void SiteMenuItemSiteEdit_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement? element = e.OriginalSource as FrameworkElement;
            if (element != null)
            {
                TextBlock? targetTextBlock = ((FrameworkElement)element.DataContext).FindChild<ContentPresenter>().FindChild<TextBlock>();

                if (targetTextBlock != null)
                {
                    SiteSettingWindow? settingPage_Window = new SiteSettingWindow();
                    SiteSettingWindowViewModel? settingWindowViewModel = new SiteSettingWindowViewModel(_mainWindowViewModel, this, settingPage_Window, targetTextBlock);
                    settingPage_Window.DataContext = settingWindowViewModel;
                    settingPage_Window.ShowDialog();
                    return;
                }
                else
                {
                    TextBlock textBlock = element.DataContext as TextBlock;
                    if (textBlock != null)
                    {
                        targetTextBlock = (TextBlock)element.DataContext;

                        SiteSettingWindow? settingPage_Window = new SiteSettingWindow();
                        SiteSettingWindowViewModel? settingWindowViewModel = new SiteSettingWindowViewModel(_mainWindowViewModel, this, settingPage_Window, targetTextBlock);
                        settingPage_Window.DataContext = settingWindowViewModel;
                        settingPage_Window.ShowDialog();
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Deletes a site that has no children after confirmation. More than 0 rows counts as
        /// success. On success the site's "SiteSetting_&lt;id&gt;" entry is removed from the
        /// persisted Local settings, and the node is taken out of the tree.
        /// </summary>
        private async void SiteMenuItemSiteDel_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement? element = e.OriginalSource as FrameworkElement;
            if (element != null)
            {
                TextBlock? targetTextBlock = ((FrameworkElement)element.DataContext).FindChild<ContentPresenter>().FindChild<TextBlock>();
                TreeNode<object>? targetNode;
                // Rows affected by the delete; only a value above 0 counts as success here.
                int rCnt = 0;
                if (targetTextBlock != null)
                {
                    targetNode = targetTextBlock.DataContext as TreeNode<object>;
                    if (targetNode != null)
                    {
                        // Buildings must be deleted first; the database is not called while
                        // children remain.
                        if (targetNode.Children.Count == 0)
                        {
                            if (targetNode.Data is SiteDataObject site)
                            {
                                if (new MessageBoxYesNoWindow("", "'" + site.name + "' 사이트를 삭제하시겠습니까?", "").ShowDialog().GetValueOrDefault())
                                {
                                    // The whole data object is passed, so the query decides the
                                    // table from its type.
                                    rCnt = await deleteQuery_Postgre.DelDataAsyncRet(site);
                                    if (rCnt > 0)
                                    {
                                        new MessageBoxWindow("성공","삭제되었습니다.","").ShowDialog();
                                        // Local settings exist only once an image path has been
                                        // stored for some node. For example, site id 7 uses the
                                        // key "SiteSetting_7".
                                        if (_mainWindowViewModel.setting_json.ContainsKey("Local"))
                                        {
                                            // GetOrCreateNestedValue returns the existing "Local"
                                            // map, which ContainsKey has just confirmed.
                                            Dictionary<string, object> local = _mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local") as Dictionary<string, object>;
                                            if (local.ContainsKey("SiteSetting_" + site.id))
                                                local.Remove("SiteSetting_" + site.id);
                                            // The whole settings tree is serialised and saved
                                            // whether or not the key was present.
                                            Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);

                                            Properties.Settings.Default.Save();
                                        }

                                        // Removed after the settings update, so the tree and the
                                        // settings change together only when the database delete
                                        // succeeded.
                                        targetNode.Parent.RemoveChild(targetNode);
                                    }
                                    else
                                        new MessageBoxWindow("실패", "삭제에 실패했습니다.", "").ShowDialog();
                                }
                            }
                        }
                        else
                        {
                            new MessageBoxWindow("에러", "삭제에 실패되었습니다.", "하위 객체가 남아있습니다.").ShowDialog();
                        }
                    }
                }
                else
                {
                    // Same steps as above, reached when the stored element is itself the
                    // TextBlock.
                    TextBlock textBlock = element.DataContext as TextBlock;
                    if (textBlock != null)
                    {
                        targetTextBlock = (TextBlock)element.DataContext;
                        targetNode = targetTextBlock.DataContext as TreeNode<object>;
                        if (targetNode != null)
                        {
                            if (targetNode.Children.Count == 0)
                            {
                                if (targetNode.Data is SiteDataObject site)
                                {
                                    if (new MessageBoxYesNoWindow("", "'" + site.name + "' 사이트를 삭제하시겠습니까?", "").ShowDialog().GetValueOrDefault())
                                    {
                                        rCnt = await deleteQuery_Postgre.DelDataAsyncRet(site);

                                        if (rCnt > 0)
                                        {
                                            new MessageBoxWindow("성공", "삭제되었습니다.", "").ShowDialog();
                                            if (_mainWindowViewModel.setting_json.ContainsKey("Local"))
                                            {
                                                Dictionary<string, object> local = _mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local") as Dictionary<string, object>;
                                                if (local.ContainsKey("SiteSetting_" + site.id))
                                                    local.Remove("SiteSetting_" + site.id);
                                                Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);

                                                Properties.Settings.Default.Save();
                                            }
                                            targetNode.Parent.RemoveChild(targetNode);
                                        }
                                        else
                                            new MessageBoxWindow("실패", "삭제에 실패했습니다.", "").ShowDialog();
                                    }
                                }
                            }
                            else
                            {
                                new MessageBoxWindow("에러", "삭제에 실패되었습니다.", "하위 객체가 남아있습니다.").ShowDialog();
                            }
                        }
                    }
                }
            }
            // Redraws overlays for the plan that is still selected.
            refreshContentChildren();
            return;
        }
        #endregion SiteContextClick

        #region BuildingContextClick
        /// <summary>
        /// Opens the building setting window with the site row as the target, so a new building is
        /// placed under that site.
        /// </summary>
        private void SiteMenuItemBuildingAdd_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement? element = e.OriginalSource as FrameworkElement;
            if (element != null)
            {
                TextBlock? targetTextBlock = ((FrameworkElement)element.DataContext).FindChild<ContentPresenter>().FindChild<TextBlock>();

                if (targetTextBlock != null)
                {
                    BuildingSettingWindow? settingPage_Window = new BuildingSettingWindow();
                    BuildingSettingWindowViewModel? settingWindowViewModel = new BuildingSettingWindowViewModel(_mainWindowViewModel, this, settingPage_Window, targetTextBlock);
                    settingPage_Window.DataContext = settingWindowViewModel;
                    settingPage_Window.ShowDialog();
                    return;
                }
                else
                {
                    TextBlock textBlock = element.DataContext as TextBlock;
                    if (textBlock != null)
                    {
                        targetTextBlock = (TextBlock)element.DataContext;

                        BuildingSettingWindow? settingPage_Window = new BuildingSettingWindow();
                        BuildingSettingWindowViewModel? settingWindowViewModel = new BuildingSettingWindowViewModel(_mainWindowViewModel, this, settingPage_Window, targetTextBlock);
                        settingPage_Window.DataContext = settingWindowViewModel;
                        settingPage_Window.ShowDialog();
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Same window as building add, targeted at the building row being edited.
        /// </summary>
        private void BuildingMenuItemBuildingEdit_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement? element = e.OriginalSource as FrameworkElement;
            if (element != null)
            {
                TextBlock? targetTextBlock = ((FrameworkElement)element.DataContext).FindChild<ContentPresenter>().FindChild<TextBlock>();

                if (targetTextBlock != null)
                {
                    BuildingSettingWindow? settingPage_Window = new BuildingSettingWindow();
                    BuildingSettingWindowViewModel? settingWindowViewModel = new BuildingSettingWindowViewModel(_mainWindowViewModel, this, settingPage_Window, targetTextBlock);
                    settingPage_Window.DataContext = settingWindowViewModel;
                    settingPage_Window.ShowDialog();
                    return;
                }
                else
                {
                    TextBlock textBlock = element.DataContext as TextBlock;
                    if (textBlock != null)
                    {
                        targetTextBlock = (TextBlock)element.DataContext;

                        BuildingSettingWindow? settingPage_Window = new BuildingSettingWindow();
                        BuildingSettingWindowViewModel? settingWindowViewModel = new BuildingSettingWindowViewModel(_mainWindowViewModel, this, settingPage_Window, targetTextBlock);
                        settingPage_Window.DataContext = settingWindowViewModel;
                        settingPage_Window.ShowDialog();
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Mirrors the site delete for buildings: children are checked first, more than 0 rows
        /// counts as success, and the "BuildingSetting_&lt;id&gt;" entry is removed from the
        /// persisted Local settings.
        /// </summary>
        private async void BuildingMenuItemBuildingDel_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement? element = e.OriginalSource as FrameworkElement;
            if (element != null)
            {
                TextBlock? targetTextBlock = ((FrameworkElement)element.DataContext).FindChild<ContentPresenter>().FindChild<TextBlock>();
                TreeNode<object>? targetNode;
                int rCnt = 0;
                if (targetTextBlock != null)
                {
                    targetNode = targetTextBlock.DataContext as TreeNode<object>;
                    if (targetNode != null)
                    {
                        if (targetNode.Children.Count == 0)
                        {
                            if (targetNode.Data is BuildingDataObject building)
                            {
                                if (new MessageBoxYesNoWindow("", "'" + building.name + "' 시설을 삭제하시겠습니까?", "").ShowDialog().GetValueOrDefault())
                                {
                                    // The data object's type tells the generic delete which record
                                    // to remove.
                                    rCnt = await deleteQuery_Postgre.DelDataAsyncRet(building);

                                    if (rCnt > 0)
                                    {
                                        new MessageBoxWindow("성공","삭제되었습니다.","").ShowDialog();
                                        if (_mainWindowViewModel.setting_json.ContainsKey("Local"))
                                        {
                                            Dictionary<string, object> local = _mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local") as Dictionary<string, object>;
                                            // For example, building id 12 has its key
                                            // "BuildingSetting_12" removed if present.
                                            if (local.ContainsKey("BuildingSetting_" + building.id))
                                                local.Remove("BuildingSetting_" + building.id);
                                            Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);

                                            Properties.Settings.Default.Save();


                                        }
                                        // The node leaves the tree only after more than 0 rows
                                        // were deleted.
                                        targetNode.Parent.RemoveChild(targetNode);
                                    }
                                    else
                                        new MessageBoxWindow("실패", "삭제에 실패했습니다.", "").ShowDialog();
                                }
                            }
                        }
                        else
                        {
                            new MessageBoxWindow("에러", "삭제에 실패되었습니다.", "하위 객체가 남아있습니다.").ShowDialog();
                        }
                    }
                }
                else
                {
                    TextBlock textBlock = element.DataContext as TextBlock;
                    if (textBlock != null)
                    {
                        targetTextBlock = (TextBlock)element.DataContext;
                        targetNode = targetTextBlock.DataContext as TreeNode<object>;
                        if (targetNode != null)
                        {
                            if (targetNode.Children.Count == 0)
                            {
                                if (targetNode.Data is BuildingDataObject building)
                                {
                                    if (new MessageBoxYesNoWindow("", "'" + building.name + "' 시설을 삭제하시겠습니까?", "").ShowDialog().GetValueOrDefault())
                                    {
                                        rCnt = await deleteQuery_Postgre.DelDataAsyncRet(building);

                                        if (rCnt > 0)
                                        {
                                            new MessageBoxWindow("성공","삭제되었습니다.","").ShowDialog();
                                            if (_mainWindowViewModel.setting_json.ContainsKey("Local"))
                                            {
                                                Dictionary<string, object> local = _mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local") as Dictionary<string, object>;
                                                if (local.ContainsKey("BuildingSetting_" + building.id))
                                                    local.Remove("BuildingSetting_" + building.id);
                                                Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);

                                                Properties.Settings.Default.Save();


                                            }
                                            targetNode.Parent.RemoveChild(targetNode);
                                        }
                                        else
                                            new MessageBoxWindow("실패", "삭제에 실패했습니다.", "").ShowDialog();

                                    }
                                }
                            }
                            else
                            {
                                new MessageBoxWindow("에러", "삭제에 실패되었습니다.", "하위 객체가 남아있습니다.").ShowDialog();
                            }
                        }
                    }
                }
            }
            // Redraw runs even when the prompt was declined or the delete failed.
            refreshContentChildren();
            return;
        }

        #endregion BuildingContextClick

        #region TreeContextClick

        /// <summary>
        /// Opens the floor setting window from a building row, so the new floor goes under that
        /// building.
        /// </summary>
        private void BuildingMenuItemFloorAdd_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement? element = e.OriginalSource as FrameworkElement;
            if (element != null)
            {
                TextBlock? targetTextBlock = ((FrameworkElement)element.DataContext).FindChild<ContentPresenter>().FindChild<TextBlock>();

                if (targetTextBlock != null)
                {
                    FloorSettingWindow settingPage_Window = new FloorSettingWindow();
                    FloorSettingWindowViewModel settingWindowViewModel = new FloorSettingWindowViewModel(_mainWindowViewModel, this, settingPage_Window, targetTextBlock);
                    settingPage_Window.DataContext = settingWindowViewModel;
                    settingPage_Window.ShowDialog();
                    return;
                }
                else
                {
                    TextBlock textBlock = element.DataContext as TextBlock;
                    if (textBlock != null)
                    {
                        targetTextBlock = (TextBlock)element.DataContext;

                        FloorSettingWindow settingPage_Window = new FloorSettingWindow();
                        FloorSettingWindowViewModel settingWindowViewModel = new FloorSettingWindowViewModel(_mainWindowViewModel, this, settingPage_Window, targetTextBlock);
                        settingPage_Window.DataContext = settingWindowViewModel;
                        settingPage_Window.ShowDialog();
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Same floor window, targeted at the floor row itself.
        /// </summary>
        private void FloorMenuItemFloorEdit_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement? element = e.OriginalSource as FrameworkElement;
            if (element != null)
            {
                TextBlock? targetTextBlock = ((FrameworkElement)element.DataContext).FindChild<ContentPresenter>().FindChild<TextBlock>();

                if (targetTextBlock != null)
                {
                    FloorSettingWindow settingPage_Window = new FloorSettingWindow();
                    FloorSettingWindowViewModel settingWindowViewModel = new FloorSettingWindowViewModel(_mainWindowViewModel, this, settingPage_Window, targetTextBlock);
                    settingPage_Window.DataContext = settingWindowViewModel;
                    settingPage_Window.ShowDialog();
                    return;
                }
                else
                {
                    TextBlock textBlock = element.DataContext as TextBlock;
                    if (textBlock != null)
                    {
                        targetTextBlock = (TextBlock)element.DataContext;

                        FloorSettingWindow settingPage_Window = new FloorSettingWindow();
                        FloorSettingWindowViewModel settingWindowViewModel = new FloorSettingWindowViewModel(_mainWindowViewModel, this, settingPage_Window, targetTextBlock);
                        settingPage_Window.DataContext = settingWindowViewModel;
                        settingPage_Window.ShowDialog();
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Deletes a floor. The type is checked first, then any children block the delete. After
        /// confirmation, a floor with mapped devices is refused. Otherwise only a negative result
        /// counts as failure. On success the "FloorSetting_&lt;id&gt;" entry is removed from Local
        /// settings and the node leaves the tree.
        /// </summary>
        private async void FloorMenuItemFloorDel_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement? element = e.OriginalSource as FrameworkElement;
            if (element != null)
            {
                TextBlock targetTextBlock = ((FrameworkElement)element.DataContext).FindChild<ContentPresenter>().FindChild<TextBlock>();
                TreeNode<object>? targetNode;

                if (targetTextBlock != null)
                {
                    targetNode = targetTextBlock.DataContext as TreeNode<object>;
                    if (targetNode != null)
                    {
                        // Unlike the other delete handlers, the type is tested before the child
                        // count.
                        if (targetNode.Data is FloorDataObject floor)
                        {
                            // Remaining areas block deletion before any prompt appears.
                            if (targetNode.Children.Count > 0)
                            {
                                new MessageBoxWindow("에러", "삭제에 실패되었습니다.", "하위 객체가 남아있습니다.").ShowDialog();
                            }
                            else
                            {
                                if (new MessageBoxYesNoWindow("", "'" + floor.name + "' 층을 삭제하시겠습니까?", "").ShowDialog().GetValueOrDefault())
                                {
                                    // Mapped devices are counted first, so the delete query is not
                                    // sent for a floor that still has them.
                                    if (await selectQuery_Postgre.GetFloorMappingDeviceCount(floor.id) > 0)
                                        new MessageBoxWindow("실패", "매핑된 디바이스가 존재합니다.", "구역을 삭제할 수 없습니다.").ShowDialog();
                                    else if (await deleteQuery_Postgre.DelDataAsyncRet(floor) < 0)
                                        new MessageBoxWindow("실패", "삭제에 실패했습니다.", "").ShowDialog();
                                    else
                                    {
                                        // Success includes a result of 0 rows, because only a
                                        // negative result was treated as failure.
                                        new MessageBoxWindow("성공", "삭제되었습니다.", "").ShowDialog();
                                        if (_mainWindowViewModel.setting_json.ContainsKey("Local"))
                                        {
                                            Dictionary<string, object> local = _mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local") as Dictionary<string, object>;
                                            if (local.ContainsKey("FloorSetting_" + floor.id))
                                                local.Remove("FloorSetting_" + floor.id);
                                            Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);

                                            Properties.Settings.Default.Save();
                                        }
                                        targetNode.Parent.RemoveChild(targetNode);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Fallback for a right-click on the TextBlock itself; the logic matches the
                    // branch above.
                    TextBlock textBlock = element.DataContext as TextBlock;
                    if (textBlock != null)
                    {
                        targetTextBlock = (TextBlock)element.DataContext;
                        targetNode = targetTextBlock.DataContext as TreeNode<object>;
                        if (targetNode != null)
                        {
                            if (targetNode.Data is FloorDataObject floor)
                            {
                                if (targetNode.Children.Count > 0)
                                {
                                    new MessageBoxWindow("에러", "삭제에 실패되었습니다.", "하위 객체가 남아있습니다.").ShowDialog();
                                }
                                else
                                {
                                    if (new MessageBoxYesNoWindow("", "'" + floor.name + "' 층을 삭제하시겠습니까?", "").ShowDialog().GetValueOrDefault())
                                    {
                                        if (await selectQuery_Postgre.GetFloorMappingDeviceCount(floor.id) > 0)
                                            new MessageBoxWindow("실패", "매핑된 디바이스가 존재합니다.", "구역을 삭제할 수 없습니다.").ShowDialog();
                                        else if (await deleteQuery_Postgre.DelDataAsyncRet(floor) < 0)
                                            new MessageBoxWindow("실패", "삭제에 실패했습니다.", "").ShowDialog();
                                        else
                                        {
                                            new MessageBoxWindow("성공", "삭제되었습니다.", "").ShowDialog();
                                            if (_mainWindowViewModel.setting_json.ContainsKey("Local"))
                                            {
                                                Dictionary<string, object> local = _mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local") as Dictionary<string, object>;
                                                if (local.ContainsKey("FloorSetting_" + floor.id))
                                                    local.Remove("FloorSetting_" + floor.id);
                                                Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);

                                                Properties.Settings.Default.Save();
                                            }
                                            targetNode.Parent.RemoveChild(targetNode);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Redraws the current plan after the handler has finished all its awaits.
            refreshContentChildren();
            return;
        }

        #endregion TreeContextClick

        /// <summary>
        /// Set to true by the Loaded handler and by a navigation reload.
        /// </summary>
        internal bool isFrist = false;

        /// <summary>
        /// Loads the plan image for a selected Site, Building or Floor node. Sources are tried in
        /// order: a path cached on the node, the node's URI, then the path in the persisted Local
        /// settings. A missing file falls back to Transparent.png in IMAGE_PATH. Bytes that were
        /// obtained become a uniform-stretched brush passed to getZoneInformation. Area and root
        /// nodes clear the canvas.
        /// </summary>
        private async void SelectedItemChanged(TreeView treeView,  RoutedPropertyChangedEventArgs<object> e)
        {
            // NewValue is the bound TreeNode; other values skip the whole method.
            object selectedObject = e.NewValue;

            TreeNode<object>? treeNode = selectedObject as TreeNode<object>;
            if (treeNode != null)
            {
                // Node data decides which of the three plan branches applies.
                selectedObject = treeNode.Data;

                #region SiteDataObject
                // The three plan branches differ only in settings key prefix, data type and
                // AreaLevel.
                SiteDataObject? siteDataObject = selectedObject as SiteDataObject;
                if (siteDataObject != null)
                {
                    #region Local Load
                    // A path is cached on the node once the settings path has been read, so later
                    // selections read the file directly without contacting the URI.
                    if (treeNode.LocalImgPath != null && !treeNode.LocalImgPath.Trim().Equals(""))
                    {
                        byte[]? img = null;
                        try
                        {
                            // LocalImgFile is joined to the path directly, with no separator
                            // added.
                            img = File.ReadAllBytes(treeNode.LocalImgPath + treeNode.LocalImgFile);
                        }
                        catch
                        {
                            // This fallback read has no catch of its own, so a missing
                            // Transparent.png propagates out of the async void handler.
                            img = File.ReadAllBytes(_mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + @"\Transparent.png");

                        }
                        if (img != null)
                        {
                            // The bitmap decodes from an in-memory stream, so it has no UriSource;
                            // the two-argument refreshContentChildren therefore copies nothing for
                            // it.
                            BitmapImage bitmap = new BitmapImage();
                            bitmap.BeginInit();
                            bitmap.StreamSource = new MemoryStream(img);
                            bitmap.EndInit();
                            // Stored in the field so later refreshes and saves reuse the brush
                            // without reading the file again.
                            image = new ImageBrush(bitmap);
                            image.Stretch = Stretch.Uniform;
                            if (image != null)
                            {
                                // selectedTreeData is set only once a brush exists, so a failed
                                // load keeps the previous selection as the refresh target.
                                selectedTreeData = siteDataObject;
                                getZoneInformation(image, siteDataObject.id, AreaLevel.Site);
                            }
                        }
                        else
                            content.Background = null;
                    }
                    #endregion Local Load
                    #region URI Load
                    else if (siteDataObject.uri != null)
                    {
                        // A new HttpClient is created for each selection that has a URI.
                        HttpClient client = new HttpClient();
                        byte[]? imgData = null;
                        try
                        {
                            // Any download failure, including an invalid URI, switches to the
                            // settings-based local path.
                            imgData = await client.GetByteArrayAsync(siteDataObject.uri.ToString());
                        }
                        catch (Exception ex)
                        {
                            // When no Local map exists yet, an empty one holding an empty entry
                            // for this site is saved. imgData stays null, so nothing is drawn and
                            // the canvas keeps the previous plan.
                            if (!_mainWindowViewModel.setting_json.ContainsKey("Local"))
                            {
                                Dictionary<string, object> local = new Dictionary<string, object>();
                                Dictionary<string, object> siteSettings = new Dictionary<string, object>();
                                local.Add("SiteSetting_" + siteDataObject.id, siteSettings);
                                _mainWindowViewModel.setting_json.SetNestedValue(new string[] { "Local" }, local);
                                Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);

                                Properties.Settings.Default.Save();
                            }
                            else
                            {
                                // Local exists but has no entry for this site: an empty entry is
                                // added and saved, and again nothing is drawn.
                                Dictionary<string, object> local = _mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local") as Dictionary<string, object>;
                                if (!local.ContainsKey("SiteSetting_" + siteDataObject.id))
                                {
                                    Dictionary<string, object> siteSettings = new Dictionary<string, object>();
                                    local.Add("SiteSetting_" + siteDataObject.id, siteSettings);
                                    _mainWindowViewModel.setting_json.SetNestedValue(new string[] { "Local" }, local);
                                    Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);

                                    Properties.Settings.Default.Save();
                                }
                                else
                                {
                                    // The entry exists: its LocalImgPath list and LocalImgFile
                                    // string are turned into a file path.
                                    Dictionary<string, object> siteSetting = _mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local", "SiteSetting_" + siteDataObject.id) as Dictionary<string, object>;
                                    string localImgPath = null;
                                    // LocalImgPath is stored as a list of segments rather than a
                                    // single path string.
                                    if (siteSetting.ContainsKey("LocalImgPath"))
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        // The path is built only on Windows; on other systems it
                                        // stays empty and is not cached on the node.
                                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                        {
                                            List<object> tempLocalImgPathList = siteSetting["LocalImgPath"] as List<object>;
                                            if (tempLocalImgPathList != null)
                                            {
                                                int cnt = tempLocalImgPathList.Count;
                                                for (int i = 0; i < cnt; i++)
                                                {
                                                    // Segment 0 is a drive letter that gets ":\"
                                                    // appended. For example, ["C","Maps","Site"] gives
                                                    // "C:\Maps\Site". A blank drive gives no prefix,
                                                    // which leaves the path relative.
                                                    if (i == 0)
                                                    {
                                                        string drive = Convert.ToString(tempLocalImgPathList[i]).Trim();
                                                        if (drive != null && !drive.Equals(""))
                                                        {
                                                            sb.Append(drive).Append(@":\");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // The last segment has no trailing backslash; every
                                                        // segment between it and the drive gets one.
                                                        if (i == cnt - 1)
                                                            sb.Append(tempLocalImgPathList[i]);
                                                        else
                                                            sb.Append(tempLocalImgPathList[i]).Append('\\');
                                                    }
                                                }
                                            }
                                        }
                                        // Cached on the node only when non-blank, so the next
                                        // selection takes the direct local branch.
                                        localImgPath = sb.ToString();
                                        if (localImgPath != null && !localImgPath.Trim().Equals(""))
                                        {
                                            treeNode.LocalImgPath = localImgPath;
                                        }
                                    }
                                    // The file part is cached whenever the key exists, even if the
                                    // path part stayed empty.
                                    string localImgFileExt = null;
                                    if (siteSetting.ContainsKey("LocalImgFile"))
                                    {
                                        localImgFileExt = Convert.ToString(siteSetting["LocalImgFile"]);

                                        if (localImgFileExt != null)
                                        {
                                            treeNode.LocalImgFile = localImgFileExt;
                                        }
                                    }
                                    try
                                    {
                                        // With no LocalImgPath key, localImgPath is null and the
                                        // file name alone is read relative to the working
                                        // directory.
                                        imgData = File.ReadAllBytes(localImgPath + localImgFileExt);

                                    }
                                    catch (Exception xe)
                                    {
                                        // A missing or unreadable file falls back to the bundled
                                        // transparent image, so the overlays still load over an
                                        // empty background.
                                        imgData = File.ReadAllBytes(_mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + @"\Transparent.png");
                                    }
                                }
                            }

                        }

                        // Null here means the download failed and no settings entry existed; no
                        // redraw happens in that case.
                        if (imgData != null)
                        {
                            // The brush is cleared before decoding, so a decode failure leaves
                            // image null rather than holding the previous plan.
                            image = null;
                            try
                            {
                                BitmapImage bitmap = new BitmapImage();
                                bitmap.BeginInit();
                                bitmap.StreamSource = new MemoryStream(imgData);
                                bitmap.EndInit();
                                image = new ImageBrush(bitmap);
                                image.Stretch = Stretch.Uniform;
                                if (image != null)
                                {
                                    selectedTreeData = siteDataObject;
                                    getZoneInformation(image, siteDataObject.id, AreaLevel.Site);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Decode errors are swallowed, and the canvas keeps whatever it
                                // showed before.
                                imgData = null;
                            }
                        }
                    }
                    #endregion URI Load
                    else
                    {
                        // No URI and no cached path: same settings lookup as the download-failure
                        // path. A site selected for the first time only gets an empty entry saved.
                        if (!_mainWindowViewModel.setting_json.ContainsKey("Local"))
                        {
                            Dictionary<string, object> local = new Dictionary<string, object>();
                            Dictionary<string, object> siteSettings = new Dictionary<string, object>();
                            local.Add("SiteSetting_" + siteDataObject.id, siteSettings);
                            _mainWindowViewModel.setting_json.SetNestedValue(new string[] { "Local" }, local);
                            Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);

                            Properties.Settings.Default.Save();
                        }
                        else
                        {
                            Dictionary<string, object> local = _mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local") as Dictionary<string, object>;
                            if (!local.ContainsKey("SiteSetting_" + siteDataObject.id))
                            {
                                Dictionary<string, object> siteSettings = new Dictionary<string, object>();
                                local.Add("SiteSetting_" + siteDataObject.id, siteSettings);
                                _mainWindowViewModel.setting_json.SetNestedValue(new string[] { "Local" }, local);
                                Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);

                                Properties.Settings.Default.Save();
                            }
                            else
                            {
                                // Reads the site's stored segment list and file name, as in the
                                // download-failure branch.
                                Dictionary<string, object> siteSetting = _mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local", "SiteSetting_" + siteDataObject.id) as Dictionary<string, object>;
                                string localImgPath = null;
                                if (siteSetting.ContainsKey("LocalImgPath"))
                                {
                                    StringBuilder sb = new StringBuilder();
                                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                    {
                                        List<object> tempLocalImgPathList = siteSetting["LocalImgPath"] as List<object>;
                                        if (tempLocalImgPathList != null)
                                        {
                                            int cnt = tempLocalImgPathList.Count;
                                            for (int i = 0; i < cnt; i++)
                                            {
                                                if (i == 0)
                                                {
                                                    string drive = Convert.ToString(tempLocalImgPathList[i]).Trim();
                                                    if (drive != null && !drive.Equals(""))
                                                    {
                                                        sb.Append(drive).Append(@":\");
                                                    }
                                                }
                                                else
                                                {
                                                    if (i == cnt - 1)
                                                        sb.Append(tempLocalImgPathList[i]);
                                                    else
                                                        sb.Append(tempLocalImgPathList[i]).Append('\\');
                                                }
                                            }
                                        }
                                    }
                                    localImgPath = sb.ToString();
                                    if (localImgPath != null && !localImgPath.Trim().Equals(""))
                                    {
                                        treeNode.LocalImgPath = localImgPath;
                                    }
                                }
                                string localImgFileExt = null;
                                if (siteSetting.ContainsKey("LocalImgFile"))
                                {
                                    localImgFileExt = Convert.ToString(siteSetting["LocalImgFile"]);

                                    if (localImgFileExt != null)
                                    {
                                        treeNode.LocalImgFile = localImgFileExt;
                                    }
                                }
                                // Cleared before reading, so image is non-null below only if a new
                                // bitmap was built.
                                byte[]? img = null;
                                image = null;
                                try
                                {
                                    img = File.ReadAllBytes(localImgPath + localImgFileExt);

                                }
                                catch (Exception xe)
                                {

                                    // Fallback to the transparent image in IMAGE_PATH when the
                                    // configured file cannot be read.
                                    img = File.ReadAllBytes(_mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + @"\Transparent.png");
                                }
                                if (img != null)
                                {
                                    BitmapImage bitmap = new BitmapImage();
                                    bitmap.BeginInit();
                                    bitmap.StreamSource = new MemoryStream(img);
                                    bitmap.EndInit();
                                    image = new ImageBrush(bitmap);
                                    image.Stretch = Stretch.Uniform;
                                    if (image != null)
                                    {
                                        selectedTreeData = siteDataObject;
                                        getZoneInformation(image, siteDataObject.id, AreaLevel.Site);
                                    }
                                }
                                else
                                    content.Background = null;
                            }
                        }
                    }
                }
                #endregion SiteDataObject
                else
                {
                    // The building branch repeats the site logic with the "BuildingSetting_"
                    // prefix and AreaLevel.Building.
                    selectedObject = treeNode.Data;
                    #region BuildingDataObject
                    // A null result here moves on to the floor and no-plan checks.
                    BuildingDataObject? buildingDataObject = selectedObject as BuildingDataObject;
                    if (buildingDataObject != null)
                    {
                        #region Local Load
                        // The cached node path skips both the URI and the settings lookup.
                        if (treeNode.LocalImgPath != null && !treeNode.LocalImgPath.Trim().Equals(""))
                        {
                            byte[]? img = null;
                            try
                            {
                                img = File.ReadAllBytes(treeNode.LocalImgPath + treeNode.LocalImgFile);
                            }
                            catch
                            {
                                img = File.ReadAllBytes(_mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + @"\Transparent.png");

                            }
                            if (img != null)
                            {
                                BitmapImage bitmap = new BitmapImage();
                                bitmap.BeginInit();
                                bitmap.StreamSource = new MemoryStream(img);
                                bitmap.EndInit();
                                image = new ImageBrush(bitmap);
                                image.Stretch = Stretch.Uniform;
                                if (image != null)
                                {
                                    selectedTreeData = buildingDataObject;
                                    getZoneInformation(image, buildingDataObject.id, AreaLevel.Building);
                                }
                                else
                                    content.Background = null;
                            }
                            else
                                content.Background = null;
                        }
                        #endregion Local Load
                        #region URI Load
                        else if (buildingDataObject.uri != null)
                        {
                            // A new client per selection, as in the site branch.
                            HttpClient client = new HttpClient();
                            byte[]? imgData = null;
                            try
                            {
                                imgData = await client.GetByteArrayAsync(buildingDataObject.uri.ToString());
                            }
                            catch (Exception ex)
                            {
                                // A first failure for this building only records an empty entry;
                                // the canvas keeps its previous plan.
                                if (!_mainWindowViewModel.setting_json.ContainsKey("Local"))
                                {
                                    Dictionary<string, object> local = new Dictionary<string, object>();
                                    Dictionary<string, object> buildingSettings = new Dictionary<string, object>();

                                    local.Add("BuildingSetting_" + buildingDataObject.id, buildingSettings);
                                    _mainWindowViewModel.setting_json.SetNestedValue(new string[] { "Local" }, local);
                                    Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);

                                    Properties.Settings.Default.Save();
                                }
                                else
                                {
                                    Dictionary<string, object> local = _mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local") as Dictionary<string, object>;
                                    if (!local.ContainsKey("BuildingSetting_" + buildingDataObject.id))
                                    {
                                        Dictionary<string, object> buildingSettings = new Dictionary<string, object>();
                                        local.Add("BuildingSetting_" + buildingDataObject.id, buildingSettings);
                                        _mainWindowViewModel.setting_json.SetNestedValue(new string[] { "Local" }, local);
                                        Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);

                                        Properties.Settings.Default.Save();
                                    }
                                    else
                                    {
                                        // The same segment-to-path rebuild as for sites, keyed by
                                        // building id.
                                        Dictionary<string, object> buildingSetting = _mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local", "BuildingSetting_" + buildingDataObject.id) as Dictionary<string, object>;
                                        string localImgPath = null;
                                        if (buildingSetting.ContainsKey("LocalImgPath"))
                                        {
                                            StringBuilder sb = new StringBuilder();
                                            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                            {
                                                List<object> tempLocalImgPathList = buildingSetting["LocalImgPath"] as List<object>;
                                                if (tempLocalImgPathList != null)
                                                {
                                                    int cnt = tempLocalImgPathList.Count;
                                                    for (int i = 0; i < cnt; i++)
                                                    {
                                                        if (i == 0)
                                                        {
                                                            string drive = Convert.ToString(tempLocalImgPathList[i]).Trim();
                                                            if (drive != null && !drive.Equals(""))
                                                            {
                                                                sb.Append(drive).Append(@":\");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (i == cnt - 1)
                                                                sb.Append(tempLocalImgPathList[i]);
                                                            else
                                                                sb.Append(tempLocalImgPathList[i]).Append('\\');
                                                        }
                                                    }

                                                }
                                            }
                                            localImgPath = sb.ToString();
                                            if (localImgPath != null && !localImgPath.Trim().Equals(""))
                                            {
                                                treeNode.LocalImgPath = localImgPath;
                                            }
                                        }
                                        string localImgFileExt = null;
                                        if (buildingSetting.ContainsKey("LocalImgFile"))
                                        {
                                            localImgFileExt = Convert.ToString(buildingSetting["LocalImgFile"]);

                                            if (localImgFileExt != null)
                                            {
                                                treeNode.LocalImgFile = localImgFileExt;
                                            }
                                        }
                                        try
                                        {
                                            imgData = File.ReadAllBytes(localImgPath + localImgFileExt);

                                        }
                                        catch (Exception xe)
                                        {

                                            imgData = File.ReadAllBytes(_mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + @"\Transparent.png");
                                        }
                                    }
                                }

                            }

                            if (imgData != null)
                            {
                                image = null;
                                try
                                {
                                    BitmapImage bitmap = new BitmapImage();
                                    bitmap.BeginInit();
                                    bitmap.StreamSource = new MemoryStream(imgData);
                                    bitmap.EndInit();
                                    image = new ImageBrush(bitmap);
                                    image.Stretch = Stretch.Uniform;
                                    if (image != null)
                                    {
                                        selectedTreeData = buildingDataObject;
                                        getZoneInformation(image, buildingDataObject.id, AreaLevel.Building);
                                        // Returning here skips nothing else, because the URI
                                        // branch is the last statement reached on this path.
                                        return;
                                    }
                                    else
                                        content.Background = null;
                                }
                                catch (Exception ex)
                                {
                                    imgData = null;
                                }
                            }
                        }
                        #endregion URI Load
                        else
                        {
                            // No URI: settings lookup with the building key; a building selected
                            // for the first time only gets an empty entry saved.
                            if (!_mainWindowViewModel.setting_json.ContainsKey("Local"))
                            {
                                Dictionary<string, object> local = new Dictionary<string, object>();
                                Dictionary<string, object> buildingSettings = new Dictionary<string, object>();
                                local.Add("BuildingSetting_" + buildingDataObject.id, buildingSettings);
                                _mainWindowViewModel.setting_json.SetNestedValue(new string[] { "Local" }, local);
                                Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);

                                Properties.Settings.Default.Save();
                            }
                            else
                            {
                                Dictionary<string, object> local = _mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local") as Dictionary<string, object>;
                                if (!local.ContainsKey("BuildingSetting_" + buildingDataObject.id))
                                {
                                    Dictionary<string, object> buildingSettings = new Dictionary<string, object>();
                                    local.Add("BuildingSetting_" + buildingDataObject.id, buildingSettings);
                                    _mainWindowViewModel.setting_json.SetNestedValue(new string[] { "Local" }, local);
                                    Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);

                                    Properties.Settings.Default.Save();
                                }
                                else
                                {
                                    Dictionary<string, object> buildingSetting = _mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local", "BuildingSetting_" + buildingDataObject.id) as Dictionary<string, object>;
                                    string localImgPath = null;
                                    if (buildingSetting.ContainsKey("LocalImgPath"))
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                        {
                                            List<object> tempLocalImgPathList = buildingSetting["LocalImgPath"] as List<object>;
                                            if (tempLocalImgPathList != null)
                                            {
                                                int cnt = tempLocalImgPathList.Count;
                                                for (int i = 0; i < cnt; i++)
                                                {
                                                    if (i == 0)
                                                    {
                                                        string drive = Convert.ToString(tempLocalImgPathList[i]).Trim();
                                                        if (drive != null && !drive.Equals(""))
                                                        {
                                                            sb.Append(drive).Append(@":\");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (i == cnt - 1)
                                                            sb.Append(tempLocalImgPathList[i]);
                                                        else
                                                            sb.Append(tempLocalImgPathList[i]).Append('\\');
                                                    }
                                                }
                                            }
                                        }
                                        localImgPath = sb.ToString();
                                        if (localImgPath != null && !localImgPath.Trim().Equals(""))
                                        {
                                            treeNode.LocalImgPath = localImgPath;
                                        }
                                    }
                                    string localImgFileExt = null;
                                    if (buildingSetting.ContainsKey("LocalImgFile"))
                                    {
                                        localImgFileExt = Convert.ToString(buildingSetting["LocalImgFile"]);

                                        if (localImgFileExt != null)
                                        {
                                            treeNode.LocalImgFile = localImgFileExt;
                                        }
                                    }
                                    byte[]? img = null;
                                    image = null;
                                    try
                                    {
                                        img = File.ReadAllBytes(localImgPath + localImgFileExt);

                                    }
                                    catch (Exception xe)
                                    {
                                        img = File.ReadAllBytes(_mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + @"\Transparent.png");
                                    }
                                    if (img != null)
                                    {
                                        BitmapImage bitmap = new BitmapImage();
                                        bitmap.BeginInit();
                                        bitmap.StreamSource = new MemoryStream(img);
                                        bitmap.EndInit();
                                        image = new ImageBrush(bitmap);
                                        image.Stretch = Stretch.Uniform;
                                        if (image != null)
                                        {
                                            selectedTreeData = buildingDataObject;
                                            getZoneInformation(image, buildingDataObject.id, AreaLevel.Building);
                                        }
                                    }
                                    else
                                        content.Background = null;
                                }
                            }
                        }
                    }
                    #endregion BuildingDataObject
                    else
                    {
                        // The floor branch repeats the same three-source logic with the
                        // "FloorSetting_" prefix and AreaLevel.Floor.
                        selectedObject = treeNode.Data;
                        FloorDataObject? floorDataObject = selectedObject as FloorDataObject;
                        if (floorDataObject != null)
                        {
                            #region Local Load
                            // A cached local path takes precedence over the floor's URI.
                            if (treeNode.LocalImgPath != null && !treeNode.LocalImgPath.Trim().Equals(""))
                            {
                                byte[]? img = null;
                                try
                                {
                                    img = File.ReadAllBytes(treeNode.LocalImgPath + treeNode.LocalImgFile);
                                }
                                catch
                                {
                                    img = File.ReadAllBytes(_mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + @"\Transparent.png");

                                }
                                if (img != null)
                                {
                                    BitmapImage bitmap = new BitmapImage();
                                    bitmap.BeginInit();
                                    bitmap.StreamSource = new MemoryStream(img);
                                    bitmap.EndInit();
                                    image = new ImageBrush(bitmap);
                                    image.Stretch = Stretch.Uniform;
                                    if (image != null)
                                    {
                                        selectedTreeData = floorDataObject;
                                        getZoneInformation(image, floorDataObject.id, AreaLevel.Floor);
                                    }
                                    else
                                        content.Background = null;
                                }
                                else
                                    content.Background = null;
                            }
                            #endregion Local Load
                            #region URI Load
                            else if (floorDataObject.uri != null)
                            {
                                // A download failure below continues with the settings path for
                                // this floor.
                                HttpClient client = new HttpClient();
                                byte[]? imgData = null;
                                try
                                {
                                    imgData = await client.GetByteArrayAsync(floorDataObject.uri.ToString());
                                }
                                catch (Exception ex)
                                {
                                    if (!_mainWindowViewModel.setting_json.ContainsKey("Local"))
                                    {
                                        Dictionary<string, object> local = new Dictionary<string, object>();
                                        Dictionary<string, object> floorSettings = new Dictionary<string, object>();

                                        local.Add("FloorSetting_" + floorDataObject.id, floorSettings);
                                        _mainWindowViewModel.setting_json.SetNestedValue(new string[] { "Local" }, local);
                                        Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);

                                        Properties.Settings.Default.Save();
                                    }
                                    else
                                    {
                                        Dictionary<string, object> local = _mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local") as Dictionary<string, object>;
                                        if (!local.ContainsKey("FloorSetting_" + floorDataObject.id))
                                        {
                                            Dictionary<string, object> floorSettings = new Dictionary<string, object>();
                                            local.Add("FloorSetting_" + floorDataObject.id, floorSettings);
                                            _mainWindowViewModel.setting_json.SetNestedValue(new string[] { "Local" }, local);
                                            Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);

                                            Properties.Settings.Default.Save();
                                        }
                                        else
                                        {
                                            // Rebuilds the floor's local path from its stored
                                            // segments and file name.
                                            Dictionary<string, object> floorSetting = _mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local", "FloorSetting_" + floorDataObject.id) as Dictionary<string, object>;
                                            string localImgPath = null;
                                            if (floorSetting.ContainsKey("LocalImgPath"))
                                            {
                                                StringBuilder sb = new StringBuilder();
                                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                                {
                                                    List<object> tempLocalImgPathList = floorSetting["LocalImgPath"] as List<object>;
                                                    if (tempLocalImgPathList != null)
                                                    {
                                                        int cnt = tempLocalImgPathList.Count;
                                                        for (int i = 0; i < cnt; i++)
                                                        {
                                                            if (i == 0)
                                                            {
                                                                string drive = Convert.ToString(tempLocalImgPathList[i]).Trim();
                                                                if (drive != null && !drive.Equals(""))
                                                                {
                                                                    sb.Append(drive).Append(@":\");
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (i == cnt - 1)
                                                                    sb.Append(tempLocalImgPathList[i]);
                                                                else
                                                                    sb.Append(tempLocalImgPathList[i]).Append('\\');
                                                            }
                                                        }

                                                    }
                                                }
                                                localImgPath = sb.ToString();
                                                if (localImgPath != null && !localImgPath.Trim().Equals(""))
                                                {
                                                    treeNode.LocalImgPath = localImgPath;
                                                }
                                            }
                                            string localImgFileExt = null;
                                            if (floorSetting.ContainsKey("LocalImgFile"))
                                            {
                                                localImgFileExt = Convert.ToString(floorSetting["LocalImgFile"]);

                                                if (localImgFileExt != null)
                                                {
                                                    treeNode.LocalImgFile = localImgFileExt;
                                                }
                                            }
                                            try
                                            {
                                                imgData = File.ReadAllBytes(localImgPath + localImgFileExt);

                                            }
                                            catch (Exception xe)
                                            {
                                                imgData = File.ReadAllBytes(_mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + @"\Transparent.png");
                                            }
                                        }
                                    }
                                }

                                if (imgData != null)
                                {
                                    image = null;
                                    try
                                    {
                                        BitmapImage bitmap = new BitmapImage();
                                        bitmap.BeginInit();
                                        bitmap.StreamSource = new MemoryStream(imgData);
                                        bitmap.EndInit();
                                        image = new ImageBrush(bitmap);
                                        image.Stretch = Stretch.Uniform;
                                        if (image != null)
                                        {
                                            selectedTreeData = floorDataObject;
                                            getZoneInformation(image, floorDataObject.id, AreaLevel.Floor);
                                            // Return after a successful load, as in the building
                                            // branch.
                                            return;
                                        }
                                        else
                                            content.Background = null;
                                    }
                                    catch (Exception ex)
                                    {
                                        imgData = null;
                                    }
                                }
                            }

                            #endregion URI Load
                            else
                            {

                                // No URI: the first selection saves an empty "FloorSetting_<id>"
                                // entry and draws nothing.
                                if (!_mainWindowViewModel.setting_json.ContainsKey("Local"))
                                {
                                    Dictionary<string, object> local = new Dictionary<string, object>();
                                    Dictionary<string, object> floorSettings = new Dictionary<string, object>();
                                    local.Add("FloorSetting_" + floorDataObject.id, floorSettings);
                                    _mainWindowViewModel.setting_json.SetNestedValue(new string[] { "Local" }, local);
                                    Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);

                                    Properties.Settings.Default.Save();
                                }
                                else
                                {
                                    Dictionary<string, object> local = _mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local") as Dictionary<string, object>;
                                    if (!local.ContainsKey("FloorSetting_" + floorDataObject.id))
                                    {
                                        Dictionary<string, object> floorSettings = new Dictionary<string, object>();
                                        local.Add("FloorSetting_" + floorDataObject.id, floorSettings);
                                        _mainWindowViewModel.setting_json.SetNestedValue(new string[] { "Local" }, local);
                                        Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);

                                        Properties.Settings.Default.Save();
                                    }
                                    else
                                    {
                                        Dictionary<string, object> floorSetting = _mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local", "FloorSetting_" + floorDataObject.id) as Dictionary<string, object>;
                                        string localImgPath = null;
                                        if (floorSetting.ContainsKey("LocalImgPath"))
                                        {
                                            StringBuilder sb = new StringBuilder();
                                            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                            {
                                                List<object> tempLocalImgPathList = floorSetting["LocalImgPath"] as List<object>;
                                                if (tempLocalImgPathList != null)
                                                {
                                                    int cnt = tempLocalImgPathList.Count;
                                                    for (int i = 0; i < cnt; i++)
                                                    {
                                                        if (i == 0)
                                                        {
                                                            string drive = Convert.ToString(tempLocalImgPathList[i]).Trim();
                                                            if (drive != null && !drive.Equals(""))
                                                            {
                                                                sb.Append(drive).Append(@":\");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (i == cnt - 1)
                                                                sb.Append(tempLocalImgPathList[i]);
                                                            else
                                                                sb.Append(tempLocalImgPathList[i]).Append('\\');
                                                        }
                                                    }

                                                }
                                            }
                                            localImgPath = sb.ToString();
                                            if (localImgPath != null && !localImgPath.Trim().Equals(""))
                                            {
                                                treeNode.LocalImgPath = localImgPath;
                                            }
                                        }
                                        string localImgFileExt = null;
                                        if (floorSetting.ContainsKey("LocalImgFile"))
                                        {
                                            localImgFileExt = Convert.ToString(floorSetting["LocalImgFile"]);

                                            if (localImgFileExt != null)
                                            {
                                                treeNode.LocalImgFile = localImgFileExt;
                                            }
                                        }
                                        byte[]? img = null;
                                        image = null;
                                        try
                                        {
                                            img = File.ReadAllBytes(localImgPath + localImgFileExt);

                                        }
                                        catch (Exception xe)
                                        {

                                            img = File.ReadAllBytes(_mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + @"\Transparent.png");
                                        }
                                        if (img != null)
                                        {
                                            BitmapImage bitmap = new BitmapImage();
                                            bitmap.BeginInit();
                                            bitmap.StreamSource = new MemoryStream(img);
                                            bitmap.EndInit();
                                            image = new ImageBrush(bitmap);
                                            image.Stretch = Stretch.Uniform;
                                            if (image != null)
                                            {
                                                selectedTreeData = floorDataObject;
                                                getZoneInformation(image, floorDataObject.id, AreaLevel.Floor);
                                            }
                                        }
                                        else
                                            content.Background = null;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Area and root nodes have no floor plan, so the canvas and the text
                            // boxes are cleared, a zone load still running is made stale, and
                            // refreshContentChildren will draw nothing.
                            zoneLoadVersion++;
                            selectedTreeData = null;
                            content.Background = null;
                            content.Children.Clear();
                            initPageTextBox();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the menu that matches the exact runtime type of the clicked node's data. The root
        /// opens only for level 1 and sites for level 2 or below. Building, floor and area menus
        /// open for any level, though for level 3 and above the building menu has no items. The
        /// menu's DataContext is the clicked element, not the TreeNode.
        /// </summary>
        private void OnItemMouseRightButtonUp(TreeView treeView, MouseButtonEventArgs e)
        {
            // OriginalSource is the visual under the pointer, whose DataContext is the TreeNode.
            FrameworkElement? element = e.OriginalSource as FrameworkElement;
            if (element != null)
            {
                // Clicks on visuals without a TreeNode DataContext, such as the expander, do
                // nothing.
                TreeNode<object>? treeNode = element.DataContext as TreeNode<object>;
                if (treeNode != null)
                {
                    // Only the root has null Data, because TreeNodeInit gives every other node a
                    // data object.
                    if (treeNode.Data == null)
                    {
                        if (_mainWindowViewModel.user.level == 1)
                        {
                            rootContextMenu.DataContext = element;
                            rootContextMenu.IsOpen = true;
                        }
                    }
                    else if (treeNode.Data.GetType().Equals(typeof(SiteDataObject)))
                    {
                        // Same level test MenuInit uses to fill this menu.
                        if(_mainWindowViewModel.user.level <= 2)
                        {

                            siteContextMenu.DataContext = element;
                            siteContextMenu.IsOpen = true;
                        }
                    }
                    else if (treeNode.Data.GetType().Equals(typeof(BuildingDataObject)))
                    {
                        // No level check here; the menu's items were already filtered by MenuInit.
                        buildingContextMenu.DataContext = element;
                        buildingContextMenu.IsOpen = true;
                    }
                    else if (treeNode.Data.GetType().Equals(typeof(FloorDataObject)))
                    {
                        // The floor menu is offered to every level.
                        floorContextMenu.DataContext = element;
                        floorContextMenu.IsOpen = true;
                    }
                    else if (treeNode.Data.GetType().Equals(typeof(AreaDataObject)))
                    {
                        // The area menu is offered to every level.
                        areaContextMenu.DataContext = element;
                        areaContextMenu.IsOpen = true;
                    }
                }

            }
        }
        #region getZoneInformation
        /// <summary>
        /// Shows a plan and its areas. It claims a load version, resets zoom and pan, and sizes the
        /// canvas to the work area. One axis is then shrunk to the image's aspect ratio and the
        /// scales against the 1547×989 reference are derived. Next it sets the brush, fits the zoom
        /// control, clears overlays, adds the coordinate bubble and queries the areas. If no newer
        /// load started meanwhile, it adds a polygon, a label and point controls per area.
        /// </summary>
        internal async void getZoneInformation(ImageBrush img, int id, int areaLevel)
        {
            // Claimed before the await, so a later call or a no-plan selection can make this one
            // stale.
            int loadVersion = ++zoneLoadVersion;
            // Zoom steps start again from 1, matching the scale reset below.
            zoomcnt = 1;

            #region content image Load
            // Scale 1 and translation 0 put the canvas back to its unzoomed position.
            sct.ScaleX = 1.0;
            sct.ScaleY = 1.0;
            tt.X = 0;
            tt.Y = 0;
            // Fixed reference size: stored coordinates use 1547×989 units, so the area scales
            // below are canvas size divided by these values.
            double imgWidth = 1547; //default=1547
            double imgHeight = 989; //default=989

            // For example, a 1920×1040 work area gives a 1547×997 canvas before the aspect fit.
            contentWidth = System.Windows.SystemParameters.WorkArea.Width - 373;
            contentHeight = System.Windows.SystemParameters.WorkArea.Height - 43;
            content.Width = contentWidth;
            content.Height = contentHeight;

            // ViewModel 초기화
            PageUserControlViewModel pageUserControlViewModel = new PageUserControlViewModel(_settingPage_Zone.zoomAndPanControl);

            // With a null brush the canvas keeps the full work-area size and both area scales are
            // canvas size divided by the reference size.
            if (img != null)
            {
                // Image size in device-independent units; pageScaleX is how much the image must
                // scale to fill the canvas width.
                pageScaleX = content.Width / img.ImageSource.Width;
                pageScaleY = content.Height / img.ImageSource.Height;

                // Portrait image: the height fills the canvas and the width shrinks. For example,
                // a 1000×2000 image on 1547×997 gives width 498.5, so nodeScale is about 0.322.
                if (img.ImageSource.Height > img.ImageSource.Width)
                {
                    content.Width = (img.ImageSource.Width * pageScaleY);
                    contentWidth = content.Width;
                    nodeScale = contentWidth / imgWidth;
                }
                else
                {
                    // Landscape or square image: the width fills the canvas and the height
                    // shrinks. For example, 3094×1978 gives scale 0.5, height 989, and both area
                    // scales 1.
                    content.Height = (img.ImageSource.Height * pageScaleX);
                    contentHeight = content.Height;
                    nodeScale = contentHeight / imgHeight;
                }
            }

            // Canvas pixels per stored unit; setMousePoint divides by these values to convert a
            // click back.
            areaScaleX = contentWidth / imgWidth;
            areaScaleY = contentHeight / imgHeight;

            // The brush uses Uniform stretch, and the canvas already matches its aspect ratio, so
            // the plan fills the canvas.
            content.Background = img;

            // A new page view model is set on every load.
            _settingPage_Zone.zoomAndPanControl.DataContext = pageUserControlViewModel;

            // Fits the zoom control to the final canvas size computed above.
            _settingPage_Zone.zoomAndPanControl.ScaleToFit(content, contentWidth, contentHeight);
            // Removes the previous plan's overlays and bubble before the new ones are added.
            content.Children.Clear();

            #endregion content image Load with UserCotrol
            initPageTextBox();

            // The bubble is added before the query, so clicks work while the areas are still
            // loading.
            insertCenterPointBorder();

            // Resets the previously selected polygon and label to their stored data and drops both
            // references, so save and reset no longer target the old plan.
            clearAreaPointUserControl();
            clearAreaNameUserControl();

            // The query is keyed by the node id and its AreaLevel, so the same id at another level
            // returns different areas.
            var tagAreaDataObjectList = await selectQuery_Postgre.GetTagAreaInfoDataListAsync(id, areaLevel);

            // A newer load started while this query was running, so its overlays take precedence.
            if (loadVersion != zoneLoadVersion)
                return;

            // Child order is polygon, label, then its points; with equal z-index a later child
            // draws above an earlier one.
            for (int i = 0; i < tagAreaDataObjectList.Count; i++)
            {
                TagAreaUserControl tagAreaUserControl = new TagAreaUserControl();
                // The area scales are passed so the view model can map stored coordinates to
                // canvas pixels.
                TagAreaUserControlViewModel tagAreaUserControlViewModel = new TagAreaUserControlViewModel(this, tagAreaUserControl, tagAreaDataObjectList[i], areaScaleX, areaScaleY);
                tagAreaUserControl.DataContext = tagAreaUserControlViewModel;
                content.Children.Add(tagAreaUserControl);

                TagAreaNameUserControl tagAreaNameUserControl = new TagAreaNameUserControl();
                // The label view model gets the raw area data; its position text later goes
                // through setPosition.
                TagAreaNameUserControlViewModel tagAreaNameUserControlViewModel = new TagAreaNameUserControlViewModel(this, tagAreaNameUserControl, tagAreaDataObjectList[i]);
                tagAreaNameUserControl.DataContext = tagAreaNameUserControlViewModel;
                content.Children.Add(tagAreaNameUserControl);

                // One point control per parsed vertex, so the vertex count follows
                // tag_strct_layout.
                for (int j = 0; j < tagAreaUserControlViewModel.POSITION.Count; j++)
                {
                    TagAreaPointUserControl tagAreaPintUserControl = new TagAreaPointUserControl();
                    TagAreaPointUserControlViewModel tagAreaPointUserControlViewModel = new TagAreaPointUserControlViewModel(this, tagAreaPintUserControl, tagAreaUserControlViewModel.POSITION[j]);
                    tagAreaPintUserControl.DataContext = tagAreaPointUserControlViewModel;
                    content.Children.Add(tagAreaPintUserControl);
                }
            }



        }

        /// <summary>
        /// Redraws overlays using the cached image and selectedTreeData; nothing happens after an
        /// area or root selection, because selectedTreeData is then null.
        /// </summary>
        internal void refreshContentChildren()
        {
            // Type dispatch picks the AreaLevel that matches the stored data object.
            if (selectedTreeData != null)
            {
                if (selectedTreeData is SiteDataObject siteDataObject)
                {
                    getZoneInformation(image, siteDataObject.id, AreaLevel.Site);
                }
                else if (selectedTreeData is BuildingDataObject buildingDataObject)
                {
                    getZoneInformation(image, buildingDataObject.id, AreaLevel.Building);
                }
                else if (selectedTreeData is FloorDataObject floorDataObject)
                {
                    getZoneInformation(image, floorDataObject.id, AreaLevel.Floor);
                }
            }
        }

        /// <summary>
        /// The arguments shadow the fields, which this overload leaves unchanged. If the brush's
        /// bitmap was loaded from a URI, the file is first copied into IMAGE_PATH, replacing any
        /// file of the same name. Copy errors are only written to the console. Then the same redraw
        /// dispatch runs on the arguments.
        /// </summary>
        internal void refreshContentChildren(ImageBrush image, object selectedTreeData)
        {
            // Destination folder for copied plan images.
            string localImgPath = _mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH;
            // Brushes built from a memory stream have no UriSource, so only URI-loaded bitmaps are
            // copied.
            BitmapImage? bitmapImage = image?.ImageSource as BitmapImage;
            if (bitmapImage != null && bitmapImage.UriSource != null)
            {
                string filePath = bitmapImage.UriSource.LocalPath;
                string fileName = Path.GetFileName(filePath);
                string destPath = Path.Combine(localImgPath, fileName);

                try
                {
                    if (!Directory.Exists(localImgPath))
                    {
                        Directory.CreateDirectory(localImgPath);
                    }

                    // An existing file with the same name in IMAGE_PATH is overwritten.
                    File.Copy(filePath, destPath, true); // true to overwrite if exists
                }
                catch (System.Exception ex)
                {
                    // The failure is only logged, and the redraw below still runs.
                    System.Console.WriteLine("파일 복사 중 오류 발생: " + ex.Message);
                }
            }

            // Same dispatch as the parameterless overload, but on the passed object.
            if (selectedTreeData != null)
            {
                if (selectedTreeData is SiteDataObject siteDataObject)
                {
                    getZoneInformation(image, siteDataObject.id, AreaLevel.Site);
                }
                else if (selectedTreeData is BuildingDataObject buildingDataObject)
                {
                    getZoneInformation(image, buildingDataObject.id, AreaLevel.Building);
                }
                else if (selectedTreeData is FloorDataObject floorDataObject)
                {
                    getZoneInformation(image, floorDataObject.id, AreaLevel.Floor);
                }
            }
        }

        /// <summary>
        /// Creates the hidden coordinate bubble sized by areaScaleY and adds it to the canvas.
        /// setMousePoint later overrides the size and shows it.
        /// </summary>
        private void insertCenterPointBorder()
        {
            // Font and margin follow areaScaleY, so the text shrinks on smaller fitted canvases.
            tbMousePoint = new TextBlock
            {
                FontSize = 13 * areaScaleY,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, -1 * areaScaleY, 0, 0)
            };

            // Both brushes come from application resources by key and are cast to Brush, so the
            // two keys must exist.
            bdMousePoint = new Border
            {
                Width = 90 * areaScaleY,
                Height = 22 * areaScaleY,
                CornerRadius = new CornerRadius(5 * areaScaleY),
                BorderBrush = (System.Windows.Media.Brush)Application.Current.Resources["DarkGrayBrush"],
                BorderThickness = new Thickness(1),
                Background = (System.Windows.Media.Brush)Application.Current.Resources["YellowBrush"],
                Child = tbMousePoint,
                Visibility = Visibility.Collapsed
            };

            // Added after the canvas was cleared, so the bubble sits below the area controls until
            // BringToFront raises it.
            content.Children.Add(bdMousePoint);
        }

        /// <summary>
        /// Deselects the current polygon and restores its vertices from the stored layout,
        /// discarding unsaved edits, then drops the reference.
        /// </summary>
        internal void clearAreaPointUserControl()
        {
            if (tagAreaUserControlViewModel != null)
            {
                tagAreaUserControlViewModel.SELECTED = false;
                // Re-parses the saved layout, so edits typed into the points box since selection
                // are discarded.
                tagAreaUserControlViewModel.POSITION = tagAreaUserControlViewModel.getAreaPosition(tagAreaUserControlViewModel.tagAreaData.tag_strct_layout);
                // A null reference disables save, reset and the points TextChanged sync until
                // another area is selected.
                tagAreaUserControlViewModel = null;
            }
        }

        /// <summary>
        /// Deselects the current label and moves it back to its stored bubble position, then drops
        /// the reference.
        /// </summary>
        internal void clearAreaNameUserControl()
        {
            if (tagAreaNameUserControlViewModel != null)
            {
                tagAreaNameUserControlViewModel.SELECTED = false;
                // Builds the same invariant "x,y" text as CmdAreaReset, so setPosition receives
                // one format.
                tagAreaNameUserControlViewModel.setPosition(tagAreaNameUserControlViewModel.tagAreaData.tag_bubble_xpos.ToString(CultureInfo.InvariantCulture) + "," + tagAreaNameUserControlViewModel.tagAreaData.tag_bubble_ypos.ToString(CultureInfo.InvariantCulture));
                tagAreaNameUserControlViewModel = null;
            }
        }

        /// <summary>
        /// Clears all three boxes; each assignment raises PropertyChanged, and the TextChanged
        /// handlers then see empty text.
        /// </summary>
        private void initPageTextBox()
        {
            TxtAreaName = "";
            TxtAreaPoints = "";
            TxtAreaCenter = "";
        }

        /// <summary>
        /// Shows the bubble at a canvas point, labelled with stored coordinates. For example, with
        /// area scales of 0.5 a click at (773.5, 494.5) reads "1547.00,989.00". The bubble is
        /// centred above the point and raised above every sibling.
        /// </summary>
        internal void setMousePoint(Point MovePoint)
        {
            // Formatted with the current culture, so the decimal mark follows system settings,
            // unlike the invariant text used for the boxes.
            tbMousePoint.Text = (MovePoint.X / areaScaleX).ToString("0.00") + "," + (MovePoint.Y / areaScaleY).ToString("0.00");
            bdMousePoint.Visibility = Visibility.Visible;
            FormattedText ft = new FormattedText(
                tbMousePoint.Text,
                CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight,
                new System.Windows.Media.Typeface("Helvetica"),
                15,
                (System.Windows.Media.Brush)Application.Current.Resources["WhiteBrush"],
                System.Windows.Media.VisualTreeHelper.GetDpi(System.Windows.Application.Current.MainWindow).PixelsPerDip
                );

            // A fixed 122×22 size replaces the scaled size set in insertCenterPointBorder.
            bdMousePoint.Width = 122;
            bdMousePoint.Height = 22;

            // Centred horizontally on the point and placed 2 units above it.
            Canvas.SetLeft(bdMousePoint, MovePoint.X - bdMousePoint.Width / 2);
            Canvas.SetTop(bdMousePoint, MovePoint.Y - bdMousePoint.Height - 2);

            // The new z-index is one above the highest sibling.
            BringToFront(bdMousePoint);
        }
        /// <summary>
        /// Gives an element a z-index one above the highest among its siblings. It returns early
        /// for a null element, a parent that is not a Panel, or a panel with only one child.
        /// </summary>
        private void BringToFront(FrameworkElement element)
        {
            if (element == null)
            {
                return;
            }

            // Only Panel parents carry z-index, so other parents are skipped.
            var panel = element.Parent as Panel;
            if (panel == null || panel.Children.Count == 1)
            {
                return;
            }

            // Max over siblings only; at least one sibling exists because the count is above 1.
            // For example, z-indices 0, 0 and 3 give 4.
            var zIdxTop = (from UIElement x in panel.Children.OfType<UIElement>()
                           where x != element
                           select Panel.GetZIndex(x)).Max();

            // The element itself is excluded, so repeated calls keep it at the siblings' maximum
            // plus one instead of climbing further.
            Panel.SetZIndex(element, zIdxTop + 1);
        }
        #endregion getZoneInformation

        #region Event
        /// <summary>
        /// Shift alone with the wheel zooms the canvas about its centre in 0.2 steps. Zooming in
        /// keeps the centre fixed on screen. Zooming out removes 1/zoomcnt of the translation, and
        /// any scale at or below 1 snaps back to the unzoomed view.
        /// </summary>
        private void SettingPage_Zone_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Exact comparison: Ctrl+Shift or Alt+Shift with the wheel does nothing here.
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                // Zoom changes are computed only while both scales are at least 1.
                if (sct.ScaleX >= 1.0 && sct.ScaleY >= 1.0)
                {
                    // One notch in either direction changes the scale by 0.2, whatever the Delta
                    // size.
                    double zoom = e.Delta > 0 ? .2 : -.2;
                    if (!(e.Delta > 0) && (sct.ScaleX < 0.4 || sct.ScaleY < 0.4))
                        return;

                    // The zoom centre is the middle of the unscaled canvas.
                    zoomX = content.ActualWidth / 2;
                    zoomY = content.ActualHeight / 2;
                    Point relative = new Point(zoomX, zoomY);
                    // Screen position of that centre under the current transform: canvas × scale +
                    // translation.
                    double absoluteX = relative.X * sct.ScaleX + tt.X;
                    double absoluteY = relative.Y * sct.ScaleY + tt.Y;
                    // At exactly 1 only zoom-in is applied, so zooming out at 1 leaves the scale
                    // alone and the reset below keeps it at 1.
                    if (sct.ScaleX == 1 && 1 + zoom > 1)
                    {
                        sct.ScaleX += zoom;
                    }
                    else if (sct.ScaleX > 1)
                    {
                        sct.ScaleX += zoom;
                    }
                    if (sct.ScaleY == 1 && 1 + zoom > 1)
                    {
                        sct.ScaleY += zoom;
                    }
                    else if (sct.ScaleY > 1)
                    {
                        sct.ScaleY += zoom;
                    }

                    // Zoom-out pulls the translation back by 1/zoomcnt, and zoom-in recomputes it
                    // so the centre stays put. For example, with the centre at 773.5, scale 1→1.2
                    // gives tt.X = 773.5 − 928.2 = −154.7; with zoomcnt 2, one zoom-out halves
                    // that to −77.35.
                    if (zoomcnt > 1 && 1 + zoom < 1)
                        tt.X = tt.X - (tt.X / zoomcnt);
                    else if (1 + zoom > 1)
                        tt.X = absoluteX - relative.X * sct.ScaleX;

                    if (zoomcnt > 1 && 1 + zoom < 1)
                        tt.Y = tt.Y - (tt.Y / zoomcnt);
                    else if (1 + zoom > 1)
                        tt.Y = absoluteY - relative.Y * sct.ScaleY;

                    // zoomcnt rises with each zoom-in and falls to no less than 1, so it tracks
                    // how many steps remain back to scale 1.
                    if (1 + zoom > 1)
                        zoomcnt++;
                    else if (zoomcnt > 1)
                        zoomcnt--;
                }
                // Also absorbs floating-point drift: 1.2 − 0.2 may land just under 1, and then the
                // view resets fully.
                if (sct.ScaleX <= 1 || sct.ScaleY <= 1)
                {
                    sct.ScaleX = 1;
                    sct.ScaleY = 1;
                    tt.X = 0;
                    tt.Y = 0;
                }
            }
        }

        /// <summary>
        /// Ends a Shift pan on the canvas. FrameworkElement_MouseLeftButtonUp covers a release
        /// after Shift was let go.
        /// </summary>
        private void Content_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // With any other modifier state this handler does nothing, and the page handler does
            // the cleanup.
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                if (e.ClickCount == 1)
                {
                    if (content != null)
                    {
                        // Releasing capture ends panning, since Content_PreviewMouseMove needs
                        // IsMouseCaptured.
                        content.ReleaseMouseCapture();
                        _settingPage_Zone.Cursor = Cursors.Arrow;
                    }
                }
            }
        }

        /// <summary>
        /// Pans while Shift is held, the canvas holds capture, and both scales exceed 1. The
        /// translation follows the drag delta from the anchors. Outside an asymmetric range the
        /// move is ignored: for width 1547 at scale 1.2 the spare width is 154.7, so tt.X may range
        /// from −309.4 to 77.35.
        /// </summary>
        private void Content_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Shift && content.IsMouseCaptured && sct.ScaleX > 1.0 && sct.ScaleY > 1.0)
            {
                // The drag delta is measured in page coordinates, so it is not affected by the
                // canvas's own transform.
                Vector v = start - e.GetPosition(_settingPage_Zone);
                double X = origin.X - v.X;
                double Y = origin.Y - v.Y;
                double width = content.Width;
                double height = content.Height;
                double scaledWidth = width * sct.ScaleX;
                double scaledHeight = height * sct.ScaleY;
                double actualWidth = content.ActualWidth;
                double actualHeight = content.ActualHeight;
                // Half the width the scaled canvas adds beyond its on-screen size.
                double imgXVariation = (scaledWidth - actualWidth) / 2;
                double imgYVariation = (scaledHeight - actualHeight) / 2;

                // Right pan may reach half the spare width, and left pan twice it.
                double rightVariation = imgXVariation / 2;
                double leftVariation = 2 * imgXVariation;

                double bottomVariation = imgYVariation / 2;
                double topVariation = 2 * imgYVariation;

                // Any axis outside its range rejects the whole move.
                if (X > rightVariation || X < -leftVariation || Y > bottomVariation || Y < -topVariation)
                {
                    zoomX = content.ActualWidth / 2;
                    zoomY = content.ActualHeight / 2;
                    Point relative = new Point(zoomX, zoomY);
                    double absoluteX = relative.X * sct.ScaleX + tt.X;
                    double absoluteY = relative.Y * sct.ScaleY + tt.Y;
                    // These assignments reproduce the current translation, so an out-of-range move
                    // leaves the view where it was.
                    tt.X = absoluteX - (relative.X * sct.ScaleX);
                    tt.Y = absoluteY - (relative.Y * sct.ScaleY);
                    return;
                }
                // Within range, the translation is set to the anchor plus the drag delta.
                tt.X = X;
                tt.Y = Y;
            }
        }
        /// <summary>
        /// With Shift held, a single click at scale 1 or more records the pan anchors, shows the
        /// hand cursor and captures the mouse on the canvas. Panning itself waits until the scale
        /// exceeds 1.
        /// </summary>
        private async void FrameworkElement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                // Double clicks are skipped, so a second click does not reset the anchors
                // mid-gesture.
                if (e.ClickCount == 1 && sct.ScaleX >= 1.0 && sct.ScaleY >= 1.0)
                {
                    // The start point uses the page's coordinates, the same frame as the move
                    // handler.
                    start = e.GetPosition(_settingPage_Zone);
                    origin = new Point(tt.X, tt.Y);
                    _settingPage_Zone.Cursor = Cursors.Hand;
                    // Capture keeps move and up events coming to the canvas even when the pointer
                    // leaves it.
                    content.CaptureMouse();
                }
            }
        }
        private async void FrameworkElement_MouseMove(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// This releases capture on the page, and also on the canvas when a drag still holds it.
        /// </summary>
        private void FrameworkElement_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Runs for any left release on the page, whatever the modifiers.
            _settingPage_Zone.ReleaseMouseCapture();
            if (content != null && content.IsMouseCaptured)
            {
                content.ReleaseMouseCapture();
                // The cursor is reset only when the canvas still held capture, so a release after
                // Shift was let go also leaves the hand cursor.
                _settingPage_Zone.Cursor = Cursors.Arrow;
            }
        }
        #endregion
    }
}
