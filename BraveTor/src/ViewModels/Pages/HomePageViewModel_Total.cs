/*
 * Chooses the page shown in the home frame when the home page loads, based on the level of the
 * signed-in user taken from the main window view model. Level 1 gets a site page. Level 2 and
 * every other level get a monitoring page whose background brush comes from a downloaded map
 * image, else a local file named in the settings, else a transparent PNG from the image folder.
 * The Loaded handler detaches itself once the chosen branch finishes. openSitePage_Total later
 * drops the cached monitoring page and swaps in a fresh site page.
 */
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Wpf.Ui;

namespace BraveTor.ViewModels.Pages
{
    /// <summary>
    /// Every page switch in this class goes through the TotalHomeFrameContent setter, so the bound
    /// frame is told about each change.
    /// </summary>
    internal class HomePageViewModel_Total : NotifyPropertyChanged
    {
        private Page _TotalHomeFrameContent;
        public Page TotalHomeFrameContent
        {
            get => _TotalHomeFrameContent;
            set
            {
                // Reassigning the same page raises no PropertyChanged, so bindings see a change
                // only when a different page instance is assigned.
                if (_TotalHomeFrameContent != value)
                {
                    _TotalHomeFrameContent = value;
                    OnPropertyChanged("TotalHomeFrameContent");
                }
            }
        }

        /// <summary>
        /// Supplies the signed-in user, the settings JSON and the local image folder used by the
        /// Loaded handler; it is set only in the constructor.
        /// </summary>
        private MainWindowViewModel mainWindowViewModel;

        private HomePage_Total _homePage_Total;
        /// <summary>
        /// Used by the Loaded handler to look up the map image URL for the user number; each view
        /// model has its own instance.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();

        #region 페이지
        /// <summary>
        /// Page and view-model pairs kept so the Loaded handler and openSitePage_Total can reuse or
        /// replace them; each page's DataContext is set to its paired view model right after
        /// creation.
        /// </summary>
        internal SitePage_Total sitePageTotal;
        internal SitePageViewModel_Total sitePageViewModel_Total;
        internal MonitoringPage_Total monitoringPage_Total;
        internal MonitoringPageViewModel_Total monitoringPageViewModel_Total;
        #endregion

        // constructor
        public HomePageViewModel_Total(HomePage_Total homePage_Total, INavigationWindow _mainWindow, MainWindowViewModel _mainWindowViewModel)
        {
            // Kept so the Loaded handler can detach itself from this page when it finishes.
            this._homePage_Total = homePage_Total;

            this.mainWindowViewModel = _mainWindowViewModel;

            // Nothing is chosen in the constructor; the selection runs when the page raises
            // Loaded.
            this._homePage_Total.Loaded += new System.Windows.RoutedEventHandler(this.totalHomePage_Loaded);
        }

