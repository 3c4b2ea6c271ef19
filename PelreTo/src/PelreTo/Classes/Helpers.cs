/*
 * Static helpers for the Android activities: soft keyboard control, toasts that can be raised from
 * background threads, local date and time strings, run-time and pace formatting, a file-or-folder
 * check, angle wrapping, a short beep, opening the help screen, and alert dialogs. The methods
 * share no state, and each one takes the context or activity it works with. The dialog classes
 * build and show their dialog inside their constructors.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Threading;

using Android.Content.PM;


using Android.Animation;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.OS;
using Android.Util;

using Java.Util;
using Android.Views.InputMethods;
using Android.Locations;

using System.IO;
using Android.Media;
using PelreTo.Classes;
using System.Drawing;
using Insets = Android.Graphics.Insets;
using WindowInsets = Android.Views.WindowInsets;
using static Android.Icu.Text.Transliterator;

using System.Net.Http;

namespace PelreTo.Classes
{
	public class Helpers
	{
		#region Keyboard

		public static void Keyboard_Hide(Android.Content.Context context, Android.Widget.EditText et)
		{
			// Hides the soft keyboard of the window that holds the given edit text.
			InputMethodManager imm = (InputMethodManager)context.GetSystemService(Android.Content.Context.InputMethodService);
			imm.HideSoftInputFromWindow(et.WindowToken, 0);
		}

		public static void Keyboard_Show(Android.Content.Context context, Android.Widget.EditText et)
		{
			InputMethodManager imm = (InputMethodManager)context.GetSystemService(Android.Content.Context.InputMethodService);
			// Forced shows the keyboard even when the system would not show it by itself.
			imm.ShowSoftInput(et, ShowFlags.Forced);
		}



		#endregion Keyboard



		#region ShowToasts

		/// <summary>
		/// Shows a toast on the activity's UI thread.
		/// </summary>
		/// <param name="context">The activity that shows the toast.</param>
		/// <param name="text">The text to show.</param>
		/// <param name="duration">How long the toast is shown.</param>
		public static void ShowToast(Android.App.Activity context, string text, ToastLength duration)
		{
			try
			{
				// RunOnUiThread lets callers on any thread show the toast; any exception is
				// swallowed, so a failed toast fails silently.
				context.RunOnUiThread(() => { Android.Widget.Toast.MakeText(context, text, duration).Show(); });
			}
			catch (Exception e)
			{
				var temp = e.Message;
			}
		}

		public static void ShowToastOnUiThread(string text, ToastLength duration)
		{
			// Needed to specifically run off of toast because it was throwing exceptions when called. 
			// This was because it was being called within an async thread. 
			try
			{
				// A handler on the main looper reaches the UI thread without an activity, which is
				// why the toast uses the application context.
				var handler = new Handler(Looper.MainLooper);
				handler.Post(() => { Android.Widget.Toast.MakeText(Android.App.Application.Context, text, duration).Show(); });
			}
			catch (Exception e)
			{
				var temp = e.Message;
			}
		}

		#endregion ShowToasts





		#region DateTime

		public static string GetDateNow()
		{
			return DateTime.Now.ToString("yyyy-MM-dd");
		}

		public static string GetTimeNow()
		{
			// "HH" is the 24-hour clock, so 13:05 and 01:05 stay apart.
			return DateTime.Now.ToString("HH:mm:ss");
		}

		public static string GetDateTimeNow()
		{
			// Joins the two formats above with a space, in local time.
			return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		}

		/// <summary>
		/// The hours are the total hours, so 25 hours prints as 25:00:00.
		/// </summary>
		public static string TimeSpanShort(TimeSpan timeSpan)
		{
			string retval = string.Empty;

			// Example: 1 day, 1 hour, 5 minutes and 3 seconds has TotalHours of 25.08, which
			// truncates to 25 and gives 25:05:03; minutes and seconds are always two digits.
			string hours = ((int)timeSpan.TotalHours).ToString("#0");
			string minutes = timeSpan.Minutes.ToString("00");
			string seconds = timeSpan.Seconds.ToString("00");
			retval = hours + ":" + minutes + ":" + seconds;

			return retval;
		}

		/// <summary>
		/// The pace is in decimal minutes. Example: 8.5 gives 8:30 and 8.05 gives 8:03. A fraction
		/// of .9999 carries to the next minute.
		/// </summary>
		public static string MinutesAndSecondsPerMile(double pace)
		{
			string retval = string.Empty;

			double integerPortion = Math.Truncate(pace);
			double floatPortion = pace - integerPortion;

			// The fraction becomes whole seconds: 8.75 leaves 0.75, which times 60 is 45, giving
			// 8:45.
			floatPortion = Math.Round((floatPortion * 60), 0);
			if (floatPortion == 60)
			{
				integerPortion += 1;
				floatPortion = 0;
			}

			retval = integerPortion.ToString() + ":" + floatPortion.ToString("00");

			return retval;
		}

		#endregion DateTime


		#region File Operations

		public static bool FileFolderExists(string fileOrFolder)
		{
			try
			{
				// A path that names either a file or a folder counts, and any exception returns
				// false.
				if (File.Exists(fileOrFolder))
					return true;

				if (Directory.Exists(fileOrFolder))
					return true;

				return false;
			}
			catch
			{
				return false;
			}
		}

		#endregion File Operations



		#region Route Calculations

		public static double NormalizeAngle(double angle)
		{
			double newAngle = angle;
			// Example: 725 becomes 5 and -30 becomes 330; exactly 360 is left as 360, so results
			// lie from 0 to 360 inclusive.
			while (newAngle > 360.0)
				newAngle -= 360.0;
			while (newAngle < 0.0)
				newAngle += 360.0;
			return newAngle;
		}


		#endregion Route Calculations



		#region Miscellaneous functions

		/// <summary>
		/// Blocks the calling thread for duration milliseconds.
		/// </summary>
		public static void Beep(int duration, int volume)
		{
			// The generator is released only after the tone has played for its duration, since
			// releasing it stops the tone.
			ToneGenerator tone = new ToneGenerator(Android.Media.Stream.System, volume);
			tone.StartTone(Tone.PropBeep, duration);
			Thread.Sleep(duration);
			tone.Release();
		}

		private static System.Drawing.Rectangle GetEditTextRectangle(EditText et)
		{
			// Takes the part of the edit text that is visible in its own coordinates and turns its
			// edges into left, top, width and height.
			Rect rect = new Rect();
			et.GetLocalVisibleRect(rect);
			int left = rect.Left;
			int top = rect.Top;
			int width = rect.Right - left;
			int height = rect.Bottom - top;
			System.Drawing.Rectangle retval = new System.Drawing.Rectangle(left, top, width, height);

			return retval;
		}

		#endregion Miscellaneous functions


		public static void LoadHelp(Android.App.Activity activity, string instructions)
		{
			// The instructions travel in the Help extra, and request code 0 is passed to
			// StartActivityForResult.
			Intent intent = new Intent(activity, typeof(PelreTo.Activities.HelpActivity));

			intent.PutExtra("Help", instructions);

			activity.StartActivityForResult(intent, 0);
		}






		#region Dialog Boxes

		/// <summary>
		/// Shows an alert dialog whose OK button runs the callback and whose Cancel button runs
		/// nothing; either button closes the dialog.
		/// </summary>
		public class ShowOkCancelDialog
		{
			public delegate void Callback();
			private Callback cb;
			public ShowOkCancelDialog(Context context, string title, string message, Callback callback)
			{
				cb = callback;

				var dialog = new AlertDialog.Builder(context).Create();
				dialog.SetTitle(title);
				dialog.SetMessage(message);

				// SetButton and SetButton2 fill the positive and negative button slots.
				dialog.SetButton("   OK   ", Dialog_OkClicked);
				dialog.SetButton2(" Cancel ", Dialog_CancelClicked);

				dialog.Show();
			}

			public void Dialog_OkClicked(object sender, DialogClickEventArgs args)
			{
				cb.Invoke();
			}

			public void Dialog_CancelClicked(object sender, DialogClickEventArgs args)
			{
			}
		}

		public class ShowOkCancelDialogWithParameter
		{
			public delegate void Callback(object state);
			private Callback cb;

			/// <summary>
			/// The OK lambda captures the state object and passes it back to the callback when OK
			/// is pressed.
			/// </summary>
			public ShowOkCancelDialogWithParameter(Context context, string title, string message, Callback callback, object state)
			{
				cb = callback;

				var dialog = new AlertDialog.Builder(context).Create();
				dialog.SetTitle(title);
				dialog.SetMessage(message);

				dialog.SetButton("   OK   ", (object sender, DialogClickEventArgs args) =>
				{
					cb.Invoke(state);
				});
				dialog.SetButton2(" Cancel ", Dialog_CancelClicked);

				dialog.Show();
			}

			public void Dialog_CancelClicked(object sender, DialogClickEventArgs args)
			{
			}
		}

		public class Show2ButtonDialog
		{
			public delegate void Callback();
			private Callback cb;
			/// <summary>
			/// Shows a dialog with caller-supplied labels for the positive and negative buttons.
			/// </summary>
			public Show2ButtonDialog(Context context, string title, string message, string button1text, string button2text, Callback callback)
			{
				cb = callback;

				var dialog = new AlertDialog.Builder(context).Create();
				dialog.SetTitle(title);
				dialog.SetMessage(message);

				dialog.SetButton(button1text, Dialog_OkClicked);
				dialog.SetButton2(button2text, Dialog_CancelClicked);

				dialog.Show();
			}

			public void Dialog_OkClicked(object sender, DialogClickEventArgs args)
			{
			}

			public void Dialog_CancelClicked(object sender, DialogClickEventArgs args)
			{
			}
		}

		public class Show3ButtonDialog
		{
			public delegate void Callback();
			private Callback cb;
			/// <summary>
			/// Shows a dialog with caller-supplied labels in the positive, negative and neutral
			/// button slots.
			/// </summary>
			public Show3ButtonDialog(Context context, string title, string message, string button1text, string button2text, string button3text, Callback callback)
			{
				cb = callback;

				var dialog = new AlertDialog.Builder(context).Create();
				dialog.SetTitle(title);
				dialog.SetMessage(message);

				dialog.SetButton(button1text, (s, ev) =>
				{
				});
				dialog.SetButton2(button2text, (s, ev) =>
				{
				});
				dialog.SetButton3(button3text, (s, ev) =>
				{
				});

				dialog.Show();
			}
		}

		#endregion Dialog Boxes
	}
}
