/*
 * Stores a latitude/longitude box as an upper-left and a lower-right corner and answers whether
 * points, single coordinates or other boxes fall inside it. A box comes from raw corners, from two
 * points sorted into corners, or from a center and a width projected to the northwest and
 * southeast corners with FixedRoutePoint bearing methods. A cached flag marks boxes whose left
 * longitude exceeds their right one as spanning the 180th meridian. The longitude setters, Copy
 * and Clone set that flag, and every containment test reads it. Latitude never wraps.
 */
namespace FixedRoute
{
    class BoundingRectangleStructure
    {
        double ULLat;           //upper left latitude
        double ULLon;           //upper left longitude
        double LRLat;           //lower right latitude
        double LRLon;           //lower right longitude

        //this encapsulation forces a recalculation of whether or not to bool Contains180Meridian
        public double UpperLeftLatitude
        {
            get{ return ULLat; }
            set{ ULLat = value; }
        }
        public double UpperLeftLongitude
        {
            get { return ULLon; }
            set { ULLon = value;  Contains180Meridian = TestFor180Meridian(); }
        }
        public double LowerRightLatitude
        {
            get { return LRLat; }
            set { LRLat = value; }
        }
        public double LowerRightLongitude
        {
            get { return LRLon; }
            set { LRLon = value;  Contains180Meridian = TestFor180Meridian(); }
        }

        /// <summary>
        /// True when ULLon &gt; LRLon, e.g. 170 and -170, meaning the box runs east from 170 across
        /// 180 to -170. Only the longitude setters and Copy recompute it, since it depends on
        /// longitude alone. It is also writable directly, which does not touch the corners.
        /// </summary>
        internal bool Contains180Meridian;

        public BoundingRectangleStructure()
        {
        }

        public BoundingRectangleStructure(double ullat, double ullon, double lrlat, double lrlon)
        {
            Copy(ullat, ullon, lrlat, lrlon);
        }

        public BoundingRectangleStructure(FixedRoutePoint point1, FixedRoutePoint point2)
        {
            Initialize(point1,point2);
        }
        public BoundingRectangleStructure(FixedRoutePoint point0, double widthOfBoundingSquare)
        {
            // 0.70710678 is 1/sqrt(2), so a width of 10 gives 7.0710678, the distance from the
            // center to each corner of the square.
            double halfDiagonalLength = widthOfBoundingSquare * 0.70710678; //division by 2 * square root 2

            // Bearings 315 and 135 reach the northwest and southeast corners, and Initialize then
            // sorts them into upper-left and lower-right.
            FixedRoutePoint point1 = point0.PointOnBearingFromThis(315.0, halfDiagonalLength);
            FixedRoutePoint point2 = point0.PointOnBearingFromThis(135.0, halfDiagonalLength);

            Initialize(point1, point2);
        }
        public BoundingRectangleStructure(double latitude, double longitude, double widthOfBoundingSquare)
        {
            double halfDiagonalLength = widthOfBoundingSquare * 0.70710678; //division by 2 * square root 2

            FixedRoutePoint point1 = FixedRoutePoint.PointOnBearing(latitude, longitude, 315.0, halfDiagonalLength);
            FixedRoutePoint point2 = FixedRoutePoint.PointOnBearing(latitude, longitude, 135.0, halfDiagonalLength);

            Initialize(point1, point2);
        }
        /// <summary>
        /// The larger latitude becomes upper and the smaller longitude becomes left, so ULLon never
        /// exceeds LRLon here and a box built this way never gets the 180 flag. For example, points
        /// at 170 and -170 give a box from -170 to 170 across most of the globe.
        /// </summary>
        public void Initialize(FixedRoutePoint point1, FixedRoutePoint point2)
        {
            if (point1.Latitude > point2.Latitude)
            {
                UpperLeftLatitude = point1.Latitude;
                LowerRightLatitude = point2.Latitude;

            }
            else
            {
                UpperLeftLatitude = point2.Latitude;
                LowerRightLatitude = point1.Latitude;
            }

            if (point1.Longitude < point2.Longitude)
            {
                UpperLeftLongitude = point1.Longitude;
                LowerRightLongitude = point2.Longitude;
            }
            else
            {
                UpperLeftLongitude = point2.Longitude;
                LowerRightLongitude = point1.Longitude;
            }
        }
        public BoundingRectangleStructure(BoundingRectangleStructure rect)
        {
            Copy(rect);
        }
        public void Copy(BoundingRectangleStructure rect)
        {
            // Reads through the properties but writes the fields, then recomputes the flag from
            // the copied corners rather than taking rect's flag.
            ULLat = rect.UpperLeftLatitude;
            ULLon = rect.UpperLeftLongitude;

            LRLat = rect.LowerRightLatitude;
            LRLon = rect.LowerRightLongitude;

            Contains180Meridian = TestFor180Meridian();
        }
        public void Copy(double ullat, double ullon, double lrlat, double lrlon)
        {
            ULLat = ullat;
            ULLon = ullon;

            LRLat = lrlat;
            LRLon = lrlon;

            Contains180Meridian = TestFor180Meridian();
        }
        public BoundingRectangleStructure Clone()
        {
            // The initializer runs the setters in order, and the longitude setters recompute the
            // flag. The flag is then copied explicitly, so the clone keeps the source's flag as it
            // stood.
            return new BoundingRectangleStructure()
            {
                UpperLeftLatitude = UpperLeftLatitude,
                UpperLeftLongitude = UpperLeftLongitude,
                LowerRightLatitude = LowerRightLatitude,
                LowerRightLongitude = LowerRightLongitude,
                Contains180Meridian = Contains180Meridian
            };
        }

