/*
 * Drives the zone-level settings page and the visitor desk through their queries and checks the
 * rows left in the tag tables. The zone-level test builds a tree of site, building, floor and area
 * nodes and sets the page's Nodes and NAME. It then calls the page's private getZoneLevelInfoQuery
 * by reflection to get the info-row insert, running it before and after a rename. The visitor test
 * inserts a visitor and a tag, then follows consent, issue and return. After each step it reads
 * the visitor row, the tag's holder count and the visitor log with hand-written selects through
 * Rows.
 */
#nullable disable
using System.Reflection;
using BraveTor.Commons;
using BraveTor.Connections;
using BraveTor.Models;
using BraveTor.ViewModels.Pages.Settings;

namespace BraveTor.Tests;

/// <summary>
/// The tag (worker-safety) settings pages against the DSDB proxy stand-in, through the code itself: zone levels and
/// the visitor desk's consent/issue/return. The visitor desk's own reads and the registration of its visitor are the
/// statements its view model builds, which holds WPF value types (Visibility) and cannot be loaded here.
/// </summary>
[Collection("DSDB")]
public class TagSettingsTests : QueryTestBase
{
    /// <summary>
    /// TrySelectQuery returns each row as a list of column strings. Booleans come back as "True" or
    /// "False", and NULLs as "", as the visitor assertions expect.
    /// </summary>
    private static Task<List<List<string>>> Rows(string sql) => SOLDERAQueryClient.Instance.TrySelectQuery(sql);

    // SettingTagViewModel_Visitor.InsertVisitor, as registered with a zone level.
    private static string InsertVisitor(string name, int zoneLevel) => $@"INSERT INTO ds_visitor ( name, birth, phone, phone_sticker, section, company_name, zone_level_id, create_date, create_user, mapping_yn )
        VALUES ( '{name}', '{DateTime.Parse("1985-03-02"):yyyyMMdd}', '010-2222-3333', 'N', '일반 방문자', '방문업체', {zoneLevel}, NOW(), 'tester', 'N' );";

    private async Task<int> AddZoneLevelAsync(string name)
    {
        Assert.Equal(1, await insert.InsertZoneLevelDataAsync(name, "tester"));
        // The level is found by its unique name, so callers build each name from a fresh MAC to
        // keep Single from matching a level left by another run.
        return Assert.Single(await select.GetZoneLevelDataListAsync(), level => level.zone_level_name == name).id;
    }

    // A zone level saves one info row per checked node under checked parents (an area under an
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
        // The floor starts unchecked. Its checked area below therefore produces no row on the
        // first save, because a node is saved only when its parents are checked as well.
        TreeNode<object> floorNode = new TreeNode<object>(floor.name, floor, floor.id, false);
        root.AddChild(siteNode);
        siteNode.AddChild(buildingNode);
        buildingNode.AddChild(floorNode);
        floorNode.AddChild(new TreeNode<object>(area.name, area, area.id, true));

        SettingTagViewModel_ZoneLevel page = Uninitialized<SettingTagViewModel_ZoneLevel>();
        page.Nodes = new System.Collections.ObjectModel.ObservableCollection<TreeNode<object>> { root };
        page.NAME = $"등급 {mac}";
        // getZoneLevelInfoQuery is private and reads the page's Nodes when it is called. Each
        // InfoQuery() call reflects the checkbox state at that moment.
        string InfoQuery() => (string)typeof(SettingTagViewModel_ZoneLevel).GetMethod("getZoneLevelInfoQuery", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, null);

        // CmdZoneLevelSave, new level: the level, then its info rows.
        int id = await AddZoneLevelAsync(page.NAME);
        Assert.Equal(1, await insert.InsertZoneLevelInfoDataAsync(InfoQuery()));
        // Each info row becomes "site/building/floor/area", and a null id turns into an empty
        // segment. A site-only row is therefore "{site}///". The rows are sorted ordinally so the
        // comparison does not depend on the order they come back in.
        string Ids(TagZoneLevelInfoDataObject i) => $"{i.site_id}/{i.building_id}/{i.floor_id}/{i.area_id}";
        Assert.Equal(new[] { $"{site.id}///", $"{site.id}/{building.id}//" }, (await select.GetZoneLevelInfoDataListAsync(id)).Select(Ids).Order(StringComparer.Ordinal));

        // CmdZoneLevelSave, existing level: rename, drop the info rows, insert them again from the tree.
        floorNode.IsChecked = true;
        page.NAME = $"등급 {mac} 수정";
        // The rename keeps the level's id; the assertion below finds the same id under the new
        // name. The info rows are deleted and inserted again, not updated, so the second set
        // reflects the tree as now checked.
        Assert.Equal(1, await update.UpdateTagZoneLevelDataAsync(id, page.NAME, "tester"));
        Assert.Equal(1, await delete.DelTagZoneLevelInfoAsync(id));
        Assert.Equal(1, await insert.InsertZoneLevelInfoDataAsync(InfoQuery()));
        // With the floor now checked, the area under it is saved too, giving four rows: site,
        // building, floor and area.
        Assert.Equal(new[] { $"{site.id}///", $"{site.id}/{building.id}//", $"{site.id}/{building.id}/{floor.id}/", $"{site.id}/{building.id}/{floor.id}/{area.id}" },
            (await select.GetZoneLevelInfoDataListAsync(id)).Select(Ids).Order(StringComparer.Ordinal));
        Assert.Equal(id, Assert.Single(await select.GetZoneLevelDataListAsync(), level => level.zone_level_name == page.NAME).id);

