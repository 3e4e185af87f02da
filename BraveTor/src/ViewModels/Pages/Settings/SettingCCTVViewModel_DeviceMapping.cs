/*
 * Drives a settings page that lists sensors for CCTV mapping, filtered by cascading site, building
 * and floor selections and sorted by a chosen column. Setting a selection property runs its change
 * handler, which clears the lower selections and reloads the next combo box and the sensor list
 * from the database. GetSensors reads the current selections and sort fields each time it runs.
 * The user level in the shared main window view model decides which selections are loaded from the
 * database and which are fixed to the user's own site or building and chosen automatically. Each
 * sensor row can open one CCTV mapping window at a time.
 */
using System.Collections.ObjectModel;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Input;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Windows;
using static System.Windows.Input.Mouse;

namespace BraveTor.ViewModels.Pages.Settings;

internal class SettingCCTVViewModel_DeviceMapping : NotifyPropertyChanged
{

	#region "설비 속성(리스트, 콤보박스)"

	private ObservableCollection<SiteDataObject> _siteCategories;

	public ObservableCollection<SiteDataObject> SiteCategories
	{
		get => _siteCategories;
		set
		{
			if (_siteCategories != value)
			{
				_siteCategories = value;
				OnPropertyChanged(nameof(SiteCategories));
			}
		}
	}


	/// <summary>
	/// Setting a different site starts CmdSiteSearchChanged, an async void method, so the setter
	/// returns before buildings and sensors arrive; assigning the same object does nothing.
	/// </summary>
	private SiteDataObject _selectedSiteSearch;

	public SiteDataObject SelectedSiteSearch
	{
		get => _selectedSiteSearch;
		set
		{
			if (_selectedSiteSearch == value)
				return;

			_selectedSiteSearch = value;
			OnPropertyChanged(nameof(SelectedSiteSearch));
			CmdSiteSearchChanged();
		}
	}


	private ObservableCollection<BuildingDataObject> _buildingCategories;

	public ObservableCollection<BuildingDataObject> BuildingCategories
	{
		get => _buildingCategories;
		set
		{
			if (_buildingCategories != value)
			{
				_buildingCategories = value;
				OnPropertyChanged(nameof(BuildingCategories));
			}
		}
	}


	/// <summary>
	/// A new building starts CmdBuildingSearchChanged, which clears the floor and reloads floors
	/// and sensors without being awaited.
	/// </summary>
	private BuildingDataObject _selectedBuildingSearch;

	public BuildingDataObject SelectedBuildingSearch
	{
		get => _selectedBuildingSearch;
		set
		{
			if (_selectedBuildingSearch == value)
				return;
			_selectedBuildingSearch = value;
			OnPropertyChanged(nameof(SelectedBuildingSearch));
			CmdBuildingSearchChanged();

		}
	}

	private ObservableCollection<FloorDataObject> _floorCategories;

	public ObservableCollection<FloorDataObject> FloorCategories
	{
		get => _floorCategories;
		set
		{
			if (_floorCategories != value)
			{
				_floorCategories = value;
				OnPropertyChanged(nameof(FloorCategories));
			}
		}
	}

	/// <summary>
	/// A new floor only reloads sensors; setting it to null, as the other handlers and SearchClear
	/// do, loads nothing.
	/// </summary>
	private FloorDataObject _selectedFloorSearch;

	public FloorDataObject SelectedFloorSearch
	{
		get => _selectedFloorSearch;
		set
		{
			if (_selectedFloorSearch == value)
				return;
			_selectedFloorSearch = value;
			OnPropertyChanged(nameof(SelectedFloorSearch));
			CmdFloorSearchChanged();
		}
	}

	private ObservableCollection<SOLDERASensorDataObject> _Sensors;

	public ObservableCollection<SOLDERASensorDataObject> Sensors
	{
		get => _Sensors;
		set
		{
			if (_Sensors != value)
			{
				_Sensors = value;

				OnPropertyChanged(nameof(Sensors));

			}
		}
	}

	private SOLDERASensorDataObject _selectedSensor;

