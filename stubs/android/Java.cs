// Stand-in for the Android platform (no Android SDK exists here): the Java types that the app's
// files use, written from how the app calls them.
using System;

namespace Java.Lang
{
	/// <summary>
	/// Base of the platform objects. An int converts to and from it, as a view's Tag holds a row
	/// position.
	/// </summary>
	public class Object : IDisposable
	{
		object boxed;

		public static implicit operator Object(int value)
		{
			return new Object { boxed = value };
		}

		public static explicit operator int(Object value)
		{
			return (int)value.boxed;
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path)
		{
			AbsolutePath = path;
		}

		public string AbsolutePath { get; }
	}
}

// The app imports these namespaces without using a type from them; each holds one empty type so
// that the namespace exists.
namespace Java.Text
{
	public class SimpleDateFormat : Java.Lang.Object
	{
	}
}

namespace Java.Util
{
	public class Locale : Java.Lang.Object
	{
	}
}
