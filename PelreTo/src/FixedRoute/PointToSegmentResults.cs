/*
 * Holds the fields of one point-to-segment measurement: the nearest points on the line and on the
 * segment, the distances to each and to both end points, and two position flags.
 */
namespace FixedRoute
{
    /// <summary>
    /// As a struct with public fields, each assignment copies it, so changing a copy leaves the
    /// original untouched.
    /// </summary>
    internal struct PointToSegmentResults
    {
        public int SegmentIndex;
        public FixedRouteSegment Segment;
        public FixedRoutePoint Point;
        public FixedRoutePoint NearestPointOnLine;
        public FixedRoutePoint NearestPointOnSegment;
        public double BearingToLine;
        public double Distance_ToLine;
        public double Distance_ToSegment;
        public double Distance_OnLineToEndOfSegment;
        public double Distance_OnLineToStartOfSegment;
        public double Distance_ToStartPoint;
        public double Distance_ToEndPoint;
        public bool PointIsBetweenEndPoints;
        public bool PointIsNearEndPoint;
    }
}
