namespace NGStudio.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Braveren.AppFramework;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.Commands.Documents;
    using Xunit;

    /// <summary>
    /// Test double of the engine's document commands (the engine implements and registers the
    /// part 004 command interfaces): an open document is its file path, kept under its document ID.
    /// </summary>
    [Serializable]
    public abstract class DocumentCommandDouble : ICommandControl, ICommandContextOperator, ICommandInfo
    {
        public static readonly ConcurrentDictionary<uint, string> Documents = new ConcurrentDictionary<uint, string>();
        protected static int lastDocumentId;
        protected bool success;

        public abstract string Name { get; }
        public abstract Type CommandType { get; }
        public virtual bool IsWindable { get { return true; } }
        public string UniqueName { get { return Name; } }
        public string Description { get { return Name; } }
        public bool Simulate { get; set; }
        public double TriggerTime { get; set; }
        public ICommandInfo CustomCommandInfo { get { return this; } }
        public ICommand CancelSimulationCommand { get { return null; } }
        public bool IsPurged { get { return false; } }
        public bool SubCommand { get { return false; } }
        public bool ProvidesProgress { get { return false; } }
        public CommandContext OperationContext { get { return CommandContext.Empty; } }
        public bool Success { get { return success; } }
        public CommandExecutionMode ExecutionMode { get { return CommandExecutionMode.Execute; } }

        [field: NonSerialized]
        public event EventHandler<CommandExecutionProgressedEventArgs> Progress;

        public bool CanDo() { return true; }
        public bool CalculateCRC(out uint crc) { crc = 0; return false; }
        public bool QuerySuccess() { return success; }
        public ICommandError GetExecutionError() { return success ? null : new DocumentCommandError(); }
        public Dictionary<Type, object> GetAttachments() { return new Dictionary<Type, object>(); }
        public void Prologue() { }
        public void Epilogue() { }
        public abstract void Do();
        public abstract void Undo();
        public abstract void Redo();
    }

    [Serializable]
    public class DocumentCommandError : ICommandError
    {
    }

    [Serializable]
    public class OpenDocumentCommandDouble : DocumentCommandDouble, IOpenDocumentCommand, INewDocumentCommandInfo
    {
        public string FilePath { get; set; }
        public uint DocumentId { get; private set; }
        public override string Name { get { return "Open " + FilePath; } }
        public override Type CommandType { get { return typeof(IOpenDocumentCommand); } }

        public override void Do()
        {
            success = File.Exists(FilePath);
            if (success)
            {
                DocumentId = (uint)Interlocked.Increment(ref lastDocumentId);
                Documents[DocumentId] = FilePath;
            }
        }

        public override void Undo() { string path; success = Documents.TryRemove(DocumentId, out path); }
        public override void Redo() { Documents[DocumentId] = FilePath; success = true; }
    }

    [Serializable]
    public class SaveDocumentCommandDouble : DocumentCommandDouble, ISaveDocumentCommand
    {
        public uint DocumentId { get; set; }
        public string FilePath { get; set; }
        public bool Overwrite { get; set; }
        public uint ProjectAssetTypeId { get; set; }
        public bool ImportDocumentFile { get; set; }
        public override string Name { get { return "Save " + FilePath; } }
        public override Type CommandType { get { return typeof(ISaveDocumentCommand); } }
        public override bool IsWindable { get { return false; } }

        public override void Do()
        {
            string source;
            success = Documents.TryGetValue(DocumentId, out source) && (Overwrite || !File.Exists(FilePath));
            if (success)
                File.Copy(source, FilePath, true);
        }

        public override void Undo() { throw new NotSupportedException(); }
        public override void Redo() { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Part 004's document commands as the editors use them: created from the published command
    /// registry and run by a sequence of the published sequence manager.
    /// </summary>
    public class CommandsTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "CommandsTests" + Guid.NewGuid().ToString("N"));
        private readonly string project;
        private readonly ICommandRegistry registry;
        private readonly ICommandSequence sequence;

        public CommandsTests()
        {
            Directory.CreateDirectory(folder);
            project = Path.Combine(folder, "movie.proj");
            File.WriteAllText(project, "movie");

            Assert.Equal(ExtenderRegistration.Error.NoError, new Registration().Init());
            registry = PublicInterface.Get<ICommandRegistry>();
            registry.RegisterCommandClass(typeof(OpenDocumentCommandDouble));
            registry.RegisterCommandClass(typeof(SaveDocumentCommandDouble));
            sequence = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Editor " + folder, true, null);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private IOpenDocumentCommand Open()
        {
            IOpenDocumentCommand open = registry.CreateCommand<IOpenDocumentCommand>();
            open.FilePath = project;
            return open;
        }

        private uint[] OpenDocuments { get { return DocumentCommandDouble.Documents.Where(d => d.Value == project).Select(d => d.Key).ToArray(); } }

        [Fact]
        public void OpenDocumentCommandIsUndoneAndRedoneThroughTheSequence()
        {
            Assert.True(sequence.Execute(Open()));
            uint documentId = Assert.Single(OpenDocuments);
            Assert.Equal(1u, sequence.UndoCount);

            Assert.True(sequence.Wind(-1));
            Assert.Empty(OpenDocuments);

            Assert.True(sequence.Wind(1));
            Assert.Equal(new[] { documentId }, OpenDocuments);
        }

        [Fact]
        public void SynchronousSaveReportsItsOutcomeOnTheCallersCommandAndStaysOutOfTheHistory()
        {
            sequence.Execute(Open());
            string target = Path.Combine(folder, "saved.proj");

            ISaveDocumentCommand save = registry.CreateCommand<ISaveDocumentCommand>();
            save.DocumentId = Assert.Single(OpenDocuments);
            save.FilePath = target;
            sequence.Execute(save);
            ISaveDocumentCommand unknown = registry.CreateCommand<ISaveDocumentCommand>();
            unknown.DocumentId = uint.MaxValue;
            unknown.FilePath = Path.Combine(folder, "unknown.proj");
            sequence.Execute(unknown);

            Assert.True(save.QuerySuccess());
            Assert.Equal("movie", File.ReadAllText(target));
            Assert.False(unknown.QuerySuccess());
            Assert.Equal(1u, sequence.UndoCount);
        }

        [Fact]
        public void AsyncOpenHandsTheNewDocumentOnlyToTheExecutedEventsInfo()
        {
            CommandExecutedEventArgs executed = null;
            sequence.CommandExecuted += (s, e) => executed = e;
            var calledBack = new ManualResetEvent(false);
            IOpenDocumentCommand open = Open();

            sequence.ExecuteAsync(open, r => calledBack.Set(), null);

            Assert.True(calledBack.WaitOne(10000));
            Assert.Equal(typeof(IOpenDocumentCommand), executed.CustomCommandInfo.CommandType);
            INewDocumentCommandInfo info = Assert.IsAssignableFrom<INewDocumentCommandInfo>(executed.CustomCommandInfo);
            Assert.Equal(new[] { info.DocumentId }, OpenDocuments);
            Assert.Equal(0u, ((INewDocumentCommandInfo)open).DocumentId);
        }
    }
}
