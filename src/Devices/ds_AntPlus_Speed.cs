/*
 * Reads ANT+ speed sensor broadcasts and turns them into a speed value. Each channel response is
 * decoded into two 16-bit counters, passed with the current time to RotationData for an rpm, and
 * scaled by the wheel circumference.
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
    public class ds_AntPlus_Speed : AbstractAntDevice, ISpeedDevice
    {
        //	Constants.
        public const double DEFAULT_WHEEL_CIRCUMFERENCE_m = 2096.0;
        public readonly double wheelCircumfrence_m;
        public Double Speed { get; set; }
        //	Variables.

        RotationData _rotationData = new RotationData();

        public ds_AntPlus_Speed(double wheelCircumfrence_m = DEFAULT_WHEEL_CIRCUMFERENCE_m) : base("Ant+ Speed", racerSportType.Unknown, SensorType.Speed)
        {            
            this.wheelCircumfrence_m = wheelCircumfrence_m;
        }                   

        public override void handleChannelResponse(ANT_Response response)
        {
            // After the first byte is dropped, bytes 4-5 and 6-7 of the rest are read
            // little-endian.
            byte[] dataMessage = response.messageContents.Skip(1).ToArray(); // Remove first Value 

            var rpm = _rotationData.CalculateRpm(DateTimeOffset.Now, (ushort)(dataMessage[4] | (dataMessage[5] << 8)), (ushort)(dataMessage[6] | (dataMessage[7] << 8)));

            if (rpm.HasValue)
            {
                // CalculateSpeed multiplies rpm by circumference/1000 and 0.06: 100 rpm with the
                // default 2096 gives 12.576.
                this.Speed = rpm.Value.CalculateSpeed(wheelCircumfrence_m);
            }
            else
            {
                // When RotationData gives no rpm, the speed is reported as standing still.
                this.Speed = 0.0;
            }
            Console.WriteLine(Math.Round(this.Speed, 1));

        }
      
        protected override AntChannelProfile getDefaultSearchProfile()
        {
            return new AntChannelProfile()
            {
                rfOffset = 57,						// 2457 MHz
                transType = 0x00,
                deviceType = 0x7B,
                deviceNumber = 0x0000,				// Scan.
                messagePeriod = 8118,				// 4.04Hz
                pairingEnabled = false,
            };
        }      
    }
}
