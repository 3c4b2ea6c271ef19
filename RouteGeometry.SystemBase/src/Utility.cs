using System;

namespace RouteGeometry.SystemBase
{
    public static class Utility
    {
        private const double EarthMeanRadiusMeters = 6_371_000.0;

        /// <summary>
        /// Great-circle distance between two positions in degrees, on a sphere of the earth's
        /// mean radius.
        /// </summary>
        public static double HaversineDistanceInMeters(double lat1, double lon1, double lat2, double lon2)
        {
            double dLat = (lat2 - lat1) * Math.PI / 180.0;
            double dLon = (lon2 - lon1) * Math.PI / 180.0;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(lat1 * Math.PI / 180.0) * Math.Cos(lat2 * Math.PI / 180.0) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * EarthMeanRadiusMeters * Math.Asin(Math.Sqrt(a));
        }
    }
}
