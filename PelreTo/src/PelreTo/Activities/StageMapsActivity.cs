/*
 * Shows stage map images one at a time in a zoomable PhotoView, each titled in the toolbar, with
 * first, previous, next and last buttons. OnCreate runs Activity_Setup, which inflates the layout
 * and sets up the toolbar. It then builds two parallel lists of images and titles, wires the
 * buttons and opens the map at the index held in Globals.StageMapViewer_CurrentStage. Every move
 * goes through ShowStageMap, which clamps the index, writes it back to that global and swaps the
 * image and title. Double taps step the zoom through fixed levels.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using PelreTo.Classes;
using GitHub.ChrisBanes.PhotoViewLib;
using System;
using System.Collections.Generic;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace PelreTo.Activities
{
    //**********************************************************************************************
    [Activity(Label = "View Stage Maps", MainLauncher = false, Icon = "@mipmap/zalronor_logo_48x48", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    //**********************************************************************************************
    public class StageMapsActivity : AppCompatActivity, GestureDetector.IOnDoubleTapListener
    {
        // Using variables allows us to copy the code between activities and not have to make modifictions
        private int StageCount = 20;
        /// <summary>
        /// Starts at 19, but SetupViews overwrites it with the last list index, 21.
        /// </summary>
        private int LastStage = 19;
        /// <summary>
        /// Images and titles are parallel lists: entry i of each describes the same map, so both
        /// must keep the same length and order.
        /// </summary>
        private List<ImageModel> mImages;
        private List<string> mImageTitles;
        private bool m_UseActionBar = true;
        private bool m_UseOptionsMenu = true;
        private bool m_UseLinearLayoutFocusHolder = true;
        private int m_Layout = Resource.Layout.stagemap_viewer;
        private int m_toolbar = Resource.Id.toolbar;
        private int m_toolbar_menu = Resource.Menu.stage_maps_actionbar_menu;
        private int m_toolbar_icon = Resource.Drawable.zalronor_logo_48x48;
        private string m_toolbar_title = "Stage Maps";
        private int m_ActionBarTitle = Resource.String.action_bar_title;
        private int m_OptionsMenu = Resource.Menu.stage_maps_actionbar_menu;

        private PhotoView photoView;
        private Button buttonFirst;
        private Button buttonNext;
        private Button buttonPrevious;
        private Button buttonLast;
        int CurrentStage;
        /// <summary>
        /// Index of the first image, the target of the &lt;&lt; button.
        /// </summary>
        int FirstStage = 0;

        /// <summary>
        /// SetupViews must run before ShowStageMap, which reads mImages and photoView. The toolbar
        /// must also be attached before ShowStageMap writes SupportActionBar.Title.
        /// </summary>
        private void Activity_Setup()
        {
            //----------------------------------------------------
            // Display the toolbar and set the labels in the toolbar
            //----------------------------------------------------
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
            //----------------------------------------------------
            // Set this up last and everything else will have pointers to things ready to use
            SetupViews();
            SetupButtons();
            // Opens the map at the index held in Globals, which ShowStageMap also updates on every
            // move.
            ShowStageMap(Globals.StageMapViewer_CurrentStage);
        }

        private void SetupViews()
        {
            mImages = new List<ImageModel>();
            // add stage maps
            mImages.Add(new ImageModel(Resource.Drawable.stage_1));
            mImages.Add(new ImageModel(Resource.Drawable.stage_2));
            mImages.Add(new ImageModel(Resource.Drawable.stage_3));
            mImages.Add(new ImageModel(Resource.Drawable.stage_4));
            mImages.Add(new ImageModel(Resource.Drawable.stage_5));
            mImages.Add(new ImageModel(Resource.Drawable.stage_6));
            mImages.Add(new ImageModel(Resource.Drawable.stage_7));
            mImages.Add(new ImageModel(Resource.Drawable.stage_8));
            mImages.Add(new ImageModel(Resource.Drawable.stage_9));
            mImages.Add(new ImageModel(Resource.Drawable.stage_10));
            mImages.Add(new ImageModel(Resource.Drawable.stage_11_1));
            mImages.Add(new ImageModel(Resource.Drawable.stage_11_2));
            mImages.Add(new ImageModel(Resource.Drawable.stage_12));
            mImages.Add(new ImageModel(Resource.Drawable.stage_13));
            mImages.Add(new ImageModel(Resource.Drawable.stage_14));
            mImages.Add(new ImageModel(Resource.Drawable.stage_15));
            mImages.Add(new ImageModel(Resource.Drawable.stage_16));
            mImages.Add(new ImageModel(Resource.Drawable.stage_17));
            mImages.Add(new ImageModel(Resource.Drawable.stage_18));
            mImages.Add(new ImageModel(Resource.Drawable.stage_19));
            mImages.Add(new ImageModel(Resource.Drawable.stage_20));
            // Holds 22 images. Stage 11 has two parts and the finish route is last, so after stage
            // 10 the list index no longer equals stage number minus one: Stage 12 is at index 12.
            mImages.Add(new ImageModel(Resource.Drawable.finish));

            mImageTitles = new List<string>();
            mImageTitles.Add("Stage 1");
            mImageTitles.Add("Stage 2");
            mImageTitles.Add("Stage 3");
            mImageTitles.Add("Stage 4");
            mImageTitles.Add("Stage 5");
            mImageTitles.Add("Stage 6");
            mImageTitles.Add("Stage 7");
            mImageTitles.Add("Stage 8");
            mImageTitles.Add("Stage 9");
            mImageTitles.Add("Stage 10");
            mImageTitles.Add("Stage 11 1 of 2");
            mImageTitles.Add("Stage 11 2 of 2");
            mImageTitles.Add("Stage 12");
            mImageTitles.Add("Stage 13");
            mImageTitles.Add("Stage 14");
            mImageTitles.Add("Stage 15");
            mImageTitles.Add("Stage 16");
            mImageTitles.Add("Stage 17");
            mImageTitles.Add("Stage 18");
            mImageTitles.Add("Stage 19");
            mImageTitles.Add("Stage 20");
            // The titles follow the same order as mImages, 22 entries, with index 10 being "Stage
            // 11 1 of 2".
            mImageTitles.Add("Finish Route");

            // With 22 images, LastStage becomes 21, and the value is shared through
            // Globals.StageMapViewer_LastStage.
            LastStage = mImages.Count - 1;
            Globals.StageMapViewer_LastStage = LastStage;

            photoView = FindViewById<PhotoView>(Resource.Id.photo_view);
            // Registering this activity replaces the view's own double-tap handling with
            // OnDoubleTap below.
            photoView.SetOnDoubleTapListener(this);
        }

        private void SetupButtons()
        {
            buttonFirst = FindViewById<Button>(Resource.Id.bt_first);
            buttonNext = FindViewById<Button>(Resource.Id.bt_next);
            buttonPrevious = FindViewById<Button>(Resource.Id.bt_previous);
            buttonLast = FindViewById<Button>(Resource.Id.bt_last);
            buttonFirst.Text = "<<";
            buttonPrevious.Text = "<";
            buttonNext.Text = ">";
            buttonLast.Text = ">>";

            buttonFirst.Click += (s, e) =>
            {
                // Jumps to index 0.
                ShowStageMap(FirstStage);
            };
            // Next and previous add or subtract one from the global index. ShowStageMap clamps the
            // result, so no bounds check is needed here.
            buttonNext.Click += (s, e) =>
            {
                ShowStageMap(Globals.StageMapViewer_CurrentStage + 1);
            };
            buttonPrevious.Click += (s, e) =>
            {
                ShowStageMap(Globals.StageMapViewer_CurrentStage - 1);
            };
            buttonLast.Click += (s, e) =>
            {
                // Jumps to the last index, 21 with the current list.
                ShowStageMap(LastStage);
            };
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if (m_UseOptionsMenu)
            {
                // Inflates the maps menu resource directly, not through m_OptionsMenu.
                MenuInflater.Inflate(Resource.Menu.stage_maps_actionbar_menu, menu);
            }
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Returns true at once, so the base handler is not called for the home arrow.
                case Android.Resource.Id.Home:
                    Finish();
                    return true;

                //--------------
                // Toolbar Items
                // Same code for button or toolbar button
                //--------------
                case Resource.Id.action_help:
                    // Shows this screen's help text through the shared Helpers.LoadHelp.
                    string help = HelpText.StageMapsActivity;
                    Helpers.LoadHelp(this, help);
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }


        //******************************************************************************************
        protected override void OnCreate(Bundle savedInstanceState)
        //******************************************************************************************
        {
            base.OnCreate(savedInstanceState);
            Activity_Setup();
        }

        private void LoadHelp(string instructions)
        {
            Intent helpActivity = new Intent(this, typeof(HelpActivity));
            helpActivity.PutExtra("Help", instructions);
            StartActivityForResult(helpActivity, 0);
        }

        /// <summary>
        /// Zoom level applied by double tap. It is tracked only here and never read back from the
        /// view, so after a pinch the next double tap still steps from this value.
        /// </summary>
        float currentScale = 1f;
        float minScale = 1.0f;
        float maxScale = 2.0f;

        /// <summary>
        /// Clamps position to the list range: Next at 21 asks for 22 and stays at 21, and Previous
        /// at 0 asks for -1 and stays at 0. The clamped index is stored in Globals before the image
        /// and title change.
        /// </summary>
        public void ShowStageMap(int position)
        {
            int first = 0;
            int last = mImages.Count - 1;
            // Any exception inside the try is swallowed, and steps that already ran stay done. For
            // example, the global index may change even if the image fails to load.
            try
            {
                if (position < first) position = first;
                if (position > last) position = last;

                Globals.StageMapViewer_CurrentStage = position;
                int imageId = mImages[position].ImageId;
                photoView.SetImageResource(imageId);

                SupportActionBar.Title = mImageTitles[position];
            }
            catch (Exception) { }
        }
        #region Double Tap Control
        /// <summary>
        /// Adds 0.25 per double tap and wraps after 2.0: 1.0, 1.25, 1.5, 1.75, 2.0, then 2.25
        /// exceeds maxScale and resets to 1.0. Returning true marks the tap handled.
        /// </summary>
        public bool OnDoubleTap(MotionEvent e)
        {
            currentScale = currentScale + 0.25f;

            if (currentScale > maxScale) currentScale = minScale;
            

            // The second argument animates the change of zoom.
            photoView.SetScale(currentScale, true);
            return true;
        }
        /// <summary>
        /// Returning true here and in OnSingleTapConfirmed marks these taps as handled too.
        /// </summary>
        public bool OnDoubleTapEvent(MotionEvent e)
        {
            return true;
        }
        public bool OnSingleTapConfirmed(MotionEvent e)
        {
            return true;
        }
        #endregion
    }
}
