/*
 * Runs a window for bulk-registering devices from an Excel sheet: it writes a protected template
 * workbook, reads a chosen .xlsx into row objects, checks every row against the database, then
 * inserts them. Loading a file fills TxtFilePath and _excelRowDataList, and Save needs both. A
 * save pass runs a zone lookup, an in-file MAC duplicate check, a database MAC duplicate check and
 * a type check on every row, then reads three shared flags. Only when all three flags stay false
 * does it insert each row in order and close the window with DialogResult true. _pageType picks
 * which template is written, and any value other than 1 or 2 shows an error on every action except
 * close.
 */
using System.IO;
using Microsoft.Win32;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.Views.Windows;
using System.Diagnostics;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using static BraveTor.DataBaseQueryBuilding.InsertQuery_Postgre;
using static BraveTor.DataBaseQueryBuilding.SelectQuery_Postgre;

namespace BraveTor.ViewModels.Windows
{
    /// <summary>
    /// Built by the window it drives; it keeps that window to set DialogResult and close it, and
    /// sets the reference to null once the window is closed.
    /// </summary>
    internal class ExcelUploadWindowViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Only 1 and 2 are handled. Reading and saving treat both values the same way, and only
        /// the downloaded template differs.
        /// </summary>
        int _pageType;
        /// <summary>
        /// The bound path text also gates Save: while it is blank, Save shows the "select a file"
        /// message. Every failed read and every failed save check resets it to blank.
        /// </summary>
        public string TxtFilePath
        {
            get => _TxtFilePath; set
            {
                _TxtFilePath = value;
                OnPropertyChanged(nameof(TxtFilePath));
            }
        }
        string _TxtFilePath = "";

        /// <summary>
        /// One query builder of each kind is created per view model and reused for every row and
        /// every save pass.
        /// </summary>
        SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();
        InsertQuery_Postgre insertQuery_Postgre = new InsertQuery_Postgre();

        /// <summary>
        /// Holds the rows kept by the last read. ReadExcelFile clears it before reading, so loading
        /// a second file replaces the rows instead of adding to them.
        /// </summary>
        List<ExcelRowDataObject> _excelRowDataList { get; set; } = new List<ExcelRowDataObject>();
        ExcelUploadWindow _excelUploadWindow;

        /// <summary>
        /// Each command is bound to a parameterless handler here, so the four buttons work as soon
        /// as the window is built.
        /// </summary>
        public ExcelUploadWindowViewModel(ExcelUploadWindow excelUploadWindow, int pageType)
        {
            _excelUploadWindow = excelUploadWindow;
            _pageType = pageType;

            SaveButtonClickCommand = new RelayCommand(CmdSaveButtonClick);
            CloseButtonClickCommand = new RelayCommand(CmdCloseButtonClick);
            DownloadExcelTemplateCommand = new RelayCommand(CmdDownloadExcelTemplate);
            LoadExcelCommand = new RelayCommand(CmdLoadExcel);
        }

        /// <summary>
        /// The three flags are shared state for one save pass. They are reset to false at its start
        /// and only set to true by the per-row checks, so any one bad row fails the whole file.
        /// </summary>
        bool _findZoneError = false; //사이트,시설,층 ID 일치 그룹 검색 불가 여부
        bool _findMacDuplication = false; //MAC 중복 여부
        bool _findTypeError = false; //디바이스 타입 오입력 여부


