namespace NGStudio.Tests
{
    using System;
    using System.IO;
    using System.Threading;
    using Braveren.AppFramework;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.Commands.Documents;
    using Xunit;

    /// <summary>
    /// Part 004's document commands as the editors run them: made by the published command
    /// registry, which the engine gives its commands, and run by a sequence of the published
    /// sequence manager.
    /// </summary>
    [Collection("Engine")]
    public class CommandsTests : IDisposable
    {
        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly string _folder = TestSetup.NewFolder("commands");

        public CommandsTests()
        {
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine));
        }

        public void Dispose()
        {
            TestSetup.ShutDown(_host);
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// As the title editor opens a file (its Open command, then DoOnCommandExecuted): the
        /// sequence's worker runs a copy of the command, and the opened document comes with the
        /// executed event's info.
        /// </summary>
        [Fact]
        public void AnOpenRunByTheWorkerHandsTheOpenedDocumentToTheExecutedEvent()
        {
            IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
            string path = Path.Combine(_folder, "Holiday.Movie.axp");
            Assert.True(documents.SaveDocument(documents.NewSequenceDocument(1, new VideoFormat(), new AudioFormat(), path), path, false, false, false));
            ICommandSequence sequence = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Editor " + _folder, true, null);
            CommandExecutedEventArgs executed = null;
            sequence.CommandExecuted += (s, e) => executed = e;
            ManualResetEvent calledBack = new ManualResetEvent(false);
            IOpenDocumentCommand open = PublicInterface.Get<ICommandRegistry>().CreateCommand<IOpenDocumentCommand>();
            open.FilePath = path;

            sequence.ExecuteAsync(open, r => calledBack.Set(), null);

            Assert.True(calledBack.WaitOne(10000));
            Assert.Equal(typeof(IOpenDocumentCommand), executed.CustomCommandInfo.CommandType);
            INewDocumentCommandInfo info = Assert.IsAssignableFrom<INewDocumentCommandInfo>(executed.CustomCommandInfo);
            Assert.Equal(path, documents.GetDocument(info.DocumentId).FileName);
        }
    }
}
