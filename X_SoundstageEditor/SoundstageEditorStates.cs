using System.Collections.Generic;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.Editors.SoundstageEditor
{
    /// <summary>
    /// Base of the save states that SoundstageEditorModel.SetState picks: the main button's text
    /// and tooltip are the strings under the state's key, and the button runs Execute.
    /// </summary>
    abstract class SoundstageEditorState : ISoundstageEditorState
    {
        private readonly string _key;

        protected SoundstageEditorState(ISoundstageEditorModel model, string key)
        {
            Model = model;
            _key = "SoundStage.SoundstageEditorModel." + key;
            Command = new ModelCommand(parameter => Execute());
        }

        protected ISoundstageEditorModel Model { get; private set; }

        public string CommandText { get { return StringTranslator.GetString(_key); } }
        public ICommand Command { get; private set; }
        public object ToolTipCaption { get { return CommandText; } }
        public object ToolTipContent { get { return StringTranslator.GetString(_key + ".ToolTip"); } }

        /// <summary>
        /// Save As makes a new song of the library, so it is offered for library songs only.
        /// </summary>
        public virtual bool IsSaveAsEnabled { get { return true; } }

        protected abstract void Execute();
    }

    /// <summary>
    /// A song of the library: the button saves the selection over it.
    /// </summary>
    class SaveState : SoundstageEditorState
    {
        public SaveState(ISoundstageEditorModel model) : base(model, "Save") { }

        protected override void Execute() { Model.SaveSong(); }
    }

    /// <summary>
    /// A new song of the library: it is not saved over; the button saves it under a new name.
    /// </summary>
    class SaveNewSongState : SoundstageEditorState
    {
        public SaveNewSongState(ISoundstageEditorModel model) : base(model, "SaveNewSong") { }

        public override bool IsSaveAsEnabled { get { return false; } }

        protected override void Execute() { Model.SaveAsSong(); }
    }

    /// <summary>
    /// A clip in a document: the button writes the selection into the clip and closes the editor.
    /// </summary>
    class AcceptChangesState : SoundstageEditorState
    {
        public AcceptChangesState(ISoundstageEditorModel model) : base(model, "AcceptChanges") { }

        public override bool IsSaveAsEnabled { get { return false; } }

        protected override void Execute()
        {
            if (Accept())
            {
                Model.Shutdown();
            }
        }

        /// <summary>
        /// The clip keeps its name.
        /// </summary>
        protected virtual bool Accept() { return Model.SetSequenceVariation(null); }
    }

    /// <summary>
    /// A new clip in a document: as AcceptChangesState, and the clip takes the selection's name.
    /// </summary>
    class AcceptChangesNewSongState : AcceptChangesState
    {
        public AcceptChangesNewSongState(ISoundstageEditorModel model) : base(model) { }

        protected override bool Accept() { return Model.SetSequenceVariation(Model.SelectionName); }
    }

    /// <summary>
    /// A song of the library opened by a nested editor host (e.g. the movie's timeline): the button
    /// writes the selection into the song, puts the song into the host and closes the editor.
    /// </summary>
    class AddToMovieState : SoundstageEditorState
    {
        public AddToMovieState(ISoundstageEditorModel model) : base(model, "AddToMovie") { }

        protected override void Execute()
        {
            IModel parent = Model.ParentModel;
            if (parent is IEditorModel)
            {
                parent = parent.FindRootModel();
            }
            INestedObjectEditorHost host = parent as INestedObjectEditorHost;
            if (host != null && Model.SetVariation(null))
            {
                host.InsertNewObject(new List<ID> { Model.Document.RootObjectId });
                Model.Shutdown();
            }
        }
    }
}
