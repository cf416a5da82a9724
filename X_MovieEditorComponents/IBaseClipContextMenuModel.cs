/*
 * Base for clip context menu models: a model with a settable ISequenceClipModel.
 */
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  public interface IBaseClipContextMenuModel : IModel
  {
    ISequenceClipModel ClipModel { get; set; }
  }

}
