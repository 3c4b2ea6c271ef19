using PelreTo.Classes;
using PelreTo.Containers;
using FixedRoute;
using RouteGeometry;

namespace PelreTo.Activities;

/// <summary>
/// Screen showing the current stage, distances, times, pace and coordinates, fed either by live GPS
/// updates or by a timer-driven demo replay of the route points.
/// </summary>
[Activity(Label = "Follow Runner",
	MainLauncher = false,
	ScreenOrientation = ScreenOrientation.Portrait,
	Theme = "@style/AppTheme",
	Icon = "@mipmap/zalronor_logo_48x48")]
public class FollowRunnerActivity : AppCompatActivity
{
	#region Members

	private bool m_UseActionBar = true;                                                     // Set to true if this Activity will implement the action bar as the title bar for the activity.
	private bool m_UseOptionsMenu = true;                                // Set to true if this Activity will have options in the action bar.
	private bool m_UseLinearLayoutFocusHolder = true;                                       // Set to true if this Activity will use the LinearLayout with ID ll_FocusHolder to prevent
																							// the soft keyboard from opening automatically on Activity start.

	private int m_Layout = Resource.Layout.follow_runner_view;                                   // Layout file to inflate as the main display area for the Activity.
	private int m_toolbar = Resource.Id.toolbarBottom;                                      // The ID of the support.v7.Widget.Toolbar to use as the action/title bar.
	private int m_toolbar_menu = Resource.Menu.follow_runner_menu;                               // The ID of the menu view to inflate for this Activity.
	private int m_toolbar_icon = Resource.Drawable.toolbar_return_48x48;                    // The navigation icon to display on the left side of the action bar.
	private string m_toolbar_title = "Follow Runner";                                                    // The title to display in the action bar.
	private int m_ActionBarTitle = Resource.StringArray.text_stage_menu_header_items;       // The ID of a string-array to display in the action bar center if the title is not used

	/// <summary>
	/// Gate for live GPS updates; StartDemo clears it so replayed points and real fixes do not both
	/// write to the display, and StopDemo sets it again.
	/// </summary>
	private bool ProcessGpsUpdates = true;
	private int legId = -1;
	public Guidance _FixedRoute = Globals.FixedRoute;

	private bool demoRun;
	private bool isFileExists;

	#endregion Members

	#region Activity Setup

	private void Activity_Setup()
	{
		// Set this Activity's layout.
		this.SetContentView(m_Layout);

		if (m_UseActionBar)
		{
			// Only process action bar/title code if the activity requires it.

			// Find our action bar
			var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(m_toolbar);

			// Apply the action bar navigation icon to the left of the title

			toolbar.SetNavigationIcon(m_toolbar_icon);

			// Configure the actionbar/title bar
			SetSupportActionBar(toolbar);

			// Configure the actionbar/title bar
			SupportActionBar.Title = m_toolbar_title;

			// Up is handled in OnOptionsItemSelected as Android.Resource.Id.Home, which finishes
			// this Activity.
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SupportActionBar.SetHomeButtonEnabled(true);
			SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.ic_menu);			// NOTE!!!: uses a vector drawable

		}

