namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Scroll viewer whose content scrolls itself through IScrollInfo, typically a SoftScrollInfo
    /// that glides to a new offset. The Hard methods jump instead of gliding.
    /// </summary>
    public class SoftScrollViewer : BraverenScrollViewer
    {
        public SoftScrollViewer()
        {
            // Only with CanContentScroll does the presenter hand the scrolling to content that
            // implements IScrollInfo.
            CanContentScroll = true;
        }

        /// <summary>
        /// While zooming, the soft scroll info keeps the centre of the view in place as the
        /// content grows or shrinks. Has no effect on other scroll content.
        /// </summary>
        public bool IsZooming
        {
            get
            {
                SoftScrollInfo softScrollInfo = ScrollInfo as SoftScrollInfo;
                return softScrollInfo != null && softScrollInfo.IsZooming;
            }
            set
            {
                SoftScrollInfo softScrollInfo = ScrollInfo as SoftScrollInfo;
                if (softScrollInfo != null)
                {
                    softScrollInfo.IsZooming = value;
                }
            }
        }

        /// <summary>
        /// Jumps to the vertical offset without gliding.
        /// </summary>
        public void ScrollToVerticalOffsetHard(double offset)
        {
            SoftScrollInfo softScrollInfo = ScrollInfo as SoftScrollInfo;
            if (softScrollInfo != null)
            {
                softScrollInfo.NoSoftScrollOnNextAction = true;
                softScrollInfo.SetVerticalOffset(offset);
            }
            else
            {
                ScrollToVerticalOffset(offset);
            }
        }

        /// <summary>
        /// Jumps to the horizontal offset without gliding.
        /// </summary>
        public void ScrollToHorizontalOffsetHard(double offset)
        {
            SoftScrollInfo softScrollInfo = ScrollInfo as SoftScrollInfo;
            if (softScrollInfo != null)
            {
                softScrollInfo.NoSoftScrollOnNextAction = true;
                softScrollInfo.SetHorizontalOffset(offset);
            }
            else
            {
                ScrollToHorizontalOffset(offset);
            }
        }
    }
}
