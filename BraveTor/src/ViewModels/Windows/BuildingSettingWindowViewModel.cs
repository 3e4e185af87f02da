/*
 * Backs the dialog that renames a building or adds a new one under a site, and picks the
 * building's picture either from the file listing served at MainWindowViewModel._baseImageUrl or
 * from a local file. The constructor reads the tree node bound to the clicked TextBlock, fills the
 * bound properties, and makes sure the main view model's setting_json has a
 * Local/BuildingSetting_<id> entry, saving the settings when it adds one. Edit widens the window
 * and fills ImageList and the preview, and Change, ImageList_SelectionChanged or EditLocal choose
 * and preview an image. Confirm writes the building to the database and to the settings, or
 * inserts a new building node under a site, and then closes the window. The Closed handler asks
 * the zone view model to refresh, passing back the selection that Confirm saved in pre_img and
 * pre_selectedTreeData when there is one.
 */
using HtmlAgilityPack;
using Microsoft.Win32;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Pages.Settings;
using BraveTor.Views.Windows;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
namespace BraveTor.ViewModels.Windows
{
    /// <summary>
    /// Holds the state for one open building settings window, tied to one window and one TextBlock.
    /// The DataContext of that TextBlock decides the mode: a BuildingDataObject node is edited in
    /// place, and a SiteDataObject node gets a new building child. For any other node data the
    /// properties keep their defaults, Edit only resizes the window, and Confirm only closes it.
    /// </summary>
    internal class BuildingSettingWindowViewModel : NotifyPropertyChanged
    {

        /// <summary>
        /// Source of setting_json, the nested dictionary that the code serializes into
        /// Properties.Settings.Default.str_conn_setting and saves after every change to its Local
        /// section.
        /// </summary>
        MainWindowViewModel? _mainWindowViewModel;
        /// <summary>
        /// The zone settings page this window reports to. Confirm changes its image, selected data
        /// and content background, and the Closed handler asks it to refresh.
        /// </summary>
        SettingPageViewModel_Zone? _settingPageViewModel_Zone;
        /// <summary>
        /// The window whose size, ImageList and PreviewImage the commands change directly. Its
        /// Closed event is subscribed in the constructor.
        /// </summary>
        private BuildingSettingWindow _buildingSettingWindow;
        /// <summary>
        /// The tree entry that opened the window. Each command reads its DataContext node again, so
        /// values that Edit or EditLocal store on the node are what Confirm later sees.
        /// </summary>
        private TextBlock _textBlock;

        /// <summary>
        /// These two hold the zone view's selection and image from before a local image was
        /// confirmed. When the selection is set, the Closed handler hands them back to the zone
        /// view.
        /// </summary>
        private object pre_selectedTreeData = null;
        private ImageBrush pre_img = null;




        /// <summary>
        /// Bound to the name box. Confirm does nothing at all while this is empty or whitespace, so
        /// the window stays open until a name is given.
        /// </summary>
        public string BuildingName
        {
            get => _BuildingName;
            set
            {
                if (_BuildingName != value)
                {
                    _BuildingName = value;
                    OnPropertyChanged(nameof(BuildingName));
                }
            }
        }
        /// <summary>
        /// The image file name on its own, without a base URL or a folder. It names a file on the
        /// image server while BuildingLocalImgPath is empty, and a file inside that folder
        /// otherwise. In both cases the name is joined to its base by plain concatenation.
        /// </summary>
        public string BuildingImgName
        {
            get => _BuildingImgName;
            set
            {
                if (_BuildingImgName != value)
                {
                    _BuildingImgName = value;
                    OnPropertyChanged(nameof(BuildingImgName));
                }
            }
        }
        /// <summary>
        /// Folder of the local image, ending in a backslash, for example C:\Img\ as built by
        /// EditLocal. An empty string means no local image, and Edit and Confirm choose their
        /// server or local branch on exactly that test.
        /// </summary>
        public string BuildingLocalImgPath
        {
            get => _BuildingLocalImgPath;
            set
            {
                if (_BuildingLocalImgPath != value)
                {
                    _BuildingLocalImgPath = value;
                    OnPropertyChanged(nameof(BuildingLocalImgPath));
                }
            }
        }

        /// <summary>
        /// Widens the window into its picker layout and loads the image list and preview.
        /// </summary>
        public ICommand EditCommand { get; set; }


        /// <summary>
        /// Takes the list selection as the image and shrinks the window back to its small layout.
        /// </summary>
        public ICommand ChangeCommand { get; set; }

        /// <summary>
        /// Shrinks the window back without taking the list selection.
        /// </summary>
        public ICommand ChangeCancelCommand { get; set; }

        /// <summary>
        /// Saves the building, or adds a new one, and closes the window.
        /// </summary>
        public ICommand ConfirmCommand { get; set; }

        /// <summary>
        /// Closes the window without saving.
        /// </summary>
        public ICommand CancelCommand { get; set; }
        /// <summary>
        /// Lets the user pick a local image file instead of a server image.
        /// </summary>
        public ICommand EditLocalCommand { get; set; }



        /// <summary>
        /// The backing fields start as empty strings rather than null, so the Trim calls in Edit,
        /// EditLocal and Confirm work before any value has been set.
        /// </summary>
        private string _BuildingName = "";
        private string _BuildingImgName = "";
        private string _BuildingLocalImgPath = "";

        /// <summary>
        /// Database access used only by Confirm: an update for an edited building, or an insert
        /// followed by a read of the most recently added building id for a new one.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
        private InsertQuery_Postgre insertQuery_Postgre = new InsertQuery_Postgre();




