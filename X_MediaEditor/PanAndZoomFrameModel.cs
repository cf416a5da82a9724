using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using Braveren.TaltaNia;
using Braveren.NGStudio.EditorComponents.Util;

namespace MediaEditor
{
	/// <summary>
	/// Model for the PAN/Zoom Editor pan and zoom frame control.
	/// The control shows a frame that can be dragged and resized by the user 
	/// (within limits defined by the active increment and the Maximum-Frame rectangle. 
	/// The control has to be updated through its parameters to show the frame at its the parameters. 
    /// The parameters are set at initialization time and updated, when the user has modified
    /// the pan and zoom frame.
    /// PanAndZoomFrameModel is an ingredient for the MVC pattern 
    /// </summary>
    public class PanAndZoomFrameModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Last match to the model
        /// </summary>
        PanAndZoomModel _parentModel;

        Brush _ActiveBrush = Brushes.White;

        /// <summary>
        /// Brush to be typically used for drawing the pan and zoom frame
        /// set while creating the Sub-PanModels
        /// </summary>
        public Brush ActiveBrush
        {
            get { return _ActiveBrush; }
            set { _ActiveBrush = value; }
        }

        /// <summary>
        /// Mind the ratio of the maximum frame dimensions which reflects the sequence video format
        /// </summary>
        public double Ratio { get; set; }

        /// <summary>
        /// Update -> notify
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Generic PoorManagers implementation of update
        /// </summary>
        /// <param name="propname">the changed property</param>
        private void OnPropertyChanged(string propname)
        {
            if(PropertyChanged!=null)
                PropertyChanged(this, new PropertyChangedEventArgs(propname));
        }

        /// <summary>
        /// Create the frame to the basic pan and zoom parameters
        /// </summary>
        public void Init(PanAndZoomModel parentModel, Brush activebrush)
        {
            _parentModel = parentModel;

            VideoFormat videoformat = _parentModel.SequenceVideoFormat;
            // Display aspect of the sequence: pixel width times pixel aspect over pixel height;
            // e.g. 720 * 1.0 / 576 = 1.25.
            Ratio = videoformat.PixelX.Value * videoformat.PixelAspect.Value / videoformat.PixelY.Value;
            ScreenRect = new Rect(); //write empty rect - arrangement is postponed until available parameters are set

            if (null != activebrush)
                _ActiveBrush = activebrush;
        }

        public double ParZoom;

        public double ParX;

        public double ParY;

        /// <summary>
        /// Maps zoom and X/Y to screen space. Size and shift are scaled by ZoomFactor, and the rect
        /// is centred on the content rect and then offset. X is subtracted and Y added. SetRect
        /// inverts this mapping, so both sign conventions must change together.
        /// </summary>
        private Rect CalcRect(double zoom, double X, double Y)
        {
            // PnZCal must be a PanAndZoomCalculator here, otherwise the cast yields null and
            // ZoomFactor throws.
            PanAndZoomCalculator pnzc = _parentModel.M_PanZoomModel.PnZCal as PanAndZoomCalculator;

            Size rectsize = _parentModel.ZoomToSize(zoom);

            rectsize.Width *= pnzc.ZoomFactor;
            rectsize.Height *= pnzc.ZoomFactor;
            Vector shift = _parentModel.XYToShift(X, Y);
            shift *= pnzc.ZoomFactor;

            Point position = new Point(pnzc.ContentRect.Left + pnzc.ContentRect.Width  /2, pnzc.ContentRect.Top + pnzc.ContentRect.Height / 2);
            position.Offset(-rectsize.Width / 2, -rectsize.Height / 2);
            position.Offset(-shift.X, shift.Y);

            return new Rect(position, rectsize);
        }

        /// <summary>
        /// Update parameters
        /// </summary>
        /// <param name="newparams">New pan and zoom parameters</param>
        public void SetParameters(PZParameter newparams)
        {
            ParZoom = newparams.zoom;
            ParX = newparams.x;
            ParY = newparams.y;

            // The parameters are stored even before the calculator is ready, so Parameters returns
            // them, but ScreenRect is left unchanged.
            if (_parentModel.M_PanZoomModel.PnZCal == null || !_parentModel.M_PanZoomModel.PnZCal.IsInitialized)
                return;
            // While dragging, the control drives ScreenRect; recomputing it from incoming
            // parameters would pull the frame away from the cursor.
            if (!Dragging)
            {
                ScreenRect = CalcRect(newparams.zoom, newparams.x, newparams.y);
                OnPropertyChanged("ScreenRect");
            }
        }

        /// <summary>
        /// Get the current pan and zoom parameters
        /// </summary>
        public PZParameter Parameters { get { return new PZParameter(ParZoom, ParX, ParY); } }

        /// <summary>
        /// the current rectangle (to be observed and updated by the PanAndZoomFrameControl)
        /// </summary>
        public Rect ScreenRect
        {
            get;set;
        }

		private bool _dragging;

		/// <summary>
		/// Update -> grab rect layout against xy-Parameter
		/// </summary>
		public bool Dragging
		{
			get { return _dragging; }
			// "Parameter" is raised only on the true-to-false transition, so listeners get one
			// notification when a drag ends.
			set { 
					bool wasdragging = _dragging;
					_dragging = value; 

					if( wasdragging && !_dragging )
						OnPropertyChanged("Parameter");
			}
		}


        /// <summary>
        /// Set the screen rect in accordance to changes from the Msg-Control
        /// e.g. dragging, resizing
        /// </summary>
        /// <param name="r"></param>
        public void SetRect(Rect r)
        {
            PanAndZoomCalculator pnzc = _parentModel.M_PanZoomModel.PnZCal as PanAndZoomCalculator;

            // Undo the screen scaling before converting the width back to a zoom value.
            ParZoom = _parentModel.WidthToZoom(r.Width / pnzc.ZoomFactor);

            Vector shift = new Vector(-(r.Left + r.Width/2 - (pnzc.ContentRect.Left + pnzc.ContentRect.Width/2)),
                                         r.Top + r.Height/2 - (pnzc.ContentRect.Top + pnzc.ContentRect.Height /2));

            shift /= pnzc.ZoomFactor;

            _parentModel.ShiftToXY(shift, out ParX, out ParY);

            // ScreenRect is rebuilt from the derived parameters rather than copied from r, so the
            // stored rect always matches ParZoom, ParX and ParY.
            ScreenRect = CalcRect(ParZoom, ParX, ParY);
            OnPropertyChanged("ScreenRect");
            // Raised on every drag step, unlike the notification in the Dragging setter.
            OnPropertyChanged("Parameter");
        }

        /// <summary>
        /// The inner grab rect is used for seizing the entire pan and zoom frame.
        /// It can be calculated, if more than one pan and zoom frame are present.
        /// All three frames has to be explored, which frames are near to each other
        /// e.g sections of the left top frame with respective sections of right bottom frames.
        /// The resulting rectangles are respectively made as small as possible, but have to be
        /// at least at the size of correspondent section of the left top frame.
        /// PanAndZoomFrameControl will check the returned rectangle, if it is smaller than a given dimension.
        /// If all dimensions in question are greater than one pixel, then the calculation of the innner grab rectangles
        /// shall be forced.
        /// </summary>
        internal Rect InnerGrabRect = new Rect(new Size(20,20)); 
    }
}
