/*
 * Shows a selection rectangle over a scrolling time view. The start and end times give its
 * horizontal edges through GetXFromTime, and top and bottom fractions of the control's height give
 * its vertical edges. A change to any of those four properties, to the time span, to the start
 * time or to visibility calls Update. Update re-announces the computed SelectionRectMargin,
 * SelectionRectTop and SelectionRectBottom so that bindings read them again.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class SelectionRectControl : BasicScrollControl, INotifyPropertyChanged
    {
        #region Dependency Property ViewPropertyInterface
        /// <summary>
        /// All four properties default to 0 and share one change callback, so a change to any of
        /// them recomputes the whole rectangle.
        /// </summary>
        public static readonly DependencyProperty SelectionRectStartTimeProperty =
            DependencyProperty.Register("SelectionRectStartTime", typeof(double), typeof(SelectionRectControl),
                                        new UIPropertyMetadata((double)0, new PropertyChangedCallback(OnSelectionRectChanged)));

        public static readonly DependencyProperty SelectionRectEndTimeProperty =
            DependencyProperty.Register("SelectionRectEndTime", typeof(double), typeof(SelectionRectControl),
                                        new UIPropertyMetadata((double)0, new PropertyChangedCallback(OnSelectionRectChanged)));

        public static readonly DependencyProperty SelectionRectTopPercentProperty =
            DependencyProperty.Register("SelectionRectTopPercent", typeof(double), typeof(SelectionRectControl),
                                        new UIPropertyMetadata((double)0, new PropertyChangedCallback(OnSelectionRectChanged)));

        public static readonly DependencyProperty SelectionRectBottomPercentProperty =
            DependencyProperty.Register("SelectionRectBottomPercent", typeof(double), typeof(SelectionRectControl),
                                        new UIPropertyMetadata((double)0, new PropertyChangedCallback(OnSelectionRectChanged)));

        #endregion


        public SelectionRectControl()
        {
            InitializeComponent();
            // A negative margin pushes the rectangle past the control's edges, and clipping cuts
            // that part off.
            ClipToBounds = true;
        }


        #region UIMediaViewFramework

        protected override void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Update();
        }

        protected override void OnTimeSpanChanged()
        {
            Update();
        }

        protected override void OnStartTimeChanged()
        {
            Update();
        }
        #endregion

        #region Property Methods

        #region View Binding Properties

        public double SelectionRectStartTime
        {
            get { return (double)GetValue(SelectionRectStartTimeProperty); }
            set { SetValue(SelectionRectStartTimeProperty, value); }
        }

        public double SelectionRectEndTime
        {
            get { return (double)GetValue(SelectionRectEndTimeProperty); }
            set { SetValue(SelectionRectEndTimeProperty, value); }
        }

        public double SelectionRectTopPercent
        {
            get { return (double)GetValue(SelectionRectTopPercentProperty); }
            set { SetValue(SelectionRectTopPercentProperty, value); }
        }

        public double SelectionRectBottomPercent
        {
            get { return (double)GetValue(SelectionRectBottomPercentProperty); }
            set { SetValue(SelectionRectBottomPercentProperty, value); }
        }

        private static void OnSelectionRectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SelectionRectControl).Update();
        }

        public double SelectionRectTop
        {
            get
            {
                // The percent value is used as a fraction of ActualHeight, so 0.25 with a height
                // of 200 gives 50. Before layout ActualHeight is 0, so the result is 0.
                return SelectionRectTopPercent * ActualHeight;
            }
        }

        public double SelectionRectBottom
        {
            get
            {
                return SelectionRectBottomPercent * ActualHeight;
            }
        }

        private void Update()
        {
            // Nothing is announced unless Visibility is Visible. The three properties are computed
            // on each read, so the next announcement made while visible gives current values.
            if (Visibility == Visibility.Visible)
            {
                OnPropertyChanged("SelectionRectMargin");
                OnPropertyChanged("SelectionRectTop");
                OnPropertyChanged("SelectionRectBottom");
            }
        }
        #endregion

        /// <summary>
        /// Builds the margin that places the rectangle inside the control. Left is the x of the
        /// earlier time, and right is the distance from the later time's x to the right edge. Start
        /// and end, and likewise top and bottom, are swapped when given in reverse, so a selection
        /// dragged leftwards or upwards still gives a correctly ordered rectangle.
        /// </summary>
        public Thickness SelectionRectMargin
        {
            get
            {
                double xstart = GetXFromTime((double)SelectionRectStartTime);
                double XLeft = xstart;
                double xend = GetXFromTime((double)SelectionRectEndTime);
                double XRight = ActualWidth - xend;
                // Example: with width 400, start at x 300 and end at x 100, the swap gives left
                // 100 and right 400 - 300 = 100.
                if (xstart > xend)
                {
                    XLeft = xend;
                    XRight = ActualWidth - xstart;
                }

                double TimeTop = SelectionRectTop;
                double TimeBottom = ActualHeight - SelectionRectBottom;
                // Example: with height 200, top fraction 0.8 and bottom 0.2 give 160 and 40. After
                // the swap the top margin is 40 and the bottom margin is 200 - 160 = 40.
                if (SelectionRectTop > SelectionRectBottom)
                {
                    TimeTop = SelectionRectBottom;
                    TimeBottom = ActualHeight - SelectionRectTop;
                }

                // 1st double XLeft, 2nd double TimeTop, 3rd double XRight, 4th double TimeBottom
                return new Thickness(XLeft, TimeTop, XRight, TimeBottom);
            }
        }

    }
    #endregion
}
