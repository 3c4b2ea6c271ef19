using FixedRoute;
using Java.Text;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PelreTo.Containers;
using RouteGeometry;
using RouteGeometry.SystemBase;

namespace PelreTo.Classes
{
    public static class Globals
    {
        public static int StageCount = 20;
        public static int StageMapViewer_CurrentStage = 0;
        public static int StageMapViewer_FirstStage = 0;
        public static int StageMapViewer_LastStage = 0;
        public static List<DateTime> SplitTimes = new(StageCount);
        public static List<double> StageLengths = new(StageCount);

        public static List<CurrentStageProgressData> AllStageLengthsAndTimes = new(StageCount);
        public static FixedRoute.Guidance FixedRoute = new();
        public static string ApplicationFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        public static string StageTimesDataFile = "StageTimes.txt";
        public static string StageTimesDataBackupFile = "StageTimesBackup.txt";
        public static string FixedRouteDataFile = "PRIVETORoute.frd";
        public static string URL_RunnerTable = "https://racetracker.example/mobile_team.php";
        public static bool FixedRouteLoaded = false;
        public static bool StageTimesLoaded = false;
        public static bool DemoForwardDirection = true;
        public static Gps Gps;

        public static string TeamName = "USC";
       
        // Snap configuration for runner tracking
        public static RouteSnapConfig SnapConfig = new RouteSnapConfig();

        private static string ResourceFilesFolder = "Resources.Files";
        private static string KmlFile = "relay_route.kml";
        private static string KmlString = string.Empty;
        public static List<LatLon> PolyLine = new();
        public static List<Stage> KmlStages = new();

        public static RouteEngine? _RouteEngine;
        public static Dictionary<string, CurrentStageProgressData> PreviousStageProgressDataDictionary = new();

        #region Initialize App

        public static string GetNameSpace()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
        }

        #region Stage Lengths

        public static void InitializeStageLengths()
        {
            double totalMileage = 0.0;
            // StageLengths is rebuilt from scratch, so calling this again does not add duplicate
            // entries.
            StageLengths.Clear();

            // The first stage length
            double length;
            // Turns holds the stage boundaries, so the stage count here is the number of turns.
            // The first stage runs from segment 0 to the first turn, and the last from the
            // next-to-last turn to the destination.
            int numberOfStages = FixedRoute.FixedRouteData.Turns.Count;
            int numberOfSegments = FixedRoute.FixedRouteData.Segments.Count;
            int firstIndex;

            // The first stage mileage
            int lastIndex = FixedRoute.FixedRouteData.Turns[0].SegmentIndex;
            // This needs at least two turns. With fewer, the Turns[0] read or the
            // Turns[numberOfStages - 2] read below throws.
            length = FixedRoute.FixedRouteData.Get_SumOfSegmentLengths(0, lastIndex);
            totalMileage += length;
            StageLengths.Add(length);

            // The second through next to the last stage lengths.
            for (int loop = 1; loop < numberOfStages - 1; loop++)
            {
                firstIndex = FixedRoute.FixedRouteData.Turns[loop - 1].SegmentIndex;
                lastIndex = FixedRoute.FixedRouteData.Turns[loop].SegmentIndex;

                length = FixedRoute.FixedRouteData.Get_SumOfSegmentLengths(firstIndex, lastIndex);
                StageLengths.Add(length);
                totalMileage += length;
            }

            // The last stage mileage
            firstIndex = FixedRoute.FixedRouteData.Turns[numberOfStages - 2].SegmentIndex;
            length = FixedRoute.FixedRouteData.Get_DistanceToDestination(firstIndex);
            StageLengths.Add(length);
            totalMileage += length;
        }

        #endregion Stage Lengths



        #region Stage Times

        public static void InitializeStageTimes()
        {
        }

        /// <summary>
        /// This reloads from disk only when asked, or when nothing has been loaded yet.
        /// </summary>
        public static void LoadStageTimes(bool reload)
        {
            if (reload || AllStageLengthsAndTimes.Count < 1)
            {
                LoadStageTimes();
            }
        }

        public static void LoadStageTimes()
        {
            LoadStageTimes(StageTimesDataFile);
        }

        /// <summary>
        /// The backup is restored into memory and then written over the primary file, so both files
        /// agree afterwards.
        /// </summary>
        public static void LoadStageTimesBackup()
        {
            LoadStageTimes(StageTimesDataBackupFile);
            SaveStageTimes();
        }

