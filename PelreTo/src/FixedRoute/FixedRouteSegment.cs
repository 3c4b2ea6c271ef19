/*
 * Stores one leg of a fixed route in compact fields and exposes them as int, double and bool
 * properties whose setters convert, clamp or mask incoming values. The full constructor derives
 * travel seconds from length and speed. The shorter constructors leave heading and length at 0 and
 * set one second. ToString writes seven '|'-separated fields, which the string constructor and
 * Get_SegmentFromToString parse back in the same order. TurnListIndex links the segment to a
 * position in a turn list.
 */
using System;
using System.Text;

namespace FixedRoute
{
    public class FixedRouteSegment
    {
        public const double MILE_TO_KM = 1.609344;
        public const double MILE_TO_METER = 1609.344;
        public const double MILE_TO_FEET = 5280.0;
        public const double METER_TO_MILE = 1.0 / 1609.344;
        public const double SECONDS_PER_HOUR = 3600.0;
        public const char TOSTRING_DELIM = '|';
        /// <summary>
        /// The storage types set the ranges: index and seconds run 0 to 65535, boundary distance
        /// and speed 0 to 255, and the turn flag is kept as 0 or 1.
        /// </summary>
        private UInt16 m_TurnListIndex = 0;
        private UInt16 m_Seconds = 0;
        private byte m_DistanceToRoadBoundary = 0;
        private byte m_SpeedMph = 0;
        private byte m_IsTurnPoint = 0;
        private float m_Length = 0;
        private float m_Heading = 0; //Bearing in 0-360

        public FixedRouteSegment()
            : base()
        {
        }
        public FixedRouteSegment(int turnListIndex, int centerLineToRoadBoundary, int speedMph, 
            double length, double bearing, bool turnPoint)
        {
            TurnListIndex = turnListIndex;
            DistanceToRoadBoundaryInMeters = centerLineToRoadBoundary;
            SpeedMph = speedMph;
            Heading = bearing;
            LengthInMeters = length;
            // Meters divided by mph, times 3600 / 1609.344, gives seconds; 1609.344 m at 60 mph is
            // 26.8224 * 2.2369 = 60 s. The raw arguments are used here. A speed of 0 gives
            // Infinity (NaN if length is also 0), which the Seconds setter stores as 65535. A
            // negative result below -0.5 makes that setter throw OverflowException.
            Seconds = SECONDS_PER_HOUR / MILE_TO_METER * (length / speedMph); //meters at miles per hour to seconds
            IsTurnPoint = turnPoint;
        }
        public FixedRouteSegment(int turnListIndex, int centerLineToRoadBoundary, int speedMph, bool turnPoint)
        {
            TurnListIndex = turnListIndex;
            DistanceToRoadBoundaryInMeters = centerLineToRoadBoundary;
            SpeedMph = speedMph;
            Seconds = 1;
            IsTurnPoint = turnPoint;
        }
        public FixedRouteSegment(int turnListIndex, int centerLineToRoadBoundary, int speedMph)
        {
            TurnListIndex = turnListIndex;
            DistanceToRoadBoundaryInMeters = centerLineToRoadBoundary;
            SpeedMph = speedMph;
            Seconds = 1;
            IsTurnPoint = false;
        }
        /// <summary>
        /// Requires at least seven fields; null, empty or shorter input leaves every field at its
        /// default. Decimal fields use invariant culture and Convert.ToInt32 throws FormatException
        /// on non-numeric index text. The turn flag is true only for "TRUE" in any case, which
        /// covers bool's "True" output.
        /// </summary>
        public FixedRouteSegment(string segmentFromToString)
        {
            if (!string.IsNullOrEmpty(segmentFromToString))
            {
                string[] stringarray = null;
                stringarray = segmentFromToString.Split(FixedRouteSegment.TOSTRING_DELIM);
                if (stringarray.Length > 6)
                {
                    TurnListIndex = Convert.ToInt32(stringarray[0]);
                    DistanceToRoadBoundaryInMeters = Convert.ToInt32(stringarray[1]);
                    SpeedMph = Convert.ToDouble(stringarray[2], System.Globalization.CultureInfo.InvariantCulture);
                    LengthInMeters = Convert.ToDouble(stringarray[3], System.Globalization.CultureInfo.InvariantCulture);
                    Seconds = Convert.ToDouble(stringarray[4], System.Globalization.CultureInfo.InvariantCulture);
                    Heading = Convert.ToDouble(stringarray[5], System.Globalization.CultureInfo.InvariantCulture);
                    if (stringarray[6].ToUpper() == "TRUE")
                    {
                        IsTurnPoint = true;
                    }
                    else
                    {
                        IsTurnPoint = false;
                    }
                }
            }
        }

        /// <summary>
        /// Clone the Route segment.  Used if updating/optimizing route.  
        /// </summary>
        /// <returns>New Segment</returns>
        public FixedRouteSegment Clone()
        {
            // Copies the backing fields directly, skipping the setters' conversions.
            FixedRouteSegment newSegment = new FixedRouteSegment();
            newSegment.m_Heading = this.m_Heading;

            newSegment.m_DistanceToRoadBoundary = this.m_DistanceToRoadBoundary;
            newSegment.m_Length = this.m_Length;
            newSegment.m_Seconds = this.m_Seconds;
            newSegment.m_SpeedMph = this.m_SpeedMph;

            newSegment.m_IsTurnPoint = this.m_IsTurnPoint;
            newSegment.m_TurnListIndex = this.m_TurnListIndex;
            return newSegment;
        }

