/*
 * Backs the UI settings page by reading icon-size and feature-switch choices from the main window
 * view model's setting_json dictionary, previewing three node controls on a canvas found inside
 * the page, and saving every change back. The constructor loads settings, locates the canvas and
 * wires the commands. The Loaded handler builds the preview nodes once. The resize, icon checkbox
 * and size-text handlers then rescale them through the shared nodeScale and icon_size_rate fields.
 * The four feature switches change visibility flags on the event, log-history and dashboard view
 * models, and each change serializes the whole setting_json into the application settings.
 */
using LiveChartsCore.Geo;
using LiveChartsCore.VisualElements;
using NPOI.Util;
using BraveTor.Commons;
using BraveTor.Models;
using BraveTor.ViewModels.UserControls;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages.Settings;
using BraveTor.Views.UserControls;
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LiveChartsCore.SkiaSharpView.VisualElements;

namespace BraveTor.ViewModels.Pages.Settings
{
    /// <summary>
    /// View model bound to the SettingPage_UI page. Every property setter below calls
    /// OnPropertyChanged only when the value actually changes, so assigning the current value
    /// raises no notification.
    /// </summary>
    internal class SettingPageViewModel_UI : NotifyPropertyChanged
    {
        /// <summary>
        /// Text of the icon size in percent. The default "100" matches icon_size_rate 1, and the
        /// handlers turn it into a rate by dividing by 100, so "120" becomes 1.2.
        /// </summary>
        private string _ICON_Size = "100";
        /// <summary>
        /// Starts collapsed. IconCheckBoxChecked makes it Visible only when the fourth (custom)
        /// checkbox is chosen and collapses it for the other three.
        /// </summary>
        private Visibility _IconSizeTextVisibility = Visibility.Collapsed;
        public string ICON_Size
        {
            get => _ICON_Size;
            set
            {
                if (_ICON_Size != value)
                {
                    _ICON_Size = value;
                    OnPropertyChanged("ICON_Size");
                }
            }
        }

        public Visibility IconSizeTextVisibility
        {
            get => _IconSizeTextVisibility;
            set
            {
                if (_IconSizeTextVisibility != value)
                {
                    _IconSizeTextVisibility = value;
                    OnPropertyChanged("IconSizeTextVisibility");
                }
            }
        }

        /// <summary>
        /// The four icon-size flags are loaded from the "big", "middle", "small" and "custom" keys
        /// of the ICON settings node, and the icon handlers write them back there. The setters do
        /// not stop more than one from being true; IconCheckBoxChecked does that by unchecking the
        /// sibling checkboxes.
        /// </summary>
        private bool _ICON_BIG = false;
        public bool ICON_BIG {
            get => _ICON_BIG;
            set
            {
                if (_ICON_BIG != value)
                {
                    _ICON_BIG= value;
                    OnPropertyChanged("ICON_BIG");
                }
            }
        }

        private bool _ICON_MIDDLE = false;
        public bool ICON_MIDDLE
        {
            get => _ICON_MIDDLE;
            set
            {
                if (_ICON_MIDDLE != value)
                {
                    _ICON_MIDDLE = value;
                    OnPropertyChanged("ICON_MIDDLE");
                }
            }
        }

        private bool _ICON_SMALL = false;
        public bool ICON_SMALL
        {
            get => _ICON_SMALL;
            set
            {
                if (_ICON_SMALL != value)
                {
                    _ICON_SMALL = value;
                    OnPropertyChanged("ICON_SMALL");
                }
            }
        }

        private bool _ICON_CUSTOM = false;
        public bool ICON_CUSTOM
        {
            get => _ICON_CUSTOM;
            set
            {
                if (_ICON_CUSTOM != value)
                {
                    _ICON_CUSTOM = value;
                    OnPropertyChanged("ICON_CUSTOM");
                }
            }
        }

        /// <summary>
        /// The four feature switches mirror the UseMultiFireSolution, UseHybridFireSolution,
        /// UseTagSolution and UseAdditionSolution keys under Local/UseSolution. Setting them only
        /// notifies bindings; the Cmd*_Checked and Cmd*_Unchecked handlers also change other pages
        /// and save.
        /// </summary>
        private bool _Checked_MultiFireUISwitch = false;
        public bool Checked_MultiFireUISwitch
        {
            get => _Checked_MultiFireUISwitch;
            set
            {
                if( _Checked_MultiFireUISwitch != value)
                {
                    _Checked_MultiFireUISwitch= value;
                    OnPropertyChanged("Checked_MultiFireUISwitch");
                }
            }
        }

        private bool _Checked_HybridFireUISwitch = false;
        public bool Checked_HybridFireUISwitch
        {
            get => _Checked_HybridFireUISwitch;
            set
            {
                if (_Checked_HybridFireUISwitch != value)
                {
                    _Checked_HybridFireUISwitch = value;
                    OnPropertyChanged("Checked_HybridFireUISwitch");
                }
            }
        }

        private bool _Checked_TagUISwitch = false;
        public bool Checked_TagUISwitch
        {
            get => _Checked_TagUISwitch;
            set
            {
                if (_Checked_TagUISwitch != value)
                {
                    _Checked_TagUISwitch = value;
                    OnPropertyChanged("Checked_TagUISwitch");
                }
            }
        }

        private bool _Checked_AdditionUISwitch = false;
        public bool Checked_AdditionUISwitch
        {
            get => _Checked_AdditionUISwitch;
            set
            {
                if (_Checked_AdditionUISwitch != value)
                {
                    _Checked_AdditionUISwitch = value;
                    OnPropertyChanged("Checked_AdditionUISwitch");
                }
            }
        }