        public static void LoadStageTimes(string stageTimesFile)
        {
            try
            {
                string myFile = Path.Combine(ApplicationFolder, stageTimesFile);

                // A missing file is written fresh, every stage getting now as both its start and
                // finish time. Only the missing file is written, so the other keeps its times.
                if (!File.Exists(myFile))
                {
                    if (stageTimesFile == StageTimesDataBackupFile)
                        CreateStageTimesDataBackupFile();
                    else
                        CreateStageTimesDataFile();
                }

                AllStageLengthsAndTimes.Clear();
                CurrentStageProgressData split;
                long nativeNow = DateTime.Now.ToFileTime();

                using StreamReader streamReader = new StreamReader(myFile);

                // The loop always reads StageCount lines, as many as SaveStageTimes writes. A line
                // that a shorter file lacks reads as a fresh stage, as CreateStageTimesDataFile
                // writes it, so the list still holds all 20 stages.
                for (int loop = 0; loop < StageCount; loop++)
                {
                    string str = streamReader.ReadLine() ?? nativeNow + "," + nativeNow + ",false";
                    // A line holding the literal text "null" skips that stage. Later stages then
                    // land at lower list positions than their line numbers.
                    if (str != "null")
                    {
                        // Read the comma-separated values from the line
                        string[] values = str.Split(new char[] { ',' });

                        if (values.Length > 2)
                        {
                            // Times are stored as Windows file-time ticks, the output of
                            // DateTime.ToFileTime. FromFileTime converts them back to local time.
                            DateTime startTime = System.DateTime.FromFileTime(Convert.ToInt64(values[0]));
                            DateTime finishTime = System.DateTime.FromFileTime(Convert.ToInt64(values[1]));
                            string paused = values[2];

                            split = new CurrentStageProgressData();
                            split.StartTime = startTime;
                            split.FinishTime = finishTime;
                            // StageIndex is 1-based here, while the matching length is read from
                            // StageLengths at the 0-based position. StageLengths must already hold
                            // 20 entries, or this throws and loading stops.
                            split.StageIndex = loop + 1;
                            split.Length = StageLengths[loop];

                            // Only the exact lowercase text "true" counts as paused. Any other
                            // value reads as false.
                            if (paused == "true")
                            {
                                split.Paused = true;
                            }
                            else
                            {
                                split.Paused = false;
                            }

                            // Add the object to the array.
                            AllStageLengthsAndTimes.Add(split);
                        }
                    }
                }

                streamReader.Close();
            }
            catch (Exception e)
            {
                string message = e.Message;
            }
        }

        public static void SaveStageTimes()
        {
            SaveStageTimes(StageTimesDataFile);
        }

        public static void SaveStageTimesBackup()
        {
            SaveStageTimes(StageTimesDataBackupFile);
        }

        /// <summary>
        /// This writes exactly 20 lines, so AllStageLengthsAndTimes must hold at least 20 entries
        /// or the indexer throws. The file is overwritten, not appended.
        /// </summary>
        public static void SaveStageTimes(string stageTimesfile)
        {
            string nativeStartTime;
            string nativeFinishTime;
            string paused;

            // Writes all stage lengths and times to file, one line-per-stage.
            using StreamWriter streamWriter = new StreamWriter(Path.Combine(ApplicationFolder, stageTimesfile));

            for (int loop = 0; loop < StageCount; loop++)
            {
                nativeStartTime = AllStageLengthsAndTimes[loop].StartTime.ToFileTime().ToString();
                nativeFinishTime = AllStageLengthsAndTimes[loop].FinishTime.ToFileTime().ToString();

                if (AllStageLengthsAndTimes[loop].Paused)
                {
                    paused = "true";
                }
                else
                {
                    paused = "false";
                }

                // Each line has the form start,finish,paused, which is the format LoadStageTimes
                // parses.
                streamWriter.WriteLine(nativeStartTime + "," + nativeFinishTime + "," + paused);
            }

            streamWriter.Close();
        }

        public static void CreateStageTimesDataFile()
        {
            StreamWriter streamWriter = new StreamWriter(Path.Combine(ApplicationFolder, StageTimesDataFile));

            for (int loop = 0; loop < StageCount; loop++)
            {
                var nativeStartTime = DateTime.Now.ToFileTime().ToString();

                // Start and finish are the same moment, so every stage begins with zero elapsed
                // time and not paused.
                streamWriter.WriteLine(nativeStartTime + "," + nativeStartTime + ",false");
            }

            streamWriter.Close();
        }

