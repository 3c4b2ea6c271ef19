namespace RouteGeometry.SystemBase
{
    /// <summary>
    /// A stage item for a route. Stages are points of interest along the way, the description, etc.
    /// </summary>
    public sealed class Stage
    {
        private readonly string _name=string.Empty;
        private readonly string _rating=string.Empty;
        public int RelayLegsIndex { get; set; } = 0;
        public int Order { get; set; } = 0;
        public string Name { init { _name = value; } }
        public double LatitudeDeg { get; init; } 
        public double LongitudeDeg {get; init; }
        public string Rating { init { _rating = value; } }
        /// <summary>
        /// Order stays 0 unless the other constructor sets it.
        /// </summary>
        public Stage(string name, double latitude, double longitude,string rating="")
        {
            Name = name;
            LatitudeDeg = latitude;
            LongitudeDeg = longitude;
            Rating = rating;
        }
        public Stage(int order,string name, double latitude, double longitude, string rating="") : this(name, latitude, longitude,rating)
        {
            Order = order;
        }

    }
    /// <summary>
    /// Stages that are snapped to a route for progrress tracking
    /// </summary>
    public sealed class StageRouteInfo
    {
        readonly int _segmentIndex;
        readonly double _offsetMeters;

        /// <summary>
        /// The stage point being casted to a new point
        /// </summary>
        public Stage Stage {  get; init; }

        /// <summary>
        /// Index of the route segment containing the snapped stage
        /// </summary>
        public int SegmentIndex
        {
            init { _segmentIndex = value; }
        }

        /// <summary>
        /// Offset along the segment to where the stage was moved to
        /// </summary>
        public double OffsetMeters
        {
            init { _offsetMeters = value; }
        }

        /// <summary>
        /// Cumulative distance from route start to this stage
        /// </summary>
        public double RouteMeters { get; set; }
        /// <summary>
        /// Converts with 1609.344 m per international mile; 3218.688 m gives 2.0.
        /// </summary>
        public double StageLengthMiles { get => StageLengthMeters / 1609.344; }
        public double StageLengthMeters { get; set; }
    }

}
