// Stand-in for the native media engine, which is outside this code: what every command of the
// engine stand-in shares (the command families of stubs/Engine derive from it). A command is its
// own command info, named after the command interface it implements; it runs once, as the command
// sequence asks, tells how it last ran (done, undone or redone), gives no progress or attachments,
// and can be undone and redone. On a read-only document it is not done: it fails with a
// DocumentReadOnlyError.
using System;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    [Serializable]
    public abstract class EngineCommand : ICommandControl, ICommandContextOperator, ICommandInfo
    {
        public abstract Type CommandType { get; }
        public string Name { get { return CommandType.Name; } }
        public string UniqueName { get { return Name; } }
        public string Description { get { return Name; } }
        public bool Simulate { get; set; }
        public double TriggerTime { get; set; }
        public ICommandInfo CustomCommandInfo { get { return this; } }
        public virtual ICommand CancelSimulationCommand { get { return null; } }
        public bool IsPurged { get { return false; } }
        public bool SubCommand { get { return false; } }
        public bool IsWindable { get { return true; } }
        public bool ProvidesProgress { get { return false; } }
        public bool Success { get; protected set; }
        public CommandExecutionMode ExecutionMode { get { return _mode; } }

        private CommandExecutionMode _mode = CommandExecutionMode.Execute;
        [NonSerialized]
        private ICommandError _error;

        /// <summary>
        /// The context of the document the command edits; a command of no document has none.
        /// </summary>
        public virtual CommandContext OperationContext { get { return CommandContext.Empty; } }

        [field: NonSerialized]
        public event EventHandler<CommandExecutionProgressedEventArgs> Progress;

        public abstract bool CanDo();
        public abstract void Do();
        public abstract void Undo();
        public abstract void Redo();
        public bool QuerySuccess() { return Success; }
        public ICommandError GetExecutionError() { return _error; }

        /// <summary>
        /// The command sequence's run: a document that is read-only is not edited.
        /// </summary>
        void ICommandControl.Do()
        {
            _mode = CommandExecutionMode.Execute;
            EngineDocument document = EngineDocument.Of(OperationContext);
            _error = document != null && document.IsReadOnly ? new DocumentReadOnlyError() : null;
            if (_error != null)
                Success = false;
            else
                Do();
        }

        void ICommandControl.Undo()
        {
            _mode = CommandExecutionMode.Undo;
            Undo();
        }

        void ICommandControl.Redo()
        {
            _mode = CommandExecutionMode.Redo;
            Redo();
        }

        public Dictionary<Type, object> GetAttachments() { return new Dictionary<Type, object>(); }
        public void Prologue() { }
        public void Epilogue() { }
        public bool CalculateCRC(out uint crc) { crc = 0; return false; }

        /// <summary>
        /// Registers the command classes with the published command registry.
        /// </summary>
        protected static void Register(params Type[] commandClasses)
        {
            ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
            if (registry == null)
                return;
            foreach (Type commandClass in commandClasses)
                registry.RegisterCommandClass(commandClass);
        }
    }
}
