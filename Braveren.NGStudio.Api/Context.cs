/*
 * Pairs a document with a command sequence for posting commands, and defines ExportType, an
 * immutable pair of display name and target GUID. AsSequence looks up the document's root object
 * and returns it as ISequence. PostCommand starts asynchronous execution only when the sequence
 * grants the context lock.
 */
using Braveren.TaltaNia;
using Braveren.AppFramework;

namespace Braveren.NGStudio.Api
{
    public class Context : IContext
    {
        IDocument _document;
        ICommandSequence _cmdSequence;

        public Context(IDocument comp, ICommandSequence cmdSeq)
        {
            _document = comp;
            _cmdSequence = cmdSeq;
        }

        public IDocument Document
        {
            get
            {
                return _document;
            }
        }

        public ISequence AsSequence
        {
            get
            {
                // A null document yields null, and a root that is not an ISequence also yields
                // null through the as cast.
                if (_document != null)
                {
                    return (_document.GetObject(_document.RootObjectId) as ISequence);
                }

                return null;
            }
        }

        public ICommandSequence CommandSequence
        {
            get
            {
                return _cmdSequence;
            }
        }

        public void PostCommand(ICommandControl cmd)
        {
            // The command must implement ICommand or the cast throws. When the lock is refused,
            // the command is dropped without execution or error.
            if (_cmdSequence.TryLockContext((ICommand)cmd, 0))
            {
                _cmdSequence.ExecuteAsync((ICommand)cmd, new System.AsyncCallback(CommandExecuteCallback), 0);
            }
        }

        private void CommandExecuteCallback(System.IAsyncResult result)
        {
        }
    }

    public struct ExportType
    {
        public ExportType(string displayName, System.Guid targetGuid)
        {
            _displayName = displayName;
            _targetGuid = targetGuid;
        }

        public System.Guid TargetGuid
        {
            get
            {
                return _targetGuid;
            }
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
        }

        private string _displayName;
        private System.Guid _targetGuid;
    }
}
