/*
 * Describes how a position relates to nearby route segments and provides ways to order those
 * matches. NearbySegmentResult carries one candidate's segment index, heading difference, distance
 * to the road boundary and status flags. NearbySegmentList holds candidate lists grouped by size
 * of heading variance, alongside angle thresholds and an estimated location error. The three
 * comparers sort candidates in ascending order by distance, variance or segment index.
 */
using System;
using System.Collections.Generic;

namespace FixedRoute
{
    public class NearbySegmentResult
    {
        public double AngleVariance = 0;
        public double DistanceToRoadBoundary = 0;
        public double DistanceTravelled = 0;
        public int SegmentIndex = 0;
        public bool IsBetween = false;
        public bool NearEndPoint = false;
        public bool IsIndexValid = false;
        public bool IsResultGood = false;

        public NearbySegmentResult(int index, double variance, double distanceToRoadBoundary, bool between, bool nearEndPoint, bool isValid, bool isResultGood)
        {
            this.SegmentIndex = index;
            this.AngleVariance = variance;
            this.DistanceToRoadBoundary = distanceToRoadBoundary;
            this.IsBetween = between;
            this.NearEndPoint = nearEndPoint;
            // DistanceTravelled has no parameter and always starts at 0.
            this.DistanceTravelled = 0;
            this.IsIndexValid = isValid;
            this.IsResultGood = isResultGood;
        }
        public NearbySegmentResult()
            : base()
        {
        }

        /// <summary>
        /// Builds a one-line debug text. Each numeric label sits inside its format string as
        /// literal text, so the number follows it, and numbers format in the current culture.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder aBuilder = new System.Text.StringBuilder(32);
            aBuilder.Append("Index is value: " + IsIndexValid.ToString());
            aBuilder.Append(", is index good: " + IsResultGood.ToString());
            aBuilder.Append(this.SegmentIndex.ToString("index: #,##0"));
            aBuilder.Append(this.AngleVariance.ToString(", variance angle: ##0.0"));
            aBuilder.Append(this.DistanceToRoadBoundary.ToString(", distance boundary meters: ##0.00"));
            aBuilder.Append(this.DistanceTravelled.ToString(", distance travelled meters: ###,##0.0"));
            aBuilder.Append(", is between: " + IsBetween.ToString());
            aBuilder.Append(", near end point: " + NearEndPoint.ToString());
            return aBuilder.ToString();
        }
    }

    /// <summary>
    /// List of NearbySegment Results (index, angle, distance).  Collection of nearby segments to current update point.
    /// </summary>
    internal class NearbySegmentList
    {
        /// <summary>
        /// None of the four lists is created here, so each is null until assigned.
        /// </summary>
        public List<NearbySegmentResult> VarianceSmall;
        public List<NearbySegmentResult> VarianceMedium;
        public List<NearbySegmentResult> VarianceLarge;
        public List<NearbySegmentResult> LessThanLargeVariance;

        public double VarianceAngle_Large = 45.0; //Contraint Angle Heading can be.
        public double VarianceAngle_Medium = 22.0; //Contraint Angle Heading can be.
        public double EstimatedLocationError = 5.0; //EL in Meters.
        public NearbySegmentList()
            : base()
        {
        }
    }

    internal class NearbySegment_SortByDistance : IComparer<NearbySegmentResult>
    {
        public int Compare(NearbySegmentResult x, NearbySegmentResult y)
        {
            // Ascending distance, nearest first; double.CompareTo also places NaN before any
            // number.
            return x.DistanceToRoadBoundary.CompareTo(y.DistanceToRoadBoundary);
        }
    }
    internal class NearbySegment_SortByAngleVariance : IComparer<NearbySegmentResult>
    {
        public int Compare(NearbySegmentResult x, NearbySegmentResult y)
        {
            return x.AngleVariance.CompareTo(y.AngleVariance);
        }
    }
    internal class NearbySegment_SortBySegmentIndex : IComparer<NearbySegmentResult>
    {
        public int Compare(NearbySegmentResult x, NearbySegmentResult y)
        {
            // The sign of the index difference gives ascending segment-index order.
            return x.SegmentIndex - y.SegmentIndex;
        }
    }
}
