// Stand-in for the Android platform (no Android SDK exists here): views, menus, layout inflation and
// widgets as the app's files use them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Graphics;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8,
	}

	public class View : Java.Lang.Object
	{
		internal readonly List<View> Children = new();
		internal Color? Background;

		public int Id { get; set; }
		public ViewStates Visibility { get; set; }
		public Java.Lang.Object Tag { get; set; }
		/// <summary>
		/// Always null here, while on Android an attached view has a window token.
		/// </summary>
		public Android.OS.IBinder WindowToken => null;

		public event EventHandler Click;

		public bool HasOnClickListeners => Click != null;

		internal void PerformClick()
		{
			Click?.Invoke(this, EventArgs.Empty);
		}

		public void SetBackgroundColor(Color color)
		{
			Background = color;
		}

		/// <summary>
		/// Leaves the rect unchanged and always returns true, unlike Android, which fills it with
		/// the visible bounds and returns false when the view is fully clipped.
		/// </summary>
		public bool GetLocalVisibleRect(Rect rect)
		{
			return true;
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)Find(id);
		}

		internal View Find(int id)
		{
			if (Id == id)
				return this;
			return Children.Select(child => child.Find(id)).FirstOrDefault(found => found != null);
		}
	}

	public class ViewGroup : View
	{
	}

	public class MotionEvent : Java.Lang.Object
	{
	}

	public class GestureDetector : Java.Lang.Object
	{
		public interface IOnDoubleTapListener
		{
			bool OnDoubleTap(MotionEvent e);
			bool OnDoubleTapEvent(MotionEvent e);
			bool OnSingleTapConfirmed(MotionEvent e);
		}
	}

	public class WindowInsets : Java.Lang.Object
	{
	}

	public interface IMenuItem
	{
		int ItemId { get; }
	}

	public interface IMenu
	{
	}

	internal class MenuItem : IMenuItem
	{
		public int ItemId { get; set; }
		public string Title;
	}

	internal class Menu : IMenu
	{
		public readonly List<MenuItem> Items = new();
	}

	public class MenuInflater : Java.Lang.Object
	{
		public void Inflate(int menuRes, IMenu menu)
		{
			var resources = Android.App.Device.Current.Resources;
			XNamespace android = "http://schemas.android.com/apk/res/android";
			foreach (XElement item in resources.Load("menu", "Menu", menuRes).Descendants("item"))
			{
				string id = ((string)item.Attribute(android + "id") ?? "").Split('/').Last();
				((Menu)menu).Items.Add(new MenuItem { ItemId = resources.IdOf("Id", id), Title = resources.Text((string)item.Attribute(android + "title")) });
			}
		}
	}

	/// <summary>
	/// Inflates a layout file: the element name picks the view class, and android:id,
	/// android:text and android:visibility are honoured.
	/// </summary>
	public class LayoutInflater : Java.Lang.Object
	{
		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			View view = Create(Android.App.Device.Current.Resources.Load("layout", "Layout", resource).Root);
			// With attachToRoot and a root, this stub still returns the inflated view, while
			// Android returns the root.
			if (attachToRoot && root != null)
				root.Children.Add(view);
			return view;
		}

		static View Create(XElement element)
		{
			var resources = Android.App.Device.Current.Resources;
			string name = element.Name.LocalName.Split('.').Last();
			// An element that names no view class here becomes a plain ViewGroup, where Android
			// fails with an InflateException.
			Type type = typeof(View).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(View).IsAssignableFrom(t)) ?? typeof(ViewGroup);
			View view = (View)Activator.CreateInstance(type);
			string id = (string)element.Attribute(android + "id");
			if (id != null)
				view.Id = resources.IdOf("Id", id.Split('/').Last());
			if (view is Android.Widget.TextView textView)
				textView.Text = resources.Text((string)element.Attribute(android + "text")) ?? "";
			string visibility = (string)element.Attribute(android + "visibility");
			if (visibility != null)
				view.Visibility = Enum.Parse<ViewStates>(visibility, true);
			foreach (XElement child in element.Elements())
				view.Children.Add(Create(child));
			return view;
		}
	}
}

namespace Android.Widget
{
	using Android.Views;

	public class TextView : View
	{
		public string Text { get; set; } = "";
	}

	public class Button : TextView
	{
	}

	public class EditText : TextView
	{
	}

	public class ImageView : View
	{
		internal int ImageResource;

		public void SetImageResource(int resId)
		{
			ImageResource = resId;
		}
	}

	public class LinearLayout : ViewGroup
	{
	}

	public class TableLayout : LinearLayout
	{
	}

	public abstract class BaseAdapter : Java.Lang.Object
	{
		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);

		/// <summary>
		/// Has no effect, because Rows asks the adapter for every row again each time the list is
		/// read or printed.
		/// </summary>
		public void NotifyDataSetChanged()
		{
		}
	}

	/// <summary>
	/// Shows its adapter's rows through GetView, handing each row its earlier view back for reuse.
	/// </summary>
	public class ListView : ViewGroup
	{
		readonly List<View> rows = new();

		public BaseAdapter Adapter { get; set; }

		internal IReadOnlyList<View> Rows()
		{
			int count = Adapter?.Count ?? 0;
			for (int position = 0; position < count; position++)
			{
				View row = Adapter.GetView(position, position < rows.Count ? rows[position] : null, this);
				if (position < rows.Count)
					rows[position] = row;
				else
					rows.Add(row);
			}
			return rows.Take(count).ToList();
		}
	}

	public enum ToastLength
	{
		Short = 0,
		Long = 1,
	}

	public class Toast : Java.Lang.Object
	{
		string text;

		public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration)
		{
			return new Toast { text = text };
		}

		public void Show()
		{
			Android.App.Device.Current.Toasts.Add(text);
		}
	}
}

namespace Android.Webkit
{
	/// <summary>
	/// Shows the URL it was given; no page is fetched.
	/// </summary>
	public class WebView : Android.Views.View
	{
		public WebSettings Settings { get; } = new WebSettings();
		public string Url { get; private set; }

		public void LoadUrl(string url)
		{
			Url = url;
		}
	}

	public class WebSettings : Java.Lang.Object
	{
		public bool JavaScriptEnabled { get; set; }
		public bool UseWideViewPort { get; set; }
		public bool LoadWithOverviewMode { get; set; }
		public bool SafeBrowsingEnabled { get; set; }
	}
}

namespace GitHub.ChrisBanes.PhotoViewLib
{
	using Android.Views;

	/// <summary>
	/// An image view whose double tap goes to its listener and whose zoom is a number.
	/// </summary>
	public class PhotoView : Android.Widget.ImageView
	{
		internal GestureDetector.IOnDoubleTapListener DoubleTapListener;

		public float Scale { get; private set; } = 1f;

		public void SetOnDoubleTapListener(GestureDetector.IOnDoubleTapListener listener)
		{
			DoubleTapListener = listener;
		}

		public void SetScale(float scale, bool animate)
		{
			Scale = scale;
		}
	}
}
