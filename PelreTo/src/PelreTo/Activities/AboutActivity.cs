/*
 * Shows a portrait-only screen from the activity_about layout with an app toolbar whose navigation
 * icon is the logo and whose up arrow closes the screen. OnCreate runs the base setup first and
 * then Activity_Setup. Activity_Setup must set the content view before it looks up the toolbar in
 * that layout. Pressing the up arrow goes through ReturnResult, which sets a result for the screen
 * that started this one and finishes the activity.
 */
using PelreTo.Classes;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using Visibility = Android.Views.ViewStates;
using Color = Android.Graphics.Color;

using Debug = System.Diagnostics.Debug;
using AndroidX.AppCompat.Widget;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace PelreTo.Activities
{
    [Activity(Label = "About", MainLauncher = false, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Icon = "@mipmap/mojave_rat_logo_48x48", Theme = "@style/AppTheme")]
    public class AboutActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        #region Action Bar Vars
        /// <summary>
        /// When false, Activity_Setup skips all toolbar wiring and the screen shows only the
        /// layout.
        /// </summary>
        bool m_UseActionBar = true;
        int m_Layout = Resource.Layout.activity_about;
        int m_ActionBarTitle = Resource.String.AboutActivity;
        int m_ActionBarSubTitle = Resource.String.ACTIONBAR_SUB_TITLE;
        int m_toolbar = Resource.Id.toolbar;
        int m_toolbar_icon = Resource.Drawable.mojave_rat_logo_48x48;
        /// <summary>
        /// Activity_Setup puts this literal, not a string resource, into the toolbar title.
        /// </summary>
        string m_toolbar_title = "Instructions";
        #endregion

        private string m_VersionName;
        private bool m_UseOptionsMenu;

        private bool m_UseLinearLayoutFocusHolder;


        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Activity_Setup();
        }

        private void Activity_Setup()
        {
            // Must come first, because FindViewById below searches the layout set here.
            SetContentView(m_Layout);

            if (m_UseActionBar)
            {
                var toolbar = FindViewById<Toolbar>(m_toolbar);
                toolbar.SetNavigationIcon(m_toolbar_icon);

                // SupportActionBar is only available once the toolbar is registered here, so the
                // title and up-button calls must follow this line.
                SetSupportActionBar(toolbar);
                SupportActionBar.Title = m_toolbar_title;
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
                SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.back_arrow);
            }

        }
 
        private void SetupTextViews()
        {
        }

        #region Action Bar
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return base.OnCreateOptionsMenu(menu);
        }


        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Android.Resource.Id.Home is the id the framework gives the up/home button enabled in
            // Activity_Setup.
            switch (item.ItemId)
            {
                // *********************** Back Arrow
                case Android.Resource.Id.Home:
                    // Reports Ok with POP_TO_HOME true and finishes the screen; the base call
                    // below still runs afterwards.
                    ReturnResult(ok: true, popToHome: true);
                    break;

            }
            return base.OnOptionsItemSelected(item);

        }

        // Return result to caller
        public void ReturnResult(bool ok, bool popToHome)
        {
            string imageId = string.Empty;

            Intent intent = new Intent();   //  Callback event data

            // ok picks Result.Ok or Result.Canceled, and the same intent goes back in either case.
            if (ok)
                SetResult(Result.Ok, intent);
            else
                SetResult(Result.Canceled, intent);

            intent.PutExtra("POP_TO_HOME", popToHome);

            // Closes this screen so the starting activity regains focus and can read the result
            // set above.
            Finish();

        }
        #endregion


    }
}
