/*
 * Lets the user look up a company by name and sends the chosen name back to the visitor settings
 * view model. The list comes from PostgreSQL, filtered by TxtCompanyNameSearch, and replaces the
 * Companys collection on each load or search. Column sorting happens in memory. A header click
 * flips that column's direction flag, clears the other flags and rebuilds Companys from the sorted
 * sequence. Picking a row writes its CompanyName into TxtVisitorCompany and closes the window.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Pages.Settings;
using BraveTor.Views.Windows;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;


namespace BraveTor.ViewModels.Windows
{
    internal class CompanySearchWindowViewModel : NotifyPropertyChanged
    {
        private ObservableCollection<CompanyDataObject> _companys = new ObservableCollection<CompanyDataObject>();
        private CompanyDataObject _selectedCompany;

        private string _TxtCompanyNameSearch = "";

        private int _listOrderColumnIndex;

        /// <summary>
        /// Starts true, unlike the other two flags. The first click on the company-name column
        /// therefore sorts descending, while the first click on either other column sorts
        /// ascending.
        /// </summary>
        private bool _isAscending_CompanyNameColumn = true;
        private bool _isAscending_BusinessNumberColumn;
        private bool _isAscending_CeoNameColumn;

        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        private SettingTagViewModel_Visitor _settingTagViewModel_Visitor;
        private CompanySearchWindow _companySearchWindow;

        public ObservableCollection<CompanyDataObject> Companys { get => _companys; set { if (_companys != value) { _companys = value; OnPropertyChanged(nameof(Companys)); } } }
        public CompanyDataObject SelectedCompany { get => _selectedCompany; set { if (_selectedCompany != value) { _selectedCompany = value; OnPropertyChanged(nameof(SelectedCompany)); } } }
        public string TxtCompanyNameSearch { get => _TxtCompanyNameSearch; set { _TxtCompanyNameSearch = value; OnPropertyChanged(nameof(TxtCompanyNameSearch)); } }
        public ICommand SearchCommand { get; set; }
        public ICommand SearchResetCommand { get; set; }
        public ICommand CompanyChangedCommand { get; set; }
        public ICommand ListOrderChangeCommand { get; set; }


        public CompanySearchWindowViewModel(SettingTagViewModel_Visitor settingTagViewModel_Visitor, CompanySearchWindow companySearchWindow)
        {
            _settingTagViewModel_Visitor = settingTagViewModel_Visitor;
            _companySearchWindow = companySearchWindow;

            SearchCommand = new RelayCommand(CmdSearch);
            SearchResetCommand = new RelayCommand(CmdSearchReset);
            CompanyChangedCommand = new RelayCommand(CmdCompanyChanged);
            ListOrderChangeCommand = new RelayCommand<string>(CmdListOrderChange);


            _companySearchWindow.Loaded += _companySearchWindow_Loaded;
            _companySearchWindow.Closed += _companySearchWindow_Closed;
        }

        private void _companySearchWindow_Loaded(object sender, RoutedEventArgs e)
        {
            GetCompanys();
        }

        private void _companySearchWindow_Closed(object sender, System.EventArgs e)
        {

        }

        private async void CmdSearch()
        {

            GetCompanys();
        }

        private async void CmdSearchReset()
        {
            // Clears the filter so the reload fetches companies of any name.
            TxtCompanyNameSearch = "";
            GetCompanys();
        }

        private async void CmdCompanyChanged()
        {
            // Does nothing without a selection. Otherwise the name is handed back and the window
            // closes.
            if (SelectedCompany != null)
            {
                _settingTagViewModel_Visitor.TxtVisitorCompany= SelectedCompany.CompanyName;
                _companySearchWindow.Close();
            }
        }

        private async void GetCompanys()
        {
            // Assigning a new collection raises the Companys change. Rows arrive in the query's
            // order and any earlier in-memory sort is not reapplied, although the direction flags
            // keep their state.
            Companys = await selectQuery_Postgre.GetCompanyDataListAsync( TxtCompanyNameSearch);
        }

        private void CmdListOrderChange(string parameter)
        {
            // Columns are 0 company name, 1 business number, 2 CEO name. Convert.ToInt32 yields 0
            // for a null parameter, which selects the company-name column. Other values change no
            // flags and sort nothing.
            int SortColumn = Convert.ToInt32(parameter);
            _listOrderColumnIndex = SortColumn;
            switch (SortColumn)
            {
                case 0:     // 업체명 정렬
                    if (_isAscending_CompanyNameColumn)
                    {
                        _isAscending_CompanyNameColumn = false;
                    }
                    else
                    {
                        _isAscending_CompanyNameColumn = true;
                    }

                    _isAscending_BusinessNumberColumn = false;
                    _isAscending_CeoNameColumn = false;

                    // The flag is flipped before this call, so it carries the direction for this
                    // click.
                    SortDeviceTableData(_listOrderColumnIndex, _isAscending_CompanyNameColumn);
                    break;
                case 1:     // 사업자 번호 정렬
                    if (_isAscending_BusinessNumberColumn)
                    {
                        _isAscending_BusinessNumberColumn = false;
                    }
                    else
                    {
                        _isAscending_BusinessNumberColumn = true;
                    }

                    _isAscending_CompanyNameColumn = false;
                    _isAscending_CeoNameColumn = false;
                    SortDeviceTableData(_listOrderColumnIndex, _isAscending_BusinessNumberColumn);

                    break;
                case 2:     // 대표자명 정렬
                    if (_isAscending_CeoNameColumn)
                    {
                        _isAscending_CeoNameColumn = false;
                    }
                    else
                    {
                        _isAscending_CeoNameColumn = true;
                    }

                    _isAscending_BusinessNumberColumn = false;
                    _isAscending_CompanyNameColumn = false;
                    SortDeviceTableData(_listOrderColumnIndex, _isAscending_CeoNameColumn);

                    break;
            }
        }

        private void SortDeviceTableData(int sortColumn, bool isAscending)
        {
            // An empty or missing list has nothing to order. The flags the caller just flipped
            // stay as they are.
            if (Companys == null || Companys.Count == 0)
            {
                return;
            }
            IOrderedEnumerable<CompanyDataObject> sorted;

            
            switch (sortColumn)
            {
                case 0: // 업체명
                    // OrderBy is a stable sort, so rows with equal keys keep their current
                    // relative order.
                    sorted = isAscending ? Companys.OrderBy(x => x.CompanyName)
                                         : Companys.OrderByDescending(x => x.CompanyName);
                    break;
                case 1: // 사업자 번호
                    sorted = isAscending ? Companys.OrderBy(x => x.BusinessNumber)
                                         : Companys.OrderByDescending(x => x.BusinessNumber);
                    break;
                case 2: // 대표자명
                    sorted = isAscending ? Companys.OrderBy(x => x.CeoName)
                                         : Companys.OrderByDescending(x => x.CeoName);
                    break;
                default:
                    return;
            }

            // A new collection is built instead of moving items in place. Assigning it through the
            // property raises the change that refreshes the grid.
            Companys = new ObservableCollection<CompanyDataObject>(sorted);

        }
    }
}
