/*
 * Backs the dialog that names a site and chooses its picture, either from the image server's
 * directory listing or from a local file, for the tree node bound to the given TextBlock. When
 * that node holds a SiteDataObject, the dialog edits that site and saves it through the update
 * query. When the node's data is null, it creates a new child site through the insert query. Edit
 * widens the window around the image list, whose selection previews images, and Change or
 * ChangeCancel narrows it again; EditLocal picks a local file instead. Local picks are kept per
 * site id under the "Local" key of the main view model's setting_json, which is serialized into
 * Settings.Default.str_conn_setting, and the constructor reads them back. The database is written
 * only by Confirm, and closing the window, whether by Confirm or Cancel, refreshes the zone
 * settings page.
 */
using LiveChartsCore.Defaults;
using Microsoft.Win32;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.Properties;
using BraveTor.ViewModels.Pages.Settings;
using BraveTor.Views.Windows;
using System.IO;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Wpf.Ui.Controls;
using MessageBox = System.Windows.MessageBox;
using TextBlock = System.Windows.Controls.TextBlock;
using SelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;

namespace BraveTor.ViewModels.Windows
{
    /// <summary>
    /// Every handler re-reads _textBlock.DataContext instead of caching the node, so the bound
    /// TreeNode&lt;Object&gt; decides on each call whether an existing site or a new child site is
    /// being handled.
    /// </summary>
    internal class SiteSettingWindowViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Holds setting_json, the nested dictionary where local image choices are kept per site.
        /// Every change made to it here is followed by serializing the whole dictionary into
        /// Settings.Default.str_conn_setting and saving the settings.
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// The dialog itself: its size, ImageList and PreviewImage are set directly from this view
        /// model rather than through bindings.
        /// </summary>
        private SiteSettingWindow _siteSettingWindow;
        /// <summary>
        /// Tree item that opened the dialog. Its DataContext node receives local image choices, and
        /// Confirm writes the accepted name into its Text.
        /// </summary>
        private TextBlock _textBlock;
        /// <summary>
        /// Zone settings page that shows the selected site's image. Confirm changes its image,
        /// content background and selection, and the Closed handler refreshes it.
        /// </summary>
        private SettingPageViewModel_Zone _settingPageViewModel_Zone;

        /// <summary>
        /// Zone page selection saved by a local confirm whose file could be read, taken before the
        /// page is switched to this site. It stays null otherwise, and it is also null when the
        /// page had no selection, which leads to a plain refresh on close.
        /// </summary>
        object pre_selectedTreeData;
        /// <summary>
        /// Image paired with pre_selectedTreeData and handed back to the zone page when the window
        /// closes.
        /// </summary>
        ImageBrush pre_img;

        /// <summary>
        /// Name typed in the dialog. Confirm does nothing while it is blank after trimming, and
        /// Edit refills it from the site when it is blank.
        /// </summary>
        public string SiteName
        {
            get
            {
                return _SiteName;
            }
            set
            {
                // Notifies the view only when the value actually changes, so assigning the same
                // text twice raises no event.
                if (_SiteName != value)
                {
                    _SiteName = value;
                    OnPropertyChanged("SiteName");
                }
            }
        }

        /// <summary>
        /// File name of the chosen image. While SiteLocalImgPath is blank, it is a name from the
        /// server's listing; otherwise it is the file inside that local folder.
        /// </summary>
        public string SiteImgName
        {
            get
            {
                return _SiteImgName;
            }
            set
            {
                if (_SiteImgName != value)
                {
                    _SiteImgName = value;
                    OnPropertyChanged("SiteImgName");
                }

            }
        }

        /// <summary>
        /// Folder of a locally picked image, kept with a trailing backslash so that appending
        /// SiteImgName gives the full path, e.g. "C:\Pics\" + "a.png" gives "C:\Pics\a.png". Blank
        /// means server mode.
        /// </summary>
        public string SiteLocalImgPath
        {
            get
            {
                return _SiteLocalImgPath;
            }
            set
            {
                if (_SiteLocalImgPath != value)
                {
                    _SiteLocalImgPath = value;
                    OnPropertyChanged("SiteLocalImgPath");
                }
            }
        }

        /// <summary>
        /// Bound to the dialog's buttons; each one runs the private method of the same name below.
        /// </summary>
        public ICommand EditCommand { get; set; }
        public ICommand ChangeCommand { get; set; }
        public ICommand ChangeCancelCommand { get; set; }
        public ICommand ConfirmCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand EditLocalCommand { get; set; }

        /// <summary>
        /// Start as empty strings, because Edit, Confirm and EditLocal call Trim on these values
        /// without checking for null first.
        /// </summary>
        private string _SiteName = "";
        private string _SiteImgName = "";
        private string _SiteLocalImgPath = "";

        /// <summary>
        /// Update saves an edited site; insert adds a new site, and select then reads back the id
        /// the new record received.
        /// </summary>
        SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
        InsertQuery_Postgre insertQuery_Postgre = new InsertQuery_Postgre();

