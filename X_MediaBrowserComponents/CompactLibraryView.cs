/*
 * A RichLibraryView that reports the view name CompactLibraryView and builds its UI on a
 * CompactLibraryControl.
 */
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    class CompactLibraryView : RichLibraryView
    {
        public override string ViewName
        {
            get { return "CompactLibraryView"; }
        }

        public CompactLibraryView(IModel model)
            : base(model, new CompactLibraryControl())
        {
        }
    }
}
