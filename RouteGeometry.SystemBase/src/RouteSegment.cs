/*
 * One straight leg between two consecutive route points. The constructor works out its length,
 * heading and X extent once, and the methods project a point onto the leg. The length is the
 * haversine distance taken from latitude and longitude, while DistanceToPoint measures in
 * projected X/Y units. OffsetAlongSegment scales the projection fraction by the haversine length.
 */
using System;

namespace RouteGeometry.SystemBase
{
    public sealed class RouteSegment
    {
        readonly double _minY;
        readonly double _maxY;
        readonly double? _routeIndex=null;
        public int RouteIndex { get; }
        public RoutePoint A { get; }
        public RoutePoint B { get; }
        public double LengthInMeters { get; }
        public double CumulativeStartInMeters { get; }
        public double HeadingDeg { get; }
        public double MinX { get; }
        public double MaxX { get; }
        /// <summary>
        /// A null point throws ArgumentNullException, and index becomes RouteIndex, which snapping
        /// code uses as the position in the segment list.
        /// </summary>
        public RouteSegment(int index, RoutePoint a, RoutePoint b, double cumulativeStart, double? routeIndex=null)
        {
            RouteIndex = index;
            A = a ?? throw new ArgumentNullException(nameof(a));
            B = b ?? throw new ArgumentNullException(nameof(b));
            CumulativeStartInMeters = cumulativeStart;
            _routeIndex=routeIndex;
            double dx = B.X - A.X;
            double dy = B.Y - A.Y;
          
            LengthInMeters = Utility.HaversineDistanceInMeters(a.LatitudeDeg, a.LongitudeDeg, b.LatitudeDeg, b.LongitudeDeg);
            // This is a math angle measured from +X, with counterclockwise positive, in the range
            // -180 to 180; dx=0 and dy=10 gives 90.
            HeadingDeg = Math.Atan2(dy, dx) * (180 / Math.PI);
            // The band index reads MinX and MaxX to decide which X bands the segment falls in.
            MinX = Math.Min(A.X, B.X);
            MaxX = Math.Max(A.X, B.X);
            _minY = Math.Min(A.Y, B.Y);
            _maxY = Math.Max(A.Y, B.Y);
        }

        /// <summary>
        /// Distance from the given point to this segment
        /// </summary>
        public double DistanceToPoint(RoutePoint p)
        {
            double dx = B.X - A.X;
            double dy = B.Y - A.Y;
            // A leg of almost zero length is treated as the point A, which also avoids dividing by
            // zero below.
            if (LengthInMeters < 1e-6)
                    return Math.Sqrt((p.X - A.X) * (p.X - A.X) + (p.Y - A.Y) * (p.Y - A.Y));
            // t is the fraction along A to B of the point's perpendicular foot. For A(0,0),
            // B(10,0) and p(4,3), t is 0.4, the foot is (4,0) and the distance is 3; for p(15,2),
            // t is 1.5, clamped to 1, so the distance is measured to B.
            double t = ((p.X - A.X) * dx + (p.Y - A.Y) * dy) / (dx * dx + dy * dy);
            t = Math.Max(0, Math.Min(1, t));
            double projX = A.X + t * dx;
            double projY = A.Y + t * dy;
            var diffX= p.X - projX;
            var diffY= p.Y - projY;

            return Math.Sqrt(diffX * diffX + diffY * diffY);
        }

        public double OffsetAlongSegment(RoutePoint p)
        {
            double dx = B.X - A.X, dy = B.Y - A.Y;
            if (LengthInMeters < 1e-6) return 0;

            double t = ((p.X - A.X) * dx + (p.Y - A.Y) * dy) / (dx * dx + dy * dy);
            t = Math.Max(0, Math.Min(1, t));
            // For a leg with a haversine length of 10 and p(4,3), the offset is 0.4 × 10 = 4.
            return t * LengthInMeters;
        }
    }
}