        /// <summary>
        /// Loads the node's site into the bound properties and makes sure the settings hold an
        /// entry for that site. It restores a stored local image, then creates the commands and
        /// subscribes to the window's Closed event.
        /// </summary>
        public SiteSettingWindowViewModel(MainWindowViewModel mainWindowViewModel, SettingPageViewModel_Zone settingPageViewModel_Zone, SiteSettingWindow siteSettingWindow, TextBlock textBlock)
        {
            _settingPageViewModel_Zone = settingPageViewModel_Zone;
            _siteSettingWindow = siteSettingWindow;
            _mainWindowViewModel = mainWindowViewModel;

            // Only a node holding a SiteDataObject is preloaded. A node whose data is null, used
            // to add a new site, starts with all three fields empty.
            if (textBlock.DataContext is TreeNode<Object> data)
            {
                if (data.Data is SiteDataObject siteData)
                {
                    SiteName = siteData.name;
                    if (siteData.uri != null)
                    {
                        // The image name is the URI's last path segment, e.g. a URI ending in
                        // /img/site1.png gives site1.png.
                        var uriSegments = siteData.uri.ToString().Split('/');
                        SiteImgName = uriSegments[uriSegments.Length - 1];
                    }
                    // A blank prefix is replaced by the server base URL on the site object itself,
                    // so ImageList_SelectionChanged and the probe in Confirm can build URLs from
                    // it later.
                    if (siteData.str_uri == null || siteData.str_uri.Trim().Equals(""))
                    {
                        siteData.str_uri = MainWindowViewModel._baseImageUrl;
                    }

                    // First site ever opened: creates the "Local" section with an empty entry for
                    // this id and saves at once. This happens before the user confirms anything,
                    // so merely opening the dialog changes the stored settings.
                    if (!_mainWindowViewModel.setting_json.ContainsKey("Local"))
                    {
                        Dictionary<string, Object> local = new Dictionary<string, Object>();
                        Dictionary<string, Object> siteSetting = new Dictionary<string, Object>();

                        local.Add("SiteSetting_" + siteData.id.ToString(), siteSetting);

                        _mainWindowViewModel.setting_json.SetNestedValue(["Local"], local);
                        Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                        Settings.Default.Save();
                    }
                    else
                    {
                        // The "Local" section exists. Either an empty entry is added for this id,
                        // or the stored local image is read back onto the tree node.
                        var local = _mainWindowViewModel.setting_json.GetOrCreateNestedValue(["Local"]) as Dictionary<String, Object>;

                        if (!local.ContainsKey("SiteSetting_" + siteData.id.ToString()))
                        {
                            Dictionary<string, Object> siteSetting = new Dictionary<string, Object>();
                            local.Add("SiteSetting_" + siteData.id.ToString(), siteSetting);

                            _mainWindowViewModel.setting_json.SetNestedValue(["Local"], local);
                            Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                            Settings.Default.Save();
                        }
                        else
                        {
                            var siteSetting = _mainWindowViewModel.setting_json.GetOrCreateNestedValue(["Local", "SiteSetting_" + siteData.id.ToString()]) as Dictionary<String, Object>;

                            // The folder is stored as a list of segments with the drive's colon
                            // removed. On Windows, it is rebuilt as drive + ":\" + each middle
                            // segment followed by a backslash + the last segment. Example:
                            // ["C","Pics","Sites",""] gives "C:\", "Pics\", "Sites\", then "" for
                            // "C:\Pics\Sites\". The trailing empty segment is what keeps the final
                            // backslash.
                            if (siteSetting.ContainsKey("LocalImgPath"))
                            {
                                StringBuilder ret = new StringBuilder();
                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                {
                                    // A value that is not a List<Object> leaves the builder empty,
                                    // so the node's path is left as it was.
                                    var values = siteSetting["LocalImgPath"] as List<Object>;
                                    if (values != null)
                                    {
                                        var len = values.Count;
                                        for (int i = 0; i < len; i++)
                                        {
                                            // The i == 0 test comes first, so a one-element list
                                            // is handled only as a drive. A stored [""] therefore
                                            // rebuilds to an empty string, which the check below
                                            // ignores.
                                            if (i == 0)
                                            {
                                                var temp = Convert.ToString(values[i]).Trim();
                                                if (temp != null && !temp.Equals(""))
                                                {
                                                    ret.Append(temp).Append(":\\");
                                                }
                                            }
                                            else if (i == len - 1)
                                            {
                                                ret.Append(values[i]);
                                            }
                                            else
                                            {
                                                ret.Append(values[i]).Append('\\');
                                            }
                                        }
                                    }
                                }

                                var new_result = ret.ToString();
                                // Only a non-blank result reaches the node. On other platforms the
                                // builder stays empty, so the node keeps whatever path it already
                                // had.
                                if (new_result != null && !new_result.Trim().Equals(""))
                                {
                                    data.LocalImgPath = new_result;
                                }
                            }

                            if (siteSetting.ContainsKey("LocalImgFile"))
                            {
                                // The stored file name is copied to the node on its own, even when
                                // no folder could be rebuilt.
                                var result = Convert.ToString(siteSetting["LocalImgFile"]);
                                if (result != null)
                                {
                                    data.LocalImgFile = result;
                                }
                            }
                        }
                    }

                    // A local folder on the node overrides the server image name taken from the
                    // URI above. The dialog then opens in local mode, and Edit and Confirm take
                    // their file branches.
                    if (data.LocalImgPath != null)
                    {
                        SiteLocalImgPath = data.LocalImgPath;
                        SiteImgName = data.LocalImgFile;
                    }
                }
            }

            _textBlock = textBlock;

            // Edit widens the window to show the image list. Change accepts the highlighted entry
            // and ChangeCancel drops it, and both shrink the window back.
            EditCommand = new RelayCommand(() =>
            {
                Edit();
            });
            EditLocalCommand = new RelayCommand(() =>
            {
                EditLocal();
            });
            ChangeCommand = new RelayCommand(() =>
            {
                Change();
            });
            ChangeCancelCommand = new RelayCommand(() =>
            {
                ChangeCancel();
            });
            ConfirmCommand = new RelayCommand(() =>
            {
                Confirm();
            });
            CancelCommand = new RelayCommand(() =>
            {
                Cancel();
            });

            // Because the refresh hangs on Closed, Cancel and the window's own close button
            // refresh the zone page too, not only Confirm.
            _siteSettingWindow.Closed += _siteSettingWindow_Closed;
        }

        /// <summary>
        /// Passes the saved image and selection back when a local confirm captured them; the saved
        /// image may be null when the earlier view had none. Otherwise the zone page does a plain
        /// refresh.
        /// </summary>
        private void _siteSettingWindow_Closed(object? sender, EventArgs e)
        {
            if (pre_selectedTreeData != null)
            {
                _settingPageViewModel_Zone.refreshContentChildren(pre_img, pre_selectedTreeData);
            }
            else
            {
                _settingPageViewModel_Zone.refreshContentChildren();
            }
        }

