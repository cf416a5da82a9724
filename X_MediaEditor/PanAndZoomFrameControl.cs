using System;
using System.ComponentModel;
using Braveren.NGStudio.EditorComponents.Util;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;

namespace MediaEditor
{
	/// <summary>
	/// Pan and zoom frame with thumbs for moving and resizing the frame
	/// </summary>
	public class PanAndZoomFrameControl : UserControl
	{
        /// <summary>
        /// attach the control to a PanAndZoomFrameModel
        /// </summary>
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register(
            "Model",
            typeof(PanAndZoomFrameModel),
            typeof(PanAndZoomFrameControl),
            new UIPropertyMetadata(new PropertyChangedCallback(OnModelChanged))
            );

        /// <summary>
        /// Model changed -> (un)register, update
        /// </summary>
        static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Register may attach this callback to other types, so anything else is ignored.
            PanAndZoomFrameControl control = d as PanAndZoomFrameControl;
            if (null == control)
                return;

            // Unsubscribe from the previous model first, otherwise it keeps invalidating this
            // control.
            if (control._model != null)
                control._model.PropertyChanged -= control.OnModelPropertyChanged;

            control._model = e.NewValue as PanAndZoomFrameModel;

            if (control._model != null)
                control._model.PropertyChanged += control.OnModelPropertyChanged;
        }

        /// <summary>
        /// Help the FrameWork with the model get operation
        /// </summary>
        public PanAndZoomFrameModel Model
        {
            get { return (PanAndZoomFrameModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        /// <summary>
        /// React on changes of the frame model
        /// </summary>
        void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // InvalidateVisual also invalidates arrange, so the thumbs follow the new rect.
            if (e.PropertyName == "ScreenRect")
                InvalidateVisual();
        }

        PanAndZoomFrameModel _model;

        /// <summary>
        /// The thumbs sit in no panel; this collection owns them, and the two overrides below
        /// expose them, so they are laid out and hit-tested.
        /// </summary>
        VisualCollection vc; //Panning thumb and sizing subframes

        Thumb Ithumb;// in the center for panning the entire frame

        Thumb Lthumb, Tthumb, Rthumb, Bthumb;
        Thumb LTthumb, RTthumb, LBthumb, RBthumb;

        /// <summary>
        /// Reset after every delta, so each drag step measures movement since the previous event.
        /// </summary>
        Point PStart;   //latest point (of mouse cursor)
        Point PLast;	//before latest point	

        /// <summary>
        /// Shared with InnerGrabCalculator.br, so the sizing bands and the grab-rect spacing use
        /// the same thickness.
        /// </summary>
        double r = InnerGrabCalculator.br;	//the thickness of sizing thumb frames. set bigger for drag and drop with a pen.
        /// <summary>
        /// Radius of the handle dots drawn in OnRender.
        /// </summary>
        readonly double er = 4;

  
        BindingBase savForegroundBinding;

        /// <summary>
        /// Create the panning thumb and the thumbs for resizing the subframes.
        /// Create a visual collection for these thumbs to make the visual tree complete.
        /// </summary>
        public PanAndZoomFrameControl()
        {
            vc = new VisualCollection(this);

            Ithumb = new Thumb();
            Ithumb.Cursor = Cursors.SizeAll;
            // Opacity 0 keeps the thumb invisible but still hit-testable; the visible frame is
            // drawn in OnRender.
            Ithumb.Opacity = 0;
            Ithumb.DragStarted += DragStarted;
			// Only this thumb moves the whole frame; all the others resize through PThumbDrag.
			Ithumb.DragDelta += IThumbDrag;
            Ithumb.DragCompleted += DragCompleted;
            vc.Add(Ithumb);

            Lthumb = new Thumb();
            Lthumb.Cursor = Cursors.SizeWE;
            Lthumb.Opacity = 0;
			Lthumb.DragStarted += DragStarted;
			Lthumb.DragDelta += PThumbDrag;
			Lthumb.DragCompleted += DragCompleted;
			vc.Add(Lthumb);

			Tthumb = new Thumb();
			Tthumb.Cursor = Cursors.SizeNS;
			Tthumb.Opacity = 0;
			Tthumb.DragStarted += DragStarted;
			Tthumb.DragDelta += PThumbDrag;
			Tthumb.DragCompleted += DragCompleted;
			vc.Add(Tthumb);

			Rthumb = new Thumb();
			Rthumb.Cursor = Cursors.SizeWE;
			Rthumb.Opacity = 0;
			Rthumb.DragStarted += DragStarted;
			Rthumb.DragDelta += PThumbDrag;
			Rthumb.DragCompleted += DragCompleted;
			vc.Add(Rthumb);

			Bthumb = new Thumb();
			Bthumb.Cursor = Cursors.SizeNS;
			Bthumb.Opacity = 0;
			Bthumb.DragStarted += DragStarted;
			Bthumb.DragDelta += PThumbDrag;
			Bthumb.DragCompleted += DragCompleted;
			vc.Add(Bthumb);

			LTthumb = new Thumb();
			LTthumb.Cursor = Cursors.SizeNWSE;
			LTthumb.Opacity = 0;
			LTthumb.DragStarted += DragStarted;
			LTthumb.DragDelta += PThumbDrag;
			LTthumb.DragCompleted += DragCompleted;
			vc.Add(LTthumb);

			RTthumb = new Thumb();
			RTthumb.Cursor = Cursors.SizeNESW;
			RTthumb.Opacity = 0;
			RTthumb.DragStarted += DragStarted;
			RTthumb.DragDelta += PThumbDrag;
			RTthumb.DragCompleted += DragCompleted;
			vc.Add(RTthumb);

			LBthumb = new Thumb();
			LBthumb.Cursor = Cursors.SizeNESW;
			LBthumb.Opacity = 0;
			LBthumb.DragStarted += DragStarted;
			LBthumb.DragDelta += PThumbDrag;
			LBthumb.DragCompleted += DragCompleted;
			vc.Add(LBthumb);

			RBthumb = new Thumb();
			RBthumb.Cursor = Cursors.SizeNWSE;
			RBthumb.Opacity = 0;
			RBthumb.DragStarted += DragStarted;
			RBthumb.DragDelta += PThumbDrag;
			RBthumb.DragCompleted += DragCompleted;
			vc.Add(RBthumb);


        }

        protected override int VisualChildrenCount
        {
            get { return vc.Count; }
        }
        /// <summary>
        /// Index order is the order in which the thumbs were added in the constructor.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return vc[index];
        }

        /// <summary>
        /// Acknowledge from the Framework that the user has started to drag 
        /// a thumb. Also remember the PanAndZoomModel is dragged -> no updates 
        /// are allowed
        /// </summary>
        void DragStarted(object sender, DragStartedEventArgs e)
        {
            // The mouse position in this control's coordinates is used instead of the thumb
            // offsets, so every thumb shares one reference point.
            PStart = Mouse.GetPosition(this);
            PLast = PStart;

            // Setting Dragging stops SetParameters from overwriting ScreenRect during the drag.
            if(null != _model)
                _model.Dragging = true;
        }

        /// <summary>
        /// Flag mouse dragging completed
        /// </summary>
        void DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (null != _model)
                _model.Dragging = false;
		}

