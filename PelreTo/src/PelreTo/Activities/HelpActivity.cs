using PelreTo.Containers;

namespace PelreTo.Activities;

/*  NOTE: Help.Activity: Review
 *              This is the example of the smallest Activity that uses all features
 *              - extended Activity
 *              - a support actionbar as the title
 *              - optional OptionsMenu for this Activity
 *              
 */

#region Help Activity

[Activity(Label = "Help",
	MainLauncher = false,
	ScreenOrientation = ScreenOrientation.Portrait,
	Theme = "@style/AppTheme",
	Icon = "@mipmap/zalronor_logo_48x48")]
public class HelpActivity : AppCompatActivity
{
	#region Members

	// Configuration constants
	private bool m_UseActionBar = true;			// Set to true if this Activity will implement the action bar as the title bar for the activity.
	/// <summary>
	/// Stays false, but OnCreateOptionsMenu never inflates help_menu anyway, so this flag has no
	/// effect.
	/// </summary>
	bool m_UseOptionsMenu = false;				// Set to true if this Activity will have options in the action bar.
	bool m_UseLinearLayoutFocusHolder = false;      // Set to true if this Activity will use the LinearLayout with ID ll_FocusHolder to prevent
													// the soft keyboard from opening automatically on Activity start.

	int m_Layout = Resource.Layout.helpview;        // Layout file to inflate as the main display area for the Activity.
	int m_toolbar = Resource.Id.toolbarBottom;              // The ID of the support.v7.Widget.Toolbar to use as the action/title bar.
	int m_toolbar_menu = Resource.Menu.help_menu;   // The ID of the menu view to inflate for this Activity.
	int m_toolbar_icon = Resource.Drawable.toolbar_return_48x48;     // The navigation icon to display on the left side of the action bar.
	string m_toolbar_title = "Instructions";            // The title to display in the action bar.
	int m_ActionBarTitle = Resource.StringArray.text_setup_toolbar_header_items;           // The ID of a string-array to display in the action bar center if the title is not used
	int m_ActionBarSubTitle = Resource.StringArray.text_setup_subtoolbar_header_items;
	#endregion Members

	#region Activity Setup

	/// <summary>
	/// Basic template setup. Setup the Layout and those toolbars, progress bar, menu widgets that are
	/// included.
	/// </summary>
	void Activity_Setup()
	{
		// If using the default ActionBar
		if (m_UseActionBar == true)
		{
			// Set this Activity's layout.
			this.SetContentView(m_Layout);

			// Find our action bar
			var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(m_toolbar);

			// Apply the action bar navigation icon to the left of the title
			toolbar.SetNavigationIcon(m_toolbar_icon);

			// Configure the actionbar/title bar
			SetSupportActionBar(toolbar);

			// Configure the actionbar/title bar
			SupportActionBar.Title = m_toolbar_title;

			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SupportActionBar.SetHomeButtonEnabled(true);
			SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.ic_menu);          // NOTE: ic_menu is a Vector Drawable (not a bitmap)
		}
		else
		{
			// Set this Activity's layout.
			this.SetContentView(m_Layout);
		}
	}
	#endregion Activity Setup
	#region Activity Menu Controls
	
	/// <summary>
	/// Event handler for the 'onCreateOptionsMenu'.
	/// </summary>
	/// <param name="menu"></param>
	/// <returns></returns>
	public override bool OnCreateOptionsMenu(IMenu menu)
	{
		return base.OnCreateOptionsMenu(menu);
	}

	/// <summary>
	/// Event handler for the 'OnOptionsItemSelected' event on the options menu.
	/// </summary>
	/// <param name="item">The menu item that was selected by the user.</param>
	/// <returns>True to signal that this event handler method handled processing of the selected menu item.</returns>
	public override bool OnOptionsItemSelected(IMenuItem item)
	{

		switch (item.ItemId)
		{
			case (Android.Resource.Id.Home):
				{
					Finish();
					break;
				}
		}
		return base.OnOptionsItemSelected(item);
	}

	#endregion Activity Menu Controls

	#region Other Methods and Activity Result Processor

	/// <summary>
	/// SetResult stores resultIntent itself, so the POP_TO_HOME extra added after the call is still
	/// returned to the caller.
	/// </summary>
	public void ReturnResult(bool ok, bool popToHome)
	{
		Intent resultIntent = new Intent();

		if (ok == true) SetResult(Result.Ok, resultIntent);
		else SetResult(Result.Canceled, resultIntent);

		// if the 'popToHome' flag is set we're going to head back to Activity A or the HomeActivity
		resultIntent.PutExtra("POP_TO_HOME", popToHome);
		Finish();
	}

	/// <summary>
	/// Always reports Ok and asks the caller to return to the home screen.
	/// </summary>
	void ReturnToParent()
	{
		// Send the return value back to the calling Activity's OnActivityResult.
		Intent resultIntent = new Intent();

		bool popToHome = true;
		SetResult(Result.Ok, resultIntent);
		resultIntent.PutExtra("POP_TO_HOME", popToHome);
		Finish();

	}

	#endregion Other Methods and Activity Result Processor

	#region Activity Overrides

	protected override void OnCreate(Bundle bundle)
	{
		base.OnCreate(bundle);
		// If the extra is missing this is null, and the help TextView shows empty.
		var instructions = Intent.GetStringExtra("Help");
		// Setup must run before the TextView lookup below, because SetContentView creates the
		// view.
		Activity_Setup();     // <0> See comments for this method


		FindViewById<TextView>(Resource.Id.textView_Help).Text = instructions;

	}

	/// <summary>
	/// Fixed instruction text using CRLF line breaks. The last step runs straight into the history
	/// header with no line break between them.
	/// </summary>
	string BuildHelpText()
	{
		return "-- Starting the Race --" + "\r\n" +
			   "\r\n" +
			   "1) Load the Application." +
			   "\r\n" +
			   "\r\n" +
			   "2) The GPS receiver is started and will display information about the current stage on the Main screen as soon as a location data is available. This may take a few minutes while the GPS engine is acquiring the satellite information." +
			   "\r\n" +
			   "\r\n" +
			   "3) Click 'View Stage Times' in the navigation bar." +
			   "\r\n" +
			   "\r\n" +
			   "4) The Stage Times view will be shown." +
			   "\r\n" +
			   "\r\n" +
			   "5) Click the 'Set Race Start Time' button at the top of the screen." +
			   "\r\n" +
			   "\r\n" +
			   "6) The Change Time view will be shown." +
			   "\r\n" +
			   "\r\n" +
			   "7) Change the time and click the save button at the bottom of the screen." +
			   "\r\n" +
			   "\r\n" +
			   "-- Recording Runners Time --" + "\r\n" +
			   "\r\n" +
			   "1) Navigate to the View Stage Times screen." +
			   "\r\n" +
			   "\r\n" +
			   "2) When the runner crosses the finish line of the stage click the 'Record Finish Time' button." +
			   "\r\n" +
			   "\r\n" +
			   "3) The runner's finish time and elapsed running time will be recorded." +
			   "\r\n" +
			   "\r\n" +
			   "4) If you did not click the button at the correct point but, know the finish time you can click the 'Change Times' button for that stage and set the corrected finish time." +
			   "--- MESSAGE HISTORY ---";
	}


	#endregion Activity Overrides

}

#endregion Help Activity
