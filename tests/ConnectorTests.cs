/*
 * Runs the connector through a sensor's life on a test stick: the wildcard search on channel 0,
 * discovery from extended broadcasts and the records stored for it, pairing on a free channel,
 * signal loss, and a lost stick. Each test starts from the fresh stick, temporary record file and
 * signed-in member 7 that StickTestBase sets up. It plays sensors by delivering messages to
 * channels, then checks channel settings, messages written to the stick and the JSON records.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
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
            // Device number and type 0 match any sensor, 57 is the ANT+ radio frequency, and the
            // search timeouts are 0xFF for low priority and 0 for high priority.
            Assert.Equal((0, 0, 57, 0xFF, 0), (Search.deviceNumber, Search.deviceType, Search.frequency, Search.lowPrioritySearchTimeout, Search.searchTimeout));
            // Message 0x66 with enable byte 1 turns on extended data, which adds the channel ID
            // that discovery reads from each broadcast.
            Assert.Contains(stick.sentMessages, m => m.id == 0x66 && m.data.SequenceEqual(new byte[] { 0, 1 }));
        }

        [Fact]
        public void J2_ExtendedBroadcasts_DiscoverEachTypeOnceAndStoreItUnpaired()
        {
            // ANT+ device types 11, 17, 120, 121, 122 and 123, each paired with the SensorType it
            // should map to.
            var types = new (byte type, SensorType sensor)[] { (11, SensorType.Power), (17, SensorType.Trainer), (120, SensorType.HeartRate), (121, SensorType.SpeedCadence), (122, SensorType.Cadence), (123, SensorType.Speed) };
            foreach (var (type, _) in types)
            {
                // Each sensor is heard twice, so a duplicate must add neither a second device nor
                // a second record.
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
                // The device number is 1000 plus the type, for example 1120 for the strap, and
                // each new device starts Disconnected.
                Assert.Equal((1000 + type, sensor, DeviceState.Disconnected), (device.DeviceNumber, device.Sensor, device.State));
                var stored = Stored((ushort)(1000 + type), type);
                Assert.Equal(((int)sensor, false), (stored.SensorType, stored.Paired));
            }
        }

        [Fact]
        public void J2_SignedOut_SensorHeardTwiceStaysDiscoveredAndIsNotStored()
        {
            // With nobody signed in, discovery and Connect still work, but no record file may be
            // created.
            PubCommData.CurrentUser = null;
            Search.receiveExtendedBroadcast(501, 11, 5, 0x10, 0, 0, 0, 0, 0, 0, 0);
            Search.receiveExtendedBroadcast(501, 11, 5, 0x10, 0, 0, 0, 0, 0, 0, 0);

            var meter = Assert.Single(connector.discoveredDevices);
            Assert.Equal(DeviceState.Disconnected, meter.State);
            meter.Connect();
            Assert.Equal(DeviceState.Connecting, meter.State);
            meter.Disconnect();
            Assert.Equal(DeviceState.Disconnected, meter.State);
            Assert.False(File.Exists(DeviceService.FilePath));
        }

        [Fact]
        public void J3_ConnectPairsOnAFreeChannel_DisconnectClosesItAndUnpairs()
        {
            var strap = Discover<AbstractAntDevice>(301, 120);
            strap.Connect();
            var channel = ChannelOf(strap);

            Assert.Equal(DeviceState.Connecting, strap.State);
            Assert.True(channel.isAssigned && channel.isOpen);
            // Bound to the strap's own number and type, with transmission type 0 as a wildcard;
            // 8070 is the ANT+ heart-rate channel period.
            Assert.Equal((ChannelType.BASE_Slave_Receive_0x00, 301, 120, 0, 8070, 57), (channel.channelType, channel.deviceNumber, channel.deviceType, channel.transmissionType, channel.period, channel.frequency));
            Assert.True(Stored(301, 120).Paired);

            channel.receiveBroadcast(0x04, 0, 0, 0, 0, 0, 0, 70);
            Assert.Equal(DeviceState.Connected, strap.State);
            // The first page triggers an ANT+ page 70 request that asks the sensor to send page
            // 0x50, the manufacturer page, four times.
            Assert.Equal(new byte[] { channel.channelNumber, 0x46, 0xFF, 0xFF, 0xFF, 0xFF, 4, 0x50, 1 }, stick.sentMessages.Last().data);

            strap.Disconnect();
            Assert.Equal(DeviceState.Disconnected, strap.State);
            Assert.False(channel.isAssigned || channel.isOpen);
            Assert.DoesNotContain(connector.usedChannels, u => u.Index == channel.channelNumber);
            Assert.False(Stored(301, 120).Paired);

            // Channel event 0x08 (receive fail, go to search) and a late page on the old channel
            // must not revive the strap.
            channel.receiveMessage(0x40, channel.channelNumber, 0x01, 0x08);
            channel.receiveBroadcast(0x04, 0, 0, 0, 0, 0, 0, 70);
            Assert.Equal(DeviceState.Disconnected, strap.State);
        }

        [Fact]
        public void J4_SignalLoss_DisconnectsButKeepsItPaired_AndTheSearchReconnectsIt()
        {
            var strap = Connected<AbstractAntDevice>(302, 120);
            var channel = ChannelOf(strap);

            // Signal loss closes the channel but, unlike Disconnect, keeps the record paired.
            channel.receiveMessage(0x40, channel.channelNumber, 0x01, 0x08);
            Assert.Equal(DeviceState.Disconnected, strap.State);
            Assert.False(channel.isOpen);
            Assert.True(Stored(302, 120).Paired);

            // Because the record is still paired, hearing the strap on the search again reconnects
            // it on an open channel without a Connect call.
            Search.receiveExtendedBroadcast(302, 120, 5, 0x04, 0, 0, 0, 0, 0, 0, 70);
            Assert.Equal(DeviceState.Connecting, strap.State);
            Assert.True(ChannelOf(strap).isOpen);
        }

        [Fact]
        public void J5_LostStick_ResetsState_AndPairedSensorsComeBackOnChannelsTheNewStickHas()
        {
            var old = stick;
            var paired = Enumerable.Range(401, 6).Select(n => Connected<ds_AntPlus_Speed>((ushort)n, 123)).ToList();

            // While this is set, each stick the connector opens refuses the network key, so setup
            // on the next stick fails.
            ANT_Device.refuseNetworkKey = true;
            stick.unplug();
            Assert.False(connector.IsAvailable);
            Assert.Empty(connector.discoveredDevices);
            // Gives the connector's retry timer time to open a stick, which the refused key keeps
            // unavailable.
            Thread.Sleep(700);
            var refused = ANT_Device.lastOpened;
            ANT_Device.refuseNetworkKey = false;
            Assert.NotSame(old, refused);
            Assert.False(connector.IsAvailable);
            // With the key accepted again, waits for the connector to open yet another stick with
            // its search running.
            WaitForStick(refused);

            foreach (var device in paired)
                Search.receiveExtendedBroadcast(device.DeviceNumber, 123, 5, 0, 0, 0, 0, 0, 0, 0, 0);
            Assert.Equal(6, connector.discoveredDevices.Count);
            Assert.All(connector.discoveredDevices, d => Assert.Equal(DeviceState.Connecting, d.State));
            Assert.All(connector.discoveredDevices, d => Assert.True(ChannelOf(d).isOpen));

            // A seventh sensor takes the stick's last channel; an eighth is handed no channel it lacks.
            Assert.Equal(7, ChannelOf(Connected<ds_AntPlus_Speed>(407, 123)).channelNumber);
            // Record.Exception absorbs whatever Connect does when no channel is left; only the
            // bookkeeping below is checked.
            Record.Exception(() => Discover<ds_AntPlus_Speed>(408, 123).Connect());
            Assert.All(connector.usedChannels, u => Assert.True(u.Index < stick.getNumChannels()));
        }
    }
}
