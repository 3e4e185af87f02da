/*
 * Builds PostgreSQL SELECT statements as text for one level of a site, building, floor and area
 * hierarchy, runs each through SOLDERAQueryClient.Instance.TrySelectQuery, and maps the returned
 * string rows into model objects by column position. GetTagAreaInfoDataListAsync returns the
 * children one level below a given root, with counts of worker-mapped tags split by how recently
 * each tag reported. GetTagUserDataListAsync lists those tags for a scope, with a filter type and
 * a caller-supplied sort prefix. The gateway and memo methods return one floor's gateways and memo
 * labels. The methods share no state, and each SELECT's column order must match the indexes its
 * mapping loop reads.
 */
using BraveTor.Commons;
using BraveTor.Connections;
using BraveTor.Models;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;

namespace BraveTor.DataBaseQueryBuilding
{
    /// <summary>
    /// Data Manager Class
    /// </summary>
    internal partial class SelectQuery_Postgre
    {
        /// <summary>
        ///     함수명: GetTagAreaInfoDataList (SafetyLookup)
        ///     설명: 태그 영역 데이터를 리스트로 반환
        /// </summary>
        public async Task<List<TagAreaDataObject>> GetTagAreaInfoDataListAsync(int index, int root_level)
        {
            // Starts at Site and is overwritten by each branch with the level one below
            // root_level, because the rows returned are the children of index. If root_level
            // matches none of the three branches, the query text stays empty and level keeps Site.
            int level = AreaLevel.Site;
            StringBuilder sb = new StringBuilder();
            // Site root gives one row per building of site index. floor_id is the literal 0, and
            // the f_ columns are empty strings or 0. This keeps the same 24-column layout as the
            // other branches, which the loop below reads by position.
            if (root_level == AreaLevel.Site)
            {
                // Each count subquery walks building, then its floors, then their areas, then
                // gateways mapped to those areas, then tags whose location_mac is one of those
                // gateways. A tag counts only if its worker row has mapping_yn 'Y'. The test on W
                // sits in a WHERE clause, so tags without such a row drop out despite the LEFT
                // JOIN. Example: a tag last received 3 minutes ago counts in total_num and in_num.
                // One received 15 minutes ago counts in out_num if its gateway has gate_yn 'Y',
                // and in drop_num if gate_yn is 'N'. A tag with a null recv_date counts only in
                // total_num.
                sb.AppendLine("SELECT A.building_id as root_id, A.building_name as name, A.site_id as site_id, A.building_id as building_id, 0 as floor_id, A.url_path, A.file_name, A.tag_strct_layout, A.tag_bubble_coord, ")
                    .AppendLine("F.url_path as s_url_path, F.file_name as s_file_name, A.url_path as b_url_path, A.file_name as b_file_name, '' as f_url_path, '' as f_file_name, 0 as f_icon_size, 0 as f_device_info, ")

                    .AppendLine("(SELECT COUNT(*) ")
                    .AppendLine("FROM DS_TAG D ")
                    .AppendLine("LEFT JOIN DS_VIEW_WORKERS W ON W.mapping_tag = D.mac ")
                    .AppendLine("WHERE D.location_mac IN ( ")
                    .AppendLine("SELECT C.mac FROM DS_TAG_GATEWAY C WHERE C.mapping_area_id IN ( ")
                    .AppendLine("SELECT B.area_id FROM DS_AREA B WHERE B.floor_id IN( ")
                    .AppendLine("SELECT E.floor_id FROM DS_FLOOR E WHERE E.building_id = A.building_id) ")
                    .AppendLine(") ")
                    .AppendLine("AND W.mapping_yn = 'Y') ")
                    .AppendLine(") AS total_num, ")

                    .AppendLine("(SELECT COUNT(*) ")
                    .AppendLine("FROM DS_TAG D ")
                    .AppendLine("LEFT JOIN DS_VIEW_WORKERS W ON W.mapping_tag = D.mac ")
                    .AppendLine("WHERE D.location_mac IN ( ")
                    .AppendLine("SELECT C.mac FROM DS_TAG_GATEWAY C WHERE C.mapping_area_id IN ( ")
                    .AppendLine("SELECT B.area_id FROM DS_AREA B WHERE B.floor_id IN( ")
                    .AppendLine("SELECT E.floor_id FROM DS_FLOOR E WHERE E.building_id = A.building_id) ")
                    .AppendLine(") ")
                    .AppendLine("AND W.mapping_yn = 'Y' AND D.recv_date > (NOW() - INTERVAL '10 minutes')) ")
                    .AppendLine(") AS in_num, ")

                    .AppendLine("(SELECT COUNT(*) ")
                    .AppendLine("FROM DS_TAG D ")
                    .AppendLine("LEFT JOIN DS_VIEW_WORKERS W ON W.mapping_tag = D.mac ")
                    .AppendLine("WHERE D.location_mac IN ( ")
                    .AppendLine("SELECT C.mac FROM DS_TAG_GATEWAY C WHERE C.mapping_area_id IN ( ")
                    .AppendLine("SELECT B.area_id FROM DS_AREA B WHERE B.floor_id IN( ")
                    .AppendLine("SELECT E.floor_id FROM DS_FLOOR E WHERE E.building_id = A.building_id) ")
                    .AppendLine(") ")
                    .AppendLine("AND W.mapping_yn = 'Y' AND (C.gate_yn = 'Y' and D.recv_date <= (NOW() - INTERVAL '10 minutes'))) ")
                    .AppendLine(") AS out_num, ")

                    .AppendLine("(SELECT COUNT(*) ")
                    .AppendLine("FROM DS_TAG D ")
                    .AppendLine("LEFT JOIN DS_VIEW_WORKERS W ON W.mapping_tag = D.mac ")
                    .AppendLine("WHERE D.location_mac IN ( ")
                    .AppendLine("SELECT C.mac FROM DS_TAG_GATEWAY C WHERE C.mapping_area_id IN ( ")
                    .AppendLine("SELECT B.area_id FROM DS_AREA B WHERE B.floor_id IN( ")
                    .AppendLine("SELECT E.floor_id FROM DS_FLOOR E WHERE E.building_id = A.building_id) ")
                    .AppendLine(") ")
                    .AppendLine("AND W.mapping_yn = 'Y' AND (C.gate_yn = 'N' and D.recv_date <= (NOW() - INTERVAL '10 minutes'))) ")
                    .AppendLine(") AS drop_num, ")

                    .AppendLine("(SELECT COUNT(*) ")
                    .AppendLine("FROM DS_TAG_ALARM T WHERE T.mac IN ( ")
                    .AppendLine("SELECT D.mac FROM DS_TAG D ")
                    .AppendLine("LEFT JOIN DS_VIEW_WORKERS W ON W.mapping_tag = D.mac ")
                    .AppendLine("WHERE D.location_mac IN ( ")
                    .AppendLine("SELECT C.mac FROM DS_TAG_GATEWAY C WHERE C.mapping_area_id IN ( ")
                    .AppendLine("SELECT B.area_id FROM DS_AREA B WHERE B.floor_id IN( ")
                    .AppendLine("SELECT E.floor_id FROM DS_FLOOR E WHERE E.building_id = A.building_id) ")
                    .AppendLine(") ")
                    .AppendLine("AND W.mapping_yn = 'Y')) AND T.confirm_date IS NULL ")
                    .AppendLine(") AS alarm_num, ")

                    .AppendLine("(SELECT COUNT(*) FROM ds_sensor sen ")
                    .AppendLine("     LEFT OUTER JOIN ds_view_floor vf on sen.mac = vf.mac ")
                    .AppendLine("     where vf.building_id = A.building_id ")
                    .AppendLine("     AND sen.status = 1 ")
                    .AppendLine(") AS fire_alarm_num, ")

                    .AppendLine("(SELECT COUNT(*) FROM ds_asn403 sen ")
                    .AppendLine("     LEFT OUTER JOIN ds_view_floor vf on sen.mac = vf.mac ")
                    .AppendLine("     where vf.building_id = A.building_id ")
                    .AppendLine("     AND sen.status = 1 ")
                    .AppendLine(") AS asn403_alarm_num ")

                    .AppendLine(" FROM ds_building A ")
                    .Append("LEFT JOIN ds_site F ON A.site_id = F.site_id WHERE A.site_id = ")
                    .Append(index).Append(";");
                // The rows just queried are buildings, so each object built below is tagged with
                // the Building level.
                level = AreaLevel.Building;
            }
            else if (root_level == AreaLevel.Building)
            {
                // Building root gives one row per floor of building index. The s_, b_ and f_ path
                // columns come from the site, the building and the floor itself. Here the two
                // sensor counts filter ds_sensor and ds_asn403 directly by floor_id rather than
                // through ds_view_floor. Rows are read by position, so these last two columns land
                // in fire_alarm_num and asn403_alarm_num in that order, whatever their aliases
                // say.
                sb.AppendLine("SELECT A.floor_id as root_id, A.floor_name as name, e.site_id as site_id, A.building_id as building_id, A.floor_id as floor_id, A.url_path, A.file_name, A.tag_strct_layout, A.tag_bubble_coord,")
                    .AppendLine("F.url_path as s_url_path, F.file_name as s_file_name, E.url_path as b_url_path, E.file_name as b_file_name, A.url_path as f_url_path, A.file_name as f_file_name, A.icon_size as f_icon_size, A.device_info as f_device_info, ")
                    .AppendLine("(SELECT COUNT(*) ")
                    .AppendLine("FROM ds_tag D ")
                    .AppendLine("LEFT OUTER JOIN ds_view_workers W ON W.mapping_tag = D.mac ")
                    .AppendLine("WHERE D.location_mac IN ( ")
                    .AppendLine("SELECT C.mac FROM ds_tag_gateway C WHERE C.mapping_area_id IN ( ")
                    .AppendLine("SELECT B.area_id FROM ds_area B WHERE B.floor_id = A.floor_id) ")
                    .AppendLine("AND W.mapping_yn = 'Y' ")
                    .AppendLine(")) AS \"total_num\", ")
                    .AppendLine("(SELECT COUNT(*) ")
                    .AppendLine("FROM ds_tag D ")
                    .AppendLine("LEFT OUTER JOIN ds_view_workers W ON W.mapping_tag = D.mac ")
                    .AppendLine("WHERE D.location_mac IN ( ")
                    .AppendLine("SELECT C.mac FROM ds_tag_gateway C WHERE C.mapping_area_id IN ( ")
                    .AppendLine("SELECT B.area_id FROM ds_area B WHERE B.floor_id = A.floor_id) ")
                    .AppendLine("AND W.mapping_yn = 'Y' AND D.recv_date > (NOW() - INTERVAL '10 minutes')")
                    .AppendLine(")) AS \"in_num\", ")

                    .AppendLine("(SELECT COUNT(*) ")
                    .AppendLine("FROM ds_tag D ")
                    .AppendLine("LEFT OUTER JOIN ds_view_workers W ON W.mapping_tag = D.mac ")
                    .AppendLine("WHERE D.location_mac IN ( ")
                    .AppendLine("SELECT C.mac FROM ds_tag_gateway C WHERE C.mapping_area_id IN ( ")
                    .AppendLine("SELECT B.area_id FROM ds_area B WHERE B.floor_id = A.floor_id) ")
                    .AppendLine("AND W.mapping_yn = 'Y' AND (C.gate_yn = 'Y' and D.recv_date <= (NOW() - INTERVAL '10 minutes')) ")
                    .AppendLine(")) AS \"out_num\", ")

                    .AppendLine("(SELECT COUNT(*) ")
                    .AppendLine("FROM ds_tag D ")
                    .AppendLine("LEFT OUTER JOIN ds_view_workers W ON W.mapping_tag = D.mac ")
                    .AppendLine("WHERE D.location_mac IN ( ")
                    .AppendLine("SELECT C.mac FROM ds_tag_gateway C WHERE C.mapping_area_id IN ( ")
                    .AppendLine("SELECT B.area_id FROM ds_area B WHERE B.floor_id = A.floor_id) ")
                    .AppendLine("AND W.mapping_yn = 'Y' AND (C.gate_yn = 'N' and D.recv_date <= (NOW() - INTERVAL '10 minutes'))")
                    .AppendLine(")) AS \"drop_num\", ")

                    .AppendLine("(SELECT COUNT(*) ")
                    .AppendLine("FROM ds_tag_alarm T WHERE T.mac IN ")
                    .AppendLine("(SELECT D.mac ")
                    .AppendLine("FROM ds_tag D ")
                    .AppendLine("LEFT OUTER JOIN ds_view_workers W ON W.mapping_tag = D.mac ")
                    .AppendLine("WHERE D.location_mac IN ( ")
                    .AppendLine("SELECT C.mac FROM ds_tag_gateway C WHERE C.mapping_area_id IN ( ")
                    .AppendLine("SELECT B.area_id FROM ds_area B WHERE B.floor_id = A.floor_id) ")
                    .AppendLine("AND W.mapping_yn = 'Y' ")
                    .AppendLine(")) AND T.confirm_date IS NULL")
                    .AppendLine(") AS \"alarm_num\", ")

                    .AppendLine("(SELECT COUNT(*) FROM ds_sensor where floor_id = A.floor_id AND status = 1) AS fire_alarm_num, ")
                    .AppendLine("(SELECT COUNT(*) FROM ds_asn403 where floor_id = A.floor_id AND status = 1) AS fire_alarm_num ") // asn403 온도센서 별도로 넣어주기

                    .AppendLine(" FROM ds_floor A ")
                    .AppendLine("LEFT OUTER JOIN ds_building E ON A.building_id = E.building_id ")
                    .Append("LEFT OUTER JOIN ds_site F ON E.site_id = F.site_id WHERE A.building_id = ")
                    .Append(index).Append(";");
                // The rows just queried are floors, so each object built below is tagged with the
                // Floor level.
                level = AreaLevel.Floor;
            }
            else if (root_level == AreaLevel.Floor)
            {
                // Floor root gives one row per area of floor index. url_path and file_name are
                // empty strings, so area.uri stays unset for areas. The gateway subquery matches
                // gateways mapped directly to this area. The recency and gate_yn tests sit inside
                // it but still refer to the outer tag C. Both sensor counts are fixed at 0.
                sb.AppendLine("SELECT A.area_id as root_id, A.area_name as name, E.site_id as site_id, D.building_id as building_id, A.floor_id as floor_id, '' AS url_path, '' as file_name, A.tag_strct_layout, A.tag_bubble_coord, ")
                    .AppendLine("F.url_path as s_url_path, F.file_name as s_file_name, E.url_path as b_url_path, E.file_name as b_file_name, D.url_path as f_url_path, D.file_name as f_file_name, D.icon_size as f_icon_size, D.device_info as f_device_info, ")

                    .AppendLine("(SELECT COUNT(*) ")
                    .AppendLine("FROM ds_tag C ")
                    .AppendLine("LEFT OUTER JOIN ds_view_workers W ON W.mapping_tag = C.mac ")
                    .AppendLine("WHERE C.location_mac IN ( SELECT B.mac FROM ds_tag_gateway B WHERE B.mapping_area_id = A.area_id) ")
                    .AppendLine("AND W.mapping_yn = 'Y' ")
                    .AppendLine(") AS \"total_num\", ")

                    .AppendLine("(SELECT COUNT(*) ")
                    .AppendLine("FROM ds_tag C ")
                    .AppendLine("LEFT OUTER JOIN ds_view_workers W ON W.mapping_tag = C.mac ")
                    .AppendLine("WHERE C.location_mac IN ( SELECT B.mac FROM ds_tag_gateway B WHERE B.mapping_area_id = A.area_id  AND C.recv_date > (NOW() - INTERVAL '10 minutes')) ")
                    .AppendLine("AND W.mapping_yn = 'Y' ")
                    .AppendLine(") AS \"in_num\", ")

                    .AppendLine("(SELECT COUNT(*) ")
                    .AppendLine("FROM ds_tag C ")
                    .AppendLine("LEFT OUTER JOIN ds_view_workers W ON W.mapping_tag = C.mac ")
                    .AppendLine("WHERE C.location_mac IN ( SELECT B.mac FROM ds_tag_gateway B WHERE B.mapping_area_id = A.area_id  AND (B.gate_yn = 'Y' and C.recv_date <= (NOW() - INTERVAL '10 minutes'))) ")
                    .AppendLine("AND W.mapping_yn = 'Y' ")
                    .AppendLine(") AS \"out_num\", ")

                    .AppendLine("(SELECT COUNT(*) ")
                    .AppendLine("FROM ds_tag C ")
                    .AppendLine("LEFT OUTER JOIN ds_view_workers W ON W.mapping_tag = C.mac ")
                    .AppendLine("WHERE C.location_mac IN ( SELECT B.mac FROM ds_tag_gateway B WHERE B.mapping_area_id = A.area_id and (B.gate_yn = 'N' and C.recv_date <= (NOW() - INTERVAL '10 minutes'))) ")
                    .AppendLine("AND W.mapping_yn = 'Y'")
                    .AppendLine(") AS \"drop_num\", ")

                    .AppendLine("(SELECT COUNT(*) ")
                    .AppendLine("FROM ds_tag_alarm T WHERE T.mac IN ")
                    .AppendLine("(SELECT C.mac ")
                    .AppendLine("FROM ds_tag C ")
                    .AppendLine("LEFT OUTER JOIN ds_view_workers W ON W.mapping_tag = C.mac ")
                    .AppendLine("WHERE C.location_mac IN ( SELECT B.mac FROM ds_tag_gateway B WHERE B.mapping_area_id = A.area_id) ")
                    .AppendLine("AND W.mapping_yn = 'Y'")
                    .AppendLine(") AND T.confirm_date IS NULL")
                    .AppendLine(") AS \"alarm_num\", ")

                    .AppendLine("0 AS fire_alarm_num, ")
                    .AppendLine("0 AS fire_alarm_num ")

                    .AppendLine("FROM ds_area A ")
                    .AppendLine("LEFT OUTER JOIN ds_floor D ON A.floor_id = D.floor_id ")
                    .AppendLine("LEFT OUTER JOIN ds_building E ON D.building_id = E.building_id ")
                    .Append("LEFT OUTER JOIN ds_site F ON E.site_id = F.site_id WHERE A.floor_id = ")
                    .Append(index).Append(";");
                // The rows just queried are areas, so each object built below is tagged with the
                // Area level.
                level = AreaLevel.Area;

            }
            string selectQuery = sb.ToString();
            // Each returned row is a list of column values as strings, in SELECT order.
            List<List<string>> areaRoot = await SOLDERAQueryClient.Instance.TrySelectQuery(selectQuery);

            List<TagAreaDataObject> t_area_list = new List<TagAreaDataObject>();

            // Column positions are: 0 root_id, 1 name, 2 site_id, 3 building_id, 4 floor_id, 5 and
            // 6 the row's own path and file, 7 layout, 8 bubble coordinates, 9 to 14 the site,
            // building and floor path and file pairs, 15 and 16 floor icon size and device info,
            // and 17 to 23 the counts.
            foreach (List<string> row in areaRoot)
            {
                string? root_id = row[0];
                string? site_id = row[2];
                string? building_id = row[3];
                string? floor_id = row[4];
                string? name = row[1];


                // Rows lacking any of the four ids are skipped. In the Floor branch, building_id
                // and site_id come through LEFT JOINs, so an area whose floor or building row is
                // absent is dropped here.
                if (root_id != null && site_id != null && building_id != null && floor_id != null)
                {
                    int id = Convert.ToInt32(root_id);
                    int bi = Convert.ToInt32(building_id);
                    int flr = Convert.ToInt32(floor_id);
                    int si = Convert.ToInt32(site_id);

                    // The level passed in is the child level chosen above, not root_level.
                    TagAreaDataObject area = new TagAreaDataObject(id, bi, flr, si, name, level);
                    // Convert.ToInt32 turns a null string into 0 but throws FormatException on an
                    // empty or non-numeric string.
                    area.floor_icon_size = Convert.ToInt32(row[15]);
                    area.floor_device_info = Convert.ToInt32(row[16]);
                    area.total_num = Convert.ToInt32(row[17]);
                    area.in_num = Convert.ToInt32(row[18]);
                    area.out_num = Convert.ToInt32(row[19]);
                    area.drop_num = Convert.ToInt32(row[20]);
                    area.alarm_num = Convert.ToInt32(row[21]);
                    area.fire_alarm_num = Convert.ToInt32(row[22]);
                    area.asn403_alarm_num = Convert.ToInt32(row[23]);
                    area.tag_strct_layout = row[7];
                    // The coordinate text is split on '|', and only its first segment is used,
                    // read as "x,y". For example, "120.5,40|300,80" gives x 120.5 and y 40.
                    // Parsing uses the invariant culture, so the decimal separator is always '.'.
                    // Blank text leaves both positions untouched. A first segment without a comma
                    // throws IndexOutOfRangeException.
                    string? tag_bubble_coord = row[8];
                    if (tag_bubble_coord != null && !tag_bubble_coord.Trim().Equals(""))
                    {
                        area.tag_bubble_xpos = Convert.ToDouble(tag_bubble_coord.Split('|')[0].Split(',')[0], CultureInfo.InvariantCulture);
                        area.tag_bubble_ypos = Convert.ToDouble(tag_bubble_coord.Split('|')[0].Split(',')[1], CultureInfo.InvariantCulture);
                    }

                    // The URI is the stored path concatenated with the file name, with no
                    // separator added. The path therefore needs a trailing slash, and the result
                    // must form an absolute URI, or the Uri constructor throws UriFormatException.
                    area.root_str_uri = row[5];
                    area.root_file_name = row[6];
                    if (area.root_str_uri != null && area.root_file_name != null && !area.root_str_uri.Trim().Equals("") && !area.root_file_name.Trim().Equals(""))
                    {
                        area.uri = new Uri(area.root_str_uri + area.root_file_name);
                    }

                    // The site, building and floor image URIs follow the same rule. Each is set
                    // only when both its path and file name are non-blank, and otherwise stays
                    // unset.
                    string? site_uri = row[9];
                    string? site_file_name = row[10];
                    if (site_uri != null && site_file_name != null && !site_uri.Trim().Equals("") && !site_file_name.Trim().Equals(""))
                    {
                        area.site_uri = new Uri(site_uri + site_file_name);
                    }

                    string? building_uri = row[11];
                    string? building_file_name = row[12];
                    if (building_uri != null && building_file_name != null && !building_uri.Trim().Equals("") && !building_file_name.Trim().Equals(""))
                    {
                        area.building_uri = new Uri(building_uri + building_file_name);
                    }

                    string? floor_uri = row[13];
                    string? floor_file_name = row[14];
                    if (floor_uri != null && floor_file_name != null && !floor_uri.Trim().Equals("") && !floor_file_name.Trim().Equals(""))
                    {
                        area.floor_uri = new Uri(floor_uri + floor_file_name);
                    }


                    t_area_list.Add(area);
                }
            }
            // Empty when the query returned no rows or every row lacked an id.
            return t_area_list;
        }


