/*
 * Holds, for one stage, its number, its length and a distance that the constructor's caller
 * supplies.
 */
namespace PelreTo.Containers
{
    public class RoverStageData
    {
        public int Stage;
        public double Length;
        public double DistanceToStage;

        public RoverStageData(int stage, double length, double distanceToStage)
        {
            Stage = stage;
            Length = length;
            DistanceToStage = distanceToStage;
        }
    }

}
