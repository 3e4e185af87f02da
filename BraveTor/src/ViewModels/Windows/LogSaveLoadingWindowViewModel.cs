/*
 * Lets the user pick an export format for one of several log or tag-setting pages, then shows a
 * loading panel while that page saves the file. Each constructor binds the window to one page view
 * model, stored as object, and builds the two commands the view binds to. Select_Click switches
 * the window from its selection panel to its loading panel. It then chooses Excel or CSV from the
 * numeric command parameter and awaits the matching save method on the stored page, passing this
 * instance along. Close_Click sets the isCancel flag and closes the window, and each new selection
 * resets that flag to false.
 */
using BraveTor.Commons;
using BraveTor.ViewModels.Pages;
using BraveTor.ViewModels.Pages.Settings;
using BraveTor.Views.Windows;
using System;
using System.Windows;
using System.Windows.Input;
using Wpf.Ui;
using Wpf.Ui.Controls;

namespace BraveTor.ViewModels.Windows
{
    /// <summary>
    /// View model for a LogSaveLoadingWindow. It inherits change notification from
    /// NotifyPropertyChanged, so each setter below refreshes its bindings through
    /// OnPropertyChanged.
    /// </summary>
    class LogSaveLoadingWindowViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// The window starts in selection mode, with the format choice panel visible and the
        /// loading panel hidden. Select_Click sets the reverse.
        /// </summary>
        private System.Windows.Visibility _VISI_SelectUI = System.Windows.Visibility.Visible;
        /// <summary>
        /// Hidden rather than Collapsed, so in WPF the loading panel keeps its layout space even
        /// before it appears.
        /// </summary>
        private System.Windows.Visibility _VISI_LoadingUI = System.Windows.Visibility.Hidden;
        /// <summary>
        /// Visible in both modes, so the close button stays available while a save is running.
        /// </summary>
        private System.Windows.Visibility _VISI_CloseBtn = System.Windows.Visibility.Visible;

        /// <summary>
        /// Progress for the loading panel; nothing in this class writes it, so it stays 0 unless
        /// code holding this instance sets ProgressValue.
        /// </summary>
        private double _ProgressValue = 0;
        private string _LoadingText = "";
        /// <summary>
        /// Cancellation flag: false from the start of each selection, true once Close_Click has
        /// run.
        /// </summary>
        private bool _isCancel = false;

        /// <summary>
        /// Window driven by this view model; every constructor sets it and Close_Click closes it.
        /// </summary>
        internal LogSaveLoadingWindow _logSaveLoadingWindow;
        /// <summary>
        /// Page view model whose data gets saved. It is typed as object so one field can hold any
        /// of the eighteen accepted page types, and Select_Click recovers the concrete type with a
        /// type switch.
        /// </summary>
        internal object _currentViewModel;

        #region _Getter, _Setter

        public Visibility VISI_SelectUI
        {
            get { return _VISI_SelectUI; }
            // Raises a notification only when the value changes, so assigning the same Visibility
            // again, as Select_Click does for VISI_CloseBtn, causes no binding refresh.
            set
            {
                if (_VISI_SelectUI != value)
                {
                    _VISI_SelectUI = value;
                    OnPropertyChanged(nameof(VISI_SelectUI));
                }
            }
        }
        public Visibility VISI_LoadingUI
        {
            get { return _VISI_LoadingUI; }
            set
            {
                if (_VISI_LoadingUI != value)
                {
                    _VISI_LoadingUI = value;
                    OnPropertyChanged(nameof(VISI_LoadingUI));
                }
            }
        }

        public Visibility VISI_CloseBtn
        {
            get { return _VISI_CloseBtn; }
            set
            {
                if (_VISI_CloseBtn != value)
                {
                    _VISI_CloseBtn = value;
                    OnPropertyChanged(nameof(VISI_CloseBtn));
                }
            }
        }

        public double ProgressValue
        {
            get { return _ProgressValue; }
            // Unlike the Visibility setters, this one raises a notification on every assignment,
            // even when the value is unchanged.
            set
            {
                _ProgressValue = value;
                OnPropertyChanged(nameof(ProgressValue));
            }
        }

