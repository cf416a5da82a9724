/*
 * Provides a transparent overlay where the user drags a rectangle over the zoomed preview, and
 * hands that rectangle to a red-eye operator in image coordinates. SetModel must run before Init,
 * because Init reads the host's original image size. While the left button is held, mouse moves
 * store the end point and trigger OnRender. OnRender maps the drag rectangle into preview-image
 * pixels, clips it to the image and maps it back to draw the outline. On release the same mapping
 * runs, the result goes through ObjectListToSource of a GeometricProcessingHelper and then to the
 * operator's SetRect. Property changes on the operator trigger a redraw.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Works only with an ImageRedEye operator, and nothing is drawn until both the host and the
    /// operator are set.
    /// </summary>
    internal class RedEyeFrame : UserControl, IImageOperatorOvelayControl
    {
        private IImageOperatorOvelayControlHost MyModel;
        private ImageRedEye redeye = null;
        private UIElement parent = null;
        private UIElement image = null;

        /// <summary>
        /// Set on button down and cleared on button up; OnRender draws only while it is true. Both
        /// points are in this control's coordinates.
        /// </summary>
        private bool _dragging = false;
        private Point _startpt;
        private Point _endpt;

        public RedEyeFrame()
        {
            this.SizeChanged += new SizeChangedEventHandler(OnSizeChanged);
        }


        public void SetModel(IImageOperatorOvelayControlHost pm)
        {
            MyModel = pm;
        }


        public bool Init(IImageOperator op, UIElement TheParent, UIElement TheImage)
        {
            // Any other operator type gives null here, and Init then returns false.
            redeye = op as ImageRedEye;
            if (redeye != null)
            {
                redeye.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnRedEyeChanged);
                // MyModel must already be set through SetModel, otherwise this line throws.
                redeye.indims = new FinalGeoDimensions(
                                new Rect(0, 0, MyModel.OriginalImageSize.Width, MyModel.OriginalImageSize.Height));
            }
            parent = TheParent;
            image = TheImage;

            // A non-null background makes the whole surface hit-testable so mouse events arrive,
            // and an alpha of 1 out of 255 keeps it practically invisible.
            this.Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));
            this.Cursor = Cursors.Cross;

            return (redeye != null && parent != null && image != null);
        }


        public void Close()
        {
            if (redeye != null)
            {
                // Delegates compare equal by target and method, so this new instance detaches the
                // handler added in Init.
                redeye.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnRedEyeChanged);
            }
        }


        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            _dragging = true;
            _startpt = e.GetPosition(this);
            // Capturing the mouse makes the button-up still arrive when the drag ends outside the
            // control.
            Mouse.Capture(this);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_dragging)
            {
                _endpt = e.GetPosition(this);
                InvalidateVisual();
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (_dragging)
            {
                _dragging = false;
                _endpt = e.GetPosition(this);

                // Rect(Point, Point) normalizes its corners, so the drag direction does not
                // matter: start (100,80) and end (40,20) give X=40, Y=20, W=60, H=60.
                Rect r = new Rect(_startpt, _endpt);
                // Undoes the zoom and then adds the crop offset, scaling position as well as size.
                // With zoom 2 and crop offset (300,200), (40,20,60,60) becomes (20,10,30,30) and
                // then (320,210,30,30).
                r.Scale(1 / (MyModel.PnZ.ZoomFactor), 1 / (MyModel.PnZ.ZoomFactor));
                r.Offset(MyModel.PreviewCropRect.X, MyModel.PreviewCropRect.Y);

                //limit the r rect to be in normalized limits
                Rect NormRect = new Rect(0, 0, MyModel.UserImage.PixelWidth, MyModel.UserImage.PixelHeight);
                // A drag that lies wholly outside the image becomes Rect.Empty here.
                r.Intersect(NormRect);

                GeometricProcessingHelper helper = new GeometricProcessingHelper(
                                                        MyModel.UserOperations,
                                                        MyModel.OriginalImageSize,
                                                        true);
                // The helper reads and rewrites the entries of this array, so the converted
                // rectangle is read back from o[0].
                object[] o = { r };
                helper.ObjectListToSource(o, null);

                r = (Rect)o[0];

                redeye.SetRect(r);

                Mouse.Capture(null);
            }
        }

        private void OnSizeChanged(object sender, System.EventArgs e)
        {
        }

        private void OnRedEyeChanged(object sender, System.ComponentModel.PropertyChangedEventArgs a)
        {
            this.InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (MyModel == null || redeye == null)
            {
                return;
            }

            Pen p = new Pen(Application.Current.Resources["Skin02_GeneralAppHighlight_Brush"] as SolidColorBrush, 1);
            Rect rNewControl = new Rect(0, 0, MyModel.UserImage.PixelWidth, MyModel.UserImage.PixelHeight);

            if (rNewControl.IsEmpty)
            {
                return;
            }

            if (_dragging)
            {
                Rect r = new Rect(_startpt, _endpt);
                if (r.IsEmpty)
                {
                    return;
                }

                // Uses the same mapping as the mouse-up path, so the outline matches the area that
                // will be sent to the operator.
                r.Scale(1 / (MyModel.PnZ.ZoomFactor), 1 / (MyModel.PnZ.ZoomFactor));
                r.Offset(MyModel.PreviewCropRect.X, MyModel.PreviewCropRect.Y);
                r.Intersect(rNewControl);

                if (r.IsEmpty)
                {
                    return;
                }

                // Reverses the offset and scale, turning the clipped image rectangle back into
                // control coordinates for drawing.
                r.Offset(-(MyModel.PreviewCropRect.X), -(MyModel.PreviewCropRect.Y));
                r.Scale((MyModel.PnZ.ZoomFactor), (MyModel.PnZ.ZoomFactor));

                drawingContext.DrawRectangle(null, p, r);
            }
        }
    }
    
}
