/*
 * Tests run commands through the registry and sequence manager that Registration.Init publishes,
 * and each test gets a fresh instance with its own key. NoteCommand writes its effects into static
 * dictionaries under that key, so the tests read what Do, Undo and Redo did from outside the
 * command object. The Notes property takes a locked snapshot of that list, and most assertions
 * compare it with the expected notes. The context-lock test reaches an internal type through
 * reflection, because it has no public entry point.
 */
namespace NGStudio.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using Braveren.AppFramework;
    using Braveren.TaltaNia;
    using Xunit;

    /// <summary>
    /// NoteCommand reports this interface as its CommandType, and tests ask the registry for
    /// commands by it and set the behaviour flags through it.
    /// </summary>
    public interface INoteCommand : ICommand
    {
        string Key { get; set; }
        string Note { get; set; }
        /// <summary>
        /// Fail makes Do report failure without adding the note. Throws makes Do throw before
        /// success is set. UndoFails makes Undo report failure and keep the note.
        /// </summary>
        bool Fail { get; set; }
        bool Throws { get; set; }
        bool UndoFails { get; set; }
        bool Windable { get; set; }
    }

    /// <summary>
    /// Test command: Do adds its note to the list kept under its key, Undo removes it, Redo adds it
    /// again. Its state lives outside the object, since the sequence runs serialized copies.
    /// </summary>
    [Serializable]
    public class NoteCommand : CommandDouble, INoteCommand
    {
        /// <summary>
        /// Holds one list per key. The lists are plain List&lt;string&gt;, so every read and write
        /// locks the list instance itself.
        /// </summary>
        public static readonly ConcurrentDictionary<string, List<string>> Notes = new ConcurrentDictionary<string, List<string>>();
        /// <summary>
        /// Keeps the managed thread id of the last Do for each key, so a test can tell which thread
        /// ran it.
        /// </summary>
        public static readonly ConcurrentDictionary<string, int> DoThreads = new ConcurrentDictionary<string, int>();

        public string Key { get; set; }
        public string Note { get; set; }
        public bool Fail { get; set; }
        public bool Throws { get; set; }
        public bool UndoFails { get; set; }
        /// <summary>
        /// Defaults to true, so a command enters the undo history unless a test clears this.
        /// </summary>
        public bool Windable { get; set; } = true;

        public override string Name { get { return "Note " + Note; } }
        /// <summary>
        /// The cancel command is an ordinary NoteCommand on the same key. Its Do appends "cancelled
        /// " plus the note, for example "cancelled P".
        /// </summary>
        public override ICommand CancelSimulationCommand { get { return new NoteCommand { Key = Key, Note = "cancelled " + Note }; } }
        public override bool IsWindable { get { return Windable; } }
        public override Type CommandType { get { return typeof(INoteCommand); } }

        /// <summary>
        /// GetOrAdd creates the list on first use and returns the same instance afterwards, which
        /// is what makes locking on it meaningful.
        /// </summary>
        public static List<string> Of(string key) { return Notes.GetOrAdd(key, k => new List<string>()); }

        /// <summary>
        /// The checksum comes from the hash of Key+Note. Two commands with the same key and note
        /// therefore get equal checksums within one process, and the preview test relies on that to
        /// see a repeat skipped.
        /// </summary>
        public override bool CalculateCRC(out uint crc) { crc = (uint)(Key + Note).GetHashCode(); return true; }

        public override void Do()
        {
            // This is recorded before the Throws check, so a throwing Do still leaves its thread
            // id.
            DoThreads[Key] = Thread.CurrentThread.ManagedThreadId;
            if (Throws)
                throw new InvalidOperationException("Note " + Note + " throws");
            // Sets the inherited success flag. With Fail set, nothing is added and Execute returns
            // false.
            success = !Fail;
            if (success)
                lock (Of(Key)) Of(Key).Add(Note);
        }

        /// <summary>
        /// With UndoFails set, the note stays in the list and the undo reports failure.
        /// </summary>
        public override void Undo() { success = !UndoFails; if (success) lock (Of(Key)) Of(Key).Remove(Note); }
        /// <summary>
        /// Redo appends the note again and always succeeds. For example, after Wind(-2) empties [A,
        /// B], Wind(1) gives [A].
        /// </summary>
        public override void Redo() { lock (Of(Key)) Of(Key).Add(Note); success = true; }
    }

    /// <summary>
    /// Part 015's command framework as the program reaches it: Registration publishes the command
    /// registry and the sequence manager, the registry creates commands, sequences run them. The
    /// rules of the sequence beyond doing and winding are checked with a command of the test's
    /// own: the engine stand-in's commands are all windable, compute no checksum and report an
    /// error only for a read-only document (the native engine's have all these).
    /// </summary>
    [Collection("Engine")]
    public class CommandFrameworkTests
    {
        /// <summary>
        /// xUnit builds one instance per test, so each test gets its own key, which separates its
        /// notes and its context names from the other tests.
        /// </summary>
        private readonly string key = Guid.NewGuid().ToString("N");
        private readonly ICommandRegistry registry;
        private readonly ICommandSequenceManager manager;

        public CommandFrameworkTests()
        {
            Assert.Equal(ExtenderRegistration.Error.NoError, new Registration().Init());
            registry = PublicInterface.Get<ICommandRegistry>();
            manager = PublicInterface.Get<ICommandSequenceManager>();
            registry.RegisterCommandClass(typeof(NoteCommand));
        }

        private INoteCommand Note(string note)
        {
            // The registry creates the instance, so it is of the registered class. Setting Key
            // sends its effects to this test's list.
            INoteCommand cmd = registry.CreateCommand<INoteCommand>();
            cmd.Key = key;
            cmd.Note = note;
            return cmd;
        }

        /// <summary>
        /// Copies the list under its lock, so assertions compare a fixed snapshot while a worker
        /// may still be writing.
        /// </summary>
        private List<string> Notes { get { lock (NoteCommand.Of(key)) return NoteCommand.Of(key).ToList(); } }

        [Fact]
        public void WindingRefusesMissingStepsAndANewCommandDropsTheRedoHistory()
        {
            ICommandSequence seq = manager.CreateCommandSequence("Edit " + key, null);
            seq.Execute(Note("A"));
            seq.Execute(Note("B"));

            // With two steps done, winding back three is out of range and winding zero is refused.
            // Neither call touches the notes.
            Assert.False(seq.Wind(-3));
            Assert.False(seq.Wind(0));
            Assert.Equal(new[] { "A", "B" }, Notes);

            // Undoes B and then A, which empties the list. Wind(1) then redoes only A, leaving B
            // as the one redo step.
            Assert.True(seq.Wind(-2));
            Assert.Empty(Notes);
            Assert.True(seq.Wind(1));
            Assert.Equal("Note A", seq.QueryWindInfo(-1).Name);
            Assert.Equal("Note B", seq.QueryWindInfo(1).Name);

            // A new command after an undo drops B from the redo side: the notes become [A, C],
            // RedoCount is 0 and UndoCount is 2.
            seq.Execute(Note("C"));
            Assert.Equal(new[] { "A", "C" }, Notes);
            Assert.Equal(0u, seq.RedoCount);
            Assert.Equal(2u, seq.UndoCount);
            Assert.Null(seq.QueryWindInfo(1));
        }

        /// <summary>
        /// Records every error it is given and returns true for each one.
        /// </summary>
        private class RecordingErrorHandler : ICommandErrorHandler
        {
            public readonly List<ICommandError> Errors = new List<ICommandError>();
            public bool Process(ICommandError error) { Errors.Add(error); return true; }
        }

        [Fact]
        public void FailedAndNotWindableCommandsStayOutOfTheHistoryAndFailuresReachTheErrorHandler()
        {
            ICommandSequence seq = manager.CreateCommandSequence("Edit " + key, true, null);
            var handler = new RecordingErrorHandler();
            seq.RegisterErrorHandler(handler);

            INoteCommand failing = Note("F");
            failing.Fail = true;
            seq.Execute(failing);
            INoteCommand once = Note("N");
            once.Windable = false;
            seq.Execute(once);

            // F added nothing and stayed out of the history. N ran but is not windable, so
            // UndoCount stays 0. Only F's failure reaches the handler, as a single
            // CommandDoubleError.
            Assert.Equal(new[] { "N" }, Notes);
            Assert.Equal(0u, seq.UndoCount);
            Assert.IsType<CommandDoubleError>(Assert.Single(handler.Errors));
        }

        [Fact]
        public void ACommandThatFailsOrThrowsReportsItAndTheNextCommandStillRuns()
        {
            ICommandSequence seq = manager.CreateCommandSequence("Edit " + key, null);
            INoteCommand failing = Note("F");
            failing.Fail = true;
            Assert.False(seq.Execute(failing));

            INoteCommand throwing = Note("T");
            throwing.Throws = true;
            // An exception from Do reaches the synchronous caller, and the sequence still runs the
            // next command.
            Assert.Throws<InvalidOperationException>(() => seq.Execute(throwing));
            Assert.True(seq.Execute(Note("A")));

            var calledBack = new ManualResetEvent(false);
            // When run asynchronously, the throwing command's callback still fires and B still
            // runs afterwards. F and T added nothing, so the notes are [A, B].
            seq.ExecuteAsync(throwing, r => calledBack.Set(), null);
            Assert.True(calledBack.WaitOne(10000));
            Assert.True(seq.Execute(Note("B")));
            Assert.Equal(new[] { "A", "B" }, Notes);
        }

        [Fact]
        public void AnUndoThatIsRefusedOrFailsReturnsFalseAndLeavesTheHistory()
        {
            ICommandSequence seq = manager.CreateCommandSequence("Edit " + key, null);
            seq.Execute(Note("A"));
            INoteCommand preview = Note("P");
            // A preview runs Do, so P appears in the notes, but UndoCount below shows it is not
            // counted in the history.
            preview.Simulate = true;
            seq.Execute(preview);

            // Undo is refused while a preview is in progress.
            Assert.False(seq.Wind(-1));
            Assert.Equal(1u, seq.UndoCount);
            Assert.Equal(0u, seq.RedoCount);

            INoteCommand stuck = Note("B");
            stuck.UndoFails = true;
            seq.Execute(stuck);
            // B's undo fails, so Wind(-1) returns false. B stays in the notes and both counts keep
            // their values.
            Assert.False(seq.Wind(-1));
            Assert.Equal(new[] { "A", "P", "B" }, Notes);
            Assert.Equal(2u, seq.UndoCount);
            Assert.Equal(0u, seq.RedoCount);
        }

        [Fact]
        public void AnExecutedListenerThatThrowsLeavesTheWorkerRunningTheNextCommand()
        {
            ICommandSequence seq = manager.CreateCommandSequence("Edit " + key, null);
            int raised = 0;
            var firstRaised = new ManualResetEvent(false);
            seq.CommandExecuted += (s, e) =>
            {
                // The event is raised off the test thread, so the counter uses Interlocked. Only
                // the first raise throws.
                if (Interlocked.Increment(ref raised) == 1)
                {
                    firstRaised.Set();
                    throw new InvalidOperationException("listener");
                }
            };

            seq.ExecuteAsync(Note("A"), null, null);
            Assert.True(firstRaised.WaitOne(10000));
            var calledBack = new ManualResetEvent(false);
            // B is queued after the listener threw, and its callback firing shows that the worker
            // kept running commands.
            seq.ExecuteAsync(Note("B"), r => calledBack.Set(), null);

            Assert.True(calledBack.WaitOne(10000));
            Assert.Equal(new[] { "A", "B" }, Notes);
        }

        [Fact]
        public void ExecuteAsyncRunsOnTheWorkerThenRaisesExecutedAndCallsBack()
        {
            ICommandSequence seq = manager.CreateCommandSequence("Edit " + key, null);
            CommandExecutedEventArgs executed = null;
            seq.CommandExecuted += (s, e) => executed = e;
            var calledBack = new ManualResetEvent(false);
            object state = new object();

            // The state object passed here comes back as the result's AsyncState.
            IAsyncResult result = seq.ExecuteAsync(Note("A"), r => calledBack.Set(), state);

            Assert.True(calledBack.WaitOne(10000));
            Assert.True(result.IsCompleted);
            Assert.Same(state, result.AsyncState);
            // Do ran on a thread other than the test's own.
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, NoteCommand.DoThreads[key]);
            Assert.True(executed.ExecutionSuccess);
            // The event's info carries the CommandType that NoteCommand overrides.
            Assert.Equal(typeof(INoteCommand), executed.CustomCommandInfo.CommandType);
            Assert.Equal(new[] { "A" }, Notes);
            Assert.Equal(1u, seq.UndoCount);
        }

        [Fact]
        public void PreviewsStayOutOfTheHistoryRepeatsAreSkippedAndCancelRunsTheCancelCommand()
        {
            ICommandSequence seq = manager.CreateCommandSequence("Edit " + key, null);
            // Three previews with the same key and note, so they have equal checksums.
            for (int i = 0; i < 3; i++)
            {
                INoteCommand preview = Note("P");
                preview.Simulate = true;
                seq.Execute(preview);
            }

            // The first preview sets no checksum, so only the third, equal to the second, is skipped.
            Assert.Equal(new[] { "P", "P" }, Notes);
            Assert.Equal(0u, seq.UndoCount);
            // Cancelling runs the cancel command, which appends "cancelled P" and also stays out
            // of the history. A second cancel returns false because there is nothing left to
            // cancel.
            Assert.True(seq.CancelSimulation());
            Assert.Equal(new[] { "P", "P", "cancelled P" }, Notes);
            Assert.Equal(0u, seq.UndoCount);
            Assert.False(seq.CancelSimulation());
        }

        [Fact]
        public void SequenceRefusesCallsFromOtherThreadsAndASecondSequenceForOneContext()
        {
            ICommandSequence seq = manager.CreateCommandSequence("Edit " + key, null);
            Exception fromOtherThread = null;
            // A sequence called from a thread other than its creator throws
            // InvalidOperationException and runs nothing, so the notes stay empty.
            var other = new Thread(() => { try { seq.Execute(Note("A")); } catch (Exception e) { fromOtherThread = e; } });
            other.Start();
            other.Join();

            Assert.IsType<InvalidOperationException>(fromOtherThread);
            Assert.Empty(Notes);

            var context = new CommandContext(key);
            ICommandSequence first = manager.CreateCommandSequence(context, "Document " + key);
            // A second sequence for an equal context is refused while the first one exists.
            Assert.Throws<InvalidOperationException>(() => manager.CreateCommandSequence(new CommandContext(key), "Again"));
            // Keeps first reachable, so it cannot be collected before this point.
            GC.KeepAlive(first);
        }

        /// <summary>
        /// The framework's context lock, tried with no timeout on a context that another owner holds,
        /// or on one that overlaps it, gives false at once; once it is free the other owner gets it.
        /// </summary>
        [Fact]
        public void AContextLockTriedWithNoTimeoutOnAHeldContextGivesFalseAtOnce()
        {
            Type locks = typeof(Registration).Assembly.GetType("Braveren.TaltaNia.CommandContextLock");
            // Three arguments (context, owner, timeout) call TryLock, and two arguments (context,
            // owner) call Unlock. Both are non-public static methods.
            Func<object[], object> call = args => locks.GetMethod(args.Length == 3 ? "TryLock" : "Unlock", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
            var context = new CommandContext(key);
            object holder = new object(), other = new object();
            // holder takes the lock with timeout 0.
            Assert.True((bool)call(new object[] { context, holder, 0 }));

            foreach (CommandContext wanted in new[] { new CommandContext(key), new CommandContext(key, "clip") })
            {
                // The attempt runs on another task. Finishing within 5000 ms shows it returned
                // instead of waiting.
                Task<object> tried = Task.Run(() => call(new object[] { wanted, other, 0 }));
                Assert.True(tried.Wait(5000));
                Assert.False((bool)tried.Result);
            }
            // After holder releases, other acquires the lock at once and then releases it too.
            call(new object[] { context, holder });
            Assert.True((bool)call(new object[] { context, other, 0 }));
            call(new object[] { context, other });
        }

        [Fact]
        public void RegistryRefusesClassesThatAreNoSerializableCommandsAndCreatesNothingUnregistered()
        {
            // string is not a command. UnserializableNoteCommand is refused because
            // SerializableAttribute is not inherited, so the subclass is not serializable.
            Assert.Throws<ArgumentException>(() => registry.RegisterCommandClass(typeof(string)));
            Assert.Throws<ArgumentException>(() => registry.RegisterCommandClass(typeof(UnserializableNoteCommand)));
            // Asking for an interface that no registered class implements returns null.
            Assert.Null(registry.CreateCommand<IUnregisteredCommand>());
        }

        public interface IUnregisteredCommand : ICommand
        {
        }

        private class UnserializableNoteCommand : NoteCommand
        {
        }
    }
}