        /// <summary>
        /// Assigned once in the constructor. The four icon checkbox commands all point at the same
        /// IconCheckBoxChecked handler, which tells the boxes apart by their position in the parent
        /// panel, not by which command fired.
        /// </summary>
        public ICommand NavigationPageCommand { get; set; }
        public ICommand BigIconCheckBoxCheckedCommand { get; set; }
        public ICommand MiddleIconCheckBoxCheckedCommand { get; set; }
        public ICommand SmallIconCheckBoxCheckedCommand { get; set; }
        public ICommand CustomIconCheckBoxCheckedCommand { get; set; }
        public ICommand IconSizeTextChangedCommand { get; set; }
        /// <summary>
        /// Get-only, so these can only be assigned in the constructor. Each pair calls the matching
        /// Cmd*_Checked or Cmd*_Unchecked method with no parameter.
        /// </summary>
        public ICommand MultiFireUISwitchCheckedCommand { get; }
        public ICommand MultiFireUISwitchUncheckedCommand { get; }
        public ICommand HybridFireUISwitchCheckedCommand { get; }
        public ICommand HybridFireUISwitchUncheckedCommand { get; }
        public ICommand TagUISwitchCheckedCommand { get; }
        public ICommand TagUISwitchUncheckedCommand { get; }
        public ICommand AdditionUISwitchCheckedCommand { get; }
        public ICommand AdditionUISwitchUncheckedCommand { get; }

        /// <summary>
        /// Supplies setting_json, the other page view models and the initial zoom-and-pan size used
        /// for scaling. Assigned at the end of the constructor and read by every handler.
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;
        private SettingPage_UI _settingPage_UI;
        /// <summary>
        /// Canvas size last computed by a handler: the work area (on load or when maximized) or the
        /// main window size, minus 373 horizontally and 43 vertically.
        /// </summary>
        private double contentWidth;
        private double contentHeight;
        /// <summary>
        /// Preview canvas found by walking the page content in the constructor. It stays null if
        /// that layout does not match, and then the load, resize, checkbox-resize and size-text
        /// handlers skip all canvas and node work.
        /// </summary>
        private Canvas content;
        /// <summary>
        /// Ratios of the canvas size to the 1547 by 989 reference in SettingPage_UI_Loaded. They
        /// are passed to the node view models once, when those are created, and are not updated on
        /// resize.
        /// </summary>
        private double areaScaleX;
        private double areaScaleY;
        /// <summary>
        /// Preview node view models created in SettingPage_UI_Loaded. They stay null until then,
        /// and every rescale checks all three for null before touching their transforms.
        /// </summary>
        private GWNodeUserControlViewModel gwNodeUserControlViewModel;
        private ASNNodeUserControlViewModel asnNodeUserControlViewModel;
        private LSNNodeUserControlViewModel lsnNodeUserControlViewModel;

        /// <summary>
        /// Smaller of the horizontal and vertical canvas ratios, so the nodes shrink uniformly to
        /// fit the tighter direction. Each handler recomputes it before rescaling.
        /// </summary>
        private double nodeScale = 1;
        /// <summary>
        /// Icon size as a fraction, where 1 means 100 percent. Every rescale multiplies it with
        /// nodeScale, and when ICON_Size is blank the last stored rate is reused instead of
        /// parsing.
        /// </summary>
        internal double icon_size_rate = 1;

