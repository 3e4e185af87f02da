/*
 * Holds one row of a device's maintenance history. Every property is a plain get/set auto-property
 * with no logic and no change notification, so editing a row already shown does not update its
 * view.
 */
using System;

namespace BraveTor.Models {
    /// <summary>
    /// One maintenance record of a device, with where the device is installed.
    /// </summary>
    public class MaintenanceDataObject {
        public int SequenceNum { get; set; }
        public int LogID { get; set; }
        public int SiteID { get; set; }
        public string SiteName { get; set; }
        public int BuildingID { get; set; }
        public string BuildingName { get; set; }
        public int FloorID { get; set; }
        public string FloorName { get; set; }
        public int DeviceMac { get; set; }
        public string DeviceName { get; set; }
        public string DeviceType { get; set; }
        public string WorkerName { get; set; }
        public string ClientName { get; set; }
        /// <summary>
        /// MaintenanceDate is a DateTime while InsertDate is text, so the two need different
        /// handling when sorted or formatted.
        /// </summary>
        public DateTime MaintenanceDate { get; set; }
        public string MaintenanceItem { get; set; }
        public string MaintenanceResult { get; set; }
        public string MaintenanceAction { get; set; }
        public string Note { get; set; }
        public string InsertDate { get; set; }
    }
}