        /// <summary>
        /// Shows the choices for the current mode. With no local folder, it lists the server's
        /// images and previews the current one. With a local folder, it previews that file and
        /// copies the path onto the node.
        /// </summary>
        private async void Edit()
        {
            // Enlarges the dialog to reveal the image list and preview; Change and ChangeCancel
            // set it back to 450 by 230.
            _siteSettingWindow.Height = 650;
            _siteSettingWindow.Width = 1150;

            // Local mode is chosen by SiteLocalImgPath alone, so a local pick made with EditLocal
            // keeps Edit away from the server list until that field is blank again.
            if (SiteLocalImgPath.Trim().Equals(""))
            {
                if (_textBlock.DataContext is TreeNode<Object> node)
                {
                    var data = node.Data;
                    if (data is SiteDataObject site)
                    {
                        if (SiteName.Trim().Equals(""))
                        {
                            SiteName = site.name;
                        }

                        if (site.str_uri != null && !site.str_uri.Trim().Equals(""))
                        {
                            if (site.uri != null)
                            {
                                // Removes the prefix from the URI to get the name, e.g. prefix
                                // .../img/ and URI .../img/a.png give a.png. Replace removes every
                                // occurrence of the prefix, not only a leading one.
                                SiteImgName = site.uri.ToString().Replace(site.str_uri, "");
                            }

                            var client = new HttpClient();
                            // An unreachable server leaves the list empty; the current image is
                            // still previewed below.
                            string html = "";
                            try
                            {
                                html = await client.GetStringAsync(MainWindowViewModel._baseImageUrl);
                            }
                            catch (Exception)
                            {
                            }
                            var doc = new HtmlAgilityPack.HtmlDocument();
                            doc.LoadHtml(html);

                            // Removing before adding keeps exactly one subscription when Edit runs
                            // more than once, so each selection change starts only one download.
                            _siteSettingWindow.ImageList.SelectionChanged -= ImageList_SelectionChanged;
                            _siteSettingWindow.ImageList.SelectionChanged += ImageList_SelectionChanged;
                            // Drops names from an earlier Edit before the list is filled again.
                            _siteSettingWindow.ImageList.Items.Clear();

                            // Every anchor with an href in the directory listing page is a
                            // candidate image. SelectNodes returns null when there is none.
                            var links = doc.DocumentNode.SelectNodes("//a[@href]") ?? Enumerable.Empty<HtmlAgilityPack.HtmlNode>();

                            foreach (var link in links)
                            {
                                // The href is the text between the first pair of double quotes in
                                // the anchor's markup. A link to "/" is skipped and never offered
                                // as an image.
                                var href = link.OuterHtml.Split("\"")[1];
                                if (!href.Trim().Equals("/"))
                                {
                                    // The shown name comes from the anchor text appended to the
                                    // base URL, keeping what follows the last slash. Text "a.png"
                                    // gives a.png; text ending in a slash, e.g. "sub/", gives an
                                    // empty name and is skipped.
                                    var uriSegments = new Uri(MainWindowViewModel._baseImageUrl + link.InnerHtml).ToString().Split('/');
                                    var imageName = uriSegments[uriSegments.Length - 1];
                                    if (!imageName.Trim().Equals(""))
                                        _siteSettingWindow.ImageList.Items.Add(imageName);
                                }
                            }

                            // The preview loads the site's full current URI, not base URL +
                            // SiteImgName. When site.uri is null or the request fails, the preview
                            // is left as it was.
                            byte[]? imgData = null;
                            try
                            {
                                if (site.uri != null)
                                {
                                    imgData = await client.GetByteArrayAsync(site.uri.ToString());
                                }
                            }
                            catch { }

                            if (imgData != null)
                            {
                                // Decodes from an in-memory copy of the bytes. UniformToFill keeps
                                // the aspect ratio, fills the preview box and crops whatever
                                // overflows.
                                var bitmapImage = new BitmapImage();
                                bitmapImage.BeginInit();
                                bitmapImage.StreamSource = new MemoryStream(imgData);
                                bitmapImage.EndInit();

                                var imageBrush = new ImageBrush(bitmapImage);
                                imageBrush.Stretch = Stretch.UniformToFill;

                                _siteSettingWindow.PreviewImage.Background = imageBrush;
                            }
                        }
                    }
                    else if (node.Data == null)
                    {
                        // New site: same listing, but there is no current URI, so the preview
                        // below uses the base URL plus any name picked earlier in this dialog.
                        var client = new HttpClient();
                        string html = "";
                        try
                        {
                            html = await client.GetStringAsync(MainWindowViewModel._baseImageUrl);
                        }
                        catch (Exception)
                        {
                        }
                        var doc = new HtmlAgilityPack.HtmlDocument();
                        doc.LoadHtml(html);

                        _siteSettingWindow.ImageList.SelectionChanged -= ImageList_SelectionChanged;
                        _siteSettingWindow.ImageList.SelectionChanged += ImageList_SelectionChanged;
                        _siteSettingWindow.ImageList.Items.Clear();

                        // Same link filtering as for an existing site: entries whose href is "/"
                        // or whose anchor text gives an empty last segment are left out.
                        var links = doc.DocumentNode.SelectNodes("//a[@href]") ?? Enumerable.Empty<HtmlAgilityPack.HtmlNode>();

                        foreach (var link in links)
                        {
                            var href = link.OuterHtml.Split("\"")[1];
                            if (!href.Trim().Equals("/"))
                            {
                                var uriSegments = new Uri(MainWindowViewModel._baseImageUrl + link.InnerHtml).ToString().Split('/');
                                var imageName = uriSegments[uriSegments.Length - 1];
                                if (!imageName.Trim().Equals(""))
                                    _siteSettingWindow.ImageList.Items.Add(imageName);
                            }
                        }

                        // Previews only when a name was already picked. A failed download
                        // leaves the preview as it was.
                        if (!SiteImgName.Trim().Equals(""))
                        {
                            var imageUrl = MainWindowViewModel._baseImageUrl + SiteImgName;

                            try
                            {
                                var imgData = await client.GetByteArrayAsync(imageUrl);

                                var bitmapImage = new BitmapImage();
                                bitmapImage.BeginInit();
                                bitmapImage.StreamSource = new MemoryStream(imgData);
                                bitmapImage.EndInit();

                                var imageBrush = new ImageBrush(bitmapImage);
                                imageBrush.Stretch = Stretch.UniformToFill;

                                _siteSettingWindow.PreviewImage.Background = imageBrush;
                            }
                            catch { }
                        }
                    }
                }
            }
            else
            {
                // Local mode: the full path is SiteLocalImgPath + SiteImgName, which relies on the
                // trailing backslash kept by EditLocal and the constructor. A read failure clears
                // the preview rather than leaving an older image.
                byte[]? imgFile = null;
                try
                {
                    imgFile = File.ReadAllBytes(SiteLocalImgPath + SiteImgName);
                }
                catch(Exception ex) { }

                if (imgFile != null)
                {
                    BitmapImage bitmapImage = new BitmapImage();

                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = new MemoryStream(imgFile);
                    bitmapImage.EndInit();

                    ImageBrush imageBrush = new ImageBrush();
                    imageBrush.Stretch = Stretch.UniformToFill;
                    imageBrush.ImageSource = bitmapImage;

                    _siteSettingWindow.PreviewImage.Background = imageBrush;

                    // Copies the path to the node only after the file was read. The settings are
                    // not touched here; only Confirm writes them.
                    if (_textBlock.DataContext is TreeNode<object> data)
                    {
                        data.LocalImgPath = SiteLocalImgPath;
                        data.LocalImgFile = SiteImgName;
                    }
                }
                else
                {
                    _siteSettingWindow.PreviewImage.Background = null;
                }
            }
        }

