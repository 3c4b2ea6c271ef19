namespace FixedRoute;

public class Constants
{
  #region Constants

  public const double
    C_180_DIV_PI = 57.29577951308232;

  public const double MAX_INT32 = 2147483647; // 2^31 minus 1, max 2^31-1 for Int32 (4.2g for unsigned).

  public const double
    DEGREES_TO_RADIANS = 0.01745329251994329547437168059786927187805484366250; // Math.PI/180

  public const double
    RADIANS_TO_DEGREES = 57.295779513082320876798154814105170332405472466564; // One (1) radian in Degrees

  /// <summary>
  /// Equals MAX_INT32 / 360, so a full 360 degree turn maps to 2147483647.
  /// </summary>
  public const double DEGREES_TO_BINARY = 5965232.35277777778;
  /// <summary>
  /// Reciprocal of DEGREES_TO_BINARY; keep the two in step.
  /// </summary>
  public const double BINARY_TO_DEGREES = 0.000000167638063508848716;

  /// <summary>
  /// From http://en.wikipedia.org/wiki/Mile: Both US survey foot and miles are in use,
  // with US survey foot being more prevalent. To mitigate confusion, centimeters are
  // sometimes used because they express this tiny difference more explicit.
  /// </summary>
  public const double MILE_TO_FEET = 5280; //feet

  public const double MILE_TO_KM = 1.609344; //km
  public const double MILE_TO_METER = 1609.344; //meters

  public const double METER_TO_MILE = 0.0006213711922373339; //miles


  public const double SECONDS_PER_HOUR = 3600;


  /// <summary>
  /// From wikipedia article on Miles: From http://en.wikipedia.org/wiki/Mile
  /// </summary>
  public const double
    EARTH_CIRCUMFERENCE_MILES = 24859.81866;
  /// <summary>
  /// EARTH_CIRCUMFERENCE_MILES / 360, so 24859.81866 / 360 = 69.0551.
  /// </summary>
  public const double MILES_PER_DEGREE = 69.05505183333334;

  /// <summary>
  /// MILES_PER_DEGREE * MILE_TO_METER, about 69.0551 * 1609.344 = 111133.3.
  /// </summary>
  public const double METERS_PER_DEGREE = 111133.33333766401;
  /// <summary>
  /// Circumference divided by 2 pi, 24859.81866 / 6.28319 = 3956.56.
  /// </summary>
  public const double EARTH_RADIUS_MILES = 3956.563024107138;

  /// <summary>
  /// EARTH_RADIUS_MILES * MILE_TO_METER.
  /// </summary>
  public const double EARTH_RADIUS_METERS = 6367470.963468678;


  /// <summary>
  /// estimate road lane width to ~4 meters
  /// </summary>
  public const int ROAD_LANE_WIDTH_METERS = 4;

  //for opposing direction, results in crossing border within 6m vs 4 or 5 before for 4 or 5 width
  public const int ROAD_LANE_WIDTH_METERS_2WAY1LANE_DEFAULT = 6;

  #endregion

}
