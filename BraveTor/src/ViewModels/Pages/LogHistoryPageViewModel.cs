/*
 * Builds every log-history sub-page, each with its own view model, when this view model is
 * created. It then switches the main window's frame to one of those pages when a card command
 * fires. Each of the five commands converts its string parameter to an index and picks a page from
 * its group. The same page instances serve every click. Resizing the host page recomputes
 * DynamicColumns, kept between 1 and 3. The VISI_ properties only store values and raise change
 * notifications.
 */
using BraveTor.Commons;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages;
using System.Windows;
using System.Windows.Input;
using Wpf.Ui;

namespace BraveTor.ViewModels.Pages
{
    /// <summary>
    /// Change notifications pass property names as string literals, so renaming a property means
    /// updating its literal too.
    /// </summary>
    public class LogHistoryPageViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Kept as a string for binding. It starts at 3 and each SizeChanged replaces it with the
        /// width-derived value.
        /// </summary>
        private string _DynamicColumns = "3"; //1개 행에 있는 gridItem 개수... 남은 공간 처리가 제대로 되지 않아 일단 3로 고정함

        public string DynamicColumns
        {
            get => _DynamicColumns;
            set
            {
                // Equal values raise no notification. UpdateDynamicColumns may still raise two in
                // a row when it clamps, for example "0" and then "1".
                if (_DynamicColumns != value)
                {
                    _DynamicColumns = value;
                    OnPropertyChanged("DynamicColumns"); // 바인딩 갱신
                }
            }
        }

        /// <summary>
        /// These four Visibility fields start at the enum default, Visible, and nothing in this
        /// class assigns them.
        /// </summary>
        private Visibility _VISI_MultiFireGrid;
        public Visibility VISI_MultiFireGrid
        {
            get => _VISI_MultiFireGrid;
            set
            {
                if (_VISI_MultiFireGrid != value)
                {
                    _VISI_MultiFireGrid = value;
                    OnPropertyChanged("VISI_MultiFireGrid"); // 바인딩 갱신
                }
            }
        }

        private Visibility _VISI_HybridFireGrid;
        public Visibility VISI_HybridFireGrid
        {
            get => _VISI_HybridFireGrid;
            set
            {
                if (_VISI_HybridFireGrid != value)
                {
                    _VISI_HybridFireGrid = value;
                    OnPropertyChanged("VISI_HybridFireGrid"); // 바인딩 갱신
                }
            }
        }

        private Visibility _VISI_TagGrid;
        public Visibility VISI_TagGrid
        {
            get => _VISI_TagGrid;
            set
            {
                if (_VISI_TagGrid != value)
                {
                    _VISI_TagGrid = value;
                    OnPropertyChanged("VISI_TagGrid"); // 바인딩 갱신
                }
            }
        }

        private Visibility _VISI_AdditionGrid;
        public Visibility VISI_AdditionGrid
        {
            get => _VISI_AdditionGrid;
            set
            {
                if (_VISI_AdditionGrid != value)
                {
                    _VISI_AdditionGrid = value;
                    OnPropertyChanged("VISI_AdditionGrid"); // 바인딩 갱신
                }
            }
        }

        /// <summary>
        /// _mainWindowViewModel is the target of every page switch, through its FramePage property.
        /// </summary>
        private LogHistoryPage _logHistoryPage;
        private INavigationWindow _mainWindow;
        private MainWindowViewModel _mainWindowViewModel;

        #region 페이지 선언

        //사용자 이력
        private UserLogPage userLogPage;