	public SOLDERASensorDataObject SelectedSensor
	{
		get => _selectedSensor;
		set
		{
			if (_selectedSensor != value)
			{
				_selectedSensor = value;

				OnPropertyChanged(nameof(SelectedSensor));
			}
		}
	}

    /// <summary>
    /// Starts enabled, and nothing here changes it; the building and floor combo boxes start
    /// disabled and are enabled once their parent is chosen.
    /// </summary>
    private bool _enableSiteSearch = true;

    public bool EnableSiteSearch
    {
        get => _enableSiteSearch;
        set
        {
            if (_enableSiteSearch != value)
            {
                _enableSiteSearch = value;
                OnPropertyChanged(nameof(EnableSiteSearch));
            }
        }
    }


    private bool _enableBuildingSearch;

	public bool EnableBuildingSearch
	{
		get => _enableBuildingSearch;
		set
		{
			if (_enableBuildingSearch != value)
			{
				_enableBuildingSearch = value;
				OnPropertyChanged(nameof(EnableBuildingSearch));
			}
		}
	}

	private bool _enableFloorSearch;

	public bool EnableFloorSearch
	{
		get => _enableFloorSearch;
		set
		{
			if (_enableFloorSearch != value)
			{
				_enableFloorSearch = value;
				OnPropertyChanged(nameof(EnableFloorSearch));
			}
		}
	}

	#endregion

	// 상위 ViewModel (공유 데이터)
	internal MainWindowViewModel _mainWindowViewModel;

	public ICommand NavigationPageCommand { get; set; }
	public ICommand SearchResetCommand { get; }
	public ICommand PageLoadedCommand { get; }
	public ICommand SensorChangedCommand { get; }
    public ICommand ListOrderChangeCommand { get; }
	public ICommand CCTVMappingCommand { get; set; }



	private DataBaseQueryBuilding.SelectQuery_Postgre selectQuery_Postgre = new();

	/// <summary>
	/// Sort column and direction passed to GetSensors; CmdListOrderChange replaces the column and
	/// flips the direction.
	/// </summary>
	public string _listOrderColumn = "mac";
	public string _listOrderState = "ASC";

	public SettingCCTVViewModel_DeviceMapping(MainWindowViewModel mainWindowViewModel)
	{
		_mainWindowViewModel = mainWindowViewModel;

		NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);

        SensorChangedCommand = new RelayCommand(CmdSensorChanged);

		SearchResetCommand = new RelayCommand(CmdSearchReset);

