/*
 * Reads wheel torque page 0x11 for power meters: accumulated torque and time go through a stateful
 * calculator for power, while the raw tick count in byte 3 is written to Cadence unchanged.
 */
namespace Rhino.PowerFun.Devices.ANT.Pages
{
    public class WheelPowerPageHandler : IPageHandler
    {
       private readonly TorquePowerDataCalculator _torquePowerDataCalculator = new TorquePowerDataCalculator();

        public bool CanHandle(byte pageNumber)
        {
            return pageNumber == 0x11;
        }

        public void Handle(byte[] dataPayload, AbstractAntDevice device)
        {
            if (!(device is ds_AntPlus_Power powerDevice))
                return;

         
            var eventCount = dataPayload[1];
            var wheelTicks = dataPayload[3];

            // Both fields are little-endian, e.g. bytes 0x00,0x01 give 256.
            var accumulatedTorque = (ushort) ((dataPayload[4] & 0xFF) |
                                              (dataPayload[5] << 8));
     
            var accumulatedTime = (ushort) ((dataPayload[6] & 0xFF) |
                                            (dataPayload[7] << 8));

          
            _torquePowerDataCalculator.Update(eventCount, accumulatedTorque, accumulatedTime);
            
            powerDevice.Power = _torquePowerDataCalculator.Power;

            powerDevice.Cadence = wheelTicks;
        }
    }
}
