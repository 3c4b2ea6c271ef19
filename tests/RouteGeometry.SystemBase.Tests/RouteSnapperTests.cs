using Xunit;

namespace RouteGeometry.SystemBase.Tests
{
    public class RouteSnapperTests
    {
        private static SnapResult Snap(RouteEngine engine, RoutePoint point, RouteDirectionMode mode, OffRouteState state = null)
        {
            return RouteSnapper.TrySnap(point, engine.RouteSegments, engine.SegmentLongitudeBandIndex, engine._snapConfig, mode, new SnapCache(), state);
        }

        /// <summary>
        /// The northbound legs have HeadingDeg 90 (a math angle from +X toward +Y), and the
        /// point's heading is compared with it as given.
        /// </summary>
        [Theory]
        [InlineData(270, RouteDirectionMode.AllowBoth, 1)]
        [InlineData(90, RouteDirectionMode.Forward, 1)]
        [InlineData(270, RouteDirectionMode.Forward, -1)]
        [InlineData(270, RouteDirectionMode.Backward, 1)]
        [InlineData(90, RouteDirectionMode.Backward, -1)]
        public void TrySnapKeepsSegmentsThatTheDirectionModeAllows(double heading, RouteDirectionMode mode, int segmentIndex)
        {
            RouteEngine engine = TestRoute.LoadedEngine();

            SnapResult result = Snap(engine, engine.GetRoutePoint(35.589461, TestRoute.Lon0, heading), mode);

            Assert.Equal(segmentIndex, result.SegmentIndex);
        }

        [Theory]
        [InlineData(35, 0, 0)]
        [InlineData(70, -1, 1)]
        public void TrySnapWidensItsRadiusTo50MetresThenCountsAMiss(double metresBeforeStart, int segmentIndex, int misses)
        {
            RouteEngine engine = TestRoute.LoadedEngine();
            var state = new OffRouteState();
            // South of the route's start, so the nearest point is the start itself.
            RoutePoint point = engine.GetRoutePoint(TestRoute.Lat0 - metresBeforeStart / 111_195, TestRoute.Lon0);

            SnapResult result = Snap(engine, point, RouteDirectionMode.AllowBoth, state);

            Assert.Equal((segmentIndex, 0.0, misses), (result.SegmentIndex, result.RouteMeters, state.ConsecutiveMisses));
        }

        [Fact]
        public void TrySnapFindsTheSegmentAcrossABandEdge()
        {
            RouteEngine engine = TestRoute.LoadedEngine();
            // The northbound legs lie at X 503 m, in the band from 500 m; 5 m west of them is in
            // the band below, which holds no northbound leg.
            RoutePoint point = engine.GetRoutePoint(35.589461, TestRoute.Lon0 - 5.0 / 90_500);

            SnapResult result = Snap(engine, point, RouteDirectionMode.AllowBoth);

            Assert.Equal(1, result.SegmentIndex);
        }
    }
}
