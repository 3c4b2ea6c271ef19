/*
 * Represents a geographic point in decimal degrees, with flat-earth distance and bearing
 * estimates, NMEA degree-minute conversion, great-circle projection to a new point and a
 * pipe-delimited text form. Each point caches the cosine of its latitude, and the Latitude setter
 * refreshes it. The distance and bearing methods multiply longitude differences by that cosine, so
 * away from the equator a degree east counts for less than a degree north. ToString writes
 * "lat|lon", which the string constructor and Get_ShapePointFromToString read back. PointOnBearing
 * uses spherical trigonometry instead and builds its result through the latitude/longitude
 * constructor, so the returned point's cached cosine is already set.
 */
using System;

namespace FixedRoute
{
    /// <summary>
    /// Double values stored in Geodetic decimal (universal North/West)
    /// Angles measured as compass bearings (degrees clockwise of North from 0 to 360)
    /// </summary>
    public class FixedRoutePoint
    {
        private double m_Latitude = 0.0;
        private double m_Longitude = 0.0;
        /// <summary>
        /// Cosine of the latitude. It stays 0 on a point made by the parameterless constructor
        /// until Latitude is set, and while it is 0 the distance and bearing methods treat every
        /// longitude difference as zero.
        /// </summary>
        private double m_CosineConstant = 0;

        private const double C_180_DIV_PI = 0.5729577951308232E+02;
        private const double MAX_INT32 = 2147483647.0;
        private const double DEGREES_TO_RADIANS = 0.017453292519943295;//pi over 180
        private const double RADIANS_TO_DEGREES = 57.29577951308232;
        private const double DEGREES_TO_BINARY = 5965232.352777778;//2^32 over 360
        private const double BINARY_TO_DEGREES = 0.1676380635088487E-06;
        private const double MILE_TO_KM = 1.609344;
        private const double MILE_TO_METER = 1609.344;
        private const double MILE_TO_FEET = 5280.0;
        private const double EARTH_CIRCUMFERENCE_MILES = 24859.81866;//360 degrees
        private const double MILES_PER_DEGREE = 69.05505183333334;//24859.81866/360
        private const double METERS_PER_DEGREE = 111133.33333766401;
        private const double EARTH_RADIUS_MILES = 3956.563024107138;//r = 24859.81866/2/pi
        private const double EARTH_RADIUS_METERS = 6367470.963468678;//r = (1609.344 * 24859.81866)/2/pi
        public const char TOSTRING_DELIM = '|';

        #region construction, accessors, and conversions

        public FixedRoutePoint()
        {
        }
        public FixedRoutePoint(double lat, double lon)
        {
            Latitude = lat;
            Longitude = lon;
            CosineConstant = System.Math.Cos(DEGREES_TO_RADIANS * lat); //To measure distance in 'pseudo' miles
        }
        public FixedRoutePoint(string shapePointFromToString)
        {
            if (!string.IsNullOrEmpty(shapePointFromToString))
            {
                string[] stringarray = null;
                stringarray = shapePointFromToString.Split(FixedRoutePoint.TOSTRING_DELIM);
                if (stringarray.Length > 1)
                {
                    this.Latitude = Convert.ToDouble(stringarray[0], System.Globalization.CultureInfo.InvariantCulture);
                    this.Longitude = Convert.ToDouble(stringarray[1], System.Globalization.CultureInfo.InvariantCulture);
                    CosineConstant = System.Math.Cos(DEGREES_TO_RADIANS * this.Latitude); //To measure distance in 'pseudo' miles
                }
            }
        }

        /// <summary>
        /// Call after Latitude and Longitude members set.
        /// </summary>
        private void InitializeCosineConstant()
        {
            CosineConstant = System.Math.Cos(DEGREES_TO_RADIANS * this.Latitude); //To measure distance in 'pseudo' miles
        }

        /// <summary>
        /// Clone the current point.  
        /// </summary>
        /// <returns>New Point</returns>
        public FixedRoutePoint Clone()
        {
            // Copies the backing fields directly, so the cached cosine is carried over without
            // being recomputed.
            FixedRoutePoint newPoint = new FixedRoutePoint();
            newPoint.m_Latitude = this.m_Latitude;
            newPoint.m_Longitude = this.m_Longitude;
            newPoint.m_CosineConstant = this.m_CosineConstant;
            return newPoint;
        }

        internal double CosineConstant { get => m_CosineConstant; private set => m_CosineConstant = value; }
        #endregion
        #region public properties

        public double Latitude
        {
            get => m_Latitude; 
            // Every latitude change recomputes the cosine, which keeps distance and bearing in
            // step with the new latitude; Longitude needs no such step.
            set 
            { 
                m_Latitude = value;
                InitializeCosineConstant();
            }
        }

