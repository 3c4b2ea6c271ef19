namespace RouteGeometry.SystemBase
{
    /// <summary>
    /// The element type of RouteEngine.CorridorPolygons; nothing builds one yet.
    /// </summary>
    public sealed class CorridorPolygon
    {
    }
}
