/*
 * Bindable model exposing add, delete and delete-all keyframe commands for a context menu.
 */
using System.Windows.Input;

using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  public interface IKeyframeContextMenuModel : IModel
  {
    ICommand AddKeyframeCommand { get; }
    ICommand DeleteKeyframeCommand { get; }
    ICommand DeleteAllKeyframesCommand { get; }
  }
}
