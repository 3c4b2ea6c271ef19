/// <summary>
/// Six button identifiers, numbered from zero in declaration order.
/// </summary>
public enum MainActivityButtons
{
    FollowRunner,
    RecordStagetimes,
    WhereAmI,
    StageMaps,
    ViewRunnerTable,
    SetRaceStartTime,
}
