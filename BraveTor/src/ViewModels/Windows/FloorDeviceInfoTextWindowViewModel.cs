/*
 * Backs a small dialog that picks which piece of device information the floor plan shows for its
 * nodes: the name, the MAC, or nothing. Three flags hold the choice, and the constructor
 * preselects one of them from an integer code. The save command turns the flags back into that
 * code, stores it for the page's floor, copies it into the page and waits for the page to refresh
 * its nodes.
 */
using System.Windows.Input;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.ViewModels.Pages;
using BraveTor.Views.Windows;

namespace BraveTor.ViewModels.Windows;

internal class FloorDeviceInfoTextWindowViewModel : NotifyPropertyChanged
{
    #region Field

    private bool _DEVICE_NAME;
    private bool _DEVICE_MAC;
    private bool _DEVICE_NOT;

    private UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();

    private MonitoringPageViewModel_Total _monitoringPageViewModel_Total;
    private FloorDeviceInfoTextWindow _floorDeviceInfoTextWindow;

    #endregion
    
    #region Properties

    public bool DEVICE_NAME
    {
        get => _DEVICE_NAME;
        set
        {
            // Each setter raises change notification only when the value actually changes.
            if (_DEVICE_NAME != value)
            {
                _DEVICE_NAME = value;
                OnPropertyChanged(nameof(DEVICE_NAME));
            }
        }
    }

    public bool DEVICE_MAC
    {
        get => _DEVICE_MAC;
        set
        {
            if (_DEVICE_MAC != value)
            {
                _DEVICE_MAC = value;
                OnPropertyChanged(nameof(DEVICE_MAC));
            }
        }
    }
    
    public bool DEVICE_NOT
    {
        get => _DEVICE_NOT;
        set
        {
            if (_DEVICE_NOT != value)
            {
                _DEVICE_NOT = value;
                OnPropertyChanged(nameof(DEVICE_NOT));
            }
        }
    }
    
    public ICommand SaveCommand { get; set; }
    public ICommand CancelCommand { get; set; }

    #endregion
    
    public FloorDeviceInfoTextWindowViewModel(MonitoringPageViewModel_Total monitoringPageViewModel_Total, FloorDeviceInfoTextWindow floorDeviceInfoTextWindow, int type)
    {
        _monitoringPageViewModel_Total = monitoringPageViewModel_Total;
        _floorDeviceInfoTextWindow = floorDeviceInfoTextWindow;

        SaveCommand = new Commons.RelayCommand(() =>
        {
            CmdSaveDevice();
        });
        CancelCommand = new Commons.RelayCommand(() =>
        {
            Cancel();
        });

        // Code 0 selects nothing shown, 1 the name and 2 the MAC. Any other code leaves all three
        // flags false, and saving then stops at the selection error.
        if (type == 0)
        {
            DEVICE_NOT = true;
        }
        else if (type == 1)
        {
            DEVICE_NAME = true;
        }
        else if (type == 2)
        {
            DEVICE_MAC = true;
        }
    }

    /// <summary>
    /// 저장 이벤트
    /// </summary>
    private async void CmdSaveDevice()
    {
        if (DEVICE_NOT == false && DEVICE_NAME == false && DEVICE_MAC == false)
        {
            new MessageBoxWindow("에러", "디바이스 정보 종류를 선택해주세요.", "").ShowDialog();
            return;
        }

        if (new MessageBoxYesNoWindow("", "저장하시겠습니까?", "").ShowDialog() == true)
        {
            // The database write comes first. The page's deviceInfoText changes only after that
            // write succeeds, so a failure leaves the page as it was.
            int result = await updateQuery_Postgre.UpdateFloorDeviceInfoTextDataAsync(_monitoringPageViewModel_Total.floor_id, getDeviceInfoType());

            if (!resultMessage(result)) return;
            
            _monitoringPageViewModel_Total.deviceInfoText = getDeviceInfoType();
            
            await _monitoringPageViewModel_Total.FastPageNodeUpdate();
        }

        // Reached after a successful save and after a declined confirmation. A failed save returns
        // early and keeps the window open.
        Cancel();
    }

    /// <summary>
    /// 취소 이벤트
    /// </summary>
    private void Cancel()
    {
        if(_floorDeviceInfoTextWindow is not null)
            _floorDeviceInfoTextWindow.Close();
    }

    /// <summary>
    /// DB 결과 처리
    /// </summary>
    private bool resultMessage(int result)
    {
        if (result <= 0)
        {
            new MessageBoxWindow("에러", "저장을(를) 실패하였습니다.", "").ShowDialog();
            return false;
        }
        else new MessageBoxWindow("알림", "저장을(를) 완료하였습니다.", "").ShowDialog();

        return true;
    }

    /// <summary>
    /// 어떤 정보종류를 선택하였는지 리턴입니다.
    /// </summary>
    private int getDeviceInfoType()
    {
        // Name wins over MAC if both flags are set. The nothing flag and the all-false case both
        // map to 0; for example, name false and MAC true returns 2.
        if (DEVICE_NAME) return 1;
        else if (DEVICE_MAC) return 2;

        return 0;
    }
}
