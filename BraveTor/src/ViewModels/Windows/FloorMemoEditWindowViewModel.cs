/*
 * Creates or edits a text memo placed on the floor plan held by a monitoring page view model. The
 * chosen constructor sets the mode: the two-argument one adds a new memo, and the one taking a
 * MemoDataObject edits that memo. When the window loads, the bound properties and both color combo
 * boxes are filled with defaults or with the memo's values, and the color commands copy the picked
 * item's Tag into the color properties. Saving checks the inputs, asks for confirmation, then runs
 * the insert or update query. An insert also builds the memo control and adds it to the page's
 * node buffer and canvas; an update asks the page to refresh its nodes.
 */
using System;
using System.Linq;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Pages;
using BraveTor.ViewModels.UserControls;
using BraveTor.Views.UserControls;
using BraveTor.Views.Windows;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BraveTor.ViewModels.Windows
{
    class FloorMemoEditWindowViewModel : NotifyPropertyChanged
    {
        #region Field
        private string _Title = "";
        private string _MemoText = "";
        /// <summary>
        /// Font size is kept as a string for the text binding and the query calls; it is parsed
        /// with Convert.ToInt32 only when a new memo object is built.
        /// </summary>
        private string _MemoFontSize = "";
        private string _MemoFontWeight = "";
        private string _MemoFontColor = "";
        private string _MemoBackColor = "";
        #endregion


        #region Property
        /// <summary>
        /// Window heading set on load; resultMessage puts it into the success and failure notices,
        /// so it must be set before any save.
        /// </summary>
        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                _Title = value;
                OnPropertyChanged("Title");
            }
        }

        public string MemoText
        {
            get
            {
                return _MemoText;
            }
            set
            {
                _MemoText = value;
                OnPropertyChanged("MemoText");
            }
        }

        public string MemoFontSize
        {
            get
            {
                return _MemoFontSize;
            }
            set
            {
                _MemoFontSize = value;
                OnPropertyChanged("MemoFontSize");
            }
        }

        public string MemoFontWeight
        {
            get
            {
                return _MemoFontWeight;
            }
            set
            {
                _MemoFontWeight = value;
                OnPropertyChanged("MemoFontWeight");
            }
        }

        public string MemoFontColor
        {
            get
            {
                return _MemoFontColor;
            }
            set
            {
                _MemoFontColor = value;
                OnPropertyChanged("MemoFontColor");
            }
        }

        public string MemoBackColor
        {
            get
            {
                return _MemoBackColor;
            }
            set
            {
                _MemoBackColor = value;
                OnPropertyChanged("MemoBackColor");
            }
        }

        public ICommand FontColorChangedCommand { get; set; }
        public ICommand BackColorChangedCommand { get; set; }
        public ICommand SaveCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        #endregion


        #region Member Variable
        private MonitoringPageViewModel_Total _monitoringPageViewModel_Total;
        private FloorMemoEditWindow _floorMemoEditWindow;
        /// <summary>
        /// Memo being edited; null in add mode and read only when _nType is 1.
        /// </summary>
        private MemoDataObject _memoData;
        /// <summary>
        /// Mode flag set once by the constructor; CmdSaveDevice acts only on 0 or 1.
        /// </summary>
        private int _nType;
        #endregion


        #region Query
        private UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
        private InsertQuery_Postgre insertQuery_Postgre = new InsertQuery_Postgre();
        #endregion


        #region Constructor
        public FloorMemoEditWindowViewModel(MonitoringPageViewModel_Total monitoringPageViewModel_Total,
                                            FloorMemoEditWindow floorMemoEditWindow)
        {
            _monitoringPageViewModel_Total = monitoringPageViewModel_Total;
            _floorMemoEditWindow = floorMemoEditWindow;

            // Command RelayCommand, commandFunction, canCommandFunction
            FontColorChangedCommand = new RelayCommand<object>(CmdFontColorChanged, null);
            // Both color commands take the selected ComboBoxItem as their parameter.
            BackColorChangedCommand = new RelayCommand<object>(CmdBackColorChanged, null);
            SaveCommand = new RelayCommand(() => { CmdSaveDevice(); }, null);
            CancelCommand = new RelayCommand(() => { Cancel(); }, null);

            // Setup waits for Loaded so the window's combo boxes exist when their SelectedIndex is
            // set.
            _floorMemoEditWindow.Loaded += _floorMemoEditWindow_Loaded;

            _nType = 0;         // 0 : 추가, 1 : 편집
        }

        public FloorMemoEditWindowViewModel(MonitoringPageViewModel_Total monitoringPageViewModel_Total,
                                            FloorMemoEditWindow floorMemoEditWindow,
                                            MemoDataObject memoData)
        {
            _monitoringPageViewModel_Total = monitoringPageViewModel_Total;
            _floorMemoEditWindow = floorMemoEditWindow;
            _memoData = memoData;

            // Command RelayCommand, commandFunction, canCommandFunction
            FontColorChangedCommand = new RelayCommand<object>(CmdFontColorChanged, null);
            BackColorChangedCommand = new RelayCommand<object>(CmdBackColorChanged, null);
            SaveCommand = new RelayCommand(() => { CmdSaveDevice(); }, null);
            CancelCommand = new RelayCommand(() => { Cancel(); }, null);

            // As in the add constructor, the memo's values reach the bound properties only when
            // the window loads, so changes made to memoData before then are still shown.
            _floorMemoEditWindow.Loaded += _floorMemoEditWindow_Loaded;

            _nType = 1;         // 0 : 추가, 1 : 편집
        }
        #endregion


        #region Method
        // Loaded
        private void _floorMemoEditWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Add mode defaults: size "12", normal weight, black text on a transparent background,
            // with both combo boxes on their first item.
            if (_nType == 0)
            {
                Title = "메모 추가";
                MemoFontSize = "12";
                MemoFontWeight = "Normal";
                MemoFontColor = "Black";
                MemoBackColor = "Transparent";
                _floorMemoEditWindow.cb_fontColor.SelectedIndex = 0;
                _floorMemoEditWindow.cb_backColor.SelectedIndex = 0;
            }
            else if (_nType == 1)
            {
                Title = "메모 편집";
                MemoText = _memoData.text;
                // font_size is numeric on the memo object and becomes text here for the bound
                // property.
                MemoFontSize = Convert.ToString(_memoData.font_size);
                MemoFontWeight = _memoData.font_weight;
                MemoFontColor = _memoData.font_color;
                MemoBackColor = _memoData.back_color;

                // Selects the combo item whose Tag equals the stored color string; an unknown
                // color selects item 0.
                _floorMemoEditWindow.cb_fontColor.SelectedIndex = getColorComboboxItemIndex(
                                                                        _floorMemoEditWindow.cb_fontColor,
                                                                        MemoFontColor);
                _floorMemoEditWindow.cb_backColor.SelectedIndex = getColorComboboxItemIndex(
                                                                        _floorMemoEditWindow.cb_backColor,
                                                                        MemoBackColor);
            }
            return;
        }

        // FontColorChanged
        private async void CmdFontColorChanged(object selected)
        {
            // The selected item's Tag holds the color string that gets saved;
            // getColorComboboxItemIndex matches the same Tag when a memo is edited.
            ComboBoxItem selectedItem = selected as ComboBoxItem;

            MemoFontColor = selectedItem.Tag.ToString();
            return;
        }

        // BackColorChanged
        private async void CmdBackColorChanged(object selected)
        {
            ComboBoxItem selectedItem = selected as ComboBoxItem;

            MemoBackColor = selectedItem.Tag.ToString();
            return;
        }

        // Save
        private async void CmdSaveDevice()
        {
            // MessageBox - 확인
            if (string.IsNullOrWhiteSpace(MemoText))
            {
                // Checks stop at the first problem, show one error dialog, and keep the window
                // open with the input intact.
                new MessageBoxWindow("에러", "텍스트를 입력해주세요.", "").ShowDialog();
                return;
            }
            // Length is counted in bytes of Encoding.Default, not in characters, so characters
            // that take several bytes use up the limit faster; 100 bytes pass and 101 fail.
            if (System.Text.Encoding.Default.GetBytes(MemoText).Count() > 100)
            {
                new MessageBoxWindow("에러", "입력 가능한 텍스트 길이를 초과했습니다.", "100byte 미만으로 입력이 가능합니다.").ShowDialog();
                return;
            }
            // The load step fills these four values in both modes, so these checks matter mainly
            // when a bound field is cleared in the window.
            if (string.IsNullOrWhiteSpace(MemoFontSize))
            {
                new MessageBoxWindow("에러", "글꼴 크기를 선택해주세요.", "").ShowDialog();
                return;
            }
            if (string.IsNullOrWhiteSpace(MemoFontWeight))
            {
                new MessageBoxWindow("에러", "글꼴 두께를 선택해주세요.", "").ShowDialog();
                return;
            }
            if (string.IsNullOrWhiteSpace(MemoFontColor))
            {
                new MessageBoxWindow("에러", "글꼴 색상을 선택해주세요.", "").ShowDialog();
                return;
            }
            if (string.IsNullOrWhiteSpace(MemoBackColor))
            {
                new MessageBoxWindow("에러", "바탕 색상을 선택해주세요.", "").ShowDialog();
                return;
            }

            // Declining the confirmation skips saving but still reaches Cancel below, so the
            // window closes with nothing written.
            if (new MessageBoxYesNoWindow("", "해당 메모를 저장하시겠습니까?", "").ShowDialog().GetValueOrDefault())
            {
                // In add mode the insert returns the new memo's id; resultMessage treats any value
                // above zero as success.
                if (_nType == 0)
                {
                    // DB Query
                    // memo memo_id return
                    var returnValue = await insertQuery_Postgre.InsertMemoDataAsync(_monitoringPageViewModel_Total.floor_id,
                                                                                     MemoText,
                                                                                     MemoFontSize,
                                                                                     MemoFontWeight,
                                                                                     MemoFontColor,
                                                                                     MemoBackColor,
                                                                                     _monitoringPageViewModel_Total.mainWindowViewModel.user.id);
                    // On failure the notice is shown and the method returns, leaving the window
                    // open.
                    if (!resultMessage(returnValue))
                    {
                        return;
                    }

                    // Add memo
                    MemoDataObject memoData = new MemoDataObject((uint)returnValue);
                    memoData.text = MemoText;
                    // A new memo starts at the fixed coordinates 50.5, 50.5.
                    memoData.xpos = 50.5;
                    memoData.ypos = 50.5;
                    memoData.font_size = Convert.ToInt32(MemoFontSize);
                    memoData.font_weight = MemoFontWeight;
                    memoData.font_color = MemoFontColor;
                    memoData.back_color = MemoBackColor;

                    // The control and its view model are wired here by hand; setting DataContext
                    // lets code that walks the buffer or canvas reach the memo view model through
                    // the control.
                    MemoUserControl elementsControl = new MemoUserControl();
                    MemoUserControlViewModel elementsViewModel = new MemoUserControlViewModel(_monitoringPageViewModel_Total,
                                                                                                elementsControl,
                                                                                                memoData);
                    elementsControl.DataContext = elementsViewModel;

                    // Indexer assignment rather than Add, so an entry already under this key is
                    // replaced instead of throwing.
                    _monitoringPageViewModel_Total.buf_Nodes[memoData.id] = elementsControl;

                    // Adding the control to the canvas shows the memo at once, without reloading
                    // the page.
                    _monitoringPageViewModel_Total.content.Children.Add(elementsControl);
                }
                else if (_nType == 1)
                {
                    // DB Query
                    var returnValue = await updateQuery_Postgre.UpdateMemoDataAsync(_memoData.id,
                                                                                     MemoText,
                                                                                     MemoFontSize,
                                                                                     MemoFontWeight,
                                                                                     MemoFontColor,
                                                                                     MemoBackColor,
                                                                                     _monitoringPageViewModel_Total.mainWindowViewModel.user.id);
                    // The update takes the memo id and the edited values; on success the page's
                    // FastPageNodeUpdate is called instead of editing the control here.
                    if (!resultMessage(returnValue))
                    {
                        return;
                    }

                    // Update memo
                    _monitoringPageViewModel_Total.FastPageNodeUpdate();
                }
                else
                {
                    return;
                }
            }

            Cancel();
            return;
        }

        // Cancel
        private void Cancel()
        {
            // Shared by a finished save, a declined confirmation, and the cancel command.
            if (_floorMemoEditWindow != null)
            {
                _floorMemoEditWindow.Close();
            }
        }

        // Result Message
        private bool resultMessage(int result)
        {
            // Any positive result counts as success; zero or a negative value counts as failure,
            // and the caller then returns without closing.
            if (result > 0)
            {
                new MessageBoxWindow("알림", Title + "을(를) 완료하였습니다.", "").ShowDialog();
                return true;
            }
            else
            {
                new MessageBoxWindow("에러", Title + "을(를) 실패하였습니다.", "").ShowDialog();
                return false;
            }
        }

        // colorComboboxItemIndex
        private int getColorComboboxItemIndex(ComboBox combo, string tag)
        {
            // Starts at 0, so a tag found nowhere, or a combo with no ComboBoxItem entries,
            // selects the first item.
            int index = 0;
            for (var i = 0; i < combo.Items.Count; i++)
            {
                ComboBoxItem TempItem = combo.Items[i] as ComboBoxItem;
                if (TempItem != null)
                {
                    // Tag?.ToString() allows items without a Tag; the string comparison is ordinal
                    // and case-sensitive, so "black" does not match "Black".
                    if (TempItem.Tag?.ToString() == tag)
                    {
                        index = i;		// 해당 아이템 index 반환
                        break;
                    }
                }
            }
            return index;
        }
        #endregion
    }
}
