/// <summary>
/// Eight activity identifiers, numbered from zero in declaration order.
/// </summary>
public enum ActivityNames
{
    About,
    Main,
    FollowRunner,
    RecordStageTimes,
    Rover,
    StageMaps,
    ViewRunnerTable,
    SetRaceStartTime,
}
