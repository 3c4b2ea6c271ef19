/*
 * Exercises RouteEngine on the TestRoute course. It covers building segments from the polyline,
 * snapping stages to route distances, placing a runner's distance within a stage, and snapping a
 * point to a segment's corridor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace RouteGeometry.SystemBase.Tests
{
    public class RouteEngineTests
    {
        [Fact]
        public void LoadRouteBuildsSegmentsThatFollowOneAnother()
        {
            RouteEngine engine = TestRoute.LoadedEngine();

            // Nine polyline points give eight segments, one between each neighbouring pair.
            Assert.Equal(9, engine.RoutePoints.Count);
            Assert.Equal(8, engine.RouteSegments.Count);
            // 0.005 degrees of latitude on the haversine sphere.
            Assert.Equal(556.0, engine.RouteSegments[0].LengthInMeters, 0);
            // Segment 1 starts, in cumulative metres, at the length of segment 0.
            Assert.Equal(engine.RouteSegments[0].LengthInMeters, engine.RouteSegments[1].CumulativeStartInMeters, 6);
        }

        [Fact]
        public void LoadRouteRejectsFewerThanTwoPoints()
        {
            var engine = new RouteEngine();

            Assert.Throws<ArgumentException>(() => engine.LoadRoute(new List<LatLon> { new LatLon(35.5, -116.2) }));
            // A rejected route leaves Projection unset, so a failed load sets up no state.
            Assert.Null(engine.Projection);
        }

        [Fact]
        public void SnapStagesRunEachStageToTheNextAndTheLastToTheRouteEnd()
        {
            RouteEngine engine = TestRoute.LoadedEngine();

            // Stage starts are the route distances of the stage points. Each stage runs to the
            // next start and the last one to the route end, so stage 4 is 4032 - 3128 = 904 m.
            engine.BuildStageRouteInfos(TestRoute.Stages());

            List<StageRouteInfo> infos = engine.StageRouteInfos;
            Assert.Equal(new[] { 0.0, 1112, 2224, 3128 }, infos.Select(s => Math.Round(s.RouteMeters)));
            Assert.Equal(new[] { 1112.0, 1112, 904, 904 }, infos.Select(s => Math.Round(s.StageLengthMeters)));
            RouteSegment last = engine.RouteSegments.Last();
            Assert.Equal(last.CumulativeStartInMeters + last.LengthInMeters, infos[3].RouteMeters + infos[3].StageLengthMeters, 6);
        }

        [Fact]
        public void SnapStagesThrowsWithoutRouteForNullAndForAStageOffTheRoute()
        {
            // Snapping needs a loaded route first; after that, a null list and a stage far from
            // the route each throw.
            Assert.Throws<InvalidOperationException>(() => new RouteEngine().SnapStages(TestRoute.Stages()));

            RouteEngine engine = TestRoute.LoadedEngine();
            Assert.Throws<ArgumentNullException>(() => engine.SnapStages(null));
            var offRoute = new List<Stage> { new Stage("Stage 1", TestRoute.Lat0, TestRoute.Lon0), new Stage("Far", 35.59, -116.25) };
            Assert.Throws<InvalidOperationException>(() => engine.SnapStages(offRoute));
        }

        /// <summary>
        /// At 40 m the runner is before the first stage, so index 0 is not current, giving -60 from
        /// its start and 60 to go. At 600 m stage 1 (500 to 900) is current, 100 m in with 300 m
        /// left. At 1000 m stage 2 (900 to 1200) is 100 m in with 200 m left.
        /// </summary>
        [Theory]
        [InlineData(40, 0, false, -60, 60)]
        [InlineData(600, 1, true, 100, 300)]
        [InlineData(1000, 2, true, 100, 200)]
        public void GetRunnerStageFindsTheStageAndTheDistanceToItsEnd(double routeMeters, int index, bool current, double fromStart, double toEnd)
        {
            // Stages at 100, 500 and 900 m; the route ends at 1200 m.
            var infos = new List<StageRouteInfo>
            {
                new StageRouteInfo { RouteMeters = 100, StageLengthMeters = 400 },
                new StageRouteInfo { RouteMeters = 500, StageLengthMeters = 400 },
                new StageRouteInfo { RouteMeters = 900, StageLengthMeters = 300 }
            };

            StageProgressInfo progress = RouteEngine.GetRunnerStage(routeMeters, infos);

            Assert.Equal((index, current), (progress.StageIndex, progress.IsCurrentStage));
            Assert.Equal(fromStart, progress.DistanceFromStageStartMeters, 6);
            Assert.Equal(toEnd, progress.DistanceToStageEndMeters, 6);
        }

        /// <summary>
        /// Points 10 m and 30 m east of the leg snap to segment 1, while 40 m returns null, which
        /// the assert reads as -1.
        /// </summary>
        [Theory]
        [InlineData(10, 1)]
        [InlineData(30, 1)]
        [InlineData(40, -1)]
        public void SnapToRouteSegmentRectangleTakesPointsWithin34MetresOfTheRoute(double metresEast, int segmentIndex)
        {
            RouteEngine engine = TestRoute.LoadedEngine();
            // Halfway along the second northbound leg; a degree of longitude is about 90.5 km here.
            RoutePoint point = engine.GetRoutePoint(35.589461, TestRoute.Lon0 + metresEast / 90_500);

            RouteSegment segment = engine.SnapToRouteSegmentRectangle(point);

            Assert.Equal(segmentIndex, segment?.RouteIndex ?? -1);
        }
    }
}
