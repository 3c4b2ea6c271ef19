/*
 * Lets the user step start and finish times up or down one hour, minute or second at a time, then
 * store the start time. OnCreate sets the layout and toolbar. SetupLayoutObjects then finds each
 * view, attaches the click handlers and fills the start fields from
 * Globals.AllStageLengthsAndTimes at index LegId. Each plus or minus handler parses its text
 * field, steps and wraps the value, and writes it back, so the text fields hold the working state.
 * Save builds a DateTime from today's date and the start fields. Delete, after a confirmation,
 * stores the current moment. Both call Globals.SaveStageTimes and close.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Locations;
using Android.Content.PM;
using AndroidX.AppCompat.Widget;
using AndroidX.AppCompat.App;
using System;
using Android.Runtime;
using Android.Webkit;
using AndroidX.Core.Graphics;
using PelreTo.Classes;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace PelreTo.Activities
{
    //**********************************************************************************************
    [Activity(Label = "Set Race Start Time", MainLauncher = false, Icon = "@mipmap/zalronor_logo_48x48", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    //**********************************************************************************************
    public class SetRaceStartTimeActivity : AppCompatActivity
    {
        private Button _saveButtn;
        private Button _backButton;
        /// <summary>
        /// Holds the start time read from the stage list in SetupLayoutObjects. SaveClicked later
        /// replaces it with the value it builds.
        /// </summary>
        private DateTime _time;
        private DateTime _originalStartTime;
        private DateTime _originalFinishTime;
        /// <summary>
        /// Index into Globals.AllStageLengthsAndTimes. OnCreate resets it to 0 before any view is
        /// filled, so the start fields show the first entry.
        /// </summary>
        public int LegId;
        private Button startHourPlusBtn;
        private Button startMinutePlusBtn;
        private Button startSecondPlusBtn;
        private Button startHourMinusBtn;
        private Button startMinuteMinusBtn;
        private Button startSecondMinusBtn;

        private Button finishHourPlusBtn;
        private Button finishMinutePlusBtn;
        private Button finishSecondPlusBtn;
        private Button finishHourMinusBtn;
        private Button finishMinuteMinusBtn;
        private Button finishSecondMinusBtn;
        private Button amPMBtn;

        private TextView startHourTextView;
        private TextView startMinuteTextView;
        private TextView startSecondTextView;

        private TextView finishHourTextView;
        private TextView finishMinuteTextView;
        private TextView finishSecondTextView;
        // Using variables allows us to copy the code between activities and not have to make modifictions
        private int m_TitleId = Resource.String.app_name;
        private bool m_UseActionBar = true;
        private bool m_UseOptionsMenu = true;
        private bool m_UseLinearLayoutFocusHolder = false;
        private bool m_SetDisplayShowTitleEnabled = true;
        private bool m_SetDisplayHomeAsUpEnabled = true;
        private bool m_SetHomeButtonEnabled = true;
        private int m_Layout = Resource.Layout.activity_set_race_start_time;
        private int m_toolbar = Resource.Id.toolbar;
        private int m_toolbar_menu = Resource.Menu.home_menu_00;
        private int m_toolbar_icon = Resource.Drawable.zalronor_logo_48x48;
        private string m_toolbar_title = "Set Race Start Time";
        private int m_ActionBarTitle = Resource.String.test;
        private int m_ActionBarSubTitle = Resource.String.action_bar_subtitle;
        private int m_OptionsMenu = Resource.Menu.home_menu_00;

        //******************************************************************************************
        protected override void OnCreate(Bundle savedInstanceState)
        //******************************************************************************************
        {
            base.OnCreate(savedInstanceState);
            // Must be set before SetupLayoutObjects, which reads entry LegId to fill the start
            // fields.
            LegId = 0;
            // Inflates the layout first, because SetupLayoutObjects looks up views that exist only
            // after SetContentView.
            Activity_Setup();
            SetupLayoutObjects(LegId);
        }

        private void Activity_Setup()
        {
            //----------------------------------------------------
            // Display the toolbar and set the legs in the toolbar
            //----------------------------------------------------
            if (m_UseActionBar)
            {
                //-------------------------------------------
                // use this code when NoActionBar is inherited
                SetContentView(m_Layout);
                Toolbar toolbar = FindViewById<Toolbar>(m_toolbar);
                toolbar.SetNavigationIcon(m_toolbar_icon);
                // SupportActionBar refers to this toolbar only after SetSupportActionBar, so the
                // title and home-arrow calls below must follow it.
                SetSupportActionBar(toolbar);
                SupportActionBar.Title = m_toolbar_title;
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
                SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.ab_back);
            }
            else
            {
                SetContentView(m_Layout);
                //-------------------------------------------
            }
        }

        //******************************************************************************************
        protected override void OnResume()
        //******************************************************************************************
        {
            base.OnResume();
        }

        /// <summary>
        /// Inflates the menu only while m_UseOptionsMenu is true. The base call's result is
        /// returned either way.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if (m_UseOptionsMenu)
            {
                MenuInflater.Inflate(m_OptionsMenu, menu);
            }
            return base.OnCreateOptionsMenu(menu);
        }


        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The home arrow closes the screen without saving, so any stepped values in the
                // text fields are lost.
                case Android.Resource.Id.Home:
                    Finish();
                    break;

                // Opens help with this screen's text from HelpText through the shared
                // Helpers.LoadHelp.
                case Resource.Id.action_help:
                    string help = HelpText.SetRaceStartTimeActivity;
                    Helpers.LoadHelp(this, help);
                    break;
            }
            // Both handled cases still fall through to the base call instead of returning true.
            return base.OnOptionsItemSelected(item);
        }
       
        /// <summary>
        /// Must run after SetContentView. It looks up each stepper button and text field, attaches
        /// one handler per button, and shows the start time of entry LegId.
        /// </summary>
        private void SetupLayoutObjects(int stage)
        {
            FindViewById<TextView>(Resource.Id.m_SetRaceStartTimeHeading).Text = "Set Race Start Time";

            startHourPlusBtn = FindViewById<Button>(Resource.Id.start_hour_plus);
            startHourPlusBtn.Click += startHourPlusBtnClicked;
            startMinutePlusBtn = FindViewById<Button>(Resource.Id.start_minute_plus);
            startMinutePlusBtn.Click += startMinutePlusBtnClicked;
            startSecondPlusBtn = FindViewById<Button>(Resource.Id.start_second_plus);
            startSecondPlusBtn.Click += startSecondPlusBtnClicked;

            startHourMinusBtn = FindViewById<Button>(Resource.Id.start_hour_minus);
            startHourMinusBtn.Click += startHourMinusBtnClicked;
            startMinuteMinusBtn = FindViewById<Button>(Resource.Id.start_minute_minus);
            startMinuteMinusBtn.Click += startMinuteMinusBtnClicked;
            startSecondMinusBtn = FindViewById<Button>(Resource.Id.start_second_minus);
            startSecondMinusBtn.Click += startSecondMinusBtnClicked;

            startHourTextView = FindViewById<TextView>(Resource.Id.start_hour);
            startMinuteTextView = FindViewById<TextView>(Resource.Id.start_minute);
            startSecondTextView = FindViewById<TextView>(Resource.Id.start_second);

            finishHourPlusBtn = FindViewById<Button>(Resource.Id.finish_hour_plus);
            finishHourPlusBtn.Click += finishHourPlusBtnClicked;
            finishMinutePlusBtn = FindViewById<Button>(Resource.Id.finish_minute_plus);
            finishMinutePlusBtn.Click += finishMinutePlusBtnClicked;
            finishSecondPlusBtn = FindViewById<Button>(Resource.Id.finish_second_plus);
            finishSecondPlusBtn.Click += finishSecondPlusBtnClicked;

            finishHourMinusBtn = FindViewById<Button>(Resource.Id.finish_hour_minus);
            finishHourMinusBtn.Click += finishHourMinusBtnClicked;
            finishMinuteMinusBtn = FindViewById<Button>(Resource.Id.finish_minute_minus);
            finishMinuteMinusBtn.Click += finishMinuteMinusBtnClicked;
            finishSecondMinusBtn = FindViewById<Button>(Resource.Id.finish_second_minus);
            finishSecondMinusBtn.Click += finishSecondMinusBtnClicked;

            finishHourTextView = FindViewById<TextView>(Resource.Id.finish_hour);
            finishMinuteTextView = FindViewById<TextView>(Resource.Id.finish_minute);
            finishSecondTextView = FindViewById<TextView>(Resource.Id.finish_second);

            _time = Globals.AllStageLengthsAndTimes[LegId].StartTime;
            int hr = _time.Hour;
            int min = _time.Minute;
            int sec = _time.Second;
            // Values are written without zero padding, so 7:05:09 shows as 7, 5 and 9. The
            // handlers parse that same text back.
            startHourTextView.Text = hr.ToString();
            startMinuteTextView.Text = min.ToString();
            startSecondTextView.Text = sec.ToString();

            _saveButtn = FindViewById<Button>(Resource.Id.set_race_start_button_save);
            _saveButtn.Click += SaveClicked;

            _backButton = FindViewById<Button>(Resource.Id.set_race_start_button_back);
            _backButton.Click += BackClicked;

            _backButton = FindViewById<Button>(Resource.Id.set_race_start_button_delete);
            _backButton.Click += DeleteClicked;
        }

        /// <summary>
        /// Hour plus wraps past 23: 23 becomes 24, then 0. The negative branch only matters for
        /// negative text, for example -5 gives -4, then 20.
        /// </summary>
        private void startHourPlusBtnClicked(object sender, EventArgs e)
        {
            // Convert.ToInt32 throws FormatException if the field text is not a whole number, so
            // every handler relies on its field holding digits.
            int hr = Convert.ToInt32(startHourTextView.Text);
            hr++;
            if (hr > 23)
            {
                hr = hr - 24;
            }
            if (hr < 0)
            {
                hr = hr + 24;
            }
            startHourTextView.Text = hr.ToString();
        }
        /// <summary>
        /// Minute plus wraps 59 to 0: 59 becomes 60, then 60 - 60 = 0.
        /// </summary>
        private void startMinutePlusBtnClicked(object sender, EventArgs e)
        {
            int m = Convert.ToInt32(startMinuteTextView.Text);
            m++;

            if (m > 59)
            {
                m = m - 60;
            }
            if (m < 0)
            {
                m = m + 60;
            }
            startMinuteTextView.Text = m.ToString();
        }
        /// <summary>
        /// Seconds use the same 0 to 59 wrap as minutes, so 59 steps to 0.
        /// </summary>
        private void startSecondPlusBtnClicked(object sender, EventArgs e)
        {
            int sec = Convert.ToInt32(startSecondTextView.Text);
            sec++;

            if (sec > 59)
            {
                sec = sec - 60;
            }
            if (sec < 0)
            {
                sec = sec + 60;
            }
            startSecondTextView.Text = sec.ToString();
        }
        /// <summary>
        /// Hour minus wraps below midnight: 0 becomes -1, then -1 + 24 = 23.
        /// </summary>
        private void startHourMinusBtnClicked(object sender, EventArgs e)
        {
            int hr = Convert.ToInt32(startHourTextView.Text);
            hr--;

            if (hr < 0)
            {
                hr = hr + 24;
            }
            if (hr > 23)
            {
                hr = hr - 24;
            }
            startHourTextView.Text = hr.ToString();
        }
        /// <summary>
        /// Minute minus turns 0 into -1, then 59. Starting from an in-range value, the result stays
        /// within 0 to 59, which the DateTime constructor in SaveClicked requires.
        /// </summary>
        private void startMinuteMinusBtnClicked(object sender, EventArgs e)
        {
            int m = Convert.ToInt32(startMinuteTextView.Text);
            m--;

            if (m < 0)
            {
                m = m + 60;
            }
            if (m > 60)
            {
                m = m - 60;
            }
            startMinuteTextView.Text = m.ToString();
        }
        /// <summary>
        /// Second minus follows the same path: 0 steps to -1, then 59.
        /// </summary>
        private void startSecondMinusBtnClicked(object sender, EventArgs e)
        {
            int sec = Convert.ToInt32(startSecondTextView.Text);
            sec--;

            if (sec < 0)
            {
                sec = sec + 60;
            }
            if (sec > 60)
            {
                sec = sec - 60;
            }
            startSecondTextView.Text = sec.ToString();
        }

        /// <summary>
        /// Uses the start-hour wrap on the finish field, so 23 steps to 0.
        /// </summary>
        private void finishHourPlusBtnClicked(object sender, EventArgs e)
        {
            int hr = Convert.ToInt32(finishHourTextView.Text);
            hr++;
            if (hr > 23)
            {
                hr = hr - 24;
            }
            if (hr < 0)
            {
                hr = hr + 24;
            }
            finishHourTextView.Text = hr.ToString();
        }
        /// <summary>
        /// Finish minute plus: 59 steps to 0.
        /// </summary>
        private void finishMinutePlusBtnClicked(object sender, EventArgs e)
        {
            int m = Convert.ToInt32(finishMinuteTextView.Text);
            m++;

            if (m > 59)
            {
                m = m - 60;
            }
            if (m < 0)
            {
                m = m + 60;
            }
            finishMinuteTextView.Text = m.ToString();
        }
        /// <summary>
        /// Finish second plus: 59 steps to 0.
        /// </summary>
        private void finishSecondPlusBtnClicked(object sender, EventArgs e)
        {
            int sec = Convert.ToInt32(finishSecondTextView.Text);
            sec++;

            if (sec > 59)
            {
                sec = sec - 60;
            }
            if (sec < 0)
            {
                sec = sec + 60;
            }
            finishSecondTextView.Text = sec.ToString();
        }
        /// <summary>
        /// Finish hour minus: 0 steps to 23.
        /// </summary>
        private void finishHourMinusBtnClicked(object sender, EventArgs e)
        {
            int hr = Convert.ToInt32(finishHourTextView.Text);
            hr--;

            if (hr < 0)
            {
                hr = hr + 24;
            }
            if (hr > 23)
            {
                hr = hr - 24;
            }
            finishHourTextView.Text = hr.ToString();
        }
        /// <summary>
        /// Finish minute minus: 0 steps to 59.
        /// </summary>
        private void finishMinuteMinusBtnClicked(object sender, EventArgs e)
        {
            int m = Convert.ToInt32(finishMinuteTextView.Text);
            m--;

            if (m < 0)
            {
                m = m + 60;
            }
            if (m > 60)
            {
                m = m - 60;
            }
            finishMinuteTextView.Text = m.ToString();
        }
        /// <summary>
        /// Finish second minus: 0 steps to 59.
        /// </summary>
        private void finishSecondMinusBtnClicked(object sender, EventArgs e)
        {
            int sec = Convert.ToInt32(finishSecondTextView.Text);
            sec--;

            if (sec < 0)
            {
                sec = sec + 60;
            }
            if (sec > 60)
            {
                sec = sec - 60;
            }
            finishSecondTextView.Text = sec.ToString();
        }

        /// <summary>
        /// Asks for confirmation before touching the stored time. Nothing changes unless Yes is
        /// chosen.
        /// </summary>
        private void DeleteClicked(object sender, EventArgs e)
        {
            var builder = new AlertDialog.Builder(this);
            builder.SetMessage("Are you sure you want to delete this recorded time?");
            builder.SetTitle("Warning");

            // On Yes, the start time of entry LegId becomes the current moment, the list is saved
            // and the screen closes. Any stepped values are discarded.
            builder.SetPositiveButton("Yes", (senderAlert, args) =>
            {
                // A cleared start time is now, as a fresh stage times file holds it.
                Globals.AllStageLengthsAndTimes[LegId].StartTime = DateTime.Now;
                Globals.SaveStageTimes();
                Finish();
            });
            // No returns without changes, and the dialog closes itself.
            builder.SetNegativeButton("No", (senderAlert, args) => { return; });
            Dialog dialog = builder.Create();
            dialog.Show();
        }

        //******************************************************************************************
        private void BackClicked(object sender, EventArgs e)
        //******************************************************************************************
        {
            // Detaching the Save and Back handlers means further taps on either button run nothing
            // while the screen closes. Nothing is saved on this path.
            _saveButtn = FindViewById<Button>(Resource.Id.set_race_start_button_save);
            _saveButtn.Click -= SaveClicked;
            _backButton = FindViewById<Button>(Resource.Id.set_race_start_button_back);
            _backButton.Click -= BackClicked;

            Finish();
        }

        //******************************************************************************************
        private void SaveClicked(object sender, EventArgs e)
        //******************************************************************************************
        {

            // As in BackClicked, the handlers come off first, so a second Save tap during closing
            // cannot store again.
            _saveButtn = FindViewById<Button>(Resource.Id.set_race_start_button_save);
            _saveButtn.Click -= SaveClicked;
            _backButton = FindViewById<Button>(Resource.Id.set_race_start_button_back);
            _backButton.Click -= BackClicked;

            // Only the time of day comes from the fields; the date is today's. Setting 9:30:00
            // stores today at 09:30:00, whatever date the old StartTime had.
            int yr, mon, d, startHr, startMin, startSec;
            DateTime now = DateTime.Now;
            yr = now.Year;
            mon = now.Month;
            d = now.Day;

            startHr = Convert.ToInt32(startHourTextView.Text);
            startMin = Convert.ToInt32(startMinuteTextView.Text);
            startSec = Convert.ToInt32(startSecondTextView.Text);

            // The constructor throws ArgumentOutOfRangeException for an hour above 23 or a minute
            // or second above 59. The steppers keep fields that start in range within these
            // limits.
            _time = new DateTime(yr, mon, d, startHr, startMin, startSec);
            // The new value goes into the shared list first, so it is already in place when
            // SaveStageTimes is called.
            Globals.AllStageLengthsAndTimes[LegId].StartTime = _time;

            Globals.SaveStageTimes();

            Finish();
        }
    }
}
