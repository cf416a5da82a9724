/*
 * Builds bindable WPF geometries for a pan-and-zoom path. KeysGeo holds small circles at each
 * keyframe's screen point, and CurveGeo holds polylines of interpolated positions between
 * consecutive keyframes. Init must be called first: it stores the parent PanAndZoomModel and
 * subscribes to its calculator's PropertyChanged. After that, each change, once the calculator is
 * initialized, rebuilds both geometries from the parent's current formatter property. SetProperty
 * reads zoom from parameter 0 and X and Y from parameters 1 and 2. It maps each triple to a screen
 * point through CalcPoint and raises PropertyChanged for KeysGeo and then CurveGeo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.TaltaNia;

namespace MediaEditor
{
    public class PanAndZoomPathModel : INotifyPropertyChanged
    {
        private PanAndZoomModel _parentModel;
        private Brush _ActiveBrush = Brushes.White;
        
        /// <summary>
        /// This is the radius of each keyframe circle, so 3.0 draws dots 6 units across.
        /// </summary>
        private readonly double KEYFRAME_RADIUS = 3.0;
        private Geometry _keysgeo;
        private Geometry _curvegeo;

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        
        private void OnPropertyChanged(String propname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propname));
            }
        }
        #endregion

        public void Init(PanAndZoomModel parentModel, Brush activebrush)
        {
            _parentModel = parentModel;
            _parentModel.M_PanZoomModel.PnZCal.PropertyChanged += new PropertyChangedEventHandler(OnPnZChanged);
            _ActiveBrush = activebrush;
        }
        
        /// <summary>
        /// Get or set the active brush.
        /// </summary>
        public Brush ActiveBrush
        {
            get { return _ActiveBrush; }
            set { _ActiveBrush = value; }
        }

        private void OnPnZChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes that arrive before the calculator is initialized are ignored, since
            // CalcPoint reads its ZoomFactor and ContentRect.
            if (_parentModel.M_PanZoomModel.PnZCal.IsInitialized)
            {
                SetProperty(_parentModel.CurrentFormatterProperty);
            }
        }

        /// <summary>
        /// The result is the centre of the calculator's ContentRect, moved by the parent's shift
        /// vector scaled by ZoomFactor, with X subtracted and Y added. For example, ContentRect
        /// (0,0,200,100), shift (10,5) and factor 2 give centre (100,50) offset by (-20,10), which
        /// is (80,60).
        /// </summary>
        private Point CalcPoint(double zoom, double X, double Y)
        {
            PanAndZoomCalculator cal = _parentModel.M_PanZoomModel.PnZCal as PanAndZoomCalculator;
            Size zoomSize = _parentModel.ZoomToSize(zoom);
            zoomSize.Width *= cal.ZoomFactor;
            zoomSize.Height *= cal.ZoomFactor;
            Vector shiftvec = _parentModel.XYToShift(X, Y);
            shiftvec *= cal.ZoomFactor;
            Point orgpos = new Point(cal.ContentRect.Left + cal.ContentRect.Width / 2, cal.ContentRect.Top + cal.ContentRect.Height / 2);
            orgpos.Offset(-shiftvec.X, shiftvec.Y);

            return orgpos;
            
        }
        public void SetProperty(IOperatorProperty prop)
        {
            // With no property, or with keyframes mode 0, nothing is rebuilt and the previous
            // geometries stay in place.
            if (prop == null || _parentModel.IsKeyframesMode == 0)
            {
                return;
            }

            List<Point> pts = new List<Point>();
            /*
             * create pathgeometry of points
             */
            double zoom, X, Y;
            // The first point uses keyframe 0 of all three parameters. Later X and Y values come
            // from the anchor points of keyframe 0 of parameters 1 and 2, while zoom keeps
            // stepping through parameter 0's keyframes.
            zoom = ((TypedParameterValue<double>)(prop.Parameters[0].Keyframes[0].key.Value)).Value;
            X = ((TypedParameterValue<double>)(prop.Parameters[1].Keyframes[0].key.Value)).Value;
            Y = ((TypedParameterValue<double>)(prop.Parameters[2].Keyframes[0].key.Value)).Value;
            pts.Add(CalcPoint(zoom, X, Y));
            ParameterPoint[] clippoints = prop.Parameters[1].Keyframes[0].AnchorPoints;
            int idx = 1;
            if (clippoints != null)
            {

                for (int i = 0; i < clippoints.Length; i++)
                {
                    // An anchor is used only while parameter 0 has an unused keyframe, so zooms
                    // and anchors pair in order and extra anchors are dropped.
                    if (idx < prop.Parameters[0].Keyframes.Count)
                    {
                        zoom = ((TypedParameterValue<double>)(prop.Parameters[0].Keyframes[idx].key.Value)).Value;
                        ++idx;
                        X = ((TypedParameterValue<double>)(prop.Parameters[1].Keyframes[0].AnchorPoints[i].Value)).Value;
                        Y = ((TypedParameterValue<double>)(prop.Parameters[2].Keyframes[0].AnchorPoints[i].Value)).Value;
                        pts.Add(CalcPoint(zoom, X, Y));
                    }
                }
            }
            // The last point pairs the next unused zoom with keyframe 1 of X and Y. For example, 3
            // zoom keyframes and 1 anchor give points from zoom 0, from zoom 1 with anchor 0, and
            // from zoom 2 with X/Y keyframe 1.
            if (idx < prop.Parameters[0].Keyframes.Count)
            {
                zoom = ((TypedParameterValue<double>)(prop.Parameters[0].Keyframes[idx].key.Value)).Value;
                X = ((TypedParameterValue<double>)(prop.Parameters[1].Keyframes[1].key.Value)).Value;
                Y = ((TypedParameterValue<double>)(prop.Parameters[2].Keyframes[1].key.Value)).Value;
                pts.Add(CalcPoint(zoom, X, Y));
            }
            PathGeometry geo = new PathGeometry();
            foreach (Point p in pts)
            {
                geo.AddGeometry(new EllipseGeometry(p, KEYFRAME_RADIUS, KEYFRAME_RADIUS));
            }
            _keysgeo = geo;
            OnPropertyChanged("KeysGeo");
           

            /*
             * Create pathgeometry of curve
             */
            geo = new PathGeometry();
            {
                // Each segment spans the times of neighbouring zoom keyframes. Its sample count is
                // the whole-unit screen distance between its points, so points 50.7 apart get 50
                // samples spaced (time2 - time)/50 apart.
                MTime time = prop.Parameters[0].Keyframes[0].key.Time;

                for (int i = 0; i < pts.Count - 1; i++)
                {
                    MTime time2 = prop.Parameters[0].Keyframes[i + 1].key.Time;
                    
                    Vector v = new Vector(pts[i + 1].X - pts[i].X, pts[i+1].Y - pts[i].Y);
                    int interval = (int)v.Length;
                    // Points less than one unit apart give no samples and no figure, but time
                    // still advances below.
                    if (interval != 0)
                    {
                        double[] zooms = prop.Parameters[0].InterpolatedValues(time, (time2 - time) / interval, interval);
                        double[] xs = new double[interval];
                        double[] ys = new double[interval];
                        // A segment is drawn only when both the zoom interpolation and
                        // InterpolatePositions succeed; otherwise it is skipped.
                        if (zooms != null)
                        {
                            if (prop.InterpolatePositions(prop.Parameters[1].ID,
                                prop.Parameters[2].ID, time
                                , (time2 - time) / interval, interval, xs, ys))
                            {
                                Point[] curve = new Point[interval];
                                for (int j = 0; j < interval; j++)
                                {
                                    curve[j] = CalcPoint(zooms[j], xs[j], ys[j]);
                                }
                                PathFigure figure = new PathFigure();
                                figure.StartPoint = curve[0];
                                figure.IsClosed = false;
                                // Each segment becomes its own open polyline figure, and its first
                                // sample is also the start point.
                                PolyLineSegment segment = new PolyLineSegment(curve, true);
                                figure.Segments.Add(segment);
                                geo.Figures.Add(figure);
                            }
                        }
                    }
                    time = time2;
                }
            }
            _curvegeo = geo;
            OnPropertyChanged("CurveGeo");
        }

        /// <summary>
        /// Get geometry of keyframe points
        /// </summary>
        public Geometry KeysGeo
        {
            get { return _keysgeo; }
        }
        /// <summary>
        /// Get geometry curve
        /// </summary>
        public Geometry CurveGeo
        {
            get { return _curvegeo; }
        }
    }
}
