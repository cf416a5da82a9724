/*
 * Computes where a content image of OriginalContentSize is drawn on a canvas of CanvasSize for a
 * given zoom mode, zoom factor and pan, and which part of the source image is then visible. Every
 * setter that changes an input calls calcprops, which recomputes the fit factor, the on-canvas
 * ContentRect and the visible source rectangle, raising PropertyChanged for each value that
 * changed. Nothing is computed until both sizes are set. Fit mode keeps FitMargin free around the
 * content and forces the fit factor and zero pan, while Pan and ZoomAroundPoint switch to Free
 * mode. Mode changes and zooms store the previous mode, factor, pan and zoom centre so that
 * PopState can return to them.
 */
using System;
using System.Linq;
using System.Text;

using System.Windows;
using System.Windows.Data;
using System.ComponentModel;

using Braveren.AppFramework;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.Util
{ 
    public class PanAndZoomCalculator : IPanZoomCalculator, INotifyPropertyChanged, IPublicInterface
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propname));
            }
        }

        private Size _CanvasSize = Size.Empty;
        public Size CanvasSize
        {
            get { return _CanvasSize; }
            set
            {
                // Assigning an equal size does nothing, so layout passes that repeat the same size
                // do not trigger recalculation or events.
                if (value.Equals(_CanvasSize) == false)
                {
                    _CanvasSize = value;
                    OnPropertyChanged("CanvasSize");
                    calcprops();
                }
            }
        }

        private Size _OriginalContentSize = Size.Empty;
        public Size OriginalContentSize
        {
            get { return _OriginalContentSize; }
            set 
            {
                if (value.Equals(_OriginalContentSize) == false)
                {
                    _OriginalContentSize = value;
                    calcprops();
                    OnPropertyChanged("OriginalContentSize");
                }
            }
        }

        private ZoomModes _ZoomMode = ZoomModes.Fit;
        public ZoomModes ZoomMode
        {
            get { return _ZoomMode; }
            set
            {
                // The current mode, factor and pan are saved as the "last" state before switching,
                // which is what PopState later restores.
                if (_ZoomMode != value)
                {
                    // if zoom mode was changed remember the last one
                    _LastPan = _Pan;
                    _LastZoomFactor = _ZoomFactor;
                    _LastZoomMode = _ZoomMode;
                    
                    if (_ZoomMode == ZoomModes.Fit)
                    {
                        // Leaving Fit adds (Left - Right) / 2 to the pan, because Fit places the
                        // content centred in the margin-reduced area and shifted by Left, i.e. (L
                        // - R) / 2 off the canvas centre; the shift keeps it in the same place.
                        // With the default 260/260 margins the shift is 0.
                        _Pan.X += _FitMargin.Left - (_FitMargin.Left + _FitMargin.Right) / 2.0;
                        _Pan.Y += _FitMargin.Top - (_FitMargin.Top + _FitMargin.Bottom) / 2.0;
                    }

                    _ZoomMode = value;
                    calcprops();
                    OnPropertyChanged("ZoomMode");
                    OnPropertyChanged("FreeZoomIs1");

                    if( _ZoomMode != ZoomModes.Free )
                    {
                        // when zoo. mode becomes non-free, init Zoom.center with valid value
                        Size zoomedContentSize = ZoomedContentSize();
                        // On entering a non-free mode the zoom centre is reset to the middle of
                        // the zoomed content, e.g. 960x540 for 1920x1080 content at factor 1.
                        if (!zoomedContentSize.IsEmpty)
                        {
                            _ZoomCenter = new Point(ZoomedContentSize().Width / 2.0, ZoomedContentSize().Height / 2.0);
                        }
                    }
                }
            }
        }

        private double _ZoomFactor = 1.0;
        public double ZoomFactor
        {
            get { return _ZoomFactor; }
            set 
            {
                // While the centre is still (0, 0) the middle of the zoomed content is used;
                // otherwise the canvas centre is taken relative to the content rect's top-left
                // corner, e.g. a canvas of 1000x500 with the content at (-200, -100) gives (700,
                // 350).
                if (_ZoomCenter.X == 0.0 && _ZoomCenter.Y == 0.0)
                {
                    Size zoomedContentSize = ZoomedContentSize();
                    _ZoomCenter = new Point(zoomedContentSize.Width / 2.0, zoomedContentSize.Height / 2.0);
                }
                else
                {
                    _ZoomCenter = new Point(_CanvasSize.Width / 2.0 - _ContentRect.X, _CanvasSize.Height / 2.0 - _ContentRect.Y);
                }
                ZoomAroundPoint(value, _ZoomCenter);
            }
        }

        public double MaxZoomFactor
        {
            get { return 5.0; }
        }

        private double _MinZoomFactor = 1.0;
        public double MinZoomFactor
        {
            get { return _MinZoomFactor; }
        }

        public bool FreeZoomIs1
        {
            // True only in Free mode at exactly 100 %, which is why every change of mode or factor
            // raises it again.
            get { return (_ZoomMode == ZoomModes.Free && _ZoomFactor == 1.0); }
        }

        private double _FitZoomFactor = 1.0;
        public double FitZoomFactor
        {
            get {return _FitZoomFactor; }
        }

        /// <summary>
        /// The default keeps 260 units free on the left and right in Fit mode; these margins shrink
        /// the area used to compute FitZoomFactor.
        /// </summary>
        private Thickness _FitMargin = new Thickness(260, 0, 260, 0);
        public Thickness FitMargin
        {
            get { return _FitMargin; }
            set 
            {
                if (_FitMargin != value)
                {
                    _FitMargin = value;
                    OnPropertyChanged("FitMargin");
                    // Only Fit mode places content inside the margins, so other modes skip the
                    // recalculation; FitZoomFactor then catches up on the next calcprops call.
                    if (_ZoomMode == ZoomModes.Fit) 
                    { 
                        calcprops(); 
                    }
                }
            }
        }

        private Vector _Pan = new Vector(0, 0);
        public Vector Pan
        {
            get { return _Pan; }
            set 
            {
                if (_Pan != value)
                {
                    // remember last pan
                    _LastPan = _Pan;
                    _Pan = value;
                    // Setting a pan always switches to Free mode, and calcprops may then rewrite
                    // _Pan if the clamp in CalcContentRect has to move the content.
                    ZoomMode = ZoomModes.Free;
                    OnPropertyChanged("Pan");
                    calcprops();
                }
            }
        }

        /// <summary>
        /// The number of units of content that CalcContentRect keeps inside each canvas edge, or
        /// the whole content when it is smaller than this.
        /// </summary>
        public double MaxPan = 150;         // max pan distance

        private Rect _ContentRect = new Rect(0, 0, 0, 0);
        public Rect ContentRect
        {
            get { return _ContentRect; }
        }

        private Rect _DisplayedContentRect = new Rect(0, 0, 0, 0);
        public Rect DisplayedContentRect
        {
            get { return _DisplayedContentRect; }
        }

        /// <summary>
        /// restore last stored state
        /// </summary>
        public void PopState()
        {
            // if zoom mode is not free, use ZoomMode setter to check for Fit{Width|Height}Factor 
            // and to keep ZoolFactor property consitent
            if (_LastZoomMode != ZoomModes.Free)
            {
                // A non-free state is restored through the ZoomMode setter, which recalculates the
                // fit factor; that setter also stores the state being left, so two calls in a row
                // switch back and forth when the modes differ.
                ZoomMode = _LastZoomMode;
                return;
            }

            // A Free state is restored by writing the fields directly, so the saved "last" state
            // stays unchanged.
            _ZoomMode = _LastZoomMode;
            _ZoomFactor = _LastZoomFactor;
            _Pan = _LastPan;
            _ZoomCenter = _LastZoomCenter;

            calcprops();

            OnPropertyChanged("ZoomMode");
            OnPropertyChanged("ZoomFactor");
            OnPropertyChanged("FreeZoomIs1");
            OnPropertyChanged("Pan");
        }

        private Rect CalcContentRect(double zoomfactor)
        {
            Rect r = CenteredZoomedContentRect();

            bool bPanChanged = false;

            // Clamping example: canvas width 1000 and content 400 wide give a centred left of 300;
            // with Pan.X = -650 the rect spans -350..50, and because 50 < 150 it is moved right by
            // 100 to -250..150, so 150 units stay visible.
            r.Offset(_Pan);
            if ((0 + MaxPan) > r.Right)
            {
                if (0 > r.Left)
                {
                    r.Offset(0 + MaxPan - r.Right, 0);
                }
                else
                {
                    // Content that is narrower than MaxPan and lies fully inside the canvas is
                    // pinned to the left edge instead.
                    r.Offset(0 - r.Left, 0);
                }
                bPanChanged = true;
            }
            if ((0 + MaxPan) > r.Bottom)
            {
                if (0 > r.Top)
                {
                    r.Offset(0, 0 + MaxPan - r.Bottom);
                }
                else
                {
                    r.Offset(0, 0 - r.Top);
                }
                bPanChanged = true;
            }

            Size c = AvailableCanvasSize();

            // Mirror of the left and top rule: if the rect starts within MaxPan of the right edge,
            // it is moved so that its left sits at width - MaxPan, or, when it is narrower, so
            // that its right sits on the edge.
            if (c.Width - MaxPan < r.Left)
            {
                if (c.Width < r.Right)
                {
                    r.Offset(c.Width - MaxPan - r.Left, 0);
                }
                else
                {
                    r.Offset(c.Width - r.Right, 0);
                }
                bPanChanged = true;
            }

            if (c.Height - MaxPan < r.Top)
            {
                if (c.Height < r.Bottom)
                {
                    r.Offset(0, c.Height - MaxPan - r.Top);
                }
                else
                {
                    r.Offset(0, c.Height - r.Bottom);
                }
                bPanChanged = true;
            }

            if (_ZoomMode == ZoomModes.Fit)
            {
                // The available size used above excluded the margins, so in Fit mode the rect is
                // shifted into the margin-reduced area.
                r.Offset(_FitMargin.Left, _FitMargin.Top);
            }

            PixelAlign(ref r);

            if (bPanChanged)
            {
                // pan was changed
                Rect r2 = CenteredZoomedContentRect();
                // When a clamp moved the rect, the pan is rewritten as its offset from the centred
                // rect, so later pans start from the clamped position.
                _Pan.X = r.Left - r2.Left;
                _Pan.Y = r.Top - r2.Top;
            }
            return r;
        }

        /// <summary>
        /// The displayed rectangle is the part of the content rect that overlaps the full canvas
        /// (margins ignored), moved into content coordinates and then divided by the zoom, giving
        /// source-image pixels. Example: zoom 2, content at (-200, -100) with size 2000x1000,
        /// canvas 1000x500 → overlap (200, 100, 1000, 500) → (100, 50, 500, 250).
        /// </summary>
        private Rect CalcDisplayedContentRect(double zoomfactor, Rect contentrect)
        {
            // construct source clipping rectangle (canvas)
            Rect r = new Rect(AvailableCanvasSize(false));
            // Uses the _ContentRect field, which calcprops has already set to contentrect before
            // this call.
            r.Offset(-_ContentRect.X, -_ContentRect.Y);

            // get visible content 
            Rect r2 = contentrect;
            r2.Offset(-_ContentRect.X, -_ContentRect.Y);
            r2 = Rect.Intersect(r2, r);
            // No overlap, or a zero zoom that cannot be inverted, yields an all-zero rect instead
            // of an empty Rect.
            if (zoomfactor == 0 || r2.IsEmpty)
            {
                return new Rect(0, 0, 0, 0);
            }
 
            // transform into original image coordinates & return
            r2.Scale(1.0/zoomfactor, 1.0/zoomfactor);
            return r2;
        }

        private void calcprops()
        {
            if (IsInitialized == false)
            {
                return;
            }

            // Example: canvas 1440x600 with margins 260/260 leaves 920x600; for 1920x1080 content
            // the width gives 0.479 and the height 0.556, so the fit factor is 0.479 and
            // MinZoomFactor is 0.479. For 100x100 content the ratios are 9.2 and 6, so the fit
            // factor is capped at 5 and MinZoomFactor is 1.
            Size availableCanvasSize = AvailableCanvasSize(true); // for FitZoomFactor use the FitMargins
            double fitZoomFactorWidth = 0.0;
            double fitZoomFactorHeight = 0.0;

            // calculate possible zoom factors
            if (_OriginalContentSize.Width > 0)
            {
                fitZoomFactorWidth = availableCanvasSize.Width / _OriginalContentSize.Width;
            }

            if (_OriginalContentSize.Height > 0)
            {
                fitZoomFactorHeight = availableCanvasSize.Height / _OriginalContentSize.Height;
            }

            if (_FitZoomFactor != Math.Min(MaxZoomFactor, Math.Min(fitZoomFactorWidth, fitZoomFactorHeight)))
            {
                _FitZoomFactor = Math.Min(MaxZoomFactor, Math.Min(fitZoomFactorWidth, fitZoomFactorHeight));
                _MinZoomFactor = Math.Min(1, _FitZoomFactor);
                OnPropertyChanged("FitZoomFactor");
                OnPropertyChanged("MinZoomFactor");
            }

            // special handling for Fit mode
            double prevZoomFactor = _ZoomFactor;
            // Fit mode always overrides the factor and resets the pan, so whatever values were set
            // before are replaced here.
            if (_ZoomMode == ZoomModes.Fit)
            {
                _ZoomFactor = FitZoomFactor;
                _Pan = new Vector(0, 0);
            }

            Rect tmpContentRect = _ContentRect;
            // ContentRect must be computed before DisplayedContentRect, which reads the
            // _ContentRect field.
            _ContentRect = CalcContentRect(_ZoomFactor);

            Rect tmpDisplayedContentRect = _DisplayedContentRect;
            _DisplayedContentRect = CalcDisplayedContentRect(_ZoomFactor, _ContentRect);

            if (prevZoomFactor != _ZoomFactor)
            {
                OnPropertyChanged("ZoomFactor");
                OnPropertyChanged("FreeZoomIs1");
            }

            if (tmpContentRect != _ContentRect)
            {
                OnPropertyChanged("ContentRect");
            }

            if (tmpDisplayedContentRect != _DisplayedContentRect)
            {
                OnPropertyChanged("DisplayedContentRect");
            }
        }

        private void PixelAlign(ref Rect r)
        {
            // Casting truncates toward zero, e.g. 41.25 becomes 41 and -10.7 becomes -10, so edges
            // land on whole units.
            r.X = (int) r.X;
            r.Y = (int) r.Y;
            r.Width = (int) r.Width;
            r.Height = (int) r.Height;
        }

        public Size ZoomedContentSize()
        {
            if (_OriginalContentSize.IsEmpty)
            {
                return Size.Empty;
            }
            return new Size(_OriginalContentSize.Width * _ZoomFactor, _OriginalContentSize.Height * _ZoomFactor);
        }

        public Size AvailableCanvasSize(Boolean bUseFitMargins)
        {
            // Margins are subtracted only on request and clamped at 0, e.g. a 400 wide canvas with
            // 260/260 margins leaves 0.
            if(_CanvasSize.IsEmpty || bUseFitMargins == false)
            {
                return _CanvasSize;
            }

            double w = Math.Max(0.0f, _CanvasSize.Width - _FitMargin.Left - _FitMargin.Right);
            double h = Math.Max(0.0f, _CanvasSize.Height - _FitMargin.Top - _FitMargin.Bottom);
            return new Size(w, h);
        }

        public Size AvailableCanvasSize()
        {
            return AvailableCanvasSize(_ZoomMode == ZoomModes.Fit);
        }

        public Rect CenteredZoomedContentRect()
        {
            if (IsInitialized == false)
            {
                return new Rect(0, 0, 0, 0);
            }

            Rect r = new Rect(ZoomedContentSize());
            Size c = AvailableCanvasSize();

            // Centres the zoomed content in the available area, e.g. 920x517.5 content in 920x600
            // gives (0, 41.25), which is aligned to (0, 41, 920, 517).
            r.X = (c.Width - r.Width) / 2.0;
            r.Y = (c.Height - r.Height) / 2.0;

            PixelAlign(ref r);

            return r;
        }

        public bool IsInitialized
        {
            get
            {
                return !_OriginalContentSize.IsEmpty && !_CanvasSize.IsEmpty;
            }
        }

        // zooms around point p (relative to upper left corner of the CANVAS)
        public void ZoomAroundPoint(double NewZoomFactor, Point p)
        {
            // The factor is clamped to MinZoomFactor..5 first; an unchanged factor, a zero current
            // factor or missing sizes end the call without side effects.
            NewZoomFactor = Math.Max(MinZoomFactor, NewZoomFactor);
            NewZoomFactor = Math.Min(MaxZoomFactor, NewZoomFactor);

            if(IsInitialized == false || _ZoomFactor == 0 || _ZoomFactor == NewZoomFactor)
            {
                return;
            }

            // Switching to Free here also saves the state before the zoom for PopState.
            ZoomMode = ZoomModes.Free;

            // A zoom that crosses 100 % stops at exactly 1, e.g. going from 0.8 to 1.2 gives 1, so
            // stepping through 100 % always passes through it.
            if ((_ZoomFactor < 1 && NewZoomFactor > 1) || (_ZoomFactor > 1 && NewZoomFactor < 1))
            {
                NewZoomFactor = 1;
            }

            Size zoomed = ZoomedContentSize();
            Size newsize = new Size(_OriginalContentSize.Width * NewZoomFactor, _OriginalContentSize.Height * NewZoomFactor);
            // The pan is shifted so that the content point at offset p from the content's top-left
            // stays in the same screen place. Example: 1000x500 content zoomed from 1 to 2 with p
            // = (100, 50) gives zp.X = 200 - 500 = -300 and a pan change of +400, so content point
            // 200 lands where 100 was.
            Point zp = new Point((p.X * NewZoomFactor / _ZoomFactor - (newsize.Width - zoomed.Width) / 2.0), 
                                (p.Y * NewZoomFactor / _ZoomFactor - (newsize.Height - zoomed.Height) / 2.0 ));
            Vector newpan = new Vector(Pan.X - (zp.X - p.X), Pan.Y - (zp.Y - p.Y));

            if (newpan != _Pan)
            {
                _LastPan = _Pan;
                _Pan = newpan;
                OnPropertyChanged("Pan");
            }

            if (_ZoomFactor != NewZoomFactor)
            {
                zp = new Point(p.X * NewZoomFactor / _ZoomFactor, p.Y * NewZoomFactor / _ZoomFactor);
                _LastZoomCenter = _ZoomCenter;
                _ZoomCenter = zp;
                _LastZoomFactor = _ZoomFactor;
                _ZoomFactor = NewZoomFactor;
                OnPropertyChanged("ZoomFactor");
                OnPropertyChanged("FreeZoomIs1");

                // calcprops runs once both pan and factor hold their new values, so the rects are
                // computed from a consistent state.
                calcprops();
            }
        }


        private ZoomModes _LastZoomMode = ZoomModes.Fit;
        private double _LastZoomFactor = 1.0;
        private Vector _LastPan = new Vector(0, 0);
        private Point _ZoomCenter = new Point(0, 0);
        private Point _LastZoomCenter = new Point(0, 0);

        #region IPublicInterface Members

        public string Description
        {
            get { return "Pan and Zoom Calculator"; }
        }

        #endregion
    }
    
    [ValueConversion(typeof(double), typeof(string))]
    public class ZoomDoubleToPercentStringConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Only a boxed double is accepted; anything else, including a boxed int, gives UnsetValue
        /// so the binding falls back.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value == null || value.GetType() != typeof(double))
            {
                return DependencyProperty.UnsetValue;
            }

            // The factor is turned into a whole percentage by truncation, e.g. 0.479 becomes 47,
            // and inserted into a translated format string.
            return String.Format(AppFramework.WPF.StringTranslator.GetString("Braveren.NGStudio.EditorComponents.Util.PanZoomSlider.PercentString"), (int)((double)value * 100));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way converter: converting back always gives UnsetValue.
            return DependencyProperty.UnsetValue;
        }
    }
}
