/*
 * Wraps the Android location service so that GPS fixes arrive as a .NET event. Initialize fetches
 * the location manager once and, only when the GPS provider is enabled, creates the private
 * listener. StartUpdates then registers that listener with the update interval and minimum
 * distance, so it needs a successful Initialize first. Each non-null fix the listener receives
 * goes through RaiseLocationChangedEvent to the LocationChanged subscribers. StopUpdates and
 * Dispose unregister the listener, and the two static flags are shared by every instance.
 */
using Android.Locations;
using PelreTo.Classes;
using System;
using System.Collections.Generic;
using System.Threading;

namespace PelreTo.Classes
{
	public class Gps : Java.Lang.Object
	{
		/// <summary>
		/// Minimum time between fixes in milliseconds, read only when StartUpdates registers the
		/// listener.
		/// </summary>
		public long UpdateInterval = 1000; // 1000 ms = 1 second

		LocationManager mLocationManager;
		private MyLocationListener mLocationListener;
		IList<string> mProviders;
		string mLocationProvder;

		public Android.Content.Context mContext;

		/// <summary>
		/// Minimum movement between fixes, passed along with UpdateInterval; it stays 0 unless set,
		/// so distance does not filter updates.
		/// </summary>
		public float MinimumDistancechangeInMeters;

		public static bool IsInitialized;

		public static bool IsProvidingUpdates;

		public bool Initialize()
		{
			// Later calls keep the first call's result: the listener exists only after a success.
			bool retval = mLocationListener != null;

			try
			{
				// This only runs once.
				if (mLocationManager == null)
				{
					// If GPS is disabled on the first call, the manager is kept but no listener is
					// made, so every later call returns false without checking the provider again.
					mLocationManager = (LocationManager)Android.App.Application.Context.GetSystemService("location");

					if (mLocationManager != null)
					{ 
						if (mLocationManager.IsProviderEnabled(LocationManager.GpsProvider))
						{
							mLocationProvder = LocationManager.GpsProvider;
							retval = true;

							{
								mLocationListener = null;
								mLocationListener = new MyLocationListener(this);
							}
						}
						else
						{
							{
								mLocationProvder = string.Empty;
								retval = false;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				retval = false;
			}

			IsInitialized = retval;
			return retval;
		}

		public void StopUpdates()
		{
			// With no manager or listener nothing is removed, and IsProvidingUpdates keeps its
			// value.
			if (mLocationManager != null && mLocationListener != null)
			{
				mLocationManager.RemoveUpdates(mLocationListener);
				IsProvidingUpdates = false;
			}
		}

		public bool StartUpdates()
		{
			// Always asks the GPS provider, whatever Initialize stored in mLocationProvder, and
			// always returns true.
			mLocationManager.RequestLocationUpdates(LocationManager.GpsProvider, UpdateInterval, MinimumDistancechangeInMeters, mLocationListener);
			IsProvidingUpdates = true;

			return IsProvidingUpdates;
		}

		public delegate void LocationChangedEventHandler(object sender, LocationChangedEventArgs e);

		public class LocationChangedEventArgs : EventArgs
		{
			public Android.Locations.Location Location;

			public LocationChangedEventArgs()
			{
			}

			public LocationChangedEventArgs(Android.Locations.Location location)
			{
				Location = location;
			}
		}

		public event LocationChangedEventHandler LocationChanged;

		public virtual void OnLocationChanged(LocationChangedEventArgs e)
		{
			if (LocationChanged != null)
			{
				LocationChanged(this, e);
			}
		}

		class MyLocationListener : Java.Lang.Object, Android.Locations.ILocationListener
		{
			public Gps ParentGps;

			public MyLocationListener(Gps parent)
			{
				ParentGps = parent;
			}

			void Android.Locations.ILocationListener.OnLocationChanged(Android.Locations.Location location)
			{
				// Null fixes are dropped here, so LocationChanged handlers always receive a
				// location.
				if (location != null)
				{
					ParentGps.RaiseLocationChangedEvent(location);
				}
			}

			public void OnProviderDisabled(string provider)
			{
			}

			public void OnProviderEnabled(string provider)
			{
			}

			public void OnStatusChanged(string provider, Android.Locations.Availability status,
				Android.OS.Bundle extras)
			{

			}
		}

		public bool IsLocationEnabled
		{
			get
			{
				return true;
			}
		}

		public Android.Locations.Location GetLastKnownLocation
		{
			get
			{
				// Uses the provider chosen in Initialize, which is an empty string when GPS was
				// disabled.
				return mLocationManager.GetLastKnownLocation(mLocationProvder);
			}
		}

		public void RaiseLocationChangedEvent(Android.Locations.Location location)
		{
			// Builds the arguments only when a handler is subscribed; the handlers then run on the
			// thread that delivered the fix.
			if (LocationChanged != null)
			{
				LocationChangedEventArgs args = new LocationChangedEventArgs(location);

				OnLocationChanged(args);
			}

		}

		protected override void Dispose(bool disposing)
		{
			// Updates are removed before the manager reference is cleared, since StopUpdates needs
			// that reference.
			StopUpdates();
			Thread.Sleep(0);

			mLocationManager = null;

			base.Dispose(disposing);
		}
	}
}
