/*
 * Builds PostgreSQL DELETE statements, plus a few UPDATEs, as plain strings, one method per record
 * kind. Each string goes to the shared SOLDERAQueryClient.Instance.TryExecuteQuery, and its
 * integer result is returned unchanged. Keys come from the objects' id, no or mac members and are
 * written straight into the SQL text. Two methods change more than one table. The sensor delete
 * runs a DO block that may also clear a filter and write a schedule log. The camera delete also
 * clears sensor mappings to that camera. No state is kept between calls.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using BraveTor.Connections;
using BraveTor.Models;

namespace BraveTor.DataBaseQueryBuilding
{
    class DeleteQuery_Postgre
    {
        /// <summary>
        /// Removes the site row whose site_id equals site.id; for id 7 the text is "DELETE FROM
        /// ds_site WHERE site_id = 7;". The three DelDataAsyncRet overloads differ only in table
        /// and key column.
        /// </summary>
        public async Task<int> DelDataAsyncRet(SiteDataObject site)
        {
            var delSiteDataQuery = new StringBuilder();
            delSiteDataQuery.Append("DELETE FROM ").Append("ds_site")
                .Append(" WHERE ").Append("site_id")
                .Append(" = ").Append($"{site.id};");

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(delSiteDataQuery.ToString());
        }

        public async Task<int> DelDataAsyncRet(BuildingDataObject building)
        {
            var delBuildingDataQuery = new StringBuilder();
            delBuildingDataQuery.Append("DELETE FROM ").Append("ds_building")
                .Append(" WHERE ").Append("building_id")
                .Append(" = ").Append($"{building.id};");

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(delBuildingDataQuery.ToString());
        }
        public async Task<int> DelDataAsyncRet(FloorDataObject floor)
        {
            var delFloorDataQuery = new StringBuilder();
            delFloorDataQuery.Append("DELETE FROM ").Append("ds_floor")
                .Append(" WHERE ").Append("floor_id")
                .Append(" = ").Append($"{floor.id};");

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(delFloorDataQuery.ToString());
        }
        /// <summary>
        /// Takes a raw id rather than a data object; the key column here is area_id, while the two
        /// zone-level deletes below match a column named id.
        /// </summary>
        public async Task<int> DelTagAreaAsync(int id)
        {

            var delAreaDataQuery = new StringBuilder();
            delAreaDataQuery.Append("DELETE FROM ").Append("ds_area ")
            .Append("WHERE ").Append("area_id").Append($" = {id};");

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(delAreaDataQuery.ToString());
        }

        public async Task<int> DelTagZoneLevelAsync(int id)
        {
            var delZoneLevelQuery = new StringBuilder();
            delZoneLevelQuery.Append("DELETE FROM ").Append("ds_zone_level ")
            .Append("WHERE ").Append("id").Append($" = {id};");

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(delZoneLevelQuery.ToString());
        }
        public async Task<int> DelTagZoneLevelInfoAsync(int id)
        {
            var delZoneLevelInfoQuery = new StringBuilder();
            delZoneLevelInfoQuery.Append("DELETE FROM ").Append("ds_zone_level_info ")
            .Append("WHERE ").Append("id").Append($" = {id};");

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(delZoneLevelInfoQuery.ToString());
        }

        /// <summary>
        /// The key comes from userData.no rather than an id member; for no 12 the statement is
        /// "DELETE FROM ds_user WHERE user_id = 12;".
        /// </summary>
        public async Task<int> DeleteUserDataAsync(UserDataObject userData)
        {
            var delUserDataQuery = new StringBuilder();
            delUserDataQuery.Append("DELETE FROM ").Append("ds_user ").Append("WHERE ")
                .Append("user_id").Append(" = " + userData.no.ToString()).Append($";");

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(delUserDataQuery.ToString());
        }

        /// <summary>
        /// The mac is written as its ToString text without quotes, the same form the sensor,
        /// gateway and mapping methods use.
        /// </summary>
        public async Task<int> DeleteFilterDataAsync(FilterDataObject filterData)
        {
            var delFilterQuery = new StringBuilder();
            delFilterQuery.Append("DELETE FROM ").Append("ds_filter ").Append("WHERE ")
                .Append("mac").Append(" = " + filterData.mac.ToString()).Append($";");

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(delFilterQuery.ToString());
        }

        /// <summary>
        /// Sends one DO $$ ... $$ block, so the filter check, log insert and sensor delete run as
        /// one statement. When a ds_filter row exists for the mac, that row is deleted first. A
        /// ds_schedule_log row is then added with zeroed time ranges, deviceType as type, the fixed
        /// code 3 and user as login_id. The sensor row is deleted last. Without a filter row, only
        /// the sensor row is deleted.
        /// </summary>
        public async Task<int> DeleteFireSensorDataAsync(SOLDERASensorDataObject sensorData, int deviceType, string user)
        {
            var delSensorQuery = new StringBuilder();
            // user sits in a quoted literal inside a $$-quoted body. Single quotes are doubled,
            // and each $ closes the literal and concatenates chr(36), so a $ cannot end the body.
            // For ab$c the result is 'ab' || chr(36) || 'c'. A null user concatenates as empty,
            // giving ''.
            var safeUser = user?.Replace("'", "''").Replace("$", "' || chr(36) || '");

            delSensorQuery.AppendLine("DO $$ ")
                .AppendLine("  BEGIN ")
                .AppendLine($"     IF EXISTS(SELECT 1 FROM ds_filter WHERE mac = {sensorData.mac.ToString()}) THEN ")
                .AppendLine($"         DELETE FROM ds_filter WHERE mac = {sensorData.mac.ToString()}; ")
                .AppendLine($"             INSERT INTO ds_schedule_log(mac, insert_date, type, ")
                .AppendLine($"                                          flame_time, flame_day_of_week, smoke_time, smoke_day_of_week, temper_time, temper_day_of_week, ")
                .AppendLine("                                          code, login_id, note) ")
                .AppendLine($"             VALUES({sensorData.mac.ToString()}, NOW(), {deviceType.ToString()}, ")
                .AppendLine("                    '00:00-00:00', 0, '00:00-00:00', 0, '00:00-00:00', 0, 3, " + "'" + safeUser + "', " + "'디바이스 삭제로 인한 스케줄 제거'); ")
                .AppendLine($"         DELETE FROM ds_sensor WHERE mac = {sensorData.mac.ToString()}; ")
                .AppendLine("     ELSE ")
                .AppendLine($"         DELETE FROM ds_sensor WHERE mac = {sensorData.mac.ToString()}; ")
                .AppendLine("  END IF; ")
                .AppendLine("END $$; ");

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(delSensorQuery.ToString());
        }

        public async Task<int> DeleteFireGatewayDataAsync(SOLDERAGatewayDataObject gatewayData)
        {
            var delGatewayQuery = new StringBuilder();
            delGatewayQuery.Append("DELETE FROM ").Append("ds_gateway ").Append("WHERE ")
                .Append("mac").Append(" = " + gatewayData.mac.ToString()).Append($";");

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(delGatewayQuery.ToString());
        }

        public async Task<int> DeleteAdditionSensorDataAsync(SOLDERAAdditionDeviceDataObject sensorData)
        {
            var delAdditionSensorQuery = new StringBuilder();
            delAdditionSensorQuery.Append("DELETE FROM ").Append("ds_asn403 ").Append("WHERE ")
                .Append("mac").Append(" = " + sensorData.mac.ToString()).Append($";");

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(delAdditionSensorQuery.ToString());
        }

        /// <summary>
        /// Deletes the camera and, in the same string, sets mapping_cctv to null on every sensor
        /// pointing at it; for id 4 both statements end in "= 4".
        /// </summary>
        public async Task<int> DeleteCCTVDataAsync(CCTVDataObject cctvData)
        {
            var delCCTVDataQuery = new StringBuilder();
            delCCTVDataQuery.Append("DELETE FROM ").Append("ds_camera ").Append("WHERE ")
                .Append("id").Append(" = " + cctvData.id.ToString()).Append($" ; ")
                .Append("UPDATE ds_sensor ")
                .Append("SET mapping_cctv = null ")
                .Append("WHERE mapping_cctv = " + cctvData.id.ToString()).Append($";");

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(delCCTVDataQuery.ToString());
        }

        public async Task<int> DeleteMemoDataAsync(MemoDataObject memoData)
        {
            var delMemoDataQuery = new StringBuilder();
            delMemoDataQuery.Append("DELETE FROM ").Append("ds_memo ").Append("WHERE ")
                .Append("id").Append(" = " + memoData.id.ToString()).Append($";");

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(delMemoDataQuery.ToString());
        }

        /// <summary>
        /// Clears one sensor's camera mapping by mac without deleting any camera, unlike
        /// DeleteCCTVDataAsync, which clears mappings by camera id.
        /// </summary>
        public async Task<int> DeleteCCTVMapping(uint mac)
        {
            string updateSensorQuery = "";

            updateSensorQuery = $"Update ds_sensor SET mapping_cctv = null WHERE mac = " + mac.ToString() + "; ";

            return await SOLDERAQueryClient.Instance.TryExecuteQuery(updateSensorQuery);
        }
    }
}
