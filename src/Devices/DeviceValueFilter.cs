/*
 * Range checks run by the device property setters. A null or out-of-range reading becomes -1
 * rather than being clamped, so -1 marks a rejected value.
 */
namespace Rhino.PowerFun.Devices
{
    internal static class DeviceValueFilter
    {
        public const int MaxCadence = 255;
        public const int MaxHeartRate = 254;
        public const int MaxPower = 2000;
        public const double MaxSpeed = 150D;

        public static int Cadence(int? value)
        {
            // Only the upper bound is checked, e.g. 254 passes and 255 gives -1.
            if (value.HasValue && value < MaxCadence)
            {
                return value.Value;
            }

            return -1;
        }

        public static int HeartRate(int? value)
        {
            // Accepts 0 to 253, so 254 and 255 both give -1.
            if (value.HasValue && value < MaxHeartRate && value >= 0)
            {
                return value.Value;
            }

            return -1;
        }

        public static int Power(int? value)
        {
            if (value.HasValue && value < MaxPower && value >= 0)
            {
                return value.Value;
            }

            return -1;
        }
    }
}
