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
    public abstract class DocumentCommandDouble : CommandDouble
    {
        public static readonly ConcurrentDictionary<uint, string> Documents = new ConcurrentDictionary<uint, string>();
        protected static int lastDocumentId;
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

        public override void Undo() { throw new NotSupportedException(); }
        public override void Redo() { throw new NotSupportedException(); }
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
