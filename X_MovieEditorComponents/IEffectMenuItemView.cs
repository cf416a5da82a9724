/*
 * View side of one effect menu entry: a name and edit, delete and find source commands, the same
 * shape as IEffectItemModel.
 */
using System.Windows.Input;

using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  public interface IEffectMenuItemView
  {
    #region Effect
    string Name { get; }
    ICommand EditCommand { get; }
    ICommand DeleteCommand { get; }
    ICommand FindSourceCommand { get; }
    #endregion Effect
  }
}
