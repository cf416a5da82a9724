/*
 * Gives a named, levelled view onto a shared CCommandSequence. Most operations forward straight to
 * the parent, passing _level and _name where the parent method takes them. The constructor
 * subscribes to the executer's weak events. The OnWeakEvent methods then re-raise each event on
 * this object's own events through the dispatcher. Child subsequences share the parent, dispatcher
 * and executer, and sit one level deeper.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows.Threading;

using Braveren.AppFramework ;
using System.Collections;


namespace Braveren.TaltaNia
{
    public class CCommandSubSequence : ICommandSequence,
        IWeakEventConsumer<CommandExecutionProgressedEventArgs>,
        IWeakEventConsumer<CommandExecutingEventArgs>,
        IWeakEventConsumer<CommandExecutedEventArgs>
    {
        private CCommandSequence _parentSequence;
        private int _level;
        private string _name;

        private ICommandNotificationDispatcher _dispatcher;
        private IList<ICommandErrorHandler> _registeredCommandErrorHandlers = new List<ICommandErrorHandler>();
        private ICommandExecuter _commandExecuter;

        private event EventHandler<CommandExecutedEventArgs> CommandExecutedEvent;
        private event EventHandler<CommandExecutingEventArgs> CommandExecutingEvent;
        private event EventHandler<CommandExecutionProgressedEventArgs> CommandExecutionProgressedEvent;
        private event EventHandler<CommandWindedEventArgs> CommandWindedEvent;
        private event EventHandler<CommandWindingEventArgs> CommandWindingEvent;
        private event EventHandler<CommandWindingProgressedEventArgs> CommandWindingProgressedEvent;

        /// <summary>
        /// commandExecuter must also implement ICommandExecuterEvent; otherwise the cast yields
        /// null and the first += throws NullReferenceException.
        /// </summary>
        internal CCommandSubSequence(CCommandSequence parentSequence, int level, string name,
            bool handleCommandErrors, ICommandNotificationDispatcher dispatcher, ICommandExecuter commandExecuter)
        {
            _parentSequence = parentSequence;
            _level = level;
            _name = name;
            _dispatcher = dispatcher;
            _commandExecuter = commandExecuter;
            // Child subsequences copy this value when they are created, so later changes here do
            // not reach children that already exist.
            HandleCommandErrors = handleCommandErrors;
            ICommandExecuterEvent cmdExecEvent = commandExecuter as ICommandExecuterEvent;
            cmdExecEvent.commandExecuting += this;
            cmdExecEvent.commandExecuted += this;
            cmdExecEvent.commandExecutionProgressed += this;
        }

        public uint UndoCount
        {
            // Counts are scoped by level and name, so sibling subsequences with different names
            // get separate counts from the same parent.
            get { return _parentSequence.GetUndoCount(_level, _name, true); }
        }

        public uint RedoCount
        {
            get { return _parentSequence.GetRedoCount(_level, _name, true); }
        }

        public void ResetRedo()
        {
            // Like Version, CancelSimulation, ResetSimulate, TryLockContext, UnlockContext and
            // Wait, this call passes no level or name. The parent cannot tell which subsequence
            // made it.
            _parentSequence.ResetRedo();
        }

        public uint Version
        {
            get { return _parentSequence.Version; }
        }

        public bool HandleCommandErrors { get; set; }

        public void RegisterErrorHandler(ICommandErrorHandler errorHandler)
        {
            // Plain list: adding the same handler twice stores it twice, and one Unregister call
            // removes only one copy.
            _registeredCommandErrorHandlers.Add(errorHandler);
        }

        public void UnregisterErrorHandler(ICommandErrorHandler errorHandler)
        {
            _registeredCommandErrorHandlers.Remove(errorHandler);
        }


        #region event handling

        /// <summary>
        /// The public events wrap private backing events so the OnWeakEvent and OnCommandWind*
        /// methods can read the current delegate and test it for null.
        /// </summary>
        public event EventHandler<CommandExecutedEventArgs> CommandExecuted
        {
            add { CommandExecutedEvent += value; }
            remove { CommandExecutedEvent -= value; }
        }

        public event EventHandler<CommandExecutingEventArgs> CommandExecuting
        {
            add { CommandExecutingEvent += value; }
            remove { CommandExecutingEvent -= value; }
        }

        public event EventHandler<CommandExecutionProgressedEventArgs> CommandExecutionProgressed
        {
            add { CommandExecutionProgressedEvent += value; }
            remove { CommandExecutionProgressedEvent -= value; }
        }

        public event EventHandler<CommandWindedEventArgs> CommandWinded
        {
            add { CommandWindedEvent += value; }
            remove { CommandWindedEvent -= value; }
        }

        public event EventHandler<CommandWindingEventArgs> CommandWinding
        {
            add { CommandWindingEvent += value; }
            remove { CommandWindingEvent -= value; }
        }

        public event EventHandler<CommandWindingProgressedEventArgs> CommandWindingProgressed
        {
            add { CommandWindingProgressedEvent += value; }
            remove { CommandWindingProgressedEvent -= value; }
        }
        #endregion

        public bool Execute(ICommand cmd)
        {
            // The parent receives this subsequence's level and name together with the command, so
            // the command is recorded under them.
            return _parentSequence.Execute(_level, _name, cmd);
        }

        public IAsyncResult ExecuteAsync(ICommand cmd, AsyncCallback callback, object state)
        {
            return _parentSequence.ExecuteAsync(_level, _name, cmd, callback, state);
        }

        public bool CancelSimulation()
        {
            return _parentSequence.CancelSimulation();
        }

        public IAsyncResult CancelSimulationAsync(AsyncCallback callback, object state)
        {
            return _parentSequence.CancelSimulationAsync(callback, state);
        }

        public IWindInfo QueryWindInfo(int relativeSteps)
        {
            return _parentSequence.QueryWindInfo(_level, _name, relativeSteps);
        }

        public void ResetSimulate()
        {
            _parentSequence.ResetSimulate();
        }

        public bool TryLockContext(ICommand cmd, int timeout)
        {
            return _parentSequence.TryLockContext(cmd, timeout);
        }

        public void UnlockContext()
        {
            _parentSequence.UnlockContext();
        }

        public bool Wait(int timeoutMiliseconds)
        {
            return _parentSequence.Wait(timeoutMiliseconds);
        }

        public bool Wind(int relativeSteps)
        {
            return _parentSequence.Wind(_level, _name, relativeSteps);
        }

        public bool UndoAll()
        {
            return _parentSequence.UndoAll(_level, _name);
        }

        public ICommandSequence CreateCommandSubSequence(string name)
        {
            // The child is built on _parentSequence rather than on this object. A level-2
            // subsequence therefore yields a level-3 one whose calls go directly to the
            // CCommandSequence.
            return new CCommandSubSequence(_parentSequence, _level + 1, name, HandleCommandErrors, _dispatcher, _commandExecuter);
        }

        public int GetWindingLevel()
        {
            return _level;
        }



        #region IWeakEventConsumer Members

        public void OnWeakEvent(object sender, CommandExecutionProgressedEventArgs e)
        {
            // Copying the delegate to a local first means a handler removed after the null check
            // cannot turn the invocation into a null call.
            EventHandler<CommandExecutionProgressedEventArgs> eh = CommandExecutionProgressedEvent;
            if (eh != null)
            {
                // The handler is queued on the dispatcher rather than run on the raising thread,
                // and this subsequence is passed as sender in place of the executer. Every
                // subsequence subscribed to the same executer forwards every event, with no
                // filtering by level or name.
                _dispatcher.BeginInvoke(eh, this, e);
            }
        }

        public virtual void OnWeakEvent(object sender, CommandExecutingEventArgs e)
        {
            EventHandler<CommandExecutingEventArgs> eh = CommandExecutingEvent;
            if (eh != null)
            {
                _dispatcher.BeginInvoke(eh, this, e);
            }
        }

        public virtual void OnWeakEvent(object sender, CommandExecutedEventArgs e)
        {
            EventHandler<CommandExecutedEventArgs> eh = CommandExecutedEvent;
            if (eh != null)
            {
                _dispatcher.BeginInvoke(eh, this, e);
            }
        }

        #endregion

        public virtual void OnCommandWinding()
        {
            EventHandler<CommandWindingEventArgs> eh = CommandWindingEvent;
            if (eh != null)
            {
                // Fresh event args are created for each notification, since the winding events
                // carry no data from the caller.
                _dispatcher.BeginInvoke(eh, this, new CCommandWindingEventArgs());
            }
        }

        public virtual void OnCommandWinded()
        {
            EventHandler<CommandWindedEventArgs> eh = CommandWindedEvent;
            if (eh != null)
            {
                _dispatcher.BeginInvoke(eh, this, new CCommandWindedEventArgs());
            }
        }

        public virtual void OnCommandWindingProgressed(double progress)
        {
            EventHandler<CommandWindingProgressedEventArgs> eh = CommandWindingProgressedEvent;
            if (eh != null)
            {
                // The progress value is passed through unchanged into the event args.
                _dispatcher.BeginInvoke(eh, this, new CCommandWindingProgressedEventArgs(progress));
            }
        }

    }
}
