/*
 * Feeds ANT+ data pages to sensors and checks what they derive: power and calibration, heart rate,
 * speed and cadence, the manufacturer page with its stored name, and virtual power. Each sensor
 * comes from StickTestBase's Connected helper, already Connected on its own channel, and the
 * expected numbers follow from the page bytes.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Rhino.PowerFun.Devices;
using Rhino.PowerFun.Devices.Interfaces;
using Rhino.PowerFun.Helper;
using Xunit;

namespace Rhino.PowerFun.Tests
{
    public class SensorTests : StickTestBase
    {
        [Fact]
        public void J6_PowerMeterPages_GivePowerAndCadence()
        {
            var meter = Connected<ds_AntPlus_Power>(701, 11);
            var channel = ChannelOf(meter);

            // Page 0x10 carries cadence 90 in byte 3 and instantaneous power 0x012C = 300 W in
            // bytes 6-7.
            channel.receiveBroadcast(0x10, 1, 0xFF, 90, 0, 0, 0x2C, 0x01);
            Assert.Equal((300, 90), (meter.Power, meter.Cadence));

            // Page 0x12 over one event: the period is 2365 - 1000 = 1365/2048 s and the torque
            // (1500 - 500)/32 = 31.25 Nm, so 31.25 × 2π × 2048/1365 ≈ 294 W and 60 × 2048/1365 ≈
            // 90 rpm.
            channel.receiveBroadcast(0x12, 1, 0, 0, 0xE8, 0x03, 0xF4, 0x01);
            channel.receiveBroadcast(0x12, 2, 0, 0, 0x3D, 0x09, 0xDC, 0x05);
            Assert.Equal((294, 90), (meter.Power, meter.Cadence));

            // Page 0x11 over one event: the period is 2048/2048 s and the torque (576 - 256)/32 =
            // 10 Nm, so 10 × 2π ≈ 62 W; cadence 21 is read from byte 3.
            channel.receiveBroadcast(0x11, 1, 0, 20, 0x00, 0x08, 0x00, 0x01);
            channel.receiveBroadcast(0x11, 2, 0, 21, 0x00, 0x10, 0x40, 0x02);
            Assert.Equal((62, 21), (meter.Power, meter.Cadence));

            // Crank torque frequency: cadence at once, power only once an offset is known.
            channel.receiveBroadcast(0x20, 1, 0x00, 0xC8, 0x07, 0xD0, 0x03, 0xE8);
            // Page 0x20 is big-endian: 2000/2000 s for one event gives 60 rpm, and with no offset
            // the power stays at 62 W.
            channel.receiveBroadcast(0x20, 2, 0x00, 0xC8, 0x0F, 0xA0, 0x09, 0xC4);
            Assert.Equal((62, 60), (meter.Power, meter.Cadence));
            meter.Offset = 500;
            // Torque ticks 4000 - 2500 = 1500 Hz, minus offset 500, divided by slope 200/10 give
            // 50 Nm, and 50 × 2π ≈ 314 W at 60 rpm.
            channel.receiveBroadcast(0x20, 3, 0x00, 0xC8, 0x17, 0x70, 0x0F, 0xA0);
            Assert.Equal((314, 60), (meter.Power, meter.Cadence));
        }

        [Fact]
        public void J7_PowerMeterCalibration_RequestAndReplies()
        {
            var sent = stick.sentMessages.Count;
            var meter = Connected<ds_AntPlus_Power>(702, 11);
            var channel = ChannelOf(meter);
            // Connecting sends an acknowledged (0x4F) calibration request, 0x01 followed by 170.
            Assert.Contains(stick.sentMessages.Skip(sent), m => m.id == 0x4F && m.data.SequenceEqual(new byte[] { channel.channelNumber, 0x01, 170 }));

            // The retry timer runs out unanswered: calibration has failed, and a new request is sent.
            var tick = typeof(ds_AntPlus_Power).GetMethod("Timer_Elapsed", BindingFlags.NonPublic | BindingFlags.Instance);
            for (var i = 0; i < 5; i++)
                tick.Invoke(meter, new object[] { null, null });
            Assert.False(meter.IsCalibrating);
            sent = stick.sentMessages.Count;
            meter.Calibrate();
            Assert.Single(SentSince(sent));

            // Neither reply 0xAF nor 0x10 with a 0 in byte 2 sets an offset or completes
            // calibration.
            channel.receiveBroadcast(0x01, 0xAF, 0, 0, 0, 0, 0x01, 0xF4);
            channel.receiveBroadcast(0x01, 0x10, 0x00, 0, 0, 0, 0x01, 0xF4);
            Assert.Equal((null, false), (meter.Offset, meter.CalibrationCompleted));

            // 0x10 with a 1 in byte 2 takes big-endian 0x01F4 = 500 as the offset.
            channel.receiveBroadcast(0x01, 0x10, 0x01, 0, 0, 0, 0x01, 0xF4);
            Assert.Equal((500, AutoZeroStatus.NotSupported, true), (meter.Offset, meter.AutoZeroStatus, meter.CalibrationCompleted));

            // Reply 0xAC with a 1 in byte 2 turns auto-zero On and leaves the offset at 500.
            channel.receiveBroadcast(0x01, 0xAC, 0x01, 0, 0, 0, 0x20, 0x03);
            Assert.Equal((500, AutoZeroStatus.On), (meter.Offset, meter.AutoZeroStatus));
        }

        [Fact]
        public void J11_HeartRate_FromABroadcast()
        {
            var strap = Connected<AbstractAntDevice>(711, 120);
            ChannelOf(strap).receiveBroadcast(0x04, 0, 0, 0, 0, 0, 0, 72);
            Assert.Equal(72, ((IHeartRateDevice)strap).HeartRate);
            // Byte 7 is the heart rate, and the test expects 254 to read as -1.
            ChannelOf(strap).receiveBroadcast(0x04, 0, 0, 0, 0, 0, 0, 254);
            Assert.Equal(-1, ((IHeartRateDevice)strap).HeartRate);
        }

        [Fact]
        public void J11_CadenceSpeedAndSpeedCadence_FromTwoPages_ReadZeroOnceStoppedFor4s()
        {
            var cadence = Connected<ds_AntPlus_Cadence>(712, 122);
            var speed = Connected<ds_AntPlus_Speed>(713, 123);
            var both = Connected<ds_AntPlus_BikeSpdCad>(714, 121);
            ChannelOf(cadence).receiveBroadcast(0x00, 0, 0, 0, 0x00, 0x04, 10, 0);
            ChannelOf(speed).receiveBroadcast(0x00, 0, 0, 0, 0x00, 0x04, 10, 0);
            ChannelOf(both).receiveBroadcast(0x00, 0x04, 10, 0, 0x00, 0x04, 20, 0);
            void NextPages()
            {
                ChannelOf(cadence).receiveBroadcast(0x00, 0, 0, 0, 0x00, 0x08, 11, 0);
                ChannelOf(speed).receiveBroadcast(0x00, 0, 0, 0, 0x00, 0x08, 12, 0);
                ChannelOf(both).receiveBroadcast(0x00, 0x08, 11, 0, 0x00, 0x08, 22, 0);
            }
            (int, double, int, double) Readings() => (cadence.Cadence, Math.Round(speed.Speed, 4), both.Cadence, Math.Round(both.Speed, 4));

            NextPages();
            // Each sensor advances 1024/1024 s: one crank revolution gives 60 rpm, and two wheel
            // revolutions give 15.0912 km/h, which works out to a 2.096 m wheel.
            Assert.Equal((60, 15.0912, 60, 15.0912), Readings());

            // The repeated pages carry no new event, so after more than 4 s every reading falls to
            // 0.
            Thread.Sleep(4100);
            NextPages();
            Assert.Equal((0, 0.0, 0, 0.0), Readings());
        }

        [Fact]
        public void J12_ManufacturerPage_NamesTheSensor_AndTheNameComesBackAfterALostStick()
        {
            var meter = Connected<ds_AntPlus_Power>(721, 11);
            // Page 0x50 holds manufacturer 6 in bytes 4-5 and model 16 in bytes 6-7, both
            // little-endian; the name is also written to the stored ReportedName.
            ChannelOf(meter).receiveBroadcast(0x50, 0xFF, 0xFF, 3, 6, 0, 16, 0);
            Assert.Equal((6, 16, "SRM Power"), (meter.ManufacturerId, meter.AntModelId, meter.Name));
            Assert.Equal("SRM Power", Stored(721, 11).ReportedName);

            var old = stick;
            stick.unplug();
            WaitForStick(old);
            // The device rebuilt on the new stick has its name and manufacturer back before any
            // page 0x50 is heard.
            meter = Connected<ds_AntPlus_Power>(721, 11);
            Assert.Equal(("SRM Power", 6), (meter.Name, meter.ManufacturerId));

            // Manufacturer 1 with model 0x0871 = 2161 replaces the stored name.
            ChannelOf(meter).receiveBroadcast(0x50, 0xFF, 0xFF, 3, 1, 0, 0x71, 0x08);
            Assert.Equal("Garmin Vector 2", Stored(721, 11).ReportedName);

            Assert.True(meter.GetProductionInformation());
            // An ANT+ page 70 request that asks four times for page 0x51.
            Assert.Equal(new byte[] { ChannelOf(meter).channelNumber, 0x46, 0xFF, 0xFF, 0xFF, 0xFF, 4, 0x51, 1 }, stick.sentMessages.Last().data);

            PubCommData.CurrentUser = null;
            ChannelOf(meter).receiveBroadcast(0x50, 0xFF, 0xFF, 3, 6, 0, 16, 0);
            Assert.Equal(6, meter.ManufacturerId);
        }

        [Fact]
        public void J13_VirtualPowerDevice_IsConnectedWithAFreshPowerFrom100To195()
        {
            var device = new VirtualPowerDevice();
            var readings = Enumerable.Range(0, 2000).Select(_ => device.Power).ToList();

            Assert.Equal(DeviceState.Connected, device.State);
            Assert.All(readings, p => Assert.InRange(p, 100, 195));
            // More than 50 distinct values in 2000 reads shows that each read draws a new number.
            Assert.True(readings.Distinct().Count() > 50);
        }
    }
}
