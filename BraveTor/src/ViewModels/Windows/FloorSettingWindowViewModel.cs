/*
 * Edits the name, number and image of the floor behind a tree node, or adds a new floor when the
 * node holds a building. The constructor restores a locally chosen image folder and file from the
 * settings JSON under "Local" → "FloorSetting_<id>". An empty FloorLocalImgPath then means
 * server-image mode, and a filled one means local-image mode. Edit enlarges the window and lists
 * images scraped from the base image URL, Change or ChangeCancel shrink it again, and EditLocal
 * picks a disk file instead. Confirm saves to settings and the database, then closes, and any
 * close refreshes the zone settings page.
 */
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Pages.Settings;
using BraveTor.Views.Windows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BraveTor.ViewModels.Windows;

/// <summary>
/// Each instance serves one window. Every command reads the tree node again through
/// _textBlock.DataContext rather than caching it, so Change and EditLocal write to the node the
/// tree itself holds.
/// </summary>
internal class FloorSettingWindowViewModel : NotifyPropertyChanged
{
    #region Constructor
    /// <summary>
    /// Supplies setting_json, the in-memory settings tree. Its serialized form is saved to
    /// Properties.Settings.Default.str_conn_setting after each change made here.
    /// </summary>
    private MainWindowViewModel _mainWindowViewModel;
    /// <summary>
    /// The window this model drives. Edit, Change and ChangeCancel resize it, and its ImageList and
    /// PreviewImage are filled directly from here.
    /// </summary>
    private FloorSettingWindow? _floorSettingWindow = null;
    /// <summary>
    /// Zone settings page that receives the new floor image and is refreshed when the window
    /// closes.
    /// </summary>
    private SettingPageViewModel_Zone? _settingPageViewModel_Zone = null;
    /// <summary>
    /// Tree label whose DataContext is the TreeNode being edited; Confirm also writes the new floor
    /// name to its Text.
    /// </summary>
    private TextBlock? _textBlock = null;
    /// <summary>
    /// Set only in Confirm's local-image branch. When it is non-null, the Closed handler calls the
    /// two-argument refreshContentChildren with it and pre_img instead of the parameterless form.
    /// </summary>
    private object? pre_selectedTreeData = null;
    /// <summary>
    /// Brush kept alongside pre_selectedTreeData. It is the new local image when the zone page
    /// already showed this floor, and otherwise the page's image from before Confirm.
    /// </summary>
    private ImageBrush? pre_img = null;
    /// <summary>
    /// Bound name text. While it is empty or whitespace, Confirm does nothing and the window stays
    /// open.
    /// </summary>
    public string FloorName
    {
        get => _FloorName;
        set
        {
            if (_FloorName != value) {
                _FloorName = value;
                OnPropertyChanged(nameof(FloorName));
            }
        }
    }

    /// <summary>
    /// Bound floor number, copied unchanged to the floor record by Confirm.
    /// </summary>
    public string FloorNo
    {
        get => _FloorNo;
        set
        {
            if (_FloorNo != value) {
                _FloorNo = value;
                OnPropertyChanged(nameof(FloorNo));
            }
        }
    }

    /// <summary>
    /// Holds a file name only, never a folder: the constructor and Edit take the last URI segment,
    /// and EditLocal takes the last path part. It is appended to either the base image URL, the
    /// floor's str_uri or FloorLocalImgPath.
    /// </summary>
    public string FloorImgName
    {
        get => _FloorImgName;
        set
        {
            if (_FloorImgName != value) {
                _FloorImgName = value;
                OnPropertyChanged(nameof(FloorImgName));
            }
        }
    }

    /// <summary>
    /// Folder of a local image, kept with a trailing backslash so that FloorLocalImgPath +
    /// FloorImgName forms the full path. Empty means server mode for Edit, EditLocal and Confirm.
    /// </summary>
    public string FloorLocalImgPath
    {
        get => _FloorLocalImgPath;
        set
        {
            if (_FloorLocalImgPath != value) {
                _FloorLocalImgPath = value;
                OnPropertyChanged(nameof(FloorLocalImgPath));
            }
        }
    }

