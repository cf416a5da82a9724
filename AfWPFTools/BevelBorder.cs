using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF {
    /// <summary>
    /// A border that can be displayed with a bevel style, in other wards, a border that could
    /// be different for left, top, right and bottom of the Border.
    /// </summary>
    /// <remarks>
    /// You should use this element together with BevelBorderHelper class. The helper class is used
    /// to set brushes for this elements. Please see BevelBorderHelper class for more info
    /// 
    /// This class was derived from MSDN DataTips.V2PartI
    /// </remarks>
    public class BevelBorder : Border {
        #region Fields

        /// <summary>
        /// Dependency property for LeftBorderBrush
        /// </summary>
        public static readonly DependencyProperty LeftBorderBrushProperty =
                DependencyProperty.Register("LeftBorderBrush", typeof(Brush), typeof(BevelBorder), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnLeftBorderBrushChanged));
        /// <summary>
        /// Dependency property for TopBorderBrush
        /// </summary>
        public static readonly DependencyProperty TopBorderBrushProperty =
                DependencyProperty.Register("TopBorderBrush", typeof(Brush), typeof(BevelBorder), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnTopBorderBrushChanged));
        /// <summary>
        /// Dependency property for RightBorderBrush
        /// </summary>
        public static readonly DependencyProperty RightBorderBrushProperty =
                DependencyProperty.Register("RightBorderBrush", typeof(Brush), typeof(BevelBorder), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnRightBorderBrushChanged));
        /// <summary>
        /// Dependency property for BottomBorderBrush
        /// </summary>
        public static readonly DependencyProperty BottomBorderBrushProperty =
                DependencyProperty.Register("BottomBorderBrush", typeof(Brush), typeof(BevelBorder), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnBottomBorderBrushChanged));

        /// <summary>
        /// BorderBrush used by Left
        /// </summary>
        private Pen _leftPenCache = null;
        /// <summary>
        /// BorderBrush used by Top
        /// </summary>
        private Pen _topPenCache = null;
        /// <summary>
        /// BorderBrush used by Right
        /// </summary>
        private Pen _rightPenCache = null;
        /// <summary>
        /// BorderBrush used by Bottom
        /// </summary>
        private Pen _bottomPenCache = null;

        #endregion

        #region Instance Properties

        /// <summary>
        /// LeftBorderBrush property -- the brush used to draw the left component of the rectangle.
        /// If left component of the rectangle is not drawn, then this property does not have any effect
        /// </summary>
        public Brush LeftBorderBrush {
            get { return (Brush)GetValue(LeftBorderBrushProperty); }
            set { SetValue(LeftBorderBrushProperty, value); }
        }

        /// <summary>
        /// AffectsRender schedules the redraw; this only drops the pen so OnRender rebuilds it with
        /// the new brush.
        /// </summary>
        private static void OnLeftBorderBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            (d as BevelBorder).ClearLeftPenCache();
        }

        /// <summary>
        /// TopBorderBrush property -- the brush used to draw the top component of the rectangle.
        /// If top component of the rectangle is not drawn, then this property does not have any effect
        /// </summary>
        public Brush TopBorderBrush {
            get { return (Brush)GetValue(TopBorderBrushProperty); }
            set { SetValue(TopBorderBrushProperty, value); }
        }

        private static void OnTopBorderBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            (d as BevelBorder).ClearTopPenCache();
        }

        /// <summary>
        /// RightBorderBrush property -- the brush used to draw the right component of the rectangle.
        /// If right component of the rectangle is not drawn, then this property does not have any effect
        /// </summary>
        public Brush RightBorderBrush {
            get { return (Brush)GetValue(RightBorderBrushProperty); }
            set { SetValue(RightBorderBrushProperty, value); }
        }

        private static void OnRightBorderBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            (d as BevelBorder).ClearRightPenCache();
        }

        /// <summary>
        /// BottomBorderBrush property -- the brush used to draw the bottom component of the rectangle.
        /// If bottom component of the rectangle is not drawn, then this property does not have any effect
        /// </summary>
        public Brush BottomBorderBrush {
            get { return (Brush)GetValue(BottomBorderBrushProperty); }
            set { SetValue(BottomBorderBrushProperty, value); }
        }
        
        private static void OnBottomBorderBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            (d as BevelBorder).ClearBottomPenCache();
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// Clears the cache for leftPen.
        /// </summary>
        private void ClearLeftPenCache() {
            _leftPenCache = null;
        }

        /// <summary>
        /// Clears the cache for topPen.
        /// </summary>
        private void ClearTopPenCache() {
            _topPenCache = null;
        }

        /// <summary>
        /// Clears the cache for rightPen.
        /// </summary>
        private void ClearRightPenCache() {
            _rightPenCache = null;
        }

        /// <summary>
        /// Clears the cache for bottomPen.
        /// </summary>
        private void ClearBottomPenCache() {
            _bottomPenCache = null;
        }

        /// <summary>
        /// Renders the base border, then draws each side with its own brush.
        /// </summary>
        protected override void OnRender(DrawingContext dc) {
            // Base rendering runs first so these side lines are painted over whatever Border
            // itself drew.
            base.OnRender(dc);
            Thickness borderThickness = this.BorderThickness;

            //
            // Draw our border. First, ensure our Pen cache is up-to-date, then draw the
            // border. We use DrawLine to avoid the AA "smudge" we would get if we used DrawRectangle.
            //

            //
            // Left Border
            //
            if (_leftPenCache == null && this.LeftBorderBrush != null) {
                // A pen is built only once per brush; the brush callbacks null the cache so the
                // next render rebuilds it. A thickness change alone does not clear it, so the
                // cached pen keeps its old thickness until the brush changes.
                _leftPenCache = new Pen();
                _leftPenCache.Brush = this.LeftBorderBrush;
                _leftPenCache.Thickness = borderThickness.Left;

                // A pen can be frozen only when everything it holds is frozen, so it is frozen
                // only when the brush already is.
                if (this.LeftBorderBrush.IsFrozen) {
                    _leftPenCache.Freeze();
                }
            }

            // The stroke is centred on its line, so offsetting by half the thickness keeps a 4px
            // left stroke at x = 2, fully inside the element instead of half clipped outside it.
            if (_leftPenCache != null && DoubleUtil.GreaterThan(borderThickness.Left, 0.0)) {
                double halfOfPenThick = _leftPenCache.Thickness * 0.5;
                dc.DrawLine(_leftPenCache, new Point(halfOfPenThick, 0), new Point(halfOfPenThick, RenderSize.Height));
            }

            //
            // Right Border
            //
            if (DoubleUtil.GreaterThan(borderThickness.Right, 0.0) && _rightPenCache == null && this.RightBorderBrush != null) {
                _rightPenCache = new Pen();
                _rightPenCache.Brush = this.RightBorderBrush;
                _rightPenCache.Thickness = borderThickness.Right;

                if (this.RightBorderBrush.IsFrozen) {
                    _rightPenCache.Freeze();
                }
            }

            if (_rightPenCache != null && DoubleUtil.GreaterThan(borderThickness.Right, 0.0)) {
                double halfOfPenThick = _rightPenCache.Thickness * 0.5;
                // Mirrors the left side: with Width 100 and thickness 4 the line runs at x = 98.
                dc.DrawLine(_rightPenCache, new Point(RenderSize.Width - halfOfPenThick, 0), new Point(RenderSize.Width - halfOfPenThick, RenderSize.Height));
            }
            //
            // Top Border
            //
            if (DoubleUtil.GreaterThan(borderThickness.Top, 0.0)) {

                if (_topPenCache == null && this.TopBorderBrush != null) {
                    _topPenCache = new Pen();
                    _topPenCache.Brush = this.TopBorderBrush;
                    _topPenCache.Thickness = borderThickness.Top;

                    if (this.TopBorderBrush.IsFrozen) {
                        _topPenCache.Freeze();
                    }
                }

                if (_topPenCache != null && DoubleUtil.GreaterThan(borderThickness.Top, 0.0)) {
                    double halfOfPenThick = _topPenCache.Thickness * 0.5;
                    // Top and bottom lines span the full width, so they are drawn over the ends of
                    // the left and right lines at the corners.
                    dc.DrawLine(_topPenCache, new Point(0, halfOfPenThick), new Point(RenderSize.Width, halfOfPenThick));
                }
            }

            //
            // Bottom Border
            //
            if (DoubleUtil.GreaterThan(borderThickness.Bottom, 0.0)) {

                if (_bottomPenCache == null && this.BottomBorderBrush != null) {
                    _bottomPenCache = new Pen();
                    _bottomPenCache.Brush = this.BottomBorderBrush;
                    _bottomPenCache.Thickness = borderThickness.Bottom;

                    if (this.BottomBorderBrush.IsFrozen) {
                        _bottomPenCache.Freeze();
                    }
                }

                if (_bottomPenCache != null && DoubleUtil.GreaterThan(borderThickness.Bottom, 0.0)) {
                    double halfOfPenThick = _bottomPenCache.Thickness * 0.5;
                    dc.DrawLine(_bottomPenCache, new Point(0, RenderSize.Height - halfOfPenThick), new Point(RenderSize.Width, RenderSize.Height - halfOfPenThick));
                }
            }
        }

        #endregion
    }
}
