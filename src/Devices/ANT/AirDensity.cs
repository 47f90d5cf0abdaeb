/*
 * Estimates air density for a height in metres with a layered atmosphere model. GetAirDensity
 * converts the height to a geopotential height, converts that back to a geometric height only to
 * pick a layer, and applies that layer's formula to the geopotential height; every layer scales
 * the same base 1.225. The static constructor fills the derived fields once, before any member
 * runs.
 */
using System;

namespace Rhino.PowerFun.Devices.ANT
{
    internal static class AirDensity
    {

        static double pi = 3.141592653589793;
        static double radPerDeg = 0;
        static double ae = 6378140;
        static double be = 0d;
        static double phi0 = 0d;
        static double R0 = 0d;
        static double meanRadius = 6371004;
        static double gravityConst = 398600445000000;

        /// <summary>
        /// Derives radPerDeg, the radius be from ae, a fixed latitude phi0 in radians and the
        /// radius R0 at that latitude.
        /// </summary>
        static AirDensity()
        {           
          
            radPerDeg = pi / 180.0;        
            be = 0.99664718682210307696117340232801 * ae;
            phi0 = 29.833600 * radPerDeg;
            R0 = ae * be / Math.Sqrt(ae * ae * Math.Sin(phi0) * Math.Sin(phi0) + be * be * Math.Cos(phi0) * Math.Cos(phi0));

        }
        public static double GetAirDensity(double geoHeight)
        {
            // At height 0 this is 0, so the troposphere branch has pow 1 and returns exactly
            // 1.225.
            double potHeight = geoHeightToPotentialH(geoHeight);            
            // Only the layer limits below use this value.
            double geoHeight2 = potHeight / (1.0 - potHeight / 6356766.0);
            double pow = 0;

            // Negative heights land here too, where pow exceeds 1 and the density exceeds 1.225.
            if (geoHeight2 < 11019.1) //Troposphere
            {
                pow = 1.0 - (potHeight / 44330.8);
                return 1.225 * Math.Pow(pow, 4.2559);

            }
            else if (geoHeight2 < 20063.1) //first layer stratosphere
            {
                pow = Math.Exp((14964.7 - potHeight) / 6341.6);
                return 1.225 * 0.15898 * pow;
            }
            else if (geoHeight2 < 32161.9) //second layer stratosphere
            {
                pow = 1.0 + ((potHeight - 24902.1) / 221552.0);
                return 1.225 * 0.032722 * Math.Pow(pow, -35.1629);
            }
            else if (geoHeight2 < 47350.1)
            {
                pow = 1.0 + ((potHeight - 39749.9) / 89410.7);
                return 1.225 * 0.0032618 * Math.Pow(pow, -13.2011);

            }
            else if (geoHeight2 < 51412.5)
            {
                pow = Math.Exp((48625.2 - potHeight) / 7922.3);
                return 1.225 * 0.0009492 * pow;
            }
            else if (geoHeight2 < 71802)
            {
                pow = 1.0 - (potHeight - 59439.0) / 88221.8;
                return 1.225 * 0.0002528 * Math.Pow(pow, 11.2011);

            }
            else if (geoHeight2 < 86000)
            {
                pow = 1.0 - (potHeight - 78030.3) / 100295.0;
                return 1.225 * 0.000017632 * Math.Pow(pow, 16.0816);

            }
            else if (geoHeight2 < 91000)
            {
                pow = Math.Exp((87284.8 - potHeight) / 5470.0);
                return 1.225 * 0.0000036411 * pow;
            }
            else
            {
                // Heights at or above the 91000 limit report no air.
                return 0.0;

            }

        }

        /// <summary>
        /// Expects radians, as Math.Sin and Math.Cos do.
        /// </summary>
        private static double getRadiusFromLatitude(double latitude)
        {
            double sinLat = Math.Sin(latitude);
            double cosLat = Math.Cos(latitude);
            return ae * be / Math.Pow(ae * ae * sinLat * sinLat + be * be * cosLat * cosLat, 0.5);
        }


        private static double geoHeightToPotentialH(double h)
        {
            return gravityConst * h / meanRadius / (meanRadius + h) / 9.8066;
        }

    }
}