        public ICommand SaveButtonClickCommand { get; }
        /// <summary>
        /// Validates every loaded row before inserting any of them. Nothing is written to the
        /// database unless all rows pass the zone, MAC and type checks.
        /// </summary>
        async void CmdSaveButtonClick()
        {
            if (!string.IsNullOrWhiteSpace(TxtFilePath))
            {
                switch (_pageType)
                {
                    case 1:
                    case 2:
                        if (_excelRowDataList.Count > 0)
                        {
                            _findZoneError = false;
                            _findMacDuplication = false;
                            _findTypeError = false;

                            // HashSet.Add returns false when the key is already present. For
                            // example, two sensor rows with MAC "40000001" and "040000001" both
                            // give "S:40000001", so the second Add fails and the duplicate flag is
                            // set.
                            HashSet<string> seenMacKeys = new HashSet<string>();
                            foreach (var rowData in _excelRowDataList)
                            {
                                string macKey = GetMacClassKey(rowData);
                                // A null key means an unrecognised type. Such rows are left out of
                                // the in-file check, and the type check below flags them instead.
                                if (macKey != null && !seenMacKeys.Add(macKey))
                                {
                                    _findMacDuplication = true;
                                }
                                // Rows are checked one at a time, and the loop does not stop at
                                // the first failure. CheckZoneError also writes the site, building
                                // and floor ids into the row, and the later insert needs those
                                // ids.
                                await CheckZoneError(rowData);
                                await CheckMacDuplication_FireDevice(rowData);
                            }

                            // The flags are tested in a fixed order, so only one message is shown
                            // even if several kinds of error occurred: zone errors first, then MAC
                            // duplicates, then bad types.
                            if (_findZoneError == false)
                            {
                                if (_findMacDuplication == false)
                                {
                                    if (_findTypeError == false)
                                    {
                                        //모든 코드 통과시 DB에 데이터 추가
                                        foreach (var rowData in _excelRowDataList)
                                        {
                                            // Inserts run one after another in sheet order, each
                                            // using the ids CheckZoneError filled in during the
                                            // check loop.
                                            await InsertData_FireDevice(rowData);
                                        }

                                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow("알림", "일괄 업로드를 완료하였습니다.", "");
                                        messageBoxWindow.ShowDialog();

                                        // DialogResult true tells the code that opened the window
                                        // that an upload completed. The close button sets false
                                        // instead.
                                        _excelUploadWindow.DialogResult = true;
                                        _excelUploadWindow.Close();
                                        _excelUploadWindow = null; //창이 닫힐때 명시적으로 null값 대입
                                    }
                                    else
                                    {
                                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "잘못된 타입이 존재합니다.", "파일을 다시한번 확인해주세요.");
                                        messageBoxWindow.ShowDialog();

                                        // Only the path is cleared and the loaded rows are kept,
                                        // so the next Save reports that no file is selected until
                                        // a file is loaded again.
                                        TxtFilePath = "";
                                        _findTypeError = false;
                                    }
                                }
                                else
                                {
                                    MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "중복된 MAC이 존재합니다.", "파일을 다시한번 확인해주세요.");
                                    messageBoxWindow.ShowDialog();

                                    TxtFilePath = "";
                                    _findMacDuplication = false;
                                }
                            }
                            else
                            {
                                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "사이트, 시설, 층 중에 잘못된 입력값이 존재합니다.", "파일을 다시한번 확인해주세요.");
                                messageBoxWindow.ShowDialog();

                                TxtFilePath = "";
                                _findZoneError = false;
                            }
                        }
                        else
                        {
                            // This is reached when the file was read but no row passed
                            // ReadExcelFile's blank and numeric-MAC filter, for example a template
                            // with only its instruction rows filled.
                            MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "추가할 데이터가 없습니다.", "파일을 다시한번 확인해주세요.");
                            messageBoxWindow.ShowDialog();