        /// <summary>
        /// Reads the stored icon and feature settings, then finds the canvas, subscribes to page
        /// events and creates the commands. Each settings node is cast directly to
        /// Dictionary&lt;string, object&gt;, so a node stored as any other type throws
        /// InvalidCastException here.
        /// </summary>
        public SettingPageViewModel_UI(MainWindowViewModel mainWindowViewModel, SettingPage_UI settingPage_UI)
        {
            // Both settings blocks are optional. A missing "ICON" or "Local" node, or a missing
            // key inside one, leaves the matching field at its default: icon flags false, size
            // "100", switches false.
            if (mainWindowViewModel.setting_json.ContainsKey("ICON"))
            {
                Dictionary<string, object> icon_json = (Dictionary<string, object>)mainWindowViewModel.setting_json["ICON"];
                if (icon_json.ContainsKey("big"))
                {
                    this.ICON_BIG = Convert.ToBoolean(icon_json["big"]);
                }
                if (icon_json.ContainsKey("middle"))
                {
                    this.ICON_MIDDLE = Convert.ToBoolean(icon_json["middle"]);
                }
                if (icon_json.ContainsKey("small"))
                {
                    this.ICON_SMALL = Convert.ToBoolean(icon_json["small"]);
                }
                if (icon_json.ContainsKey("custom"))
                {
                    this.ICON_CUSTOM = Convert.ToBoolean(icon_json["custom"]);
                }
                if (icon_json.ContainsKey("size"))
                {
                    this.ICON_Size = Convert.ToString(icon_json["size"]);
                    this.icon_size_rate = Convert.ToDouble(icon_json["size"])/100;
                }
            }

            if (mainWindowViewModel.setting_json.ContainsKey("Local"))
            {
                Dictionary<string, object> local_json = (Dictionary<string, object>)mainWindowViewModel.setting_json["Local"];
                if (local_json.ContainsKey("UseSolution"))
                {
                    Dictionary<string, object> solution_json = (Dictionary<string, object>)local_json["UseSolution"];
                    if (solution_json.ContainsKey("UseMultiFireSolution"))
                    {
                        // Only the switch properties are set here. The Visible_ and Collapsed_
                        // methods are not called, so loading these values leaves the other pages'
                        // visibility flags unchanged.
                        Checked_MultiFireUISwitch = Convert.ToBoolean(solution_json["UseMultiFireSolution"]);
                    }
                    if (solution_json.ContainsKey("UseHybridFireSolution"))
                    {
                        Checked_HybridFireUISwitch = Convert.ToBoolean(solution_json["UseHybridFireSolution"]);
                    }
                    if (solution_json.ContainsKey("UseTagSolution"))
                    {
                        Checked_TagUISwitch = Convert.ToBoolean(solution_json["UseTagSolution"]);
                    }
                    if (solution_json.ContainsKey("UseAdditionSolution"))
                    {
                        Checked_AdditionUISwitch = Convert.ToBoolean(solution_json["UseAdditionSolution"]);
                    }
                }
            }

            // Walks the Content Grid, its first child Grid, that Grid's first child Grid and
            // finally that one's first child Canvas. Any step with the wrong type or no children
            // leaves content null.
            Grid panelGrid = settingPage_UI.Content as Grid;
            if(panelGrid != null && panelGrid.Children.Count > 0)
            {
                Grid contentGrid = panelGrid.Children[0] as Grid;
                if (contentGrid != null && contentGrid.Children.Count > 0)
                {
                    Grid mainGrid = contentGrid.Children[0] as Grid;
                    if (mainGrid != null && mainGrid.Children.Count > 0)
                    {
                        Canvas localContent = mainGrid.Children[0] as Canvas;
                        if(localContent != null)
                        {
                            content = localContent;
                        }
                    }
                }
            }

            // Both handlers read _mainWindowViewModel and _settingPage_UI, which are assigned at
            // the end of this constructor.
            settingPage_UI.Loaded += SettingPage_UI_Loaded;
            settingPage_UI.SizeChanged += SettingPage_UI_SizeChanged;

            NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);
            BigIconCheckBoxCheckedCommand = new RelayCommand<CheckBox, RoutedEventArgs>(IconCheckBoxChecked);
            MiddleIconCheckBoxCheckedCommand = new RelayCommand<CheckBox, RoutedEventArgs>(IconCheckBoxChecked);
            SmallIconCheckBoxCheckedCommand = new RelayCommand<CheckBox, RoutedEventArgs>(IconCheckBoxChecked);
            CustomIconCheckBoxCheckedCommand = new RelayCommand<CheckBox, RoutedEventArgs>(IconCheckBoxChecked);
            IconSizeTextChangedCommand = new RelayCommand<Wpf.Ui.Controls.TextBox, TextChangedEventArgs>(IconSizeTextChanged);
            MultiFireUISwitchCheckedCommand = new RelayCommand(CmdMultiFireUISwitch_Checked);
            MultiFireUISwitchUncheckedCommand = new RelayCommand(CmdMultiFireUISwitch_Unchecked);
            HybridFireUISwitchCheckedCommand = new RelayCommand(CmdHybridFireUISwitch_Checked);
            HybridFireUISwitchUncheckedCommand = new RelayCommand(CmdHybridFireUISwitch_Unchecked);
            TagUISwitchCheckedCommand = new RelayCommand(CmdTagUISwitch_Checked);
            TagUISwitchUncheckedCommand = new RelayCommand(CmdTagUISwitch_Unchecked);
            AdditionUISwitchCheckedCommand = new RelayCommand(CmdAdditionUISwitch_Checked);
            AdditionUISwitchUncheckedCommand = new RelayCommand(CmdAdditionUISwitch_Unchecked);
            _mainWindowViewModel = mainWindowViewModel;
            _settingPage_UI = settingPage_UI;
        }

