using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace RouteGeometry.SystemBase.Example
{
    /// <summary>
    /// Loads a KML route and its stages, then tells for each lat,lon point its stage and the
    /// distance to that stage's end.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: example ROUTE.kml [LAT,LON ...]");
                return 2;
            }

            // As the app loads it: the route first, then the placemarks less the first (the route
            // itself) snapped onto it.
            string kml = File.ReadAllText(args[0]);
            var engine = new RouteEngine();
            engine.LoadRoute(Initializers.ParseRoutePolylineLatLonFromKmlString(kml));
            engine.BuildStageRouteInfos(Initializers.ParseKmlStagesFromString(kml).Skip(1).ToList());

            List<StageRouteInfo> infos = engine.StageRouteInfos;
            for (int i = 0; i < infos.Count; i++)
                Console.WriteLine($"stage {i + 1}: starts at {infos[i].RouteMeters:F0} m, {infos[i].StageLengthMiles:F2} mi");

            foreach (string arg in args.Skip(1))
            {
                string[] parts = arg.Split(',');
                double lat = double.Parse(parts[0], CultureInfo.InvariantCulture);
                double lon = double.Parse(parts[1], CultureInfo.InvariantCulture);
                RoutePoint point = engine.GetRoutePoint(lat, lon);
                RouteSegment segment = engine.SnapToRouteSegmentRectangle(point);
                if (segment == null)
                {
                    Console.WriteLine($"{arg}: off the route");
                    continue;
                }

                double routeMeters = segment.CumulativeStartInMeters + segment.OffsetAlongSegment(point);
                StageProgressInfo progress = RouteEngine.GetRunnerStage(routeMeters, infos);
                // Before the first stage the distance is to that stage's start.
                string where = progress.IsCurrentStage ? "in" : "before";
                string to = progress.IsCurrentStage ? "end" : "start";
                Console.WriteLine($"{arg}: {where} stage {progress.StageIndex + 1}, {progress.DistanceToStageEndMiles:F2} mi to its {to}");
            }
            return 0;
        }
    }
}
