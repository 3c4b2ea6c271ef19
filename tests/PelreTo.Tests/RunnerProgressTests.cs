using System;
using Android.App;
using PelreTo.Classes;
using Xunit;

namespace PelreTo.Tests
{
    /// <summary>
    /// Follow Runner's figures, which both GPS fixes and the demo take from
    /// Globals.UpdateRouteEngineLocation.
    /// </summary>
    public class RunnerProgressTests
    {
        [Fact]
        public void InTheLastStageTheStageNumberIs20AndTheFinishIsAhead()
        {
            Device phone = Phone.Start();
            phone.Run("tap FollowRunner");

            string screen = phone.Run("gps " + Phone.Stage20);

            Assert.Equal("Stage 20", Phone.Field(screen, "tv_stageNumber"));
            Assert.Equal("2.00", Phone.Field(screen, "tv_stageDistanceToStart"));
            Assert.True(double.Parse(Phone.Field(screen, "tv_stageDistanceToFinish")) > 1);
        }

        [Fact]
        public void AveragePaceIsTheMinutesPerMileRunSinceTheStageStart()
        {
            Device phone = Phone.Start();
            phone.Run("tap FollowRunner");
            // As Set Race Start Time would store it, just before the fix so that no second passes.
            Globals.AllStageLengthsAndTimes[0].StartTime = DateTime.Now.AddMinutes(-9);

            string screen = phone.Run("gps " + Phone.Stage1Mile1);

            Assert.Equal("0:09:00", Phone.Field(screen, "tv_stageTimeSinceStart"));
            Assert.Equal("9:00", Phone.Field(screen, "tv_stageAveragePace"));
        }

        [Fact]
        public void TimeToFinishIsTheMilesLeftAtTheCurrentPace()
        {
            Device phone = Phone.Start();
            phone.Run("tap FollowRunner");

            // 3.11 miles left at the first fix's 9:00 pace is just under 28 minutes.
            string screen = phone.Run("gps " + Phone.Stage10);

            Assert.Equal("9:00", Phone.Field(screen, "tv_stageCurrentPace"));
            double minutes = 9 * double.Parse(Phone.Field(screen, "tv_stageDistanceToFinish"));
            Assert.InRange(TimeSpan.Parse(Phone.Field(screen, "tv_stageTimeToFinish")).TotalMinutes, minutes - 0.1, minutes + 0.1);
        }

        [Fact]
        public void AnUpdateThatFailsPartWayIsOffRoute()
        {
            Phone.Start();
            string[] fix = Phone.Stage10.Split(' ');

            // A team with no previous progress fails after the fix has snapped to the route.
            Assert.True(Globals.UpdateRouteEngineLocation("no such team", double.Parse(fix[0]), double.Parse(fix[1]), null, DateTime.Now).IsOffRoute);
        }
    }
}
