using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.Editors.InlayEditor
{
    /// <summary>
    /// Registers the inlay editor's view, so that an InlayEditorModel gets its InlayEditorView.
    /// </summary>
    public class InlayEditorRegistration : ExtenderRegistration
    {
        public override Error Init()
        {
            ModelViewManager.RegisterView(new InlayEditorViewFactory());
            return Error.NoError;
        }
    }
}
