using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using System;
using System.Windows;

namespace MediaEditor
{
    /// <summary>
    /// Support the PAN/Zoom Editor with calculating inner grab rectangles for
    /// pan and zoom frames.
    /// </summary>
    internal static class InnerGrabCalculator
    {
        /// <summary>
        /// If more than one pan and zoom frame are present, the areas for the Ithumb (grab) controls
        /// (the top left coins of the areas where the Ithumbs cover) are calculated, which frames are near to each other
        /// e.g sections of the left top frame with respective sections of right bottom frames.
        /// The resulting rectangles are made as small as possible, but respectively at least to the size of 
        /// correspondent section of the left top frame.
        /// PanAndZoomFrameControl accepts the calculated rectangles,
        /// if sections are greater than one pixel; otherwise the Ithumbs are set up to cover the left-top frame sections.
        /// </summary>
        internal static void CalculateInnerGrabRects(PanAndZoomFrameModel f1, PanAndZoomFrameModel f2, PanAndZoomFrameModel f3)
        {
            // By parameter order, f1 is the top-left frame, f2 the bottom-right frame and f3 the
            // middle frame.
            Rect r_tl = f1.ScreenRect, r_br = f2.ScreenRect, r_mid = f3.ScreenRect;

            Point c_tl = GeometricProcessingHelper.GetCenter(r_tl.TopLeft, r_tl.BottomRight),
                  c_br = GeometricProcessingHelper.GetCenter(r_br.TopLeft, r_br.BottomRight),
                  c_m = GeometricProcessingHelper.GetCenter(r_mid.TopLeft, r_mid.BottomRight);

            // Centre distances below br count as 0, meaning the two frames are treated as
            // coinciding.
            double d12 = GeometricProcessingHelper.GetGreaterD1Distance(c_tl, c_br);
            if (d12 < br) d12 = 0;

            double d13 = GeometricProcessingHelper.GetGreaterD1Distance(c_tl, c_m);
            if (d13 < br)  d13 = 0;

            double d23 = GeometricProcessingHelper.GetGreaterD1Distance(c_br, c_m);
            if (d23 < br)  d23 = 0;


            // If f1 coincides with both others, only f1 is updated; f2 and f3 keep their previous
            // InnerGrabRect.
            if (0 == d12 && 0 == d13)
                f1.InnerGrabRect = SetMaxInnerRect(f1);
            else
            {

                //1   middle frame's hole should limit from left and right.
                double w3 = Math.Min(d13, d23);

                // A square of side w3 centred on the frame, clipped to it; e.g. d13 40 and d23 30
                // give 30x30. Intersect yields Rect.Empty when nothing overlaps.
                f3.InnerGrabRect = Rect.Intersect(f3.ScreenRect, new Rect(c_m.X - w3 / 2, c_m.Y - w3 / 2, w3, w3));

                //2   frame br  holes should respect grab layout of the middle frame.
                double w2 = d23 > 0 ? Math.Min(d12, d23) : d12;
                         
                // When d23 is 0 the middle frame is ignored and only d12 applies.
                f2.InnerGrabRect = Rect.Intersect(f2.ScreenRect, new Rect(c_br.X - w2 / 2, c_br.Y - w2 / 2, w2, w2));

                //3   frame tl holes should respect grab layout of the br frame
                double w1 = d13 > 0 ? (d12 > 0 ? Math.Min(d12, d13) : d13) : d12;

                // Uses the smaller of the nonzero distances to the other two frames.
                f1.InnerGrabRect = Rect.Intersect(f1.ScreenRect, new Rect(c_tl.X - w1 / 2, c_tl.Y - w1 / 2, w1, w1));
            }
        }

        /// <summary>
        /// A safety action which sets the inner grab frame to br less than the frame for the thumbs.
        /// if needed, the rectangle is returned set to move position to avoid 0 widths or heights of the needed rectangle.
        /// </summary>
        internal static Rect SetMaxInnerRect(PanAndZoomFrameModel f)
        {
            // Shrinks by br in total, half on each side; e.g. width 100 gives X + 3 and width 94.
            // Frames no larger than br + 1 collapse to a 1-pixel strip at their centre instead of
            // a zero size.
            Rect r = f.ScreenRect;

            if (r.Width > br + 1)
            {
                r.X += br / 2;
                r.Width -= br;
            }
            else
            {
                r.X += r.Width / 2;
                r.Width = 1;
            }

            if (r.Height > br + 1)
            {
                r.Y += br / 2;
                r.Height -= br;
            }
            else
            {
                r.Y += r.Height / 2;
                r.Height = 1;
            }

            return r;   
        }

        /// <summary>
        /// Size of the Ithumb rectangle for calculating the InnerGrab
        /// </summary>
        internal static double br = 6;
    }
}
