// Stand-in for an Android device (none exists here): it starts the app's launcher activity, keeps
// the activity stack, calls the lifecycle as Android does, runs the UI thread, answers permission
// prompts and dialogs, delivers GPS fixes and prints the screen. The commands are the ones in
// shared/DESIGN.md; tests call the same methods in-process.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public sealed class Device
	{
		public static Device Current { get; private set; }

		readonly Assembly app;
		readonly BlockingCollection<Action> queue = new();
		readonly Thread uiThread;
		// The GPS receiver outlives a restart of the app, as a device's does.
		static readonly Android.Locations.LocationManager locationManager = new();
		readonly List<Activity> stack = new();

		internal readonly Android.Content.Res.Resources Resources;
		internal readonly HashSet<string> Granted = new();
		internal readonly List<string> Toasts = new();
		internal readonly List<string> Crashes = new();
		internal (Activity activity, string[] permissions, int requestCode)? Prompt;
		internal Dialog OpenDialog;
		internal string CustomTabUrl;

		public int Sdk { get; }

		public Device(Assembly app, int sdk = 34)
		{
			this.app = app;
			Sdk = sdk;
			Current = this;
			Resources = new Android.Content.Res.Resources(app);
			Application.Context = new Application();
			System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
			uiThread = new Thread(() =>
			{
				foreach (Action action in queue.GetConsumingEnumerable())
				{
					try
					{
						action();
					}
					catch (Exception e)
					{
						// An exception on the UI thread is recorded and the queue keeps running,
						// unlike Android, where an uncaught exception ends the app's process.
						Crashes.Add(e.GetType().Name + ": " + e.Message);
					}
				}
			}) { IsBackground = true, Name = "UI" };
			uiThread.Start();
		}

		public Activity Top => stack.LastOrDefault();
		public bool Ended => stack.Count == 0;

		#region UI thread

		internal void Post(Action action)
		{
			queue.Add(action);
		}

		internal void RunOnUiThread(Action action)
		{
			if (Thread.CurrentThread == uiThread)
				action();
			else
				Post(action);
		}

		/// <summary>
		/// Runs the work on the UI thread and waits for it and for all that it posted.
		/// </summary>
		T Invoke<T>(Func<T> work)
		{
			T result = default;
			Exception error = null;
			using var done = new ManualResetEventSlim();
			Post(() =>
			{
				try
				{
					result = work();
				}
				catch (Exception e)
				{
					error = e;
				}
			});
			Post(done.Set);
			done.Wait();
			if (error != null)
				throw new InvalidOperationException(error.Message, error);
			return result;
		}

		void Invoke(Action work)
		{
			Invoke<object>(() =>
			{
				work();
				return null;
			});
		}

		#endregion

		#region Lifecycle

		internal Java.Lang.Object GetSystemService(string name)
		{
			switch (name)
			{
				case Context.LocationService:
					return locationManager;
				case Context.LayoutInflaterService:
					return new LayoutInflater();
				case Context.InputMethodService:
					return new Android.Views.InputMethods.InputMethodManager();
				default:
					return null;
			}
		}

		/// <summary>
		/// Starts the activity marked MainLauncher = true.
		/// </summary>
		public void Start()
		{
			Type launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			Invoke(() => StartActivity(null, new Intent(Application.Context, launcher), null));
		}

		internal void StartActivity(Activity caller, Intent intent, int? requestCode)
		{
			var activity = (Activity)Activator.CreateInstance(intent.Component);
			activity.Intent = intent;
			activity.Caller = caller;
			activity.RequestCode = requestCode;
			activity.Title = intent.Component.GetCustomAttribute<ActivityAttribute>()?.Label;
			Activity below = Top;
			below?.Pause();
			stack.Add(activity);
			activity.Create();
			activity.Start();
			activity.Resume();
			activity.OnCreateOptionsMenu(activity.OptionsMenu);
			below?.Stop();
		}

		/// <summary>
		/// Finishing is done after the caller's handler returns, as on Android.
		/// </summary>
		internal void Finish(Activity activity)
		{
			if (activity.Finishing)
				return;
			activity.Finishing = true;
			Post(() =>
			{
				bool wasTop = activity == Top;
				if (wasTop)
					activity.Pause();
				// The finishing activity is stopped and destroyed before the one below restarts.
				// Android does it the other way round: it resumes the activity below first and
				// only then stops and destroys the finished one.
				activity.Stop();
				activity.Destroy();
				stack.Remove(activity);
				Activity below = Top;
				if (wasTop && below != null)
				{
					if (activity.RequestCode.HasValue && activity.Caller == below)
						below.ActivityResult(activity.RequestCode.Value, activity.ResultCode, activity.ResultData);
					below.Restart();
					below.Start();
					below.Resume();
				}
			});
		}

		#endregion

		#region Commands

		/// <summary>
		/// Runs one command line of the table in DESIGN.md and returns the screen after it.
		/// </summary>
		public string Run(string line)
		{
			string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				return Show();
			string[] args = words.Skip(1).ToArray();
			try
			{
				switch (words[0])
				{
					case "show":
						break;
					case "tap":
						Tap(args[0], args.Length > 1 ? int.Parse(args[1]) : 0);
						break;
					case "doubletap":
						DoubleTap(args[0]);
						break;
					case "menu":
						Menu(args[0]);
						break;
					case "back":
						Back();
						break;
					case "allow":
						AnswerPrompt(true);
						break;
					case "deny":
						AnswerPrompt(false);
						break;
					case "dialog":
						PressDialogButton(string.Join(" ", args));
						break;
					case "gps":
						Gps(Number(args[0]), Number(args[1]), args.Length > 2 ? Number(args[2]) : 0, args.Length > 3 ? Number(args[3]) : 0);
						break;
					case "wait":
						Thread.Sleep(TimeSpan.FromSeconds(Number(args[0])));
						break;
					default:
						return "unknown command: " + words[0] + "\n" + Show();
				}
			}
			catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException || e is InvalidOperationException)
			{
				return "cannot " + line.Trim() + ": " + e.Message + "\n" + Show();
			}
			return Show();
		}

		static double Number(string text)
		{
			return double.Parse(text, CultureInfo.InvariantCulture);
		}

		public void Tap(string id, int row = 0)
		{
			Invoke(() =>
			{
				View view = FindVisible(id, row) ?? throw new ArgumentException("no visible view " + id + (row > 0 ? " in row " + row : ""));
				view.PerformClick();
			});
		}

		public void DoubleTap(string id)
		{
			Invoke(() =>
			{
				var photo = FindVisible(id, 0) as GitHub.ChrisBanes.PhotoViewLib.PhotoView ?? throw new ArgumentException("no double tap view " + id);
				photo.DoubleTapListener?.OnDoubleTap(new MotionEvent());
			});
		}

		public void Menu(string id)
		{
			Invoke(() =>
			{
				Activity top = Top ?? throw new InvalidOperationException("the app has ended");
				int itemId = id == "home" ? Android.Resource.Id.Home : top.OptionsMenu.Items.FirstOrDefault(i => Resources.NameOf("Id", i.ItemId) == id)?.ItemId
					?? throw new ArgumentException("no menu item " + id);
				top.OnOptionsItemSelected(new MenuItem { ItemId = itemId });
			});
		}

		public void Back()
		{
			Invoke(() =>
			{
				if (CustomTabUrl != null)
					CustomTabUrl = null;
				else if (OpenDialog != null)
					OpenDialog = null;
				else
					Top?.Finish();
			});
		}

		public void AnswerPrompt(bool allow)
		{
			Invoke(() =>
			{
				var prompt = Prompt ?? throw new InvalidOperationException("no permission prompt");
				Prompt = null;
				if (allow)
					Granted.UnionWith(prompt.permissions);
				var results = prompt.permissions.Select(p => allow ? Permission.Granted : Permission.Denied).ToArray();
				prompt.activity.OnRequestPermissionsResult(prompt.requestCode, prompt.permissions, results);
				if (prompt.activity == Top)
					prompt.activity.Resume();
			});
		}

		public void PressDialogButton(string text)
		{
			Invoke(() =>
			{
				Dialog dialog = OpenDialog ?? throw new InvalidOperationException("no dialog");
				int which = dialog.Buttons.FindIndex(b => string.Equals(b.text.Trim(), text, StringComparison.OrdinalIgnoreCase));
				if (which < 0)
					throw new ArgumentException("no dialog button " + text);
				OpenDialog = null;
				dialog.Buttons[which].handler?.Invoke(dialog, new DialogClickEventArgs(which));
			});
		}

		/// <summary>
		/// Delivers a GPS fix to the registered location listeners.
		/// </summary>
		public void Gps(double latitude, double longitude, double bearing = 0, double speed = 0)
		{
			Invoke(() =>
			{
				var location = new Android.Locations.Location { Latitude = latitude, Longitude = longitude, Bearing = (float)bearing, Speed = (float)speed };
				locationManager.LastLocation = location;
				foreach (var listener in locationManager.Listeners.ToList())
					listener.OnLocationChanged(location);
			});
		}

		View FindVisible(string id, int row)
		{
			int viewId = Resources.IdOf("Id", id);
			return Visible(Top?.Content).Select(v => v.view).FirstOrDefault(v => v.Id == viewId && (row == 0 || RowOf(v) == row));
		}

		int RowOf(View view)
		{
			foreach (var list in Visible(Top?.Content).Select(v => v.view).OfType<ListView>())
			{
				var rows = list.Rows();
				for (int i = 0; i < rows.Count; i++)
					if (Visible(rows[i]).Any(v => v.view == view))
						return i + 1;
			}
			return 0;
		}

		/// <summary>
		/// Every visible view with its depth, list rows included after their list.
		/// </summary>
		IEnumerable<(View view, int depth)> Visible(View view, int depth = 0)
		{
			if (view == null || view.Visibility != ViewStates.Visible)
				yield break;
			yield return (view, depth);
			IEnumerable<View> children = view is ListView list ? list.Rows() : view.Children;
			foreach (View child in children)
				foreach (var item in Visible(child, depth + 1))
					yield return item;
		}

		#endregion

		#region Screen

		/// <summary>
		/// The screen as text: activity and toolbar title, every visible view with an id and its
		/// text, list rows by number, the menu, an open dialog or prompt, and the toasts since the
		/// last look.
		/// </summary>
		public string Show()
		{
			return Invoke(() =>
			{
				var text = new StringBuilder();
				Activity top = Top;
				if (top == null)
					text.AppendLine("(the app has ended)");
				else
				{
					string title = (top as AndroidX.AppCompat.App.AppCompatActivity)?.SupportActionBar?.Title;
					text.AppendLine("== " + top.GetType().Name + ": " + (title ?? top.Title) + " ==");
					Print(text, top.Content, 0);
					if (top.OptionsMenu.Items.Count > 0)
						text.AppendLine("menu: " + string.Join(" ", top.OptionsMenu.Items.Select(i => Resources.NameOf("Id", i.ItemId))));
				}
				if (CustomTabUrl != null)
					text.AppendLine("custom tab: " + CustomTabUrl);
				if (OpenDialog != null)
					text.AppendLine("dialog: " + OpenDialog.Title + ": " + OpenDialog.Message + " " + string.Join(" ", OpenDialog.Buttons.Select(b => "[" + b.text.Trim() + "]")));
				if (Prompt != null)
					text.AppendLine("permission prompt: " + string.Join(", ", Prompt.Value.permissions) + " [allow] [deny]");
				foreach (string toast in Toasts)
					text.AppendLine("toast: " + toast);
				Toasts.Clear();
				foreach (string crash in Crashes)
					text.AppendLine("crash: " + crash);
				Crashes.Clear();
				return text.ToString();
			});
		}

		void Print(StringBuilder text, View view, int depth)
		{
			if (view == null || view.Visibility != ViewStates.Visible)
				return;
			string line = Describe(view);
			if (line != null)
				text.AppendLine(new string(' ', depth) + line);
			if (view is ListView list)
			{
				var rows = list.Rows();
				for (int i = 0; i < rows.Count; i++)
				{
					var row = new StringBuilder();
					Print(row, rows[i], 0);
					text.AppendLine(new string(' ', depth + 1) + "row " + (i + 1) + ": " + string.Join(" | ", row.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim())));
				}
			}
			else
				foreach (View child in view.Children)
					Print(text, child, depth + 1);
		}

		string Describe(View view)
		{
			string id = Resources.NameOf("Id", view.Id);
			string line;
			switch (view)
			{
				case ListView:
					line = "(list)";
					break;
				case AndroidX.AppCompat.Widget.Toolbar:
					return null;
				case TextView textView:
					line = "\"" + textView.Text + "\"";
					break;
				case Android.Webkit.WebView web:
					line = "web page " + web.Url + (web.Settings.JavaScriptEnabled ? " (JavaScript on)" : " (JavaScript off)");
					break;
				case GitHub.ChrisBanes.PhotoViewLib.PhotoView photo:
					line = "image " + Resources.NameOf("Drawable", photo.ImageResource) + " zoom " + photo.Scale.ToString("0.00", CultureInfo.InvariantCulture);
					break;
				default:
					line = null;
					break;
			}
			if (view.Background.HasValue && view.Background.Value.ToString() != "White")
				line = (line == null ? "" : line + " ") + "[" + view.Background.Value + "]";
			if (id == null && line == null)
				return null;
			return (id ?? "-") + (line == null ? "" : " " + line);
		}

		#endregion
	}
}
