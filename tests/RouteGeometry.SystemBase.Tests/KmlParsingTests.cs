/*
 * Checks how Initializers reads KML text: the route polyline from a LineString, and stage points
 * from Placemarks, with the cases that give an empty list or throw.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace RouteGeometry.SystemBase.Tests
{
    public class KmlParsingTests
    {
        [Fact]
        public void PolylineReadsLonLatTuplesSplitByAnyWhitespaceAndSkipsShortOnes()
        {
            // Tuples are split on newline, tab, CRLF and runs of spaces. Each is lon,lat with an
            // optional altitude and is read into LatLon latitude first. The lone 7 has too few
            // values and is skipped.
            string kml = TestRoute.Wrap("<Placemark><LineString><coordinates>\n\t-116.2,35.5,0\r\n-116.3,35.6  7 </coordinates></LineString></Placemark>");

            List<LatLon> polyline = Initializers.ParseRoutePolylineLatLonFromKmlString(kml);

            Assert.Equal(new[] { new LatLon(35.5, -116.2), new LatLon(35.6, -116.3) }, polyline);
        }

        [Fact]
        public void PolylineWithoutLineStringThrows()
        {
            string kml = TestRoute.Wrap(TestRoute.Point("Stage 1", -116.2, 35.5));

            // Assert.Throws matches the exact type, so the parser throws plain Exception, not a
            // subclass.
            Assert.Throws<Exception>(() => Initializers.ParseRoutePolylineLatLonFromKmlString(kml));
        }

        [Fact]
        public void StagesKeepFileOrderAndDropPlacemarksWithoutNameOrCoordinates()
        {
            string kml = TestRoute.Wrap(
                TestRoute.Point("Stage 1", -116.2, 35.5)
                + "<Placemark><Point><coordinates>-116.9,35.9,0</coordinates></Point></Placemark>"
                + "<Placemark><name>No coordinates</name></Placemark>"
                + TestRoute.Point("Stage 2", -116.3, 35.6));

            // The unnamed placemark and the one without coordinates are dropped, and Order numbers
            // only the kept ones, so Stage 2 gets 1, not 3.
            List<Stage> stages = Initializers.ParseKmlStagesFromString(kml);

            Assert.Equal(2, stages.Count);
            Assert.Equal((0, 35.5, -116.2), (stages[0].Order, stages[0].LatitudeDeg, stages[0].LongitudeDeg));
            Assert.Equal((1, 35.6, -116.3), (stages[1].Order, stages[1].LatitudeDeg, stages[1].LongitudeDeg));
        }

        [Theory]
        [InlineData("<kml xmlns=\"http://www.opengis.net/kml/2.2\"><Document/></kml>")]
        [InlineData("<kml xmlns=\"http://www.opengis.net/kml/2.2\"><Placemark><name>A</name><Point><coordinates>-116.2,35.5</coordinates></Point></Placemark></kml>")]
        [InlineData("<kml xmlns=\"http://earth.google.com/kml/2.1\"><Placemark><name>A</name><Point><coordinates>-116.2,35.5</coordinates></Point></Placemark>"
            + "<Placemark><name>B</name><Point><coordinates>-116.3,35.6</coordinates></Point></Placemark></kml>")]
        public void StagesAreEmptyWithoutPlacemarksWithOneOrOutsideKml22(string kml)
        {
            // Even the two valid placemarks of the third case give nothing, as their namespace is
            // KML 2.1; a single placemark alone also gives an empty list.
            Assert.Empty(Initializers.ParseKmlStagesFromString(kml));
        }
    }
}
