/*
 * Holds the state of one loaded route and answers queries against it. LoadRoute must run first: it
 * sets the projection, points and segments from RouteBuilder, rectangles 68 m wide, and the band
 * index, and it empties the snap cache. SnapStages and BuildStageRouteInfos throw
 * InvalidOperationException until a route is loaded. GPS fixes pass through GetRoutePoint into the
 * same local plane and can then be matched to a segment by the rectangle scan. GetRunnerStage is
 * static and works only on a stage-info list that is already sorted by route distance.
 */
using System;
using System.Collections.Generic;

namespace RouteGeometry.SystemBase
{
    /// <summary>
    /// Main class for analyzing, processing, and managing routes and stages.
    /// </summary>
    public sealed class RouteEngine
    {
        public RouteProjection Projection { get; private set; }
        public List<RoutePoint> RoutePoints { get; private set; }=new ();
        public List<RouteSegment>RouteSegments{ get; private set; }=new ();
        public List<CorridorPolygon>CorridorPolygons=new ();

        /// <summary>
        /// All Rectangles in GPS/Rectangular format, and its projection
        /// </summary>
        public List<RouteSegmentRectangle>RouteSegmentRectangles=new ();

        /// <summary>
        /// Indexes route segments by X band (for efficiency)
        /// </summary>
        public LongitudeBandIndex SegmentLongitudeBandIndex { get; private set; }

        /// <summary>
        /// For progress of stages
        /// </summary>
        private List<Stage>_routeStages=new ();
        public List<Stage> RouteStages => _routeStages;
        public List<StageRouteInfo> StageRouteInfos { get; private set; } = new ();
        public readonly RouteSnapConfig _snapConfig;
        /// <summary>
        /// This cache is shared by every SnapStages call. LoadRoute empties it so that segment
        /// indices from an earlier route are not reused.
        /// </summary>
        private readonly SnapCache _snapCache = new SnapCache();
        private readonly OffRouteState _offRouteState = new OffRouteState();
        public RouteEngine(RouteSnapConfig snapConfig = null)
        {
            // A null argument falls back to a default config with the 10, 20, 30, 40, 50 m snap
            // thresholds.
            _snapConfig = snapConfig ?? new RouteSnapConfig();
        }
        private string _routeKml=string.Empty ;
        private List<(double lat, double lon)> _routeCoords=new ();


        public void LoadRoute(List<LatLon> polyline)
        {
            if (polyline == null || polyline.Count <2)
                throw new ArgumentException("Polyline must have at least 2 points");
            // Calculate the mean for both latitude and longitude
            double meanLatitude = 0, meanLongitude = 0;
            foreach (LatLon pair in polyline)
            {
                meanLatitude+=pair.Latitude;
                meanLongitude+=pair.Longitude;
            }
            meanLatitude /=polyline.Count;
            meanLongitude /=polyline.Count;
            // The mean of the coordinates is the same centre that RouteBuilder uses for its own
            // projection, so points from GetRoutePoint share the route points' X/Y frame.
            Projection = new RouteProjection(meanLatitude, meanLongitude);

            (RoutePoints,RouteSegments) = RouteBuilder.BuildRouteFromLatLon(polyline);

            // The value passed here is the lateral half width, so each side reaches 34 m from the
            // segment.
            BuildRouteSegmentRectangles(34);
            // The band index is built from the segments' X ranges, so it must come after the
            // segments have been built.
            SegmentLongitudeBandIndex = new LongitudeBandIndex(RouteSegments);
            _snapCache.Clear();
        }

