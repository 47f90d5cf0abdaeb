/*
 * Reads crank torque frequency page 0x20 for power meters and feeds its big-endian counters into a
 * stateful calculator that yields power and cadence. Power is only updated once the device holds a
 * calibration offset; cadence is updated on every page.
 */
using System;

namespace Rhino.PowerFun.Devices.ANT.Pages
{
    public class CtfPageHandler : IPageHandler
    {
        private readonly CrankTorqueFrequencyData _crankTorqueFrequency = new CrankTorqueFrequencyData();

        public bool CanHandle(byte pageNumber)
        {
            return pageNumber == 0x20;
        }

        public void Handle(byte[] dataPayload, AbstractAntDevice device)
        {
            if (!(device is ds_AntPlus_Power powerDevice))
                return;

            var eventCount = dataPayload[1];

            // Big-endian, e.g. bytes 0x12,0x34 give 0x1234 = 4660; the tick count in bytes 6 and 7
            // uses the same order.
            var accumulatedTorque = (ushort)((dataPayload[2] << 8) |
                                              (dataPayload[3] & 0xFF));
            var accumulatedPeriod = (ushort)((dataPayload[4] << 8) |
                                              (dataPayload[5] & 0xFF));
            var accumulatedTicks = (ushort)((dataPayload[7] & 0xFF) |
                                             (dataPayload[6] << 8));
            if (powerDevice.Offset != null)
            {
                var offset = (int)powerDevice.Offset;

                System.Console.WriteLine("offset:" + offset.ToString());
                _crankTorqueFrequency.Update(eventCount, accumulatedPeriod, accumulatedTicks, accumulatedTorque, offset);


                powerDevice.Power = _crankTorqueFrequency.Power.GetValueOrDefault();
            }
            else
            {
                // Without an offset the counters still advance in the calculator with offset 0,
                // but Power keeps its previous value.
                _crankTorqueFrequency.Update(eventCount, accumulatedPeriod, accumulatedTicks, accumulatedTorque, 0);
            }

            powerDevice.Cadence = _crankTorqueFrequency.Cadence;

        }
    }
}
