using System;

namespace RouteGeometry.SystemBase
{
    /// <summary>
    /// Converts geographic coordinates (latitude/longitude in degrees)
    /// into local cartesian coordinates (meters).
    ///
    /// This uses an equirectangular (local tangent plane) approximation,
    /// which is appropriate for short segments over a few hundred meters
    /// and for lightweight iteration logic.
    ///
    /// For higher accuracy, a full map projection (e.g., UTM / ECEF)
    /// should be used externally. This class is intentionally simple,
    /// deterministic, and dependency-free.
    /// </summary>
    public sealed class RouteProjection
    {
        private readonly double _originLatRad;
        private readonly double _originLonRad;
        private readonly double _cosOriginLat;
        private readonly double _originLat;
        private readonly double _originLon;

        private const double EarthRadiusMeters = 6_378_137.0; // WGS84 equatorial radius
        
        public RouteProjection(double lat, double lon)
        {
            _originLat = lat;
            _originLon = lon;
            _originLatRad = DegreesToRadians(lat);
            _originLonRad = DegreesToRadians(lon);
            // This is computed once because the origin never changes. A point equal to the origin
            // projects to (0, 0).
            _cosOriginLat = Math.Cos(_originLatRad);
        }

        /// <summary>
        /// Projects a lat/lon coordinate into local ENU-style X/Y meters.
        /// - X increases Eastward
        /// - Y increases Northward
        /// </summary>
        public void Project(double lat, double lon, out double x, out double y)
        {
            double latRad = DegreesToRadians(lat);
            double lonRad = DegreesToRadians(lon);

            double dLon = lonRad - _originLonRad;
            double dLat = latRad - _originLatRad;

            // The east distance uses the origin's cosine for every point, so the scale is exact
            // only at the origin's latitude. At 60°, a longitude difference of 0.001° gives about
            // 55.7 m (111.3 × 0.5).
            x = dLon * EarthRadiusMeters * _cosOriginLat;
            // The north distance needs no cosine, since 0.001° of latitude is about 111.3 m at any
            // position.
            y = dLat * EarthRadiusMeters;
        }

        private static double DegreesToRadians(double degrees)
            => degrees * Math.PI / 180.0;
    }
}