		// Views must be looked up after SetContentView, or FindViewById returns null and later
		// display updates fail.
		SetupViews();
		SetupButtons();
	}

	#endregion Activity Setup

	#region Activity Views

	TextView stageNumber;
	TextView stageLength;
	TextView stageDistanceToStart;
	TextView stageDistanceToFinish;
	TextView stageTimeSinceStart;
	TextView stageTimeToFinish;
	TextView stageCurrentPace;
	TextView stageAveragePace;
	TextView stageLatitudeLongitude;

	Button ButtonStartDemo;
	Button ButtonPauseDemo;
	Button ButtonStopDemo;

	private void SetupViews()
	{
		stageNumber = FindViewById<TextView>(Resource.Id.tv_stageNumber);
		stageLength = FindViewById<TextView>(Resource.Id.tv_stageLength);
		stageDistanceToStart = FindViewById<TextView>(Resource.Id.tv_stageDistanceToStart);
		stageDistanceToFinish = FindViewById<TextView>(Resource.Id.tv_stageDistanceToFinish);
		stageTimeSinceStart = FindViewById<TextView>(Resource.Id.tv_stageTimeSinceStart);
		stageTimeToFinish = FindViewById<TextView>(Resource.Id.tv_stageTimeToFinish);
		stageCurrentPace = FindViewById<TextView>(Resource.Id.tv_stageCurrentPace);
		stageAveragePace = FindViewById<TextView>(Resource.Id.tv_stageAveragePace);
		stageLatitudeLongitude = FindViewById<TextView>(Resource.Id.tv_stageLatLong);
	}

	#endregion Activity Views

	#region Button Setup

	private void SetupButtons()
	{
	}

	#endregion Button Setup

	#region Models
	#endregion Models

	#region Activity Menu Controls

	/// <summary>
	/// Event handler for the 'onCreateOptionsMenu'.
	/// </summary>
	/// <param name="menu">  The options menu to inflate within  this Activity.</param>
	/// <returns>True to display the options menu.</returns>
	public override bool OnCreateOptionsMenu(IMenu menu)
	{
		// Inflate the options menu for this Activity.
		if (m_UseOptionsMenu)
		{
			// Only process the options menu if we are using one.

			// Use the xml definition file to create our menu view.

			MenuInflater.Inflate(m_toolbar_menu, menu);
		}

		// Return true to display the menu.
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
			case Android.Resource.Id.Home:
				Finish();
				break;

			// The fully qualified app Resource is needed here because Android.Resource is also in
			// scope in this switch.
			case global::PelreTo.Resource.Id.menu_Help:
				string instructions = PelreTo.Classes.HelpText.FollowRunnerActivity;
				PelreTo.Classes.Helpers.LoadHelp(this, instructions);
				break;
			case global::PelreTo.Resource.Id.menu_start_demo:
				StartDemo();
				break;

			case global::PelreTo.Resource.Id.menu_pause_demo:
				// The timer callback runs on a thread-pool thread, so it may still be running
				// briefly after the timer is disposed; with demoRun cleared it does not restart it.
				demoRun = false;
				PauseDemo();
				System.Threading.Thread.Sleep(10);
				break;

			case global::PelreTo.Resource.Id.menu_resume_demo:
				demoRun = true;
				ResumeDemo();
				System.Threading.Thread.Sleep(10);
				break;

			// Stop disposes the timer and restores live GPS processing, then ResetDemo rewinds the
			// trace-route demo points so the next start replays from the beginning.
			case global::PelreTo.Resource.Id.menu_stop_demo:
				StopDemo();
				System.Threading.Thread.Sleep(10);
				ResetDemo();
				break;

			case global::PelreTo.Resource.Id.menu_exit_demo:
				break;

		}
		// Every item, handled or not, falls through to the base handler, so its return value is
		// what the menu system sees.
		return base.OnOptionsItemSelected(item);
	}
	#endregion Activity Menu Controls

	#region Activity Overrides

	/// <summary>
	/// Message handler for the OnCreateMessage. This is the beginning of the Activity lifecycle.
	/// </summary>
	protected override void OnCreate(Bundle savedInstanceState)
	{
		base.OnCreate(savedInstanceState);
		Activity_Setup();
	}

	protected override void OnRestart()
	{
		base.OnRestart();
	}

	protected override void OnStart()
	{
		base.OnStart();
	}

	protected override void OnResume()
	{
		base.OnResume();
		// Any exception while reading the last location is caught so that resuming the screen
		// cannot crash it; the handler is subscribed after it all the same.
		try
		{
			Android.Locations.Location lastKnownLocation = Globals.Gps.GetLastKnownLocation;
			if (lastKnownLocation != null)
			{
				GeoPoint gp = new GeoPoint(GeoPoint.CoordinateTypes.Decimal,
					lastKnownLocation.Latitude,
					lastKnownLocation.Longitude,
					lastKnownLocation.Bearing);
			}
			else
			{
				GeoPoint gp = new GeoPoint(GeoPoint.CoordinateTypes.Decimal, 35.581961, -116.221113, 318.8);
			}
		}
		catch (Exception ex)
		{
			var msg = ex.Message;
		}
		// Subscribed on every resume and removed in OnPause, so the handler is attached at
		// most once while the screen is in the foreground.
		Globals.Gps.LocationChanged += Gps_LocationChanged;
	}

	protected override void OnPause()
	{
		base.OnPause();
		// Removing the handler here stops a paused screen from receiving location updates and
		// posting to views that are no longer shown.
		Globals.Gps.LocationChanged -= Gps_LocationChanged;
	}

	protected override void OnStop()
	{
		base.OnStop();
	}

	protected override void OnDestroy()
	{
		// The demo timer would otherwise keep feeding the route engine after the screen is gone.
		StopDemo();
		base.OnDestroy();
	}

	#endregion Activity Overrides

	#region Other Methods

	/// <summary>
	/// Opens HelpActivity with the text under the "Help" extra, the key HelpActivity.OnCreate reads
	/// back.
	/// </summary>
	void LoadHelp(string instructions)
	{
		Intent intent = new Intent(this, typeof(HelpActivity));
		intent.PutExtra("Help", instructions);
		StartActivityForResult(intent, 0);
	}


	#endregion Other Methods

	#region Testing Methods

	private double distanceToTurn = 0.0;

	int LocationUpdateCount = 0;
	GeoPoint PreviousUpdatePoint = null;

	int LastUpdateTick = Environment.TickCount;


	private Timer _Timer;
	private readonly object _TimerLock = new object();
	private int startDelayMs = 1000;
	private int periodMs =  500;
	private int demoUpdateRate = 2;
	private int demoJumpForwardSeconds = 10;
	private double demoUpdateCount = 0;
	private DateTime _DemoStartTime;

	/// <summary>
	/// Builds the GeoPoint on every fix, but only passes it on to the route engine while no demo is
	/// running.
	/// </summary>
	private void Gps_LocationChanged(object sender, Gps.LocationChangedEventArgs e)
	{
		GeoPoint geoPoint = new GeoPoint(GeoPoint.CoordinateTypes.Decimal,
			e.Location.Latitude,
			e.Location.Longitude,
			e.Location.Bearing);
		if (ProcessGpsUpdates)
		{
			UpdateRouteEngineLocation(geoPoint, e.Location.Speed);
		}

	}

	private int _RouteEngineDemoPointIndex = 0;
	/// <summary>
	/// Off-route results only refresh the coordinate line; the stage fields keep their last
	/// on-route values.
	/// </summary>
	private void UpdateRouteEngineLocation(GeoPoint geoPoint, float speedMetersPerSecond)
	{
		LocationUpdateCount++;

		var teamName = Globals.TeamName;
		var latitude = geoPoint.DecimalLatitude;
		var longitude = geoPoint.DecimalLongitude;
		double? heading = geoPoint.Heading;
		var localTime = DateTime.Now;

		CurrentStageProgressData _CurrentStageProgressData = 
			Globals.UpdateRouteEngineLocation(teamName, latitude, longitude, heading, localTime);

		if (_CurrentStageProgressData.IsOffRoute)
		{
			UpdaterRouteEngineLocationDisplay(geoPoint);
			return;
		}

		UpdateDisplay(_CurrentStageProgressData);
	}

	/// <summary>
	/// Demo variant: forces the stage start time to the demo start so elapsed time counts from when
	/// the demo began, then restarts the timer that GetRouteEngineDemoPoint paused.
	/// </summary>
	private void UpdateRouteEngineLocationDemo(GeoPoint geoPoint, DateTime startTime)
	{
		LocationUpdateCount++;

		var teamName = Globals.TeamName;
		var latitude = geoPoint.DecimalLatitude;
		var longitude = geoPoint.DecimalLongitude;
		double? heading = geoPoint.Heading;
		var localTime = DateTime.Now;

		CurrentStageProgressData _CurrentStageProgressData =
			Globals.UpdateRouteEngineLocation(teamName, latitude, longitude, heading, localTime);

		_CurrentStageProgressData.StartTime = startTime;

		if (_CurrentStageProgressData.IsOffRoute)
		{
			UpdaterRouteEngineLocationDisplay(geoPoint);
		}
		else
		{
			UpdateDisplay(_CurrentStageProgressData);
		}

		// Restarting here instead of using a periodic timer means the next point is scheduled only
		// after this one is processed, so replay callbacks never overlap.
		ResumeDemo();
	}

	/// <summary>
	/// Older fixed-route path: on the first off-route result it retries with the heading reversed,
	/// so travel in the opposite direction along a segment can still match.
	/// </summary>
	private void UpdateLocation(GeoPoint geoPoint, float speedMetersPerSecond)
	{
		LocationUpdateCount++;

		CurrentStageProgressData _CurrentStageProgressData = new CurrentStageProgressData();
		FixedRoutePoint frpTest = null;

		UpdateLocationResult result = Globals.FixedRoute.FixedRoute_UpdateLocation(geoPoint,
			geoPoint.Heading, 10);

		if (result.IsOffRoute)
		{
			//X degree course change
			double bearing = geoPoint.Heading;

			bearing += 180.0;
			// Wraps the reversed bearing back into range; 318.8 + 180 = 498.8 becomes 138.8 if the
			// range is 0 to 360.
			bearing = Helpers.NormalizeAngle(bearing);

			result = Globals.FixedRoute.FixedRoute_UpdateLocation(geoPoint, bearing, 10);
		}

		if (!result.IsOffRoute)
		{
			_CurrentStageProgressData.SegmentIndex = result.SegmentIndex;

			var turnListIndex = _FixedRoute.FixedRouteData.Get_Segment(result.SegmentIndex).TurnListIndex;
			_CurrentStageProgressData.StartTime = Globals.AllStageLengthsAndTimes[turnListIndex].StartTime;

			double distanceToTurn = 0.0;
			if (turnListIndex == 0)
			{
				// closest turn to the runner is at shapeIndex 0
				frpTest = _FixedRoute.FixedRouteData.Get_ShapePoint(result.SegmentIndex);

				// the returned distance is in meters
				distanceToTurn = _FixedRoute.FixedRouteData.Get_DistanceToTurnInMeters(frpTest, result.SegmentIndex) / 1609.34;
			}
			else
			{
				frpTest = new FixedRoutePoint(geoPoint.DecimalLatitude, geoPoint.DecimalLongitude);

				// the returned distance is in meters
				distanceToTurn = _FixedRoute.FixedRouteData.Get_DistanceToTurnInMeters(frpTest, result.SegmentIndex) / 1609.34;
			}

			// Stage numbers are one-based, while turnListIndex indexes StageLengths and
			// AllStageLengthsAndTimes from zero.
			_CurrentStageProgressData.StageIndex = turnListIndex + 1;
			_CurrentStageProgressData.Length = Globals.StageLengths[turnListIndex];
			_CurrentStageProgressData.DistanceToFinish = distanceToTurn;
			_CurrentStageProgressData.CurrentTime = DateTime.Now;
			_CurrentStageProgressData.CurrentLocation = geoPoint;

			double v = speedMetersPerSecond;
			// A speed of zero is passed through unchanged; the result depends on how
			// ConvertMetersPerSecondToMinutesPerMile handles that input.
			v = _CurrentStageProgressData.ConvertMetersPerSecondToMinutesPerMile(v);
			_CurrentStageProgressData.CurrentPaceMinutesPerMile = v;

			UpdateDisplay(_CurrentStageProgressData);

		}
		else
		{
			// We'll update the GPS coordinates while we're offCourse.
			UpdaterRouteEngineLocationDisplay(geoPoint);

		}

	}

	/// <summary>
	/// The route engine and timer deliver data on other threads, so all view writes are marshalled
	/// onto the UI thread.
	/// </summary>
	private void UpdateDisplay(CurrentStageProgressData data)
	{
		RunOnUiThread(new Action(() =>
		{
			stageNumber.Text = data.StageName;
			// "#0.00" always shows two decimals and at least one integer digit, e.g. 0.5 becomes
			// "0.50".
			stageLength.Text = data.Length.ToString("#0.00");
			stageDistanceToStart.Text = data.DistanceToStart.ToString("#0.00");
			stageDistanceToFinish.Text = data.DistanceToFinish.ToString("#0.00");

			stageTimeSinceStart.Text = Helpers.TimeSpanShort(data.TimeSinceStart);
			stageTimeToFinish.Text = Helpers.TimeSpanShort(data.CurrentPaceTimeToFinish);

			stageCurrentPace.Text = data.GetCurrentPaceMinutesSecondsPerMile;
			stageAveragePace.Text = data.GetAveragePaceMinutesSecondsPerMile;
			stageLatitudeLongitude.Text = data.CurrentLocation.ToShortString();
		}));
	}

	private void UpdaterRouteEngineLocationDisplay(GeoPoint geoPoint)
	{
		// The first off-route point is copied so later changes to the incoming point do not alter
		// the stored one.
		if (PreviousUpdatePoint == null)
		{
			PreviousUpdatePoint = geoPoint.Clone();
		}
		else
		{
			PreviousUpdatePoint.Distance(geoPoint, GeoPoint.UnitOfMeasure.Meter);
		}

		RunOnUiThread(new Action(() =>
		{
			stageLatitudeLongitude.Text = geoPoint.ToShortString();
		}));

	}








	/// <summary>
	/// Fixed-route demo step: only on-route points update the display, and StartDemo always
	/// restarts the timer and resets the demo start time and point index.
	/// </summary>
	private void demoUpdateLocation(GeoPoint geoPoint, DateTime startTime)
	{

		CurrentStageProgressData _CurrentStageProgressData = new CurrentStageProgressData();
		FixedRoutePoint frpTest = null;

		UpdateLocationResult result = Globals.FixedRoute.FixedRoute_UpdateLocation(geoPoint,
			geoPoint.Heading, 10);

		if (result.IsOffRoute)
		{
			//X degree course change
			double bearing = geoPoint.Heading;

			bearing += 180.0;
			bearing = Helpers.NormalizeAngle(bearing);

			result = Globals.FixedRoute.FixedRoute_UpdateLocation(geoPoint, bearing, 10);
		}

		if (!result.IsOffRoute)
		{
			_CurrentStageProgressData.SegmentIndex = result.SegmentIndex;

			var turnListIndex = _FixedRoute.FixedRouteData.Get_Segment(result.SegmentIndex).TurnListIndex;
			_CurrentStageProgressData.StartTime = startTime;

			double distanceToTurn = 0.0;
			if (turnListIndex == 0)
			{
				// closest turn to the runner is at shapeIndex 0
				frpTest = _FixedRoute.FixedRouteData.Get_ShapePoint(result.SegmentIndex);

				// the returned distance is in meters
				distanceToTurn = _FixedRoute.FixedRouteData.Get_DistanceToTurnInMeters(frpTest, result.SegmentIndex) / 1609.34;
			}
			else
			{
				frpTest = new FixedRoutePoint(geoPoint.DecimalLatitude, geoPoint.DecimalLongitude);

				// the returned distance is in meters
				distanceToTurn = _FixedRoute.FixedRouteData.Get_DistanceToTurnInMeters(frpTest, result.SegmentIndex) / 1609.34;
			}

			_CurrentStageProgressData.StageIndex = turnListIndex + 1;
			_CurrentStageProgressData.Length = Globals.StageLengths[turnListIndex];
			_CurrentStageProgressData.DistanceToFinish = distanceToTurn;
			_CurrentStageProgressData.CurrentTime = DateTime.Now;
			_CurrentStageProgressData.CurrentLocation = geoPoint;

			demoUpdateDisplay(_CurrentStageProgressData);

		}

		StartDemo();

	}

	private void demoUpdateDisplay(CurrentStageProgressData data)
	{
		RunOnUiThread(new Action(() =>
		{
			stageNumber.Text = data.StageIndex.ToString();
			stageLength.Text = data.Length.ToString("#0.00");
			stageDistanceToStart.Text = data.DistanceToStart.ToString("#0.00");
			stageDistanceToFinish.Text = data.DistanceToFinish.ToString("#0.00");

			stageTimeSinceStart.Text = string.Empty;
			stageTimeToFinish.Text = string.Empty;

			stageCurrentPace.Text = string.Empty;
			stageAveragePace.Text = string.Empty;
			stageLatitudeLongitude.Text = data.CurrentLocation.ToShortString();
		}));
	}


	/// <summary>
	/// The period is derived from the rate: 1000 / 2 = 500 ms, and the first tick fires after
	/// startDelayMs (1000 ms). demoUpdateRate must not be zero.
	/// </summary>
	private void StartDemo()
	{
		PauseDemo();
		ProcessGpsUpdates = false;
		demoRun = true;
		_DemoStartTime = DateTime.Now;
		_RouteEngineDemoPointIndex = 0;

		TimerCallback tcb = GetRouteEngineDemoPoint;
		periodMs = 1000 / demoUpdateRate;
		_Timer = new Timer(tcb, null, startDelayMs, periodMs);
	}

	private void PauseDemo()
	{
		lock (_TimerLock)
		{
			if (this._Timer != null)
			{
				this._Timer.Dispose();
				this._Timer = null;
			}
		}
	}

	private void ResumeDemo()
	{
		// Only creates a timer when none exists, so repeated resumes do not start parallel
		// replays, and only while the demo runs, so a tick that ends after Pause or Stop does
		// not restart it.
		lock (_TimerLock)
		{
			if (this._Timer == null && demoRun)
			{
				TimerCallback tcb = GetRouteEngineDemoPoint;
				periodMs = 1000 / demoUpdateRate;
				_Timer = new Timer(tcb, null, startDelayMs, periodMs);
			}
		}

	}

	private void StopDemo()
	{
		lock (_TimerLock)
		{
			demoRun = false;
			if (this._Timer != null)
			{
				this._Timer.Dispose();
				this._Timer = null;
			}
		}
		ProcessGpsUpdates = true;
	}

	private void ResetDemo()
	{
		demoUpdateCount = 0;
		_FixedRoute.ResetTraceRouteDemoPoints();
	}

	private void GetDemoPoint(object state)
	{
		var geoPoint = _FixedRoute.GetNextDemoPointOnTraceRoute(demoJumpForwardSeconds);
		StopDemo();
		demoUpdateCount++;
		demoUpdateLocation(geoPoint, _DemoStartTime);

	}

	/// <summary>
	/// Pauses first so that only one step is in progress at a time; UpdateRouteEngineLocationDemo
	/// resumes the timer afterwards.
	/// </summary>
	private void GetRouteEngineDemoPoint(object state)
	{
		PauseDemo();

		// Each tick advances demoJumpForwardSeconds route points, so with 10 points per tick at
		// 500 ms the replay covers 20 points per second.
		_RouteEngineDemoPointIndex += demoJumpForwardSeconds;
		if (_RouteEngineDemoPointIndex >= Globals._RouteEngine.RoutePoints.Count)
		{
			// Wraps to index 1, not 0, so route point 0 is never replayed after the first pass.
			_RouteEngineDemoPointIndex = 1;
		}

		var routePoint = Globals._RouteEngine.RoutePoints[_RouteEngineDemoPointIndex];
		GeoPoint gp = new GeoPoint(GeoPoint.CoordinateTypes.Decimal,
			routePoint.LatitudeDeg,
			routePoint.LongitudeDeg,
			routePoint.HeadingDeg.GetValueOrDefault());

		demoUpdateCount++;
		UpdateRouteEngineLocationDemo(gp, _DemoStartTime);
	}
	/// <summary>
	/// Advances the trace-route demo `steps` times by 5 each step and returns only the last point;
	/// with steps of 0 it returns an empty GeoPoint. The seconds argument is not used.
	/// </summary>
	private GeoPoint GetNextPointOnTraceRoute(int steps, double seconds)
	{
		// Demo - forward x steps in time and do a LocationChanged

		GeoPoint gp = new GeoPoint();
		for (int i = 0; i < steps; i++)
		{
			gp = _FixedRoute.GetNextDemoPointOnTraceRoute(5);
		}

		return gp;

	}

	#endregion Testing Methods

}
