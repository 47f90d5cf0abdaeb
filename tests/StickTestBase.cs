using System;
using System.IO;
using System.Linq;
using System.Threading;
using ANT_Managed_Library;
using Rhino.PowerFun.Devices;
using Rhino.PowerFun.Devices.ANT;
using Rhino.PowerFun.Helper;
using Rhino.PowerFun.Model;
using Rhino.PowerFun.Services;
using Xunit;

namespace Rhino.PowerFun.Tests
{
    /// <summary>Tests that drive the AntConnector singleton and the shared static state.</summary>
    [CollectionDefinition("AntConnector", DisableParallelization = true)]
    public class AntConnectorCollection { }

    /// <summary>
    /// Each test starts on a fresh stand-in stick: the one the connector holds is unplugged, and the
    /// connector's own timer opens the next. Records go to a new temporary file, member 7 signed in.
    /// </summary>
    [Collection("AntConnector")]
    public abstract class StickTestBase
    {
        protected const int MemberId = 7;
        protected readonly AntConnector connector = AntConnector.Instance();
        protected ANT_Device stick;
        protected ANT_Channel Search => stick.getChannel(0);

        protected StickTestBase()
        {
            DeviceService.FilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            PubCommData.CurrentUser = new Member { Id = MemberId };
            var old = ANT_Device.lastOpened;
            old?.unplug();
            WaitForStick(old);
        }

        protected void WaitForStick(ANT_Device old)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (ANT_Device.lastOpened == old || !ANT_Device.lastOpened.getChannel(0).isOpen)
            {
                Assert.True(DateTime.UtcNow < deadline, "the connector did not open the stick");
                Thread.Sleep(20);
            }
            stick = ANT_Device.lastOpened;
        }

        protected static Device Stored(ushort number, byte type) => new DeviceService().Get(MemberId, $"{number}:{type}");

        protected T Discover<T>(ushort number, byte type) where T : AbstractAntDevice
        {
            Search.receiveExtendedBroadcast(number, type, 5, 0x10, 0, 0, 0, 0, 0, 0, 0);
            return connector.discoveredDevices.OfType<T>().Single(d => d.DeviceNumber == number);
        }

        protected ANT_Channel ChannelOf(AbstractAntDevice device) =>
            stick.getChannel(connector.usedChannels.Single(u => u.DeviceNumber == device.DeviceNumber.ToString() && u.DeviceTypeId == device.DeviceType.ToString()).Index);

        /// <summary>Discovers, connects and sends the first message that makes the sensor Connected.</summary>
        protected T Connected<T>(ushort number, byte type) where T : AbstractAntDevice
        {
            var device = Discover<T>(number, type);
            device.Connect();
            ChannelOf(device).receiveBroadcast(0xFE, 0, 0, 0, 0, 0, 0, 0);
            Assert.Equal(DeviceState.Connected, device.State);
            return device;
        }

        /// <summary>The data of each message sent on a channel since the given count.</summary>
        protected byte[][] SentSince(int count) => stick.sentMessages.Skip(count).Select(m => m.data).ToArray();
    }
}