        bool TestFor180Meridian()
        {
            if (ULLon > LRLon)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public bool Contains(double lat, double lon)
        {
            // Bounds are inclusive and assume ULLat >= LRLat. With the latitudes reversed, no
            // point passes.
            if (lat <= ULLat && lat >= LRLat)
            {
                // When crossing, a longitude is inside if it is at or east of the left edge or at
                // or west of the right edge. A box from 170 to -170 holds 175 and -175 but not 0.
                if (Contains180Meridian)
                {
                    //180 crossing case
                    if (lon >= ULLon || lon <= LRLon)
                    {
                        return true;
                    }
                }
                else
                {
                    //normal case
                    if (lon >= ULLon && lon <= LRLon)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public bool ContainsLatitude(double latitude)
        {
            if (latitude <= ULLat && latitude >= LRLat)
            {
                return true;
            }
            return false;
        }
        public bool ContainsLongitude(double longitude)
        {
            // Applies the same longitude rule as Contains, without any latitude test.
            if (Contains180Meridian)
            {
                //180 crossing case
                if (longitude >= ULLon || longitude <= LRLon)
                {
                    return true;
                }
            }
            else
            {
                //normal case
                if (longitude >= ULLon && longitude <= LRLon)
                {
                    return true;
                }
            }

            return false;
        }
        public bool Contains(FixedRoutePoint point)
        {
            return Contains(point.Latitude, point.Longitude);
        }

        /// <summary>
        /// Only the four corner points of rect are tested against this box, and rect's own flag is
        /// not read.
        /// </summary>
        public bool Contains(BoundingRectangleStructure rect)
        {
            if (!Contains(rect.UpperLeftLatitude, rect.UpperLeftLongitude)) { return false; }
            if (!Contains(rect.UpperLeftLatitude, rect.LowerRightLongitude)) { return false; }
            if (!Contains(rect.LowerRightLatitude, rect.UpperLeftLongitude)) { return false; }
            if (!Contains(rect.LowerRightLatitude, rect.LowerRightLongitude)) { return false; }
            return true;
        }
    }
}
