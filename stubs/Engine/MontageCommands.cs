// Stand-in for the native media engine, which is outside this code: the two engine commands outside
// the title commands that the title editor creates: the shift of a montage input's start (part
// 004's IMontageShiftInputCommand, which the title's background, look and stereoscopic panels run
// on the title's inputs) and the opening of a document from its file (IOpenDocumentCommand, the
// title editor's Open). The montage editor's own commands are not here: the stand-in knows no
// operator, so no object of its documents is a montage and the montage editor never opens.
using System;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands.Documents;

namespace EngineStandIn
{
    /// <summary>
    /// Shifts where an input of a montage, or of a title (its video background and fills are its
    /// inputs), begins. No object of the stand-in's documents has inputs (the engine's montage and
    /// title operators, which give an object its inputs, are not in this code, and the titler's
    /// media fills refer to none), so the input that the caller names is not there: the command
    /// can't be done and fails, as the engine's does for a missing input, and is kept for no undo.
    /// A shift previewed while the input is scrubbed changes nothing, so its cancel command (a
    /// shift of nothing) takes nothing back.
    /// </summary>
    [Serializable]
    public class MontageShiftInputCommand : EngineCommand, IMontageShiftInputCommand, ICommandControl
    {
        public static void Register()
        {
            Register(typeof(MontageShiftInputCommand), typeof(OpenDocumentCommand));
        }

        public override Type CommandType { get { return typeof(IMontageShiftInputCommand); } }
        public ID TargetObjectId { set { } }
        public Int32 InputId { set { } }
        public MTime TimeShift { set { } }

        public override ICommand CancelSimulationCommand
        {
            get { return new MontageShiftInputCommand { Simulate = true }; }
        }

        public override bool CanDo() { return false; }
        public override void Do() { Success = false; }
        public override void Undo() { throw new NotSupportedException(); }
        public override void Redo() { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Opens a document from its file: the document manager opens the files that it reads
    /// (DocumentFiles.cs), and the command's info names the new document. Undo leaves the
    /// document open: whoever opened it closes it.
    /// </summary>
    [Serializable]
    public class OpenDocumentCommand : DocumentCommand, IOpenDocumentCommand, INewDocumentCommandInfo
    {
        private string _filePath;

        public override Type CommandType { get { return typeof(IOpenDocumentCommand); } }
        public string FilePath { set { _filePath = value; } }
        public uint DocumentId { get; private set; }

        public override bool CanDo()
        {
            return Documents != null && !string.IsNullOrEmpty(_filePath);
        }

        public override void Do()
        {
            DocumentId = CanDo() ? Documents.OpenDocument(_filePath, false) : uint.MaxValue;
            Success = DocumentId != uint.MaxValue;
        }

        public override void Undo() { }
        public override void Redo() { }
    }
}
