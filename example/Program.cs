// Example caller of the device layer. The ANT stick is the stand-in in stubs/ANT_Managed_Library,
// so this program also plays the sensors: a power meter and a smart trainer heard on the search
// channel, then their data pages on the channels the library gave them.
using System;
using System.Linq;
using System.Threading;
using ANT_Managed_Library;
using Rhino.PowerFun.Devices;
using Rhino.PowerFun.Devices.ANT;
using Rhino.PowerFun.Helper;
using Rhino.PowerFun.Model;

PubCommData.CurrentUser = new Member { Id = 1 };
var connector = AntConnector.Instance();
while (ANT_Device.lastOpened == null || !ANT_Device.lastOpened.getChannel(0).isOpen)
    Thread.Sleep(100);
var stick = ANT_Device.lastOpened;
var search = stick.getChannel(0);

search.receiveExtendedBroadcast(4660, 11, 5, 0x10, 0x01, 0xFF, 0x5A, 0x00, 0x00, 0x00, 0x00);
search.receiveExtendedBroadcast(1234, 17, 5, 0x10, 0x19, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00);
foreach (var device in connector.discoveredDevices)
    Console.WriteLine($"discovered {device.Sensor} {device.DeviceNumber}");

var powerMeter = connector.discoveredDevices.OfType<ds_AntPlus_Power>().Single();
var trainer = connector.discoveredDevices.OfType<ds_AntPlus_Fit>().Single();
powerMeter.Connect();
trainer.Connect();
ANT_Channel ChannelOf(AbstractAntDevice device) =>
    stick.getChannel(connector.usedChannels.Single(u => u.DeviceNumber == device.DeviceNumber.ToString()).Index);

// The first message on each channel makes the sensor Connected.
ChannelOf(powerMeter).receiveBroadcast(0x12, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00);
ChannelOf(trainer).receiveBroadcast(0x10, 0x19, 0x00, 0x00, 0x00, 0x00, 0xFF, 0x00);
// Crank torque pages: one event, 1365/2048 s later, 1000/32 Nm·rev more torque.
ChannelOf(powerMeter).receiveBroadcast(0x12, 0x01, 0x00, 0x00, 0xE8, 0x03, 0xF4, 0x01);
ChannelOf(powerMeter).receiveBroadcast(0x12, 0x02, 0x00, 0x00, 0x3D, 0x09, 0xDC, 0x05);
// Trainer: speed 8.333 m/s, then 85 rpm and 300 W.
ChannelOf(trainer).receiveBroadcast(0x10, 0x19, 0x00, 0x00, 0x8D, 0x20, 0xFF, 0x00);
ChannelOf(trainer).receiveBroadcast(0x19, 0x01, 0x55, 0x00, 0x00, 0x2C, 0x01, 0x00);

Console.WriteLine($"power meter: {powerMeter.State}, {powerMeter.Power} W, {powerMeter.Cadence} rpm");
Console.WriteLine($"trainer: {trainer.State}, {trainer.Speed:0.0} km/h, {trainer.Power} W, {trainer.Cadence} rpm");

trainer.SetErgMode(250);
var (id, data) = stick.sentMessages.Last();
Console.WriteLine($"ERG 250 W sent to the stick: {id:X2} {BitConverter.ToString(data).Replace('-', ' ')}");