        /// <summary>
        /// Reads the node behind textBlock before anything else, so the bound properties already
        /// hold the building's name and image when the window is shown. It then wires the commands
        /// and subscribes to the window's Closed event.
        /// </summary>
        public BuildingSettingWindowViewModel(MainWindowViewModel mainWindowViewModel, SettingPageViewModel_Zone settingPageViewModel_Zone, BuildingSettingWindow buildingSettingWindow, TextBlock textBlock)
        {
            _mainWindowViewModel = mainWindowViewModel;


            _buildingSettingWindow = buildingSettingWindow;
            _settingPageViewModel_Zone = settingPageViewModel_Zone;
            // Only a building node is read here. For a site node the properties stay empty
            // strings, so the add-building flow starts with a blank name and no image.
            if (textBlock.DataContext is TreeNode<object> node)
            {

                if (node.Data is BuildingDataObject building)
                {
                    this.BuildingName = building.name;
                    if (building.uri != null)
                    {
                        // The image name is the last '/' segment of the URI. For example,
                        // a/b/tower.png gives tower.png, and a URI ending in '/' gives an empty
                        // name.
                        string[] str_temp = building.uri.ToString().Split('/');
                        this.BuildingImgName = str_temp[str_temp.Length - 1];
                    }
                    if (building.str_uri == null || building.str_uri.Trim().Equals(""))
                    {
                        // This writes into the shared building object, so later concatenations
                        // such as str_uri plus the selected list item in
                        // ImageList_SelectionChanged and Confirm always have a base URL to start
                        // from.
                        building.str_uri = MainWindowViewModel._baseImageUrl;
                    }

                    // When Local is missing, it is created with an empty entry for this building
                    // and saved at once. The entry stays empty until Confirm stores a local image
                    // in it.
                    if (!_mainWindowViewModel.setting_json.ContainsKey("Local"))
                    {
                        Dictionary<string, object> local = new Dictionary<string, object>();
                        Dictionary<string, object> buildingSetting = new Dictionary<string, object>();

                        local.Add("BuildingSetting_" + building.id, buildingSetting);

                        DictionaryExtensions.SetNestedValue(_mainWindowViewModel.setting_json, new[] { "Local" }, local);

                        Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                        Properties.Settings.Default.Save();
                    }
                    else
                    {
                        // Local exists but may lack this building. A missing entry is added empty
                        // and saved, in the same way as above.
                        Dictionary<string, object> local = (Dictionary<string, object>)DictionaryExtensions.GetOrCreateNestedValue(_mainWindowViewModel.setting_json, new[] { "Local" });
                        if (!local.ContainsKey("BuildingSetting_" + building.id))
                        {
                            Dictionary<string, object> buildingSetting = new Dictionary<string, object>();
                            local.Add("BuildingSetting_" + building.id, buildingSetting);

                            DictionaryExtensions.SetNestedValue(_mainWindowViewModel.setting_json, new[] { "Local" }, local);

                            Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                            Properties.Settings.Default.Save();
                        }
                        else
                        {
                            // An existing entry may hold a stored local image, and its path and
                            // file are copied onto the tree node so the dialog can open in local
                            // mode.
                            Dictionary<string, object> buildingSetting = (Dictionary<string, object>)DictionaryExtensions.GetOrCreateNestedValue(_mainWindowViewModel.setting_json, new[] { "Local", "BuildingSetting_" + building.id });
                            if (buildingSetting.ContainsKey("LocalImgPath"))
                            {
                                StringBuilder sb = new StringBuilder();
                                // The stored path is a list of segments in which the drive letter
                                // has lost its colon, and it is rebuilt only on Windows. For
                                // example, the list [C, Img, ""] gives C:\ then Img\ then the
                                // empty last segment, which yields C:\Img\ with its trailing
                                // backslash.
                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                {
                                    // 获取当前操作系统的路径信息
                                    var pathInfo = buildingSetting["LocalImgPath"] as List<object>;

                                    if (pathInfo != null)
                                    {
                                        var count = pathInfo.Count;
                                        for (int i = 0; i < count; i++)
                                        {
                                            // The first segment is the drive letter and gets its
                                            // colon and backslash back. A blank first segment adds
                                            // nothing, so the rebuilt path then has no drive part.
                                            if (i == 0)
                                            {
                                                string temp = Convert.ToString(pathInfo[i]).Trim();
                                                if (temp != null && !temp.Equals(""))
                                                    sb.Append(temp + ":\\");
                                            }
                                            else
                                            {
                                                // Middle segments are each followed by a backslash,
                                                // and the last one is appended bare. Confirm stores
                                                // folders that end in a backslash, so that last
                                                // segment is normally empty.
                                                if (i != count - 1)
                                                    sb.Append(pathInfo[i] + "\\");
                                                else
                                                    sb.Append(pathInfo[i]);
                                            }
                                        }

                                    }

                                }

                                string localImgPath = sb.ToString();
                                // Only a non-blank rebuilt path is stored on the node. An empty or
                                // non-list value leaves node.LocalImgPath as it was.
                                if (localImgPath != null && !localImgPath.Trim().Equals(""))
                                {
                                    node.LocalImgPath = sb.ToString();
                                }


                            }
                            if (buildingSetting.ContainsKey("LocalImgFile"))
                            {
                                // The file name is stored separately from the path and is copied
                                // even when the path was missing or blank.
                                string localImgFile = Convert.ToString(buildingSetting["LocalImgFile"]);
                                if (localImgFile != null)
                                {
                                    node.LocalImgFile = localImgFile;
                                }
                            }


                        }
                    }

                    // A local image on the node overrides the server image name taken from the URI
                    // above. The dialog then opens in local mode, and Edit and Confirm take their
                    // local branches.
                    if (node.LocalImgPath != null)
                    {
                        this.BuildingLocalImgPath = node.LocalImgPath;
                        this.BuildingImgName = node.LocalImgFile;
                    }

                }

            }



            // Kept so that every command can read the node again at the time it runs, instead of
            // using values captured here.
            this._textBlock = textBlock;
            this.EditCommand = new RelayCommand(() => Edit());
            this.EditLocalCommand = new RelayCommand(() => EditLocal());
            this.ChangeCommand = new RelayCommand(() => Change());
            this.ChangeCancelCommand = new RelayCommand(() => ChangeCancel());
            this.ConfirmCommand = new RelayCommand(() => Confirm());
            this.CancelCommand = new RelayCommand(() => Cancel());


            // Subscribed once for each view model. Closed fires however the window ends, whether
            // through Confirm, Cancel or the window's own close button, so the zone page is
            // refreshed in every case.
            _buildingSettingWindow.Closed += _buildingSettingWindow_Closed;

        }

        /// <summary>
        /// When Confirm showed a local image, it left the zone page's earlier image and selection
        /// in pre_img and pre_selectedTreeData, and those are passed back here. Otherwise the page
        /// gets a plain refresh.
        /// </summary>
        private void _buildingSettingWindow_Closed(object? sender, EventArgs e)
        {
            if (this.pre_selectedTreeData != null)
            {
                _settingPageViewModel_Zone.refreshContentChildren(this.pre_img, this.pre_selectedTreeData);

            }
            else
            {
                _settingPageViewModel_Zone.refreshContentChildren();

            }
        }

