/*
 * Matches each GPS fix to a segment of a fixed route and decides whether the vehicle is on or off
 * it, keeping state across calls. FixedRoute_UpdateLocation first discards fixes where the vehicle
 * hasn't really moved, then asks the route data for a nearby segment. While off route, it counts
 * consecutive good matches and distance travelled before declaring the vehicle on route. While on
 * route, it tolerates a few failed matches before declaring it off. The last segment index and
 * on-route point seed the next search, so fixes must arrive in the order they were taken.
 */
using System;
using System.Collections.Generic;

namespace FixedRoute
{
	public class Router
	{
		const double MILE_TO_KM = 1.609344;
		const double MILE_TO_METER = 1609.344;
		const double MILE_TO_FEET = 5280;
		const double FEET_TO_METER = 0.3048;

		/// <summary>
		/// 0.003409... miles is 18 feet (18 / 5280), about 5.49 m after MILE_TO_METER.
		/// </summary>
		const double m_DistanceMovementThreshold = .003409090909090909;  //in miles
		double m_CurrentHeading = -1;
		/// <summary>
		/// Speed in mph above which every fix counts as movement, whatever the distance.
		/// </summary>
		double m_SpeedThreshold = 6;
		double m_DistanceMovementThresholdMeters = m_DistanceMovementThreshold * MILE_TO_METER;

		/// <summary>
		/// Tolerances passed to Get_NearbySegments by IsOnRoute_UseBoundingRectangle.
		/// </summary>
		private double FixedRoute_MinDistanceErrorMeters = 7;
		private double FixedRoute_MinAngleVariance = 15;
		private int FixedRoute_previousFeat;
		/// <summary>
		/// True until the first update, which seeds the previous point and heading and starts the
		/// router off route.
		/// </summary>
		private bool m_IsFirstCallAfterFindRoute = true;

		private double FixedRoute_previousDistanceToSegment = 0;
		private double FixedRoute_previousDistanceToSegmentEndPoint = 0;
		/// <summary>
		/// Segment matched on the last update. It is the search hint for the next one and is
		/// returned again when the vehicle hasn't moved.
		/// </summary>
		private int FixedRoute_previousSegmentIndex;
		private bool FixedRoute_previousSegmentIsValid = false;

		/// <summary>
		/// Current on-route state. It chooses which of the two matching branches runs on the next
		/// moving update.
		/// </summary>
		private bool FixedRoute_GotOnRoute = false;
		private bool FixedRoute_OffRoute = false;
		private double FixedRoute_PreviousHeading;
		private double FixedRoute_CurrentHeading;



		private FixedRoutePoint FixedRoute_PreviousPoint = new FixedRoutePoint();
		/// <summary>
		/// Last fix that was on route. FindSegmentMatch compares it with the new fix.
		/// </summary>
		private FixedRoutePoint FixedRoute_PreviousPointOnRoute = new FixedRoutePoint();
		private FixedRoutePoint FixedRoute_CurrentPointOnRoute = new FixedRoutePoint();

		/// <summary>
		/// Failed matches while on route. Either more than 3 failures or more than 100 m moved
		/// switches to off route.
		/// </summary>
		private int GotOnRouteNotFoundSegmentMatchCounter = 0;
		private double GotOnRouteNotFoundSegmentMatchDistanceMoved = 0;

		private const double GOR_DISTANCE_MOVED_THRESHOLD = 100;
		private const double GOR_MATCH_COUNT_LEVEL1 = 3;
		private const double GOR_MATCH_COUNT_LEVEL2 = 5;

		private const double NGOR_DISTANCE_MOVED_THRESHOLD = 100;   //When we are not on route we need to wait till we have moved this in meters and matched matchcount
		private const double NGOR_MATCH_COUNT_LEVEL1 = 5;		//This is after how many matches and our distance moved threshold have we met to tell the navigation interface that it is ok to start again
		private const double NGOR_MATCH_COUNT_LEVEL2 = 10;		//Match count threshold to indicated a forced expected match with or without minimum distance moved
		private int NotGotOnRouteFoundSegmentMatchCounter = 0;
		private double NotGotOnRouteDistanceMoved = 0;
		const double METERS_TO_FEET = 3.280860281333769;

