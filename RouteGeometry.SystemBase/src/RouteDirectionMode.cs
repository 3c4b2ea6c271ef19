namespace RouteGeometry.SystemBase
{
    /// <summary>
    /// Which segments RouteSnapper.TrySnap accepts, compared with the point's heading.
    /// </summary>
    public enum RouteDirectionMode
    {
        AllowBoth,
        Forward,
        Backward
    }
}
