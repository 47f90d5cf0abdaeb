/*
 * Decodes heart-rate broadcasts by reading the last payload byte as beats per minute and passing
 * it through the heart-rate filter, so 254 and 255 are stored as -1.
 */
using ANT_Managed_Library;
using Rhino.PowerFun.Devices.Interfaces;
using Rhino.PowerFun.Helper;

namespace Rhino.PowerFun.Devices
{
    internal class ds_AntPlus_HeartRate : AbstractAntDevice, IHeartRateDevice
    {
        private int _HeartRate;
        public int HeartRate
        {
            get => _HeartRate;
            set => _HeartRate = DeviceValueFilter.HeartRate(value);
        }

        public ds_AntPlus_HeartRate()
            : base("Ant+ HeartRate", racerSportType.Unknown, SensorType.HeartRate)
        {

        }

        protected override AntChannelProfile getDefaultSearchProfile()
        {
            return new AntChannelProfile() { rfOffset = 57, transType = 0, deviceType = 120, deviceNumber = 0, messagePeriod = 8070, pairingEnabled = false };
        }

        public override void handleChannelResponse(ANT_Response response)
        {
            // Runs on every response and takes the byte after 0x02 as the manufacturer ID.
            if (response.messageContents[1] == 0x02)
            {
                this.ManufacturerId = response.messageContents[2];
            }

            if (response.responseID == (int)ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E)
            {
                // Index 8 is the last data byte of an 8-byte broadcast that follows the channel
                // byte.
                int hrValue = response.messageContents[8];
                HeartRate = hrValue;
            }
        }
    }
}
