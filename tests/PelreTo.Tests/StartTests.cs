/*
 * Drives app startup on a simulated phone through Phone and Device. One test repeats the app's
 * start order and checks that the fixed route, the stage times and the route engine agree on
 * twenty stages. The others check the main screen, the location prompt and its refusal, and menu
 * navigation through exit and relaunch. Globals keeps its state across an exit, so data loaded by
 * one start is still there at the next.
 */
using System.Linq;
using Android.App;
using PelreTo.Classes;
using Xunit;

namespace PelreTo.Tests
{
    public class StartTests
    {
        [Fact]
        public void RouteFilesGiveTwentyAgreeingStageLengthsAndTimes()
        {
            Phone.Start();

            // The app's own start order: fixed route, stage times, route engine.
            Globals.AllStageLengthsAndTimes.Clear();
            Assert.True(Globals.LoadFixedRouteFromResourceSync());
            // Copied before stage times and the route engine load, so the loop below compares the
            // final lengths with those from the fixed route file alone.
            var fixedRouteLengths = Globals.StageLengths.ToList();
            Globals.LoadStageTimes(false);
            Globals.InitializeRouteEngine();

            Assert.Equal(20, fixedRouteLengths.Count);
            Assert.Equal(20, Globals._RouteEngine.StageRouteInfos.Count);
            Assert.Equal(20, Globals.AllStageLengthsAndTimes.Count);
            // Each final length must lie within 1% of the fixed-route one: 1005 m against 1000 m
            // gives 1.005 and passes, while 1020 m gives 1.02 and fails.
            for (int i = 0; i < 20; i++)
                Assert.InRange(Globals.StageLengths[i] / fixedRouteLengths[i], 0.99, 1.01);
        }

        [Fact]
        public void StartShowsTheMainScreenAndAllowStartsTheGps()
        {
            // With allow false the location question is left unanswered, so the prompt stays on
            // the main screen.
            Device phone = Phone.Start(allow: false);
            string screen = phone.Show();

            Assert.Contains("Challenge Cup Relay", Phone.Title(screen));
            foreach (string button in new[] { "FollowRunner", "RecordStagetimes", "WhereAmI", "StageMaps", "ViewRunnerTable" })
                Assert.NotNull(Phone.Field(screen, button));
            Assert.Null(Phone.Field(screen, "SetRaceStartTime"));
            Assert.Contains("permission prompt", screen);

            phone.AnswerPrompt(true);
            Assert.True(Gps.IsInitialized);
        }

        [Fact]
        public void DeniedLocationKeepsWhereAmIShutAndAsksAgain()
        {
            Device phone = Phone.Start(allow: false);
            phone.AnswerPrompt(false);
            Assert.DoesNotContain("permission prompt", phone.Show());

            string screen = phone.Run("tap WhereAmI");

            Assert.Contains("ParentActivity", Phone.Title(screen));
            Assert.Contains("toast: You must enable Location access to use Where Am I or Follow Runner options", screen);
            Assert.Contains("permission prompt", screen);
        }

        [Fact]
        public void MainMenuOpensAboutAndHelpAndExitEndsTheAppWhichStartsAgain()
        {
            Device phone = Phone.Start();

            Assert.Contains("AboutActivity", Phone.Title(phone.Run("menu InstructionsParentActivity")));
            Assert.Contains("ParentActivity", Phone.Title(phone.Run("menu home")));
            Assert.Equal(HelpText.ParentActivity, Phone.Field(phone.Run("menu InstructionHelp"), "textView_Help"));
            phone.Run("back");
            phone.Run("menu ExitParentActivity");
            Assert.True(phone.Ended);

            // Android keeps the process, so the relaunch runs OnCreate again over the same Globals.
            phone.Start();
            Assert.Contains("Challenge Cup Relay", Phone.Title(phone.Show()));
            // Twenty, not forty: the second start leaves the stage list at its size rather than
            // adding to it.
            Assert.Equal(20, Globals.StageLengths.Count);
        }
    }
}