        public string LoadingText
        {
            get { return _LoadingText; }
            // Also raises on every assignment and stores null as given, with no check.
            set
            {
                _LoadingText = value;
                OnPropertyChanged(nameof(LoadingText));
            }
        }

        /// <summary>
        /// Public, so any code holding this instance, including the page that receives it in
        /// Select_Click, can read or change the flag; every assignment raises a notification.
        /// </summary>
        public bool isCancel
        {
            get { return _isCancel; }
            set
            {
                _isCancel = value;
                OnPropertyChanged(nameof(isCancel));
            }
        }
        #endregion

        /// <summary>
        /// Bound by the view; its string parameter picks the file type, as decoded in Select_Click.
        /// </summary>
        public ICommand Select_Click_Command { get; }
        /// <summary>
        /// Takes no parameter; it cancels and closes, see Close_Click.
        /// </summary>
        public ICommand Close_Click_Command { get; }
        /// <summary>
        /// Every constructor has this same body and differs only in the page type. The overload
        /// picked at compile time decides which case in the Select_Click switches will match.
        /// Adding a page type needs a new constructor here plus a case in both switches, otherwise
        /// a selection for it saves nothing.
        /// </summary>
        public LogSaveLoadingWindowViewModel(UserLogPageViewModel userLogPageViewModel, LogSaveLoadingWindow logSaveLoadingWindow)
        {
            _currentViewModel = userLogPageViewModel;
            _logSaveLoadingWindow = logSaveLoadingWindow;

            // The typed command passes the view's argument straight to Select_Click as a string.
            Select_Click_Command = new RelayCommand<string>(Select_Click);
            // Built after both fields are set, so a command cannot reach Close_Click before the
            // window is stored.
            Close_Click_Command = new RelayCommand(Close_Click);
        }

        public LogSaveLoadingWindowViewModel(EvacuationTrainingLogPageViewModel evacuationTrainingLogPageViewModel, LogSaveLoadingWindow logSaveLoadingWindow)
        {
            _currentViewModel = evacuationTrainingLogPageViewModel;
            _logSaveLoadingWindow = logSaveLoadingWindow;

            Select_Click_Command = new RelayCommand<string>(Select_Click);
            Close_Click_Command = new RelayCommand(Close_Click);
        }
        public LogSaveLoadingWindowViewModel(ASNNormalLogPageViewModel asnNormalLogPageViewModel, LogSaveLoadingWindow logSaveLoadingWindow)
        {
            _currentViewModel = asnNormalLogPageViewModel;
            _logSaveLoadingWindow = logSaveLoadingWindow;

            Select_Click_Command = new RelayCommand<string>(Select_Click);
            Close_Click_Command = new RelayCommand(Close_Click);
        }

        public LogSaveLoadingWindowViewModel(LSNNormalLogPageViewModel lsnNormalLogPageViewModel, LogSaveLoadingWindow logSaveLoadingWindow)
        {
            _currentViewModel = lsnNormalLogPageViewModel;
            _logSaveLoadingWindow = logSaveLoadingWindow;

            Select_Click_Command = new RelayCommand<string>(Select_Click);
            Close_Click_Command = new RelayCommand(Close_Click);
        }

        public LogSaveLoadingWindowViewModel(AlarmLogPageViewModel alarmLogPageViewModel, LogSaveLoadingWindow logSaveLoadingWindow)
        {
            _currentViewModel = alarmLogPageViewModel;
            _logSaveLoadingWindow = logSaveLoadingWindow;

            Select_Click_Command = new RelayCommand<string>(Select_Click);
            Close_Click_Command = new RelayCommand(Close_Click);
        }
        public LogSaveLoadingWindowViewModel(AlarmConfirmLogPageViewModel alarmConfirmLogPageViewModel, LogSaveLoadingWindow logSaveLoadingWindow)
        {
            _currentViewModel = alarmConfirmLogPageViewModel;
            _logSaveLoadingWindow = logSaveLoadingWindow;

            Select_Click_Command = new RelayCommand<string>(Select_Click);
            Close_Click_Command = new RelayCommand(Close_Click);
        }

