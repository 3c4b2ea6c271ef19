/*
 * Calls the FixedRoute geometry helpers directly with fixed coordinates and checks their numbers.
 * The tests cover projection along a bearing, the degree scales in each unit, moving NMEA-form
 * values, and text round trips of a point under a comma culture and of a route segment line.
 */
using System.Globalization;
using FixedRoute;
using Xunit;

namespace PelreTo.Tests
{
    /// <summary>
    /// The FixedRoute geometry helpers and the route file's segment lines, called directly:
    /// no screen of the app reaches these paths.
    /// </summary>
    public class GeoPointTests
    {
        [Fact]
        public void PointOnBearingFollowsTheGreatCircle()
        {
            GeoPoint start = new GeoPoint(GeoPoint.CoordinateTypes.Decimal, 35.581961, -116.221113);

            // The call moves 100 km on bearing 45 from the start point.
            GeoPoint end = GeoPoint.PointOnBearing(start, 45, 100, GeoPoint.UnitOfMeasure.Kilometer);

            // The result is compared to four decimals: 36.215669 − 35.581961 is about 0.634
            // degrees north, and −115.432487 − (−116.221113) is about 0.789 degrees east.
            Assert.Equal(36.215669, end.DecimalLatitude, 4);
            Assert.Equal(-115.432487, end.DecimalLongitude, 4);
        }

        [Fact]
        public void ScalesAreInTheUnitAsked()
        {
            double lat = 35.581961, lon = -116.221113;

            // Each unit must agree with the plain conversions: Meter equals LatitudeToMeters,
            // Kilometer is LongitudeToMeters / 1000, and Mile is the Feet scale times
            // FEET_TO_MILE.
            Assert.Equal(GeoPoint.LatitudeToMeters(lat, lon), GeoPoint.LatitudeScale(lat, lon, GeoPoint.UnitOfMeasure.Meter), 6);
            Assert.Equal(GeoPoint.LongitudeToMeters(lat, lon) / 1000, GeoPoint.LongitudeScale(lat, lon, GeoPoint.UnitOfMeasure.Kilometer), 6);
            Assert.Equal(GeoPoint.LatitudeScale(lat, lon, GeoPoint.UnitOfMeasure.Mile),
                GeoPoint.LatitudeScale(lat, lon, GeoPoint.UnitOfMeasure.Feet) * GeoPoint.FEET_TO_MILE, 6);
        }

        [Fact]
        public void ProjectLocationMovesBothNmeaValues()
        {
            // The values are in NMEA ddmm.mmmmm form, so 3534.91766 is 35 degrees and 34.91766
            // minutes.
            double lat = 3534.91766, lon = -11613.26678;

            // One degree of arc due north.
            GeoPoint.ProjectLocation(ref lat, ref lon, 0, 3956.563024107138 * 0.017453292519943295);

            // In this form one whole degree north adds 100 (3534.91766 becomes 3634.91766).
            // Longitude stays put because the bearing is 0.
            Assert.Equal(3634.91766, lat, 4);
            Assert.Equal(-11613.26678, lon, 4);
        }

        [Fact]
        public void ToStringReadsBackUnderADecimalCommaCulture()
        {
            CultureInfo before = CultureInfo.CurrentCulture;
            // de-DE writes decimals with a comma, so the round trip shows that ToString and the
            // string constructor agree under such a culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                GeoPoint point = new GeoPoint(GeoPoint.CoordinateTypes.Decimal, 35.5819, -116.2211, 318.8);

                GeoPoint back = new GeoPoint(point.ToString());

                Assert.Equal(35.5819, back.DecimalLatitude, 4);
                Assert.Equal(-116.2211, back.DecimalLongitude, 4);
            }
            finally
            {
                // Restoring in finally keeps the changed culture from reaching later tests on the
                // same thread, even when an assert fails.
                CultureInfo.CurrentCulture = before;
            }
        }

        [Fact]
        public void SegmentLineKeepsTurnIndexBoundaryAndSeconds()
        {
            // Turn 300, 20 m to the road boundary, 2000 m at 5 mph takes 895 s.
            string line = "300|20|5.0|2000.0|895.0|90.0|False";

            // The seven fields must be parsed and written back in the same order and format, ".0"
            // decimals and "False" included, or the string comparison fails.
            Assert.Equal(line, new FixedRouteSegment(line).ToString());
        }
    }
}
