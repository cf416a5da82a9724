/*
 * Overlays the straighten operator. It temporarily replaces the image rectangle's fill with an
 * ImageBrush of a preview image, then rotates, centers and zooms that brush so the user sees the
 * image at the operator's current angle. SetModel must precede Init, which records the cropped
 * frame's corners in source space, the tilt of its top edge and any angle an earlier straighten
 * already set, and then builds the brush. Every arrange pass and every Angle change run
 * ApplyStraighten, and arrange also rebuilds a dotted grid bitmap that OnRender draws, or drops it
 * in ruler mode. Grid-mode drags feed SetStartPosition and CalculateAngle, double-click calls
 * Reset, and Close restores the original fill and clip.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    public class StraightenFrame : System.Windows.Controls.UserControl, IImageOperatorOvelayControl
    {
        /// <summary>
        /// These three are static, so ruler position and grid mode are shared by all instances and
        /// persist from one frame to the next. The ruler center is stored as fractions of the
        /// control size.
        /// </summary>
        private static Point _ptRulersCenter = new Point(.5, .5);
        private static int _iRulerHitSize = 20;
        private static StraightenFrameGridMode _GridMode = StraightenFrameGridMode.StraightenFrameGrid;
        /// <summary>
        /// The area, in control coordinates, where the grid bitmap is drawn. It stays Empty until
        /// the first grid is built.
        /// </summary>
        private Rect rControl = Rect.Empty;

        private Grid _MainGrid;//Framework for all other stuff
        private Path _protractor;
        private Label _angleText;

        private Canvas _cRulers;
        private Rectangle _rRulerHor;
        private Rectangle _rRulerVer;
        private Rectangle _rRulerCenter;

        private IImageOperatorOvelayControlHost MyModel;
        private ImageStraighten straighten = null;
        private UIElement parent = null;
        private UIElement image = null;

        //Initial points
        private Point _initLT;
        /// <summary>
        /// These are the corners of the cropped result mapped back into source-image space;
        /// ApplyStraighten rotates them around their center.
        /// </summary>
        private Point _initRT;
        private Point _initLB;
        private Point _initRB;

        private BitmapSource PreviewImage = null;
        /// <summary>
        /// The image rectangle's own fill, kept so that RemoveStraighten can put it back.
        /// </summary>
        private Brush orgBrush;

        /// <summary>
        /// The angle of an earlier straighten of the same operator, and the angle of the cropped
        /// frame's top edge, both in degrees.
        /// </summary>
        private double _OrgStraightenAngle;
        private double _OrgAngle;

        /// <summary>
        /// Grid line spacing, in pixels.
        /// </summary>
        private const int rastersize = 50;
        private RenderTargetBitmap ri = null;

        /// <summary>
        /// 0 means no ruler drag, so a captured drag changes the angle; 1 is the vertical ruler, 2
        /// the horizontal ruler and 3 the center handle.
        /// </summary>
        private int DragRuler;

        public StraightenFrame()
        {
            this.SizeChanged += new SizeChangedEventHandler(OnSizeChanged);

            this.Cursor = Cursors.ScrollWE;

            _MainGrid = new Grid();//We need this to anchor the actual Frame into the center of the image
            _MainGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
            _MainGrid.VerticalAlignment = VerticalAlignment.Stretch;
            // The non-null, alpha-1 background keeps the whole grid hit-testable while it stays
            // practically invisible.
            _MainGrid.Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));//just for event, make transparent

            _cRulers = new Canvas();

            _rRulerHor = new Rectangle();
            _rRulerHor.Fill = Application.Current.Resources["Skin02_GeneralAppHighlight_Brush"] as SolidColorBrush;
            _rRulerHor.Height = 2;
            _rRulerHor.Cursor = Cursors.SizeNS;
            _rRulerHor.Visibility = (_GridMode == StraightenFrameGridMode.StraightenFrameRuler) ? Visibility.Visible : Visibility.Hidden;
            _cRulers.Children.Add(_rRulerHor);

            _rRulerVer = new Rectangle();
            _rRulerVer.Fill = Application.Current.Resources["Skin02_GeneralAppHighlight_Brush"] as SolidColorBrush;
            _rRulerVer.Width = 2;
            _rRulerVer.Cursor = Cursors.SizeWE;
            _rRulerVer.Visibility = (_GridMode == StraightenFrameGridMode.StraightenFrameRuler) ? Visibility.Visible : Visibility.Hidden;
            _cRulers.Children.Add(_rRulerVer);

            _rRulerCenter = new Rectangle();
            // An invisible 20x20 square at the crossing of the rulers that serves as the hit area
            // for dragging both rulers at once.
            _rRulerCenter.Fill = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));
            _rRulerCenter.Width = _iRulerHitSize;
            _rRulerCenter.Height = _iRulerHitSize;
            _rRulerCenter.Cursor = Cursors.SizeAll;
            _rRulerCenter.Visibility = (_GridMode == StraightenFrameGridMode.StraightenFrameRuler) ? Visibility.Visible : Visibility.Hidden;
            _cRulers.Children.Add(_rRulerCenter);

            _MainGrid.Children.Add(_cRulers);

            _protractor = new Path();
            _protractor.Data = Application.Current.Resources["SkinProtractorGeometry"] as GeometryGroup;
            _protractor.HorizontalAlignment = HorizontalAlignment.Center;
            _protractor.VerticalAlignment = VerticalAlignment.Center;
            _protractor.Width = 120;
            _protractor.Height = 120;
            // Stretch Fill scales the resource geometry to the fixed 120x120 size, which also
            // makes the protractor's rotation center (60,60).
            _protractor.Stretch = Stretch.Fill;
            _protractor.Fill = Brushes.LightGray;
            _protractor.Opacity = .8;

            _angleText = new Label();
            _angleText.Style = Application.Current.Resources["Skin02_StraightenTool_Style"] as Style;
            _angleText.HorizontalAlignment = HorizontalAlignment.Center;
            _angleText.VerticalAlignment = VerticalAlignment.Center;
            _angleText.Foreground = Brushes.White;
            _angleText.Opacity = .9;

            _MainGrid.Children.Add(_protractor);
            _MainGrid.Children.Add(_angleText);

            this.Content = _MainGrid;
        }

        public void SetModel(IImageOperatorOvelayControlHost pm)
        {
            MyModel = pm;
        }

        public bool Init(IImageOperator op, UIElement TheParent, UIElement TheImage)
        {
            straighten = op as ImageStraighten;
            // Returns false before subscribing when the operator is not an ImageStraighten or an
            // element is missing.
            if (straighten == null || TheParent == null || TheImage == null)
                return false;
            // A result of -1 means the user operations hold no earlier instance of this operator.
            // Otherwise its angle is read and applied, so editing continues from it.
            int iOrgStraightenOperation = MyModel.UserOperations.GetLatestInstanceIndex(straighten.ID);
            if (iOrgStraightenOperation != -1)
            {
                //grab the original angle for computing
                _OrgStraightenAngle = ((ImageStraighten)MyModel.UserOperations[iOrgStraightenOperation]).Angle;
                //Apply previous straighten, rest is done later (render)
                straighten.ApplyAngle(_OrgStraightenAngle);
            }
            straighten.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnStraightenChanged);

            parent = TheParent;
            image = TheImage;

            // Built from the original image's pixel size so that the corners below come out in
            // source-image coordinates.
            GeometricProcessingHelper helper = new GeometricProcessingHelper(
                MyModel.UserOperations,
                new Size((double) MyModel.OriginalImage.PixelWidth, (double) MyModel.OriginalImage.PixelHeight),
                true);
            Rect rBounds = helper.FinalClipping;

            //remember in image space
            _initLT = helper.GetSourcePoint(new Point(0, 0), null);
            _initRT = helper.GetSourcePoint(new Point(rBounds.Width, 0), null);
            _initLB = helper.GetSourcePoint(new Point(0, rBounds.Height), null);
            _initRB = helper.GetSourcePoint(new Point(rBounds.Width, rBounds.Height), null);

            //Remember the original object angle, we need this for the final renderer
            //We use this vectors since they are aligned with the edges of the "normal" rect from cropping. THIS IS ROUGH!
            Vector v1 = new Vector(1, 0);
            Vector v2 = new Vector(_initRT.X - _initLT.X, _initRT.Y - _initLT.Y);
            // AngleBetween returns signed degrees. A top edge from (0,0) to (100,10) gives about
            // 5.71.
            _OrgAngle = Vector.AngleBetween(v1, v2);

            //temp converter
            ImageOperations copyoperationsforpreview = MyModel.UserOperations.CreateExtractedNonGeoProcessing();
            // Renders a preview from the copy returned by CreateExtractedNonGeoProcessing, with
            // final clipping off. The viewer is cleaned once ResultImage has been taken.
            ImageViewer temp = new ImageViewer();
            temp.UserOperations = copyoperationsforpreview;
            temp.Source = MyModel.OriginalImage;
            temp.StartPoint = ImageViewerStartPoint.StartAtUserOperations;
            temp.WantFinalClipping = false;
            temp.TransformPreview();
            PreviewImage = temp.ResultImage;
            temp.Clean();

                // The image element must be a Rectangle; its current fill is saved before it is
                // replaced.
                orgBrush = (image as Rectangle).Fill;

                // No stretching, top-left alignment, and an absolute viewbox and viewport of the
                // preview's pixel size make one brush unit equal one preview pixel. That lets
                // ApplyStraighten's Transform work in preview-pixel coordinates.
                ImageBrush ibrush = new ImageBrush();
                ibrush.Stretch = Stretch.None;
                ibrush.AlignmentX = AlignmentX.Left;
                ibrush.AlignmentY = AlignmentY.Top;

                ibrush.Viewbox = new Rect(0, 0, PreviewImage.PixelWidth, PreviewImage.PixelHeight);
                ibrush.ViewboxUnits = BrushMappingMode.Absolute;
                ibrush.Viewport = new Rect(0, 0, PreviewImage.PixelWidth, PreviewImage.PixelHeight);
                ibrush.ViewportUnits = BrushMappingMode.Absolute;

            ibrush.ImageSource = PreviewImage;

            (image as Rectangle).Fill = ibrush;


            //straighten UI Protractor
            RotateTransform rtp = new RotateTransform(straighten.Angle, _protractor.Width / 2, _protractor.Height / 2);
            _protractor.RenderTransform = rtp;

            _angleText.Content = straighten.Angle.ToString("F2") + "°";
            return true;
        }

        public void Close()
        {
            straighten.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnStraightenChanged);
            RemoveStraighten();
        }

        public StraightenFrameGridMode GridMode
        {
            get
            {
                return _GridMode;
            }
            set
            {
                // Only a real change updates ruler visibility. The grid bitmap itself is dropped
                // or rebuilt by NewGridImage on a later arrange.
                if (value != _GridMode)
                {
                    _GridMode = value;
                    _rRulerHor.Visibility = (_GridMode == StraightenFrameGridMode.StraightenFrameRuler) ? Visibility.Visible : Visibility.Hidden;
                    _rRulerVer.Visibility = (_GridMode == StraightenFrameGridMode.StraightenFrameRuler) ? Visibility.Visible : Visibility.Hidden;
                    _rRulerCenter.Visibility = (_GridMode == StraightenFrameGridMode.StraightenFrameRuler) ? Visibility.Visible : Visibility.Hidden;
                    InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Every arrange reapplies the brush transform and the grid, because both depend on the
        /// control's current position and size.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            //just ignore the default
            _MainGrid.Arrange(new Rect(finalSize));

            if (MyModel == null || image == null)
            {
                return finalSize;
            }

            ApplyStraighten();
            NewGridImage();

            return finalSize;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            _rRulerHor.Width = e.NewSize.Width;
            // Places the rulers at their stored fractions. With width 800 and X = .5, the vertical
            // ruler sits at 400 and the 20-pixel center square starts at 390, since _iRulerHitSize
            // / 2 is integer 10.
            Canvas.SetTop(_rRulerHor, e.NewSize.Height * _ptRulersCenter.Y);
            Canvas.SetTop(_rRulerCenter, e.NewSize.Height * _ptRulersCenter.Y - _iRulerHitSize / 2);
            _rRulerVer.Height = e.NewSize.Height;
            Canvas.SetLeft(_rRulerVer, e.NewSize.Width * _ptRulersCenter.X);
            Canvas.SetLeft(_rRulerCenter, e.NewSize.Width * _ptRulersCenter.X - _iRulerHitSize / 2);
        }


        //straighten Values changed, must redraw
        private void OnStraightenChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Angle changes affect the view; other properties are ignored.
            if (sender == straighten && e.PropertyName == "Angle")
            {
                ApplyStraighten();
            }
        }

        private void NewGridImage()
        {

        

            if (MyModel == null || image == null || parent == null)
                return;

            // In ruler mode no grid is drawn. rControl becomes a zero-size rect rather than Empty,
            // which forces a rebuild when grid mode returns.
            if (_GridMode == StraightenFrameGridMode.StraightenFrameRuler)
            {
                ri = null;
                rControl = new Rect(0, 0, 0, 0);
                return;
            }

            // The frame's placement comes from its Canvas position and explicit Width and Height,
            // and a zero size skips the grid.
            Rect rEnclosingRect = new Rect(Canvas.GetLeft(this), Canvas.GetTop(this), Width, Height);
            if (rEnclosingRect.Width == 0 || rEnclosingRect.Height == 0)
            {
                return;
            }

            // Keeps only the part of the frame that lies on the canvas. A frame at (-100,-50)
            // sized 1200x900 on a 1000x700 canvas gives (100,50,1000,700).
            Rect rNewControl = new Rect(MyModel.PnZ.CanvasSize);
            rNewControl.X = Math.Max(0, -rEnclosingRect.X);
            rNewControl.Y = Math.Max(0, -rEnclosingRect.Y);
            rNewControl.Width = Math.Min(rEnclosingRect.Width, rNewControl.Width);
            rNewControl.Height = Math.Min(rEnclosingRect.Height, rNewControl.Height);

            // The bitmap depends only on the size, so a move that keeps the size just updates the
            // offset.
            if (!rControl.IsEmpty && rNewControl.Width == rControl.Width && rNewControl.Height == rControl.Height)
            {
                //we already have a grid in correct size
                rControl = rNewControl;//might have different offset
                return;
            }
            
            rControl = rNewControl;

            GeometryGroup gg = new GeometryGroup();

            // An outer border plus lines every 50 pixels; a height of 130 gives horizontal lines
            // at 50 and 100.
            RectangleGeometry rg = new RectangleGeometry(new Rect(rControl.Size));
            rg.Freeze();
            gg.Children.Add(rg);

            double i = rastersize;
            while (i < rControl.Height)
            {
                Point p1 = new Point(0 + 1, i);
                Point p2 = new Point(rControl.Width, i);
                LineGeometry lg = new LineGeometry(p1, p2);
                lg.Freeze();
                gg.Children.Add(lg);
                i += rastersize;
            }

            i = rastersize;
            while (i < rControl.Width)
            {
                Point p1 = new Point(i, 0);
                Point p2 = new Point(i, rControl.Height);
                LineGeometry lg = new LineGeometry(p1, p2);
                lg.Freeze();
                gg.Children.Add(lg);
                i += rastersize;
            }

            gg.Freeze();

            Pen p = new Pen(Application.Current.Resources["Skin02_GeneralAppHighlight_Brush"] as SolidColorBrush, 1);
            p.DashStyle = DashStyles.Dot;
            p.Freeze();

            GeometryDrawing gd = new GeometryDrawing(null, p, gg);
            gd.Freeze();

            DrawingVisual dv = new DrawingVisual();

            DrawingContext dc = dv.RenderOpen();
            dc.DrawGeometry(null, p, gg);
            dc.Close();

            // At 96 DPI one bitmap pixel matches one device-independent unit. The size is
            // truncated to whole pixels.
            ri = new RenderTargetBitmap(
               (int)rControl.Width, (int)rControl.Height,
                96, 96, PixelFormats.Pbgra32);

            ri.Render(dv);
            ri.Freeze();

            InvalidateVisual();

        }

        //Implements actual straightening of the image. Core functionality is here
        private void ApplyStraighten()
        {
            
            if (MyModel == null || image == null || parent == null)
                return;
            //Use all the available space, then clip
            Rect rEnclosingRect = new Rect(Canvas.GetLeft(this), Canvas.GetTop(this), Width, Height);
            if (rEnclosingRect.Width == 0 || rEnclosingRect.Height == 0)
            {
                return;
            }

            // Clipping the parent to the frame keeps the rotated, enlarged image from spilling
            // outside the frame.
            parent.Clip = new RectangleGeometry(rEnclosingRect);

            //Zoom Center
            Point rc = new Point(rEnclosingRect.Width / 2, rEnclosingRect.Height / 2);


            TransformGroup tgg = new TransformGroup();

            //Transform cropped image
            //Center of cropped image is our center

            //straighten
            Point centerCropped = GeometricProcessingHelper.GetCenter(_initLT, _initRB);
            // The group applies rotation, translation and zoom in that order. The rotation removes
            // the frame's own tilt and the earlier angle and adds the current one: tilt 0, earlier
            // 2 and current 5 rotate by 3 degrees around the crop center.
            RotateTransform rtCrop = new RotateTransform(-_OrgAngle - _OrgStraightenAngle + straighten.Angle, centerCropped.X, centerCropped.Y);
            tgg.Children.Add(rtCrop);

            // Moves the crop center onto the frame center, which is also the center of the zoom
            // below.
            TranslateTransform ttCrop = new TranslateTransform(rc.X - centerCropped.X, rc.Y - centerCropped.Y);
            tgg.Children.Add(ttCrop);

            if (MyModel.PnZ.ZoomFactor != 1.0)
            {
                ScaleTransform stCrop = new ScaleTransform(MyModel.PnZ.ZoomFactor, MyModel.PnZ.ZoomFactor, rc.X, rc.Y);
                tgg.Children.Add(stCrop);
            }


            //Prevent black corners during straighten.
            //This means: Find existing corners outside the image. Then find the nearest point
            //a native rectangle has a inscribed circle
            double radius = GeometricProcessingHelper.Distance(centerCropped, _initLT);


            // Turns the frame's corners by the opposite extra angle, putting them where the frame
            // falls on the unrotated preview.
            RotateTransform rtCrop2 = new RotateTransform(_OrgStraightenAngle - straighten.Angle, centerCropped.X, centerCropped.Y);
            Point ltTransformed = rtCrop2.Transform(_initLT);
            Point rtTransformed = rtCrop2.Transform(_initRT);
            Point lbTransformed = rtCrop2.Transform(_initLB);
            Point rbTransformed = rtCrop2.Transform(_initRB);

            // SortCorners reorders the four points before each one is paired with the preview
            // edges it may cross.
            GeometricProcessingHelper.SortCorners(ref ltTransformed, ref rtTransformed, ref lbTransformed, ref rbTransformed);


            Rect CropedSource = new Rect(0, 0, PreviewImage.PixelWidth, PreviewImage.PixelHeight);
            //find intersecting lines, and calculate distances
            ltTransformed = GeometricProcessingHelper.FindCloserIntersection(centerCropped, ltTransformed,
                                                                 CropedSource.BottomLeft,
                                                                 CropedSource.TopLeft,
                                                                 CropedSource.TopRight);

            rtTransformed = GeometricProcessingHelper.FindCloserIntersection(centerCropped, rtTransformed,
                                                                 CropedSource.TopLeft,
                                                                 CropedSource.TopRight,
                                                                 CropedSource.BottomRight);

            lbTransformed = GeometricProcessingHelper.FindCloserIntersection(centerCropped, lbTransformed,
                                                                 CropedSource.TopLeft,
                                                                 CropedSource.BottomLeft,
                                                                 CropedSource.BottomRight);

            rbTransformed = GeometricProcessingHelper.FindCloserIntersection(centerCropped, rbTransformed,
                                                                 CropedSource.BottomLeft,
                                                                 CropedSource.BottomRight,
                                                                 CropedSource.TopRight);

            Vector vlt = new Vector(centerCropped.X - ltTransformed.X, centerCropped.Y - ltTransformed.Y);
            Vector vrt = new Vector(centerCropped.X - rtTransformed.X, centerCropped.Y - rtTransformed.Y);
            Vector vlb = new Vector(centerCropped.X - lbTransformed.X, centerCropped.Y - lbTransformed.Y);
            Vector vrb = new Vector(centerCropped.X - rbTransformed.X, centerCropped.Y - rbTransformed.Y);



            double p = Math.Min(vlt.Length, vrt.Length);
            p = Math.Min(p, vlb.Length);
            p = Math.Min(p, vrb.Length);

            // p is the shortest center-to-corner distance that the preview can still cover, capped
            // at the full radius.
            p = Math.Min(p, radius);

            //if curved intersections, zoom
            if (p < radius)
            {
                ScaleTransform stCrop3 = new ScaleTransform(radius / p, radius / p, rc.X, rc.Y);
                tgg.Children.Add(stCrop3);
            }

            //Apply
            ImageBrush b = (image as Rectangle).Fill as ImageBrush;
            b.Transform = tgg;

            //straighten UI Protractor
            RotateTransform rtp = new RotateTransform(straighten.Angle, _protractor.Width / 2, _protractor.Height / 2);
            _protractor.RenderTransform = rtp;

            _angleText.Content = straighten.Angle.ToString("F2") + "°";

        }

        private void RemoveStraighten()
        {
            //set the image back to the original brush
            if (image != null)
            {
                (image as Rectangle).Fill = orgBrush;
                ((image as Rectangle).Fill).Transform = null;
            }

            //restore the clip region
            if (parent != null)
            {
                parent.Clip = null;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (ri != null && !rControl.IsEmpty)
            {
                // Draws the cached grid at rControl, so its offset follows the visible part of the
                // frame.
                drawingContext.DrawImage(ri, rControl);
            }
        }

        private void SetRulerModeAndCursor(MouseEventArgs e)
        {
            double x, y, horizontalRulerY, verticalRulerX;
            
            x = e.GetPosition(this).X;
            y = e.GetPosition(this).Y;
            horizontalRulerY = Canvas.GetTop(_rRulerHor);
            verticalRulerX = Canvas.GetLeft(_rRulerVer);

            // In grid mode a press always starts an angle drag.
            if (GridMode == StraightenFrameGridMode.StraightenFrameGrid)
            {
                //Grid Mode, might allow ruler to place
                DragRuler = 0;
                this.Cursor = (Application.Current.Resources["Skin02_StraightenHand_Cursor"] as CursorHelper).Cursor;
            }
            else
            {
                //Ruler Mode, set global variables
                if (e.OriginalSource == _rRulerCenter)
                {
                    DragRuler = 3;
                    this.Cursor = _rRulerCenter.Cursor;
                }
                else
                    if ((e.OriginalSource == _rRulerHor) || (horizontalRulerY > y - _iRulerHitSize / 2 && horizontalRulerY < y + _iRulerHitSize / 2))
                    {
                        DragRuler = 2;
                        this.Cursor = _rRulerHor.Cursor;
                    }
                    else
                        if ((e.OriginalSource == _rRulerVer) || (verticalRulerX > x - _iRulerHitSize / 2 && verticalRulerX < x + _iRulerHitSize / 2))
                        {
                            DragRuler = 1;
                            this.Cursor = _rRulerVer.Cursor;
                        }
                        else
                        {
                            DragRuler = 0;
                            this.Cursor = (Application.Current.Resources["Skin02_StraightenHand_Cursor"] as CursorHelper).Cursor;
                        }
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            SetRulerModeAndCursor(e);
            // The start position is handed to the operator on every press, including ruler drags.
            straighten.SetStartPosition(e.GetPosition(this));

            Mouse.Capture(this);
        }


        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (Mouse.Captured == this)
            {
                double px, py;
                //move the rulers
                switch (DragRuler)
                {
                    case 1://drag vertical
                        // Clamping to ActualWidth - 2 keeps the 2-pixel ruler inside the control.
                        // The fraction is saved so OnSizeChanged keeps the relative position; at
                        // width 800 a mouse at x=900 gives px 798 and X 0.9975.
                        px = Math.Min(Math.Max(0, e.GetPosition(this).X), ActualWidth - 2);
                        Canvas.SetLeft(_rRulerVer, px);
                        Canvas.SetLeft(_rRulerCenter, px - _iRulerHitSize / 2);
                        _ptRulersCenter.X = px / ActualWidth;
                        break;
                    case 2://drag horizontal
                        py = Math.Min(Math.Max(0, e.GetPosition(this).Y), ActualHeight - 2);
                        Canvas.SetTop(_rRulerHor, py);
                        Canvas.SetTop(_rRulerCenter, py - _iRulerHitSize / 2);
                        _ptRulersCenter.Y = py / ActualHeight;
                        break;
                    case 3://drag Center point
                        px = Math.Min(Math.Max(0, e.GetPosition(this).X), ActualWidth - 2);
                        Canvas.SetLeft(_rRulerVer, px);
                        Canvas.SetLeft(_rRulerCenter, px - _iRulerHitSize / 2);
                        _ptRulersCenter.X = px / ActualWidth;
                        py = Math.Min(Math.Max(0, e.GetPosition(this).Y), ActualHeight - 2);
                        Canvas.SetTop(_rRulerHor, py);
                        Canvas.SetTop(_rRulerCenter, py - _iRulerHitSize / 2);
                        _ptRulersCenter.Y = py / ActualHeight;
                        break;
                    default://Grid Mode
                        // A grid-mode drag passes the pointer and control size to CalculateAngle.
                        // Any resulting Angle change reaches ApplyStraighten through
                        // OnStraightenChanged.
                        straighten.CalculateAngle(e.GetPosition(this), new Size(this.ActualWidth, this.ActualHeight));
                        break;
                }
            }
            else
            {
                // Without capture, moving only updates the hover cursor and the pending drag mode.
                SetRulerModeAndCursor(e);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // DragRuler keeps its value until the next press or uncaptured move sets it again.
            Mouse.Capture(null);
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            // Resets the operator; the view follows through its property-change notification.
            straighten.Reset();
        }
    }
}
