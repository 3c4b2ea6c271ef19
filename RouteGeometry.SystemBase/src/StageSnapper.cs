using System;
using System.Collections.Generic;

namespace RouteGeometry.SystemBase
{
    public static class StageSnapper
    {
        /// <summary>
        /// Snaps each stage start to the route in the given order. A stage runs to the next
        /// stage's start; the last one runs to the route's end. Throws when a stage does not snap,
        /// since the stages are counted by their place in the list.
        /// </summary>
        public static List<StageRouteInfo> SnapStages(List<Stage> stages, List<RouteSegment> segments, LongitudeBandIndex bandIndex,
            RouteProjection projection, SnapCache cache, RouteSnapConfig config)
        {
            ArgumentNullException.ThrowIfNull(stages);

            var infos = new List<StageRouteInfo>(stages.Count);
            foreach (Stage stage in stages)
            {
                RoutePoint p = RoutePoint.FromGps(stage.LatitudeDeg, stage.LongitudeDeg, projection);
                SnapResult snap = RouteSnapper.TrySnap(p, segments, bandIndex, config, RouteDirectionMode.AllowBoth, cache, null);
                if (snap.SegmentIndex < 0)
                    throw new InvalidOperationException(
                        $"Stage {infos.Count + 1} at {stage.LatitudeDeg}, {stage.LongitudeDeg} is more than {config.MaxSnapMeters} m from the route");

                infos.Add(new StageRouteInfo
                {
                    Stage = stage,
                    SegmentIndex = snap.SegmentIndex,
                    OffsetMeters = snap.SegmentOffsetMeters,
                    RouteMeters = snap.RouteMeters
                });
            }

            RouteSegment last = segments[segments.Count - 1];
            double routeEnd = last.CumulativeStartInMeters + last.LengthInMeters;
            for (int i = 0; i < infos.Count; i++)
            {
                double end = i + 1 < infos.Count ? infos[i + 1].RouteMeters : routeEnd;
                infos[i].StageLengthMeters = end - infos[i].RouteMeters;
            }
            return infos;
        }
    }
}
