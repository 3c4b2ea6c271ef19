using System;
using System.Collections.Generic;

namespace RouteGeometry.SystemBase
{
    /// <summary>
    /// A wide rectangle defined over an existing `RouteSegment`.
    /// </summary>
    public sealed class RouteSegmentRectangle
    {
        private readonly int _routeSegmentId;
        private readonly double _widthInMeters;

        /// <summary>
        /// The `RouteSegment` being used as the axis of the width (ex: from gps point a to point B)
        /// </summary>
        public RouteSegment Segment { get; }
        public double MinX { get; }
        public double MaxX { get; }
        public double MinY { get; }
        public double MaxY { get; }

        /// <summary>
        /// Creates a rectangle wdith a given `widthInMeters` and `RouteSegment`.
        /// Note that the `RouteSegment` must be built using GPS points (in addition to having BOTH an X and Y index) 
        /// </summary>
        public RouteSegmentRectangle(int routeSegmentID, double widthInMeters, RouteSegment routeSegment, RouteProjection routeProjection)
        {
            // save this to enhance details later 
            _routeSegmentId=routeSegmentID;
            _widthInMeters=widthInMeters;
            Segment=routeSegment;

            // step 1: setting some basic information for src/dest points, and using that to calculate
            //         teh mid of the width of the rectangle (we are building lines from that to width/2 to ech side)
            double halfRectangleWidth = widthInMeters / 2.0;

            // calculate the distance, and the projection heading (direction) of the `RouteSegment` to project from
            (double dx, double dy, double deltaMeters) =(routeSegment.B.X - routeSegment.A.X,routeSegment.B.Y - routeSegment.A.Y,routeSegment.LengthInMeters);

            // step 2: guanrantee technically, that the distance between two points is >0 else 
            //         divide overflow (division for 0)
            if (deltaMeters != 0)
            {
                // normalize the direction by the segment length
                (dx, dy) = (dx / deltaMeters, dy / deltaMeters);

                // perpendicular to the direction
                (double perpDx, double perpDy) = (-dy, dx);

                // scale the perpendicular to half the rectangle width
                (perpDx, perpDy) = (perpDx * halfRectangleWidth, perpDy * halfRectangleWidth);

                // calculate min/max x,y coords of the corners on both sides of A and B
                double maxAx = Math.Max(routeSegment.A.X + perpDx, routeSegment.A.X - perpDx);
                double minAx = Math.Min(routeSegment.A.X + perpDx, routeSegment.A.X - perpDx);
                double maxAy = Math.Max(routeSegment.A.Y + perpDy, routeSegment.A.Y - perpDy);
                double minAy = Math.Min(routeSegment.A.Y + perpDy, routeSegment.A.Y - perpDy);
                double maxBx = Math.Max(routeSegment.B.X + perpDx, routeSegment.B.X - perpDx);
                double minBx = Math.Min(routeSegment.B.X + perpDx, routeSegment.B.X - perpDx);
                double maxBy = Math.Max(routeSegment.B.Y + perpDy, routeSegment.B.Y - perpDy);
                double minBy = Math.Min(routeSegment.B.Y + perpDy, routeSegment.B.Y - perpDy);

                // This is the axis-aligned box around the four corners, so on a diagonal segment
                // it covers more than the rotated rectangle.
                this.MinX = Math.Min(minAx, minBx);
                this.MaxX = Math.Max(maxAx, maxBx);
                this.MinY = Math.Min(minAy, minBy);
                this.MaxY = Math.Max(maxAy, maxBy);
            }
            else
            {
                // A segment whose two points coincide is a point, so its box is the square around it.
                this.MinX = routeSegment.A.X - halfRectangleWidth;
                this.MaxX = routeSegment.A.X + halfRectangleWidth;
                this.MinY = routeSegment.A.Y - halfRectangleWidth;
                this.MaxY = routeSegment.A.Y + halfRectangleWidth;
            }
        }

        /// <summary>
        /// Does the given rectangle contain a point by comparing min/max x,y values
        /// </summary>
        public bool ContainsPoint(RoutePoint p)
        {
            bool result = false;
            double x = p.X;
            double y = p.Y;
            // The comparison is inclusive, so points on the edge count as inside.
            if (x >= this.MinX && x <= this.MaxX && y >= this.MinY && y <= this.MaxY)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Distance from the given point to the rectangle's segment
        /// </summary>
        public double DistanceToSegment(RoutePoint p)
        {
            return Segment.DistanceToPoint(p);
        }
    }

    /// <summary>
    /// Builds `RouteSegmentRectangles` from several `RouteSegments` 
    /// </summary>
    public static class RouteSegmentRectangleBuilder
    {
        /// <summary>
        /// Builds all rectanles given several `RouteSegment`s (values must be in GPS format for X,Y)
        /// </summary>
        public static List<RouteSegmentRectangle> BuildAllRouteSegmentRectangles(List<RouteSegment>routeSegments,double lateralHalfWidthMeters,RouteProjection routeProjection)
        {
            var all = new List<RouteSegmentRectangle>();
            for (int i = 0; i < routeSegments.Count; i++)
            {
                var seg = routeSegments[i];
                // The rectangle takes its full width, which is twice the lateral half width.
                var corr = new RouteSegmentRectangle(i, 2 * lateralHalfWidthMeters, seg, routeProjection);

                all.Add(corr);
            }
            return all;
        }
    }
}
