/*
 * Reads the site, building, floor, zone and user tables by composing one PostgreSQL SELECT per
 * call, awaiting the shared query client, and turning each returned row into model objects. Rows
 * are read as indexable sets of nullable strings by column position, so item[n] must match the
 * order of the SELECT list; adding or reordering a selected column means shifting every index
 * after it. Single-object getters loop over all rows and keep the last one, while list getters
 * skip rows whose key columns are null. Map images are resolved the same way throughout: a Uri is
 * built only when both the path and the file name are non-blank, by plain string concatenation.
 * None of these methods reads or writes fields, so they can be called in any order.
 */
using BraveTor.Commons;
using BraveTor.Connections;
using BraveTor.Models;
using System.Collections.ObjectModel;
using System.Text;

namespace BraveTor.DataBaseQueryBuilding
{
    /// <summary>
    /// Builds SELECT statements against the monitoring schema and maps each row onto site,
    /// building, floor, zone or user objects. Every query goes through
    /// SOLDERAQueryClient.Instance.TrySelectQuery.
    /// </summary>
    partial class SelectQuery_Postgre
    {
        /// <summary>
        /// Loads one user and the map image that user should see. For user_level 3 the CASE takes
        /// url_path and file_name from the user's building, and for any other level it takes them
        /// from the site. Both joins are LEFT, so a user with no matching site or building still
        /// comes back, with null path columns and no Uri. If several rows came back the last one
        /// wins; with no row the null-forgiving return hands back null.
        /// </summary>
        public async Task<UserDataObject> GetUserMapDataAsync(int no)
        {
            var sql = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("   U.user_id, ")
                .AppendLine("   U.login_id, ")
                .AppendLine("   U.site_id, ")
                .AppendLine("   CASE ")
                .AppendLine("       WHEN U.user_level = 3 THEN B.url_path ")
                .AppendLine("       ELSE S.url_path ")
                .AppendLine("   END AS url_path, ")
                .AppendLine("   CASE ")
                .AppendLine("       WHEN U.user_level = 3 THEN B.file_name ")
                .AppendLine("       ELSE S.file_name ")
                .AppendLine("   END AS file_name ")
                .AppendLine("FROM ds_user U ")
                .AppendLine("LEFT OUTER JOIN ds_site S ON U.site_id = S.site_id ")
                .AppendLine("LEFT OUTER JOIN ds_building B ON U.building_id = B.building_id ")
                .AppendLine("WHERE 1=1 ")
                .AppendLine("   AND U.user_id= " + no + " ")
                .Append(";").ToString();

            // Row columns arrive in SELECT order: 0 user_id, 1 login_id, 2 site_id, 3 the chosen
            // url_path, 4 the chosen file_name.
            var data = await SOLDERAQueryClient.Instance.TrySelectQuery(sql);

            UserDataObject? ret = null;
            foreach (var item in data)
            {
                // user_id and site_id go through int.Parse, which throws on a null column, so a
                // user row with a null site_id fails here instead of being skipped.
                ret = new UserDataObject(int.Parse(item[0]!), item[1]!, int.Parse(item[2]!));
                ret.str_url = item[3];
                ret.file_name = item[4];
                if (ret.str_url != null && ret.file_name != null && !ret.str_url.Trim().Equals("") && !ret.file_name.Trim().Equals(""))
                {
                    ret.url = new Uri(ret.str_url + ret.file_name);
                }
            }
            return ret!;
        }
        /// <summary>
        /// Returns the highest site_id by sorting descending with LIMIT 1. When the table is empty
        /// the loop never runs and 0 is returned; Convert.ToInt32 on a null string also yields 0.
        /// </summary>
        public async Task<int> GetRecentAdded_SiteID()
        {
            var sql = new StringBuilder()
                .AppendLine("SELECT site_id FROM ds_site ")
                .AppendLine("ORDER BY site_id DESC ")
                .AppendLine("LIMIT 1 ")
                .Append(";").ToString();

            var data = await SOLDERAQueryClient.Instance.TrySelectQuery(sql);

            int ret = 0;
            foreach (var item in data)
            {
                ret = Convert.ToInt32(item[0])!;
            }
            return ret;
        }
        /// <summary>
        /// Same highest-id lookup against ds_building; 0 means no building row exists.
        /// </summary>
        public async Task<int> GetRecentAdded_BuildingID()
        {
            var sql = new StringBuilder()
                .AppendLine("SELECT building_id FROM ds_building ")
                .AppendLine("ORDER BY building_id DESC ")
                .AppendLine("LIMIT 1 ")
                .Append(";").ToString();

            var data = await SOLDERAQueryClient.Instance.TrySelectQuery(sql);

            int ret = 0;
            foreach (var item in data)
            {
                ret = Convert.ToInt32(item[0])!;
            }
            return ret;
        }
        /// <summary>
        /// Same highest-id lookup against ds_floor, with 0 for an empty table.
        /// </summary>
        public async Task<int> GetRecentAdded_FloorID()
        {
            var sql = new StringBuilder()
                .AppendLine("SELECT floor_id FROM ds_floor ")
                .AppendLine("ORDER BY floor_id DESC ")
                .AppendLine("LIMIT 1 ")
                .Append(";").ToString();

            var data = await SOLDERAQueryClient.Instance.TrySelectQuery(sql);

            int ret = 0;
            foreach (var item in data)
            {
                ret = Convert.ToInt32(item[0])!;
            }
            return ret;
        }
        /// <summary>
        /// Same highest-id lookup against ds_area, with 0 for an empty table.
        /// </summary>
        public async Task<int> GetRecentAdded_AreaID()
        {
            var sql = new StringBuilder()
                .AppendLine("SELECT area_id FROM ds_area ")
                .AppendLine("ORDER BY area_id DESC ")
                .AppendLine("LIMIT 1 ")
                .Append(";").ToString();

            var data = await SOLDERAQueryClient.Instance.TrySelectQuery(sql);

            int ret = 0;
            foreach (var item in data)
            {
                ret = Convert.ToInt32(item[0])!;
            }
            return ret;
        }
        /// <summary>
        /// Loads all sites with their alarm filter and drop-time settings, ordered by site_id.
        /// Columns 4 and 8 hold flags stored as integers, and columns 5 to 7 and 9 hold counts or
        /// ranges.
        /// </summary>
        public async Task<List<SiteDataObject>> GetSiteDataListAsync()
        {
            var sql = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("   site_id, ")
                .AppendLine("   site_name, ")
                .AppendLine("   url_path, ")
                .AppendLine("   file_name, ")
                .AppendLine("   single_alarm_filter, ")
                .AppendLine("   asn_drop_time, ")
                .AppendLine("   lsn_drop_time, ")
                .AppendLine("   gw_drop_time, ")
                .AppendLine("   low_battery_filter, ")
                .AppendLine("   low_battery_range ")
                .AppendLine("FROM ds_site ")
                .AppendLine("ORDER BY site_id ")
                .Append(";").ToString();

            var data = await SOLDERAQueryClient.Instance.TrySelectQuery(sql);

            List<SiteDataObject> ret = new List<SiteDataObject>();
            foreach (var item in data)
            {
                var index = item[0];
                if (index != null)
                {
                    SiteDataObject site_dt = new SiteDataObject(int.Parse(index));
                    site_dt.name = item[1];
                    site_dt.str_uri = item[2];
                    site_dt.file_name = item[3];
                    // Flags go through Convert.ToInt32 and then Convert.ToBoolean, so 0 maps to
                    // false and any other value to true. A null column converts to 0 and therefore
                    // to false.
                    site_dt.single_alarm_filter = Convert.ToBoolean(Convert.ToInt32(item[4]));
                    site_dt.asn_drop_time = Convert.ToInt32(item[5]);
                    // Only lsn_drop_time is divided by 60, using integer division: a stored 150
                    // becomes 2, and anything under 60 becomes 0. The ASN and gateway drop times
                    // are kept exactly as stored.
                    site_dt.lsn_drop_time = (Convert.ToInt32(item[6])) / 60; 
                    site_dt.gw_drop_time = Convert.ToInt32(item[7]);
                    site_dt.low_battery_filter = Convert.ToBoolean(Convert.ToInt32(item[8]));
                    site_dt.low_battery_range = Convert.ToInt32(item[9]);

                    // Same rule as the user map: the path and file name must both be non-blank,
                    // and they are joined without inserting a separator.
                    if (site_dt.str_uri != null && site_dt.file_name != null && !site_dt.str_uri.Trim().Equals("") && !site_dt.file_name.Trim().Equals(""))
                    {
                        site_dt.uri = new Uri(site_dt.str_uri + site_dt.file_name);
                    }
                    ret.Add(site_dt);
                }
            }
            return ret;
        }

