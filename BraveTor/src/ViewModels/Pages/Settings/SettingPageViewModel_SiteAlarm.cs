/*
 * Shows every site's alarm settings in a grid and writes each edit straight to the database. The
 * site list is fetched each time the page raises Loaded. Each filter, range or drop-time command
 * receives the edited SiteDataObject and sends one of its fields, with the row's id, to the
 * matching update query. An affected-row count below 1 counts as failure. On failure only a dialog
 * is shown and the bound object keeps the edited value, so the grid can differ from the database
 * until the list is loaded again.
 */
using System.Collections.Generic;
using System.Windows.Input;

using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.Views.Pages.Settings;
using BraveTor.ViewModels.Windows;
using BraveTor.Views.Windows;
using System;

namespace BraveTor.ViewModels.Pages.Settings
{
    internal class SettingPageViewModel_SiteAlarm : NotifyPropertyChanged
	{
		/// <summary>
		/// One select builder and one update builder are shared by every load and command of this
		/// instance.
		/// </summary>
		SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
		UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();

		/// <summary>
		/// Site 정보 리스트
		/// </summary>
		private List<SiteDataObject> _sites;
		public List<SiteDataObject> Sites
		{
			get => _sites;
			// Always raises the change, even when the same list is assigned again.
			set
			{
				_sites = value;
				OnPropertyChanged("Sites");
			}
		}

		MainWindowViewModel _mainWindowViewModel;
		SettingPage_SiteAlarm _settingPage_SiteAlarm;

		/// <summary>
		/// 페이지 이동
		/// </summary>
		public ICommand NavigationPageCommand { get; set; }

		/// <summary>
		/// 여러명 중 하나가 화재일 경우만 알림 울림?
		/// </summary>
		public ICommand SingleAlarmFilterCommand { get; set; }
		/// <summary>
		/// 저전력 장치만 알림 울림?
		/// </summary>
		public ICommand LowBatteryFilterUseCommand { get; set; }
		/// <summary>
		/// 저전력 판단 배터리 범위
		/// </summary>
		public ICommand LowBatteryRangeChangedCommand { get; set; }
		/// <summary>
		/// OblalixDrop 시간
		/// </summary>
		public ICommand Oblalix4in1DropTimeChangedCommand { get; set; }
		/// <summary>
		/// OblalixHybrid 시간
		/// </summary>
		public ICommand OblalixHybridDropTimeChangedCommand { get; set; }
		/// <summary>
		/// OblalixGateway 시간
		/// </summary>
		public ICommand OblalixGatewayDropTimeChangedCommand { get; set; }

        public SettingPageViewModel_SiteAlarm(MainWindowViewModel mainWindowViewModel, SettingPage_SiteAlarm settingPage_SiteAlarm)
		{
			_settingPage_SiteAlarm = settingPage_SiteAlarm;
			_mainWindowViewModel = mainWindowViewModel;

			// 페이지 이동 커맨드 생성
			NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);

			// Each command takes the row object itself as its parameter, so the handlers read the
			// current values from it.
			SingleAlarmFilterCommand = new RelayCommand<SiteDataObject>(OnSingleAlarmFilterChanged);
			LowBatteryFilterUseCommand = new RelayCommand<SiteDataObject>(OnLowBatteryFilterUseChanged);
			LowBatteryRangeChangedCommand = new RelayCommand<SiteDataObject>(OnLowBatteryRangeChanged);
			Oblalix4in1DropTimeChangedCommand = new RelayCommand<SiteDataObject>(OnOblalix4in1DropTimeChanged);
			OblalixHybridDropTimeChangedCommand = new RelayCommand<SiteDataObject>(OnOblalixHybirdDropTimeChanged);
			OblalixGatewayDropTimeChangedCommand = new RelayCommand<SiteDataObject>(OnOblalixGatewayDropTimeChanged);