		/// <summary>
		/// Result of the movement filter. When IsMoved is false, the fix is not matched at all.
		/// </summary>
		private struct VehicleMovementResult
		{
			public double DistanceMovedInMeters;
			public double Heading;
			public bool IsMoved;
		}

		public UpdateLocationResult FixedRoute_UpdateLocation(FixedRouteFeaturesAndPoints frd, double latitude, double longitude, double heading, double speedMph)
		{
			UpdateLocationResult updateLocationResult = new UpdateLocationResult();

			// Without movement the result keeps the router's state from the previous fix.
			updateLocationResult.IsOffRoute = !FixedRoute_GotOnRoute;
			updateLocationResult.GotOnRoute = FixedRoute_GotOnRoute;
			updateLocationResult.IsFirstUpdate = false;


			FixedRoutePoint frpt = new FixedRoutePoint();
			int closestSegmentIndex = 0;

			try
			{
				int millisecondsAtStart = Environment.TickCount;

				frpt = new FixedRoutePoint(latitude, longitude);
				closestSegmentIndex = 0;
				double minDist = 1000;
				VehicleMovementResult vehicleMovement = new VehicleMovementResult();

				// On the first call there is no previous point, so the fix counts as moved with
				// zero distance and the raw heading, and every hysteresis counter starts at zero.
				if (m_IsFirstCallAfterFindRoute)
				{
					m_IsFirstCallAfterFindRoute = false;
					NotGotOnRouteFoundSegmentMatchCounter = 0;
					NotGotOnRouteDistanceMoved = 0;

					GotOnRouteNotFoundSegmentMatchCounter = 0;
					GotOnRouteNotFoundSegmentMatchDistanceMoved = 0;

					FixedRoute_previousSegmentIndex = 0;
					FixedRoute_OffRoute = true;
					FixedRoute_GotOnRoute = false;
					FixedRoute_PreviousHeading = heading;

					FixedRoute_PreviousPoint.Latitude = latitude;
					FixedRoute_PreviousPoint.Longitude = longitude;

					vehicleMovement.IsMoved = true;
					vehicleMovement.DistanceMovedInMeters = 0;
					vehicleMovement.Heading = heading;

					updateLocationResult.IsFirstUpdate = true;
				}
				else
				{
					vehicleMovement = FixedRoute_GetUpdateVehicleMovement(FixedRoute_PreviousPoint, frpt, heading, speedMph);

					if (vehicleMovement.IsMoved)
					{
						// The anchor point advances only on a counted move, so slow drift builds
						// up against a fixed point until it exceeds the 18 ft threshold.
						FixedRoute_PreviousPoint = frpt;
					}
				}

				if (vehicleMovement.IsMoved)
				{
					m_CurrentHeading = vehicleMovement.Heading;
					FixedRoutePoint fr1 = new FixedRoutePoint(latitude, longitude);
					NearbySegmentResult nearbySegmentResult;

					// The walking-route lookup starts from the last matched segment, and both
					// branches try its result first.
					nearbySegmentResult = frd.Get_IsOnRouteSegment_FromWalkingRoute(fr1, vehicleMovement.Heading, FixedRoute_previousSegmentIndex, minDist);

					if(FixedRoute_GotOnRoute==false)
					{
						if (nearbySegmentResult.IsIndexValid)
						{
							closestSegmentIndex = nearbySegmentResult.SegmentIndex;
						}
						else
						{
							//At some places where we have closely parallel segments in close proximity e.g. local and expressway have> 85% overlap at many places
							//we mostly end up being in not on route so we try the bounding rectangle to see if we match
							nearbySegmentResult = frd.Get_IsOnRouteSegment_FromBoundingRectangle(latitude, longitude, heading, 0);
							if (nearbySegmentResult.IsIndexValid)
							{
								closestSegmentIndex = nearbySegmentResult.SegmentIndex;
							}
						}

						// A direct or bounding-rectangle hit puts the vehicle on route at once,
						// with no hysteresis.
						if (nearbySegmentResult.IsIndexValid)
						{
							updateLocationResult.GotOnRoute = true;
							updateLocationResult.IsOffRoute = false;
							NotGotOnRouteFoundSegmentMatchCounter = 0;
							FixedRoute_PreviousPointOnRoute = frpt;
							NotGotOnRouteDistanceMoved = 0;
							NotGotOnRouteFoundSegmentMatchCounter = 0;
						}
						else
						{
							// With no valid previous segment to walk from, a first-match search
							// over the route is used instead.
							if (FixedRoute_previousSegmentIsValid == false)
							{
								nearbySegmentResult = frd.FindFirstSegmentMatch(latitude, longitude, m_CurrentHeading);

								if (nearbySegmentResult.IsIndexValid)
								{
									closestSegmentIndex = nearbySegmentResult.SegmentIndex;
								}
							}
							else
							{
								nearbySegmentResult = frd.FindSegmentMatch(FixedRoute_PreviousPointOnRoute, frpt, m_CurrentHeading, FixedRoute_previousSegmentIndex);

								if (nearbySegmentResult.IsIndexValid)
								{
									closestSegmentIndex = nearbySegmentResult.SegmentIndex;
								}
							}

							if (nearbySegmentResult.IsResultGood)
							{
								NotGotOnRouteFoundSegmentMatchCounter++;
								NotGotOnRouteDistanceMoved += vehicleMovement.DistanceMovedInMeters;

								

								// Example: the 6th consecutive good match after 120 m moved passes
								// (6 > 5 and 120 > 100). Otherwise it takes the 11th good match,
								// whatever the distance.
								if ((NotGotOnRouteFoundSegmentMatchCounter > NGOR_MATCH_COUNT_LEVEL2) || ((NotGotOnRouteDistanceMoved > NGOR_DISTANCE_MOVED_THRESHOLD) && (NotGotOnRouteFoundSegmentMatchCounter > NGOR_MATCH_COUNT_LEVEL1)))
								{
									NotGotOnRouteFoundSegmentMatchCounter = 0;
									updateLocationResult.GotOnRoute = true;
									updateLocationResult.IsOffRoute = false;
									NotGotOnRouteDistanceMoved = 0;
									NotGotOnRouteFoundSegmentMatchCounter = 0;
								}
								else
								{
									updateLocationResult.GotOnRoute = false;
									updateLocationResult.IsOffRoute = true;
								}
							}
							else
							{
								// Any bad match restarts both counters, so the good matches must
								// be consecutive.
								NotGotOnRouteDistanceMoved = 0;
								NotGotOnRouteFoundSegmentMatchCounter = 0;
								updateLocationResult.GotOnRoute = false;
								updateLocationResult.IsOffRoute = true;
							}
						} //end else of not a index valid in the first part for finding via bounding rectangle


						FixedRoute_GotOnRoute = updateLocationResult.GotOnRoute;
						updateLocationResult.SegmentIndex = closestSegmentIndex;
						FixedRoute_previousSegmentIndex = closestSegmentIndex;
						FixedRoute_previousSegmentIsValid = nearbySegmentResult.IsIndexValid;
					}  // end of when not got on route 
					else
					{
						if (nearbySegmentResult.IsIndexValid)
						{
							closestSegmentIndex = nearbySegmentResult.SegmentIndex;
						}
						else
						{
							// This fallback passes the reported heading, while the off-route
							// branch passes m_CurrentHeading.
							nearbySegmentResult = frd.FindSegmentMatch(FixedRoute_PreviousPointOnRoute, frpt, heading, FixedRoute_previousSegmentIndex);
							if (nearbySegmentResult.IsIndexValid)
							{
								closestSegmentIndex = nearbySegmentResult.SegmentIndex;
							}
						}

						if (nearbySegmentResult.IsResultGood == false)
						{
							GotOnRouteNotFoundSegmentMatchCounter++;

							GotOnRouteNotFoundSegmentMatchDistanceMoved += vehicleMovement.DistanceMovedInMeters;
							// Example: at 60 m per fix, the 2nd failure already passes 100 m. With
							// short steps, the 4th failure (count 4 > 3) switches to off route.
							if (GotOnRouteNotFoundSegmentMatchCounter > GOR_MATCH_COUNT_LEVEL1 || GotOnRouteNotFoundSegmentMatchDistanceMoved > GOR_DISTANCE_MOVED_THRESHOLD)
							{
								GotOnRouteNotFoundSegmentMatchCounter = 0;
								updateLocationResult.GotOnRoute = false;
								updateLocationResult.IsOffRoute = true;
								FixedRoute_previousSegmentIndex = nearbySegmentResult.SegmentIndex;
								FixedRoute_previousSegmentIsValid = nearbySegmentResult.IsIndexValid;
								GotOnRouteNotFoundSegmentMatchDistanceMoved = 0;
								GotOnRouteNotFoundSegmentMatchCounter = 0;
							}
							else
							{
								// Below both thresholds, the vehicle stays on route and keeps the
								// previous segment, so a brief mismatch doesn't move guidance.
								updateLocationResult.GotOnRoute = true;
								updateLocationResult.IsOffRoute = false;
								closestSegmentIndex = FixedRoute_previousSegmentIndex;
							}
						}
						else
						{
							updateLocationResult.GotOnRoute = true;
							updateLocationResult.IsOffRoute = false;
							FixedRoute_previousSegmentIndex = closestSegmentIndex;
							FixedRoute_previousSegmentIsValid = nearbySegmentResult.IsIndexValid;
							FixedRoute_PreviousPointOnRoute = frpt;
							GotOnRouteNotFoundSegmentMatchDistanceMoved = 0;
							GotOnRouteNotFoundSegmentMatchCounter = 0;
						}
					}  // end of when got on route

				} // end of if (vehicleMovement.IsMoved)
				else
					closestSegmentIndex = FixedRoute_previousSegmentIndex;

				// When the fix didn't count as moved, the previous segment and on-route state are
				// reported unchanged.
				updateLocationResult.SegmentIndex = closestSegmentIndex;

				FixedRoute_GotOnRoute = updateLocationResult.GotOnRoute;
			}
			catch (Exception ex)
			{
				string msg = ex.Message;
			}

			// Sits outside the try, so every on-route result, stationary ones included, moves the
			// last on-route point to this fix.
			if (updateLocationResult.GotOnRoute)
				FixedRoute_PreviousPointOnRoute = frpt;

			return updateLocationResult;
		}

