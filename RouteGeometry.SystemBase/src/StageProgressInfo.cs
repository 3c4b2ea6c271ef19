namespace RouteGeometry.SystemBase
{
    /// <summary>
    /// Where a runner is among the stages, as RouteEngine.GetRunnerStage finds it.
    /// </summary>
    public sealed class StageProgressInfo
    {
        public Stage Stage { get; init; }
        public int StageIndex { get; init; }

        /// <summary>
        /// False when the runner is still before the first stage.
        /// </summary>
        public bool IsCurrentStage { get; init; }
        public double DistanceFromStageStartMeters { get; init; }
        public double DistanceToStageEndMeters { get; init; }
        public double AbsoluteDistanceMeters { get; init; }

        /// <summary>
        /// Converts with 1609.344 m per international mile, as StageRouteInfo does.
        /// </summary>
        public double DistanceToStageEndMiles => DistanceToStageEndMeters / 1609.344;
    }
}
