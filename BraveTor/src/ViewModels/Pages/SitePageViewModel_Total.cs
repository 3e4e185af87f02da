/*
 * Backs a WPF page that lists sites with per-site device counts, filters them by name, opens
 * device-status lists and navigates to a monitoring page. Each time the page raises Loaded,
 * SiteDeviceDataInit fetches the sites from the query helper. The first call builds SITES and its
 * default collection view with FilterSites attached. Later calls merge the fetched rows into that
 * same collection. Typing in SiteSearch refreshes the view so the filter reruns, while a site
 * click loads that site's image from its URI or from local files and shows a monitoring page
 * inside the home page frame.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Runtime.Intrinsics.X86;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LiveChartsCore.Kernel;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages;
using Wpf.Ui.Controls;

namespace BraveTor.ViewModels.Pages
{
    internal class SitePageViewModel_Total : NotifyPropertyChanged
    {
        /// <summary>
        /// View this model serves; its Loaded event drives every data load.
        /// </summary>
        internal SitePage_Total sitePageTotal;
        /// <summary>
        /// Home page model that owns the frame content and the single monitoring page reused across
        /// site clicks.
        /// </summary>
        private HomePageViewModel_Total totalHomePageViewModel;

        private ICollectionView _sitesView;
        /// <summary>
        /// Default collection view over SITES; it stays null until the first load, which is why
        /// callers use ?. before Refresh.
        /// </summary>
        public ICollectionView SitesView
        {
            get => _sitesView;
            set
            {
                if (_sitesView != value)
                {
                    _sitesView = value;
                    OnPropertyChanged(nameof(SitesView));
                }
            }
        }

        /// <summary>
        /// Kept as one instance after the first load so the view built from it stays valid; later
        /// loads edit its contents in place.
        /// </summary>
        private ObservableCollection<SiteDataObject> _SITES = new ObservableCollection<SiteDataObject>();   // 전체 got
        public ObservableCollection<SiteDataObject> SITES
        {
            get => _SITES;
            set
            {
                if (_SITES != value)
                {
                    _SITES = value;
                    OnPropertyChanged(nameof(SITES));
                }
            }
        }

        /// <summary>
        /// Count of all loaded sites, set after each load; the search filter does not change it.
        /// </summary>
        private int _TOTAL_COUNT = 0;
        public int TOTAL_COUNT
        {
            get => _TOTAL_COUNT;
            set
            {
                if (_TOTAL_COUNT != value)
                {
                    _TOTAL_COUNT = value;
                    OnPropertyChanged(nameof(TOTAL_COUNT));
                }
            }
        }

        /* 검색 */
        private string _siteSearch = "";
        /// <summary>
        /// Search text read by FilterSites; a changed value refreshes the view so the filter
        /// reruns, and an unchanged value does nothing.
        /// </summary>
        public string SiteSearch
        {
            get => _siteSearch;
            set
            {
                if (_siteSearch != value)
                {
                    _siteSearch = value;
                    OnPropertyChanged(nameof(SiteSearch));
                    SitesView?.Refresh(); // 필터 갱신
                }
            }
        }

        /// <summary>
        /// SiteClickCommand receives the clicked SiteDataObject, and DeviceStatusCommand receives a
        /// parameter that is converted to a status option number.
        /// </summary>
        public ICommand SiteClickCommand { get; set; }
        public ICommand SearchResetCommand { get; }
        public ICommand DeviceStatusCommand { get; set; }

        public MainWindowViewModel mainWindowViewModel { get; }

        /// <summary>
        /// Chooses between building SITES from scratch and merging into the existing collection.
        /// </summary>
        private bool isFirst = true;
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        public SitePageViewModel_Total(SitePage_Total _sitePageTotal, MainWindowViewModel _mainWindowViewModel, HomePageViewModel_Total _totalHomePageViewModel)
        {
            // Loaded can fire more than once in WPF, for example when the page is shown again, so
            // each showing reloads the site data.
            _sitePageTotal.Loaded += totalSitePage_Loaded;
            sitePageTotal = _sitePageTotal;

            mainWindowViewModel = _mainWindowViewModel;
            totalHomePageViewModel = _totalHomePageViewModel;

            SiteClickCommand = new RelayCommand<SiteDataObject>(CmdSiteClick);
            SearchResetCommand = new RelayCommand(CmdSearchReset);
            DeviceStatusCommand = new RelayCommand<object>(CmdDeviceStatusList);

        }

        private void totalSitePage_Loaded(object sender, RoutedEventArgs e)
        {
            // The returned task is not awaited, so the handler returns while the query is still
            // running.
            SiteDeviceDataInit();
        }

        internal async Task SiteDeviceDataInit()
        {
            // A null query result is treated as an empty list; on a later load, that empties SITES
            // through the removal step.
            var SITES_QUERY = await selectQuery_Postgre.GetSiteStatusDataListAsync() ?? new ObservableCollection<SiteDataObject>();

            if (isFirst)
            {
                isFirst = false;
                SITES = new ObservableCollection<SiteDataObject>(SITES_QUERY);
                // GetDefaultView returns the view WPF shares for this collection, so the Filter
                // set here also applies to controls bound to SITES directly.
                SitesView = CollectionViewSource.GetDefaultView(SITES);
                SitesView.Filter = FilterSites;
            }
            else
            {
                // ✅ 1. SITES_QUERY -> Dictionary 변환
                var queryDict = SITES_QUERY.ToDictionary(x => x.id);
                // Both dictionaries are keyed by id, so a duplicate id in either list makes
                // ToDictionary throw. sitesDict is built before the removals and may still hold
                // removed sites, but those are never looked up, because their ids are absent from
                // the query.
                var sitesDict = SITES.ToDictionary(x => x.id);  // 기존 데이터도 Dictionary로 변환

                // ✅ 2. 기존 SITES에서 존재하지 않는 ID 삭제 (역순으로 삭제)
                for (int i = SITES.Count - 1; i >= 0; i--)
                {
                    // Walking backwards keeps the remaining indexes valid after RemoveAt; a
                    // forward loop would skip the item that shifts into the removed slot. Example:
                    // SITES ids [1,2,3] with query ids [2,4] remove 3, keep 2, then remove 1,
                    // leaving [2].
                    var site = SITES[i];
                    if (!queryDict.ContainsKey(site.id))
                    {
                        SITES.RemoveAt(i);
                    }
                }

                // ✅ 3. SITES_QUERY 데이터를 기반으로 업데이트 또는 추가
                foreach (var newSite in SITES_QUERY)
                {
                    // Existing objects are updated field by field rather than replaced, so the
                    // list keeps the same item references. Continuing the example, site 2 takes
                    // the new values and site 4 is appended, giving [2,4]; new rows go to the end,
                    // not into query order.
                    if (sitesDict.TryGetValue(newSite.id, out var existingSite)) // 기존 데이터가 있으면 업데이트
                    {
                        existingSite.name = newSite.name;
                        existingSite.uri = newSite.uri;
                        existingSite.str_uri = newSite.str_uri;
                        existingSite.oblalix_4in1_total = newSite.oblalix_4in1_total;
                        existingSite.oblalix_4in1_normal = newSite.oblalix_4in1_normal;
                        existingSite.oblalix_4in1_drop = newSite.oblalix_4in1_drop;
                        existingSite.oblalix_4in1_alarm = newSite.oblalix_4in1_alarm;
                        existingSite.oblalix_hybrid_total = newSite.oblalix_hybrid_total;
                        existingSite.oblalix_hybrid_normal = newSite.oblalix_hybrid_normal;
                        existingSite.oblalix_hybrid_drop = newSite.oblalix_hybrid_drop;
                        existingSite.oblalix_hybrid_alarm = newSite.oblalix_hybrid_alarm;
                        existingSite.asn403_total = newSite.asn403_total;
                        existingSite.asn403_normal = newSite.asn403_normal;
                        existingSite.asn403_drop = newSite.asn403_drop;
                        existingSite.asn403_alarm = newSite.asn403_alarm;
                    }
                    else // 새로운 데이터 추가
                    {
                        SITES.Add(newSite);
                    }
                }
            }
            TOTAL_COUNT = SITES.Count;
            // Refresh reapplies the filter so added sites and changed names are matched against
            // the current search.
            SitesView?.Refresh();
        }

        private bool FilterSites(object obj)
        {
            // Items that are not sites are hidden.
            if (obj is SiteDataObject site)
            {
                if (string.IsNullOrWhiteSpace(SiteSearch))
                    return true; // 검색어가 없으면 전체 표시

                // Case-insensitive substring match on the name: the search "park" shows a site
                // named "Central Park". A site with a null name is hidden whenever the search is
                // not blank, while a blank or whitespace-only search shows every site.
                return site.name?.ToLower().Contains(SiteSearch.ToLower()) == true;
            }
            return false;
        }

        private async void CmdSearchReset()
        {
            // The SiteSearch setter refreshes the view; if the text is already empty, nothing
            // happens.
            SiteSearch = "";
        }

        private void CmdDeviceStatusList(object para)
        {
            // Convert.ToInt32 turns a null parameter into 0 and throws FormatException on
            // non-numeric text. Values 1-4 open the first device type, 5-8 the second and 13-16
            // the third, each in the order Total, Normal, Drop, Alarm; 0, 9-12 and any other
            // number do nothing.
            int DeviceStatusOption = Convert.ToInt32(para);
            if (DeviceStatusOption == 1) // 4in1 Total
            {
                mainWindowViewModel.openDeviceListWindow("Oblalix 4-in-1", "Total");
            }
            else if (DeviceStatusOption == 2) // 4in1 Normal
            {
                mainWindowViewModel.openDeviceListWindow("Oblalix 4-in-1", "Normal");
            }
            else if (DeviceStatusOption == 3) // 4in1 Drop
            {
                mainWindowViewModel.openDeviceListWindow("Oblalix 4-in-1", "Drop");
            }
            else if (DeviceStatusOption == 4) // 4in1 Alarm
            {
                mainWindowViewModel.openDeviceListWindow("Oblalix 4-in-1", "Alarm");
            }
            else if (DeviceStatusOption == 5) // Hybrid Total
            {
                mainWindowViewModel.openDeviceListWindow("Oblalix Hybrid", "Total");
            }
            else if (DeviceStatusOption == 6) // Hybrid Normal
            {
                mainWindowViewModel.openDeviceListWindow("Oblalix Hybrid", "Normal");
            }
            else if (DeviceStatusOption == 7) // Hybrid Drop
            {
                mainWindowViewModel.openDeviceListWindow("Oblalix Hybrid", "Drop");
            }
            else if (DeviceStatusOption == 8) // Hybrid Alarm
            {
                mainWindowViewModel.openDeviceListWindow("Oblalix Hybrid", "Alarm");
            }
            else if (DeviceStatusOption == 13) // ASN403 Total
            {
                mainWindowViewModel.openDeviceListWindow("소방 열선/압력", "Total");
            }
            else if (DeviceStatusOption == 14) // ASN403 Normal
            {
                mainWindowViewModel.openDeviceListWindow("소방 열선/압력", "Normal");
            }
            else if (DeviceStatusOption == 15) // ASN403 Drop
            {
                mainWindowViewModel.openDeviceListWindow("소방 열선/압력", "Drop");
            }
            else if (DeviceStatusOption == 16) // ASN403 Alarm
            {
                mainWindowViewModel.openDeviceListWindow("소방 열선/압력", "Alarm");
            }
        }

        private async void CmdSiteClick(SiteDataObject site)
        {
            // A null parameter makes the click do nothing.
            if (site != null)
            {
                byte[]? imgData = null;
                ImageBrush? img = null;
                HttpClient httpClient = new HttpClient();
                try
                {
                    // Any failure of the download, including a missing or malformed URI, falls
                    // through to the local-file search below.
                    imgData = await httpClient.GetByteArrayAsync(site.uri);
                }
                catch
                {
                    // Local image settings are found under the key "SiteSetting_" plus the site
                    // id, inside the Local section of the settings.
                    var localSetting = (Dictionary<string, object>)mainWindowViewModel.setting_json.GetOrCreateNestedValue("Local");
                    if (localSetting is not null)
                    {
                        if (localSetting.ContainsKey("SiteSetting_" + site.id.ToString()))
                        {
                            Dictionary<string, object> row = (Dictionary<string, object>)localSetting["SiteSetting_" + site.id.ToString()];
                            if (row.ContainsKey("LocalImgPath"))
                            {
                                StringBuilder imgPath_SB = new StringBuilder();
                                // The folder path is built only on Windows; elsewhere it stays
                                // empty, the local reads are skipped and the transparent fallback
                                // is used.
                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                {
                                    var paths = row["LocalImgPath"] as List<object>;
                                    if (paths is not null)
                                    {
                                        // The first list element is treated as a drive letter and
                                        // the rest as folder names. Example: ["D","img","sites"]
                                        // builds "D:\img\sites", with a separator after each
                                        // middle folder but none after the last. A one-element
                                        // list gives just "D:\", and a blank first element drops
                                        // the drive prefix.
                                        int count = paths.Count;
                                        for (int i = 0; i < count; i++)
                                        {
                                            if (i == 0)
                                            {
                                                string? driveLetter = Convert.ToString(paths[i])?.Trim();
                                                if (driveLetter != null && !driveLetter.Equals(""))
                                                {
                                                    imgPath_SB.Append(driveLetter).Append(":\\");
                                                }
                                            }
                                            else if (i == count - 1)
                                            {
                                                imgPath_SB.Append(paths[i]);
                                            }
                                            else
                                            {
                                                imgPath_SB.Append(paths[i]).Append('\\');
                                            }
                                        }
                                    }
                                }

                                // Both the folder list and the file name must be present before
                                // any file read is tried.
                                if (row.ContainsKey("LocalImgPath") && row.ContainsKey("LocalImgFile"))
                                {
                                    string? path = imgPath_SB.ToString();
                                    string? imgName = Convert.ToString(row["LocalImgFile"]);
                                    if (path != null && !path.Trim().Equals(""))
                                    {
                                        try
                                        {
                                            // The first attempt reads the file name appended
                                            // directly to the built path.
                                            imgData = File.ReadAllBytes(path + imgName);
                                        }
                                        catch
                                        {
                                            imgData = null;
                                        }

                                        // If that read failed, the same file name is tried in the
                                        // IMAGE_PATH folder of the local settings page.
                                        if (imgData == null)
                                        {
                                            try
                                            {
                                                imgData = File.ReadAllBytes(mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH + "\\" + imgName);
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
                }

                if (imgData == null)
                {
                    // Last fallback, a transparent image from IMAGE_PATH; unlike the reads above,
                    // a failure here is not caught in this method.
                    imgData = File.ReadAllBytes(mainWindowViewModel.settingPageViewModel_Local.IMAGE_PATH+"\\Transparent.png");
                }

                if (imgData != null)
                {
                    try
                    {
                        // The bytes are decoded through a MemoryStream; if decoding throws, img
                        // stays null and the monitoring page receives no brush.
                        BitmapImage bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource = new MemoryStream(imgData);
                        bitmapImage.EndInit();

                        img = new ImageBrush (bitmapImage);
                        // UniformToFill scales the image to cover the whole brush area and crops
                        // whatever overflows.
                        img.Stretch = Stretch.UniformToFill;
                    }
                    catch (Exception ex)
                    {
                    }
                }

                // The monitoring page is created only on the first click. Later clicks reuse it as
                // is, so this site's id, name and image are not passed to an existing page.
                if (totalHomePageViewModel.monitoringPage_Total == null) // new Create
                {
                    totalHomePageViewModel.monitoringPage_Total = new MonitoringPage_Total();
                    totalHomePageViewModel.monitoringPageViewModel_Total = new MonitoringPageViewModel_Total(
                    mainWindowViewModel,
                    totalHomePageViewModel.monitoringPage_Total,
                    site.id,
                    AreaLevel.Site,
                    site.name,
                    img
                    );
                    // Setting the DataContext binds the new page to its view model.
                    totalHomePageViewModel.monitoringPage_Total.DataContext = totalHomePageViewModel.monitoringPageViewModel_Total;
                }

                // Assigning the frame content is what navigates the home page to the monitoring
                // page.
                totalHomePageViewModel.TotalHomeFrameContent = totalHomePageViewModel.monitoringPage_Total; // nav
            }
        }
    }
}
