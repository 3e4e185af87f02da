#nullable disable
using System.Reflection;
using BraveTor.Commons;
using BraveTor.Connections;
using BraveTor.Models;
using BraveTor.ViewModels.Pages.Settings;

namespace BraveTor.Tests;

/// <summary>
/// The tag (worker-safety) settings pages against the DSDB proxy stand-in. The tag, gateway, employee, visitor,
/// company and visitor-desk view models hold WPF value types (Visibility), so they cannot be loaded here: their
/// tests send the statements those view models build (copied with the view model's method named) through
/// SOLDERAQueryClient. Zone levels and the visitor desk's consent/issue/return go through the code itself.
/// </summary>
[Collection("DSDB")]
public class TagSettingsTests : QueryTestBase
{
    private static Task<List<List<string>>> Rows(string sql) => SOLDERAQueryClient.Instance.TrySelectQuery(sql);

    // SettingTagViewModel_Device_Tag.GetDevices: the count and the page of the tag list.
    private static string TagCount(string search) => $@"SELECT COUNT(*) AS ""TotalRows"" FROM ( SELECT tag.mac, tag.name, tag.type, tag.create_date, tag.update_date, emp.mapping_yn
        FROM ds_tag tag LEFT OUTER JOIN ds_view_workers emp ON tag.mac = emp.mapping_tag WHERE 1=1 ) AS ""TagDevice"" WHERE 1=1 {search};";
    private static string TagPage(string search) => $@"SELECT mac, name, type, create_date, update_date, mapping_yn FROM ( SELECT tag.mac, tag.name, tag.type, tag.create_date, tag.update_date, peo.mapping_yn
        FROM ds_tag tag LEFT OUTER JOIN ds_view_workers peo ON tag.mac = peo.mapping_tag WHERE 1=1 ) AS ""TagDevice"" WHERE 1=1 {search} ORDER BY create_date asc OFFSET 0 LIMIT 10;";

    // SettingTagViewModel_Visitor.InsertVisitor, as registered with a zone level.
    private static string InsertVisitor(string name, int zoneLevel) => $@"INSERT INTO ds_visitor ( name, birth, phone, phone_sticker, section, company_name, zone_level_id, create_date, create_user, mapping_yn )
        VALUES ( '{name}', '{DateTime.Parse("1985-03-02"):yyyyMMdd}', '010-2222-3333', 'N', '일반 방문자', '방문업체', {zoneLevel}, NOW(), 'tester', 'N' );";

    private async Task<int> AddZoneLevelAsync(string name)
    {
        Assert.Equal(1, await insert.InsertZoneLevelDataAsync(name, "tester"));
        return Assert.Single(await select.GetZoneLevelDataListAsync(), level => level.zone_level_name == name).id;
    }

    // Jobs 122-123: add, edit, list and delete a tag; the count that sets the pager counts what the list shows,
    // also for a tag that a visitor carries (ds_view_workers holds employees and visitors).
    [Fact]
    public async Task Tags_AddEditListDelete_CountMatchesList()
    {
        uint mac = NewMac();
        string search = $" AND ( mac::text ILIKE '%{mac}%' OR name ILIKE '%{mac}%' ) ";
        string insertTag = $"INSERT INTO ds_tag ( mac, name, type, create_date, update_date ) VALUES ( '{mac}', '신분증 {mac}', '신분증 태그', NOW(), NOW() ); ";
        Assert.Equal(1, await Sql(insertTag));
        Assert.True(await Sql(insertTag) <= 0);   // InsertResult: "중복된 MAC이 있는지 확인해주세요."
        Assert.Equal(1, await Sql($"Update ds_tag SET name = '헬멧 {mac}', type = '헬멧형 태그', update_date = NOW() WHERE mac = '{mac}'; "));
        List<string> row = Assert.Single(await Rows(TagPage(search)));
        Assert.Equal(new[] { mac.ToString(), $"헬멧 {mac}", "헬멧형 태그", "" }, new[] { row[0], row[1], row[2], row[5] });

        Assert.Equal(1, await Sql($"INSERT INTO ds_visitor ( name, mapping_yn, mapping_tag ) VALUES ( '방문 {mac}', 'Y', {mac} );"));
        string mapped = search + " AND mapping_yn = 'Y' ";
        Assert.Equal("Y", Assert.Single(await Rows(TagPage(mapped)))[5]);
        Assert.Equal("1", (await Rows(TagCount(mapped)))[0][0]);

        Assert.Equal(1, await Sql($"delete from ds_tag WHERE mac = '{mac}'; "));
        Assert.Empty(await Rows(TagPage(search)));
        Assert.Equal("0", (await Rows(TagCount(search)))[0][0]);
    }

    // Jobs 124-125: a gateway placed in an area with its gate flag, listed by site, edited and deleted;
    // a user of another site (level 2 or 3) does not see it.
    [Fact]
    public async Task Gateways_AddEditListBySiteDelete()
    {
        uint mac = NewMac();
        var (site, building, floor) = await AddPlaceAsync($"게이트웨이 {mac}");
        Assert.Equal(1, await insert.AddDataAsyncRet(new AreaDataObject(site.id, building.id, floor.id, 0) { name = "출입구" }));
        AreaDataObject area = Assert.Single(await select.GetAreaDataListAsync(floor.id, site.id, building.id));
        // SettingTagViewModel_Device_Gateway.GetDevices, filtered by the site search box and by the user's own site.
        string Page(string levelDivision) => $@"SELECT mac, name, type, gate_yn, site_id, site_name, building_name, floor_name, area_name, create_date, update_date
            FROM ( SELECT gw.mac, gw.name, gw.type, gw.gate_yn, s.site_id, s.site_name, b.building_name, f.floor_name, a.area_name, gw.create_date, gw.update_date
                   FROM ds_tag_gateway gw JOIN ds_area a ON gw.mapping_area_id = a.area_id JOIN ds_floor f ON a.floor_id = f.floor_id
                   JOIN ds_building b ON f.building_id = b.building_id JOIN ds_site s ON b.site_id = s.site_id WHERE 1=1 ) AS ""TagGatewayDevice""
            WHERE 1=1 {levelDivision}  AND ( mac::text ILIKE '%%' OR name ILIKE '%%' )  AND site_name = '게이트웨이 {mac}' ORDER BY create_date asc OFFSET 0 LIMIT 10;";

        Assert.Equal(1, await Sql($"INSERT INTO ds_tag_gateway ( mac, name, type, floor_id, mapping_area_id, gate_yn, create_date, update_date ) VALUES ( '{mac}', '정문 LF', 'LF', {floor.id}, {area.id}, 'Y', NOW(), NOW() ); "));
        List<string> row = Assert.Single(await Rows(Page("")));
        Assert.Equal(new[] { "정문 LF", "LF", "Y", $"게이트웨이 {mac}", "A동", "3F", "출입구" }, new[] { row[1], row[2], row[3], row[5], row[6], row[7], row[8] });
        Assert.Single(await Rows(Page($" AND site_id = {site.id} ")));
        Assert.Empty(await Rows(Page($" AND site_id = {site.id + 1} ")));

        // An AP is never a gate: CmdDeviceTypeChanged sets Gate_n.
        Assert.Equal(1, await Sql($"Update ds_tag_gateway SET name = '정문 AP', type = 'AP', floor_id = {floor.id}, gate_yn = 'N', mapping_area_id = {area.id}, update_date = NOW() WHERE mac = '{mac}'; "));
        row = Assert.Single(await Rows(Page("")));
        Assert.Equal(new[] { "정문 AP", "AP", "N" }, new[] { row[1], row[2], row[3] });

        Assert.Equal(1, await Sql($"delete from ds_tag_gateway WHERE mac = '{mac}'; "));
        Assert.Empty(await Rows(Page("")));
    }

    // Jobs 126-129: add, search, edit an employee, map a tag to it in the mapping window and take it off, delete.
    [Fact]
    public async Task Employees_AddSearchEditMapTagDelete()
    {
        uint mac = NewMac();
        string name = $"직원{mac}";
        // SettingTagViewModel_Employee.GetEmployees (the export runs the same select without paging).
        string Page(string search) => $@"SELECT id, name, birth, phone, section, department, create_date, update_date, update_user, mapping_yn, mapping_tag
            FROM ( SELECT emp.id, emp.name, CASE WHEN emp.birth = '' THEN '' ELSE CONCAT(SUBSTRING(emp.birth, 1, 4), '-', SUBSTRING(emp.birth, 5, 2), '-', SUBSTRING(emp.birth, 7, 2)) END AS birth,
                   emp.phone, emp.section, emp.department, emp.create_date, emp.update_date, emp.update_user, emp.mapping_yn, emp.mapping_tag FROM ds_employee emp WHERE 1=1 ) AS ""Employee""
            WHERE 1=1 {search} ORDER BY create_date desc OFFSET 0 LIMIT 10;";

        Assert.Equal(1, await Sql($"INSERT INTO ds_employee ( name, birth, phone, section, department, create_date, update_user, mapping_yn) VALUES ( '{name}', '{Convert.ToDateTime("1990-05-01"):yyyyMMdd}', '010-1234-5678', '직원', '반도체사업부/개발팀', NOW(), 'tester', 'N' ); "));
        List<string> row = Assert.Single(await Rows(Page($" AND ( name ILIKE '%{name}%' OR section ILIKE '%{name}%' ) ")));
        Assert.Equal(new[] { name, "1990-05-01", "010-1234-5678", "직원", "반도체사업부/개발팀", "N" }, new[] { row[1], row[2], row[3], row[4], row[5], row[9] });
        int id = int.Parse(row[0]);

        Assert.Equal(1, await Sql($"Update ds_employee SET name = '{name}', birth = '{Convert.ToDateTime("1990-05-02"):yyyyMMdd}', phone = '010-1234-5678', section = '상주 외부인력', department = '협력사', update_date = NOW(), update_user = 'tester' WHERE id = {id}; "));
        string detail = $" AND name ILIKE '%{name}%'  AND section ILIKE '%외부%'  AND department ILIKE '%협력%' ";
        Assert.Equal("1990-05-02", Assert.Single(await Rows(Page(detail)))[2]);

        // TagEmployeeMappingWindowViewModel: the tag list, UpdateMapping, DeleteMapping.
        Assert.Equal(1, await Sql($"INSERT INTO ds_tag ( mac, name, type, create_date, update_date ) VALUES ( '{mac}', '태그 {mac}', '신분증 태그', NOW(), NOW() ); "));
        Assert.False(Assert.Single(await select.GetTagEmployeeMappingDataListAsync(mac.ToString())).MappingYN);
        Assert.Equal(1, await Sql($"Update ds_employee SET mapping_yn = 'Y', mapping_tag = '{mac}', update_date = NOW(), update_user = 'tester' WHERE id = {id}; "));
        TagUserListDataObject tag = Assert.Single(await select.GetTagEmployeeMappingDataListAsync($"태그 {mac}"));
        Assert.Equal((true, name, "상주 외부인력"), (tag.MappingYN, tag.MappingWorker, tag.MappingWorkerType));
        Assert.Equal(new[] { "Y", mac.ToString() }, Assert.Single(await Rows(Page(detail))).Skip(9));
        Assert.Equal(1, await Sql($"Update ds_employee SET mapping_yn = 'N', mapping_tag = null, update_date = NOW(), update_user = 'tester' WHERE id = {id}; "));
        Assert.False(Assert.Single(await select.GetTagEmployeeMappingDataListAsync(mac.ToString())).MappingYN);

        Assert.Equal(1, await Sql($"delete from ds_employee WHERE id = {id}; "));
        Assert.Empty(await Rows(Page(detail)));
    }

    // Jobs 130-132: a visitor is registered only after the duplicate check finds none, then searched, edited, deleted.
    [Fact]
    public async Task Visitors_DuplicateCheckRegisterSearchEditDelete()
    {
        string name = $"방문자{NewMac()}";
        int zoneLevel = await AddZoneLevelAsync($"방문등급 {name}");
        // SettingTagViewModel_Visitor.CheckDuplicateVisitor and GetVisitors.
        string duplicate = $"SELECT COUNT(*) AS cnt FROM ds_visitor WHERE name = '{name}' AND birth = '19850302' AND phone = '010-2222-3333';";
        string Page(string search) => $@"SELECT id, name, birth, phone, section, company_name, zone_level_id, create_date, create_user, update_date, update_user, mapping_yn, mapping_tag
            FROM ( SELECT v.id, v.name, CASE WHEN v.birth = '' THEN '' ELSE CONCAT(SUBSTRING(v.birth, 1, 4), '-', SUBSTRING(v.birth, 5, 2), '-', SUBSTRING(v.birth, 7, 2)) END AS birth,
                   v.phone, v.section, v.company_name, v.zone_level_id, v.create_date, v.create_user, v.update_date, v.update_user, v.mapping_yn, v.mapping_tag FROM ds_visitor v WHERE 1=1 ) AS ""Visitor""
            WHERE 1=1 {search} ORDER BY create_date desc OFFSET 0 LIMIT 10;";

        Assert.Equal("0", (await Rows(duplicate))[0][0]);
        Assert.Equal(1, await Sql(InsertVisitor(name, zoneLevel)));
        Assert.Equal("1", (await Rows(duplicate))[0][0]);
        List<string> row = Assert.Single(await Rows(Page($" AND ( name ILIKE '%{name}%' OR company_name ILIKE '%{name}%' ) ")));
        Assert.Equal(new[] { "1985-03-02", "일반 방문자", "방문업체", zoneLevel.ToString(), "N" }, new[] { row[2], row[4], row[5], row[6], row[11] });

        Assert.Equal(1, await Sql($"Update ds_visitor SET birth = '19850302', phone = '010-2222-3333', section = '작업/업무 방문자', company_name = '새업체', update_date = NOW(), update_user = 'tester' WHERE id = {row[0]}; "));
        string detail = $" AND name ILIKE '%{name}%'  AND section ILIKE '%작업%'  AND company_name ILIKE '%새업체%' ";
        Assert.Single(await Rows(Page(detail)));

        Assert.Equal(1, await Sql($"delete from ds_visitor WHERE id = {row[0]}; "));
        Assert.Empty(await Rows(Page(detail)));
    }

    // Jobs 133-135: a company's business number is refused when another company has it; the company is listed on
    // its page and in the visitor page's company search window, edited and deleted.
    [Fact]
    public async Task Companies_BusinessNumberDuplicate_AddSearchEditDelete()
    {
        string digits = Random.Shared.NextInt64(1_000_000_000, 10_000_000_000).ToString();
        string number = digits.Insert(3, "-").Insert(6, "-");   // getBusinessNumHypen
        string name = $"업체{digits}";
        // SettingTagViewModel_Company.CheckSameBusinessNumber, InsertCompany, GetCompanys, UpdateCompany, DeleteCompany.
        string duplicate = $"SELECT COUNT(*) as cnt FROM ds_company WHERE business_number = '{number}'; ";
        string Page(string search) => $@"SELECT id, company_name, ceo_name, business_number, phone, bigo, create_date, create_user, update_date, update_user
            FROM ds_company c WHERE 1=1  AND ( company_name ILIKE '%{search}%' OR ceo_name ILIKE '%{search}%' OR phone ILIKE '%{search}%' ) ORDER BY create_date desc OFFSET 0 LIMIT 10;";

        Assert.Equal("0", (await Rows(duplicate))[0][0]);
        Assert.Equal(1, await Sql($"INSERT INTO ds_company ( company_name, ceo_name, business_number, phone, bigo, create_date, create_user) VALUES ( '{name}', '홍길동', '{number}', '02-123-4567', '', NOW(), 'tester' ); "));
        Assert.Equal("1", (await Rows(duplicate))[0][0]);
        List<string> row = Assert.Single(await Rows(Page(name)));
        Assert.Equal(new[] { name, "홍길동", number, "02-123-4567" }, row.Skip(1).Take(4));
        CompanyDataObject found = Assert.Single(await select.GetCompanyDataListAsync(name));
        Assert.Equal((row[0], number), (found.id.ToString(), found.BusinessNumber));

        Assert.Equal(1, await Sql($"Update ds_company SET company_name = '{name}', ceo_name = '김대표', phone = '010-9999-8888', bigo = '협력사', update_date = NOW(), update_user = 'tester' WHERE id = {row[0]}; "));
        Assert.Equal(new[] { "김대표", number, "010-9999-8888", "협력사" }, Assert.Single(await Rows(Page(name))).Skip(2).Take(4));

        Assert.Equal(1, await Sql($"delete from ds_company WHERE id = {row[0]}; "));
        Assert.Empty(await Rows(Page(name)));
        Assert.Empty(await select.GetCompanyDataListAsync(name));
    }

    // Jobs 136-137: a zone level saves one info row per checked node under checked parents (an area under an
    // unchecked floor is left out); saving again renames it and rebuilds the rows; deleting removes both.
    [Fact]
    public async Task ZoneLevels_SaveCheckedZones_RenameDelete()
    {
        uint mac = NewMac();
        var (site, building, floor) = await AddPlaceAsync($"구역등급 {mac}");
        Assert.Equal(1, await insert.AddDataAsyncRet(new AreaDataObject(site.id, building.id, floor.id, 0) { name = "작업장" }));
        AreaDataObject area = Assert.Single(await select.GetAreaDataListAsync(floor.id, site.id, building.id));
        TreeNode<object> root = new TreeNode<object>("Root", null, 0, true);
        TreeNode<object> siteNode = new TreeNode<object>(site.name, site, site.id, true);
        TreeNode<object> buildingNode = new TreeNode<object>(building.name, building, building.id, true);
        TreeNode<object> floorNode = new TreeNode<object>(floor.name, floor, floor.id, false);
        root.AddChild(siteNode);
        siteNode.AddChild(buildingNode);
        buildingNode.AddChild(floorNode);
        floorNode.AddChild(new TreeNode<object>(area.name, area, area.id, true));

        SettingTagViewModel_ZoneLevel page = Uninitialized<SettingTagViewModel_ZoneLevel>();
        page.Nodes = new System.Collections.ObjectModel.ObservableCollection<TreeNode<object>> { root };
        page.NAME = $"등급 {mac}";
        string InfoQuery() => (string)typeof(SettingTagViewModel_ZoneLevel).GetMethod("getZoneLevelInfoQuery", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, null);

        // CmdZoneLevelSave, new level: the level, then its info rows.
        int id = await AddZoneLevelAsync(page.NAME);
        Assert.Equal(1, await insert.InsertZoneLevelInfoDataAsync(InfoQuery()));
        string Ids(TagZoneLevelInfoDataObject i) => $"{i.site_id}/{i.building_id}/{i.floor_id}/{i.area_id}";
        Assert.Equal(new[] { $"{site.id}///", $"{site.id}/{building.id}//" }, (await select.GetZoneLevelInfoDataListAsync(id)).Select(Ids).Order(StringComparer.Ordinal));

        // CmdZoneLevelSave, existing level: rename, drop the info rows, insert them again from the tree.
        floorNode.IsChecked = true;
        page.NAME = $"등급 {mac} 수정";
        Assert.Equal(1, await update.UpdateTagZoneLevelDataAsync(id, page.NAME, "tester"));
        Assert.Equal(1, await delete.DelTagZoneLevelInfoAsync(id));
        Assert.Equal(1, await insert.InsertZoneLevelInfoDataAsync(InfoQuery()));
        Assert.Equal(new[] { $"{site.id}///", $"{site.id}/{building.id}//", $"{site.id}/{building.id}/{floor.id}/", $"{site.id}/{building.id}/{floor.id}/{area.id}" },
            (await select.GetZoneLevelInfoDataListAsync(id)).Select(Ids).Order(StringComparer.Ordinal));
        Assert.Equal(id, Assert.Single(await select.GetZoneLevelDataListAsync(), level => level.zone_level_name == page.NAME).id);

        // CmdZoneLevelDelete.
        Assert.Equal(1, await delete.DelTagZoneLevelAsync(id));
        Assert.Equal(1, await delete.DelTagZoneLevelInfoAsync(id));
        Assert.DoesNotContain(await select.GetZoneLevelDataListAsync(), level => level.id == id);
        Assert.Empty(await select.GetZoneLevelInfoDataListAsync(id));
    }

    // Jobs 138-140 (visitor desk): consent, tag issue (a held tag can no more be issued), and the tag's return.
    [Fact]
    public async Task VisitorDesk_ConsentIssueTagReturnTag()
    {
        uint mac = NewMac();
        string name = $"방문자{mac}";
        Assert.Equal(1, await Sql(InsertVisitor(name, await AddZoneLevelAsync($"데스크등급 {mac}"))));
        Assert.Equal(1, await Sql($"INSERT INTO ds_tag ( mac, name, type, create_date, update_date ) VALUES ( '{mac}', '방문 태그 {mac}', '신분증 태그', NOW(), NOW() ); "));
        // SettingTagViewModel_VisitorTagMapping.GetVisitors (columns 0-22), GetMappingTag and GetRemoveTag.
        string visitorRow = $@"SELECT id, name, birth, phone, section, company_name, zone_level_id, create_date, create_user, update_date, update_user, mapping_yn, mapping_tag,
            individual_check, visit_dept, vehicle_kind, vehicle_number, visit_ppe_pay, phone_sticker, visit_gate, guard, a_visitor, visit_purpose FROM ds_visitor WHERE name = '{name}';";
        string mappingTag = $"select t.name, t.mac, ((select count(*) from ds_employee where mapping_tag = t.mac) + (select count(*) from ds_visitor where mapping_tag = t.mac)) as cnt from DS_TAG t where mac = '{mac}'";
        string removeTag = $"select v.id, v.name as \"visitor_name\", v.company_name, v.section, v.visit_dept, v.phone, v.birth, v.visit_ppe_pay, t.name as \"tag_name\"from DS_TAG t left outer join ds_visitor v on t.mac = v.mapping_tag where t.mac = '{mac}'";
        string log = $"SELECT guard, visit_ppe_pay, visit_ppe_rtr, in_time IS NOT NULL, out_time IS NOT NULL FROM ds_log_tag_visitor WHERE mapping_tag = {mac};";

        List<string> row = Assert.Single(await Rows(visitorRow));
        VisitorDataObject visitor = new VisitorDataObject
        {
            ID = int.Parse(row[0]), VisitorName = name, VisitorBirth = "1985-03-02", Phone = row[3], Section = row[4], Company = row[5], ZoneLevel_ID = row[6],
            A_visitor = "김담당", VisitPurpose = "설비 점검", VehicleKind = "", VehicleNumber = "", Guard = "경비1", Visit_ppe_pay_y = true, Phone_sticker_n = true,
        };
        Assert.Equal(1, await update.UpdateTagVisitorIndividualCheckDataAsync(visitor.ID, "tester"));
        Assert.Equal("Y", Assert.Single(await Rows(visitorRow))[13]);

        Assert.Equal("0", Assert.Single(await Rows(mappingTag))[2]);
        Assert.Equal(1, await update.UpdateTagVisitorMappingDataAsync(visitor, "QM실/QA팀", "정문", mac.ToString(), "tester"));
        row = Assert.Single(await Rows(visitorRow));
        Assert.Equal(new[] { "Y", mac.ToString(), "QM실/QA팀", "Y", "N", "정문", "경비1", "김담당", "설비 점검" }, new[] { row[11], row[12], row[14], row[17], row[18], row[19], row[20], row[21], row[22] });
        Assert.Equal("1", Assert.Single(await Rows(mappingTag))[2]);   // "배포 불가능"
        Assert.Equal(new[] { "경비1", "Y", "", "True", "False" }, Assert.Single(await Rows(log)));

        row = Assert.Single(await Rows(removeTag));
        Assert.Equal(new[] { visitor.ID.ToString(), name, "Y", $"방문 태그 {mac}" }, new[] { row[0], row[1], row[7], row[8] });
        Assert.Equal(1, await update.UpdateTagVisitorRemoveDataAsync(row[0], true, "경비2", "tester"));
        Assert.Equal(new[] { "경비2", "Y", "Y", "True", "True" }, Assert.Single(await Rows(log)));
        Assert.Equal(("", ""), (Assert.Single(await Rows(visitorRow))[12], Assert.Single(await Rows(removeTag))[0]));
        Assert.Equal("0", Assert.Single(await Rows(mappingTag))[2]);
    }
}
