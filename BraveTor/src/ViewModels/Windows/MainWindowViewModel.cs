/*
 * Holds the main window's state and wiring. The constructor builds the login page, the settings
 * pages and the main pages, passes this instance to most of their view models, and hooks XAML
 * elements that registered themselves in a static lookup through the MainWindowEvent attached
 * property, so those elements must exist before construction. After the window loads, it applies
 * the UI feature switches and loads device counts, and after the navigation view loads, a loop
 * refreshes counts, the event list and the home page about every three seconds. A 20-second timer
 * tick sends a packet through the TCP client and, for level 1 users, measures idle time against
 * LastActivityTime to warn and then shut down. The user's level picks the admin, site or building
 * scope of the single-instance popup windows, and a print command renders the window into a
 * landscape PDF.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Media;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Wpf.Ui;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using BraveTor.Views.Pages;
using BraveTor.Resources;
using BraveTor.Commons;
using BraveTor.Views.Windows;
using BraveTor.Models;
using BraveTor.ViewModels.UserControls;
using Path = System.IO.Path;
using Blank = BraveTor.Views.Pages.Blank;
using BraveTor.Views.Pages.Settings;
using BraveTor.ViewModels.Pages.Settings;
using BraveTor.Views.Pages.DataAnalyses;
using BraveTor.ViewModels.Pages.DataAnalyses;
using BraveTor.ViewModels.Pages;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Connections;

namespace BraveTor.ViewModels.Windows
{
    /// <summary>
    /// Central view model for the main window; pages, settings pages, popup windows and the TCP
    /// client receive this instance so they can read the current user, the shared counters and the
    /// other pages through it.
    /// </summary>
    public class MainWindowViewModel : NotifyPropertyChanged
    {
        // 시작 페이지
        private Page _FramePage;
        /// <summary>
        /// Backing field for the page hosted in the login frame; the constructor fills it with a
        /// LoginPage bound to a LoginPageViewModel.
        /// </summary>
        private Page _LoginFramePage;
        /// <summary>
        /// Backing field for the login frame's visibility; its setter raises PropertyChanged only
        /// when the value actually changes.
        /// </summary>
        private System.Windows.Visibility _LoginFrameVisibility;
        /// <summary>
        /// Backing field for eventPopup, which _frame_Navigating turns on for the home and data
        /// analysis pages and off for log, search and settings pages.
        /// </summary>
        private bool _eventPopup;
        /// <summary>
        /// Backing field for eventFramePage; the setter raises PropertyChanged on every assignment,
        /// even when the same page is set again.
        /// </summary>
        private Page _eventFramePage;

        /// <summary>
        /// Device totals per device family; all counter fields below are refreshed together from
        /// the first row returned by GetDeviceStatusData.
        /// </summary>
        private int _TOTAL_4IN1;
        private int _TOTAL_HYBRID;

        private int _TOTAL_TAG;
        private int _TOTAL_ASN403;

        /// <summary>
        /// Per-family counts of devices in the normal state, filled from the same status row as the
        /// totals.
        /// </summary>
        private int _NORMAL_4IN1;
        private int _NORMAL_HYBRID;
        private int _NORMAL_TAG;
        private int _NORMAL_ASN403;

        /// <summary>
        /// Per-family counts in the drop state, read by the device cards that CmdDeviceStatusList
        /// maps to the "Drop" list type.
        /// </summary>
        private int _DROP_4IN1;
        private int _DROP_HYBRID;
        private int _DROP_TAG;
        private int _DROP_ASN403;

        /// <summary>
        /// Per-family alarm counts; 4-in-1 devices also carry a separate control count in the next
        /// field, which no other family has.
        /// </summary>
        private int _EMER_4IN1;
        private int _CONTROL_4IN1;
        private int _EMER_HYBRID;
        private int _EMER_TAG;
        private int _EMER_ASN403;

        /// <summary>
        /// Logged-in user; level, site and building from this object choose the query scope of
        /// GetDeviceStatusData and of every popup window, and GetDeviceStatusData does nothing
        /// while it is null.
        /// </summary>
        private UserDataObject _user;

        /// <summary>
        /// Fire alarms that were current when sound was switched off; SoundOff_Click assigns the
        /// event page's alarm_fire dictionary here, so both names then point at the same dictionary
        /// object.
        /// </summary>
        public Dictionary<uint, AlarmJoinDataObject> soundoff_fire = new Dictionary<uint, AlarmJoinDataObject>();
        /// <summary>
        /// Tag alarms recorded the same way from the event page's alarm_tag dictionary when sound
        /// is switched off.
        /// </summary>
        public Dictionary<uint, AlarmJoinDataObject> soundoff_tag = new Dictionary<uint, AlarmJoinDataObject>();

        private List<DeviceStatusDataObject> deviceStatusDataList = new List<DeviceStatusDataObject>();

        /// <summary>
        /// Backing field for soundPlayerRun; SoundOff_Click clears it after stopping the player.
        /// </summary>
        private bool _soundPlayerRun = false;

        /// <summary>
        /// Backing field for AUTO_LOGIN, whose value CmdAutoLogin writes into the settings JSON.
        /// </summary>
        private bool _AUTO_LOGIN;

        /// <summary>
        /// Owning window; assigned in the constructor after the settings pages are built, so view
        /// models created before that assignment cannot read it through this instance.
        /// </summary>
        internal MainWindow _mainWindow;        // 메인윈도우
        /// <summary>
        /// Services handed in by the window's constructor; only the snackbar service is public so
        /// other view models can reach it.
        /// </summary>
        private INavigationService _navigationService; // 네비게이션
        private IThemeService _themeService;           // 테마 선택
        private ITaskBarService _taskBarService;       // 작업표시줄
        public ISnackbarService _snackbarService;      // 스낵바
        private IContentDialogService _contentDialogService; // 콘텐츠다이얼로드

        internal bool log_in_confirm = false;

        /// <summary>
        /// 메인 윈도우 네비게이션 뷰
        /// </summary>
        internal Wpf.Ui.Controls.NavigationView _rootNavigation;

        /// <summary>
        /// 전체 프레임
        /// </summary>
        private Frame _frame;

        /// <summary>
        /// 비동기 통신 Client
        /// </summary>
        public AsynchronousClient TcpAsyncClient;

        /// <summary>
        /// Setting Json File
        /// </summary>
        internal Dictionary<string, object> setting_json;

        /// <summary>
        /// Event Page
        /// </summary>
        internal EventPage eventPage;

        /// <summary>
        /// Setting Page
        /// </summary>
        internal SettingsPage settingsPage;

        /// <summary>
        /// Log History Page
        /// </summary>
        internal LogHistoryPage logHistoryPage;

        /// <summary>
        /// Device Search Page
        /// </summary>
        internal DeviceSearchPage deviceSearchPage;

        /// <summary>
        /// Data Analysis Page
        /// </summary>
        internal DataAnalysisPage dataAnalysisPage;

        /// <summary>
        /// Dashboard Page
        /// </summary>
        internal DashboardPage dashboardPage;

        /// <summary>
        /// Home Page Total
        /// </summary>
        internal HomePage_Total homePage_Total;

        internal DashboardPageViewModel dashboardPageViewModel;

        /// <summary>
        /// Replaced with a fresh instance each time Navi_Click switches back to the home page, so
        /// code holding an older reference sees a view model that is no longer the page's
        /// DataContext.
        /// </summary>
        internal HomePageViewModel_Total homePageViewModel_Total;

        internal EventPageViewModel eventPageViewModel;

        internal LogHistoryPageViewModel logHistoryPageViewModel;

        internal DeviceSearchPageViewModel deviceSearchPageViewModel;

        internal DataAnalysisPageViewModel dataAnalysisPageViewModel;

        internal SettingsPageViewModel settingsPageViewModel;

        /// <summary>
        /// User settings page; its view model is set as DataContext but not kept in a field.
        /// </summary>
        internal SettingPage_User settingPage_User;

        // Default Setting
        internal SettingPage_Conn settingPage_Conn;
        /// <summary>
        /// Settings pages whose view models are kept; the UI one is read on window load to show or
        /// collapse feature areas, and the Local one is checked in SoundOff_Click.
        /// </summary>
        internal SettingPage_Local settingPage_Local;
        internal SettingPageViewModel_Local settingPageViewModel_Local;
        internal SettingPage_UI settingPage_UI;
        internal SettingPageViewModel_UI settingPageViewModel_UI;
        internal SettingPage_Zone settingPage_Zone;
        internal SettingPageViewModel_Zone settingPageViewModel_Zone;
        internal SettingPage_SiteAlarm settingPage_SiteAlarm;
        internal SettingPageViewModel_SiteAlarm settingPageViewModel_SiteAlarm;

        // 다중화재알림
        internal SettingMultiFire_Device settingMultiFire_Device; // 등록장치
        /// <summary>
        /// Each settings page is created once in the constructor and reused; _frame_Navigating
        /// recognises these types to switch the root navigation to the settings placeholder.
        /// </summary>
        internal SettingMultiFire_Schedule settingMultiFire_Schedule; // 스케줄
        internal SettingMultiFire_Control settingMultiFire_Control; // 제어

        // 소방하이브리드 네비
        internal SettingHybridFire_Device settingHybridFire_Device; // 등록장치
        /// <summary>
        /// Hybrid fire settings pages, built once with view models that receive this instance.
        /// </summary>
        internal SettingHybridFire_Schedule settingHybridFire_Schedule; // 스케줄

        // 위치태그
        internal SettingTag_Device settingTag_Device; // 등록장치
        /// <summary>
        /// Location tag settings pages; apart from the device page, their view models also receive
        /// the page itself.
        /// </summary>
        internal SettingTag_Employee settingTag_Employee; // 직원
        internal SettingTag_Visitor settingTag_Visitor; // 방문자
        internal SettingTag_Company settingTag_Company; // 업체
        internal SettingTag_ZoneLevel settingTag_ZoneLevel; // 구역단계
        internal SettingTag_VisitorTagMapping settingTag_VisitorTagMapping; // 방문자 태그 매핑

        // 부가설비
        internal SettingAddition_Device settingAddition_Device; // 등록장치

        // CCTV연동
        internal SettingCCTV_Device settingCCTV_Device; // 등록장치
        /// <summary>
        /// CCTV mapping page; its view model gets only this instance, unlike the CCTV device
        /// page's.
        /// </summary>
        internal SettingCCTV_DeviceMapping settingCCTV_DeviceMapping; // 장치 매핑

        // 프로그램 정보
        internal SettingInfomation_BraveTor settingInfomation_BraveTor; // BraveTor




        // 전체 사용자 이력 창
        internal TagUserListWindow tagUserListWindow;
        /// <summary>
        /// Popup window and view model pair; the window field is set to null in the window's Closed
        /// handler, which is how the open method knows whether a window is still up.
        /// </summary>
        internal TagUserListWindowViewModel tagUserListWindowViewModel;

        // 각 기기 목록 창
        internal DeviceListWindow deviceListWindow;
        /// <summary>
        /// Device list popup pair, built by openDeviceListWindow for a device family and state
        /// chosen in CmdDeviceStatusList.
        /// </summary>
        internal DeviceListWindowViewModel deviceListWindowViewModel;

        // 세션 정보 수정 창
        internal UserEditWindow userEditWindow;
        /// <summary>
        /// User edit popup pair, built by CmdLoginUserEdit with the current user and a numeric
        /// parameter.
        /// </summary>
        internal UserEditWindowViewModel userEditWindowViewModel;

        // 저배터리 기기
        internal LowBatteryDeviceWindow lowBatteryDeviceWindow;
        /// <summary>
        /// Low battery popup pair, scoped by user level in openLowBatteryDeviceListWindow.
        /// </summary>
        internal LowBatteryDeviceWindowViewModel lowBatteryDeviceWindowViewModel;

        // 점검예정 목록 창
        internal MaintenanceListWindow maintenanceListWindow;
        /// <summary>
        /// Maintenance popup pair; its view model receives the whole user object instead of a
        /// scope.
        /// </summary>
        internal MaintenanceListWindowViewModel maintenanceListWindowViewModel;

        // 스케줄 디바이스 리스트 창
        internal ScheduleDeviceListWindow scheduleDeviceListWindow;
        /// <summary>
        /// Schedule device popup pair, scoped by user level like the low battery window.
        /// </summary>
        internal ScheduleDeviceListWindowViewModel scheduleDeviceListWindowViewModel;

        // 제어 디바이스 리스트 창
        internal ControlDeviceListWindow controlDeviceListWindow;
        /// <summary>
        /// Control device popup pair, built with the same level-to-scope mapping as the schedule
        /// window.
        /// </summary>
        internal ControlDeviceListWindowViewModel controlDeviceListWindowViewModel;

        // 화재 대피 창
        internal EvacuationTrainingWindow evacuationTrainingWindow;
        /// <summary>
        /// Evacuation popup pair, which openEvacuationTrainingWindow builds only for level 2 users.
        /// </summary>
        internal EvacuationTrainingWindowViewModel evacuationTrainingWindowViewModel;

        /// <summary>
        /// Idle warning window; ShowLogoutWarning replaces it with a new instance each time it
        /// runs.
        /// </summary>
        private SessionTimeOutWindow? sessionTimeOutWindow;

        /// <summary>
        /// Starting size for a zoom and pan control, taken from the screen work area in the
        /// constructor; for example a 1920×1040 work area gives 1590 wide and 990 high.
        /// </summary>
        internal double initialZoomAndPanControlWidth;
        internal double initialZoomAndPanControlHeight;

        // 20초마다 서버로 요청 패킷 전송
        public System.Windows.Threading.DispatcherTimer mTimer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Time of the last mouse or key press in the window; the timer tick subtracts it from now
        /// to get idle time.
        /// </summary>
        internal DateTime LastActivityTime = DateTime.Now;

        /// <summary>
        /// Pause between the end of one background refresh and the start of the next.
        /// </summary>
        private readonly TimeSpan _interval = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Its token is what ends the periodic loop in RunPeriodicTaskAsync, both at the loop check
        /// and by cancelling the pending delay.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        internal AlarmConfirmWindow alarmConfirmWindow;

        /// <summary>
        /// 소리 발생부분
        /// </summary>
        public SoundPlayer soundPlayer;

        /// <summary>
        /// 경고창 체크 변수
        /// </summary>
        internal bool isWarningShown = false;

        /// <summary>
        /// Query helper used by GetDeviceStatusData to read the device counts for the user's scope.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();

        /// <summary>
        /// Application base directory, read once when the type is first used.
        /// </summary>
        public static string _baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
        public static string _baseImageUrl = "http://203.0.113.10:8071/map_img/";

        /// <summary>
        /// Opacity of the navigation view as a string, starting at "0"; the setter notifies only on
        /// change.
        /// </summary>
        public string NavigationViewOpacity
        {
            get => _NavigationViewOpacity;
            set
            {
                if (_NavigationViewOpacity != value)
                {
                    _NavigationViewOpacity = value;
                    OnPropertyChanged(nameof(NavigationViewOpacity));
                }
            }
        }
        private string _NavigationViewOpacity = "0";

        /// <summary>
        /// Page shown in the main content frame; Navi_Click sets it, and the background loop does
        /// no work while it is null and refreshes the home view only while it is a HomePage_Total.
        /// </summary>
        public Page FramePage
        {
            get => _FramePage;
            set
            {
                if (_FramePage != value)
                {
                    _FramePage = value;
                    OnPropertyChanged(nameof(FramePage));
                }
            }
        }

        /// <summary>
        /// Page shown in the login frame; notifies only when a different page is assigned.
        /// </summary>
        public Page LoginFramePage
        {
            get => _LoginFramePage;
            set
            {
                if (_LoginFramePage != value)
                {
                    _LoginFramePage = value;
                    OnPropertyChanged(nameof(LoginFramePage));
                }
            }
        }

        /// <summary>
        /// Visibility of the login frame; notifies only on change.
        /// </summary>
        public System.Windows.Visibility LoginFrameVisibility
        {
            get => _LoginFrameVisibility;
            set
            {
                if (_LoginFrameVisibility != value)
                {
                    _LoginFrameVisibility = value;
                    OnPropertyChanged(nameof(LoginFrameVisibility));
                }
            }
        }

        /// <summary>
        /// Whether the login area takes input; unlike the properties above, this setter notifies on
        /// every assignment.
        /// </summary>
        public bool LoginHitTestVisible
        {
            get => _LoginHitTestVisible;
            set
            {
                _LoginHitTestVisible = value;
                OnPropertyChanged(nameof(LoginHitTestVisible));
            }
        }
        private bool _LoginHitTestVisible = true;

        /// <summary>
        /// Whether the event popup is shown; set by the navigation handler depending on the target
        /// page type.
        /// </summary>
        public bool eventPopup
        {
            get => _eventPopup;
            set {
                _eventPopup = value;
                OnPropertyChanged(nameof(eventPopup));
            }
        }

        /// <summary>
        /// Page hosted in the event popup frame; notifies on every assignment.
        /// </summary>
        public Page eventFramePage
        {
            get => _eventFramePage;
            set { 
                _eventFramePage = value;
                OnPropertyChanged(nameof(eventFramePage));
            }
        }

        /// <summary>
        /// 전체 4in1 장치 개수
        /// </summary>
        public int TOTAL_4IN1 {
            get => _TOTAL_4IN1;
            set {
                // Counter setters notify on every assignment, so bindings are refreshed on each
                // poll even when the count has not changed.
                _TOTAL_4IN1 = value;
                OnPropertyChanged(nameof(TOTAL_4IN1));
            }
        }

        /// <summary>
        /// 전체 Hybrid 장치 개수
        /// </summary>
        public int TOTAL_HYBRID
        {
            get => _TOTAL_HYBRID;
            set
            {
                _TOTAL_HYBRID = value;
                OnPropertyChanged(nameof(TOTAL_HYBRID));
            }
        }

        /// <summary>
        /// 전체 Tag 장치 개수
        /// </summary>
        public int TOTAL_TAG
        {
            get => _TOTAL_TAG;
            set
            {
                _TOTAL_TAG = value;
                OnPropertyChanged(nameof(TOTAL_TAG));
            }
        }

        /// <summary>
        /// 전체 ASN403 장치 개수
        /// </summary>
        public int TOTAL_ASN403
        {
            get => _TOTAL_ASN403;
            set
            {
                _TOTAL_ASN403 = value;
                OnPropertyChanged(nameof(TOTAL_ASN403));
            }
        }


        /// <summary>
        /// 정상 4in1 장치 개수
        /// </summary>
        public int NORMAL_4IN1 {
            get => _NORMAL_4IN1;
            set {
                // Same notify-on-every-set pattern as the totals; the value comes from the
                // normal_4in1 column.
                _NORMAL_4IN1 = value;
                OnPropertyChanged(nameof(NORMAL_4IN1));
            }
        }

        /// <summary>
        /// 정상 Hybrid 장치 개수
        /// </summary>
        public int NORMAL_HYBRID
        {
            get => _NORMAL_HYBRID;
            set
            {
                _NORMAL_HYBRID = value;
                OnPropertyChanged(nameof(NORMAL_HYBRID));
            }
        }

        /// <summary>
        /// 정상 Tagg 장치 개수
        /// </summary>
        public int NORMAL_TAG
        {
            get => _NORMAL_TAG;
            set
            {
                _NORMAL_TAG = value;
                OnPropertyChanged(nameof(NORMAL_TAG));
            }
        }

        /// <summary>
        /// 정상 ASN403 장치 개수
        /// </summary>
        public int NORMAL_ASN403
        {
            get => _NORMAL_ASN403;
            set
            {
                _NORMAL_ASN403 = value;
                OnPropertyChanged(nameof(NORMAL_ASN403));
            }
        }

        /// <summary>
        /// 낙하방지 4in1 장치 개수
        /// </summary>
        public int DROP_4IN1 {
            get => _DROP_4IN1;
            set {
                // Set from the drop_4in1 column of the status row.
                _DROP_4IN1 = value;
                OnPropertyChanged(nameof(DROP_4IN1));
            }
        }

        /// <summary>
        /// 낙하방지 Hybrid 장치 개수
        /// </summary>
        public int DROP_HYBRID
        {
            get => _DROP_HYBRID;
            set
            {
                _DROP_HYBRID = value;
                OnPropertyChanged(nameof(DROP_HYBRID));
            }
        }

        /// <summary>
        /// 낙하방지 Tag 장치 개수
        /// </summary>
        public int DROP_TAG
        {
            get => _DROP_TAG;
            set
            {
                _DROP_TAG = value;
                OnPropertyChanged(nameof(DROP_TAG));
            }
        }

        /// <summary>
        /// 낙하방지 ASN403 장치 개수
        /// </summary>
        public int DROP_ASN403
        {
            get => _DROP_ASN403;
            set
            {
                _DROP_ASN403 = value;
                OnPropertyChanged(nameof(DROP_ASN403));
            }
        }

        /// <summary>
        /// 화재 4in1 장치 개수
        /// </summary>
        public int EMER_4IN1 {
            get => _EMER_4IN1;
            set {
                // Set from the emer_4in1 column; CmdDeviceStatusList opens the matching list with
                // the "Alarm" type.
                _EMER_4IN1 = value;
                OnPropertyChanged(nameof(EMER_4IN1));
            }
        }

        /// <summary>
        /// 제어 4in1 장치 개수
        /// </summary>
        public int CONTROL_4IN1
        {
            get => _CONTROL_4IN1;
            set
            {
                // Set from control_4in1; no other device family has a control count.
                _CONTROL_4IN1 = value;
                OnPropertyChanged(nameof(CONTROL_4IN1));
            }
        }

        /// <summary>
        /// 화재 Hybrid 장치 개수
        /// </summary>
        public int EMER_HYBRID
        {
            get => _EMER_HYBRID;
            set
            {
                _EMER_HYBRID = value;
                OnPropertyChanged(nameof(EMER_HYBRID));
            }
        }

        /// <summary>
        /// 화재 Tag 장치 개수
        /// </summary>
        public int EMER_TAG
        {
            get => _EMER_TAG;
            set
            {
                _EMER_TAG = value;
                OnPropertyChanged(nameof(EMER_TAG));
            }
        }

        /// <summary>
        /// 화재 ASN403 장치 개수
        /// </summary>
        public int EMER_ASN403
        {
            get => _EMER_ASN403;
            set
            {
                _EMER_ASN403 = value;
                OnPropertyChanged(nameof(EMER_ASN403));
            }
        }

        /// <summary>
        /// 유저정보 객체
        /// </summary>
        public UserDataObject user
        {
            // Read by the popup openers and the status query; assigning it raises PropertyChanged
            // every time.
            get { return _user; }
            set { _user = value; OnPropertyChanged(nameof(user)); }
        }

        /// <summary>
        /// 소리 출력 끄는 변수
        /// </summary>
        public bool soundPlayerRun
        {
            // True while an alarm sound is playing; SoundOff_Click sets it to false after stopping
            // the player.
            get { return _soundPlayerRun; }
            set { _soundPlayerRun = value; OnPropertyChanged(nameof(soundPlayerRun)); }
        }

        /// <summary>
        /// 경보창 찾기
        /// </summary>
        private static Dictionary<string, FrameworkElement> _eventDic = new Dictionary<string, FrameworkElement>();

        /// <summary>
        /// 자동로그인 변수
        /// </summary>
        public bool AUTO_LOGIN
        {
            // Notifies only on change; CmdAutoLogin persists the current value.
            get => _AUTO_LOGIN;
            set
            {
                if (_AUTO_LOGIN != value)
                {
                    _AUTO_LOGIN = value;
                    OnPropertyChanged(nameof(AUTO_LOGIN));
                }
            }
        }

        /// <summary>
        /// 세션 정보 클릭했을 때 커맨드
        /// </summary>
        public ICommand LoginUserEditCommand { get; set; }

        /// <summary>
        /// 자동로그인 체크 클릭했을 때 커맨드
        /// </summary>
        public ICommand AutoLoginCommand { get; set; }

        /// <summary>
        /// 내 기기 클릭했을 때 커맨드
        /// </summary>
        public ICommand DeviceStatusCommand { get; set; }

        /// <summary>
        /// Takes a numeric string index from the view; Navi_Click maps 0 to 9 to pages or popup
        /// windows.
        /// </summary>
        public ICommand Navi_Click_Command { get; set; }

        /// <summary>
        /// Stops the alarm sound and remembers the current alarms as silenced.
        /// </summary>
        public ICommand SoundOff_Click_Command { get; set; }

        /// <summary>
        /// Renders the window to a PDF in the temp folder and opens it.
        /// </summary>
        public ICommand Print_Click_Command { get; set; }

        /// <summary>
        /// Receives the frame and the key event so arrow and back keys can be swallowed while a
        /// frame has focus.
        /// </summary>
        public ICommand ModelFrame_PreviewKeyDown_Command { get; } // 커맨드

        /// <summary>
        /// attached ddp 설정
        /// </summary>
        public static readonly System.Windows.DependencyProperty eventProperty =
            System.Windows.DependencyProperty.RegisterAttached("MainWindowEvent", // name 
                typeof(String), // valueType
                typeof(System.Windows.FrameworkElement)//owner
                , new PropertyMetadata(null//defaultVlaue
                , new PropertyChangedCallback(OnEventChanged))); // changedCallBack
        /// <summary>
        /// attached ddp 설정 이벤트 발생
        /// </summary>
        /// <param name="dependency"></param>
        /// <param name="eventArgs"></param>
        private static void OnEventChanged(DependencyObject dependency, DependencyPropertyChangedEventArgs eventArgs)
        {
            // Runs when an element gets a MainWindowEvent value in XAML; the value is the lookup
            // name and the element itself is stored under it.
            string name = (string)dependency.GetValue(eventProperty);
            var element = (System.Windows.FrameworkElement)dependency;
            // The first element registered under a name is kept and later ones with the same name
            // are ignored; the dictionary is static, so registrations are shared by all instances.
            if (!_eventDic.ContainsKey(name))
            {
                _eventDic.Add(name, element);
            }
        }
        /// <summary>
        /// Getter that WPF's attached property naming convention needs so XAML can read
        /// MainWindowEvent.
        /// </summary>
        public static string GetMainWindowEvent(System.Windows.DependencyObject dependency)
        {
            return (string)dependency.GetValue(eventProperty);
        }
        /// <summary>
        /// Setter that lets XAML assign MainWindowEvent, which in turn triggers OnEventChanged.
        /// </summary>
        public static void SetMainWindowEvent(System.Windows.DependencyObject dependency, string value)
        {
            dependency.SetValue(eventProperty, value);
        }



        /// <summary>
        /// Builds the pages and commands, stores the services, hooks the registered elements and
        /// subscribes to window events; nothing here queries the server.
        /// </summary>
        public MainWindowViewModel(MainWindow mainWindow, INavigationService navigationService, IThemeService themeService, ITaskBarService taskBarService, ISnackbarService snackbarService, IContentDialogService contentDialogService)
        {
            // Created first so that pages built afterwards can already reach the client through
            // this instance.
            TcpAsyncClient = new AsynchronousClient(this);

            // Leaves 330 units of the work area width and 50 of its height for surrounding chrome;
            // for example a 1366×728 work area gives 1036 by 678.
            initialZoomAndPanControlWidth = System.Windows.SystemParameters.WorkArea.Width - 330;
            initialZoomAndPanControlHeight = System.Windows.SystemParameters.WorkArea.Height - 50; // 50은 창 제목 표시줄의 높이를 의미합니다.

            // 로그인
            LoginPage loginPage = new LoginPage();
            // The login view model receives this instance and its page, and the page becomes the
            // login frame content.
            loginPage.DataContext = new LoginPageViewModel(this, loginPage);
            LoginFramePage = loginPage;

            // 기본 설정
            settingPage_Conn = new SettingPage_Conn();
            // Connection settings page; its view model is not stored in a field.
            settingPage_Conn.DataContext = new SettingPageViewModel_Conn(this, settingPage_Conn);

            settingPage_Local = new SettingPage_Local();
            settingPageViewModel_Local = new SettingPageViewModel_Local(this, settingPage_Local);
            settingPage_Local.DataContext = settingPageViewModel_Local;

            settingPage_UI = new SettingPage_UI();
            settingPageViewModel_UI = new SettingPageViewModel_UI(this, settingPage_UI);
            settingPage_UI.DataContext = settingPageViewModel_UI;

            settingPage_Zone = new SettingPage_Zone();
            settingPageViewModel_Zone = new SettingPageViewModel_Zone(this, settingPage_Zone);
            settingPage_Zone.DataContext = settingPageViewModel_Zone;

            settingPage_SiteAlarm = new SettingPage_SiteAlarm();
            settingPageViewModel_SiteAlarm = new SettingPageViewModel_SiteAlarm(this, settingPage_SiteAlarm);
            settingPage_SiteAlarm.DataContext = settingPageViewModel_SiteAlarm;

            settingPage_User = new SettingPage_User();
            settingPage_User.DataContext = new SettingPageViewModel_User(this);

            // 다중화재 설정 네비
            settingMultiFire_Device = new SettingMultiFire_Device();
            // Multi-fire settings pages, each bound to a view model that only receives this
            // instance.
            settingMultiFire_Device.DataContext = new SettingMultiFireViewModel_Device(this);
            settingMultiFire_Schedule = new SettingMultiFire_Schedule();
            settingMultiFire_Schedule.DataContext = new SettingMultiFireViewModel_Schedule(this);
            settingMultiFire_Control = new SettingMultiFire_Control();
            settingMultiFire_Control.DataContext = new SettingMultiFireViewModel_Control(this);

            // 소방하이브리드 설정 네비
            settingHybridFire_Device = new SettingHybridFire_Device();
            // Hybrid fire settings pages, built the same way as the multi-fire ones.
            settingHybridFire_Device.DataContext = new SettingHybridFireViewModel_Device(this);
            settingHybridFire_Schedule = new SettingHybridFire_Schedule();
            settingHybridFire_Schedule.DataContext = new SettingHybridFireViewModel_Schedule(this);

            // 위치태그 설정 네비
            settingTag_Device = new SettingTag_Device();
            // Tag settings pages; they are created before the services and the window are stored a
            // few steps below.
            settingTag_Device.DataContext = new SettingTagViewModel_Device(this);
            settingTag_Employee = new SettingTag_Employee();
            settingTag_Employee.DataContext = new SettingTagViewModel_Employee(this, settingTag_Employee);
            settingTag_Company = new SettingTag_Company();
            settingTag_Company.DataContext = new SettingTagViewModel_Company(this, settingTag_Company);
            settingTag_Visitor = new SettingTag_Visitor();
            settingTag_Visitor.DataContext = new SettingTagViewModel_Visitor(this, settingTag_Visitor);
            settingTag_ZoneLevel = new SettingTag_ZoneLevel();
            settingTag_ZoneLevel.DataContext = new SettingTagViewModel_ZoneLevel(this, settingTag_ZoneLevel);
            settingTag_VisitorTagMapping = new SettingTag_VisitorTagMapping();
            settingTag_VisitorTagMapping.DataContext = new SettingTagViewModel_VisitorTagMapping(this, settingTag_VisitorTagMapping);

            // 부가설비 설정 네비
            settingAddition_Device = new SettingAddition_Device();
            // Additional equipment settings page with a view model that receives this instance.
            settingAddition_Device.DataContext = new SettingAdditionViewModel_Device(this);

            // CCTV연동 설정 네비
            settingCCTV_Device = new SettingCCTV_Device();
            // CCTV device settings page; its view model also receives the page.
            settingCCTV_Device.DataContext = new SettingCCTVViewModel_Device(this, settingCCTV_Device);
            settingCCTV_DeviceMapping = new SettingCCTV_DeviceMapping();
            settingCCTV_DeviceMapping.DataContext = new SettingCCTVViewModel_DeviceMapping(this);

            // 프로그램 정보 네비
            settingInfomation_BraveTor = new SettingInfomation_BraveTor();
            // Program information page with a view model that receives this instance.
            settingInfomation_BraveTor.DataContext = new SettingInfomationViewModel_BraveTor(this);

            // Wires the bindable commands; commands taking an object or string parameter receive
            // the value of the view's CommandParameter.
            Print_Click_Command = new RelayCommand(CmdPrintScreen);
            LoginUserEditCommand = new RelayCommand<object>(CmdLoginUserEdit);
            AutoLoginCommand = new RelayCommand(CmdAutoLogin);
            DeviceStatusCommand = new RelayCommand<object>(CmdDeviceStatusList);
            Navi_Click_Command = new RelayCommand<string>(param => Navi_Click(param));
            SoundOff_Click_Command = new RelayCommand(() => SoundOff_Click());
            // The two-argument relay command passes the frame and its key event to
            // ModalFrame_PreviewKeyDown.
            ModelFrame_PreviewKeyDown_Command = new RelayCommand<Frame, System.Windows.Input.KeyEventArgs>(ModalFrame_PreviewKeyDown);

            // Stored only after the settings pages are built, so their view model constructors see
            // _mainWindow and the services as null if they read them through this instance.
            _mainWindow = mainWindow;
            _navigationService = navigationService;
            _themeService = themeService;
            _taskBarService = taskBarService;
            _snackbarService = snackbarService;
            _contentDialogService = contentDialogService;

            // Looks up elements that XAML registered before this constructor ran; any missing name
            // just leaves its handler unhooked, and without the navigation view the periodic
            // refresh never starts.
            if (_eventDic != null)
            {
                if (_eventDic.ContainsKey("RootNavigation_Event"))
                {
                    _rootNavigation = (Wpf.Ui.Controls.NavigationView)_eventDic["RootNavigation_Event"];
                    // The Loaded handler starts the background refresh loop once the navigation
                    // view is on screen.
                    _rootNavigation.Loaded += _rootNavigation_Loaded;
                }
                if (_eventDic.ContainsKey("Frame_Event"))
                {
                    _frame = (Frame)_eventDic["Frame_Event"];
                    // Navigating switches placeholders and the popup before the page changes;
                    // Navigated checks memory afterwards.
                    _frame.Navigating += _frame_Navigating;
                    _frame.Navigated += _frame_Navigated;
                }

                // Tray menu item that restores the window.
                if (_eventDic.ContainsKey("OpenMenuItem_Event"))
                {
                    ((Wpf.Ui.Controls.MenuItem)_eventDic["OpenMenuItem_Event"]).Click += OpenMenuItem_Click;
                }

                // Tray menu item that shuts the application down.
                if (_eventDic.ContainsKey("CloseMenuItem_Event"))
                {
                    ((Wpf.Ui.Controls.MenuItem)_eventDic["CloseMenuItem_Event"]).Click += CloseMenuItem_Click;
                }
            }

            // Main pages are created after _mainWindow is stored because their view models take
            // the window as an argument.
            logHistoryPage = new LogHistoryPage();
            logHistoryPageViewModel = new LogHistoryPageViewModel(logHistoryPage, _mainWindow, this);
            logHistoryPage.DataContext = logHistoryPageViewModel;

            deviceSearchPage = new DeviceSearchPage();
            deviceSearchPageViewModel = new DeviceSearchPageViewModel(deviceSearchPage, _mainWindow, this);
            deviceSearchPage.DataContext = deviceSearchPageViewModel;

            dataAnalysisPage = new DataAnalysisPage();
            dataAnalysisPageViewModel = new DataAnalysisPageViewModel(dataAnalysisPage, _mainWindow, this);
            dataAnalysisPage.DataContext = dataAnalysisPageViewModel;

            settingsPage = new SettingsPage();
            settingsPageViewModel = new SettingsPageViewModel(settingsPage, _mainWindow, this);
            settingsPage.DataContext = settingsPageViewModel;

            dashboardPage = new DashboardPage();
            // Dashboard view model takes this instance first and the page second, the reverse of
            // the pages above.
            dashboardPageViewModel = new DashboardPageViewModel(this, dashboardPage);
            dashboardPage.DataContext = dashboardPageViewModel;

            homePage_Total = new HomePage_Total();
            homePageViewModel_Total = new HomePageViewModel_Total(homePage_Total, _mainWindow, this);
            homePage_Total.DataContext = homePageViewModel_Total;

            eventPage = new EventPage();
            // Event page view model; its alarm dictionaries are what SoundOff_Click copies into
            // the soundoff fields.
            eventPageViewModel = new EventPageViewModel(this, eventPage);
            eventPage.DataContext = eventPageViewModel;

            // Sets a 20-second interval and the tick handler; starting the timer is not done here.
            mTimer.Interval = TimeSpan.FromSeconds(20);
            mTimer.Tick += new EventHandler(mTimer_Tick);

            // One-shot handler for the first Loaded event; it removes itself.
            _mainWindow.Loaded += First_mainWindow_Loaded;

            // Preview events tunnel from the window down, so a click or key press anywhere inside
            // the window reaches these handlers and counts as activity.
            _mainWindow.PreviewMouseDown += _mainWindow_PreviewMouseDown;
            _mainWindow.PreviewKeyDown += _mainWindow_PreviewKeyDown;
        }

        private void _mainWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // While the idle warning is up, clicks no longer move LastActivityTime, so the
            // 30-minute logout keeps counting until isWarningShown is cleared again.
            if (!isWarningShown)
            {
                LastActivityTime = DateTime.Now;
            }
        }

        private void _mainWindow_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs? e)
        {
            // Same rule for key presses as for mouse presses.
            if (!isWarningShown)
            {
                LastActivityTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Runs once on the first window load: maximises the window, applies the saved UI switches,
        /// then loads the first device counts.
        /// </summary>
        private async void First_mainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _mainWindow.WindowState = WindowState.Maximized;

            // Unsubscribes so later Loaded events do not repeat this setup.
            _mainWindow.Loaded -= First_mainWindow_Loaded;

            // Each of the four feature areas is shown or collapsed according to its switch in the
            // UI settings view model.
            if (settingPageViewModel_UI.Checked_MultiFireUISwitch)
                settingPageViewModel_UI.Visible_MultiFireUI();
            else
                settingPageViewModel_UI.Collapsed_MultiFireUI();

            if (settingPageViewModel_UI.Checked_HybridFireUISwitch)
                settingPageViewModel_UI.Visible_HybridFireUI();
            else
                settingPageViewModel_UI.Collapsed_HybridFireUI();

            if (settingPageViewModel_UI.Checked_TagUISwitch)
                settingPageViewModel_UI.Visible_TagUI();
            else
                settingPageViewModel_UI.Collapsed_TagUI();

            if (settingPageViewModel_UI.Checked_AdditionUISwitch)
                settingPageViewModel_UI.Visible_AdditionUI();
            else
                settingPageViewModel_UI.Collapsed_AdditionUI();

            // Fills the counters right away instead of waiting for the first background poll; it
            // returns without querying if no user is set yet.
            await GetDeviceStatusData();
        }

        #region Keyboard 이벤트

        // 모달 프레임이 포커스를 가지고 있는지 확인
        private void ModalFrame_PreviewKeyDown(System.Windows.Controls.Frame frame, System.Windows.Input.KeyEventArgs e)
        {
            // 포커스를 가진 요소가 모달 프레임일 때
            if (System.Windows.Input.Keyboard.FocusedElement is Frame)
            {
                // When any Frame has keyboard focus, these three keys are marked handled so they
                // do not reach the focused Frame, which could otherwise move through its
                // navigation journal.
                if (e.Key == Key.Back || e.Key == Key.Left || e.Key == Key.Right)
                {
                    e.Handled = true;  // 이벤트 처리 완료
                    return;
                }
            }
        }

        #endregion

        #region Commands

        // 기기 카드 넘버
        private void CmdDeviceStatusList(object para)
        {
            // Maps card numbers 1 to 16 to device lists: 1–4 are the 4-in-1 family, 5–8 Hybrid,
            // 9–12 tag user lists and 13–16 the heat wire/pressure family, each in the order
            // Total, Normal, Drop, Alarm except tags, which use Normal, Indoor, Drop, Alarm; for
            // example 6 opens the Hybrid Normal list, and other numbers do nothing.
            int param = Convert.ToInt32(para);
            if (param == 1)
            {
                openDeviceListWindow("Oblalix 4-in-1", "Total");
            }
            else if (param == 2)
            {
                openDeviceListWindow("Oblalix 4-in-1", "Normal");
            }
            else if (param == 3)
            {
                openDeviceListWindow("Oblalix 4-in-1", "Drop");
            }
            else if (param == 4)
            {
                openDeviceListWindow("Oblalix 4-in-1", "Alarm");
            }
            else if (param == 5)
            {
                openDeviceListWindow("Oblalix Hybrid", "Total");
            }
            else if (param == 6)
            {
                openDeviceListWindow("Oblalix Hybrid", "Normal");
            }
            else if (param == 7)
            {
                openDeviceListWindow("Oblalix Hybrid", "Drop");
            }
            else if (param == 8)
            {
                openDeviceListWindow("Oblalix Hybrid", "Alarm");
            }
            else if (param == 9)
            {
                openTagUserListWindow(this, "Normal");
            }
            else if (param == 10)
            {
                openTagUserListWindow(this, "Indoor");
            }
            else if (param == 11)
            {
                openTagUserListWindow(this, "Drop");
            }
            else if (param == 12)
            {
                openTagUserListWindow(this, "Alarm");
            }
            else if (param == 13)
            {
                openDeviceListWindow("소방 열선/압력", "Total");
            }
            else if (param == 14)
            {
                openDeviceListWindow("소방 열선/압력", "Normal");
            }
            else if (param == 15)
            {
                openDeviceListWindow("소방 열선/압력", "Drop");
            }
            else if (param == 16)
            {
                openDeviceListWindow("소방 열선/압력", "Alarm");
            }
        }

        // SoundOff
        private void SoundOff_Click()
        {
            // Stops sound only when both the local settings view model and a player exist; the
            // current alarm dictionaries are recorded as silenced by reference before stopping.
            if(settingPageViewModel_Local != null)
            {
                if(soundPlayer != null)
                {
                    soundoff_fire = eventPageViewModel.alarm_fire;
                    soundoff_tag = eventPageViewModel.alarm_tag;
                    soundPlayer.Stop();
                    soundPlayerRun = false;
                }
            }
        }

        // 이벤트 정보창 Clear
        private void _frame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Compares the incoming content type and, for each group, clears the info panel, turns
            // the event popup on for home and analysis or off for the rest, and moves the root
            // NavigationView to the matching blank placeholder page.
            if (e.Content.GetType().Equals(typeof(LogHistoryPage)))
            {
                CleanEventInfoWindow();
                if (eventPopup)
                {
                    eventPopup = false;
                }
                _rootNavigation.Navigate(typeof(Blank.LogHistoryNullPage));
            }
            else if (e.Content.GetType().Equals(typeof(DeviceSearchPage)))
            {
                CleanEventInfoWindow();
                if (eventPopup)
                {
                    eventPopup = false;
                }
                _rootNavigation.Navigate(typeof(Blank.DeviceSearchNullPage));
            }
            else if (e.Content.GetType().Equals(typeof(SettingsPage)))
            {
                CleanEventInfoWindow();
                if (eventPopup)
                {
                    eventPopup = false;
                }
                _rootNavigation.Navigate(typeof(Blank.SettingNullPage));
            }
            else if (e.Content.GetType().Equals(typeof(HomePage_Total)))
            {
                CleanEventInfoWindow();
                // Home and data analysis are the two destinations that show the event popup.
                if (!eventPopup)
                {
                    eventPopup = true;
                }
                _rootNavigation.Navigate(typeof(Blank.HomeNullPage_Total));
            }
            else if (e.Content.GetType().Equals(typeof(DataAnalysisPage)))
            {
                CleanEventInfoWindow();
                if (!eventPopup)
                {
                    eventPopup = true;
                }
                _rootNavigation.Navigate(typeof(Blank.DataAnalysisNullPage));
            }
            // 이벤트 이력 페이지로 이동
            else if (e.Content.GetType().Equals(typeof(UserLogPage)) || e.Content.GetType().Equals(typeof(NormalLogPage))
                || e.Content.GetType().Equals(typeof(AlarmLogPage)) || e.Content.GetType().Equals(typeof(AlarmConfirmLogPage))
                || e.Content.GetType().Equals(typeof(PendingLogPage)) || e.Content.GetType().Equals(typeof(ScheduleLogPage))
                || e.Content.GetType().Equals(typeof(NormalLogPage_Addition))
                || e.Content.GetType().Equals(typeof(NormalLogPage_Tag)) || e.Content.GetType().Equals(typeof(MessageLogPage_Tag)) || e.Content.GetType().Equals(typeof(EnterLogPage_Tag)) || e.Content.GetType().Equals(typeof(AlarmLogPage_Tag)) || e.Content.GetType().Equals(typeof(VisitorLogPage_Tag)))
            {
                // Any event history sub-page is treated like the log history page: popup off, log
                // placeholder selected.
                CleanEventInfoWindow();
                if (eventPopup)
                {
                    eventPopup = false;
                }
                _rootNavigation.Navigate(typeof(Blank.LogHistoryNullPage));
            }
            // 설정 페이지로 이동
            else if (e.Content.GetType().Equals(typeof(SettingPage_User))
                || e.Content.GetType().Equals(typeof(SettingPage_Zone))
                || e.Content.GetType().Equals(typeof(SettingPage_UI))
                || e.Content.GetType().Equals(typeof(SettingPage_Local))
                || e.Content.GetType().Equals(typeof(SettingAddition_Device))
                || e.Content.GetType().Equals(typeof(SettingCCTV_Device))
                || e.Content.GetType().Equals(typeof(SettingCCTV_DeviceMapping))
                || e.Content.GetType().Equals(typeof(SettingMultiFire_Device))
                || e.Content.GetType().Equals(typeof(SettingMultiFire_Schedule))
                || e.Content.GetType().Equals(typeof(SettingMultiFire_Control))
                || e.Content.GetType().Equals(typeof(SettingHybridFire_Device))
                || e.Content.GetType().Equals(typeof(SettingHybridFire_Schedule))
                || e.Content.GetType().Equals(typeof(SettingTag_Device)) 
                || e.Content.GetType().Equals(typeof(SettingTag_Employee))
                || e.Content.GetType().Equals(typeof(SettingTag_Company))
                || e.Content.GetType().Equals(typeof(SettingTag_Visitor))
                || e.Content.GetType().Equals(typeof(SettingTag_ZoneLevel))
                || e.Content.GetType().Equals(typeof(SettingTag_VisitorTagMapping))
                || e.Content.GetType().Equals(typeof(SettingInfomation_BraveTor)))
            {
                // Every listed settings sub-page falls back to the settings placeholder, with the
                // popup off.
                CleanEventInfoWindow();
                if (eventPopup)
                {
                    eventPopup = false;
                }
                _rootNavigation.Navigate(typeof(Blank.SettingNullPage));
            }
        }

        /// <summary>
        /// 페이지 이동시 메모리 확보
        /// </summary>
        private async void _frame_Navigated(object sender, NavigationEventArgs e)
        {
            // Waits half a second after navigation, then compares private memory with 800 × 1024 ×
            // 1024 = 838,860,800 bytes and only then forces collection.
            await Task.Delay(500);
            // 메모리 사용량 체크 (800MB 이상 사용 시 정리)
            var currentProcess = Process.GetCurrentProcess();

            if (currentProcess.PrivateMemorySize64 > 800 * 1024 * 1024) // 800MB
            {
                // GC 강제 실행
                System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
                // Full blocking, compacting collection; finalizers are then awaited and a second
                // collect frees the objects they released.
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true);
                GC.WaitForPendingFinalizers();

                // 완료 후 메모리 최적화
                GC.Collect();

                // 창 메모리 정리
                ShrinkWorkingSet();
            }
        }

        /// <summary>
        /// Windows API that trims the process working set; the returned success flag is not
        /// checked.
        /// </summary>
        [DllImport("psapi.dll", EntryPoint = "EmptyWorkingSet")]
        private static extern bool EmptyWorkingSet(IntPtr hProcess);

        /// <summary>
        /// 메모리 확보하는 함수
        /// </summary>
        private void ShrinkWorkingSet()
        {
            // Passes the current process handle so the OS can page out unused memory of this
            // process.
            EmptyWorkingSet(Process.GetCurrentProcess().Handle);
        }

        /// <summary>
        /// 좌측 네비게이터를 제어하는 함수입니다
        /// </summary>
        /// <param name="str_index"></param>
        private void Navi_Click(string str_index)
        {
            // A null index is ignored; otherwise the string is parsed as an integer and 0 to 9
            // each map to one action, while other numbers do nothing.
            if (str_index != null)
            {
                int index = int.Parse(str_index);
                if (index == 0)
                {
                    // Switching back to home builds a new home view model for the reused page, but
                    // only when home is not already displayed.
                    if (!(FramePage is HomePage_Total))
                    {
                        if (homePage_Total != null)
                        {
                            homePageViewModel_Total = new HomePageViewModel_Total(homePage_Total, _mainWindow, this);
                            homePage_Total.DataContext = homePageViewModel_Total;
                            FramePage = homePage_Total;
                        }
                    }
                }
                else if (index == 1)
                {
                    // Indexes 1 to 4 and 8 open popup windows instead of changing FramePage.
                    openLowBatteryDeviceListWindow();
                }
                else if (index == 2)
                {
                    openScheduleDeviceListWindow();
                }
                else if (index == 3)
                {
                    openControlDeviceListWindow();
                }
                else if (index == 4)
                {
                    openMaintenanceListWindow();
                }
                else if (index == 5)
                {
                    // Indexes 5, 6, 7 and 9 show the pages that the constructor built, so their
                    // state persists between visits.
                    FramePage = logHistoryPage;
                }
                else if (index == 6)
                {
                    FramePage = deviceSearchPage;
                }
                else if (index == 7)
                {
                    FramePage = dataAnalysisPage;
                }
                else if (index == 8)
                {
                    openEvacuationTrainingWindow();
                }
                else if (index == 9)
                {
                    FramePage = settingsPage;
                }
            }
        }

        /// <summary>
        /// 백그라운드에서 서버 데이터 가져오기
        /// </summary>
        private async void _rootNavigation_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes first so a second Loaded cannot start a second loop, then awaits a loop
            // that runs until the token is cancelled.
            _rootNavigation.Loaded -= _rootNavigation_Loaded;

            await RunPeriodicTaskAsync(DoWorkAsync, _interval, _cts.Token);
        }
        /// <summary>
        /// Runs the work, then waits the interval, so the period is work time plus interval; work
        /// that takes 1 second with a 3-second interval starts about every 4 seconds.
        /// </summary>
        private async Task RunPeriodicTaskAsync(Func<Task> taskFunc, TimeSpan interval, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // Exceptions from one pass are swallowed so the loop keeps going; because of
                    // ConfigureAwait(false), passes after the first can run on thread pool
                    // threads, which is why the page updates are sent to the dispatcher.
                    await taskFunc().ConfigureAwait(false); // UI 스레드에서 실행할 필요 없으면 ConfigureAwait(false)
                }
                catch (Exception)
                {
                }

                try
                {
                    // Cancellation during the delay throws TaskCanceledException, which ends the
                    // loop immediately instead of waiting for the next check.
                    await Task.Delay(interval, token).ConfigureAwait(false);
                }
                catch (TaskCanceledException)
                {
                    break; // 종료 요청시 루프 종료
                }
            }
        }

        /// <summary>
        /// 실제 작업 내용 - 3초 마다
        /// </summary>
        /// <returns></returns>

        private async Task DoWorkAsync()
        {
            // Writes a timestamp to the console for each pass.
            Console.WriteLine($"[{DateTime.Now:HH:mm:ss}] 백그라운드 작업 실행");
            // Application.Current is null while the application is closing, so the pass stops
            // there.
            if (System.Windows.Application.Current == null)
            {
                // 애플리케이션이 종료 중일 경우
                return;
            }
            // No polling happens until some page has been placed in FramePage.
            if (FramePage != null)
            {
                await GetDeviceStatusData();

                // Awaiting InvokeAsync with an async lambda completes once the lambda reaches its
                // first unfinished await, so the next delay may begin while these page updates are
                // still running.
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
                {
                    // The event list is refreshed only after the event page view model has set
                    // isFrist.
                    if (eventPageViewModel != null && eventPageViewModel.isFrist)
                        await eventPageViewModel.ListViewUpdate();

                    // The inner home frame decides the refresh: a monitoring view model gets a
                    // fast node update, otherwise a site view model reloads its site devices, and
                    // any other content is left alone.
                    if (FramePage is HomePage_Total homePageTotal)
                    {
                        var homePageTotalViewModel = homePageTotal.DataContext as HomePageViewModel_Total;

                        if ((homePageTotalViewModel != null) && (homePageTotalViewModel.TotalHomeFrameContent != null))
                        {
                            var monitoringPageVM = homePageTotalViewModel.TotalHomeFrameContent.DataContext as MonitoringPageViewModel_Total;
                            if (monitoringPageVM != null)
                            {
                                await monitoringPageVM.FastPageNodeUpdate();
                            }
                            else
                            {
                                var sitePageVM = homePageTotalViewModel.TotalHomeFrameContent.DataContext as SitePageViewModel_Total;
                                if (sitePageVM != null)
                                {
                                    await sitePageVM.SiteDeviceDataInit();
                                }
                            }
                        }
                    }
                });
            }
        }


        #endregion

        #region 리소스 번역

        // 설정변경이 되었을때 텍스트값 변경
        private void InitTranslationStringSetting(string code)
        {
            // Sets the resource culture from a culture code such as "ko-KR", then copies the
            // translated strings into this object's properties.
            Translations.Culture = new CultureInfo(code);
            this.ResourcesTranslations(typeof(MainWindowViewModel));
        }
        // 리소스 번역
        private void ResourcesTranslations(System.Type type)
        {
            // Looks at public instance properties whose names start with Resources_Translations_;
            // a property named Resources_Translations_Title would receive the resource string
            // keyed "Title".
            foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var key = prop.Name;
                if (key.StartsWith("Resources_Translations_"))
                {
                    var resourceKey = key.Replace("Resources_Translations_", "");
                    // 변환에 실패 했을 때는 null
                    var value = Translations.ResourceManager.GetString(resourceKey, Translations.Culture);
                    // A missing resource returns null, and the property keeps its current value.
                    if (value != null) prop.SetValue(this, value);
                }
            }
        }

        #endregion

        #region Timer

        // 20초 마다
        private void mTimer_Tick(object sender, EventArgs e)
        {
            // 서버 패킷 작업
            byte[] str_select_packet = new byte[] { 0xca, 0x41, 0x00, 0x00, 0x00, 0x01, 0x06 };

            // Sends the fixed request packet to the server on every tick, regardless of user
            // level.
            TcpAsyncClient.SendFromClient(str_select_packet, str_select_packet.Length);

            // 장치설정(관리자)로그인을 한 사람일 때 - Level1 (장치설정)
            if (_user.level == 1)
            {
                // With ticks 20 seconds apart, the warning appears at the first tick after 29
                // minutes idle and the logout at the first tick after 30 minutes, each up to 20
                // seconds late; for example, last activity at 10:00:05 with ticks on the minute
                // warns at 10:30:00.
                TimeSpan inactiveTime = DateTime.Now - LastActivityTime;
                // 로그아웃 경고
                if (!isWarningShown && inactiveTime >= TimeSpan.FromMinutes(29))
                {
                    // Set before the window opens so later ticks do not open another warning, and
                    // so the activity handlers stop updating LastActivityTime.
                    isWarningShown = true;
                    ShowLogoutWarning();
                }
                // 자동로그아웃 처리
                if (inactiveTime > TimeSpan.FromMinutes(30))
                {
                    // Logs the timeout, then shuts the whole application down; return skips
                    // anything after it in this tick.
                    AuthLogger.AuthInfo($"LOGOUT (session timeout, idle>30min)");

                    System.Windows.Application.Current.Shutdown();
                    return;
                }
            }
        }

        #endregion

        #region Tray Event

        private void OpenMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Runs on the UI dispatcher; if the application has no main window, this window is put
            // back as the main window before it is restored.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                var mw = System.Windows.Application.Current.MainWindow;
                if (mw == null)
                {
                    mw = _mainWindow;
                    System.Windows.Application.Current.MainWindow = mw;
                }

                // A minimised window is set back to normal before it is shown and brought to the
                // front.
                if (mw.WindowState == WindowState.Minimized)
                    mw.WindowState = WindowState.Normal;

                mw.Show();
                mw.Activate();
            });
        }

        private void CloseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Shuts down the whole application, not just the window.
            System.Windows.Application.Current.Shutdown();
        }

        #endregion

        #region Info 창 Clear

        internal void CleanEventInfoWindow()
        {
            // Clears the info panel of the monitoring view held by the current home view model;
            // nothing happens if no monitoring view model exists.
            if (homePageViewModel_Total.monitoringPageViewModel_Total != null)
            {
                homePageViewModel_Total.monitoringPageViewModel_Total.CleanInfoPage();
            }
        }

        #endregion

        #region 서버 메세지

        /// <summary>
        /// 서버에서 받은 메세지 확인
        /// </summary>
        /// <param name="message"></param>
        public void ReceiveServerMessage(string message)
        {
            // Finds a [siteid:N] tag anywhere in the message; messages without the tag are
            // ignored.
            var match = Regex.Match(message, @"\[siteid:(\d+)\]");

            if (match.Success)
            {
                int siteId = Convert.ToInt32(match.Groups[1].Value);
                // Only a tag at the very start is stripped, so "[siteid:0]Server check" becomes
                // "Server check", while a tag in the middle still selects the site but stays in
                // the text.
                string cleanMessage = Regex.Replace(message, @"^\[siteid:\d+\]", "");

                // Site 0 goes to every user; a matching site shows only for that site's users; any
                // other site id shows nothing.
                if (siteId == 0)
                {
                    // 전체 주소가 0으로 보면 모두에게 전송, 전체 관리자가 봐야함
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
                    {
                        // Queued to the UI dispatcher so the modal box is created on the UI thread
                        // whatever thread calls this method.
                        MessageBoxWindow showMessageBox = new MessageBoxWindow("서버 알림", cleanMessage, "");
                        showMessageBox.ShowDialog();
                    });
                    return;
                }
                else if(siteId == user.site)
                {
                    // 사이트 주소가 사용자와 일치하면 그 사이트 사람들만 봐야함.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
                    {
                        MessageBoxWindow showMessageBox = new MessageBoxWindow("서버 알림", cleanMessage, "");
                        showMessageBox.ShowDialog();
                    });
                }
            }
        }

        #endregion

        #region 서버 데이터 가져오기 함수

        /// <summary>
        /// 기기 개수 가져오기
        /// </summary>
        /// <returns></returns>
        internal async Task GetDeviceStatusData()
        {
            // Without a logged-in user there is no scope to query, so the counters keep their
            // values.
            if(user == null)
            {
                return;
            }
            // The user's level, site and building decide which devices are counted.
            List<DeviceStatusDataObject> datas = await selectQuery_Postgre.GetStatusMainWindowDevice(user.level, user.site, user.building);

            // A null result leaves every counter unchanged; otherwise all of them come from the
            // first row.
            if (datas != null)
            {
                // 장치 상태를 기기 번호에 따라 업데이트
                TOTAL_4IN1 = datas[0].total_4in1;
                NORMAL_4IN1 = datas[0].normal_4in1;
                DROP_4IN1 = datas[0].drop_4in1;
                EMER_4IN1 = datas[0].emer_4in1;
                CONTROL_4IN1 = datas[0].control_4in1;
                TOTAL_HYBRID = datas[0].total_hybrid;
                NORMAL_HYBRID = datas[0].normal_hybrid;
                DROP_HYBRID = datas[0].drop_hybrid;
                EMER_HYBRID = datas[0].emer_hybrid;
                TOTAL_TAG = datas[0].total_tag;
                NORMAL_TAG = datas[0].normal_tag;
                DROP_TAG = datas[0].drop_tag;
                EMER_TAG = datas[0].emer_tag;
                TOTAL_ASN403 = datas[0].total_asn403;
                NORMAL_ASN403 = datas[0].normal_asn403;
                DROP_ASN403 = datas[0].drop_asn403;
                EMER_ASN403 = datas[0].emer_asn403;
            }
        }

        #endregion

        #region 오픈 창

        /// <summary>
        /// 사용자 이력 조회창 열기
        /// </summary>
        public void openTagUserListWindow(object viewModel, string type)
        {
            // Only one tag user list window at a time; a window that exists but is not loaded is
            // treated as gone and replaced.
            if (tagUserListWindow == null || tagUserListWindow.IsLoaded == false)
            {
                tagUserListWindow = new TagUserListWindow();
                
                // From this view model the scope follows the user level: 1 shows all sites with id
                // 0, 2 the user's site and 3 the user's building.
                if(viewModel is MainWindowViewModel mainVM)
                {
                    if(mainVM.user.level == 1)
                    {
                        tagUserListWindowViewModel = new TagUserListWindowViewModel(tagUserListWindow, this, AreaLevel.Admin, 0, "전체사이트", "", type);
                    }
                    else if (mainVM.user.level == 2)
                    {
                        tagUserListWindowViewModel = new TagUserListWindowViewModel(tagUserListWindow, this, AreaLevel.Site, mainVM.user.site, mainVM.user.site_name, mainVM.user.building_name, type);
                    }
                    else if(mainVM.user.level == 3)
                    {
                        tagUserListWindowViewModel = new TagUserListWindowViewModel(tagUserListWindow, this, AreaLevel.Building, mainVM.user.building, mainVM.user.site_name, mainVM.user.building_name, type);
                    }
                }
                else if (viewModel is TagAreaInfoUserControlViewModel tagVM)
                {
                    // Opened from a tag area control, the scope comes from that control's level,
                    // id and name.
                    tagUserListWindowViewModel = new TagUserListWindowViewModel(tagUserListWindow, this, tagVM.LEVEL, tagVM.ID, tagVM.NAME, type);
                }
                else if (viewModel is TagGatewayUserControlViewModel tagGateVM)
                {
                    // Opened from a gateway control, the list is filtered by the gateway's MAC and
                    // name.
                    tagUserListWindowViewModel = new TagUserListWindowViewModel(tagUserListWindow, this, tagGateVM.MAC, tagGateVM.NAME, type);
                }
                
                tagUserListWindow.DataContext = tagUserListWindowViewModel;

                // Kept above other windows.
                tagUserListWindow.Topmost = true;

                // Clearing the field on close lets the next call build a new window.
                tagUserListWindow.Closed += (s, e) => tagUserListWindow = null;

                tagUserListWindow.Show();
            }
            else
            {
                // A second request while the window is open shows a modal error instead.
                MessageBoxWindow showMessageBox = new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "");
                showMessageBox.ShowDialog();
            }
        }

        /// <summary>
        /// 저배터리 기기 리스트 창 열기
        /// </summary>
        public void openLowBatteryDeviceListWindow()
        {
            // Level 1 gets admin scope, level 2 site scope with the user's site, and any other
            // level building scope with the user's building.
            if (lowBatteryDeviceWindow == null || lowBatteryDeviceWindow.IsLoaded == false)
            {
                // 기기 리스트 창 열기
                lowBatteryDeviceWindow = new LowBatteryDeviceWindow();
                if(user.level == 1)
                {
                    lowBatteryDeviceWindowViewModel = new LowBatteryDeviceWindowViewModel(lowBatteryDeviceWindow, AreaLevel.Admin, user.site);
                }else if(user.level == 2)
                {
                    lowBatteryDeviceWindowViewModel = new LowBatteryDeviceWindowViewModel(lowBatteryDeviceWindow, AreaLevel.Site, user.site);
                }
                else
                {
                    lowBatteryDeviceWindowViewModel = new LowBatteryDeviceWindowViewModel(lowBatteryDeviceWindow, AreaLevel.Building, user.building);
                }
                
                lowBatteryDeviceWindow.DataContext = lowBatteryDeviceWindowViewModel;

                lowBatteryDeviceWindow.Topmost = true;

                lowBatteryDeviceWindow.Closed += (s, e) => lowBatteryDeviceWindow = null;

                lowBatteryDeviceWindow.Show();
            }
            else
            {
                MessageBoxWindow showMessageBox = new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "");
                showMessageBox.ShowDialog();
            }
        }

        /// <summary>
        /// 스케줄 디바이스 리스트 창 열기
        /// </summary>
        public void openScheduleDeviceListWindow()
        {
            // Same single-instance rule and level-to-scope mapping as the low battery window; this
            // view model also receives this instance.
            if (scheduleDeviceListWindow == null || scheduleDeviceListWindow.IsLoaded == false)
            {
                // 기기 리스트 창 열기
                scheduleDeviceListWindow = new ScheduleDeviceListWindow();
                if (user.level == 1)
                {
                    scheduleDeviceListWindowViewModel = new ScheduleDeviceListWindowViewModel(this, scheduleDeviceListWindow, AreaLevel.Admin, user.site);
                }
                else if (user.level == 2)
                {
                    scheduleDeviceListWindowViewModel = new ScheduleDeviceListWindowViewModel(this, scheduleDeviceListWindow, AreaLevel.Site, user.site);
                }
                else
                {
                    scheduleDeviceListWindowViewModel = new ScheduleDeviceListWindowViewModel(this, scheduleDeviceListWindow, AreaLevel.Building, user.building);
                }

                scheduleDeviceListWindow.DataContext = scheduleDeviceListWindowViewModel;

                scheduleDeviceListWindow.Topmost = true;

                scheduleDeviceListWindow.Closed += (s, e) => scheduleDeviceListWindow = null;

                scheduleDeviceListWindow.Show();
            }
            else
            {
                MessageBoxWindow showMessageBox = new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "");
                showMessageBox.ShowDialog();
            }
        }

        /// <summary>
        /// 스케줄 동작 디바이스 리스트 창 열기
        /// </summary>
        public void openControlDeviceListWindow()
        {
            // Same pattern as the schedule window, with the control device list.
            if (controlDeviceListWindow == null || controlDeviceListWindow.IsLoaded == false)
            {
                // 기기 리스트 창 열기
                controlDeviceListWindow = new ControlDeviceListWindow();
                if (user.level == 1)
                {
                    controlDeviceListWindowViewModel = new ControlDeviceListWindowViewModel(this, controlDeviceListWindow, AreaLevel.Admin, user.site);
                }
                else if (user.level == 2)
                {
                    controlDeviceListWindowViewModel = new ControlDeviceListWindowViewModel(this, controlDeviceListWindow, AreaLevel.Site, user.site);
                }
                else
                {
                    controlDeviceListWindowViewModel = new ControlDeviceListWindowViewModel(this, controlDeviceListWindow, AreaLevel.Building, user.building);
                }

                controlDeviceListWindow.DataContext = controlDeviceListWindowViewModel;

                controlDeviceListWindow.Topmost = true;

                controlDeviceListWindow.Closed += (s, e) => controlDeviceListWindow = null;

                controlDeviceListWindow.Show();
            }
            else
            {
                MessageBoxWindow showMessageBox = new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "");
                showMessageBox.ShowDialog();
            }
        }

        /// <summary>
        /// 점검예정 기기 리스트 창 열기
        /// </summary>
        public void openMaintenanceListWindow()
        {
            // No level check here; the maintenance view model receives the user object directly.
            if (maintenanceListWindow == null || maintenanceListWindow.IsLoaded == false)
            {
                // 기기 리스트 창 열기
                maintenanceListWindow = new MaintenanceListWindow();
                maintenanceListWindowViewModel = new MaintenanceListWindowViewModel(maintenanceListWindow, user);

                maintenanceListWindow.DataContext = maintenanceListWindowViewModel;

                maintenanceListWindow.Topmost = true;

                maintenanceListWindow.Closed += (s, e) => maintenanceListWindow = null;

                maintenanceListWindow.Show();
            }
            else
            {
                MessageBoxWindow showMessageBox = new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "");
                showMessageBox.ShowDialog();
            }
        }

        /// <summary>
        /// 화재 대피 창 열기
        /// </summary>
        public void openEvacuationTrainingWindow()
        {
            // Only level 2 users may open this window; others get a permission error.
            if(user.level == 2)
            {
                if (evacuationTrainingWindow == null || evacuationTrainingWindow.IsLoaded == false)
                {
                    // 화재 대피 창 열기
                    evacuationTrainingWindow = new EvacuationTrainingWindow();
                    // Created with admin scope and the user's site id.
                    evacuationTrainingWindowViewModel = new EvacuationTrainingWindowViewModel(this, evacuationTrainingWindow, AreaLevel.Admin, user.site);

                    evacuationTrainingWindow.DataContext = evacuationTrainingWindowViewModel;

                    evacuationTrainingWindow.Topmost = true;

                    evacuationTrainingWindow.Closed += (s, e) => evacuationTrainingWindow = null;

                    evacuationTrainingWindow.Show();
                }
                else
                {
                    MessageBoxWindow showMessageBox = new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "");
                    showMessageBox.ShowDialog();
                }
            }
            else
            {
                MessageBoxWindow showMessageBox = new MessageBoxWindow("에러", "권한이 존재하지 않습니다.", "");
                showMessageBox.ShowDialog();
            }
        }

        /// <summary>
        /// 각 기기 목록 창 열기
        /// </summary>
        public void openDeviceListWindow(string device, string type)
        {
            // Levels 1, 2 and 3 choose admin, site or building scope; for example card 6 arrives
            // here as the Hybrid family with the "Normal" type.
            if (deviceListWindow == null || deviceListWindow.IsLoaded == false)
            {
                // 기기 리스트 창 열기
                deviceListWindow = new DeviceListWindow();
                if(user.level == 1)
                {
                    deviceListWindowViewModel = new DeviceListWindowViewModel(deviceListWindow, AreaLevel.Admin, 0, "전체사이트", "", device, type);
                }else if(user.level == 2)
                {
                    deviceListWindowViewModel = new DeviceListWindowViewModel(deviceListWindow, AreaLevel.Site, user.site, user.site_name, user.building_name, device, type);
                }
                else if(user.level == 3)
                {
                    deviceListWindowViewModel = new DeviceListWindowViewModel(deviceListWindow, AreaLevel.Building, user.building, user.site_name, user.building_name, device, type);
                }
                deviceListWindow.DataContext = deviceListWindowViewModel;

                deviceListWindow.Topmost = true;

                deviceListWindow.Closed += (s, e) => deviceListWindow = null;

                deviceListWindow.Show();
            }
            else
            {
                MessageBoxWindow showMessageBox = new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "");
                showMessageBox.ShowDialog();
            }
        }

        /// <summary>
        /// 유저 정보창 열기
        /// </summary>
        private void CmdLoginUserEdit(object para)
        {
            // The command parameter is converted to an int and passed on to the user edit view
            // model.
            int param = Convert.ToInt32(para);

            if (userEditWindow == null || userEditWindow.IsLoaded == false)
            {
                // 유저 정보 창 열기
                userEditWindow = new UserEditWindow();
                userEditWindowViewModel = new UserEditWindowViewModel(this, userEditWindow, user, param);

                userEditWindow.DataContext = userEditWindowViewModel;

                userEditWindow.Topmost = true;

                userEditWindow.Closed += (s, e) => userEditWindow = null;

                userEditWindow.Show();
            }
            else
            {
                MessageBoxWindow showMessageBox = new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "");
                showMessageBox.ShowDialog();
            }
        }

        /// <summary>
        /// 자동로그인 실행 함수
        /// </summary>
        private void CmdAutoLogin()
        {
            // Writes AUTO_LOGIN into the nested User/auto_login entry of setting_json, which must
            // already be loaded before this command runs.
            if (AUTO_LOGIN)
            {
                // Dictionary 안의 Dictionary 값을 가져와 변경
                setting_json.SetNestedValue(new[] { "User", "auto_login" }, true);
            }
            else
            {
                // Dictionary 안의 Dictionary 값을 가져와 변경
                setting_json.SetNestedValue(new[] { "User", "auto_login" }, false);
            }

            // Json Setting 파일값을 저장
            Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(setting_json);
            // The whole settings JSON is serialized into the str_conn_setting application setting
            // and saved to disk.
            Properties.Settings.Default.Save();
        }

        #endregion

        #region 프린트 출력

        /// <summary>
        /// 화면 프린트 PDF 출력 작업
        /// </summary>
        private void CmdPrintScreen()
        {
            // PDF 파일 준비
            var tempPath = Path.Combine(Path.GetTempPath(), "화면 프린트.pdf");

            // Uses a fixed file name in the temp folder, so each print overwrites the previous
            // file.
            using (PdfDocument document = new PdfDocument
            {
                Info = { Title = "화면 프린트" }
            })
            {
                // Adds one page holding the window capture; if no capture can be made, the page is
                // left blank.
                CreatePrintPage(document);

                // Saved inside the using so the file is complete before the viewer opens it;
                // an IO failure here shows the error message and skips the viewer launch.
                try
                {
                    // Exceptions other than IOException are not caught and leave the method.
                    document.Save(tempPath);
                }
                catch (IOException)
                {
                    MessageBoxWindow showMessageBox = new MessageBoxWindow("에러", "PDF 파일 생성을 실패하였습니다.", "");
                    showMessageBox.ShowDialog();
                    return;
                }
            }

            // With shell execute, the file opens in whatever application is registered for PDF
            // files; any failure shows the same error as a failed save.
            try
            {
                // 기본 PDF 뷰어로 파일 열기
                Process.Start(new ProcessStartInfo
                {
                    FileName = tempPath,
                    UseShellExecute = true
                });
            }
            catch
            {
                MessageBoxWindow showMessageBox = new MessageBoxWindow("에러", "PDF 파일 생성을 실패하였습니다.", "");
                showMessageBox.ShowDialog();
            }
        }

        /// <summary>
        /// 프린터 PDF 만드는 함수
        /// </summary>
        /// <param name="document"></param>
        private void CreatePrintPage(PdfDocument document)
        {
            // XAML 디바이스 객체를 캡처합니다.
            byte[]? data = null;

            // 화면을 PNG 이미지로 캡처합니다.
            if (_mainWindow.mainWIndowScreen != null 
                && _mainWindow.mainWIndowScreen.ActualHeight != 0 
                && _mainWindow.mainWIndowScreen.ActualWidth != 0)
            {
                // Captures only when the screen element exists and has a non-zero size, since an
                // empty visual cannot be rendered.
                data = XamlToPngBytesConverter.XamlToPngBytes(_mainWindow.mainWIndowScreen, 150);
            }

            // One A4 page in landscape orientation.
            PdfPage page = document.AddPage();
            page.Size = PdfSharp.PageSize.A4;
            page.Orientation = PdfSharp.PageOrientation.Landscape;

            // A 10-point margin on every side of the content rectangle.
            double margin = 10;
            double pageWidth = page.Width.Point;
            double pageHeight = page.Height.Point;

            // For a page 842 points wide and 595 high, the content rectangle is 822 by 575
            // starting at (10, 10).
            XRect contentRect = new XRect(margin, margin, pageWidth - margin * 2, pageHeight - margin * 2);

            using (XGraphics xgfx = XGraphics.FromPdfPage(page))
            {
                // 이미지 삽입
                if (data != null)
                {
                    // The stream and image are disposed when this block ends, after drawing.
                    using var imgStream = new MemoryStream(data);
                    using XImage img = XImage.FromStream(imgStream);
                    double imgWidthPx = img.PixelWidth;
                    double imgHeightPx = img.PixelHeight;

                    // The image always fills the content width and its height follows from the
                    // aspect ratio; a 1600×900 capture gives 0.5625, so 822 wide makes about 462.4
                    // high.
                    double aspectRatio = imgHeightPx / imgWidthPx;
                    // margin으로 지정된 가로 폭
                    double drawWidth = contentRect.Width;

                    double drawHeight = drawWidth * aspectRatio;

                    // 세로 중앙 정렬
                    double offsetY = contentRect.Y + (contentRect.Height - drawHeight) / 2;

                    xgfx.DrawImage(img, new XRect(contentRect.X, offsetY, drawWidth, drawHeight));
                }
            }
        }

        #endregion

        #region 로그인 시간 만료

        /// <summary>
        /// 세션 만료 창 출력 함수
        /// </summary>
        private void ShowLogoutWarning()
        {
            // Shown modelessly, so the timer keeps ticking and can still shut down at 30 minutes
            // while this window is open.
            sessionTimeOutWindow = new SessionTimeOutWindow(this);
            sessionTimeOutWindow.Show();
        }

        #endregion

    }
}
