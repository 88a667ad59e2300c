/*
 * Extension methods that measure the Euclidean distance from a point to another point or to a line
 * segment. The Point overloads convert to PointF and defer to the PointF versions.
 */
using System;
using System.Drawing;

namespace CommonResource
{
    public static class GeometryHelper
    {
        public static double DistanceToPoint(this Point p, double x1, double y1) => DistanceToPoint(new PointF(p.X, p.Y), x1, y1);
        public static double DistanceToPoint(this PointF p, double x1, double y1) => Math.Sqrt((p.X - x1) * (p.X - x1) + (p.Y - y1) * (p.Y - y1));
        public static double DistanceToSegment(this Point p, double x1, double y1, double x2, double y2) => DistanceToSegment(new PointF(p.X, p.Y), x1, y1, x2, y2);

        //https://stackoverflow.com/questions/21992583/distance-from-a-point-to-a-line-segment
        public static double DistanceToSegment(this PointF p, double x1, double y1, double x2, double y2)
        {
            if (x1.Equals(y1) && y1.Equals(x2) && x2.Equals(y2) && y2.Equals(p.X))
            {
                if (p.X.Equals(p.Y))
                    return 0;
            }

            // A zero-length segment would make the denominator below zero, so it falls back to the
            // plain point distance.
            if (x1.Equals(x2) && y1.Equals(y2)) return DistanceToPoint(p, x1, y1);

            // t is the projection of p onto the segment's line, as a fraction of the segment
            // length. Clamping it to the range 0 to 1 picks the nearer endpoint when the
            // projection falls outside. For segment (0,0)-(10,0) and p=(15,3), t=1.5 clamps to 1,
            // giving distance √(25+9)≈5.83.
            var t = ((p.X - x1) * (x2 - x1) + (p.Y - y1) * (y2 - y1)) / ((x2 - x1) * (x2 - x1) +
            (y2 - y1) * (y2 - y1));
            t = t < 0 ? 0 : t > 1 ? 1 : t;
            return Math.Sqrt((x1 - p.X + (x2 - x1) * t) * (x1 - p.X + (x2 - x1) * t)
                   + (y1 - p.Y + (y2 - y1) * t) * (y1 - p.Y + (y2 - y1) * t));
        }
    }
}
