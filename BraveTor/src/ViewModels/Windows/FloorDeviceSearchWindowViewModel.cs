/*
 * Lets the user find a sensor or a tag on the floor plan held by a monitoring page view model,
 * highlight it, and close the search window. The constructor copies the page's node buffer into a
 * suggestion list of sensor entries labelled "name(mac)". A selection command hides the chooser
 * panel and shows either the sensor search panel or the tag search panel by toggling three
 * Visibility properties. Sensor search matches the typed text against the suggestions, then
 * against the node buffer keyed by MAC, then against node names on the canvas. Tag search asks the
 * database for the tag's area and shows only the matching area overlays.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Pages;
using BraveTor.ViewModels.UserControls;
using BraveTor.Views.UserControls;
using BraveTor.Views.Windows;

namespace BraveTor.ViewModels.Windows;

internal class FloorDeviceSearchWindowViewModel : NotifyPropertyChanged
{
    // Field
    private string _fireSearchText = "";

    private string _tagSearchText = "";

    // Property
    public ObservableCollection<DeviceListDataObject> Suggestions { get; set; }

    /// <summary>
    /// Text typed in the sensor search panel; CmdSearchFire compares it exactly against suggestion
    /// labels, so "Hall(1234)" must match a label character for character, including case and
    /// spacing.
    /// </summary>
    public string FireSearchText
    {
        get => _fireSearchText;
        set
        {
            _fireSearchText = value;
            OnPropertyChanged("FireSearchText");
        }
    }

    /// <summary>
    /// Text typed in the tag search panel; it goes unchanged to the tag location query, and an
    /// empty string is rejected before any query is sent.
    /// </summary>
    public string TagSearchText
    {
        get => _tagSearchText;
        set
        {
            _tagSearchText = value;
            OnPropertyChanged("TagSearchText");
        }
    }

    /// <summary>
    /// Chooser panel visibility; it keeps default(Visibility), which is Visible, so the chooser
    /// shows first while both search panels start Hidden.
    /// </summary>
    private Visibility _visi_DeviceSelect;
    public Visibility visi_DeviceSelect
    {
        get => _visi_DeviceSelect;
        set
        {
            _visi_DeviceSelect = value;
            OnPropertyChanged("visi_DeviceSelect");
        }
    }

    private Visibility _visi_FireSearch = Visibility.Hidden;
    public Visibility visi_FireSearch
    {
        get => _visi_FireSearch;
        set
        {
            _visi_FireSearch = value;
            OnPropertyChanged("visi_FireSearch");
        }
    }

    private Visibility _visi_TagSearch = Visibility.Hidden;
    public Visibility visi_TagSearch
    {
        get => _visi_TagSearch;
        set
        {
            _visi_TagSearch = value;
            OnPropertyChanged("visi_TagSearch");
        }
    }

    /// <summary>
    /// Its parameter goes through Convert.ToInt32, so a XAML string "1" works as well as a boxed
    /// int.
    /// </summary>
    public ICommand DeviceSelectCommand { get; set; }

    public ICommand FireSearchCommand { get; set; }

    public ICommand TagSearchCommand { get; set; }

    public ICommand CancelCommand { get; set; }

    // Member Variable
    private MonitoringPageViewModel_Total _monitoringPageViewModel_Total;

    private FloorDeviceSearchWindow _floorDeviceSearchWindow;

    /// <summary>
    /// One query helper serves every tag search made while this window is open.
    /// </summary>
    private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();

    public FloorDeviceSearchWindowViewModel(MonitoringPageViewModel_Total monitoringPageViewModel_Total,
        FloorDeviceSearchWindow floorDeviceSearchWindow)
    {
        _monitoringPageViewModel_Total = monitoringPageViewModel_Total;
        _floorDeviceSearchWindow = floorDeviceSearchWindow;

        DeviceSelectCommand = new RelayCommand<object>(CmdDeviceSelect, null);
        FireSearchCommand = new RelayCommand(() => { CmdSearchFire(); }, null);
        TagSearchCommand = new RelayCommand(() => { CmdSearchTag(); }, null);
        CancelCommand = new RelayCommand(() => { Cancel(); }, null);

        // Filled once here, so nodes added to the page after the window opens do not appear as
        // suggestions.
        Suggestions = new ObservableCollection<DeviceListDataObject>();
        foreach (var node in _monitoringPageViewModel_Total.buf_Nodes.Values)
        {
            // Each buffered control is sorted by its view model type; entries whose DataContext is
            // neither of the two sensor view models match no cast and are skipped.
            var dataContext = node.DataContext;
            var asnNode = dataContext as ASNNodeUserControlViewModel;
            if (asnNode != null)
            {
                // The MAC is stored as int in DeviceMac and in the label; CmdSearchFire converts
                // it back to uint to index the node buffer. Example: name "Hall" with mac 1234
                // gives the label "Hall(1234)".
                Suggestions.Add(new DeviceListDataObject
                {
                    DeviceName = asnNode.sensorData.name,
                    DeviceMac = Convert.ToInt32(asnNode.sensorData.mac),
                    DeviceType = "Oblalix 4-in-1",
                    SuggestionDevice = asnNode.sensorData.name + "(" + Convert.ToInt32(asnNode.sensorData.mac) + ")"
                });
            }
            else
            {
                // Same shape as the branch above; only the device type text differs.
                var lsnNode = dataContext as LSNNodeUserControlViewModel;
                if (lsnNode != null)
                {
                    Suggestions.Add(new DeviceListDataObject
                    {
                        DeviceName = lsnNode.sensorData.name,
                        DeviceMac = Convert.ToInt32(lsnNode.sensorData.mac),
                        DeviceType = "Oblalix Hybrid",
                        SuggestionDevice = lsnNode.sensorData.name + "(" + Convert.ToInt32(lsnNode.sensorData.mac) + ")"
                    });
                }
            }
        }
    }

    /// <summary>
    /// Parameter 1 opens sensor search and any other value opens tag search; in both cases the
    /// chooser is hidden and this class never shows it again.
    /// </summary>
    private void CmdDeviceSelect(object para)
    {
        if (Convert.ToInt32(para) == 1)
        {
            visi_DeviceSelect = Visibility.Hidden;
            visi_FireSearch = Visibility.Visible;
            return;
        }

        visi_DeviceSelect = Visibility.Hidden;
        visi_TagSearch = Visibility.Visible;
    }

    private void CmdSearchFire()
    {
        // First step: an exact label match, as when the user picks an entry from the suggestion
        // list.
        var searchItem = Suggestions.FirstOrDefault(d => d.SuggestionDevice == FireSearchText);
        if (searchItem == null)
        {
            // Second step: purely numeric text is taken as a MAC and used directly as the buffer
            // key, so "1234" looks up key 1234u; text such as "-5" or "12a" fails to parse and
            // falls through to the name search.
            if (uint.TryParse(FireSearchText, out var result))
            {
                // A MAC missing from the buffer means the sensor is not on this floor, so the
                // message is shown and the window stays open for another try.
                if (_monitoringPageViewModel_Total.buf_Nodes.TryGetValue(result, out var value))
                {
                    var dataContext = value.DataContext;
                    var asnNode = dataContext as ASNNodeUserControlViewModel;
                    if (asnNode != null)
                    {
                        asnNode.SelectSingleNode();
                        asnNode.SelectSingleCaptureMouse();
                        Cancel();
                    }
                    else
                    {
                        var lsnNode = dataContext as LSNNodeUserControlViewModel;
                        if (lsnNode != null)
                        {
                            lsnNode.SelectSingleNode();
                            lsnNode.SelectSingleCaptureMouse();
                            Cancel();
                        }
                    }
                }
                else
                {
                    new MessageBoxWindow("", "현재 층에 해당 센서가 존재하지 않습니다.", "").ShowDialog();
                    return;
                }
            }
            else
            {
                // Third step: scan the canvas children in order and select the first sensor
                // control whose name equals the text exactly; num records whether one was found.
                var num = 0;
                for (var i = 0; i < _monitoringPageViewModel_Total.content.Children.Count; i++)
                {
                    var aSNNodeUserControl = _monitoringPageViewModel_Total.content.Children[i] as ASNNodeUserControl;
                    if (aSNNodeUserControl != null)
                    {
                        var aSNNodeUserControlViewModel =
                            aSNNodeUserControl.DataContext as ASNNodeUserControlViewModel;
                        // A non-matching ASN control skips to the next child, so the LSN check
                        // below runs only for children that are not ASN controls.
                        if (aSNNodeUserControlViewModel == null || aSNNodeUserControlViewModel.sensorData.name !=
                            FireSearchText)
                        {
                            continue;
                        }

                        aSNNodeUserControlViewModel.SelectSingleNode();
                        aSNNodeUserControlViewModel.SelectSingleCaptureMouse();
                        num++;
                        break;
                    }

                    var lSNNodeUserControl = _monitoringPageViewModel_Total.content.Children[i] as LSNNodeUserControl;
                    if (lSNNodeUserControl != null)
                    {
                        var lSNNodeUserControlViewModel =
                            lSNNodeUserControl.DataContext as LSNNodeUserControlViewModel;
                        if (lSNNodeUserControlViewModel != null && lSNNodeUserControlViewModel.sensorData.name ==
                            FireSearchText)
                        {
                            lSNNodeUserControlViewModel.SelectSingleNode();
                            lSNNodeUserControlViewModel.SelectSingleCaptureMouse();
                            num++;
                            break;
                        }
                    }
                }

                if (num > 0)
                {
                    Cancel();
                }
                else
                {
                    new MessageBoxWindow("", "현재 층에 해당 센서가 존재하지 않습니다.", "").ShowDialog();
                    return;
                }
            }
        }
        else
        {
            // Converts the stored int MAC back to the uint key type of buf_Nodes.
            var fireDeviceMac = Convert.ToUInt32(searchItem.DeviceMac);
            if (_monitoringPageViewModel_Total.buf_Nodes.TryGetValue(fireDeviceMac, out var value2))
            {
                var dataContext2 = value2.DataContext;
                var asnNode2 = dataContext2 as ASNNodeUserControlViewModel;
                if (asnNode2 != null)
                {
                    asnNode2.SelectSingleNode();
                    asnNode2.SelectSingleCaptureMouse();
                }
                else
                {
                    var lsnNode2 = dataContext2 as LSNNodeUserControlViewModel;
                    if (lsnNode2 != null)
                    {
                        lsnNode2.SelectSingleNode();
                        lsnNode2.SelectSingleCaptureMouse();
                    }
                }
            }
        }

        // Reached after a suggestion match, or after a numeric key whose control is neither sensor
        // type; both close the window.
        Cancel();
    }

    /// <summary>
    /// Async void so the command can await the database query.
    /// </summary>
    private async void CmdSearchTag()
    {
        if (TagSearchText == "")
        {
            new MessageBoxWindow("", "태그 MAC 또는 이름을 입력해주세요.", "").ShowDialog();
            return;
        }

        // The query gets the raw text, which the prompt at 266 describes as a tag MAC or name.
        var tagItem = await selectQuery_Postgre.GetTagLocationSearchDataListAsync(TagSearchText);
        if (tagItem != null)
        {
            if (tagItem.Count > 0)
            {
                var num = 0;
                // Walks every canvas child so each area overlay is either shown or collapsed; only
                // the first returned row's area id is compared, so several rows still highlight
                // one area id.
                for (var i = 0; i < _monitoringPageViewModel_Total.content.Children.Count; i++)
                {
                    var tagAreaInfoUserControl = _monitoringPageViewModel_Total.content.Children[i] as TagAreaInfoUserControl;
                    if (tagAreaInfoUserControl != null)
                    {
                        var tagAreaInfoUserControlViewModel =
                            tagAreaInfoUserControl.DataContext as TagAreaInfoUserControlViewModel;
                        if (tagAreaInfoUserControlViewModel != null)
                        {
                            // Matching areas become visible and are raised above other elements;
                            // all others are collapsed, even when nothing matches and the window
                            // stays open.
                            if (tagAreaInfoUserControlViewModel.ID == tagItem[0].area_id)
                            {
                                tagAreaInfoUserControlViewModel.VISI_AREA = Visibility.Visible;
                                num++;
                                tagAreaInfoUserControlViewModel.BringToFront(tagAreaInfoUserControl);
                            }
                            else
                            {
                                tagAreaInfoUserControlViewModel.VISI_AREA = Visibility.Collapsed;
                            }
                        }
                    }
                }

                // num counts areas on this floor that have the tag's area id; zero means the tag
                // is located elsewhere.
                if (num > 0)
                {
                    Cancel();
                }
                else
                {
                    new MessageBoxWindow("", "현재 층에 위치하지 않습니다.", "").ShowDialog();
                }
            }
            else
            {
                // An empty result list means the tag is unknown; a null result shows no message
                // and leaves the window open.
                new MessageBoxWindow("", "존재하지 않는 태그입니다.", "").ShowDialog();
            }
        }
    }

    /// <summary>
    /// Every exit path comes through here; the null check covers a view model built without a
    /// window.
    /// </summary>
    private void Cancel()
    {
        if (_floorDeviceSearchWindow != null)
        {
            _floorDeviceSearchWindow.Close();
        }
    }
}
