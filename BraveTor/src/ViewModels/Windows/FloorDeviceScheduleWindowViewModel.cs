/*
 * Backs a dialog that creates, edits, replaces or deletes the weekly flame, smoke and temperature
 * filter schedule of one device, keyed by its MAC value. The constructor wires the commands and
 * starts GetFilteredSensors, which reads the stored rows, sets the mode in nType and fills three
 * parallel groups of bindable properties, unpacking each week byte into seven day flags.
 * CmdSaveDevice validates those properties, packs the days back into a byte and inserts, updates
 * or replaces the row. It then writes a log entry and refreshes the monitoring page and the device
 * list. CmdDeleteDevice follows the same confirm, memo, log and refresh steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using System.Windows;
using BraveTor.Views.Pages;
using BraveTor.Views.Windows;
using BraveTor.Models;
using BraveTor.ViewModels.Pages;

namespace BraveTor.ViewModels.Windows
{
    /// <summary>
    /// Holds the state of one schedule window, bound to it through property change notifications.
    /// The flame, smoke and temperature groups each repeat the same shape: a switch-enable flag, a
    /// switch-checked flag, a grid-enable flag, seven day flags and four time strings.
    /// </summary>
    internal class FloorDeviceScheduleWindowViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Set by GetFilteredSensors to one of two titles, depending on whether a single stored row
        /// was found. CmdSaveDevice also uses it as the subject text of its result messages.
        /// </summary>
        private String _Title = "";
        
        /* 불꽃 */
        private Boolean _enable_FlameFilterSwitch = true;
        /// <summary>
        /// The flag that save logic treats as "this filter is on": it gates validation, is copied
        /// into filter_flame and decides whether times and days are written.
        /// </summary>
        private Boolean _enable_FlameFilterGrid;
        /// <summary>
        /// Mirrors the flame toggle; CmdFilterSwitch reads it to decide between enabling the grid
        /// and clearing the group.
        /// </summary>
        private Boolean _isCheck_FlameFilterSwitch;
        /// <summary>
        /// Day flags, Monday to Sunday, each mapping to one bit of the stored week byte, with
        /// Monday as the lowest bit.
        /// </summary>
        private Boolean _flame_Mon;
        private Boolean _flame_Tue;
        private Boolean _flame_Wed;
        private Boolean _flame_Thu;
        private Boolean _flame_Fri;
        private Boolean _flame_Sat;
        private Boolean _flame_Sun;
        /// <summary>
        /// Hours and minutes are held as strings for binding; "0" is the cleared value that
        /// ClearFlameFilter restores and that the all-zero check in CmdSaveDevice compares against.
        /// </summary>
        private String _flame_StartHour = "0";
        private String _flame_StartMinute = "0";
        private String _flame_EndHour = "0";
        private String _flame_EndMinute = "0";
        
        /* 연기 */
        private Boolean _enable_SmokeFilterSwitch = true;
        /// <summary>
        /// Same role as the flame grid flag: it decides whether smoke data is validated and written
        /// on save.
        /// </summary>
        private Boolean _enable_SmokeFilterGrid;
        /// <summary>
        /// Checked state of the smoke toggle, read by CmdFilterSwitch with the "Smoke" parameter.
        /// </summary>
        private Boolean _isCheck_SmokeFilterSwitch;
        private Boolean _smoke_Mon;
        private Boolean _smoke_Tue;
        private Boolean _smoke_Wed;
        private Boolean _smoke_Thu;
        private Boolean _smoke_Fri;
        private Boolean _smoke_Sat;
        private Boolean _smoke_Sun;
        /// <summary>
        /// Smoke times default to "0", matching ClearSmokeFilter and the all-zero check on save.
        /// </summary>
        private String _smoke_StartHour = "0";
        private String _smoke_StartMinute = "0";
        private String _smoke_EndHour = "0";
        private String _smoke_EndMinute = "0";
        
        /* 온도 */
        private Boolean _enable_TemperFilterSwitch = true;
        /// <summary>
        /// Same role as the flame grid flag, for the temperature group.
        /// </summary>
        private Boolean _enable_TemperFilterGrid;
        /// <summary>
        /// Checked state of the temperature toggle, read by CmdFilterSwitch with the "Temper"
        /// parameter.
        /// </summary>
        private Boolean _isCheck_TemperFilterSwitch;
        private Boolean _temper_Mon;
        private Boolean _temper_Tue;
        private Boolean _temper_Wed;
        private Boolean _temper_Thu;
        private Boolean _temper_Fri;
        private Boolean _temper_Sat;
        private Boolean _temper_Sun;
        /// <summary>
        /// Temperature times default to "0", matching ClearTemperFilter and the all-zero check on
        /// save.
        /// </summary>
        private String _temper_StartHour = "0";
        private String _temper_StartMinute = "0";
        private String _temper_EndHour = "0";
        private String _temper_EndMinute = "0";

        /// <summary>
        /// Query helpers used by GetFilteredSensors, CmdSaveDevice and CmdDeleteDevice; each call
        /// returns a row count or result code that resultMessage treats as failed when it is zero
        /// or below.
        /// </summary>
        InsertQuery_Postgre insertQuery_Postgre = new InsertQuery_Postgre();
        SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
        DeleteQuery_Postgre deleteQuery_Postgre = new DeleteQuery_Postgre();

        /* 기본 */
        MonitoringPageViewModel_Total _monitoringPageViewModel_Total;
        /// <summary>
        /// The window this view model closes in Cancel; a null value makes Cancel do nothing.
        /// </summary>
        FloorDeviceScheduleWindow _floorDeviceScheduleWindow;
        /// <summary>
        /// Optional list view model whose GetDevices is called after a successful save or delete so
        /// the list reflects the change.
        /// </summary>
        ScheduleDeviceListWindowViewModel _scheduleDeviceListWindowViewModel;
        /// <summary>
        /// Device MAC value; it selects the stored rows, seeds every FilterDataObject and picks
        /// which filter groups are enabled by range.
        /// </summary>
        uint _mac;
        /// <summary>
        /// Passed to every log insert along with the memo text.
        /// </summary>
        string _user_id;
        /// <summary>
        /// Passed unchanged to the log inserts; the constructor overwrites the initial 1.
        /// </summary>
        int _deviceType = 1;
        /// <summary>
        /// Mode flag: 1 when no row exists (insert), 2 when exactly one exists (update), 3 when
        /// several exist (delete all, then insert). CmdSaveDevice sets it to 1 after a replace, and
        /// CmdDeleteDevice refuses to run while it is 1.
        /// </summary>
        int nType = 1;

        /// <summary>
        /// Unlike the other setters, this one raises the change notification even when the value
        /// does not change.
        /// </summary>
        public string Title { get { return _Title; } set
            {
                _Title = value;
                OnPropertyChanged("Title");
            } }

        #region 불꽃
        /// <summary>
        /// Controls whether the user can operate the flame toggle at all; GetFilteredSensors turns
        /// it off for MAC ranges that have no flame filter.
        /// </summary>
        public Boolean Enable_FlameFilterSwitch { get { return _enable_FlameFilterSwitch; } set
            {
                if (_enable_FlameFilterSwitch != value)
                {
                    _enable_FlameFilterSwitch = value;
                    OnPropertyChanged("Enable_FlameFilterSwitch");
                }
            } }

        /// <summary>
        /// Every setter in these regions raises its notification only when the value actually
        /// changes, so reassigning the same value does not refresh bindings.
        /// </summary>
        public Boolean Enable_FlameFilterGrid { get { return _enable_FlameFilterGrid; } set
            {
                if (_enable_FlameFilterGrid != value)
                {
                    _enable_FlameFilterGrid = value;
                    OnPropertyChanged("Enable_FlameFilterGrid");
                }
            } }

        /// <summary>
        /// Set from the stored filter_flame value in edit mode, so the toggle shows the saved
        /// on/off state.
        /// </summary>
        public Boolean IsCheck_FlameFilterSwitch { get { return _isCheck_FlameFilterSwitch; } set
            {
                if (_isCheck_FlameFilterSwitch != value)
                {
                    _isCheck_FlameFilterSwitch = value;
                    OnPropertyChanged("IsCheck_FlameFilterSwitch");
                }
            } }

        /// <summary>
        /// Week bit 0, value 1.
        /// </summary>
        public Boolean Flame_Mon { get { return _flame_Mon; } set
            {
                if (_flame_Mon != value)
                {
                    _flame_Mon = value;
                    OnPropertyChanged("Flame_Mon");
                }
            } }

        /// <summary>
        /// Week bit 1, value 2.
        /// </summary>
        public Boolean Flame_Tue { get { return _flame_Tue; } set
            {
                if (_flame_Tue != value)
                {
                    _flame_Tue = value;
                    OnPropertyChanged("Flame_Tue");
                }
            } }

        /// <summary>
        /// Week bit 2, value 4.
        /// </summary>
        public Boolean Flame_Wed { get { return _flame_Wed; } set
            {
                if (_flame_Wed != value)
                {
                    _flame_Wed = value;
                    OnPropertyChanged("Flame_Wed");
                }
            } }

        /// <summary>
        /// Week bit 3, value 8.
        /// </summary>
        public Boolean Flame_Thu { get { return _flame_Thu; } set
            {
                if (_flame_Thu != value)
                {
                    _flame_Thu = value;
                    OnPropertyChanged("Flame_Thu");
                }
            } }

        /// <summary>
        /// Week bit 4, value 16.
        /// </summary>
        public Boolean Flame_Fri { get { return _flame_Fri; } set
            {
                if (_flame_Fri != value)
                {
                    _flame_Fri = value;
                    OnPropertyChanged("Flame_Fri");
                }
            } }

        /// <summary>
        /// Week bit 5, value 32.
        /// </summary>
        public Boolean Flame_Sat { get { return _flame_Sat; } set
            {
                if (_flame_Sat != value)
                {
                    _flame_Sat = value;
                    OnPropertyChanged("Flame_Sat");
                }
            } }

        /// <summary>
        /// Week bit 6, value 64; bit 7 of the week byte is never read or set.
        /// </summary>
        public Boolean Flame_Sun { get { return _flame_Sun; } set
            {
                if (_flame_Sun != value)
                {
                    _flame_Sun = value;
                    OnPropertyChanged("Flame_Sun");
                }
            } }

        /// <summary>
        /// Must hold a string that int.Parse and Convert.ToByte accept when the flame grid is
        /// enabled, because CmdSaveDevice parses it into a TimeSpan and then into a byte.
        /// </summary>
        public string Flame_StartHour { get { return _flame_StartHour; } set
            {
                if (_flame_StartHour != value)
                {
                    _flame_StartHour = value;
                    OnPropertyChanged("Flame_StartHour");
                }
            }
        }
        /// <summary>
        /// Parsed with int.Parse as the minute part of the flame start TimeSpan, then stored
        /// through Convert.ToByte.
        /// </summary>
        public string Flame_StartMinute { get { return _flame_StartMinute; } set
            {
                if (_flame_StartMinute != value)
                {
                    _flame_StartMinute = value;
                    OnPropertyChanged("Flame_StartMinute");
                }
            }
        }
        /// <summary>
        /// Parsed as the hour of the flame end time; CmdSaveDevice rejects the schedule when the
        /// start time comes after it.
        /// </summary>
        public string Flame_EndHour { get { return _flame_EndHour; } set
            {
                if (_flame_EndHour != value)
                {
                    _flame_EndHour = value;
                    OnPropertyChanged("Flame_EndHour");
                }
            }
        }
        /// <summary>
        /// Minute of the flame end time, stored through Convert.ToByte into filter_flame_rel_min.
        /// </summary>
        public string Flame_EndMinute { get { return _flame_EndMinute; } set
            {
                if (_flame_EndMinute != value)
                {
                    _flame_EndMinute = value;
                    OnPropertyChanged("Flame_EndMinute");
                }
            }
        }
        

        #endregion
        #region 연기
        /// <summary>
        /// Controls whether the smoke toggle can be used; it is turned off for the lower MAC range,
        /// where only temperature is configurable.
        /// </summary>
        public Boolean Enable_SmokeFilterSwitch { get { return _enable_SmokeFilterSwitch; } set
            {
                if (_enable_SmokeFilterSwitch != value)
                {
                    _enable_SmokeFilterSwitch = value;
                    OnPropertyChanged("Enable_SmokeFilterSwitch");
                }
            } }

        /// <summary>
        /// Whether smoke filtering is on; CmdSaveDevice copies it into filter_smoke.
        /// </summary>
        public Boolean Enable_SmokeFilterGrid { get { return _enable_SmokeFilterGrid; } set
            {
                if (_enable_SmokeFilterGrid != value)
                {
                    _enable_SmokeFilterGrid = value;
                    OnPropertyChanged("Enable_SmokeFilterGrid");
                }
            } }

        /// <summary>
        /// Set from filter_smoke in edit mode; it follows the same toggle rules as the flame group.
        /// </summary>
        public Boolean IsCheck_SmokeFilterSwitch { get { return _isCheck_SmokeFilterSwitch; } set
            {
                if (_isCheck_SmokeFilterSwitch != value)
                {
                    _isCheck_SmokeFilterSwitch = value;
                    OnPropertyChanged("IsCheck_SmokeFilterSwitch");
                }
            } }

        /// <summary>
        /// The smoke day flags use the same bit weights as the flame days: Monday 1 through Sunday
        /// 64.
        /// </summary>
        public Boolean Smoke_Mon { get { return _smoke_Mon; } set
            {
                if (_smoke_Mon != value)
                {
                    _smoke_Mon = value;
                    OnPropertyChanged("Smoke_Mon");
                }
            } }

        public Boolean Smoke_Tue { get { return _smoke_Tue; } set
            {
                if (_smoke_Tue != value)
                {
                    _smoke_Tue = value;
                    OnPropertyChanged("Smoke_Tue");
                }
            } }

        public Boolean Smoke_Wed { get { return _smoke_Wed; } set
            {
                if (_smoke_Wed != value)
                {
                    _smoke_Wed = value;
                    OnPropertyChanged("Smoke_Wed");
                }
            } }

        public Boolean Smoke_Thu { get { return _smoke_Thu; } set
            {
                if (_smoke_Thu != value)
                {
                    _smoke_Thu = value;
                    OnPropertyChanged("Smoke_Thu");
                }
            } }

        public Boolean Smoke_Fri { get { return _smoke_Fri; } set
            {
                if (_smoke_Fri != value)
                {
                    _smoke_Fri = value;
                    OnPropertyChanged("Smoke_Fri");
                }
            } }

        public Boolean Smoke_Sat { get { return _smoke_Sat; } set
            {
                if (_smoke_Sat != value)
                {
                    _smoke_Sat = value;
                    OnPropertyChanged("Smoke_Sat");
                }
            } }

        public Boolean Smoke_Sun { get { return _smoke_Sun; } set
            {
                if (_smoke_Sun != value)
                {
                    _smoke_Sun = value;
                    OnPropertyChanged("Smoke_Sun");
                }
            } }

        /// <summary>
        /// Smoke hour and minute strings follow the same parse and byte conversion rules as the
        /// flame times.
        /// </summary>
        public string Smoke_StartHour { get { return _smoke_StartHour; } set
            {
                if (_smoke_StartHour != value)
                {
                    _smoke_StartHour = value;
                    OnPropertyChanged("Smoke_StartHour");
                }
            }
        }
        public string Smoke_StartMinute { get { return _smoke_StartMinute; } set
            {
                if (_smoke_StartMinute != value)
                {
                    _smoke_StartMinute = value;
                    OnPropertyChanged("Smoke_StartMinute");
                }
            }
        }
        public string Smoke_EndHour { get { return _smoke_EndHour; } set
            {
                if (_smoke_EndHour != value)
                {
                    _smoke_EndHour = value;
                    OnPropertyChanged("Smoke_EndHour");
                }
            }
        }
        public string Smoke_EndMinute { get { return _smoke_EndMinute; } set
            {
                if (_smoke_EndMinute != value)
                {
                    _smoke_EndMinute = value;
                    OnPropertyChanged("Smoke_EndMinute");
                }
            }
        }


        #endregion
        #region 온도
        /// <summary>
        /// Controls whether the temperature toggle can be used; it is turned off only for the upper
        /// MAC range.
        /// </summary>
        public Boolean Enable_TemperFilterSwitch { get { return _enable_TemperFilterSwitch; } set
            {
                if (_enable_TemperFilterSwitch != value)
                {
                    _enable_TemperFilterSwitch = value;
                    OnPropertyChanged("Enable_TemperFilterSwitch");
                }
            } }

        /// <summary>
        /// Whether temperature filtering is on; CmdSaveDevice copies it into filter_temper.
        /// </summary>
        public Boolean Enable_TemperFilterGrid { get { return _enable_TemperFilterGrid; } set
            {
                if (_enable_TemperFilterGrid != value)
                {
                    _enable_TemperFilterGrid = value;
                    OnPropertyChanged("Enable_TemperFilterGrid");
                }
            } }

        /// <summary>
        /// Set from filter_temper in edit mode.
        /// </summary>
        public Boolean IsCheck_TemperFilterSwitch { get { return _isCheck_TemperFilterSwitch; } set
            {
                if (_isCheck_TemperFilterSwitch != value)
                {
                    _isCheck_TemperFilterSwitch = value;
                    OnPropertyChanged("IsCheck_TemperFilterSwitch");
                }
            } }

        /// <summary>
        /// The temperature day flags use the same bit weights: Monday 1 through Sunday 64.
        /// </summary>
        public Boolean Temper_Mon { get { return _temper_Mon; } set
            {
                if (_temper_Mon != value)
                {
                    _temper_Mon = value;
                    OnPropertyChanged("Temper_Mon");
                }
            } }

        public Boolean Temper_Tue { get { return _temper_Tue; } set
            {
                if (_temper_Tue != value)
                {
                    _temper_Tue = value;
                    OnPropertyChanged("Temper_Tue");
                }
            } }

        public Boolean Temper_Wed { get { return _temper_Wed; } set
            {
                if (_temper_Wed != value)
                {
                    _temper_Wed = value;
                    OnPropertyChanged("Temper_Wed");
                }
            } }

        public Boolean Temper_Thu { get { return _temper_Thu; } set
            {
                if (_temper_Thu != value)
                {
                    _temper_Thu = value;
                    OnPropertyChanged("Temper_Thu");
                }
            } }

        public Boolean Temper_Fri { get { return _temper_Fri; } set
            {
                if (_temper_Fri != value)
                {
                    _temper_Fri = value;
                    OnPropertyChanged("Temper_Fri");
                }
            } }

        public Boolean Temper_Sat { get { return _temper_Sat; } set
            {
                if (_temper_Sat != value)
                {
                    _temper_Sat = value;
                    OnPropertyChanged("Temper_Sat");
                }
            } }

        public Boolean Temper_Sun { get { return _temper_Sun; } set
            {
                if (_temper_Sun != value)
                {
                    _temper_Sun = value;
                    OnPropertyChanged("Temper_Sun");
                }
            } }

        /// <summary>
        /// Temperature hour and minute strings follow the same parse and byte conversion rules as
        /// the flame times.
        /// </summary>
        public string Temper_StartHour { get { return _temper_StartHour; } set
            {
                if (_temper_StartHour != value)
                {
                    _temper_StartHour = value;
                    OnPropertyChanged("Temper_StartHour");
                }
            }
        }
        public string Temper_StartMinute { get { return _temper_StartMinute; } set
            {
                if (_temper_StartMinute != value)
                {
                    _temper_StartMinute = value;
                    OnPropertyChanged("Temper_StartMinute");
                }
            }
        }
        public string Temper_EndHour { get { return _temper_EndHour; } set
            {
                if (_temper_EndHour != value)
                {
                    _temper_EndHour = value;
                    OnPropertyChanged("Temper_EndHour");
                }
            }
        }
        public string Temper_EndMinute { get { return _temper_EndMinute; } set
            {
                if (_temper_EndMinute != value)
                {
                    _temper_EndMinute = value;
                    OnPropertyChanged("Temper_EndMinute");
                }
            }
        }


        #endregion

        #region 커맨드

        /// <summary>
        /// The four filter commands take "Flame", "Smoke" or "Temper" as their parameter; any other
        /// string makes them do nothing.
        /// </summary>
        public ICommand FilterSwitchCommand { get; }
        public ICommand CheckAllWeekCommand { get; }
        public ICommand CheckWeekdaysCommand { get; }
        public ICommand CheckWeekendsCommand { get; }
        /// <summary>
        /// Save, Delete and Cancel take no parameter and run the handlers below.
        /// </summary>
        public ICommand SaveCommand { get; set; }
        public ICommand DeleteCommand { get; set; }
        public ICommand CancelCommand { get; set; }


        #endregion
        /// <summary>
        /// Stores the collaborators and MAC, builds the commands, then starts the load. The
        /// monitoring page view model, the window and the list view model may each be null; every
        /// use of them is guarded.
        /// </summary>
        public FloorDeviceScheduleWindowViewModel(MonitoringPageViewModel_Total monitoringPageViewModel_Total, FloorDeviceScheduleWindow floorDeviceScheduleWindow, ScheduleDeviceListWindowViewModel scheduleDeviceListWindowViewModel, uint mac, string user_id, int deviceType)
        {
            _monitoringPageViewModel_Total = monitoringPageViewModel_Total;
            _floorDeviceScheduleWindow = floorDeviceScheduleWindow;
            _scheduleDeviceListWindowViewModel = scheduleDeviceListWindowViewModel;
            _user_id = user_id;

            // _mac must be set before GetFilteredSensors runs, since that call queries by it.
            _mac = mac;
            _deviceType = deviceType;

            // The string-parameter commands share one handler per action and branch on the group
            // name inside.
            FilterSwitchCommand = new RelayCommand<string>(CmdFilterSwitch);
            CheckAllWeekCommand = new RelayCommand<string>(CmdCheckAllWeek);
            CheckWeekdaysCommand = new RelayCommand<string>(CmdCheckWeekdays);
            CheckWeekendsCommand = new RelayCommand<string>(CmdCheckWeekends);
            SaveCommand = new RelayCommand(() => CmdSaveDevice());
            DeleteCommand = new RelayCommand(() => CmdDeleteDevice());
            CancelCommand = new RelayCommand(() => Cancel());

            // The returned Task is not awaited, so the constructor returns before the data arrives
            // and the properties fill in later through change notifications.
            GetFilteredSensors();
        }
        
        /// <summary>
        /// Loads the stored schedule rows for _mac and sets the mode, title and property values.
        /// With no rows it enables the groups the MAC range allows, with one row it copies that row
        /// into the properties, and with several it leaves the defaults and only sets nType to 3.
        /// </summary>
        internal async Task GetFilteredSensors()
        {
            // Returns every stored filter row for this MAC; the row count alone picks the branch
            // below.
            List<FilterDataObject> filterDataObject = await selectQuery_Postgre.GetFilterSensorDataListAsync(_mac);

            // No stored schedule: switch to insert mode and turn on, and check, every group the
            // device range permits, with empty days and 0:00 times.
            if (filterDataObject.Count == 0)
            {
                Title = "스케줄 생성";
                nType = 1;
                // For MAC values from 40400000 through 40599999 only the temperature group is
                // enabled and checked; flame and smoke are disabled and unchecked.
                if (_mac >= 40400000 && _mac <= 40599999)
                {
                    Enable_FlameFilterSwitch = false;
                    IsCheck_FlameFilterSwitch = false;
                    Enable_FlameFilterGrid = false;

                    Enable_SmokeFilterSwitch = false;
                    IsCheck_SmokeFilterSwitch = false;
                    Enable_SmokeFilterGrid = false;

                    Enable_TemperFilterSwitch = true;
                    IsCheck_TemperFilterSwitch = true;
                    Enable_TemperFilterGrid = true;
                }
                else if (_mac >= 40600000 && _mac <= 40699999)
                {
                    // For MAC values from 40600000 through 40699999 only the smoke group is
                    // enabled and checked.
                    Enable_FlameFilterSwitch = false;
                    IsCheck_FlameFilterSwitch = false;
                    Enable_FlameFilterGrid = false;

                    Enable_SmokeFilterSwitch = true;
                    IsCheck_SmokeFilterSwitch = true;
                    Enable_SmokeFilterGrid = true;

                    Enable_TemperFilterSwitch = false;
                    IsCheck_TemperFilterSwitch = false;
                    Enable_TemperFilterGrid = false;
                }
                else
                {
                    // Any other MAC gets all three groups enabled and checked by default.
                    Enable_FlameFilterSwitch = true;
                    IsCheck_FlameFilterSwitch = true;
                    Enable_FlameFilterGrid = true;

                    Enable_SmokeFilterSwitch = true;
                    IsCheck_SmokeFilterSwitch = true;
                    Enable_SmokeFilterGrid = true;

                    Enable_TemperFilterSwitch = true;
                    IsCheck_TemperFilterSwitch = true;
                    Enable_TemperFilterGrid = true;
                }
            }
            else if (filterDataObject.Count == 1)
            {
                // Exactly one stored row: edit mode, so CmdSaveDevice will update rather than
                // insert.
                Title = "스케줄 편집";
                nType = 2;
                // In this range only the temperature values are loaded; the flame and smoke
                // properties keep their defaults and are switched off, so a save writes them as
                // disabled.
                if (_mac >= 40400000 && _mac <= 40599999)
                {
                    Enable_FlameFilterSwitch = false;
                    IsCheck_FlameFilterSwitch = false;
                    Enable_FlameFilterGrid = false;

                    Enable_SmokeFilterSwitch = false;
                    IsCheck_SmokeFilterSwitch = false;
                    Enable_SmokeFilterGrid = false;

                    Enable_TemperFilterSwitch = true;
                    // The stored on/off flag drives both the toggle and the grid, so a saved but
                    // disabled filter opens with its inputs inactive.
                    IsCheck_TemperFilterSwitch = filterDataObject[0].filter_temper;
                    Enable_TemperFilterGrid = filterDataObject[0].filter_temper;
                    // Byte values become strings for binding; CmdSaveDevice converts them back
                    // with Convert.ToByte.
                    Temper_StartHour = filterDataObject[0].filter_temper_set_time.ToString();
                    Temper_StartMinute = filterDataObject[0].filter_temper_set_min.ToString();
                    Temper_EndHour = filterDataObject[0].filter_temper_rel_time.ToString();
                    Temper_EndMinute = filterDataObject[0].filter_temper_rel_min.ToString();
                    // Unpacks the week byte by shifting each bit down and testing it. Example: 69
                    // (binary 1000101) gives Monday (bit 0), Wednesday (bit 2) and Sunday (bit 6).
                    byte temperDay = filterDataObject[0].filter_temper_week; ;
                    Temper_Mon = (temperDay & 1) == 1;
                    Temper_Tue = ((temperDay >> 1) & 1) == 1;
                    Temper_Wed = ((temperDay >> 2) & 1) == 1;
                    Temper_Thu = ((temperDay >> 3) & 1) == 1;
                    Temper_Fri = ((temperDay >> 4) & 1) == 1;
                    Temper_Sat = ((temperDay >> 5) & 1) == 1;
                    Temper_Sun = ((temperDay >> 6) & 1) == 1;
                }
                else if (_mac >= 40600000 && _mac <= 40699999)
                {
                    Enable_FlameFilterSwitch = false;
                    IsCheck_FlameFilterSwitch = false;
                    Enable_FlameFilterGrid = false;

                    // The smoke switch stays usable while flame and temperature are locked off,
                    // matching the insert-mode rules for this range.
                    Enable_SmokeFilterSwitch = true;
                    Enable_TemperFilterSwitch = false;
                    IsCheck_TemperFilterSwitch = false;
                    Enable_TemperFilterGrid = false;

                    // Smoke values are copied and unpacked exactly as the temperature values are
                    // in the branch above.
                    IsCheck_SmokeFilterSwitch = filterDataObject[0].filter_smoke;
                    Enable_SmokeFilterGrid = filterDataObject[0].filter_smoke;
                    Smoke_StartHour = filterDataObject[0].filter_smoke_set_time.ToString();
                    Smoke_StartMinute = filterDataObject[0].filter_smoke_set_min.ToString();
                    Smoke_EndHour = filterDataObject[0].filter_smoke_rel_time.ToString();
                    Smoke_EndMinute = filterDataObject[0].filter_smoke_rel_min.ToString();
                    byte smokeDay = filterDataObject[0].filter_smoke_week;
                    Smoke_Mon = (smokeDay & 1) == 1;
                    Smoke_Tue = ((smokeDay >> 1) & 1) == 1;
                    Smoke_Wed = ((smokeDay >> 2) & 1) == 1;
                    Smoke_Thu = ((smokeDay >> 3) & 1) == 1;
                    Smoke_Fri = ((smokeDay >> 4) & 1) == 1;
                    Smoke_Sat = ((smokeDay >> 5) & 1) == 1;
                    Smoke_Sun = ((smokeDay >> 6) & 1) == 1;
                }
                else
                {
                    // Outside both ranges, all three groups are loaded from the single row, each
                    // with the same copy-and-unpack steps.
                    Enable_FlameFilterSwitch = true;
                    Enable_SmokeFilterSwitch = true;
                    Enable_TemperFilterSwitch = true;

                    // The stored filter_flame flag sets both the toggle and the grid state.
                    IsCheck_FlameFilterSwitch = filterDataObject[0].filter_flame;
                    Enable_FlameFilterGrid = filterDataObject[0].filter_flame;
                    Flame_StartHour = filterDataObject[0].filter_flame_set_time.ToString();
                    Flame_StartMinute = filterDataObject[0].filter_flame_set_min.ToString();
                    Flame_EndHour = filterDataObject[0].filter_flame_rel_time.ToString();
                    Flame_EndMinute = filterDataObject[0].filter_flame_rel_min.ToString();
                    // Flame week byte unpacked one bit per day, Monday in bit 0 up to Sunday in
                    // bit 6.
                    byte flameDay = filterDataObject[0].filter_flame_week;
                    Flame_Mon = (flameDay & 1) == 1;
                    Flame_Tue = ((flameDay >> 1) & 1) == 1;
                    Flame_Wed = ((flameDay >> 2) & 1) == 1;
                    Flame_Thu = ((flameDay >> 3) & 1) == 1;
                    Flame_Fri = ((flameDay >> 4) & 1) == 1;
                    Flame_Sat = ((flameDay >> 5) & 1) == 1;
                    Flame_Sun = ((flameDay >> 6) & 1) == 1;

                    IsCheck_SmokeFilterSwitch = filterDataObject[0].filter_smoke;
                    Enable_SmokeFilterGrid = filterDataObject[0].filter_smoke;
                    Smoke_StartHour = filterDataObject[0].filter_smoke_set_time.ToString();
                    Smoke_StartMinute = filterDataObject[0].filter_smoke_set_min.ToString();
                    Smoke_EndHour = filterDataObject[0].filter_smoke_rel_time.ToString();
                    Smoke_EndMinute = filterDataObject[0].filter_smoke_rel_min.ToString();
                    // Smoke week byte unpacked one bit per day, Monday in bit 0 up to Sunday in
                    // bit 6.
                    byte smokeDay = filterDataObject[0].filter_smoke_week;
                    Smoke_Mon = (smokeDay & 1) == 1;
                    Smoke_Tue = ((smokeDay >> 1) & 1) == 1;
                    Smoke_Wed = ((smokeDay >> 2) & 1) == 1;
                    Smoke_Thu = ((smokeDay >> 3) & 1) == 1;
                    Smoke_Fri = ((smokeDay >> 4) & 1) == 1;
                    Smoke_Sat = ((smokeDay >> 5) & 1) == 1;
                    Smoke_Sun = ((smokeDay >> 6) & 1) == 1;

                    IsCheck_TemperFilterSwitch = filterDataObject[0].filter_temper;
                    Enable_TemperFilterGrid = filterDataObject[0].filter_temper;
                    Temper_StartHour = filterDataObject[0].filter_temper_set_time.ToString();
                    Temper_StartMinute = filterDataObject[0].filter_temper_set_min.ToString();
                    Temper_EndHour = filterDataObject[0].filter_temper_rel_time.ToString();
                    Temper_EndMinute = filterDataObject[0].filter_temper_rel_min.ToString();
                    // Temperature week byte unpacked one bit per day, Monday in bit 0 up to Sunday
                    // in bit 6.
                    byte temperDay = filterDataObject[0].filter_temper_week; ;
                    Temper_Mon = (temperDay & 1) == 1;
                    Temper_Tue = ((temperDay >> 1) & 1) == 1;
                    Temper_Wed = ((temperDay >> 2) & 1) == 1;
                    Temper_Thu = ((temperDay >> 3) & 1) == 1;
                    Temper_Fri = ((temperDay >> 4) & 1) == 1;
                    Temper_Sat = ((temperDay >> 5) & 1) == 1;
                    Temper_Sun = ((temperDay >> 6) & 1) == 1;
                }
            }
            else
            {
                // More than one stored row: the properties keep their field defaults, and nType 3
                // makes CmdSaveDevice delete the existing rows before inserting a new one.
                Title = "스케줄 생성";
                nType = 3;
            }
        }

        /// <summary>
        /// Runs after a toggle changes, so the IsCheck_ value it reads already holds the new state.
        /// </summary>
        private void CmdFilterSwitch(string par)
        {
            if (par == "Flame")
            {
                // Turning a group on only enables its grid; turning it off also wipes its days and
                // times through the matching Clear method, so re-enabling starts from empty
                // values.
                if (IsCheck_FlameFilterSwitch)
                    Enable_FlameFilterGrid = true;
                else
                    ClearFlameFilter();
            }
            else if (par == "Smoke")
            {
                if (IsCheck_SmokeFilterSwitch)
                    Enable_SmokeFilterGrid = true;
                else
                    ClearSmokeFilter();
            }
            else if (par == "Temper")
            {
                if (IsCheck_TemperFilterSwitch)
                    Enable_TemperFilterGrid = true;
                else
                    ClearTemperFilter();
            }
        }

        /// <summary>
        /// Resets the flame group to its disabled state. Because the times go back to "0",
        /// re-enabling without editing trips the all-zero check on save.
        /// </summary>
        private void ClearFlameFilter()
        {
            Enable_FlameFilterGrid = false;
            Flame_Mon = false;
            Flame_Tue = false;
            Flame_Wed = false;
            Flame_Thu = false;
            Flame_Fri = false;
            Flame_Sat = false;
            Flame_Sun = false;
            Flame_StartHour = "0";
            Flame_StartMinute = "0";
            Flame_EndHour = "0";
            Flame_EndMinute = "0";
        }

        /// <summary>
        /// Same reset as ClearFlameFilter, for the smoke group.
        /// </summary>
        private void ClearSmokeFilter()
        {
            Enable_SmokeFilterGrid = false;
            Smoke_Mon = false;
            Smoke_Tue = false;
            Smoke_Wed = false;
            Smoke_Thu = false;
            Smoke_Fri = false;
            Smoke_Sat = false;
            Smoke_Sun = false;
            Smoke_StartHour = "0";
            Smoke_StartMinute = "0";
            Smoke_EndHour = "0";
            Smoke_EndMinute = "0";
        }

        /// <summary>
        /// Same reset as ClearFlameFilter, for the temperature group.
        /// </summary>
        private void ClearTemperFilter()
        {
            Enable_TemperFilterGrid = false;
            Temper_Mon = false;
            Temper_Tue = false;
            Temper_Wed = false;
            Temper_Thu = false;
            Temper_Fri = false;
            Temper_Sat = false;
            Temper_Sun = false;
            Temper_StartHour = "0";
            Temper_StartMinute = "0";
            Temper_EndHour = "0";
            Temper_EndMinute = "0";
        }
        /// <summary>
        /// Sets all seven days of the named group. Together with the next two presets it gives week
        /// bytes of 127 (all days), 31 (Monday to Friday) and 96 (Saturday and Sunday).
        /// </summary>
        private void CmdCheckAllWeek(string par)
        {
            if (par == "Flame")
            {
                Flame_Mon = true;
                Flame_Tue = true;
                Flame_Wed = true;
                Flame_Thu = true;
                Flame_Fri = true;
                Flame_Sat = true;
                Flame_Sun = true;
            }
            else if (par == "Smoke")
            {
                Smoke_Mon = true;
                Smoke_Tue = true;
                Smoke_Wed = true;
                Smoke_Thu = true;
                Smoke_Fri = true;
                Smoke_Sat = true;
                Smoke_Sun = true;
            }
            else if (par == "Temper")
            {
                Temper_Mon = true;
                Temper_Tue = true;
                Temper_Wed = true;
                Temper_Thu = true;
                Temper_Fri = true;
                Temper_Sat = true;
                Temper_Sun = true;
            }
        }

        /// <summary>
        /// Sets Monday to Friday and clears the weekend, so the packed week byte becomes 1+2+4+8+16
        /// = 31.
        /// </summary>
        private void CmdCheckWeekdays(string par)
        {
            if (par == "Flame")
            {
                Flame_Mon = true;
                Flame_Tue = true;
                Flame_Wed = true;
                Flame_Thu = true;
                Flame_Fri = true;
                Flame_Sat = false;
                Flame_Sun = false;
            }
            else if (par == "Smoke")
            {
                Smoke_Mon = true;
                Smoke_Tue = true;
                Smoke_Wed = true;
                Smoke_Thu = true;
                Smoke_Fri = true;
                Smoke_Sat = false;
                Smoke_Sun = false;
            }
            else if (par == "Temper")
            {
                Temper_Mon = true;
                Temper_Tue = true;
                Temper_Wed = true;
                Temper_Thu = true;
                Temper_Fri = true;
                Temper_Sat = false;
                Temper_Sun = false;
            }
        }

        /// <summary>
        /// Sets only Saturday and Sunday, giving 32+64 = 96 in the packed week byte.
        /// </summary>
        private void CmdCheckWeekends(string par)
        {
            if (par == "Flame")
            {
                Flame_Mon = false;
                Flame_Tue = false;
                Flame_Wed = false;
                Flame_Thu = false;
                Flame_Fri = false;
                Flame_Sat = true;
                Flame_Sun = true;
            }
            else if (par == "Smoke")
            {
                Smoke_Mon = false;
                Smoke_Tue = false;
                Smoke_Wed = false;
                Smoke_Thu = false;
                Smoke_Fri = false;
                Smoke_Sat = true;
                Smoke_Sun = true;
            }
            else if (par == "Temper")
            {
                Temper_Mon = false;
                Temper_Tue = false;
                Temper_Wed = false;
                Temper_Thu = false;
                Temper_Fri = false;
                Temper_Sat = true;
                Temper_Sun = true;
            }
        }

        /// <summary>
        /// Validates the enabled groups, confirms, asks for a memo, then writes according to nType
        /// and logs the result. Each validation failure shows a message and returns with the window
        /// still open; a declined confirmation or memo falls through to Cancel. A failed write or
        /// log also returns early without closing.
        /// </summary>
        private async void CmdSaveDevice()
        {
            // At least one grid flag must be on; the checks read the grid flags, not the toggle or
            // switch-enable flags.
            if (!Enable_FlameFilterGrid &&
                !Enable_SmokeFilterGrid &&
                !Enable_TemperFilterGrid
                )
            {
                new MessageBoxWindow("에러", "불꽃, 연기, 온도 중 활성화된 필터가 존재해야 합니다.", "").ShowDialog();
                return;
            }

            if (Enable_FlameFilterGrid)
            {
                // An enabled group needs at least one selected day, so its packed week byte cannot
                // be 0.
                if (
                    !Flame_Mon && !Flame_Tue &&
                    !Flame_Wed && !Flame_Thu && !Flame_Fri &&
                    !Flame_Sat && !Flame_Sun)
                {
                    new MessageBoxWindow("에러", "불꽃 필터의 요일을 선택해주세요.", "").ShowDialog();
                    return;
                }

                // Rejects only the case where all four values are "0", meaning 0:00 to 0:00. A
                // range such as 5:00 to 5:00 passes the later start-after-end test because the two
                // times are equal.
                if (Flame_StartHour == "0" &&
                    Flame_EndHour == "0" &&
                    Flame_StartMinute == "0" &&
                    Flame_EndMinute == "0")
                {
                    new MessageBoxWindow("에러", "불꽃 필터의 시작시간과 종료시간을 선택해주세요.", "").ShowDialog();
                    return;
                }
                // Builds TimeSpans from the parsed strings for comparison. Example: 9:30 to 18:00
                // passes, while 18:00 to 9:30 is rejected as the start coming after the end.
                TimeSpan start = new TimeSpan(int.Parse(Flame_StartHour), int.Parse(Flame_StartMinute), 0);
                TimeSpan end = new TimeSpan(int.Parse(Flame_EndHour), int.Parse(Flame_EndMinute), 0);
                if (start > end)
                {
                    new MessageBoxWindow("에러", "불꽃 필터의 시작시간은 종료시간보다 이전이어야 합니다.", "").ShowDialog();
                    return;
                }
            }

            // Smoke validation repeats the flame steps: a selected day, not all four times "0",
            // and a start no later than the end.
            if (Enable_SmokeFilterGrid)
            {
                if (
                    !Smoke_Mon && !Smoke_Tue &&
                    !Smoke_Wed && !Smoke_Thu && !Smoke_Fri &&
                    !Smoke_Sat && !Smoke_Sun)
                {
                    new MessageBoxWindow("에러", "연기 필터의 요일을 선택해주세요.", "").ShowDialog();
                    return;
                }

                if (Smoke_StartHour == "0" &&
                    Smoke_EndHour == "0" &&
                    Smoke_StartMinute == "0" &&
                    Smoke_EndMinute == "0")
                {
                    new MessageBoxWindow("에러", "연기 필터의 시작시간과 종료시간을 선택해주세요.", "").ShowDialog();
                    return;
                }
                TimeSpan start = new TimeSpan(int.Parse(Smoke_StartHour), int.Parse(Smoke_StartMinute), 0);
                TimeSpan end = new TimeSpan(int.Parse(Smoke_EndHour), int.Parse(Smoke_EndMinute), 0);
                if (start > end)
                {
                    new MessageBoxWindow("에러", "연기 필터의 시작시간은 종료시간보다 이전이어야 합니다.", "").ShowDialog();
                    return;
                }
            }

            // Temperature validation repeats the same three steps.
            if (Enable_TemperFilterGrid)
            {
                if (
                    !Temper_Mon && !Temper_Tue &&
                    !Temper_Wed && !Temper_Thu && !Temper_Fri &&
                    !Temper_Sat && !Temper_Sun)
                {
                    new MessageBoxWindow("에러", "온도 필터의 요일을 선택해주세요.", "").ShowDialog();
                    return;
                }

                if (Temper_StartHour == "0" &&
                    Temper_EndHour == "0" &&
                    Temper_StartMinute == "0" &&
                    Temper_EndMinute == "0")
                {
                    new MessageBoxWindow("에러", "온도 필터의 시작시간과 종료시간을 선택해주세요.", "").ShowDialog();
                    return;
                }
                TimeSpan start = new TimeSpan(int.Parse(Temper_StartHour), int.Parse(Temper_StartMinute), 0);
                TimeSpan end = new TimeSpan(int.Parse(Temper_EndHour), int.Parse(Temper_EndMinute), 0);
                if (start > end)
                {
                    new MessageBoxWindow("에러", "온도 필터의 시작시간은 종료시간보다 이전이어야 합니다.", "").ShowDialog();
                    return;
                }
            }

            // The schedule is saved only when this confirmation returns true.
            var Confirm = new MessageBoxYesNoWindow("", "해당 스케줄로 저장하시겠습니까?", "").ShowDialog();

            if (Confirm == true)
            {
                // The memo is required to continue; its MemoContent is written into every log
                // entry for this save.
                MemoNoteWindow memoWindow = new MemoNoteWindow();

                memoWindow.Topmost = true;

                if (memoWindow.ShowDialog() == true)
                {
                    // Starts from a row object for this MAC; groups whose grids are off keep
                    // whatever values this constructor gives them, apart from their on/off flag.
                    FilterDataObject filterData = new FilterDataObject(_mac);

                    // Packs the day flags into a bitmask by adding each day's weight. Example:
                    // Monday, Wednesday and Sunday give 1+4+64 = 69, which GetFilteredSensors
                    // unpacks back to the same three days.
                    int flameTotal = 0;
                    if (Flame_Mon == true)
                        flameTotal += 1;
                    if (Flame_Tue == true)
                        flameTotal += 2;
                    if (Flame_Wed == true)
                        flameTotal += 4;
                    if (Flame_Thu == true)
                        flameTotal += 8;
                    if (Flame_Fri == true)
                        flameTotal += 16;
                    if (Flame_Sat == true)
                        flameTotal += 32;
                    if (Flame_Sun == true)
                        flameTotal += 64;
                    
                    // The on/off flag is always written, but times and days are copied only for an
                    // enabled group.
                    filterData.filter_flame = Enable_FlameFilterGrid;
                    if (Enable_FlameFilterGrid)
                    {
                        filterData.filter_flame_set_time = Convert.ToByte(Flame_StartHour);
                        filterData.filter_flame_set_min = Convert.ToByte(Flame_StartMinute);
                        filterData.filter_flame_rel_time = Convert.ToByte(Flame_EndHour);
                        filterData.filter_flame_rel_min = Convert.ToByte(Flame_EndMinute);
                        filterData.filter_flame_week = Convert.ToByte(flameTotal);
                    }
                    

                    // Smoke days are packed with the same weights, Monday 1 through Sunday 64.
                    int smokeTotal = 0;
                    if (Smoke_Mon == true)
                        smokeTotal += 1;
                    if (Smoke_Tue == true)
                        smokeTotal += 2;
                    if (Smoke_Wed == true)
                        smokeTotal += 4;
                    if (Smoke_Thu == true)
                        smokeTotal += 8;
                    if (Smoke_Fri == true)
                        smokeTotal += 16;
                    if (Smoke_Sat == true)
                        smokeTotal += 32;
                    if (Smoke_Sun == true)
                        smokeTotal += 64;

                    filterData.filter_smoke = Enable_SmokeFilterGrid;
                    if (Enable_SmokeFilterGrid)
                    {
                        filterData.filter_smoke_set_time = Convert.ToByte(Smoke_StartHour);
                        filterData.filter_smoke_set_min = Convert.ToByte(Smoke_StartMinute);
                        filterData.filter_smoke_rel_time = Convert.ToByte(Smoke_EndHour);
                        filterData.filter_smoke_rel_min = Convert.ToByte(Smoke_EndMinute);
                        filterData.filter_smoke_week = Convert.ToByte(smokeTotal);
                    }
                    
                    // Temperature days are packed with the same weights, Monday 1 through Sunday
                    // 64.
                    int temperTotal = 0;
                    if (Temper_Mon == true)
                        temperTotal += 1;
                    if (Temper_Tue == true)
                        temperTotal += 2;
                    if (Temper_Wed == true)
                        temperTotal += 4;
                    if (Temper_Thu == true)
                        temperTotal += 8;
                    if (Temper_Fri == true)
                        temperTotal += 16;
                    if (Temper_Sat == true)
                        temperTotal += 32;
                    if (Temper_Sun == true)
                        temperTotal += 64;

                    filterData.filter_temper = Enable_TemperFilterGrid;
                    if (Enable_TemperFilterGrid)
                    {
                        filterData.filter_temper_set_time = Convert.ToByte(Temper_StartHour);
                        filterData.filter_temper_set_min = Convert.ToByte(Temper_StartMinute);
                        filterData.filter_temper_rel_time = Convert.ToByte(Temper_EndHour);
                        filterData.filter_temper_rel_min = Convert.ToByte(Temper_EndMinute);
                        filterData.filter_temper_week = Convert.ToByte(temperTotal);
                    }

                    // The mode from GetFilteredSensors picks the write path: insert when no row
                    // existed, update when one did, and delete then insert when several did.
                    if (nType == 1)
                    {
                        // resultMessage shows a success or failure message either way; the method
                        // stops here only on failure.
                        int insertResult = await insertQuery_Postgre.InsertFilterDataAsync(filterData);

                        if (!resultMessage(insertResult, Title))
                            return;
                    }
                    else if (nType == 2)
                    {
                        int updateResult = await updateQuery_Postgre.UpdateFilterDataAsync(filterData);

                        if (!resultMessage(updateResult, Title))
                            return;
                    }
                    else
                    {
                        // With several stored rows, the existing schedule is deleted first, logged
                        // with nType still 3, and then the new row is inserted.
                        int deleteResult = await deleteQuery_Postgre.DeleteFilterDataAsync(filterData);

                        if (!resultMessage(deleteResult, "기존 스케줄 삭제"))
                            return;

                        // This log entry passes nType 3, the same code CmdDeleteDevice uses when
                        // it logs a deletion.
                        int DeleteLogResult = await insertQuery_Postgre.InsertFilterLogAsync(filterData, _deviceType, nType, _user_id, memoWindow.MemoContent);

                        if (!resultMessage(DeleteLogResult, "기존 스케줄 삭제 로그 저장"))
                            return;

                        int insertResult = await insertQuery_Postgre.InsertFilterDataAsync(filterData);

                        if (!resultMessage(insertResult, Title))
                            return;

                        // After the replace, the mode drops to 1 so the MAC-list update and the
                        // final log below treat the result as a fresh insert.
                        nType = 1;
                    }

                    // Newly inserted schedules add their MAC to the monitoring page's filter list
                    // once; the Contains check keeps duplicates out.
                    if (nType == 1 && _monitoringPageViewModel_Total != null && !_monitoringPageViewModel_Total.filter_mac_list.Contains(_mac))
                    {
                        _monitoringPageViewModel_Total.filter_mac_list.Add(_mac);
                    }

                    // Logs the saved schedule with the current mode: 1 for an insert or replace, 2
                    // for an update.
                    int logResult = await insertQuery_Postgre.InsertFilterLogAsync(filterData, _deviceType, nType, _user_id, memoWindow.MemoContent);

                    if (!resultMessage(logResult, "스케줄 로그 저장"))
                        return;

                    // Refreshes the monitoring page nodes and then the device list, so both pick
                    // up the new schedule.
                    if (_monitoringPageViewModel_Total != null)
                    {
                        await _monitoringPageViewModel_Total.FastPageNodeUpdate();
                    }

                    if (_scheduleDeviceListWindowViewModel != null)
                    {
                        _scheduleDeviceListWindowViewModel.GetDevices();
                    }
                }
            }

            // Reached after a completed save or when the confirmation or memo dialog is declined;
            // both paths close the window.
            Cancel();
        }

        /// <summary>
        /// Deletes the device's schedule rows after a confirmation and a memo. The delete step
        /// builds its row from the MAC alone, and the log records it with the fixed mode 3.
        /// </summary>
        private async void CmdDeleteDevice()
        {
            // In insert mode no stored row was found, so there is nothing to delete and only an
            // error message is shown.
            if (nType == 1)
            {
                new MessageBoxWindow("실패", "스케줄이 존재하지 않습니다.", "").ShowDialog();
            }
            else if (nType == 2 || nType == 3)
            {
                // Both edit mode and several-row mode go through the same delete path.
                var Confirm = new MessageBoxYesNoWindow("", "스케줄을 삭제하시겠습니까?", "").ShowDialog();

                if (Confirm == true)
                {
                    MemoNoteWindow memoWindow = new MemoNoteWindow();

                    memoWindow.Topmost = true;

                    if (memoWindow.ShowDialog() == true)
                    {
                        // Only the MAC is set here, so the delete is driven by the device, not by
                        // the values shown in the form.
                        FilterDataObject filterData = new FilterDataObject(_mac);

                        int deleteResult = await deleteQuery_Postgre.DeleteFilterDataAsync(filterData);

                        if (!resultMessage(deleteResult, "스케줄 삭제"))
                            return;

                        // Removes the MAC from the monitoring page's filter list; the guard skips
                        // the removal when the page is absent or the MAC is not listed.
                        if (_monitoringPageViewModel_Total != null &&_monitoringPageViewModel_Total.filter_mac_list.Contains(_mac))
                        {
                            _monitoringPageViewModel_Total.filter_mac_list.Remove(_mac);
                        }

                        // The fixed 3 matches the mode passed for the delete log in the replace
                        // path of CmdSaveDevice.
                        int logResult = await insertQuery_Postgre.InsertFilterLogAsync(filterData, _deviceType, 3, _user_id, memoWindow.MemoContent);

                        if (!resultMessage(logResult, "스케줄 삭제 로그 저장"))
                            return;

                        if (_monitoringPageViewModel_Total != null)
                        {
                            await _monitoringPageViewModel_Total.FastPageNodeUpdate();
                        }

                        if (_scheduleDeviceListWindowViewModel != null)
                        {
                            _scheduleDeviceListWindowViewModel.GetDevices();
                        }

                        // The window closes only after a successful delete and log; a failure
                        // returns early and leaves it open.
                        Cancel();
                    }
                }
            }
        }

        /// <summary>
        /// Closes the owning window when one was supplied; it runs as the Cancel command and at the
        /// end of the save and delete paths.
        /// </summary>
        private void Cancel()
        {
            if (_floorDeviceScheduleWindow != null)
            {
                _floorDeviceScheduleWindow.Close();
            }
        }

        /// <summary>
        /// Shows a failure message for a result of zero or below and returns false, or a completion
        /// message for a positive result and returns true. Callers return early on false, so the
        /// steps after a failed query do not run.
        /// </summary>
        private bool resultMessage(int result, string what)
        {
            if (result <= 0)
            {
                // Builds the message from the subject text plus a fixed suffix, so each caller
                // supplies the subject such as Title or a log label.
                new MessageBoxWindow("에러", what + "을(를) 실패하였습니다.", "").ShowDialog();
                return false;
            }
            else
            {
                new MessageBoxWindow("알림", what + "을(를) 완료하였습니다.", "").ShowDialog();
                return true;
            }
        }
    }
}