        public static void CreateStageTimesDataBackupFile()
        {
            StreamWriter streamWriter = new StreamWriter(Path.Combine(ApplicationFolder, StageTimesDataBackupFile));

            for (int loop = 0; loop < StageCount; loop++)
            {
                var nativeStartTime = DateTime.Now.ToFileTime().ToString();

                streamWriter.WriteLine(nativeStartTime + "," + nativeStartTime + ",false");
            }

            streamWriter.Close();
        }

        public static void DeleteStageTimesDataFile()
        {
            string myFile = Path.Combine(ApplicationFolder, StageTimesDataFile);
            if (File.Exists(myFile))
            {
                File.Delete(myFile);
            }
        }

        #endregion Stage Times

        #region Fixed Route

        /// <summary>
        /// Being async void, callers cannot await this, and any exception it throws is not seen by
        /// the caller.
        /// </summary>
        public static async void LoadFixedRoute(Android.Content.Context context)
        {
            FixedRoute.ClearFixedRoute();

            // Call the async method to load the fixed route data from the resource file
            if (await LoadFixedRouteFromResource())
            {
                if (FixedRoute.FixedRouteData.Segments.Count > 0)
                {
                    // Calculate stage lengths
                    InitializeStageLengths();
                }
            }
        }

        public static bool LoadFixedRouteFromResourceSync()
        {
            bool success = false;
            int time = Environment.TickCount;

            string fixedNamespace = Globals.GetNameSpace();
            string fixedResourceFilesFolder = "Resources.Files";
            string fixedFile = "PRIVETORoute.frd";
            string routeFile = $"{fixedNamespace}.{fixedResourceFilesFolder}.{fixedFile}";

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            try
            {
                using (Stream stream = assembly.GetManifestResourceStream(routeFile))
                using (StreamReader reader = new StreamReader(stream))
                {
                    // Resources of 10000 bytes or less are treated as not loaded, and success
                    // stays false. A missing resource gives a null stream, which throws and is
                    // caught as failure.
                    if (reader.BaseStream.Length > 10000)
                    {
                        success = FixedRoute.FixedRoute_Restore(reader);
                        time = Environment.TickCount - time;
                    }

                    if (success && FixedRoute.FixedRouteData.Segments.Count > 0)
                    {
                        InitializeStageLengths();
                    }
                }
            }
            catch (Exception e)
            {
                success = false;
            }
            finally
            {
                // FixedRouteLoaded always mirrors the result, including when an exception was
                // thrown.
                FixedRouteLoaded = success;
                time = Environment.TickCount - time;
            }

            return success;
        }

        /// <summary>
        /// Loads the fixed route data from a resource file asynchronously and deserializes it into objects.
        /// </summary>
        /// <returns>True if the fixed route data is successfully loaded and deserialized; otherwise, false.</returns>
        public static async Task<bool> LoadFixedRouteFromResource()
        {
            bool success = false;
            int time = Environment.TickCount;

            string fixedNamespace = Globals.GetNameSpace();
            string fixedResourceFilesFolder = "Resources.Files";
            string fixedFile = "PRIVETORoute.frd";
            string routeFile = $"{fixedNamespace}.{fixedResourceFilesFolder}.{fixedFile}";

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            try
            {
                using (Stream stream = assembly.GetManifestResourceStream(routeFile))
                using (StreamReader reader = new StreamReader(stream))
                {
                    if (reader.BaseStream.Length > 10000)
                    {
                        // Call FixedRoute.FixedRoute_Restore() on a different thread
                        success = await Task.Run(() => FixedRoute.FixedRoute_Restore(reader));
                        time = Environment.TickCount - time;
                    }
                }
            }
            catch (Exception e)
            {
                success = false;
            }
            finally
            {
                FixedRouteLoaded = success;
            }

            return success;
        }

        #endregion Fixed Route


        public static void SaveSplitTimesD()
        {

        }

        public static void LoadSplitTimesD()
        {

        }



        #endregion Initialize App


        #region Globals routines for KML Route parsing and location updates

