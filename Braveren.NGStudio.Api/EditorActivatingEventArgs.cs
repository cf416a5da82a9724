/*
 * Event arguments carrying the editor model being activated; the model is set once in the
 * constructor and is read-only to handlers.
 */
using System;
using AF = Braveren.AppFramework;
using AM = Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    public class EditorActivatingEventArgs : EventArgs
    {
        public IEditorModel EditorModel { get; private set; }

        public EditorActivatingEventArgs(IEditorModel editorModel)
        {
            EditorModel = editorModel;
        }
    }
}