        /// <summary>
        /// Sizes the canvas to the work area, computes the scales against a 1547 by 989 reference,
        /// creates the ASN, LSN and GW preview nodes and applies the stored icon size. Example: a
        /// 1920 by 1040 work area gives a 1547 by 997 canvas, areaScaleX 1.0 and areaScaleY about
        /// 1.008, so nodeScale is 1.0.
        /// </summary>
        private void SettingPage_UI_Loaded(object sender, RoutedEventArgs e)
        {
            // Overwritten by TryParse below, which sets it to 0 when parsing fails.
            double sizevalue = 100;

            double maxW = 1547, maxH = 989;

            if (content != null)
            {
                // The canvas takes the work area minus fixed margins of 373 horizontally and 43
                // vertically. The resize, checkbox and size-text handlers subtract the same
                // margins.
                contentWidth = System.Windows.SystemParameters.WorkArea.Width - 373;
                contentHeight = System.Windows.SystemParameters.WorkArea.Height - 43;

                content.Width = contentWidth;
                content.Height = contentHeight;

                areaScaleX = contentWidth / maxW;
                areaScaleY = contentHeight / maxH;

                // Taking the smaller ratio keeps the whole preview inside the canvas in both
                // directions.
                if (areaScaleX < areaScaleY)
                {
                    this.nodeScale = areaScaleX;
                }
                else
                {
                    this.nodeScale = areaScaleY;
                }

                // The ASN and LSN view models receive this instance as their first argument. The
                // gateway instead receives a newly built MonitoringPageViewModel_Total with its
                // own new MonitoringPage_Total. All three get 50 and 50 plus the scales just
                // computed.
                SOLDERASensorDataObject asn_1 = new SOLDERASensorDataObject(0, "", "");
                asn_1.x_pos = 0; asn_1.y_pos = 12;
                ASNNodeUserControl asnNodeUserControl = new ASNNodeUserControl();
                this.asnNodeUserControlViewModel = new ASNNodeUserControlViewModel(this, asnNodeUserControl, asn_1, 50, 50, this.nodeScale, areaScaleX, areaScaleY);
                asnNodeUserControl.DataContext = asnNodeUserControlViewModel;
                content.Children.Add(asnNodeUserControl);

                SOLDERASensorDataObject lsn_1 = new SOLDERASensorDataObject(0, "", "");
                lsn_1.x_pos = 50; lsn_1.y_pos = 15;
                LSNNodeUserControl lsnNodeUserControl = new LSNNodeUserControl();
                this.lsnNodeUserControlViewModel = new LSNNodeUserControlViewModel(this, lsnNodeUserControl, lsn_1, 50, 50, this.nodeScale, areaScaleX, areaScaleY);
                lsnNodeUserControl.DataContext = this.lsnNodeUserControlViewModel;
                content.Children.Add(lsnNodeUserControl);

                SOLDERAGatewayDataObject gw_1 = new SOLDERAGatewayDataObject(0, "", "");
                gw_1.x_pos = 100; gw_1.y_pos = 15;
                GWNodeUserControl gwNodeUserControl = new GWNodeUserControl();
                gwNodeUserControlViewModel = new GWNodeUserControlViewModel(new MonitoringPageViewModel_Total(_mainWindowViewModel, new Views.Pages.MonitoringPage_Total(),0,0,"",null), gwNodeUserControl, gw_1, 50, 50, this.nodeScale, areaScaleX, areaScaleY);
                gwNodeUserControl.DataContext = gwNodeUserControlViewModel;

                // A blank ICON_Size reuses the current icon_size_rate. Otherwise the text is
                // parsed and values below 1 fall back to 100, while unparseable text leaves the
                // transforms as the view models set them. Example with size "150" and nodeScale 1:
                // rate 1.5, ASN offset Y 18, LSN offset (150, 22.5), and all three scaled by 1.5.
                if (ICON_Size == null || ICON_Size.Trim().Equals(""))
                {
                    // ASN is shifted only vertically and LSN both ways, using offsets 12, 15 and
                    // 100 times the combined scale. The gateway gets only a scale, with no
                    // translation.
                    this.asnNodeUserControlViewModel.tt.Y = icon_size_rate * nodeScale * 12;
                    this.asnNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                    this.asnNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                    this.lsnNodeUserControlViewModel.tt.Y = icon_size_rate * nodeScale * 15;
                    this.lsnNodeUserControlViewModel.tt.X = icon_size_rate * nodeScale * 100;
                    this.lsnNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                    this.lsnNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                    this.gwNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                    this.gwNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                }
                else
                {
                    if (double.TryParse(ICON_Size, out sizevalue))
                    {
                        // For example, "0.5" parses but is below 1, so it is treated as 100.
                        if (sizevalue < 1)
                        {
                            sizevalue = 100;
                        }
                        icon_size_rate = sizevalue / 100;
                        this.asnNodeUserControlViewModel.tt.Y = icon_size_rate * nodeScale * 12;
                        this.asnNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                        this.asnNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                        this.lsnNodeUserControlViewModel.tt.Y = icon_size_rate * nodeScale * 15;
                        this.lsnNodeUserControlViewModel.tt.X = icon_size_rate * nodeScale * 100;
                        this.lsnNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                        this.lsnNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                        this.gwNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                        this.gwNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                    }
                }
                // The gateway is added only after its transforms are set, whereas the ASN and LSN
                // controls were added right after creation.
                content.Children.Add(gwNodeUserControl);
            }

            // Unsubscribing stops a later Loaded event, which WPF raises again whenever the page
            // is put back into a visual tree, from adding a second set of preview nodes.
            _settingPage_UI.Loaded -= SettingPage_UI_Loaded;
        }

        /// <summary>
        /// Only the Back flag is handled, by showing the main settings page; every other value does
        /// nothing. Convert.ToInt32 turns a null parameter into 0 and throws for text that is not a
        /// number.
        /// </summary>
        private void CmdNavigateCommand(Object para)
        {
            /// below navigate is for local menu ///
            if (Convert.ToInt32(para) == (int)Enums.NavigationFlag.Back)
            {
                _mainWindowViewModel.FramePage = _mainWindowViewModel.settingsPage;
                return;
            }                      
            
        }