        public LogSaveLoadingWindowViewModel(PendingLogPageViewModel pendingLogPageViewModel, LogSaveLoadingWindow logSaveLoadingWindow)
        {
            _currentViewModel = pendingLogPageViewModel;
            _logSaveLoadingWindow = logSaveLoadingWindow;

            Select_Click_Command = new RelayCommand<string>(Select_Click);
            Close_Click_Command = new RelayCommand(Close_Click);
        }

        public LogSaveLoadingWindowViewModel(ScheduleLogPageViewModel scheduleLogPageViewModel, LogSaveLoadingWindow logSaveLoadingWindow)
        {
            _currentViewModel = scheduleLogPageViewModel;
            _logSaveLoadingWindow = logSaveLoadingWindow;

            Select_Click_Command = new RelayCommand<string>(Select_Click);
            Close_Click_Command = new RelayCommand(Close_Click);
        }

        public LogSaveLoadingWindowViewModel(ControlLogPageViewModel controlLogPageViewModel, LogSaveLoadingWindow logSaveLoadingWindow)
        {
            _currentViewModel = controlLogPageViewModel;
            _logSaveLoadingWindow = logSaveLoadingWindow;

            Select_Click_Command = new RelayCommand<string>(Select_Click);
            Close_Click_Command = new RelayCommand(Close_Click);
        }

        public LogSaveLoadingWindowViewModel(NormalLogPageViewModel_Tag normalLogPageViewModel_Tag, LogSaveLoadingWindow logSaveLoadingWindow)
        {
            _currentViewModel = normalLogPageViewModel_Tag;
            _logSaveLoadingWindow = logSaveLoadingWindow;

            Select_Click_Command = new RelayCommand<string>(Select_Click);
            Close_Click_Command = new RelayCommand(Close_Click);
        }

        public LogSaveLoadingWindowViewModel(MessageLogPageViewModel_Tag messageLogPageViewModel_Tag, LogSaveLoadingWindow logSaveLoadingWindow)
        {
            _currentViewModel = messageLogPageViewModel_Tag;
            _logSaveLoadingWindow = logSaveLoadingWindow;

            Select_Click_Command = new RelayCommand<string>(Select_Click);
            Close_Click_Command = new RelayCommand(Close_Click);
        }

        public LogSaveLoadingWindowViewModel(AlarmLogPageViewModel_Tag alarmLogPageViewModel_Tag, LogSaveLoadingWindow logSaveLoadingWindow)
        {
            _currentViewModel = alarmLogPageViewModel_Tag;
            _logSaveLoadingWindow = logSaveLoadingWindow;

            Select_Click_Command = new RelayCommand<string>(Select_Click);
            Close_Click_Command = new RelayCommand(Close_Click);
        }

        public LogSaveLoadingWindowViewModel(EnterLogPageViewModel_Tag enterLogPageViewModel_Tag, LogSaveLoadingWindow logSaveLoadingWindow)
        {
            _currentViewModel = enterLogPageViewModel_Tag;
            _logSaveLoadingWindow = logSaveLoadingWindow;

            Select_Click_Command = new RelayCommand<string>(Select_Click);
            Close_Click_Command = new RelayCommand(Close_Click);
        }

        public LogSaveLoadingWindowViewModel(VisitorLogPageViewModel_Tag visitorLogPageViewModel_Tag, LogSaveLoadingWindow logSaveLoadingWindow)
        {
            _currentViewModel = visitorLogPageViewModel_Tag;
            _logSaveLoadingWindow = logSaveLoadingWindow;

            Select_Click_Command = new RelayCommand<string>(Select_Click);
            Close_Click_Command = new RelayCommand(Close_Click);
        }
        /// <summary>
        /// Same pattern for a settings page rather than a log page; Select_Click treats it the same
        /// way, calling its Excel or CSV save method.
        /// </summary>
        public LogSaveLoadingWindowViewModel(SettingTagViewModel_Employee settingTagViewModel_Employee, LogSaveLoadingWindow logSaveLoadingWindow)
        {
            _currentViewModel = settingTagViewModel_Employee;
            _logSaveLoadingWindow = logSaveLoadingWindow;

            Select_Click_Command = new RelayCommand<string>(Select_Click);
            Close_Click_Command = new RelayCommand(Close_Click);
        }