        /// <summary>
        /// Lets the user pick an image file, previews it and splits its full path into
        /// SiteLocalImgPath, a folder with a trailing backslash, and SiteImgName. Nothing is saved
        /// to settings or the database here.
        /// </summary>
        private void EditLocal()
        {
            OpenFileDialog? openFileDialog = null;

            // Starts the dialog in the application folder when no local folder has been chosen,
            // and in the chosen folder otherwise.
            if (SiteLocalImgPath.Trim().Equals(""))
            {
                openFileDialog = new OpenFileDialog
                {
                    DefaultExt = ".png",
                    InitialDirectory = AppDomain.CurrentDomain.BaseDirectory,
                    Filter = "Image Files|*.jpg;*.jpeg;*.png;*.bmp;*.gif",
                    Title = "Select Image"
                };
            }
            else
            {
                openFileDialog = new OpenFileDialog
                {
                    DefaultExt = ".png",
                    InitialDirectory = SiteLocalImgPath,
                    Filter = "Image Files|*.jpg;*.jpeg;*.png;*.bmp;*.gif",
                    Title = "Select Image"
                };
            }

            if (openFileDialog != null)
            {
                if (openFileDialog.ShowDialog() == true)
                {
                    var selectedPath = openFileDialog.FileName;
                    // Example: C:\Pics\a.png splits into ["C:","Pics","a.png"], so len is 3 and
                    // fileName is a.png.
                    var filePaths = openFileDialog.FileName.Split('\\');
                    var len = filePaths.Count();
                    var fileName = filePaths[len - 1];

                    // The file is read whole into memory, and the preview decodes from that buffer
                    // rather than from the path.
                    var imageData = File.ReadAllBytes(selectedPath);

                    BitmapImage bitmapImage = new BitmapImage();

                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = new MemoryStream(imageData);
                    bitmapImage.EndInit();

                    ImageBrush imageBrush = new ImageBrush();
                    imageBrush.Stretch = Stretch.UniformToFill;
                    imageBrush.ImageSource = bitmapImage;

                    _siteSettingWindow.PreviewImage.Background = imageBrush;

                    StringBuilder builder = new StringBuilder();

                    // Joins every segment but the last, each followed by a backslash. For the
                    // example above, "C:" + "\" + "Pics" + "\" gives "C:\Pics\", the form that
                    // Edit and Confirm join with SiteImgName.
                    for (int i = 0; i < len - 1; i++)
                    {
                        if ((len - 1) != i)
                        {
                            builder.Append(filePaths[i]).Append('\\');
                        }
                        else
                        {
                            builder.Append(filePaths[i]);
                        }
                    }

                    SiteLocalImgPath = builder.ToString();
                    SiteImgName = fileName;

                    // Also stored on the tree node. For a new site this is the parent node, which
                    // Confirm clears after adding the child. For an existing site, Confirm falls
                    // back to these node values when the server download fails and site.uri is
                    // null.
                    if (_textBlock.DataContext is TreeNode<object> data)
                    {
                        data.LocalImgPath = SiteLocalImgPath;
                        data.LocalImgFile = SiteImgName;
                    }
                }
            }
        }