			// 그리드에 업체들이 보여지면서 하나씩 지정할 수 있게
			settingPage_SiteAlarm.Loaded -= SettingPage_SiteAlarm_Loaded;
			// Loaded can fire each time the page is shown, so the site list is queried again on
			// every visit.
			settingPage_SiteAlarm.Loaded += SettingPage_SiteAlarm_Loaded;
		}

		private async void SettingPage_SiteAlarm_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			// Until this query completes, the page keeps the previous list, or none on the first
			// load.
			Sites = await selectQuery_Postgre.GetSiteDataListAsync();
		}

		/// <summary>
		/// 페이지 이동
		/// </summary>
		/// <param name="para"></param>
		private void CmdNavigateCommand(object para)
		{
			// 뒤로가기 버튼 눌렀을 때
			if (Convert.ToInt32(para) == (int)Enums.NavigationFlag.Back)
			{
				_mainWindowViewModel.FramePage = _mainWindowViewModel.settingsPage;
			}
		}

		/// <summary>
		/// The handler returns to the caller at the await, and the dialog appears only after the
		/// update has finished.
		/// </summary>
		private async void OnSingleAlarmFilterChanged(SiteDataObject item)
		{
			// 결과 확인
			if (await updateQuery_Postgre.UpdateSingleAlarmFilterDataAsync(item.id, item.single_alarm_filter) < 1)
			{
				// A count below 1 means no row was changed for this id. The dialog has no detail
				// line.
				var tempMsg = new MessageBoxWindow("실패", "변경에 실패했습니다.", "");
				tempMsg.ShowDialog();
			}
		}

		private async void OnLowBatteryFilterUseChanged(SiteDataObject item)
		{
			// 결과 확인
			if (await updateQuery_Postgre.UpdateLowBatteryFilterDataAsync(item.id, item.low_battery_filter) < 1)
			{
				var tempMsg = new MessageBoxWindow("실패", "변경에 실패했습니다.", "");
				tempMsg.ShowDialog();
			}
		}

		private async void OnLowBatteryRangeChanged(SiteDataObject item)
		{
			// 결과 확인
			if (await updateQuery_Postgre.UpdateLowBatteryRangeDataAsync(item.id, item.low_battery_range) < 1)
			{
				var tempMsg = new MessageBoxWindow("실패", "변경에 실패했습니다.", "");
				tempMsg.ShowDialog();
			}
		}

		private async void OnOblalix4in1DropTimeChanged(SiteDataObject item)
		{
			// 결과 확인
			if (await updateQuery_Postgre.UpdateOblalix4in1DropTimeDataAsync(item.id, item.asn_drop_time) < 1)
			{
				var tempMsg = new MessageBoxWindow("실패", "변경에 실패했습니다.", "");
				tempMsg.ShowDialog();
			}
		}

		/// <summary>
		/// The edited value is multiplied by 60 before it is stored, so 5 is written as 300. The
		/// other two drop times are stored as entered.
		/// </summary>
		private async void OnOblalixHybirdDropTimeChanged(SiteDataObject item)
		{
			// 결과 확인
			if (await updateQuery_Postgre.UpdateOblalixHybridDropTimeDataAsync(item.id, item.lsn_drop_time * 60) < 1)
			{
				var tempMsg = new MessageBoxWindow("실패", "변경에 실패했습니다.", "");
				tempMsg.ShowDialog();
			}
		}

		/// <summary>
		/// The same pattern as the handlers above, but the value is sent unscaled.
		/// </summary>
		private async void OnOblalixGatewayDropTimeChanged(SiteDataObject item)
		{
			// 결과 확인
			if (await updateQuery_Postgre.UpdateOblalixGatewayDropTimeDataAsync(item.id, item.gw_drop_time) < 1)
			{
				var tempMsg = new MessageBoxWindow("실패", "변경에 실패했습니다.", "");
				tempMsg.ShowDialog();
			}
		}
	}
}
