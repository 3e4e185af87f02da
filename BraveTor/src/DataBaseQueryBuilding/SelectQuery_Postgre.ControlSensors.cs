/*
 * Builds and runs a PostgreSQL query that lists ASN-400M sensors whose control status is 1, 2 or
 * 4, joined with their control settings and floor location. Each row is then mapped into a sensor
 * data object and collected into an observable collection. The area level and id narrow the rows
 * to one site or one building. The AddCondition helpers append a trimmed, quote-doubled equality
 * or LIKE filter to the first builder of a tuple passed by reference, so repeated calls add up
 * into one WHERE clause.
 */
using System.Collections.ObjectModel;
using System.Text;
using BraveTor.Connections;
using BraveTor.Models;
using Wpf.Ui.Controls;
using static BraveTor.Commons.AreaLevel;
using RadioButton = System.Windows.Controls.RadioButton;
using Button = Wpf.Ui.Controls.Button;

namespace BraveTor.DataBaseQueryBuilding
{
    internal partial class SelectQuery_Postgre
    {
        /// <summary>
        /// The caller's sortQuery is placed directly before "con.request_date desc" in ORDER BY, so
        /// it must be empty or a column list ending with a comma, for example "sen.name, ".
        /// </summary>
        public async Task<ObservableCollection<SOLDERASensorDataObject>> GetMainControlSensorDataListAsync(int root_level, int root_id, string sortQuery)
        {
            // Stays empty at Admin level and at any level other than Site or Building, so those
            // callers get every matching row with no area filter.
            string addtWhere = "";
            if (root_level != Admin)
            {
                if (root_level == Site)
                {
                    addtWhere += $"AND vf.site_id = {root_id}";
                }
                else if (root_level == Building)
                {
                    addtWhere += $"AND vf.building_id = {root_id}";
                }
            }
            // Result rows are read by column position below, so adding, removing or reordering
            // selected columns means updating every row index in the mapping loop. The COALESCE
            // calls turn missing control values into 0 so the byte conversions never see null.
            string selectQuery = new StringBuilder().
                AppendLine("SELECT ").
                AppendLine("   sen.mac, ").
                AppendLine("   sen.name, ").
                AppendLine("   sen.type, ").
                
                AppendLine("   con.request_date, ").

                AppendLine("   COALESCE(sen.control_status, 0) AS sen_control_status, ").
                AppendLine("   COALESCE(con.control_status, 0) AS con_control_status, ").

                AppendLine("   COALESCE(con.sensor_use, 0) AS con_sensor_use, ").
                AppendLine("   COALESCE(con.flame_value, 0) AS con_flame_thresh, ").
                AppendLine("   COALESCE(con.flame_keep_time, 0) AS con_flame_keep_thresh, ").
                AppendLine("   COALESCE(con.smoke_value, 0) AS con_smoke_thresh, ").
                AppendLine("   COALESCE(con.temper_value, 0) AS con_temper_thresh, ").
                AppendLine("   COALESCE(con.diff_temper_value, 0) AS con_difftemper_thresh, ").

                AppendLine("   vf.name, ").
                AppendLine("   vf.type, ").
                AppendLine("   vf.site_id, ").
                AppendLine("   vf.site_name, ").
                AppendLine("   vf.building_id, ").
                AppendLine("   vf.building_name, ").
                AppendLine("   vf.floor_id, ").
                AppendLine("   vf.floor_no, ").
                AppendLine("   vf.floor_name ").
                AppendLine("FROM ds_sensor sen ").
                AppendLine("left join ds_control con " +
                    "on sen.mac = con.mac and sen.control_status = con.control_status ").
                AppendLine("JOIN ds_view_floor vf ON con.mac = vf.mac ").
                AppendLine("WHERE 1=1 " +
                    "AND vf.type IN ('ASN-400M') " +
                    $"and sen.control_status in (1,2,4) " +
                    $"{addtWhere}").
                AppendLine($"ORDER BY {sortQuery} con.request_date desc " +
                    "").

                Append(";").ToString();

            var objects = await SOLDERAQueryClient.Instance.TrySelectQuery(selectQuery);

            ObservableCollection<SOLDERASensorDataObject> sensorList = new ObservableCollection<SOLDERASensorDataObject>();
            // Rows with a null mac are skipped entirely.
            foreach (var row in objects)
            {
                string mac = row[0];
                string type = row[2];
                string requestDate = row[3];
                if (mac != null)
                {
                    // The mac column text must parse as an unsigned integer; otherwise uint.Parse
                    // throws and the whole call fails.
                    SOLDERASensorDataObject sensor = new SOLDERASensorDataObject(uint.Parse(mac), type, requestDate);
                    // SequenceNum counts only the rows actually added, so it runs 1, 2, 3 even
                    // when null-mac rows are skipped.
                    sensor.SequenceNum = sensorList.Count + 1;
                    sensor.name = row[1];


                    // Rewrites the request date in a fixed year-month-day hour:minute:second form,
                    // whatever text format the query client returned.
                    sensor.control_request_date = Convert.ToDateTime(row[3]).ToString("yyyy-MM-dd HH:mm:ss"); ;
                    // Index 5 is the control table's status (con_control_status), not the sensor's
                    // own status at index 4.
                    sensor.control_status = Convert.ToByte(row[5]);

                    // Convert.ToByte throws if a threshold is above 255 or negative, so the stored
                    // settings must fit in a byte.
                    sensor.sensor_use= Convert.ToByte(row[6]);
                    sensor.flame_thresh = Convert.ToByte(row[7]);
                    sensor.flame_keep_thresh = Convert.ToByte(row[8]);
                    sensor.smoke_thresh = Convert.ToByte(row[9]);
                    sensor.temper_thresh = Convert.ToByte(row[10]);
                    sensor.difftemper_thresh = Convert.ToByte(row[11]);

                    string site_id = row[14];
                    // A null or blank id leaves the property at its existing value rather than
                    // failing int.Parse; the floor id and floor number below follow the same rule.
                    if (site_id != null && !site_id.Trim().Equals(""))
                    {
                        sensor.site_id = int.Parse(site_id);
                    }
                    sensor.site_name = row[15];

                    string building_id = row[16];
                    if (building_id != null && !building_id.Trim().Equals(""))
                    {
                        sensor.building_id = int.Parse(building_id);
                    }
                    sensor.building_name = row[17];

                    string floor_id = row[18];
                    if (floor_id != null && !floor_id.Trim().Equals(""))
                    {
                        sensor.floor_id = int.Parse(floor_id);
                    }
                    string floor_no = row[19];
                    if (floor_no != null && !floor_no.Trim().Equals(""))
                    {
                        sensor.floor_no = int.Parse(floor_no);
                    }
                    sensor.floor_name = row[20];

                    sensorList.Add(sensor);

                }
            }
            return sensorList;
        }