		/// <summary>
		/// Above the speed threshold the reported heading is kept. Below it, movement counts only
		/// past the distance threshold, and the heading becomes the bearing between the two points.
		/// Example: at 4 mph, moving 8 m counts with a computed bearing, while moving 3 m is
		/// ignored.
		/// </summary>
		private VehicleMovementResult FixedRoute_GetUpdateVehicleMovement(FixedRoutePoint previousPoint, FixedRoutePoint currentPoint, double heading, double speedMph)
		{
			VehicleMovementResult result;
			result.IsMoved = false;
			result.Heading = heading;

			result.DistanceMovedInMeters = previousPoint.DistanceToInMeters(currentPoint);

			if (speedMph > m_SpeedThreshold)
			{
				result.IsMoved = true;
			}
			else if (result.DistanceMovedInMeters > m_DistanceMovementThresholdMeters)
			{
				result.IsMoved = true;
				result.Heading = previousPoint.BearingFromThisTo(currentPoint);
			}


			return result;
		}

		/// <summary>
		/// Collects segments near the point within the angle and distance tolerances and lets the
		/// route data choose one. With none nearby, the result stays invalid.
		/// </summary>
		private NearbySegmentResult IsOnRoute_UseBoundingRectangle(double dlat, double dlon, double bearing, FixedRouteFeaturesAndPoints frd)
		{
			NearbySegmentResult nsr = new NearbySegmentResult();
			nsr.IsIndexValid = false;


			List<NearbySegmentResult> nearbySegmentList = frd.Get_NearbySegments(
																																											dlat,
																																											dlon,
																																											bearing,
																																											FixedRoute_MinAngleVariance,
																																											FixedRoute_MinDistanceErrorMeters,
																																											0 //minDistance
																																											);

			if (nearbySegmentList.Count > 0)
			{
				nsr = frd.Get_IsOnRouteSegment_FromNearbySegmentResult(nearbySegmentList);
			}



			return nsr;
		}


	}
}
