using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    // The models of the attributes panel's sections; the panel hands each the titler adapter and
    // the document (IBaseTitleEditorModel).
    public interface ILookAttributesModel : IModel, IBaseTitleEditorModel
    {
    }

    public interface IBackgroundAttributesModel : IModel, IBaseTitleEditorModel
    {
    }

    public interface IStereoscopicAttributesModel : IModel, IBaseTitleEditorModel
    {
    }

    public interface IMenuButtonAttributesModel : IModel, IBaseTitleEditorModel
    {
    }

    // The views of the title editor's components.
    public interface IIMGPlayerView : IView
    {
    }

    public interface ITitlePlayerView : IIMGPlayerView
    {
    }

    public interface IDVDPlayerView : IIMGPlayerView
    {
    }

    public interface ITitleToolbarView : IView
    {
    }

    public interface ILayerListView : IView
    {
    }

    public interface IAttributesPanelView : IView
    {
    }

    public interface IFontAttributesView : IView
    {
    }

    public interface IBackgroundAttributesView : IView
    {
    }

    public interface IMenuButtonAttributesView : IView
    {
    }
}

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// Tells that a command of a model has run to its end.
    /// </summary>
    public delegate void CommandCompletedEventHandler(object sender);
}
