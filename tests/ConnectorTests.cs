using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using ANT_Managed_Library;
using Rhino.PowerFun.Devices;
using Rhino.PowerFun.Devices.Interfaces;
using Rhino.PowerFun.Helper;
using Rhino.PowerFun.Model;
using Rhino.PowerFun.Services;
using Xunit;
using static ANT_Managed_Library.ANT_ReferenceLibrary;

namespace Rhino.PowerFun.Tests
{
    public class ConnectorTests : StickTestBase
    {
        [Fact]
        public void J1_Instance_OpensTheStickAndTheWildcardSearchOnChannel0()
        {
            Assert.True(connector.IsAvailable);
            Assert.Contains(connector.usedChannels, u => u.Index == 0 && u.DeviceNumber == "scan");
            Assert.True(Search.isOpen);
            Assert.Equal(ChannelType.ADV_TxRx_Only_or_RxAlwaysWildCard_0x40, Search.channelType);
            Assert.Equal(ChannelTypeExtended.ADV_AlwaysSearch_0x01, Search.extendedType);
            Assert.Equal((0, 0, 57, 0xFF, 0), (Search.deviceNumber, Search.deviceType, Search.frequency, Search.lowPrioritySearchTimeout, Search.searchTimeout));
            Assert.Contains(stick.sentMessages, m => m.id == 0x66 && m.data.SequenceEqual(new byte[] { 0, 1 }));
        }

        [Fact]
        public void J2_ExtendedBroadcasts_DiscoverEachTypeOnceAndStoreItUnpaired()
        {
            var types = new (byte type, SensorType sensor)[] { (11, SensorType.Power), (17, SensorType.Trainer), (120, SensorType.HeartRate), (121, SensorType.SpeedCadence), (122, SensorType.Cadence), (123, SensorType.Speed) };
            foreach (var (type, _) in types)
            {
                Search.receiveExtendedBroadcast((ushort)(1000 + type), type, 5, 0x10, 0, 0, 0, 0, 0, 0, 0);
                Search.receiveExtendedBroadcast((ushort)(1000 + type), type, 5, 0x10, 0, 0, 0, 0, 0, 0, 0);
            }

            Assert.Equal(types.Length, connector.discoveredDevices.Count);
            Assert.Equal(types.Length, JsonSerializer.Deserialize<List<Device>>(File.ReadAllText(DeviceService.FilePath)).Count);
            Assert.IsType<ds_AntPlus_Power>(connector.discoveredDevices[0]);
            Assert.IsAssignableFrom<IHeartRateDevice>(connector.discoveredDevices[2]);
            foreach (var (type, sensor) in types)
            {
                var device = connector.discoveredDevices.Single(d => d.DeviceType == type);
                Assert.Equal((1000 + type, sensor, DeviceState.Disconnected), (device.DeviceNumber, device.Sensor, device.State));
                var stored = Stored((ushort)(1000 + type), type);
                Assert.Equal(((int)sensor, false), (stored.SensorType, stored.Paired));
            }
        }
    }
}