        /// <summary>
        /// Each decimal keeps one fractional digit, so a length of 12.34 m reads back as 12.3.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder(128);

            stringBuilder.Append(this.TurnListIndex.ToString()); //for reconstructing /editing the list
            stringBuilder.Append(FixedRouteSegment.TOSTRING_DELIM);
            stringBuilder.Append(this.DistanceToRoadBoundaryInMeters.ToString()); //for tweening 
            stringBuilder.Append(FixedRouteSegment.TOSTRING_DELIM);
            stringBuilder.Append(this.SpeedMph.ToString("##0.0", System.Globalization.CultureInfo.InvariantCulture));
            stringBuilder.Append(FixedRouteSegment.TOSTRING_DELIM);
            stringBuilder.Append(this.LengthInMeters.ToString("#####0.0", System.Globalization.CultureInfo.InvariantCulture));
            stringBuilder.Append(FixedRouteSegment.TOSTRING_DELIM);
            stringBuilder.Append(this.Seconds.ToString("#####0.0", System.Globalization.CultureInfo.InvariantCulture));
            stringBuilder.Append(FixedRouteSegment.TOSTRING_DELIM);
            stringBuilder.Append(this.Heading.ToString("###0.0", System.Globalization.CultureInfo.InvariantCulture));
            stringBuilder.Append(FixedRouteSegment.TOSTRING_DELIM);
            stringBuilder.Append(this.IsTurnPoint.ToString());

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Same parsing as the string constructor, returning a new segment even for empty or short
        /// input.
        /// </summary>
        public static FixedRouteSegment Get_SegmentFromToString(string toString)
        {
            FixedRouteSegment aSegment = new FixedRouteSegment();
            if (!string.IsNullOrEmpty(toString))
            {
                string[] stringarray = null;
                stringarray = toString.Split(FixedRouteSegment.TOSTRING_DELIM);
                if (stringarray.Length > 6)
                {
                    aSegment.TurnListIndex = Convert.ToInt32(stringarray[0]);
                    aSegment.DistanceToRoadBoundaryInMeters = Convert.ToInt32(stringarray[1]);
                    aSegment.SpeedMph = Convert.ToDouble(stringarray[2], System.Globalization.CultureInfo.InvariantCulture);
                    aSegment.LengthInMeters = Convert.ToDouble(stringarray[3], System.Globalization.CultureInfo.InvariantCulture);
                    aSegment.Seconds = Convert.ToDouble(stringarray[4], System.Globalization.CultureInfo.InvariantCulture);
                    aSegment.Heading = Convert.ToDouble(stringarray[5], System.Globalization.CultureInfo.InvariantCulture);
                    if (stringarray[6].ToUpper() == "TRUE")
                    {
                        aSegment.IsTurnPoint = true;
                    }
                    else
                    {
                        aSegment.IsTurnPoint = false;
                    }
                }
            }

            return aSegment;
        }

        public int TurnListIndex
        {
            get => m_TurnListIndex;
            // Negative values are made positive and only the low 16 bits are kept, so -5 becomes 5
            // and 70000 becomes 4464. Math.Abs throws OverflowException for int.MinValue.
            set => m_TurnListIndex = Convert.ToUInt16(Math.Abs(value) & 0xFFFF); //ushort max = 65535
        }

        public double Heading
        {
            get => m_Heading;
            // Shifts the bearing by whole turns into 0 to 360, so -30 becomes 330 and 725 becomes
            // 5. Exactly 360 is kept, and the result is stored as a float.
            set
            {
                while (value > 360.0)
                    value -= 360.0;
                while (value < 0.0)
                    value += 360.0;
                m_Heading = Convert.ToSingle(value);
            }
        }
        public int DistanceToRoadBoundaryInMeters
        {
            get => m_DistanceToRoadBoundary;
            // Absolute value masked to the low 8 bits, so 300 becomes 44.
            set => m_DistanceToRoadBoundary = Convert.ToByte(Math.Abs(value) & 0x00FF); //byte max = 255
        }
        public double LengthInMeters
        {
            get => m_Length;
            set => m_Length = Math.Abs(Convert.ToSingle(value));
        }
        public double LengthInMiles
        {
            // Derived from the stored meters. Setting it stores the absolute value converted to
            // meters.
            get => m_Length * METER_TO_MILE;
            set => LengthInMeters = Math.Abs(value * MILE_TO_METER);
        }
        public double Seconds
        {
            get => m_Seconds;
            set
            {
                // Convert.ToUInt16 rounds to the nearest whole second, with halves going to even
                // (60.5 gives 60). It throws OverflowException for values that round below 0.
                // Values of 65535 and up, and NaN, store 65535.
                if (value < ushort.MaxValue)
                    m_Seconds = Convert.ToUInt16(value);
                else
                    m_Seconds = ushort.MaxValue;
            }
        }
        public double SpeedMph
        {
            get => m_SpeedMph;
            set
            {
                // Negative speeds become positive and anything over 255 is capped at 255 before
                // Convert.ToByte rounds to a whole mph, halves to even.
                value = Math.Abs(value);
                if (value > byte.MaxValue)
                {
                    value = byte.MaxValue; //byte max = 255
                }
                m_SpeedMph = Convert.ToByte(value);
            }
        }
        public bool IsTurnPoint
        {
            // Any nonzero stored byte counts as true.
            get => m_IsTurnPoint > 0;
            set
            {
                if (value)
                    m_IsTurnPoint = 1; //True
                else
                    m_IsTurnPoint = 0; //False
            }
        }
    }
}
