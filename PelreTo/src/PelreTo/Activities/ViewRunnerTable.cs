/*
 * Shows a web page in a WebView below a toolbar with a back arrow. OnCreate runs Activity_Setup,
 * which inflates the layout, attaches the toolbar, configures the WebView and loads the address
 * held in Globals.URL_RunnerTable. No options menu is inflated, so the home arrow, which closes
 * the screen, is the only toolbar action.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using PelreTo.Classes;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace PelreTo.Activities
{
    [Activity(Label = "ViewRunnerTable", MainLauncher = false, Icon = "@mipmap/zalronor_logo_48x48", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Unspecified)]
    public class ViewRunnerTable : AppCompatActivity
    {
        private bool m_UseActionBar = true;
        private bool m_UseOptionsMenu;
        private bool m_UseLinearLayoutFocusHolder = true;
        private int m_Layout = Resource.Layout.runnertable_viewer;
        private int m_toolbar = Resource.Id.toolbar;
        private int m_toolbar_menu = Resource.Menu.home_menu_00;
        private int m_toolbar_icon = Resource.Drawable.zalronor_logo_48x48;
        private string m_toolbar_title = "Runner Table";
        private WebView webView;

        private void Activity_Setup()
        {
            SetContentView(m_Layout);
            if (m_UseActionBar)
            {
                //-------------------------------------------
                // use this code when NoActionBar is inherited
                Toolbar toolbar = FindViewById<Toolbar>(m_toolbar);
                toolbar.SetNavigationIcon(m_toolbar_icon);
                SetSupportActionBar(toolbar);
                SupportActionBar.Title = m_toolbar_title;
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
                SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.ab_back);
                //-------------------------------------------
            }
            // SetupViews must run before LoadMap, which calls LoadUrl on the webView field set
            // there.
            SetupViews();
            LoadMap(Globals.URL_RunnerTable);
        }

        public void SetupViews()
        {
            webView = FindViewById<WebView>(Resource.Id.web_view);
            // Scripts on the loaded page run only with this set.
            webView.Settings.JavaScriptEnabled = true;
            // Together with LoadWithOverviewMode, the page is laid out at the width its viewport
            // meta tag asks for and is first shown zoomed out to fit the screen width.
            webView.Settings.UseWideViewPort = true;
            webView.Settings.LoadWithOverviewMode = true;
            webView.Settings.SafeBrowsingEnabled = false;
        }
        public void LoadMap(string url)
        {
            webView.LoadUrl(url);
        }
        protected override void OnCreate(Bundle savedInstanceState)
        //******************************************************************************************
        {
            base.OnCreate(savedInstanceState);
            Activity_Setup();
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Only the home arrow is handled: it closes the screen, and the call still falls
            // through to the base handler.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
