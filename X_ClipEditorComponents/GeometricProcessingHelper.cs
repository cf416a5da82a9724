using System;
using System.Collections.Generic;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Follows points through the geometric operators of a list: from the final image (after
    /// every operator) back to the source image. Plus the plane geometry the overlays use.
    /// </summary>
    public partial class GeometricProcessingHelper
    {
        private readonly List<IImageGeometryOperator> _operators = new List<IImageGeometryOperator>();
        private readonly List<Size> _inputSizes = new List<Size>();
        private readonly Size _finalSize;

        /// <summary>
        /// ignoreDisabled leaves out the operators the user switched off, as the image shows them.
        /// </summary>
        public GeometricProcessingHelper(ImageOperations operations, Size sourceSize, bool ignoreDisabled)
        {
            Size size = sourceSize;
            if (operations != null)
            {
                foreach (IImageOperator op in operations)
                {
                    IImageGeometryOperator geo = op as IImageGeometryOperator;
                    if (geo == null || (ignoreDisabled && op.IsUserDisabled))
                        continue;
                    _operators.Add(geo);
                    _inputSizes.Add(size);
                    size = geo.GetResultSize(size);
                }
            }
            _finalSize = size;
        }

        /// <summary>
        /// The bounds of the final image.
        /// </summary>
        public Rect FinalClipping
        {
            get { return new Rect(_finalSize); }
        }

        /// <summary>
        /// Maps a point of the final image back to the source image; with stopAt, only back to the
        /// image right after that operator.
        /// </summary>
        public Point GetSourcePoint(Point point, IImageOperator stopAt)
        {
            for (int i = _operators.Count - 1; i >= 0; i--)
            {
                if (_operators[i] == stopAt)
                    break;
                point = _operators[i].ToSource(point, _inputSizes[i]);
            }
            return point;
        }

        /// <summary>
        /// Maps the Points and Rects of the array in place (a Rect becomes the bounds of its mapped
        /// corners); other objects stay as they are.
        /// </summary>
        public void ObjectListToSource(object[] objects, IImageOperator stopAt)
        {
            for (int i = 0; i < objects.Length; i++)
            {
                if (objects[i] is Point)
                {
                    objects[i] = GetSourcePoint((Point)objects[i], stopAt);
                }
                else if (objects[i] is Rect && !((Rect)objects[i]).IsEmpty)
                {
                    Rect r = (Rect)objects[i];
                    Rect mapped = new Rect(GetSourcePoint(r.TopLeft, stopAt), GetSourcePoint(r.BottomRight, stopAt));
                    mapped.Union(GetSourcePoint(r.TopRight, stopAt));
                    mapped.Union(GetSourcePoint(r.BottomLeft, stopAt));
                    objects[i] = mapped;
                }
            }
        }

        public static Point GetCenter(Point a, Point b)
        {
            return new Point((a.X + b.X) / 2, (a.Y + b.Y) / 2);
        }

        public static double Distance(Point a, Point b)
        {
            return (b - a).Length;
        }

        /// <summary>
        /// The greater of the horizontal and the vertical distance.
        /// </summary>
        public static double GetGreaterD1Distance(Point a, Point b)
        {
            return Math.Max(Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y));
        }

        /// <summary>
        /// Reorders four corners of a (rotated) rectangle: the upper two become lt and rt, the lower
        /// two lb and rb, each pair left to right.
        /// </summary>
        public static void SortCorners(ref Point lt, ref Point rt, ref Point lb, ref Point rb)
        {
            Point[] p = { lt, rt, lb, rb };
            Array.Sort(p, (a, b) => a.Y.CompareTo(b.Y));
            lt = p[0].X <= p[1].X ? p[0] : p[1];
            rt = p[0].X <= p[1].X ? p[1] : p[0];
            lb = p[2].X <= p[3].X ? p[2] : p[3];
            rb = p[2].X <= p[3].X ? p[3] : p[2];
        }

        /// <summary>
        /// Where the way from center to p leaves the region bounded by the edges a-b and b-c: the
        /// crossing nearest to center, or p itself when it does not cross them.
        /// </summary>
        public static Point FindCloserIntersection(Point center, Point p, Point a, Point b, Point c)
        {
            Point result = p;
            double best = Distance(center, p);
            Point crossing;
            if (IntersectSegments(center, p, a, b, out crossing) && Distance(center, crossing) < best)
            {
                result = crossing;
                best = Distance(center, crossing);
            }
            if (IntersectSegments(center, p, b, c, out crossing) && Distance(center, crossing) < best)
                result = crossing;
            return result;
        }

        private static bool IntersectSegments(Point p1, Point p2, Point q1, Point q2, out Point crossing)
        {
            crossing = new Point();
            Vector r = p2 - p1;
            Vector s = q2 - q1;
            double denominator = Vector.CrossProduct(r, s);
            if (denominator == 0)
                return false;
            double t = Vector.CrossProduct(q1 - p1, s) / denominator;
            double u = Vector.CrossProduct(q1 - p1, r) / denominator;
            if (t < 0 || t > 1 || u < 0 || u > 1)
                return false;
            crossing = p1 + t * r;
            return true;
        }
    }
}
