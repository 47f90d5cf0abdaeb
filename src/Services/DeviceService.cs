using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Rhino.PowerFun.Model;

namespace Rhino.PowerFun.Services
{
    /// <summary>
    /// Remembers each member's sensors in one JSON file, read on every call and written on every
    /// change, so every instance sees the same records and pairing survives a restart.
    /// </summary>
    public class DeviceService
    {
        public static string FilePath { get; set; } = Path.Combine(AppContext.BaseDirectory, "devices.json");

        /// <summary>
        /// Null when the member has no record for this "deviceNumber:deviceType".
        /// </summary>
        public Device Get(int memberId, string deviceId)
        {
            return Load().FirstOrDefault(d => d.MemberId == memberId && d.DeviceId == deviceId);
        }

        public void Add(Device device)
        {
            var devices = Load();
            devices.Add(device);
            Save(devices);
        }

        public void Update(Device device)
        {
            var devices = Load();
            devices[devices.FindIndex(d => d.MemberId == device.MemberId && d.DeviceId == device.DeviceId)] = device;
            Save(devices);
        }

        private static List<Device> Load()
        {
            return File.Exists(FilePath) ? JsonSerializer.Deserialize<List<Device>>(File.ReadAllText(FilePath)) : new List<Device>();
        }

        private static void Save(List<Device> devices)
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(devices));
        }
    }
}
