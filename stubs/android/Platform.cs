// Stand-in for the Android platform (no Android SDK exists here): small platform types that the
// app's files use, written from how the app calls them. Members that only a device could honour
// (tone generator, soft keyboard) do nothing.
using System;

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
			public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
			public const string ManageExternalStorage = "android.permission.MANAGE_EXTERNAL_STORAGE";
		}
	}

	/// <summary>
	/// The platform's own resources; the app's are in its ResourceConstant.
	/// </summary>
	public static class Resource
	{
		public static class Id
		{
			public const int Home = 16908332;
		}
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation
	{
		Unspecified = -1,
		Portrait = 1,
	}

	public enum Permission
	{
		Denied = -1,
		Granted = 0,
	}
}

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
	}

	public enum BuildVersionCodes
	{
		O = 26,
	}

	public static class Build
	{
		public static class VERSION
		{
			public static BuildVersionCodes SdkInt => (BuildVersionCodes)Android.App.Device.Current.Sdk;
		}
	}

	public interface IBinder
	{
	}

	public class Looper : Java.Lang.Object
	{
		public static Looper MainLooper { get; } = new Looper();
	}

	public class Handler : Java.Lang.Object
	{
		/// <summary>
		/// The looper is ignored. Every post goes to the device's single UI queue, and Post always
		/// reports success.
		/// </summary>
		public Handler(Looper looper)
		{
		}

		public bool Post(Action action)
		{
			Android.App.Device.Current.Post(action);
			return true;
		}
	}

	public static class Environment
	{
		/// <summary>
		/// Gives the machine's temporary folder, unlike Android, which gives the root of the shared
		/// external storage.
		/// </summary>
		public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.IO.Path.GetTempPath());
	}
}

namespace Android.Graphics
{
	public struct Color
	{
		readonly string name;

		Color(string name)
		{
			this.name = name;
		}

		public static Color White => new Color("White");
		public static Color LightGreen => new Color("LightGreen");

		public override string ToString()
		{
			return name;
		}
	}

	public class Rect : Java.Lang.Object
	{
		public int Left, Top, Right, Bottom;
	}

	public class Insets : Java.Lang.Object
	{
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
	}
}

namespace Android.Media
{
	public enum Stream
	{
		System = 1,
	}

	public enum Tone
	{
		PropBeep = 27,
	}

	/// <summary>
	/// No sound: a device would play the tone.
	/// </summary>
	public class ToneGenerator : Java.Lang.Object
	{
		public ToneGenerator(Stream stream, int volume)
		{
		}

		public bool StartTone(Tone tone, int durationMs)
		{
			return true;
		}

		public void Release()
		{
		}
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string text;

		Uri(string text)
		{
			this.text = text;
		}

		public static Uri Parse(string uriString)
		{
			return new Uri(uriString);
		}

		public override string ToString()
		{
			return text;
		}
	}
}

namespace Android.Icu.Text
{
	public class Transliterator : Java.Lang.Object
	{
	}
}

namespace Android.Text
{
	public class TextUtils : Java.Lang.Object
	{
	}
}

namespace Android.Util
{
	public class Log : Java.Lang.Object
	{
	}
}

namespace Android.Animation
{
	public class Animator : Java.Lang.Object
	{
	}
}

namespace Android.Runtime
{
	public interface IJavaObject
	{
	}
}

namespace Android.Views.InputMethods
{
	public enum ShowFlags
	{
		Forced = 2,
	}

	/// <summary>
	/// No soft keyboard: the device has none to show or hide.
	/// </summary>
	public class InputMethodManager : Java.Lang.Object
	{
		public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, int flags)
		{
			return true;
		}

		public bool ShowSoftInput(Android.Views.View view, ShowFlags flags)
		{
			return true;
		}
	}
}

namespace Android.Locations
{
	public enum Availability
	{
		OutOfService = 0,
		TemporarilyUnavailable = 1,
		Available = 2,
	}

	public class Location : Java.Lang.Object
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public float Bearing { get; set; }
		public float Speed { get; set; }
	}

	public interface ILocationListener
	{
		void OnLocationChanged(Location location);
		void OnProviderDisabled(string provider);
		void OnProviderEnabled(string provider);
		void OnStatusChanged(string provider, Availability status, Android.OS.Bundle extras);
	}

	/// <summary>
	/// The GPS provider is always enabled; its fixes come from the device's gps command.
	/// </summary>
	public class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";

		internal readonly System.Collections.Generic.List<ILocationListener> Listeners = new();
		internal Location LastLocation;

		public bool IsProviderEnabled(string provider)
		{
			return provider == GpsProvider;
		}

		public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
		{
			// Provider, minimum time and minimum distance are ignored, so every gps fix reaches
			// each listener, and no location permission is checked. Android throttles updates by
			// those limits and throws a SecurityException when the permission is missing.
			Listeners.Add(listener);
		}

		public void RemoveUpdates(ILocationListener listener)
		{
			Listeners.Remove(listener);
		}

		public Location GetLastKnownLocation(string provider)
		{
			return provider == GpsProvider ? LastLocation : null;
		}
	}
}
