/*
 * Draws a rating as a row of stars, each a frozen ten-point geometry filled and outlined through
 * the given DrawingContext.
 */
using System.Windows;
using System.Windows.Media;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Draws a rating as a row of five-pointed stars, Height high, one star per rating point.
    /// </summary>
    class RatingStars
    {
        public double Height { get; set; }

        public RatingStars()
        {
            Height = 10;
        }

        public void Draw(DrawingContext dc, Point topLeft, int starCount, Brush fill, Pen outline)
        {
            for (int star = 0; star < starCount; star++)
            {
                // Centers lie 1.1 × Height apart and each star's outer radius is Height / 2. With
                // Height 10, star 2 is centered at X + 10 × (0.5 + 2.2) = X + 27.
                Point center = new Point(topLeft.X + Height * (0.5 + 1.1 * star), topLeft.Y + Height / 2);
                dc.DrawGeometry(fill, outline, CreateStar(center, Height / 2));
            }
        }

        private static Geometry CreateStar(Point center, double radius)
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                for (int point = 0; point < 10; point++)
                {
                    double r = (point % 2 == 0) ? radius : radius * 0.4;
                    // Points sit 36° apart from −90°, so the first, outer tip points straight up.
                    // Even points use the full radius, odd ones 0.4 of it, which gives the inner
                    // notches.
                    double angle = System.Math.PI * point / 5 - System.Math.PI / 2;
                    Point p = new Point(center.X + r * System.Math.Cos(angle), center.Y + r * System.Math.Sin(angle));
                    if (point == 0)
                        ctx.BeginFigure(p, true, true);
                    else
                        ctx.LineTo(p, true, false);
                }
            }
            geometry.Freeze();
            return geometry;
        }
    }
}
