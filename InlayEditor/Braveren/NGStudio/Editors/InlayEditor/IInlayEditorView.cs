using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.Editors.InlayEditor
{
    /// <summary>
    /// The view of an inlay editor model.
    /// </summary>
    public interface IInlayEditorView : IView
    {
        string Description { get; }
    }
}
