/*
 * Shows one row per relay stage with the distance from the current position to that stage, fed
 * either by live GPS fixes or by a timer-driven demo that steps through the route engine's points.
 * OnCreate builds the toolbar and the list from StageLengths. OnResume subscribes to
 * Globals.Gps.LocationChanged and OnPause unsubscribes. Each fix goes through
 * Globals.UpdateRouteEngineLocation, and an on-route result makes UpdateAllStageDistances rewrite
 * every row on the UI thread. The demo shares ProcessGpsUpdates, demoRun and _Timer with that
 * path: StartDemo mutes live fixes, and each tick disposes its timer, feeds one point and then
 * re-arms only while demoRun is still set.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using PelreTo.Classes;
using PelreTo.Containers;
using FixedRoute;
using RouteGeometry.SystemBase;
using static PelreTo.Classes.Helpers;
using static PelreTo.Classes.Globals;
using Timer = System.Threading.Timer;

namespace PelreTo.Activities
{
    /// <summary>
    /// Portrait-only screen that is not the launcher; it is reached from elsewhere in the app and
    /// closes itself through the toolbar's home button.
    /// </summary>
    [Activity(Label = "Where Am I", MainLauncher = false, Icon = "@mipmap/mojave_rat_logo_48x48",
        ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/AppTheme")]
    public class RoverActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        #region Variables

        /// <summary>
        /// Gates the toolbar and support action bar setup in Activity_Setup; when false,
        /// SupportActionBar is never configured.
        /// </summary>
        private bool m_UseActionBar = true;
        /// <summary>
        /// Gates inflating m_toolbar_menu in OnCreateOptionsMenu; when false, no demo or help items
        /// appear in the menu.
        /// </summary>
        private bool m_UseOptionsMenu = true;
        private bool m_UseLinearLayoutFocusHolder = true;

        private int m_Layout = Resource.Layout.rover;
        private int m_toolbar = Resource.Id.toolbar;
        private int m_toolbar_menu = Resource.Menu.RoverPageMenu;
        private int m_toolbar_icon = Resource.Mipmap.mojave_rat_logo_48x48;
        /// <summary>
        /// This literal, not the m_ActionBarTitle resource, is what Activity_Setup assigns as the
        /// action bar title.
        /// </summary>
        private string m_toolbar_title = "Where Am I";
        private int m_ActionBarTitle = Resource.String.RoverPageTitle;

        /// <summary>
        /// Set by StartDemo and cleared by StopDemo under _TimerLock; ResumeDemo re-creates the
        /// timer only while it is true, which is how a stop wins over a tick already in flight.
        /// </summary>
        private bool demoRun;
        private bool isFileExists;

        private Button ButtonStartDemo;
        private Button ButtonPauseDemo;
        private Button ButtonStopDemo;

        private double distanceToTurn;
        /// <summary>
        /// Cleared by StartDemo and set again by StopDemo, so live GPS fixes and demo points never
        /// both drive the list.
        /// </summary>
        private bool ProcessGpsUpdates = true;

        private ListView ListView;
        /// <summary>
        /// One row per StageLengths entry, in the same order, so a row index is also a stage index
        /// into StageLengths.
        /// </summary>
        private List<RoverStageData> Items;
        private Classes.RoverAdapter Adapter;

        public int StageToHighlight;
        private int legId = -1;

        /// <summary>
        /// Captured from Globals.FixedRoute once, when the activity is constructed; the
        /// UpdateLocation methods match positions with Globals.FixedRoute but read segments and
        /// shape points through this field.
        /// </summary>
        public Guidance _FixedRoute = Globals.FixedRoute;

        private GeoPoint PreviousUpdatePoint;
        private Timer firstUpdateTimer;

        /// <summary>
        /// Demo timer whose callbacks run on thread-pool threads, so PauseDemo, ResumeDemo and
        /// StopDemo swap it under _TimerLock.
        /// </summary>
        private Timer _Timer;
        private readonly object _TimerLock = new object();

        /// <summary>
        /// Counts demo ticks handled by GetRouteEngineDemoPoint.
        /// </summary>
        private double demoUpdateCount;

        /// <summary>
        /// Delay before a newly created demo timer first fires; because every tick disposes and
        /// re-creates the timer, this, not periodMs, sets the spacing between demo points.
        /// </summary>
        private int startDelayMs = 1000;
        private int periodMs = 500;
        /// <summary>
        /// ResumeDemo derives periodMs from this with integer division: 2 gives 1000 / 2 = 500 ms,
        /// and 3 would give 333 ms.
        /// </summary>
        private int demoUpdateRate = 2;
        /// <summary>
        /// Number of route points skipped per demo tick, forwards or backwards; with 10, a forward
        /// run from index 0 visits points 10, 20, 30 and so on.
        /// </summary>
        private int demoJumpForwardSeconds = 10;

        public double OffsetDistance = 12.0;

        /// <summary>
        /// Index into Globals._RouteEngine.RoutePoints for the demo; StartDemo rewinds it to 0.
        /// </summary>
        private int _RouteEngineDemoPointIndex = 0;

        /// <summary>
        /// Stamped by StartDemo and passed along as the StartTime of every demo update until the
        /// next StartDemo.
        /// </summary>
        private DateTime _DemoStartTime;

        #endregion

        #region START

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The base AppCompat setup must run before any view or support action bar call below.
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.rover);
            Activity_Setup();
        }

        /// <summary>
        /// Loads m_Layout and, when m_UseActionBar is set, installs the toolbar before the list is
        /// built.
        /// </summary>
        private void Activity_Setup()
        {
            SetContentView(m_Layout);

            if (m_UseActionBar)
            {
                AndroidX.AppCompat.Widget.Toolbar toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(m_toolbar);
                toolbar.SetNavigationIcon(m_toolbar_icon);
                // The toolbar has to become the support action bar before SupportActionBar is used
                // below; until then that property gives no bar to configure.
                SetSupportActionBar(toolbar);

                SupportActionBar.Title = m_toolbar_title;
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
                // The up indicator is drawn as the help icon, but a tap on it still arrives as
                // Android's Home item, which finishes the activity.
                SupportActionBar.SetHomeAsUpIndicator(Resource.Mipmap.help_icon);
            }
            SetupViews();
        }
        
        private void SetupViews()
        {
            SetupListView();
        }

        /// <summary>
        /// Builds the rows from StageLengths and binds them to a new RoverAdapter; with an empty
        /// StageLengths the list has no rows.
        /// </summary>
        private void SetupListView()
        {
            Items = new List<RoverStageData>();

            RoverStageData item;

            for (int i = 0; i < StageLengths.Count; i++)
            {
                double length = StageLengths[i];

                // Each row starts with the stage's own length passed for both of the constructor's
                // distance values, so the list shows plain stage lengths until the first on-route
                // update arrives.
                item = new RoverStageData(i, length, length);

                Items.Add(item);
            }

            ListView = FindViewById<ListView>(Resource.Id.rover_ListView);

            // The adapter receives this same Items list; later updates write into rows through
            // Adapter.Items and then notify the adapter.
            Adapter = new Classes.RoverAdapter(this, Items);

            ListView.Adapter = Adapter;
        }

        #endregion

        #region TOP MENU

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if (m_UseOptionsMenu)
            {
                MenuInflater.Inflate(m_toolbar_menu, menu);
            }

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Home finishes the activity and returns true at once; every other case breaks out and
        /// falls through to the base handler.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case global::Android.Resource.Id.Home:
                    this.Finish();
                    return true;

                case Resource.Id.menu_rover_help:
                    {
                        string text = Classes.HelpText.WhereAmIActivity;
                        // This calls the static Helpers.LoadHelp, not the private LoadHelp of this
                        // class.
                        Classes.Helpers.LoadHelp(this, text);
                        break;
                    }

                case Resource.Id.toggleDirection:
                    {
                        // Flips the shared direction flag; GetRouteEngineDemoPoint reads it on its
                        // next tick, so a running demo changes direction without a restart.
                        Globals.DemoForwardDirection = !Globals.DemoForwardDirection;
                        break;
                    }

                case Resource.Id.startDemo:
                    {
                        StartDemo();
                        break;
                    }

                case Resource.Id.stopDemo:
                    {
                        // Stops the timer and re-enables live GPS processing; the short sleep
                        // gives a callback that is already running a moment to reach its demoRun
                        // check.
                        StopDemo();
                        Thread.Sleep(10);
                        break;
                    }

                case Resource.Id.resetDemo:
                    {
                        // Stops the demo before rewinding _FixedRoute's trace-route demo points;
                        // the route-engine index is rewound separately, by the next StartDemo.
                        StopDemo();
                        Thread.Sleep(10);
                        ResetDemo();
                        break;
                    }
                case Resource.Id.about:
                    {
                        break;
                    }

                default:
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        #endregion

        #region Handle Activity events

        /// <summary>
        /// Subscribes to GPS updates each time the screen returns, matched by the unsubscribe in
        /// OnPause, so only one handler is attached at a time.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            try
            {
                // Any exception from reading the last known location is caught, so the
                // subscription at the end of this method still happens.
                var lastLocation = Globals.Gps.GetLastKnownLocation;

                if (lastLocation != null)
                {
                    var lat = lastLocation.Latitude;
                    var lon = lastLocation.Longitude;
                    var brg = lastLocation.Bearing;

                    var lastGeoPoint = new GeoPoint(GeoPoint.CoordinateTypes.Decimal, lat, lon, brg);
                }
                else
                {
                    //Start with initial location of first stage for testing - Mine Pump
                    var startGeoPoint = new GeoPoint(GeoPoint.CoordinateTypes.Decimal, 35.581961, -116.221113, 318.8);
                }

            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }

            Globals.Gps.LocationChanged += Gps_LocationChanged;
        }

        protected override void OnPause()
        {
            base.OnPause();
            Globals.Gps.LocationChanged -= Gps_LocationChanged;
        }

        protected override void OnDestroy()
        {
            // The demo timer would otherwise keep feeding the route engine after the screen is gone.
            StopDemo();
            base.OnDestroy();
        }

        #endregion

        #region Button Events

        private void ButtonStartDemo_Click(object sender, EventArgs e)
        {
            ButtonPauseDemo.Text = "Pause";
            StartDemo();
        }

        /// <summary>
        /// Disposes the timer and clears demoRun; a later Start begins again at route point 0
        /// because StartDemo rewinds the index.
        /// </summary>
        private void ButtonPauseDemo_Click(object sender, EventArgs e)
        {
            StopDemo();
            Thread.Sleep(10);
            ButtonPauseDemo.Text = "Resume";
        }

        /// <summary>
        /// Stops the demo and rewinds the trace-route points, and puts the pause button label back
        /// to its initial text.
        /// </summary>
        private void ButtonStopDemo_Click(object sender, EventArgs e)
        {
            ButtonPauseDemo.Text = "Pause";
            StopDemo();
            Thread.Sleep(10);
            ResetDemo();
        }

        #endregion

        #region Load Help

        /// <summary>
        /// Opens HelpActivity with the text under the "Help" extra, using HELP_ACTIVITY as the
        /// request code.
        /// </summary>
        private void LoadHelp(string instructions)
        {
            Intent intent = new Intent(this, typeof(HelpActivity));
            intent.PutExtra("Help", instructions);
            StartActivityForResult(intent, HELP_ACTIVITY);
        }
        #endregion

        private const int HELP_ACTIVITY = 0;

        /// <summary>
        /// Raised by the app's Gps class; builds a decimal GeoPoint from the fix, with the fix
        /// bearing used as heading.
        /// </summary>
        private void Gps_LocationChanged(object sender, Classes.Gps.LocationChangedEventArgs e)
        {
            var geoPoint = new GeoPoint(GeoPoint.CoordinateTypes.Decimal,
                e.Location.Latitude,
                e.Location.Longitude, e.Location.Bearing);

            // StartDemo clears ProcessGpsUpdates and StopDemo sets it again, so live fixes are
            // ignored only while the demo runs.
            if (ProcessGpsUpdates)
            {
                UpdateRouteEngineLocation(geoPoint);
            }
        }

        /// <summary>
        /// Feeds one position to the shared route engine under the current team name and local
        /// time; a null or off-route result leaves every row as it was.
        /// </summary>
        private void UpdateRouteEngineLocation(GeoPoint geoPoint)
        {
            var teamName = Globals.TeamName;
            var lat = geoPoint.DecimalLatitude;
            var lon = geoPoint.DecimalLongitude;
            // The engine takes an optional heading, so the GeoPoint heading is widened to a
            // nullable double.
            var heading = (double?)geoPoint.Heading;
            var updateTime = DateTime.Now;

            var data = Globals.UpdateRouteEngineLocation(teamName, lat, lon, heading, updateTime);

            if (data != null && !data.IsOffRoute)
            {
                UpdateAllStageDistances(data.RelayLegIndex, data.DistanceToStart, data.DistanceToFinish);
            }
        }

        /// <summary>
        /// Matches a position against the fixed route, converts the distance to the next turn into
        /// miles and refreshes every row; any exception becomes a long toast.
        /// </summary>
        private void UpdateLocation(GeoPoint geoPoint)
        {
            try
            {
                var stageProgressData = new CurrentStageProgressData();
                FixedRoutePoint snapPoint = null;

                // The last argument, 10.0, is passed to the route matcher as a plain number on
                // every call in this class.
                UpdateLocationResult updateResult = Globals.FixedRoute.FixedRoute_UpdateLocation(geoPoint, geoPoint.Heading, 10.0);

                if (updateResult.IsOffRoute)
                {
                    // An off-route result is retried once with the heading turned around, so
                    // travel against the route direction can still match; 350 degrees becomes 530
                    // before NormalizeAngle.
                    var reverseHeading = geoPoint.Heading;
                    reverseHeading += 180;
                    reverseHeading = NormalizeAngle(reverseHeading);
                    updateResult = Globals.FixedRoute.FixedRoute_UpdateLocation(geoPoint, reverseHeading, 10.0);
                }

                if (!updateResult.IsOffRoute)
                {
                    stageProgressData.SegmentIndex = updateResult.SegmentIndex;

                    var turnListIndex = _FixedRoute.FixedRouteData.Get_Segment(updateResult.SegmentIndex).TurnListIndex;

                    double distanceToTurnInMiles = 0.0;

                    // For turn index 0 the distance is measured from the segment's shape point;
                    // for later turns it is measured from the raw position itself.
                    if (turnListIndex == 0) //  this is the special case when you are heading from Start to first turn. No need to split route.
                    {
                        snapPoint = _FixedRoute.FixedRouteData.Get_ShapePoint(updateResult.SegmentIndex);
                        // Dividing meters by 1609.34 gives miles, so 3218.68 m becomes 2.0 miles.
                        distanceToTurnInMiles = _FixedRoute.FixedRouteData.Get_DistanceToTurnInMeters(snapPoint, updateResult.SegmentIndex) / 1609.34;
                    }

                    else
                    {
                        snapPoint = new FixedRoutePoint(geoPoint.DecimalLatitude, geoPoint.DecimalLongitude);//Re-used variable for convenience
                        distanceToTurnInMiles = _FixedRoute.FixedRouteData.Get_DistanceToTurnInMeters(snapPoint, updateResult.SegmentIndex) / 1609.34;
                    }

                    // The turn list index is used directly as the stage index, so it must be
                    // smaller than StageLengths.Count.
                    stageProgressData.Length = StageLengths[turnListIndex];
                    stageProgressData.DistanceToFinish = distanceToTurnInMiles; //NOTE DistanceToStart is calculated so only DistanceToFinish is set

                    UpdateAllStageDistances(turnListIndex, stageProgressData.DistanceToStart, stageProgressData.DistanceToFinish);
                }
            }
            catch (Exception ex)
            {
                ShowToast(this, "Exception " + ex.Message, ToastLength.Long);
            }
        }

        /// <summary>
        /// Sets each row to the distance to that stage's start, working outward from the current
        /// stage; it may be called from timer or GPS threads, so all row writes are marshalled to
        /// the UI thread.
        /// </summary>
        public void UpdateAllStageDistances(int currentStage, double dts, double dtf)
        {
            double lengthsToStart = dts;
            double lengthsToFinish = dtf;

            RunOnUiThread(() =>
            {
                // For example, with StageLengths 3, 5, 4, 6, currentStage 2, dts 1.5 and dtf 2.5,
                // row 2 shows 1.5.
                Adapter.Items[currentStage].DistanceToStage = dts;

                // Earlier rows each add the length of the stage before them: row 1 gets 1.5 + 5 =
                // 6.5 and row 0 gets 6.5 + 3 = 9.5.
                for (int i = currentStage; i > 0; i--)
                {
                    lengthsToStart += StageLengths[i - 1];
                    Adapter.Items[i - 1].DistanceToStage = lengthsToStart;
                }

                // Later rows start at dtf and add the length of each stage passed: row 3 gets 2.5,
                // and a fifth row would get 2.5 + 6 = 8.5; the last row's length is never added.
                for (int i = currentStage; i < Items.Count - 1; i++)
                {
                    Adapter.Items[i + 1].DistanceToStage = lengthsToFinish;
                    lengthsToFinish += StageLengths[i + 1];
                }

                // The highlight moves to the current stage before the adapter redraws, so the
                // highlight and the distances change together.
                Adapter.StageToHighlight = currentStage;
                Adapter.NotifyDataSetChanged();
            });
        }

#region Old Demo
        /// <summary>
        /// Same matching and distance steps as UpdateLocation, but it also fills the one-based
        /// StageIndex, the times and the position, and it ends by calling StartDemo.
        /// </summary>
        private void demoUpdateLocation(GeoPoint geoPoint, DateTime startTime)
        {
            var stageProgressData = new CurrentStageProgressData();
            FixedRoutePoint snapPoint = null;

            UpdateLocationResult updateResult = Globals.FixedRoute.FixedRoute_UpdateLocation(geoPoint, geoPoint.Heading, 10.0);

            if (updateResult.IsOffRoute)
            {
                var reverseHeading = geoPoint.Heading;
                reverseHeading += 180;
                reverseHeading = NormalizeAngle(reverseHeading);
                updateResult = Globals.FixedRoute.FixedRoute_UpdateLocation(geoPoint, reverseHeading, 10.0);
            }

            if (!updateResult.IsOffRoute)
            {
                stageProgressData.SegmentIndex = updateResult.SegmentIndex;

                var turnListIndex = _FixedRoute.FixedRouteData.Get_Segment(updateResult.SegmentIndex).TurnListIndex;

                stageProgressData.StartTime = startTime;

                double distanceToTurnInMiles = 0.0;

                if (turnListIndex == 0) //  this is the special case when you are heading from Start to first turn. No need to split route.
                {
                    snapPoint = _FixedRoute.FixedRouteData.Get_ShapePoint(updateResult.SegmentIndex);
                    distanceToTurnInMiles = _FixedRoute.FixedRouteData.Get_DistanceToTurnInMeters(snapPoint, updateResult.SegmentIndex) / 1609.34;
                }

                else
                {
                    snapPoint = new FixedRoutePoint(geoPoint.DecimalLatitude, geoPoint.DecimalLongitude);//Re-used variable for convenience
                    distanceToTurnInMiles = _FixedRoute.FixedRouteData.Get_DistanceToTurnInMeters(snapPoint, updateResult.SegmentIndex) / 1609.34;
                }

                // StageIndex is one-based: turn index 0 gives stage 1.
                stageProgressData.StageIndex = turnListIndex + 1;
                stageProgressData.Length = StageLengths[turnListIndex];
                stageProgressData.DistanceToFinish = distanceToTurnInMiles; //NOTE DistanceToStart is calculated so only DistanceToFinish is set
                stageProgressData.CurrentTime = DateTime.Now;
                stageProgressData.CurrentLocation = geoPoint;

                UpdateAllStageDistances(turnListIndex, stageProgressData.DistanceToStart, stageProgressData.DistanceToFinish);
            }

            // StartDemo disposes any running timer and starts the route-engine demo again from
            // point 0.
            StartDemo();
        }

        /// <summary>
        /// Like the single-argument UpdateLocation but without a catch, so exceptions reach the
        /// caller; StartTime comes from AllStageLengthsAndTimes for the matched turn.
        /// </summary>
        private void UpdateLocation(GeoPoint geoPoint, DateTime startTime)
        {
            var stageProgressData = new CurrentStageProgressData();
            FixedRoutePoint snapPoint = null;

            UpdateLocationResult updateResult = Globals.FixedRoute.FixedRoute_UpdateLocation(geoPoint, geoPoint.Heading, 10.0);

            if (updateResult.IsOffRoute)
            {
                var reverseHeading = geoPoint.Heading;
                reverseHeading += 180;
                reverseHeading = NormalizeAngle(reverseHeading);
                updateResult = Globals.FixedRoute.FixedRoute_UpdateLocation(geoPoint, reverseHeading, 10.0);
            }

            if (!updateResult.IsOffRoute)
            {
                stageProgressData.SegmentIndex = updateResult.SegmentIndex;

                var turnListIndex = _FixedRoute.FixedRouteData.Get_Segment(updateResult.SegmentIndex).TurnListIndex;

                stageProgressData.StartTime = AllStageLengthsAndTimes[turnListIndex].StartTime;

                double distanceToTurnInMiles = 0.0;

                if (turnListIndex == 0) //  this is the special case when you are heading from Start to first turn. No need to split route.
                {
                    snapPoint = _FixedRoute.FixedRouteData.Get_ShapePoint(updateResult.SegmentIndex);
                    distanceToTurnInMiles = _FixedRoute.FixedRouteData.Get_DistanceToTurnInMeters(snapPoint, updateResult.SegmentIndex) / 1609.34;
                }

                else
                {
                    snapPoint = new FixedRoutePoint(geoPoint.DecimalLatitude, geoPoint.DecimalLongitude);//Re-used variable for convenience
                    distanceToTurnInMiles = _FixedRoute.FixedRouteData.Get_DistanceToTurnInMeters(snapPoint, updateResult.SegmentIndex) / 1609.34;
                }

                stageProgressData.Length = StageLengths[turnListIndex];
                stageProgressData.DistanceToFinish = distanceToTurnInMiles; //NOTE DistanceToStart is calculated so only DistanceToFinish is set

                UpdateAllStageDistances(turnListIndex, stageProgressData.DistanceToStart, stageProgressData.DistanceToFinish);
            }

            // Hands control back to the route-engine demo, restarting it from point 0.
            StartDemo();
        }

        private void UpdateDisplay(CurrentStageProgressData data)
        {
            RunOnUiThread(() =>
            {
            });
        }
        //Quick and dirty demo routine,not Forever and may not want to be in the main acitivty but works at startup for now.
        private void PerformFirstUpdate()
        {
            // First fires after 25 ms with a 1000 ms period; FirstUpdate disposes the timer on its
            // first call, so later periods do not fire.
            TimerCallback timerCallback = new TimerCallback(FirstUpdate);
            firstUpdateTimer = new Timer(timerCallback, null, 25, 1000);
        }

        //Quick and dirty demo routine,not Forever and may not want to be in the main acitivty but works at startup for now.
        private void FirstUpdate(Object state)
        {
            // Dispose of the timer object.
            firstUpdateTimer.Dispose();
            // Cleared so that a later PerformFirstUpdate creates a fresh timer.
            firstUpdateTimer = null;
        }

        /// <summary>
        /// Restarts the route-engine demo from point 0; PauseDemo runs first so a running timer is
        /// disposed rather than left firing alongside the new one.
        /// </summary>
        private void StartDemo()
        {
            PauseDemo();
            ProcessGpsUpdates = false;
            demoRun = true;

            _DemoStartTime = DateTime.Now;

            _RouteEngineDemoPointIndex = 0;

            TimerCallback timerCallback = new TimerCallback(GetRouteEngineDemoPoint);
            // The first tick comes after startDelayMs, 1000 ms with the defaults.
            _Timer = new Timer(timerCallback, null, startDelayMs, periodMs);
        }


        /// <summary>
        /// Disposes the timer but leaves demoRun set, which is what lets ResumeDemo create it again
        /// after a tick.
        /// </summary>
        private void PauseDemo()
        {
            lock (_TimerLock)
            {
                if (_Timer != null)
                {
                    _Timer.Dispose();
                    _Timer = null;
                }
            }
        }

        /// <summary>
        /// Re-arms the demo timer only if none exists and the demo has not been stopped.
        /// </summary>
        private void ResumeDemo()
        {
            lock (_TimerLock)
            {
                if (_Timer == null && demoRun)
                {
                    TimerCallback timerCallback = new TimerCallback(GetRouteEngineDemoPoint);
                    periodMs = 1000 / demoUpdateRate; //Two updates per second 
                    // The new timer is disposed again at the start of its first tick, so only its
                    // first firing, startDelayMs after this call, ever runs.
                    _Timer = new Timer(timerCallback, null, startDelayMs, periodMs);
                }
            }
        }

        /// <summary>
        /// A timer callback that is already running can still finish after Dispose; it then finds
        /// demoRun cleared and does not restart the timer.
        /// </summary>
        private void StopDemo()
        {
            // demoRun is cleared inside the same lock ResumeDemo takes, so a tick that is already
            // running cannot re-arm the timer after this point.
            lock (_TimerLock)
            {
                demoRun = false;
                if (_Timer != null)
                {
                    _Timer.Dispose();
                    _Timer = null;
                }
            }

            // Live GPS fixes drive the list again from here on.
            ProcessGpsUpdates = true;
        }

        /// <summary>
        /// Rewinds only the fixed route's trace-route demo points, used by GetDemoPoint and
        /// GetNextPointOnTraceRoute.
        /// </summary>
        private void ResetDemo()
        {
            _FixedRoute.ResetTraceRouteDemoPoints();
        }

        /// <summary>
        /// Advances the trace route steps times and returns the last point; with steps 0 it returns
        /// a default GeoPoint.
        /// </summary>
        private GeoPoint GetNextPointOnTraceRoute(int steps, double seconds)
        {
            GeoPoint geoPoint = new GeoPoint();

            for (int i = 0; i < steps; i++)
            {
                geoPoint = _FixedRoute.GetNextDemoPointOnTraceRoute(5);
            }

            return geoPoint;
        }

        /// <summary>
        /// One demo tick: it stops its own timer, moves the index by demoJumpForwardSeconds, sends
        /// that route point to the engine and leaves re-arming to UpdateRouteEngineLocationDemo.
        /// </summary>
        private void GetRouteEngineDemoPoint(Object state)
        {
            PauseDemo();

            var geoPoint = new GeoPoint();
            RoutePoint rp;

            if (Globals.DemoForwardDirection)
            {
                _RouteEngineDemoPointIndex = _RouteEngineDemoPointIndex + demoJumpForwardSeconds;
                // Wrapping to 1 keeps index + 1 in range; with 105 points, index 100 moves to 110,
                // which is at least 104, so it becomes 1.
                if (_RouteEngineDemoPointIndex >= Globals._RouteEngine.RoutePoints.Count - 1) _RouteEngineDemoPointIndex = 1;
                // Both forward and backward reads stay in range only with at least three route
                // points.
                rp = Globals._RouteEngine.RoutePoints[_RouteEngineDemoPointIndex];
                var rp2 = Globals._RouteEngine.RoutePoints[_RouteEngineDemoPointIndex + 1];
            }

            else
            {
                _RouteEngineDemoPointIndex = _RouteEngineDemoPointIndex - demoJumpForwardSeconds;
                // Going backwards, an index below 2 wraps to the last point; from 0 with 105
                // points, -10 becomes 104, and points 103 and 104 are read.
                if (_RouteEngineDemoPointIndex < 2) _RouteEngineDemoPointIndex = Globals._RouteEngine.RoutePoints.Count - 1;
                rp = Globals._RouteEngine.RoutePoints[_RouteEngineDemoPointIndex - 1];
                var rp2 = Globals._RouteEngine.RoutePoints[_RouteEngineDemoPointIndex];
            }

            var dtForDebugBreakpoint = Environment.TickCount;

            // A route point without a heading gets heading 0.
            geoPoint = new GeoPoint(GeoPoint.CoordinateTypes.Decimal, rp.LatitudeDeg, rp.LongitudeDeg,
                rp.HeadingDeg.GetValueOrDefault());

            demoUpdateCount++;

            // Every tick of one run reports the same _DemoStartTime.
            UpdateRouteEngineLocationDemo(geoPoint, _DemoStartTime);
        }

        /// <summary>
        /// Sends a demo position to the engine like the live path does, stamps the run's start time
        /// on the result and refreshes the rows when on route.
        /// </summary>
        private void UpdateRouteEngineLocationDemo(GeoPoint geoPoint, DateTime startTime)
        {
            var teamName = Globals.TeamName;
            var lat = geoPoint.DecimalLatitude;
            var lon = geoPoint.DecimalLongitude;
            var heading = (double?)geoPoint.Heading;
            var updateTime = DateTime.Now;

            var data = Globals.UpdateRouteEngineLocation(teamName, lat, lon, heading, updateTime);

            data.StartTime = startTime;

            if (!data.IsOffRoute)
            {
                UpdateAllStageDistances(data.RelayLegIndex, data.DistanceToStart, data.DistanceToFinish);
            }

            // Scheduling the next tick only after this update keeps ticks from overlapping; if
            // StopDemo ran meanwhile, demoRun is false and nothing is re-armed.
            ResumeDemo();
        }

        /// <summary>
        /// Takes the next trace-route point and stops the demo, which re-enables live GPS;
        /// UpdateLocation then restarts the route-engine demo through StartDemo.
        /// </summary>
        private void GetDemoPoint(Object state)
        {
            GeoPoint geoPoint = _FixedRoute.GetNextDemoPointOnTraceRoute(5);

            StopDemo();

            UpdateLocation(geoPoint, _DemoStartTime);
        }
#endregion
    }
}
