using System;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.Editors.SoundstageEditor
{
    /// <summary>
    /// The soundstage editor as its save states use it: the variation it writes, and the saves of
    /// the library song.
    /// </summary>
    interface ISoundstageEditorModel : IEditorModel
    {
        string SelectionName { get; }
        IDocument Document { get; }

        bool SetVariation(string name);
        bool SetSequenceVariation(string name);
        void SaveSong();
        bool SaveAsSong();
    }

    /// <summary>
    /// What the editor's main button does, and says, where the edited song came from.
    /// </summary>
    interface ISoundstageEditorState
    {
        string CommandText { get; }
        ICommand Command { get; }
        object ToolTipCaption { get; }
        object ToolTipContent { get; }
        bool IsSaveAsEnabled { get; }
    }

    /// <summary>
    /// Asks the view for the name of a song to save; Result true takes Name.
    /// </summary>
    public class NameRequestEventArgs : EventArgs
    {
        public string Name { get; set; }
        public bool? Result { get; set; }
    }
}
