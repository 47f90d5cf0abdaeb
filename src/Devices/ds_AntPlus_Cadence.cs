/*
 * Decodes cadence-only broadcasts by reading a 16-bit revolution count and event time from the
 * payload and turning them into rpm with RotationData. When no rpm can be calculated, cadence
 * drops to 0.
 */
using ANT_Managed_Library;
using Rhino.PowerFun.Devices.ANT.LegacyPages;
using Rhino.PowerFun.Devices.Interfaces;
using Rhino.PowerFun.Helper;
using System;
using System.Linq;

namespace Rhino.PowerFun.Devices
{
    public class ds_AntPlus_Cadence : AbstractAntDevice, ICadenceDevice
    {
        public const int MAX_NO_EVENT_STOP_COUNT = 12;

        private int _Cadence;
        public int Cadence
        {
            get => _Cadence;
            set => _Cadence = DeviceValueFilter.Cadence(value);
        }

        private RotationData _rotationData = new RotationData();

        public ds_AntPlus_Cadence()
            : base("Ant+ Cadence", racerSportType.Biking, SensorType.Cadence)

        {
        }

        protected override AntChannelProfile getDefaultSearchProfile()
        {
            return new AntChannelProfile() { rfOffset = 57, transType = 0, deviceType = 122, deviceNumber = 0, messagePeriod = 8102, pairingEnabled = false };
        }

        public override void handleChannelResponse(ANT_Response response)
        {
            if (response.messageContents[1] == 0x02)
            {
                this.ManufacturerId = response.messageContents[2];
            }

            if (response.responseID == (int)ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E)
            {
                var content = response.messageContents.Skip(1).ToArray();
                // Both values are little-endian and taken after the channel byte has been dropped,
                // from bytes 4–5 and 6–7.
                int currentTotalOfRevolutions = content[4] | (content[5] << 8);
                int eventTimeRecentCrank = content[6] | (content[7] << 8);

                var result = _rotationData.CalculateRpm(DateTimeOffset.Now, currentTotalOfRevolutions, eventTimeRecentCrank);
                // A null rpm sets 0, while the speed and cadence class keeps the old value
                // instead.
                Cadence = result ?? 0;
            }
        }
    }
}
