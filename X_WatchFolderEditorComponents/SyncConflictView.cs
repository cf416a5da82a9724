/*
 * Shows a SyncConflictModel by giving it as DataContext to a SyncConflictViewControl that is
 * created on first use.
 */
using Braveren.AppFramework.WPF;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.WatchFolderEditor
{
    internal class SyncConflictView : View
    {
        private SyncConflictViewControl _viewControl;

        public override string ViewName => "SyncConflictView";

        public override FrameworkElement UIElement
        {
            get
            {
                if (_viewControl == null)
                    _viewControl = new SyncConflictViewControl();

                return _viewControl;
            }
        }

        public override IModel Model
        {
            set
            {
                base.Model = value;
                // Reading UIElement creates the control if needed, so setting Model in the
                // constructor already binds it.
                UIElement.DataContext = value;
            }
        }

        public SyncConflictView(IModel model)
        {
            Model = model;
        }
    }
}
