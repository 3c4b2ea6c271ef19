using System;
using System.Collections.Generic;
using System.Linq;


namespace RouteGeometry.SystemBase
{
    public sealed class RouteBuilder
    {
        /// <summary>
        /// Builds a `RoutePoint` and `RouteSegment` list from latitude and longitude values
        /// </summary>
        public static (List<RoutePoint> points, List<RouteSegment> segments) BuildRouteFromLatLon(List<LatLon> polylineLatLons)
        {
            // These bounds are filled but not returned.
            double minX = double.MaxValue, maxX = Double.MinValue, minY = Double.MaxValue, maxY = Double.MinValue;

            if (polylineLatLons == null || polylineLatLons.Count < 2)
                throw new ArgumentException("Polyline must contain at least 2 points");

            // Calculate the mean for lat and lon, for reference
            var refLat = polylineLatLons.Average(x => x.Latitude);
            // This is the same mean that LoadRoute uses, so these points share its projection.
            var refLon = polylineLatLons.Average(x => x.Longitude);

            // Create the projection object to translate from lat/lon values to local route coordinates
            var routeProjection=new RouteProjection(refLat, refLon);
            var points = new List<RoutePoint>(polylineLatLons.Count);
            for (int i = 0; i < polylineLatLons.Count; i++)
            {
                var (lat, lon) = polylineLatLons[i];
                
                // create the rp object
                var rp = RoutePoint.FromRoute(lat, lon, i, routeProjection);

                // add it to list and track the min/max values
                points.Add(rp);
                if (lat < minX) minX = lat;
                if (lat > maxX) maxX = lat;
                if (lon < minY) minY = lon;
                if (lon > maxY) maxY = lon;
            }

            // Create list for segments between consecutive points
            var segments = new List<RouteSegment>(polylineLatLons.Count - 1);
            // Each segment starts where the previous one ended. Example: lengths 100 and 250 give
            // starts of 0, 100 and 350.
            var cumulative = 0.0;
            for (int i = 0; i < points.Count - 1; i++)
            {
               var seg = new RouteSegment(i, points[i], points[i + 1], cumulative);
                cumulative += seg.LengthInMeters;
                segments.Add(seg);
            }
            return (points, segments);
        }
    }
}