        /// <summary>
        ///     함수명: GetTagUserDataList (SafetyLookup)
        ///     설명: 태그 사용자 리스트
        /// </summary>
        /// <param name = "index">Data Manager에서 선택된 Index 숫자입니다.</param>
        /// <param name = "type">Data Manager에서 선택된 Type입니다.</param>
        public async Task<ObservableCollection<TagUserListDataObject>> GetTagUserDataListAsync(int index, int root_level, string type, string sortQuery)
        {
            // Maps type to an extra WHERE fragment appended after the mapping_yn filter. Indoor
            // keeps status 0. Outdoor keeps status 0 on gateways with gate_yn 'Y'. Drop keeps
            // status 99 on gate_yn 'N' gateways, or a null status. Alarm keeps tags with an
            // unconfirmed alarm. Any unlisted type leaves the fragment empty, which filters like
            // Normal. These filters test A.status, while the inout column is computed from
            // recv_date.
            string query_append = "";
            if (type == "Normal")
            {
                query_append = " ";
            }
            else if (type == "Indoor")
            {
                query_append = "and A.status = 0 ";
            }
            else if (type == "Outdoor")
            {
                query_append = "and (B.gate_yn = 'Y' and A.status = 0) ";
            }
            else if (type == "Drop")
            {
                query_append = "and ((B.gate_yn = 'N' and A.status = 99) or A.status is null) ";
            }
            else if (type == "Alarm")
            {
                query_append = "and A.mac in (select mac from ds_tag_alarm where confirm_date is null) ";
            }


            StringBuilder sb = new StringBuilder();
            // Columns 0 to 10 are read by position below. COALESCE makes a null accel come back as
            // 0. alarm_code is a label only for codes 1 to 4, and NULL otherwise. inout gives one
            // label for tags older than 10 minutes on a gate_yn 'N' gateway, another for older
            // tags on a gate_yn 'Y' gateway, and a third for tags within 10 minutes. It falls to
            // 'ERROR' when recv_date is null or no gateway matched.
            sb.Append("select A.mac, A.name, A.type, A.recv_date, A.bat, COALESCE(A.accel, 0), G.name as worker, G.phone as phone, G.worker_type, ")
                .Append("CASE ")
                .Append("    WHEN TA.code = 1 THEN '응급알람' ")
                .Append("    WHEN TA.code = 2 THEN '낙상사고' ")
                .Append("    WHEN TA.code = 3 THEN '비인가구역' ")
                .Append("    WHEN TA.code = 4 THEN 'ManDown' ")
                .Append("    ELSE NULL ")
                .Append("END AS alarm_code, ")
                .Append("CASE ")
                .Append("    WHEN B.gate_yn = 'N' AND A.recv_date <= (now() - interval '10 minutes') THEN '점검필요' ")
                .Append("    WHEN B.gate_yn = 'Y' AND A.recv_date <= (now() - interval '10 minutes') THEN '외부' ")
                .Append("    WHEN A.recv_date > (now() - interval '10 minutes') THEN '재실' ")
                .Append("    ELSE 'ERROR' ")
                .Append("END AS inout ")

                .Append("FROM ds_tag A ")
                .Append("LEFT OUTER JOIN ds_tag_gateway B ON A.location_mac = B.mac ");
            // Each scope joins only as far up the hierarchy as its WHERE needs. The TA subquery
            // uses DISTINCT ON (mac) ordered by start_date ascending, so it keeps one unconfirmed
            // alarm per tag, the one that started first. The join therefore never duplicates tag
            // rows. sortQuery is inserted verbatim before A.recv_date desc, so it must be empty or
            // end with a comma. For example, "A.name asc," yields ORDER BY A.name asc, A.recv_date
            // desc.
            if (root_level == AreaLevel.Site)
            {
                sb.Append("LEFT OUTER JOIN ds_area C ON B.mapping_area_id = C.area_id ")
                    .Append("LEFT OUTER JOIN ds_floor D ON C.floor_id = D.floor_id ")
                    .Append("LEFT OUTER JOIN ds_building E ON D.building_id = E.building_id ")
                    .Append("LEFT OUTER JOIN ds_site F ON E.site_id = F.site_id ")
                    .Append("LEFT OUTER JOIN ds_view_workers G ON A.mac = G.mapping_tag ")
                    .Append("LEFT JOIN( ")
                    .Append("    SELECT DISTINCT ON (mac) mac, code ")
                    .Append("    FROM ds_tag_alarm ")
                    .Append("    WHERE confirm_date IS NULL ")
                    .Append("    ORDER BY mac, start_date ASC ")
                    .Append(") TA ON A.mac = TA.mac ")
                    .Append("WHERE F.site_id = ")
                    .Append(index).Append(" AND G.mapping_yn = 'Y' ")
                    .Append(query_append).Append("ORDER BY "+sortQuery+" A.recv_date desc; ");
            }
            else if (root_level == AreaLevel.Building)
            {
                // Building scope stops the join chain at ds_building and filters on E.building_id
                // = index.
                sb.Append("LEFT OUTER JOIN ds_area C ON B.mapping_area_id = C.area_id ")
                    .Append("LEFT OUTER JOIN ds_floor D ON C.floor_id = D.floor_id ")
                    .Append("LEFT OUTER JOIN ds_building E ON D.building_id = E.building_id ")
                    .Append("LEFT OUTER JOIN ds_view_workers G ON A.mac = G.mapping_tag ")
                    .Append("LEFT JOIN( ")
                    .Append("    SELECT DISTINCT ON (mac) mac, code ")
                    .Append("    FROM ds_tag_alarm ")
                    .Append("    WHERE confirm_date IS NULL ")
                    .Append("    ORDER BY mac, start_date ASC ")
                    .Append(") TA ON A.mac = TA.mac ")
                    .Append("where E.building_id = ")
                    .Append(index).Append(" AND G.mapping_yn = 'Y' ")
                    .Append(query_append).Append(" ORDER BY "+sortQuery+" A.recv_date desc; ");

            }
            else if (root_level == AreaLevel.Floor)
            {
                // Floor scope joins only up to ds_floor and filters on D.floor_id = index.
                sb.Append("LEFT OUTER JOIN ds_area C ON B.mapping_area_id = C.area_id ")
                    .Append("LEFT OUTER JOIN ds_floor D ON C.floor_id = D.floor_id ")
                    .Append("LEFT OUTER JOIN ds_view_workers G ON A.mac = G.mapping_tag ")
                    .Append("LEFT JOIN( ")
                    .Append("    SELECT DISTINCT ON (mac) mac, code ")
                    .Append("    FROM ds_tag_alarm ")
                    .Append("    WHERE confirm_date IS NULL ")
                    .Append("    ORDER BY mac, start_date ASC ")
                    .Append(") TA ON A.mac = TA.mac ")
                    .Append("where D.floor_id = ")
                    .Append(index).Append(" AND G.mapping_yn = 'Y' ")
                    .Append(query_append).Append(" ORDER BY " + sortQuery + " A.recv_date desc; ");

            }
            else if (root_level == AreaLevel.Area)
            {
                // Area scope needs only ds_area and filters on C.area_id = index.
                sb.Append("LEFT OUTER JOIN ds_area C ON B.mapping_area_id = C.area_id ")
                    .Append("LEFT OUTER JOIN ds_view_workers G ON A.mac = G.mapping_tag ")
                    .Append("LEFT JOIN( ")
                    .Append("    SELECT DISTINCT ON (mac) mac, code ")
                    .Append("    FROM ds_tag_alarm ")
                    .Append("    WHERE confirm_date IS NULL ")
                    .Append("    ORDER BY mac, start_date ASC ")
                    .Append(") TA ON A.mac = TA.mac ")
                    .Append("where C.area_id = ")
                    .Append(index).Append(" AND G.mapping_yn = 'Y' ")
                    .Append(query_append).Append(" ORDER BY " + sortQuery + " A.recv_date desc; ");
            }
            else if (root_level == AreaLevel.Admin)
            {
                // Admin scope applies no hierarchy filter, so every worker-mapped tag is listed,
                // subject only to the type fragment.
                sb.Append("LEFT OUTER JOIN ds_area C ON B.mapping_area_id = C.area_id ")
                    .Append("LEFT OUTER JOIN ds_view_workers G ON A.mac = G.mapping_tag ")
                    .Append("LEFT JOIN( ")
                    .Append("    SELECT DISTINCT ON (mac) mac, code ")
                    .Append("    FROM ds_tag_alarm ")
                    .Append("    WHERE confirm_date IS NULL ")
                    .Append("    ORDER BY mac, start_date ASC ")
                    .Append(") TA ON A.mac = TA.mac ")
                    .Append("where G.mapping_yn = 'Y' ")
                    .Append(query_append).Append(" ORDER BY " + sortQuery + " A.recv_date desc; ");
            }
            else
            {
                // Any other root_level treats index as a gateway mac and lists tags whose
                // location_mac equals it.
                sb.Append("LEFT OUTER JOIN ds_view_workers G ON A.mac = G.mapping_tag ")
                    .Append("LEFT JOIN( ")
                    .Append("    SELECT DISTINCT ON (mac) mac, code ")
                    .Append("    FROM ds_tag_alarm ")
                    .Append("    WHERE confirm_date IS NULL ")
                    .Append("    ORDER BY mac, start_date ASC ")
                    .Append(") TA ON A.mac = TA.mac ")
                    .Append("where B.mac = ")
                    .Append(index).Append(" AND G.mapping_yn = 'Y' ")
                    .Append(query_append).Append(" ORDER BY " + sortQuery + " A.recv_date desc; ");
            }
            string selectQuery = sb.ToString();
            // The result is a list of rows, each a list of column strings in SELECT order.
            List<List<string>> userList = await SOLDERAQueryClient.Instance.TrySelectQuery(selectQuery);

            ObservableCollection<TagUserListDataObject> userListS = new ObservableCollection<TagUserListDataObject>();

            foreach (List<string> row in userList)
            {
                TagUserListDataObject TUDO = new TagUserListDataObject();

                // Numbers rows from 1 in the order returned by the SQL sort.
                TUDO.SequenceNum = userListS.Count+1; ;
                TUDO.TagMac = Convert.ToInt32(row[0]);
                TUDO.TagName = row[1];
                // An empty recv_date stays empty. Otherwise it is parsed with the current culture
                // and reformatted to a fixed 24-hour pattern.
                TUDO.Recv_date = row[3] != "" ? Convert.ToDateTime(row[3]).ToString("yyyy-MM-dd HH:mm:ss") : "";
                TUDO.Battery = Convert.ToInt32(row[4]);
                TUDO.Accel = Convert.ToInt32(row[5]);
                TUDO.MappingWorker = row[6];
                TUDO.MappingWorkerPhone = row[7];
                TUDO.MappingWorkerType = row[8];
                TUDO.Alarm = row[9];
                TUDO.InOut = row[10];

                // DropYN is computed with the local clock (DateTime.Now), while the inout column
                // uses the database now(), so the two can disagree near the boundary. Example:
                // with recv_date 12:00, a local time of 12:09 gives false and 12:11 gives true. At
                // exactly 10 minutes the strict > fails, so the result is true. An empty recv_date
                // is treated as dropped.
                if (row[3] != "")
                {
                    TUDO.DropYN = Convert.ToDateTime(row[3]) > DateTime.Now.AddMinutes(-10) ? false : true;
                }
                else
                {
                    TUDO.DropYN = true;
                }

                userListS.Add(TUDO);
            }
            // Empty when the query returned no rows.
            return userListS;
        }

