namespace RouteGeometry.SystemBase
{
    /// <summary>
    /// Exists as 2 main entities: 
    /// 1. RoutePoint built using GPS points. 
    /// 2. RoutePoint buillt using a RouteSegment 
    /// Note that route building involves taking GPS points and converting them into RouteSegment projections
    /// </summary>
    public sealed class RoutePoint
    {
        readonly int _routeIndex;
        readonly double? _headingDegrees=null;
        public bool HasHeading => HeadingDeg.HasValue;
        public double LatitudeDeg { get; }
        public double LongitudeDeg { get; }
        public double X { get; }
        public double Y { get; }
        public double? HeadingDeg { get; }
        
        /// <summary>
        /// The headingDegrees argument becomes the public HeadingDeg; headingDeg is stored only in
        /// the private field.
        /// </summary>
        private RoutePoint(double lat,double lon,double x, double y, int routeIndex=-1,double? headingDegrees=null,double? headingDeg=null)
        {
            LatitudeDeg=lat;
            LongitudeDeg=lon;
            X=x;
            Y=y;
            _routeIndex=routeIndex;
            HeadingDeg=headingDegrees;
            
            _headingDegrees=headingDeg;
        }
        /// <summary>
        /// Route vertices keep their index in the polyline; GPS points use -1.
        /// </summary>
        public static RoutePoint FromRoute(double lat,double lng, int index, RouteProjection routeProjection)
        {
            routeProjection.Project(lat, lng, out double x,out double y);
            return new RoutePoint(lat, lng, x, y, index);
        }
        /// <summary>
        /// The heading passed here is the one that later direction checks read.
        /// </summary>
        public static RoutePoint FromGps(double lat, double lng, RouteProjection route, double? heading = null, double? headingDeg = null)
        {
            route.Project(lat, lng, out var x, out var y);
            return new RoutePoint(lat, lng, x, y,-1, heading, headingDeg);
        }
    }
}