        public LogSaveLoadingWindowViewModel(SettingTagViewModel_Visitor settingTagViewModel_Visitor, LogSaveLoadingWindow logSaveLoadingWindow)
        {
            _currentViewModel = settingTagViewModel_Visitor;
            _logSaveLoadingWindow = logSaveLoadingWindow;

            Select_Click_Command = new RelayCommand<string>(Select_Click);
            Close_Click_Command = new RelayCommand(Close_Click);
        }

        public LogSaveLoadingWindowViewModel(SettingTagViewModel_Company settingTagViewModel_Company, LogSaveLoadingWindow logSaveLoadingWindow)
        {
            _currentViewModel = settingTagViewModel_Company;
            _logSaveLoadingWindow = logSaveLoadingWindow;

            Select_Click_Command = new RelayCommand<string>(Select_Click);
            Close_Click_Command = new RelayCommand(Close_Click);
        }

        /// <summary>
        /// Last accepted type; the final case in each Select_Click switch handles it.
        /// </summary>
        public LogSaveLoadingWindowViewModel(NormalLogPageViewModel_Addition normalLogPageViewModel_Addition, LogSaveLoadingWindow logSaveLoadingWindow)
        {
            _currentViewModel = normalLogPageViewModel_Addition;
            _logSaveLoadingWindow = logSaveLoadingWindow;

            Select_Click_Command = new RelayCommand<string>(Select_Click);
            Close_Click_Command = new RelayCommand(Close_Click);
        }

