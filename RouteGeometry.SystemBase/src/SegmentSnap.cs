/*
 * Support types for matching a position to a route segment, plus RouteSnapper.TrySnap. TrySnap
 * widens its search threshold step by step from the config's initial value to its maximum. On each
 * pass it gathers candidates from the cached segment and its neighbours plus the band index, then
 * picks the nearest segment within the threshold that passes the heading filter. A match updates
 * the cache and resets the off-route state, and a miss after all passes marks the runner off
 * route. The cache stores segment RouteIndex values, which TrySnap reads as list positions;
 * RouteBuilder numbers segments by their list position.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Linq;

namespace RouteGeometry.SystemBase
{
    /// <summary>
    /// Caches the last matched segment index per position to eliminate re-checks
    /// </summary>

    public sealed class SnapCache
    {
        // Keyed by rounded lat/lon to avoid floating point noise
        private readonly Dictionary<string, int> _cache = new Dictionary<string, int>();

        public bool TryGetSegment(RoutePoint p, out int segmentIndex)
        {
            string key = MakeKey(p);
            return _cache.TryGetValue(key, out segmentIndex);
        }

        public void Update(RoutePoint p, int segmentIndex)
        {
            string key = MakeKey(p);
            _cache[key] = segmentIndex;
        }

        public void Clear() => _cache.Clear();

        /// <summary>
        /// Rounding to 6 decimal places merges positions that differ by less than about a tenth of
        /// a metre.
        /// </summary>
        private static string MakeKey(RoutePoint p)
        {
            return $"{Math.Round(p.LatitudeDeg, 6)}_{Math.Round(p.LongitudeDeg, 6)}";
        }
    }
    /// <summary>
    /// Tracks whether the current runner is on or off the route
    /// </summary>
    public sealed class OffRouteState
    {
        private bool _isOffRoute;
        /// <summary>
        /// Counts TrySnap calls that failed since the last successful snap.
        /// </summary>
        public int ConsecutiveMisses { get; set; } = 0;
        public bool IsOffRoute { set { _isOffRoute = value; } }
    }
   
    public sealed class RouteSnapConfig
    {
        /// <summary>
        /// With these read-only defaults TrySnap runs at most five passes, at thresholds of 10, 20,
        /// 30, 40 and 50 m.
        /// </summary>
        public double InitialSnapMeters { get; } =10.0;
        public double SnapIncrementMeters { get; } = 10.0;
        public double MaxSnapMeters { get; } = 50.0;
    }
    public sealed class SnapResult
    {
        private RoutePoint _snapPoint;
        private readonly double _distanceToRouteMeters;
        public RoutePoint SnapPoint { set { _snapPoint = value; } }// for debugging 
        public int SegmentIndex { get; init; }
        /// <summary>
        /// Distance from the route start to the snapped point: the segment's cumulative start plus
        /// the offset along it.
        /// </summary>
        public double RouteMeters { get; init; }
        public double SegmentOffsetMeters { get; init; }
        public double DistanceToRouteMeters { init { _distanceToRouteMeters = value; } }
    }
    /// <summary>
    /// For the sake of efficiency, helps the snapping logic to look only at segments whose
    /// X range covers the current X-Coordinate.
    /// </summary>
    public sealed class LongitudeBandIndex
    {
        private readonly double _bandWidthMeters;
        private readonly Dictionary<int, List<RouteSegment>> _bands;

        /// <summary>
        /// Each segment joins every band that its X range touches, with band = floor(x / width);
        /// MinX 90 and MaxX 250 at a width of 100 fall in bands 0, 1 and 2.
        /// </summary>
        public LongitudeBandIndex(List<RouteSegment> segments, double bandWidthMeters = 100.0)
        {
            _bandWidthMeters = bandWidthMeters;
            _bands = new Dictionary<int, List<RouteSegment>>();

            foreach (var seg in segments)
            {
                int bandMin = (int)Math.Floor(seg.MinX / _bandWidthMeters);
                int bandMax = (int)Math.Floor(seg.MaxX / _bandWidthMeters);
                for (int b = bandMin; b <= bandMax; b++)
                {
                    if (!_bands.TryGetValue(b, out var list))
                        _bands[b] = list = new List<RouteSegment>();
                    list.Add(seg);
                }
            }
        }
        public IEnumerable<RouteSegment> Query(double x, double radius = 0)
        {
            // Floor keeps negative X in the right band: -30 maps to band -1, not 0. Every band
            // within the radius of x is listed, so a segment just across a band edge is found too.
            int bandMin = (int)Math.Floor((x - radius) / _bandWidthMeters);
            int bandMax = (int)Math.Floor((x + radius) / _bandWidthMeters);
            // A segment that spans several bands can appear more than once; TrySnap removes the
            // duplicates with its HashSet.
            return Enumerable.Range(bandMin, bandMax - bandMin + 1).SelectMany(band => _bands.TryGetValue(band, out var list) ? list : Enumerable.Empty<RouteSegment>());
        }
    }

    
    public static class RouteSnapper
        {
            public static SnapResult TrySnap(RoutePoint p, List<RouteSegment> segments, LongitudeBandIndex index, RouteSnapConfig config,RouteDirectionMode direction,
            SnapCache scCache, OffRouteState offState)
            {

            // The loop stops at the first threshold that yields a match, so a near segment found
            // at 10 m is never compared with segments found only at larger radii.
            for (double threshold = config.InitialSnapMeters; threshold <= config.MaxSnapMeters; threshold += config.SnapIncrementMeters)
                {
                    // The candidate set is rebuilt on each pass, because a wider threshold queries
                    // more bands.
                    var seen = new HashSet<RouteSegment>();

                    // 1. Cache
                    if (scCache != null && scCache.TryGetSegment(p, out int idx) && idx >= 0 && idx < segments.Count)
                    {
                        // The cached segment and its neighbours join the candidates even when the
                        // band query would miss them, but they still have to pass the distance
                        // test.
                        seen.Add(segments[idx]);
                            if (idx>0) seen.Add(segments[idx - 1]);
                                if (idx < segments.Count - 1) seen.Add(segments[idx + 1]);
                     }

                    // bands for speed 
                    foreach (var i in index.Query(p.X, threshold))
                        seen.Add(i);
                    double bestDist = double.MaxValue;
                    RouteSegment bestSeg = null;
                    double bestOffset = 0;
                    foreach (var seg in seen)
                    {
                        double dist = seg.DistanceToPoint(p);
                        // Candidates farther than the current threshold are dropped for this pass.
                        if (dist > threshold) continue;

                        // FORWARD/BACKWARD - check bearing
                        if (direction != RouteDirectionMode.AllowBoth && p.HasHeading)
                        {
                            // Forward rejects a difference above 90° and Backward rejects one
                            // below 90°, so exactly 90° passes both; points without a heading skip
                            // this filter.
                            double diff = AngularDifferenceDeg(p.HeadingDeg.Value, seg.HeadingDeg);
                            if ((direction == RouteDirectionMode.Forward && diff > 90) ||
                                (direction == RouteDirectionMode.Backward && diff < 90))
                                continue;
                        }

                        // Because of the strict comparison, a tie keeps the first candidate met in
                        // the set's enumeration order.
                        if (dist < bestDist)
                        {
                            bestDist = dist;
                            bestSeg = seg;
                            bestOffset = seg.OffsetAlongSegment(p);
                        }
                    }
                    if (bestSeg != null)
                    {
                        scCache?.Update(p, bestSeg.RouteIndex);
                        if (offState != null)
                        {
                            offState.ConsecutiveMisses = 0;
                            offState.IsOffRoute = false;
                        }
                    // A segment with a cumulative start of 1200 and an offset of 4 gives
                    // RouteMeters 1204.
                    return new SnapResult
                        {
                            SnapPoint = p, // for debugging 
                            SegmentIndex = bestSeg.RouteIndex,
                            SegmentOffsetMeters = bestOffset,
                            RouteMeters = bestSeg.CumulativeStartInMeters + bestOffset,
                            DistanceToRouteMeters = bestDist
                        };
                    }
                }

                // Fallback: off-route
                if (offState != null)
                {
                    offState.ConsecutiveMisses++;
                    offState.IsOffRoute = true;
                }

                // A failure is marked by SegmentIndex -1 and DistanceToRouteMeters of
                // Double.MaxValue; RouteMeters 0 alone does not tell it apart from the route
                // start.
                return new SnapResult
                {
                    SnapPoint = p,// for debugging 
                    SegmentIndex = -1,
                    SegmentOffsetMeters = 0,
                    RouteMeters = 0,
                    DistanceToRouteMeters = Double.MaxValue
                };
            }

            private static double AngularDifferenceDeg(double a, double b)
            {
                // The result is the smaller of the two angles between the headings, from 0 to 180;
                // 350 and 10 give 340, which becomes 20.
                double diff = Math.Abs(a - b) % 360;

                if (diff > 180)
                    return 360 - diff;

                return diff;
            }
        
    }
    }
