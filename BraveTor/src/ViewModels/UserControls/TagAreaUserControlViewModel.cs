/*
 * Backs one polygon-shaped area control: it parses the area's "x,y|x,y" layout string into scaled
 * points bound as POSITION and exposes its id, name, level, selection and alarm state for binding.
 * Four constructors tie the instance to one of four owners, and only the monitoring and
 * zone-settings owners get a mouse-up handler. A monitoring click, limited to one per 500 ms,
 * loads the area's map image from its URI, then from local files named in the "Local" settings,
 * then from Transparent.png. It then copies the image and the area's ids into the monitoring view
 * model and calls PageInitMonitoring. A zone-settings click copies the area's name, points and
 * center into the settings view model and marks this area and its matching name label as selected.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using BraveTor.Commons;
using BraveTor.Models;
using BraveTor.ViewModels.Pages;
using BraveTor.ViewModels.Pages.Settings;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages.Settings;
using BraveTor.Views.UserControls;

using LiveChartsCore.SkiaSharpView;
using Wpf.Ui.Controls;
using static BraveTor.Commons.DictionaryExtensions;

namespace BraveTor.ViewModels.UserControls
{
    /// <summary>
    /// Every property setter stores the value and then raises a change notification under the
    /// property's own name, so bound views refresh on each assignment.
    /// </summary>
    class TagAreaUserControlViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Holds the polygon vertices already multiplied by the area scale factors, as produced by
        /// getAreaPosition.
        /// </summary>
        public PointCollection POSITION
        {
            get { return _POSITION; }
            set { _POSITION = value;  OnPropertyChanged("POSITION"); }
        }

        /// <summary>
        /// Compared against AreaLevel.Building, Floor and Area in HandleClickAsync. Only the
        /// monitoring and zone constructors set it; the other two leave it at 0.
        /// </summary>
        public int LEVEL
        {
            get { return _LEVEL; }
            set { _LEVEL = value; OnPropertyChanged("LEVEL"); }
        }

        public int ID
        {
            get { return _ID; }
            set { _ID = value; OnPropertyChanged("ID"); }
        }

        public string NAME
        {
            get { return _NAME; }
            set { _NAME = value; OnPropertyChanged("NAME"); }
        }
        public string MAP_NAME
        {
            get { return _MAP_NAME; }
            set
            {
                _MAP_NAME = value;
                OnPropertyChanged("MAP_NAME");
            }
        }

        /// <summary>
        /// Set to true by the zone click handler; nothing in this class sets it back to false.
        /// </summary>
        public bool SELECTED
        {
            get { return _SELECTED; }
            set { _SELECTED = value; OnPropertyChanged("SELECTED"); }
        }

        /// <summary>
        /// Set to true only by the monitoring constructor, when any of the three alarm counters is
        /// positive; this class never clears it.
        /// </summary>
        public bool ALARM
        {
            get { return _ALARM; }
            set
            {
                _ALARM = value;
                OnPropertyChanged("ALARM");
            }
        }

        /// <summary>
        /// Starts as an empty collection so a binding reads a non-null value even before a
        /// constructor assigns POSITION.
        /// </summary>
        PointCollection _POSITION = new PointCollection();
        int _LEVEL;
        int _ID;
        string _NAME;
        string _MAP_NAME;
        bool _SELECTED;
        bool _ALARM;

        internal BraveTor.Views.UserControls.TagAreaUserControl tagAreaUserControl;

        /// <summary>
        /// Each constructor fills only one of these four owner references and leaves the others
        /// null. The click code chooses its path by checking which one is non-null.
        /// </summary>
        MonitoringPageViewModel_Total monitoringPageViewModel_Total;
        SettingPageViewModel_Zone _settingPageViewModel_Zone;
        AlarmConfirmWindowViewModel _alarmConfirmWindowViewModel;
        TagLocationWindowViewModel _tagLocationWindowViewModel;

        internal TagAreaDataObject tagAreaData;

        /// <summary>
        /// Multipliers applied to the raw layout coordinates in getAreaPosition.
        /// </summary>
        double _areaScaleX;
        double _areaScaleY;

        //생성자
        internal TagAreaUserControlViewModel(MonitoringPageViewModel_Total _monitoringPageViewModel_Total, TagAreaUserControl _tagAreaUserControl, TagAreaDataObject _tagAreaData, double areaScaleX, double areaScaleY) 
        {
            tagAreaUserControl = _tagAreaUserControl;
            monitoringPageViewModel_Total = _monitoringPageViewModel_Total;
            tagAreaData = _tagAreaData;
            // The scales must be assigned before getAreaPosition runs below, because it reads
            // them; without them every point would collapse to 0,0.
            _areaScaleX = areaScaleX;
            _areaScaleY = areaScaleY;
            ID = tagAreaData.id;
            NAME = tagAreaData.name;
            LEVEL = tagAreaData.level;
            POSITION = getAreaPosition(tagAreaData.tag_strct_layout);

            // The area is flagged as alarming if any one of the general, fire or asn403 counters
            // is above zero, for example 0, 2, 0.
            if (tagAreaData.alarm_num > 0 || tagAreaData.fire_alarm_num > 0 || tagAreaData.asn403_alarm_num > 0)
            {
                ALARM = true;
            }

            if (monitoringPageViewModel_Total != null)
            {
                // Removing before adding keeps this instance's handler from being subscribed twice
                // to the same control.
                _tagAreaUserControl.MouseLeftButtonUp -= new MouseButtonEventHandler(tagAreaUserControl_MouseLeftButtonUp);
                _tagAreaUserControl.MouseLeftButtonUp += new MouseButtonEventHandler(tagAreaUserControl_MouseLeftButtonUp);

            }
        }
        /// <summary>
        /// Zone-settings owner: sets LEVEL but never touches ALARM, so the flag stays false here.
        /// </summary>
        internal TagAreaUserControlViewModel(SettingPageViewModel_Zone settingPageViewModel_Zone, TagAreaUserControl _tagAreaUserControl, TagAreaDataObject _tagAreaData, double areaScaleX, double areaScaleY)
        {
            tagAreaUserControl = _tagAreaUserControl;
            _settingPageViewModel_Zone = settingPageViewModel_Zone;
            tagAreaData = _tagAreaData;
            _areaScaleX = areaScaleX;
            _areaScaleY = areaScaleY;
            ID = tagAreaData.id;
            NAME = tagAreaData.name;
            LEVEL = tagAreaData.level;
            POSITION = getAreaPosition(tagAreaData.tag_strct_layout);

            if (_settingPageViewModel_Zone != null)
            {
                _tagAreaUserControl.MouseLeftButtonUp -= new MouseButtonEventHandler(tagAreaUserControl_MouseLeftButtonUp_Zone);
                _tagAreaUserControl.MouseLeftButtonUp += new MouseButtonEventHandler(tagAreaUserControl_MouseLeftButtonUp_Zone);

            }
        }
        /// <summary>
        /// Alarm-confirm owner: LEVEL is not set and no click handler is attached, so the area is
        /// display-only.
        /// </summary>
        internal TagAreaUserControlViewModel(AlarmConfirmWindowViewModel alarmConfirmWindowViewModel, TagAreaUserControl _tagAreaUserControl, TagAreaDataObject _tagAreaData, double areaScaleX, double areaScaleY)
        {
            _alarmConfirmWindowViewModel = alarmConfirmWindowViewModel;
            tagAreaUserControl = _tagAreaUserControl;
            tagAreaData = _tagAreaData;
            _areaScaleX = areaScaleX;
            _areaScaleY = areaScaleY;
            ID = tagAreaData.id;
            NAME = tagAreaData.name;
            POSITION = getAreaPosition(tagAreaData.tag_strct_layout);
        }

        /// <summary>
        /// Tag-location owner: like the alarm-confirm case, it only positions and names the area
        /// and attaches no handler.
        /// </summary>
        internal TagAreaUserControlViewModel(TagLocationWindowViewModel tagLocationWindowViewModel, TagAreaUserControl _tagAreaUserControl, TagAreaDataObject _tagAreaData, double areaScaleX, double areaScaleY)
        {
            _tagLocationWindowViewModel = tagLocationWindowViewModel;
            tagAreaUserControl = _tagAreaUserControl;
            tagAreaData = _tagAreaData;
            _areaScaleX = areaScaleX;
            _areaScaleY = areaScaleY;
            ID = tagAreaData.id;
            NAME = tagAreaData.name;
            POSITION = getAreaPosition(tagAreaData.tag_strct_layout);
        }

        /// <summary>
        /// Starts at DateTime.MinValue, so the very first click always passes the 500 ms check.
        /// </summary>
        private DateTime _lastClickTime = DateTime.MinValue;

        /// <summary>
        /// Example: clicks at 0 ms and 300 ms run only the first; a click at 600 ms runs again. The
        /// time is recorded before the await, so a slow load does not widen the window.
        /// </summary>
        private async void tagAreaUserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DateTime now = DateTime.Now;

            // 클릭 간격이 500ms 이상인 경우만 실행
            if ((now - _lastClickTime).TotalMilliseconds < 500)
            {
                return; // 무시
            }

            _lastClickTime = now; // 마지막 클릭 시간 갱신

            // 클릭 이벤트 처리
            await HandleClickAsync();
        }
        // 설정 > 공간 설정 페이지
        private void tagAreaUserControl_MouseLeftButtonUp_Zone(object sender, MouseButtonEventArgs e)
        {
            _settingPageViewModel_Zone.changeTrue = false;

            _settingPageViewModel_Zone.TxtAreaName = tagAreaData.name;
            _settingPageViewModel_Zone.TxtAreaPoints = tagAreaData.tag_strct_layout;
            // The center is written with invariant culture, so bubble positions 12.5 and 30 become
            // "12.5,30", the same comma format the layout string uses.
            _settingPageViewModel_Zone.TxtAreaCenter = tagAreaData.tag_bubble_xpos.ToString(CultureInfo.InvariantCulture) + "," + tagAreaData.tag_bubble_ypos.ToString(CultureInfo.InvariantCulture);
            _settingPageViewModel_Zone.clearAreaPointUserControl();
            _settingPageViewModel_Zone.clearAreaNameUserControl();

            // Storing this instance first means the SELECTED assignment on the next line goes to
            // this area.
            _settingPageViewModel_Zone.tagAreaUserControlViewModel = this;
            _settingPageViewModel_Zone.tagAreaUserControlViewModel.SELECTED = true;

            // Looks through every child of the owner's content panel for a name label whose NAME
            // equals this area's. All matches are marked selected, and the last match is kept as
            // the owner's current label.
            foreach (UIElement obj in _settingPageViewModel_Zone.content.Children)
            {
                TagAreaNameUserControlViewModel newvm = (obj as FrameworkElement).DataContext as TagAreaNameUserControlViewModel;
                if (newvm != null && newvm.NAME == NAME)
                {
                    _settingPageViewModel_Zone.tagAreaNameUserControlViewModel = newvm;
                    _settingPageViewModel_Zone.tagAreaNameUserControlViewModel.SELECTED = true;
                }

            }

            // Marks the event handled so the mouse-up does not bubble further up the element tree.
            e.Handled = true;
        }

        /// <summary>
        /// Image sources are tried in order: the area's URI, then a local path built from settings
        /// plus the configured file name, then IMAGE_PATH plus that file name, and finally
        /// IMAGE_PATH\Transparent.png. Only a decoded image changes the monitoring page.
        /// </summary>
        private async Task HandleClickAsync()
        {
            byte[] imgData = null;
            ImageBrush returnImage = null;

            var httpClient = new HttpClient();

            try
            {
                // A successful download skips every local fallback; any exception, such as a
                // network error or a bad URI, falls into the catch.
                imgData = await httpClient.GetByteArrayAsync(tagAreaData.uri);
            }
            catch
            {
                // Reads the "Local" section from the settings of whichever owner's main window
                // view model is present.
                Dictionary<string, object> LocalSetting = null;
                if (monitoringPageViewModel_Total != null)
                    LocalSetting = (Dictionary<string, object>)monitoringPageViewModel_Total.mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local");
                else if (_settingPageViewModel_Zone != null)
                    LocalSetting = (Dictionary<string, object>)_settingPageViewModel_Zone._mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local");


                if (LEVEL == AreaLevel.Building)
                {
                    if (LocalSetting != null)
                    {
                        // The settings key joins the prefix and the id, so building_id 7 looks up
                        // "BuildingSetting_7".
                        if (LocalSetting.ContainsKey("BuildingSetting_" + tagAreaData.building_id))
                        {
                            Dictionary<string, object> mapSetting = (Dictionary<string, object>)LocalSetting["BuildingSetting_" + tagAreaData.building_id];

                            if (mapSetting.ContainsKey("LocalImgPath"))
                            {
                                StringBuilder strArrayString = new StringBuilder();
                                strArrayString.Clear();
                                // The path is built only on Windows. On any other platform strPath
                                // stays empty, and no local file read is attempted.
                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                {
                                    List<object>? LocalImgPathList = mapSetting["LocalImgPath"] as List<object>;
                                    if (LocalImgPathList != null)
                                    {
                                        int count = LocalImgPathList.Count;
                                        // Builds a path from stored segments. Example:
                                        // ["C","Maps","Site1"] gives "C:\", then "Maps\", then
                                        // "Site1", which makes "C:\Maps\Site1" with no trailing
                                        // separator. A single-element list yields only "C:\".
                                        for (int i = 0; i < count; i++)
                                        {
                                            if (i == 0)
                                            {
                                                string strTemp = Convert.ToString(LocalImgPathList[i]).Trim();
                                                // A blank first segment adds no drive prefix, and
                                                // the path starts with the next segment.
                                                if (strTemp != null && !strTemp.Equals(""))
                                                {
                                                    strArrayString.Append(strTemp).Append(":\\");
                                                }
                                            }
                                            else if (i == count - 1)
                                            {
                                                strArrayString.Append(LocalImgPathList[i]);
                                            }
                                            else
                                            {
                                                strArrayString.Append(LocalImgPathList[i]).Append('\\');
                                            }
                                        }
                                    }
                                }

                                if (mapSetting.ContainsKey("LocalImgPath") && mapSetting.ContainsKey("LocalImgFile"))
                                {
                                    string strPath = strArrayString.ToString();
                                    string strFile = Convert.ToString(mapSetting["LocalImgFile"]);

                                    // An empty path, such as on a non-Windows platform or with an
                                    // empty list, skips both file reads, so imgData stays null for
                                    // the Transparent.png fallback.
                                    if (strPath != null && !strPath.Trim().Equals(""))
                                    {
                                        try
                                        {
                                            // First attempt: the assembled path followed directly
                                            // by the configured file name. Any read error clears
                                            // imgData so the next attempt runs.
                                            imgData = File.ReadAllBytes(strPath + strFile);
                                        }
                                        catch
                                        {
                                            imgData = null;
                                        }

                                        try
                                        {
                                            // Second attempt: the owner's configured image folder
                                            // plus a backslash and the same file name.
                                            if (imgData == null && monitoringPageViewModel_Total != null)
                                                imgData = File.ReadAllBytes(monitoringPageViewModel_Total.mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + "\\" + strFile);
                                            else if (imgData == null && _settingPageViewModel_Zone != null)
                                                imgData = File.ReadAllBytes(_settingPageViewModel_Zone._mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + "\\" + strFile);
                                        }
                                        catch
                                        {
                                            imgData = null;
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
                else if (LEVEL == AreaLevel.Floor)
                {
                    if (LocalSetting != null)
                    {
                        // Floor areas follow the same steps as buildings, but the key is
                        // "FloorSetting_" plus floor_id; floor_id 3 gives "FloorSetting_3".
                        if (LocalSetting.ContainsKey("FloorSetting_" + tagAreaData.floor_id))
                        {
                            Dictionary<string, object> mapSetting = (Dictionary<string, object>)LocalSetting["FloorSetting_" + tagAreaData.floor_id];

                            if (mapSetting.ContainsKey("LocalImgPath"))
                            {
                                StringBuilder strArrayString = new StringBuilder();
                                strArrayString.Clear();
                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                {
                                    List<object>? LocalImgPathList = mapSetting["LocalImgPath"] as List<object>;
                                    if (LocalImgPathList != null)
                                    {
                                        int count = LocalImgPathList.Count;
                                        for (int i = 0; i < count; i++)
                                        {
                                            if (i == 0)
                                            {
                                                string strTemp = Convert.ToString(LocalImgPathList[i]).Trim();
                                                if (strTemp != null && !strTemp.Equals(""))
                                                {
                                                    strArrayString.Append(strTemp).Append(":\\");
                                                }
                                            }
                                            else if (i == count - 1)
                                            {
                                                strArrayString.Append(LocalImgPathList[i]);
                                            }
                                            else
                                            {
                                                strArrayString.Append(LocalImgPathList[i]).Append('\\');
                                            }
                                        }
                                    }
                                }

                                if (mapSetting.ContainsKey("LocalImgPath") && mapSetting.ContainsKey("LocalImgFile"))
                                {
                                    string strPath = strArrayString.ToString();
                                    string strFile = Convert.ToString(mapSetting["LocalImgFile"]);

                                    if (strPath != null && !strPath.Trim().Equals(""))
                                    {
                                        try
                                        {
                                            imgData = File.ReadAllBytes(strPath + strFile);
                                        }
                                        catch
                                        {
                                            imgData = null;
                                        }

                                        try
                                        {
                                            if (imgData == null && monitoringPageViewModel_Total != null)
                                                imgData = File.ReadAllBytes(monitoringPageViewModel_Total.mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + "\\" + strFile);
                                            else if (imgData == null && _settingPageViewModel_Zone != null)
                                                imgData = File.ReadAllBytes(_settingPageViewModel_Zone._mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + "\\" + strFile);
                                        }
                                        catch
                                        {
                                            imgData = null;
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
                else if (LEVEL == AreaLevel.Area)
                {
                    // For an Area-level entry whose download failed, the method returns at once,
                    // with no fallback image and no change to the monitoring page.
                    return;
                }
            }

            // Last resort when the download and local reads all left imgData empty, and also when
            // LEVEL matches none of the three checked levels. With neither owner present, imgData
            // stays null.
            if (imgData == null && monitoringPageViewModel_Total != null)
                imgData = File.ReadAllBytes(monitoringPageViewModel_Total.mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + "\\Transparent.png");
            else if (imgData == null && _settingPageViewModel_Zone != null)
                imgData = File.ReadAllBytes(_settingPageViewModel_Zone._mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + "\\Transparent.png");

            if (imgData != null)
            {
                try
                {
                    // Decodes the bytes through a memory stream. A decode failure is swallowed and
                    // leaves returnImage null, so nothing below runs.
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    image.StreamSource = new MemoryStream(imgData);
                    image.EndInit();

                    returnImage = new ImageBrush(image);
                    // UniformToFill keeps the image's aspect ratio and crops any overflow so the
                    // whole target area is covered.
                    returnImage.Stretch = Stretch.UniformToFill;
                }
                catch (Exception e)
                {

                }
            }

            // Only the monitoring owner receives the result. The ids, URIs, icon size and device
            // info are all copied before PageInitMonitoring is called.
            if (returnImage != null && monitoringPageViewModel_Total != null)
            {
                monitoringPageViewModel_Total.img = returnImage;
                monitoringPageViewModel_Total.root_id = tagAreaData.id;
                monitoringPageViewModel_Total.site_id = tagAreaData.site_id;
                monitoringPageViewModel_Total.building_id = tagAreaData.building_id;
                monitoringPageViewModel_Total.floor_id = tagAreaData.floor_id;
                monitoringPageViewModel_Total.site_uri = tagAreaData.site_uri;
                monitoringPageViewModel_Total.building_uri = tagAreaData.building_uri;
                monitoringPageViewModel_Total.floor_uri = tagAreaData.floor_uri;
                monitoringPageViewModel_Total.IconSizeValue = tagAreaData.floor_icon_size;
                monitoringPageViewModel_Total.deviceInfoText = tagAreaData.floor_device_info;
                monitoringPageViewModel_Total.ROOT_LEVEL = tagAreaData.level;
                // Building-level areas set BUILDING_NAME. Any other level that reaches here,
                // including an Area whose download succeeded, sets FLOOR_NAME.
                if (LEVEL == AreaLevel.Building) monitoringPageViewModel_Total.BUILDING_NAME = tagAreaData.name;
                else monitoringPageViewModel_Total.FLOOR_NAME = tagAreaData.name;
                monitoringPageViewModel_Total.PageInitMonitoring();
            }
        }
        /// <summary>
        /// Parses "x,y|x,y|..." with invariant culture and scales each pair. Example:
        /// "10,20|30.5,40" with scales 2 and 0.5 gives (20,10) and (61,20). A null or empty string
        /// returns an empty collection. Only the first two comma parts of each pair are used.
        /// </summary>
        public PointCollection getAreaPosition(string pos)
        {
            PointCollection tmp = new PointCollection();

            if (pos != null && pos != "")
            {
                string[] strAreaPos = pos.Split('|');

                for (int i = 0; i < strAreaPos.Count(); i++)
                {
                    // A pair with no comma, or with an empty x or y, stops parsing entirely; the
                    // points parsed before it are kept. For example, "10,20|x|30,40" yields only
                    // the first point.
                    if (!strAreaPos[i].Contains(",") || strAreaPos[i].Split(',')[0] == "" || strAreaPos[i].Split(',')[1] == "")
                        break;
                    tmp.Add(new System.Windows.Point(Convert.ToDouble(strAreaPos[i].Split(',')[0], CultureInfo.InvariantCulture) * _areaScaleX, Convert.ToDouble(strAreaPos[i].Split(',')[1], CultureInfo.InvariantCulture) * _areaScaleY));
                }
            }
            return tmp;
        }
    }
}