        public double Longitude
        {
            get => m_Longitude;
            set => m_Longitude = value;
        }

        /// <summary>
        /// NMEA values pack degrees and minutes as dddmm.mmmm. The setters convert through the
        /// decimal properties, so setting NmeaLatitude also refreshes the cosine.
        /// </summary>
        public double NmeaLatitude
        {
            get => DecimalToNmea(this.Latitude);
            set => Latitude = NmeaToDecimal(value);
        }
        public double NmeaLongitude
        {
            get => DecimalToNmea(this.Longitude);
            set => Longitude = NmeaToDecimal(value);
        }
        public override string ToString()
        {
            return Latitude.ToString("####.#####0", System.Globalization.CultureInfo.InvariantCulture) + TOSTRING_DELIM + Longitude.ToString("####.#####0", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Same parsing as the string constructor, but it always returns a new point and never
        /// null. Bad or short input yields a point at 0,0 with a zero cosine.
        /// </summary>
        public static FixedRoutePoint Get_ShapePointFromToString(string toString)
        {
            FixedRoutePoint aPoint = new FixedRoutePoint();
            if (!string.IsNullOrEmpty(toString))
            {
                string[] stringarray = null;
                stringarray = toString.Split(FixedRoutePoint.TOSTRING_DELIM);
                if (stringarray.Length > 1)
                {
                    aPoint.Latitude = Convert.ToDouble(stringarray[0], System.Globalization.CultureInfo.InvariantCulture);
                    aPoint.Longitude = Convert.ToDouble(stringarray[1], System.Globalization.CultureInfo.InvariantCulture);
                    aPoint.CosineConstant = System.Math.Cos(DEGREES_TO_RADIANS * aPoint.Latitude); //To measure distance in 'pseudo' miles
                }
            }
            return aPoint;
        }

        #endregion
        #region public functions

        /// <summary>
        /// Splits the magnitude into whole degrees (value / 100, floored) and minutes (the
        /// remainder), then restores the sign. Example: -4807.038 gives degrees 48 and minutes
        /// 7.038 / 60 = 0.1173, so the result is -48.1173.
        /// </summary>
        public static double NmeaToDecimal(double value)
        {
            int factor = System.Math.Sign(value);
            double newvalue = System.Math.Abs(value);
            double degrees = System.Math.Floor(newvalue / 100.0);
            double minutes = ((newvalue - degrees * 100.0) / 60.0);
            return factor * (degrees + minutes);
        }
        /// <summary>
        /// Inverse of NmeaToDecimal: 48.1173 gives 48 * 100 + 0.1173 * 60 = 4807.038, and the sign
        /// applies to the whole result.
        /// </summary>
        public static double DecimalToNmea(double value)
        {
            int factor = System.Math.Sign(value);
            double newvalue = System.Math.Abs(value);
            double degrees = System.Math.Floor(newvalue);
            double minutes = (newvalue - degrees) * 60.0;
            return factor * (degrees * 100.0 + minutes);
        }
        public double BearingFromThisTo(FixedRoutePoint point)
        {
            return BearingFromThisTo(point.Latitude, point.Longitude);
        }
        /// <summary>
        /// Treats the span as flat. dy is the east offset in latitude-equivalent degrees, scaled by
        /// this point's cosine, and dx is the north offset. Atan2(dx, dy) is the angle
        /// counterclockwise from east, and 90 minus it gives a compass bearing. Due north gives 90
        /// - 90 = 0, due east 90 - 0 = 90, and due west 90 - 180 = -90, which wraps to 270.
        /// Identical points give Atan2(0, 0) = 0 and so a bearing of 90.
        /// </summary>
        public double BearingFromThisTo(double toLatitude, double toLongitude)
        {
            double bearing = 0.0;
            //will be lat for our use (b-a = lat, since our a is origin @ 0,0)
            double dy = (toLongitude - this.Longitude) * this.CosineConstant;
            //will be lon for our use (b-a = lon, since our a is origin @ 0,0)
            double dx = toLatitude - this.Latitude;
            try
            {
                bearing = 90.0 - (System.Math.Atan2(dx, dy) * RADIANS_TO_DEGREES);
            }
            catch (Exception)
            {
                return -1.0;
            }
            // Atan2 returns -180 to 180, so the raw bearing lies from -90 to 270; these loops
            // bring it into 0 to 360.
            while (bearing < 0.0)
                bearing += 360.0;
            while (bearing > 360.0)
                bearing -= 360.0;
            return bearing;
        }
        public double BearingToThisFrom(FixedRoutePoint point)
        {
            return BearingToThisFrom(point.Latitude, point.Longitude);
        }
        /// <summary>
        /// Same calculation measured from the other point. The cosine of fromLatitude scales the
        /// east offset, so the result matches calling BearingFromThisTo on a point at fromLatitude,
        /// fromLongitude aimed at this one.
        /// </summary>
        public double BearingToThisFrom(double fromLatitude, double fromLongitude)
        {
            double bearing = 0.0;
            double c = System.Math.Cos(DEGREES_TO_RADIANS * fromLatitude);
            //will be lat for our use (b-a = lat, since our a is origin @ 0,0)
            double dx = (this.Longitude - fromLongitude) * c;
            //will be lon for our use (b-a = lon, since our a is origin @ 0,0)
            double dy = this.Latitude - fromLatitude;
            try
            {
                bearing = 90.0 - (System.Math.Atan2(dy, dx) * RADIANS_TO_DEGREES);
            }
            catch (Exception)
            {
                return -1.0;
            }
            while (bearing < 0.0)
                bearing += 360.0;
            while (bearing > 360.0)
                bearing -= 360.0;
            return bearing;
        }

        public double DistanceToInMeters(FixedRoutePoint point)
        {
            return DistanceToInMeters(point.Latitude, point.Longitude);
        }
        /// <summary>
        /// Equirectangular approximation: the east offset is scaled by this point's cosine,
        /// combined with the north offset by Pythagoras, and the degree distance is multiplied by
        /// METERS_PER_DEGREE. For example, 0.001 degrees due north gives about 111.1 m. Only this
        /// point's cosine is used, so swapping the two points gives a slightly different answer
        /// when their latitudes differ.
        /// </summary>
        public double DistanceToInMeters(double latitude, double longitude)
        {
            double x = (longitude - this.Longitude) * this.CosineConstant;
            double y = latitude - this.Latitude;
            double hyp = System.Math.Sqrt(x * x + y * y) * METERS_PER_DEGREE;

            return hyp;
        }

        public double DistanceToInMiles(FixedRoutePoint point)
        {
            return DistanceToInMiles(point.Latitude, point.Longitude);
        }
        /// <summary>
        /// Same flat-earth distance as DistanceToInMeters but scaled by MILES_PER_DEGREE, so 0.001
        /// degrees north is about 0.069 miles.
        /// </summary>
        public double DistanceToInMiles(double latitude, double longitude)
        {
            double x = (longitude - this.Longitude) * this.CosineConstant;
            double y = latitude - this.Latitude;
            double hyp = System.Math.Sqrt(x * x + y * y) * MILES_PER_DEGREE;

            return hyp;
        }

        public FixedRoutePoint PointOnBearingFromThis(double bearing, double distanceInMeters)
        {
            return PointOnBearing(this.Latitude, this.Longitude, bearing, distanceInMeters);
        }

        /// <summary>
        /// Great-circle destination on a sphere of EARTH_RADIUS_METERS, unlike the flat distance
        /// methods. The distance becomes a central angle (6367.47 m is 0.001 rad). lat2 comes from
        /// the spherical law of cosines and y is the longitude change. A bearing of 0 makes y zero
        /// and adds the angle to the latitude.
        /// </summary>
        public static FixedRoutePoint PointOnBearing(double lat, double lon, double bearing, double distanceInMeters)
        {
            double dist = distanceInMeters / EARTH_RADIUS_METERS; //distance as angle at the earth's center

            double latRad = lat * DEGREES_TO_RADIANS; // convert lat to radians
            double lonRad = lon * DEGREES_TO_RADIANS; // convert lon to radians
            double brng = bearing * DEGREES_TO_RADIANS; // convert bearing to radians

            double lat2 = 0.0;
            double lon2 = 0.0;
            double y = 0.0;

            double cosLat = System.Math.Cos(latRad);
            double sinLat = System.Math.Sin(latRad);
            double cosDist = System.Math.Cos(dist);
            double sinDist = System.Math.Sin(dist);
            double cosBrng = System.Math.Cos(brng);
            double sinBrng = System.Math.Sin(brng);

            lat2 = System.Math.Asin(cosBrng * cosLat * sinDist + sinLat * cosDist);
            y = System.Math.Atan2(sinBrng * sinDist * cosLat, cosDist - sinLat * System.Math.Sin(lat2));

            // Wraps the new longitude into the -π to π range. 3π rather than π keeps the remainder's
            // operand positive, so -3.2 rad wraps too. Example: 3.2 rad becomes (3.2 + 3π) % 2π - π,
            // which is about -3.083 rad.
            lon2 = ((lonRad + y + 3.0 * System.Math.PI) % (2.0 * System.Math.PI)) - System.Math.PI;

            lat2 *= RADIANS_TO_DEGREES;
            lon2 *= RADIANS_TO_DEGREES;
            // Built through the latitude/longitude constructor so the new point's cached cosine
            // matches lat2.
            return new FixedRoutePoint(lat2, lon2);
        }

        #endregion
    }
}
