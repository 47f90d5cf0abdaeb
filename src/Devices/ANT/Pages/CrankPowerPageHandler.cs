/*
 * Reads crank torque page 0x12 for power meters and lets a stateful calculator turn the
 * accumulated torque and time into cadence and power.
 */
namespace Rhino.PowerFun.Devices.ANT.Pages
{
    public class CrankPowerPageHandler : IPageHandler
    {
        private readonly TorquePowerDataCalculator _torquePowerDataCalculator = new TorquePowerDataCalculator();

        public bool CanHandle(byte pageNumber)
        {
            return pageNumber == 0x12;
        }

        public void Handle(byte[] dataPayload, AbstractAntDevice device)
        {
            if (!(device is ds_AntPlus_Power powerDevice))
                return;

            var eventCount = dataPayload[1];

            // Little-endian, e.g. bytes 0x10,0x27 give 10000.
            var accumulatedTorque = (ushort)((dataPayload[4] & 0xFF) |
                                              (dataPayload[5] << 8));

            var accumulatedTime = (ushort)((dataPayload[6] & 0xFF) |
                                            (dataPayload[7] << 8));

            // The calculator keeps values from earlier pages, so one handler instance should only
            // receive one device's pages.
            _torquePowerDataCalculator.Update(eventCount, accumulatedTorque, accumulatedTime);

            powerDevice.Cadence = _torquePowerDataCalculator.Rpm;
            powerDevice.Power = _torquePowerDataCalculator.Power;
        }
    }
}