    /// <summary>
    /// All six commands are created in the constructor as RelayCommands that call the private
    /// methods of the same name.
    /// </summary>
    public ICommand EditCommand { get; set; }
    public ICommand ChangeCommand { get; set; }
    public ICommand ChangeCancelCommand { get; set; }
    public ICommand ConfirmCommand { get; set; }
    public ICommand CancelCommand { get; set; }
    public ICommand EditLocalCommand { get; set; }
    /// <summary>
    /// The backing fields start empty rather than null, so the Trim checks in Edit, EditLocal and
    /// Confirm do not throw before any value is set.
    /// </summary>
    private string _FloorName = "";
    private string _FloorNo = "";
    private string _FloorImgName = "";
    private string _FloorLocalImgPath = "";
    /// <summary>
    /// Query builders: select reads back the id of the floor just inserted, update saves an edited
    /// floor, and insert adds a new one.
    /// </summary>
    private readonly SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
    private readonly UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
    private readonly InsertQuery_Postgre insertQuery_Postgre = new InsertQuery_Postgre();
    #endregion
    /// <summary>
    /// Only a node whose Data is a FloorDataObject fills the bound properties. For a building node
    /// they stay empty, which is the add-a-new-floor case Confirm handles.
    /// </summary>
    public FloorSettingWindowViewModel(MainWindowViewModel mainWindowViewModel, SettingPageViewModel_Zone settingPageViewModel_Zone, FloorSettingWindow floorSettingWindow, TextBlock textBlock)
    {
        //Bind Properties
        _settingPageViewModel_Zone = settingPageViewModel_Zone;
        _floorSettingWindow = floorSettingWindow;
        _mainWindowViewModel = mainWindowViewModel;
        if ((textBlock.DataContext as TreeNode<object>) is TreeNode<object> node) {
            if (node.Data is FloorDataObject floor) {
                FloorName = floor.name;
                FloorNo = floor.no;
                if (floor.uri != null) {
                    // The image name is the text after the last '/'. A URI ending in "maps/f1.png"
                    // yields "f1.png", while one ending in '/' yields an empty name.
                    string[] uriSegments = floor.uri.ToString().Split('/');
                    FloorImgName = uriSegments[uriSegments.Length - 1];
                }
                // A missing server base falls back to the application-wide base image URL, so Edit
                // and ImageList_SelectionChanged have a prefix to combine file names with.
                if(floor.str_uri == null || floor.str_uri.Trim().Equals("")) {
                    floor.str_uri = MainWindowViewModel._baseImageUrl;
                }

                //FloorLocalImgPath
                if (!mainWindowViewModel.setting_json.ContainsKey("Local")) {
                    Dictionary<string, object> new_floorsettings = new Dictionary<string, object>();
                    Dictionary<string, object> new_floorsetting = new Dictionary<string, object>();
                    new_floorsettings.Add("FloorSetting_" + floor.id, new_floorsetting);
                    // "Local" is absent on this path, so setting it to the new dictionary replaces
                    // nothing.
                    mainWindowViewModel.setting_json.SetNestedValue(["Local"], new_floorsettings);
                    Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(mainWindowViewModel.setting_json);
                    Properties.Settings.Default.Save();
                }
                else
                {
                    Dictionary<string, object> local = (Dictionary<string, object>)mainWindowViewModel.setting_json.GetOrCreateNestedValue(["Local"]);
                    if (!local.ContainsKey("FloorSetting_" + floor.id)) {
                        Dictionary<string, object> new_floorsetting = new Dictionary<string, object>();
                        local.Add("FloorSetting_" + floor.id, new_floorsetting);
                        mainWindowViewModel.setting_json.SetNestedValue(["Local"], local);
                        Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(mainWindowViewModel.setting_json);
                        Properties.Settings.Default.Save();
                    }
                    else
                    {
                        // The folder is stored as a list of path segments with the drive colon
                        // removed. On Windows it is rebuilt by adding ":\" after the first segment
                        // and "\" after each middle one. Example: ["C","img","floors",""] gives
                        // "C:\" + "img\" + "floors\" + "" = "C:\img\floors\".
                        Dictionary<string, object> local_floorsetting = (Dictionary<string, object>)mainWindowViewModel.setting_json.GetOrCreateNestedValue([ "Local", "FloorSetting_" + floor.id ]);
                        if (local_floorsetting.ContainsKey("LocalImgPath")) {
                            StringBuilder sb = new StringBuilder();
                            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows)) {
                                if (local_floorsetting["LocalImgPath"] is List<object> list && list != null) {
                                    int cnt = list.Count;
                                    for (int i = 0; i < cnt; i++) {
                                        // A blank first segment adds no drive prefix, and a
                                        // one-element list produces only the drive part.
                                        if (i == 0) {
                                            string? str = Convert.ToString(list[i])?.Trim();
                                            if (str != null && !str.Equals("")) {
                                                sb.Append(str).Append(":\\");
                                            }
                                        }
                                        else if (i == cnt - 1) {
                                            sb.Append(list[i]);
                                        }
                                        else {
                                            sb.Append(list[i]).Append('\\');
                                        }
                                    }
                                }
                            }
                            // An empty rebuild leaves node.LocalImgPath as it was; this covers
                            // other platforms and a blank stored path.
                            string? result = sb.ToString();
                            if (result != null && !result.Trim().Equals("")) {
                                node.LocalImgPath = result;
                            }
                        }
                        // The file name is stored as plain text beside the folder list.
                        if (local_floorsetting.ContainsKey("LocalImgFile")) {
                            string? result = Convert.ToString(local_floorsetting["LocalImgFile"]);
                            if (result != null) {
                                node.LocalImgFile = result;
                            }
                        }
                    }
                }
                // Values on the node override the name taken from the server URI, whether they
                // were just loaded from settings or left there by an earlier EditLocal or Edit. A
                // non-empty folder switches this window into local mode.
                if (node.LocalImgPath != null) {
                    FloorLocalImgPath = node.LocalImgPath;
                    FloorImgName = node.LocalImgFile;
                }
            }
        }
        _textBlock = textBlock;

        //Command
        EditCommand = new RelayCommand(() => Edit());
        EditLocalCommand = new RelayCommand(() => EditLocal());
        ChangeCommand = new RelayCommand(() => Change());
        ChangeCancelCommand = new RelayCommand(() => ChangeCancel());
        ConfirmCommand = new RelayCommand(() => Confirm());
        CancelCommand = new RelayCommand(() => Cancel());

        // Subscribed once per instance. The handler runs on every close, whether from Confirm,
        // Cancel or the window's own close button.
        _floorSettingWindow.Closed += _floorSettingWindow_Closed;
    }

    /// <summary>
    /// Refreshes the zone page after the window goes away. The two-argument form is used only after
    /// Confirm took its local-image branch with a readable file.
    /// </summary>
    private void _floorSettingWindow_Closed(object? sender, EventArgs e)
    {

        if (pre_selectedTreeData != null) {
            _settingPageViewModel_Zone!.refreshContentChildren(pre_img!, pre_selectedTreeData);
        }
        else
        {
            _settingPageViewModel_Zone!.refreshContentChildren();
        }
    }

    /// <summary>
    /// Enlarges the window to 1150x650 to show the image list and preview, then fills them.
    /// FloorLocalImgPath decides between the server listing and the local file.
    /// </summary>
    private async void Edit()
    {
        _floorSettingWindow!.Height = 650;
        _floorSettingWindow!.Width = 1150;
        // Server mode: both the listing and the preview come from HTTP requests.
        if (FloorLocalImgPath.Trim().Equals("")) {
            if ((_textBlock!.DataContext as TreeNode<object>) is TreeNode<object> node) {
                object obj = node.Data;
                if (obj is FloorDataObject floor) {
                    if (FloorName.Trim().Equals("")) {
                        FloorName = floor.name;
                    }
                    // Only a floor with a server base gets a listing; the constructor supplies the
                    // base when the floor had none.
                    if (floor.str_uri != null && !floor.str_uri.Trim().Equals("")) {
                        if (floor.uri != null) {
                            // Strips the base from the full URI to leave the file name. For
                            // example, base ".../img/" and URI ".../img/f1.png" give "f1.png".
                            FloorImgName = floor.uri.ToString().Replace(floor.str_uri!, "");
                        }
                        HttpClient client = new HttpClient();
                        // An unreachable server leaves the list empty; the current image is still
                        // previewed below.
                        string html = "";
                        try {
                            html = await client.GetStringAsync(MainWindowViewModel._baseImageUrl);
                        }
                        catch
                        {
                        }
                        HtmlAgilityPack.HtmlDocument htmlDoc = new HtmlAgilityPack.HtmlDocument();
                        // An empty string loads an empty document, and SelectNodes then returns
                        // null. The "?? Enumerable.Empty" turns that into an empty loop.
                        htmlDoc.LoadHtml(html);
                        // Each run of Edit subscribes the handler once and refills the list.
                        _floorSettingWindow!.ImageList!.SelectionChanged -= ImageList_SelectionChanged;
                        _floorSettingWindow!.ImageList!.SelectionChanged += ImageList_SelectionChanged;
                        // The list is cleared before refilling, so repeated Edit clicks do not
                        // duplicate entries.
                        _floorSettingWindow.ImageList.Items.Clear();
                        foreach (var linkNode in htmlDoc.DocumentNode.SelectNodes("//a[@href]") ?? Enumerable.Empty<HtmlAgilityPack.HtmlNode>()) {

                            // Each anchor's href is read as the text between the first pair of
                            // double quotes in its outer HTML, and an href of "/" is skipped. The
                            // anchor text is appended to the base URL and only its last path
                            // segment is listed. Folder links ending in '/' give an empty segment
                            // and are dropped.
                            if (!linkNode.OuterHtml.Split("\"")[1].Trim().Equals("/")) {
                                string[] uriSegments = new Uri(new StringBuilder().Append(MainWindowViewModel._baseImageUrl).Append(linkNode.InnerHtml).ToString()).ToString().Split('/');
                                string last = uriSegments[uriSegments.Length - 1];
                                if (!last.Trim().Equals("")) {
                                    _floorSettingWindow.ImageList.Items.Add(last);
                                }
                            }
                        }
                        // Load image from URL
                        byte[]? imgData = null;
                        try
                        {
                            // The preview uses the floor's current URI. A missing URI or failed
                            // download leaves the previous preview in place.
                            if (floor.uri != null) {
                                imgData = await client.GetByteArrayAsync(floor.uri.ToString());
                            }
                        }
                        catch
                        {

                        }
                        if (imgData != null) {
                            // The bytes are decoded through a MemoryStream and drawn with Uniform
                            // stretch, which keeps the aspect ratio inside the preview. The same
                            // steps repeat wherever an image is shown below.
                            BitmapImage bitmap = new BitmapImage();
                            bitmap.BeginInit();
                            bitmap.StreamSource = new MemoryStream(imgData);
                            bitmap.EndInit();
                            ImageBrush imageBrush = new ImageBrush(bitmap);
                            imageBrush.Stretch = Stretch.Uniform;
                            _floorSettingWindow.PreviewImage!.Background = imageBrush;
                        }
                    }
                }
                else if (node.Data is BuildingDataObject building) {
                    HttpClient client = new HttpClient();
                    string html = "";
                    try {
                        html = await client.GetStringAsync(MainWindowViewModel._baseImageUrl);
                    }
                    catch
                    {
                    }
                    HtmlAgilityPack.HtmlDocument htmlDoc = new HtmlAgilityPack.HtmlDocument();
                    htmlDoc.LoadHtml(html);
                    _floorSettingWindow!.ImageList!.SelectionChanged -= ImageList_SelectionChanged;
                    _floorSettingWindow!.ImageList!.SelectionChanged += ImageList_SelectionChanged;
                    _floorSettingWindow.ImageList.Items.Clear();
                    foreach (var linkNode in htmlDoc.DocumentNode.SelectNodes("//a[@href]") ?? Enumerable.Empty<HtmlAgilityPack.HtmlNode>()) {

                        if (!linkNode.OuterHtml.Split("\"")[1].Trim().Equals("/")) {
                            string[] uriSegments = new Uri(new StringBuilder().Append(MainWindowViewModel._baseImageUrl).Append(linkNode.InnerHtml).ToString()).ToString().Split('/');
                            string last = uriSegments[uriSegments.Length - 1];
                            if (!last.Trim().Equals("")) {
                                _floorSettingWindow.ImageList.Items.Add(last);
                            }
                        }
                    }
                    if (!FloorImgName.Trim().Equals("")) {
                        // The preview URL is the base image URL plus the bare file name.
                        string imageUrl = new StringBuilder().Append(MainWindowViewModel._baseImageUrl).Append(FloorImgName).ToString();
                        // A failed download leaves the preview as it was.
                        try {
                            byte[] imgData = await client.GetByteArrayAsync(imageUrl);
                            BitmapImage bitmap = new BitmapImage();
                            bitmap.BeginInit();
                            bitmap.StreamSource = new MemoryStream(imgData);
                            bitmap.EndInit();
                            ImageBrush imageBrush = new ImageBrush(bitmap);
                            imageBrush.Stretch = Stretch.Uniform;
                            _floorSettingWindow.PreviewImage!.Background = imageBrush;
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
        else
        {
            // Local mode: the full path is the folder, which ends in a backslash, plus the file
            // name. Any read error is swallowed and clears the preview.
            byte[]? imgData = null;
            try {
                imgData = File.ReadAllBytes(FloorLocalImgPath + FloorImgName);
            }
            catch (Exception)
            {
            }
            if (imgData != null) {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.StreamSource = new MemoryStream(imgData);
                bitmap.EndInit();
                ImageBrush imageBrush = new ImageBrush(bitmap);
                imageBrush.Stretch = Stretch.Uniform;
                _floorSettingWindow.PreviewImage!.Background = imageBrush;
                // A readable file is written back to the node so that the next window for it opens
                // in local mode.
                if ((_textBlock!.DataContext as TreeNode<object>) is TreeNode<object> node) {
                    node.LocalImgPath = FloorLocalImgPath;
                    node.LocalImgFile = FloorImgName;
                }
            }
            else
            {
                _floorSettingWindow.PreviewImage!.Background = null;
            }
        }
    }

    /// <summary>
    /// Lets the user choose an image file on disk, previews it at once, and stores its folder and
    /// name on the properties and the node. Nothing is written to settings until Confirm.
    /// </summary>
    private void EditLocal()
    {
        Microsoft.Win32.OpenFileDialog dialog;
        // The dialog starts in the application folder the first time, or in the folder chosen
        // before.
        if (FloorLocalImgPath.Trim().Equals("")) {
            dialog = new Microsoft.Win32.OpenFileDialog
            {
                DefaultExt = ".png",
                InitialDirectory = AppDomain.CurrentDomain.BaseDirectory,
                Filter = "Image Files|*.jpg;*.jpeg;*.png;*.bmp;*.gif",
                Title = "Select Image"
            };
        }
        else
        {
            dialog = new Microsoft.Win32.OpenFileDialog
            {
                DefaultExt = ".png",
                InitialDirectory = FloorLocalImgPath,
                Filter = "Image Files|*.jpg;*.jpeg;*.png;*.bmp;*.gif",
                Title = "Select Image"
            };
        }

        if (dialog != null) {
            // Cancelling the dialog changes nothing.
            if (dialog.ShowDialog() == true) {
                string path = dialog.FileName;
                // The chosen path is split on backslashes: the last part is the file name, and the
                // rest are joined with a backslash after each. For example, "D:\maps\f2.png" gives
                // folder "D:\maps\" and name "f2.png".
                string[] dic_path = dialog.FileName.Split('\\');
                int dic_path_cnt = dic_path.Count();
                string name_path = dic_path[dic_path_cnt - 1];
                byte[] imgData = File.ReadAllBytes(path);
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.StreamSource = new MemoryStream(imgData);
                bitmap.EndInit();
                ImageBrush imageBrush = new ImageBrush(bitmap);
                imageBrush.Stretch = Stretch.Uniform;
                _floorSettingWindow!.PreviewImage!.Background = imageBrush;
                StringBuilder sb_path = new StringBuilder();
                for (int i = 0; i < dic_path_cnt - 1; i++) {
                    if (dic_path_cnt - 1 != i) {
                        sb_path.Append(dic_path[i]).Append('\\');
                    }
                    else
                    {
                        sb_path.Append(dic_path[i]);
                    }
                }
                // A non-empty folder moves Edit and Confirm into local mode. Because the node also
                // keeps it, later windows for this node start in local mode too.
                FloorLocalImgPath = sb_path.ToString();
                FloorImgName = name_path;
                if ((_textBlock!.DataContext as TreeNode<object>) is TreeNode<object> node) {
                    node.LocalImgPath = FloorLocalImgPath;
                    node.LocalImgFile = FloorImgName;
                }
            }
        }
    }

    /// <summary>
    /// Accepts the image chosen in the list and shrinks the window back to 450x230. With no
    /// selection it does nothing, and the window stays large.
    /// </summary>
    private void Change()
    {
        if (_floorSettingWindow!.ImageList!.SelectedItem != null) {
            if (_textBlock!.DataContext is TreeNode<object> node) {
                if ((node.Data is FloorDataObject floor)) {
                    // For an existing floor, the file name and the full URI (base image URL plus
                    // name) are set on the floor right away, ahead of Confirm.
                    FloorImgName = (string)_floorSettingWindow.ImageList.SelectedItem;
                    floor.file_name = FloorImgName;
                    StringBuilder sb = new StringBuilder().Append(MainWindowViewModel._baseImageUrl);
                    sb.Append(floor.file_name);
                    floor.uri = new Uri(sb.ToString());
                    _floorSettingWindow.Height = 230;
                    _floorSettingWindow.Width = 450;
                }
                else if (node.Data is BuildingDataObject building) {
                    FloorImgName = (string)_floorSettingWindow.ImageList.SelectedItem;
                    _floorSettingWindow.Height = 230;
                    _floorSettingWindow.Width = 450;
                }
            }
        }
    }

    /// <summary>
    /// Shrinks the window without applying the list selection; the preview and FloorImgName keep
    /// whatever they held.
    /// </summary>
    private void ChangeCancel()
    {
        _floorSettingWindow!.Height = 230;
        _floorSettingWindow!.Width = 450;
    }

    /// <summary>
    /// Previews each selected list entry by downloading it. An existing floor uses its own str_uri
    /// as the prefix, and a building uses the base image URL. Any error, including a failed
    /// download, is swallowed and leaves the preview as it was.
    /// </summary>
    private async void ImageList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        try {
            if (_floorSettingWindow!.ImageList!.SelectedItem != null) {
                if (_textBlock!.DataContext is TreeNode<object> node) {
                    if ((node.Data is FloorDataObject floor)) {
                        HttpClient client = new HttpClient();
                        string uri = new StringBuilder().Append(floor.str_uri).Append(_floorSettingWindow.ImageList.SelectedItem).ToString();
                        byte[] imgData = await client.GetByteArrayAsync(uri);
                        BitmapImage bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.StreamSource = new MemoryStream(imgData);
                        bitmap.EndInit();
                        ImageBrush imageBrush = new ImageBrush(bitmap);
                        imageBrush.Stretch = Stretch.Uniform;
                        _floorSettingWindow.PreviewImage!.Background = imageBrush;
                    }
                    else if (node.Data is BuildingDataObject building) {
                        HttpClient client = new HttpClient();
                        string uri = new StringBuilder().Append(MainWindowViewModel._baseImageUrl).Append(_floorSettingWindow.ImageList.SelectedItem).ToString();
                        byte[] imgData = await client.GetByteArrayAsync(uri);
                        BitmapImage bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.StreamSource = new MemoryStream(imgData);
                        bitmap.EndInit();
                        ImageBrush imageBrush = new ImageBrush(bitmap);
                        imageBrush.Stretch = Stretch.Uniform;
                        _floorSettingWindow.PreviewImage!.Background = imageBrush;
                    }
                }
            }
        }
        catch (Exception)
        {
        }
    }
    
    /// <summary>
    /// Applies the window's values, doing nothing when there is no name. A floor node saves the
    /// edited floor, and a building node inserts a new floor; both paths then close the window.
    /// </summary>
    private async void Confirm()
    {
        if (!FloorName.Trim().Equals("")) {
            if ((_textBlock!.DataContext) is TreeNode<object> node) {
                object obj = node.Data;
                if (obj is FloorDataObject floor) {
                    // Server mode: renames the tree label and the floor, then resolves the image
                    // before touching settings.
                    if (FloorLocalImgPath == null || FloorLocalImgPath.Trim().Equals("")) {
                        //File Server
                        //#.TreeViewSite에 재할당
                        _textBlock.Text = FloorName;
                        floor.name = FloorName;
                        floor.no = FloorNo;
                        HttpClient client = new HttpClient();
                        byte[]? imgData = null;
                        try {
                            //#.ImageBrush 재할당
                            Uri baseUri = new Uri(floor.str_uri!);
                            // new Uri(base, name) resolves relative to the base, so a base ending
                            // in '/' keeps its last folder: ".../img/" + "f1.png" is
                            // ".../img/f1.png". Only a successful download adopts the new name and
                            // URI.
                            Uri fileUri = new Uri(baseUri, FloorImgName);
                            imgData = await client.GetByteArrayAsync(fileUri);
                            floor.file_name = FloorImgName;
                            floor.uri = fileUri;
                        }
                        catch
                        {
                            //로컬 파일에서
                            try {
                                // This path runs when the new image cannot be fetched, or when
                                // str_uri is null and the Uri constructor throws. It falls back to
                                // the floor's current URI, or else the node's local file, leaving
                                // the name and URI unchanged.
                                if (floor.uri != null) {
                                    imgData = await client.GetByteArrayAsync(floor.uri);
                                }
                                else {
                                    imgData = File.ReadAllBytes(node.LocalImgPath + node.LocalImgFile);
                                }
                            }
                            catch
                            {
                                imgData = null;
                            }
                            
                        }
                        // When no bytes were obtained, nothing on the zone page changes.
                        if (_settingPageViewModel_Zone != null && imgData != null) {
                            ImageBrush? imageBrush = null;
                            try {
                                BitmapImage bitmap = new BitmapImage();
                                bitmap.BeginInit();
                                bitmap.StreamSource = new MemoryStream(imgData);
                                bitmap.EndInit();
                                imageBrush = new ImageBrush(bitmap);
                                imageBrush.Stretch = Stretch.Uniform;
                            }
                            catch (Exception)
                            {
                                imgData = null;
                            }
                            if (imageBrush != null) {
                                //#.LocalImgFile 제거
                                if (_mainWindowViewModel.setting_json.ContainsKey("Local")) {
                                    Dictionary<string, object> local = (Dictionary<string, object>)_mainWindowViewModel.setting_json.GetOrCreateNestedValue(["Local"]);
                                    if(local.ContainsKey("FloorSetting_" + floor.id)) {
                                        local.Remove("FloorSetting_" + floor.id);
                                    }
                                    //json 문자열 형식으로 변환 후, 저장
                                    Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                    Properties.Settings.Default.Save();
                                }
                                // The zone page's image is replaced only when the page currently
                                // shows this floor.
                                if (_settingPageViewModel_Zone.selectedTreeData == floor) {
                                    _settingPageViewModel_Zone.image = imageBrush;
                                }
                            }
                            else
                            {
                                // A decode failure clears the zone content background instead.
                                _settingPageViewModel_Zone.content!.Background = null;
                            }
                        }
                        // Clearing the node's folder stops the constructor's switch to local mode
                        // the next time the window opens.
                        if (floor.uri != null) {
                            node.LocalImgPath = null;
                        }
                    }
                    else
                    {
                        //File Local
                        //#.Local, FloorSetting_id Local 추가
                        if (!_mainWindowViewModel.setting_json.ContainsKey("Local")) {
                            // Local mode: the folder is saved under "Local" → "FloorSetting_<id>"
                            // as its backslash segments with the drive colon removed, plus the
                            // file name, and the constructor reverses this. For example,
                            // "C:\img\floors\" is saved as ["C","img","floors",""].
                            Dictionary<string, object> new_floorSetting_id = new Dictionary<string, object>();
                            Dictionary<string, object> new_localfloor = new Dictionary<string, object>();
                            // The segment list is written only on Windows, matching the
                            // constructor, which rebuilds it only there.
                            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows)) {
                                string[] path_list = FloorLocalImgPath.Split('\\');
                                path_list[0] = path_list[0].Replace(":", "");
                                new_localfloor.SetNestedValue(["LocalImgPath"], path_list.Cast<object>().ToList());
                            }
                            new_localfloor.Add("LocalImgFile", FloorImgName);
                            new_floorSetting_id.Add("FloorSetting_" + floor.id, new_localfloor);
                            _mainWindowViewModel.setting_json.SetNestedValue(["Local"], new_floorSetting_id);
                            Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                            Properties.Settings.Default.Save();
                        }
                        else
                        {
                            // There are two remaining cases: no entry for this floor yet, or an
                            // existing entry whose path is overwritten and whose file name is
                            // added or replaced.
                            Dictionary<string, object> local = (Dictionary<string, object>)_mainWindowViewModel.setting_json.GetOrCreateNestedValue(["Local"]);
                            if (!local.ContainsKey("FloorSetting_" + floor.id)) {
                                Dictionary<string, object> new_floorSetting_id = new Dictionary<string, object>();
                                if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows)) {
                                    string[] path_list = FloorLocalImgPath.Split('\\');
                                    path_list[0] = path_list[0].Replace(":", "");
                                    new_floorSetting_id.SetNestedValue(["LocalImgPath"], path_list.Cast<object>().ToList());
                                }
                                new_floorSetting_id.Add("LocalImgFile", FloorImgName);
                                local.Add("FloorSetting_" + floor.id, new_floorSetting_id);
                                _mainWindowViewModel.setting_json.SetNestedValue(["Local"], local);
                                Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                Properties.Settings.Default.Save();
                            }
                            else
                            {
                                Dictionary<string, object> local_floorsetting = (Dictionary<string, object>)_mainWindowViewModel.setting_json.GetOrCreateNestedValue(["Local", "FloorSetting_" + floor.id]);
                                if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows)) {
                                    string[] path_list = FloorLocalImgPath.Split('\\');
                                    path_list[0] = path_list[0].Replace(":", "");
                                    local_floorsetting.SetNestedValue(["LocalImgPath"], path_list.Cast<object>().ToList());
                                }
                                if(!local_floorsetting.ContainsKey("LocalImgFile")) {
                                    local_floorsetting.Add("LocalImgFile", FloorImgName);
                                }
                                else
                                {
                                    local_floorsetting["LocalImgFile"] = FloorImgName;
                                }
                                _mainWindowViewModel.setting_json.SetNestedValue(["Local", "FloorSetting_" + floor.id], local_floorsetting);
                                Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                Properties.Settings.Default.Save();
                            }
                        }
                        //#.ImageBrush 재할당
                        byte[]? imgData = null;
                        try {
                            // Reads the file whose location was just saved to settings. If it is
                            // unreadable, the settings keep the new path and the zone content
                            // background is cleared.
                            imgData = File.ReadAllBytes(FloorLocalImgPath + FloorImgName);
                        }
                        catch (Exception)
                        {
                        }
                        ImageBrush? imageBrush = null;
                        if (imgData != null) {
                            BitmapImage bitmap = new BitmapImage();
                            bitmap.BeginInit();
                            bitmap.StreamSource = new MemoryStream(imgData);
                            bitmap.EndInit();
                            imageBrush = new ImageBrush(bitmap);
                            imageBrush.Stretch = Stretch.Uniform;
                            // The brush and the previous selection are kept for the Closed
                            // handler, which restores them through refreshContentChildren. The new
                            // brush is kept only when the zone page already shows this floor.
                            pre_img = _settingPageViewModel_Zone!.selectedTreeData == floor ? imageBrush : _settingPageViewModel_Zone.image;
                            //선택된 텍스트 정보 저장

                            pre_selectedTreeData = _settingPageViewModel_Zone!.selectedTreeData;
                            // The zone page is switched to this floor and reloaded with the new
                            // brush. The earlier selection saved above is what the Closed handler
                            // passes back.
                            _settingPageViewModel_Zone!.selectedTreeData = floor;
                            _settingPageViewModel_Zone!.getZoneInformation(imageBrush, floor.id, AreaLevel.Floor);
                            node.LocalImgPath = FloorLocalImgPath;
                            // The server file name is emptied because the image now comes from
                            // disk; floor.uri is left as it was.
                            floor.file_name = "";
                        }
                        else
                        {
                            _settingPageViewModel_Zone!.content!.Background = null;
                        }
                    }
                    if (floor != null) {
                        // Both modes end by writing the floor to the database, so name and number
                        // are saved even when no image could be loaded.
                        await updateQuery_Postgre.SetMapDataAsyncRet(floor);
                    }
                }
                else if (obj is BuildingDataObject building) {
                    // Adds a floor under a building node. The provisional id is one more than the
                    // last child's, or 1 with no children, but the tree node uses the id read back
                    // after the insert.
                    FloorDataObject? parent_floor = null;
                    FloorDataObject? new_floor = null;
                    if (node.Children.Count > 0) {
                        // 마지막 층을 찾음.
                        if (node.Children[node.Children.Count - 1].Data is FloorDataObject floor1) {
                            parent_floor = floor1;
                        }
                        // If the last child is not a floor, nothing is inserted and the window
                        // only closes.
                        if (parent_floor != null) {
                            new_floor = new FloorDataObject(building.site_id, building.id, parent_floor.id + 1);
                            new_floor.name = FloorName;
                            new_floor.no = FloorNo;
                            HttpClient client = new HttpClient();
                            //Server Image Setting
                            if (FloorImgName != null && !FloorImgName.Trim().Equals("")) {
                                new_floor.str_uri = MainWindowViewModel._baseImageUrl;
                                try {
                                    Uri fileUri = new Uri(new_floor.str_uri + FloorImgName);
                                    byte[] imgData = await client.GetByteArrayAsync(fileUri);
                                    new_floor.file_name = FloorImgName;
                                    if (new_floor.str_uri != null) {
                                        new_floor.uri = new Uri(new_floor.str_uri + new_floor.file_name);
                                    }
                                }
                                catch
                                { 
                                
                                }
                            }
                            FloorDataObject? new_floorDataObject = null;
                            //데이터베이스에 추가.
                            if (new_floor != null) {
                                // Null text fields are stored as empty strings.
                                if (new_floor.str_uri == null) {
                                    new_floor.str_uri = "";
                                }
                                if (new_floor.file_name == null) {
                                    new_floor.file_name = "";
                                }
                                await insertQuery_Postgre.AddDataAsyncRet(new_floor);
                                // The new record's id is read back as the most recently added
                                // floor id right after the insert. A fresh object carrying that id
                                // then copies the other fields.
                                new_floorDataObject = new FloorDataObject(building.site_id, building.id, await selectQuery_Postgre.GetRecentAdded_FloorID());
                                new_floorDataObject.name = new_floor.name;
                                new_floorDataObject.no = new_floor.no;
                                new_floorDataObject.uri = new_floor.uri;
                                new_floorDataObject.str_uri = new_floor.str_uri;
                                new_floorDataObject.file_name = new_floor.file_name;
                            }
                            //데이터베이스에 추가 성공.
                            if (new_floorDataObject != null) {
                                //트리뷰에 추가.
                                TreeNode<object> new_TreeNode = new TreeNode<object>(FloorName, new_floorDataObject, new_floorDataObject.id, AreaLevel.Floor);
                                //로컬 이미지 설정이 되어 있는 경우
                                if (FloorLocalImgPath != null && FloorImgName != null) {
                                    if (!_mainWindowViewModel.setting_json.ContainsKey("Local")) {
                                        Dictionary<string, object> new_floorSetting_id = new Dictionary<string, object>();
                                        Dictionary<string, object> new_localfloor = new Dictionary<string, object>();
                                        if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows)) {
                                            string[] path_list = FloorLocalImgPath.Split('\\');
                                            path_list[0] = path_list[0].Replace(":", "");
                                            new_localfloor.SetNestedValue(["LocalImgPath"], path_list.Cast<object>().ToList());
                                        }
                                        new_localfloor.Add("LocalImgFile", FloorImgName);
                                        new_floorSetting_id.Add("FloorSetting_" + new_floorDataObject.id, new_localfloor);
                                        // Settings entries are keyed by the id read back from the
                                        // database, not the provisional one.
                                        _mainWindowViewModel.setting_json.SetNestedValue(["Local"], new_floorSetting_id);
                                        Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                        Properties.Settings.Default.Save();
                                    }
                                    else
                                    {
                                        Dictionary<string, object> local = (Dictionary<string, object>)_mainWindowViewModel.setting_json.GetOrCreateNestedValue(["Local"]);
                                        if (!local.ContainsKey("FloorSetting_" + new_floorDataObject.id)) {
                                            Dictionary<string, object> new_floorSetting_id = new Dictionary<string, object>();
                                            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows)) {
                                                string[] path_list = FloorLocalImgPath.Split('\\');
                                                path_list[0] = path_list[0].Replace(":", "");
                                                new_floorSetting_id.SetNestedValue(["LocalImgPath"], path_list.Cast<object>().ToList());
                                            }
                                            new_floorSetting_id.Add("LocalImgFile", FloorImgName);
                                            local.Add("FloorSetting_" + new_floorDataObject.id, new_floorSetting_id);
                                            _mainWindowViewModel.setting_json.SetNestedValue(["Local"], local);
                                            Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                            Properties.Settings.Default.Save();
                                        }
                                        else
                                        {
                                            Dictionary<string, object> local_floorsetting = (Dictionary<string, object>)_mainWindowViewModel.setting_json.GetOrCreateNestedValue(["Local", "FloorSetting_" + new_floorDataObject.id]);
                                            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows)) {
                                                string[] path_list = FloorLocalImgPath.Split('\\');
                                                path_list[0] = path_list[0].Replace(":", "");
                                                local_floorsetting.SetNestedValue(["LocalImgPath"], path_list.Cast<object>().ToList());
                                            }
                                            if (!local_floorsetting.ContainsKey("LocalImgFile")) {
                                                local_floorsetting.Add("LocalImgFile", FloorImgName);
                                            }
                                            else
                                            {
                                                local_floorsetting["LocalImgFile"] = FloorImgName;
                                            }
                                            _mainWindowViewModel.setting_json.SetNestedValue(["Local", "FloorSetting_" + new_floorDataObject.id], local_floorsetting);
                                            Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                            Properties.Settings.Default.Save();
                                        }
                                    }
                                    // The new child carries the same local folder and name that
                                    // were just saved to settings.
                                    new_TreeNode.LocalImgPath = FloorLocalImgPath;
                                    new_TreeNode.LocalImgFile = FloorImgName;
                                }
                                // The child is added only after the insert and id lookup completed
                                // without throwing.
                                node.AddChild(new_TreeNode);
                            }
                            //이미지 초기화
                            node.LocalImgPath = null;
                            // EditLocal may have put a folder and name on the building node
                            // itself; both are reset so the next added floor starts clean.
                            node.LocalImgFile = null;
                        }
                    }
                    else
                    {
                        // First floor under a building: the same steps as above, with provisional
                        // id 1.
                        new_floor = new FloorDataObject(building.site_id, building.id, 1);
                        new_floor.name = FloorName;
                        new_floor.no = FloorNo;
                        HttpClient client = new HttpClient();
                        //Server Image Setting
                        if (FloorImgName != null && !FloorImgName.Trim().Equals("")) {
                            new_floor.str_uri = MainWindowViewModel._baseImageUrl;
                            try {
                                Uri fileUri = new Uri(new_floor.str_uri + FloorImgName);
                                byte[] imgData = await client.GetByteArrayAsync(fileUri);
                                new_floor.file_name = FloorImgName;
                                if (new_floor.str_uri != null) {
                                    new_floor.uri = new Uri(new_floor.str_uri + new_floor.file_name);
                                }
                            }
                            catch
                            {
                            
                            }
                        }
                        FloorDataObject? new_floorDataObject = null;
                        //데이터베이스에 추가.
                        if (new_floor != null) {
                            if (new_floor.str_uri == null) {
                                new_floor.str_uri = "";
                            }
                            if (new_floor.file_name == null) {
                                new_floor.file_name = "";
                            }
                            await insertQuery_Postgre.AddDataAsyncRet(new_floor);
                            // As above, the id comes from the read-back query, not from the
                            // provisional 1.
                            new_floorDataObject = new FloorDataObject(building.site_id, building.id, await selectQuery_Postgre.GetRecentAdded_FloorID());
                            new_floorDataObject.name = new_floor.name;
                            new_floorDataObject.no = FloorNo;
                            new_floorDataObject.uri = new_floor.uri;
                            new_floorDataObject.str_uri = new_floor.str_uri;
                            new_floorDataObject.file_name = new_floor.file_name;
                        }
                        //데이터베이스에 추가 성공.
                        if (new_floorDataObject != null) {
                            //트리뷰에 추가.
                            TreeNode<object> new_TreeNode = new TreeNode<object>(FloorName, new_floorDataObject, new_floorDataObject.id, AreaLevel.Floor);
                            //로컬 이미지 설정이 되어 있는 경우
                            if (FloorLocalImgPath != null && FloorImgName != null) {
                                if (!_mainWindowViewModel.setting_json.ContainsKey("Local")) {
                                    Dictionary<string, object> new_floorSetting_id = new Dictionary<string, object>();
                                    Dictionary<string, object> new_localfloor = new Dictionary<string, object>();
                                    if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows)) {
                                        string[] path_list = FloorLocalImgPath.Split('\\');
                                        path_list[0] = path_list[0].Replace(":", "");
                                        new_localfloor.SetNestedValue(["LocalImgPath"], path_list.Cast<object>().ToList());
                                    }
                                    new_localfloor.Add("LocalImgFile", FloorImgName);
                                    new_floorSetting_id.Add("FloorSetting_" + new_floorDataObject.id, new_localfloor);
                                    _mainWindowViewModel.setting_json.SetNestedValue(["Local"], new_floorSetting_id);
                                    Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                    Properties.Settings.Default.Save();
                                }
                                else
                                {
                                    Dictionary<string, object> local = (Dictionary<string, object>)_mainWindowViewModel.setting_json.GetOrCreateNestedValue(["Local"]);
                                    if (!local.ContainsKey("FloorSetting_" + new_floorDataObject.id)) {
                                        Dictionary<string, object> new_floorSetting_id = new Dictionary<string, object>();
                                        if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows)) {
                                            string[] path_list = FloorLocalImgPath.Split('\\');
                                            path_list[0] = path_list[0].Replace(":", "");
                                            new_floorSetting_id.SetNestedValue(["LocalImgPath"], path_list.Cast<object>().ToList());
                                        }
                                        new_floorSetting_id.Add("LocalImgFile", FloorImgName);
                                        local.Add("FloorSetting_" + new_floorDataObject.id, new_floorSetting_id);
                                        _mainWindowViewModel.setting_json.SetNestedValue(["Local"], local);
                                        Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                        Properties.Settings.Default.Save();
                                    }
                                    else
                                    {
                                        Dictionary<string, object> local_floorsetting = (Dictionary<string, object>)_mainWindowViewModel.setting_json.GetOrCreateNestedValue(["Local", "FloorSetting_" + new_floorDataObject.id]);
                                        if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows)) {
                                            string[] path_list = FloorLocalImgPath.Split('\\');
                                            path_list[0] = path_list[0].Replace(":", "");
                                            local_floorsetting.SetNestedValue(["LocalImgPath"], path_list.Cast<object>().ToList());
                                        }
                                        if (!local_floorsetting.ContainsKey("LocalImgFile")) {
                                            local_floorsetting.Add("LocalImgFile", FloorImgName);
                                        }
                                        else {
                                            local_floorsetting["LocalImgFile"] = FloorImgName;
                                        }
                                        _mainWindowViewModel.setting_json.SetNestedValue(["Local", "FloorSetting_" + new_floorDataObject.id], local_floorsetting);
                                        Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                        Properties.Settings.Default.Save();
                                    }
                                }
                                new_TreeNode.LocalImgPath = FloorLocalImgPath;
                                new_TreeNode.LocalImgFile = FloorImgName;
                            }
                            node.AddChild(new_TreeNode);
                        }
                        //이미지 초기화
                        node.LocalImgPath = null;
                        node.LocalImgFile = null;
                    }
                }
            }
            //확인버튼 클릭 시, 닫기
            if (_floorSettingWindow != null)
            {
                // Closing raises Closed, which refreshes the zone page after every confirmed
                // change.
                _floorSettingWindow.Close();
            }
        }
    }

    /// <summary>
    /// Closes without saving. Values that EditLocal or Change already put on the node or floor are
    /// not undone, and the Closed handler still refreshes the zone page.
    /// </summary>
    private void Cancel()
    {
        //취소버튼 클릭 시, 닫기
        if (_floorSettingWindow != null) {
            _floorSettingWindow.Close();
        }
    }
}
