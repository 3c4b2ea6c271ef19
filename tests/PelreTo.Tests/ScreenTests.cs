/*
 * Drives each main screen through Device commands (tap, gps, menu, back, doubletap) and reads the
 * printed screen text with Phone's Field, Row and Title helpers. Every test calls Phone.Start
 * first, so stage times are cleared and GPS starts uninitialised. Demo checks sleep between
 * commands so timed demo ticks can move the position. Two screens taken across a sleep differ
 * while a demo runs and match once it is paused or stopped.
 */
using System.Linq;
using System.Threading;
using Android.App;
using PelreTo.Classes;
using Xunit;

namespace PelreTo.Tests
{
    public class ScreenTests
    {
        /// <summary>
        /// Rows 1 to 20 are joined into one string so that all stage distances can be compared in a
        /// single assert.
        /// </summary>
        static string Distances(string screen)
        {
            return string.Join(",", Enumerable.Range(1, 20).Select(r => Phone.Field(Phone.Row(screen, r), "StageDistanceView")));
        }

        /// <summary>
        /// Leaves a screen whose demo was just started, before its first tick, and checks that no
        /// demo point reaches the route engine afterwards.
        /// </summary>
        static void AssertTheDemoEndsWithTheScreen(Device phone, string leave)
        {
            phone.Run(leave);
            // The team's last progress entry is captured right after leaving the screen.
            object last = Globals.PreviousStageProgressDataDictionary[Globals.TeamName];
            Thread.Sleep(2500);
            // Assert.Same compares references, so any later update that replaces the dictionary
            // entry fails the test, even one with equal values.
            Assert.Same(last, Globals.PreviousStageProgressDataDictionary[Globals.TeamName]);
        }

        [Fact]
        public void WhereAmIShowsEveryStageAndFollowsFixesAndTheDemo()
        {
            Device phone = Phone.Start();
            string screen = phone.Run("tap WhereAmI");
            // Row 20 shows the last stage's length in the ##0.00 form, and no row 21 exists, so
            // exactly 20 stages are listed.
            Assert.Equal(Globals.StageLengths[19].ToString("##0.00"), Phone.Field(Phone.Row(screen, 20), "StageLengthView"));
            Assert.Null(Phone.Row(screen, 21));

            screen = phone.Run("gps " + Phone.Stage1Mile1);
            Assert.Contains("[LightGreen]", Phone.Row(screen, 1));
            Assert.Equal("1.00", Phone.Field(Phone.Row(screen, 1), "StageDistanceView"));
            // Row 2 shows how far the runner is from that stage. One mile into stage 1, that is
            // stage 1's length minus 1.
            Assert.Equal((Globals.StageLengths[0] - 1).ToString("##0.00"), Phone.Field(Phone.Row(screen, 2), "StageDistanceView"));

            screen = phone.Run("gps " + Phone.Stage20);
            Assert.Contains("[LightGreen]", Phone.Row(screen, 20));
            // The highlight moves with the fix: row 20 lights up and row 1 no longer does.
            Assert.DoesNotContain("[LightGreen]", Phone.Row(screen, 1));
            Assert.Equal("2.00", Phone.Field(Phone.Row(screen, 20), "StageDistanceView"));
            // An off-course fix leaves every stage distance as it was after the last on-course
            // fix.
            Assert.Equal(Distances(screen), Distances(phone.Run("gps " + Phone.OffCourse)));

            phone.Run("menu startDemo");
            Thread.Sleep(2500);
            string demo = phone.Run("menu toggleDirection");
            // After 2.5 s of demo ticks, the distances must differ from the last real fix.
            Assert.NotEqual(Distances(screen), Distances(demo));
            Thread.Sleep(2500);
            Assert.NotEqual(Distances(demo), Distances(phone.Run("menu stopDemo")));
            phone.Run("menu resetDemo");
            phone.Run("menu toggleDirection");
            Thread.Sleep(1500);
            demo = phone.Show();
            Thread.Sleep(1500);
            // Two snapshots 1.5 s apart must match, so no demo ticks arrive after the reset.
            Assert.Equal(Distances(demo), Distances(phone.Show()));
            // A real fix still drives the screen afterwards, moving the highlight to row 10.
            Assert.Contains("[LightGreen]", Phone.Row(phone.Run("gps " + Phone.Stage10), 10));

            Assert.Equal(HelpText.WhereAmIActivity, Phone.Field(phone.Run("menu menu_rover_help"), "textView_Help"));
            phone.Run("back");
            phone.Run("menu startDemo");
            // The demo is started again just before leaving with back, to prove that leaving the
            // screen ends it.
            AssertTheDemoEndsWithTheScreen(phone, "back");
        }

