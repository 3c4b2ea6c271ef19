using System;
using FixedRoute;

namespace PelreTo.Containers
{
    /// <summary>
    /// Progress of one relay stage. Distances are in miles and paces in minutes per mile.
    /// </summary>
    public class CurrentStageProgressData
    {
        int _Stage;
        string _Number;
        public bool Paused;
        public bool IsOffRoute;
        double _CurrentPace;

        public CurrentStageProgressData()
        {
        }

        public CurrentStageProgressData(int stage, string number, double length, DateTime startTime)
        {
            _Stage = stage;
            _Number = number;
            this.Length = length;
            StartTime = startTime;
        }

        public int SegmentIndex { get; set; }
        public double Length { get; set; }
        public double DistanceToFinish { get; set; }
        public int StageIndex { get; set; }
        public int RelayLegIndex { get { return StageIndex - 1; } }
        public FixedRoute.GeoPoint CurrentLocation { get; set; }
        public DateTime CurrentTime { get; set; }
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Defaults to construction time, not to StartTime, until FinishTime is set.
        /// </summary>
        private DateTime _FinishTime = DateTime.Now;
        public DateTime FinishTime
        {
            get
            {
                return _FinishTime;
            }
            set
            {
                // Setting FinishTime also moves CurrentTime, so TimeSinceStart then measures the
                // full stage time.
                _FinishTime = value;
                CurrentTime = value;
            }
        }

        public string StageName { get { return "Stage " + StageIndex.ToString(); } }

        // Distance completed ( = Length-DistanceToFinish)
        public double DistanceToStart { get { return Length - DistanceToFinish; } }

        // Current pace in minutes per mile
        public double CurrentPaceMinutesPerMile { private get { return _CurrentPace; } set { _CurrentPace = value; } }

        //Converts meters per second to minutes per mile
        //Constant: numberOfMetersInAMile = 1609.3, m/s to mph(metersPerSecond* 3600) / numberOfMetersInAMile
        public double ConvertMetersPerSecondToMinutesPerMile(double metersPerSecond)
        {
            // Converts to miles per hour, then to minutes per mile. For example, 4 m/s gives
            // 4*3600/1609.3 ≈ 8.95 mph, and 60/8.95 ≈ 6.71 min/mile. An input of 0 gives infinity.
            double result = metersPerSecond * Constants.SECONDS_PER_HOUR / 1609.3;

            result = 60 / result;

            return result;
        }

        public string GetCurrentPaceMinutesSecondsPerMile
        {
            get
            {
                double pace = CurrentPaceMinutesPerMile;

                // The placeholder "99:99" stands for "no pace yet", for zero or negative paces.
                if (pace <= 0)
                    return "99:99";

                // Seconds that round up to 60 carry to the next minute: 6.999 gives "7:00".
                return Classes.Helpers.MinutesAndSecondsPerMile(pace);
            }
        }
        // Return average pace in minutes per mile 
        //Distance * Pace = Time; Time / Distance = Pace
        public double AveragePaceMinutesPerMile
        {
            get
            {
                // Divides the elapsed minutes by the miles run so far. No distance run yet gives
                // infinity.
                return TimeSinceStart.TotalMinutes / DistanceToStart;
            }

        }

        public string GetAveragePaceMinutesSecondsPerMile
        {
            get
            {
                double pace = AveragePaceMinutesPerMile;

                // As for the current pace, "99:99" stands for "no pace yet", which includes no
                // distance run yet (an infinite or undefined pace).
                if (pace <= 0 || double.IsInfinity(pace) || double.IsNaN(pace))
                    return "99:99";

                return Classes.Helpers.MinutesAndSecondsPerMile(pace);
            }
        }

        public TimeSpan TimeSinceStart
        {
            get
            {
                return CurrentTime.Subtract(StartTime);
            }
        }

        // Return time to finish at the average pace
        //Distance * Pace = Time; Time / Distance = Pace
        public TimeSpan AveragePaceTimeToFinish
        {
            get
            {
                // Splits a minute total into hours, minutes and seconds. For example, 95.5 minutes
                // becomes 1 h, 35 min, 30 s. The whole minutes are truncated, as the seconds hold
                // the fraction.
                double totalTime = DistanceToFinish * this.AveragePaceMinutesPerMile;
                double hr = Math.Truncate(totalTime / 60);
                totalTime = totalTime - hr * 60;
                double seconds = totalTime - Math.Truncate(totalTime);
                seconds = seconds * 60;

                return new TimeSpan(Convert.ToInt32(hr), Convert.ToInt32(Math.Truncate(totalTime)), Convert.ToInt32(seconds));
            }
        }

        public TimeSpan CurrentPaceTimeToFinish
        {
            get
            {
                TimeSpan Result;

                try
                {
                    // For example, 2 miles at 7.5 min/mile is 15 minutes. An infinite or NaN
                    // product makes Convert.ToInt32 throw, which the catch below turns into zero.
                    double totalTime = DistanceToFinish * this.CurrentPaceMinutesPerMile;
                    double hr = Math.Truncate(totalTime / 60);
                    totalTime = totalTime - hr * 60;
                    double seconds = totalTime - Math.Truncate(totalTime);
                    seconds = seconds * 60;

                    Result = new TimeSpan(Convert.ToInt32(hr), Convert.ToInt32(Math.Truncate(totalTime)), Convert.ToInt32(seconds));

                }
                catch (Exception exc)
                {
                    Result = new TimeSpan(0, 0, 0);
                }

                return Result;
            }
        }

        /// <summary>
        /// Stage, Number, CurrentLocation, IsOffRoute and the pace are not copied. The finish time
        /// is copied through its field, so the copy keeps its own CurrentTime.
        /// </summary>
        public CurrentStageProgressData Clone()
        {

            var cspd = new CurrentStageProgressData
            {
                StageIndex = this.StageIndex,
                Length = this.Length,
                StartTime = this.StartTime,
                CurrentTime = this.CurrentTime,
                _FinishTime = this._FinishTime,
                DistanceToFinish = this.DistanceToFinish,
                Paused = this.Paused,
                SegmentIndex = this.SegmentIndex
            };

            return cspd;
        }
    }
}