        // CmdZoneLevelDelete.
        Assert.Equal(1, await delete.DelTagZoneLevelAsync(id));
        Assert.Equal(1, await delete.DelTagZoneLevelInfoAsync(id));
        Assert.DoesNotContain(await select.GetZoneLevelDataListAsync(), level => level.id == id);
        Assert.Empty(await select.GetZoneLevelInfoDataListAsync(id));
    }

    // The visitor desk: consent, tag issue (a held tag can no more be issued), and the tag's return.
    [Fact]
    public async Task VisitorDesk_ConsentIssueTagReturnTag()
    {
        uint mac = NewMac();
        string name = $"방문자{mac}";
        Assert.Equal(1, await Sql(InsertVisitor(name, await AddZoneLevelAsync($"데스크등급 {mac}"))));
        // The tag's mac is inserted as a quoted string, as the desk's tag queries also compare it.
        Assert.Equal(1, await Sql($"INSERT INTO ds_tag ( mac, name, type, create_date, update_date ) VALUES ( '{mac}', '방문 태그 {mac}', '신분증 태그', NOW(), NOW() ); "));
        // SettingTagViewModel_VisitorTagMapping.GetVisitors (columns 0-22), GetMappingTag and GetRemoveTag.
        string visitorRow = $@"SELECT id, name, birth, phone, section, company_name, zone_level_id, create_date, create_user, update_date, update_user, mapping_yn, mapping_tag,
            individual_check, visit_dept, vehicle_kind, vehicle_number, visit_ppe_pay, phone_sticker, visit_gate, guard, a_visitor, visit_purpose FROM ds_visitor WHERE name = '{name}';";
        // cnt adds the employees and visitors holding this tag. It reads 0 before issue, 1 while
        // the visitor holds it, and 0 after return.
        string mappingTag = $"select t.name, t.mac, ((select count(*) from ds_employee where mapping_tag = t.mac) + (select count(*) from ds_visitor where mapping_tag = t.mac)) as cnt from DS_TAG t where mac = '{mac}'";
        string removeTag = $"select v.id, v.name as \"visitor_name\", v.company_name, v.section, v.visit_dept, v.phone, v.birth, v.visit_ppe_pay, t.name as \"tag_name\"from DS_TAG t left outer join ds_visitor v on t.mac = v.mapping_tag where t.mac = '{mac}'";
        string log = $"SELECT guard, visit_ppe_pay, visit_ppe_rtr, in_time IS NOT NULL, out_time IS NOT NULL FROM ds_log_tag_visitor WHERE mapping_tag = {mac};";

        List<string> row = Assert.Single(await Rows(visitorRow));
        // The object carries the desk form's fields. Visit_ppe_pay_y and Phone_sticker_n come back
        // from the update as "Y" in visit_ppe_pay and "N" in phone_sticker.
        VisitorDataObject visitor = new VisitorDataObject
        {
            ID = int.Parse(row[0]), VisitorName = name, VisitorBirth = "1985-03-02", Phone = row[3], Section = row[4], Company = row[5], ZoneLevel_ID = row[6],
            A_visitor = "김담당", VisitPurpose = "설비 점검", VehicleKind = "", VehicleNumber = "", Guard = "경비1", Visit_ppe_pay_y = true, Phone_sticker_n = true,
        };
        Assert.Equal(1, await update.UpdateTagVisitorIndividualCheckDataAsync(visitor.ID, "tester"));
        // Column 13 of the visitor row is individual_check, which the consent update sets to "Y".
        Assert.Equal("Y", Assert.Single(await Rows(visitorRow))[13]);

        Assert.Equal("0", Assert.Single(await Rows(mappingTag))[2]);
        Assert.Equal(1, await update.UpdateTagVisitorMappingDataAsync(visitor, "QM실/QA팀", "정문", mac.ToString(), "tester"));
        row = Assert.Single(await Rows(visitorRow));
        // The indexes follow the visitorRow select list: 11 mapping_yn, 12 mapping_tag, 14
        // visit_dept, 17 visit_ppe_pay, 18 phone_sticker, 19 visit_gate, 20 guard, 21 a_visitor,
        // 22 visit_purpose.
        Assert.Equal(new[] { "Y", mac.ToString(), "QM실/QA팀", "Y", "N", "정문", "경비1", "김담당", "설비 점검" }, new[] { row[11], row[12], row[14], row[17], row[18], row[19], row[20], row[21], row[22] });
        Assert.Equal("1", Assert.Single(await Rows(mappingTag))[2]);   // "배포 불가능"
        // Issuing the tag also opens a visitor log row. It has the issuing guard and PPE payment,
        // no PPE return yet, an in_time and no out_time.
        Assert.Equal(new[] { "경비1", "Y", "", "True", "False" }, Assert.Single(await Rows(log)));

        row = Assert.Single(await Rows(removeTag));
        // The removeTag columns used are 0 visitor id, 1 visitor name, 7 visit_ppe_pay and 8 tag
        // name. Index 0 is passed as the id to the return update.
        Assert.Equal(new[] { visitor.ID.ToString(), name, "Y", $"방문 태그 {mac}" }, new[] { row[0], row[1], row[7], row[8] });
        Assert.Equal(1, await update.UpdateTagVisitorRemoveDataAsync(row[0], true, "경비2", "tester"));
        // The return writes the returning guard over the first guard, marks the PPE returned and
        // sets out_time.
        Assert.Equal(new[] { "경비2", "Y", "Y", "True", "True" }, Assert.Single(await Rows(log)));
        // After return the visitor no longer holds the tag. Its mapping_tag reads "", and the left
        // join in removeTag finds no visitor, so the id column is "".
        Assert.Equal(("", ""), (Assert.Single(await Rows(visitorRow))[12], Assert.Single(await Rows(removeTag))[0]));
        Assert.Equal("0", Assert.Single(await Rows(mappingTag))[2]);
    }
}
