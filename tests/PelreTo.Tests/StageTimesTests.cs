/*
 * Checks the Record Stage Times screen together with the stage times file it saves. Most tests
 * write the file with Phone.WriteStageTimes and start with deleteStageTimes false, so the app
 * loads that file. Reloaded then starts the app again and reads Globals to see what the save left
 * behind. Covered are finishing stages, pausing, editing with wrapping fields, deleting, clearing
 * and reloading the backup, a missing or short file, and the race start time.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using PelreTo.Classes;
using Xunit;

namespace PelreTo.Tests
{
    public class StageTimesTests
    {
        /// <summary>
        /// This is set once when the class is first used, so every test shares one instant. Tests
        /// compare it with Assert.Equal, so loaded times must equal it exactly.
        /// </summary>
        static readonly DateTime HourAgo = DateTime.Now.AddHours(-1);

        static Device OpenStageTimes()
        {
            // Stage 1 starts and finishes an hour ago; every other stage starts and finishes at
            // the time of writing.
            Phone.WriteStageTimes(HourAgo, HourAgo);
            Device phone = Phone.Start(deleteStageTimes: false);
            phone.Run("tap RecordStagetimes");
            return phone;
        }

        /// <summary>
        /// Starts the app again over the saved file and returns stage 1's times as loaded.
        /// </summary>
        static (DateTime start, DateTime finish) Reloaded(int stage)
        {
            // The index counts from zero, so Reloaded(0) is stage 1.
            Phone.Start(deleteStageTimes: false);
            // The load must always give 20 stages, whatever the file held.
            Assert.Equal(20, Globals.AllStageLengthsAndTimes.Count);
            return (Globals.AllStageLengthsAndTimes[stage].StartTime, Globals.AllStageLengthsAndTimes[stage].FinishTime);
        }

        [Fact]
        public void RecordFinishOfTwoStagesInARowIsShownAndSaved()
        {
            Device phone = OpenStageTimes();
            phone.Run("tap StageFinishBtn 1");
            string screen = phone.Run("tap StageFinishBtn 2");

            // Stage 1 started an hour ago and finished at the tap, so its runner time is 1:00:00.
            Assert.Equal("1:00:00", Phone.Field(Phone.Row(screen, 1), "RunnerTimeView"));
            Assert.Equal(Phone.Field(Phone.Row(screen, 1), "StageFinishView"), Phone.Field(Phone.Row(screen, 2), "StageStartView"));
            Assert.StartsWith("0:00:0", Phone.Field(Phone.Row(screen, 2), "RunnerTimeView"));
            DateTime finish2 = Globals.AllStageLengthsAndTimes[1].FinishTime;
            // Finishing one stage sets the next stage's start to that same instant, here stage 2's
            // finish and stage 3's start.
            Assert.Equal(Globals.AllStageLengthsAndTimes[2].StartTime, finish2);

            Assert.Equal(finish2, Reloaded(1).finish);
        }

        [Fact]
        public void PauseAndResumeTimingOfAStage()
        {
            Device phone = OpenStageTimes();
            DateTime start = Globals.AllStageLengthsAndTimes[2].StartTime;

            Assert.Equal("Resume Timing 3", Phone.Field(Phone.Row(phone.Run("tap StagePauseBtn 3"), 3), "StagePauseBtn"));
            // The third line of the file holds stage 3, and its last field records the pause as
            // true.
            Assert.EndsWith(",true", File.ReadAllLines(Phone.StageTimesFile)[2]);
            Assert.Equal("Pause Timing 3", Phone.Field(Phone.Row(phone.Run("tap StagePauseBtn 3"), 3), "StagePauseBtn"));
            Assert.EndsWith(",false", File.ReadAllLines(Phone.StageTimesFile)[2]);
            // Resuming moves stage 3's start later than before the pause.
            Assert.True(Globals.AllStageLengthsAndTimes[2].StartTime > start);
        }

        [Fact]
        public void ChangeTimesWrapsTheFieldsAndSavesOrGoesBackUnsaved()
        {
            DateTime today = DateTime.Today;
            // Stage 1 starts at 23:59:59 today and finishes at 00:00:00.
            Phone.WriteStageTimes(today.AddSeconds(86399), today);
            Device phone = Phone.Start(deleteStageTimes: false);
            phone.Run("tap RecordStagetimes");

            Assert.Equal("STAGE 1", Phone.Field(phone.Run("tap StageEditBtn 1"), "stageNumber"));
            foreach (string button in new[] { "startHourPlusBtn", "startMinutePlusBtn", "startSecondPlusBtn", "finishHourMinusBtn", "finishMinuteMinusBtn" })
                phone.Run("tap " + button);
            string screen = phone.Run("tap finishSecondMinusBtn");
            // The plus buttons wrap 23, 59 and 59 round to 0, and the values are shown without
            // zero padding.
            Assert.Equal("0:0:0", Phone.Field(screen, "startHourTextView") + ":" + Phone.Field(screen, "startMinuteTextView") + ":" + Phone.Field(screen, "startSecondTextView"));
            // The minus buttons wrap 0 round to 23, 59 and 59.
            Assert.Equal("23:59:59", Phone.Field(screen, "finishHourTextView") + ":" + Phone.Field(screen, "finishMinuteTextView") + ":" + Phone.Field(screen, "finishSecondTextView"));
            Assert.Contains("RecordStageTimesActivity", Phone.Title(phone.Run("tap saveButton")));

            phone.Run("tap StageEditBtn 1");
            phone.Run("tap startHourPlusBtn");
            // Back leaves without saving, so the start hour change after the save must not reach
            // the file.
            Assert.Contains("RecordStageTimesActivity", Phone.Title(phone.Run("tap backBtn")));

            var (start, finish) = Reloaded(0);
            Assert.Equal(TimeSpan.Zero, start.TimeOfDay);
            Assert.Equal(new TimeSpan(23, 59, 59), finish.TimeOfDay);
        }

        [Fact]
        public void DeletingARecordedTimeClearsItAndSavesAFileThatLoads()
        {
            Device phone = OpenStageTimes();
            phone.Run("tap StageFinishBtn 1");
            phone.Run("tap StageEditBtn 1");
            Assert.Contains("dialog: Warning", phone.Run("tap deleteButton"));
            string screen = phone.Run("dialog Yes");
            Assert.Contains("RecordStageTimesActivity", Phone.Title(screen));
            Assert.Equal("", Phone.Field(Phone.Row(screen, 1), "RunnerTimeView"));
            var (start, finish) = Reloaded(0);
            // Deleting the finish sets it equal to the start, the same state as a stage that has
            // no recorded time.
            Assert.Equal(start, finish);

            phone = OpenStageTimes();
            phone.Run("tap bt_set_race_start_time");
            phone.Run("tap set_race_start_button_delete");
            Assert.Contains("RecordStageTimesActivity", Phone.Title(phone.Run("dialog Yes")));
            // Deleting the race start moves stage 1's start from an hour ago to about now, at
            // least 59 minutes later.
            Assert.True(Reloaded(0).start > HourAgo.AddMinutes(59));
        }

        [Fact]
        public void ClearAllTimesThenReloadTheBackup()
        {
            Device phone = OpenStageTimes();
            phone.Run("tap StageFinishBtn 1");

            Assert.Contains("dialog: Clear all times", phone.Run("menu clearAllTimes"));
            string screen = phone.Run("dialog OK");
            Assert.Equal("", Phone.Field(Phone.Row(screen, 1), "RunnerTimeView"));
            // The backup still holds the recorded finish from before the clear, so reloading it
            // brings back 1:00:00.
            Assert.Equal("1:00:00", Phone.Field(Phone.Row(phone.Run("menu reloadBackup"), 1), "RunnerTimeView"));
            Assert.Equal(HourAgo, Reloaded(0).start);
        }

        [Fact]
        public void AMissingFileLeavesTheBackupWholeAndAShortFileLoadsEveryStage()
        {
            Phone.WriteStageTimes(HourAgo, HourAgo.AddHours(1));
            // Moving the written file over the backup leaves no stage times file, only a backup
            // holding these times.
            File.Move(Phone.StageTimesFile, Path.Combine(Globals.ApplicationFolder, Globals.StageTimesDataBackupFile), true);
            Device phone = Phone.Start(deleteStageTimes: false);
            phone.Run("tap RecordStagetimes");
            Assert.Equal("1:00:00", Phone.Field(Phone.Row(phone.Run("menu reloadBackup"), 1), "RunnerTimeView"));

            // Reloading the backup has written the stage times file again; it is cut to its first
            // 10 lines.
            File.WriteAllLines(Phone.StageTimesFile, File.ReadAllLines(Phone.StageTimesFile).Take(10));
            Assert.Equal(HourAgo, Reloaded(0).start);
            // Stages missing from the short file still load, with equal start and finish.
            Assert.Equal(Globals.AllStageLengthsAndTimes[19].StartTime, Globals.AllStageLengthsAndTimes[19].FinishTime);
        }

        [Fact]
        public void SetRaceStartTimeChangesStageOnesStart()
        {
            Device phone = OpenStageTimes();
            string screen = phone.Run("tap bt_set_race_start_time");
            // The hour is shown without zero padding.
            Assert.Equal(HourAgo.Hour.ToString(), Phone.Field(screen, "start_hour"));

            phone.Run("tap start_hour_plus");
            screen = phone.Run("tap set_race_start_button_save");

            Assert.Contains("RecordStageTimesActivity", Phone.Title(screen));
            // The plus tap adds an hour with wrap, so 23 becomes 0.
            Assert.Equal((HourAgo.Hour + 1) % 24, Reloaded(0).start.Hour);
        }
    }
}
