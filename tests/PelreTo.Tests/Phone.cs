using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Android.App;
using PelreTo.Classes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelreTo.Tests
{
    /// <summary>
    /// Starts the app on the device stand-in, as a fresh process would, with its own data folder,
    /// and reads the printed screen.
    /// </summary>
    public static class Phone
    {
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "pelreto-tests-" + Environment.ProcessId);

        /// <summary>
        /// Runs before any test touches Globals, which reads the data folder once.
        /// </summary>
        [ModuleInitializer]
        internal static void ChooseDataFolder()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            Directory.CreateDirectory(DataFolder);
        }

        // Points on the course: 1.0 mile into stage 1, 1.5 miles into stage 10, 2.0 miles into
        // stage 20, and one 5 km off it.
        public const string Stage1Mile1 = "35.592883 -116.232790";
        public const string Stage10 = "35.948156 -116.536878";
        public const string Stage20 = "36.438600 -116.637057";
        public const string OffCourse = "35.962304 -116.482701";

        public static string StageTimesFile => Path.Combine(Globals.ApplicationFolder, Globals.StageTimesDataFile);

        /// <summary>
        /// A new process: no stage times in memory, no GPS yet; the stage times file stays unless
        /// asked otherwise. With allow, the location prompt is answered yes.
        /// </summary>
        public static Device Start(bool deleteStageTimes = true, bool allow = true, int sdk = 34)
        {
            if (deleteStageTimes)
                foreach (string file in new[] { Globals.StageTimesDataFile, Globals.StageTimesDataBackupFile })
                    File.Delete(Path.Combine(DataFolder, file));
            Globals.AllStageLengthsAndTimes.Clear();
            Gps.IsInitialized = false;
            var device = new Device(typeof(Globals).Assembly, sdk);
            device.Start();
            if (allow)
                device.AnswerPrompt(true);
            return device;
        }

        /// <summary>
        /// Writes the stage times file as the app does, with the given stage 1 start and finish
        /// and every other stage starting and finishing now.
        /// </summary>
        public static void WriteStageTimes(DateTime stage1Start, DateTime stage1Finish)
        {
            var lines = new List<string> { stage1Start.ToFileTime() + "," + stage1Finish.ToFileTime() + ",false" };
            lines.AddRange(Enumerable.Repeat(DateTime.Now.ToFileTime() + "," + DateTime.Now.ToFileTime() + ",false", 19));
            File.WriteAllLines(StageTimesFile, lines);
        }

        /// <summary>
        /// The quoted text that the screen shows for a view id, or null.
        /// </summary>
        public static string Field(string screen, string id)
        {
            Match m = Regex.Match(screen, "(?:^|[ |]) ?" + id + " \"([^\"]*)\"", RegexOptions.Multiline);
            return m.Success ? m.Groups[1].Value : null;
        }

        public static string Row(string screen, int row)
        {
            return screen.Split('\n').FirstOrDefault(l => l.TrimStart().StartsWith("row " + row + ":"));
        }

        public static string Title(string screen)
        {
            return screen.Split('\n')[0];
        }
    }
}
