/*
 * Flat record that the device service saves as JSON, one per member and sensor, found by MemberId
 * together with DeviceId.
 */
namespace Rhino.PowerFun.Model
{
    /// <summary>
    /// A sensor remembered for one member; DeviceId is "deviceNumber:deviceType".
    /// </summary>
    public class Device
    {
        public int MemberId { get; set; }
        public string DeviceId { get; set; }
        public string ReportedName { get; set; }
        public string CustomName { get; set; }
        public int NetworkType { get; set; }
        /// <summary>
        /// Holds a SensorType cast to int; the connector tests compare it with (int)sensor.
        /// </summary>
        public int SensorType { get; set; }
        public bool Paired { get; set; }
        public long LastConnected { get; set; }
        public bool OnlyOutputCadence { get; set; }
        public int AntManufacturerId { get; set; }
        public int? AntModelId { get; set; }
    }
}
