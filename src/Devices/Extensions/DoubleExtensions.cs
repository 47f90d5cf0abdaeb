namespace Rhino.PowerFun.Devices.Extensions
{
    public static class DoubleExtensions
    {
        /// <summary>
        /// Calculates the velocity.
        /// </summary>
        /// <param name="wheelRpm">The wheel RPM.</param>
        /// <param name="wheelCircumference">The wheel circumference.</param>
        public static double CalculateSpeed(this int wheelRpm, double wheelCircumference)
        {
            // Revolutions Per Minute * wheelCircumference to meters * 60 Minutes / 1000
            var meterPerSecond = wheelRpm * (wheelCircumference / 1000) * (0.06);
            return meterPerSecond;
        }

        /// <summary>
        /// km / h == m / s * 3600 / 1000
        /// </summary>
        public static double MetersPerSecondToKmh(this double metersPerSecond)
        {
            // For example, 10 m/s gives 36 km/h.
            return (metersPerSecond * 60 * 60) / 1000;
        }
    }
}
