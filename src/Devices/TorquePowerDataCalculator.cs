/*
 * Computes power and rpm from successive event count, period and accumulated torque readings.
 * Update compares each reading against the stored one, zeroes both outputs when data is stale or
 * no event came for 3 seconds, and stores the new readings last.
 */
using System;
using Rhino.PowerFun.Extensions;

namespace Rhino.PowerFun.Devices
{
    public class TorquePowerDataCalculator
    {
        private byte _previousEventCount;
        private ushort _previousPeriod;
        private ushort _previousAccumulatedTorque;

        public int Power { get; private set; }

        public int Rpm { get; private set; }

        public DateTime LastUpdatedTime { get; private set; }
        /// <summary>
        /// Starts at construction time, so the first 3 seconds never count as stalled.
        /// </summary>
        DateTime _lastEventChange = DateTime.UtcNow;
        public TorquePowerDataCalculator()
        {
            LastUpdatedTime = DateTime.MinValue;
        }

        public void Update(byte eventCount, ushort period, ushort accumulatedTorque)
        {
            var eventDifference = eventCount.GetDifference(_previousEventCount);
            var periodDifference = period.GetDifference(_previousPeriod);

            if (eventDifference > 0)
            {
                _lastEventChange = DateTime.UtcNow;
            }

            // The first call always zeroes, since LastUpdatedTime starts at DateTime.MinValue; a
            // non-stale update without events keeps the previous values.
            if (PeriodRolloverPossible() || IsNotMovingDueToNoEventChanges() || periodDifference == 0 && eventDifference > 0)
            {
                Power = 0;
                Rpm = 0;
            }
            else if (eventDifference > 0)
            {
                Power = (int)(2 * Math.PI * 64 * accumulatedTorque.GetDifference(_previousAccumulatedTorque) / periodDifference);
                // One event over a period difference of 2048 gives 122880/2048 = 60 rpm; a torque
                // difference of 32 over that period gives 2π·64·32/2048 ≈ 6.28, truncated to power
                // 6.
                Rpm = 122880 * eventDifference / periodDifference;
            }

            LastUpdatedTime = DateTime.UtcNow;
            _previousEventCount = eventCount;
            _previousPeriod = period;
            _previousAccumulatedTorque = accumulatedTorque;
        }

        private bool PeriodRolloverPossible()
        {          
            return (DateTime.UtcNow - LastUpdatedTime) > TimeSpan.FromSeconds(32);
        }

        private bool IsNotMovingDueToNoEventChanges()
        {
            return _lastEventChange.AddSeconds(3) <= DateTime.UtcNow;
        }
    }
}
