/*
 * Turns successive 16-bit event-time and revolution-count readings into revolutions per minute,
 * keeping the previous reading and rpm between calls. Each CalculateRpm call compares the new pair
 * with the stored one. It handles a first call, a stall, a long gap, a repeated reading and
 * counter wraparound, then stores the new pair.
 */
namespace Rhino.PowerFun.Devices.ANT.LegacyPages
{
    using System;

    public class RotationData
    {
        #region Fields

        /// <summary>
        /// The update counter is in 1/1024 s ticks, so it wraps after 65536/1024 = 64 s. A gap
        /// above 63 s may hide a full wrap, so the two readings can't be compared.
        /// </summary>
        private static readonly TimeSpan TimeBeforeRollover = TimeSpan.FromSeconds(63);

        private const int MaxUpdateValue = ushort.MaxValue;

        private const int MaxCountValue = ushort.MaxValue;

        private int? _update;

        private int? _count;

        private DateTimeOffset? _lastUpdatedTime;

        private int _rpm;

        #endregion

        #region Methods

        public int? CalculateRpm(DateTimeOffset now, int newUpdate, int newCount)
        {
            var time = now;
            if (_lastUpdatedTime == null)
            {
                // this is the first time this method has been called
                _update = newUpdate;
                _count = newCount;
                _lastUpdatedTime = now;
                return null;
            }

            // After at least 4 s with the same update value the wheel counts as stopped. The
            // stored time is left unchanged, so later calls with that value keep returning 0.
            if (HasNotMoved(newUpdate, time))
            {
                return 0;
            }

            if (HasMoreThanOneRolloverOccurred(time))
            {
                _lastUpdatedTime = time;
                _update = newUpdate;
                _count = newCount;
                return null;
            }

            // The same update value within 4 s means no new event, so the last computed rpm is
            // repeated.
            if (HasNotUpdated(newUpdate))
            {
                return _rpm;
            }

            // Shifting the old value down by 65536 keeps the difference correct across a wrap. For
            // example, old 65000 and new 500 make old -536, a delta of 1036.
            if (HasUpdateRolledOver(newUpdate))
            {
                this._update -= MaxUpdateValue + 1;
            }

            if (HasCountRolledOver(newCount))
            {
                this._count -= MaxCountValue + 1;
            }

            // Counts per 1/1024 s tick, times 1024 and 60, gives a per-minute rate. For example, 2
            // counts over 1024 ticks gives 120.
            _rpm = (int)Math.Round((double)(newCount - _count.Value) / (newUpdate - _update.Value) * 1024 * 60);
            _lastUpdatedTime = time;
            _update = newUpdate;
            _count = newCount;
            return _rpm;
        }

        private bool HasMoreThanOneRolloverOccurred(DateTimeOffset time)
        {
            var timeDiff = time - _lastUpdatedTime;
            return timeDiff > TimeBeforeRollover;
        }

        private bool HasCountRolledOver(int newCount)
        {
            return newCount < _count;
        }

        private bool HasUpdateRolledOver(int newUpdate)
        {
            return newUpdate < _update;
        }

        private bool HasNotUpdated(int newUpdate)
        {
            return newUpdate == _update;
        }

        private bool HasNotMoved(int newUpdate, DateTimeOffset time)
        {
            return time - TimeSpan.FromSeconds(4) >= _lastUpdatedTime && newUpdate == _update;
        }

        #endregion
    }
}