        //전체화재로그 페이지
        private NormalLogPage normalLogPage;
        //전체화재알람 로그 페이지
        private AlarmLogPage alarmLogPage;
        //전체화재확인 로그 페이지
        private AlarmConfirmLogPage alarmConfirmLogPage;
        //전체화재예비 로그 페이지
        private PendingLogPage pendingLogPage;
        //전체화재스케쥴 로그 페이지
        private ScheduleLogPage scheduleLogPage;
        //전체제어 로그 페이지
        private ControlLogPage controlLogPage;
        //통합화재 일반 로그 페이지
        private NormalLogPage_LSN normalLogPageLSN;
        //통합화재 화재알람 로그 페이지
        private AlarmLogPage alarmLogPageLSN;
        //통합화재 화재확인 로그 페이지
        private AlarmConfirmLogPage alarmConfirmLogPageLSN;
        //통합화재 화재예비 로그 페이지
        private PendingLogPage pendingLogPageLSN;
        //통합화재 스케줄 로그 페이지
        private ScheduleLogPage scheduleLogPageLSN;
        //EM_IT_LOG_TAG 페이지
        private NormalLogPage_Tag normalLogPageTag;
        //MESSAGE_LOG_TAG 페이지
        private MessageLogPage_Tag messageLogPageTag;
        //ENTER_LOG_TAG 페이지
        private EnterLogPage_Tag enterLogPageTag;
        //ALARM_LOG_TAG 페이지
        private AlarmLogPage_Tag alarmLogPageTag;
        //VISITOR_LOG_TAG 페이지
        private VisitorLogPage_Tag visitorLogPageTag;

        //로그이력_부가
        private NormalLogPage_Addition normalLogPageAddition;

        //피난훈련이력
        private EvacuationTrainingLogPage evacuationTrainingLogPage;

        #endregion

        #region 커맨드
        /// <summary>
        /// Bound to the card groups; each command receives the clicked card's index as a string.
        /// </summary>
        public ICommand CardAction_Click_Command { get; }
        public ICommand MultiFire_CardAction_Click_Command { get; }
        public ICommand HybridFire_CardAction_Click_Command { get; }
        public ICommand Tag_CardAction_Click_Command { get; }
        public ICommand Addition_CardAction_Click_Command { get; }
        #endregion

