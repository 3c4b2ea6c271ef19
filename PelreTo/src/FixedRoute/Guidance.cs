/*
 * Turns each GPS fix into driving guidance for a stored fixed route. The public
 * FixedRoute_UpdateLocation passes the fix to a Router, which picks the current segment. The
 * private overload then takes the turn index from that segment and measures, from the fix
 * projected onto the segment, miles and seconds to the next turn, to the destination and back to
 * the origin. It raises NewTurnInformation and then UpdateLocationCleanup. FR_TurnIndex persists
 * between calls so subscribers can tell when the turn changes. GetNextDemoPointOnTraceRoute
 * replays the loaded route at each segment's speed, keeping its position in the fr fields between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace FixedRoute
{
	/// <summary>
	/// Guidance class decomposes the Fixed Route into maneuvers and provides driving directions
	/// for current location.
	/// </summary>
	public class Guidance
	{
		const double MILE_TO_METER = 1609.344;
		/// <summary>
		/// Reciprocal of MILE_TO_METER. Every distance reported to subscribers is meters times
		/// this, so 804.672 m becomes 0.5 miles.
		/// </summary>
		const double METER_TO_MILE = 0.0006213711922373339;

		public class UpdateLocationCleanupEventArgs : System.EventArgs
		{
			public double NmeaLatitude;
			public double NmeaLongitude;
			public double Heading;

			public UpdateLocationCleanupEventArgs(double latitude, double longitude, double heading)
			{
				NmeaLatitude = latitude;
				NmeaLongitude = longitude;
				Heading = heading;
			}
		}

		public delegate void UpdateLocationCleanupEventHandler(object sender, UpdateLocationCleanupEventArgs e);
		public event UpdateLocationCleanupEventHandler UpdateLocationCleanup;
	  
		protected virtual void OnUpdateLocationCleanup(UpdateLocationCleanupEventArgs e)
		{
			if (UpdateLocationCleanup != null)
				UpdateLocationCleanup(this, e);
		}
	  
		/// <summary>
		/// Reports LastLocation, the fix stored by the public update. The overload further down
		/// takes explicit coordinates instead.
		/// </summary>
		private void RaiseUpdateLocationCleanupEvent()
		{
			if (UpdateLocationCleanup == null)
				return;

			OnUpdateLocationCleanup(new UpdateLocationCleanupEventArgs(LastLocation.Latitude, LastLocation.Longitude, LastLocation.Heading));
		}

		/// <summary>
		/// Distances are in miles and times in seconds, as filled by the helper methods below.
		/// TurnIndexChanged is true only on the first update that lands in a new turn's range.
		/// </summary>
		public class NewTurnInformationEventArgs : System.EventArgs
		{
			public double DistanceToTurnManeuver;
			public double SecondsToTurnManeuver;
			public double DistanceToDestination;
			public double SecondsToDestination;
			public double DistanceToOrigin;
			public int TurnIndex;
			public bool TurnIndexChanged;

			public NewTurnInformationEventArgs(double distanceToTurnManeuver, double secondsToTurnManeuver, double distanceToDestination, double secondsToDestination, 
									 double distanceToOrigin, int turnIndex, bool turnIndexChanged)
			{
				DistanceToTurnManeuver = distanceToTurnManeuver;
				SecondsToTurnManeuver = secondsToTurnManeuver;
				DistanceToDestination = distanceToDestination;
				SecondsToDestination = secondsToDestination;
				DistanceToOrigin = distanceToOrigin;
				TurnIndex = turnIndex;
				TurnIndexChanged = turnIndexChanged;
			}
		}

		public delegate void NewTurnInformationEventHandler(object sender, NewTurnInformationEventArgs e);
		public event NewTurnInformationEventHandler NewTurnInformation;
	  
		protected virtual void OnNewTurnInformation(NewTurnInformationEventArgs e)
		{
			if (NewTurnInformation != null)
				NewTurnInformation(this, e);
		}


		private void RaiseNewTurnInformationEvent(double distanceToTurnManeuver, double secondsToTurnManeuver, double distanceToDestination, 
															  double secondsToDestination, double distanceToOrigin, int turnIndex, bool turnIndexChanged)
		{
			if (NewTurnInformation == null)
				return;

			OnNewTurnInformation(new NewTurnInformationEventArgs(distanceToTurnManeuver, secondsToTurnManeuver, distanceToDestination, secondsToDestination, distanceToOrigin, turnIndex, turnIndexChanged));
		}

		/// <summary>
		/// Turn index from the previous update, compared with the new one to set TurnIndexChanged.
		/// ClearFixedRoute resets it to 0.
		/// </summary>
		private int FR_TurnIndex = 0;
		private int FR_NextTurnIndex = -1;

		private bool m_AutoRestart;
		private bool m_FixedPointRouteExists;
		private int m_PreviousShapeIndex;
		private int m_FixedRoutePreviousTurnIndex;
		private System.Collections.Generic.List<GeoPoint> DemoPointList;



		internal enum PointType
		{
			Turn=0,
			Way=1
		}

		//struct to store directin of travel across segment
		public struct DirectionOfTravel
		{
			public bool OneWay;
			public double Bearing_Forward;
			/// <summary>
			/// Example: a Bearing_Forward of 450 normalizes to 90, giving a reverse of 270. A
			/// forward of 200 gives 380, which normalizes to 20.
			/// </summary>
			public double Get_ReverseBearing()
			{
				double forwardAngle = Bearing_Forward;

				//normalize Angle to 0 - 360 range
				forwardAngle = NormalizeAngle(forwardAngle);

				return NormalizeAngle(forwardAngle + 180);
			}
			/// <summary>
			/// Both bounds are inclusive, so exactly 360 stays 360 rather than wrapping to 0, while
			/// -30 becomes 330.
			/// </summary>
			private double NormalizeAngle(double angle)
			{
				double normalized = angle;
				while (normalized > 360)
				{
					normalized -= 360;
				}

				while (normalized < 0)
				{
					normalized += 360;
				}

				return normalized;
			}
		}

		public class FixedRouteOffRouteEventArgs : System.EventArgs
		{
			public double NmeaLatitude;
			public double NmeaLongitude;
			public double Heading;
			public string ManeuverText;
			public string ManeuverExplication;

			public FixedRouteOffRouteEventArgs(double latitude, double longitude, double heading, string maneuverText, string maneuverExplication)
			{
				NmeaLatitude = latitude;
				NmeaLongitude = longitude;
				Heading = heading;
				ManeuverText = maneuverText;
				ManeuverExplication = maneuverExplication;
			}
		}
		public delegate void FixedRouteOffRouteEventHandler(object sender, FixedRouteOffRouteEventArgs e);

		public event FixedRouteOffRouteEventHandler FixedRouteOffRoute;

		protected virtual void OnFixedRouteOffRoute(FixedRouteOffRouteEventArgs e)
		{
			if (FixedRouteOffRoute != null)
				FixedRouteOffRoute(this, e);
		}


		/// <summary>
		/// Route geometry, segments and turns queried by every distance and time helper. Clearing
		/// empties its lists but keeps the instance.
		/// </summary>
		public FixedRouteFeaturesAndPoints FixedRouteData = new FixedRouteFeaturesAndPoints();
		/// <summary>
		/// Holds a Clone() of the most recent fix given to the public FixedRoute_UpdateLocation.
		/// </summary>
		private GeoPoint LastLocation = new GeoPoint();

		/// <summary>
		/// FixedPointRouteExists is used by navigation to determine if a point route exists.
		/// </summary>
		public bool FixedPointRouteExists
		{
			get
			{
				return m_FixedPointRouteExists;
			}

			set
			{
				m_FixedPointRouteExists = value;
			}
		}

		/// <summary>
		/// UpdateLocation is used by navigation to send the current location.
		/// All guidance messages are raised after the update.
		/// </summary>
		public UpdateLocationResult FixedRoute_UpdateLocation(GeoPoint pt, double heading, double speedMph)
		{
			UpdateLocationResult retVal = new UpdateLocationResult();
			Router router = new Router();

			// The router decides the segment index and the on-route state from decimal degrees.
			// speedMph feeds its movement test.
			retVal = router.FixedRoute_UpdateLocation(FixedRouteData, pt.DecimalLatitude, pt.DecimalLongitude, heading, speedMph);
			LastLocation = pt.Clone();
			// doSnapToRoute is false here, so the cleanup event carries the raw fix rather than
			// the point projected onto the route.
			this.FixedRoute_UpdateLocation(retVal, new FixedRoutePoint(pt.DecimalLatitude, pt.DecimalLongitude), heading, false);


			return retVal;
		}

		/// <summary>
		/// FixedRoute_UpdateLocation is used by navigation to send the current location.<br></br>
		/// All guidance messages are raised after the update.
		/// </summary>
		private void FixedRoute_UpdateLocation(UpdateLocationResult result, FixedRoutePoint frpt, double heading, bool doSnapToRoute)
		{
			try
			{
				bool turnIndexChanged = false;
				int currentFeatureIndex = result.SegmentIndex;

				// Each segment's TurnListIndex names the turn its maneuver belongs to, so the turn
				// index follows from the router's segment rather than being tracked on its own.
				int currentTurnIndex = FixedRouteData.Get_Segment(result.SegmentIndex).TurnListIndex;

				// Example: moving from a segment with TurnListIndex 2 to one with 3 sets
				// turnIndexChanged on that update only. The next update on turn 3 compares equal.
				if (currentTurnIndex != FR_TurnIndex)
				{
					turnIndexChanged = true;
				}

				FR_TurnIndex = currentTurnIndex;


				//returns
				double distanceToTurnManeuver = 0;
				double distanceToDestination = 0;
				double distanceToOrigin = 0;
				double timeToTurnManeuver = 0;
				double timeToDestination = 0;

				// Distances are measured from the fix projected onto the current segment, so
				// sideways GPS error doesn't lengthen distances along the route.
				FixedRoutePoint frPointOnLine = this.FixedRouteData.Get_NearestPointOnLine(frpt.Latitude, frpt.Longitude, result.SegmentIndex);

				GeoPoint pointOnLine = new GeoPoint(frPointOnLine.NmeaLatitude, frPointOnLine.NmeaLongitude);


				double latitude = 0;
				double longitude = 0;

				// Snapping only changes the coordinates sent in the cleanup event. The distance
				// calculations below always use pointOnLine.
				if (doSnapToRoute)
				{
					latitude = pointOnLine.NmeaLatitude;
					longitude = pointOnLine.NmeaLongitude;
				}
				else
				{
					latitude = frpt.NmeaLatitude;
					longitude = frpt.NmeaLongitude;
				}

				m_PreviousShapeIndex = currentFeatureIndex;

				double d1 = 0;
				if (currentFeatureIndex == 6)
				{
					d1 = FixedRouteData.Get_DistanceFromNearestPointOnLineToEndpointInMeters(frpt.Latitude, frpt.Longitude, currentFeatureIndex);
				}


				// Each helper fills its ref outputs in miles and seconds, and all three must run
				// before the events that report them.
				FixedRoute_GetDistanceAndTimeToNextNavPoint(pointOnLine, currentTurnIndex, currentFeatureIndex, ref distanceToTurnManeuver, ref timeToTurnManeuver);
				FixedRoute_GetDistanceAndTimeToDestination(pointOnLine, currentFeatureIndex, ref distanceToDestination, ref timeToDestination);
				GetDistanceToOrigin(pointOnLine, currentFeatureIndex, ref distanceToOrigin);

				string roadName = FixedRouteData.Turns[currentTurnIndex].TurnFromStreet;
				string otherRoadName = FixedRouteData.Turns[currentTurnIndex].TurnToStreet;

				// Guidance is raised before UpdateLocationCleanup, so cleanup subscribers run
				// after this fix's turn information has been delivered.
				RaiseNewTurnInformationEvent(distanceToTurnManeuver, timeToTurnManeuver, distanceToDestination, timeToDestination, distanceToOrigin,
				currentTurnIndex, turnIndexChanged);

				RaiseUpdateLocationCleanupEvent(latitude, longitude, heading);
			}
			catch (Exception ex)
			{
				string msg = ex.Message;
			}

			
		}


		private void RaiseUpdateLocationCleanupEvent(double latitude, double longitude, double heading)
		{
			if (UpdateLocationCleanup == null)
				return;

			OnUpdateLocationCleanup(new UpdateLocationCleanupEventArgs(latitude, longitude, heading));
		}

		/// <summary>
		/// Builds a one-line summary. Distances are scaled by distanceMultiplier (1 keeps miles,
		/// 5280 would give feet), and times are shown in seconds with up to two decimals.
		/// </summary>
		public void DebugOutput_NewTurnInformation(double distanceMultiplier, double distanceToNextTurn, double timeToNextTurn, double distanceToDestination,
																	double timeToDestination, double distanceToOrigin, int shapePointIndex, int turnIndex, bool turnIndexChanged)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("Index Changed ");
			sb.Append(turnIndexChanged.ToString());
			sb.Append(", ");

			sb.Append("Turn Index ");
			sb.Append(turnIndex.ToString("##0"));
			sb.Append(", ");

			sb.Append("Shape Index ");
			sb.Append(shapePointIndex.ToString("##0"));
			sb.Append(", ");

			sb.Append("D To Manuever ");
			sb.Append((distanceToNextTurn * distanceMultiplier).ToString("#,##0.0#"));
			sb.Append(", ");

			sb.Append(" S To Manuever ");
			sb.Append(timeToNextTurn.ToString("#,##0.0#"));
			sb.Append(", ");

			sb.Append("D To Destination ");
			sb.Append((distanceToDestination * distanceMultiplier).ToString("#,##0.0#"));
			sb.Append(", ");

			sb.Append("S To Destination ");
			sb.Append(timeToDestination.ToString("#,##0.0#"));

		}  //end of DebugOutput for NewTurnInformation

		/// <summary>
		/// Distance is returned in miles (meters times METER_TO_MILE); distance and seconds are both
		/// computed from the given segment to the next turn.
		/// </summary>
		public void FixedRoute_GetDistanceAndTimeToNextNavPoint(GeoPoint point, int turnIndex, int segmentIndex, ref double distance, ref double seconds)
		{
			FixedRouteFeaturesAndPoints frd = this.FixedRouteData;

			int turnpointIndexOfNextManeuver = frd.Get_Turn(turnIndex).SegmentIndex;

			// Looked up by segment index and position alone. Example: 804.672 m to the turn is
			// returned as 0.5 miles.
			distance = frd.Get_DistanceToTurnInMeters(point.DecimalLatitude, point.DecimalLongitude, segmentIndex);
			distance = distance * METER_TO_MILE;
			// Seconds come straight from the route data with no unit conversion.
			seconds = frd.Get_SecondsToTurn(point.DecimalLatitude, point.DecimalLongitude, segmentIndex);

		}

		/// <summary>
		/// Same pattern as the next-turn helper but toward the end of the route: the distance is
		/// converted to miles and the seconds are left unconverted.
		/// </summary>
		private void FixedRoute_GetDistanceAndTimeToDestination(GeoPoint point, int segmentIndex, ref double distance, ref double seconds)
		{
			FixedRouteFeaturesAndPoints frd = this.FixedRouteData;


			distance = frd.Get_DistanceToDestinationInMeters(point.DecimalLatitude, point.DecimalLongitude, segmentIndex);
			distance = distance * METER_TO_MILE;

			seconds = frd.Get_SecondsToDestination(point.DecimalLatitude, point.DecimalLongitude, segmentIndex);
		}

		/// <summary>
		/// Distance back to the start of the route, in miles. No time is computed in this
		/// direction.
		/// </summary>
		private void GetDistanceToOrigin(GeoPoint point, int segmentIndex, ref double distance)
		{
			FixedRouteFeaturesAndPoints frd = this.FixedRouteData;

			distance = frd.Get_DistanceToOriginInMeters(point.DecimalLatitude, point.DecimalLongitude, segmentIndex);
			distance = distance * METER_TO_MILE;
		}

		/// <summary>
		/// Clear structures of the FixedRouteFeaturesAndPoints that are accessed however the structure variable itself is not set = null.
		/// </summary>
		public void ClearFixedRoute()
		{
			// The null check allows this to run even after the public FixedRouteData field has
			// been set to null.
			if (FixedRouteData != null)
				FixedRouteData.ClearLists();

			FixedPointRouteExists = false;

			// With FR_TurnIndex back at 0, the first update on a new route reports a turn change
			// unless it lands in turn 0.
			FR_TurnIndex = 0;
		}

		/// <summary>
		/// Returns the heading change from this segment to the next, wrapped into -180..180. For
		/// example, headings 350 then 10 give -340, which wraps to 20, while 10 then 350 give -20.
		/// segmentIndex + 1 must be a valid segment.
		/// </summary>
		internal double GetTurnAngleToNextSegment(int segmentIndex, FixedRouteFeaturesAndPoints frd)
		{
			double turnAngle = 0;
			double previousHeading = 0;

			previousHeading = frd.Get_Segment(segmentIndex).Heading;
			turnAngle = frd.Get_Segment(segmentIndex + 1).Heading - previousHeading;

			while (turnAngle < -180)
			{
				turnAngle += 360;
			}

			while (turnAngle > 180)
			{
				turnAngle -= 360;
			}

			return turnAngle;
		}

		public bool FixedRoute_Save(StreamWriter writeStream)
		{
			return FixedRouteData.Save(writeStream);
		}

		public bool FixedRoute_Restore(StreamReader routeStream)
		{
			// Demo playback is reset before loading, so a replay never walks the previous route's
			// segment indexes.
			ResetTraceRouteDemoPoints();

			// Mirrors Restore's success. The demo player produces points only while this is true.
			FixedPointRouteExists = FixedRouteData.Restore(routeStream);
			return(FixedPointRouteExists);
		}

		public double NormalizeAngle(double angle)
		{
			double normalized = angle;
			while (normalized > 360) { normalized -= 360; }
			while (normalized < 0) { normalized += 360; }

			return normalized;
		}

		/// <summary>
		/// Stays true until the demo player emits its START point. It is set again after END, so
		/// the next call restarts at segment 0.
		/// </summary>
		bool frFirstDemoPoint = true;

		/// <summary>
		/// Unlike the overload below, this one also re-arms the START point.
		/// </summary>
		public void ResetTraceRouteDemoPoints()
		{
			frFirstDemoPoint = true;
			DemoPointList = null;
			frSegmentIndex = 0;

		}

		/// <summary>
		/// Leaves frFirstDemoPoint alone. If playback hasn't started, the first call still forces
		/// segment 0 and overwrites startIndex. After starting, playback resumes toward the end of
		/// segment startIndex from wherever frCurrentPt was.
		/// </summary>
		public void ResetTraceRouteDemoPoints(int startIndex)
		{
			DemoPointList = null;
			frSegmentIndex = startIndex;
		}
		/// <summary>
		/// Advances the simulated vehicle by speed times numberOfSeconds along the current segment.
		/// It returns the position with the segment heading and a status in Tag.
		/// </summary>
		public GeoPoint GetNextDemoPointOnTraceRoute(double numberOfSeconds)
		{
			GeoPoint currGeoPoint = new GeoPoint();

			// Tag stays "NA" and the coordinates stay unset when no route is loaded or the index
			// is past the last segment.
			currGeoPoint.Tag = "NA";

			FixedRouteFeaturesAndPoints frd = FixedRouteData;
			int segmentCnt = frd.Segments.Count;
			double distanceFromCurrentToEndPoint = 0;
			double distanceMoved = 0;
			string statusLabel = null;

			if (FixedPointRouteExists)
			{
				if (frSegmentIndex < segmentCnt)
				{
					// The first call only places the vehicle at the start of segment 0, without
					// moving it.
					if (frFirstDemoPoint == true)
					{
						frFirstDemoPoint = false;
						frSegmentIndex = 0;
						frCurrentPt = frd.Get_SegmentStartPoint(frSegmentIndex);
						frSegment = frd.Get_Segment(frSegmentIndex);

						statusLabel = "START";
					}
					else
					{
						frEndPt = frd.Get_SegmentEndPoint(frSegmentIndex);
						frSegment = frd.Get_Segment(frSegmentIndex);

						double speedMph = frSegment.SpeedMph;

						distanceFromCurrentToEndPoint = frCurrentPt.DistanceToInMeters(frEndPt);

						//distanceMoved is in meters
						distanceMoved = ((speedMph * numberOfSeconds) / Constants.SECONDS_PER_HOUR) * MILE_TO_METER;

						// Example: 45 mph for 2 s gives 90 mile-seconds divided by
						// SECONDS_PER_HOUR, which is 0.025 miles or about 40.2 m for a 3600-second
						// hour. A step that would reach or pass the segment end stops exactly at
						// the end, and the leftover distance is not carried into the next segment.
						if (distanceFromCurrentToEndPoint > distanceMoved)
						{
							frCurrentPt = frCurrentPt.PointOnBearingFromThis(frSegment.Heading, distanceMoved);
							statusLabel = "RUNNING";
						}
						else
						{
							// Reaching a segment end leaves statusLabel null, so Tag is null
							// unless this was the last segment.
							frCurrentPt = frEndPt;
							frSegmentIndex++;

							// After the last segment, the point is tagged END and playback
							// re-arms, so the following call emits START at segment 0.
							if (frSegmentIndex == segmentCnt)
							{
								statusLabel = "END";
								frFirstDemoPoint = true;
								frSegmentIndex = 0;
							}
						}


					}

					currGeoPoint.NmeaLatitude = frCurrentPt.NmeaLatitude;
					currGeoPoint.NmeaLongitude = frCurrentPt.NmeaLongitude;
					// The heading is the segment's stored bearing, not one derived from the
					// movement.
					currGeoPoint.Heading = frSegment.Heading;
					currGeoPoint.Tag = statusLabel;
				}
			}




			return currGeoPoint;
		}

		/// <summary>
		/// Segment currently being traversed by the demo player. It is public, so outside code can
		/// read or move it.
		/// </summary>
		public int frSegmentIndex = 0;
		FixedRouteSegment frSegment;
		/// <summary>
		/// Demo vehicle position, carried between calls.
		/// </summary>
		FixedRoutePoint frCurrentPt;
		FixedRoutePoint frNextPt;
		FixedRoutePoint frStartPt;
		FixedRoutePoint frEndPt;

	}
}