        /// <summary>
        /// Filters on a single site_id, so the returned list holds one entry or none. Only the id,
        /// the name and the map columns are set here; the filter and drop-time properties are not
        /// read from the table.
        /// </summary>
        public async Task<List<SiteDataObject>> GetSiteDataListAsync(int index)
        {
            var sql = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("   site_id, ")
                .AppendLine("   site_name, ")
                .AppendLine("   url_path, ")
                .AppendLine("   file_name ")
                .AppendLine("FROM ds_site ")
                .AppendLine("WHERE site_id = " + index + " ")
                .Append(";").ToString();

            var data = await SOLDERAQueryClient.Instance.TrySelectQuery(sql);

            List<SiteDataObject> ret = new List<SiteDataObject>();
            foreach (var item in data)
            {
                var idx = item[0];
                if (idx != null)
                {
                    SiteDataObject site_dt = new SiteDataObject(int.Parse(idx));
                    site_dt.name = item[1];
                    site_dt.str_uri = item[2];
                    site_dt.file_name = item[3];
                    if (site_dt.str_uri != null && site_dt.file_name != null && !site_dt.str_uri.Trim().Equals("") && !site_dt.file_name.Trim().Equals(""))
                    {
                        site_dt.uri = new Uri(site_dt.str_uri + site_dt.file_name);
                    }
                    ret.Add(site_dt);
                }
            }
            return ret;
        }
        /// <summary>
        /// Builds the per-site device status summary as an ObservableCollection, one entry per site
        /// ordered by site_id, with the map Uri resolved the same way as the other site readers.
        /// </summary>
        public async Task<ObservableCollection<SiteDataObject>> GetSiteStatusDataListAsync()
        {
            // Counts devices per site through the floor view. Sensors of type ASN-400M form the
            // 4in1 group, the three LSN models form the hybrid group, and macs found in ds_asn403
            // form the 403 group; each group is split by status 0, 1 and 99. Because the joins are
            // LEFT, a site with no devices still yields one joined row with null type and mac, so
            // all of its counts come out as 0. COUNT(a.mac) skips nulls, which keeps unmatched
            // macs out of the 403 totals.
            var sql = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("   s.site_id, ")
                .AppendLine("   s.site_name, ")
                .AppendLine("   s.url_path, ")
                .AppendLine("   s.file_name, ")
                .AppendLine("   COUNT(*) FILTER (WHERE ds.type = 'ASN-400M') AS total_4in1, ")
                .AppendLine("   COUNT(*) FILTER (WHERE ds.type = 'ASN-400M' AND ds.status = 0) AS normal_4in1, ")
                .AppendLine("   COUNT(*) FILTER (WHERE ds.type = 'ASN-400M' AND ds.status = 1) AS alarm_4in1, ")
                .AppendLine("   COUNT(*) FILTER (WHERE ds.type = 'ASN-400M' AND ds.status = 99) AS drop_4in1, ")
                .AppendLine("   COUNT(*) FILTER (WHERE ds.type IN ('LSN-404L', 'LSN-405L', 'LSN-406L')) AS total_hybrid, ")
                .AppendLine("   COUNT(*) FILTER (WHERE ds.type IN ('LSN-404L', 'LSN-405L', 'LSN-406L') AND ds.status = 0) AS normal_hybrid, ")
                .AppendLine("   COUNT(*) FILTER (WHERE ds.type IN ('LSN-404L', 'LSN-405L', 'LSN-406L') AND ds.status = 1) AS alarm_hybrid, ")
                .AppendLine("   COUNT(*) FILTER (WHERE ds.type IN ('LSN-404L', 'LSN-405L', 'LSN-406L') AND ds.status = 99) AS drop_hybrid, ")
                .AppendLine("   COUNT(a.mac) AS total_403, ")
                .AppendLine("   COUNT(a.mac) FILTER (WHERE a.status = 0) AS normal_403, ")
                .AppendLine("   COUNT(a.mac) FILTER (WHERE a.status = 1) AS alarm_403, ")
                .AppendLine("   COUNT(a.mac) FILTER (WHERE a.status = 99) AS drop_403 ")
                .AppendLine("FROM ds_site s ")
                .AppendLine("   LEFT JOIN ds_view_floor vf ON vf.site_id = s.site_id ")
                .AppendLine("   LEFT JOIN ds_sensor ds ON ds.mac = vf.mac ")
                .AppendLine("   LEFT JOIN ds_asn403 a ON a.mac = vf.mac ")
                .AppendLine("GROUP BY s.site_id, s.site_name ")
                .AppendLine("ORDER BY s.site_id ")
                .Append(";").ToString();

            var data = await SOLDERAQueryClient.Instance.TrySelectQuery(sql);

            ObservableCollection<SiteDataObject> ret = new ObservableCollection<SiteDataObject>();
            foreach (var item in data)
            {
                var index = item[0];
                if (index != null)
                {
                    SiteDataObject site_dt = new SiteDataObject(int.Parse(index));
                    site_dt.name = item[1];
                    site_dt.str_uri = item[2];
                    site_dt.file_name = item[3];
                    // Columns 4 to 15 follow the SELECT order: total, normal, alarm and drop for
                    // the 4in1 group, then the same four for the hybrid group, then for the 403
                    // group.
                    site_dt.oblalix_4in1_total = Convert.ToInt32(item[4]);
                    site_dt.oblalix_4in1_normal = Convert.ToInt32(item[5]);
                    site_dt.oblalix_4in1_alarm = Convert.ToInt32(item[6]);
                    site_dt.oblalix_4in1_drop = Convert.ToInt32(item[7]);
                    site_dt.oblalix_hybrid_total = Convert.ToInt32(item[8]);
                    site_dt.oblalix_hybrid_normal = Convert.ToInt32(item[9]);
                    site_dt.oblalix_hybrid_alarm = Convert.ToInt32(item[10]);
                    site_dt.oblalix_hybrid_drop = Convert.ToInt32(item[11]);
                    site_dt.asn403_total = Convert.ToInt32(item[12]);
                    site_dt.asn403_normal = Convert.ToInt32(item[13]);
                    site_dt.asn403_alarm = Convert.ToInt32(item[14]);
                    site_dt.asn403_drop = Convert.ToInt32(item[15]);

                    if (site_dt.str_uri != null && site_dt.file_name != null && !site_dt.str_uri.Trim().Equals("") && !site_dt.file_name.Trim().Equals(""))
                    {
                        site_dt.uri = new Uri(site_dt.str_uri + site_dt.file_name);
                    }
                    ret.Add(site_dt);
                }
            }
            return ret!;
        }
        /// <summary>
        /// Lists the buildings of one site, sorted by building_name. index is the site_id filter,
        /// and x_pos and y_pos carry the building's placement.
        /// </summary>
        public async Task<List<BuildingDataObject>> GetBuildingDataListAsync(int index)
        {
            var sql = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("   building_id, ")
                .AppendLine("   building_name, ")
                .AppendLine("   site_id, ")
                .AppendLine("   url_path, ")
                .AppendLine("   file_name, ")
                .AppendLine("   x_pos, ")
                .AppendLine("   y_pos ")
                .AppendLine("FROM ds_building ")
                .AppendLine("WHERE site_id = " + index + " ")
                .AppendLine("ORDER BY building_name ")
                .Append(";").ToString();

            var data = await SOLDERAQueryClient.Instance.TrySelectQuery(sql);

            List<BuildingDataObject> ret = new List<BuildingDataObject>();
            foreach (var item in data)
            {
                var index_item = item[0];
                // The site id is read from the row, not from the argument. Both the building id
                // and the site id must be non-null for the row to be kept.
                var index_site = item[2];
                if(index_item!= null && index_site != null)
                {
                    int iidx = int.Parse(index_item);
                    int sidx = int.Parse(index_site);
                    BuildingDataObject building_dt = new BuildingDataObject(iidx, sidx);
                    building_dt.name = item[1];
                    var xpos = item[5];
                    if (xpos != null && !xpos.Trim().Equals(""))
                    {
                        building_dt.x_pos = Convert.ToDouble(xpos)!;
                    }
                    var ypos = item[6];
                    if (ypos != null && !ypos.Trim().Equals(""))
                    {
                        building_dt.y_pos = Convert.ToDouble(ypos)!;
                    }
                    building_dt.str_uri = item[3];
                    building_dt.file_name = item[4];
                    if (building_dt.str_uri != null && building_dt.file_name != null && !building_dt.str_uri.Trim().Equals("") && !building_dt.file_name.Trim().Equals(""))
                    {
                        building_dt.uri = new Uri(building_dt.str_uri + building_dt.file_name);
                    }
                    ret.Add(building_dt);
                }
            }
            return ret;
        }
        /// <summary>
        /// Returns how many buildings the site has. COUNT(*) always returns exactly one row, which
        /// is 0 for a site without buildings, so the loop runs once.
        /// </summary>
        public async Task<long> GetBuildingDataListAsyncCnt(int index)
        {
            long ret = 0;

            var sql = new StringBuilder()
                .AppendLine("SELECT COUNT(*) AS ret ")
                .AppendLine("FROM ds_building ")
                .AppendLine("WHERE site_id = " + index + " ")
                .Append(";").ToString();

            var data = await SOLDERAQueryClient.Instance.TrySelectQuery(sql);

            foreach (var item in data)
            {
                var idx = item[0];
                // The blank check guards the string before Convert.ToInt64; if it fails, ret keeps
                // its starting 0.
                if(idx!= null && !idx.Trim().Equals(""))
                {
                    ret = Convert.ToInt64(idx);
                }                
            }
            return ret;
        }
        /// <summary>
        /// index is the building_id to filter on. site_id is not read from ds_floor; it is passed
        /// into each FloorDataObject as given, so the caller must supply the site that owns this
        /// building.
        /// </summary>
        public async Task<List<FloorDataObject>> GetFloorDataListAsync(int index, int site_id)
        {
            // Floors are sorted top-down by a computed key, in descending order. Names matching
            // the first prefix pair, or starting with "rf", get 9999. Names matching the second
            // pair, or starting with "b", get minus their digits. Any other name gets its digits
            // read as a number. Non-digits are stripped first, and a name with no digits scores 0.
            // Example: RF 9999, "3F" 3, "1F" 1, "B1" -1, "B2" -2 sort in that order. ILIKE ignores
            // case, so any name starting with b or B counts as below ground.
            var sql = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("   floor_id, ")
                .AppendLine("   floor_no, ")
                .AppendLine("   floor_name, ")
                .AppendLine("   building_id, ")
                .AppendLine("   url_path, ")
                .AppendLine("   file_name ")
                .AppendLine("FROM ds_floor ")
                .AppendLine("WHERE building_id = " + index + " ")
                .AppendLine("ORDER BY ")
                .AppendLine("    CASE ")
                .AppendLine("        WHEN floor_name ILIKE '옥상%' ")
                .AppendLine("          OR floor_name ILIKE 'rf%' ")
                .AppendLine("        THEN 9999 ")
                .AppendLine("        WHEN floor_name ILIKE '지하%' ")
                .AppendLine("          OR floor_name ILIKE 'b%' ")
                .AppendLine("        THEN -COALESCE(CAST(NULLIF(regexp_replace(floor_name, '[^0-9]', '', 'g'), '') AS INTEGER), 0) ")
                .AppendLine("        ELSE COALESCE(CAST(NULLIF(regexp_replace(floor_name, '[^0-9]', '', 'g'), '') AS INTEGER), 0) ")
                .AppendLine("    END DESC ")
                .Append(";").ToString();

            var data = await SOLDERAQueryClient.Instance.TrySelectQuery(sql);

            List<FloorDataObject> ret = new List<FloorDataObject>();
            foreach (var item in data)
            {
                var index_item = item[0];
                var index_building = item[3];
                if (index_item != null && index_building != null)
                {
                    // floor_no and floor_name stay strings. floor_id uses Convert.ToInt32 and
                    // building_id uses int.Parse; both were null-checked above, so neither sees a
                    // null here.
                    int iidx = Convert.ToInt32(index_item);
                    int bidx = int.Parse(index_building);
                    FloorDataObject floor_dt = new FloorDataObject(site_id, bidx, iidx);
                    floor_dt.no = item[1];
                    floor_dt.name = item[2];
                    floor_dt.str_uri = item[4];
                    floor_dt.file_name = item[5];
                    if (floor_dt.str_uri != null && floor_dt.file_name != null && !floor_dt.str_uri.Trim().Equals("") && !floor_dt.file_name.Trim().Equals(""))
                    {
                        floor_dt.uri = new Uri(floor_dt.str_uri + floor_dt.file_name);
                    }
                    ret.Add(floor_dt);
                }
            }
            return ret;
        }
        /// <summary>
        /// index is the floor_id to filter on. building_id and site_id come from the caller and are
        /// set on each TagAreaDataObject, together with the floor id and AreaLevel.Area.
        /// </summary>
        public async Task<List<TagAreaDataObject>> GetZoneDataListAsync(int index, int building_id, int site_id)
        {
            var sql = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("   area_id, ")
                .AppendLine("   area_name, ")
                .AppendLine("   floor_id ")
                .AppendLine("FROM ds_area ")
                .AppendLine("WHERE floor_id = " + index + " ")
                .Append(";").ToString();

            var data = await SOLDERAQueryClient.Instance.TrySelectQuery(sql);

            List<TagAreaDataObject> ret = new List<TagAreaDataObject>();
            foreach (var item in data)
            {
                var idx = item[0];
                if (idx != null)
                {
                    int area_id = Convert.ToInt32(idx);
                    var area_name = item[1];
                    // A null area_name is passed to the constructor as is, through the
                    // null-forgiving operator.
                    TagAreaDataObject tag_dt = new TagAreaDataObject(area_id, building_id, index, site_id, area_name!, AreaLevel.Area);                    
                    ret.Add(tag_dt);
                }
            }
            return ret;
        }
        /// <summary>
        /// Returns the site with this id, filling only its name and map fields. The result is null
        /// when no row matches or when the id column is null.
        /// </summary>
        public async Task<SiteDataObject> GetSiteDataAsync(int index)
        {
            var sql = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("   site_id, ")
                .AppendLine("   site_name, ")
                .AppendLine("   url_path, ")
                .AppendLine("   file_name ")
                .AppendLine("FROM ds_site ")
                .AppendLine("WHERE site_id = " + index + " ")
                .Append(";").ToString();

            var data = await SOLDERAQueryClient.Instance.TrySelectQuery(sql);

            SiteDataObject? ret = null;
            foreach (var item in data)
            {
                var idx = item[0];
                if (idx != null)
                {
                    ret = new SiteDataObject(int.Parse(idx));
                    ret.name = item[1];
                    ret.str_uri = item[2];
                    ret.file_name = item[3];
                    if (ret.str_uri != null && ret.file_name != null && !ret.str_uri.Trim().Equals("") && !ret.file_name.Trim().Equals(""))
                    {
                        ret.uri = new Uri(ret.str_uri + ret.file_name);
                    }
                }
            }
            return ret!;
        }
        /// <summary>
        /// Maps one building_id the same way as a single entry of GetBuildingDataListAsync,
        /// including the blank-checked positions. The result is null when no row matches.
        /// </summary>
        public async Task<BuildingDataObject> GetBuildingDataAsync(int index)
        {
            var sql = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("   building_id, ")
                .AppendLine("   building_name, ")
                .AppendLine("   site_id, ")
                .AppendLine("   url_path, ")
                .AppendLine("   file_name, ")
                .AppendLine("   x_pos, ")
                .AppendLine("   y_pos ")
                .AppendLine("FROM ds_building ")
                .AppendLine("WHERE building_id = " + index + " ")
                .Append(";").ToString();

            var data = await SOLDERAQueryClient.Instance.TrySelectQuery(sql);

            BuildingDataObject? ret = null;
            foreach (var item in data)
            {
                var index_item = item[0];
                var index_site = item[2];
                if (index_item != null && index_site != null)
                {
                    int iidx = int.Parse(index_item);
                    int sidx = int.Parse(index_site);
                    ret = new BuildingDataObject(iidx, sidx);
                    ret.name = item[1];
                    ret.str_uri = item[3];
                    ret.file_name = item[4];
                    if (ret.str_uri != null && ret.file_name != null && !ret.str_uri.Trim().Equals("") && !ret.file_name.Trim().Equals(""))
                    {
                        ret.uri = new Uri(ret.str_uri + ret.file_name) ;
                    }
                    var xpos = item[5];
                    if (xpos != null && !xpos.Trim().Equals(""))
                    {
                        ret.x_pos = Convert.ToDouble(xpos)!;
                    }
                    var ypos = item[6];
                    if (ypos != null && !ypos.Trim().Equals(""))
                    {
                        ret.y_pos = Convert.ToDouble(ypos)!;
                    }
                }
            }
            return ret!;
        }
        /// <summary>
        /// Works like GetFloorDataListAsync for one floor_id, and additionally reads icon_size and
        /// device_info. The site_id argument is set on the result without being checked against the
        /// database.
        /// </summary>
        public async Task<FloorDataObject> GetFloorDataAsync(int index, int site_id)
        {
            var sql = new StringBuilder()
                .AppendLine("SELECT ")
                .AppendLine("   floor_id, ")
                .AppendLine("   floor_no, ")
                .AppendLine("   floor_name, ")
                .AppendLine("   building_id, ")
                .AppendLine("   url_path, ")
                .AppendLine("   file_name, ")
                .AppendLine("   icon_size, ")
                .AppendLine("   device_info ")
                .AppendLine("FROM ds_floor ")
                .AppendLine("WHERE floor_id = " + index + " ")
                .Append(";").ToString();

            var data = await SOLDERAQueryClient.Instance.TrySelectQuery(sql);

            FloorDataObject? ret = null;
            foreach (var item in data)
            {
                var index_item = item[0];
                var index_building = item[3];
                if (index_item != null && index_building != null)
                {
                    int iidx = Convert.ToInt32(index_item);
                    int bidx = int.Parse(index_building);
                    ret = new FloorDataObject(site_id, bidx, iidx);
                    ret.no = item[1];
                    ret.name = item[2];
                    ret.str_uri = item[4];
                    ret.file_name = item[5];
                    // icon_size and device_info use int.Parse, which throws on a null or
                    // non-numeric column, so both must hold integers for any floor read through
                    // this method.
                    ret.icon_size = int.Parse(item[6]);
                    ret.device_info = int.Parse(item[7]);
                    if (ret.str_uri != null && ret.file_name != null && !ret.str_uri.Trim().Equals("") && !ret.file_name.Trim().Equals(""))
                    {
                        ret.uri = new Uri(ret.str_uri + ret.file_name);
                    }
                }                
            }
            return ret!;
        }
    }
}
