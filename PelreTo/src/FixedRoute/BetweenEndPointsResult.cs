/*
 * Carries two flags and one angle as mutable fields, defaulting to false, false and zero.
 */
namespace FixedRoute;

internal class BetweenEndPointsResult
{
    public bool IsBetween;

    public bool NearEndPoint;

    public double VarianceAngle;
}
