/*
 * Turns KML text into route data: one method reads the first LineString's coordinates into an
 * ordered list of LatLon values, and the other turns every Placemark that has a name and
 * coordinates into a numbered Stage and sorts the stages by Order. Both parse the whole string
 * with XDocument.Parse, so malformed XML throws. KML writes each tuple longitude first, so both
 * methods swap the two values when they build their objects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
namespace RouteGeometry.SystemBase
{
    public static class Initializers
    {
        /// <summary>
        /// Only the first coordinates element under a LineString is read, and any later LineString
        /// is ignored; the points keep their document order.
        /// </summary>
        public static List<LatLon> ParseRoutePolylineLatLonFromKmlString(string fileContent)
        {
            double minLat = double.MaxValue;
            double maxLat = double.MinValue;
            double minLon = double.MaxValue;
            double maxLon = double.MinValue;

            XDocument doc = XDocument.Parse(fileContent);
            // The namespace comes from the root element, so files in any KML namespace, or in
            // none, are matched.
            XNamespace ns = doc.Root.Name.Namespace;

            XElement lineString = doc.Descendants(ns + "LineString").Descendants(ns + "coordinates").FirstOrDefault();
            if (lineString == null)
                throw new Exception("No LineString/coordinates found in KML");

            string coordText = lineString.Value.Trim();
            List<RoutePoint> coordinates = new();
            List<LatLon> latLons= new();

            // Tuples are separated by whitespace and their values by commas, so "8.5,47.3,400
            // 8.6,47.4" gives the points (47.3, 8.5) and (47.4, 8.6).
            foreach (var coord in coordText.Split(new[] { '\n', ' ', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = coord.Split(',');
                // A tuple with fewer than two values is skipped, while a value that is not a
                // number makes double.Parse throw a FormatException.
                if (parts.Length >= 2)
                {
                    double lon = double.Parse(parts[0], CultureInfo.InvariantCulture);
                    double lat = double.Parse(parts[1], CultureInfo.InvariantCulture);

                    if (lat < minLat) minLat = lat;
                    if (lat > maxLat) maxLat = lat;
                    if (lon < minLon) minLon = lon;
                    if (lon > maxLon) maxLon = lon;

                    LatLon latlon = new LatLon(lat, lon);
                    latLons.Add(latlon);



                }
            }
            double estimatedLat = (minLat + maxLat) / 2;
            double estimatedLon = (minLon + maxLon) / 2;
            return latLons;
        }

        public static List<Stage> ParseKmlStagesFromString(string fileContent)
        {
            // Empty text, or text without a Placemark tag, gives an empty list instead of a parse
            // exception.
            if (string.IsNullOrEmpty(fileContent) || !fileContent.Contains("<Placemark"))
            {
                Console.WriteLine("Invalid kml record");
                return new List<Stage>();
            }
            XDocument doc = XDocument.Parse(fileContent);
            XNamespace kml = "http://www.opengis.net/kml/2.2";
            // The counter starts at -1 so that the pre-increment gives the first kept stage Order
            // 0; it only moves for placemarks that pass the checks, so the kept stages are
            // numbered 0, 1, 2 and so on.
            int stageId =-1;
            var stages = doc.Descendants(kml + "Placemark")
                .Select(pm =>
                {
                    string name = pm.Element(kml + "name")?.Value.Trim();
                    string coordText = pm.Descendants(kml + "coordinates").FirstOrDefault()?.Value.Trim();

                    if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(coordText))
                        return null;

                    // KML coordinates are "lon,lat[,alt]" (alt optional)
                    var parts = coordText.Split(',');
                    if (parts.Length < 2) return null;

                    return new Stage(++stageId,name, Convert.ToDouble(parts[1], CultureInfo.InvariantCulture), Convert.ToDouble(parts[0], CultureInfo.InvariantCulture),"");
                })
                .Where(s => s != null)
                .ToList();

            // Fewer than two stages gives an empty list, so a file with a single stage yields
            // nothing.
            if (stages != null && stages.Count > 1)
            {
                stages=OrderStages(stages);
                return stages;
            }
            else
                return new List<Stage>();

        }


        // ordering parsed stages by their Order
        public static List<Stage> OrderStages(List<Stage> stageList)
        {
            // OrderBy is a stable sort, so stages with the same Order keep their input order.
            return stageList.OrderBy(s => s.Order).ToList();
        }

    }
}
