/*
 * Simulates a power meter that always reports connected and a new random power on each read,
 * without handling any ANT traffic.
 */
using Rhino.PowerFun.Devices;
using Rhino.PowerFun.Devices.Interfaces;
using Rhino.PowerFun.Helper;
using Rhino.PowerFun.Services;

namespace Rhino.PowerFun.Devices
{            
    public class VirtualPowerDevice : AbstractAntDevice, IPowerDevice
    {   
        public VirtualPowerDevice()
            : base($"Virtual Power Device", racerSportType.Unknown, SensorType.Power)
        {         

            this.Name = "Virtual Power Device";
            this.ManufacturerId = -9999;
            this.DeviceNumber = 9999;
            this.State = DeviceState.Connected;            
        }
        
        public int Power
        {
            // The bounds go to CommonHelper.GenerateRandomInteger, which decides whether 195 is
            // included; assigned values are discarded.
            get { return CommonHelper.GenerateRandomInteger(100, 195); }
            set {  }
        }
                
        public override void handleChannelResponse(ANT_Managed_Library.ANT_Response response)
        {
            //no-op
        }
     

        /// <summary>
        /// Returns a profile with default field values.
        /// </summary>
        protected override AntChannelProfile getDefaultSearchProfile()
        {
            return new AntChannelProfile();
        }
    }

}