        [Fact]
        public void FollowRunnerShowsTheRunnerAndTheDemo()
        {
            Device phone = Phone.Start();
            phone.Run("tap FollowRunner");

            string screen = phone.Run("gps " + Phone.Stage1Mile1);
            Assert.Equal("Stage 1", Phone.Field(screen, "tv_stageNumber"));
            // Stage 1 is reached from Stage1Mile1, so the distance to start is 1.00 and the
            // distance to finish is the stage length minus 1, both in the #0.00 form.
            Assert.Equal(Globals.StageLengths[0].ToString("#0.00"), Phone.Field(screen, "tv_stageLength"));
            Assert.Equal("1.00", Phone.Field(screen, "tv_stageDistanceToStart"));
            Assert.Equal((Globals.StageLengths[0] - 1).ToString("#0.00"), Phone.Field(screen, "tv_stageDistanceToFinish"));
            Assert.StartsWith("0:00:0", Phone.Field(screen, "tv_stageTimeSinceStart"));
            Assert.Equal("9:00", Phone.Field(screen, "tv_stageCurrentPace"));
            // The position is shown as latitude and longitude rounded to four decimals.
            Assert.Equal("35.5929, -116.2328", Phone.Field(screen, "tv_stageLatLong"));

            string off = phone.Run("gps " + Phone.OffCourse);
            Assert.Equal("35.9623, -116.4827", Phone.Field(off, "tv_stageLatLong"));
            // Apart from the position text, the off-course screen must equal the last on-course
            // one, so an off-route fix changes no stage figure.
            Assert.Equal(screen.Replace("35.5929, -116.2328", ""), off.Replace("35.9623, -116.4827", ""));

            phone.Run("menu menu_start_demo");
            // Starting the demo twice must still leave a single demo that pause freezes, which the
            // unchanged screen after the next sleep checks.
            phone.Run("menu menu_start_demo");
            Thread.Sleep(2500);
            string demo = phone.Run("menu menu_pause_demo");
            Assert.NotEqual("35.9623, -116.4827", Phone.Field(demo, "tv_stageLatLong"));
            Thread.Sleep(1500);
            // The screen is unchanged 1.5 s after pausing.
            Assert.Equal(demo, phone.Show());
            phone.Run("menu menu_resume_demo");
            Thread.Sleep(1500);
            string stopped = phone.Run("menu menu_stop_demo");
            // The resumed demo has moved the position since the pause.
            Assert.NotEqual(Phone.Field(demo, "tv_stageLatLong"), Phone.Field(stopped, "tv_stageLatLong"));
            Thread.Sleep(1500);
            // The screen is unchanged 1.5 s after stopping.
            Assert.Equal(stopped, phone.Show());

            Assert.Equal(HelpText.FollowRunnerActivity, Phone.Field(phone.Run("menu menu_Help"), "textView_Help"));
            phone.Run("back");
            phone.Run("menu menu_start_demo");
            AssertTheDemoEndsWithTheScreen(phone, "menu home");
        }

        [Fact]
        public void StageMapsStepThroughTheMapsAndZoom()
        {
            Device phone = Phone.Start();
            // The stage is set to 10 before the screen opens, and the title reads Stage 11, so the
            // value counts stages from zero.
            Globals.StageMapViewer_CurrentStage = 10;

            Assert.Contains("Stage 11 1 of 2", Phone.Title(phone.Run("tap StageMaps")));
            Assert.Contains("Stage 11 2 of 2", Phone.Title(phone.Run("tap bt_next")));
            string screen = phone.Run("tap bt_last");
            Assert.Contains("Finish Route", Phone.Title(screen));
            Assert.Contains("image finish", screen);
            // Tapping next on the last map stays on the finish route.
            Assert.Contains("Finish Route", Phone.Title(phone.Run("tap bt_next")));
            Assert.Contains("Stage 1 ", Phone.Title(phone.Run("tap bt_first")));
            // Tapping previous on the first map stays on stage 1.
            Assert.Contains("Stage 1 ", Phone.Title(phone.Run("tap bt_previous")));

            for (int tap = 0; tap < 3; tap++)
                phone.Run("doubletap photo_view");
            // Three double taps come first; the fourth shows zoom 2.00 and the fifth returns to
            // 1.00.
            Assert.Contains("zoom 2.00", phone.Run("doubletap photo_view"));
            Assert.Contains("zoom 1.00", phone.Run("doubletap photo_view"));

            Assert.Equal(HelpText.StageMapsActivity, Phone.Field(phone.Run("menu action_help"), "textView_Help"));
        }

        [Fact]
        public void RunnerTableOpensInTheWebViewOrInACustomTabBeforeAndroid8()
        {
            Device phone = Phone.Start();
            Assert.Contains("web_view web page " + Globals.URL_RunnerTable + " (JavaScript on)", phone.Run("tap ViewRunnerTable"));

            // SDK 25 takes the other branch: the page opens in a custom tab, and the title stays
            // on ParentActivity.
            phone = Phone.Start(sdk: 25);
            string screen = phone.Run("tap ViewRunnerTable");
            Assert.Contains("ParentActivity", Phone.Title(screen));
            Assert.Contains("custom tab: " + Globals.URL_RunnerTable, screen);
        }
    }
}