        /// <summary>
        /// Handlers are attached before the fields are stored. This order is harmless because
        /// neither event can fire while the constructor is running.
        /// </summary>
        public LogHistoryPageViewModel(LogHistoryPage logHistoryPage, INavigationWindow mainWindow, MainWindowViewModel mainWindowViewModel)
        {
            #region interface

            //창사이즈 변경 이벤트...
            logHistoryPage.SizeChanged += LogHistoryPage_SizeChanged;

            //화면 로딩완료 시
            logHistoryPage.Loaded += LogHistoryPage_Loaded;

            //버튼 클릭 이벤트
            CardAction_Click_Command = new RelayCommand<string>((param) => CardAction_Click(param), null);
            // Each lambda forwards the parameter unchanged; the handler converts the string to an
            // index.
            MultiFire_CardAction_Click_Command = new RelayCommand<string>((param) => MultiFire_CardAction_Click(param), null);
            HybridFire_CardAction_Click_Command = new RelayCommand<string>((param) => HybridFire_CardAction_Click(param), null);
            Tag_CardAction_Click_Command = new RelayCommand<string>((param) => Tag_CardAction_Click(param), null);
            Addition_CardAction_Click_Command = new RelayCommand<string>((param) => Addition_CardAction_Click(param), null);

            #endregion

            _logHistoryPage = logHistoryPage;
            _mainWindow = mainWindow;
            _mainWindowViewModel = mainWindowViewModel;

            // The fields are always null in a fresh instance, so every page below is built once
            // per view model, up front, even if its card is never clicked.
            if (this.userLogPage == null)
            {
                this.userLogPage = new UserLogPage();
                UserLogPageViewModel userLogPageViewModel = new UserLogPageViewModel(this._mainWindowViewModel, this.userLogPage);
                this.userLogPage.DataContext = userLogPageViewModel;
            }

            // Built up front like the user log page, so both top-group cards switch to prebuilt
            // pages.
            if (this.evacuationTrainingLogPage == null)
            {
                this.evacuationTrainingLogPage = new EvacuationTrainingLogPage();
                EvacuationTrainingLogPageViewModel evacuationTrainingLogPageViewModel = new EvacuationTrainingLogPageViewModel(this._mainWindowViewModel, this.evacuationTrainingLogPage);
                this.evacuationTrainingLogPage.DataContext = evacuationTrainingLogPageViewModel;
            }

            /* 전체화재 구성 Pages */
            if (this.normalLogPage == null)
            {
                this.normalLogPage = new NormalLogPage();
                // This normal log view model is built from the main window view model alone, while
                // the others in this group also receive their page.
                ASNNormalLogPageViewModel normalLogPageViewModel = new ASNNormalLogPageViewModel(mainWindowViewModel);
                this.normalLogPage.DataContext = normalLogPageViewModel;
            }

            if (this.alarmLogPage == null)
            {
                this.alarmLogPage = new AlarmLogPage();
                // The last argument selects the group for the shared log view model types: 1 for
                // the pages reached from MultiFire cards, and 2 for the HybridFire pages built
                // below.
                AlarmLogPageViewModel alarmLogPageViewModel = new AlarmLogPageViewModel(this._mainWindowViewModel, this.alarmLogPage, 1);
                this.alarmLogPage.DataContext = alarmLogPageViewModel;
            }

            if (this.alarmConfirmLogPage == null)
            {
                this.alarmConfirmLogPage = new AlarmConfirmLogPage();
                AlarmConfirmLogPageViewModel alarmConfirmLogPageViewModel = new AlarmConfirmLogPageViewModel(this._mainWindowViewModel, this.alarmConfirmLogPage, 1);
                this.alarmConfirmLogPage.DataContext = alarmConfirmLogPageViewModel;
            }

            if (this.pendingLogPage == null)
            {
                this.pendingLogPage = new PendingLogPage();
                PendingLogPageViewModel pendingLogPageViewModel = new PendingLogPageViewModel(this._mainWindowViewModel, this.pendingLogPage, 1);
                this.pendingLogPage.DataContext = pendingLogPageViewModel;
            }

            if (this.scheduleLogPage == null)
            {
                this.scheduleLogPage = new ScheduleLogPage();
                ScheduleLogPageViewModel scheduleLogPageViewModel = new ScheduleLogPageViewModel(this._mainWindowViewModel, this.scheduleLogPage, 1);
                this.scheduleLogPage.DataContext = scheduleLogPageViewModel;
            }

            if (this.controlLogPage == null)
            {
                this.controlLogPage = new ControlLogPage();
                ControlLogPageViewModel controlLogPageViewModel = new ControlLogPageViewModel(this._mainWindowViewModel, this.controlLogPage, 1);
                this.controlLogPage.DataContext = controlLogPageViewModel;
            }

            /* 통합화재 구성 Pages */
            if (this.normalLogPageLSN == null)
            {
                // The hybrid group has its own normal log page type. Its alarm, confirm, pending
                // and schedule pages reuse the types above with argument 2.
                this.normalLogPageLSN = new NormalLogPage_LSN();
                LSNNormalLogPageViewModel normalLogPageViewModel = new LSNNormalLogPageViewModel(this._mainWindowViewModel, this.normalLogPageLSN);
                this.normalLogPageLSN.DataContext = normalLogPageViewModel;
            }

            if (this.alarmLogPageLSN == null)
            {
                this.alarmLogPageLSN = new AlarmLogPage();
                AlarmLogPageViewModel alarmLogPageViewModel = new AlarmLogPageViewModel(this._mainWindowViewModel, this.alarmLogPageLSN, 2);
                this.alarmLogPageLSN.DataContext = alarmLogPageViewModel;
            }

            if (this.alarmConfirmLogPageLSN == null)
            {
                this.alarmConfirmLogPageLSN = new AlarmConfirmLogPage();
                AlarmConfirmLogPageViewModel alarmConfirmLogPageViewModel = new AlarmConfirmLogPageViewModel(this._mainWindowViewModel, this.alarmConfirmLogPageLSN, 2);
                this.alarmConfirmLogPageLSN.DataContext = alarmConfirmLogPageViewModel;
            }

            if (this.pendingLogPageLSN == null)
            {
                this.pendingLogPageLSN = new PendingLogPage();
                PendingLogPageViewModel pendingLogPageViewModel = new PendingLogPageViewModel(this._mainWindowViewModel, this.pendingLogPageLSN, 2);
                this.pendingLogPageLSN.DataContext = pendingLogPageViewModel;
            }

            if (this.scheduleLogPageLSN == null)
            {
                this.scheduleLogPageLSN = new ScheduleLogPage();
                ScheduleLogPageViewModel scheduleLogPageViewModel = new ScheduleLogPageViewModel(this._mainWindowViewModel, this.scheduleLogPageLSN, 2);
                this.scheduleLogPageLSN.DataContext = scheduleLogPageViewModel;
            }


            /* Tag 구성 Pages */
            if (this.normalLogPageTag == null)
            {
                // Each tag page gets a dedicated view model type that takes only the main window
                // view model and the page.
                this.normalLogPageTag = new NormalLogPage_Tag();
                NormalLogPageViewModel_Tag normalLogPageViewModel_Tag = new NormalLogPageViewModel_Tag(mainWindowViewModel, this.normalLogPageTag);
                this.normalLogPageTag.DataContext = normalLogPageViewModel_Tag;
            }

            /* Message 구성 Pages */
            if (this.messageLogPageTag == null)
            {
                this.messageLogPageTag = new MessageLogPage_Tag();
                MessageLogPageViewModel_Tag MessageLogPageViewModel_Tag = new MessageLogPageViewModel_Tag(mainWindowViewModel, this.messageLogPageTag);
                this.messageLogPageTag.DataContext = MessageLogPageViewModel_Tag;
            }

            // The tag alarm page has its own type, not the shared AlarmLogPage used by both fire
            // groups.
            if (this.alarmLogPageTag == null)
            {
                this.alarmLogPageTag = new AlarmLogPage_Tag();
                AlarmLogPageViewModel_Tag alarmLogPageViewModel_Tag = new AlarmLogPageViewModel_Tag(mainWindowViewModel, this.alarmLogPageTag);
                this.alarmLogPageTag.DataContext = alarmLogPageViewModel_Tag;
            }

            /* Enter 구성 Pages */
            if (this.enterLogPageTag == null)
            {
                this.enterLogPageTag = new EnterLogPage_Tag();
                EnterLogPageViewModel_Tag enterLogPageViewModel_Tag = new EnterLogPageViewModel_Tag(mainWindowViewModel, this.enterLogPageTag);
                this.enterLogPageTag.DataContext = enterLogPageViewModel_Tag;
            }

            /* Visitor 구성 Pages */
            if (this.visitorLogPageTag == null)
            {
                this.visitorLogPageTag = new VisitorLogPage_Tag();
                VisitorLogPageViewModel_Tag visitorLogPageViewModel_Tag = new VisitorLogPageViewModel_Tag(mainWindowViewModel, this.visitorLogPageTag);
                this.visitorLogPageTag.DataContext = visitorLogPageViewModel_Tag;
            }

            /* 로그이력_부가 */
            if (this.normalLogPageAddition == null)
            {
                // The addition group has a single page, reached through index 0 of its command.
                this.normalLogPageAddition = new NormalLogPage_Addition();
                NormalLogPageViewModel_Addition normalLogPageViewModel_Addition = new NormalLogPageViewModel_Addition(this._mainWindowViewModel, this.normalLogPageAddition);
                this.normalLogPageAddition.DataContext = normalLogPageViewModel_Addition;
            }
        }