        /// <summary>
        /// Recomputes the canvas size and nodeScale whenever the page resizes. Once the preview
        /// nodes exist, it reapplies the icon size with the same rules as the Loaded handler.
        /// </summary>
        private void SettingPage_UI_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (content != null)
            {
                // When maximized, the work area is used; otherwise the main window's Width and
                // Height are used, both reduced by the same 373 and 43 margins as on load.
                if (System.Windows.Application.Current.MainWindow.WindowState == WindowState.Maximized)
                {
                    contentWidth = System.Windows.SystemParameters.WorkArea.Width - 373;
                    contentHeight = System.Windows.SystemParameters.WorkArea.Height - 43;
                }
                else
                {
                    contentWidth = System.Windows.Application.Current.MainWindow.Width - 373;
                    contentHeight = System.Windows.Application.Current.MainWindow.Height - 43;
                }

                // A non-positive width sets the canvas to zero in both directions; the height
                // alone is not checked.
                if (contentWidth > 0)
                {
                    content.Width = contentWidth;
                    content.Height = contentHeight;
                }
                else
                {
                    content.Width = 0;
                    content.Height = 0;
                }

                // The Loaded handler divides by 1547 and 989, but this divides by the main view
                // model's initial zoom-and-pan control size. The same window can therefore give a
                // different nodeScale after the first resize.
                double scaleX = contentWidth / _mainWindowViewModel.initialZoomAndPanControlWidth;
                double scaleY = contentHeight / _mainWindowViewModel.initialZoomAndPanControlHeight;
                if (scaleX < scaleY)
                {
                    this.nodeScale = scaleX;
                }
                else
                {
                    this.nodeScale = scaleY;
                }
                if (asnNodeUserControlViewModel != null && lsnNodeUserControlViewModel != null && gwNodeUserControlViewModel != null)
                {
                    // Same blank, parse and below-1 rules as the Loaded handler, so a blank
                    // ICON_Size keeps the last rate, e.g. the preset set by a checkbox.
                    double sizevalue = 100;
                    if (ICON_Size == null || ICON_Size.Trim().Equals(""))
                    {
                        asnNodeUserControlViewModel.tt.Y = icon_size_rate * nodeScale * 12;
                        asnNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                        asnNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                        lsnNodeUserControlViewModel.tt.Y = icon_size_rate * nodeScale * 15;
                        lsnNodeUserControlViewModel.tt.X = icon_size_rate * nodeScale * 100;
                        lsnNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                        lsnNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                        gwNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                        gwNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                    }
                    else
                    {
                        if (double.TryParse(ICON_Size, out sizevalue))
                        {
                            if (sizevalue < 1)
                            {
                                sizevalue = 100;
                            }
                            icon_size_rate = sizevalue / 100;
                            asnNodeUserControlViewModel.tt.Y = icon_size_rate * nodeScale * 12;
                            asnNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                            asnNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                            lsnNodeUserControlViewModel.tt.Y = icon_size_rate * nodeScale * 15;
                            lsnNodeUserControlViewModel.tt.X = icon_size_rate * nodeScale * 100;
                            lsnNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                            lsnNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                            gwNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                            gwNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles all four icon checkboxes. The clicked box's position in its parent StackPanel
        /// picks the size: 0 sets 120 percent, 1 sets 100, 2 sets 80, and 3 shows the custom text
        /// box and applies ICON_Size. Afterwards the ICON node is written back into setting_json
        /// and all settings are saved.
        /// </summary>
        private void IconCheckBoxChecked(CheckBox box, RoutedEventArgs args)
        {
            int index = -1;
            // If the parent is not a StackPanel, index stays -1 and no size branch runs, yet the
            // unchanged ICON node is still saved below.
            StackPanel panel = box.Parent as StackPanel;
            
            if(panel != null)
            {
                index = panel.Children.IndexOf(box);
                // Expects the panel's first four children to be CheckBoxes. Every one except the
                // clicked box is unchecked, so the four act like radio buttons.
                for(int i =0; i < 4; i++)
                {
                    if (i != index)
                    {
                        ((CheckBox)panel.Children[i]).IsChecked = false;
                    }
                }
            }

            // The canvas and nodeScale are refreshed first, so the size branches below scale from
            // the current window size.
            if (index > -1 && content != null)
            {
                if (System.Windows.Application.Current.MainWindow.WindowState == WindowState.Maximized)
                {
                    contentWidth = System.Windows.SystemParameters.WorkArea.Width - 373;
                    contentHeight = System.Windows.SystemParameters.WorkArea.Height - 43;
                }
                else
                {
                    contentWidth = System.Windows.Application.Current.MainWindow.Width - 373;
                    contentHeight = System.Windows.Application.Current.MainWindow.Height - 43;
                }

                content.Width = contentWidth;
                content.Height = contentHeight;

                double scaleX = contentWidth / _mainWindowViewModel.initialZoomAndPanControlWidth;
                double scaleY = contentHeight / _mainWindowViewModel.initialZoomAndPanControlHeight;
                if (scaleX < scaleY)
                {
                    this.nodeScale = scaleX;
                }
                else
                {
                    this.nodeScale = scaleY;
                }
            }

            // Flags are written only for keys the ICON node already has. The ContainsKey guards
            // mean a missing key is never added.
            Dictionary<string, object> icon_json = (Dictionary<string, object>)DictionaryExtensions.GetOrCreateNestedValue(_mainWindowViewModel.setting_json,
                                                                new string[] { "ICON" });
            // Presets 0 to 2 set a fixed rate and hide the custom text box. Each applies the same
            // offsets as the Loaded handler (12 for ASN, 15 and 100 for LSN) times the rate and
            // nodeScale.
            if (index == 0)
            {
                IconSizeTextVisibility = Visibility.Collapsed;
                if (asnNodeUserControlViewModel != null && lsnNodeUserControlViewModel != null && gwNodeUserControlViewModel != null)
                {
                    icon_size_rate = 1.2;
                    asnNodeUserControlViewModel.tt.Y = icon_size_rate* nodeScale * 12;
                    asnNodeUserControlViewModel.sct.ScaleX = icon_size_rate* nodeScale;
                    asnNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                    lsnNodeUserControlViewModel.tt.Y = icon_size_rate * nodeScale * 15;
                    lsnNodeUserControlViewModel.tt.X = icon_size_rate * nodeScale * 100;
                    lsnNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                    lsnNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                    gwNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                    gwNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                }
                if (icon_json.ContainsKey("big"))
                {
                    icon_json["big"] = this.ICON_BIG;
                }
                if (icon_json.ContainsKey("middle"))
                {
                    icon_json["middle"] = this.ICON_MIDDLE;
                }
                if (icon_json.ContainsKey("small"))
                {
                    icon_json["small"] = this.ICON_SMALL;
                }
                if (icon_json.ContainsKey("custom"))
                {
                    icon_json["custom"] = this.ICON_CUSTOM;
                }
                if (icon_json.ContainsKey("size"))
                {
                    // ICON_Size becomes "120" only when the ICON node already has a "size" key.
                    // Otherwise the preview uses rate 1.2 while ICON_Size keeps its previous text.
                    ICON_Size = "120";
                    icon_json["size"] = this.ICON_Size;

                }
            }
            else if(index == 1)
            {
                IconSizeTextVisibility = Visibility.Collapsed;
                if (asnNodeUserControlViewModel != null && lsnNodeUserControlViewModel != null && gwNodeUserControlViewModel != null)
                {
                    // Rate 1 is the 100 percent preset, so the node transforms get plain
                    // nodeScale.
                    icon_size_rate = 1;
                    asnNodeUserControlViewModel.tt.Y = icon_size_rate * nodeScale * 12;
                    asnNodeUserControlViewModel.sct.ScaleX = icon_size_rate* nodeScale;
                    asnNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                    lsnNodeUserControlViewModel.tt.Y = icon_size_rate * nodeScale * 15;
                    lsnNodeUserControlViewModel.tt.X = icon_size_rate * nodeScale * 100;
                    lsnNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                    lsnNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                    gwNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                    gwNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                }
                if (icon_json.ContainsKey("big"))
                {
                    icon_json["big"] = this.ICON_BIG;
                }
                if (icon_json.ContainsKey("middle"))
                {
                    icon_json["middle"] = this.ICON_MIDDLE;
                }
                if (icon_json.ContainsKey("small"))
                {
                    icon_json["small"] = this.ICON_SMALL;
                }
                if (icon_json.ContainsKey("custom"))
                {
                    icon_json["custom"] = this.ICON_CUSTOM;
                }
                if (icon_json.ContainsKey("size"))
                {
                    ICON_Size = "100";
                    icon_json["size"] = this.ICON_Size;
                }
            }
            else if (index == 2)
            {
                IconSizeTextVisibility = Visibility.Collapsed;
                if (asnNodeUserControlViewModel != null && lsnNodeUserControlViewModel != null && gwNodeUserControlViewModel != null)
                {
                    // 80 percent preset: with nodeScale 1 the ASN offset Y is 9.6 and the LSN
                    // offset is (80, 12).
                    icon_size_rate = 0.8;
                    asnNodeUserControlViewModel.tt.Y = icon_size_rate * nodeScale * 12;
                    this.asnNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                    this.asnNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                    lsnNodeUserControlViewModel.tt.Y = icon_size_rate * nodeScale * 15;
                    lsnNodeUserControlViewModel.tt.X = icon_size_rate * nodeScale * 100;
                    this.lsnNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                    this.lsnNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                    this.gwNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                    this.gwNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                }
                if (icon_json.ContainsKey("big"))
                {
                    icon_json["big"] = this.ICON_BIG;
                }
                if (icon_json.ContainsKey("middle"))
                {
                    icon_json["middle"] = this.ICON_MIDDLE;
                }
                if (icon_json.ContainsKey("small"))
                {
                    icon_json["small"] = this.ICON_SMALL;
                }
                if (icon_json.ContainsKey("custom"))
                {
                    icon_json["custom"] = this.ICON_CUSTOM;
                }
                if (icon_json.ContainsKey("size"))
                {
                    ICON_Size = "80";
                    icon_json["size"] = this.ICON_Size;
                }
            }
            else if (index == 3)
            {
                // Custom mode reuses ICON_Size instead of a preset. As on load, a value below 1
                // becomes 100, and unparseable text leaves the nodes unchanged.
                IconSizeTextVisibility = Visibility.Visible;
                if (asnNodeUserControlViewModel != null && lsnNodeUserControlViewModel != null && gwNodeUserControlViewModel != null)
                {
                    double sizevalue = 100;
                    if (ICON_Size == null || ICON_Size.Trim().Equals(""))
                    {
                        asnNodeUserControlViewModel.tt.Y = icon_size_rate * nodeScale * 12;
                        asnNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                        asnNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                        lsnNodeUserControlViewModel.tt.Y = icon_size_rate * nodeScale * 15;
                        lsnNodeUserControlViewModel.tt.X = icon_size_rate * nodeScale * 100;
                        lsnNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                        lsnNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                        gwNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                        gwNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                    }
                    else
                    {
                        if (double.TryParse(ICON_Size, out sizevalue))
                        {
                            if(sizevalue < 1)
                            {
                                sizevalue = 100;
                            }
                            icon_size_rate = sizevalue / 100;
                            asnNodeUserControlViewModel.tt.Y = icon_size_rate * nodeScale * 12;
                            asnNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                            asnNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                            lsnNodeUserControlViewModel.tt.Y = icon_size_rate * nodeScale * 15;
                            lsnNodeUserControlViewModel.tt.X = icon_size_rate * nodeScale * 100;
                            lsnNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                            lsnNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                            gwNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                            gwNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                        }
                    }
                    // Here the ICON node is updated only inside the null check above, so choosing
                    // custom before the preview nodes exist saves the ICON node without these
                    // values.
                    if (icon_json.ContainsKey("big"))
                    {
                        icon_json["big"] = this.ICON_BIG;
                    }
                    if (icon_json.ContainsKey("middle"))
                    {
                        icon_json["middle"] = this.ICON_MIDDLE;
                    }
                    if (icon_json.ContainsKey("small"))
                    {
                        icon_json["small"] = this.ICON_SMALL;
                    }
                    if (icon_json.ContainsKey("custom"))
                    {
                        icon_json["custom"] = this.ICON_CUSTOM;
                    }
                    if (icon_json.ContainsKey("size"))
                    {
                        icon_json["size"] = this.ICON_Size;
                    }
                }
            }
            // Writes the ICON node back under "ICON", serializes the entire setting_json into the
            // str_conn_setting application setting and saves it. Every checkbox click therefore
            // rewrites all settings, not only the icon part.
            DictionaryExtensions.SetNestedValue(_mainWindowViewModel.setting_json,
                                                new string[] { "ICON" }, icon_json);
            Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Live preview of the custom size text. It recomputes the canvas size and nodeScale,
        /// parses the text box, rescales the nodes and saves the ICON node. Nothing is applied or
        /// saved if the text does not parse, the canvas is null or the preview nodes are missing.
        /// </summary>
        private void IconSizeTextChanged(Wpf.Ui.Controls.TextBox box, TextChangedEventArgs e)
        {
            if (content != null)
            {
                if (System.Windows.Application.Current.MainWindow.WindowState == WindowState.Maximized)
                {
                    contentWidth = System.Windows.SystemParameters.WorkArea.Width - 373;
                    contentHeight = System.Windows.SystemParameters.WorkArea.Height - 43;
                }
                else
                {
                    contentWidth = System.Windows.Application.Current.MainWindow.Width - 373;
                    contentHeight = System.Windows.Application.Current.MainWindow.Height - 43;
                }

                content.Width = contentWidth;
                content.Height = contentHeight;

                double scaleX = contentWidth / _mainWindowViewModel.initialZoomAndPanControlWidth;
                double scaleY = contentHeight / _mainWindowViewModel.initialZoomAndPanControlHeight;
                if (scaleX < scaleY)
                {
                    this.nodeScale = scaleX;
                }
                else
                {
                    this.nodeScale = scaleY;
                }
                if (asnNodeUserControlViewModel != null && lsnNodeUserControlViewModel != null && gwNodeUserControlViewModel != null)
                {
                    double sizevalue = 100;
                    // The rate is parsed from box.Text directly, while the "size" entry below is
                    // written from the ICON_Size property.
                    if (double.TryParse(box.Text, out sizevalue))
                    {
                        // Values below 1, including 0 and negatives, fall back to 100; typing 0
                        // shows the nodes at 100 percent.
                        if (sizevalue < 1)
                        {
                            sizevalue = 100;
                        }
                        // The ICON node is fetched only after a successful parse, so text that
                        // does not parse leaves the stored settings untouched.
                        Dictionary<string, object> icon_json = (Dictionary<string, object>)DictionaryExtensions.GetOrCreateNestedValue(_mainWindowViewModel.setting_json,
                                                                new string[] { "ICON" });
                        icon_size_rate = sizevalue / 100;
                        asnNodeUserControlViewModel.tt.Y = icon_size_rate * nodeScale * 12;
                        this.asnNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                        this.asnNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                        lsnNodeUserControlViewModel.tt.Y = icon_size_rate * nodeScale * 15;
                        lsnNodeUserControlViewModel.tt.X = icon_size_rate * nodeScale * 100;
                        this.lsnNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                        this.lsnNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                        this.gwNodeUserControlViewModel.sct.ScaleX = icon_size_rate * nodeScale;
                        this.gwNodeUserControlViewModel.sct.ScaleY = icon_size_rate * nodeScale;
                        if (icon_json.ContainsKey("big"))
                        {
                            icon_json["big"] = this.ICON_BIG;
                        }
                        if (icon_json.ContainsKey("middle"))
                        {
                            icon_json["middle"] = this.ICON_MIDDLE;
                        }
                        if (icon_json.ContainsKey("small"))
                        {
                            icon_json["small"] = this.ICON_SMALL;
                        }
                        if (icon_json.ContainsKey("custom"))
                        {
                            icon_json["custom"] = this.ICON_CUSTOM;
                        }
                        if (icon_json.ContainsKey("size"))
                        {
                            icon_json["size"] = this.ICON_Size;
                        }
                        // Same saving as the checkbox handler: the whole setting_json is
                        // serialized and saved on every text change that parses.
                        DictionaryExtensions.SetNestedValue(_mainWindowViewModel.setting_json,
                        new string[] { "ICON" }, icon_json);
                        Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                        Properties.Settings.Default.Save();
                    }
                }
            }
        }

        /// <summary>
        /// Each switch handler runs the same steps in this order: update the other pages'
        /// visibility, set the bound flag, write it under Local/UseSolution in setting_json, then
        /// serialize and save all settings.
        /// </summary>
        private void CmdMultiFireUISwitch_Checked()
        {
            Visible_MultiFireUI();
            Checked_MultiFireUISwitch = true;
            // The flag is stored at Local/UseSolution/UseMultiFireSolution, the same path the
            // constructor reads at start-up.
            DictionaryExtensions.SetNestedValue(_mainWindowViewModel.setting_json,
                                               new string[] { "Local", "UseSolution", "UseMultiFireSolution" },Checked_MultiFireUISwitch);


            Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Collapsed_MultiFireUI runs before Checked_MultiFireUISwitch is set to false here. Its
        /// check for hiding the shared fire-alarm tab sees whatever value the flag holds at that
        /// moment.
        /// </summary>
        private void CmdMultiFireUISwitch_Unchecked()
        {
            Collapsed_MultiFireUI();
            Checked_MultiFireUISwitch = false;
            DictionaryExtensions.SetNestedValue(_mainWindowViewModel.setting_json,
                                               new string[] { "Local", "UseSolution", "UseMultiFireSolution" }, Checked_MultiFireUISwitch);

            Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Same steps as the multi-fire handlers, storing the flag under UseHybridFireSolution.
        /// </summary>
        private void CmdHybridFireUISwitch_Checked()
        {
            Visible_HybridFireUI();
            Checked_HybridFireUISwitch = true;
            DictionaryExtensions.SetNestedValue(_mainWindowViewModel.setting_json,
                                               new string[] { "Local", "UseSolution", "UseHybridFireSolution" }, Checked_HybridFireUISwitch);


            Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// As with multi-fire, Collapsed_HybridFireUI reads the switch flags before this handler
        /// sets Checked_HybridFireUISwitch to false.
        /// </summary>
        private void CmdHybridFireUISwitch_Unchecked()
        {
            Collapsed_HybridFireUI();
            Checked_HybridFireUISwitch = false;
            DictionaryExtensions.SetNestedValue(_mainWindowViewModel.setting_json,
                                               new string[] { "Local", "UseSolution", "UseHybridFireSolution" }, Checked_HybridFireUISwitch);

            Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Same steps, stored under UseTagSolution; the tag alarm tab belongs to this switch alone.
        /// </summary>
        private void CmdTagUISwitch_Checked()
        {
            Visible_TagUI();
            Checked_TagUISwitch = true;
            DictionaryExtensions.SetNestedValue(_mainWindowViewModel.setting_json,
                                               new string[] { "Local", "UseSolution", "UseTagSolution" }, Checked_TagUISwitch);


            Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Hides the tag tab, grid and button without checking other switches, since none of them
        /// share these.
        /// </summary>
        private void CmdTagUISwitch_Unchecked()
        {
            Collapsed_TagUI();
            Checked_TagUISwitch = false;
            DictionaryExtensions.SetNestedValue(_mainWindowViewModel.setting_json,
                                               new string[] { "Local", "UseSolution", "UseTagSolution" }, Checked_TagUISwitch);

            Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Stored under UseAdditionSolution. This feature has no event-page tab, only a log-history
        /// grid and a dashboard button.
        /// </summary>
        private void CmdAdditionUISwitch_Checked()
        {
            Visible_AdditionUI();
            Checked_AdditionUISwitch = true;
            DictionaryExtensions.SetNestedValue(_mainWindowViewModel.setting_json,
                                               new string[] { "Local", "UseSolution", "UseAdditionSolution" }, Checked_AdditionUISwitch);


            Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
            Properties.Settings.Default.Save();
        }

        private void CmdAdditionUISwitch_Unchecked()
        {
            Collapsed_AdditionUI();
            Checked_AdditionUISwitch = false;
            DictionaryExtensions.SetNestedValue(_mainWindowViewModel.setting_json,
                                               new string[] { "Local", "UseSolution", "UseAdditionSolution" }, Checked_AdditionUISwitch);

            Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Shows the multi-fire grid and button, plus the event page's fire-alarm tab, which the
        /// hybrid-fire feature also uses.
        /// </summary>
        public void Visible_MultiFireUI()
        {
            //Event
            _mainWindowViewModel.eventPageViewModel.VISI_FireAlarmTab = Visibility.Visible;
            //LogHistory
            _mainWindowViewModel.logHistoryPageViewModel.VISI_MultiFireGrid = Visibility.Visible;
            //Dashboard
            _mainWindowViewModel.dashboardPageViewModel.VISI_MultiFireButton = Visibility.Visible;
        }

        /// <summary>
        /// Hides the multi-fire grid and button at once, but hides the shared fire-alarm tab only
        /// when both the multi-fire and hybrid-fire flags read false. This lets hybrid-fire keep
        /// the tab.
        /// </summary>
        public void Collapsed_MultiFireUI()
        {
            //LogHistory
            _mainWindowViewModel.logHistoryPageViewModel.VISI_MultiFireGrid = Visibility.Collapsed;
            //Dashboard
            _mainWindowViewModel.dashboardPageViewModel.VISI_MultiFireButton = Visibility.Collapsed;
            //Event
            if(!Checked_MultiFireUISwitch && !Checked_HybridFireUISwitch)
            {
                _mainWindowViewModel.eventPageViewModel.VISI_FireAlarmTab = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Mirror of Visible_MultiFireUI for the hybrid-fire grid and button, also showing the
        /// shared fire-alarm tab.
        /// </summary>
        public void Visible_HybridFireUI()
        {
            //Event
            _mainWindowViewModel.eventPageViewModel.VISI_FireAlarmTab = Visibility.Visible;
            //LogHistory
            _mainWindowViewModel.logHistoryPageViewModel.VISI_HybridFireGrid = Visibility.Visible;
            //Dashboard
            _mainWindowViewModel.dashboardPageViewModel.VISI_HybridFireButton = Visibility.Visible;
        }

        /// <summary>
        /// Mirror of Collapsed_MultiFireUI: the shared tab stays visible while either fire flag
        /// reads true.
        /// </summary>
        public void Collapsed_HybridFireUI()
        {
            //LogHistory
            _mainWindowViewModel.logHistoryPageViewModel.VISI_HybridFireGrid = Visibility.Collapsed;
            //Dashboard
            _mainWindowViewModel.dashboardPageViewModel.VISI_HybridFireButton = Visibility.Collapsed;
            //Event
            if (!Checked_MultiFireUISwitch && !Checked_HybridFireUISwitch)
            {
                _mainWindowViewModel.eventPageViewModel.VISI_FireAlarmTab = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The tag feature has its own event tab, so showing and hiding it need no check of the
        /// other switches.
        /// </summary>
        public void Visible_TagUI()
        {
            //Event
            _mainWindowViewModel.eventPageViewModel.VISI_TagAlarmTab = Visibility.Visible;
            //LogHistory
            _mainWindowViewModel.logHistoryPageViewModel.VISI_TagGrid = Visibility.Visible;
            //Dashboard
            _mainWindowViewModel.dashboardPageViewModel.VISI_TagButton = Visibility.Visible;
        }

        public void Collapsed_TagUI()
        {
            //Event
            _mainWindowViewModel.eventPageViewModel.VISI_TagAlarmTab = Visibility.Collapsed;
            //LogHistory
            _mainWindowViewModel.logHistoryPageViewModel.VISI_TagGrid = Visibility.Collapsed;
            //Dashboard
            _mainWindowViewModel.dashboardPageViewModel.VISI_TagButton = Visibility.Collapsed;
        }

        /// <summary>
        /// The addition feature changes only the log-history grid and the dashboard button.
        /// </summary>
        public void Visible_AdditionUI()
        {
            //LogHistory
            _mainWindowViewModel.logHistoryPageViewModel.VISI_AdditionGrid = Visibility.Visible;
            //Dashboard
            _mainWindowViewModel.dashboardPageViewModel.VISI_AdditionButton = Visibility.Visible;
        }

        public void Collapsed_AdditionUI()
        {
            //LogHistory
            _mainWindowViewModel.logHistoryPageViewModel.VISI_AdditionGrid = Visibility.Collapsed;
            //Dashboard
            _mainWindowViewModel.dashboardPageViewModel.VISI_AdditionButton = Visibility.Collapsed;
        }

    }
}