        /// <summary>
        ///     함수명: GetTagGatewayDataList (SafetyLookup)
        ///     설명: 게이트웨이 데이터를 리스트로 반환
        /// </summary>
        public async Task<List<TagGatewayDataObject>> GetTagGatewayDataListAsync(int index)
        {
            // Returns one floor's gateways that are mapped to an area. indoor counts worker-mapped
            // tags at this gateway received within 10 minutes. alarm counts unconfirmed alarm rows
            // of mapped tags at this gateway, so one tag can add several. drop counts older tags
            // only when this gateway's gate_yn is 'N', so gate_yn 'Y' gateways always report 0.
            string selectQuery = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("A.mac, ")
                .AppendLine("A.floor_id, ")
                .AppendLine("A.mapping_area_id, ")
                .AppendLine("A.name, ")
                .AppendLine("A.type, ")
                .AppendLine("A.x_pos, ")
                .AppendLine("A.y_pos, ")
                .AppendLine("A.status, ")
                .AppendLine("A.recv_date, ")
                .AppendLine("A.update_date, ")
                .AppendLine("(SELECT COUNT(*) FROM DS_TAG T LEFT OUTER JOIN DS_VIEW_WORKERS W ON W.mapping_tag = T.mac WHERE location_mac = A.mac AND W.mapping_yn = 'Y' AND T.recv_date > (NOW() - INTERVAL '10 minutes')) as indoor, ")
                .AppendLine("(SELECT COUNT(*) FROM DS_TAG_ALARM TA WHERE TA.mac IN (SELECT T.mac FROM DS_TAG T LEFT OUTER JOIN DS_VIEW_WORKERS W ON W.mapping_tag = T.mac WHERE location_mac = A.mac AND W.mapping_yn = 'Y')  AND TA.confirm_date IS NULL) as alarm, ")
                .AppendLine("(SELECT COUNT(*) FROM DS_TAG T LEFT OUTER JOIN DS_VIEW_WORKERS W ON W.mapping_tag = T.mac WHERE location_mac = A.mac AND W.mapping_yn = 'Y' AND A.gate_yn = 'N' and T.recv_date <= (NOW() - INTERVAL '10 minutes')) as drop ")
                .AppendLine("FROM ds_tag_gateway A ")
                .Append("WHERE mapping_area_id is not null and ")
                .Append("floor_id = ")
                .Append(index).Append(";").ToString();

            List<List<string>> gatewayList = await SOLDERAQueryClient.Instance.TrySelectQuery(selectQuery);
            List<TagGatewayDataObject> gateway = new List<TagGatewayDataObject>();

            foreach (List<string> row in gatewayList)
            {
                string? mac = row[0];
                string? floor_id = row[1];
                string? mapping_area_id = row[2];
                string? name = row[3];

                // mapping_area_id is already non-null by the WHERE clause. The check mostly guards
                // mac and floor_id.
                if (mac != null && floor_id != null && mapping_area_id != null)
                {
                    // The gateway mac is parsed as an unsigned 32-bit value.
                    uint id = Convert.ToUInt32(mac);
                    int fl = Convert.ToInt32(floor_id);
                    int area = Convert.ToInt32(mapping_area_id);

                    TagGatewayDataObject TGDO = new TagGatewayDataObject(id, name, area);
                    TGDO.floor_id = fl;
                    TGDO.type = row[4];
                    TGDO.xpos = Convert.ToDouble(row[5]);
                    TGDO.ypos = Convert.ToDouble(row[6]);
                    TGDO.status = Convert.ToInt32(row[7]);
                    // An empty date string becomes default(DateTime), that is DateTime.MinValue.
                    TGDO.recv_date = row[8] == "" ? default(DateTime) : Convert.ToDateTime(row[8]);
                    TGDO.updt_date = row[9] == "" ? default(DateTime) : Convert.ToDateTime(row[9]);
                    TGDO.indoor = Convert.ToInt32(row[10]);
                    TGDO.alarm = Convert.ToInt32(row[11]);
                    TGDO.drop = Convert.ToInt32(row[12]);

                    gateway.Add(TGDO);
                }
            }
            return gateway;
        }


