using System;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Zooms a visible time window around an anchor. PrepareZoom records the window and where the
    /// anchor sits in it; each ZoomByFactor scales that recorded span, keeps the anchor at the same
    /// place in the window, and holds the result inside the boundaries.
    /// </summary>
    public class ZoomCalculator
    {
        private double _minValue;
        private double _maxValue;
        private double _minSpan;
        private double _anchorValue;
        private double _anchorRatio;
        private bool _forceKeepAnchor;

        public ZoomCalculator(double minValue, double maxValue, double minSpan)
        {
            SetBoundaries(minValue, maxValue, minSpan);
        }

        public double PreViewStart { get; private set; }

        public double PreViewSpan { get; private set; }

        public void SetBoundaries(double minValue, double maxValue, double minSpan)
        {
            _minValue = minValue;
            _maxValue = maxValue;
            _minSpan = minSpan;
        }

        public void PrepareZoom(double visibleStart, double visibleSpan, double anchorValue, bool forceKeepAnchor)
        {
            PreViewStart = visibleStart;
            PreViewSpan = visibleSpan;
            _anchorValue = anchorValue;
            _anchorRatio = visibleSpan > 0 ? (anchorValue - visibleStart) / visibleSpan : 0.5;
            _forceKeepAnchor = forceKeepAnchor;
        }

        /// <summary>
        /// Returns false when there is no window to zoom.
        /// </summary>
        public bool ZoomByFactor(double factor, out double startValue, out double spanValue)
        {
            startValue = PreViewStart;
            spanValue = PreViewSpan;
            if (PreViewSpan <= 0 || factor <= 0 || double.IsNaN(factor))
            {
                return false;
            }

            double maxSpan = _maxValue - _minValue;
            spanValue = Math.Max(_minSpan, PreViewSpan * factor);
            if (!double.IsInfinity(maxSpan))
            {
                spanValue = Math.Min(spanValue, maxSpan);
            }

            startValue = _anchorValue - _anchorRatio * spanValue;
            if (!_forceKeepAnchor)
            {
                startValue = Math.Max(_minValue, Math.Min(startValue, _maxValue - spanValue));
            }
            return true;
        }

        /// <summary>
        /// Turns a time difference, measured against the whole range, into a change of the span on
        /// a logarithmic scale from minSpan to maxSpan, so that each drag step zooms by the same
        /// ratio.
        /// </summary>
        public static double CalcLogViewportSizeDiff(double preViewSpan, double diffTime, double rangeSpan, double minSpan, double maxSpan)
        {
            if (preViewSpan <= 0 || rangeSpan <= 0 || minSpan <= 0 || maxSpan <= minSpan)
            {
                return diffTime;
            }

            double logSpan = Math.Log(preViewSpan) + diffTime / rangeSpan * (Math.Log(maxSpan) - Math.Log(minSpan));
            return Math.Exp(logSpan) - preViewSpan;
        }
    }
}