		PageLoadedCommand = new RelayCommand(CmdPageLoaded);

		ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);

        CCTVMappingCommand = new RelayCommand<SOLDERASensorDataObject>( CmdCCTVMappingChanged);
	}

    #region "콤보박스 변경 함수"

    private async void CmdSiteSearchChanged()
    {
        if (SelectedSiteSearch != null)
        {
            // Clearing building and floor first makes their setters run with null, which starts no
            // loads.
            SelectedBuildingSearch = null;
            SelectedFloorSearch = null;
            EnableBuildingSearch = true;

			// Buildings load before sensors; above level 2, GetBuildingInfo also selects the
			// user's own building, which starts its own floor and sensor loads without being
			// awaited.
			await GetBuildingInfo();

            await GetSensors();
        }

	
		// Runs even when the site was set to null; the floor combo box stays enabled only if a
		// building was selected automatically, as happens above level 2.
		if (SelectedBuildingSearch == null)
		{
			EnableFloorSearch = false;
		}
	}

	private async void CmdBuildingSearchChanged()
	{
		if (SelectedBuildingSearch != null)
		{
			SelectedFloorSearch = null;
			EnableFloorSearch = true;

            await GetFloorInfo();

            await GetSensors();
        }
	}

    private async void CmdFloorSearchChanged()
    {
        if (SelectedFloorSearch != null)
        {
            await GetSensors();
        }
    }

    private void CmdSensorChanged()
    {
        if (SelectedSensor == null)
            return;

	}



	#endregion

	#region "데이터 불러오기(콤보박스)"

	/// <summary>
	/// Level 1 gets every site from the database and none is selected; any other level gets only
	/// its own site, which is selected at once and so starts the building and sensor loads.
	/// </summary>
	private async Task GetSiteInfo()
	{
		SiteCategories = new();

		if (_mainWindowViewModel.user.level == 1)
		{
			var data = await selectQuery_Postgre.GetSiteDataListAsync();

			SiteCategories = new ObservableCollection<SiteDataObject>(
				data.Select(x => new SiteDataObject(x.id)
				{ name = x.name }));
				
		}
		else if (_mainWindowViewModel.user.level == 2)
		{
			SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site)
			{ name = _mainWindowViewModel.user.site_name });
			SelectedSiteSearch = SiteCategories[0];

		}
		else
		{
			SiteCategories.Add(new SiteDataObject(_mainWindowViewModel.user.site)
			{ name = _mainWindowViewModel.user.site_name });
			SelectedSiteSearch = SiteCategories[0];
		}
	}

	/// <summary>
	/// Does nothing without a site. Levels 1 and 2 load the site's buildings with none selected;
	/// any other level gets only its own building, selected at once, which starts the floor and
	/// sensor loads.
	/// </summary>
	private async Task GetBuildingInfo()
	{
		if (SelectedSiteSearch != null)
		{
			BuildingCategories = new();

		

			if (_mainWindowViewModel.user.level == 1)
			{
				var data = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);

				BuildingCategories = new ObservableCollection<BuildingDataObject>(
					data.Select(x => new BuildingDataObject(x.id, x.site_id)
					{ name = x.name }));
			}
			else if (_mainWindowViewModel.user.level == 2)
			{
				var data = await selectQuery_Postgre.GetBuildingDataListAsync(SelectedSiteSearch.id);

				BuildingCategories = new ObservableCollection<BuildingDataObject>(
					data.Select(x => new BuildingDataObject(x.id, x.site_id)
					{ name = x.name }));
			}
			else
			{
                BuildingCategories.Add(new BuildingDataObject(_mainWindowViewModel.user.building, _mainWindowViewModel.user.site)
				{ name = _mainWindowViewModel.user.building_name });
                SelectedBuildingSearch = BuildingCategories[0];
			}
		}
	}

	/// <summary>
	/// Loads floors by building id and site id; with no building selected, the previous floor list
	/// stays.
	/// </summary>
	private async Task GetFloorInfo()
	{
		if (SelectedBuildingSearch != null)
		{
			var data = await selectQuery_Postgre.GetFloorDataListAsync(SelectedBuildingSearch.id, SelectedBuildingSearch.site_id);

			FloorCategories = new();

			FloorCategories = new ObservableCollection<FloorDataObject>(
				data.Select(x => new FloorDataObject(x.site_id,x.building_id,x.id)
				{name = x.name , no = x.no}));

		}
	}
	#endregion

	#region "페이지 불러오기 함수(빌딩, 플로어, 센서 불러오기)"
	/// <summary>
	/// Level 1 loads the sensor list itself because no site gets selected; other levels only load
	/// sites, since selecting their fixed site already reloads the sensors.
	/// </summary>
	private async void CmdPageLoaded()
    {
        PageClear();
        SearchClear();

		if (_mainWindowViewModel.user.level == 1)
		{
			await GetSiteInfo();
			await GetSensors();
		}
		else
			await GetSiteInfo();
	}
    #endregion

    /// <summary>
    /// A Back flag returns the frame to the settings page; any other value reloads this page.
    /// </summary>
    private void CmdNavigateCommand(object para)
	{
		int idx = Convert.ToInt32(para);

		if (idx == (int)Enums.NavigationFlag.Back)
		{
			_mainWindowViewModel.FramePage = _mainWindowViewModel.settingsPage;
		}
		else
		{
			CmdPageLoaded();
		}
			
	}

	/// <summary>
	/// Clears the bound list first, then reloads it with the current sort and whichever of site,
	/// building and floor are set, any of which may be null.
	/// </summary>
	internal async Task GetSensors()
	{
		Sensors = new();

		Sensors = await selectQuery_Postgre.GetCCTVMappingSensorDataListAsync(_listOrderColumn, _listOrderState ,SelectedSiteSearch, SelectedBuildingSearch, SelectedFloorSearch, 0);

	}

    private void PageClear()
    {
       SelectedSensor = null;
	}

	/// <summary>
	/// Clears only what this level may choose, from the floor up: level 1 clears floor, building
	/// and site, level 2 floor and building, level 3 the floor, higher levels nothing; level 2 and
	/// below also lose the floor combo box, level 1 the building one too.
	/// </summary>
	private void SearchClear()
	{
		if (_mainWindowViewModel.user.level <= 3)
		{
			SelectedFloorSearch = null;
		}
		if (_mainWindowViewModel.user.level <= 2)
		{
			EnableFloorSearch = false;
			SelectedBuildingSearch = null;
		}
		if (_mainWindowViewModel.user.level <= 1)
		{
			EnableBuildingSearch = false;
			SelectedSiteSearch = null;
		}
	}

	private async void CmdSearchReset()
	{
		SearchClear();

		await GetSensors();
	}

    /// <summary>
    /// Maps header index 1 to 8 to a sort column; the direction is shared by all columns, so from
    /// ASC, index 2 sorts by type DESC and then index 3 by name ASC. Any other index returns
    /// without reloading.
    /// </summary>
    private async void CmdListOrderChange(string parameter)
	{
		int index = Convert.ToInt32(parameter);

		if (index == 1)
		{
			_listOrderColumn = "sen.mac";
			_listOrderState = (_listOrderState == "ASC") ? "DESC" : "ASC";
		}
		else if (index == 2)
		{
			_listOrderColumn = "sen.type";
			_listOrderState = (_listOrderState == "ASC") ? "DESC" : "ASC";
		}
		else if (index == 3)
		{
			_listOrderColumn = "sen.name";
			_listOrderState = (_listOrderState == "ASC") ? "DESC" : "ASC";
		}
		else if (index == 4)
		{
			_listOrderColumn = "vf.site_name";
			_listOrderState = (_listOrderState == "ASC") ? "DESC" : "ASC";
		}
		else if (index == 5)
		{
			_listOrderColumn = "vf.building_name";
			_listOrderState = (_listOrderState == "ASC") ? "DESC" : "ASC";
		}
		else if (index == 6)
		{
			_listOrderColumn = "vf.floor_name";
			_listOrderState = (_listOrderState == "ASC") ? "DESC" : "ASC";
		}
		else if (index == 7)
		{
			_listOrderColumn = "sen.mapping_cctv";
			_listOrderState = (_listOrderState == "ASC") ? "DESC" : "ASC";
		}
		else if (index == 8)
		{
			_listOrderColumn = "cam.name";
			_listOrderState = (_listOrderState == "ASC") ? "DESC" : "ASC";
		}
		else
		{
			return;
		}

		await GetSensors();
	}

	private CCTVMappingWindow cctvMappingWindow;

	private async void CmdCCTVMappingChanged(SOLDERASensorDataObject sensor)
	{
		// Opens a window only when none is held or the held one is no longer loaded.
		if(cctvMappingWindow == null || !cctvMappingWindow.IsLoaded)
		{
			cctvMappingWindow = new();


			cctvMappingWindow.DataContext = new CCTVMappingWindowViewModel(this, cctvMappingWindow, sensor);

			cctvMappingWindow.Topmost = true;

			// Clearing the field on close lets the next click open a fresh window.
			cctvMappingWindow.Closed += (s, e) => { cctvMappingWindow = null;  };


			// Show is not modal, so the page stays usable while the window is open.
			cctvMappingWindow.Show();

		}
		else
		{
			// A second request while the window is open only shows a modal error box saying it is
			// already open.
			new MessageBoxWindow("에러", "해당 창이 이미 열려 있습니다.", "").ShowDialog(); 
		}
	}

}