        /// <summary>
        /// For example, value " a'b " with like set appends " AND col LIKE '%a''b%' ". With like
        /// false it appends " AND col = 'a''b' ". A null or whitespace value appends nothing. Only
        /// the sb member of the tuple is written.
        /// </summary>
        private static void AddCondition(string column, string value, bool like, ref (StringBuilder sb, StringBuilder subSb, StringBuilder sensorSb, StringBuilder fireSb) a)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                value = value.Trim().Replace("'", "''");
                if (like)
                {
                    a.sb.Append($" AND {column} LIKE '%{value}%' ");
                }
                else
                {
                    a.sb.Append($" AND {column} = '{value}' ");
                }
            }
        }
        /// <summary>
        /// Same filter logic as AddCondition, for callers that hold a two-builder tuple; only sb is
        /// written.
        /// </summary>
        private static void AddCondition2(string column, string value, bool like, ref (StringBuilder sb, StringBuilder subSb) a)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                value = value.Trim().Replace("'", "''");
                if (like)
                {
                    a.sb.Append($" AND {column} LIKE '%{value}%' ");
                }
                else
                {
                    a.sb.Append($" AND {column} = '{value}' ");
                }
            }
        }
        /// <summary>
        /// Same filter logic as AddCondition, taking a tuple whose second member is a sensor
        /// builder; only sb is written.
        /// </summary>
        private static void AddCondition3(string column, string value, bool like, ref (StringBuilder sb, StringBuilder sensorSb) a)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                value = value.Trim().Replace("'", "''");
                if (like)
                {
                    a.sb.Append($" AND {column} LIKE '%{value}%' ");
                }
                else
                {
                    a.sb.Append($" AND {column} = '{value}' ");
                }
            }
        }
        /// <summary>
        /// Same filter logic as AddCondition, taking a tuple whose second member is a fire builder;
        /// only sb is written.
        /// </summary>
        private static void AddCondition4(string column, string value, bool like, ref (StringBuilder sb, StringBuilder fireSb) a)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                value = value.Trim().Replace("'", "''");
                if (like)
                {
                    a.sb.Append($" AND {column} LIKE '%{value}%' ");
                }
                else
                {
                    a.sb.Append($" AND {column} = '{value}' ");
                }
            }
        }
    }
}
