/*
 * Decodes combined bike speed and cadence broadcasts. Each payload gives four little-endian 16-bit
 * values: cadence event time and count, then speed event time and count. Separate RotationData
 * trackers turn each pair into rpm, and wheel rpm is turned into Speed with the configured
 * circumference.
 */
using ANT_Managed_Library;
using Rhino.PowerFun.Devices.ANT.LegacyPages;
using Rhino.PowerFun.Devices.Extensions;
using Rhino.PowerFun.Devices.Interfaces;
using Rhino.PowerFun.Helper;
using System;
using System.Linq;

namespace Rhino.PowerFun.Devices
{
    public class ds_AntPlus_BikeSpdCad : AbstractAntDevice, ISpeedDevice, ICadenceDevice
    {
        public const int MAX_NO_EVENT_STOP_COUNT = 12;
        public const double DEFAULT_WHEEL_CIRCUMFERENCE_m = 2096;

        private RotationData _speedData = new RotationData();
        private RotationData _cadenceData = new RotationData();

        public readonly double wheelCircumfrence_m;

        public double Speed { get; set; }
        private int _Cadence;
        public int Cadence
        {
            get => _Cadence;
            set => _Cadence = DeviceValueFilter.Cadence(value);
        }

        public ds_AntPlus_BikeSpdCad(double wheelCircumfrence_m = DEFAULT_WHEEL_CIRCUMFERENCE_m)
            : base("Ant+ Speed&Cadence", racerSportType.Biking, SensorType.SpeedCadence)
        {
            this.wheelCircumfrence_m = wheelCircumfrence_m;
        }


        protected override AntChannelProfile getDefaultSearchProfile()
        {
            // Device type 121 is the combined speed and cadence sensor listed in the base profile
            // comments.
            return new AntChannelProfile() { rfOffset = 57, transType = 0, deviceType = 121, deviceNumber = 0, messagePeriod = 8086, pairingEnabled = false };

        }

        public override void handleChannelResponse(ANT_Response response)
        {
            // This check runs on every response, not only broadcasts, and takes the byte that
            // follows as the manufacturer ID.
            if (response.messageContents[1] == 0x02)
            {
                this.ManufacturerId = response.messageContents[2];
            }

            if (response.responseID == (int)ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E)
            {

                // Drops the channel byte so that the data page starts at index 0; e.g. bytes 0x10,
                // 0x27 combine to 0x2710 = 10000.
                var content = response.messageContents.Skip(1).ToArray();
                int eventTimeRecent = content[0] | (content[1] << 8);
                int cadenceCountRecent = content[2] | (content[3] << 8);
                int eventTimeRecentSpeed = content[4] | (content[5] << 8);
                int speedCountRecent = content[6] | (content[7] << 8);

                var cadenceResult = _cadenceData.CalculateRpm(DateTimeOffset.Now, eventTimeRecent, cadenceCountRecent);
                // A null result leaves the previous Cadence in place.
                if (cadenceResult != null)
                {
                    Cadence = cadenceResult.Value;
                }

                var rpmForSpeed = _speedData.CalculateRpm(DateTimeOffset.Now, eventTimeRecentSpeed, speedCountRecent);
                // Speed also keeps its last value when no rpm can be calculated.
                if (rpmForSpeed != null)
                {
                    Speed = DoubleExtensions.CalculateSpeed(rpmForSpeed.Value, wheelCircumfrence_m);
                }
            }
        }
    }
}
