/*
 * Holds the help text for the app's screens and opens the help screen with one of them. Each text
 * is a public static string, so a screen can pass its own, such as HelpText.StageMapsActivity, to
 * LoadHelp. LoadHelp packs the text into an Intent under the key "Help" and starts HelpActivity
 * for a result. Paragraphs are separated by line-break sequences, doubled to leave blank lines
 * between them.
 */
using Android.App;
using Android.Content;
using AndroidX.AppCompat.App;
using PelreTo.Activities;
using Debug = System.Diagnostics.Debug;

namespace PelreTo.Classes
{
    public static class HelpText
    {
        /// <summary>
        /// context is the calling screen and is needed to start the new one; instructions can be
        /// any text, not only the fields below.
        /// </summary>
        public static void LoadHelp(Activity context, string instructions)
        {
            Intent intent = new Intent(context, typeof(Activities.HelpActivity));
            // The help screen must read the extra with this exact "Help" key.
            intent.PutExtra("Help", instructions);

            // Request code 0 is what the caller's OnActivityResult receives when the help screen
            // closes.
            context.StartActivityForResult(intent, 0);
        }

        /// <summary>
        /// Help for the main screen: it lists the follow-vehicle steps in order (set race time,
        /// follow runner, record stage times) and then describes the other two buttons.
        /// </summary>
        public static string ParentActivity = "Record Stage Times, Follow Runner and Set Race Time are used by the follow vehicle to monitor and record start and finish times for runners.\r\n\n" +

        "If you are in the follow vehicle:\r\n\n" +

        "a/ Make sure your device is set to the proper time and time zone. The time zone is Pacific UTC-08:00\r\n\n" +

        "b/ Use SET RACE TIME to set the start time for the first stage when you receive the start time.\r\n\n" +

        "c/ Use FOLLOW RUNNER to monitor the runners progress.\r\n\n" +

        "d/ Use RECORD STAGE TIMES when the runner is near the stage finish to record the runners finish time.  " +
        "When you do this the runner's total time in hours minutes and seconds will be dislayed to the right of the Stage number.\r\n\n" +

        "WHERE AM I is used by vehicles traveling along the course. It shows how far to travel to get to the start of each stage from the current location.\r\n\n" +

        "STAGE MAPS displays a map of the start, parking and race info for each stage.\r\n\n";

        /// <summary>
        /// Help for the stage timing list; the three buttons it describes match the Change Times,
        /// Pause/Resume Timing and Record Finish buttons that RecordStageTimesAdapter puts on each
        /// row.
        /// </summary>
        public static string RecordStageTimesActivity = "Change Times: If the start or finish times for a stage are wrong press this. " +
            "It will display a screen that can make changes to start and finish times for the selected stage.\r\n\n" +

            "Pause Timing: If the race has been halted at a specific stage and will be resumed at a later time press Pause Timing. " +
            "This will stop the timer. When pressed it switches the text to Resume Timing.\r\n\n" +

            "Resume Timing: When the race is restarted press Resume Timing. This sets the start time for the stage to the current time and resumes timing.\r\n\n" +

            "Record Finish: When the runner crosses the finish line of their stage press this. It will set the finish time for the current stage and the start time for the next stage.\r\n\n" +

            " On the triple dot menu\r\n\n" +

            "Clear all times resets all stages start and finish times in preparation for the start of the race. And saves a backup copy of all times.\r\n\n" +

            "Reload Backup of Times loads the times that were saved when a Clear All Times was performed. ";

        /// <summary>
        /// Help for the GPS follow screen; unlike most fields it separates paragraphs with two full
        /// carriage-return/newline pairs.
        /// </summary>
        public static string FollowRunnerActivity = "This screen uses GPS location information and the race map to display the current stage and runner information.\r\n\r\n" +

            "It shows how far the runner has run, how far to the stage destination and estimate of time to finish. \r\n\r\n" +

            "It also shows the runners average pace and current pace. \r\n\r\n" +

            "In prior runnings of the event during high temperatures a runners current pace will drop off drastically from the average pace if the runner is in trouble";


        /// <summary>
        /// Help for the course-driving list; the green highlight and the Length and Distance to
        /// Stage columns it names are the ones RoverAdapter fills.
        /// </summary>
        public static string WhereAmIActivity = "While driving on the course the current stage will be highlighted in Green.\r\n\r\n" +
        "The length of each stage in miles will be shown in the Length column.\r\n\r\n" +
        "The distance from the current location to the start of every stage is shown in the Distance to Stage column. ";


        /// <summary>
        /// Help for the stage map viewer, covering pinch zoom and its four navigation buttons.
        /// </summary>
        public static string StageMapsActivity = "Maps for the start of each stage are shown with some information about parking and travel at the stage. In Addition the last stage's path to the finish line is also shown.\r\n\n" +

        "You can use a two finger pinch gesture to zoom and pan the map.\r\n\n" +

        "Pressing << will show the first stage's map.\r\n\n" +

        "Pressing <  will show the previous stage's map.\r\n\n" +

        "Pressing >  will show the next stage's map.\r\n\n" +

        "Pressing >> will show the path to the finish line map.\r\n\n";


        /// <summary>
        /// Help for setting the race start, which also becomes the first stage's start time.
        /// </summary>
        public static string SetRaceStartTimeActivity = "Time is displayed in 24 hour mode. \r\n\n" +

        "Use the plus and minus buttons to set the time the race started. \r\n\n" +

        "This also sets the start time for the first stage runner";

        /// <summary>
        /// Help for correcting a single stage's start or finish time.
        /// </summary>
        public static string EditStageTimesActivity = "When there is an error with the start or finish time of a stage correct it here. \r\n\n" +

        "Time is displayed in 24 hour mode.\r\n\n" +

        "Use the plus and minus buttons to set the start or finish time for the stage. \r\n\n" +

        "Changing these times does not affect any other stage.";

        /// <summary>
        /// Member names mirror the string fields of the same names in this class.
        /// </summary>
        public enum HelpActivity
        {
            ParentActivity,
            RecordStageTimesActivity,
            FollowRunnerActivity,
            WhereAmIActivity,
            StageMapsActivity,
            SetRaceStartTimeActivity
        }

    }
}