        /// <summary>
        /// An async void command handler. Network failures are swallowed at each step: a failed
        /// listing leaves ImageList empty, and a failed image download leaves the preview as it
        /// was. In local mode nothing is fetched from the network and only the chosen file is
        /// previewed.
        /// </summary>
        private async void Edit()
        {
            // Enlarges the window so the image list and preview fit. Change and ChangeCancel
            // shrink it back to a width of 450.
            _buildingSettingWindow.Height = 650;
            _buildingSettingWindow.Width = 1150;

            // Server mode, with no local folder chosen, lists the server images. Local mode only
            // reloads the local file.
            if (this.BuildingLocalImgPath.Trim().Equals(""))
            {
                if (_textBlock.DataContext is TreeNode<object> node)
                {
                    var tempNodeData = node.Data;
                    if (tempNodeData is BuildingDataObject building)
                    {
                        // Puts the building's stored name back if the box was cleared.
                        if (this.BuildingName.Trim().Equals(""))
                        {
                            this.BuildingName = building.name;
                        }
                        // Without a base URL for the building, the list and the preview are both
                        // skipped, and only the name is restored.
                        if (building.str_uri != null && !building.str_uri.Trim().Equals(""))
                        {

                            if (building.uri != null)
                            {
                                // Removes the base URL from the full URI to leave the file name,
                                // so str_uri plus tower.png gives tower.png. If str_uri does not
                                // occur in the URI, the whole URI string remains.
                                this.BuildingImgName = building.uri.ToString().Replace(building.str_uri, "");
                            }

                            // 创建HttpClient实例
                            HttpClient httpClient = new HttpClient();

                            // 发送GET请求并获取响应
                            string html = "";
                            try
                            {
                                // On failure html stays empty, and loading an empty string
                                // produces a document with no anchors, so the list simply ends up
                                // empty.
                                html = await httpClient.GetStringAsync(MainWindowViewModel._baseImageUrl);
                            }
                            catch
                            {
                            }

                            // 使用Html Agility Pack解析HTML
                            HtmlDocument doc = new HtmlDocument();
                            doc.LoadHtml(html);

                            // The handler is removed and added again on each Edit call, and the
                            // list is refilled from scratch.
                            this._buildingSettingWindow.ImageList.SelectionChanged -= ImageList_SelectionChanged;
                            this._buildingSettingWindow.ImageList.SelectionChanged += ImageList_SelectionChanged;
                            this._buildingSettingWindow.ImageList.Items.Clear();

                            // SelectNodes returns null when no anchor with an href matches, hence
                            // the empty fallback.
                            foreach (HtmlNode link in doc.DocumentNode.SelectNodes("//a[@href]") ?? Enumerable.Empty<HtmlNode>())
                            {
                                // Splitting OuterHtml on double quotes puts the first quoted
                                // attribute value at index 1, so an anchor such as <a href="/"> is
                                // skipped.
                                if (!link.OuterHtml.Split("\"")[1].Trim().Equals("/"))
                                {

                                    // The anchor's text, not its href, is appended to the base
                                    // URL. The last '/' segment of that URI becomes the list
                                    // entry, so text that ends in '/', such as sub/, gives an
                                    // empty segment and is left out.
                                    string[] stringTemp = new Uri(MainWindowViewModel._baseImageUrl + link.InnerHtml).ToString().Split('/');

                                    string uri_path_name = stringTemp[stringTemp.Length - 1];

                                    if (!uri_path_name.Trim().Equals(""))
                                    {
                                        // Items are plain strings, which Change and
                                        // ImageList_SelectionChanged read back through
                                        // SelectedItem.
                                        this._buildingSettingWindow.ImageList.Items.Add(uri_path_name);
                                    }

                                }



                            }


                            // Previews the building's current server image. When the download
                            // fails, imgData stays null and the preview is left untouched.
                            byte[]? imgData = null;
                            try
                            {
                                if (building.uri != null)
                                {
                                    imgData = await httpClient.GetByteArrayAsync(building.uri.ToString());

                                }
                            }
                            catch
                            {


                            }




                            if (imgData != null)
                            {
                                BitmapImage bitmapImage = new BitmapImage();
                                bitmapImage.BeginInit();
                                bitmapImage.StreamSource = new MemoryStream(imgData);
                                bitmapImage.EndInit();
                                ImageBrush imageBrush = new ImageBrush(bitmapImage);
                                // Uniform stretch keeps the image's aspect ratio inside the
                                // preview area.
                                imageBrush.Stretch = Stretch.Uniform;

                                this._buildingSettingWindow.PreviewImage.Background = imageBrush;
                            }


                        }





                    }
                    else if (node.Data is SiteDataObject)
                    {

                        // 创建HttpClient实例
                        HttpClient httpClient = new HttpClient();

                        // 发送GET请求并获取响应
                        string html = "";
                        // A site has no image of its own, so the list is built exactly as for a
                        // building, and the preview shows only a name already chosen in this
                        // dialog.
                        try
                        {
                            html = await httpClient.GetStringAsync(MainWindowViewModel._baseImageUrl);
                        }
                        catch
                        {
                        }

                        // 使用Html Agility Pack解析HTML
                        HtmlDocument doc = new HtmlDocument();
                        doc.LoadHtml(html);

                        this._buildingSettingWindow.ImageList.SelectionChanged -= ImageList_SelectionChanged;
                        this._buildingSettingWindow.ImageList.SelectionChanged += ImageList_SelectionChanged;
                        this._buildingSettingWindow.ImageList.Items.Clear();

                        foreach (HtmlNode link in doc.DocumentNode.SelectNodes("//a[@href]") ?? Enumerable.Empty<HtmlNode>())
                        {
                            if (!link.OuterHtml.Split("\"")[1].Trim().Equals("/"))
                            {

                                string[] stringTemp = new Uri(MainWindowViewModel._baseImageUrl + link.InnerHtml).ToString().Split('/');

                                string uri_path_name = stringTemp[stringTemp.Length - 1];

                                if (!uri_path_name.Trim().Equals(""))
                                {
                                    this._buildingSettingWindow.ImageList.Items.Add(uri_path_name);
                                }

                            }



                        }


                        // Previews a name chosen earlier in this window, for example by Change
                        // before Edit is run again, and always fetches it from the base URL.
                        if (!this.BuildingImgName.Trim().Equals(""))
                        {
                            string burl = MainWindowViewModel._baseImageUrl + this.BuildingImgName;
                            try
                            {
                                byte[]? imgData = await httpClient.GetByteArrayAsync(burl);

                                BitmapImage bitmapImage = new BitmapImage();
                                bitmapImage.BeginInit();
                                bitmapImage.StreamSource = new MemoryStream(imgData);
                                bitmapImage.EndInit();
                                ImageBrush imageBrush = new ImageBrush(bitmapImage);
                                imageBrush.Stretch = Stretch.Uniform;

                                this._buildingSettingWindow.PreviewImage.Background = imageBrush;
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
                // Local mode joins folder and name by concatenation, for example C:\Img\ plus
                // tower.png. A read failure clears the preview instead of keeping the old image.
                byte[]? imgData = null;
                try
                {
                    imgData = File.ReadAllBytes(this.BuildingLocalImgPath + this.BuildingImgName);
                }
                catch (Exception ex)
                {

                }



                if (imgData != null)
                {
                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = new MemoryStream(imgData);
                    bitmapImage.EndInit();
                    ImageBrush imageBrush = new ImageBrush(bitmapImage);
                    imageBrush.Stretch = Stretch.Uniform;

                    this._buildingSettingWindow.PreviewImage.Background = imageBrush;

                    // On success the path and file are copied onto the node, where Confirm's
                    // server-branch fallback and the constructor's checks read them.
                    if (_textBlock.DataContext is TreeNode<object> node)
                    {
                        node.LocalImgPath = this.BuildingLocalImgPath;
                        node.LocalImgFile = this.BuildingImgName;
                    }


                }
                else
                {
                    this._buildingSettingWindow.PreviewImage.Background = null;
                }



            }







        }










        /// <summary>
        /// Opens a file dialog that starts in the current local folder, or in the application's
        /// base directory when none is set. Cancelling the dialog changes nothing. On OK the chosen
        /// file is previewed and becomes the local image.
        /// </summary>
        private void EditLocal()
        {
            OpenFileDialog? localFile = null;
            if (this.BuildingLocalImgPath.Trim().Equals(""))
            {
                // Configure open file dialog box
                localFile = new OpenFileDialog();

                // The filter limits the choice to common image extensions. The file is still
                // decoded only by BitmapImage below.
                localFile.DefaultExt = ".png"; // Default file extension
                localFile.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                localFile.Filter = "Image Files|*.jpg;*.jpeg;*.png;*.bmp;*.gif";
                localFile.Title = "Select Image";
            }
            else
            {

                localFile = new OpenFileDialog();

                localFile.DefaultExt = ".png"; // Default file extension
                localFile.InitialDirectory = this.BuildingLocalImgPath;
                localFile.Filter = "Image Files|*.jpg;*.jpeg;*.png;*.bmp;*.gif";
                localFile.Title = "Select Image";

            }



            if (localFile != null)
            {
                // Show open file dialog box
                bool? result = localFile.ShowDialog();

                string localImgPath;
                string localImgFile;

                // Process open file dialog box results
                if (result == true)
                {
                    // Open document
                    string filename = localFile.FileName;

                    // The full file name is split on backslashes, and the last piece is the file.
                    // For example, D:\Pics\a.png gives D:, Pics and a.png, so count is 3 and the
                    // file is a.png.
                    string[] strTemp = localFile.FileName.Split('\\');
                    int count = strTemp.Count();

                    localImgFile = strTemp[count - 1];

                    // Create an ImageBrush with the loaded image
                    byte[]? imgData = File.ReadAllBytes(filename);
                    // The chosen file is read whole and decoded from memory, so the preview does
                    // not depend on the file staying open.
                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = new MemoryStream(imgData);
                    bitmapImage.EndInit();
                    ImageBrush imageBrush = new ImageBrush(bitmapImage);
                    imageBrush.Stretch = Stretch.Uniform;

                    this._buildingSettingWindow.PreviewImage.Background = imageBrush;

                    StringBuilder stringBuilder = new StringBuilder();
                    // The loop stops before the last piece, so each kept piece is followed by a
                    // backslash. For D:\Pics\a.png that gives D:, then Pics, which yields
                    // D:\Pics\, the trailing-backslash form that Confirm and the constructor
                    // expect.
                    for (int i = 0; i < count - 1; i++)
                    {
                        if (count - 1 != i)
                        {
                            stringBuilder.Append(strTemp[i] + "\\");
                        }
                        else
                        {
                            stringBuilder.Append(strTemp[i]);
                        }
                    }
                    localImgPath = stringBuilder.ToString();


                    // 显示图片


                    this.BuildingLocalImgPath = localImgPath;
                    // Setting the folder switches the dialog into local mode for Edit and Confirm.
                    this.BuildingImgName = localImgFile;
                    // Also recorded on the node right away, before Confirm. For a site node these
                    // values are cleared again once Confirm has added the new building.
                    if (_textBlock.DataContext is TreeNode<object> node)
                    {
                        node.LocalImgPath = this.BuildingLocalImgPath;
                        node.LocalImgFile = this.BuildingImgName;
                    }



                }
            }





        }



        /// <summary>
        /// Takes the ImageList selection as the new image name and shrinks the window to 450 by
        /// 240, and does nothing when no item is selected. For a building, file_name and uri are
        /// rewritten at once to the base URL plus the name, before Confirm runs. For a site only
        /// the name is kept, until Confirm builds the new building. BuildingLocalImgPath is not
        /// touched here, so Confirm's choice between its server and local branches still follows
        /// it.
        /// </summary>
        private void Change()
        {
            if (this._buildingSettingWindow.ImageList.SelectedItem != null)
            {
                if (_textBlock.DataContext is TreeNode<object> node)
                {
                    var tempNodeData = node.Data;
                    if (tempNodeData is BuildingDataObject building)
                    {
                        {
                            this.BuildingImgName = (string)this._buildingSettingWindow.ImageList.SelectedItem;

                            building.file_name = this.BuildingImgName;
                            StringBuilder sb = new StringBuilder();
                            sb.Append(MainWindowViewModel._baseImageUrl + building.file_name);
                            // The URI is built from _baseImageUrl here, while Confirm later builds
                            // it from building.str_uri, which the constructor sets to that same
                            // base only when it was blank.
                            building.uri = new Uri(sb.ToString());

                            this._buildingSettingWindow.Height = 240;
                            this._buildingSettingWindow.Width = 450;
                        }
                    }
                    else if (node.Data is SiteDataObject)
                    {
                        {
                            this.BuildingImgName = (string)this._buildingSettingWindow.ImageList.SelectedItem;

                            this._buildingSettingWindow.Height = 240;
                            this._buildingSettingWindow.Width = 450;
                        }
                    }






                }
            }

        }


        /// <summary>
        /// Leaves the dialog's image name as it was and only shrinks the window. A preview already
        /// loaded by a list click stays visible.
        /// </summary>
        private void ChangeCancel()
        {
            this._buildingSettingWindow.Height = 230;
            this._buildingSettingWindow.Width = 450;
        }


        /// <summary>
        /// Previews each clicked list item. For a building the URL is the building's str_uri plus
        /// the item, and for a site it is the base URL plus the item. Every error is caught, so a
        /// failed download keeps the previous preview. Each click starts its own download, so when
        /// downloads overlap the preview shows whichever finishes last.
        /// </summary>
        private async void ImageList_SelectionChanged(object? sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (this._buildingSettingWindow.ImageList.SelectedItem != null)
                {
                    if (_textBlock.DataContext is TreeNode<object> node)
                    {
                        var tempNodeData = node.Data;
                        if (tempNodeData is BuildingDataObject building)
                        {
                            HttpClient httpClient = new HttpClient();

                            string url = building.str_uri + this._buildingSettingWindow.ImageList.SelectedItem;
                            byte[]? imgData = await httpClient.GetByteArrayAsync(url);

                            BitmapImage bitmapImage = new BitmapImage();
                            bitmapImage.BeginInit();
                            bitmapImage.StreamSource = new MemoryStream(imgData);
                            bitmapImage.EndInit();
                            ImageBrush imageBrush = new ImageBrush(bitmapImage);
                            imageBrush.Stretch = Stretch.Uniform;

                            this._buildingSettingWindow.PreviewImage.Background = imageBrush;

                        }
                        else if (node.Data is SiteDataObject)
                        {
                            HttpClient httpClient = new HttpClient();

                            string url = MainWindowViewModel._baseImageUrl + this._buildingSettingWindow.ImageList.SelectedItem;
                            byte[]? imgData = await httpClient.GetByteArrayAsync(url);

                            BitmapImage bitmapImage = new BitmapImage();
                            bitmapImage.BeginInit();
                            bitmapImage.StreamSource = new MemoryStream(imgData);
                            bitmapImage.EndInit();
                            ImageBrush imageBrush = new ImageBrush(bitmapImage);
                            imageBrush.Stretch = Stretch.Uniform;

                            this._buildingSettingWindow.PreviewImage.Background = imageBrush;

                        }




                    }


                }
            }
            catch (Exception ex)
            {

            }
        }




        /// <summary>
        /// Saves the dialog's choices and closes the window, but only when a name was given. An
        /// existing building is saved by a database update, with its image settings going either to
        /// the server image or to the Local settings entry. A site gets a new building that is
        /// inserted into the database and added to the tree node, before the window closes and the
        /// Closed handler refreshes the zone page.
        /// </summary>
        private async void Confirm()
        {

            // A blank name skips every step, including the close, so the dialog stays open.
            if (!this.BuildingName.Trim().Equals(""))
            {
                dynamic? tempNodeData = null;
                if (_textBlock.DataContext is TreeNode<object> node)
                {
                    tempNodeData = node.Data;
                    if (tempNodeData is BuildingDataObject building)
                    {

                        // No local folder means server mode: rename the building, check the chosen
                        // server image, and drop any stored local image.
                        if (this.BuildingLocalImgPath == null || this.BuildingLocalImgPath.Trim().Equals(""))
                        {
                            // The tree label and the data object are renamed before any network
                            // call, so the new name stays even when the image download fails.
                            _textBlock.Text = this.BuildingName;


                            building.name = this.BuildingName;


                            HttpClient httpClient = new HttpClient();

                            byte[]? imgData = null;

                            try
                            {
                                // The download checks that the chosen image exists. Only on
                                // success do file_name and uri move to the new name, so a bad name
                                // leaves the old URI in place.
                                imgData = await httpClient.GetByteArrayAsync(new Uri(building.str_uri + this.BuildingImgName));


                                building.file_name = this.BuildingImgName;

                                if (building.str_uri != null)
                                {
                                    building.uri = new Uri(building.str_uri + building.file_name);
                                }


                            }
                            catch (Exception ex)
                            {

                                // If the new image fails, this falls back to the node's local file
                                // or the old URI. If that also fails, imgData stays null.
                                try
                                {
                                    // With no URI at all, the node's local path plus file is read
                                    // instead. Both values are concatenated as they stand.
                                    if (building.uri == null)
                                    {
                                        imgData = File.ReadAllBytes(node.LocalImgPath + node.LocalImgFile);
                                    }
                                    else
                                    {
                                        imgData = await httpClient.GetByteArrayAsync(building.uri);
                                    }
                                }
                                catch
                                {
                                    imgData = null;
                                }

                            }





                            // Without the zone page or any image bytes, the zone view and the
                            // settings are left alone.
                            if (_settingPageViewModel_Zone != null && imgData != null)
                            {
                                ImageBrush? imageBrush = null;
                                try
                                {
                                    // Decoding can throw on data that is not an image. imgData is
                                    // then reset to null, which sends the code to the branch that
                                    // clears the zone background.
                                    BitmapImage bitmapImage = new BitmapImage();
                                    bitmapImage.BeginInit();
                                    bitmapImage.StreamSource = new MemoryStream(imgData);
                                    bitmapImage.EndInit();
                                    imageBrush = new ImageBrush(bitmapImage);
                                    imageBrush.Stretch = Stretch.Uniform;

                                }
                                catch (Exception ex)
                                {
                                    imgData = null;
                                }

                                if (imgData != null)
                                {


                                    // Using a server image removes this building's whole Local
                                    // entry, so the next constructor finds no local path and the
                                    // dialog opens in server mode. The settings are saved even
                                    // when there was no entry to remove.
                                    if (_mainWindowViewModel.setting_json.ContainsKey("Local"))
                                    {
                                        Dictionary<string, object> local = (Dictionary<string, object>)DictionaryExtensions.GetOrCreateNestedValue(_mainWindowViewModel.setting_json, new[] { "Local" });

                                        if (local.ContainsKey("BuildingSetting_" + building.id))
                                        {
                                            local.Remove("BuildingSetting_" + building.id);
                                        }

                                        Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                        Properties.Settings.Default.Save();

                                    }


                                    {
                                        // The zone image is swapped only while the zone page is
                                        // showing this same building object.
                                        if (_settingPageViewModel_Zone.selectedTreeData == building)
                                        {
                                            _settingPageViewModel_Zone.image = imageBrush;

                                        }
                                    }


                                }
                                else
                                {
                                    // Reached only when the bytes could not be decoded. A failed
                                    // download never gets here, and the background is then left as
                                    // it was.
                                    _settingPageViewModel_Zone.content.Background = null;
                                }




                            }
                            // Once the building has a URI, the node no longer counts as having a
                            // local image. LocalImgFile is kept.
                            if (building.uri != null)
                            {
                                node.LocalImgPath = null;
                            }






                        }
                        else
                        {
                            // Local mode stores the folder as segments. C:\Img\ split on
                            // backslashes gives C:, Img and an empty last item, and stripping the
                            // colon from the first gives [C, Img, ""], from which the constructor
                            // rebuilds C:\Img\. The segments are written only on Windows, while
                            // LocalImgFile is always written.
                            if (!_mainWindowViewModel.setting_json.ContainsKey("Local"))
                            {
                                Dictionary<string, object> local = new Dictionary<string, object>();
                                Dictionary<string, object> buildingSetting = new Dictionary<string, object>();
                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                {

                                    string[] strTemp = this.BuildingLocalImgPath.Split('\\');
                                    strTemp[0] = strTemp[0].Replace(":", "");

                                    DictionaryExtensions.SetNestedValue(buildingSetting, new[] { "LocalImgPath" },
                                      strTemp.Cast<object>().ToList());


                                }

                                buildingSetting.Add("LocalImgFile", this.BuildingImgName);

                                local.Add("BuildingSetting_" + building.id, buildingSetting);



                                DictionaryExtensions.SetNestedValue(_mainWindowViewModel.setting_json, new[] { "Local" }, local);

                                Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                Properties.Settings.Default.Save();
                            }
                            else
                            {
                                // Local exists but this building has no entry yet, so a new entry
                                // is built the same way and added.
                                Dictionary<string, object> local = (Dictionary<string, object>)DictionaryExtensions.GetOrCreateNestedValue(_mainWindowViewModel.setting_json, new[] { "Local" });

                                if (!local.ContainsKey("BuildingSetting_" + building.id))
                                {
                                    Dictionary<string, object> buildingSetting = new Dictionary<string, object>();

                                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                    {

                                        string[] strTemp = this.BuildingLocalImgPath.Split('\\');
                                        strTemp[0] = strTemp[0].Replace(":", "");

                                        DictionaryExtensions.SetNestedValue(buildingSetting, new[] { "LocalImgPath" },
                                          strTemp.Cast<object>().ToList());


                                    }

                                    buildingSetting.Add("LocalImgFile", this.BuildingImgName);

                                    local.Add("BuildingSetting_" + building.id, buildingSetting);

                                    DictionaryExtensions.SetNestedValue(_mainWindowViewModel.setting_json, new[] { "Local" }, local);

                                    Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                    Properties.Settings.Default.Save();
                                }
                                else
                                {
                                    // The entry already exists, so its LocalImgPath segments are
                                    // replaced and LocalImgFile is added or overwritten before the
                                    // entry is set back and saved.
                                    Dictionary<string, object> buildingSetting = (Dictionary<string, object>)DictionaryExtensions.GetOrCreateNestedValue(_mainWindowViewModel.setting_json, new[] { "Local", "BuildingSetting_" + building.id });

                                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                    {

                                        string[] strTemp = this.BuildingLocalImgPath.Split('\\');
                                        strTemp[0] = strTemp[0].Replace(":", "");

                                        DictionaryExtensions.SetNestedValue(buildingSetting, new[] { "LocalImgPath" },
                                          strTemp.Cast<object>().ToList());


                                    }

                                    if (!buildingSetting.ContainsKey("LocalImgFile"))
                                    {
                                        buildingSetting.Add("LocalImgFile", this.BuildingImgName);
                                    }
                                    else
                                    {
                                        buildingSetting["LocalImgFile"] = this.BuildingImgName;
                                    }
                                    DictionaryExtensions.SetNestedValue(_mainWindowViewModel.setting_json, new[] { "Local", "BuildingSetting_" + building.id }, buildingSetting);

                                    Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                    Properties.Settings.Default.Save();
                                }



                            }



                            // The local file is read after the settings were saved, so a missing
                            // file still leaves the new path stored.
                            byte[]? imgData = null;
                            try
                            {
                                imgData = File.ReadAllBytes(this.BuildingLocalImgPath + this.BuildingImgName);
                            }
                            catch (Exception ex)
                            {
                            }



                            ImageBrush? imageBrush = null;
                            if (imgData != null)
                            {
                                BitmapImage bitmapImage = new BitmapImage();
                                bitmapImage.BeginInit();
                                bitmapImage.StreamSource = new MemoryStream(imgData);
                                bitmapImage.EndInit();
                                imageBrush = new ImageBrush(bitmapImage);
                                imageBrush.Stretch = Stretch.Uniform;
                                // The earlier zone image and selection are saved first so the
                                // Closed handler can restore them after this building is shown.
                                // When the zone view already shows this building, the new image
                                // is the one to restore.
                                pre_img = _settingPageViewModel_Zone.selectedTreeData == building ? imageBrush : _settingPageViewModel_Zone.image;
                                pre_selectedTreeData = _settingPageViewModel_Zone.selectedTreeData;

                                // The zone page is switched to this building and loads its
                                // information with the new brush. The pair saved just above is
                                // what the Closed handler passes back to the page.
                                _settingPageViewModel_Zone.selectedTreeData = building;
                                _settingPageViewModel_Zone.getZoneInformation(imageBrush, building.id, AreaLevel.Building);




                                // The node is marked as having a local image, and file_name is
                                // emptied before the database update below is sent.
                                node.LocalImgPath = this.BuildingLocalImgPath;

                                building.file_name = "";


                            }
                            else
                            {
                                // An unreadable local file clears the zone page's background.
                                _settingPageViewModel_Zone.content.Background = null;
                            }

                        }

                        if (building != null)
                        {
                            // The database update runs after both the server and the local branch,
                            // including when the image could not be loaded, so the new name is
                            // always sent.
                            await updateQuery_Postgre.SetMapDataAsyncRet(building);
                        }

                    }
                    else
                    {
                        // A site node means adding a new building under it.
                        tempNodeData = node.Data;
                        if (tempNodeData is SiteDataObject site)
                        {
                            BuildingDataObject lastbuildingDataObject = null;
                            // The new building's id starts as the last child's id plus one, or 1
                            // when the site has no children yet. The tree and the settings later
                            // use the id read back from the database instead.
                            if (node.Children.Count > 0)
                            {
                                // If the last child does not hold a BuildingDataObject, nothing is
                                // inserted, the site node's temporary local values stay, and the
                                // window still closes.
                                lastbuildingDataObject = node.Children[node.Children.Count - 1].Data as BuildingDataObject;

                                if (lastbuildingDataObject != null)
                                {
                                    BuildingDataObject new_buildingDataObject = new BuildingDataObject(lastbuildingDataObject.id + 1, lastbuildingDataObject.site_id);


                                    new_buildingDataObject.name = this.BuildingName;

                                    HttpClient httpClient = new HttpClient();




                                    // A server image is attached only when a name was chosen and
                                    // the download succeeds. On failure str_uri keeps the base URL
                                    // while file_name and uri stay unset.
                                    if (this.BuildingImgName != null && !this.BuildingImgName.Trim().Equals(""))
                                    {
                                        new_buildingDataObject.str_uri = MainWindowViewModel._baseImageUrl;

                                        try
                                        {
                                            byte[]? imgData = await httpClient.GetByteArrayAsync(new Uri(new_buildingDataObject.str_uri + this.BuildingImgName));


                                            new_buildingDataObject.file_name = this.BuildingImgName;

                                            if (new_buildingDataObject.str_uri != null)
                                            {
                                                new_buildingDataObject.uri = new Uri(new_buildingDataObject.str_uri + new_buildingDataObject.file_name);
                                            }





                                        }
                                        catch
                                        {


                                        }

                                    }

                                    BuildingDataObject? buildingDataObject = null;
                                    if (new_buildingDataObject != null)
                                    {
                                        // Null text fields become empty strings before the insert,
                                        // so a building with no image is stored with empty str_uri
                                        // and file_name.
                                        if (new_buildingDataObject.str_uri == null)
                                        {
                                            new_buildingDataObject.str_uri = "";
                                        }
                                        if (new_buildingDataObject.file_name == null)
                                        {
                                            new_buildingDataObject.file_name = "";
                                        }




                                        // After the insert the newest building id is read back and
                                        // copied into a fresh object, and that id is the one the
                                        // tree node and the settings key use.
                                        await insertQuery_Postgre.AddDataAsyncRet(new_buildingDataObject);
                                        buildingDataObject = new BuildingDataObject(await selectQuery_Postgre.GetRecentAdded_BuildingID(), lastbuildingDataObject.site_id);
                                        buildingDataObject.name = new_buildingDataObject.name;
                                        buildingDataObject.uri = new_buildingDataObject.uri;
                                        buildingDataObject.str_uri = new_buildingDataObject.str_uri;
                                        buildingDataObject.file_name = new_buildingDataObject.file_name;


                                    }

                                    if (buildingDataObject != null)
                                    {
                                        // The node's label comes from the dialog's name, and its
                                        // id from the database rather than from the proposed
                                        // last-plus-one value.
                                        TreeNode<object> nextLevelNode = new TreeNode<object>(this.BuildingName, buildingDataObject, buildingDataObject.id, AreaLevel.Building);

                                        // The new building's local image, if any, is saved under
                                        // its database id using the same three cases as for an
                                        // existing building: no Local section, no entry for this
                                        // building, or an existing entry that gets its values
                                        // replaced.
                                        if (this.BuildingLocalImgPath != null && this.BuildingImgName != null)
                                        {
                                            if (!_mainWindowViewModel.setting_json.ContainsKey("Local"))
                                            {
                                                Dictionary<string, object> local = new Dictionary<string, object>();
                                                Dictionary<string, object> buildingSetting = new Dictionary<string, object>();
                                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                                {

                                                    string[] strTemp = this.BuildingLocalImgPath.Split('\\');
                                                    strTemp[0] = strTemp[0].Replace(":", "");

                                                    DictionaryExtensions.SetNestedValue(buildingSetting, new[] { "LocalImgPath" },
                                                      strTemp.Cast<object>().ToList());


                                                }

                                                buildingSetting.Add("LocalImgFile", this.BuildingImgName);

                                                local.Add("BuildingSetting_" + buildingDataObject.id, buildingSetting);

                                                DictionaryExtensions.SetNestedValue(_mainWindowViewModel.setting_json, new[] { "Local" }, local);

                                                Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                                Properties.Settings.Default.Save();
                                            }
                                            else
                                            {
                                                Dictionary<string, object> local = (Dictionary<string, object>)DictionaryExtensions.GetOrCreateNestedValue(_mainWindowViewModel.setting_json, new[] { "Local" });

                                                if (!local.ContainsKey("BuildingSetting_" + buildingDataObject.id))
                                                {
                                                    Dictionary<string, object> buildingSetting = new Dictionary<string, object>();

                                                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                                    {

                                                        string[] strTemp = this.BuildingLocalImgPath.Split('\\');
                                                        strTemp[0] = strTemp[0].Replace(":", "");

                                                        DictionaryExtensions.SetNestedValue(buildingSetting, new[] { "LocalImgPath" },
                                                          strTemp.Cast<object>().ToList());


                                                    }

                                                    buildingSetting.Add("LocalImgFile", this.BuildingImgName);

                                                    local.Add("BuildingSetting_" + buildingDataObject.id, buildingSetting);

                                                    DictionaryExtensions.SetNestedValue(_mainWindowViewModel.setting_json, new[] { "Local" }, local);

                                                    Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                                    Properties.Settings.Default.Save();


                                                }
                                                else
                                                {
                                                    Dictionary<string, object> buildingSetting = (Dictionary<string, object>)DictionaryExtensions.GetOrCreateNestedValue(_mainWindowViewModel.setting_json, new[] { "Local", "BuildingSetting_" + buildingDataObject.id });

                                                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                                    {

                                                        string[] strTemp = this.BuildingLocalImgPath.Split('\\');
                                                        strTemp[0] = strTemp[0].Replace(":", "");

                                                        DictionaryExtensions.SetNestedValue(buildingSetting, new[] { "LocalImgPath" },
                                                          strTemp.Cast<object>().ToList());


                                                    }

                                                    if (!buildingSetting.ContainsKey("LocalImgFile"))
                                                    {
                                                        buildingSetting.Add("LocalImgFile", this.BuildingImgName);
                                                    }
                                                    else
                                                    {
                                                        buildingSetting["LocalImgFile"] = this.BuildingImgName;
                                                    }
                                                    DictionaryExtensions.SetNestedValue(_mainWindowViewModel.setting_json, new[] { "Local", "BuildingSetting_" + buildingDataObject.id }, buildingSetting);

                                                    Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                                    Properties.Settings.Default.Save();


                                                }



                                            }

                                            // The child node carries the local image directly, so
                                            // later dialogs opened on it can also read the values
                                            // from the settings.
                                            nextLevelNode.LocalImgPath = this.BuildingLocalImgPath;
                                            nextLevelNode.LocalImgFile = this.BuildingImgName;
                                        }





                                        // The child is added only after the database insert, so
                                        // the tree shows only buildings that were written.
                                        node.AddChild(nextLevelNode);

                                    }

                                    // Edit and EditLocal stored the chosen local image on the site
                                    // node as a holding place, and clearing it here keeps that
                                    // choice from carrying over to the site itself.
                                    node.LocalImgPath = null;
                                    node.LocalImgFile = null;

                                }
                            }
                            else
                            {

                                // First building of the site. Its proposed id is 1, and the id
                                // actually used again comes from the database after the insert.
                                BuildingDataObject new_buildingDataObject = new BuildingDataObject(1, site.id);


                                new_buildingDataObject.name = this.BuildingName;

                                HttpClient httpClient = new HttpClient();




                                // Same image check as for a site that already has buildings: the
                                // name is kept only when its download succeeds.
                                if (this.BuildingImgName != null && !this.BuildingImgName.Trim().Equals(""))
                                {
                                    new_buildingDataObject.str_uri = MainWindowViewModel._baseImageUrl;

                                    try
                                    {
                                        byte[]? imgData = await httpClient.GetByteArrayAsync(new Uri(new_buildingDataObject.str_uri + this.BuildingImgName));


                                        new_buildingDataObject.file_name = this.BuildingImgName;

                                        if (new_buildingDataObject.str_uri != null)
                                        {
                                            new_buildingDataObject.uri = new Uri(new_buildingDataObject.str_uri + new_buildingDataObject.file_name);
                                        }





                                    }
                                    catch
                                    {


                                    }

                                }

                                BuildingDataObject? buildingDataObject = null;
                                if (new_buildingDataObject != null)
                                {
                                    if (new_buildingDataObject.str_uri == null)
                                    {
                                        new_buildingDataObject.str_uri = "";
                                    }
                                    if (new_buildingDataObject.file_name == null)
                                    {
                                        new_buildingDataObject.file_name = "";
                                    }




                                    await insertQuery_Postgre.AddDataAsyncRet(new_buildingDataObject);
                                    // The site id comes from the site itself, since there is no
                                    // earlier child to copy it from.
                                    buildingDataObject = new BuildingDataObject(await selectQuery_Postgre.GetRecentAdded_BuildingID(), site.id);
                                    buildingDataObject.name = new_buildingDataObject.name;
                                    buildingDataObject.uri = new_buildingDataObject.uri;
                                    buildingDataObject.str_uri = new_buildingDataObject.str_uri;
                                    buildingDataObject.file_name = new_buildingDataObject.file_name;


                                }

                                if (buildingDataObject != null)
                                {
                                    TreeNode<object> nextLevelNode = new TreeNode<object>(this.BuildingName, buildingDataObject, buildingDataObject.id, AreaLevel.Building);

                                    // The local image settings are stored under the new database
                                    // id in the same three cases as above.
                                    if (this.BuildingLocalImgPath != null && this.BuildingImgName != null)
                                    {
                                        if (!_mainWindowViewModel.setting_json.ContainsKey("Local"))
                                        {
                                            Dictionary<string, object> local = new Dictionary<string, object>();
                                            Dictionary<string, object> buildingSetting = new Dictionary<string, object>();
                                            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                            {

                                                string[] strTemp = this.BuildingLocalImgPath.Split('\\');
                                                strTemp[0] = strTemp[0].Replace(":", "");

                                                DictionaryExtensions.SetNestedValue(buildingSetting, new[] { "LocalImgPath" },
                                                  strTemp.Cast<object>().ToList());


                                            }

                                            buildingSetting.Add("LocalImgFile", this.BuildingImgName);

                                            local.Add("BuildingSetting_" + buildingDataObject.id, buildingSetting);

                                            DictionaryExtensions.SetNestedValue(_mainWindowViewModel.setting_json, new[] { "Local" }, local);

                                            Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                            Properties.Settings.Default.Save();
                                        }
                                        else
                                        {
                                            Dictionary<string, object> local = (Dictionary<string, object>)DictionaryExtensions.GetOrCreateNestedValue(_mainWindowViewModel.setting_json, new[] { "Local" });

                                            if (!local.ContainsKey("BuildingSetting_" + buildingDataObject.id))
                                            {
                                                Dictionary<string, object> buildingSetting = new Dictionary<string, object>();

                                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                                {

                                                    string[] strTemp = this.BuildingLocalImgPath.Split('\\');
                                                    strTemp[0] = strTemp[0].Replace(":", "");

                                                    DictionaryExtensions.SetNestedValue(buildingSetting, new[] { "LocalImgPath" },
                                                      strTemp.Cast<object>().ToList());


                                                }

                                                buildingSetting.Add("LocalImgFile", this.BuildingImgName);

                                                local.Add("BuildingSetting_" + buildingDataObject.id, buildingSetting);

                                                DictionaryExtensions.SetNestedValue(_mainWindowViewModel.setting_json, new[] { "Local" }, local);

                                                Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                                Properties.Settings.Default.Save();


                                            }
                                            else
                                            {
                                                Dictionary<string, object> buildingSetting = (Dictionary<string, object>)DictionaryExtensions.GetOrCreateNestedValue(_mainWindowViewModel.setting_json, new[] { "Local", "BuildingSetting_" + buildingDataObject.id });

                                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                                {

                                                    string[] strTemp = this.BuildingLocalImgPath.Split('\\');
                                                    strTemp[0] = strTemp[0].Replace(":", "");

                                                    DictionaryExtensions.SetNestedValue(buildingSetting, new[] { "LocalImgPath" },
                                                      strTemp.Cast<object>().ToList());


                                                }

                                                if (!buildingSetting.ContainsKey("LocalImgFile"))
                                                {
                                                    buildingSetting.Add("LocalImgFile", this.BuildingImgName);
                                                }
                                                else
                                                {
                                                    buildingSetting["LocalImgFile"] = this.BuildingImgName;
                                                }
                                                DictionaryExtensions.SetNestedValue(_mainWindowViewModel.setting_json, new[] { "Local", "BuildingSetting_" + buildingDataObject.id }, buildingSetting);

                                                Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                                Properties.Settings.Default.Save();


                                            }



                                        }

                                        nextLevelNode.LocalImgPath = this.BuildingLocalImgPath;
                                        nextLevelNode.LocalImgFile = this.BuildingImgName;
                                    }



                                    // Added only when the insert path produced a building object.
                                    node.AddChild(nextLevelNode);

                                }

                                // The site node's temporary local image values are cleared, as in
                                // the branch above.
                                node.LocalImgPath = null;
                                node.LocalImgFile = null;

                            }



                        }
                    }
                }


                // Closing raises Closed, whose handler refreshes the zone page, using the
                // selection saved above when a local image was shown.
                if (this._buildingSettingWindow != null)
                {
                    this._buildingSettingWindow.Close();
                }

            }




        }



        /// <summary>
        /// Closes without saving, and the Closed handler still refreshes the zone page. Values that
        /// Change or EditLocal already wrote to the building object or the tree node are not reset
        /// here.
        /// </summary>
        private void Cancel()
        {
            if (this._buildingSettingWindow != null)
            {
                this._buildingSettingWindow.Close();
            }
        }





    }
}