        /// <summary>
        /// Handles the format choice. Being async void, it hands control back to the command at its
        /// first await, and the window stays in loading mode while the page's save runs.
        /// </summary>
        async void Select_Click(string parameter)
        {
            // Reset before the save starts, so the page reads false unless Close_Click runs during
            // this save.
            isCancel = false;
            // Switched before the awaited save, so the loading panel is already showing when the
            // page starts. Nothing later restores the selection panel, so the window stays in
            // loading mode after the save returns.
            VISI_SelectUI = Visibility.Hidden;
            VISI_LoadingUI = Visibility.Visible;
            // Set again even though it starts Visible; the setter's equality check makes this a
            // no-op unless other code hid the button.
            VISI_CloseBtn = Visibility.Visible;

            // Examples: "1" gives 1 (Excel) and "2" gives 2 (CSV). Null gives 0 and "abc" throws
            // FormatException. Any other number, such as "3", matches neither branch, so the
            // window switches to loading mode and nothing is saved.
            var fileType = Convert.ToInt32(parameter);

            // Value 1 selects the Excel export.
            if (fileType == 1)
            {
                // Cases are tested top to bottom against the runtime type, and the first match
                // wins. A value whose type is not listed falls through with no save. For example,
                // a window built with an AlarmLogPageViewModel skips the earlier cases and awaits
                // that page's ShowSaveFileDialog_Excel.
                switch (_currentViewModel)
                {
                    case UserLogPageViewModel vm:
                        // Passing this gives the page access to this instance's ProgressValue,
                        // LoadingText and isCancel while it saves.
                        await vm.ShowSaveFileDialog_Excel(this);
                        break;

                    case EvacuationTrainingLogPageViewModel vm:
                        await vm.ShowSaveFileDialog_Excel(this);
                        break;

                    case ASNNormalLogPageViewModel vm:
                        await vm.ShowSaveFileDialog_Excel(this);
                        break;

                    case LSNNormalLogPageViewModel vm:
                        await vm.ShowSaveFileDialog_Excel(this);
                        break;

                    case AlarmLogPageViewModel vm:
                        await vm.ShowSaveFileDialog_Excel(this);
                        break;

                    case AlarmConfirmLogPageViewModel vm:
                        await vm.ShowSaveFileDialog_Excel(this);
                        break;

                    case PendingLogPageViewModel vm:
                        await vm.ShowSaveFileDialog_Excel(this);
                        break;

                    case ScheduleLogPageViewModel vm:
                        await vm.ShowSaveFileDialog_Excel(this);
                        break;

                    case ControlLogPageViewModel vm:
                        await vm.ShowSaveFileDialog_Excel(this);
                        break;

                    case NormalLogPageViewModel_Tag vm:
                        await vm.ShowSaveFileDialog_Excel(this);
                        break;

                    case MessageLogPageViewModel_Tag vm:
                        await vm.ShowSaveFileDialog_Excel(this);
                        break;

                    case AlarmLogPageViewModel_Tag vm:
                        await vm.ShowSaveFileDialog_Excel(this);
                        break;

                    case EnterLogPageViewModel_Tag vm:
                        await vm.ShowSaveFileDialog_Excel(this);
                        break;

                    case VisitorLogPageViewModel_Tag vm:
                        await vm.ShowSaveFileDialog_Excel(this);
                        break;

                    case SettingTagViewModel_Employee vm:
                        await vm.ShowSaveFileDialog_Excel(this);
                        break;

                    case SettingTagViewModel_Visitor vm:
                        await vm.ShowSaveFileDialog_Excel(this);
                        break;

                    case SettingTagViewModel_Company vm:
                        await vm.ShowSaveFileDialog_Excel(this);
                        break;

                    case NormalLogPageViewModel_Addition vm:
                        await vm.ShowSaveFileDialog_Excel(this);
                        break;
                }
            }
            else if (fileType == 2)
            {
                // Value 2 selects CSV. This switch mirrors the Excel one case for case, so the two
                // must stay in step when a page type is added or removed.
                switch (_currentViewModel)
                {
                    case UserLogPageViewModel vm:
                        // Same call pattern as the Excel branch, with this passed so the page can
                        // reach the same progress and cancel properties.
                        await vm.ShowSaveFileDialog_CSV(this);
                        break;

                    case EvacuationTrainingLogPageViewModel vm:
                        await vm.ShowSaveFileDialog_CSV(this);
                        break;

                    case ASNNormalLogPageViewModel vm:
                        await vm.ShowSaveFileDialog_CSV(this);
                        break;

                    case LSNNormalLogPageViewModel vm:
                        await vm.ShowSaveFileDialog_CSV(this);
                        break;

                    case AlarmLogPageViewModel vm:
                        await vm.ShowSaveFileDialog_CSV(this);
                        break;

                    case AlarmConfirmLogPageViewModel vm:
                        await vm.ShowSaveFileDialog_CSV(this);
                        break;

                    case PendingLogPageViewModel vm:
                        await vm.ShowSaveFileDialog_CSV(this);
                        break;

                    case ScheduleLogPageViewModel vm:
                        await vm.ShowSaveFileDialog_CSV(this);
                        break;

                    case ControlLogPageViewModel vm:
                        await vm.ShowSaveFileDialog_CSV(this);
                        break;

                    case NormalLogPageViewModel_Tag vm:
                        await vm.ShowSaveFileDialog_CSV(this);
                        break;

                    case MessageLogPageViewModel_Tag vm:
                        await vm.ShowSaveFileDialog_CSV(this);
                        break;

                    case AlarmLogPageViewModel_Tag vm:
                        await vm.ShowSaveFileDialog_CSV(this);
                        break;

                    case EnterLogPageViewModel_Tag vm:
                        await vm.ShowSaveFileDialog_CSV(this);
                        break;

                    case VisitorLogPageViewModel_Tag vm:
                        await vm.ShowSaveFileDialog_CSV(this);
                        break;

                    case SettingTagViewModel_Employee vm:
                        await vm.ShowSaveFileDialog_CSV(this);
                        break;

                    case SettingTagViewModel_Visitor vm:
                        await vm.ShowSaveFileDialog_CSV(this);
                        break;

                    case SettingTagViewModel_Company vm:
                        await vm.ShowSaveFileDialog_CSV(this);
                        break;

                    case NormalLogPageViewModel_Addition vm:
                        // The last case. Any type not matched by now ends the method with no save
                        // and the loading panel still showing.
                        await vm.ShowSaveFileDialog_CSV(this);
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the flag before closing, so code still awaiting a save that later reads isCancel
        /// sees true, even though the window is gone. The view model itself stays reachable by any
        /// page that holds a reference to it.
        /// </summary>
        void Close_Click()
        {
            isCancel = true;
            // Closes the window stored by the constructor; reopening needs a new window, and the
            // next Select_Click on this instance resets isCancel to false.
            _logSaveLoadingWindow.Close();
        }
    }
}
