/*
 * Holds a walking route as three lists: shape points, the segments between consecutive points, and
 * turns. It also matches GPS fixes against that route. Add_Segment builds the route, splitting any
 * leg of MaximumSegmentLengthInMeters or more into equal pieces, so segment i runs from shape
 * point i to shape point i+1. Matching scans segments from a start index and keeps those with an
 * end point in a bounding square and with distance and heading within limits. It then picks one
 * through a chain of ever looser filters. Distance and time queries project a fix onto its segment
 * and add whole segment lengths or stored seconds, while Save and Restore write and read the three
 * lists as sectioned text.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FixedRoute
{
 /// <summary>
 /// Class to define a 'fixed' walking route with associated properties of
 /// that route.
 /// </summary>
 public class FixedRouteFeaturesAndPoints
 {
  private const string WAYPOINT_DELIM_BEGIN = "<WAYPOINTS>";
  private const string WAYPOINT_DELIM_END = "</WAYPOINTS>";
  private const string TURN_DELIM = "<FIXEDROUTE_TURNS>";
  /// <summary>
  /// Restore switches sections only on lines equal to TURN_DELIM_BEGIN, SEGMENT_DELIM or
  /// SHAPE_POINT_DELIM, and these are the headers Save writes, so changing one of them changes the
  /// file format in both directions.
  /// </summary>
  private const string TURN_DELIM_BEGIN = "<FIXEDROUTE_TURNS>";
  private const string TURN_DELIM_END = "</FIXEDROUTE_TURNS>";
  private const string SEGMENT_DELIM = "<FIXEDROUTE_SEGMENTS>";
  private const string SHAPE_POINT_DELIM = "<FIXEDROUTE_SHAPE_POINTS>";

  /// <summary>
  /// Shape point i is the start of segment i and point i+1 is its end, so a chained route has one
  /// more shape point than segments. All three lists stay null until InitializeLists runs.
  /// </summary>
  private List<FixedRoutePoint> m_ShapePoints;
  private List<FixedRouteSegment> m_Segments;
  private List<FixedRouteTurn> m_Turns;
  /// <summary>
  /// Selects which list Restore adds data lines to. It starts at TURN, so data lines that appear
  /// before any header are read as turns.
  /// </summary>
  private enum FixedRouteRecordTypes { TURN,SEGMENT,SHAPEPOINT};

  /// <summary>
  /// GPS slack in meters added to the distance limit in both Get_NearbySegments variants, for
  /// example 30 + 5 = 35 m in the public one.
  /// </summary>
  public double EstimatedLocationError = 5;
  private double LocationError = 5;
  /// <summary>
  /// Legs this long or longer are split by CreateAndAddShorterSegments; shorter legs become one
  /// segment.
  /// </summary>
  private double m_MaximumSegmentLengthInMeters = 200;
  /// <summary>
  /// Added to EstimatedLocationError to form the distance cutoff in the private Get_NearbySegments,
  /// which is 55 m with the defaults.
  /// </summary>
  private double m_NearbyDistanceInMeters = 50;
  private double m_BoundingSquareWidthInMeters = 600;
  internal double MaximumSegmentLengthInMeters { get { return m_MaximumSegmentLengthInMeters; } set { m_MaximumSegmentLengthInMeters = value; } }
  internal double NearbyDistanceInMeters { get { return m_NearbyDistanceInMeters; } set { m_NearbyDistanceInMeters = value; } }
  internal double BoundingSquareWidthInMeters
  {
   get { return m_BoundingSquareWidthInMeters; }
   set
   {
    // Clamps the width to 600–1600 m: setting 400 stores 600 and setting 2000 stores 1600.
    if (value < 600)
     value = 600;
    if (value > 1600)
     value = 1600;
    m_BoundingSquareWidthInMeters = value;
   }
  }
  /// <summary>
  /// Heading-difference cut points for the buckets of the private Get_NearbySegments: above 45 is
  /// large, above 22 up to 45 is medium, and 22 or less is small.
  /// </summary>
  private double VarianceAngleLarge = 45;
  private double VarianceAngleMedium = 22;

  /// <summary>
  /// Set only by InitializeLists. Add_Segment_Internal, Add_Segment and Restore check it to create
  /// the lists lazily, and the trim and clear methods do nothing while it is false.
  /// </summary>
  public bool Initialized;

  /// <summary>
  /// Leaves the lists null. Call InitializeLists, Restore or an Add_Segment overload before any
  /// query.
  /// </summary>
  public FixedRouteFeaturesAndPoints ()
  {
  }

  public FixedRouteFeaturesAndPoints (int capacity,int turnCapacity)
  {
   InitializeLists(capacity,turnCapacity);
  }

  #region Lists and List Maintenance
  /// <summary>
  /// The setters are private, so only InitializeLists replaces the lists, but callers can still
  /// change their contents through these getters.
  /// </summary>
  public List<FixedRoutePoint> ShapePoints
  {
   get { return m_ShapePoints; }
   private set { m_ShapePoints = value; }
  }

  public List<FixedRouteSegment> Segments
  {
   get { return m_Segments; }
   private set { m_Segments = value; }
  }

  public List<FixedRouteTurn> Turns
  {
   get { return m_Turns; }
   private set { m_Turns = value; }
  }
  #endregion

  #region Access Methods
  #region Get And Set A Particular Element Of A List
  /// <summary>
  /// An out-of-range index gives a new default point rather than an exception. Both bounds are
  /// tested with the non-short-circuit &amp;.
  /// </summary>
  internal FixedRoutePoint Get_ShapePoint(int index)
  {
   FixedRoutePoint r = new FixedRoutePoint();
   if ((index >= 0) & (index < ShapePoints.Count))
    r = ShapePoints[index];
   return r;
  }

  /// <summary>
  /// Only replaces an existing point and never grows the list. For an index outside the list it
  /// changes nothing and returns false.
  /// </summary>
  internal bool Set_ShapePoint(int index,FixedRoutePoint point)
  {
   bool r = false;
   if ((index >= 0) & (index < ShapePoints.Count))
   {
    r = true;
    ShapePoints[index] = point;
   }
   return r;
  }

  /// <summary>
  /// Unlike the other getters, this clamps the index into range: -3 reads segment 0, and an index
  /// past the end reads the last segment. A new default segment is returned only when the list is
  /// null.
  /// </summary>
  internal FixedRouteSegment Get_Segment(int index)
  {
   FixedRouteSegment r = null;
   if (Segments != null)
   {
    if (index < 0)
     index = 0;
    if (index >= Segments.Count)
     index = Segments.Count - 1;
    r = Segments[index];
   }
   else
    r = new FixedRouteSegment();
   return r;
  }

  internal bool Set_Segment(int index,FixedRouteSegment segment)
  {
   bool r = false;
   if ((index >= 0) & (index < Segments.Count))
   {
    r = true;
    Segments[index] = segment;
   }
   return r;
  }

  /// <summary>
  /// An out-of-range turn index gives a new default turn. This happens, for example, with a
  /// segment's TurnListIndex when no turn was ever added at that position.
  /// </summary>
  internal FixedRouteTurn Get_Turn(int index)
  {
   FixedRouteTurn r = new FixedRouteTurn();
   if ((index >= 0) & (index < Turns.Count))
    r = Turns[index];
   return r;
  }

  internal bool Set_Turn(int index, FixedRouteTurn turn)
  {
   bool r = false;
   if ((index >= 0) & (index < Turns.Count))
   {
    r = true;
    Turns[index] = turn;
   }
   return r;

  }
  #endregion
  #endregion

  #region Segment Management - Add Route Segment
  /// <summary>
  /// Appends one segment and its end shape point. On an empty route both points are stored;
  /// otherwise only frpe is added, so frps is expected to equal the last shape point to keep
  /// segment i on points i and i+1.
  /// </summary>
  private void Add_Segment_Internal(FixedRoutePoint frps,FixedRoutePoint frpe,FixedRouteSegment frs)
  {
   if (!Initialized)
    InitializeLists(1000,200);


   int nTurnIndex = Turns.Count;
   FixedRouteSegment ms = new FixedRouteSegment();

   if (ShapePoints.Count == 0)
   {
    ShapePoints.Add(frps);
    ShapePoints.Add(frpe);
   }
   else
    ShapePoints.Add(frpe);

   // Length, heading, time and turn index are set on the clone, not on frs. This matters because
   // CreateAndAddShorterSegments passes the same template for several pieces.
   ms = frs.Clone();
   ms.LengthInMeters = frps.DistanceToInMeters(frpe.Latitude,frpe.Longitude);
   ms.Heading = frps.BearingFromThisTo(frpe);
   // Travel time in seconds, for example 0.5 mi at 3 mph gives SECONDS_PER_HOUR × 0.5 / 3, one
   // sixth of an hour. A zero SpeedMph makes it infinite, or NaN for a zero length, under double
   // division.
   ms.Seconds = Constants.SECONDS_PER_HOUR * (ms.LengthInMiles / ms.SpeedMph);
   // Records Turns.Count at the moment of adding, which is the index the next appended turn will
   // take. The turn queries follow it to find the turn this segment leads to.
   ms.TurnListIndex = nTurnIndex;
   Segments.Add(ms);
  }

  /// <summary>
  /// Extends the route from its last shape point to endPoint. The first call on an empty route only
  /// stores the point, so two calls are needed before any segment exists.
  /// </summary>
  internal void Add_Segment(FixedRoutePoint endPoint,FixedRouteSegment segment)
  {
   if (!Initialized)
    InitializeLists(1000,200);

   int nLastPoint = ShapePoints.Count - 1;

   // With no points yet, the end point is stored as the route's first shape point and no segment
   // is made. The following call then creates the first segment.
   if (nLastPoint >= 0)
   {
    FixedRoutePoint rrPrevEndPoint = ShapePoints[nLastPoint];
    double dDistance = rrPrevEndPoint.DistanceToInMeters(endPoint.Latitude,endPoint.Longitude);
    // The test is a strict less-than, so a leg exactly MaximumSegmentLengthInMeters long is split,
    // into two pieces with the 200 m default.
    if (dDistance < MaximumSegmentLengthInMeters)
    {
     Add_Segment_Internal(rrPrevEndPoint,endPoint,segment);
    }
    else
    {
     CreateAndAddShorterSegments(rrPrevEndPoint,endPoint,segment,dDistance,MaximumSegmentLengthInMeters);
    }
   }
   else
   {
    ShapePoints.Add(endPoint);
   }
  }

  /// <summary>
  /// Lists are created lazily inside Add_Segment_Internal. If the route already has points only
  /// endPoint is appended, so startPoint should be the current last shape point.
  /// </summary>
  internal void Add_Segment(FixedRoutePoint startPoint,FixedRoutePoint endPoint,FixedRouteSegment segment)
  {
   double dDistance = startPoint.DistanceToInMeters(endPoint.Latitude,endPoint.Longitude);
   if (dDistance < MaximumSegmentLengthInMeters)
   {
    Add_Segment_Internal(startPoint,endPoint,segment);
   }
   else
   {
    CreateAndAddShorterSegments(startPoint,endPoint,segment,dDistance,MaximumSegmentLengthInMeters);
   }
  }

  /// <summary>
  /// Adds the leg exactly as the three-argument overload does.
  /// </summary>
  internal void Add_Segment(FixedRoutePoint startPoint, FixedRoutePoint endPoint,FixedRouteSegment segment,FixedRouteTurn turnParams)
  {
   double dDistance = startPoint.DistanceToInMeters(endPoint.Latitude,endPoint.Longitude);
   if (dDistance < MaximumSegmentLengthInMeters)
   {
    Add_Segment_Internal(startPoint,endPoint,segment);
   }
   else
   {
    CreateAndAddShorterSegments(startPoint,endPoint,segment,dDistance,MaximumSegmentLengthInMeters);
   }
  }

  /// <summary>
  /// Splits a long leg into nSegments equal pieces along the start-to-end bearing. Example: 450 m
  /// with a 200 m limit gives floor(2.25) + 1 = 3 pieces of 150 m. The first two use a copy with
  /// IsTurnPoint false, and the last runs to the exact endPoint with the original segment, so any
  /// turn flag lands only on the final piece.
  /// </summary>
  private void CreateAndAddShorterSegments(FixedRoutePoint startPoint,FixedRoutePoint endPoint,FixedRouteSegment segment,double segmentLength,double maxSegmentLengthInMeters)
  {
   double dLength = segmentLength;
   int nSegments = 0;
   double dSegments = 0;
   FixedRoutePoint startPt = new FixedRoutePoint();
   FixedRoutePoint endPt = new FixedRoutePoint();
   double dBearing = 0;
   FixedRouteSegment addSegment = segment.Clone();
   addSegment.IsTurnPoint = false;

   // Callers pass only legs at least as long as the limit, so nSegments is at least 2. The loop
   // therefore runs at least once, which is what gives endPt a projected value before the last
   // call.
   dSegments = Math.Floor(segmentLength / maxSegmentLengthInMeters) + 1;
   nSegments = Convert.ToInt32(dSegments);
   dSegments = Convert.ToDouble(nSegments);
   dLength = dLength / dSegments;
   dBearing = startPoint.BearingFromThisTo(endPoint);

   startPt = startPoint.Clone();
   for (int i = 1;i <= nSegments - 1;i++)
   {
    // Each intermediate point is projected from the previous one by the same bearing and length.
    // Add_Segment_Internal recomputes each piece's length from its actual points.
    endPt = startPt.PointOnBearingFromThis(dBearing,dLength);
    Add_Segment_Internal(startPt,endPt,addSegment);
    startPt = endPt;
   }
   Add_Segment_Internal(endPt,endPoint,segment);
  }
  #endregion

  #region Tests For Matching
  /// <summary>
  /// Matches the current fix to a segment at or after firstSegmentIndex. Candidates come from
  /// Get_NearbySegments with 45° and 30 m limits, and each is given a route distance from the
  /// previous fix. The strict 15°/7 m test runs first, then a chain of looser filters. dBound2 caps
  /// that route distance at twice the straight distance between the fixes: fixes 20 m apart allow
  /// up to 40 m.
  /// </summary>
  public NearbySegmentResult FindSegmentMatch(FixedRoutePoint previousPoint,FixedRoutePoint currentPoint,double bearing,int firstSegmentIndex)
  {
   NearbySegmentResult result = new NearbySegmentResult();
   int nLastSegment = Segments.Count;
   int nFirstSegment = firstSegmentIndex;
   int nMatchedSegment = -1;
   int nSegment = -1;
   double dPreviousDistance = 0;
   double dDistance = previousPoint.DistanceToInMeters(currentPoint);
   double dAngleBound = 0;
   bool bIsBetween = false;
   double dBound = 0;
   double dBound2 = dDistance * 2;
   if (nFirstSegment < 0)
    nFirstSegment = 0;
   if (nFirstSegment > (nLastSegment - 1))
    nFirstSegment = nLastSegment - 1;


   // Based on the current point and the current 'bearing', returns a list of Segments, sorted by 'segment order index'.
   //  'segment order index' number is the index of a particular route segment within the complete host collection of route segments.
   List<NearbySegmentResult> multipleSegments = Get_NearbySegments(currentPoint.Latitude,currentPoint.Longitude,bearing,45,30,nFirstSegment);
   NearbySegmentResult nrSeg = new NearbySegmentResult();
   FixedRoutePoint currShapePoint = new FixedRoutePoint();
   // The previous fix is projected onto the segment it was matched to. adjDistance is what remains
   // of that segment from the projection to its end.
   FixedRoutePoint prevShapePoint = Get_NearestPointOnSegment(previousPoint.Latitude,previousPoint.Longitude,nFirstSegment);
   double adjDistance = Get_DistanceToSegmentEndPointInMeters(prevShapePoint.Latitude,prevShapePoint.Longitude,nFirstSegment);

   // determines 'DistanceTravelled', which is distance between the two points along the route where the routes are on the nearby
   //  segment. Also inserts this value into the nearby segment's properties.
   //  End value is this point's distance travelled along its segment + the distance travelled for each segment between where we
   //  last were to where we are now.
   multipleSegments.Sort(new NearbySegment_SortBySegmentIndex());
   // DistanceTravelled is measured along the route from the previous fix's projection on
   // nFirstSegment to the current fix's projection on each candidate segment. This measure
   // only makes sense for candidates at or after nFirstSegment.
   for (int j = 0; j <= (multipleSegments.Count - 1); j++)
   {
    nrSeg = multipleSegments[j];
    nSegment = nrSeg.SegmentIndex;
    currShapePoint = Get_NearestPointOnSegment(currentPoint.Latitude,currentPoint.Longitude,nSegment);

    // Same segment as before: the travel is just the distance between the two projections.
    if (nSegment == nFirstSegment)
    {
     dPreviousDistance = currShapePoint.DistanceToInMeters(prevShapePoint);
    }
    else if (nSegment == (nFirstSegment + 1))
    {
     // Next segment: the rest of the previous segment plus the way into this one from its start.
     dPreviousDistance = adjDistance;
     dPreviousDistance += currShapePoint.DistanceToInMeters(Get_SegmentStartPoint(nSegment));
    }
    else
    {
     // Further ahead: every whole segment in between is added as well. Example: first segment 3
     // and candidate 6 give adjDistance + lengths of 4 and 5 + the distance from the start of 6 to
     // the projection.
     dPreviousDistance = adjDistance;
     dPreviousDistance += currShapePoint.DistanceToInMeters(Get_SegmentStartPoint(nSegment));
     for (int k = (nFirstSegment + 1); k <= (nSegment - 1); k++)
     {
      dPreviousDistance += Get_Segment(k).LengthInMeters;
     }
    }
    // Stored back at position j so that the later filters see the computed travel distance.
    nrSeg.DistanceTravelled = dPreviousDistance;
    multipleSegments[j] = nrSeg;
   }

   // Re-sort by segment index and look for the segment the 'currentPoint' value is on.
   multipleSegments.Sort(new NearbySegment_SortBySegmentIndex());
   nMatchedSegment = -1;
   result = Get_IsOnRouteSegment_FromNearbySegmentResult(multipleSegments);
   // IsResultGood is true for a strict match and for the bounded fallbacks, and false for the
   // unbounded fallbacks.
   result.IsResultGood = result.IsIndexValid;
   if (result.IsIndexValid)
    nMatchedSegment = result.SegmentIndex;
   // The fallback chain runs only when the strict test found no segment.
   if (nMatchedSegment < 0)
   {
    // First fallback keeps candidates lying between their end points, with heading under 30°,
    // boundary distance under 30 m and travel between 0 and dBound2. The one nearest its road
    // boundary wins.
    dAngleBound = 30;
    bIsBetween = true;
    result = NearbySegmentResult_FilterValue(multipleSegments,nFirstSegment,dBound,dBound2,dAngleBound,30,bIsBetween);
    result.IsResultGood = true;

    if (!result.IsIndexValid)
    {
     // Second fallback: the same test with the heading limit raised to 45°.
     dAngleBound = 45;
     bIsBetween = true;
     result = NearbySegmentResult_FilterValue(multipleSegments,nFirstSegment,dBound,dBound2,dAngleBound,30,bIsBetween);
     result.IsResultGood = true;

     if (!result.IsIndexValid)
     {
      // Third fallback: drops the between-end-points requirement and goes back to 30°.
      dAngleBound = 30;
      bIsBetween = false;
      result = NearbySegmentResult_FilterValue(multipleSegments,nFirstSegment,dBound,dBound2,dAngleBound,30,bIsBetween);
      result.IsResultGood = true;

      if (!result.IsIndexValid)
      {
       // Fourth fallback: any position, heading under 45°.
       dAngleBound = 45;
       bIsBetween = false;
       result = NearbySegmentResult_FilterValue(multipleSegments,nFirstSegment,dBound,dBound2,dAngleBound,30,bIsBetween);
       result.IsResultGood = true;

       if (!result.IsIndexValid)
       {
        // With no travel or boundary limit, and 90° above the 45° used to gather the candidates,
        // any candidate qualifies here. The one nearest its road boundary is taken, and the result
        // is marked not good.
        dAngleBound = 90;
        bIsBetween = false;
        dBound = 0;
        dBound2 = double.MaxValue;
        double dBound4 = double.MaxValue;
        result = NearbySegmentResult_FilterValue(multipleSegments,nFirstSegment,dBound,dBound2,dAngleBound,dBound4,bIsBetween);
        result.IsResultGood = false;
        if (!result.IsIndexValid)
        {
         // If even that finds nothing, the search is repeated from segment 0 with 90° and an
         // unlimited distance, so the fix can match an earlier part of the route. When
         // nFirstSegment is already 0, the empty result from the previous pass is returned
         // instead.
         if (nFirstSegment > 0)
         {
          nFirstSegment = 0;
          multipleSegments = Get_NearbySegments(currentPoint.Latitude,currentPoint.Longitude,bearing,dAngleBound,dBound4,nFirstSegment);
          result = NearbySegmentResult_FilterValue(multipleSegments,nFirstSegment,dBound,dBound2,dAngleBound,dBound4,bIsBetween);
          result.IsResultGood = false;
         }
        }
       }
      }
     }
    }
   }

   return result;
  }

  /// <summary>
  /// Lists segments from firstSegmentIndex on that meet three tests: a start or end point inside a
  /// square around the fix, a boundary distance under distanceInMeters + EstimatedLocationError,
  /// and a heading within variance of bearing. A segment with neither end point in the square is
  /// skipped even if it passes close by. Results come back nearest first.
  /// </summary>
  public List<NearbySegmentResult> Get_NearbySegments(double latitude,double longitude,double bearing,double variance,double distanceInMeters,int firstSegmentIndex)
  {
   List<NearbySegmentResult> results = new List<NearbySegmentResult>(20);

   double dDistGpsCalcError = EstimatedLocationError;
   double distanceFinal = distanceInMeters + dDistGpsCalcError;
   double nRectWidth = distanceInMeters;
   // The square is never narrower than 600 m, so passing 30 still searches a 600 m square.
   if (nRectWidth < 600)
    nRectWidth = 600;
   BoundingRectangleStructure brect = new BoundingRectangleStructure(latitude,longitude,nRectWidth);
   bool bStartContains = false;
   bool bEndContains = false;
   double dDistance,dBearing;
   BetweenEndPointsResult nBetweenEnds = new BetweenEndPointsResult();
   FixedRouteSegment mr = new FixedRouteSegment();
   NearbySegmentResult nr = new NearbySegmentResult();

   int nLastSegment = Segments.Count;
   int nFirstSegment = firstSegmentIndex;
   if (nFirstSegment < 0)
    nFirstSegment = 0;
   if (nFirstSegment > (nLastSegment - 1))
    nFirstSegment = nLastSegment - 1;

   for (int i = nFirstSegment; i <= Segments.Count - 1; i++)
   {
    mr = Segments[i];
    bStartContains = brect.Contains(Get_SegmentStartPoint(i));
    bEndContains = brect.Contains(Get_SegmentEndPoint(i));
    if ((bStartContains) | (bEndContains))
    {
     nBetweenEnds = IsBetweenSegmentEndPoints(latitude,longitude,i);
     dDistance = Get_DistanceToSegmentBoundaryInMeters(latitude,longitude,i,nBetweenEnds);
     if (dDistance < distanceFinal)
     {
      dBearing = GetAngleVariance(mr.Heading,bearing);
      if (dBearing <= variance)
      {
       nr = new NearbySegmentResult(i,dBearing,dDistance,nBetweenEnds.IsBetween,nBetweenEnds.NearEndPoint,true,true);
       // A first estimate of route distance: the whole segments strictly between firstSegmentIndex
       // and i, plus the straight distance from segment i's start to the fix. For i equal to
       // firstSegmentIndex or the one after it, the sum range is empty and gives 0.
       // FindSegmentMatch overwrites this value.
       nr.DistanceTravelled = Get_SumOfSegmentLengthsInMeters(firstSegmentIndex + 1,i - 1) + Get_DistanceToSegmentStartPointInMeters(latitude,longitude,i);
       results.Add(nr);
      }
     }
    }
   }
   if (results.Count > 0)
   {
    results.Sort(new NearbySegment_SortByDistance());
   }
   return results;
  }

  /// <summary>
  /// Walks forward from startSegmentIndex until a segment matches with the fix between its end
  /// points, or until the lengths of the segments already checked reach distanceTravelled. A
  /// segment matches at 15° heading and 7 m boundary distance; a between match ends the walk, and
  /// otherwise the closest non-between match is kept. With distanceTravelled of 0 or less nothing
  /// is checked and an invalid result is returned.
  /// </summary>
  public NearbySegmentResult Get_IsOnRouteSegment_FromWalkingRoute(FixedRoutePoint frPoint,double heading,int startSegmentIndex,double distanceTravelled)
  {
   NearbySegmentResult nr = new NearbySegmentResult();
   nr.IsIndexValid = false;
   nr.IsBetween = false;
   nr.NearEndPoint = false;
   nr.IsResultGood = false;
   double currentDistance = 0;
   double minDistance = double.MaxValue;
   bool isFound = false;
   double lat = frPoint.Latitude;
   double lon = frPoint.Longitude;
   FixedRouteSegment routeSegment = new FixedRouteSegment();
   BetweenEndPointsResult betweenResult = new BetweenEndPointsResult();
   double variance = 0;
   double d2r = 0;
   int nLastSegment = Segments.Count;
   int nFirstSegment = startSegmentIndex;
   if (nFirstSegment < 0)
    nFirstSegment = 0;
   if (nFirstSegment > (nLastSegment - 1))
    nFirstSegment = nLastSegment - 1;
   for (int i = nFirstSegment;((!isFound) && (currentDistance < distanceTravelled)) && i < nLastSegment;i++)
   {
    routeSegment = Segments[i];
    betweenResult = IsBetweenSegmentEndPoints(lat,lon,i);
    d2r = Get_DistanceToSegmentBoundaryInMeters(lat,lon,i,betweenResult);
    variance = GetAngleVariance(routeSegment.Heading,heading);
    if ((variance <= 15) & (d2r <= 7))
    {
     nr.IsIndexValid = true;
     nr.IsResultGood = true;
     if (betweenResult.IsBetween)
     {
      nr.SegmentIndex = i;
      nr.IsBetween = betweenResult.IsBetween;
      nr.NearEndPoint = betweenResult.NearEndPoint;
      nr.DistanceToRoadBoundary = d2r;
      nr.AngleVariance = variance;
      isFound = true;
     }
     else
     {
      if (d2r < minDistance)
      {
       minDistance = d2r;
       nr.SegmentIndex = i;
       nr.IsBetween = betweenResult.IsBetween;
       nr.NearEndPoint = betweenResult.NearEndPoint;
       nr.DistanceToRoadBoundary = d2r;
       nr.AngleVariance = variance;
      }
     }
    }
    // The length is added after the test, so the segment whose length first reaches
    // distanceTravelled is still checked. Example: segments of 50 m each and distanceTravelled 80
    // check segments 0 and 1 only.
    currentDistance += routeSegment.LengthInMeters;
   }
   return nr;
  }

  /// <summary>
  /// Applies the strict 15°/7 m test to a prepared list, first sorting it by segment index in
  /// place. The first qualifying segment whose fix lies between its end points wins; failing that,
  /// the qualifying one nearest its road boundary. With no qualifier the result has IsIndexValid
  /// false; a chosen entry keeps the flags it was created with.
  /// </summary>
  public NearbySegmentResult Get_IsOnRouteSegment_FromNearbySegmentResult(List<NearbySegmentResult> results)
  {
   NearbySegmentResult nr = new NearbySegmentResult();
   nr.IsIndexValid = false;
   double minDistance = double.MaxValue;
   NearbySegmentResult r = new NearbySegmentResult();

   results.Sort(new NearbySegment_SortBySegmentIndex());

   for (int i = 0;i <= results.Count - 1;i++)
   {
    r = results[i];
    if ((r.AngleVariance <= 15) & (r.DistanceToRoadBoundary <= 7))
    {
     if (r.IsBetween)
     {
      nr = r;
      break;
     }
     else
     {
      if (r.DistanceToRoadBoundary < minDistance)
      {
       minDistance = r.DistanceToRoadBoundary;
       nr = r;
      }
     }
    }
   }

   return nr;
  }

  /// <summary>
  /// Gathers candidates with 15° and 7 m limits and chooses as
  /// Get_IsOnRouteSegment_FromNearbySegmentResult does, but marks the chosen result valid and good
  /// explicitly. The gather allows 7 m + EstimatedLocationError, so the 7 m test here is the
  /// tighter one.
  /// </summary>
  public NearbySegmentResult Get_IsOnRouteSegment_FromBoundingRectangle(double dlat,double dlon,double bearing,int firstSegmentIndex)
  {
   NearbySegmentResult nr = new NearbySegmentResult();
   nr.IsIndexValid = false;
   nr.IsResultGood = false;
   double minDistance = double.MaxValue;
   NearbySegmentResult r = new NearbySegmentResult();

   List<NearbySegmentResult> results = Get_NearbySegments(dlat,dlon,bearing,15,7,firstSegmentIndex);
   results.Sort(new NearbySegment_SortBySegmentIndex());

   for (int i = 0;i <= results.Count - 1;i++)
   {
    r = results[i];
    if ((r.AngleVariance <= 15) & (r.DistanceToRoadBoundary <= 7))
    {
     if (r.IsBetween)
     {
      nr = r;
      nr.IsIndexValid = true;
      nr.IsResultGood = true;
      break;
     }
     else
     {
      if (r.DistanceToRoadBoundary < minDistance)
      {
       minDistance = r.DistanceToRoadBoundary;
       nr = r;
       nr.IsIndexValid = true;
       nr.IsResultGood = true;
      }
     }
    }
   }
   return nr;
  }

  /// <summary>
  /// Returns the candidate with the smallest road-boundary distance among those that pass every
  /// test, or a new default result if none does. The heading and boundary limits are strict,
  /// DistanceTravelled must lie in the inclusive range, and when isBetween is set the fix must lie
  /// between the end points.
  /// </summary>
  private NearbySegmentResult NearbySegmentResult_FilterValue(List<NearbySegmentResult> segments,int previousSegment,double minTravelDistance,double maxTravelDistance,double angleVariance,double distanceToRoadBoundary,bool isBetween)
  {
   NearbySegmentResult r = new NearbySegmentResult();
   double minimumDistance = double.MaxValue;
   NearbySegmentResult result = new NearbySegmentResult();
   for (int i = 0;i <= segments.Count - 1;i++)
   {
    result = segments[i];
    if ((!isBetween) | ((isBetween) & (result.IsBetween)))
    {
     if (result.AngleVariance < angleVariance & result.DistanceToRoadBoundary < distanceToRoadBoundary &
      minTravelDistance <= result.DistanceTravelled & result.DistanceTravelled <= maxTravelDistance)
     {
      if (result.DistanceToRoadBoundary < minimumDistance)
      {
       minimumDistance = result.DistanceToRoadBoundary;
       r = result;
      }
     }
    }
   }
   return r;
  }

  /// <summary>
  /// Applies the same tests as the value filter but returns every qualifying candidate, in input
  /// order.
  /// </summary>
  private List<NearbySegmentResult> NearbySegmentResult_FilterList(List<NearbySegmentResult> segments,int previousSegment,double minTravelDistance,double maxTravelDistance,double angleVariance,double distanceToRoadBoundary,bool isBetween)
  {
   List<NearbySegmentResult> results = new List<NearbySegmentResult>(segments.Count);
   NearbySegmentResult result = new NearbySegmentResult();
   for (int i = 0;i <= segments.Count - 1;i++)
   {
    result = segments[i];
    if ((!isBetween) | ((isBetween) & (result.IsBetween)))
    {
     if (result.AngleVariance < angleVariance & result.DistanceToRoadBoundary < distanceToRoadBoundary &
      minTravelDistance <= result.DistanceTravelled & result.DistanceTravelled <= maxTravelDistance)
     {
      results.Add(result);
     }
    }
   }
   return results;
  }

  public NearbySegmentResult FindFirstSegmentMatch(FixedRoutePoint currentPoint,double bearing)
  {
   return FindFirstSegmentMatch(currentPoint.Latitude,currentPoint.Longitude,bearing);
  }
  /// <summary>
  /// Matches a fix with no previous position, searching from segment 0 with the same 45°/30 m
  /// candidates and strict test as FindSegmentMatch. The fallbacks have no travel-distance limit,
  /// and there is no 90° pass or restart. IsResultGood ends equal to IsIndexValid.
  /// </summary>
  public NearbySegmentResult FindFirstSegmentMatch(double latitude,double longitude,double bearing)
  {
   NearbySegmentResult nr = new NearbySegmentResult();
   nr.IsResultGood = true;
   double dBound = 0;
   bool bIsBetween = false;

   List<NearbySegmentResult> multipleSegments = Get_NearbySegments(latitude,longitude,bearing,45,30,0);
   multipleSegments.Sort(new NearbySegment_SortByAngleVariance());
   nr = Get_IsOnRouteSegment_FromNearbySegmentResult(multipleSegments);
   if (!nr.IsIndexValid)
   {
    // Fallback order: between end points under 30°, then under 45°, then any position under 30°,
    // then under 45°. The boundary distance must always be under 30 m.
    dBound = 30;
    bIsBetween = true;
    nr = NearbySegmentResult_FilterValue(multipleSegments,dBound,30,bIsBetween);
    if (!nr.IsIndexValid)
    {
     dBound = 45;
     bIsBetween = true;
     nr = NearbySegmentResult_FilterValue(multipleSegments,dBound,30,bIsBetween);
     if (!nr.IsIndexValid)
     {
      dBound = 30;
      bIsBetween = false;
      nr = NearbySegmentResult_FilterValue(multipleSegments,dBound,30,bIsBetween);
      if (!nr.IsIndexValid)
      {
       dBound = 45;
       bIsBetween = false;
       nr = NearbySegmentResult_FilterValue(multipleSegments,dBound,30,bIsBetween);
      }
     }
    }
   }

   if (nr.IsIndexValid)
    nr.IsResultGood = true;
   else
    nr.IsResultGood = false;

   return nr;
  }

  /// <summary>
  /// A variant without travel limits. It starts from a result explicitly marked invalid, so the
  /// callers' IsIndexValid checks see a miss.
  /// </summary>
  private NearbySegmentResult NearbySegmentResult_FilterValue(List<NearbySegmentResult> segments,double angleVariance,double distanceToRoadBoundary,bool isBetween)
  {
   NearbySegmentResult r = new NearbySegmentResult();
   r.IsIndexValid = false;
   double minimumDistance = double.MaxValue;
   NearbySegmentResult result = new NearbySegmentResult();
   for (int i = 0;i <= segments.Count - 1;i++)
   {
    result = segments[i];
    if ((!isBetween) | ((isBetween) & (result.IsBetween)))
    {
     if (result.AngleVariance < angleVariance & result.DistanceToRoadBoundary < distanceToRoadBoundary)
     {
      if (result.DistanceToRoadBoundary < minimumDistance)
      {
       minimumDistance = result.DistanceToRoadBoundary;
       r = result;
      }
     }
    }
   }
   return r;
  }

  private List<NearbySegmentResult> NearbySegmentResult_FilterList(List<NearbySegmentResult> segments,double angleVariance,double distanceToRoadBoundary,bool isBetween)
  {
   List<NearbySegmentResult> results = new List<NearbySegmentResult>(segments.Count);
   NearbySegmentResult result = new NearbySegmentResult();
   for (int i = 0;i <= segments.Count - 1;i++)
   {
    result = segments[i];
    if ((!isBetween) | ((isBetween) & (result.IsBetween)))
    {
     if (result.AngleVariance < angleVariance & result.DistanceToRoadBoundary < distanceToRoadBoundary)
     {
      results.Add(result);
     }
    }
   }
   return results;
  }
  #endregion

  #region Timing And Distance Information
  /// <summary>
  /// Route length in miles, summed from the stored segment lengths.
  /// </summary>
  public double Get_LengthOfRoute()
  {
   double r = 0;
   for (int i = 0;i <= Segments.Count - 1;i++)
   {
    r += Segments[i].LengthInMiles;
   }
   return r;
  }

  /// <summary>
  /// Sum of each segment's stored Seconds, fixed when the segment was added or restored.
  /// </summary>
  public double Get_SecondsOfRoute()
  {
   double r = 0;
   for (int i = 0;i <= Segments.Count - 1;i++)
   {
    r += Segments[i].Seconds;
   }
   return r;
  }

  /// <summary>
  /// Segment i starts at shape point i and ends at shape point i+1. There is no bounds check, so an
  /// out-of-range index throws from the list indexer.
  /// </summary>
  public FixedRoutePoint Get_SegmentStartPoint(int segmentIndex)
  {
   return ShapePoints[segmentIndex];
  }

  public FixedRoutePoint Get_SegmentEndPoint(int segmentIndex)
  {
   return ShapePoints[segmentIndex + 1];
  }

  public double Get_DistanceToTurnInMeters(FixedRoutePoint point,int segmentIndex)
  {
   return Get_DistanceToTurnInMeters(point.Latitude,point.Longitude,segmentIndex);
  }

  /// <summary>
  /// Meters from the fix to the turn its segment leads to: what remains of this segment past the
  /// fix's projection, plus every later segment through the turn's segment. Example: a fix on
  /// segment 2 with the turn on segment 4 gives the remainder of 2 + length of 3 + length of 4.
  /// When the turn's segment is not after segmentIndex, only the remainder counts.
  /// </summary>
  public double Get_DistanceToTurnInMeters(double latitude,double longitude,int segmentIndex)
  {
   double r = 0;
   int nTurnIndex = Get_Segment(segmentIndex).TurnListIndex;
   int nTurnSegment = Get_Turn(nTurnIndex).SegmentIndex;

   // within segment index so add segment distance to beginning of next segment
   r = Get_DistanceFromNearestPointOnLineToEndpointInMeters(latitude,longitude,segmentIndex);

   // Add all segments between this point and the turn
   if (nTurnSegment > segmentIndex)
   {
    for (int i = segmentIndex + 1;i <= nTurnSegment;i++)
    {
     r += Segments[i].LengthInMeters;
    }
   }

   return r;
  }

  /// <summary>
  /// Miles between two turns given in either order, summing whole segments from the first turn's
  /// segment through the last turn's segment, both inclusive. A negative first index counts from
  /// the route start, and a last index past the end uses the final turn. Equal turns, or turns on
  /// the same segment, give 0.
  /// </summary>
  public double Get_DistanceFromTurnToTurn(int firstTurnIndex,int lastTurnIndex)
  {
   double r = 0;
   if (firstTurnIndex != lastTurnIndex)
   {
    int nStartSegment = 0;
    int nEndSegment = 0;
    if (firstTurnIndex > lastTurnIndex)
    {
     int nTemp = firstTurnIndex;
     firstTurnIndex = lastTurnIndex;
     lastTurnIndex = nTemp;
    }
    if (firstTurnIndex < 0)
     nStartSegment = 0;
    else
     nStartSegment = Turns[firstTurnIndex].SegmentIndex;
    if (lastTurnIndex >= Turns.Count - 1)
     lastTurnIndex = Turns.Count - 1;
    nEndSegment = Turns[lastTurnIndex].SegmentIndex;

    if (nStartSegment != nEndSegment)
    {
     for (int i = nStartSegment;i <= nEndSegment;i++)
     {
      r += Segments[i].LengthInMiles;
     }
    }
   }
   return r;
  }

  /// <summary>
  /// Miles over the segments from firstSegmentIndex up to but not including lastSegmentIndex; for
  /// example (1, 3) sums segments 1 and 2. Out-of-range ends are clamped to the list. Unlike
  /// Get_SumOfSegmentLengthsInMeters, the last index is excluded.
  /// </summary>
  public double Get_SumOfSegmentLengths(int firstSegmentIndex,int lastSegmentIndex)
  {
   double r = 0;
   int nLastIndex = Segments.Count;
   if (firstSegmentIndex < 0)
    firstSegmentIndex = 0;
   if (lastSegmentIndex >= nLastIndex)
    lastSegmentIndex = nLastIndex;
   for (int i = firstSegmentIndex;i < lastSegmentIndex;i++)
   {
    r += Segments[i].LengthInMiles;
   }
   return r;
  }

  /// <summary>
  /// Miles of whole segments from fromSegment to the route end, counting all of fromSegment itself.
  /// </summary>
  public double Get_DistanceToDestination(int fromSegment)
  {
   double r = 0;
   int nEnd = Segments.Count;
   for (int i = fromSegment;i < nEnd;i++)
   {
    r += Segments[i].LengthInMiles;
   }
   return r;
  }

  public double Get_DistanceToDestinationInMeters(FixedRoutePoint point,int segmentIndex)
  {
   return Get_DistanceToDestinationInMeters(point.Latitude,point.Longitude,segmentIndex);
  }

  /// <summary>
  /// Meters from the fix to the route end: the part of segmentIndex after the projection, plus
  /// every later segment in full.
  /// </summary>
  public double Get_DistanceToDestinationInMeters(double latitude,double longitude,int segmentIndex)
  {
   double r = 0;
   int nEnd = Segments.Count - 1;

   // within segment index so add segment distance to beginning of next segment
   r = Get_DistanceFromNearestPointOnLineToEndpointInMeters(latitude,longitude,segmentIndex);

   // Add all segments between this point and the destination
   if (nEnd > segmentIndex)
   {
    for (int i = segmentIndex + 1;i <= nEnd;i++)
    {
     r += Segments[i].LengthInMeters;
    }
   }

   return r;
  }

  public double Get_DistanceToOriginInMeters(FixedRoutePoint point,int segmentIndex)
  {
   return Get_DistanceToOriginInMeters(point.Latitude,point.Longitude,segmentIndex);
  }

  /// <summary>
  /// Meters from the route start: each earlier segment in full, plus the part of segmentIndex from
  /// its start to the projection.
  /// </summary>
  public double Get_DistanceToOriginInMeters(double latitude,double longitude,int segmentIndex)
  {
   double r = 0;

   // within segment index so add segment distance to beginning segment
   r = Get_DistanceFromNearestPointOnLineToStartpointInMeters(latitude,longitude,segmentIndex);

   // Add all segments between this point and the beginning of the trip
   if (segmentIndex > 0)
   {
    for (int i = 0;i <= segmentIndex - 1;i++)
    {
     r += Segments[i].LengthInMeters;
    }
   }

   return r;
  }

  public double Get_SecondsToTurn(FixedRoutePoint point,int segmentIndex)
  {
   return Get_SecondsToTurn(point.Latitude,point.Longitude,segmentIndex);
  }

  /// <summary>
  /// Seconds to the next turn. The remaining meters on this segment are converted to miles and
  /// divided by this segment's miles per second. The stored Seconds of each later segment through
  /// the turn's segment are then added, so each later segment counts at its own speed.
  /// </summary>
  public double Get_SecondsToTurn(double latitude,double longitude,int segmentIndex)
  {
   double r = 0;
   double milesPerSecond = Get_Segment(segmentIndex).SpeedMph / Constants.SECONDS_PER_HOUR;
   int nTurnIndex = Get_Segment(segmentIndex).TurnListIndex;
   int nTurnSegment = Get_Turn(nTurnIndex).SegmentIndex;

   // within segment index so add segment distance to beginning of next segment
   r = Get_DistanceFromNearestPointOnLineToEndpointInMeters(latitude,longitude,segmentIndex) * GeoPoint.METER_TO_MILE;  //convert to miles
   r = r / milesPerSecond;

   // Add all segments between this point and the turn
   if (nTurnSegment > segmentIndex)
   {
    for (int i = segmentIndex + 1;i <= nTurnSegment;i++)
    {
     r += Segments[i].Seconds;
    }
   }

   return r;
  }

  public double Get_SecondsToDestination(FixedRoutePoint point,int segmentIndex)
  {
   return Get_SecondsToDestination(point.Latitude,point.Longitude,segmentIndex);
  }

  /// <summary>
  /// Same as Get_SecondsToTurn, but continues through the last segment of the route.
  /// </summary>
  public double Get_SecondsToDestination(double latitude,double longitude,int segmentIndex)
  {
   double r = 0;
   double milesPerSecond = Get_Segment(segmentIndex).SpeedMph / Constants.SECONDS_PER_HOUR;
   int nSegmentEnd = Segments.Count - 1;

   // within segment index so add segment distance to beginning of next segment
   r = Get_DistanceFromNearestPointOnLineToEndpointInMeters(latitude,longitude,segmentIndex) * GeoPoint.METER_TO_MILE;  //convert to miles
   r = r / milesPerSecond;

   // Add all segments between this point and the destination
   if (nSegmentEnd > segmentIndex)
   {
    for (int i = segmentIndex + 1;i <= nSegmentEnd;i++)
    {
     r += Segments[i].Seconds;
    }
   }

   return r;
  }
  #endregion

  #region Internally Used Methods
  /// <summary>
  /// Bearing from the fix that meets the segment's line at a right angle. It starts from the
  /// bearing toward the end point and turns it by 90 minus the angle between that bearing and the
  /// heading. Example: heading 0 with the end point at bearing 30 gives a signed variance of -30,
  /// so the result is 30 + 60 = 90, due east.
  /// </summary>
  internal double Get_BearingToSegment(double latitude,double longitude,int segmentIndex)
  {
   double dSegmentBearing = Get_Segment(segmentIndex).Heading;
   double dBearing = Get_SegmentEndPoint(segmentIndex).BearingToThisFrom(latitude,longitude);
   double dVariance = GetSignedAngleVariance(dBearing,dSegmentBearing);
   double dVarianceAbs = Math.Abs(dVariance);
   double dVarianceSign = Math.Sign(dVariance);
   double dVariance2 = 90 - dVarianceAbs;
   double dAngle = NormalizeTo360degrees(dBearing - dVarianceSign * dVariance2);
   return dAngle;
  }

  /// <summary>
  /// Projects the fix onto the segment's infinite line by moving it along the perpendicular bearing
  /// by the distance to the line. If that bearing equals the heading or its reverse, the fix is
  /// taken as already on the line. The result may lie beyond either end point.
  /// </summary>
  internal FixedRoutePoint Get_NearestPointOnLine(double latitude,double longitude,int segmentIndex)
  {
   FixedRoutePoint returnValue = new FixedRoutePoint();

   double dHeading = Get_Segment(segmentIndex).Heading;
   double dOppositeHeading = NormalizeTo360degrees(dHeading - 180);
   double dBearing = Get_BearingToSegment(latitude,longitude,segmentIndex);
   if (dBearing == dHeading || dBearing == dOppositeHeading)
   {
    returnValue = new FixedRoutePoint(latitude,longitude);
   }
   else
   {
    double dDistance = Get_DistanceToLineInMeters(latitude,longitude,segmentIndex);
    returnValue = FixedRoutePoint.PointOnBearing(latitude,longitude,dBearing,dDistance);
   }

   return returnValue;
  }

  /// <summary>
  /// Nearest point on the finite segment: the line projection when the fix lies between the end
  /// points, otherwise whichever end point IsBetweenSegmentEndPoints marks as near.
  /// </summary>
  internal FixedRoutePoint Get_NearestPointOnSegment(double latitude,double longitude,int segmentIndex)
  {
   FixedRoutePoint returnValue = new FixedRoutePoint();
   BetweenEndPointsResult rsBetweenResult = IsBetweenSegmentEndPoints(latitude,longitude,segmentIndex);

   if (rsBetweenResult.IsBetween)
   {
    returnValue = Get_NearestPointOnLine(latitude,longitude,segmentIndex);
   }
   else
   {
    if (rsBetweenResult.NearEndPoint)
     returnValue = Get_SegmentEndPoint(segmentIndex);
    else
     returnValue = Get_SegmentStartPoint(segmentIndex);
   }

   return returnValue;
  }

  /// <summary>
  /// Perpendicular distance to the line: cos(90 − |angle|) × the distance to the end point, where
  /// angle lies between the heading and the bearing from the fix to the end point. Example: 10 m
  /// from the end at 30° gives cos 60° × 10 = 5 m.
  /// </summary>
  internal double Get_DistanceToLineInMeters(double lat,double lon,int segmentIndex)
  {
   double nDistance;

   double dSegmentBearing = Get_Segment(segmentIndex).Heading;
   FixedRoutePoint nRrFrp = Get_SegmentEndPoint(segmentIndex);
   double dBearing = nRrFrp.BearingToThisFrom(lat,lon);
   nDistance = Get_DistanceToSegmentEndPointInMeters(lat,lon,segmentIndex);
   double dAngle = GetSignedAngleVariance(dBearing,dSegmentBearing);
   double dVarianceAbs = Math.Abs(dAngle);
   double dVarianceSign = Math.Sign(dAngle);
   double dAngle2 = 90 - dVarianceAbs;
   dAngle = Math.Cos(Constants.DEGREES_TO_RADIANS * dAngle2) * nDistance;

   return dAngle;
  }

  internal double Get_DistanceToSegmentBoundaryInMeters(double latitude,double longitude,int segmentIndex)
  {
   BetweenEndPointsResult rsBetweenResult = IsBetweenSegmentEndPoints(latitude,longitude,segmentIndex);
   return Get_DistanceToSegmentBoundaryInMeters(latitude,longitude,segmentIndex,rsBetweenResult);
  }

  /// <summary>
  /// Distance from the fix to the segment's road edge. Between the end points it is the
  /// perpendicular distance, the distance to the near end point times the sine of the angle there
  /// (20 m at 30° gives 10 m). Outside them it is the straight distance to the closer end point.
  /// The segment's DistanceToRoadBoundaryInMeters is then subtracted, so a fix inside that band
  /// gives a negative value.
  /// </summary>
  private double Get_DistanceToSegmentBoundaryInMeters(double latitude,double longitude,int segmentIndex,BetweenEndPointsResult betweenResult)
  {
   double returnValue = 0;
   double dAngle = betweenResult.VarianceAngle;
   FixedRoutePoint rsPoint = new FixedRoutePoint();
   if (betweenResult.IsBetween)
   {
    if (betweenResult.NearEndPoint)
    {
     rsPoint = Get_SegmentEndPoint(segmentIndex);
    }
    else
    {
     rsPoint = Get_SegmentStartPoint(segmentIndex);
    }
    returnValue = rsPoint.DistanceToInMeters(latitude,longitude);
    returnValue = returnValue * Math.Sin(Constants.DEGREES_TO_RADIANS * dAngle);
   }
   else
   {
    FixedRoutePoint rsStart = Get_SegmentStartPoint(segmentIndex);
    FixedRoutePoint rsEnd = Get_SegmentEndPoint(segmentIndex);
    double dStart = rsStart.DistanceToInMeters(latitude,longitude);
    double dEnd = rsEnd.DistanceToInMeters(latitude,longitude);
    if (dStart < dEnd)
     returnValue = dStart;
    else
     returnValue = dEnd;
   }

   returnValue = returnValue - Segments[segmentIndex].DistanceToRoadBoundaryInMeters;

   return returnValue;
  }

  /// <summary>
  /// Distance from the segment start to the projection on the infinite line. A fix beyond the end
  /// therefore gets a value longer than the segment.
  /// </summary>
  internal double Get_DistanceFromNearestPointOnLineToStartpointInMeters(double lat,double lon,int segmentIndex)
  {
   FixedRoutePoint nRrFrp = Get_NearestPointOnLine(lat,lon,segmentIndex);
   return Get_SegmentStartPoint(segmentIndex).DistanceToInMeters(nRrFrp);
  }

  /// <summary>
  /// What remains of the segment after the projection. The distance and time to a turn or to the
  /// destination begin with this.
  /// </summary>
  internal double Get_DistanceFromNearestPointOnLineToEndpointInMeters(double lat,double lon,int segmentIndex)
  {
   FixedRoutePoint nRrFrp = Get_NearestPointOnLine(lat,lon,segmentIndex);
   return Get_SegmentEndPoint(segmentIndex).DistanceToInMeters(nRrFrp);
  }

  internal double Get_DistanceToSegmentStartPointInMeters(double latitude,double longitude,int segmentIndex)
  {
   return Get_SegmentStartPoint(segmentIndex).DistanceToInMeters(latitude,longitude);
  }

  internal double Get_DistanceToSegmentEndPointInMeters(double latitude,double longitude,int segmentIndex)
  {
   return Get_SegmentEndPoint(segmentIndex).DistanceToInMeters(latitude,longitude);
  }

  internal double Get_SumOfSegmentLengthsInMeters(int fromSegment,int toSegment)
  {
   double returnValue = 0;
   // Both ends are inclusive, so equal indexes return that one segment's length. Passing from
   // greater than to returns 0.
   if (fromSegment <= toSegment)
   {
    for (int i = fromSegment;i <= toSegment;i++)
    {
     returnValue += Segments[i].LengthInMeters;
    }
   }
   return returnValue;
  }

  /// <summary>
  /// Decides whether the fix projects inside the segment. The bearing from the start to the fix
  /// must be within 90° of the heading, and the bearing from the end within 90° of the reverse
  /// heading. The larger of the two angles is at the end point the fix is closer to along the line,
  /// so NearEndPoint is true when the end's angle is larger, with ties going to the start. That
  /// larger angle becomes VarianceAngle.
  /// </summary>
  internal BetweenEndPointsResult IsBetweenSegmentEndPoints(double latitude,double longitude,int segmentIndex)
  {
   BetweenEndPointsResult r = new BetweenEndPointsResult();
   double dAngle = Segments[segmentIndex].Heading;
   double dOpposite = NormalizeTo360degrees(dAngle - 180);
   double dAngleToStart = Get_SegmentStartPoint(segmentIndex).BearingFromThisTo(latitude,longitude);
   double dAngleToEnd = Get_SegmentEndPoint(segmentIndex).BearingFromThisTo(latitude,longitude);
   double dAngleBetMe2Start = GetAngleVariance(dAngle,dAngleToStart);
   double dAngleBetMe2End = GetAngleVariance(dOpposite,dAngleToEnd);
   r.IsBetween = (dAngleBetMe2Start <= 90 && dAngleBetMe2End <= 90);
   r.NearEndPoint = (dAngleBetMe2End > dAngleBetMe2Start);
   if (r.NearEndPoint)
    r.VarianceAngle = dAngleBetMe2End;
   else
    r.VarianceAngle = dAngleBetMe2Start;

   return r;
  }

  /// <summary>
  /// Brings an angle into 0–360 by whole turns: -90 gives 270 and 725 gives 5. Exactly 360 stays
  /// 360.
  /// </summary>
  internal static double NormalizeTo360degrees(double angle)
  {
   double r = angle;
   while (r > 360)
   {
    r -= 360;
   }
   while (r < 0)
   {
    r += 360;
   }
   return r;
  }

  /// <summary>
  /// Smallest unsigned difference between two bearings, from 0 to 180; for example 350 and 10 give
  /// 20 rather than 340.
  /// </summary>
  internal static double GetAngleVariance(double angleIn,double angleOut)
  {
   double r = 0;
   r = angleOut - angleIn;
   while (r < -180)
   {
    r += 360;
   }
   while (r > 180)
   {
    r -= 360;
   }
   return Math.Abs(r);
  }

  /// <summary>
  /// Same computation as GetAngleVariance.
  /// </summary>
  internal static double GetAbsAngleVariance(double angleIn,double angleOut)
  {
   double r = 0;
   r = angleOut - angleIn;
   while (r < -180)
   {
    r += 360;
   }
   while (r > 180)
   {
    r -= 360;
   }
   return Math.Abs(r);
  }

  /// <summary>
  /// Signed difference angleOut minus angleIn, wrapped into -180 to 180. It is positive when
  /// angleOut is clockwise of angleIn; for example (10, 350) gives -20.
  /// </summary>
  internal static double GetSignedAngleVariance(double angleIn,double angleOut)
  {
   double r = 0;
   r = angleOut - angleIn;
   while (r < -180)
   {
    r += 360;
   }
   while (r > 180)
   {
    r -= 360;
   }
   return r;
  }

  /// <summary>
  /// Uses the square width held by BoundingSquareWidthInMeters, which is kept within 600–1600 m.
  /// </summary>
  private NearbySegmentList Get_NearbySegments(double latitude,double longitude,double bearing,int firstSegmentIndex)
  {
   return Get_NearbySegments(latitude,longitude,bearing,BoundingSquareWidthInMeters,0);
  }

  private NearbySegmentList Get_NearbySegments(double latitude,double longitude,double bearing,double rectWidth,int firstSegmentIndex)
  {
   BoundingRectangleStructure brect = new BoundingRectangleStructure(latitude,longitude,rectWidth);
   return Get_NearbySegments(latitude,longitude,bearing,brect,firstSegmentIndex);
  }

  /// <summary>
  /// Sorts candidates into heading buckets on a NearbySegmentList. A segment qualifies when an end
  /// point lies in brect and its boundary distance is under NearbyDistanceInMeters +
  /// EstimatedLocationError. A difference of exactly 45° goes to the medium bucket but not to
  /// LessThanLargeVariance, which holds only headings strictly under 45°.
  /// </summary>
  private NearbySegmentList Get_NearbySegments(double latitude,double longitude,double bearing,BoundingRectangleStructure brect,int firstSegmentIndex)
  {
   bool bStartContains = false;
   bool bEndContains = false;
   double dDistance = 0;
   double dDistGpsCalcError = NearbyDistanceInMeters;
   double dDistGpsError = EstimatedLocationError;
   double distanceFinal = 0;
   double dBearing = 0;
   BetweenEndPointsResult nBetweenEnds = new BetweenEndPointsResult();
   FixedRouteSegment mr = new FixedRouteSegment();
   NearbySegmentResult nr = new NearbySegmentResult();
   NearbySegmentList results = new NearbySegmentList();
   results.VarianceAngle_Large = VarianceAngleLarge;
   results.VarianceAngle_Medium = VarianceAngleMedium;
   results.EstimatedLocationError = EstimatedLocationError;
   results.VarianceLarge = new List<NearbySegmentResult>(20);
   results.VarianceMedium = new List<NearbySegmentResult>(20);
   results.VarianceSmall = new List<NearbySegmentResult>(20);
   results.LessThanLargeVariance = new List<NearbySegmentResult>(20);

   for (int i = firstSegmentIndex;i <= Segments.Count - 1;i++)
   {
    mr = Segments[i];
    bStartContains = brect.Contains(Get_SegmentStartPoint(i));
    bEndContains = brect.Contains(Get_SegmentEndPoint(i));
    if ((bStartContains) | (bEndContains))
    {
     nBetweenEnds = IsBetweenSegmentEndPoints(latitude,longitude,i);
     dDistance = Get_DistanceToSegmentBoundaryInMeters(latitude,longitude,i,nBetweenEnds);
     distanceFinal = dDistGpsCalcError + dDistGpsError;
     if (dDistance < distanceFinal)
     {
      dBearing = GetAngleVariance(mr.Heading,bearing);
      nr = new NearbySegmentResult(i,dBearing,dDistance,nBetweenEnds.IsBetween,nBetweenEnds.NearEndPoint,true,true);
      if (dBearing < VarianceAngleLarge)
       results.LessThanLargeVariance.Add(nr);
      if (dBearing > VarianceAngleLarge)
      {
       results.VarianceLarge.Add(nr);
      }
      else
      {
       if (dBearing > VarianceAngleMedium)
       {
        results.VarianceMedium.Add(nr);
       }
       else
       {
        results.VarianceSmall.Add(nr);
       }
      }
     }
    }
   }
   // Each bucket has its own order: LessThanLargeVariance by segment index, small and medium by
   // heading difference, large by distance.
   if (results.LessThanLargeVariance.Count > 0)
   {
    results.LessThanLargeVariance.Sort(new NearbySegment_SortBySegmentIndex());
   }
   if (results.VarianceSmall.Count > 0)
   {
    results.VarianceSmall.Sort(new NearbySegment_SortByAngleVariance());
   }
   if (results.VarianceMedium.Count > 0)
   {
    results.VarianceMedium.Sort(new NearbySegment_SortByAngleVariance());
   }
   if (results.VarianceLarge.Count > 0)
   {
    results.VarianceLarge.Sort(new NearbySegment_SortByDistance());
   }
   return results;
  }
  #endregion

  #region Loading and Saving Routes
  /// <summary>
  /// Replaces any existing lists with new empty ones of the given capacities, discarding their
  /// contents, and marks the object initialized.
  /// </summary>
  public void InitializeLists(int capacity,int turnCapacity)
  {
   ShapePoints = new List<FixedRoutePoint>(capacity);
   Segments = new List<FixedRouteSegment>(capacity);
   Turns = new List<FixedRouteTurn>(turnCapacity);
   Initialized = true;
  }

  /// <summary>
  /// Shrinks each list's capacity to its count; does nothing before initialization.
  /// </summary>
  public void TrimExcessListCapacity()
  {
   if (Initialized)
   {
    ShapePoints.TrimExcess();
    Segments.TrimExcess();
    Turns.TrimExcess();
   }
  }

  /// <summary>
  /// Empties the lists but keeps the list objects; does nothing before initialization.
  /// </summary>
  public void ClearLists()
  {
   if (Initialized)
   {
    ShapePoints.Clear();
    Segments.Clear();
    Turns.Clear();
   }
  }

  /// <summary>
  /// Writes turns, segments and shape points in that order, each under its header with one ToString
  /// line per item. Restore reads items back through their string constructors, so each ToString
  /// output must be parseable by the matching constructor. Any exception makes the method return
  /// false.
  /// </summary>
  public bool Save(StreamWriter writeStream)
  {
   bool bResult = true;
   try
   {
    // Nothing is written unless there are segments and shape points, yet true is still returned in
    // that case. A route without turns is written with an empty turn section. The stream is closed
    // only when something is written.
    if ((Segments.Count > 0) & (ShapePoints.Count > 0))
    {

     writeStream.WriteLine(TURN_DELIM_BEGIN);
     for (int i = 0;i <= (Turns.Count - 1);i++)
     {
      writeStream.WriteLine(Turns[i].ToString());
     }

     writeStream.WriteLine(SEGMENT_DELIM);
     for (int i = 0;i <= (Segments.Count - 1);i++)
     {
      writeStream.WriteLine(Segments[i].ToString());
     }

     writeStream.WriteLine(SHAPE_POINT_DELIM);
     for (int i = 0;i <= (ShapePoints.Count - 1);i++)
     {
      writeStream.WriteLine(ShapePoints[i].ToString());
     }

     writeStream.Close();
    }
   }
   catch (Exception)
   {
    bResult = false;
   }

   return bResult;
  }

  /// <summary>
  /// Replaces the route with records read line by line. Empty lines are skipped, and lines starting
  /// with '/', '*' or a space are comments. A '&lt;' line equal to a known header switches the
  /// section, and any other '&lt;' line is ignored. Every other line is parsed into the current
  /// section. Any exception returns false, leaving whatever was read before it.
  /// </summary>
  public bool Restore(StreamReader routeStream)
  {
   bool bResult = true;
   try
   {
    if (Initialized)
    {
     ClearLists();
    }
    else
    {
     // Creates the lists when the object was never initialized; the capacities only presize them.
     InitializeLists(1500,20);
    }

    string line = null;
    FixedRouteRecordTypes nRecType = FixedRouteRecordTypes.TURN;

    while (!routeStream.EndOfStream)
    {
     line = routeStream.ReadLine();
     if (!string.IsNullOrEmpty(line))
     {
      // Only the first character decides the kind of line.
      char[] szA = line.ToCharArray(0,1);
      char c = szA[0];

      switch (c)
      {
       case '/':
       case '*':
       case ' ':
        // found a comment line, do nothing
        break;

       case '<':
        switch (line)
        {
         case TURN_DELIM_BEGIN:
          nRecType = FixedRouteRecordTypes.TURN;
          break;

         case SEGMENT_DELIM:
          nRecType = FixedRouteRecordTypes.SEGMENT;
          break;

         case SHAPE_POINT_DELIM:
          nRecType = FixedRouteRecordTypes.SHAPEPOINT;
          break;

         default:
          break;
        }
        break;

       default:
        switch (nRecType)
        {
         case FixedRouteRecordTypes.TURN:
          Turns.Add(new FixedRouteTurn(line));
          break;

         case FixedRouteRecordTypes.SEGMENT:
          Segments.Add(new FixedRouteSegment(line));
          break;

         case FixedRouteRecordTypes.SHAPEPOINT:
          ShapePoints.Add(new FixedRoutePoint(line));
          break;
        }
        break;
      }
     }
    }

    routeStream.Close();
   }
   catch (Exception)
   {
    bResult = false;
   }

   return bResult;
  }
  #endregion
 }
}