                            TxtFilePath = "";
                        }
                        break;
                    default:
                        MessageBoxWindow messageBoxWindow1 = new MessageBoxWindow("에러", "잘못된 프로세스입니다.", "");
                        messageBoxWindow1.ShowDialog();

                        TxtFilePath = "";
                        break;
                }
            }
            else
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "파일을 선택해주세요.", "");
                messageBoxWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Builds either a sensor object or a gateway object, depending on which group the row's
        /// type code falls in, and sends it to the matching insert query. Convert.ToUInt32 does not
        /// throw for these rows, because ReadExcelFile keeps only rows whose MAC passed
        /// uint.TryParse. A type outside both groups inserts nothing, but a save pass never gets
        /// here with one because CheckMacDuplication_FireDevice sets the type flag for it.
        /// </summary>
        async Task InsertData_FireDevice(ExcelRowDataObject rowData)
        {
            switch (rowData.device_type)
            {
                case "ASN-400M":
                case "LSN-404L":
                case "LSN-405L":
                case "LSN-406L":
                    {
                        SOLDERASensorDataObject addSensorDataObject = new SOLDERASensorDataObject(Convert.ToUInt32(rowData.device_mac), rowData.device_type, "")
                        {
                            name = rowData.device_name ?? "",
                            site_name = rowData.site_name ?? "",
                            building_name = rowData.building_name ?? "",
                            floor_name = rowData.floor_name ?? "",
                            site_id = rowData.site_id,
                            building_id = rowData.building_id,
                            floor_id = rowData.floor_id
                        };
                        await insertQuery_Postgre.InsertFireSensorDataAsync(addSensorDataObject);
                        break;
                    }
                case "AGW-400M":
                case "MGW-100":
                case "AGW-447":
                    {
                        SOLDERAGatewayDataObject addGatewayDataObject = new SOLDERAGatewayDataObject(Convert.ToUInt32(rowData.device_mac), rowData.device_type, "")
                        {
                            name = rowData.device_name ?? "",
                            site_name = rowData.site_name ?? "",
                            building_name = rowData.building_name ?? "",
                            floor_name = rowData.floor_name ?? "",
                            site_id = rowData.site_id,
                            building_id = rowData.building_id,
                            floor_id = rowData.floor_id
                        };
                        await insertQuery_Postgre.InsertFireGatewayDataAsync(addGatewayDataObject);
                        break;
                    }
            }
        }

        public ICommand CloseButtonClickCommand { get; }
        /// <summary>
        /// Sets DialogResult false before closing so the opener can tell a cancel from a finished
        /// upload.
        /// </summary>
        void CmdCloseButtonClick()
        {
            _excelUploadWindow.DialogResult = false;

            _excelUploadWindow.Close();
            _excelUploadWindow = null; //창이 닫힐때 명시적으로 null값 대입
        }


        /// <summary>
        /// Looks up the row's zone in the database. On a hit, it copies the first three columns of
        /// the first result row into the row's site, building and floor ids. An empty result sets
        /// the zone flag and leaves the ids untouched.
        /// </summary>
        async Task CheckZoneError(ExcelRowDataObject rowData)
        {
            List<List<string>> result = new List<List<string>>();
            result = await selectQuery_Postgre.GetZoneDataAsync(rowData);

            if (result.Count > 0)
            {
                // The ids come back as strings and are converted with Convert.ToInt32. If the
                // query returns several rows, only the first is used.
                rowData.site_id = Convert.ToInt32(result[0][0]);
                rowData.building_id = Convert.ToInt32(result[0][1]);
                rowData.floor_id = Convert.ToInt32(result[0][2]);
            }
            else
            {
                _findZoneError = true;
            }
        }


        /// <summary>
        /// Builds the key used to find duplicate MACs within one file. The prefix keeps sensors and
        /// gateways apart, so sensor "S:1879000001" and gateway "G:1879000001" do not clash.
        /// Parsing to uint makes "0040000001" and "40000001" the same key, and uint.Parse does not
        /// throw here because only numeric MACs survive the read.
        /// </summary>
        private static string GetMacClassKey(ExcelRowDataObject rowData)
        {
            switch (rowData.device_type)
            {
                case "ASN-400M":
                case "LSN-404L":
                case "LSN-405L":
                case "LSN-406L":
                    return "S:" + uint.Parse(rowData.device_mac);
                case "AGW-400M":
                case "MGW-100":
                case "AGW-447":
                    return "G:" + uint.Parse(rowData.device_mac);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Asks the database whether this MAC already exists in the table for the type's group. Any
        /// returned row sets the duplicate flag.
        /// </summary>
        async Task CheckMacDuplication_FireDevice(ExcelRowDataObject rowData)
        {
            List<List<string>> result = new List<List<string>>();

            switch (rowData.device_type)
            {
                case "ASN-400M":
                case "LSN-404L":
                case "LSN-405L":
                case "LSN-406L":
                    result = await selectQuery_Postgre.GetFireSensorMacDuplicationAsync(rowData);
                    break;
                case "AGW-400M":
                case "MGW-100":
                case "AGW-447":
                    result = await selectQuery_Postgre.GetFireGatewayMacDuplicationAsync(rowData);
                    break;
                default:
                    // With an unknown type, result stays the empty list created above, so this
                    // path sets only the type flag and never the duplicate flag.
                    _findTypeError = true;
                    break;
            }

            if (result.Count > 0)
            {
                _findMacDuplication = true;
            }
        }

        #region 엑셀양식 다운받기
        public ICommand DownloadExcelTemplateCommand { get; }
        /// <summary>
        /// Both branches differ only in the suggested file name and the builder they call.
        /// Cancelling the save dialog does nothing.
        /// </summary>
        void CmdDownloadExcelTemplate()
        {
            switch (_pageType)
            {
                case 1://다종합 감지장치용 양식
                    SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                      saveFileDialog1.Filter = "Excel 파일 (*.xlsx)|*.xlsx";
                    saveFileDialog1.Title = "엑셀 파일 저장";
                    saveFileDialog1.FileName = "Oblalix 4-in-1 업로드 양식.xlsx";
                    if (saveFileDialog1.ShowDialog() == true)
                    {
                        string filePath = saveFileDialog1.FileName;
                        CreateTemplate_MultiFire(filePath);
                    }
                    break;
                case 2://하이브리드 감지장치용 양식
                    SaveFileDialog saveFileDialog2 = new SaveFileDialog();
                    saveFileDialog2.Filter = "Excel 파일 (*.xlsx)|*.xlsx";
                    saveFileDialog2.Title = "엑셀 파일 저장";
                    saveFileDialog2.FileName = "Oblalix Hybrid 업로드 양식.xlsx";
                    if (saveFileDialog2.ShowDialog() == true)
                    {
                        string filePath = saveFileDialog2.FileName;
                        CreateTemplate_HybridFire(filePath);
                    }
                    break;
                default:
                    MessageBoxWindow messageBoxWindow1 = new MessageBoxWindow("에러", "잘못된 프로세스입니다.", "");
                    messageBoxWindow1.ShowDialog();
                    break;
            }
        }

        /// <summary>
        /// Builds the variant-1 template in memory, protects the sheet, writes it to the chosen
        /// path and opens it with the shell. Its columns 0–5 match the cell indexes ReadExcelFile
        /// reads.
        /// </summary>
        void CreateTemplate_MultiFire(string parFilePath)
        {
            IWorkbook workbook = new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Oblalix 4-in-1");

            //입력 가능한 셀 서식 (잠금 해제)
            ICellStyle unlockedStyle = workbook.CreateCellStyle();
            unlockedStyle.IsLocked = false;

            //일괄 서식 설정
            for (int i = 0; i <= 5; i++)
            {
                // The default style for columns 0–5 is unlocked. Empty cells the user fills in
                // below the samples therefore stay editable once the sheet is protected, while
                // header and note cells stay locked.
                sheet.SetDefaultColumnStyle(i, unlockedStyle);
            }
            for (int i = 0; i < 6; i++)
            {
                sheet.SetColumnWidth(i, 6000);
            }
            // Column 7 holds the notes and is made much wider than the data columns. Column 6
            // keeps the default width and is left blank as a gap.
            sheet.SetColumnWidth(7, 30000);

            //헤더 서식 설정
            ICellStyle headerStyle = workbook.CreateCellStyle();
            IFont headerFont = workbook.CreateFont();
            headerFont.IsBold = true;
            headerStyle.SetFont(headerFont);
            headerStyle.FillForegroundColor = IndexedColors.Yellow.Index;
            headerStyle.FillPattern = FillPattern.SolidForeground;
            headerStyle.BorderTop = BorderStyle.Medium;
            headerStyle.BorderBottom = BorderStyle.Medium;
            headerStyle.BorderRight = BorderStyle.Medium;
            headerStyle.TopBorderColor = IndexedColors.Black.Index;
            headerStyle.BottomBorderColor = IndexedColors.Black.Index;
            headerStyle.RightBorderColor = IndexedColors.Black.Index;
            // Cell locking only has an effect after ProtectSheet is called below.
            headerStyle.IsLocked = true;

            //안내문 서식 설정
            ICellStyle noteStyle = workbook.CreateCellStyle();
            noteStyle.FillForegroundColor = IndexedColors.LightYellow.Index;
            noteStyle.FillPattern = FillPattern.SolidForeground;
            noteStyle.IsLocked = true;

            //컬럼 헤더 작성
            IRow headerRow = sheet.CreateRow(0);
            // The header order must match ReadExcelFile's cell indexes: 0 MAC, 1 name, 2 type, 3
            // site, 4 building, 5 floor.
            string[] headers = { "MAC", "디바이스 이름", "디바이스 타입", "사이트", "시설", "층" };
            for (int i = 0; i < headers.Length; i++)
            {
                ICell cell = headerRow.CreateCell(i);
                cell.SetCellValue(headers[i]);
                cell.CellStyle = headerStyle;
            }

            //2번 라인
            IRow row1 = sheet.CreateRow(1);
            // Each content row has eight entries: six data columns, a blank spacer at index 6 and
            // a note at index 7. The j == 7 test gives only the note its locked fill style.
            string[] contents1 = { "1879000001", "중계기-1", "AGW-400M", "SOLDERA", "WE 시설", "1F", "", "* 해당 엑셀양식은 Oblalix 4-in-1 디바이스 일괄등록 기능을 위한 양식입니다." };
            for (int j = 0; j < contents1.Length; j++)
            {
                ICell cell = row1.CreateCell(j);
                cell.SetCellValue(contents1[j]);
                cell.CellStyle = j == 7 ? noteStyle : unlockedStyle;
            }

            //3번 라인
            IRow row2 = sheet.CreateRow(2);
            string[] contents2 = { "1879000002", "중계기-2", "MGW-100", "SOLDERA", "WE 시설", "1F", "", "* 아래 표에 있는 샘플 데이터와 동일한 양식으로 디바이스 목록을 작성하시면 됩니다." };
            for (int j = 0; j < contents2.Length; j++)
            {
                ICell cell = row2.CreateCell(j);
                cell.SetCellValue(contents2[j]);
                cell.CellStyle = j == 7 ? noteStyle : unlockedStyle;
            }

            //4번 라인
            IRow row3 = sheet.CreateRow(3);
            string[] contents3 = { "40000001", "복합센서-1", "ASN-400M", "SOLDERA", "WE 시설", "1F", "", "(샘플데이터는 지우고 실제 데이터 입력)" };
            for (int j = 0; j < contents3.Length; j++)
            {
                ICell cell = row3.CreateCell(j);
                cell.SetCellValue(contents3[j]);
                cell.CellStyle = j == 7 ? noteStyle : unlockedStyle;
            }

            //5번 라인
            IRow row4 = sheet.CreateRow(4);
            string[] contents4 = { "40000002", "복합센서-2", "ASN-400M", "SOLDERA", "WE 시설", "1F", "", "* 디바이스 타입, 사이트, 시설, 층은 등록된 기존의 것들과 동일하게 입력하셔야 합니다." };
            for (int j = 0; j < contents4.Length; j++)
            {
                ICell cell = row4.CreateCell(j);
                cell.SetCellValue(contents4[j]);
                cell.CellStyle = j == 7 ? noteStyle : unlockedStyle;
            }

            //6번 라인
            IRow row5 = sheet.CreateRow(5);
            string[] contents5 = { "", "", "", "", "", "", "", " (대소문자 및 특수문자 구분되니  오타에 주의)" };
            for (int j = 0; j < contents5.Length; j++)
            {
                ICell cell = row5.CreateCell(j);
                cell.SetCellValue(contents5[j]);
                cell.CellStyle = j == 7 ? noteStyle : unlockedStyle;
            }

            //7번 라인
            IRow row6 = sheet.CreateRow(6);
            string[] contents6 = { "", "", "", "", "", "", "", "* 중계기 타입 종류 : AGW-400M, MGW-100" };
            for (int j = 0; j < contents6.Length; j++)
            {
                ICell cell = row6.CreateCell(j);
                cell.SetCellValue(contents6[j]);
                cell.CellStyle = j == 7 ? noteStyle : unlockedStyle;
            }

            //8번 라인
            IRow row7 = sheet.CreateRow(7);
            string[] contents7 = { "", "", "", "", "", "", "", "* 감지기 타입 종류 : ASN-400M" };
            for (int j = 0; j < contents7.Length; j++)
            {
                ICell cell = row7.CreateCell(j);
                cell.SetCellValue(contents7[j]);
                cell.CellStyle = j == 7 ? noteStyle : unlockedStyle;
            }

            // Protection turns on the IsLocked settings above.
            sheet.ProtectSheet("");

            //리턴
            try
            {
                // FileMode.Create overwrites an existing file. Any failure while writing or
                // opening the file lands in the catch below, whose message suggests a file of the
                // same name is open.
                using (var stream = new FileStream(parFilePath, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(stream, false);
                }
                workbook.Close();
                // With UseShellExecute set, the saved .xlsx opens in whatever program the system
                // links to that extension.
                Process.Start(new ProcessStartInfo(parFilePath, "") { UseShellExecute = true });
            }
            catch
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "엑셀파일 생성을 실패하였습니다.", "동일한 이름의 파일이 열려있는지 확인해주세요.");
                messageBoxWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Same layout, styles and save path as CreateTemplate_MultiFire. Only the sheet name, the
        /// sample rows and the type lists in the notes differ.
        /// </summary>
        void CreateTemplate_HybridFire(string parFilePath)
        {
            IWorkbook workbook = new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Oblalix Hybrid");

            //입력 가능한 셀 서식 (잠금 해제)
            ICellStyle unlockedStyle = workbook.CreateCellStyle();
            unlockedStyle.IsLocked = false;

            //일괄 서식 설정
            for (int i = 0; i <= 5; i++)
            {
                sheet.SetDefaultColumnStyle(i, unlockedStyle);
            }
            for (int i = 0; i < 6; i++)
            {
                sheet.SetColumnWidth(i, 6000);
            }
            sheet.SetColumnWidth(7, 30000);

            //헤더 서식 설정
            ICellStyle headerStyle = workbook.CreateCellStyle();
            IFont headerFont = workbook.CreateFont();
            headerFont.IsBold = true;
            headerStyle.SetFont(headerFont);
            headerStyle.FillForegroundColor = IndexedColors.Yellow.Index;
            headerStyle.FillPattern = FillPattern.SolidForeground;
            headerStyle.BorderTop = BorderStyle.Medium;
            headerStyle.BorderBottom = BorderStyle.Medium;
            headerStyle.BorderRight = BorderStyle.Medium;
            headerStyle.TopBorderColor = IndexedColors.Black.Index;
            headerStyle.BottomBorderColor = IndexedColors.Black.Index;
            headerStyle.RightBorderColor = IndexedColors.Black.Index;
            headerStyle.IsLocked = true;

            //안내문 서식 설정
            ICellStyle noteStyle = workbook.CreateCellStyle();
            noteStyle.FillForegroundColor = IndexedColors.LightYellow.Index;
            noteStyle.FillPattern = FillPattern.SolidForeground;
            noteStyle.IsLocked = true;

            //컬럼 헤더 작성
            IRow headerRow = sheet.CreateRow(0);
            string[] headers = { "MAC", "디바이스 이름", "디바이스 타입", "사이트", "시설", "층" };
            for (int i = 0; i < headers.Length; i++)
            {
                ICell cell = headerRow.CreateCell(i);
                cell.SetCellValue(headers[i]);
                cell.CellStyle = headerStyle;
            }

            //2번 라인
            IRow row1 = sheet.CreateRow(1);
            string[] contents1 = { "1879000001", "중계기-1", "AGW-447", "SOLDERA", "WE 시설", "1F", "", "* 해당 엑셀양식은 Oblalix Hybrid 디바이스 일괄등록 기능을 위한 양식입니다." };
            for (int j = 0; j < contents1.Length; j++)
            {
                ICell cell = row1.CreateCell(j);
                cell.SetCellValue(contents1[j]);
                cell.CellStyle = j == 7 ? noteStyle : unlockedStyle;
            }

            //3번 라인
            IRow row2 = sheet.CreateRow(2);
            string[] contents2 = { "1879000002", "중계기-2", "MGW-100", "SOLDERA", "WE 시설", "1F", "", "* 아래 표에 있는 샘플 데이터와 동일한 양식으로 디바이스 목록을 작성하시면 됩니다." };
            for (int j = 0; j < contents2.Length; j++)
            {
                ICell cell = row2.CreateCell(j);
                cell.SetCellValue(contents2[j]);
                cell.CellStyle = j == 7 ? noteStyle : unlockedStyle;
            }

            //4번 라인
            IRow row3 = sheet.CreateRow(3);
            string[] contents3 = { "40400001", "정온식센서-1", "LSN-404L", "SOLDERA", "WE 시설", "1F", "", "(샘플데이터는 지우고 실제 데이터 입력)" };
            for (int j = 0; j < contents3.Length; j++)
            {
                ICell cell = row3.CreateCell(j);
                cell.SetCellValue(contents3[j]);
                cell.CellStyle = j == 7 ? noteStyle : unlockedStyle;
            }

            //5번 라인
            IRow row4 = sheet.CreateRow(4);
            string[] contents4 = { "40500001", "차동식센서-2", "LSN-405L", "SOLDERA", "WE 시설", "1F", "", "* 디바이스 타입, 사이트, 시설, 층은 등록된 기존의 것들과 동일하게 입력하셔야 합니다." };
            for (int j = 0; j < contents4.Length; j++)
            {
                ICell cell = row4.CreateCell(j);
                cell.SetCellValue(contents4[j]);
                cell.CellStyle = j == 7 ? noteStyle : unlockedStyle;
            }

            //6번 라인
            IRow row5 = sheet.CreateRow(5);
            // Unlike the variant-1 template, this row has full sample data, so in this template
            // rows 1–5 are all read as devices if the user leaves them in place.
            string[] contents5 = { "40600001", "광전식센서-3", "LSN-406L", "SOLDERA", "WE 시설", "1F", "", " (대소문자 및 특수문자 구분되니  오타에 주의)" };
            for (int j = 0; j < contents5.Length; j++)
            {
                ICell cell = row5.CreateCell(j);
                cell.SetCellValue(contents5[j]);
                cell.CellStyle = j == 7 ? noteStyle : unlockedStyle;
            }

            //7번 라인
            IRow row6 = sheet.CreateRow(6);
            string[] contents6 = { "", "", "", "", "", "", "", "* 중계기 타입 종류 : AGW-447, MGW-100" };
            for (int j = 0; j < contents6.Length; j++)
            {
                ICell cell = row6.CreateCell(j);
                cell.SetCellValue(contents6[j]);
                cell.CellStyle = j == 7 ? noteStyle : unlockedStyle;
            }

            //8번 라인
            IRow row7 = sheet.CreateRow(7);
            string[] contents7 = { "", "", "", "", "", "", "", "* 감지기 타입 종류 : LSN-404L, LSN-405L, LSN-406L" };
            for (int j = 0; j < contents7.Length; j++)
            {
                ICell cell = row7.CreateCell(j);
                cell.SetCellValue(contents7[j]);
                cell.CellStyle = j == 7 ? noteStyle : unlockedStyle;
            }

            // Protection turns on the IsLocked settings above, so only columns 0–5 outside the
            // header stay editable.
            sheet.ProtectSheet("");

            //리턴
            try
            {
                using (var stream = new FileStream(parFilePath, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(stream, false);
                }
                workbook.Close();
                Process.Start(new ProcessStartInfo(parFilePath, "") { UseShellExecute = true });
            }
            catch
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "엑셀파일 생성을 실패하였습니다.", "동일한 이름의 파일이 열려있는지 확인해주세요.");
                messageBoxWindow.ShowDialog();
            }
        }
        #endregion

        #region 엑셀 읽어들이기
        public ICommand LoadExcelCommand { get; }
        /// <summary>
        /// The dialog opens on the Desktop. The path is set before the read so that a failed read
        /// can clear it again.
        /// </summary>
        void CmdLoadExcel()
        {
            string desktopPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = desktopPath;
            openFileDialog.Filter = "Excel 파일 (*.xlsx)|*.xlsx";
            openFileDialog.Title = "엑셀 파일 선택";

            if (openFileDialog.ShowDialog() == true)
            {
                TxtFilePath = openFileDialog.FileName;
                ReadExcelFile(openFileDialog.FileName);
            }
        }
        /// <summary>
        /// Replaces _excelRowDataList with the valid rows of the first sheet, skipping the header
        /// row. Cell access is null-safe, so a missing cell becomes an empty string and the row is
        /// then rejected by the blank check.
        /// </summary>
        void ReadExcelFile(string parFilePath)
        {
            switch (_pageType)
            {
                case 1:
                case 2:
                    _excelRowDataList.Clear();
                    try
                    {
                        using (var stream = new FileStream(parFilePath, FileMode.Open, FileAccess.Read))
                        {
                            IWorkbook workbook = new XSSFWorkbook(stream, false);

                            // Only the first sheet is read, so data on any other sheet is ignored.
                            ISheet sheet = workbook.GetSheetAt(0); //첫번째 시트의 값

                            // LastRowNum is the zero-based index of the last row, hence the
                            // inclusive bound. GetRow returns null for rows that were never
                            // created, and those are skipped.
                            for (int rowIndex = 1; rowIndex <= sheet.LastRowNum; rowIndex++) //첫번째 줄 건너뛰고 2번째줄부터 읽게 만들기
                            {
                                IRow row = sheet.GetRow(rowIndex);
                                if (row != null)
                                {
                                    ExcelRowDataObject excelRowData = new ExcelRowDataObject
                                    {
                                        device_mac = row.GetCell(0)?.ToString() ?? "",
                                        device_name = row.GetCell(1)?.ToString() ?? "",
                                        device_type = row.GetCell(2)?.ToString() ?? "",
                                        site_name = row.GetCell(3)?.ToString() ?? "",
                                        building_name = row.GetCell(4)?.ToString() ?? "",
                                        floor_name = row.GetCell(5)?.ToString() ?? "",
                                    };

                                    // Rows with any blank field or a MAC that is not a 32-bit
                                    // unsigned number are dropped without a message. Rows 5–7 of
                                    // the 4-in-1 template fall out here.
                                    if (string.IsNullOrWhiteSpace(excelRowData.device_mac) == false
                                        && string.IsNullOrWhiteSpace(excelRowData.device_name) == false
                                        && string.IsNullOrWhiteSpace(excelRowData.device_type) == false
                                        && string.IsNullOrWhiteSpace(excelRowData.site_name) == false
                                        && string.IsNullOrWhiteSpace(excelRowData.building_name) == false
                                        && string.IsNullOrWhiteSpace(excelRowData.floor_name) == false
                                        && uint.TryParse(excelRowData.device_mac, out uint tryResult))
                                    {
                                        _excelRowDataList.Add(excelRowData);
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Any exception while opening or parsing the file ends up here, including
                        // a file that is locked by another program or is not a valid .xlsx.
                        MessageBoxWindow messageBoxWindow = new MessageBoxWindow("에러", "엑셀파일 읽기를 실패하였습니다.", "동일한 이름의 파일이 열려있는지 확인해주세요.");
                        messageBoxWindow.ShowDialog();

                        TxtFilePath = "";
                    }

                    break;
                default:
                    // For an unknown page type no file is read and the list keeps its old rows.
                    // TxtFilePath, however, was already set by CmdLoadExcel.
                    MessageBoxWindow messageBoxWindow1 = new MessageBoxWindow("에러", "잘못된 프로세스입니다.", "");
                    messageBoxWindow1.ShowDialog();
                    break;
            }
        }
        #endregion
    }
}