        // Initialized once in the main app, loads and parses KML
        public static void InitializeRouteEngine()
        {
            if (_RouteEngine == null)
            _RouteEngine = new RouteEngine(SnapConfig);

            // The indexer replaces the entry of an earlier start, so a second call (the app
            // started again in the same process) starts the team's progress afresh.
            PreviousStageProgressDataDictionary[TeamName] = new CurrentStageProgressData();

	        // Initialize the RoutEngine library
            string kmlFileString = GetKMLStringFromResourceSync();
            if (!string.IsNullOrEmpty(kmlFileString))
            {
	            // Get the polyline of the route
                PolyLine = GetPolyline(kmlFileString);
                // The route must be loaded before the stages are built, because the stages are
                // placed along this polyline.
                LoadRoute(PolyLine);

                // Get the stages from the KML file
                KmlStages = GetKmlStages(kmlFileString);
                // GetRouteStages clears the engine's RouteStages, so the order of these calls
                // matters.
                List<Stage> stages = GetRouteStages(KmlStages);
                _RouteEngine.BuildStageRouteInfos(stages);

		        // Update stage lengths from route engine
                UpdateStageLengthsFromRouteEngine();
            }
        }

        public static string GetKMLStringFromResourceSync()
        {
            string kmlString = string.Empty;
            int time = Environment.TickCount;

            string fixedNamespace = Globals.GetNameSpace();
            string fixedResourceFilesFolder = "Resources.Files";
            string fixedFile = KmlFile;
            string routeFile = $"{fixedNamespace}.{fixedResourceFilesFolder}.{fixedFile}";

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            try
            {
                using (Stream stream = assembly.GetManifestResourceStream(routeFile))
                using (StreamReader reader = new StreamReader(stream))
                {
                    // The same size rule applies here: KML resources of 10000 bytes or less return
                    // an empty string.
                    if (reader.BaseStream.Length > 10000)
                    {
                        kmlString = reader.ReadToEnd();
                        time = Environment.TickCount - time;
                    }
                }
            }
            catch (Exception e)
            {
                kmlString = string.Empty;
            }

            return kmlString;
        }

        // Reads the KML file containing the route and route stage legs, and returns the polyline
        public static List<LatLon> GetPolyline(string kmlString)
        {
            List<LatLon> polyline = new List<LatLon>();

            if (!string.IsNullOrEmpty(kmlString))
            {
	            polyline = Initializers.ParseRoutePolylineLatLonFromKmlString(kmlString);
            }

            return polyline;
        }

        // Reads the KML file containing the route and route stage legs, and returns a list of stages as defined in the KML
        public static List<Stage> GetKmlStages(string kmlString)
        {
            List<Stage> stages = new List<Stage>();

            if (!string.IsNullOrEmpty(kmlString))
            {
                stages = Initializers.ParseKmlStagesFromString(kmlString);
            }

            return stages;

        }

        public static List<Stage> GetRouteStages(List<Stage> kmlStages)
        {
            List<Stage> stages = new List<Stage>();

            // Clear any existing stages in the route engine
            _RouteEngine.RouteStages.Clear();

            // Skip the first KML route stage, which is the route itself
            for (int loop = 1; loop < kmlStages.Count; loop++)
            {
                Stage ks = kmlStages[loop];

                // The route stages are one less that the KML stages
                ks.RelayLegsIndex = loop - 1;

                ks.Order = ks.RelayLegsIndex + 1;

                stages.Add(ks);
            }

            return stages;
        }

        // Loads the route polyline into the route engine.
        public static void LoadRoute(List<LatLon> polyline)
        {
            if (polyline != null && polyline.Count > 0)
            {
                _RouteEngine.LoadRoute(polyline);
            }
        }

        public static List<StageRouteInfo> GetBuildStageRouteInfos(List<Stage> stages)
        {
	        // Convert the stages loaded from the KML file into route stage infos
            List<StageRouteInfo> stageRouteInfos = new List<StageRouteInfo>();

            if (stages != null && stages.Count > 0)
            {
                stageRouteInfos = _RouteEngine.SnapStages(stages);
            }

            return stageRouteInfos;
        }

        public static void BuildStageRouteInfos(List<Stage> stages)
        {
		    // Convert the stages loaded from the KML file into route stage infos
            _RouteEngine.BuildStageRouteInfos(stages);
        }

        // The RouteEngine caluculates the mileages of each stage. This method updates the stage lengths from the route engine.
        public static void UpdateStageLengthsFromRouteEngine()
        {
            // Reassign based on the route engine's stage infos
            for (int loop = 0; loop < StageLengths.Count; loop++)
            {
                StageLengths[loop] = _RouteEngine.StageRouteInfos[loop].StageLengthMiles;
            }
        }

        #region Routine to update location with new Gps coordinate

