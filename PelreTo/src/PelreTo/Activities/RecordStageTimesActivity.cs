/*
 * Shows each stage's progress record in a list and turns taps on a row's buttons into changes to
 * those records in Globals, saving after each pause, resume or finish. Handlers change the records
 * in place and then call NotifyDataSetChanged so the list redraws from them. No OnActivityResult
 * is overridden, so changes made on the edit and race start screens reach this list through
 * OnResume. Setup runs in OnCreate, and OnResume and the menu handlers rely on the adapter it
 * builds.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using PelreTo.Classes;
using PelreTo.Containers;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace PelreTo.Activities
{
    /// <summary>
    /// The stage times list: records finishes, pauses and resumes stages, and opens the screens
    /// that change a stage's times or the race start time.
    /// </summary>
    [Activity(Label = "Record Stage Times", MainLauncher = false, Icon = "@mipmap/mojave_rat_logo_48x48",
        ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/AppTheme")]
    public class RecordStageTimesActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        #region Variables

        /// <summary>
        /// Both flags are fixed true here; false would skip the toolbar setup or the menu
        /// inflation.
        /// </summary>
        private bool m_UseActionBar = true;
        private bool m_UseOptionsMenu = true;

        private int m_Layout = Resource.Layout.record_stage_times;
        private int m_toolbar = Resource.Id.toolbar;
        private int m_toolbar_menu = Resource.Menu.RecordStageTimesMenu;
        private int m_toolbar_icon = Resource.Mipmap.mojave_rat_logo_48x48;
        private string m_toolbar_title = "Record Stage Times";

        private ListView ListView;
        private RecordStageTimesAdapter Adapter;

        #endregion

        #region START

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Activity_Setup();
        }

        private void Activity_Setup()
        {
            SetContentView(m_Layout);

            if (m_UseActionBar)
            {
                Toolbar toolbar = FindViewById<Toolbar>(m_toolbar);
                toolbar.SetNavigationIcon(m_toolbar_icon);
                SetSupportActionBar(toolbar);

                SupportActionBar.Title = m_toolbar_title;
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
                SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.ab_back);
            }
            SetupViews();
        }

        private void SetupViews()
        {
            Button btn = FindViewById<Button>(Resource.Id.bt_set_race_start_time);
            // The race start screen is opened with request code 0, the same as the edit screen, so
            // the code alone cannot tell which screen returned.
            btn.Click += delegate
            {
                StartActivityForResult(new Intent(this, typeof(SetRaceStartTimeActivity)), 0);
            };

            // The adapter shows the stage records themselves, so a reload or an edit on another
            // screen is seen when the list is drawn again.
            ListView = FindViewById<ListView>(Resource.Id.record_ListView);
            Adapter = new RecordStageTimesAdapter(this, Globals.AllStageLengthsAndTimes);
            // Each click event carries the row's stage index and which of its buttons was pressed.
            Adapter.RecordStageItemsButtonClick += Adapter_RecordStageItemsButtonClick;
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

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The up arrow enabled in setup arrives as Home; it closes this screen and returns
                // true without calling the base handler.
                case Android.Resource.Id.Home:
                    Finish();
                    return true;

                case Resource.Id.menu_record_help:
                    // These cases break instead of returning true, so the base class result is
                    // returned after the action runs.
                    Helpers.LoadHelp(this, HelpText.RecordStageTimesActivity);
                    break;

                case Resource.Id.clearAllTimes:
                    // ClearAllTimes is handed to the dialog as its callback rather than called
                    // here.
                    new Helpers.ShowOkCancelDialog(this, "Clear all times", "Clear the start and finish times of every stage? A backup copy of the times is saved first.", ClearAllTimes);
                    break;

                case Resource.Id.reloadBackup:
                    Globals.LoadStageTimesBackup();
                    Adapter.NotifyDataSetChanged();
                    break;

                default:
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        #endregion

        #region Handle Activity events

        protected override void OnResume()
        {
            base.OnResume();
            // Coming back from Edit Stage Times or Set Race Start Time shows their saved changes.
            Adapter.NotifyDataSetChanged();
        }

        #endregion

        #region Button Events

        private void Adapter_RecordStageItemsButtonClick(object sender, RecordStageTimesAdapter.RecordStageTimesButtonEventArgs e)
        {
            // e.Stage indexes the global list directly; an index past its end throws here.
            CurrentStageProgressData stage = Globals.AllStageLengthsAndTimes[e.Stage];

            switch (e.ButtonId)
            {
                case RecordStageTimesAdapter.ButtonIds.EditStageTimes:
                    {
                        Intent intent = new Intent(this, typeof(EditStageTimesActivity));
                        intent.PutExtra("LegId", e.Stage);
                        StartActivityForResult(intent, 0);
                        break;
                    }

                case RecordStageTimesAdapter.ButtonIds.PauseResumeStageTimes:
                    {
                        // Resuming restarts the stage's timing from now.
                        if (stage.Paused)
                        {
                            stage.StartTime = DateTime.Now;
                        }
                        // Every press is saved at once, so a pause or resume survives leaving the
                        // screen.
                        stage.Paused = !stage.Paused;
                        Globals.SaveStageTimes();
                        break;
                    }

                case RecordStageTimesAdapter.ButtonIds.RecordFinishTime:
                    {
                        // The runner's finish is the next runner's start.
                        DateTime now = DateTime.Now;
                        // One captured time is used for both the finish and the next start, so no
                        // gap appears between them.
                        stage.FinishTime = now;
                        // The last stage has no next runner: with 12 stages, index 11 gives 12 <
                        // 12, false, so only its finish is set.
                        if (e.Stage + 1 < Globals.AllStageLengthsAndTimes.Count)
                        {
                            Globals.AllStageLengthsAndTimes[e.Stage + 1].StartTime = now;
                        }
                        Globals.SaveStageTimes();
                        break;
                    }

                default:
                    break;
            }

            // The redraw follows every button, including Edit, which has only opened the edit
            // screen so far.
            Adapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Keeps the current times in the backup file, then writes a fresh stage times file and
        /// loads it into the same list the adapter shows.
        /// </summary>
        private void ClearAllTimes()
        {
            Globals.SaveStageTimesBackup();
            Globals.CreateStageTimesDataFile();
            Globals.LoadStageTimes();
            Adapter.NotifyDataSetChanged();
        }

        #endregion
    }
}
