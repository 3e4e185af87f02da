/*
 * Backs a dialog that either renames an existing area or adds a new area under a floor in the zone
 * settings tree. The constructor takes the tree's TextBlock, and the tree node in its DataContext
 * tells Confirm which case applies. AreaName is pre-filled only when that node already holds an
 * area. Confirm writes the change to PostgreSQL through the query helpers and updates the tree in
 * place. Every path then closes the window, and its Closed handler asks the zone settings page to
 * refresh its children.
 */
using System.Windows;
using System.Windows.Input;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Pages;
using BraveTor.ViewModels.Pages.Settings;
using BraveTor.Views.Pages.Settings;
using BraveTor.Views.UserControls;
using BraveTor.Views.Windows;
using System;
using System.Net.Sockets;
using System.Windows.Controls;

namespace BraveTor.ViewModels.Windows
{
    internal class AreaSettingWindowViewModel : NotifyPropertyChanged
    {
        private MainWindowViewModel _mainWindowViewModel;
        private string _AreaName = "";
        private SettingPageViewModel_Zone _settingPageViewModel_Zone;

        private AreaSettingWindow _areaSettingWindow;
        private TextBlock _textBlock;

        /// <summary>
        /// Each dialog instance gets its own query helpers for the read, update and insert steps in
        /// Confirm.
        /// </summary>
        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
        private InsertQuery_Postgre insertQuery_Postgre = new InsertQuery_Postgre();

        public string AreaName
        {
            get => _AreaName;
            set
            {
                if (_AreaName != value)
                {
                    _AreaName = value;
                    OnPropertyChanged(nameof(AreaName));
                }
            }
        }

        public ICommand ConfirmCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// textBlock must not be null, since its DataContext is read here and read again in
        /// Confirm.
        /// </summary>
        public AreaSettingWindowViewModel( MainWindowViewModel mainWindowViewModel, SettingPageViewModel_Zone settingPageViewModel_Zone, AreaSettingWindow areaSettingWindow, TextBlock textBlock )
        {
            _mainWindowViewModel = mainWindowViewModel;
            _areaSettingWindow = areaSettingWindow;
            _settingPageViewModel_Zone = settingPageViewModel_Zone;

            // Only an area node pre-fills the name; for a floor node AreaName stays "" so the user
            // types a new name.
            if ( textBlock.DataContext is TreeNode<object> treeNode )
            {
                if(treeNode.Data is AreaDataObject areaDataObject )
                {
                    AreaName = areaDataObject.name;
                }
            }

            _textBlock = textBlock;

            ConfirmCommand = new RelayCommand( () => Confirm(), null );

            CancelCommand = new RelayCommand( () => Cancel(), null );

            // Subscribing here means the zone page refreshes after Confirm or Cancel closes the
            // window, and also when the user closes it any other way.
            _areaSettingWindow.Closed += _areaSettingWindow_Closed;
        }

        private void _areaSettingWindow_Closed(object sender, EventArgs e)
        {
            _settingPageViewModel_Zone.refreshContentChildren();
        }

        private async void Confirm()
        {
            object selectedObject = _textBlock.DataContext;

            if (selectedObject is TreeNode<object> node )
            {
                // Rename path: the TextBlock and the in-memory area change before the database
                // update is awaited, so the tree shows the new name while the update is pending.
                if (node.Data is AreaDataObject area)
                {
                    _textBlock.Text = AreaName;
                    area.name = AreaName;

                    // db query
                    if (area != null)
                    {
                        await updateQuery_Postgre.SetMapDataAsyncRet(area);
                    }
                }
                else
                {
                    selectedObject = node.Data;

                    // Node data that is neither an area nor a floor adds nothing, and the window
                    // still closes below.
                    if (selectedObject is FloorDataObject floor)
                    {
                        AreaDataObject? maxAreaDataObject = null;

                        // The candidate id is the last child's id plus one, so a last id of 3
                        // gives 4; if the last child holds no AreaDataObject, no area is created.
                        if (node.Children.Count > 0 )
                        {
                            AreaDataObject? areaDataObject = node.Children[node.Children.Count - 1].Data as AreaDataObject;
                            if( areaDataObject != null)
                            {
                                maxAreaDataObject = areaDataObject;
                            }

                            if(maxAreaDataObject != null )
                            {
                                AreaDataObject new_areaDataObject = new AreaDataObject(floor.site_id, floor.building_id, floor.id, maxAreaDataObject.id + 1) ;
                                new_areaDataObject.name = AreaName;


                                AreaDataObject? new_Area = null;

                                if (new_areaDataObject != null)
                                {
                                    // After the insert, the id actually stored is read back with
                                    // GetRecentAdded_AreaID, and that id, not the candidate, goes
                                    // into the object placed in the tree.
                                    await insertQuery_Postgre.AddDataAsyncRet(new_areaDataObject);

                                    int siteID = floor.site_id;
                                    int buildingID = floor.building_id;
                                    int floorID = floor.id;
                                    int areaID = await selectQuery_Postgre.GetRecentAdded_AreaID();
                                    new_Area = new AreaDataObject(siteID, buildingID, floorID, areaID);
                                    new_Area.name = new_areaDataObject.name;
                                }

                                if ( new_Area != null )
                                {
                                    node.AddChild( new TreeNode<object>( AreaName, new_Area, new_Area.id , AreaLevel.Area ) );
                                }
                            }
                        }
                        else
                        {
                            // A floor with no children starts its candidate id at 1; the stored id
                            // is still read back afterwards.
                            AreaDataObject new_areaDataObject = new AreaDataObject(floor.site_id, floor.building_id, floor.id, 1);
                            new_areaDataObject.name = AreaName;

                            AreaDataObject? new_Area = null;

                            if (new_areaDataObject != null)
                            {
                                await insertQuery_Postgre.AddDataAsyncRet(new_areaDataObject);

                                int siteID = floor.site_id;
                                int buildingID = floor.building_id;
                                int floorID = floor.id;
                                int areaID = await selectQuery_Postgre.GetRecentAdded_AreaID();

                                new_Area = new AreaDataObject(siteID, buildingID, floorID, areaID);
                                new_Area.name = new_areaDataObject.name;
                            }

                            if ( new_Area != null )
                            {
                                node.AddChild(new TreeNode<object>(AreaName, new_Area, new_Area.id, AreaLevel.Area));
                            }
                        }
                    }
                }
            }

            // Closing fires the Closed handler above, so the zone page refreshes after every
            // Confirm.
            if (_areaSettingWindow != null)
                _areaSettingWindow.Close();
        }

        /// <summary>
        /// Closes without touching the tree or the database; the Closed handler still triggers a
        /// refresh.
        /// </summary>
        private void Cancel()
        {
            if( _areaSettingWindow != null)
                _areaSettingWindow.Close();
        }
    }
}