        /*****************
         * method
         * ****************/
        #region HomePage관련 method
        private async void totalHomePage_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The level decides the branch: 1 builds a site page, 2 builds a site-scope monitoring
            // page, and any other value builds a building-scope monitoring page.
            UserDataObject userData = this.mainWindowViewModel.user;
            if (userData.level == 1)
            {//정점레벨일 때
                // Level 1 always gets a freshly built site page; no cached instance is checked
                // here.
                this.sitePageTotal = new SitePage_Total();
                // The site page view model receives this instance as well as the main window view
                // model.
                this.sitePageViewModel_Total = new SitePageViewModel_Total(this.sitePageTotal, this.mainWindowViewModel, this);
                this.sitePageTotal.DataContext = this.sitePageViewModel_Total;
                this.TotalHomeFrameContent = this.sitePageTotal;
            }
            else if (userData.level == 2)
            {//지점레벨일 때
                // imgData stays null until one source succeeds; img stays null if decoding fails
                // and is then passed as null to the monitoring view model.
                byte[] imgData = null;
                ImageBrush img = null;

                // The client is disposed when the using block ends, which is after the page has
                // been assigned to the frame.
                using (HttpClient client = new HttpClient())
                {
                    try
                    {
                        // Any exception from the database lookup or the download, whether from a
                        // null result, a bad URL or a network error, is caught and sends control
                        // to the local-file fallback.
                        UserDataObject userMapData = await this.selectQuery_Postgre.GetUserMapDataAsync(userData.no);
                        imgData = await client.GetByteArrayAsync(userMapData.url);
                    }
                    catch
                    {
                        //로컬파일일 경우
                        Dictionary<string, object> local = (Dictionary<string, object>)this.mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local");

                        // The settings entry is keyed by the user's site number, so site 7 reads
                        // Local["SiteSetting_7"]; if the Local section or that key is missing,
                        // imgData stays null.
                        if (local != null && local.ContainsKey("SiteSetting_" + userData.site.ToString()))
                        {
                            Dictionary<string, object> siteMapJson = (Dictionary<string, object>)local["SiteSetting_" + userData.site.ToString()];

                            // LocalImgPath is read as a list of path segments, and its first
                            // element is treated as a drive letter.
                            if (siteMapJson.ContainsKey("LocalImgPath"))
                            {
                                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                                // On any other OS the builder stays empty, so the path check below
                                // fails and only the transparent fallback is left.
                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                {
                                    // A LocalImgPath value that is not a list also leaves the
                                    // builder empty.
                                    if (siteMapJson["LocalImgPath"] is List<object> localImgPathList)
                                    {
                                        int localImgPathListSize = localImgPathList.Count;
                                        for (int i = 0; i < localImgPathListSize; i++)
                                        {
                                            // The first segment becomes a drive prefix, middle
                                            // segments get a trailing backslash, and the last
                                            // segment gets none. So ["D", "maps", "site"] becomes
                                            // D:\maps\site. A one-element list ["D"] yields only
                                            // D:\, because index 0 never reaches the last-segment
                                            // branch.
                                            if (i == 0)
                                            {
                                                string driveLetter = Convert.ToString(localImgPathList[i]).Trim();
                                                // A blank first segment adds no drive prefix, but
                                                // later segments are still appended.
                                                if (driveLetter != null && !driveLetter.Equals(""))
                                                {
                                                    sb.Append(driveLetter).Append(":\\");
                                                }
                                            }
                                            else if (i == localImgPathListSize - 1)
                                            {
                                                sb.Append(localImgPathList[i]);
                                            }
                                            else
                                            {
                                                sb.Append(localImgPathList[i]).Append('\\');
                                            }
                                        }
                                    }
                                }

                                // LocalImgFile must be present too; LocalImgPath has already been
                                // checked above.
                                if (siteMapJson.ContainsKey("LocalImgPath") && siteMapJson.ContainsKey("LocalImgFile"))
                                {
                                    String localImgPath = sb.ToString();
                                    String localImgFile = Convert.ToString(siteMapJson["LocalImgFile"]);

                                    // An empty builder skips both file reads. This happens on a
                                    // non-Windows OS, with a non-list value or with an empty list.
                                    if (localImgPath != null && !localImgPath.Trim().Equals(""))
                                    {
                                        try
                                        {
                                            // The file name is appended directly to the joined
                                            // path. With segments ["D", "maps", "site"] and file
                                            // a.png, the read targets D:\maps\sitea.png, so any
                                            // separator has to come from the segments or from the
                                            // file name.
                                            imgData = System.IO.File.ReadAllBytes(localImgPath + localImgFile);
                                        }
                                        catch
                                        {
                                            imgData = null;
                                        }

                                        // Second attempt: the same file name inside the image
                                        // folder exposed by the local settings view model.
                                        if (imgData == null)
                                        {
                                            try
                                            {
                                                imgData = System.IO.File.ReadAllBytes(mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + "\\" + localImgFile);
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

                    // Last fallback, reached whenever neither the download nor either local read
                    // produced bytes.
                    if (imgData == null)
                    {
                        imgData = System.IO.File.ReadAllBytes(mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + "\\Transparent.png");
                    }

                    if (imgData != null)
                    {
                        try
                        {
                            BitmapImage bimgTemp = new BitmapImage();
                            bimgTemp.BeginInit();
                            // With OnLoad, EndInit reads the whole stream into the bitmap, so the
                            // MemoryStream is not needed afterwards.
                            bimgTemp.CacheOption = BitmapCacheOption.OnLoad;
                            bimgTemp.StreamSource = new System.IO.MemoryStream(imgData);
                            bimgTemp.EndInit();
                            bimgTemp.Freeze(); // UI 스레드에서 안전하게 사용하기 위해 Freeze
                            // The brush is created only after a 500 ms wait. Any decode failure in
                            // this block is swallowed, and img stays null.
                            await Task.Delay(500);
                            img = new ImageBrush(bimgTemp);

                        }
                        catch (Exception) { }
                    }

                    // The monitoring page is built once and reused on later runs until
                    // openSitePage_Total clears the field.
                    if (this.monitoringPage_Total == null)
                    {
                        this.monitoringPage_Total = new MonitoringPage_Total();
                        // Level 2 is shown at site scope: the site number, AreaLevel.Site and the
                        // site name go to the view model together with the brush.
                        this.monitoringPageViewModel_Total = new MonitoringPageViewModel_Total(this.mainWindowViewModel, this.monitoringPage_Total, userData.site, AreaLevel.Site, userData.site_name, img);
                        this.monitoringPage_Total.DataContext = this.monitoringPageViewModel_Total;
                    }

                    this.TotalHomeFrameContent = this.monitoringPage_Total;
                }


            }//지물레벨일 때
            else
            {
                // Any level other than 1 or 2 arrives here. It repeats the level 2 image lookup,
                // but the settings key is BuildingSetting_ plus the site number, not the building
                // number.
                byte[] imgData = null;
                ImageBrush img = null;

                using (HttpClient client = new HttpClient())
                {
                    try
                    {
                        UserDataObject userMapData = await this.selectQuery_Postgre.GetUserMapDataAsync(userData.no);
                        imgData = await client.GetByteArrayAsync(userMapData.url);
                    }
                    catch
                    {
                        //로컬파일일 경우
                        Dictionary<string, object> local = (Dictionary<string, object>)this.mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local");

                        // For example, site 7 reads Local["BuildingSetting_7"], even though the
                        // page is shown at building scope.
                        if (local != null && local.ContainsKey("BuildingSetting_" + userData.site.ToString()))
                        {
                            Dictionary<string, object> siteMapJson = (Dictionary<string, object>)local["BuildingSetting_" + userData.site.ToString()];

                            if (siteMapJson.ContainsKey("LocalImgPath"))
                            {
                                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                {
                                    if (siteMapJson["LocalImgPath"] is List<object> localImgPathList)
                                    {
                                        int localImgPathListSize = localImgPathList.Count;
                                        for (int i = 0; i < localImgPathListSize; i++)
                                        {
                                            if (i == 0)
                                            {
                                                string driveLetter = Convert.ToString(localImgPathList[i]).Trim();
                                                if (driveLetter != null && !driveLetter.Equals(""))
                                                {
                                                    sb.Append(driveLetter).Append(":\\");
                                                }
                                            }
                                            else if (i == localImgPathListSize - 1)
                                            {
                                                sb.Append(localImgPathList[i]);
                                            }
                                            else
                                            {
                                                sb.Append(localImgPathList[i]).Append('\\');
                                            }
                                        }
                                    }
                                }

                                if (siteMapJson.ContainsKey("LocalImgPath") && siteMapJson.ContainsKey("LocalImgFile"))
                                {
                                    String localImgPath = sb.ToString();
                                    String localImgFile = Convert.ToString(siteMapJson["LocalImgFile"]);

                                    if (localImgPath != null && !localImgPath.Trim().Equals(""))
                                    {
                                        try
                                        {
                                            imgData = System.IO.File.ReadAllBytes(localImgPath + localImgFile);
                                        }
                                        catch
                                        {
                                            imgData = null;
                                        }

                                        if (imgData == null)
                                        {
                                            try
                                            {
                                                imgData = System.IO.File.ReadAllBytes(mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + "\\" + localImgFile);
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

                    if (imgData == null)
                    {
                        imgData = System.IO.File.ReadAllBytes(mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + "\\Transparent.png");
                    }

                    if (imgData != null)
                    {
                        try
                        {
                            BitmapImage bimgTemp = new BitmapImage();
                            bimgTemp.BeginInit();
                            bimgTemp.CacheOption = BitmapCacheOption.OnLoad;
                            bimgTemp.StreamSource = new System.IO.MemoryStream(imgData);
                            bimgTemp.EndInit();
                            bimgTemp.Freeze(); // UI 스레드에서 안전하게 사용하기 위해 Freeze
                            await Task.Delay(500);
                            img = new ImageBrush(bimgTemp);

                        }
                        catch (Exception) { }
                    }

                    if (this.monitoringPage_Total == null)
                    {
                        this.monitoringPage_Total = new MonitoringPage_Total();
                        // Building scope: the building number, AreaLevel.Building and the building
                        // name go to the constructor. The site and building ids and names are then
                        // set as properties before the DataContext is assigned.
                        this.monitoringPageViewModel_Total = new MonitoringPageViewModel_Total(this.mainWindowViewModel, this.monitoringPage_Total, userData.building, AreaLevel.Building, userData.building_name, img);

                        // 감지기 정보 표시, 해제 버튼 땜에 site_id, building_id를 넘겨줌 일단..
                        this.monitoringPageViewModel_Total.site_id = userData.site;
                        this.monitoringPageViewModel_Total.building_id = userData.building;

                        // Both names are set so the view model holds the site label as well as the
                        // building label passed to its constructor.
                        this.monitoringPageViewModel_Total.SITE_NAME = userData.site_name;
                        this.monitoringPageViewModel_Total.BUILDING_NAME = userData.building_name;

                        this.monitoringPage_Total.DataContext = this.monitoringPageViewModel_Total;
                    }

                    this.TotalHomeFrameContent = this.monitoringPage_Total;
                }
            }

            // Removing with a new delegate works because delegates compare equal by target and
            // method. This line runs only after the awaited branch completes, so later Loaded
            // events do not repeat the selection.
            this._homePage_Total.Loaded -= new System.Windows.RoutedEventHandler(this.totalHomePage_Loaded);

        }

        /// <summary>
        /// Clearing the cached monitoring page makes any later run of a monitoring branch build a
        /// new page and view model instead of reusing the old one. The site page is always rebuilt
        /// here.
        /// </summary>
        internal void openSitePage_Total()
        {
            this.monitoringPage_Total = null;
            this.sitePageTotal = new SitePage_Total();
            this.sitePageViewModel_Total = new SitePageViewModel_Total(this.sitePageTotal, this.mainWindowViewModel, this);
            this.sitePageTotal.DataContext = this.sitePageViewModel_Total;
            this.TotalHomeFrameContent = this.sitePageTotal;
        }

        #endregion
    }
}