        private void LogHistoryPage_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #region 버튼 이벤트
        //최상단 카드 클릭
        private void CardAction_Click(string param)
        {
            // Convert.ToInt32 returns 0 for a null string and throws FormatException for
            // non-numeric text. A missing parameter therefore selects the first card, and bad text
            // throws out of the command.
            int result = System.Convert.ToInt32(param);
            switch (result) //사용자이력, 피난훈련이력
            {
                case 0:
                    this._mainWindowViewModel.FramePage = this.userLogPage;
                    break;

                case 1:
                    this._mainWindowViewModel.FramePage = this.evacuationTrainingLogPage;
                    break;
            }
        }

        private void MultiFire_CardAction_Click(string param)
        {
            int result = System.Convert.ToInt32(param);
            // Any index without a case leaves FramePage as it was. The same rule holds in every
            // handler below.
            switch (result) //전체화재
            {
                case 0:
                    // The page instance built in the constructor is shown each time, so its view
                    // model is the same object on every visit.
                    this._mainWindowViewModel.FramePage = this.normalLogPage;
                    break;

                case 1:
                    this._mainWindowViewModel.FramePage = this.alarmLogPage;
                    break;

                case 2:
                    this._mainWindowViewModel.FramePage = this.alarmConfirmLogPage;
                    break;

                case 3:
                    this._mainWindowViewModel.FramePage = this.pendingLogPage;
                    break;

                case 4:
                    this._mainWindowViewModel.FramePage = this.scheduleLogPage;
                    break;

                case 5:
                    this._mainWindowViewModel.FramePage = this.controlLogPage;
                    break;
            }
        }

