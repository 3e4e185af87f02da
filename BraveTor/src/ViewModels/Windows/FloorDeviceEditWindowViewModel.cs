/*
 * Backs the dialog that adds a new node to the current floor plan or edits an existing one,
 * depending on the mode integer given to the constructor. In edit mode the constructor takes the
 * first buffered MAC from the monitoring page, finds that node's control and fills the form from
 * its view model. The save command validates the form, asks for confirmation, then dispatches on
 * the selected device family and type to one of four insert or four update routines that write to
 * the database. Inserts also build the matching node control and add it to the page's canvas and
 * node buffer. Updates ask the page to reload its nodes instead.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Pages;
using BraveTor.ViewModels.UserControls;
using BraveTor.Views.UserControls;
using BraveTor.Views.Windows;

namespace BraveTor.ViewModels.Windows;

/// <summary>
/// Shares the monitoring page view model with every node control it creates, so new nodes land on
/// the same canvas and in the same node buffer the page already uses.
/// </summary>
internal class FloorDeviceEditWindowViewModel : NotifyPropertyChanged
{
    #region Field

    private string _Title = "";
    private string _SelectedDevice = "";
    private string _SelectedDeviceType = "";
    private string _DeviceMac = "";
    private string _DeviceName = "";

    /// <summary>
    /// The three device families on offer. The constructor, CmdDeviceChanged and CmdSaveDevice all
    /// compare SelectedDevice against these exact strings, so renaming an entry here needs the same
    /// change in all three places.
    /// </summary>
    private ObservableCollection<string> _Devices = new ObservableCollection<string>()
        { "Oblalix 4-in-1", "Oblalix Hybrid", "소방 열선/압력" };
    /// <summary>
    /// Stays null until the constructor's edit branch or CmdDeviceChanged assigns a list. In add
    /// mode it stays null until CmdDeviceChanged runs.
    /// </summary>
    private ObservableCollection<string> _deviceTypes;
    /// <summary>
    /// Starts true for add mode; only the edit branch of the constructor sets it to false.
    /// </summary>
    private bool _IsEnable_EditDevice = true;
    
    /// <summary>
    /// The select helper is used only for the duplicate-MAC counts that run before each insert.
    /// </summary>
    private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
    private UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
    private InsertQuery_Postgre insertQuery_Postgre = new InsertQuery_Postgre();

    /// <summary>
    /// The page this dialog works on. Its floor_id, site_id, scale values and canvas are read on
    /// save. Its node buffers are read in edit mode and written after inserts.
    /// </summary>
    private MonitoringPageViewModel_Total _monitoringPageViewModel_Total;
    private FloorDeviceEditWindow _floorDeviceEditWindow;
    /// <summary>
    /// Mode selector. In the constructor 1 means add and 3 means edit. In CmdSaveDevice 1 picks the
    /// insert path and any other value picks the update path.
    /// </summary>
    private int _nType;

    #endregion

    #region Property

    public string Title { 
        get => _Title; 
        set
        {
            _Title = value;
            OnPropertyChanged(nameof(Title));
        }
    }
    public string SelectedDevice
    {
        get => _SelectedDevice;
        set
        {
            _SelectedDevice = value;
            OnPropertyChanged(nameof(SelectedDevice));
        }
    }
    public string SelectedDeviceType
    {
        get => _SelectedDeviceType;
        set
        {
            _SelectedDeviceType = value;
            OnPropertyChanged(nameof(SelectedDeviceType));
        }
    }
    public string DeviceMac
    {
        get => _DeviceMac;
        set
        {
            _DeviceMac = value;
            OnPropertyChanged(nameof(DeviceMac));
        }
    }
    public string DeviceName
    {
        get => _DeviceName;
        set
        {
            _DeviceName = value;
            OnPropertyChanged(nameof(DeviceName));
        }
    }
    public ObservableCollection<string> Devices
    {
        get => _Devices;
        set
        {
            _Devices = value;
            OnPropertyChanged(nameof(Devices));
        }
    }
    public ObservableCollection<string> DeviceTypes
    {
        get => _deviceTypes;
        set
        {
            _deviceTypes = value;
            OnPropertyChanged(nameof(DeviceTypes));
        }
    }
    public bool IsEnable_EditDevice
    {
        get => _IsEnable_EditDevice;
        set
        {
            _IsEnable_EditDevice = value;
            OnPropertyChanged(nameof(IsEnable_EditDevice));
        }
    }

    public ICommand DeviceChangedCommand { get; set; }
    public ICommand SaveCommand { get; set; }
    public ICommand CancelCommand { get; set; }

    #endregion

    public FloorDeviceEditWindowViewModel(MonitoringPageViewModel_Total monitoringPageViewModel_Total, FloorDeviceEditWindow floorDeviceEditWindow, int nType)
    {
        _monitoringPageViewModel_Total = monitoringPageViewModel_Total;
        _floorDeviceEditWindow = floorDeviceEditWindow;
        _nType = nType;
        
        DeviceChangedCommand = new Commons.RelayCommand(CmdDeviceChanged);
        SaveCommand = new Commons.RelayCommand(() =>
        {
            CmdSaveDevice();
        });
        CancelCommand = new Commons.RelayCommand(() =>
        {
            Cancel();
        });

        // Only modes 1 and 3 set a title. For any other value Title stays empty and DeviceTypes
        // stays null, and resultMessage builds its text from that empty title.
        if (_nType == 1)
        {
            Title = "노드 추가";
            IsEnable_EditDevice = true;
        }
        else if (_nType == 3)
        {
            Title = "노드 편집";
            IsEnable_EditDevice = false;
            // 편집해야할 노드에 UserControl 찾기
            
            Object findObj = monitoringPageViewModel_Total.buf_frameworkElement_dic[monitoringPageViewModel_Total.buf_mac_list[0]].DataContext;

            // The kind of view model behind the found control decides which family is shown. It
            // also narrows the type list to types of that same kind, so an existing sensor is not
            // offered gateway types here.
            if (findObj is ASNNodeUserControlViewModel)
            {
                DeviceTypes = new ObservableCollection<string>()
                {
                    "ASN-400M"
                };
                
                ASNNodeUserControlViewModel compASN = monitoringPageViewModel_Total.buf_frameworkElement_dic[monitoringPageViewModel_Total.buf_mac_list[0]].DataContext as ASNNodeUserControlViewModel;
                SelectedDevice = "Oblalix 4-in-1";
                // The MAC is turned into text so it can go back through the same Convert.ToUInt32
                // parse in CmdSaveDevice.
                DeviceMac = Convert.ToString(compASN.sensorData.mac);
                DeviceName = compASN.sensorData.name;
                SelectedDeviceType = compASN.sensorData.type;
            }
            else if (findObj is LSNNodeUserControlViewModel)
            {
                DeviceTypes = new ObservableCollection<string>()
                {
                    "LSN-404L", "LSN-405L", "LSN-406L"
                };
                
                LSNNodeUserControlViewModel compLSN = monitoringPageViewModel_Total.buf_frameworkElement_dic[monitoringPageViewModel_Total.buf_mac_list[0]].DataContext as LSNNodeUserControlViewModel;
                SelectedDevice = "Oblalix Hybrid";
                DeviceMac = Convert.ToString(compLSN.sensorData.mac);
                DeviceName = compLSN.sensorData.name;
                SelectedDeviceType = compLSN.sensorData.type;
            }
            else if (findObj is AdditionNodeUserControlViewModel)
            {
                DeviceTypes = new ObservableCollection<string>()
                {
                    "ASN-403", "TIC", "PM", "PG"
                };
                
                AdditionNodeUserControlViewModel compAddition = monitoringPageViewModel_Total.buf_frameworkElement_dic[monitoringPageViewModel_Total.buf_mac_list[0]].DataContext as AdditionNodeUserControlViewModel;
                SelectedDevice = "소방 열선/압력";
                // Addition nodes keep their data in _additionData rather than sensorData, but they
                // fill the same three form fields.
                DeviceMac = Convert.ToString(compAddition._additionData.mac);
                DeviceName = compAddition._additionData.name;
                SelectedDeviceType = compAddition._additionData.type;
            }
            else if (findObj is GWNodeUserControlViewModel)
            {
                GWNodeUserControlViewModel compGW = monitoringPageViewModel_Total.buf_frameworkElement_dic[monitoringPageViewModel_Total.buf_mac_list[0]].DataContext as GWNodeUserControlViewModel;
                
                // Gateways pick their family and type list from their own stored type. The first
                // two types map to the first family and the third type maps to the second family;
                // one type appears in both lists.
                if (compGW.gatewayData.type == "AGW-400M" || compGW.gatewayData.type == "MGW-100")
                {
                    DeviceTypes = new ObservableCollection<string>()
                    {
                        "AGW-400M", "MGW-100"
                    };
                    
                    SelectedDevice = "Oblalix 4-in-1";
                }
                else if (compGW.gatewayData.type == "AGW-447")
                {
                    DeviceTypes = new ObservableCollection<string>()
                    {
                        "AGW-447", "MGW-100"
                    };
                    
                    SelectedDevice = "Oblalix Hybrid";
                }
                else
                {
                    // Any other gateway type returns here with MAC and name still empty. Saving
                    // from that state stops at the MAC-required message.
                    return;
                }
        
                DeviceMac = Convert.ToString(compGW.gatewayData.mac);
                DeviceName = compGW.gatewayData.name;
                SelectedDeviceType = compGW.gatewayData.type;
            }
            else
            {
                // Unsupported node kinds show an error and close the window. The constructor then
                // returns with the form empty.
                new MessageBoxWindow("에러", "해당 디바이스는 편집을 지원하지 않습니다.", "").ShowDialog();
                Cancel();
            }
        }
    }
    

    /// <summary>
    /// 디바이스 종류 변경 이벤트
    /// </summary>
    private async void CmdDeviceChanged()
    {
        // Rebuilds DeviceTypes from scratch for the chosen family, mixing sensor and gateway
        // types. CmdSaveDevice later treats any type outside the family's sensor list as a
        // gateway. An unknown family leaves the previous list in place.
        if (SelectedDevice == "Oblalix 4-in-1")
        {
            DeviceTypes = new ObservableCollection<string>()
            {
                "ASN-400M", "AGW-400M", "MGW-100"
            };
        }
        else if (SelectedDevice == "Oblalix Hybrid")
        {
            DeviceTypes = new ObservableCollection<string>()
            {
                "LSN-404L", "LSN-405L", "LSN-406L", "AGW-447", "MGW-100"
            };
        }
        else if (SelectedDevice == "소방 열선/압력")
        {
            DeviceTypes = new ObservableCollection<string>()
            {
                "ASN-403", "TIC", "PM", "PG", "AGW-400M"
            };
        }
    }

    /// <summary>
    /// 디바이스 저장 이벤트
    /// </summary>
    private void CmdSaveDevice()
    {
        // 값 검사
        if (string.IsNullOrWhiteSpace(DeviceMac))
        {
            // Validation runs in a fixed order: MAC, name, type, then numeric MAC. Each failure
            // returns without calling Cancel, so the window stays open for correction.
            new MessageBoxWindow("에러", "MAC을 입력해주세요.", "").ShowDialog();
            return;
        }

        if (string.IsNullOrWhiteSpace(DeviceName))
        {
            new MessageBoxWindow("에러", "이름을 입력해주세요.", "").ShowDialog();
            return;
        }

        if (string.IsNullOrWhiteSpace(SelectedDeviceType))
        {
            new MessageBoxWindow("에러", "TYPE을 선택해주세요.", "").ShowDialog();
            return;
        }
        // The MAC must parse as an unsigned 32-bit integer. For example, "1234" gives 1234, "12ab"
        // fails with a format error, and "4294967296" or "-1" fail with an overflow. Every failure
        // lands in the catch and shows the digits-only message.
        UInt32 deviceMac = 0;

        try
        {
            deviceMac = Convert.ToUInt32(DeviceMac);
        }
        catch
        {
            new MessageBoxWindow("에러", "MAC은 숫자만 들어갈수 있습니다.", "").ShowDialog();
            return;
        }
        
        

        // Declining the confirmation skips all writes but still reaches Cancel, so the window
        // closes.
        if (new MessageBoxYesNoWindow("", "해당 디바이스를 저장하시겠습니까?", "").ShowDialog() == true)
        {
            // Dispatch is by family, then by type. A sensor type goes to that family's sensor
            // routine and anything else in the family goes to its gateway routine; _nType == 1
            // inserts and every other mode updates. For example, the third family with its first
            // type in mode 3 calls updateAdditionSensor.
            if (SelectedDevice == "Oblalix 4-in-1")
            {
                if (SelectedDeviceType == "ASN-400M")
                {
                    if(_nType == 1)
                        insertFireSensor(deviceMac);
                    else updateFireSensor(deviceMac);
                }
                
                else
                {
                    if(_nType == 1)
                        insertFireGateway(deviceMac);
                    else updateFireGateway(deviceMac);
                }
            }
            else if (SelectedDevice == "Oblalix Hybrid")
            {
                if (SelectedDeviceType == "LSN-404L"
                    || SelectedDeviceType == "LSN-405L"
                    || SelectedDeviceType == "LSN-406L")
                {
                    if(_nType == 1)
                        insertFireSensor(deviceMac);
                    else updateFireSensor(deviceMac);
                }
                else
                {
                    if(_nType == 1)
                        insertFireGateway(deviceMac);
                    else updateFireGateway(deviceMac);
                }
            }
            else if (SelectedDevice == "소방 열선/압력")
            {
                if (SelectedDeviceType == "ASN-403"
                    || SelectedDeviceType == "TIC"
                    || SelectedDeviceType == "PM"
                    || SelectedDeviceType == "PG")
                {
                    if(_nType == 1)
                        insertAdditionSensor(deviceMac);
                    else updateAdditionSensor(deviceMac);
                }
                else
                {
                    if(_nType == 1)
                        insertAdditionGateway(deviceMac);
                    else
                        updateAdditionGateway(deviceMac);
                }
            }
        }

        // The insert and update routines are async void, so each one returns at its first await.
        // The window therefore closes here while the database call is still pending, and their
        // result messages and canvas changes arrive afterwards.
        Cancel();
    }

    /// <summary>
    /// 화재감지 센서 생성
    /// </summary>
    private async void insertFireSensor(uint deviceMac)
    {
        // Counts existing sensor rows for the entered MAC text. Any count above zero stops before
        // anything is written.
        int cnt = await selectQuery_Postgre.GetFireSensorDuplicateCountAsync(DeviceMac);
        if (cnt > 0)
        {
            new MessageBoxWindow("에러", "중복된 MAC입니다", "다른 MAC으로 입력해주세요 ").ShowDialog();
            return;
        }
        
        // New nodes start at position 100,100 on the page's current site and floor.
        SOLDERASensorDataObject sensorData = new SOLDERASensorDataObject(deviceMac, SelectedDeviceType, "");
        sensorData.name = DeviceName;
        sensorData.site_id = _monitoringPageViewModel_Total.site_id;
        sensorData.floor_id = _monitoringPageViewModel_Total.floor_id;
        sensorData.x_pos = 100;
        sensorData.y_pos = 100;
        // 데이터 베이스 추가
        int result = await insertQuery_Postgre.InsertFireSensorDataAsync(sensorData);
        
        // A failed insert returns before any control is created, so the canvas only gains nodes
        // the database accepted.
        if(!resultMessage(result)) return;
        
        FrameworkElement newElement = null;
        
        // The icon size is IconSizeValue as a percentage, times nodeScale. For example,
        // IconSizeValue 50 and nodeScale 2 give 50 * 0.01 * 2 = 1.0.
        double compSize = _monitoringPageViewModel_Total.IconSizeValue * 0.01 * _monitoringPageViewModel_Total.nodeScale;

        // The first family gets one sensor control type. Every other family that reaches this
        // method gets the other one; given CmdSaveDevice's dispatch, that is only the second
        // family.
        if (SelectedDevice == "Oblalix 4-in-1")
        {
            ASNNodeUserControl compSensor = new ASNNodeUserControl();
            ASNNodeUserControlViewModel compViewModel = new ASNNodeUserControlViewModel(
            _monitoringPageViewModel_Total,
            compSensor,
            sensorData,
            _monitoringPageViewModel_Total.contentWidth,
            _monitoringPageViewModel_Total.contentHeight,
            compSize,
            _monitoringPageViewModel_Total.areaScaleX,
            _monitoringPageViewModel_Total.areaScaleY
            );

            compSensor.DataContext = compViewModel;
            newElement = compSensor;
        }
        else
        {
            LSNNodeUserControl compSensor = new LSNNodeUserControl();
            LSNNodeUserControlViewModel compViewModel = new LSNNodeUserControlViewModel(
                _monitoringPageViewModel_Total,
                compSensor,
                sensorData,
                _monitoringPageViewModel_Total.contentWidth,
                _monitoringPageViewModel_Total.contentHeight,
                compSize,
                _monitoringPageViewModel_Total.areaScaleX,
                _monitoringPageViewModel_Total.areaScaleY
            );

            compSensor.DataContext = compViewModel;
            newElement = compSensor;
        }
        
        // One of the two branches above always sets newElement. The node is keyed by MAC in
        // buf_Nodes, replacing any entry with the same MAC, and added to the canvas so it shows
        // without a page reload.
        if (newElement is not null)
        {
            _monitoringPageViewModel_Total.buf_Nodes[sensorData.mac] = newElement;
            _monitoringPageViewModel_Total.content.Children.Add(newElement);
        }
    }

    /// <summary>
    /// 화재감지 게이트웨이 생성
    /// </summary>
    private async void insertFireGateway(uint deviceMac)
    {
        // Same flow as insertFireSensor, but against gateway records. Every gateway gets the same
        // gateway control, whatever its family.
        int cnt = await selectQuery_Postgre.GetFireGatewayDuplicateCountAsync(DeviceMac);
        if (cnt > 0)
        {
            new MessageBoxWindow("에러", "중복된 MAC입니다", "다른 MAC으로 입력해주세요 ").ShowDialog();
            return;
        }
        
        SOLDERAGatewayDataObject gatewayData = new SOLDERAGatewayDataObject(deviceMac, SelectedDeviceType, "");
        gatewayData.name = DeviceName;
        gatewayData.site_id = _monitoringPageViewModel_Total.site_id;
        gatewayData.floor_id = _monitoringPageViewModel_Total.floor_id;
        gatewayData.x_pos = 100;
        gatewayData.y_pos = 100;

        int result = await insertQuery_Postgre.InsertFireGatewayDataAsync(gatewayData);
        
        // On failure, no control is built and buf_Nodes is left untouched.
        if(!resultMessage(result)) return;
        
        double compSize = _monitoringPageViewModel_Total.IconSizeValue * 0.01 * _monitoringPageViewModel_Total.nodeScale;
        
        GWNodeUserControl compSensor = new GWNodeUserControl();
        GWNodeUserControlViewModel compViewModel = new GWNodeUserControlViewModel(
        _monitoringPageViewModel_Total,
        compSensor,
        gatewayData,
        _monitoringPageViewModel_Total.contentWidth,
        _monitoringPageViewModel_Total.contentHeight,
        compSize,
        _monitoringPageViewModel_Total.areaScaleX,
        _monitoringPageViewModel_Total.areaScaleY
            );

        compSensor.DataContext = compViewModel;

        _monitoringPageViewModel_Total.buf_Nodes[gatewayData.mac] = compSensor;
        _monitoringPageViewModel_Total.content.Children.Add(compSensor); 
    }

    /// <summary>
    /// 소방센서류 생성
    /// </summary>
    private async void insertAdditionSensor(uint deviceMac)
    {
        int cnt = await selectQuery_Postgre.GetAdditionSensorDuplicateCountAsync(DeviceMac);
        if (cnt > 0)
        {
            new MessageBoxWindow("에러", "중복된 MAC입니다", "다른 MAC으로 입력해주세요 ").ShowDialog();
            return;
        }

        SOLDERAAdditionDeviceDataObject sensorData = new SOLDERAAdditionDeviceDataObject(deviceMac, SelectedDeviceType, "");
        sensorData.name = DeviceName;
        sensorData.floor_id = _monitoringPageViewModel_Total.floor_id;
        sensorData.x_pos = 100;
        sensorData.y_pos = 100;
        int result = await insertQuery_Postgre.InsertAdditionSensorDataAsync(sensorData);
        
        if(!resultMessage(result)) return;
        
        // Uses the same icon-size formula as the other inserts, so every new node is scaled
        // consistently.
        double compSize = _monitoringPageViewModel_Total.IconSizeValue * 0.01 * _monitoringPageViewModel_Total.nodeScale;
        
        AdditionNodeUserControl additionNode = new AdditionNodeUserControl();
        AdditionNodeUserControlViewModel additionNodeViewModel = new AdditionNodeUserControlViewModel(
            _monitoringPageViewModel_Total,
            additionNode,
            sensorData,
            _monitoringPageViewModel_Total.contentWidth,
            _monitoringPageViewModel_Total.contentHeight,
            compSize,
            _monitoringPageViewModel_Total.areaScaleX,
            _monitoringPageViewModel_Total.areaScaleY
        );
            
        
        additionNode.DataContext = additionNodeViewModel;

        FrameworkElement newElement = additionNode;

        if (newElement is not null)
        {
            _monitoringPageViewModel_Total.buf_Nodes[sensorData.mac] = newElement;
            _monitoringPageViewModel_Total.content.Children.Add(newElement);
        }
    }

    /// <summary>
    /// 소방센서류 게이트웨이 생성
    /// </summary>
    private async void insertAdditionGateway(uint deviceMac)
    {
        // Uses the same gateway duplicate check and insert call as insertFireGateway; only the
        // stored type string differs.
        int cnt = await selectQuery_Postgre.GetFireGatewayDuplicateCountAsync(DeviceMac);
        if (cnt > 0)
        {
            new MessageBoxWindow("에러", "중복된 MAC입니다", "다른 MAC으로 입력해주세요 ").ShowDialog();
            return;
        }
        
        SOLDERAGatewayDataObject gatewayData = new SOLDERAGatewayDataObject(deviceMac, SelectedDeviceType, "");
        gatewayData.name = DeviceName;
        gatewayData.site_id = _monitoringPageViewModel_Total.site_id;
        gatewayData.floor_id = _monitoringPageViewModel_Total.floor_id;
        gatewayData.x_pos = 100;
        gatewayData.y_pos = 100;

        int result = await insertQuery_Postgre.InsertFireGatewayDataAsync(gatewayData);
        
        if(!resultMessage(result)) return;
        
        double compSize = _monitoringPageViewModel_Total.IconSizeValue * 0.01 * _monitoringPageViewModel_Total.nodeScale;
        
        GWNodeUserControl compSensor = new GWNodeUserControl();
        GWNodeUserControlViewModel compViewModel = new GWNodeUserControlViewModel(
        _monitoringPageViewModel_Total,
        compSensor,
        gatewayData,
        _monitoringPageViewModel_Total.contentWidth,
        _monitoringPageViewModel_Total.contentHeight,
        compSize,
        _monitoringPageViewModel_Total.areaScaleX,
        _monitoringPageViewModel_Total.areaScaleY
            );

        compSensor.DataContext = compViewModel;

        _monitoringPageViewModel_Total.buf_Nodes[gatewayData.mac] = compSensor;
        _monitoringPageViewModel_Total.content.Children.Add(compSensor);
    }

    /// <summary>
    /// 화재감지 센서 수정
    /// </summary>
    private async void updateFireSensor(uint deviceMac)
    {
        // Updates send a fresh object holding only MAC, type, name and floor; no position or site
        // is set here. On success the page reloads its nodes rather than patching one control.
        SOLDERASensorDataObject sensorData = new SOLDERASensorDataObject(deviceMac, SelectedDeviceType, "");
        sensorData.name = DeviceName;
        sensorData.floor_id = _monitoringPageViewModel_Total.floor_id;
        // 데이터 베이스 수정
        int result = await updateQuery_Postgre.UpdateFireSensorDataAsync(sensorData);
        
        if(!resultMessage(result)) return;
        
        // FastPageNodeUpdate is not awaited here, so this method finishes before the page refresh
        // does.
        _monitoringPageViewModel_Total.FastPageNodeUpdate();
    }

    /// <summary>
    /// 화재감지 게이트웨이 수정
    /// </summary>
    private async void updateFireGateway(uint deviceMac)
    {
        SOLDERAGatewayDataObject gatewayData = new SOLDERAGatewayDataObject(deviceMac, SelectedDeviceType, "");
        gatewayData.name = DeviceName;
        gatewayData.floor_id = _monitoringPageViewModel_Total.floor_id;
        
        int result = await updateQuery_Postgre.UpdateFireGatewayDataAsync(gatewayData);
        
        if(!resultMessage(result)) return;

        _monitoringPageViewModel_Total.FastPageNodeUpdate();
    }

    /// <summary>
    /// 소방센서류 업데이트
    /// </summary>
    private async void updateAdditionSensor(uint deviceMac)
    {
        // Same update pattern as updateFireSensor, applied to addition sensor records.
        SOLDERAAdditionDeviceDataObject sensorData = new SOLDERAAdditionDeviceDataObject(deviceMac, SelectedDeviceType, "");
        sensorData.name = DeviceName;
        sensorData.floor_id = _monitoringPageViewModel_Total.floor_id;
        int result = await updateQuery_Postgre.UpdateAdditionSensorDataAsync(sensorData);
        
        if(!resultMessage(result)) return;
        
        _monitoringPageViewModel_Total.FastPageNodeUpdate();
    }

    /// <summary>
    /// 소방센서류 게이트웨이 수정
    /// </summary>
    private async void updateAdditionGateway(uint deviceMac)
    {
        SOLDERAGatewayDataObject gatewayData = new SOLDERAGatewayDataObject(deviceMac, SelectedDeviceType, "");
        gatewayData.name = DeviceName;
        gatewayData.floor_id = _monitoringPageViewModel_Total.floor_id;
        
        // Uses the same gateway update call as updateFireGateway.
        int result = await updateQuery_Postgre.UpdateFireGatewayDataAsync(gatewayData);
        
        if(!resultMessage(result)) return;

        _monitoringPageViewModel_Total.FastPageNodeUpdate();
    }

    private void Cancel()
    {
        // The constructor's error branch and the end of CmdSaveDevice both close the window
        // through here.
        if(_floorDeviceEditWindow is not null)
            _floorDeviceEditWindow.Close();
    }

    /// <summary>
    /// DB 결과 처리
    /// </summary>
    private bool resultMessage(int result)
    {
        // A row count of zero or less counts as failure. The message text is built from Title, so
        // it names the add or edit action of the current mode.
        if (result <= 0)
        {
            new MessageBoxWindow("에러", Title + "을(를) 실패하였습니다.", "").ShowDialog();
            return false;
        }
        else new MessageBoxWindow("알림", Title + "을(를) 완료하였습니다.", "").ShowDialog();

        return true;
    }
}
