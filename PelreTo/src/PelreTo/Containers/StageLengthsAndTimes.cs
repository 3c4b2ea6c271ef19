/*
 * Holds the number, label, length and start and finish times of one stage.
 */
using System;

namespace PelreTo.Containers
{
    public class StageLengthsAndTimes
    {
        public int Stage;
        public string Number;
        public double Length;
        public DateTime StartTime;
        public DateTime FinishTime;
    }

}