        private void HybridFire_CardAction_Click(string param)
        {
            int result = System.Convert.ToInt32(param);
            // This group has no index 5, unlike the MultiFire group, which maps 5 to the control
            // log page.
            switch (result) //통합화재
            {
                case 0:
                    this._mainWindowViewModel.FramePage = this.normalLogPageLSN;
                    break;

                case 1:
                    this._mainWindowViewModel.FramePage = this.alarmLogPageLSN;
                    break;

                case 2:
                    this._mainWindowViewModel.FramePage = this.alarmConfirmLogPageLSN;
                    break;

                case 3:
                    this._mainWindowViewModel.FramePage = this.pendingLogPageLSN;
                    break;

                case 4:
                    this._mainWindowViewModel.FramePage = this.scheduleLogPageLSN;
                    break;
            }
        }

        private void Tag_CardAction_Click(string param)
        {
            int result = System.Convert.ToInt32(param);
            // Indices 0 to 4 map to the normal, message, alarm, enter and visitor tag pages.
            switch (result) //스마트Tag
            {
                case 0:
                    this._mainWindowViewModel.FramePage = this.normalLogPageTag;
                    break;

                case 1:
                    this._mainWindowViewModel.FramePage = this.messageLogPageTag;
                    break;

                case 2:
                    this._mainWindowViewModel.FramePage = this.alarmLogPageTag;
                    break;

                case 3:
                    this._mainWindowViewModel.FramePage = this.enterLogPageTag;
                    break;

                case 4:
                    this._mainWindowViewModel.FramePage = this.visitorLogPageTag;
                    break;
            }
        }

        private void Addition_CardAction_Click(string param)
        {
            int result = System.Convert.ToInt32(param);
            // Only index 0 exists in this group.
            switch (result) //부가 제어 이력
            {
                case 0:
                    this._mainWindowViewModel.FramePage = this.normalLogPageAddition;
                    break;
            }
        }
        #endregion

        // 창 크기 변경 감지
        private void LogHistoryPage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Every size change, including the first layout pass, recomputes the column count from
            // the new width.
            UpdateDynamicColumns(e.NewSize.Width);
        }

        // 현재 페이지 너비에 따라 DynamicColumns 변경
        private void UpdateDynamicColumns(double pageWidth)
        {
            // 웹사이트의 열 개수 계산 방식 적용
            DynamicColumns = System.Convert.ToString(pageWidth / 300, System.Globalization.CultureInfo.InvariantCulture).Split('.')[0];
            // The line above divides the width by 300 and formats the result with the invariant
            // culture, so the decimal separator is always '.'. It keeps only the text before that
            // point: 950 px gives 3.1666… → "3", and 900 gives exactly "3" with nothing to split.
            // The checks then clamp the value: 250 px gives "0", raised to "1", and 1200 px gives
            // "4", lowered to "3".
            if (byte.Parse(DynamicColumns) < 1)
                DynamicColumns = "1";
            if (byte.Parse(DynamicColumns) > 3)
                DynamicColumns = "3";
        }
    }
}