		/// <summary>
        /// Translate the sub pan and zoom frame in accordance to the movement 
        /// of the mouse where the user is dragging the pan thumb.
        /// </summary>
		void IThumbDrag(object sender, DragDeltaEventArgs e)
		{
		    if (null != _model)
		    {
		        // Movement since the previous event, not since the drag started.
		        Vector delta = Mouse.GetPosition(this) - PStart;

                Rect position = _model.ScreenRect;

                position = Rect.Offset(position, delta);

                _model.SetRect(position);
		    }

		    // Updated even without a model, so no movement accumulates.
		    PStart = Mouse.GetPosition(this);
		}


		/// <summary>
		/// Update the rect the user has drag the associated thumb
		/// </summary>
		void PThumbDrag(object sender, DragDeltaEventArgs e)
		{
          
		    if (null != _model)
		    {
                Vector delta = Mouse.GetPosition(this) - PStart;

                Rect position = _model.ScreenRect;

                try
                {
                    if (sender == Lthumb)
                    {
                        position.X += delta.X;
                        // Edge drags keep the aspect ratio. A width change of dx changes the
                        // height by dx / Ratio, split evenly above and below. E.g. Ratio 2 and dx
                        // 10: width -10, height -5, top +2.5.
                        position.Y += delta.X / _model.Ratio / 2;
                        position.Width -= delta.X;
                        position.Height -= delta.X / _model.Ratio;
                    }
                    else if (sender == Rthumb)
                    {
                        position.Y -= delta.X / _model.Ratio / 2;
                        position.Width += delta.X;
                        position.Height += delta.X / _model.Ratio;
                    }
                    else if (sender == Tthumb)
                    {
                        position.Y += delta.Y;
                        // A height change of dy changes the width by dy * Ratio, centred
                        // horizontally.
                        position.X += delta.Y * _model.Ratio / 2;
                        position.Height -= delta.Y;
                        position.Width -= delta.Y * _model.Ratio;
                    }
                    else if (sender == Bthumb)
                    {
                        position.X -= delta.Y * _model.Ratio / 2;
                        position.Height += delta.Y;
                        position.Width += delta.Y * _model.Ratio;
                    }
                    else if (sender == LTthumb)
                    {
                        // Corner drags take the size from the horizontal delta only; the vertical
                        // mouse movement is ignored.
                        position.X += delta.X;
                        position.Y += delta.X / _model.Ratio;
                        position.Width -= delta.X;
                        position.Height -= delta.X / _model.Ratio;
                    }
                    else if (sender == RTthumb)
                    {
                        position.Y -= delta.X / _model.Ratio;
                        position.Width += delta.X;
                        position.Height += delta.X / _model.Ratio;
                    }
                    else if (sender == LBthumb)
                    {
                        position.X += delta.X;
                        position.Width -= delta.X;
                        position.Height -= delta.X / _model.Ratio;
                    }
                    else if (sender == RBthumb)
                    {
                        position.Width += delta.X;
                        position.Height += delta.X / _model.Ratio;
                    }

                    // SetRect converts the rect back to parameters and stores the recomputed
                    // ScreenRect.
                    _model.SetRect(position);
                }
                catch (Exception)
                {}

		        PStart = Mouse.GetPosition(this);
            }
		}