        /// <summary>
        ///     함수명: GetMemoDataList (SafetyLookup)
        ///     설명: 텍스트 High 레벨의 데이터
        /// </summary>
        public async Task<List<MemoDataObject>> GetMemoDataListAsync(int index)
        {
            // Selects every memo on floor index. Its nine columns map by position 0 to 8 onto the
            // object below.
            string selectQuery = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("A.id, ")
                .AppendLine("A.text, ")
                .AppendLine("A.floor_id, ")
                .AppendLine("A.x_pos, ")
                .AppendLine("A.y_pos, ")
                .AppendLine("A.font_size, ")
                .AppendLine("A.font_weight, ")
                .AppendLine("A.font_color, ")
                .AppendLine("A.back_color ")
                .AppendLine("FROM ds_memo A ")
                .Append("WHERE floor_id = ")
                .Append(index).Append(";").ToString();
            List<List<string>> memoList = await SOLDERAQueryClient.Instance.TrySelectQuery(selectQuery);
            List<MemoDataObject> memo = new List<MemoDataObject>();

            foreach (List<string> row in memoList)
            {
                string? id = row[0];

                // Rows with a null id are skipped.
                if (id != null)
                {
                    // The memo id is parsed as an unsigned 32-bit value and passed to the
                    // constructor.
                    MemoDataObject MDO = new MemoDataObject(Convert.ToUInt32(id));

                    MDO.text = row[1];
                    MDO.floor_id = Convert.ToInt32(row[2]);
                    // Positions are parsed with the current culture. A null column gives 0, and an
                    // empty string throws FormatException.
                    MDO.xpos = Convert.ToDouble(row[3]);
                    MDO.ypos = Convert.ToDouble(row[4]);
                    MDO.font_size = Convert.ToInt32(row[5]);
                    MDO.font_weight = row[6];
                    MDO.font_color = row[7];
                    MDO.back_color = row[8];

                    memo.Add(MDO);
                }
            }
            // Empty when the floor has no memos.
            return memo;
        }

    }
}
