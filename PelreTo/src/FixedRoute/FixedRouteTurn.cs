/*
 * Holds one turn instruction on a route: the segment it applies to, an arrow type, the street
 * names, an XML turn code, a maneuver sentence, and whether the turn lies on the road network.
 * ToString writes these seven values, each followed by '|'. The string constructor and
 * Get_TurnFromToString split that text back into the same fields in the same order.
 */
using System;
using System.Text;

namespace FixedRoute
{
    public class FixedRouteTurn
    {
        public const char TOSTRING_DELIM = '|';
        private int m_SegmentIndex = 0;
        public int TurnArrowType = 0;
        public bool IsOnRoadNetwork = false;
        public string TurnFromStreet;
        public string TurnToStreet;
        public string TurnManeuverSentence;
        public string XmlTurnCode;


        public FixedRouteTurn()
            : base()
        {
        }
        public FixedRouteTurn(int segmentIndex, int turnArrowType, 
            string turnFromStreet, string turnToStreet, string xmlTurnCode, string turnManeuverSentence,
            bool isOnRoadNetwork)
        {
            this.SegmentIndex = segmentIndex;
            this.TurnArrowType = turnArrowType;
            this.TurnFromStreet = turnFromStreet;
            this.TurnToStreet = turnToStreet;
            this.XmlTurnCode = xmlTurnCode;
            this.TurnManeuverSentence = turnManeuverSentence;
            this.IsOnRoadNetwork = isOnRoadNetwork;
        }
        /// <summary>
        /// ToString ends with a trailing '|', so its output splits into eight parts with an empty
        /// last one, which is why eight parts are required. Short, null or empty input leaves the
        /// defaults: index 0, null strings and false. Convert.ToBoolean accepts "True" or "False"
        /// in any case and throws FormatException for anything else.
        /// </summary>
        public FixedRouteTurn(string turnFromToString)
        {
            if (!string.IsNullOrEmpty(turnFromToString))
            {
                string[] stringarray = null;
                stringarray = turnFromToString.Split(FixedRouteTurn.TOSTRING_DELIM);
                if (stringarray.Length > 7)
                {
                    this.SegmentIndex = Convert.ToInt32(stringarray[0]);
                    this.TurnArrowType = Convert.ToInt32(stringarray[1]);
                    this.TurnFromStreet = stringarray[2];
                    this.TurnToStreet = stringarray[3];
                    this.XmlTurnCode = stringarray[4];
                    this.TurnManeuverSentence = stringarray[5];
                    this.IsOnRoadNetwork = Convert.ToBoolean(stringarray[6]);
                }
            }
        }

        /// <summary>
        /// To give correct segment a turn.
        /// </summary>
        public int SegmentIndex { get => m_SegmentIndex; set => m_SegmentIndex = value; }
        /// <summary>
        /// Null strings are appended as nothing, so they read back as empty strings. A '|' inside
        /// any text field adds a split point and shifts every field after it.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder(128);

            stringBuilder.Append(this.SegmentIndex.ToString());
            stringBuilder.Append(FixedRouteTurn.TOSTRING_DELIM);
            stringBuilder.Append(this.TurnArrowType.ToString());
            stringBuilder.Append(FixedRouteTurn.TOSTRING_DELIM);
            stringBuilder.Append(this.TurnFromStreet);
            stringBuilder.Append(FixedRouteTurn.TOSTRING_DELIM);
            stringBuilder.Append(this.TurnToStreet);
            stringBuilder.Append(FixedRouteTurn.TOSTRING_DELIM);
            stringBuilder.Append(this.XmlTurnCode);
            stringBuilder.Append(FixedRouteTurn.TOSTRING_DELIM);
            stringBuilder.Append(this.TurnManeuverSentence);
            stringBuilder.Append(FixedRouteTurn.TOSTRING_DELIM);
            stringBuilder.Append(this.IsOnRoadNetwork.ToString());
            stringBuilder.Append(FixedRouteTurn.TOSTRING_DELIM);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Same parsing as the string constructor, returning a new turn even when the input is
        /// empty or too short.
        /// </summary>
        public static FixedRouteTurn Get_TurnFromToString(string toString)
        {
            FixedRouteTurn aTurn = new FixedRouteTurn();
            if (!string.IsNullOrEmpty(toString))
            {
                string[] stringarray = null;
                stringarray = toString.Split(FixedRouteTurn.TOSTRING_DELIM);
                if (stringarray.Length > 7)
                {
                    aTurn.SegmentIndex = Convert.ToInt32(stringarray[0]);
                    aTurn.TurnArrowType = Convert.ToInt32(stringarray[1]);
                    aTurn.TurnFromStreet = stringarray[2];
                    aTurn.TurnToStreet = stringarray[3];
                    aTurn.XmlTurnCode = stringarray[4];
                    aTurn.TurnManeuverSentence = stringarray[5];
                    aTurn.IsOnRoadNetwork = Convert.ToBoolean(stringarray[6]);
                }
            }
            return aTurn;
        }
    }
}
