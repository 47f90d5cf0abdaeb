/*
 * Reads power-only page 0x10 for power meters, setting power from bytes 6 and 7 and cadence from
 * byte 3. Power and cadence drop to zero once the event count has not advanced for three seconds.
 */
using System;
using Rhino.PowerFun.Extensions;

namespace Rhino.PowerFun.Devices.ANT.Pages
{
    public class PowerOnlyPageHandler : IPageHandler
    {
        private byte _previousEventCount = 0x00;
        private DateTime _lastEventChange = DateTime.UtcNow;

        public bool CanHandle(byte pageNumber)
        {
            return pageNumber == 0x10;
        }

        public void Handle(byte[] dataPayload, AbstractAntDevice device)
        {
            if (!(device is ds_AntPlus_Power powerDevice)) return;

            var eventCount = dataPayload[1];
            // Only a positive GetDifference from the last count refreshes the time of the last
            // change.
            if (eventCount.GetDifference(_previousEventCount) > 0)
            {
                _lastEventChange = DateTime.UtcNow;
            }
            _previousEventCount = eventCount;

            powerDevice.Power = IsNotMovingDueToNoEventChanges() ? 0 : (ushort)((dataPayload[6] & 0xFF) | (dataPayload[7] << 8));

            // A byte 3 of 0xFF sets cadence to 0.
            if (dataPayload[3] != 0xFF)
            {

                powerDevice.Cadence = IsNotMovingDueToNoEventChanges() ? 0 : dataPayload[3];
            }
            else
            {
                powerDevice.Cadence = 0;
            }
        }

        private bool IsNotMovingDueToNoEventChanges()
        {
            // True once three seconds pass without a change, e.g. a last change at 10.0 s makes
            // power read 0 from 13.0 s.
            return _lastEventChange.AddSeconds(3.0) <= DateTime.UtcNow;
        }
    }

}
