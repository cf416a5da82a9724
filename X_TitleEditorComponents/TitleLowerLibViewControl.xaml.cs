/*
 * Code-behind for the lower-library panel. It sets the model as DataContext, hides the motions
 * button when the EditableMotions feature is off, and lets the user drag a resize grip to change
 * how many rows the attached lower-library view shows. Mouse down on the grip captures the mouse,
 * each move while captured may add or remove one row, and mouse up releases it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.ElromexTools;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    public partial class TitleLowerLibViewControl : UserControl
    {
        private IView _lowerLibraryView;
        private Point drag_startpos;
        private int drag_startrows;
        private bool drag_isdragging = false;
        /// <summary>
        /// The distance in pixels beyond the grip that the pointer must pass before a move changes
        /// the row count.
        /// </summary>
        private int drag_pixelsstep = 50;

        public TitleLowerLibViewControl(IModel model) 
        {
            // Assigned before InitializeComponent so XAML bindings find the model as soon as they
            // load.
            DataContext = model;
            InitializeComponent();
            // Hide the motions button when the feature is not licensed.
            IPixieHandler pixieHandler = PublicInterface.Get<IPixieHandler>();
            if (!pixieHandler.IsFeatureEnabled(PixieFeatureenum.EditableMotions))
            {
                MotionsButton.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        public IView LowerLibraryView
        {
            get { return _lowerLibraryView; }
            set { _lowerLibraryView = value; }
        }

        private void ResizeGrip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var view = this.LowerLibraryView as Api.ILowerLibraryView; 
            if (view != null)
            {
                drag_startrows = view.VisibleRows;
                drag_startpos = e.GetPosition(LowerLibraryControlBorder);
                // The drag is flagged only if capture succeeds, so no rows change when another
                // element holds the mouse.
                drag_isdragging = (sender as UIElement).CaptureMouse();
            }
        }

        private void ResizeGrip_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            (sender as UIElement).ReleaseMouseCapture();
            drag_isdragging = false;
        }

        private void ResizeGrip_MouseMove(object sender, MouseEventArgs e)
        {
            var view = this.LowerLibraryView as Api.ILowerLibraryView; 
            if (drag_isdragging)
            {
                // Measured from the grip itself, not from the start point. With a step of 50, a
                // pointer held at Y=60 adds one row on every move event, and at Y=-60 removes one.
                var p = e.GetPosition(sender as UIElement);
                if (p.Y > drag_pixelsstep)
                {
                    if (view != null)
                    {
                        view.VisibleRows += 1;
                    }
                }
                else
                {
                    if (p.Y < -drag_pixelsstep)
                    {
                        // The row count never drops below one.
                        if ((view != null) && (view.VisibleRows > 1))
                        {
                            view.VisibleRows -= 1;
                        }
                    }
                }
            }
        }
    }
}