        /// <summary>
        /// Updates the RouteEngine route stage progress data container with the current location, heading,
        /// and local time.
        /// </summary>
        /// <param name="teamId">The team whose previous progress is used for the pace.</param>
        /// <param name="latitude">The latitude of the current location.</param>
        /// <param name="longitude">The longitude of the current location.</param>
        /// <param name="heading">The heading (direction) of the current location.</param>
        /// <param name="localTime">The local time of the current location.</param>
        /// <returns>
        /// A <see cref="CurrentStageProgressData"/> object containing the updated data
        /// for the current location; IsOffRoute is set when the location could not be snapped to the route.
        /// </returns>
        public static CurrentStageProgressData UpdateRouteEngineLocation(string teamId, double latitude, double longitude, double? heading, DateTime localTime)
        {
            CurrentStageProgressData retval = new CurrentStageProgressData();
            // This starts off-route, and any exception sets it again, so a failed update never
            // returns a partly filled result as on-route.
            retval.IsOffRoute = true;

            try
            {
                int timer = Environment.TickCount;
                RoutePoint point = _RouteEngine.GetRoutePoint(latitude, longitude);

                RouteSegment segment = _RouteEngine.SnapToRouteSegmentRectangle(point);
                if (segment == null)
                {
                    // Could not snap to route
                    retval.IsOffRoute = true;
                }
                else
                {
                    retval.IsOffRoute = false;
                    double offsetMeters = segment.OffsetAlongSegment(point);
                    double distanceMeters = segment.DistanceToPoint(point);

                    timer = Environment.TickCount - timer;

                    SnapResult snap = new SnapResult()
                    {
                        SnapPoint = point,
                        SegmentIndex = segment.RouteIndex,
                        SegmentOffsetMeters = offsetMeters,

                        // Route offset = start of segment + offset from segment start
                        RouteMeters = segment.CumulativeStartInMeters + offsetMeters,

                        // Distance to route
                        DistanceToRouteMeters = distanceMeters
                    };

                    retval.IsOffRoute = false;

                    retval.CurrentTime = localTime;

                    // Determine the stage details
                    StageProgressInfo stageOfCurrentPoint = RouteEngine.GetRunnerStage(snap.RouteMeters, _RouteEngine.StageRouteInfos);

                    retval.SegmentIndex = snap.SegmentIndex;
                    var stageIndex = stageOfCurrentPoint.StageIndex;

                    // Added a guard to capture errors
                    // Under rare circumstances, this is returning a value that is out of bounds.
                    if (stageIndex >= _RouteEngine.StageRouteInfos.Count)
                    {
	                    stageIndex = _RouteEngine.StageRouteInfos.Count - 1;
                    }

	                // Get the start time for the corresponding stage and teamId
                    retval.StartTime = AllStageLengthsAndTimes[stageIndex].StartTime;

                    // StageIndex counts stages from 1, as LoadStageTimes and StageName do.
                    retval.StageIndex = stageIndex + 1;
                    retval.Length = _RouteEngine.StageRouteInfos[stageIndex].StageLengthMiles;
                    retval.DistanceToFinish = stageOfCurrentPoint.DistanceToStageEndMiles;
                    // -1 marks a missing heading.
                    double myHeading = -1.0;
                    if (heading.HasValue)
                        myHeading = heading.Value;

                    retval.CurrentLocation = new GeoPoint(GeoPoint.CoordinateTypes.Decimal, latitude, longitude, myHeading);

                    // Calculate Pace as the time passed since the last update.
                    var distance = retval.DistanceToStart - PreviousStageProgressDataDictionary[teamId].DistanceToStart;

                    // Example: 0.5 mi covered over 4.5 minutes gives a pace of 9 min/mi. With no
                    // forward progress, or on the first fix (the seeded entry holds no time),
                    // the pace falls back to 9.0.
                    if (distance > 0.0 && PreviousStageProgressDataDictionary[teamId].CurrentTime != DateTime.MinValue)
                    {
	                    var timeSpan = retval.CurrentTime.Subtract(PreviousStageProgressDataDictionary[teamId].CurrentTime);
	                    var pace = timeSpan.TotalMinutes / distance;
	                    retval.CurrentPaceMinutesPerMile = pace;
                    }
                    else
                    {
	                    retval.CurrentPaceMinutesPerMile = 9.0f;
                    }

                    // Store this item as the previous for the next update
                    PreviousStageProgressDataDictionary[teamId] = retval.Clone();
                }
            }
            catch (Exception e)
            {
	            string errMessage = "Error updating route engine location: " + e.Message;
                retval.IsOffRoute = true;
            }

            return retval;
        }

        #endregion

        #endregion Globals routines for KML Route parsing and location updates

    }
}
