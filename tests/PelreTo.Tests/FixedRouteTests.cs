/*
 * Checks the fixed-route engine against the route file built into the app assembly. Route gives
 * each test a freshly restored copy, so no matching state passes between tests. The tests cover
 * three things: segment matching from a given prior segment, a Router's on-route and off-route
 * answers over repeated fixes, and a route built point by point through the non-public segment
 * adder, then saved to memory and restored.
 */
using System.IO;
using System.Reflection;
using FixedRoute;
using PelreTo.Classes;
using Xunit;

namespace PelreTo.Tests
{
    /// <summary>
    /// The older fixed-route matching over the app's own route file.
    /// </summary>
    public class FixedRouteTests
    {
        /// <summary>
        /// Asserting on Restore makes a route file that fails to load stop the test here, before
        /// any point is projected from an empty shape list.
        /// </summary>
        private static FixedRouteFeaturesAndPoints Route()
        {
            FixedRouteFeaturesAndPoints route = new FixedRouteFeaturesAndPoints();
            // The name must match the manifest resource name exactly. GetManifestResourceStream
            // returns null for an unknown name, and the StreamReader constructor then throws
            // ArgumentNullException.
            Stream stream = typeof(Globals).Assembly.GetManifestResourceStream("PelreTo.Resources.Files.PRIVETORoute.frd");
            Assert.True(route.Restore(new StreamReader(stream)));
            return route;
        }

        [Fact]
        public void FindSegmentMatchKeepsTheStrictMatchFromAnyStartIndex()
        {
            FixedRouteFeaturesAndPoints route = Route();
            // Segments 3 and 4 run straight on at 319 degrees; the runner is 10 m, then 12 m, past
            // their joint, so on segment 4.
            FixedRoutePoint previous = route.ShapePoints[4].PointOnBearingFromThis(319, 10);
            // Both fixes lie along the same bearing, so the runner's motion from previous to
            // current agrees with the 319 passed as heading.
            FixedRoutePoint current = route.ShapePoints[4].PointOnBearingFromThis(319, 12);

            // The last argument is the previously matched segment index, here the segment just
            // before the one the runner has entered.
            NearbySegmentResult match = route.FindSegmentMatch(previous, current, 319, 3);
            Assert.Equal(4, match.SegmentIndex);
            Assert.True(match.IsResultGood);

            // -1: no segment matched before.
            Assert.Equal(4, route.FindSegmentMatch(previous, current, 319, -1).SegmentIndex);
        }

        [Fact]
        public void RouterKeepsItsStateWhileTheVehicleStandsStill()
        {
            FixedRouteFeaturesAndPoints route = Route();
            // 80 m along segment 45's own heading from its first shape point keeps the fix on the
            // segment; turning 90 degrees and going 1000 m puts it well off to the side.
            FixedRoutePoint onRoute = route.ShapePoints[45].PointOnBearingFromThis(route.Segments[45].Heading, 80);
            FixedRoutePoint offRoute = route.ShapePoints[45].PointOnBearingFromThis(route.Segments[45].Heading + 90, 1000);

            Router router = new Router();
            Assert.True(router.FixedRoute_UpdateLocation(route, offRoute.Latitude, offRoute.Longitude, 0, 0).IsOffRoute);
            // A second identical fix must give the same off-route answer, so one fix does not flip
            // the router's state.
            Assert.True(router.FixedRoute_UpdateLocation(route, offRoute.Latitude, offRoute.Longitude, 0, 0).IsOffRoute);

            // A fresh Router drops the off-route history before the on-route part starts.
            router = new Router();
            UpdateLocationResult result = router.FixedRoute_UpdateLocation(route, onRoute.Latitude, onRoute.Longitude, route.Segments[45].Heading, 10);
            Assert.False(result.IsOffRoute);
            Assert.Equal(45, result.SegmentIndex);
            // Standing still: the fixes wander a metre either side and report no heading.
            for (int i = 0; i < 6; i++)
            {
                // Even values of i give 90 and odd values give 270, so the fixes alternate 1 m
                // east and 1 m west of onRoute.
                FixedRoutePoint fix = onRoute.PointOnBearingFromThis(i % 2 == 0 ? 90 : 270, 1);
                result = router.FixedRoute_UpdateLocation(route, fix.Latitude, fix.Longitude, 0, 0);
                Assert.False(result.IsOffRoute);
                Assert.Equal(45, result.SegmentIndex);
            }
        }

        [Fact]
        public void ARouteBuiltPointByPointIsSavedAndRestored()
        {
            // The exact parameter types select the overload. If the signature changes, GetMethod
            // returns null and the Invoke below throws.
            MethodInfo addSegment = typeof(FixedRouteFeaturesAndPoints).GetMethod("Add_Segment", BindingFlags.Instance | BindingFlags.NonPublic,
                new[] { typeof(FixedRoutePoint), typeof(FixedRouteSegment) });
            FixedRoutePoint start = new FixedRoutePoint(35.581961, -116.221113);
            FixedRoutePoint turn = start.PointOnBearingFromThis(319, 150);
            // The route is start, 150 m at 319 degrees to turn, then 120 m due north to end.
            FixedRoutePoint end = turn.PointOnBearingFromThis(0, 120);

            FixedRouteFeaturesAndPoints route = new FixedRouteFeaturesAndPoints();
            foreach (FixedRoutePoint point in new[] { start, turn, end })
                addSegment.Invoke(route, new object[] { point, new FixedRouteSegment(0, 6, 8) });

            // The first point only opens the route; each later point closes a segment back to the
            // one before, so three points give two segments.
            Assert.Equal(3, route.ShapePoints.Count);
            Assert.Equal(2, route.Segments.Count);
            // Precision 0 rounds to whole metres, so the projected 150 m and 120 m must come back
            // as segment lengths within half a metre.
            Assert.Equal(150, route.Segments[0].LengthInMeters, 0);
            Assert.Equal(120, route.Segments[1].LengthInMeters, 0);

            // The route has no turns.
            MemoryStream file = new MemoryStream();
            Assert.True(route.Save(new StreamWriter(file)));
            FixedRouteFeaturesAndPoints restored = new FixedRouteFeaturesAndPoints();
            // ToArray copies everything written whatever the stream's position, and the new
            // MemoryStream reads from its start.
            Assert.True(restored.Restore(new StreamReader(new MemoryStream(file.ToArray()))));
            Assert.Equal(3, restored.ShapePoints.Count);
            Assert.Equal(2, restored.Segments.Count);
        }
    }
}