        /// <summary>
        /// Accepts the highlighted list entry as the image name and shrinks the dialog. With
        /// nothing selected it does nothing, and the window stays large.
        /// </summary>
        private void Change()
        {
            if (_siteSettingWindow.ImageList.SelectedItem != null)
            {
                if (_textBlock.DataContext is TreeNode<Object> node)
                {
                    if (node.Data is SiteDataObject site)
                    {

                        // For an existing site, file_name and uri are pointed at the server file
                        // right away, in memory only. Cancel does not undo this; Confirm checks
                        // the file and saves the object.
                        SiteImgName = (string)_siteSettingWindow.ImageList.SelectedItem;
                        site.file_name = SiteImgName;
                        var stringBuilder = new StringBuilder().Append(MainWindowViewModel._baseImageUrl).Append(site.file_name);
                        site.uri = new Uri(stringBuilder.ToString());

                        _siteSettingWindow.Height = 230;
                        _siteSettingWindow.Width = 450;
                    }
                    else if (node.Data == null)
                    {
                        // A new site keeps only the name; Confirm builds its URI when it creates
                        // the record.
                        SiteImgName = (string)(_siteSettingWindow.ImageList.SelectedItem);

                        _siteSettingWindow.Height = 230;
                        _siteSettingWindow.Width = 450;
                    }
                }
            }
        }
        /// <summary>
        /// Shrinks the dialog without changing SiteImgName. A preview already shown by a selection
        /// change stays on screen.
        /// </summary>
        private void ChangeCancel()
        {
            _siteSettingWindow.Height = 230;
            _siteSettingWindow.Width = 450;
        }
        /// <summary>
        /// Downloads and previews the highlighted entry on every selection change. An existing site
        /// uses its own str_uri prefix, which the constructor fills with the base URL when blank; a
        /// new site uses the base URL. Any download or decoding failure is swallowed, leaving the
        /// previous preview.
        /// </summary>
        private async void ImageList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A null selection, as when Edit clears the list, is ignored.
                if (_siteSettingWindow.ImageList.SelectedItem != null)
                {
                    if (_textBlock.DataContext is TreeNode<Object> node)
                    {
                        if (node.Data is SiteDataObject site)
                        {
                            var client = new HttpClient();
                            var stBuild = new StringBuilder().Append(site.str_uri).Append(_siteSettingWindow.ImageList.SelectedItem);
                            var imageUrl = stBuild.ToString();

                            var imgData = await client.GetByteArrayAsync(imageUrl);

                            var bitmapImage = new BitmapImage();
                            bitmapImage.BeginInit();
                            bitmapImage.StreamSource = new MemoryStream(imgData);
                            bitmapImage.EndInit();

                            var imageBrush = new ImageBrush(bitmapImage);
                            imageBrush.Stretch = Stretch.UniformToFill;

                            _siteSettingWindow.PreviewImage.Background = imageBrush;
                        }
                        else if (node.Data == null)
                        {
                            var client = new HttpClient();
                            var stBuild = new StringBuilder().Append(MainWindowViewModel._baseImageUrl).Append(_siteSettingWindow.ImageList.SelectedItem);
                            var imageUrl = stBuild.ToString();

                            var imgData = await client.GetByteArrayAsync(imageUrl);

                            var bitmapImage = new BitmapImage();
                            bitmapImage.BeginInit();
                            bitmapImage.StreamSource = new MemoryStream(imgData);
                            bitmapImage.EndInit();

                            var imageBrush = new ImageBrush(bitmapImage);
                            imageBrush.Stretch = Stretch.UniformToFill;

                            _siteSettingWindow.PreviewImage.Background = imageBrush;
                        }
                    }
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// With a blank name, nothing happens and the window stays open. Otherwise an existing site
        /// gets a server image, with its local settings entry removed, or a local image, with the
        /// entry written, and is saved. A new site is inserted and added as a child node, and then
        /// the window closes.
        /// </summary>
        private async void Confirm()
        {
            if (!SiteName.Trim().Equals(""))
            {
                if (_textBlock.DataContext is TreeNode<Object> node)
                {
                    var data = node.Data;

                    if (data is SiteDataObject site)
                    {
                        // Server mode: the name is applied to the tree text and to the site object
                        // before the image is checked, so a failed image still keeps the new name.
                        if (SiteLocalImgPath == null || SiteLocalImgPath.Trim().Equals(""))
                        {
                            _textBlock.Text = SiteName;
                            site.name = SiteName;

                            var client = new HttpClient();

                            byte[]? imgData = null;
                            try
                            {
                                // Probes the chosen server file. Only a successful download
                                // commits file_name and uri, so a missing file keeps the site's
                                // previous image reference.
                                imgData = await client.GetByteArrayAsync(new Uri(site.str_uri + SiteImgName));
                                site.file_name = SiteImgName;
                                if (site.str_uri != null)
                                {
                                    site.uri = new Uri(site.str_uri + site.file_name);
                                }
                            }
                            catch 
                            {
                                // Falls back to the site's current URI, then to the node's local
                                // file. Errors thrown here leave imgData null.
                                try
                                {
                                    if (site.uri != null)
                                    {
                                        imgData = await client.GetByteArrayAsync(site.uri);
                                    }
                                    else
                                    {
                                        imgData = File.ReadAllBytes(node.LocalImgPath + node.LocalImgFile);
                                    }
                                }
                                catch (Exception)
                                {
                                    imgData = null;
                                }
                            }

                            // Without a zone page, no image is applied, but the name change and
                            // the database update below still happen.
                            if (_settingPageViewModel_Zone != null)
                            {
                                ImageBrush? imageBrush = null;

                                // When no bytes were obtained at all, the zone page is left alone.
                                // When bytes arrive but do not decode as an image, its content
                                // background is cleared instead.
                                if (imgData != null)
                                {
                                    try
                                    {
                                        var bitmapImage = new BitmapImage();
                                        bitmapImage.BeginInit();
                                        bitmapImage.StreamSource = new MemoryStream(imgData);
                                        bitmapImage.EndInit();

                                        imageBrush = new ImageBrush(bitmapImage);
                                        imageBrush.Stretch = Stretch.UniformToFill;
                                    }
                                    catch (Exception ex) 
                                    {
                                        imgData = null;
                                    }

                                    if (imgData != null)
                                    {
                                        // A working server image replaces any local pick. The
                                        // site's local entry is dropped and the settings are
                                        // saved; otherwise the constructor would restore the local
                                        // folder the next time the dialog opens.
                                        if (_mainWindowViewModel.setting_json.ContainsKey("Local"))
                                        {
                                            var local = _mainWindowViewModel.setting_json.GetOrCreateNestedValue(["Local"]) as Dictionary<String, Object>;

                                            if (local.ContainsKey("SiteSetting_" + site.id.ToString()))
                                            {
                                                local.Remove("SiteSetting_" + site.id.ToString());
                                            }

                                            Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                            Settings.Default.Save();
                                        }

                                        // Only replaces the page's image when the page is
                                        // currently showing this site.
                                        if (_settingPageViewModel_Zone.selectedTreeData == site)
                                        {
                                            _settingPageViewModel_Zone.image = imageBrush;
                                        }
                                    }
                                    else
                                    {
                                        _settingPageViewModel_Zone.content.Background = null;
                                    }
                                }
                            }

                            // Clears the node's local folder so it no longer overrides the server
                            // image when the dialog is opened again.
                            if (site.uri != null)
                            {
                                node.LocalImgPath = null;
                            }
                        }
                        else
                        {
                            // Local mode: stores the folder as segments with the drive colon
                            // removed, e.g. "C:\Pics\" becomes ["C","Pics",""], plus the file
                            // name, under Local > SiteSetting_<id>. The three branches create the
                            // section, create the site's entry, or update the existing entry.
                            if (!_mainWindowViewModel.setting_json.ContainsKey("Local"))
                            {
                                Dictionary<string, Object> local = new Dictionary<string, Object>();
                                Dictionary<string, Object> siteSetting = new Dictionary<string, Object>();

                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                {
                                    var pathSegments = SiteLocalImgPath.Split('\\');
                                    pathSegments[0] = pathSegments[0].Replace(":", "");
                                    siteSetting.SetNestedValue(["LocalImgPath"], pathSegments.Cast<Object>().ToList());
                                }
                                siteSetting.Add("LocalImgFile", SiteImgName);

                                local.Add("SiteSetting_" + site.id.ToString(), siteSetting);

                                _mainWindowViewModel.setting_json.SetNestedValue(["Local"], local);
                                Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                Settings.Default.Save();
                            }
                            else
                            {
                                var local = _mainWindowViewModel.setting_json.GetOrCreateNestedValue(["Local"]) as Dictionary<String, Object>;

                                if (!local.ContainsKey("SiteSetting_" + site.id.ToString()))
                                {
                                    Dictionary<string, Object> siteSetting = new Dictionary<string, Object>();
                                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                    {
                                        var pathSegments = SiteLocalImgPath.Split('\\');
                                        pathSegments[0] = pathSegments[0].Replace(":", "");
                                        siteSetting.SetNestedValue(["LocalImgPath"], pathSegments.Cast<Object>().ToList());
                                    }
                                    siteSetting.Add("LocalImgFile", SiteImgName);

                                    local.Add("SiteSetting_" + site.id.ToString(), siteSetting);

                                    _mainWindowViewModel.setting_json.SetNestedValue(["Local"], local);
                                    Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                    Settings.Default.Save();
                                }
                                else
                                {
                                    var siteSetting = _mainWindowViewModel.setting_json.GetOrCreateNestedValue(["Local", "SiteSetting_" + site.id.ToString()]) as Dictionary<String, Object>;

                                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                    {
                                        var pathSegments = SiteLocalImgPath.Split('\\');
                                        pathSegments[0] = pathSegments[0].Replace(":", "");
                                        siteSetting.SetNestedValue(["LocalImgPath"], pathSegments.Cast<Object>().ToList());
                                    }
                                    // Overwrites an existing file name in place, since
                                    // Dictionary.Add throws on a key that is already present.
                                    if (!siteSetting.ContainsKey("LocalImgFile"))
                                    {
                                        siteSetting.Add("LocalImgFile", SiteImgName);
                                    }
                                    else
                                    {
                                        siteSetting["LocalImgFile"] = SiteImgName;
                                    }

                                    _mainWindowViewModel.setting_json.SetNestedValue(["Local", "SiteSetting_" + site.id.ToString()], siteSetting);
                                    Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                    Settings.Default.Save();
                                }
                            }

                            // The file is read after the settings are saved, so a folder that
                            // cannot be read is still stored, and the zone background is then
                            // cleared.
                            byte[]? imgFile = null;
                            try
                            {
                                imgFile = File.ReadAllBytes(SiteLocalImgPath + SiteImgName);
                            }
                            catch (Exception ex) { }

                            ImageBrush? imageBrush = null;
                            if (imgFile != null)
                            {
                                BitmapImage bitmapImage = new BitmapImage();

                                bitmapImage.BeginInit();
                                bitmapImage.StreamSource = new MemoryStream(imgFile);
                                bitmapImage.EndInit();

                                imageBrush = new ImageBrush();
                                imageBrush.Stretch = Stretch.UniformToFill;
                                imageBrush.ImageSource = bitmapImage;

                                // Keeps the page's current image and selection before switching it
                                // to this site, so that closing the dialog can hand them back to
                                // the zone page. When the page already shows this site, the new
                                // image is the one to hand back.
                                pre_img = _settingPageViewModel_Zone.selectedTreeData == site ? imageBrush : _settingPageViewModel_Zone.image;
                                pre_selectedTreeData = _settingPageViewModel_Zone.selectedTreeData;

                                // Switches the zone page to this site and hands it the new brush
                                // with the site id and AreaLevel.Site, after the previous
                                // selection was saved for the Closed handler.
                                _settingPageViewModel_Zone.selectedTreeData = site;

                                _settingPageViewModel_Zone.getZoneInformation(imageBrush, site.id, AreaLevel.Site);

                                // The node keeps the local folder, and file_name is emptied, so
                                // the record saved below names no server file for a site shown
                                // from a local image.
                                node.LocalImgPath = SiteLocalImgPath;
                                site.file_name = "";
                            }
                            else
                            {
                                _settingPageViewModel_Zone.content.Background = null;
                            }
                        }

                        if (site != null)
                        {
                            // Both modes end here: the edited site object, with its new name and
                            // image fields, is written through the update query.
                            await updateQuery_Postgre.SetMapDataAsyncRet(site);
                        }
                    }
                    else if (node.Data == null)
                    {
                        // New site: the object first gets the last child's id plus one, or 1 when
                        // the node has no children. The id read back after the insert is the one
                        // the tree node and settings use.
                        SiteDataObject? beforeLatestSite = null;

                        if (node.Children.Count > 0)
                        {
                            // Only the last child is looked at. When its data is not a
                            // SiteDataObject, nothing is inserted, but the parent's local values
                            // are still cleared below.
                            var before = node.Children[node.Children.Count - 1].Data;
                            if (before is SiteDataObject temp)
                            {
                                beforeLatestSite = temp;
                            }

                            if (beforeLatestSite != null)
                            {
                                var siteData = new SiteDataObject(beforeLatestSite.id + 1);
                                siteData.name = SiteName;

                                var client = new HttpClient();
                                // A server image is kept only when a download of base URL + name
                                // succeeds. On failure, str_uri stays set to the base URL, uri
                                // stays null and file_name becomes empty below.
                                if (SiteImgName != null && !SiteImgName.Trim().Equals(""))
                                {
                                    siteData.str_uri = MainWindowViewModel._baseImageUrl;
                                    try
                                    {
                                        await client.GetByteArrayAsync(new Uri(siteData.str_uri + SiteImgName));
                                        siteData.file_name = SiteImgName;
                                        if (siteData.str_uri != null)
                                        {
                                            siteData.uri = new Uri(siteData.str_uri + siteData.file_name);
                                        }
                                    }
                                    catch { }
                                }

                                SiteDataObject? addedSiteData = null;
                                if (siteData != null)
                                {
                                    // Null text fields are turned into empty strings before the
                                    // insert.
                                    if (siteData.str_uri == null)
                                    {
                                        siteData.str_uri = "";
                                    }
                                    if (siteData.file_name == null)
                                    {
                                        siteData.file_name = "";
                                    }
                                    await insertQuery_Postgre.AddDataAsyncRet(siteData);
                                    // Builds the object for the tree from the id that
                                    // GetRecentAdded_SiteID reports after the insert, copying the
                                    // other fields from the inserted object.
                                    addedSiteData = new SiteDataObject(await selectQuery_Postgre.GetRecentAdded_SiteID());
                                    addedSiteData.name = siteData.name;
                                    addedSiteData.uri = siteData.uri;
                                    addedSiteData.str_uri = siteData.str_uri;
                                    addedSiteData.file_name = siteData.file_name;
                                }

                                if (addedSiteData != null)
                                {
                                    TreeNode<Object> newNode = new TreeNode<object>(SiteName, addedSiteData, addedSiteData.id, AreaLevel.Site);
                                    // Local values are written for the new id whenever both are
                                    // non-null, including the empty strings they start with. An
                                    // empty folder is stored as [""], which the constructor later
                                    // rebuilds to an empty path and ignores.
                                    if (SiteLocalImgPath != null && SiteImgName != null)
                                    {
                                        if (!_mainWindowViewModel.setting_json.ContainsKey("Local"))
                                        {
                                            Dictionary<string, Object> local = new Dictionary<string, Object>();
                                            Dictionary<string, Object> siteSetting = new Dictionary<string, Object>();

                                            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                            {
                                                var pathSegments = SiteLocalImgPath.Split('\\');
                                                pathSegments[0] = pathSegments[0].Replace(":", "");
                                                siteSetting.SetNestedValue(["LocalImgPath"], pathSegments.Cast<Object>().ToList());
                                            }
                                            siteSetting.Add("LocalImgFile", SiteImgName);

                                            local.Add("SiteSetting_" + addedSiteData.id.ToString(), siteSetting);

                                            _mainWindowViewModel.setting_json.SetNestedValue(["Local"], local);
                                            Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                            Settings.Default.Save();
                                        }
                                        else
                                        {
                                            var local = _mainWindowViewModel.setting_json.GetOrCreateNestedValue(["Local"]) as Dictionary<String, Object>;

                                            if (!local.ContainsKey("SiteSetting_" + addedSiteData.id.ToString()))
                                            {
                                                Dictionary<string, Object> siteSetting = new Dictionary<string, Object>();
                                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                                {
                                                    var pathSegments = SiteLocalImgPath.Split('\\');
                                                    pathSegments[0] = pathSegments[0].Replace(":", "");
                                                    siteSetting.SetNestedValue(["LocalImgPath"], pathSegments.Cast<Object>().ToList());
                                                }
                                                siteSetting.Add("LocalImgFile", SiteImgName);

                                                local.Add("SiteSetting_" + addedSiteData.id.ToString(), siteSetting);

                                                _mainWindowViewModel.setting_json.SetNestedValue(["Local"], local);
                                                Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                                Settings.Default.Save();
                                            }
                                            else
                                            {
                                                var siteSetting = _mainWindowViewModel.setting_json.GetOrCreateNestedValue(["Local", "SiteSetting_" + addedSiteData.id.ToString()]) as Dictionary<String, Object>;

                                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                                {
                                                    var pathSegments = SiteLocalImgPath.Split('\\');
                                                    pathSegments[0] = pathSegments[0].Replace(":", "");
                                                    siteSetting.SetNestedValue(["LocalImgPath"], pathSegments.Cast<Object>().ToList());
                                                }
                                                // Same in-place overwrite as for an existing site,
                                                // so a stale entry under a reused id is replaced
                                                // rather than causing a duplicate-key error.
                                                if (!siteSetting.ContainsKey("LocalImgFile"))
                                                {
                                                    siteSetting.Add("LocalImgFile", SiteImgName);
                                                }
                                                else
                                                {
                                                    siteSetting["LocalImgFile"] = SiteImgName;
                                                }

                                                _mainWindowViewModel.setting_json.SetNestedValue(["Local", "SiteSetting_" + addedSiteData.id.ToString()], siteSetting);
                                                Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                                Settings.Default.Save();
                                            }
                                        }

                                        // The new node carries the local folder and file so that
                                        // it shows the local image before the dialog is opened
                                        // again.
                                        newNode.LocalImgPath = SiteLocalImgPath;
                                        newNode.LocalImgFile = SiteImgName;
                                    }

                                    // The node is added to the parent only after the database
                                    // insert and the id lookup have finished.
                                    node.AddChild(newNode);
                                }

                                // Clears the local pick that EditLocal left on the parent node, so
                                // it does not carry over to the next site added there.
                                node.LocalImgPath = null;
                                node.LocalImgFile = null;
                            }
                        }
                        else
                        {
                            // First child: same steps as the branch above, starting from id 1.
                            var siteData = new SiteDataObject(1);
                            siteData.name = SiteName;

                            var client = new HttpClient();
                            if (SiteImgName != null && !SiteImgName.Trim().Equals(""))
                            {
                                siteData.str_uri = MainWindowViewModel._baseImageUrl;
                                try
                                {
                                    await client.GetByteArrayAsync(new Uri(siteData.str_uri + SiteImgName));
                                    siteData.file_name = SiteImgName;
                                    if (siteData.str_uri != null)
                                    {
                                        siteData.uri = new Uri(siteData.str_uri + siteData.file_name);
                                    }
                                }
                                catch { }
                            }

                            SiteDataObject? addedSiteData = null;
                            if (siteData != null)
                            {
                                if (siteData.str_uri == null)
                                {
                                    siteData.str_uri = "";
                                }
                                if (siteData.file_name == null)
                                {
                                    siteData.file_name = "";
                                }
                                await insertQuery_Postgre.AddDataAsyncRet(siteData);
                                addedSiteData = new SiteDataObject(await selectQuery_Postgre.GetRecentAdded_SiteID());
                                addedSiteData.name = siteData.name;
                                addedSiteData.uri = siteData.uri;
                                addedSiteData.str_uri = siteData.str_uri;
                                addedSiteData.file_name = siteData.file_name;
                            }

                            if (addedSiteData != null)
                            {
                                TreeNode<Object> newNode = new TreeNode<object>(SiteName, addedSiteData, addedSiteData.id, AreaLevel.Site);
                                if (SiteLocalImgPath != null && SiteImgName != null)
                                {
                                    if (!_mainWindowViewModel.setting_json.ContainsKey("Local"))
                                    {
                                        Dictionary<string, Object> local = new Dictionary<string, Object>();
                                        Dictionary<string, Object> siteSetting = new Dictionary<string, Object>();

                                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                        {
                                            var pathSegments = SiteLocalImgPath.Split('\\');
                                            pathSegments[0] = pathSegments[0].Replace(":", "");
                                            siteSetting.SetNestedValue(["LocalImgPath"], pathSegments.Cast<Object>().ToList());
                                        }
                                        siteSetting.Add("LocalImgFile", SiteImgName);

                                        local.Add("SiteSetting_" + addedSiteData.id.ToString(), siteSetting);

                                        _mainWindowViewModel.setting_json.SetNestedValue(["Local"], local);
                                        Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                        Settings.Default.Save();
                                    }
                                    else
                                    {
                                        var local = _mainWindowViewModel.setting_json.GetOrCreateNestedValue(["Local"]) as Dictionary<String, Object>;

                                        if (!local.ContainsKey("SiteSetting_" + addedSiteData.id.ToString()))
                                        {
                                            Dictionary<string, Object> siteSetting = new Dictionary<string, Object>();
                                            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                            {
                                                var pathSegments = SiteLocalImgPath.Split('\\');
                                                pathSegments[0] = pathSegments[0].Replace(":", "");
                                                siteSetting.SetNestedValue(["LocalImgPath"], pathSegments.Cast<Object>().ToList());
                                            }
                                            siteSetting.Add("LocalImgFile", SiteImgName);

                                            local.Add("SiteSetting_" + addedSiteData.id.ToString(), siteSetting);

                                            _mainWindowViewModel.setting_json.SetNestedValue(["Local"], local);
                                            Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                            Settings.Default.Save();
                                        }
                                        else
                                        {
                                            var siteSetting = _mainWindowViewModel.setting_json.GetOrCreateNestedValue(["Local", "SiteSetting_" + addedSiteData.id.ToString()]) as Dictionary<String, Object>;

                                            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                            {
                                                var pathSegments = SiteLocalImgPath.Split('\\');
                                                pathSegments[0] = pathSegments[0].Replace(":", "");
                                                siteSetting.SetNestedValue(["LocalImgPath"], pathSegments.Cast<Object>().ToList());
                                            }
                                            // Overwrites an existing file name rather than adding
                                            // it, as in the other branches.
                                            if (!siteSetting.ContainsKey("LocalImgFile"))
                                            {
                                                siteSetting.Add("LocalImgFile", SiteImgName);
                                            }
                                            else
                                            {
                                                siteSetting["LocalImgFile"] = SiteImgName;
                                            }

                                            _mainWindowViewModel.setting_json.SetNestedValue(["Local", "SiteSetting_" + addedSiteData.id.ToString()], siteSetting);
                                            Settings.Default.str_conn_setting = JsonParser.Stringify(_mainWindowViewModel.setting_json);
                                            Settings.Default.Save();
                                        }
                                    }

                                    newNode.LocalImgPath = SiteLocalImgPath;
                                    newNode.LocalImgFile = SiteImgName;
                                }

                                node.AddChild(newNode);
                            }

                            // Same clearing of the parent node as in the branch with children.
                            node.LocalImgPath = null;
                            node.LocalImgFile = null;
                        }
                    }
                }

                // Closes after any non-blank name, even when no site was added, and the Closed
                // handler then refreshes the zone page.
                if (_siteSettingWindow != null)
                {
                    _siteSettingWindow.Close();
                }
            }
        }

        /// <summary>
        /// Closes without saving to the database. The Closed refresh still runs, and in-memory
        /// changes made by Change to the site object, or by EditLocal to the node, remain.
        /// </summary>
        private void Cancel()
        {
            if (_siteSettingWindow != null)
            {
                _siteSettingWindow.Close();
            }
        }
    }
}
