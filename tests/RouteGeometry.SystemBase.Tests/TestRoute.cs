using System;
using System.Collections.Generic;
using System.Linq;

namespace RouteGeometry.SystemBase.Tests
{
    /// <summary>
    /// A small L-shaped course: 2224 m north in four legs from 35.581961, -116.221113, then 1808 m
    /// west in four legs. Stages start at 0, 1112, 2224 and 3128 m; the route ends at 4032 m.
    /// </summary>
    internal static class TestRoute
    {
        public const double Lon0 = -116.221113;
        public const double Lat0 = 35.581961;
        public const double CornerLat = 35.601961;

        public static readonly string Kml = Wrap(
            "<Placemark><name>Route</name><LineString><coordinates>"
            + "-116.221113,35.581961,0 -116.221113,35.586961,0 -116.221113,35.591961,0\n"
            + "-116.221113,35.596961,0 -116.221113,35.601961,0 -116.226113,35.601961,0\n"
            + "-116.231113,35.601961,0 -116.236113,35.601961,0 -116.241113,35.601961,0"
            + "</coordinates></LineString></Placemark>"
            + Point("Stage 1", Lon0, Lat0)
            + Point("Stage 2", Lon0, 35.591961)
            + Point("Stage 3", Lon0, CornerLat)
            + Point("Stage 4", -116.231113, CornerLat));

        public static string Wrap(string placemarks, string ns = "http://www.opengis.net/kml/2.2")
        {
            return $"<?xml version=\"1.0\"?><kml xmlns=\"{ns}\"><Document>{placemarks}</Document></kml>";
        }

        public static string Point(string name, double lon, double lat)
        {
            return FormattableString.Invariant($"<Placemark><name>{name}</name><Point><coordinates>{lon},{lat},0</coordinates></Point></Placemark>");
        }

        /// <summary>
        /// An engine with the route loaded, as the app loads it.
        /// </summary>
        public static RouteEngine LoadedEngine()
        {
            var engine = new RouteEngine();
            engine.LoadRoute(Initializers.ParseRoutePolylineLatLonFromKmlString(Kml));
            return engine;
        }

        /// <summary>
        /// The stages less the first placemark, which is the route itself.
        /// </summary>
        public static List<Stage> Stages()
        {
            return Initializers.ParseKmlStagesFromString(Kml).Skip(1).ToList();
        }
    }
}
