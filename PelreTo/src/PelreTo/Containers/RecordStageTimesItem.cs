/*
 * Holds the start and finish time of one recorded stage.
 */
using System;

namespace PelreTo.Containers
{
    public class RecordStageTimesItem
    {
        public DateTime startTime;
        public DateTime finishTime;
    }

}
