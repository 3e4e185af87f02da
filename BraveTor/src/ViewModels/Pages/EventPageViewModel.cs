/*
 * Shows the current fire and tag alarms on the event page and keeps three bound collections in
 * step with the database: the combined list, a fire-only list and a tag-only list. Refresh
 * requests go through ListViewUpdate, which merges bursts of calls into single runs spaced by a
 * 300 ms cooldown on the UI thread. Each run reads both alarm sets and keeps only the rows the
 * user's level allows, by site or by building. It then diffs them against what is shown by id: it
 * edits changed rows in place, removes vanished ones, adds new ones with a snackbar popup, and
 * starts or stops the looping alarm sound.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages;
using Wpf.Ui.Controls;
using Button = Wpf.Ui.Controls.Button;

namespace BraveTor.ViewModels.Pages
{
    /// <summary>
    /// View model for EventPage; it reads the user, the snackbar service and the sound player state
    /// from the MainWindowViewModel passed to the constructor.
    /// </summary>
    internal class EventPageViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Set to true on the first Loaded event of the page; nothing in this class clears it.
        /// </summary>
        internal bool isFrist;

        private Visibility _VISI_FireAlarmTab;

        public Visibility VISI_FireAlarmTab
        {
            get => _VISI_FireAlarmTab;
            set
            {
                _VISI_FireAlarmTab = value;
                OnPropertyChanged();
            }
        }

        private Visibility _VISI_TagAlarmTab;

        public Visibility VISI_TagAlarmTab
        {
            get => _VISI_TagAlarmTab;
            set
            {
                _VISI_TagAlarmTab = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds both fire and tag rows; each row is the same object instance that sits in
        /// Events_Fire or Events_Tag, so reference removal from both lists works.
        /// </summary>
        public ObservableCollection<AlarmJoinDataObject> Events_ALL
        {
            get { return _Events_ALL; }
            set
            {
                _Events_ALL = value;
                OnPropertyChanged();
            }
        }
        public ObservableCollection<AlarmJoinDataObject> Events_Fire
        {
            get { return _Events_Fire; }
            set
            {
                _Events_Fire = value;
                OnPropertyChanged();
            }
        }
        public ObservableCollection<AlarmJoinDataObject> Events_Tag
        {
            get { return _Events_Tag; }
            set
            {
                _Events_Tag = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Backing lists start empty rather than null, so the first diff in updateAlarm treats
        /// every fetched row as new.
        /// </summary>
        private ObservableCollection<AlarmJoinDataObject> _Events_ALL = new ObservableCollection<AlarmJoinDataObject>();
        private ObservableCollection<AlarmJoinDataObject> _Events_Fire = new ObservableCollection<AlarmJoinDataObject>();
        private ObservableCollection<AlarmJoinDataObject> _Events_Tag = new ObservableCollection<AlarmJoinDataObject>();


        /// <summary>
        /// Snapshots of the latest fetched values, rebuilt on every updateAlarm call and used only
        /// for that diff.
        /// </summary>
        private ObservableCollection<AlarmJoinDataObject> new_event_fire = new ObservableCollection<AlarmJoinDataObject>();
        private ObservableCollection<AlarmJoinDataObject> new_event_tag = new ObservableCollection<AlarmJoinDataObject>();

        private EventPage eventPage;
        private MainWindowViewModel mainWindowViewModel;
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();

        /// <summary>
        /// Last filtered result per kind, keyed by a uint id; ListViewUpdateCore replaces the whole
        /// dictionary on each run instead of editing it.
        /// </summary>
        public Dictionary<uint, AlarmJoinDataObject> alarm_fire = new Dictionary<uint, AlarmJoinDataObject>();
        public Dictionary<uint, AlarmJoinDataObject> alarm_tag = new Dictionary<uint, AlarmJoinDataObject>();

        /// <summary>
        /// Only stores references and hooks Loaded; the first data load waits until the page is
        /// shown.
        /// </summary>
        public EventPageViewModel(MainWindowViewModel _mainWindowViewModel, EventPage _eventPage)
        {
            eventPage = _eventPage;
            mainWindowViewModel = _mainWindowViewModel;

            eventPage.Loaded += Frist_EventPage_Loaded;
        }

        /// <summary>
        /// The handler unhooks itself only after the first refresh has been awaited, so later
        /// reloads of the page do not trigger another load through this path.
        /// </summary>
        private async void Frist_EventPage_Loaded(object sender, RoutedEventArgs e)
        {
            isFrist = true;
            await ListViewUpdate();
            eventPage.Loaded -= Frist_EventPage_Loaded;
        }

        //  갱신 요청이 몰릴 때 UI 스레드가 묶이는 현상을 막기 위한
        //  경량 코얼레스(합류) 창. Timer.Tick은 UI 스레드에서 실행되므로 비동기 락 없이
        //  진입을 직렬화할 수 있다.
        private DispatcherTimer _listCoalesceTimer;
        /// <summary>
        /// True while ListViewUpdateCore is awaited; together with the timer being enabled, it
        /// decides whether a new request runs now or is deferred.
        /// </summary>
        private bool _listUpdateRunning;
        /// <summary>
        /// Records that at least one request arrived while a run or cooldown was active; any number
        /// of such requests collapse into one extra run.
        /// </summary>
        private bool _listUpdatePending;

        /// <summary>
        /// Entry point for refreshes. Example: calls at 0 ms, 50 ms and 100 ms while the first run
        /// lasts 200 ms give one run at 0 ms, then a cooldown until about 500 ms, then one more run
        /// for the two deferred calls.
        /// </summary>
        internal async Task ListViewUpdate()
        {
            // 첫 호출에서 타이머 생성 (UI 스레드에서 호출되므로 thread affinity 보장)
            if (_listCoalesceTimer == null)
            {
                // The timer is created lazily on the first call, which comes from the Loaded
                // handler on the UI thread, so Tick also fires on that thread and the flags need
                // no lock.
                _listCoalesceTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
                _listCoalesceTimer.Tick += ListCoalesce_Tick;
            }

            // An enabled timer means a cooldown is still in progress after the last run.
            if (_listUpdateRunning || _listCoalesceTimer.IsEnabled)
            {
                // 실행 중이거나 쿨다운 중이면 대기 중 요청 기록만 남김
                _listUpdatePending = true;
                return;
            }
            // Awaiting here lets the first Loaded handler finish only after the initial data is
            // shown.
            await RunListUpdateAndCooldown();
        }

        // 한 번의 ListViewUpdate 실행 후 300ms 쿨다운 (finally에서 Start)
        private async Task RunListUpdateAndCooldown()
        {
            // Set before the await so that calls arriving during the database queries are deferred
            // instead of starting a second run.
            _listUpdateRunning = true;
            try
            {
                await ListViewUpdateCore();
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed; callers never see it, and the cooldown still
                // starts in finally.
                UpdateLogger.AppError("ListViewUpdate 실패: " + ex.Message);
            }
            finally
            {
                _listUpdateRunning = false;
                // The cooldown starts after every run, success or failure, so runs are always at
                // least one interval apart.
                _listCoalesceTimer.Start();
            }
        }

        // 쿨다운 만료 시 대기 중 요청이 있으면 즉시 한 번 더 실행
        private async void ListCoalesce_Tick(object sender, EventArgs e)
        {
            // Stopped first so the tick fires once per cooldown; the run below restarts the timer
            // when it finishes.
            _listCoalesceTimer.Stop();
            // With no deferred request the timer simply stays stopped, and the next ListViewUpdate
            // call runs at once.
            if (!_listUpdatePending) return;
            _listUpdatePending = false;
            await RunListUpdateAndCooldown();
        }

        // 실제 갱신 로직
        private async Task ListViewUpdateCore()
        {
            // With no logged-in user nothing is fetched, and the shown lists and the sound stay as
            // they were.
            if (mainWindowViewModel.user == null)
            {
                return;
            }

            // A shared dictionary is handed to both queries; its string keys differ from the uint
            // keys of the per-kind results.
            Dictionary<string, AlarmJoinDataObject> alarmAllJoinDataDic = new Dictionary<string, AlarmJoinDataObject>();

            // The fire query and the tag query run one after the other, not in parallel.
            Dictionary<uint, AlarmJoinDataObject> fireDataDic = await selectQuery_Postgre.GetAlarmSOLDERASensorJoinDataDicAsync(alarmAllJoinDataDic);
            Dictionary<uint, AlarmJoinDataObject> tagDataDic = await selectQuery_Postgre.GetAlarmTagJoinDataDicAsync(alarmAllJoinDataDic);

            // level 1- admin, level 2-site , level 3-building
            switch (mainWindowViewModel.user.level)
            {
                // Level 1 keeps every row unfiltered.
                case 1:
                    alarm_fire = fireDataDic;
                    alarm_tag = tagDataDic;
                    updateAlarm(fireDataDic, tagDataDic);
                    break;
                // Level 2 keeps rows whose site_id equals the user's site.
                case 2:
                    {
                        // allDicBuilding
                        var allDicBuilding = alarmAllJoinDataDic.Where(data => data.Value.site_id == mainWindowViewModel.user.site).ToDictionary(data => data.Key, data => data.Value);

                        // fieDicBuilding
                        var fieDicBuilding = fireDataDic.Where(data => data.Value.site_id == mainWindowViewModel.user.site).ToDictionary(data => data.Key, data => data.Value);

                        // tagDicBuilding
                        var tagDicBuilding = tagDataDic.Where(data => data.Value.site_id == mainWindowViewModel.user.site).ToDictionary(data => data.Key, data => data.Value);

                        alarm_fire = fieDicBuilding;
                        alarm_tag = tagDicBuilding;
                        updateAlarm(fieDicBuilding, tagDicBuilding);
                    }
                    break;
                // Every other level value keeps rows whose building_id equals the user's building.
                default:
                    {
                        // allDicBuilding
                        var allDicBuilding = alarmAllJoinDataDic.Where(data => data.Value.building_id == mainWindowViewModel.user.building).ToDictionary(data => data.Key, data => data.Value);

                        // fieDicBuilding
                        var fieDicBuilding = fireDataDic.Where(data => data.Value.building_id == mainWindowViewModel.user.building).ToDictionary(data => data.Key, data => data.Value);

                        // tagDicBuilding
                        var tagDicBuilding = tagDataDic.Where(data => data.Value.building_id == mainWindowViewModel.user.building).ToDictionary(data => data.Key, data => data.Value);

                        alarm_fire = fieDicBuilding;
                        alarm_tag = tagDicBuilding;

                        updateAlarm(fieDicBuilding, tagDicBuilding);
                    }
                    break;
            }
        }

        /// <summary>
        /// The second parameter is named alarm_tag and hides the field of the same name; callers
        /// pass the same dictionary they have just stored in that field.
        /// </summary>
        private void updateAlarm(Dictionary<uint, AlarmJoinDataObject> _alarm_fire, Dictionary<uint, AlarmJoinDataObject> alarm_tag)
        {
            // The new values are copied into collections so the id comparisons below run over both
            // the old and the new lists alike.
            new_event_fire = new ObservableCollection<AlarmJoinDataObject>(_alarm_fire.Values);
            new_event_tag = new ObservableCollection<AlarmJoinDataObject>(alarm_tag.Values);

            // All four lists are computed before any list is changed, so removals and additions
            // below cannot affect which rows count as updated.
            var removeFire = Events_Fire.Where(x => new_event_fire.Count(s => x.id == s.id) == 0).ToList();
            var removeTag = Events_Tag.Where(x => new_event_tag.Count(s => x.id == s.id) == 0).ToList();

            // A row counts as new when no shown row has its id; for example shown ids {1,2} and
            // fetched ids {2,3} give removal of 1 and addition of 3.
            var addFire = new_event_fire.Where(x => Events_Fire.Count(s => x.id == s.id) == 0).ToList();
            var addTag = new_event_tag.Where(x => Events_Tag.Count(s => x.id == s.id) == 0).ToList();

            //update fire
            var updateFire = new_event_fire.Where(newItem =>
                Events_Fire.Any(oldItem => oldItem.id == newItem.id && oldItem.code != newItem.code)).ToList();

            // Only fire rows whose code changed are touched, and only code and the four bit flags
            // are copied; other fields of the shown fire row stay as first added.
            foreach (var t in updateFire)
            {
                // Events_ALL is searched by s_id, not id, because it mixes fire and tag rows; when
                // nothing matches, IndexOf returns -1 and that list is skipped.
                int tempIndex =
                    Events_ALL.IndexOf(Events_ALL.Where(z => z.s_id == t.s_id).FirstOrDefault());

                if (tempIndex > -1)
                {
                    Events_ALL[tempIndex].code = t.code;
                    Events_ALL[tempIndex].CodeFlameBitFlag = t.CodeFlameBitFlag;
                    Events_ALL[tempIndex].CodeSmokeBitFlag = t.CodeSmokeBitFlag;
                    Events_ALL[tempIndex].CodeTemperBitFlag = t.CodeTemperBitFlag;
                    Events_ALL[tempIndex].CodeDiffTemperBitFlag = t.CodeDiffTemperBitFlag;
                }

                // Events_Fire holds fire rows only, so it is searched by id.
                tempIndex =
                    Events_Fire.IndexOf(Events_Fire.Where(z => z.id == t.id).FirstOrDefault());

                if (tempIndex > -1)
                {
                    Events_Fire[tempIndex].code = t.code;
                    Events_Fire[tempIndex].CodeFlameBitFlag = t.CodeFlameBitFlag;
                    Events_Fire[tempIndex].CodeSmokeBitFlag = t.CodeSmokeBitFlag;
                    Events_Fire[tempIndex].CodeTemperBitFlag = t.CodeTemperBitFlag;
                    Events_Fire[tempIndex].CodeDiffTemperBitFlag = t.CodeDiffTemperBitFlag;
                }
            }

            //update tag
            var updateTag = new_event_tag.Where(newItem =>
                Events_Tag.Count(x => x.id == newItem.id) != 0).ToList();

            // Unlike fire rows, every tag row still present is refreshed whether its code changed
            // or not, copying code and all location fields.
            for (int i = 0; i < updateTag.Count; i++)
            {
                // The first Events_ALL row with the same s_id is the one edited.
                int tempIndex =
                    Events_ALL.IndexOf(Events_ALL.Where(z => z.s_id == updateTag[i].s_id).FirstOrDefault());

                if (tempIndex > -1)
                {
                    Events_ALL[tempIndex].code = updateTag[i].code;
                    Events_ALL[tempIndex].site_id = updateTag[i].site_id;
                    Events_ALL[tempIndex].site_name = updateTag[i].site_name;
                    Events_ALL[tempIndex].building_id = updateTag[i].building_id;
                    Events_ALL[tempIndex].building_name = updateTag[i].building_name;
                    Events_ALL[tempIndex].floor_id = updateTag[i].floor_id;
                    Events_ALL[tempIndex].floor_name = updateTag[i].floor_name;

                    Events_ALL[tempIndex].floor_uri = updateTag[i].floor_uri;

                    Events_ALL[tempIndex].site_name = updateTag[i].site_name;
                    Events_ALL[tempIndex].area_id = updateTag[i].area_id;
                    Events_ALL[tempIndex].area_name = updateTag[i].area_name;
                    Events_ALL[tempIndex].area_layout = updateTag[i].area_layout;
                    Events_ALL[tempIndex].area_xpos = updateTag[i].area_xpos;
                    Events_ALL[tempIndex].area_ypos = updateTag[i].area_ypos;
                    Events_ALL[tempIndex].gateway_name = updateTag[i].gateway_name;
                    Events_ALL[tempIndex].gateway_type = updateTag[i].gateway_type;
                    Events_ALL[tempIndex].x_pos = updateTag[i].x_pos;
                    Events_ALL[tempIndex].y_pos = updateTag[i].y_pos;
                }

                // The same fields are then copied onto the Events_Tag row with the same id.
                tempIndex =
                    Events_Tag.IndexOf(Events_Tag.Where(z => z.id == updateTag[i].id).FirstOrDefault());

                if (tempIndex > -1)
                {
                    Events_Tag[tempIndex].code = updateTag[i].code;
                    Events_Tag[tempIndex].site_id = updateTag[i].site_id;
                    Events_Tag[tempIndex].site_name = updateTag[i].site_name;
                    Events_Tag[tempIndex].building_id = updateTag[i].building_id;
                    Events_Tag[tempIndex].building_name = updateTag[i].building_name;
                    Events_Tag[tempIndex].floor_id = updateTag[i].floor_id;
                    Events_Tag[tempIndex].floor_name = updateTag[i].floor_name;

                    Events_Tag[tempIndex].floor_uri = updateTag[i].floor_uri;

                    Events_Tag[tempIndex].site_name = updateTag[i].site_name;
                    Events_Tag[tempIndex].area_id = updateTag[i].area_id;
                    Events_Tag[tempIndex].area_name = updateTag[i].area_name;
                    Events_Tag[tempIndex].area_layout = updateTag[i].area_layout;
                    Events_Tag[tempIndex].area_xpos = updateTag[i].area_xpos;
                    Events_Tag[tempIndex].area_ypos = updateTag[i].area_ypos;
                    Events_Tag[tempIndex].gateway_name = updateTag[i].gateway_name;
                    Events_Tag[tempIndex].gateway_type = updateTag[i].gateway_type;
                    Events_Tag[tempIndex].x_pos = updateTag[i].x_pos;
                    Events_Tag[tempIndex].y_pos = updateTag[i].y_pos;
                }
            }

            //remove
            for (int i = 0; i < removeFire.Count; i++)
            {
                // The removed row is the instance taken from Events_Fire, so removing it by
                // reference also removes it from Events_ALL.
                Events_ALL.Remove(removeFire[i]);
                Events_Fire.Remove(removeFire[i]);
            }
            // Tag removals follow the same rule for Events_Tag.
            for (int i = 0; i < removeTag.Count; i++)
            {
                Events_ALL.Remove(removeTag[i]);
                Events_Tag.Remove(removeTag[i]);
            }

            //add
            for (int i = 0; i < addFire.Count; i++)
            {
                // New rows are appended at the end of both lists; nothing is sorted here.
                Events_ALL.Add(addFire[i]);
                Events_Fire.Add(addFire[i]);

                //popup message
                if (addFire[i].device_type.StartsWith("ASN"))
                {
                    // The title and icon depend on whether device_type starts with "ASN". The
                    // location path is site, building, floor and device, and the popup stays for
                    // 300 seconds.
                    mainWindowViewModel._snackbarService.Show(
                        "복합화재감지기 알람 발생",
                        addFire[i].site_name + " > " + addFire[i].building_name + " > " + addFire[i].floor_name + " > " + addFire[i].device_name,
                        Wpf.Ui.Controls.ControlAppearance.Danger,
                        new SymbolIcon { Symbol = SymbolRegular.LeafOne24, Filled = false, FontSize = 30 },
                        TimeSpan.FromSeconds(300));
                }
                else
                {
                    // Any other device_type gets the second title and a smaller leaf icon, with
                    // the same path and duration.
                    mainWindowViewModel._snackbarService.Show(
                        "유무선화재감지기 알람 발생",
                        addFire[i].site_name + " > " + addFire[i].building_name + " > " + addFire[i].floor_name + " > " + addFire[i].device_name,
                        Wpf.Ui.Controls.ControlAppearance.Danger,
                        new SymbolIcon { Symbol = SymbolRegular.LeafOne16, Filled = false, FontSize = 30 },
                        TimeSpan.FromSeconds(300));
                }
            }

            // Each new tag row gets its own popup, and the path includes the area name.
            for (int i = 0; i < addTag.Count; i++)
            {
                string tagEventStr = "";

                // Codes 1 to 4 each select a fixed title.
                if (addTag[i].code == 1)
                {
                    tagEventStr = "작업자 응급알람 발생";
                }
                else if (addTag[i].code == 2)
                {
                    tagEventStr = "낙상사고 발생";
                }
                else if (addTag[i].code == 3)
                {
                    tagEventStr = "비인가구역 진입";
                }
                else if (addTag[i].code == 4)
                {
                    tagEventStr = "Person Down 발생";
                }
                else
                {
                    // Any other code still adds the row and shows the popup, with an empty title.
                    tagEventStr = "";
                }

                // The row is added to the lists before the popup is shown, just as fire rows are.
                Events_ALL.Add(addTag[i]);
                Events_Tag.Add(addTag[i]);

                // Tag popups use the same danger style and 300-second duration as fire popups.
                mainWindowViewModel._snackbarService.Show(
                    tagEventStr,
                    addTag[i].site_name + " > " + addTag[i].building_name + " > " + addTag[i].floor_name + " > " + addTag[i].area_name + " > " + addTag[i].device_name,
                    Wpf.Ui.Controls.ControlAppearance.Danger,
                    new SymbolIcon { Symbol = SymbolRegular.TagAdd24, Filled = false, FontSize = 30 },
                    TimeSpan.FromSeconds(300));
            }

            // 알람들이 정리된 Events_ALL의 상태에 따른 알람사운드 처리
            foreach (var x in mainWindowViewModel.soundoff_fire.Keys.Where(key => !_alarm_fire.ContainsKey(key)).ToList())
            {
                // Mute entries for alarms that are no longer active are dropped, so if the same
                // key reappears later it sounds again.
                mainWindowViewModel.soundoff_fire.Remove(x);
            }

            // The same cleanup is done for tag mute entries.
            foreach (var x in mainWindowViewModel.soundoff_tag.Keys.Where(key => !alarm_tag.ContainsKey(key)).ToList())
            {
                mainWindowViewModel.soundoff_tag.Remove(x);
            }

            // An alarm needs sound when it has no mute entry or its code differs from the muted
            // code. Example: key 7 muted at code 2 stays silent while its code is 2, and sounds
            // again once it becomes 3.
            var AllChecked =
                _alarm_fire.Any(pair => !mainWindowViewModel.soundoff_fire.ContainsKey(pair.Key) || mainWindowViewModel.soundoff_fire[pair.Key].code != pair.Value.code);
            var TagChecked =
                alarm_tag.Any(pair => !mainWindowViewModel.soundoff_tag.ContainsKey(pair.Key) || mainWindowViewModel.soundoff_tag[pair.Key].code != pair.Value.code);

            // Either kind needing sound is enough to play; sound stops only when every current
            // alarm is muted at its current code, which includes the case of no alarms at all.
            if (AllChecked || TagChecked)
            {
                // The running flag keeps PlayLooping from being restarted on every refresh while
                // the sound is already playing.
                if (!mainWindowViewModel.soundPlayerRun)
                {
                    mainWindowViewModel.soundPlayer.PlayLooping();
                    mainWindowViewModel.soundPlayerRun = true;
                }

            }
            else
            {
                // Stop is called on every silent refresh, even if nothing is playing, and the flag
                // is reset so the next alarm starts the loop again.
                mainWindowViewModel.soundPlayer.Stop();
                mainWindowViewModel.soundPlayerRun = false;
            }
        }
    }
}