        public void BuildRouteSegmentRectangles(double lateralHalfWidthMeters)
        {
            RouteSegmentRectangles=BuildRouteSegmentRectangles( RouteSegments, lateralHalfWidthMeters);
        }
        /// <summary>
        /// Scans every rectangle; a cheap bounding-box test picks the candidates and the exact
        /// distance to the segment ranks them. Returns null when no box holds the point, and on a
        /// tie the earlier segment wins because of the strict comparison.
        /// </summary>
        public RouteSegment SnapToRouteSegmentRectangle(RoutePoint point)
        {
            RouteSegment bestSegment = null;
            double candidate = 0;
            double best = double.MaxValue;
            int count = 0; // debugging
            int start= Environment.TickCount; // debugging
            foreach (RouteSegmentRectangle r in RouteSegmentRectangles)
            {
                if (r.ContainsPoint(point))
                {
                    count++;
                    candidate = r.DistanceToSegment(point);
                    if (candidate < best)
                    {
                        best = candidate;
                        bestSegment = r.Segment;
                    }
                }
            }
            var end=Environment.TickCount-start;
            return bestSegment;
        }
        public List<RouteSegmentRectangle> BuildRouteSegmentRectangles(List<RouteSegment> routeSegments, double lateralHalfWidthMeters)
        {
            return RouteSegmentRectangleBuilder.BuildAllRouteSegmentRectangles(routeSegments,lateralHalfWidthMeters,Projection);
        }
        /// <summary>
        /// Projection stays null until LoadRoute has run, so the route must be loaded first; the
        /// heading becomes the point's HeadingDeg.
        /// </summary>
        public RoutePoint GetRoutePoint(double lat, double lon, double? heading = null)
        {
            return RoutePoint.FromGps(lat, lon, Projection, heading);
        }
        public void BuildStageRouteInfos(List<Stage>stagelist)
        {
            StageRouteInfos=SnapStages(stagelist);
        }
        /// <summary>
        /// Snaps a list of user stage objects to the route.
        /// </summary>
        public List<StageRouteInfo> SnapStages(List<Stage> stagesList)
        {
            // Checks the route state that the snapping needs: a projection, segments, and, through
            // LoadRoute, the band index.
            if (Projection == null || RouteSegments.Count == 0)
                throw new InvalidOperationException("Route must be loaded first");

            return StageSnapper.SnapStages(stagesList,RouteSegments,SegmentLongitudeBandIndex,Projection, _snapCache, _snapConfig);
        }
        /// <summary>
        /// stageInfos must be sorted by ascending RouteMeters; scanning backwards returns the last
        /// stage that starts at or before the position. With starts at 0, 500 and 1200 and a
        /// position of 800, i is 1, the stage ends at 1200, 300 m are done and 400 m remain. An
        /// empty list throws ArgumentOutOfRangeException.
        /// </summary>
        public static StageProgressInfo GetRunnerStage(double currentRouteMeters, List<StageRouteInfo> stageInfos)
        {
            // Find the current stage
            for (int i = stageInfos.Count - 1; i >= 0; i--)
            {
                if (currentRouteMeters >= stageInfos[i].RouteMeters)
                {
                    double stageStart = stageInfos[i].RouteMeters;
                    // A stage ends where the next one starts; the last one ends at the route's end,
                    // which its length reaches.
                    double stageEnd = (i + 1 < stageInfos.Count) ? stageInfos[i + 1].RouteMeters : stageStart + stageInfos[i].StageLengthMeters;

                    return new StageProgressInfo
                    {
                        Stage = stageInfos[i].Stage,
                        StageIndex = i,
                        IsCurrentStage = true,
                        DistanceFromStageStartMeters = currentRouteMeters - stageStart,
                        DistanceToStageEndMeters = stageEnd - currentRouteMeters,
                        AbsoluteDistanceMeters=0d
                    };
                }
            }

            // If before the first stage, return first stage info
            double firstStageStart = stageInfos[0].RouteMeters;
            // Before the first stage the result is not current. With a first start of 200 and a
            // position of 50, DistanceFromStageStart is -150, and both DistanceToStageEnd and
            // AbsoluteDistance are 150.
            return new StageProgressInfo
            {
                Stage = stageInfos[0].Stage,
                StageIndex = 0,
                IsCurrentStage = false,
                DistanceFromStageStartMeters = currentRouteMeters - firstStageStart,
                DistanceToStageEndMeters = firstStageStart - currentRouteMeters,
                AbsoluteDistanceMeters = stageInfos[0].RouteMeters - currentRouteMeters
            };
        }
    }
}
