/*
 * Supplies the lower media library view. The factory ranks a model as a perfect match only when it
 * is an IMediaLibraryModel and the hint's config is the string "lower", and Create wraps the model
 * in a LowerLibraryView. The view builds its LowerLibraryControl lazily on the first read of
 * UIElement, binds it to the model, and VisibleRows forwards to that control.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public class LowerLibraryViewFactory : IViewFactory
    {
        #region IViewFactory Members

        public IView Create(IModel model, MvViewHint hint)
        {
            return new LowerLibraryView(model);
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {

            if (model is IMediaLibraryModel)
            {
                // A null config casts to null and compares unequal, giving MisMatch; a config of
                // any other type makes the cast throw.
                if 	((string)(hint.config) == "lower")
                {
                    return MvRanking.PerfectMatch;
                }
            }

            return MvRanking.MisMatch;
        }

        #endregion IViewFactory Members
    }

    internal class LowerLibraryView : View, ILowerLibraryView
    {
        private LowerLibraryControl _viewControl;

        #region ILowerLibraryView Interface

        /// <summary>
        /// Return the name of the viewname
        /// </summary>
        public override string ViewName
        {
            get { return "LowerLibraryView"; }
        }

        /// <summary>
        /// Render this object and return a FrameworkElement
        /// </summary>
        public override FrameworkElement UIElement
        {
            get
            {
                // The control is created once and reused, so every read returns the same control
                // with the model as its DataContext.
                if (_viewControl == null)
                {
                    _viewControl = new LowerLibraryControl();

                    _viewControl.DataContext = this.Model;
                }

                return _viewControl;
            }
        }

        // Set Visible browser rows in the browser
        public int VisibleRows
        {
            // Both accessors use the control made by UIElement, so UIElement must be read before
            // VisibleRows is used.
            get { return _viewControl.VisibleRowCount; }
            set { _viewControl.VisibleRowCount = value; }
        }

        #endregion ILowerLibraryView Interface

        public LowerLibraryView(IModel model)
        {
            Model = model;            
        }
    }
}
