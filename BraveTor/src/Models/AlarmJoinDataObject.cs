/*
 * Holds one alarm joined with its device, gateway, site, building, floor, area and mapped camera
 * fields, for WPF binding. A single _code byte backs the code property and four flag properties,
 * each of which reads or writes one bit. The three mouse commands all follow the same flow. The
 * handler finds the floor image path in the main window view model's "Local" settings, or else
 * downloads floor_uri, or else falls back to Transparent.png. It then decodes the bytes into a
 * brush and opens the alarm confirm window for this alarm if none is open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages;
using BraveTor.Views.Windows;

namespace BraveTor.Models {
    public class AlarmJoinDataObject : NotifyPropertyChanged {
        public uint id { get; }
        public string s_id { get; }
        public uint mac { get; set; }
        /// <summary>
        /// This is the shared storage behind code and the four flags. Bit 0 backs CodeSmokeBitFlag,
        /// bit 1 backs CodeTemperBitFlag, bit 2 backs CodeFlameBitFlag and bit 4 backs
        /// CodeDiffTemperBitFlag. Bit 3 and bits 5 to 7 have no flag property.
        /// </summary>
        private byte _code;
        /// <summary>
        /// Setting a flag changes only its own bit and raises only its own name. Bindings on code
        /// and on the other flags are not notified.
        /// </summary>
        public bool CodeDiffTemperBitFlag {
            get { return GetCodeBit(4); }

            set {
                SetCodeBit(4, value);
                OnPropertyChanged("CodeDiffTemperBitFlag");
            }
        }
        public bool CodeFlameBitFlag {
            get { return GetCodeBit(2); }

            set {
                SetCodeBit(2, value);
                OnPropertyChanged("CodeFlameBitFlag");
            }
        }
        public bool CodeTemperBitFlag {
            get { return GetCodeBit(1); }

            set {
                SetCodeBit(1, value);
                OnPropertyChanged("CodeTemperBitFlag");
            }
        }
        public bool CodeSmokeBitFlag {
            get { return GetCodeBit(0); }

            set {
                SetCodeBit(0, value);
                OnPropertyChanged("CodeSmokeBitFlag");
            }
        }
        /// <summary>
        /// Setting code replaces all eight bits at once but raises only "code". Bindings on the
        /// four flag properties are not refreshed by this setter.
        /// </summary>
        public byte code {
            get { return _code; }

            set {
                _code = value;
                OnPropertyChanged("code");
            }
        }

        
        public int user_id { get; set; }
        public string user_name { get; set; }
        private int _confirm_id;
        /// <summary>
        /// The setter raises no change notification, so a binding on Confirm_name keeps its old
        /// text after confirm_id changes.
        /// </summary>
        public int confirm_id {
            get { return _confirm_id; }

            set {
                _confirm_id = value;
            }
        }
        /// <summary>
        /// Worked out from confirm_id on each read through GetConfirmName.
        /// </summary>
        public string Confirm_name {
            get {
                return GetConfirmName();
            }
        }
        public string start_date { get; set; }
        public string confirm_date { get; set; }
        public string confirm_user { get; set; }
        public string message { get; set; }
        public string contents { get; set; }

        public uint gwmac { get; set; }
        public string device_name { get; set; }
        public string device_type { get; set; }
        public int lsn_model { get; set; }

        public double x_pos { get; set; }
        public double y_pos { get; set; }
        public int floor_id { get; set; }
        public int floor_no { get; set; }
        /// <summary>
        /// floor_name, building_name and site_name start as empty strings rather than null, and
        /// each raises a notification under its own name when set.
        /// </summary>
        private string _floor_name = "";
        public string floor_name {
            get { return _floor_name; }

            set {
                _floor_name = value;
                OnPropertyChanged("floor_name");
            }
        }
        public Uri floor_uri { get; set; }
        public string floor_str_uri { get; set; }
        public string floor_file_name { get; set; }
        public int building_id { get; set; }
        private string _building_name = "";
        public string building_name {
            get { return _building_name; }

            set {
                _building_name = value;
                OnPropertyChanged("building_name");
            }
        }
        public int site_id { get; set; }
        private string _site_name = "";
        public string site_name {
            get { return _site_name; }

            set {
                _site_name = value;
                OnPropertyChanged("site_name");
            }
        }
        public int area_id { get; set; }
        public string area_name { get; set; }
        public string area_layout { get; set; }
        public double area_xpos { get; set; }
        public double area_ypos { get; set; }
        public string gateway_name { get; set; }
        public string gateway_type { get; set; }

        public int sequenceNum { get; set; }
        public int itemIndex { get; set; }

        public uint mapping_cctv_id { get; set; }
        public string mapping_cctv_name { get; set; }
        public string mapping_cctv_ip { get; set; }
        public int mapping_cctv_port { get; set; }
        public int mapping_cctv_channel { get; set; }
        public string mapping_cctv_account { get; set; }
        public string mapping_cctv_password { get; set; }
        public string mapping_cctv_company { get; set; }
        private SelectQuery_Postgre? selectQuery_Postgre = new SelectQuery_Postgre();
        /// <summary>
        /// All three commands are created in the constructor and wrap the matching private handler,
        /// which receives the sender and the mouse event arguments.
        /// </summary>
        public ICommand All_Border_PreviewMouseLeftButtonDown_Command { get; }
        public ICommand Fire_Border_PreviewMouseLeftButtonDown_Command { get; }
        public ICommand Tag_Border_PreviewMouseLeftButtonDown_Command { get; }

        /// <summary>
        /// The commands are built first. Then id is stored and s_id is formed as s + "_" + id. For
        /// example, s "GW1" with id 12 gives "GW1_12". A null s leaves only the suffix, as in
        /// "_12".
        /// </summary>
        public AlarmJoinDataObject(uint alarm_id, string? s) {
            All_Border_PreviewMouseLeftButtonDown_Command = new RelayCommand<object, MouseButtonEventArgs>(
                All_Border_PreviewMouseLeftButtonDown);
            Fire_Border_PreviewMouseLeftButtonDown_Command = new RelayCommand<object, MouseButtonEventArgs>(
                Fire_Border_PreviewMouseLeftButtonDown);
            Tag_Border_PreviewMouseLeftButtonDown_Command = new RelayCommand<object, MouseButtonEventArgs>(
                Tag_Border_PreviewMouseLeftButtonDown);
            
            id = alarm_id;
            s_id = s + "_" + id.ToString();
        }
        /// <summary>
        /// Empty row with id 0 and s_id "_0", until a real alarm takes its place.
        /// </summary>
        public AlarmJoinDataObject() : this(0, null) {
        }
        /// <summary>
        /// Masks one bit of _code. With _code 5 (binary 101), index 2 gives true and index 1 gives
        /// false.
        /// </summary>
        private bool GetCodeBit(int index) {
            return (_code & (1 << index)) != 0;
        }
        /// <summary>
        /// Sets or clears one bit in place. Starting from _code 5, SetCodeBit(1, true) gives 7.
        /// Then SetCodeBit(0, false) gives 6. The byte cast keeps the inverted mask within eight
        /// bits before the AND.
        /// </summary>
        private void SetCodeBit(int index, bool on) {
            if (on) {
                _code |= (byte)(1 << index);
            }
            else {
                _code &= (byte)~(1 << index);
            }
        }
        
        /// <summary>
        /// Maps confirm_id 0 to 5 to a fixed label: 0 "센서점검", 1 "화기사용", 2 "작업중", 3 "실화", 4 "테스트"
        /// and 5 "기타". Any other id, including a negative one, gives an empty string.
        /// </summary>
        private string GetConfirmName() {
            string result = "";
            switch (_confirm_id) {
                case 0: result = "센서점검";   break;
                case 1: result = "화기사용";   break;
                case 2: result = "작업중";   break;
                case 3: result = "실화";   break;
                case 4: result = "테스트";   break;
                case 5: result = "기타";   break;
            }
            return result;
        }

        /// <summary>
        /// Runs as async void on the UI thread when the alarm border is clicked. Nothing happens
        /// unless the main window's DataContext is a MainWindowViewModel.
        /// </summary>
        private async void All_Border_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            var mainWindow = Application.Current.MainWindow;
            var vm = mainWindow.DataContext as MainWindowViewModel;

            if (vm != null) {
                byte[] data = null;
                
                string fileDirPath = "";
                string fileName = "";
                try {
                    // The floor's settings are looked up under "FloorSetting_" plus floor_id, so
                    // floor_id 7 gives "FloorSetting_7". If a cast fails because the stored shape
                    // differs, the empty catch below leaves fileDirPath empty, and the image is
                    // then downloaded instead.
                    Dictionary<string, object> localDic = (Dictionary<string, object>)vm.setting_json.GetOrCreateNestedValue("Local");
                    if (localDic.ContainsKey("FloorSetting_" + floor_id.ToString())) {
                        Dictionary<string, object> floorDic = (Dictionary<string, object>)localDic["FloorSetting_" + floor_id.ToString()];
                        if (floorDic.ContainsKey("LocalImgPath")) {
                            StringBuilder fileDirPathBuilder = new StringBuilder();
                            // The local directory is only assembled on Windows. On other platforms
                            // the builder stays empty, so fileDirPath ends up empty and the
                            // download branch is taken.
                            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                                List<Object>? temp = floorDic["LocalImgPath"] as List<object>;

                                if (temp != null) {
                                    int tempCount = temp.Count;
                                    // The first element is trimmed and, if not blank, becomes a
                                    // drive prefix. Later elements are joined with a backslash,
                                    // and the last one gets no trailing separator. For example,
                                    // ["C", "maps", "f7"] gives "C:\maps\f7". A blank first
                                    // element adds no drive prefix.
                                    for (int i = 0; i < tempCount; i++) {
                                        if (i == 0) {
                                            string? driveLetter = Convert.ToString(temp[i]);
                                            driveLetter = driveLetter?.Trim();
                                            if (driveLetter != null && !driveLetter.Equals("")) {
                                                fileDirPathBuilder.Append(driveLetter).Append(":\\");
                                            }
                                        }
                                        else {
                                            if (i == tempCount - 1) {
                                                fileDirPathBuilder.Append(temp[i]);
                                            }
                                            else {
                                                fileDirPathBuilder.Append(temp[i]).Append('\\');
                                            }
                                        }
                                    }
                                }
                            }
                            // fileDirPath is only set when LocalImgFile is also present. Without
                            // it, the path stays empty even if LocalImgPath exists.
                            if (floorDic.ContainsKey("LocalImgFile")) {
                                fileDirPath = fileDirPathBuilder.ToString();
                                fileName = Convert.ToString(floorDic["LocalImgFile"]);
                            }
                        }
                    }
                }
                catch {
                }
                // A non-blank directory means the local file is read. Otherwise the floor image is
                // fetched from floor_uri.
                if (fileDirPath != null && !fileDirPath.Trim().Equals("")) {
                    try {
                        // The stored file name is appended directly to the assembled directory.
                        // Any read failure sets data to null, which leads to the transparent
                        // fallback.
                        data = System.IO.File.ReadAllBytes(fileDirPath + fileName);
                    }
                    catch {
                        data = null;
                    }
                }
                else {
                    // A new HttpClient fetches floor_uri. A null uri, a network error or an error
                    // status is caught and leaves data null.
                    HttpClient httpClient = new HttpClient();
                    try {
                        data = await httpClient.GetByteArrayAsync(floor_uri);
                    }
                    catch {
                        data = null;
                    }
                }
                if (data == null) {
                    // When neither the local file nor the download gave bytes, Transparent.png
                    // from the settings page's IMAGE_PATH is used. This way the confirm window
                    // still opens without a floor picture.
                    data = System.IO.File.ReadAllBytes(vm.settingPageViewModel_Local.IMAGE_PATH + "\\Transparent.png");
                }
                // The bytes are decoded through a MemoryStream during EndInit. If decoding fails,
                // imgBrush stays null and no window opens.
                if (data != null) {
                    ImageBrush? imgBrush = null;
                    try {
                        BitmapImage bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.StreamSource = new MemoryStream(data);
                        bitmap.EndInit();
                        // UniformToFill scales the floor image to cover the whole brush area,
                        // cropping whatever overflows.
                        imgBrush = new ImageBrush(bitmap) {
                            Stretch = Stretch.UniformToFill
                        };
                    }
                    catch (Exception ex) {
                        
                    }

                    if (imgBrush != null) {
                        // Only one confirm window is open at a time. While vm.alarmConfirmWindow
                        // is set, this click does nothing.
                        if (vm.alarmConfirmWindow == null) {
                            vm.alarmConfirmWindow = new AlarmConfirmWindow();
                            // The view model receives the main view model, the new window, the
                            // floor brush and this alarm object. The window is stored on the main
                            // view model before it is shown.
                            AlarmConfirmWindowViewModel temp = new AlarmConfirmWindowViewModel(vm, vm.alarmConfirmWindow, imgBrush, this);
                            vm.alarmConfirmWindow.DataContext = temp;
                            
                            vm.alarmConfirmWindow.Show();
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// Runs the same steps as All_Border_PreviewMouseLeftButtonDown: settings path, then
        /// download, then transparent fallback, then decode, then open a single confirm window. A
        /// change to one of the three handlers has to be repeated in the others.
        /// </summary>
        private async void Fire_Border_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            var mainWindow = Application.Current.MainWindow;
            var vm = mainWindow.DataContext as MainWindowViewModel;

            if (vm != null) {
                byte[] data = null;
                
                string fileDirPath = "";
                string fileName = "";
                try {
                    Dictionary<string, object> localDic = (Dictionary<string, object>)vm.setting_json.GetOrCreateNestedValue("Local");
                    if (localDic.ContainsKey("FloorSetting_" + floor_id.ToString())) {
                        Dictionary<string, object> floorDic = (Dictionary<string, object>)localDic["FloorSetting_" + floor_id.ToString()];
                        if (floorDic.ContainsKey("LocalImgPath")) {
                            StringBuilder fileDirPathBuilder = new StringBuilder();
                            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                                List<Object>? temp = floorDic["LocalImgPath"] as List<object>;

                                if (temp != null) {
                                    int tempCount = temp.Count;
                                    for (int i = 0; i < tempCount; i++) {
                                        if (i == 0) {
                                            string? driveLetter = Convert.ToString(temp[i]);
                                            driveLetter = driveLetter?.Trim();
                                            if (driveLetter != null && !driveLetter.Equals("")) {
                                                fileDirPathBuilder.Append(driveLetter).Append(":\\");
                                            }
                                        }
                                        else {
                                            if (i == tempCount - 1) {
                                                fileDirPathBuilder.Append(temp[i]);
                                            }
                                            else {
                                                fileDirPathBuilder.Append(temp[i]).Append('\\');
                                            }
                                        }
                                    }
                                }
                            }
                            if (floorDic.ContainsKey("LocalImgFile")) {
                                fileDirPath = fileDirPathBuilder.ToString();
                                fileName = Convert.ToString(floorDic["LocalImgFile"]);
                            }
                        }
                    }
                }
                catch {
                }
                if (fileDirPath != null && !fileDirPath.Trim().Equals("")) {
                    try {
                        data = System.IO.File.ReadAllBytes(fileDirPath + fileName);
                    }
                    catch {
                        data = null;
                    }
                }
                else {
                    HttpClient httpClient = new HttpClient();
                    try {
                        data = await httpClient.GetByteArrayAsync(floor_uri);
                    }
                    catch {
                        data = null;
                    }
                }
                if (data == null) {
                    data = System.IO.File.ReadAllBytes(vm.settingPageViewModel_Local.IMAGE_PATH + "\\Transparent.png");
                }
                if (data != null) {
                    ImageBrush? imgBrush = null;
                    try {
                        BitmapImage bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.StreamSource = new MemoryStream(data);
                        bitmap.EndInit();
                        imgBrush = new ImageBrush(bitmap) {
                            Stretch = Stretch.UniformToFill
                        };
                    }
                    catch (Exception ex) {
                        
                    }

                    if (imgBrush != null) {
                        if (vm.alarmConfirmWindow == null) {
                            vm.alarmConfirmWindow = new AlarmConfirmWindow();
                            AlarmConfirmWindowViewModel temp = new AlarmConfirmWindowViewModel(vm, vm.alarmConfirmWindow, imgBrush, this);
                            vm.alarmConfirmWindow.DataContext = temp;
                            
                            vm.alarmConfirmWindow.Show();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same flow as the other two handlers. It also has an else branch that builds the
        /// brush from Transparent.png on its own.
        /// </summary>
        private async void Tag_Border_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            var mainWindow = Application.Current.MainWindow;
            var vm = mainWindow.DataContext as MainWindowViewModel;

            if (vm != null) {
                byte[] data = null;
                
                string fileDirPath = "";
                string fileName = "";
                try {
                    Dictionary<string, object> localDic = (Dictionary<string, object>)vm.setting_json.GetOrCreateNestedValue("Local");
                    if (localDic.ContainsKey("FloorSetting_" + floor_id.ToString())) {
                        Dictionary<string, object> floorDic = (Dictionary<string, object>)localDic["FloorSetting_" + floor_id.ToString()];
                        if (floorDic.ContainsKey("LocalImgPath")) {
                            StringBuilder fileDirPathBuilder = new StringBuilder();
                            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                                List<Object>? temp = floorDic["LocalImgPath"] as List<object>;

                                if (temp != null) {
                                    int tempCount = temp.Count;
                                    for (int i = 0; i < tempCount; i++) {
                                        if (i == 0) {
                                            string? driveLetter = Convert.ToString(temp[i]);
                                            driveLetter = driveLetter?.Trim();
                                            if (driveLetter != null && !driveLetter.Equals("")) {
                                                fileDirPathBuilder.Append(driveLetter).Append(":\\");
                                            }
                                        }
                                        else {
                                            if (i == tempCount - 1) {
                                                fileDirPathBuilder.Append(temp[i]);
                                            }
                                            else {
                                                fileDirPathBuilder.Append(temp[i]).Append('\\');
                                            }
                                        }
                                    }
                                }
                            }
                            if (floorDic.ContainsKey("LocalImgFile")) {
                                fileDirPath = fileDirPathBuilder.ToString();
                                fileName = Convert.ToString(floorDic["LocalImgFile"]);
                            }
                        }
                    }
                }
                catch {
                }
                if (fileDirPath != null && !fileDirPath.Trim().Equals("")) {
                    try {
                        data = System.IO.File.ReadAllBytes(fileDirPath + fileName);
                    }
                    catch {
                        data = null;
                    }
                }
                else {
                    HttpClient httpClient = new HttpClient();
                    try {
                        data = await httpClient.GetByteArrayAsync(floor_uri);
                    }
                    catch {
                        data = null;
                    }
                }
                if (data == null) {
                    data = System.IO.File.ReadAllBytes(vm.settingPageViewModel_Local.IMAGE_PATH +
                                                                                "\\Transparent.png");
                }
                if (data != null) {
                    ImageBrush? imgBrush = null;
                    try {
                        BitmapImage bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.StreamSource = new MemoryStream(data);
                        bitmap.EndInit();
                        imgBrush = new ImageBrush(bitmap) {
                            Stretch = Stretch.UniformToFill
                        };
                    }
                    catch (Exception ex) {
                        
                    }

                    if (imgBrush != null) {
                        if (vm.alarmConfirmWindow == null) {
                            vm.alarmConfirmWindow = new AlarmConfirmWindow();
                            AlarmConfirmWindowViewModel temp = new AlarmConfirmWindowViewModel(vm, vm.alarmConfirmWindow, imgBrush, this);
                            vm.alarmConfirmWindow.DataContext = temp;
                            
                            vm.alarmConfirmWindow.Show();
                        }
                    }
                }
                else {
                    // Reads Transparent.png again inside a try. A failure leaves data null, and
                    // the decode below then fails and leaves imgBrush_tp null.
                    try {
                        data = System.IO.File.ReadAllBytes(vm.settingPageViewModel_Local.IMAGE_PATH +
                                                                                "\\Transparent.png");
                    }
                    catch {
                        data = null;
                    }
                    ImageBrush? imgBrush_tp = null;
                    try {
                        BitmapImage bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.StreamSource = new MemoryStream(data);
                        bitmap.EndInit();
                        imgBrush_tp = new ImageBrush(bitmap) { 
                            Stretch = Stretch.UniformToFill 
                        };
                    }
                    catch (Exception ex) {
                        
                    }

                    // The same single-window rule applies here: a confirm window is only created
                    // when none is open.
                    if (imgBrush_tp != null) {
                        if (vm.alarmConfirmWindow == null) {
                            vm.alarmConfirmWindow = new AlarmConfirmWindow();
                            AlarmConfirmWindowViewModel temp = new AlarmConfirmWindowViewModel(vm, vm.alarmConfirmWindow, imgBrush_tp, this);
                            vm.alarmConfirmWindow.DataContext = temp;
                            
                            vm.alarmConfirmWindow.Show();
                        }
                    }
                }
            }
        }
    }
}
