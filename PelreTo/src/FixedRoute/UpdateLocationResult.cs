namespace FixedRoute
{
  /// <summary>
  /// The result of matching one position against the route: the nearest route point, the segment
  /// index, the distances, and the status flags for on-route and off-route changes.
  /// </summary>
  public class UpdateLocationResult
  {
    /// <summary>
    /// Closest point on the route
    /// </summary>
    public FixedRoutePoint PointOnLine;
    /// <summary>
    /// The point on the route segment if any
    /// </summary>
    public FixedRoutePoint PointOnSegment;
    public int SegmentIndex;//which segment
    public double DistanceToLine;
    public double DistanceToSegment;
    public double DistanceToEndPoint;
    public double DistanceToStartPoint;
    public bool IsOffRoute;
    public bool GotOnRoute;
    public bool LocationChanged;
    /// <summary>
    /// True if this is the first update of the current fix
    /// </summary>
    public bool IsFirstUpdate;
    public bool DriveToHighlightedRoute;
    /// <summary>
    /// This is not used by ToString below, which writes its own comma-joined labels.
    /// </summary>
    public const string TOSTRING_DELIM=",";
    #region public overrides

    /// <summary>
    /// A human-readable log line. Its fields are labeled and it cannot be parsed back.
    /// </summary>
    public override string ToString()
    {
      System.Text.StringBuilder sb = new System.Text.StringBuilder(128);
      sb.Append(
        "Segment " + this.SegmentIndex.ToString() + ","+
        "Distance " + this.DistanceToSegment.ToString() + "," +
        "Off route " + this.IsOffRoute.ToString() + "," +
        "Got on route " + this.GotOnRoute.ToString() + "," +
        "Drive To Highlighted route " + this.DriveToHighlightedRoute.ToString()
        );
        
      return sb.ToString();
     
    }
    #endregion

  }
}
