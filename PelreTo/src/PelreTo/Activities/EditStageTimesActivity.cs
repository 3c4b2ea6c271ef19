/*
 * Lets the user change one stage's recorded start and finish times of day, one field at a time,
 * and then save, delete or drop the change. OnCreate reads the stage index from the Intent.
 * Activity_Setup sets the layout, and it must run first so that SetupLayoutObjects and
 * SetupNavigationButtons can find their views. SetupLayoutObjects fills six text fields from
 * Globals.AllStageLengthsAndTimes, and the plus and minus handlers step those fields in place.
 * Nothing goes back to Globals until SaveClicked or a confirmed DeleteClicked writes the stage,
 * calls Globals.SaveStageTimes and finishes.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;

using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using Color = Android.Graphics.Color;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

using Debug = System.Diagnostics.Debug;
using Exception = System.Exception;

using PelreTo.Classes;

namespace PelreTo.Activities
{
    /// <summary>
    /// Locked to portrait and not a launcher entry; it is opened with an Intent whose "LegId" extra
    /// picks the stage.
    /// </summary>
    [Activity(Label = "Edit Stage Times", MainLauncher = false, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Icon = "@mipmap/mojave_rat_logo_48x48", Theme = "@style/AppTheme")]
    public class EditStageTimesActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        #region Action Bar Vars
        int m_TitleId = Resource.String.EditStageTimesActivity;

        /// <summary>
        /// When false, Activity_Setup only sets the layout, with no toolbar or back arrow.
        /// </summary>
        bool m_UseActionBar = true;
        /// <summary>
        /// When false, no menu is inflated, so the help item in OnOptionsItemSelected can't be
        /// reached.
        /// </summary>
        bool m_UseOptionsMenu = true;
        bool m_SetDisplayShowTitleEnabled = true;
        bool m_SetDisplayHomeAsUpEnabled = true;
        bool m_SetHomeButtonEnabled = true;
        int m_ActionBarTitle = Resource.String.EditStageTimesActivity;
        int m_ActionBarSubTitle = Resource.String.ACTIONBAR_SUB_TITLE;
        /// <summary>
        /// This layout must hold every id looked up in SetupLayoutObjects and
        /// SetupNavigationButtons; a missing id makes FindViewById return null and the following
        /// Click += throw.
        /// </summary>
        int m_Layout = Resource.Layout.activity_edit_stage_times;
        int m_toolbar = Resource.Id.toolbar;
        int m_toolbar_menu = Resource.Menu.edit_information_menu;
        int m_toolbar_icon = Resource.Drawable.mojave_rat_logo_48x48;
        string m_toolbar_title = "Edit Stage Times";
        int m_OptionsMenu = Resource.Menu.edit_information_menu;
        #endregion

        private Button _saveButtn;
        private Button _backButton;
        /// <summary>
        /// Scratch value that is overwritten in SetupLayoutObjects and again in SaveClicked; it
        /// carries nothing between calls.
        /// </summary>
        DateTime _time;

        DateTime _originalStartTime;
        DateTime _originalFinishTime;
        /// <summary>
        /// Index into Globals.AllStageLengthsAndTimes for the stage being edited, set once in
        /// OnCreate and used by every read and write here.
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

        /// <summary>
        /// The six time text views hold plain integer strings with no leading zeros, and they are
        /// the only working copy of the edit until SaveClicked parses them.
        /// </summary>
        private TextView startHourTextView;
        private TextView startMinuteTextView;
        private TextView startSecondTextView;


        private TextView finishHourTextView;
        private TextView finishMinuteTextView;
        private TextView finishSecondTextView;

        private bool m_UseLinearLayoutFocusHolder;




        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);


            // The stage index arrives in "LegId" and counts from 0; if it is missing, stage 0 is
            // edited.
            LegId = Intent.GetIntExtra("LegId", 0);

            // SetContentView happens inside Activity_Setup, so it has to come before the two calls
            // below, whose FindViewById lookups would otherwise find nothing.
            Activity_Setup();

            SetupLayoutObjects(LegId);
            SetupNavigationButtons();

        }


        /// <summary>
        /// Both branches set the same layout; only the action bar branch adds the toolbar and its
        /// up arrow.
        /// </summary>
        private void Activity_Setup()
        {
            if (m_UseActionBar)
            {
                SetContentView(m_Layout);

                var toolbar = FindViewById<Toolbar>(m_toolbar);
                toolbar.SetNavigationIcon(m_toolbar_icon);

                // SupportActionBar stays null until the toolbar is set here, so the lines below
                // depend on this order.
                SetSupportActionBar(toolbar);
                SupportActionBar.Title = m_toolbar_title;
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
                SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.back_arrow);
            }
            else
            {
                SetContentView(m_Layout);
            }

        }

        /// <summary>
        /// Only the base call runs, so the fields are not reloaded from Globals when the screen
        /// comes back, for example after the help screen closes.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
        }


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


            // The up arrow reports Android.Resource.Id.Home because Activity_Setup turned on
            // home-as-up.
            switch (item.ItemId)
            {
                // *********************** Back Arrow
                case Android.Resource.Id.Home:
                    // BackClicked ignores its arguments, so nulls are passed; the screen closes
                    // without saving.
                    BackClicked(null,null);
                    break;


                case Resource.Id.HelpMenuItem:
                    // The help string goes to Helpers.LoadHelp, not to this class's private
                    // LoadHelp.
                    string instructions = HelpText.EditStageTimesActivity; 
                    Helpers.LoadHelp(this,instructions);
                    break;
                case Resource.Id.CloseMenuItem:
                    break;
            }

            // The base method runs for every item, handled or not.
            return base.OnOptionsItemSelected(item);

        }


        /// <summary>
        /// The stage parameter sets only the label; the times themselves are read through the LegId
        /// field.
        /// </summary>
        private void SetupLayoutObjects(int stage)
        {
            TextView StageNumber = FindViewById<TextView>(Resource.Id.stageNumber);
            // The label counts stages from 1.
            StageNumber.Text = "STAGE " + (stage + 1).ToString();

            startHourPlusBtn = FindViewById<Button>(Resource.Id.startHourPlusBtn);
            startHourPlusBtn.Click += startHourPlusBtnClicked;
            startMinutePlusBtn = FindViewById<Button>(Resource.Id.startMinutePlusBtn);
            startMinutePlusBtn.Click += startMinutePlusBtnClicked;
            startSecondPlusBtn = FindViewById<Button>(Resource.Id.startSecondPlusBtn);
            startSecondPlusBtn.Click += startSecondPlusBtnClicked;

            startHourMinusBtn = FindViewById<Button>(Resource.Id.startHourMinusBtn);
            startHourMinusBtn.Click += startHourMinusBtnClicked;
            startMinuteMinusBtn = FindViewById<Button>(Resource.Id.startMinuteMinusBtn);
            startMinuteMinusBtn.Click += startMinuteMinusBtnClicked;
            startSecondMinusBtn = FindViewById<Button>(Resource.Id.startSecondMinusBtn);
            startSecondMinusBtn.Click += startSecondMinusBtnClicked;

            startHourTextView = FindViewById<TextView>(Resource.Id.startHourTextView);
            startMinuteTextView = FindViewById<TextView>(Resource.Id.startMinuteTextView);
            startSecondTextView = FindViewById<TextView>(Resource.Id.startSecondTextView);


            finishHourPlusBtn = FindViewById<Button>(Resource.Id.finishHourPlusBtn);
            finishHourPlusBtn.Click += finishHourPlusBtnClicked;
            finishMinutePlusBtn = FindViewById<Button>(Resource.Id.finishMinutePlusBtn);
            finishMinutePlusBtn.Click += finishMinutePlusBtnClicked;
            finishSecondPlusBtn = FindViewById<Button>(Resource.Id.finishSecondPlusBtn);
            finishSecondPlusBtn.Click += finishSecondPlusBtnClicked;

            finishHourMinusBtn = FindViewById<Button>(Resource.Id.finishHourMinusBtn);
            finishHourMinusBtn.Click += finishHourMinusBtnClicked;
            finishMinuteMinusBtn = FindViewById<Button>(Resource.Id.finishMinuteMinusBtn);
            finishMinuteMinusBtn.Click += finishMinuteMinusBtnClicked;
            finishSecondMinusBtn = FindViewById<Button>(Resource.Id.finishSecondMinusBtn);
            finishSecondMinusBtn.Click += finishSecondMinusBtnClicked;

            finishHourTextView = FindViewById<TextView>(Resource.Id.finishHourTextView);
            finishMinuteTextView = FindViewById<TextView>(Resource.Id.finishMinuteTextView);
            finishSecondTextView = FindViewById<TextView>(Resource.Id.finishSecondTextView);

            // _time is reused here only to fill in the start fields and then the finish fields.
            _time = Globals.AllStageLengthsAndTimes[LegId].StartTime;
            // Only the time of day is shown, and the stored date is dropped; SaveClicked later
            // rebuilds the date from today. For example, 07:05:00 shows as 7, 5 and 0.
            int hour = _time.Hour;
            int minutes = _time.Minute;
            int seconds = _time.Second;
            startHourTextView.Text = hour.ToString();
            startMinuteTextView.Text = minutes.ToString();
            startSecondTextView.Text = seconds.ToString();


            _time = Globals.AllStageLengthsAndTimes[LegId].FinishTime;
            hour = _time.Hour;
            minutes = _time.Minute;
            seconds = _time.Second;
            finishHourTextView.Text = hour.ToString();
            finishMinuteTextView.Text = minutes.ToString();
            finishSecondTextView.Text = seconds.ToString();
        }

        /// <summary>
        /// Called after SetupLayoutObjects; delete is wired here too, but unlike save and back it
        /// is never detached in SaveClicked.
        /// </summary>
        public void SetupNavigationButtons()
        {
            _saveButtn = FindViewById<Button>(Resource.Id.saveButton);
            _saveButtn.Click += SaveClicked;

            _backButton = FindViewById<Button>(Resource.Id.backBtn);
            _backButton.Click += BackClicked;

            // _backButton is reassigned to the delete button, so the field no longer refers to the
            // back button after this line.
            _backButton = FindViewById<Button>(Resource.Id.deleteButton);
            _backButton.Click += DeleteClicked;


        }

        /// <summary>
        /// Each plus or minus handler steps one field and wraps it: hours run 0–23, minutes and
        /// seconds 0–59. The field text must parse as an integer or Convert throws.
        /// </summary>
        private void startHourPlusBtnClicked(object sender, EventArgs e)
        {
            // After one step up from a value in 0–23, only the over-23 wrap can trigger. The
            // under-0 branch matters only if the field already held a negative number: for
            // example, -5 becomes -4 and then 20.
            int hours = Convert.ToInt32(startHourTextView.Text);
            hours++;
            // For example, 23 plus one gives 0.
            if (hours > 23)
                hours -= 24;
            if (hours < 0)
                hours += 24;
            startHourTextView.Text = hours.ToString();
        }

        /// <summary>
        /// For example, 59 plus one gives 0.
        /// </summary>
        private void startMinutePlusBtnClicked(object sender, EventArgs e)
        {
            int minutes = Convert.ToInt32(startMinuteTextView.Text);
            minutes++;
            if (minutes > 59)
                minutes -= 60;
            if (minutes < 0)
                minutes += 60;
            startMinuteTextView.Text = minutes.ToString();
        }

        private void startSecondPlusBtnClicked(object sender, EventArgs e)
        {
            int seconds = Convert.ToInt32(startSecondTextView.Text);
            seconds++;
            if (seconds > 59)
                seconds -= 60;
            if (seconds < 0)
                seconds += 60;
            startSecondTextView.Text = seconds.ToString();
        }


        private void startHourMinusBtnClicked(object sender, EventArgs e)
        {
            // Convert.ToInt32 throws a FormatException if the field text is not a whole number;
            // the handlers never write anything else.
            int hours = Convert.ToInt32(startHourTextView.Text);
            hours--;
            // For example, 0 minus one gives 23.
            if (hours < 0)
                hours += 24;
            if (hours > 23)
                hours -= 24;
            startHourTextView.Text = hours.ToString();
        }

        private void startMinuteMinusBtnClicked(object sender, EventArgs e)
        {
            int minutes = Convert.ToInt32(startMinuteTextView.Text);
            minutes--;
            // For example, 0 minus one gives 59.
            if (minutes < 0)
                minutes += 60;
            if (minutes > 60)
                minutes -= 60;
            startMinuteTextView.Text = minutes.ToString();
        }

        private void startSecondMinusBtnClicked(object sender, EventArgs e)
        {
            int seconds = Convert.ToInt32(startSecondTextView.Text);
            seconds--;
            if (seconds < 0)
                seconds += 60;
            if (seconds > 60)
                seconds -= 60;
            startSecondTextView.Text = seconds.ToString();
        }

        /// <summary>
        /// The finish handlers mirror the start handlers field for field, but they read and write
        /// only the finish text views.
        /// </summary>
        private void finishHourPlusBtnClicked(object sender, EventArgs e)
        {
            int hours = Convert.ToInt32(finishHourTextView.Text);
            hours++;
            if (hours > 23)
                hours -= 24;
            if (hours < 0)
                hours += 24;
            finishHourTextView.Text = hours.ToString();
        }

        private void finishMinutePlusBtnClicked(object sender, EventArgs e)
        {
            int minutes = Convert.ToInt32(finishMinuteTextView.Text);
            minutes++;
            if (minutes > 59)
                minutes -= 60;
            if (minutes < 0)
                minutes += 60;
            finishMinuteTextView.Text = minutes.ToString();
        }

        private void finishSecondPlusBtnClicked(object sender, EventArgs e)
        {
            int seconds = Convert.ToInt32(finishSecondTextView.Text);
            seconds++;
            if (seconds > 59)
                seconds -= 60;
            if (seconds < 0)
                seconds += 60;
            finishSecondTextView.Text = seconds.ToString();
        }


        private void finishHourMinusBtnClicked(object sender, EventArgs e)
        {
            int hours = Convert.ToInt32(finishHourTextView.Text);
            hours--;
            if (hours < 0)
                hours += 24;
            if (hours > 23)
                hours -= 24;
            finishHourTextView.Text = hours.ToString();
        }

        private void finishMinuteMinusBtnClicked(object sender, EventArgs e)
        {
            int minutes = Convert.ToInt32(finishMinuteTextView.Text);
            minutes--;
            if (minutes < 0)
                minutes += 60;
            if (minutes > 60)
                minutes -= 60;
            finishMinuteTextView.Text = minutes.ToString();
        }

        private void finishSecondMinusBtnClicked(object sender, EventArgs e)
        {
            int seconds = Convert.ToInt32(finishSecondTextView.Text);
            seconds--;
            if (seconds < 0)
                seconds += 60;
            if (seconds > 60)
                seconds -= 60;
            finishSecondTextView.Text = seconds.ToString();
        }

        /// <summary>
        /// Nothing changes until Yes is tapped; the dialog only holds the two callbacks.
        /// </summary>
        private void DeleteClicked(object sender, EventArgs e)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetMessage("Are you sure you want to delete this recorded time?");
            builder.SetTitle("Warning");
            builder.SetPositiveButton("Yes", (senderAlert, args) =>
            {
                // The recorded finish is cleared back to the stage's start, so no runner time shows.
                Globals.AllStageLengthsAndTimes[LegId].FinishTime = Globals.AllStageLengthsAndTimes[LegId].StartTime;
                // The cleared finish is saved before Finish, so the stage list sees the cleared
                // value when it returns.
                Globals.SaveStageTimes();
                Finish();
            });
            builder.SetNegativeButton("No", (senderAlert, args) =>
            {
                // Choosing No only closes the dialog and leaves the stored times as they are.
                return;
            });

            // Show returns at once; the Yes and No lambdas run later, on the user's tap.
            Dialog dialog = builder.Create();
            dialog.Show();

        }



        /// <summary>
        /// Closes without writing anything, so any edits in the fields are lost.
        /// </summary>
        private void BackClicked(object sender, EventArgs e)
        {
            Finish();
        }


        private void SaveClicked(object sender, EventArgs e)
        {
            // The handlers are detached before the work runs, so a second tap while it runs does
            // not save twice.
            _saveButtn = FindViewById<Button>(Resource.Id.saveButton);
            _saveButtn.Click -= SaveClicked;

            _backButton = FindViewById<Button>(Resource.Id.backBtn);
            _backButton.Click -= BackClicked;

            // Only the hour, minute and second come from the fields; the date is always today. An
            // edit made after midnight therefore lands on the new day.
            _time = DateTime.Now;
            int year = _time.Year;
            int month = _time.Month;
            int day = _time.Day;
            // If any part is out of range, new DateTime throws ArgumentOutOfRangeException. If
            // only the finish parts fail, the start has already been written to Globals, but
            // SaveStageTimes is not reached.
            int hour = Convert.ToInt32(startHourTextView.Text);
            int min = Convert.ToInt32(startMinuteTextView.Text);
            int sec = Convert.ToInt32(startSecondTextView.Text);
            // For example, start fields reading 7, 5 and 0 give today at 07:05:00.
            _time = new DateTime(year, month, day, hour, min, sec);
            Globals.AllStageLengthsAndTimes[LegId].StartTime = _time;

            // The finish uses the same date as the start. A finish earlier in the day than the
            // start gives a negative span, which RecordStageTimesAdapter.GetView shows as a blank
            // runner time.
            hour = Convert.ToInt32(finishHourTextView.Text);
            min = Convert.ToInt32(finishMinuteTextView.Text);
            sec = Convert.ToInt32(finishSecondTextView.Text);
            _time = new DateTime(year, month, day, hour, min, sec);
            Globals.AllStageLengthsAndTimes[LegId].FinishTime = _time;

            // The times are saved before the screen closes, so the list shows the new values when
            // it comes back.
            Globals.SaveStageTimes();
            
            Finish();
        }

 
        /// <summary>
        /// Same as HelpText.LoadHelp, but started from this activity with request code 0.
        /// </summary>
        private void LoadHelp(string instructions)
        {
            // The help text travels in the "Help" extra.
            Intent intent = new Intent(this, typeof(HelpActivity));
            intent.PutExtra("Help", instructions);

            // Request code 0 is used for the help screen.
            StartActivityForResult(intent, 0);
        }

    }
}
