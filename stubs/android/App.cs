// Stand-in for the Android platform (no Android SDK exists here): activities, dialogs and the
// AndroidX helpers as the app's files use them. The device (Device.cs) drives their lifecycle.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
		public string Theme { get; set; }
		public string Icon { get; set; }
	}

	public enum Result
	{
		Canceled = 0,
		Ok = -1,
	}

	public class Application : ContextWrapper
	{
		public static Context Context { get; internal set; }
	}

	public class Activity : ContextWrapper
	{
		internal View Content;
		internal readonly Menu OptionsMenu = new();
		internal Activity Caller;
		internal int? RequestCode;
		internal Result ResultCode = Result.Canceled;
		internal Intent ResultData;
		internal bool Finishing;

		public Intent Intent { get; internal set; } = new Intent();
		public MenuInflater MenuInflater { get; } = new MenuInflater();
		public string Title { get; set; }

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnRestart()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnStop()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
		{
		}

		public virtual bool OnCreateOptionsMenu(IMenu menu)
		{
			return true;
		}

		public virtual bool OnOptionsItemSelected(IMenuItem item)
		{
			return false;
		}

		/// <summary>
		/// Saved state is always null in this stub, whereas Android passes the bundle saved before
		/// the activity was recreated.
		/// </summary>
		internal void Create() => OnCreate(null);
		internal void Start() => OnStart();
		internal void Restart() => OnRestart();
		internal void Resume() => OnResume();
		internal void Pause() => OnPause();
		internal void Stop() => OnStop();
		internal void Destroy() => OnDestroy();
		internal void ActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

		/// <summary>
		/// The theme is ignored in this stub; Android applies it to the activity.
		/// </summary>
		public void SetTheme(int resId)
		{
		}

		public void SetContentView(int layoutResID)
		{
			Content = new LayoutInflater().Inflate(layoutResID, null, false);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return Content == null ? null : Content.FindViewById<T>(id);
		}

		public void RunOnUiThread(Action action)
		{
			Device.Current.RunOnUiThread(action);
		}

		public void StartActivity(Intent intent)
		{
			Device.Current.StartActivity(this, intent, null);
		}

		public void StartActivityForResult(Intent intent, int requestCode)
		{
			Device.Current.StartActivity(this, intent, requestCode);
		}

		public void SetResult(Result resultCode, Intent data)
		{
			ResultCode = resultCode;
			ResultData = data;
		}

		public virtual void Finish()
		{
			Device.Current.Finish(this);
		}
	}

	public class Dialog : Java.Lang.Object
	{
		internal string Title;
		internal string Message;
		internal readonly List<(string text, EventHandler<DialogClickEventArgs> handler)> Buttons = new();

		public void SetTitle(string title)
		{
			Title = title;
		}

		public void SetMessage(string message)
		{
			Message = message;
		}

		public void Show()
		{
			Device.Current.OpenDialog = this;
		}
	}

	public class AlertDialog : Dialog
	{
		public void SetButton(string text, EventHandler<DialogClickEventArgs> handler)
		{
			Buttons.Add((text, handler));
		}

		public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler)
		{
			Buttons.Add((text, handler));
		}

		public void SetButton3(string text, EventHandler<DialogClickEventArgs> handler)
		{
			Buttons.Add((text, handler));
		}

		public class Builder : Java.Lang.Object
		{
			public Builder(Context context)
			{
			}

			public AlertDialog Create()
			{
				return new AlertDialog();
			}
		}
	}
}

namespace AndroidX.AppCompat.Widget
{
	public class Toolbar : Android.Views.ViewGroup
	{
		public string Title { get; set; }

		public void SetNavigationIcon(int resId)
		{
		}

		public void SetLogo(int resId)
		{
		}
	}
}

namespace AndroidX.AppCompat.App
{
	using AndroidX.AppCompat.Widget;

	public class ActionBar : Java.Lang.Object
	{
		readonly Toolbar toolbar;

		internal ActionBar(Toolbar toolbar)
		{
			this.toolbar = toolbar;
		}

		public string Title
		{
			get => toolbar.Title;
			set => toolbar.Title = value;
		}

		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
		{
		}

		public void SetHomeButtonEnabled(bool enabled)
		{
		}

		public void SetHomeAsUpIndicator(int resId)
		{
		}
	}

	public class AppCompatActivity : Android.App.Activity
	{
		public ActionBar SupportActionBar { get; private set; }

		public void SetSupportActionBar(Toolbar toolbar)
		{
			SupportActionBar = new ActionBar(toolbar);
		}
	}

	public class AlertDialog : Android.App.Dialog
	{
		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog dialog = new AlertDialog();

			public Builder(Android.Content.Context context)
			{
			}

			public Builder SetTitle(string title)
			{
				dialog.SetTitle(title);
				return this;
			}

			public Builder SetMessage(string message)
			{
				dialog.SetMessage(message);
				return this;
			}

			/// <summary>
			/// Buttons are appended to one list in call order, so calling SetPositiveButton twice
			/// in this stub adds two entries, while the AndroidX builder keeps only the last
			/// positive button.
			/// </summary>
			public Builder SetPositiveButton(string text, EventHandler<Android.Content.DialogClickEventArgs> handler)
			{
				dialog.Buttons.Add((text, handler));
				return this;
			}

			public Builder SetNegativeButton(string text, EventHandler<Android.Content.DialogClickEventArgs> handler)
			{
				dialog.Buttons.Add((text, handler));
				return this;
			}

			public AlertDialog Create()
			{
				return dialog;
			}
		}
	}
}

namespace AndroidX.Core.App
{
	public static class ActivityCompat
	{
		public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
		{
			Android.App.Device.Current.Prompt = (activity, permissions, requestCode);
			// The prompt covers the activity, which pauses until it is answered.
			Android.App.Device.Current.Post(activity.Pause);
		}
	}
}

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		public static Android.Content.PM.Permission CheckSelfPermission(Android.Content.Context context, string permission)
		{
			return Android.App.Device.Current.Granted.Contains(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
		}

		public static int GetColor(Android.Content.Context context, int id)
		{
			return context.Resources.GetColor(id);
		}
	}
}

namespace AndroidX.Core.Graphics
{
	public class Insets : Java.Lang.Object
	{
	}
}

namespace AndroidX.Browser.CustomTabs
{
	/// <summary>
	/// Shows the URL in a tab over the app; no page is fetched.
	/// </summary>
	public class CustomTabsIntent : Java.Lang.Object
	{
		public void LaunchUrl(Android.Content.Context context, Android.Net.Uri url)
		{
			Android.App.Device.Current.CustomTabUrl = url.ToString();
		}

		public class Builder : Java.Lang.Object
		{
			public Builder SetToolbarColor(int color)
			{
				return this;
			}

			public Builder SetShowTitle(bool showTitle)
			{
				return this;
			}

			public CustomTabsIntent Build()
			{
				return new CustomTabsIntent();
			}
		}
	}
}
