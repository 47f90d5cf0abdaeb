/*
 * Checks helpers that need no stick: rpm from rotation events, the WMI lookup's failure result,
 * the Base64 string extensions, and wrap-aware differences and bit flags.
 */
using System;
using Rhino.PowerFun.Devices.ANT.LegacyPages;
using Rhino.PowerFun.Devices.Bluetooth;
using Rhino.PowerFun.Extensions;
using Xunit;

namespace Rhino.PowerFun.Tests
{
    public class HelperTests
    {
        [Fact]
        public void RotationData_FirstNull_LastRpmWhileStill_ZeroAfter4s_NullAfter63s_Wraps()
        {
            var t = new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);
            var rotation = new RotationData();

            Assert.Null(rotation.CalculateRpm(t, 64512, 65534));
            // Both counters wrap, event time from 64512 to 0 and count from 65534 to 0: 1024/1024
            // s and 2 revolutions give 120 rpm.
            Assert.Equal(120, rotation.CalculateRpm(t.AddSeconds(1), 0, 0));
            Assert.Equal(120, rotation.CalculateRpm(t.AddSeconds(4), 0, 0));
            // Up to four seconds without a new event still repeat the last rpm; past that the
            // result is 0.
            Assert.Equal(0, rotation.CalculateRpm(t.AddSeconds(5), 0, 0));
            // A gap over 63 s gives null, and the next call measures from here.
            Assert.Null(rotation.CalculateRpm(t.AddSeconds(70), 1024, 1));
            // One revolution in 1024/1024 s gives 60 rpm.
            Assert.Equal(60, rotation.CalculateRpm(t.AddSeconds(71), 2048, 2));
        }

        [Fact]
        public void J14_WmiQueryItCannotAnswer_ReturnsException()
        {
            var result = new WmiService().QueryPropertyMatch(BluetoothHardwareConnector.WmiBluetoothQuery, BluetoothHardwareConnector.WmiPropertyName, BluetoothHardwareConnector.WmiPropertyValue, true);

            Assert.Equal(QueryPropertyMatchResult.Exception, result);
        }

        [Fact]
        public void J15_Base64_RoundTripsAndBlankGivesEmpty()
        {
            Assert.Equal("Grüße 42", "Grüße 42".ToBase64String().FromBase64String());
            Assert.Equal("", " ".FromBase64String());
            Assert.Throws<FormatException>(() => "not base64!".FromBase64String());
        }

        [Fact]
        public void J15_GetDifference_AcrossAWrap_AndFlags()
        {
            // A wrapped byte gives 256 - 250 + 3 = 9; for a ushort, 65536 - 65500 + 100 = 136.
            Assert.Equal(9, ((byte)3).GetDifference(250));
            Assert.Equal(5, ((byte)10).GetDifference(5));
            Assert.Equal(136, ((ushort)100).GetDifference(65500));
            Assert.True(((byte)0x41).IsFlagSet(0x40));
            Assert.False(((byte)0x41).IsFlagSet(0x02));
            // Positions count from bit 0, so position 6 is mask 0x40.
            Assert.True(((byte)0x41).IsFlagSetAtPosition(6));
            Assert.False(((byte)0x41).IsFlagSetAtPosition(1));
        }
    }
}
