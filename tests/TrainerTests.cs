/*
 * Tests the fitness-equipment trainer against a simulated stick. Broadcasts fed into the trainer's
 * channel must update speed, power, cadence and calibration values, and each control call must put
 * exactly the expected pages onto the stick. Each test records the stick's message count first and
 * checks only what was sent after it, so traffic from connecting is not counted.
 */
using System;
using System.Linq;
using Rhino.PowerFun.Devices;
using Rhino.PowerFun.Model;
using Rhino.PowerFun.Services;
using Xunit;

namespace Rhino.PowerFun.Tests
{
    public class TrainerTests : StickTestBase
    {
        [Fact]
        public void J8_TrainerPages_GiveSpeedPowerAndCadence_AndTheRiderWeightIsSentWhenAsked()
        {
            var trainer = Connected<ds_AntPlus_Fit>(601, 17);
            var channel = ChannelOf(trainer);
            // Speed bytes 0x8D,0x20 read little-endian as 8333 mm/s; times 3.6 this gives 29.9988
            // km/h.
            channel.receiveBroadcast(0x10, 0x19, 0, 0, 0x8D, 0x20, 0xFF, 0);
            Assert.Equal(29.9988, trainer.Speed, 4);

            var sent = stick.sentMessages.Count;
            // Power 0x012C is 300 W and cadence is 85; the status nibble is zero, so nothing is
            // sent back.
            channel.receiveBroadcast(0x19, 1, 85, 0, 0, 0x2C, 0x01, 0);
            Assert.Equal((300, 85), (trainer.Power, trainer.Cadence));
            Assert.Empty(SentSince(sent));

            // Cadence 0xFF is read as 0. The high nibble 0x4 of the last power byte asks for user
            // configuration, so one page 0x37 carrying weight 0x1D4C (7500, 75 kg) is answered.
            channel.receiveBroadcast(0x19, 2, 0xFF, 0, 0, 0x2C, 0x41, 0);
            Assert.Equal((300, 0), (trainer.Power, trainer.Cadence));
            Assert.Equal(new byte[] { channel.channelNumber, 0x37, 0x4C, 0x1D, 0xFF, 0x8F, 0x0C, 0x46, 0x00 }, Assert.Single(SentSince(sent)));
        }

        [Fact]
        public void J9_ConnectedTrainerIsCalibrated_AndTheReplySetsOffsetAndTime()
        {
            var sent = stick.sentMessages.Count;
            var trainer = Connected<ds_AntPlus_Fit>(602, 17);
            var channel = ChannelOf(trainer);
            // Connecting alone must send an acknowledged (0x4F) calibration request, page 0x01, on
            // the trainer's channel.
            Assert.Contains(stick.sentMessages.Skip(sent), m => m.id == 0x4F && m.data.SequenceEqual(new byte[] { channel.channelNumber, 0x01, 0xC0 }));

            // Bytes 0xFF,0xFE of the reply give an offset of -2, and the reply time is stored as
            // the current UTC time.
            channel.receiveBroadcast(0x01, 0x14, 0, 0, 0, 0, 0xFF, 0xFE);
            Assert.Equal(-2, trainer.Offset);
            Assert.InRange(trainer.LastCalibration, DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow);
        }

        [Fact]
        public void J9_J10_TrainerStoredWithMaker0x20_GetsTheBurstCalibrationAndErg()
        {
            // Storing this maker id before connecting makes the trainer use burst messages.
            new DeviceService().Add(new Device { MemberId = MemberId, DeviceId = "603:17", AntManufacturerId = 0x20 });
            var sent = stick.sentMessages.Count;
            var trainer = Connected<ds_AntPlus_Fit>(603, 17);
            trainer.SetErgMode(200);

            var bursts = ChannelOf(trainer).bursts;
            Assert.Equal(2, bursts.Count);
            Assert.Equal(new byte[] { 0x48, 0x49 }, bursts[0].Take(2));
            Assert.Equal(new byte[] { 0x48, 0x42 }, bursts[1].Take(2));
            Assert.Equal(new byte[] { 200, 0 }, bursts[1][16..18]);
            // Target power 200 lands little-endian at bytes 16-17 of the second burst, and neither
            // page 0x01 nor page 0x31 is sent.
            Assert.DoesNotContain(SentSince(sent), d => d[1] == 0x01 || d[1] == 0x31);
        }

        [Fact]
        public void J10_TrainerControl_SendsTheFecPagesOnItsChannel()
        {
            var trainer = Connected<ds_AntPlus_Fit>(604, 17);
            var ch = ChannelOf(trainer).channelNumber;
            var sent = stick.sentMessages.Count;

            trainer.SetErgMode(250);
            trainer.SetResistanceMode(50);
            trainer.SetWindResistance(1000);
            trainer.SetTrackResistance(5);
            trainer.RiderWeight = 80;

            Assert.All(stick.sentMessages.Skip(sent), m => Assert.Equal(0x4F, m.id));
            // Erg 250 W is 1000 quarter-watts (0xE8,0x03), resistance 50% is 100 half-percents,
            // grade 5% is (5+200)*100 = 20500 (0x14,0x50), and weight 80 kg is 8000 (0x40,0x1F).
            Assert.Equal(new[]
            {
                new byte[] { ch, 0x31, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xE8, 0x03 },
                new byte[] { ch, 0x30, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 100 },
                new byte[] { ch, 0x32, 0xFF, 0xFF, 0xFF, 0xFF, 44, 0xFF, 0xFF },
                new byte[] { ch, 0x33, 0xFF, 0xFF, 0xFF, 0xFF, 0x14, 0x50, 0xFF },
                new byte[] { ch, 0x37, 0x40, 0x1F, 0xFF, 0x8F, 0x0C, 0x46, 0x00 },
            }, SentSince(sent));
        }

        [Fact]
        public void J10_Rules_SlopeResetClampWeightAndNotConnected()
        {
            var idle = Discover<ds_AntPlus_Fit>(605, 17);
            var sent = stick.sentMessages.Count;
            idle.SetErgMode(250);
            idle.SetResistanceMode(50);
            idle.SetWindResistance(0);
            idle.SetTrackResistance(5);
            idle.RiderWeight = 80;
            // A discovered but unconnected trainer sends nothing for any command.
            Assert.Empty(SentSince(sent));

            var trainer = Connected<ds_AntPlus_Fit>(606, 17);
            var ch = ChannelOf(trainer).channelNumber;
            // Each non-slope mode, set after a slope, first sends grade 20000 (0%) and then its
            // own page.
            foreach (var command in new Action[] { () => trainer.SetErgMode(250), () => trainer.SetResistanceMode(50), () => trainer.SetWindResistance(0) })
            {
                trainer.SetTrackResistance(5);
                sent = stick.sentMessages.Count;
                command();
                var messages = SentSince(sent);
                Assert.Equal(2, messages.Length);
                Assert.Equal(new byte[] { ch, 0x33, 0xFF, 0xFF, 0xFF, 0xFF, 0x20, 0x4E, 0xFF }, messages[0]);
            }

            sent = stick.sentMessages.Count;
            trainer.SetTrackResistance(20);
            trainer.SetTrackResistance(-10);
            trainer.RiderWeight = 0;
            // Slope 20 goes out as 21500 (15%) and -10 as 19500 (-5%), so the grade is clamped.
            // Weight 0 sends nothing, and RiderWeight still reads 75.
            Assert.Equal(new[] { new byte[] { 0xFC, 0x53 }, new byte[] { 0x2C, 0x4C } }, SentSince(sent).Select(d => d[6..8]));
            Assert.Equal(75, trainer.RiderWeight);
        }
    }
}
