/*
 * Immutable reading of distance, speed in m/s, cadence, heart rate and power, all fixed in the
 * constructor.
 */
using System;

namespace Rhino.PowerFun.Devices
{
    public class DataSourcePacket
    {
        public readonly double distance;
        public readonly double cadence;
        public readonly double speed_ms;
        public readonly byte heartRate;
        public readonly UInt16 power;

        /// <summary>
        /// Speed comes before cadence in the argument list, which differs from the field order.
        /// </summary>
        public DataSourcePacket(double dist, double spdMs, double cad, byte hr, UInt16 pwr)
        {
            distance = dist;
            cadence = cad;
            speed_ms = spdMs;
            heartRate = hr;
            power = pwr;
        }
    }
}
