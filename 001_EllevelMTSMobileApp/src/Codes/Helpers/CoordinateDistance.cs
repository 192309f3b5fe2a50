using System;

namespace Ellevel.MTS.MobileApp.Codes.Helpers
{
    /// <summary>
    /// Computes great-circle distance in kilometres with the spherical law of cosines.
    /// </summary>
    public class CoordinateDistance
    {
        const double PIx = Math.PI;
        const double RADIO = 6378.16;

        public double DistanceBetweenPlaces(double lon1, double lat1, double lon2, double lat2)
        {
            // Uses an Earth radius of 6371 km; the RADIO constant is not used here.
            double R = 6371;

            double x = Math.Sin(Radians(lat1)) * Math.Sin(Radians(lat2)) + Math.Cos(Radians(lat1)) * Math.Cos(Radians(lat2)) * Math.Cos(Radians(lon1)- Radians(lon2));
            // Rounding can push x slightly above 1 for identical points; it is capped at 1 so Acos
            // gives 0 there instead of NaN.
            double y = Math.Acos(Math.Min(1, x));
            var retval = R * y;
            return retval;
        }

        public double Radians(double x)
        {
            return x * PIx / 180;
        }



    }
}