        /// <summary>
        /// Layout the thumbs into the frame rect
        /// </summary>
        /// <param name="finalSize"></param>
        /// <returns></returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (null == _model)
                return finalSize; 

            Rect r_frame = _model.ScreenRect;

            // Edge thumbs are 2*r bands centred on the edges, leaving r at each end for the corner
            // squares. Math.Max(1, ...) keeps the length positive when the frame is shorter than
            // 2*r, since Rect rejects negative sizes.
            Lthumb.Arrange(new Rect(r_frame.Left - r, r_frame.Top + r, 2*r, Math.Max(1, r_frame.Height - 2*r)));
            Tthumb.Arrange(new Rect(r_frame.Left + r, r_frame.Top - r, Math.Max(1, r_frame.Width - 2*r), 2*r));
            Rthumb.Arrange(new Rect(r_frame.Right - r, r_frame.Top + r, 2*r, Math.Max(1,r_frame.Height - 2*r)));
            Bthumb.Arrange(new Rect(r_frame.Left + r, r_frame.Bottom - r, Math.Max(1, r_frame.Width - 2 * r), 2 * r));

            // Corner thumbs are 2*r squares centred on the corners.
            LTthumb.Arrange(new Rect(r_frame.TopLeft.X - r, r_frame.TopLeft.Y - r, r*2, r*2));
            RTthumb.Arrange(new Rect(r_frame.TopRight.X - r, r_frame.TopRight.Y - r, r * 2, r * 2));
            LBthumb.Arrange(new Rect(r_frame.BottomLeft.X - r, r_frame.BottomLeft.Y - r, r * 2, r * 2));
            RBthumb.Arrange(new Rect(r_frame.BottomRight.X - r, r_frame.BottomRight.Y - r, r * 2, r * 2));

            // The pan thumb covers only InnerGrabRect, not the whole frame.
            Ithumb.Arrange(_model.InnerGrabRect);

            return finalSize; 
        }

		/// <summary>
		/// Draw the sub pan and zoom frame - with eyepoints for sizing 
		/// </summary>
		protected override void OnRender(DrawingContext drawingContext)
		{
            if (null == _model)
                return;

            // While the mouse is over the control, Foreground holds ActiveBrush (see
            // OnMouseEnter).
            Brush activebrush = Foreground;
			Pen penframe = new Pen(activebrush, 1);
			penframe.DashStyle = DashStyles.Solid;

            Rect r = _model.ScreenRect;

			drawingContext.DrawRectangle(null, penframe, r);

			// Nine handle dots: four corners, four edge midpoints and the centre.
			drawingContext.DrawEllipse(activebrush, penframe, r.TopLeft,  er, er);
			drawingContext.DrawEllipse(activebrush, penframe, r.TopRight,  er, er);
			drawingContext.DrawEllipse(activebrush, penframe, r.BottomLeft,  er, er);
			drawingContext.DrawEllipse(activebrush, penframe, r.BottomRight,  er, er);

			drawingContext.DrawEllipse(activebrush, penframe, new Point(r.Left , r.Top + r.Height / 2) ,  er, er);
			drawingContext.DrawEllipse(activebrush, penframe, new Point(r.Right , r.Top + r.Height / 2) , er, er);
			drawingContext.DrawEllipse(activebrush, penframe, new Point(r.Left + r.Width / 2, r.Top ) ,  er, er);
			drawingContext.DrawEllipse(activebrush, penframe, new Point(r.Left + r.Width / 2, r.Bottom) ,  er, er);

		    drawingContext.DrawEllipse(activebrush, penframe, new Point(r.Left + r.Width / 2, r.Top + r.Height / 2), er, er);
		}


        /// <summary>
        /// Allow a pen to seize the pan and zoom frame; set the pen to act in conjunction with the platen  
        /// interact intelligently with the setup;  store the current foreground brush and set the given active brush
        /// </summary>
	    protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
	    {
	        base.OnMouseEnter(e);
	        if (null != _model)
	        {
                // A local Foreground value replaces the binding, so the binding is saved here for
                // OnMouseLeave to restore.
                savForegroundBinding = BindingOperations.GetBinding(this, ForegroundProperty);
	            Foreground = _model.ActiveBrush;
	        }

	    }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // When no binding was saved, the local ActiveBrush value remains after leaving.
            if(null != savForegroundBinding)
                BindingOperations.SetBinding(this, ForegroundProperty, savForegroundBinding);
            savForegroundBinding = null;
        }

	}
}
