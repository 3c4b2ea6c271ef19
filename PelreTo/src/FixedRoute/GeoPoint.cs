/*
 * Keeps one position in three forms at once: NMEA DDDMM.mmmm, signed decimal degrees, and a binary
 * integer where 180 degrees maps to 2^27. Every coordinate setter writes the value it gets and
 * recomputes the other two forms through the static NmeaToDecimal, DecimalToNmea, NmeaToBinary and
 * BinaryToNmea converters, so the public properties always read back a matching set. On top of
 * that state it offers a flat-earth distance and bearing in miles, great-circle projection of a
 * new point from a bearing and distance, per-degree scale factors, and text output and parsing.
 * Distances are worked out in miles and then multiplied by GetConversionConstant for the unit
 * asked for.
 */
using System;

namespace FixedRoute
{
  public class GeoPoint 
  {
    /// <summary>
    /// The boxed values are unboxed with casts, so their runtime type must match exactly: Binary
    /// needs boxed ints and Decimal or NMEA need boxed doubles. A boxed int passed for Decimal
    /// throws InvalidCastException. A coordinate type outside the three cases leaves the
    /// coordinates at the UNINITIALIZED_COORDINATE sentinel.
    /// </summary>
    public GeoPoint(CoordinateTypes coordinateType, object latitude, object longitude)
    {
      switch(coordinateType)
      {
        case CoordinateTypes.Binary : 
          this.BinaryLatitude = (int) latitude;
          this.BinaryLongitude = (int) longitude;
          break;
        case CoordinateTypes.Decimal:
          this.DecimalLatitude = (double) latitude;
          this.DecimalLongitude = (double) longitude;
          break;
        case CoordinateTypes.NMEA:
          this.NmeaLatitude = (double) latitude;
          this.NmeaLongitude = (double) longitude;
          break;
          
      }
    }
    /// <summary>
    /// Sets coordinates the same way as the three-argument object constructor, then stores the
    /// heading whatever branch was taken.
    /// </summary>
    public GeoPoint(CoordinateTypes coordinateType, object latitude, object longitude, double heading)
    {
      switch(coordinateType)
      {
        case CoordinateTypes.Binary : 
          this.BinaryLatitude = (int) latitude;
          this.BinaryLongitude = (int) longitude;
          break;
        case CoordinateTypes.Decimal:
          this.DecimalLatitude = (double) latitude;
          this.DecimalLongitude = (double) longitude;
          break;
        case CoordinateTypes.NMEA:
          this.NmeaLatitude = (double) latitude;
          this.NmeaLongitude = (double) longitude;
          break;
          
      }
      this.Heading = heading;
    }
    /// <summary>
    /// Parses the output of ToString, which is decimal latitude, longitude and an optional heading,
    /// written in the invariant culture. A parse failure is passed on to the caller.
    /// </summary>
    public GeoPoint(string fromToString)
    {
      try
      {
        if (!string.IsNullOrEmpty(fromToString))
        {
          // Splits on TOSTRING_FS, so the text "45.5000,-122.2500,90.0" gives decimal 45.5 and
          // -122.25 with heading 90.
          string[] strArray = fromToString.Split(FixedRoute.GeoPoint.TOSTRING_FS);
          // With fewer than two fields the coordinates stay at the UNINITIALIZED_COORDINATE
          // sentinel, but the heading is still set below.
          if (strArray.Length > 1)
          {
            this.DecimalLatitude = System.Convert.ToDouble(strArray[0], System.Globalization.CultureInfo.InvariantCulture);
            this.DecimalLongitude = System.Convert.ToDouble(strArray[1], System.Globalization.CultureInfo.InvariantCulture);
          }
          if (strArray.Length > 2)
          {
            this.Heading = System.Convert.ToDouble(strArray[2], System.Globalization.CultureInfo.InvariantCulture);
          }
          else
          {
            // -1 is the value stored when there is no heading field, matching the m_Heading
            // default.
            this.Heading = -1;
          }
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Works like the string constructor but lets the caller say which form the first two fields
    /// are in. Binary fields go through Convert.ToInt32, which throws on a fraction; the exception is
    /// passed on to the caller.
    /// </summary>
    public GeoPoint(CoordinateTypes coordinateType, string fromToString)
    {
      try
      {
        if (!string.IsNullOrEmpty(fromToString))
        {
          string[] strArray = fromToString.Split(TOSTRING_FS);
          if (strArray.Length > 1)
          {
            switch (coordinateType)
            {
              case CoordinateTypes.Binary:
                // This Convert.ToInt32 overload has no culture argument, so it parses with the
                // current culture, unlike the decimal and NMEA branches.
                this.BinaryLatitude = System.Convert.ToInt32(strArray[0]);
                this.BinaryLongitude = System.Convert.ToInt32(strArray[1]);
                break;
              case CoordinateTypes.Decimal:
                this.DecimalLatitude = System.Convert.ToDouble(strArray[0], System.Globalization.CultureInfo.InvariantCulture);
                this.DecimalLongitude = System.Convert.ToDouble(strArray[1], System.Globalization.CultureInfo.InvariantCulture);
                break;
              case CoordinateTypes.NMEA:
                this.NmeaLatitude = System.Convert.ToDouble(strArray[0], System.Globalization.CultureInfo.InvariantCulture);
                this.NmeaLongitude = System.Convert.ToDouble(strArray[1], System.Globalization.CultureInfo.InvariantCulture);
                break;

            }
          }
          if (strArray.Length > 2)
          {
            this.Heading = System.Convert.ToDouble(strArray[2], System.Globalization.CultureInfo.InvariantCulture);
          }
          else
          {
            this.Heading = -1;
          }
        }
      }
      catch (Exception)
      {
        throw;
      }
    }
    public GeoPoint()
    {
    }

    /// <summary>
    /// Copies through the NMEA Latitude and Longitude setters, so the decimal and binary forms are
    /// recomputed rather than copied. Tag is an object reference, so both points share the same tag
    /// object. DisplayOption keeps its default instead of taking the source's value.
    /// </summary>
    public GeoPoint(GeoPoint pt) 
        { 
            Latitude = pt.Latitude; 
            Longitude = pt.Longitude; 
            m_Heading = pt.Heading; 
            Name = pt.Name;
            Tag = pt.Tag;
        }

    /// <summary>
    /// Lat and Lon are taken in NMEA units, not decimal degrees; the heading stays at the -1
    /// default.
    /// </summary>
    public GeoPoint(double Lat, double Lon)
    {
      Latitude = Lat; 
      Longitude = Lon;
    }
    public GeoPoint(double Lat, double Lon, double Hdg) 
    { 
      Latitude = Lat; 
      Longitude = Lon;
      m_Heading = Hdg;
    }
    /// <summary>
    /// Integer arguments pick this overload and are read as binary units. An int literal such as
    /// 4530 is therefore not read as NMEA 45 degrees 30 minutes.
    /// </summary>
    public GeoPoint(int lat, int lon)
    {
      this.BinaryLatitude = lat; 
      this.BinaryLongitude = lon;
    }
    public GeoPoint(int lat, int lon, double geoHeading)
    {
      this.BinaryLatitude = lat; 
      this.BinaryLongitude = lon;
      this.m_Heading = geoHeading;
    }
    /// <summary>
    /// Coordinates are NMEA values, set through the Latitude and Longitude setters.
    /// </summary>
    public GeoPoint(string text, double lat, double lon, double Hdg)
    {
      Name = text;
      Latitude = lat; 
      Longitude = lon;
      m_Heading = Hdg;
    }
    /// <summary>
    /// in NMEA values
    /// </summary>
    public void Copy(ref GeoPoint pt) 
        { 
            this.NmeaLatitude = pt.NmeaLatitude; 
            this.NmeaLongitude = pt.NmeaLongitude; 
            Heading = pt.Heading; 
            Name = pt.Name;
            Tag = pt.Tag;
        }
    /// <summary>
    /// Builds a fresh point and fills it through the NMEA setters, so the clone's DisplayOption is
    /// the default whatever the source's is.
    /// </summary>
    public GeoPoint Clone()
    {
      GeoPoint clonedPoint = new GeoPoint();
      clonedPoint.NmeaLatitude = this.NmeaLatitude; 
      clonedPoint.NmeaLongitude = this.NmeaLongitude; 
      clonedPoint.Heading = this.Heading;
      clonedPoint.Name = this.Name;
      clonedPoint.Tag = this.Tag;
      return clonedPoint;
    }

    /// <summary>
    /// Writes decimal degrees to 4 places, about 11 m of latitude, so a round trip through
    /// GeoPoint(string) loses precision. It uses the invariant culture, so a decimal comma cannot
    /// collide with the field separator.
    /// </summary>
    public override string ToString()
    {
      // A point with no heading prints its heading as "-1.0", for example
      // "45.5000,-122.2500,-1.0".
      return DecimalLatitude.ToString("###0.0000", System.Globalization.CultureInfo.InvariantCulture)+","+DecimalLongitude.ToString("###0.0000", System.Globalization.CultureInfo.InvariantCulture) + ","+m_Heading.ToString("###0.0", System.Globalization.CultureInfo.InvariantCulture);
    }
    public string ToShortString()
    {
      // Unlike ToString, this formats with the current culture and separates the values with ", ".
      return DecimalLatitude.ToString("###0.0000") + ", " + DecimalLongitude.ToString("###0.0000");
    }
    public string Name
    {
      get
      {
        return this.m_Name;
      }
      set
      {
        this.m_Name = value;
      }
    }
    public object Tag
    {
      get { return m_Tag; }
      set { m_Tag = value; }
    }
    /// <summary>
    /// Gets or sets latitude in NMEA format and units - DDMM.mmmm
    /// </summary>
    public double Latitude
    {
      get
      {
        return m_NmeaLat;
      }
      set
      {
        // Storing the NMEA value and deriving the other two keeps all three forms in step. For
        // example, 4530.0 gives decimal 45.5 and binary 33927259.
        m_NmeaLat = value;
        m_DecimalLat = NmeaToDecimal(value);
        m_BinaryLat = NmeaToBinary(value);
      }
    }
    /// <summary>
    /// Gets or sets longitude in NMEA format and units - DDDMM.mmmm
    /// </summary>
    public double Longitude
    {
      get
      {
        return m_NmeaLon;
      }
      set
      {
        m_NmeaLon = value;
        m_DecimalLon = NmeaToDecimal(value);
        m_BinaryLon = NmeaToBinary(value);
      }
    }
    public double NmeaLatitude
    {
      get
      {
        return m_NmeaLat;
      }
      set
      {
        // Works exactly like the Latitude setter; the two properties read and write the same
        // field.
        m_NmeaLat = value;
        m_DecimalLat = NmeaToDecimal(value);
        m_BinaryLat = NmeaToBinary(value);
      }
    }
    public double NmeaLongitude
    {
      get
      {
        return m_NmeaLon;
      }
      set
      {
        m_NmeaLon = value;
        m_DecimalLon = NmeaToDecimal(value);
        m_BinaryLon = NmeaToBinary(value);
      }
    }
    public double DecimalLatitude
    {
      get
      {
        return m_DecimalLat;
      }
      set
      {
        // Decimal goes to NMEA first, and binary is derived from that NMEA value rather than
        // straight from the decimal one.
        m_DecimalLat = value;
        m_NmeaLat = DecimalToNmea(value);
        m_BinaryLat = NmeaToBinary(m_NmeaLat);
      }
    }
    public double DecimalLongitude
    {
      get
      {
        return m_DecimalLon;
      }
      set
      {
        m_DecimalLon = value;
        m_NmeaLon = DecimalToNmea(value);
        m_BinaryLon = NmeaToBinary(m_NmeaLon);
      }
    }
    public int BinaryLatitude
    {
      get
      {
        return this.m_BinaryLat;
      }
      set
      {
        // Binary goes to NMEA and then to decimal. Because the binary unit is coarse, the derived
        // values can differ slightly from round numbers: 33927259 reads back as about 4529.999998
        // NMEA.
        m_BinaryLat = value;
        m_NmeaLat = BinaryToNmea(value);
        m_DecimalLat = NmeaToDecimal(m_NmeaLat);
      }
    }
    public int BinaryLongitude
    {
      get
      {
        return this.m_BinaryLon;
      }
      set
      {
        m_BinaryLon = value;
        m_NmeaLon = BinaryToNmea(value);
        m_DecimalLon = NmeaToDecimal(m_NmeaLon);
      }
    }
    public string StringLatitude
    {
      get
      {
        // Formatting follows DisplayOption, which starts as DDD_MM_SS_NSEW.
        return GetStringFromNmeaValue(this.NmeaLatitude,true,this.m_DisplayOption);
      }
    }
    public string StringLongitude
    {
      get
      {
        return GetStringFromNmeaValue(NmeaLongitude, false, this.m_DisplayOption);
      }
    }
    public double Heading
    {
      get
      {
        return m_Heading;
      }
      set
      {
        m_Heading = value;
      }
    }


    public DisplayOptions DisplayOption
    {
      get { return m_DisplayOption; }
      set { m_DisplayOption = value; }
    }
    /// <summary>
    /// Turns a signed NMEA value into text with a hemisphere letter. The sign is removed first, so
    /// the number is always printed as a magnitude and the letter carries the hemisphere.
    /// </summary>
    string GetStringFromNmeaValue(double latlon, bool isLatitude,DisplayOptions opt)
    {
      string sign = null;
      double dd = 0;
      double mm = 0;
      double ss = 0;

      // Zero counts as positive and gets N or E.
      if (latlon<0) 
      {
        latlon = System.Math.Abs(latlon);
        if (isLatitude)
          sign = "S";
        else
          sign = "W";
      }
      else
      {
        if (isLatitude)
          sign = "N";
        else
          sign = "E";
      }

      switch (opt)
      {
        case DisplayOptions.DDD_MM_SS_NSEW :
          // Hundreds of the NMEA value are degrees, the rest of the whole part is minutes, and the
          // fraction of a minute times 60 is seconds. For example, 4530.5 gives 45, 30 and 30, so
          // the text is 45° 30' 30" N.
          dd = System.Math.Floor(latlon/100);
          mm = System.Math.Floor(latlon) - (dd*100);
          ss = (latlon - System.Math.Floor(latlon))*60;
      
          return dd.ToString("###") + degreeSymbol +" "+ mm.ToString("##") + this.minuteSymbol +" "+ ss.ToString("##") + this.secondSymbol +" "+ sign;
        case DisplayOptions.DDD_mmss_NSEW :
          // Converts the magnitude to decimal degrees first, so 4530.5 prints as 45.5083°.
          latlon = GeoPoint.NmeaToDecimal(latlon);
          
          return latlon.ToString("###.####") + this.degreeSymbol + " " + sign;

        case DisplayOptions.DDDMM_ssss_NSEW :
          
          // Prints the raw NMEA number to two decimals, so 4530.5 prints as 4530.5°.
          return latlon.ToString("#####.##")+ this.degreeSymbol +" " + sign ;
        default:

          // Any other option prints the raw NMEA number to four decimals.
          return latlon.ToString("#####.####")+ this.degreeSymbol + " " + sign;
      }
    }


    public double Distance(GeoPoint toPoint, UnitOfMeasure units)
    {
      return this.Distance(toPoint) * GetConversionConstant(units);
    }
    /// <summary>
    /// latitude and longitude here are NMEA values, passed on to the static NMEA Distance overload.
    /// </summary>
    public double Distance(double latitude, double longitude, UnitOfMeasure units)
    {
      return GeoPoint.Distance(this.NmeaLatitude, this.NmeaLongitude, latitude, longitude, units);
    }
    /// <summary>
    /// Treats the ground as flat near this point. The longitude difference is shrunk by the cosine
    /// of this point's latitude, and the degree length is scaled by EarthCircumferenceMI/360, about
    /// 69.055 miles per degree. For example, a latitude difference of 1 degree gives about 69.055
    /// miles.
    /// </summary>
    public double Distance(GeoPoint toPoint)
    {
      //Simple Pythagorean distance formula
      double clen = (toPoint.DecimalLongitude - this.m_DecimalLon) * System.Math.Cos(dpi * this.m_DecimalLat / 180);
      double clat = toPoint.DecimalLatitude - this.m_DecimalLat;
      return System.Math.Sqrt(clen * clen + clat * clat) * EarthCircumferenceMI / 360f;
    }
    public double DistanceToLine(GeoPoint startPoint, GeoPoint endPoint, UnitOfMeasure units)
    {
      return DistanceToLine(startPoint,endPoint,this,units); 
    }

    /// <summary>
    /// clen is the east offset and clat the north offset in latitude-scaled degrees. Atan2 measures
    /// counterclockwise from east, and 90 minus that gives a clockwise compass bearing. Due east
    /// gives 90, due north 0, and due west gives -90, which becomes 270. Two equal points give
    /// Atan2(0,0) = 0, which is bearing 90.
    /// </summary>
    public double Bearing(GeoPoint toPoint)
    {
      double clen = (toPoint.DecimalLongitude - this.m_DecimalLon) * Math.Cos(dpi * this.m_DecimalLat / 180);
      double clat = toPoint.DecimalLatitude - this.m_DecimalLat;
      double cbrg = 0f;
      try
      { cbrg = (90 - 180 * Math.Atan2(clat, clen) / dpi); }
      catch (Exception) { return -1f; }
      // Brings the result into the range 0 to 360 inclusive; a value of exactly 360 is kept.
      while (cbrg < 0)
      {
        cbrg += 360;
      }
      while (cbrg > 360)
      {
        cbrg -= 360;
      }
      return cbrg;
    }
    /// <summary>
    /// Unlike Bearing(GeoPoint), the target is given in NMEA units and converted to decimal here.
    /// </summary>
    public double Bearing(double latitude, double longitude)
    {
      double clen = (NmeaToDecimal(longitude) - this.m_DecimalLon) * System.Math.Cos(dpi * this.m_DecimalLat / 180); ;
      double clat = NmeaToDecimal(latitude) - this.m_DecimalLat;
      double cbrg = 0f;
      try { cbrg = (90 - 180 * System.Math.Atan2(clat, clen) / dpi); }
      catch (Exception) { return -1f; }
      while (cbrg < 0)
      {
        cbrg += 360;
      }
      while (cbrg > 360)
      {
        cbrg -= 360;
      }
      return cbrg;
    }

    /// <summary>
    /// Gives the turn from the leg this→point2 to the leg point2→point3, measured clockwise from 0
    /// to 360. For example, going north and then east gives 90, and going north and then west gives
    /// 270.
    /// </summary>
    public double Angle(GeoPoint point2, GeoPoint point3)
    {
      return this.TurnAngle(this.Bearing(point2), Bearing(point2, point3));
    }
    /// <summary>
    /// Gives the smallest difference between this point's heading and the one passed in, from 0 to
    /// 180.
    /// </summary>
    public double HeadingVariance(double heading)
    {
      return GeoPoint.AngleVariance(this.Heading, heading);
    }

    /// <summary>
    /// Subtracts the incoming bearing from the outgoing one and wraps the result into 0..360, so a
    /// change from 350 to 10 gives 20.
    /// </summary>
    private double TurnAngle(double angleIn, double angleOut)
    {
      double diff = angleOut - angleIn;

      while (diff < 0)
      {
        diff += 360;
      }
      while (diff > 360)
      {
        diff -= 360;
      }

      return diff;
    }

    /// <summary>
    /// Divides by the unit constant to turn the distance into miles, which the private
    /// PointOnBearing expects.
    /// </summary>
    public GeoPoint PointOnBearing(double bearing, double distance, UnitOfMeasure units)
    {
      return PointOnBearing(DecimalLatitude, DecimalLongitude, bearing, distance / GetConversionConstant(units));
    }

    public double LatitudeScale(GeoPoint.UnitOfMeasure units)
    {
      return LatitudeScale(this.DecimalLatitude, this.DecimalLongitude, units);
    }
    public double LongitudeScale(GeoPoint.UnitOfMeasure units)
    {
      return LongitudeScale(this.DecimalLatitude, this.DecimalLongitude, units);
    }
    /// <summary>
    /// Projects a point over a great circle, using distance in miles over EarthRadiusMI as the
    /// angular distance. The result is built through the NMEA double constructor, so it is
    /// converted back from decimal.
    /// </summary>
    private GeoPoint Projection(double distance, double azimuth)
    {
      double rlat = this.DecimalLatitude * DtoR;
      double rlon = this.DecimalLongitude * DtoR;
      double Lat = 0;
      double Lon = 0;
      // The azimuth is mirrored as 360 - azimuth, and the longitude step below is subtracted, so
      // the two sign flips together measure the turn clockwise.
      double Rads = (360 - azimuth) * DtoR;
      double angDistance = distance / EarthRadiusMI;

      Lat = Math.Asin(Math.Sin(rlat) * Math.Cos(angDistance) + Math.Cos(rlat) * Math.Sin(angDistance) * Math.Cos(Rads));
      if (Math.Cos(rlat) == 0)
      {
        Lon = rlon;
      }
      else
      {
        // Adding 3π, taking the remainder by 2π and subtracting π wraps the longitude into [-π,
        // π). At a pole, where cos(lat) is 0, the longitude is kept so there is no division by
        // zero.
        Lon = (rlon - Math.Asin(Math.Sin(Rads) * Math.Sin(angDistance) / Math.Cos(rlat)) + 3 * dpi) % (2 * dpi) - dpi;
      }
      return new GeoPoint(
        GeoPoint.DecimalToNmea(Lat / DtoR),
        GeoPoint.DecimalToNmea(Lon / DtoR));
    }

    /// <summary>
    /// Both NMEA values are passed by ref and replaced by the projected position. Distance is in
    /// miles.
    /// </summary>
    public static void ProjectLocation(ref double nmeaLatitude, ref double nmeaLongitude, double azimuth, double distance)
    {
      // Uses the same spherical formula as Projection, but it reads and writes NMEA values in
      // place instead of building a GeoPoint.
      double rlat = NmeaToDecimal(nmeaLatitude) * DtoR;
      double rlon = NmeaToDecimal(nmeaLongitude) * DtoR;
      double lat_out = 0;
      double out_lon = 0;
      double corrected_azimuth = (360 - azimuth) * DtoR;
      double delta = distance / EarthRadiusMI;

      lat_out = System.Math.Asin(System.Math.Sin(rlat) * System.Math.Cos(delta) + System.Math.Cos(rlat) * System.Math.Sin(delta) * System.Math.Cos(corrected_azimuth));
      if (System.Math.Cos(rlat) == 0)
      {
        out_lon = rlon;
      }
      else
      {
        out_lon = (rlon - System.Math.Asin(System.Math.Sin(corrected_azimuth) * System.Math.Sin(delta) / System.Math.Cos(rlat)) + 3 * dpi) % (2 * dpi) - dpi;
      }
      nmeaLatitude = DecimalToNmea(lat_out / DtoR);
      nmeaLongitude = DecimalToNmea(out_lon / DtoR);      
    }


    /// <summary>
    /// Wraps both angles into 0..360, then measures their gap around the circle so the answer is
    /// between 0 and 180.
    /// </summary>
    public static double AngleVariance(double angleA, double angleB)
    {
      while (angleA <0)
      {
        angleA += 360;
      }
      while (angleA > 360)
      {
        angleA -= 360;
      }
      while (angleB <0)
      {
        angleB += 360;
      }
      while (angleB > 360)
      {
        angleB -= 360;
      }
      // Shifting by 180 and taking |diff - 180| folds the gap. For example, A=10 and B=350 give
      // |10+180-350| = 160, and |160-180| = 20; A=350 and B=10 give 520, then 160, then 20.
      double diff = System.Math.Abs(angleA + 180 - angleB);

      while (diff > 360)
      {
        diff -= 360;
      }
      return System.Math.Abs(diff - 180);
    }


    /// <summary>
    /// Uses the same flat compass-bearing formula as the instance Bearing, but takes both endpoints
    /// as GeoPoints.
    /// </summary>
    internal static double Bearing(GeoPoint fromPoint, GeoPoint toPoint)
    {
      double clen = (toPoint.DecimalLongitude - fromPoint.DecimalLongitude) * Math.Cos(GeoPoint.dpi * fromPoint.DecimalLatitude / 180);
      double clat = toPoint.DecimalLatitude - fromPoint.DecimalLatitude;
      double cbrg = 0;
      try
      {
        cbrg = 90 - (180 * Math.Atan2(clat, clen)) / dpi;
      }
      catch (Exception)
      {
        return -1;
      }
      while (cbrg < 0)
        cbrg += 360;
      while (cbrg > 360)
        cbrg -= 360;
      return cbrg;
    }

    /// <summary>
    /// All four arguments are decimal degrees; the result is a compass bearing from 0 to 360.
    /// </summary>
    public static double Bearing(double fromDecimalLatitude, double fromDecimalLongitude,
      double toDecimalLatitude, double toDecimalLongitude)
    {
      double clen = (toDecimalLongitude - fromDecimalLongitude) * Math.Cos(GeoPoint.dpi * fromDecimalLatitude / 180);
      double clat = toDecimalLatitude - fromDecimalLatitude;
      double cbrg = 0;
      try
      {
        cbrg = 90 - (180 * Math.Atan2(clat, clen)) / dpi;
      }
      catch (Exception)
      {
        return -1;
      }
      while (cbrg < 0)
        cbrg += 360;
      while (cbrg > 360)
        cbrg -= 360;
      return cbrg;
    }

    public static double Distance(
      GeoPoint fromPt,
      GeoPoint toPt,
      UnitOfMeasure units)
    {
      return GeoPoint.Distance(fromPt, toPt) * GetConversionConstant(units);
    }



    /// <summary>
    /// Gives the flat-earth distance in miles, scaled by the starting point's latitude cosine,
    /// exactly as the instance Distance(GeoPoint) does.
    /// </summary>
    public static double Distance(GeoPoint fromPt, GeoPoint toPt)
    {
      //Simple Pythagorean distance formula
      double clen = (toPt.DecimalLongitude - fromPt.DecimalLongitude) * Math.Cos(GeoPoint.dpi * fromPt.DecimalLatitude / 180);
      double clat = toPt.DecimalLatitude - fromPt.DecimalLatitude;
      double retVal = Math.Sqrt(clen * clen + clat * clat) * GeoPoint.EarthCircumferenceMI / 360f;
      return retVal;
    }

    /// <summary>
    /// The four arguments are NMEA values and are converted to decimal degrees before the
    /// flat-earth formula is applied.
    /// </summary>
    public static double Distance(double latitude1, double longitude1,
      double latitude2, double longitude2,
      UnitOfMeasure units)
    {
      //Simple Pythagorean distance formula
      latitude1 = GeoPoint.NmeaToDecimal(latitude1);
      longitude1 = GeoPoint.NmeaToDecimal(longitude1);
      latitude2 = GeoPoint.NmeaToDecimal(latitude2);
      longitude2 = GeoPoint.NmeaToDecimal(longitude2);

      double clen = (longitude2 - longitude1) * Math.Cos(dpi * latitude1 / 180);
      double clat = latitude2 - latitude1;
      // The result in miles is multiplied by the unit constant; for Meter, 1 degree of latitude
      // gives about 111,133 m.
      return Math.Sqrt(clen * clen + clat * clat) * GeoPoint.EarthCircumferenceMI / 360 * GetConversionConstant(units);
    }

    /// <summary>
    /// Splits the magnitude into whole degrees (hundreds) and minutes (the rest), then adds
    /// minutes/60. For example, -4530 gives dd 45 and minutes 30, which is 45.5 degrees, and the
    /// result is -45.5.
    /// </summary>
    public static double NmeaToDecimal(double value)
    {
      //sign(value)*(floor(abs(value)/100)+(abs(value)/100-floor(abs(value)/100))*100/60)
      int sign = System.Math.Sign(value);
      double absvalue = System.Math.Abs(value);
      double dd = System.Math.Floor(absvalue / 100);
      double mm = (absvalue - dd * 100) / 60;



      return sign * (dd + mm);
    }

    /// <summary>
    /// The inverse of NmeaToDecimal: whole degrees times 100 plus the fraction times 60, so 45.5
    /// becomes 4530 and -45.5 becomes -4530.
    /// </summary>
    public static double DecimalToNmea(double value)
    {
      int sign = System.Math.Sign(value);
      double absvalue = System.Math.Abs(value);
      double dd = System.Math.Floor(absvalue); 
      double mm = (absvalue - dd) * 60;
      return sign * (dd * 100 + mm);
    }


    const double dpi = 3.141592653589793;

    /// <summary>
    /// Converts NMEA to decimal degrees and scales by 2^27/180. For example, 4530 gives 45.5 ×
    /// 745654.044, which is about 33927259.02.
    /// </summary>
    public static int NmeaToBinary(double nmea)
    {
      double tnmea = Math.Abs(nmea);
      double minutes = 0.0f;
      double dd = 0.0f;
      double retVal = 0.0f;
      double sign;
      if (nmea < 0)
      {
        sign = -1.0f;
      }
      else
      {
        sign = 1.0f;
      }
      dd = Math.Floor(tnmea / 100);
      minutes = ((tnmea - dd * 100) / 60) + dd;

      retVal = (sign * minutes * cToBinary);
      // Convert.ToInt32 rounds to the nearest integer, with ties to even. Since ±180 degrees maps
      // to ±134217728, any valid coordinate fits in an int.
      return Convert.ToInt32(retVal);
    }


    /// <summary>
    /// The inverse of NmeaToBinary: it scales back to decimal degrees, then rebuilds DDDMM.mmmm,
    /// keeping the sign of the input.
    /// </summary>
    public static double BinaryToNmea(int ll)
    {
      double tnmea = 0.0f;
      double minute = 0.0;
      double dd = 0.0;
      double sign = 0.0;

      if (ll < 0)
      {
          sign = -1.0f;
      }
      else
      {
          sign = 1.0f;
      }

      // cToDouble is 180/2^27 degrees per binary unit.
      double ll2 = cToDouble * ll;

      tnmea = Math.Abs(ll2);

      dd = Math.Floor(tnmea);
      minute = (tnmea - dd)* 60;
      tnmea = (dd * 100 + minute) * sign;

      return tnmea;
    }

    /// <summary>
    /// Gives the length of one degree of latitude in the requested unit. The value in meters is
    /// turned into miles, then multiplied by the constant that turns miles into the unit.
    /// </summary>
    public static double LatitudeScale(double latitude, double longitude, UnitOfMeasure units)
    {
      return LatitudeToMeters(latitude, longitude) * METER_TO_MILE * GetConversionConstant(units);
    }
    public static double LongitudeScale(double latitude, double longitude, UnitOfMeasure units)
    {
      return LongitudeToMeters(latitude, longitude) * METER_TO_MILE * GetConversionConstant(units);
    }

    /// <summary>
    /// Takes decimal degrees and measures the flat distance from latitude to latitude plus 1 degree
    /// along one longitude. Above 89 it steps to latitude minus 1 so the second point stays within
    /// 90. Because only the latitude changes, the result is about 111,133 m at any latitude.
    /// </summary>
    public static double LatitudeToMeters(double latitude, double longitude)
    {
      double delta = 1;
      // Below -89 the default step of +1 already moves toward the equator.
      if (latitude > 89)
        delta = -1;
      if (latitude < -89)
        delta = 1;
      double latN = DecimalToNmea(latitude);
      double latN2 = DecimalToNmea(latitude + delta);
      double lonN = DecimalToNmea(longitude);
      double dist = GeoPoint.Distance(latN, lonN, latN2, lonN, UnitOfMeasure.Meter);
      return dist;
    }


    /// <summary>
    /// Measures one degree east, or one degree west near the antimeridian. The flat formula scales
    /// this by cos(latitude), so it is about 111,133 m at the equator and about 55,567 m at 60
    /// degrees.
    /// </summary>
    public static double LongitudeToMeters(double latitude, double longitude)
    {
      double delta = 1;
      if (longitude > 179)
        delta = -1;
      if (longitude < -179)
        delta = 1;
      double lonN = DecimalToNmea(longitude);
      double lonN2 = DecimalToNmea(longitude + delta);
      double latN = DecimalToNmea(latitude);
      double dist = GeoPoint.Distance(latN, lonN, latN, lonN2, UnitOfMeasure.Meter);
      return dist;
    }

    #region distance projection routine - 2005.05.02

    static double EarthRadiusKM = 6367.470963220549;
    static double EarthRadiusMI = 3956.563024107138;
    static double EarthCircumferenceKM = 40008;
    /// <summary>
    /// EarthCircumferenceMI/360 is the miles-per-degree factor used by every flat-earth Distance
    /// overload.
    /// </summary>
    static double EarthCircumferenceMI = 24859.81866;
    static double EarthRadiusMeters = 6367470.963468678;
    public const double MILE_TO_KM = 1.609344;
    public const double MILE_TO_METER = 1609.344;
    public const double MILE_TO_FEET = 5280;
        
    public const double KM_TO_MILE = 0.621371192237334;
    public const double KM_TO_METER = 1000;
    public const double KM_TO_FEET = 3280.83989501312;
        
    public const double METER_TO_MILE = 0.000621371192237334;
    public const double METER_TO_KM = 0.001;
    public const double METER_TO_FEET = 3.28083989501312;
        
    public const double FEET_TO_MILE = 0.000189393939393939;
    public const double FEET_TO_KM = 0.0003048;
    public const double FEET_TO_METER = 0.3048;

    const double DtoR = 0.017453292519943295;
    const double DegreesToRadians = 0.017453292519943295;     // Number of radians per degree of arc
    private double m_EarthRadiusMiles = 3957.71871029637;     // earth's mean radius in miles

    
    /// <summary>
    /// Takes decimal degrees, distance in meters and bearing in degrees. The longitude step comes
    /// from Acos, which is never negative, and it is added to the start longitude.
    /// </summary>
    private static GeoPoint ProjectLatLon2(double lat, double lon, double distance, double bearing)
    {
      double angDist = distance / EarthRadiusMeters;
      double phi = lat * DegreesToRadians;
      double theta = lon * DegreesToRadians;
      double brngR = bearing * DegreesToRadians;

      double phi2 = 0;
      double theta2 = 0;
      
      phi2 = Math.Asin(Math.Cos(brngR) * Math.Cos(phi) * Math.Sin(angDist) + Math.Sin(phi) * Math.Cos(angDist));

      theta2 = Math.Acos((Math.Cos(angDist) - Math.Sin(phi) * Math.Sin(phi2)) / (Math.Cos(phi) * Math.Cos(phi2)));
      theta2 = theta + theta2;
      
      phi2 = phi2 / DegreesToRadians;
      theta2 = theta2 / DegreesToRadians;
      return new GeoPoint(GeoPoint.DecimalToNmea(phi2), GeoPoint.DecimalToNmea(theta2));


    }
    /// <summary>
    /// Standard great-circle destination: the latitude comes from Asin, and the longitude offset
    /// from Atan2, so its sign follows the bearing. The result is wrapped into [-180, 180) and
    /// keeps the bearing as its heading.
    /// </summary>
    private static GeoPoint ProjectLatLon(double lat, double lon, double distance, double bearing)
    {
      double angDist = distance / EarthRadiusMeters;
      double phi = lat * DegreesToRadians;
      double theta = lon * DegreesToRadians;
      double brngR = bearing * DegreesToRadians;

      double phi2 = 0;
      double theta2 = 0;
      double y = 0;

      phi2 = Math.Asin(Math.Cos(brngR) * Math.Cos(phi) * Math.Sin(angDist) + Math.Sin(phi) * Math.Cos(angDist));

      y = Math.Atan2(Math.Sin(brngR) * Math.Sin(angDist)*Math.Cos(phi), Math.Cos(angDist) - Math.Sin(phi)*Math.Sin(phi2));
      // Adding 3π, taking the remainder by 2π and subtracting π keeps the longitude in [-π, π)
      // even after crossing the antimeridian.
      theta2 = (theta + y + 3 * GeoPoint.dpi) % (2 * GeoPoint.dpi) - GeoPoint.dpi;

      phi2 = phi2 / DegreesToRadians;
      theta2 = theta2 / DegreesToRadians;
      return new GeoPoint(GeoPoint.DecimalToNmea(phi2), GeoPoint.DecimalToNmea(theta2),bearing);


    }

    /// <summary>
    /// Works like ProjectLatLon, but the distance is in feet and is converted to meters first; the
    /// result has no heading.
    /// </summary>
    private static GeoPoint ProjectLatLonFeet(double lat, double lon, double distance, double bearing)
    {
      distance = distance * GeoPoint.FEET_TO_METER;
      double angDist = distance / EarthRadiusMeters;
      double phi = lat * DegreesToRadians;
      double theta = lon * DegreesToRadians;
      double brngR = bearing * DegreesToRadians;

      double phi2 = 0;
      double theta2 = 0;
      double y = 0;

      phi2 = Math.Asin(Math.Cos(brngR) * Math.Cos(phi) * Math.Sin(angDist) + Math.Sin(phi) * Math.Cos(angDist));

      y = Math.Atan2(Math.Sin(brngR) * Math.Sin(angDist) * Math.Cos(phi), Math.Cos(angDist) - Math.Sin(phi) * Math.Sin(phi2));
      theta2 = (theta + y + 3 * GeoPoint.dpi) % (2 * GeoPoint.dpi) - GeoPoint.dpi;

      phi2 = phi2 / DegreesToRadians;
      theta2 = theta2 / DegreesToRadians;
      return new GeoPoint(GeoPoint.DecimalToNmea(phi2), GeoPoint.DecimalToNmea(theta2));


    }

    #endregion

    /// <summary>
    /// The distance in the caller's unit is converted to miles here, and the private overload
    /// converts miles to meters. For example, 5280 feet becomes 1 mile, which is 1609.344 m.
    /// </summary>
    public static GeoPoint PointOnBearing(GeoPoint geoPoint, double bearing, double distance, UnitOfMeasure units)
    {
      return PointOnBearing(geoPoint.DecimalLatitude, geoPoint.DecimalLongitude, bearing, distance / GetConversionConstant(units));
    }

    /// <summary>
    /// Expects decimal degrees and a distance in miles. It returns a point built from NMEA values
    /// whose heading is the given bearing.
    /// </summary>
    private static GeoPoint PointOnBearing(double lat, double lon, double bearing, double distance)
    {
      // The distance in meters over EarthRadiusMeters gives the angular distance in radians.
      distance = distance * GeoPoint.MILE_TO_METER;
      double angDist = distance / EarthRadiusMeters;
      double phi = lat * DegreesToRadians;
      double theta = lon * DegreesToRadians;
      double brngR = bearing * DegreesToRadians;

      double phi2 = 0;
      double theta2 = 0;
      double y = 0;

      phi2 = Math.Asin(Math.Cos(brngR) * Math.Cos(phi) * Math.Sin(angDist) + Math.Sin(phi) * Math.Cos(angDist));

      y = Math.Atan2(Math.Sin(brngR) * Math.Sin(angDist) * Math.Cos(phi), Math.Cos(angDist) - Math.Sin(phi) * Math.Sin(phi2));
      theta2 = (theta + y + 3 * GeoPoint.dpi) % (2 * GeoPoint.dpi) - GeoPoint.dpi;

      phi2 = phi2 / DegreesToRadians;
      theta2 = theta2 / DegreesToRadians;
      return new GeoPoint(GeoPoint.DecimalToNmea(phi2), GeoPoint.DecimalToNmea(theta2), bearing);


    }
    /// <summary>
    /// Gets the conversion constant from miles
    /// </summary>
    private static double GetConversionConstant(UnitOfMeasure units)
    {
      // Returns the factor that turns miles into the requested unit; any unknown unit gets 1,
      // leaving the value in miles.
      switch (units)
      {
        case UnitOfMeasure.Feet:
          return GeoPoint.MILE_TO_FEET;
        case UnitOfMeasure.Mile:
          return 1;
        case UnitOfMeasure.Meter:
          return GeoPoint.MILE_TO_METER;
        case UnitOfMeasure.Kilometer:
          return GeoPoint.MILE_TO_KM;
        default:
          return 1d;
      }
    }

    /// <summary>
    /// This will find the closest distance to a line segment, whether it is the endpoint of the line segment
    /// or the distance perpendicular to the line
    /// </summary>
    public static double DistanceToLine(GeoPoint startPoint, GeoPoint endPoint, GeoPoint point, UnitOfMeasure units)
    {
      // Compares the segment's bearing with the bearings to the point from each end, to learn
      // whether the point falls beside the segment or beyond one of its ends.
      double sbearing = startPoint.Bearing(endPoint);
      double sbearing2 = startPoint.Bearing(point);
      double ebearing = endPoint.Bearing(point);

      // a is the angle at the start between the segment and the point, folded into 0..180.
      double a = System.Math.Abs(sbearing - sbearing2);
      double b = System.Math.Abs(sbearing - ebearing);
      double c = 0;
      double d = 0;
      if (a > 180)
        a = System.Math.Abs(a - 360);
      if (b > 180)
        b = System.Math.Abs(b - 360);
      // b is folded and then subtracted from 180, so it becomes the angle at the end between the
      // reversed segment and the point. For example, with a segment from decimal (0,0) to (0,2)
      // and the point (1,1), both a and b are 45.
      b = 180 - b;
      // When both angles are acute, the point lies beside the segment, and the perpendicular is a
      // side distance times the sine of its angle. In the example, that gives √2 × 69.055 × sin
      // 45°, about 69.055 miles.
      if (a < 90 && b < 90)
      {
        if (a > b)
          c = GeoPoint.Distance(startPoint, point) * System.Math.Sin(DegreesToRadians * a);
        else
          c = GeoPoint.Distance(endPoint, point) * System.Math.Sin(DegreesToRadians * b);
      }
      else
      {
        // Otherwise the point lies beyond an end, and the nearer endpoint's distance is used. A
        // point at (0,3) gives a = 0 and b = 180, so it takes this branch.
        c = GeoPoint.Distance(startPoint, point);
        d = GeoPoint.Distance(endPoint, point);
        if (c > d)
          c = d;
      }
      return c * GetConversionConstant(units);
    }
   
    /// <summary>
    /// Coordinates start at this sentinel until a setter or constructor writes them.
    /// </summary>
    private const double UNINITIALIZED_COORDINATE = 36000;
    /// <summary>
    /// The binary fields start at 0, not at the sentinel, so an unset point has binary 0 while its
    /// NMEA and decimal fields read 36000.
    /// </summary>
    private int m_BinaryLat = 0;
    private int m_BinaryLon = 0;
    private double m_Latitude = UNINITIALIZED_COORDINATE;
    private double m_Longitude = UNINITIALIZED_COORDINATE;
    private double m_NmeaLat = UNINITIALIZED_COORDINATE;
    private double m_NmeaLon = UNINITIALIZED_COORDINATE;
    private double m_DecimalLat = UNINITIALIZED_COORDINATE;
    private double m_DecimalLon = UNINITIALIZED_COORDINATE;
    /// <summary>
    /// -1 is the value the parsing constructors store when there is no heading.
    /// </summary>
    private double m_Heading = -1;
    private string m_Name = string.Empty;
    private object m_Tag = null;
    /// <summary>
    /// Chooses how StringLatitude and StringLongitude format a value; each new point starts with
    /// degrees, minutes and seconds.
    /// </summary>
    private DisplayOptions m_DisplayOption = DisplayOptions.DDD_MM_SS_NSEW;

    /// <summary>
    /// DDD_MM_SS prints degrees, minutes and seconds, DDD_mmss prints decimal degrees, DDDMM_ssss
    /// prints raw NMEA to two places, and any other value prints raw NMEA to four places.
    /// </summary>
    public enum DisplayOptions
    {
      DDD_MM_SS_NSEW = 0,
      DDD_mmss_NSEW = 1,
      DDDMM_ssss_NSEW = 2,
    }
    /// <summary>
    /// Units for the distance methods; their values come from miles through GetConversionConstant.
    /// </summary>
    public enum UnitOfMeasure
    {
      Feet = 0,
      Meter = 1,
      Kilometer = 2,
      Mile = 3
    }
    /// <summary>
    /// Picks which form the constructors that take a coordinate type read their input as.
    /// </summary>
    public enum CoordinateTypes
    {
        Binary = 0,
        Decimal = 1,
        NMEA = 2
    }
    /// <summary>
    /// Field separator shared by ToString and both string constructors.
    /// </summary>
    public const char TOSTRING_FS = ',';

    /// <summary>
    /// Character code 176 is the degree sign.
    /// </summary>
    private string degreeSymbol = (System.Convert.ToChar(176)).ToString();
    private string minuteSymbol = "'";
    private string secondSymbol = "\"";

    const int two27=0x8000000;
    const int two28=0x10000000;

    
    /// <summary>
    /// 2^27/180, about 745654.04 binary units per degree.
    /// </summary>
    static double cToBinary = two27 / 180.0;
    static double cToDouble = 180.0 / two27;
  }
}
