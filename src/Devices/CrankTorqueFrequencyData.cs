/*
 * Turns successive crank-torque-frequency readings into cadence and power. Update takes
 * differences against the previous readings, then zeroes both values after a long gap, computes
 * them when events arrived, or zeroes them after 12 updates in a row without events.
 */
using System;
using Rhino.PowerFun.Devices;
using Rhino.PowerFun.Extensions;

namespace Rhino.PowerFun.Devices
{
    public class CrankTorqueFrequencyData
    {
        private byte _previousEventCount;
        private ushort _previousTimestamp;
        private ushort _previousTorqueTicksStamp;
        private int _noEventCount;

        public int? Power { get; private set; }

        public int Cadence { get; private set; }

        public DateTime LastUpdatedTime { get; set; }
      
        public CrankTorqueFrequencyData()
        {
            LastUpdatedTime = DateTime.MinValue;
        }

        public void Update(byte eventCount, ushort timestamp, ushort torqueTicksStamp, ushort slope, int offset)
        {
            var eventDifference = eventCount.GetDifference(_previousEventCount);
            var timestampDifference = timestamp.GetDifference(_previousTimestamp);
            var torqueTicksDifference = torqueTicksStamp.GetDifference(_previousTorqueTicksStamp);

            _previousEventCount = eventCount;
            _previousTimestamp = timestamp;
            _previousTorqueTicksStamp = torqueTicksStamp;

            // LastUpdatedTime starts at DateTime.MinValue, so the first call zeroes both; the
            // readings were already stored as the new baseline.
            if (HasMoreThanOneRolloverOccured())
            {
                LastUpdatedTime = DateTime.UtcNow;
                Power = 0;
                Cadence = 0;
                return;
            }

            LastUpdatedTime = DateTime.UtcNow;

            if (eventDifference > 0)
            {
                _noEventCount = 0;
                // Timestamps count in 1/2000 s: a difference of 2000 over one event gives 1 s per
                // rotation and cadence 60.
                var rotationTime = (double)timestampDifference / eventDifference / 2000;

                if (timestampDifference == 0)
                    return;

                Cadence = (int)Math.Round(60 / rotationTime);

                if (torqueTicksDifference == 0)
                {
                    Power = null;
                    return;
                }

                // Example: 600 torque ticks in 2000 timestamp units, offset 500, slope 100 and
                // cadence 60 give (600 - 500) / 10 · 60·π/30 ≈ 62.8, truncated to 62.
                Power = (int)((1d / (timestampDifference / (double)2000 / torqueTicksDifference) - offset) / (slope / (double)10) * Cadence * Math.PI / 30);
            }
            else
            {
                _noEventCount++;

                // Up to 11 empty updates in a row keep the last power and cadence.
                if (_noEventCount < 12)
                    return;

                Power = 0;
                Cadence = 0;
            }
        }

        private bool HasMoreThanOneRolloverOccured()
        {
            return ((DateTime.UtcNow - LastUpdatedTime) > TimeSpan.FromSeconds(32.7));
        }
    }   
}
