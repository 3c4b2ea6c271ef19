/*
 * Runs the launcher screen. OnCreate loads the route and stage times through Globals, then builds
 * the toolbar and wires the menu buttons. Most buttons go through ButtonClick to StartActivity,
 * which opens a screen only once Globals.AllStageLengthsAndTimes has entries, and which opens the
 * two location screens only after the Gps is initialized. The runner table button skips that gate.
 * OnResume asks for location access, and OnRequestPermissionsResult either starts the Gps or sets
 * LocationDenied so that later resumes stop asking.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using PelreTo.Activities;
using PelreTo.Classes;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace PelreTo
{
    /// <summary>
    /// MainLauncher makes this the screen the app opens on, and ScreenOrientation locks it to
    /// portrait.
    /// </summary>
    [Activity(Label = "VelroVik VALREREL PRIVETO", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/AppTheme", Icon = "@drawable/mojave_rat_logo")]
    public class ParentActivity : AppCompatActivity
    {
        // This activity is the launch the menu that starts other activities
        const int REQUEST_EXTERNAL_STORAGE = 1;
        /// <summary>
        /// The request codes let OnRequestPermissionsResult tell apart which request answered, so
        /// each must differ from the others.
        /// </summary>
        const int LOCATION_REQUEST_CODE = 2;
        const int TIMEZONE_REQUEST_CODE = 3;

        public ParentActivity() : base()
        {

            return;
        }

        bool LoadFixedRouteData = true;
        /// <summary>
        /// Set when the user refuses location access. After that OnResume no longer asks, but
        /// StartActivity still asks when a location screen is tapped.
        /// </summary>
        bool LocationDenied = false;
        /// <summary>
        /// When false, Activity_Setup skips the toolbar.
        /// </summary>
        bool m_UseActionBar = true;
        /// <summary>
        /// When false, OnCreateOptionsMenu adds no items.
        /// </summary>
        bool m_UseOptionsMenu = true;

        // Associator view layout with this class
        int m_Layout = Resource.Layout.ParentActivity;
        int m_toolbar = Resource.Id.toolbar;
        int m_toolbar_icon = Resource.Drawable.PRIVETOLogoSmall;
        string m_toolbar_title = "Challenge Cup Relay";
        int m_OptionsMenu = Resource.Menu.ParentActivityMenu;



        /// <summary>
        /// Must run after base.OnCreate. SetContentView has to come first, because every
        /// FindViewById that follows, here and in RegisterButtons, looks up ids in this layout.
        /// </summary>
        void Activity_Setup()
        {
            // Set the GUI from the selected View layout
            SetContentView(m_Layout);

            if (m_UseActionBar == true)
            {
                // Looks up the toolbar by Resource.Id.toolbar, so the ParentActivity layout must
                // contain a toolbar with that id or the next calls fail on null.
                Toolbar tb = FindViewById<Toolbar>(Resource.Id.toolbar);
                // SupportActionBar exists only after this call, so the title must be set after it.
                SetSupportActionBar(tb);
                SupportActionBar.Title = m_toolbar_title;
                tb.SetLogo(Resource.Drawable.ChallengerIcon);
            }

            SetupUI();
        }

        void SetupUI()
        {
            RegisterButtons();
            return;
        }

        /// <summary>
        /// Each braced block scopes its own btn variable. Each handler passes its button's enum
        /// value to ButtonClick. Every id must exist in the layout, as the lookup result is used
        /// without a null check.
        /// </summary>
        void RegisterButtons()
        {
            {
                Button btn = FindViewById<Button>(Resource.Id.FollowRunner);
                btn.Click += delegate
                {
                    ButtonClick(MainActivityButtons.FollowRunner);
                };
            }

            {
                Button btn = FindViewById<Button>(Resource.Id.RecordStagetimes);
                btn.Click += delegate
                {
                    ButtonClick(MainActivityButtons.RecordStagetimes);
                };
            }

            {
                Button btn = FindViewById<Button>(Resource.Id.WhereAmI);
                btn.Click += delegate
                {
                    ButtonClick(MainActivityButtons.WhereAmI);
                };
            }

            {
                Button btn = FindViewById<Button>(Resource.Id.StageMaps);
                btn.Click += delegate
                {
                    ButtonClick(MainActivityButtons.StageMaps);
                };
            }

            {
                Button btn = FindViewById<Button>(Resource.Id.ViewRunnerTable);
                btn.Click += delegate
                {
                    ButtonClick(MainActivityButtons.ViewRunnerTable);
                };
            }

            {
                Button btn = FindViewById<Button>(Resource.Id.SetRaceStartTime);
                // Invisible hides the button but keeps its space in the layout. Its click handler
                // is still attached below.
                btn.Visibility = ViewStates.Invisible;
                btn.Click += delegate
                {
                    ButtonClick(MainActivityButtons.SetRaceStartTime);
                };
            }

        }


        /// <summary>
        /// Inflates the menu only when m_UseOptionsMenu is true. It still returns the base result,
        /// so the framework decides whether the menu is shown.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if(m_UseOptionsMenu == true)
            {
                MenuInflater.Inflate(Resource.Menu.ParentActivityMenu, menu);
            }
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// About goes through StartActivity, so it opens only once stage times are loaded. Help is
        /// shown through Helpers.LoadHelp, and Exit closes this launcher screen.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.InstructionsParentActivity:
                    StartActivity(ActivityNames.About);
                    break;

                case Resource.Id.InstructionHelp:
                    string instructions = HelpText.ParentActivity;
                    Helpers.LoadHelp(this, instructions);
                    break;

                case Resource.Id.ExitParentActivity:
                    this.Finish();
                    break;

                case Resource.Id.Settings:
                    break;
                default:
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        //-------------------------------------------------------------------------------------
        #region Activity events
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The theme is set before base.OnCreate, so it applies before any view is inflated.
            SetTheme(Resource.Style.AppTheme);
            base.OnCreate(savedInstanceState);

            // TickCount counts milliseconds, so the difference taken after the loads is their run
            // time in milliseconds.
            var TimerStart = System.Environment.TickCount;

            // The three loads run one after another on the UI thread, before the layout is set.
            // The screen appears only after all three return.
            Globals.LoadFixedRouteFromResourceSync();

            Globals.LoadStageTimes(false);
            Globals.InitializeRouteEngine();

            TimerStart = System.Environment.TickCount - TimerStart;

            // Runs last, so the buttons become active only after the route and stage times are
            // loaded.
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
            // Runs on every resume, so returning from another screen re-checks access, until the
            // user denies it: then only tapping a location screen asks again. If permission is
            // already granted it only calls InitializeGps, which does nothing once Gps is initialized.
            if (!LocationDenied)
                RequestAccessToLocation();
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        protected override void OnStop()
        {
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }


        /// <summary>
        /// The request code is the one given to ActivityCompat.RequestPermissions. The grantResults
        /// array follows the order of the permission array in that call.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            switch (requestCode)
            {
                case LOCATION_REQUEST_CODE:
                    // Only the first entry is checked, which is fine location given the order in
                    // RequestAccessToLocation. A grant of coarse location alone therefore counts
                    // as a denial here.
                    if ((grantResults != null) && (grantResults.Length > 0) && (grantResults[0] == Permission.Granted))
                    {
                        // Permission granted! Start location service
                        InitializeGps();
                    }
                    else
                    {
                        // Stops OnResume from asking again for the life of this activity instance.
                        LocationDenied = true;
                        Toast.MakeText(this, "You must enable Location access to use Where Am I or Follow Runner options", ToastLength.Short).Show();
                    }
                    break;
                case REQUEST_EXTERNAL_STORAGE:
                    // RequestAccessToExternalStorage asks for a single permission, so one granted
                    // entry is enough.
                    if ((grantResults != null) && (grantResults.Length > 0) && (grantResults[0] == Permission.Granted))
                    {
                        // Permission granted! 
                        Globals.LoadStageTimes(false);
                    }
                    else
                    {
                        Toast.MakeText(this, "You must allow access to external Storage to use this application", ToastLength.Short).Show();
                    }
                    break;

                // Both of the first two results must be granted before the time zone is set.
                case TIMEZONE_REQUEST_CODE:
                        // Needs two granted results.
                        if ((grantResults != null) && (grantResults.Length > 1) && (grantResults[0] == Permission.Granted) && (grantResults[1] == Permission.Granted))
                    {
                        SetTimeZoneToUTC0800();
                    }
                    else
                    {
                        Toast.MakeText(this, "The Time Zone was NOT set to UTC-08:00", ToastLength.Short).Show();
                    }
                    break; 

                default:
                    break;
            }
        }

        #endregion

        //-------------------------------------------------------------------------------------
        #region Loading maps,times

        private void CreateExternalFile()
        {
            String filename = "example.txt"; // File name
            String content = "This is an example of writing to an external file."; // Content

            // Write to the file using StreamWriter class
            string filePath = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, filename);

            // StreamWriter replaces any existing file at this path. The read below then prints
            // what was just written.
            using (var writer = new StreamWriter(filePath))
            {
                writer.Write(content);
            }

            // Read from the file using StreamReader class
            using (var reader = new StreamReader(filePath))
            {
                string line = reader.ReadToEnd();
                Console.WriteLine("Read from external file: " + line);
            }
        }

        /// <summary>
        /// Any failure returns an empty string, because the exception is swallowed, so a caller
        /// cannot tell a failed read from an empty resource.
        /// </summary>
        private string ReadTextFromResource(int resourceId)
        {
            string line = "";
            try
            {
                // Internal storage version of the above code (bypassing the need for READ_EXTERNAL_STORAGE permission)
                // Open the file from the app's Resource folder to avoid the need to request permissions
                using (Stream stream = Resources.OpenRawResource(resourceId))
                using (var reader = new StreamReader(stream))
                {
                    line = reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
            }
            return line;
        }
        
        public bool LoadFrdFromResource()
        {
            bool result = false;

            var nameSpace = GetNameSpace();
            var resourceFolder = "Resources.Files";
            var resourceFileName = "PRIVETORoute.frd";

            // Manifest resource names are the default namespace plus the folder path with dots,
            // then the file name, e.g. "PelreTo.Resources.Files.PRIVETORoute.frd".
            string resourcePath = nameSpace + "." + resourceFolder + "." + resourceFileName;
            string textData;

            // GetManifestResourceStream returns null when the name does not match an embedded
            // resource, and StreamReader then throws ArgumentNullException.
            using (Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcePath))
            using (var reader = new StreamReader(stream))
            {
                // Reads only the first line, and only when the resource is longer than 10000
                // bytes.
                if (reader.BaseStream.Length > 10000)
                {
                    textData = reader.ReadLine();
                }
                reader.Close();
            }

            return result;
        }


        public string GetNameSpace()
        {
            // Uses the runtime type, so a subclass declared in another namespace would change the
            // resource path built in LoadFrdFromResource.
            return GetType().Namespace;

        }

        #region GO TO NEW ACTIVITIES
        /// <summary>
        /// Turns a button value into the matching screen request. ViewRunnerTable calls its own
        /// method directly, so it bypasses the stage-times and Gps checks in StartActivity.
        /// </summary>
        void ButtonClick(MainActivityButtons value)
        {
            switch (value)
            {
                case MainActivityButtons.FollowRunner:
                    StartActivity(ActivityNames.FollowRunner);
                    break;

                case MainActivityButtons.RecordStagetimes:
                    StartActivity(ActivityNames.RecordStageTimes);
                    break;
                
                case MainActivityButtons.WhereAmI:
                    StartActivity(ActivityNames.Rover);
                    break;

                case MainActivityButtons.StageMaps:
                    StartActivity(ActivityNames.StageMaps);
                    break;
                
                case MainActivityButtons.ViewRunnerTable:
                    ViewRunnerTable();
                    break;
                
                case MainActivityButtons.SetRaceStartTime:
                    StartActivity(ActivityNames.SetRaceStartTime);
                    break;

                default:
                    break;

            }
        }

        /// <summary>
        /// Overloads the framework's StartActivity(Intent). Does nothing at all while no stage
        /// lengths and times are loaded.
        /// </summary>
        void StartActivity(ActivityNames value)
        {
            Intent intent = null;
            if (Globals.AllStageLengthsAndTimes.Count > 0) 
            {
                // Gps.IsInitialized is static, so this checks whether InitializeGps has ever
                // succeeded, not something tied to this screen. Only FollowRunner and Rover are
                // blocked without it.
                if (Gps.IsInitialized == false)
                {
                    if (value == ActivityNames.FollowRunner || value == ActivityNames.Rover)
                    {
                        Toast.MakeText(this, "You must enable Location access to use Where Am I or Follow Runner options", ToastLength.Short).Show();
                        // Asks again even after LocationDenied is set, so tapping a location
                        // screen is how the user can grant access later.
                        RequestAccessToLocation();
                        return;
                    }
                    
                }

                switch (value)
                {
                    case ActivityNames.About:
                        intent = new Intent(this, typeof(AboutActivity));
                        break;

                    case ActivityNames.FollowRunner:
                        intent = new Intent(this, typeof(FollowRunnerActivity));
                        break;

                    case ActivityNames.RecordStageTimes:
                        intent = new Intent(this, typeof(RecordStageTimesActivity));
                        break;

                    case ActivityNames.Rover:
                        intent = new Intent(this, typeof(RoverActivity));
                        break;

                    case ActivityNames.StageMaps:
                        intent = new Intent(this, typeof(StageMapsActivity));
                        break;

                    case ActivityNames.ViewRunnerTable:
                        intent = new Intent(this, typeof(ViewRunnerTable));
                        break;

                    case ActivityNames.SetRaceStartTime:
                        intent = new Intent(this, typeof(SetRaceStartTimeActivity));
                        break;

                    default:
                        break;
                }

                // No intent is built for a value without a case, so nothing opens.
                if (intent != null)
                {
                    LoadActivity(intent);
                }
            }
        }

        void LoadActivity(Intent intent)
        {
            // Uses request code 0 for every screen. OnActivityResult only passes the result on to
            // the base class.
            StartActivityForResult(intent, 0);
        }

        void LoadHelp(string instructions)
        {
            // The help text travels to HelpActivity under the extra key "Help".
            Intent intent = new Intent(this, typeof(HelpActivity));
            intent.PutExtra("Help", instructions);
            StartActivityForResult(intent, 0);
        }
        #endregion


        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }

        #endregion

        //-------------------------------------------------------------------------------------------
        #region - Secure GPS Access

        public void InitializeGps()
        {
            // The static flag keeps repeated resumes or permission results from creating a second
            // Gps. Initialize runs before StartUpdates.
            if (Gps.IsInitialized == false)
            {
                Globals.Gps = new Gps();
                Globals.Gps.Initialize();
                Globals.Gps.StartUpdates();
            }
        }


        public void RequestAccessToLocationOld()
        {
        }

        public void RequestAccessToLocation()
        {
            LocationManager locationManager = (LocationManager) GetSystemService(Context.LocationService);
            // Asks only when neither fine nor coarse location is granted, so either one already
            // granted goes straight to InitializeGps.
            if ((ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted) && (ContextCompat.CheckSelfPermission(this , Android.Manifest.Permission.AccessCoarseLocation) != Android.Content.PM.Permission.Granted))
            {
                // Requests both permissions in one dialog. The answer arrives later,
                // asynchronously, in OnRequestPermissionsResult with LOCATION_REQUEST_CODE.
                ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.AccessFineLocation, Android.Manifest.Permission.AccessCoarseLocation }, LOCATION_REQUEST_CODE); 
                return; // we need to wait until the user clicks on a permissions box and this handler is called with the user's permission response
            }

            InitializeGps();
        }

        public void RequestAccessToExternalStorage () 
        {
            // Asks for this permission through the runtime dialog; OnRequestPermissionsResult
            // then loads the stage times when it is granted.
            if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ManageExternalStorage) != Android.Content.PM.Permission.Granted)
            {
                ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.ManageExternalStorage }, REQUEST_EXTERNAL_STORAGE);
                return; // we need to wait until the user clicks on a permissions box and this handler is called with the user's permission response
            }

            // Permission is already held, so the stage times load at once without the dialog.
            Globals.LoadStageTimes(false);

        }

        public void RequestSetTimeZoneToUTC0800()
        {
        }

        public void SetTimeZoneToUTC0800()
        {
        }


        public void ViewRunnerTable()
        {
            // SdkInt 26 is Android 8.0. From that level on, the table opens in this app's
            // ViewRunnerTable activity; below it, Globals.URL_RunnerTable opens in a Custom Tab.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
            {
                Intent intent = new Intent(this, typeof(ViewRunnerTable));
                this.StartActivity(intent);
            }
            else
            {
                OpenUrlInCustomTabs(Globals.URL_RunnerTable);
            }
        }

        /// <summary>
        /// Colors the tab's toolbar with the app's primary color and hides the page title.
        /// LaunchUrl then opens the page over this activity.
        /// </summary>
        private void OpenUrlInCustomTabs(string url)
        {
            Android.Net.Uri uri = Android.Net.Uri.Parse(url);
            var customTabsIntentBuilder = new AndroidX.Browser.CustomTabs.CustomTabsIntent.Builder();

            customTabsIntentBuilder.SetToolbarColor(ContextCompat.GetColor(this, Resource.Color.app_primary_color));
            customTabsIntentBuilder.SetShowTitle(false);
            customTabsIntentBuilder.Build().LaunchUrl(this, uri);
        }


        #endregion


    }

}
