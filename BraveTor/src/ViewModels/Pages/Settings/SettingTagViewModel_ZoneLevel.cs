/*
 * Backs the settings page that defines zone levels: named groups of sites, buildings, floors and
 * areas stored in PostgreSQL. When the page loads, it clears the form, builds a checkbox tree
 * under one root from site, building, floor and area queries, and loads the list of zone levels.
 * Picking a level fills the name and creator fields and re-checks the tree from that level's saved
 * rows, and clicking tree nodes toggles their checks. Saving turns the checked nodes into INSERT
 * statements keyed by the level name, updates or inserts the level, and reloads the list. Deleting
 * removes the level and its rows.
 */
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Pages.Settings;
using BraveTor.Views.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BraveTor.ViewModels.Pages.Settings
{
    /// <summary>
    /// Page state lives in change-notifying properties for the view to bind to. The tree in Nodes
    /// is the only input that decides which rows a save writes.
    /// </summary>
    public class SettingTagViewModel_ZoneLevel : NotifyPropertyChanged
    {
        #region Properties
        private ObservableCollection<TreeNode<object>> _Nodes;
        /// <summary>
        /// Holds a single root whose children are sites, then buildings, floors and areas. Each
        /// node's No is the database id, and IsChecked marks whether that place belongs to the zone
        /// level being edited.
        /// </summary>
        public ObservableCollection<TreeNode<object>> Nodes // 트리뷰
        {
            get { return _Nodes; }
            set
            {
                _Nodes = value;
                OnPropertyChanged("Nodes");
            }
        }

        private ObservableCollection<TagZoneLevelDataObject> _ZONE_LEVEL;
        /// <summary>
        /// Replaced as a whole by getZoneLevel after every load, save and delete, rather than
        /// edited item by item.
        /// </summary>
        public ObservableCollection<TagZoneLevelDataObject> ZONE_LEVEL
        {
            get { return _ZONE_LEVEL; }
            set
            {
                _ZONE_LEVEL = value;
                OnPropertyChanged("ZONE_LEVEL");
            }
        }

        private TagZoneLevelDataObject _SelectedZoneLevel;
        /// <summary>
        /// Null means no existing level is chosen. CmdZoneLevelChanged returns early and
        /// CmdZoneLevelDelete shows an error in that case.
        /// </summary>
        public TagZoneLevelDataObject SelectedZoneLevel
        {
            get
            {
                return _SelectedZoneLevel;
            }
            set
            {
                _SelectedZoneLevel = value;
                OnPropertyChanged("SelectedZoneLevel");
            }
        }

        private string _NAME;
        /// <summary>
        /// The level name typed or loaded into the form. It also keys the subselects in
        /// getZoneLevelInfoQuery and the reselection in getZoneLevel.
        /// </summary>
        public string NAME
        {
            get
            {
                return _NAME;
            }
            set
            {
                _NAME = value;
                OnPropertyChanged("NAME");
            }
        }

        private string _CREATE_DATE;
        public string CREATE_DATE
        {
            get
            {
                return _CREATE_DATE;
            }
            set
            {
                _CREATE_DATE = value;
                OnPropertyChanged("CREATE_DATE");
            }
        }

        private string _CREATE_USER;
        /// <summary>
        /// Also decides the save path: an empty string means CmdZoneLevelSave inserts a new level,
        /// and any other value means it updates SelectedZoneLevel.
        /// </summary>
        public string CREATE_USER
        {
            get
            {
                return _CREATE_USER;
            }
            set
            {
                _CREATE_USER = value;
                OnPropertyChanged("CREATE_USER");
            }
        }

        private bool _EnableAreaName;
        /// <summary>
        /// Set to true whenever the form is cleared by initPageTextBox; nothing else in this class
        /// changes it.
        /// </summary>
        public bool EnableAreaName
        {
            get { return _EnableAreaName; }
            set
            {
                _EnableAreaName = value;
                OnPropertyChanged("EnableAreaName");
            }
        }

        /// <summary>
        /// Supplies the signed-in user (id for ownership columns, level and site for filtering
        /// sites) and FramePage for navigation.
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;
        #endregion
        #region 페이지
        /// <summary>
        /// The page whose Loaded event starts all data loading for this view model.
        /// </summary>
        private SettingTag_ZoneLevel _settingTag_ZoneLevel;
        #endregion
        #region 사용 패키지
        // select query
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        // update query
        private UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
        // insert query
        private InsertQuery_Postgre insertQuery_Postgre = new InsertQuery_Postgre();
        // delete query
        private DeleteQuery_Postgre deleteQuery_Postgre = new DeleteQuery_Postgre();
        #endregion
        #region Command
        public ICommand NavigationPageCommand { get; set; } // 페이지 네비게이션 커맨드
        public ICommand SelectedItemChangedCommand { get; set; } // 트리뷰 아이템 커맨드
        public ICommand ZoneLevelChangedCommand { get; set; } // 구역 등급 변경 커맨드
        public ICommand ZoneLevelCreateCommand { get; set; } // 구역 등급 생성 커맨드
        public ICommand ZoneLevelSaveCommand { get; set; } // 구역 등급 저장 커맨드
        public ICommand ZoneLevelDeleteCommand { get; set; } // 구역 등급 삭제 커맨드

        public ICommand ShowExcelUploadWindowCommand { get; set; } // 엑셀 업로드 커맨드
        #endregion
        #region Construct
        /// <summary>
        /// Only stores its two arguments, wires the commands and subscribes to Loaded. No database
        /// work happens until the page is shown.
        /// </summary>
        public SettingTagViewModel_ZoneLevel(MainWindowViewModel mainWindowViewModel, SettingTag_ZoneLevel settingTag_ZoneLevel)
        {
            _mainWindowViewModel = mainWindowViewModel;

            #region 페이지 변수 선언
            _settingTag_ZoneLevel = settingTag_ZoneLevel;
            #endregion
            #region Command
            NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand); // 페이지 네비게이션 커맨드
            SelectedItemChangedCommand = new RelayCommand<TreeView, RoutedPropertyChangedEventArgs<object>>(SelectedItemChanged); // 트리뷰 아이템 커맨드
            ZoneLevelChangedCommand = new RelayCommand(CmdZoneLevelChanged); // 구역 등급 변경 커맨드
            ZoneLevelCreateCommand = new RelayCommand(CmdZoneLevelCreate); // 구역 등급 생성 커맨드
            ZoneLevelSaveCommand = new RelayCommand(CmdZoneLevelSave); // 구역 등급 저장 커맨드
            ZoneLevelDeleteCommand = new RelayCommand(CmdZoneLevelDelete); // 구역 등급 삭제 커맨드
            #endregion
            // Loaded can be raised again each time the page is shown, so the form, tree and list
            // are rebuilt on every visit.
            _settingTag_ZoneLevel.Loaded += _settingTag_ZoneLevel_Loaded;
        }
        private void _settingTag_ZoneLevel_Loaded(object sender, RoutedEventArgs e)
        {
            // The form is cleared first so that getZoneLevel, matching by NAME, starts from an
            // empty name. TreeNodeInit and getZoneLevel are async void and not awaited, so the
            // level list may arrive before the tree is built.
            initPageTextBox();
            TreeNodeInit();
            getZoneLevel();
        }
        #endregion
        #region 커맨드 함수
        //===================================================================================================
        // treeview
        private async void SelectedItemChanged(TreeView treeView, RoutedPropertyChangedEventArgs<object> e)
        {
            // The cast yields null for anything that is not a TreeNode<object>, including a
            // cleared selection, and then nothing happens.
            TreeNode<object> selectedItem = e.NewValue as TreeNode<object>;
            if (selectedItem != null)
            {
                // A click toggles the node. An unchecked node becomes checked only if it is
                // top-level or its parent is already checked, so a building cannot be checked
                // under an unchecked site.
                if (selectedItem.IsChecked == false)
                {
                    if (selectedItem.Parent != null)
                    {
                        // With a parent that is not checked, the click is ignored and the node
                        // stays unchecked.
                        if (selectedItem.Parent.IsChecked == true)
                        {
                            selectedItem.IsChecked = true;
                        }
                    }
                    else
                    {
                        selectedItem.IsChecked = true;
                    }
                }
                else
                {
                    // Unchecking clears the node and four levels of descendants with nested loops.
                    // That is enough for root, site, building, floor and area, but anything deeper
                    // would keep its check.
                    selectedItem.IsChecked = false;
                    for (int i = 0; i < selectedItem.Children.Count; i++)
                    {
                        selectedItem.Children[i].IsChecked = false;
                        if (selectedItem.Children[i].Children.Count > 0)
                        {
                            for (int j = 0; j < selectedItem.Children[i].Children.Count; j++)
                            {
                                selectedItem.Children[i].Children[j].IsChecked = false;
                                if (selectedItem.Children[i].Children[j].Children.Count > 0)
                                {
                                    for (int k = 0; k < selectedItem.Children[i].Children[j].Children.Count; k++)
                                    {
                                        selectedItem.Children[i].Children[j].Children[k].IsChecked = false;
                                        if (selectedItem.Children[i].Children[j].Children[k].Children.Count > 0)
                                        {
                                            for (int m = 0; m < selectedItem.Children[i].Children[j].Children[k].Children.Count; m++)
                                            {
                                                selectedItem.Children[i].Children[j].Children[k].Children[m].IsChecked = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Resets the node's selection flag after the toggle, so the node does not stay
                // selected.
                selectedItem.IsSelected = false;
            }
        }
        // Nav
        private void CmdNavigateCommand(object para)
        {
            // The command parameter is converted to an int and compared with the NavigationFlag
            // values. Only Back is handled, returning to the main settings page. A non-numeric
            // parameter makes Convert.ToInt32 throw.
            int flag = Convert.ToInt32(para);
            if (flag == (int)Enums.NavigationFlag.Back)
            {
                _mainWindowViewModel.FramePage = _mainWindowViewModel.settingsPage;
            }
        }
        // 구역 등급 선택 변경 되었을때 >> 트리뷰 체크 상태 갱신
        private async void CmdZoneLevelChanged()
        {
            // The tree is cleared before the early return, so choosing nothing still leaves no
            // stale checks from the previous level.
            allTreeViewItemFalse();
            if (SelectedZoneLevel == null) return;
            NAME = SelectedZoneLevel.zone_level_name;
            CREATE_DATE = SelectedZoneLevel.create_date;
            CREATE_USER = SelectedZoneLevel.create_user;
            // Loads the saved place rows of the chosen level. Each row is the inverse of one
            // INSERT produced by getZoneLevelInfoQuery.
            List<TagZoneLevelInfoDataObject> zoneLevelInfoDataObjects = await selectQuery_Postgre.GetZoneLevelInfoDataListAsync(SelectedZoneLevel.id);
            if (zoneLevelInfoDataObjects != null)
            {
                for (int i = 0; i < zoneLevelInfoDataObjects.Count; i++)
                {
                    // The row's depth is read from which ids are empty strings. If building, floor
                    // and area are all empty, the row names a site, and the site child whose No
                    // equals the parsed site_id is checked.
                    if (zoneLevelInfoDataObjects[i].building_id == "" && zoneLevelInfoDataObjects[i].floor_id == "" && zoneLevelInfoDataObjects[i].area_id == "")
                    {
                        if (Nodes != null && Nodes.Count > 0)
                        {
                            for (int j = 0; j < Nodes.Count; j++)
                            {
                                for (int q = 0; q < Nodes[j].Children.Count; q++)
                                {
                                    // The break leaves only the innermost loop. Site ids are
                                    // parsed with Convert.ToInt32, so a non-numeric id throws.
                                    if (Nodes[j].Children[q].No == Convert.ToInt32(zoneLevelInfoDataObjects[i].site_id))
                                    {
                                        Nodes[j].Children[q].IsChecked = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if (zoneLevelInfoDataObjects[i].floor_id == "" && zoneLevelInfoDataObjects[i].area_id == "")
                    {
                        // Building rows have an empty floor and area: the path site_id, then
                        // building_id, is followed, and only the building node is checked.
                        if (Nodes != null && Nodes.Count > 0)
                        {
                            for (int j = 0; j < Nodes.Count; j++)
                            {
                                for (int q = 0; q < Nodes[j].Children.Count; q++)
                                {
                                    if (Nodes[j].Children[q].No == Convert.ToInt32(zoneLevelInfoDataObjects[i].site_id))
                                    {
                                        for (int w = 0; w < Nodes[j].Children[q].Children.Count; w++)
                                        {
                                            if (Nodes[j].Children[q].Children[w].No == Convert.ToInt32(zoneLevelInfoDataObjects[i].building_id))
                                            {
                                                Nodes[j].Children[q].Children[w].IsChecked = true;
                                                break;
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                    else if (zoneLevelInfoDataObjects[i].area_id == "")
                    {
                        // Floor rows have only area_id empty. The walk goes site, then building,
                        // then floor, and checks the floor node.
                        if (Nodes != null && Nodes.Count > 0)
                        {
                            for (int j = 0; j < Nodes.Count; j++)
                            {
                                for (int q = 0; q < Nodes[j].Children.Count; q++)
                                {
                                    if (Nodes[j].Children[q].No == Convert.ToInt32(zoneLevelInfoDataObjects[i].site_id))
                                    {
                                        for (int w = 0; w < Nodes[j].Children[q].Children.Count; w++)
                                        {
                                            if (Nodes[j].Children[q].Children[w].No == Convert.ToInt32(zoneLevelInfoDataObjects[i].building_id))
                                            {
                                                for (int e = 0; e < Nodes[j].Children[q].Children[w].Children.Count; e++)
                                                {
                                                    if (Nodes[j].Children[q].Children[w].Children[e].No == Convert.ToInt32(zoneLevelInfoDataObjects[i].floor_id))
                                                    {
                                                        Nodes[j].Children[q].Children[w].Children[e].IsChecked = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                
                            }
                        }
                    }
                    else
                    {
                        // Rows with all ids filled name an area, and the walk goes one level
                        // deeper. Each step needs a matching No, so a row whose site, building or
                        // floor is no longer in the tree checks nothing.
                        if (Nodes != null && Nodes.Count > 0)
                        {
                            for (int j = 0; j < Nodes.Count; j++)
                            {
                                for (int q = 0; q < Nodes[j].Children.Count; q++)
                                {
                                    if (Nodes[j].Children[q].No == Convert.ToInt32(zoneLevelInfoDataObjects[i].site_id))
                                    {
                                        for (int w = 0; w < Nodes[j].Children[q].Children.Count; w++)
                                        {
                                            if (Nodes[j].Children[q].Children[w].No == Convert.ToInt32(zoneLevelInfoDataObjects[i].building_id))
                                            {
                                                for (int e = 0; e < Nodes[j].Children[q].Children[w].Children.Count; e++)
                                                {
                                                    if (Nodes[j].Children[q].Children[w].Children[e].No == Convert.ToInt32(zoneLevelInfoDataObjects[i].floor_id))
                                                    {
                                                        for (int r = 0; r < Nodes[j].Children[q].Children[w].Children[e].Children.Count; r++)
                                                        {
                                                            // For example, a row with site "3", building "7",
                                                            // floor "12" and area "40" checks the area node with
                                                            // No 40 under floor 12, building 7 and site 3.
                                                            if (Nodes[j].Children[q].Children[w].Children[e].Children[r].No == Convert.ToInt32(zoneLevelInfoDataObjects[i].area_id))
                                                            {
                                                                Nodes[j].Children[q].Children[w].Children[e].Children[r].IsChecked = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        // 구역 등급 생성 변경 버튼 클릭
        private void CmdZoneLevelCreate()
        {
            // Clears the form and the tree and drops the selection. With CREATE_USER now empty,
            // the next save takes the insert path.
            initPageTextBox();
            allTreeViewItemFalse();
            SelectedZoneLevel = null;
        }
        // 구역 등급 저장 버튼 클릭
        private async void CmdZoneLevelSave()
        {
            // Nothing is validated or written unless the user confirms the dialog.
            MessageBoxYesNoWindow messageBoxYesNoWindow = new MessageBoxYesNoWindow("", "구역 등급을 저장하시겠습니까?", "");
            bool? result = messageBoxYesNoWindow.ShowDialog();
            if (result == true)
            {
                // An empty name is rejected because every info row finds its level through a
                // subselect on the name.
                if (NAME == "")
                {
                    new MessageBoxWindow("실패", "구역등급명을 입력해주세요.", "").ShowDialog();
                    return;
                }
                // An empty query means no site under the root is checked. That case falls through
                // to the "no zone selected" error below.
                string query = getZoneLevelInfoQuery();
                if (query != "")
                {
                    // A non-empty CREATE_USER was filled from an existing level in
                    // CmdZoneLevelChanged, so this branch edits SelectedZoneLevel.
                    if (CREATE_USER != "")
                    {
                        // The rename must run before the info inserts, because their subselects
                        // look the level up by its new name. The update must report exactly one
                        // row changed.
                        if (await updateQuery_Postgre.UpdateTagZoneLevelDataAsync(SelectedZoneLevel.id, NAME, _mainWindowViewModel.user.id) == 1)
                        {
                            // The old rows are removed first, so the level ends up with exactly
                            // the checked set. At least one row must be deleted or the save stops
                            // here with a failure message.
                            if (await deleteQuery_Postgre.DelTagZoneLevelInfoAsync(SelectedZoneLevel.id) >= 1)
                            {
                                // Runs the whole batch of statements from getZoneLevelInfoQuery in
                                // one call. Success needs at least one affected row.
                                if (await insertQuery_Postgre.InsertZoneLevelInfoDataAsync(query) >= 1)
                                {
                                    new MessageBoxWindow("성공", "구역 등급이 저장되었습니다.", "").ShowDialog();
                                    // Reloads the list and reselects the level whose name equals
                                    // NAME, which is the name just saved.
                                    getZoneLevel();
                                }
                                else
                                {
                                    new MessageBoxWindow("실패", "구역 등급 저장에 실패했습니다.", "").ShowDialog();
                                }
                            }
                            else
                            {
                                new MessageBoxWindow("실패", "구역 등급 저장에 실패했습니다.", "").ShowDialog();
                            }
                        }
                        else
                        {
                            new MessageBoxWindow("실패", "구역 등급 저장에 실패했습니다.", "").ShowDialog();
                        }
                    }
                    else
                    {
                        // Creates the level row first, so the subselects in the following batch
                        // can find it by name.
                        if (await insertQuery_Postgre.InsertZoneLevelDataAsync(NAME, _mainWindowViewModel.user.id) == 1)
                        {
                            if (await insertQuery_Postgre.InsertZoneLevelInfoDataAsync(query) >= 1)
                            {
                                new MessageBoxWindow("성공", "구역 등급이 저장되었습니다.", "").ShowDialog();
                                getZoneLevel();
                            }
                            else
                            {
                                new MessageBoxWindow("실패", "구역 등급 저장에 실패했습니다.", "").ShowDialog();
                            }
                        }
                        else
                        {
                            new MessageBoxWindow("실패", "구역 등급 저장에 실패했습니다.", "").ShowDialog();
                        }
                    }

                }
                else
                {
                    // Shown when the tree has no checked site, whether the level is new or
                    // existing.
                    new MessageBoxWindow("에러", "선택된 구역이 존재하지 않습니다.", "구역을 선택해주세요.").ShowDialog();
                }
            }
        }
        // 구역 등급 삭제
        private async void CmdZoneLevelDelete()
        {
            // Deletion only runs after the user confirms.
            MessageBoxYesNoWindow messageBoxYesNoWindow = new MessageBoxYesNoWindow("", "구역 등급을 삭제하시겠습니까?", "");
            bool? result = messageBoxYesNoWindow.ShowDialog();
            if (result == true)
            {
                if (SelectedZoneLevel != null)
                {
                    // Deletes the level row first and expects exactly one row removed; any other
                    // count shows the failure message.
                    if (await deleteQuery_Postgre.DelTagZoneLevelAsync(SelectedZoneLevel.id) == 1)
                    {
                        // Then deletes its place rows. The success message and reload appear only
                        // when at least one such row was removed.
                        if (await deleteQuery_Postgre.DelTagZoneLevelInfoAsync(SelectedZoneLevel.id) >= 1)
                        {
                            new MessageBoxWindow("성공", "구역 등급이 삭제되었습니다.", "").ShowDialog();
                            getZoneLevel();
                            // Clears the form after starting the reload. Because getZoneLevel is
                            // not awaited, its name-based reselection can see either the old or
                            // the cleared name.
                            initPageTextBox();
                        }
                    }
                    else
                    {
                        new MessageBoxWindow("실패", "구역 등급 삭제에 실패했습니다.", "").ShowDialog();
                    }
                }
                else
                {
                    new MessageBoxWindow("에러", "선택된 구역이 존재하지 않습니다.", "구역을 선택해주세요.").ShowDialog();
                }
            }
        }
        #endregion
        #region 함수
        //===================================================================================================
        #region 트리뷰
        internal async void TreeNodeInit()
        {
            // Replaces Nodes with a fresh collection holding one root, so earlier checks and
            // children are discarded before the queries run.
            TreeNode<object> rootNode = new TreeNode<object>("Root", null, 0, true);
            Nodes = new ObservableCollection<TreeNode<object>> { rootNode };
            List<SiteDataObject> siteDataObjects = null;
            // Users with level 1 see every site; all others see only the site stored on their user
            // record.
            if (_mainWindowViewModel.user.level == 1)
            {
                siteDataObjects = await selectQuery_Postgre.GetSiteDataListAsync();
            }
            else
            {
                siteDataObjects = await selectQuery_Postgre.GetSiteDataListAsync(_mainWindowViewModel.user.site);
            }
            int count = Nodes.Count;
            // Leaves rootNode as the last non-null entry of Nodes. Here that is the root just
            // created.
            for (int i = 0; i < count; i++)
            {
                if (Nodes[i] != null)
                {
                    rootNode = Nodes[i];
                }
            }
            if (rootNode != null)
            {
                foreach (var siteDataObject in siteDataObjects)
                {
                    // Looks up an existing child by database id before adding one, so the same id
                    // is never added twice under one parent. A reused site has its check cleared.
                    var siteNode = rootNode.Children.FirstOrDefault(node => node.No == siteDataObject.id);
                    if (siteNode != null)
                    {
                        siteNode.Name = siteDataObject.name;
                        siteNode.Data = siteDataObject;
                        siteNode.IsChecked = false;
                    }
                    else
                    {
                        siteNode = new TreeNode<object>($"{siteDataObject.name}", siteDataObject, siteDataObject.id, false);
                        rootNode.AddChild(siteNode);
                    }
                    
                    // Buildings, floors and areas are fetched with one awaited query per parent,
                    // one after another. The load time grows with the number of sites, buildings
                    // and floors.
                    List<BuildingDataObject> buildingDataObjects = await selectQuery_Postgre.GetBuildingDataListAsync(siteDataObject.id);
                    int build = 0;
                    foreach (var buildingDataObject in buildingDataObjects)
                    {
                        var buildingNode = siteNode.Children.FirstOrDefault(node => node.No == buildingDataObject.id);
                        if (buildingNode != null)
                        {
                            buildingNode.Name = buildingDataObject.name;
                            buildingNode.Data = buildingDataObject;
                        }
                        else
                        {
                            buildingNode = new TreeNode<object>($"{buildingDataObject.name}", buildingDataObject, buildingDataObject.id, false);
                            siteNode.AddChild(buildingNode);
                        }
                        
                        // Floors are queried with both building and site ids, and areas below with
                        // floor, building and site ids. Each child is tied to the full path of its
                        // parent.
                        List<FloorDataObject> floorDataObjects = await selectQuery_Postgre.GetFloorDataListAsync(buildingDataObject.id, siteDataObject.id);
                        int floor = 0;
                        foreach (var floorDataObject in floorDataObjects)
                        {                            
                            var floorNode = buildingNode.Children.FirstOrDefault(node => node.No == floorDataObject.id);
                            if (floorNode != null)
                            {
                                floorNode.Name = floorDataObject.name;
                                floorNode.Data = floorDataObject;
                            }
                            else
                            {
                                floorNode = new TreeNode<object>($"{floorDataObject.name}", floorDataObject, floorDataObject.id, false);
                                buildingNode.AddChild(floorNode);
                            }
                            
                            List<TagAreaDataObject> zoneDataObjects = await selectQuery_Postgre.GetZoneDataListAsync(floorDataObject.id, buildingDataObject.id, siteDataObject.id);
                            int zone = 0;                                
                            foreach (var zoneDataObject in zoneDataObjects)
                            {
                                var zoneNode = floorNode.Children.FirstOrDefault(node => node.No == zoneDataObject.id);
                                if (zoneNode != null)
                                {
                                    zoneNode.Name = zoneDataObject.name;
                                    zoneNode.Data = zoneDataObject;
                                }
                                else
                                {
                                    zoneNode = new TreeNode<object>($"{zoneDataObject.name}", zoneDataObject, zoneDataObject.id, false);
                                    floorNode.AddChild(zoneNode);
                                }

                                zone++;
                            }
                            floor++;
                        }
                        build++;
                    }
                }
            }
            // Raised again after filling, because children were added to nodes inside a collection
            // that was already assigned and announced.
            OnPropertyChanged("Nodes");
        }
        #endregion
        #region 구역 등급 설정
        internal async void getZoneLevel()
        {
            // Replaces the whole list with a fresh query result.
            ZONE_LEVEL = await selectQuery_Postgre.GetZoneLevelDataListAsync();
            // Reselects by name. SingleOrDefault returns null when no level has that name and
            // throws if two levels share it, so level names must be unique.
            SelectedZoneLevel = ZONE_LEVEL.SingleOrDefault(i => i.zone_level_name == NAME);
        }
        #endregion
        #region 초기화 및 기타 함수
        /// <summary>
        /// Empties the three text fields, so CREATE_USER also marks the form as a new level.
        /// </summary>
        private void initPageTextBox()
        {
            NAME = "";
            CREATE_DATE = "";
            CREATE_USER = "";
            EnableAreaName = true;
        }

        /// <summary>
        /// Top-level nodes are set checked, not cleared, and up to four levels below them are
        /// unchecked. With the root checked, SelectedItemChanged allows sites to be checked.
        /// </summary>
        private void allTreeViewItemFalse()
        {
            if (Nodes != null && Nodes.Count > 0)
            {
                for (int i = 0; i < Nodes.Count; i++)
                {
                    Nodes[i].IsChecked = true;
                    if (Nodes[i].Children.Count > 0)
                    {
                        for (int j = 0; j < Nodes[i].Children.Count; j++)
                        {
                            Nodes[i].Children[j].IsChecked = false;
                            if (Nodes[i].Children[j].Children.Count > 0)
                            {
                                for (int k = 0; k < Nodes[i].Children[j].Children.Count; k++)
                                {
                                    Nodes[i].Children[j].Children[k].IsChecked = false;
                                    if (Nodes[i].Children[j].Children[k].Children.Count > 0)
                                    {
                                        for (int m = 0; m < Nodes[i].Children[j].Children[k].Children.Count; m++)
                                        {
                                            Nodes[i].Children[j].Children[k].Children[m].IsChecked = false;
                                            if (Nodes[i].Children[j].Children[k].Children[m].Children.Count > 0)
                                            {
                                                for (int n = 0; n < Nodes[i].Children[j].Children[k].Children[m].Children.Count; n++)
                                                {
                                                    Nodes[i].Children[j].Children[k].Children[m].Children[n].IsChecked = false;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one batch of INSERT statements from the checked tree. Each statement finds the
        /// level's id by a subselect on the current name.
        /// </summary>
        private string getZoneLevelInfoQuery()
        {
            string result = "";
            // Doubling single quotes keeps a name like O'Neil inside the SQL string literal. A
            // null name becomes an empty string.
            string escapedName = (NAME ?? "").Replace("'", "''");
            if (Nodes != null && Nodes.Count > 0)
            {
                for (int i = 0; i < Nodes.Count; i++)
                {
                    for (int j = 0; j < Nodes[i].Children.Count; j++)
                    {
                        // The walk descends only into checked nodes. A checked building under an
                        // unchecked site, or a checked area under an unchecked floor, produces no
                        // rows.
                        if (Nodes[i].Children[j].IsChecked == true)
                        {
                            // A site row fills only site_id, and the other columns are left out.
                            // Each deeper level adds one more id column, matching how
                            // CmdZoneLevelChanged reads the rows back.
                            result += $"INSERT INTO DS_ZONE_LEVEL_INFO (id, site_id) VALUES ((SELECT id FROM DS_ZONE_LEVEL WHERE zone_level_name = '{escapedName}'), {Nodes[i].Children[j].No.ToString()}); ";

                            for (int k = 0; k < Nodes[i].Children[j].Children.Count; k++)
                            {
                                if (Nodes[i].Children[j].Children[k].IsChecked == true)
                                {
                                    result += $"INSERT INTO DS_ZONE_LEVEL_INFO (id, site_id, building_id) VALUES ((SELECT id FROM DS_ZONE_LEVEL WHERE zone_level_name = '{escapedName}'), {Nodes[i].Children[j].No.ToString()}, {Nodes[i].Children[j].Children[k].No.ToString()}); ";

                                    for (int p = 0; p < Nodes[i].Children[j].Children[k].Children.Count; p++)
                                    {
                                        if (Nodes[i].Children[j].Children[k].Children[p].IsChecked == true)
                                        {
                                            result += $"INSERT INTO DS_ZONE_LEVEL_INFO (id, site_id, building_id, floor_id) VALUES ((SELECT id FROM DS_ZONE_LEVEL WHERE zone_level_name = '{escapedName}'), {Nodes[i].Children[j].No.ToString()}, {Nodes[i].Children[j].Children[k].No.ToString()}, {Nodes[i].Children[j].Children[k].Children[p].No.ToString()}); ";

                                            for (int r = 0; r < Nodes[i].Children[j].Children[k].Children[p].Children.Count; r++)
                                            {
                                                if (Nodes[i].Children[j].Children[k].Children[p].Children[r].IsChecked == true)
                                                {
                                                    // For example, with site 3, building 7, floor 12 and
                                                    // area 40 all checked, the batch holds four
                                                    // statements: (3), (3, 7), (3, 7, 12) and (3, 7, 12,
                                                    // 40), each with the level id from the subselect.
                                                    result += $"INSERT INTO DS_ZONE_LEVEL_INFO (id, site_id, building_id, floor_id, area_id) VALUES ((SELECT id FROM DS_ZONE_LEVEL WHERE zone_level_name = '{escapedName}'), {Nodes[i].Children[j].No.ToString()}, {Nodes[i].Children[j].Children[k].No.ToString()}, {Nodes[i].Children[j].Children[k].Children[p].No.ToString()}, {Nodes[i].Children[j].Children[k].Children[p].Children[r].No.ToString()}); ";
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Returns an empty string when no site is checked; CmdZoneLevelSave treats that as
            // nothing selected.
            return result;
        }
        #endregion
        #endregion
    }
}
