namespace RouteGeometry.SystemBase;

/// <summary>
/// Immutable geographic coordinate defined by latitude and longitude.
/// This type represents a position, not a direction or offset.
/// </summary>
public record LatLon(double Latitude, double Longitude);
