/*
 * Title editor model contract whose only member is a command that opens a nested editor.
 */
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using Braveren.AppFramework;

namespace Braveren.NGStudio.Api
{
    public interface ITitleEditorModel
    {
        ICommand OpenNestedEditorCommand { get; }
    }
}
