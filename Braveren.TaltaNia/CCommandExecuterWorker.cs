using System;
using System.Collections.Generic;
using System.Threading;
using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Runs commands for one installed executer, either on the caller's thread or on a single
    /// background worker thread. A caller hands a command over by filling the executer's active
    /// fields under _executionLock and setting _event. A preview that cannot start yet goes into
    /// the executer's one-entry waiting slot, which cueLock guards. The worker runs DoExecute under
    /// the lock, clears the shared fields, releases the lock, calls NotifyClient, and then promotes
    /// any waiting preview.
    /// </summary>
    public class CCommandExecuterWorker
    {
        /// <summary>
        /// ManagedThreadId of the worker, captured right after Start in the constructor. Both
        /// executionThreadId and ExecutionThreadId return it.
        /// </summary>
        private int _executionThreadId;
        /// <summary>
        /// Returns the same field as ExecutionThreadId.
        /// </summary>
        public int executionThreadId
        {
            get { return _executionThreadId; }
        }
        /// <summary>
        /// A weak reference, so this object does not keep the thread object alive. The thread is a
        /// background thread and does not keep the process running.
        /// </summary>
        private WeakReference _wkExecutionThread = new WeakReference(null);
        /// <summary>
        /// Held by BaseExecute, UndoAsync and RedoAsync while they install a command, and by the
        /// worker while it runs one. Monitor locks are re-entrant. Code on the thread that already
        /// holds the lock, such as a commandProcessed callback raised from DoExecute, therefore
        /// passes TryEnter at once and meets the canUpdateCommand check instead of waiting.
        /// </summary>
        private object _executionLock = new object();
        /// <summary>
        /// _isAvailable starts signalled and is set again after each worker pass. _event is set
        /// once per command for the worker to pick up.
        /// </summary>
        private AutoResetEvent _event, _isAvailable = new AutoResetEvent(true);
        /// <summary>
        /// The executer whose fields carry the active command and the waiting slot. Every other
        /// method reads and writes through this reference, and InstallCommandExecuter replaces it
        /// only after _executionLock has been entered.
        /// </summary>
        private ICommandExecuterControl _cmdExecuter;
        /// <summary>
        /// Mode of the waiting command. It lives on the worker rather than on the executer, is
        /// written together with the slot in CueCommand, and is copied to cmdExecMode only by
        /// PopCommand. ClearCue leaves it unchanged. PopCommand reads it only when the slot holds a
        /// command, and every CueCommand writes it again.
        /// </summary>
        private CommandExecutionMode _cmdExecModeCue = CommandExecutionMode.Execute;

        /// <summary>
        /// Called only after a blocking Monitor.Enter on _executionLock. The reference therefore
        /// cannot change while another thread holds the lock to install or run a command.
        /// </summary>
        private void InstallCommandExecuter(CCommandExecuter cmdExecuter)
        {
            _cmdExecuter = cmdExecuter;
        }

        /// <summary>
        /// _cmdExecuter is assigned before Start because the worker's first statement logs
        /// _cmdExecuter.name. _event starts unsignalled, so the new thread blocks in its first
        /// WaitOne until a command is handed over.
        /// </summary>
        public CCommandExecuterWorker(CCommandExecuter cmdExecuter)
        {
            _event = new AutoResetEvent(false);
            _cmdExecuter = cmdExecuter;

            // The worker loop has no exit condition of its own. IsBackground lets the process end
            // while the thread is blocked in WaitOne.
            Thread executionThread = new Thread(ThreadStart);
            executionThread.IsBackground = true;
            executionThread.Start();

            // Read after Start. ManagedThreadId is fixed for the thread's lifetime, so the value
            // matches the running worker.
            _executionThreadId = executionThread.ManagedThreadId;
            _wkExecutionThread.Target = executionThread;
        }

        public void WaitForCompletion()
        {
            // Taking and releasing the execution lock returns once no Execute, Undo, Redo or
            // worker pass holds it. Nothing stops new work from starting right after.
            lock (_executionLock)
            {
            }
        }

        /// <summary>
        /// Stores all parts of a pending command as one unit under cueLock, so PopCommand never
        /// sees a command paired with another command's callbacks.
        /// </summary>
        protected void CueCommand(CCommandInfo commandInfo, ExecutionAsyncResult result, AsyncCallback callback, CommandProcessedCallback commandProcessed, ContextUnlockCallback contextUnlock) 
        {
            // Used by BaseExecute. Passing Execute explicitly overwrites any Undo or Redo mode
            // left in _cmdExecModeCue by an earlier preview.
            CueCommand(commandInfo, result, callback, commandProcessed, contextUnlock, CommandExecutionMode.Execute);
        }

        /// <summary>
        /// Every call in this class follows a check that the command is Simulate, so the slot holds
        /// preview commands. A second call before PopCommand overwrites all six values, and the
        /// earlier preview is dropped.
        /// </summary>
        private void CueCommand(CCommandInfo commandInfo, ExecutionAsyncResult result, AsyncCallback callback, CommandProcessedCallback commandProcessed, ContextUnlockCallback contextUnlock, CommandExecutionMode mode)
        {
            lock (_cmdExecuter.cueLock)
            {
                // The mode is written under the same lock as the slot, so PopCommand always reads
                // a mode that belongs to the stored command.
                _cmdExecModeCue = mode;
                _cmdExecuter.commandInfoCue = commandInfo;
                _cmdExecuter.asyncResultCue = result;
                _cmdExecuter.callbackCue = callback;
                _cmdExecuter.commandProcessedCue = commandProcessed;
                _cmdExecuter.contextUnlockCue = contextUnlock;
            }
        }

        /// <summary>
        /// Returns false when the slot is empty. On true, the waiting command becomes the active
        /// one and the slot is emptied within the same lock.
        /// </summary>
        protected bool PopCommand()
        {
            // When called from the worker, this lock nests inside _executionLock. ClearCue takes
            // cueLock again, which Monitor allows on the same thread.
            lock (_cmdExecuter.cueLock)
            {
                if (_cmdExecuter.commandInfoCue != null)
                {
                    // Only the active fields are written; canUpdateCommand is not touched. In the
                    // pass after a command, the worker has just set it to true, and a cued command
                    // is a simulate one, which would leave it true in any case.
                    _cmdExecuter.commandInfo = _cmdExecuter.commandInfoCue;
                    _cmdExecuter.cmdExecMode = _cmdExecModeCue;
                    _cmdExecuter.asyncResult = _cmdExecuter.asyncResultCue;
                    _cmdExecuter.callback = _cmdExecuter.callbackCue;
                    _cmdExecuter.commandProcessed = _cmdExecuter.commandProcessedCue;
                    _cmdExecuter.contextUnlock = _cmdExecuter.contextUnlockCue;
                    ClearCue();
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// PopCommand tests commandInfoCue, so nulling it is what empties the slot. The other four
        /// fields are nulled so that no stale result or callbacks stay referenced.
        /// </summary>
        protected void ClearCue()
        {
            lock (_cmdExecuter.cueLock)
            {
                _cmdExecuter.commandInfoCue = null;
                _cmdExecuter.asyncResultCue = null;
                _cmdExecuter.callbackCue = null;
                _cmdExecuter.commandProcessedCue = null;
                _cmdExecuter.contextUnlockCue = null;
            }
        }

        /// <summary>
        /// timeoutMiliseconds follows WaitOne: -1 waits without limit and 0 only tests the state.
        /// The true argument exits the synchronization context before waiting. The result is false
        /// on timeout, and in that case no signal is consumed.
        /// </summary>
        public bool Wait(int timeoutMiliseconds)
        {
            // Consumes the availability signal, because it is an AutoResetEvent. Of several
            // waiters, only one is released per signal. It starts signalled, so the first Wait
            // returns immediately.
            return _isAvailable.WaitOne(timeoutMiliseconds, true);
        }

        /// <summary>
        /// Shared body of Execute and ExecuteAsync. A different executer waits for the lock, while
        /// the same executer tries it once. A preview that misses the lock is parked in the slot,
        /// and a non-simulate command spins while a preview runs. Under the lock, the command is
        /// parked or rejected if a non-simulate one is still pending. Otherwise it is installed as
        /// the active command, and then the worker is signalled or the command runs on this thread.
        /// </summary>
        private void BaseExecute(
            CCommandExecuter cmdExecuter,
            bool async,
            CCommandInfo commandInfo,
            ExecutionAsyncResult result,
            AsyncCallback callback,
            CommandProcessedCallback commandProcessed,
            ContextUnlockCallback contextUnlock
            )
        {
            // Records that this call acquired _executionLock. On the Error(0) throw it is still
            // false, and that throw happens before the try, so no Exit is attempted for a lock
            // that was never taken.
            bool mustUnlock = false;
            // A different executer is installed under a blocking Enter, which waits for any
            // running command to finish. Commands for that executer therefore never interleave
            // with the previous one.
            if (cmdExecuter != _cmdExecuter)
            {
                Monitor.Enter(_executionLock);
                mustUnlock = true;

                InstallCommandExecuter(cmdExecuter);
            }
            else
            {
                // TryEnter with no timeout returns at once. A caller that misses the lock takes
                // one of the branches below instead of blocking behind the running command.
                if (!Monitor.TryEnter(_executionLock))
                {
                    DebugLog.Traceln(DebugUser.Users.Commands,
                            DebugLevel.Levels.Verbose,
                            "CCommandExecuter ['{0}'] - ExecuteAsync - Execution already locked - cannot enter",
                            _cmdExecuter.name);

                    if (!commandInfo.Command.Simulate)
                    {
                        // A non-simulate command must not be dropped. It spins on TryEnter while
                        // the running command is a simulate one (canUpdateCommand true). Once the
                        // running command is non-simulate, the loop ends and the new command fails
                        // with Error(0).
                        while (_cmdExecuter.canUpdateCommand)
                        {
                            DebugLog.Traceln(DebugUser.Users.Commands,
                                    DebugLevel.Levels.Verbose,
                                    "CCommandExecuter ['{0}'] - ExecuteAsync - Non-simulate Command, Waiting for Execution Lock",
                                    _cmdExecuter.name);

                            // Example: the worker is running preview A with canUpdateCommand true
                            // when non-simulate B arrives and spins here. The worker clears A's
                            // fields and exits the lock before NotifyClient, so B's next TryEnter
                            // succeeds and B goes on to install itself. The worker's TryEnter
                            // after NotifyClient then fails, it signals _isAvailable, and the
                            // _event set by B makes its next pass run B.
                            if (!Monitor.TryEnter(_executionLock))
                            {
                                DebugLog.Trace(DebugUser.Users.Commands,
                                    DebugLevel.Levels.Verbose,
                                    "...wait",
                                    _cmdExecuter.name);
                                // Sleep(0) only gives up the rest of the time slice, so this wait
                                // is a busy spin with no timeout.
                                Thread.Sleep(0);
                            }
                            else
                            {
                                mustUnlock = true;
                                break;
                            }
                        }
                        // mustUnlock is true only when the break above ran, which means the lock
                        // is now held.
                        if (!mustUnlock)
                        {
                            DebugLog.Traceln(DebugUser.Users.Commands,
                                    DebugLevel.Levels.Critical,
                                    "CCommandExecuter ['{0}'] - ExecuteAsync - Non-Simulate Command is being executed. Error!",
                                    _cmdExecuter.name);

                            throw new InvalidOperationException("Error(0): Previous non-simulate Command is still being processed! @CommandExecuter ['" +
                                _cmdExecuter.name + "']\n" +
                                " --> New Command: '" + commandInfo.Command.UniqueName + "'\n" +
                                " --> Current Command: '" + _cmdExecuter.commandInfo.Command.UniqueName + "'");
                        }
                        else
                        {
                            DebugLog.Traceln(DebugUser.Users.Commands,
                                    DebugLevel.Levels.Verbose,
                                    "CCommandExecuter ['{0}'] - ExecuteAsync - Received Lock",
                                    _cmdExecuter.name);
                        }
                    }
                    else
                    {
                        DebugLog.Traceln(DebugUser.Users.Commands,
                                DebugLevel.Levels.Verbose,
                                "CCommandExecuter ['{0}'] - Cueing Command Completed",
                                _cmdExecuter.name);

                        // A simulate (preview) command that cannot get the lock replaces whatever
                        // is in the single waiting slot. Only the newest preview survives, and
                        // earlier ones are discarded without any callback.
                        CueCommand(commandInfo, result, callback, commandProcessed, contextUnlock);
                        return;
                    }
                }
                else
                {
                    // The lock was taken on the first try.
                    mustUnlock = true;
                }
            }

            try
            {
                // canUpdateCommand is false while a non-simulate command is pending or running. A
                // simulate command is parked in the waiting slot instead, and a non-simulate
                // command is rejected with Error(1).
                if (!_cmdExecuter.canUpdateCommand)
                {
                    // Example: non-simulate A was handed to the worker with ExecuteAsync, and the
                    // caller released the lock before the worker entered it. Non-simulate B now
                    // wins TryEnter, finds canUpdateCommand false and throws Error(1). A preview C
                    // arriving in the same window goes to the slot instead, and the worker pops it
                    // after A.
                    if (commandInfo.Command.Simulate)
                    {
                        CueCommand(commandInfo, result, callback, commandProcessed, contextUnlock);
                        return;
                    }
                    else
                        throw new InvalidOperationException("Error(1): Previous Command is still being processed! @CommandExecuter ['" +
                            _cmdExecuter.name + "']\n" +
                            " --> New Command: '" + commandInfo.Command.UniqueName + "'\n" +
                            " --> Current Command: '" + _cmdExecuter.commandInfo.Command.UniqueName + "'");
                }

                // Starting a command directly drops any waiting preview, because the new command
                // replaces it.
                ClearCue();

                // The mode on this path is Execute; Undo and Redo install commands through their
                // own methods.
                _cmdExecuter.commandInfo = commandInfo;
                _cmdExecuter.cmdExecMode = CommandExecutionMode.Execute;
                _cmdExecuter.asyncResult = result;
                _cmdExecuter.callback = callback;
                _cmdExecuter.commandProcessed = commandProcessed;
                _cmdExecuter.contextUnlock = contextUnlock;
                // A simulate command leaves canUpdateCommand true, so later callers may queue or
                // replace behind it. A non-simulate command sets it false until the worker clears
                // it.
                _cmdExecuter.canUpdateCommand = commandInfo.Command.Simulate;

                if (async)
                {
                    // The async path only hands the command to the worker thread. The lock is
                    // released in finally before the worker runs the command, and the worker then
                    // takes the lock itself.
                    _event.Set();
                }
                else
                {
                    DebugLog.Traceln(DebugUser.Users.Commands,
                            DebugLevel.Levels.Verbose,
                            "CCommandExecuter ['{0}'] - ExecutionThreadStart - Lock received, start Execution. CanUpdateCommand: {1}",
                            _cmdExecuter.name, _cmdExecuter.canUpdateCommand);

                    // The synchronous path runs the command on the caller's thread while holding
                    // the lock. Unlike the worker path, the command is not duplicated first, and
                    // no asyncResult or callback is passed to NotifyClient.
                    if (_cmdExecuter.commandInfo != null)
                    {
						// DoExecute either returns true or throws. The catch resets the active
						// fields so that the executer accepts later commands, and then rethrows to
						// the caller of Execute. Unlike the worker path, the exception is not
						// turned into a completed async result.
						bool executed;
						try
						{
							executed = DoExecute();
						}
						catch
						{
							_cmdExecuter.asyncResult = null;
							_cmdExecuter.callback = null;
							_cmdExecuter.commandInfo = null;
							_cmdExecuter.canUpdateCommand = true;
							_cmdExecuter.contextUnlock = null;
							throw;
						}
						if(executed)
						{
							// Everything NotifyClient needs is read from the active command before
							// the fields are nulled below, because NotifyClient receives only
							// these locals.
							ICommandExecuterEvent executerEvents = (_cmdExecuter as ICommandExecuterEvent);

							CommandContext context = (_cmdExecuter.commandInfo.Command as ICommandContextOperator).OperationContext;
							
							// Context unlock is skipped for simulate commands. Only non-simulate
							// commands hand their context back when they complete.
							ContextUnlockCallback theContextUnlock =
					            _cmdExecuter.commandInfo.Command.Simulate ?
					            null :
					            _cmdExecuter.contextUnlock;
							
							WeakEvent<CommandExecutedEventArgs> ev = executerEvents.commandExecuted;
							ICommandInfo info = _cmdExecuter.commandInfo.Command.CustomCommandInfo;
							Dictionary<Type, object> attachments = _cmdExecuter.commandInfo.Command.GetAttachments();
	
						    // The fields are cleared before NotifyClient, as on the worker path,
						    // but here the lock is still held while listeners run, because the
						    // finally's Exit comes after NotifyClient returns. A listener that
						    // starts a command on another thread meets a failed TryEnter and takes
						    // the spin or slot path.
						    _cmdExecuter.asyncResult = null;
						    _cmdExecuter.callback = null;
						    _cmdExecuter.commandInfo = null;
						    _cmdExecuter.canUpdateCommand = true;
							_cmdExecuter.contextUnlock = null;
							// asyncResult and callback are null because Execute passes null for
							// both. Only the context unlock and the executed event reach the
							// client.
							NotifyClient(null, null, ev, info, attachments, theContextUnlock);
						}
                    }
                }
            }
            finally
            {
                // Exit runs even on the early return from the queue branch. In every path that
                // reaches this try, the lock has been acquired.
                Monitor.Exit(_executionLock);
            }
        }

        /// <summary>
        /// Returns once the command is installed or parked. Completion is reported later through
        /// result and callback from the worker thread. Error(0) and Error(1) are thrown on the
        /// caller's thread.
        /// </summary>
        public void ExecuteAsync(
            CCommandExecuter cmdExecuter,
            CCommandInfo commandInfo,
            ExecutionAsyncResult result,
            AsyncCallback callback,
            CommandProcessedCallback commandProcessed,
            ContextUnlockCallback contextUnlock
            )
        {
            BaseExecute(cmdExecuter, true, commandInfo, result, callback, commandProcessed, contextUnlock);
        }

        /// <summary>
        /// Runs the command on the calling thread. If the command is a preview and the executer is
        /// busy, it is parked in the slot instead, and this call returns before the command has
        /// run.
        /// </summary>
        public void Execute(
            CCommandExecuter cmdExecuter, 
            CCommandInfo commandInfo, 
            CommandProcessedCallback commandProcessed, 
            ContextUnlockCallback contextUnlock
            )
        {
            BaseExecute(cmdExecuter, false, commandInfo, null, null, commandProcessed, contextUnlock);
        }

        /// <summary>
        /// Same locking and queueing rules as BaseExecute, but always handed to the worker with
        /// mode Undo. There is no synchronous variant.
        /// </summary>
        public void UndoAsync(
            CCommandExecuter cmdExecuter,
            CCommandInfo commandInfo,
            ExecutionAsyncResult result,
            AsyncCallback callback,
            CommandProcessedCallback commandProcessed,
            ContextUnlockCallback contextUnlock
            )
        {
            bool mustUnlock = false;
            // A different executer waits for the lock with a blocking Enter, exactly as in
            // BaseExecute.
            if (cmdExecuter != _cmdExecuter)
            {
                Monitor.Enter(_executionLock);
                mustUnlock = true;

                InstallCommandExecuter(cmdExecuter);
            }
            else
            {
                if (!Monitor.TryEnter(_executionLock))
                {
                    DebugLog.Traceln(DebugUser.Users.Commands,
                            DebugLevel.Levels.Verbose,
                            "CCommandExecuter ['{0}'] - UndoAsync - Execution already locked - cannot enter",
                            _cmdExecuter.name);

                    if (!commandInfo.Command.Simulate)
                    {
                        while (_cmdExecuter.canUpdateCommand)
                        {
                            DebugLog.Traceln(DebugUser.Users.Commands,
                                    DebugLevel.Levels.Verbose,
                                    "CCommandExecuter ['{0}'] - UndoAsync - Non-simulate Command, Waiting for Execution Lock",
                                    _cmdExecuter.name);

                            if (!Monitor.TryEnter(_executionLock))
                            {
                                DebugLog.Trace(DebugUser.Users.Commands,
                                    DebugLevel.Levels.Verbose,
                                    "...wait",
                                    _cmdExecuter.name);
                                Thread.Sleep(0);
                            }
                            else
                            {
                                mustUnlock = true;
                                break;
                            }
                        }
                        if (!mustUnlock)
                        {
                            DebugLog.Traceln(DebugUser.Users.Commands,
                                    DebugLevel.Levels.Critical,
                                    "CCommandExecuter ['{0}'] - UndoAsync - Non-Simulate Command is being executed. Error!",
                                    _cmdExecuter.name);

                            throw new InvalidOperationException("Error(0): Previous non-simulate Command is still being processed! @CommandExecuter ['" +
                                _cmdExecuter.name + "']\n" +
                                " --> New Command: '" + commandInfo.Command.UniqueName + "'\n" +
                                " --> Current Command: '" + _cmdExecuter.commandInfo.Command.UniqueName + "'");
                        }
                        else
                        {
                            DebugLog.Traceln(DebugUser.Users.Commands,
                                    DebugLevel.Levels.Verbose,
                                    "CCommandExecuter ['{0}'] - UndoAsync - Received Lock",
                                    _cmdExecuter.name);
                        }
                    }
                    else
                    {
                        DebugLog.Traceln(DebugUser.Users.Commands,
                                DebugLevel.Levels.Verbose,
                                "CCommandExecuter ['{0}'] - Cueing Command Completed",
                                _cmdExecuter.name);

                        // The slot stores Undo as its mode, so when the worker pops this preview,
                        // DoExecute calls Undo rather than Do.
                        CueCommand(commandInfo, result, callback, commandProcessed, contextUnlock, CommandExecutionMode.Undo);
                        return;
                    }
                }
                else
                {
                    mustUnlock = true;
                }
            }

            try
            {
                if (!_cmdExecuter.canUpdateCommand)
                {
                    if (commandInfo.Command.Simulate)
                    {
                        CueCommand(commandInfo, result, callback, commandProcessed, contextUnlock, CommandExecutionMode.Undo);
                        return;
                    }
                    else
                        throw new InvalidOperationException("Error(1): Previous Command is still being processed! @CommandExecuter ['" +
                            _cmdExecuter.name + "']\n" +
                            " --> New Command: '" + commandInfo.Command.UniqueName + "'\n" +
                            " --> Current Command: '" + _cmdExecuter.commandInfo.Command.UniqueName + "'");
                }

                ClearCue();

                _cmdExecuter.commandInfo = commandInfo;
                // DoExecute's switch reads this mode to call Undo, and it also selects the " Undo"
                // suffix written to CommandDump.
                _cmdExecuter.cmdExecMode = CommandExecutionMode.Undo;
                _cmdExecuter.asyncResult = result;
                _cmdExecuter.callback = callback;
                _cmdExecuter.commandProcessed = commandProcessed;
                _cmdExecuter.contextUnlock = contextUnlock;
                _cmdExecuter.canUpdateCommand = commandInfo.Command.Simulate;

                // The lock is released in finally before the worker can enter it, so this call
                // returns without waiting for Undo to run.
                _event.Set();
            }
            finally
            {
                Monitor.Exit(_executionLock);
            }
        }

        /// <summary>
        /// Same locking and queueing rules as BaseExecute, but always handed to the worker with
        /// mode Redo.
        /// </summary>
        public void RedoAsync(
            CCommandExecuter cmdExecuter,
            CCommandInfo commandInfo,
            ExecutionAsyncResult result,
            AsyncCallback callback,
            CommandProcessedCallback commandProcessed,
            ContextUnlockCallback contextUnlock
            )
        {
            bool mustUnlock = false;
            if (cmdExecuter != _cmdExecuter)
            {
                Monitor.Enter(_executionLock);
                mustUnlock = true;

                InstallCommandExecuter(cmdExecuter);
            }
            else
            {
                if (!Monitor.TryEnter(_executionLock))
                {
                    DebugLog.Traceln(DebugUser.Users.Commands,
                            DebugLevel.Levels.Verbose,
                            "CCommandExecuter ['{0}'] - RedoAsync - Execution already locked - cannot enter",
                            _cmdExecuter.name);

                    if (!commandInfo.Command.Simulate)
                    {
                        while (_cmdExecuter.canUpdateCommand)
                        {
                            DebugLog.Traceln(DebugUser.Users.Commands,
                                    DebugLevel.Levels.Verbose,
                                    "CCommandExecuter ['{0}'] - RedoAsync - Non-simulate Command, Waiting for Execution Lock",
                                    _cmdExecuter.name);

                            if (!Monitor.TryEnter(_executionLock))
                            {
                                DebugLog.Trace(DebugUser.Users.Commands,
                                    DebugLevel.Levels.Verbose,
                                    "...wait",
                                    _cmdExecuter.name);
                                Thread.Sleep(0);
                            }
                            else
                            {
                                mustUnlock = true;
                                break;
                            }
                        }
                        if (!mustUnlock)
                        {
                            DebugLog.Traceln(DebugUser.Users.Commands,
                                    DebugLevel.Levels.Critical,
                                    "CCommandExecuter ['{0}'] - RedoAsync - Non-Simulate Command is being executed. Error!",
                                    _cmdExecuter.name);

                            throw new InvalidOperationException("Error(0): Previous non-simulate Command is still being processed! @CommandExecuter ['" +
                                _cmdExecuter.name + "']\n" +
                                " --> New Command: '" + commandInfo.Command.UniqueName + "'\n" +
                                " --> Current Command: '" + _cmdExecuter.commandInfo.Command.UniqueName + "'");
                        }
                        else
                        {
                            DebugLog.Traceln(DebugUser.Users.Commands,
                                    DebugLevel.Levels.Verbose,
                                    "CCommandExecuter ['{0}'] - RedoAsync - Received Lock",
                                    _cmdExecuter.name);
                        }
                    }
                    else
                    {
                        DebugLog.Traceln(DebugUser.Users.Commands,
                                DebugLevel.Levels.Verbose,
                                "CCommandExecuter ['{0}'] - Cueing Command Completed",
                                _cmdExecuter.name);

                        // Redo travels with the preview in _cmdExecModeCue, so when the worker
                        // pops it later, Redo is still called.
                        CueCommand(commandInfo, result, callback, commandProcessed, contextUnlock, CommandExecutionMode.Redo);
                        return;
                    }
                }
                else
                {
                    mustUnlock = true;
                }
            }

            try
            {
                if (!_cmdExecuter.canUpdateCommand)
                {
                    if (commandInfo.Command.Simulate)
                    {
                        CueCommand(commandInfo, result, callback, commandProcessed, contextUnlock, CommandExecutionMode.Redo);
                        return;
                    }
                    else
                        throw new InvalidOperationException("Error(1): Previous Command is still being processed! @CommandExecuter ['" +
                            _cmdExecuter.name + "']\n" +
                            " --> New Command: '" + commandInfo.Command.UniqueName + "'\n" +
                            " --> Current Command: '" + _cmdExecuter.commandInfo.Command.UniqueName + "'");
                }

                ClearCue();

                _cmdExecuter.commandInfo = commandInfo;
                // DoExecute reads this mode to call Redo and to write the " Redo" suffix to
                // CommandDump.
                _cmdExecuter.cmdExecMode = CommandExecutionMode.Redo;
                _cmdExecuter.asyncResult = result;
                _cmdExecuter.callback = callback;
                _cmdExecuter.commandProcessed = commandProcessed;
                _cmdExecuter.contextUnlock = contextUnlock;
                _cmdExecuter.canUpdateCommand = commandInfo.Command.Simulate;

                // Hands the command to the worker. As in UndoAsync, there is no branch that runs
                // it on the caller's thread.
                _event.Set();
            }
            finally
            {
                Monitor.Exit(_executionLock);
            }
        }

        /// <summary>
        /// Returns the same field as executionThreadId.
        /// </summary>
        public int ExecutionThreadId 
		{ 
			get { return _executionThreadId; }
		}
		
        /// <summary>
        /// Adapter from the command's Progress event to the raising overload below; DoExecute
        /// subscribes and unsubscribes it. Removing it with a new delegate instance works because
        /// delegate equality compares the target and the method.
        /// </summary>
        private void OnCommandProgress(object sender, CommandExecutionProgressedEventArgs e)
        {
			OnCommandProgress(e.Progress);
        }
		
        /// <summary>
        /// Reads _cmdExecuter.commandInfo, so it needs an active command. DoExecute calls it once
        /// with 1 for commands that do not report progress. The event sender is this worker, not
        /// the executer.
        /// </summary>
        protected virtual void OnCommandProgress(double progress)
        {
			WeakEvent<CommandExecutionProgressedEventArgs> cmdExecProgressed = (_cmdExecuter as ICommandExecuterEvent).commandExecutionProgressed;
            if (cmdExecProgressed != null)
            {
                cmdExecProgressed.Raise(this, new CCommandExecutionProgressedEventArgs(
                    progress,
                    _cmdExecuter.commandInfo.Command.CustomCommandInfo,
                    _cmdExecuter.commandInfo.Command.GetAttachments()));
            }
        }

        /// <summary>
        /// Raised from DoExecute before the progress handler is attached and before Prologue, so
        /// listeners hear of the command before any of its work or progress.
        /// </summary>
        protected virtual void OnCommandExecuting()
        {
            WeakEvent<CommandExecutingEventArgs> commandExecuting = (_cmdExecuter as ICommandExecuterEvent).commandExecuting;
            if (commandExecuting != null)
            {
                CCommandExecutingEventArgs args = new CCommandExecutingEventArgs(
                    _cmdExecuter.commandInfo.Command.CustomCommandInfo,
                    _cmdExecuter.commandInfo.Command.GetAttachments());
                commandExecuting.Raise(this, args);
            }
        }

        /// <summary>
        /// Runs the active command on the current thread. It raises the executing event, hooks up
        /// progress, and calls Prologue, the mode's operation and Epilogue. It then runs the
        /// commandProcessed callback, sends a final progress report and logs timing. It expects
        /// commandInfo to be set, and both callers in this class hold _executionLock while it runs.
        /// An exception from Prologue, the operation or Epilogue propagates before commandProcessed
        /// is called.
        /// </summary>
        private bool DoExecute()
        {
            // Start time for the scheduling part of the timing log, taken before any event is
            // raised.
            double startedNotificationTime = GBTools.GetTime();

            // Check If we want the Command to tell us if progress has been made, to update the progress bar accordingly.
            OnCommandExecuting();
            bool cmdProvidesProgress = _cmdExecuter.commandInfo.Command.ProvidesProgress;
            if (cmdProvidesProgress)
            {
                // Forwards the command's own progress events. The handler is removed after
                // Epilogue, and commands without progress get a single final report of 1.
                _cmdExecuter.commandInfo.Command.Progress += new EventHandler<CommandExecutionProgressedEventArgs>(OnCommandProgress);
            }

            DebugLog.Traceln(DebugUser.Users.Martin,
                DebugLevel.Levels.Verbose,
                "CCommandExecuter ['{0}'] - Executing Command: {1}",
                _cmdExecuter.name, _cmdExecuter.commandInfo.Command.UniqueName);

            // Tell the command to perform its operation.
            if (_cmdExecuter.cmdExecMode == CommandExecutionMode.Undo)
                CommandDump.WriteCommand(_cmdExecuter.commandInfo.Command.UniqueName + " Undo");
            else if (_cmdExecuter.cmdExecMode == CommandExecutionMode.Redo)
                CommandDump.WriteCommand(_cmdExecuter.commandInfo.Command.UniqueName + " Redo");
            else
                CommandDump.WriteCommand(_cmdExecuter.commandInfo.Command.UniqueName + " Do");

            DebugLog.Trace(DebugUser.Users.Commands,
                DebugLevel.Levels.Verbose,
                "CCommandExecuter ['{0}'] - DoExecute - Prologue...",
                _cmdExecuter.name);
            // Prologue and Epilogue wrap the operation in every mode, Undo and Redo included.
            _cmdExecuter.commandInfo.Command.Prologue();
            DebugLog.Traceln(DebugUser.Users.Commands,
                DebugLevel.Levels.Verbose,
                "CCommandExecuter ['{0}'] - DoExecute - ...Done",
                _cmdExecuter.name);

            DebugLog.Trace(DebugUser.Users.Commands,
                DebugLevel.Levels.Verbose,
                "CCommandExecuter ['{0}'] - DoExecute - Do...",
                _cmdExecuter.name);

            // Any mode other than Undo or Redo runs Do, including a value outside the listed
            // cases.
            switch (_cmdExecuter.cmdExecMode)
            {
                case CommandExecutionMode.Undo:
                    _cmdExecuter.commandInfo.Command.Undo();
                    break;
                case CommandExecutionMode.Redo:
                    _cmdExecuter.commandInfo.Command.Redo();
                    break;
                case CommandExecutionMode.Execute:
                default:
                    _cmdExecuter.commandInfo.Command.Do();
                    break;
            }

            DebugLog.Traceln(DebugUser.Users.Commands,
                DebugLevel.Levels.Verbose,
                "CCommandExecuter ['{0}'] - DoExecute - ...Done",
                _cmdExecuter.name);

            DebugLog.Trace(DebugUser.Users.Commands,
                DebugLevel.Levels.Verbose,
                "CCommandExecuter ['{0}'] - DoExecute - Epilogue...",
                _cmdExecuter.name);
            _cmdExecuter.commandInfo.Command.Epilogue();
            DebugLog.Traceln(DebugUser.Users.Commands,
                DebugLevel.Levels.Verbose,
                "CCommandExecuter ['{0}'] - DoExecute - ...Done",
                _cmdExecuter.name);
			
			// Called once per command and then cleared, so the same callback never fires for a
			// later command.
			if (_cmdExecuter.commandProcessed != null)
			{
				// Receives the CCommandInfo that is active at this moment. On the worker path,
				// that is the duplicate built in ThreadStart, not the object the caller passed in.
				_cmdExecuter.commandProcessed(_cmdExecuter.commandInfo);
				_cmdExecuter.commandProcessed = null;
			}

            // A command that reports its own progress is not sent a final 1 here, so reaching the
            // end is left to its own events.
            if (!cmdProvidesProgress)
            {
                OnCommandProgress(1);
            }
            else
                _cmdExecuter.commandInfo.Command.Progress -= new EventHandler<CommandExecutionProgressedEventArgs>(OnCommandProgress);

            DebugLog.Traceln(DebugUser.Users.Commands,
                DebugLevel.Levels.Verbose,
                "CCommandExecuter ['{0}'] - DoExecute - OnExecuted...",
                _cmdExecuter.name);
            DebugLog.Traceln(DebugUser.Users.Commands,
                DebugLevel.Levels.Verbose,
                "CCommandExecuter ['{0}'] - DoExecute - ...Done",
                _cmdExecuter.name);

            DebugLog.Traceln(DebugUser.Users.Commands,
                DebugLevel.Levels.Track,
                "CCommandSequence ['{0}'] - EXECUTED: ExecuteAsync, Success: {1} Simulate: {2} Class: {3} UName: {4} Name: {5} ",
                _cmdExecuter.name,
                _cmdExecuter.commandInfo.Command.QuerySuccess(),
                _cmdExecuter.commandInfo.Command.Simulate,
                _cmdExecuter.commandInfo.Command.GetType().FullName,
                _cmdExecuter.commandInfo.Command.UniqueName,
                _cmdExecuter.commandInfo.Command.Name
            );
				
            double completedNotificationTime = GBTools.GetTime();
            // TriggerTime and GetTime are both in milliseconds here. For example, a trigger at
            // 100, a start at 130 and a finish at 145 give "45 ms (30 +15)". Only totals above 20
            // are logged.
            double totalTime = completedNotificationTime - _cmdExecuter.commandInfo.Command.TriggerTime;
            if (totalTime > 20)
            {
                DebugLog.Trace(DebugUser.Perf.Misc.Commands,
                    "{0,3} ms ({1,3} +{2,3} sched+exec) for Command: {3}\n",
                    (int)(totalTime),
                    (int)(startedNotificationTime - _cmdExecuter.commandInfo.Command.TriggerTime),
                    (int)(completedNotificationTime - startedNotificationTime),
                    _cmdExecuter.commandInfo.Command.UniqueName);
            }
            // The only return value is true. Failures leave DoExecute as exceptions.
            return true;
        }

        /// <summary>
        /// Serializing failures are logged and rethrown. Deserializing failures return null, which
        /// later code does not check for.
        /// </summary>
        private ICommandControl DuplicateCommand(ICommandControl cmd)
        {
            // Serializing and then deserializing yields a deep copy of the command and every
            // object it reaches. The command type and the types of its serialized fields must
            // therefore be serializable.
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

            try
            {
                // Fails when any reachable object cannot be serialized. Both catches log and
                // rethrow, so on the worker path ThreadStart's outer catch handles the failure
                // while the lock is still held.
                formatter.Serialize(stream, cmd);
            }
            catch (System.Runtime.Serialization.SerializationException e)
            {
                DebugLog.Traceln(DebugUser.Users.Commands,
                    DebugLevel.Levels.Critical,
                    "CCommandSequence ['{0}'] - DuplicateCommand - SERIALIZATION EXCEPTION while serializing. Message: {1}",
                    _cmdExecuter.name,
                    e.Message);

                throw;
            }
            catch (Exception e)
            {
                DebugLog.Traceln(DebugUser.Users.Commands,
                    DebugLevel.Levels.Critical,
                    "CCommandSequence ['{0}'] - DuplicateCommand - EXCEPTION while serializing. Message: {1}",
                    _cmdExecuter.name,
                    e.Message);

                throw;
            }

            try
            {
                // Rewind, because Serialize left the position at the end of the written data.
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                return (ICommandControl)formatter.Deserialize(stream);
            }
            catch (InvalidCastException e)
            {
                DebugLog.Traceln(DebugUser.Users.Commands,
                    DebugLevel.Levels.Critical,
                    "CommandSequence {0} - Could not deserialize Command - MSG: {1}",
                    _cmdExecuter.name, e.Message);
                // Exception types other than these two are not caught here and propagate from
                // Deserialize.
                return null;
            }
            catch (System.Runtime.Serialization.SerializationException e)
            {
                DebugLog.Traceln(DebugUser.Users.Commands,
                    DebugLevel.Levels.Critical,
                    "CommandSequence {0} - Could not deserialize Command - MSG: {1}",
                    _cmdExecuter.name, e.Message);
                return null;
            }
        }

        /// <summary>
        /// The order is fixed: unlock the context, raise the executed event, mark the async result
        /// complete, then run the callback. Both callers pass values captured before the executer's
        /// fields were cleared, so apart from the name used in log lines, nothing here reads the
        /// active command.
        /// </summary>
        private void NotifyClient(
            ExecutionAsyncResult asyncResult, 
            AsyncCallback callback, 
            WeakEvent<CommandExecutedEventArgs> ev, 
            ICommandInfo info, 
            Dictionary<Type, object> attachments, 
            ContextUnlockCallback contextUnlock
            )
        {
			// Runs before the executed event, so listeners see the context already unlocked. The
			// assignments to null change only local copies.
			if (contextUnlock != null)
            {
                contextUnlock();
                contextUnlock = null;
            }

            if (ev != null)
            {
                // Success is passed as true on every call. A command whose DoExecute throws never
                // reaches NotifyClient on either path.
                CCommandExecutedEventArgs args = new CCommandExecutedEventArgs(true, info, attachments);

                DebugLog.Traceln(DebugUser.Users.Commands,
                    DebugLevel.Levels.Verbose,
                    "CCommandExecuter ['{0}'] - Raise CommandExecutedEvent...",
                    _cmdExecuter.name);

                ev.Raise(this, args);

                DebugLog.Traceln(DebugUser.Users.Commands,
                    DebugLevel.Levels.Verbose,
                    "CCommandExecuter ['{0}'] - Raise CommandExecutedEvent Done",
                    _cmdExecuter.name);
            }
            
            // Completed is set before the callback runs, so a callback that checks IsCompleted
            // sees true.
            if (asyncResult != null)
            {
                asyncResult.SetCompleted();
            }

            
            if (callback != null)
            {
                DebugLog.Traceln(DebugUser.Users.Commands,
                    DebugLevel.Levels.Verbose,
                    "CCommandExecuter ['{0}'] - Callback Completed...",
                    _cmdExecuter.name);

				// On the synchronous path, both callback and asyncResult are null, so this call is
				// reached only from the worker.
				callback(asyncResult);

                DebugLog.Traceln(DebugUser.Users.Commands,
                    DebugLevel.Levels.Verbose,
                    "CCommandExecuter ['{0}'] - Callback Completed Done.",
                    _cmdExecuter.name);

            	callback = null;
            }

            DebugLog.Traceln(DebugUser.Users.Commands,
                DebugLevel.Levels.Verbose,
                "CCommandExecuter ['{0}'] - Event/Callback and Execution completed.",
                _cmdExecuter.name);
        }

        /// <summary>
        /// Loop of the background worker. Each pass waits for _event, takes the lock, and runs the
        /// active command if there is one. It then releases the lock to notify the client and
        /// retakes it to promote a waiting preview, and signals _isAvailable at the end. lockHeld
        /// tracks ownership so the outer catch knows whether it must release the lock.
        /// </summary>
        private void ThreadStart()
        {
            while (true)
            {
                DebugLog.Traceln(DebugUser.Users.Commands,
                    DebugLevel.Levels.Verbose,
                    "CCommandExecuter ['{0}'] - ExecutionThreadStart - Waiting for event...",
                    _cmdExecuter.name);

                // The worker blocks here until a command is handed over. Because _event
                // auto-resets, several Set calls made before this wait collapse into a single
                // wake.
                _event.WaitOne();
                DebugLog.Traceln(DebugUser.Users.Commands,
                    DebugLevel.Levels.Verbose,
                    "CCommandExecuter ['{0}'] - ExecutionThreadStart - Event Signalled. CanUpdateCommand: {1}",
                    _cmdExecuter.name, _cmdExecuter.canUpdateCommand);

                // Blocking Enter. If a caller is still installing a command, the worker waits here
                // until the caller leaves its finally.
                Monitor.Enter(_executionLock);
                bool lockHeld = true;
                try
                {
                    DebugLog.Traceln(DebugUser.Users.Commands,
                        DebugLevel.Levels.Verbose,
                        "CCommandExecuter ['{0}'] - ExecutionThreadStart - Lock received, start Execution. CanUpdateCommand: {1}",
                        _cmdExecuter.name, _cmdExecuter.canUpdateCommand);
                    
                    // When commandInfo is null, the pass skips execution and goes straight to
                    // checking the slot with the lock still held.
                    if (_cmdExecuter.commandInfo != null)
                    {
                        // Duplicate Command to make sure there are no references to any object inside
                        _cmdExecuter.commandInfo = new CCommandInfo(_cmdExecuter.commandInfo.Level, _cmdExecuter.commandInfo.Name, DuplicateCommand(_cmdExecuter.commandInfo.Command));
                        
                        // Perform Command
                        DoExecute();

                        // Copy for later use
                        ExecutionAsyncResult asyncResult = _cmdExecuter.asyncResult;
                        // asyncResult and callback are copied into locals because the fields are
                        // nulled below. NotifyClient runs after the lock is released, when a new
                        // caller may already be writing those fields.
                        AsyncCallback callback = _cmdExecuter.callback;
                        
                        ICommandExecuterEvent executerEvents = (_cmdExecuter as ICommandExecuterEvent);
                        
                        CommandContext context = (_cmdExecuter.commandInfo.Command as ICommandContextOperator).OperationContext;
                        
                        ContextUnlockCallback contextUnlock =
                            _cmdExecuter.commandInfo.Command.Simulate ?
                            null :
                            _cmdExecuter.contextUnlock;
						
						WeakEvent<CommandExecutedEventArgs> ev = executerEvents.commandExecuted;
						ICommandInfo info = _cmdExecuter.commandInfo.Command.CustomCommandInfo;
						Dictionary<Type, object> attachments = _cmdExecuter.commandInfo.Command.GetAttachments();

                        // Shared state is cleared while the lock is still held, so a caller that
                        // enters right after the release finds canUpdateCommand true and does not
                        // throw "Previous Command is still being processed".
                        _cmdExecuter.asyncResult = null;
                        _cmdExecuter.callback = null;
                        _cmdExecuter.commandInfo = null;
                        _cmdExecuter.canUpdateCommand = true;
						_cmdExecuter.contextUnlock = null;

                        // Releases the lock before NotifyClient so listeners and the callback can
                        // queue the next command without blocking on this thread. All shared state
                        // was cleared above, so a new caller sees canUpdateCommand true and an
                        // empty slot.
                        lockHeld = false;
                        Monitor.Exit(_executionLock);

                        // Runs on the worker thread without the lock. If a listener or the
                        // callback calls ExecuteAsync on the same executer, that call takes the
                        // lock and sets _event, and the worker runs the command on a later pass.
                        NotifyClient(asyncResult, callback, ev, info, attachments, contextUnlock);
                        callback = null;                                                       

                        DebugLog.Traceln(DebugUser.Users.Commands,
                            DebugLevel.Levels.Verbose,
                            "CCommandExecuter ['{0}'] - Checking Cue...",
                            _cmdExecuter.name);

                        // Peek if there is something to execute.
                        if (!Monitor.TryEnter(_executionLock))
                        {
                            // Another thread holds the lock, so the slot is not checked in this
                            // pass. It is checked again after the next _event wakes the worker.
                            _isAvailable.Set();
                            continue;
                        }
                        // The lock is taken again here, and the inner finally below releases it.
                        lockHeld = true;
                    }

                    try
                    {
                        try
                        {
                            // A preview command that arrived while the last one was running is
                            // moved from the waiting slot into the active fields. Setting _event
                            // makes the next loop pass run it without any caller signalling.
                            if (PopCommand())
                            {
                                DebugLog.Traceln(DebugUser.Users.Commands,
                                    DebugLevel.Levels.Verbose,
                                    "CCommandExecuter ['{0}'] - Popping from Cue. Command: '" + _cmdExecuter.commandInfo.Command.UniqueName + "'",
                                    _cmdExecuter.name);
                                _event.Set();
                            }
                            else
                            {
                                DebugLog.Traceln(DebugUser.Users.Commands,
                                    DebugLevel.Levels.Verbose,
                                    "CCommandExecuter ['{0}'] - No Command in Cue.",
                                    _cmdExecuter.name);
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure while promoting the preview is logged and not rethrown, so
                            // the finally still releases the lock and signals _isAvailable.
                            DebugLog.Traceln(DebugUser.Users.Commands,
                                DebugLevel.Levels.Critical,
                                "CCommandSequence ['{0}'] - ThreadStart - EXCEPTION while peeking Command cue. Message: {1}",
                                _cmdExecuter.name,
                                e.Message);
                        }
                    }
                    finally
                    {
                        lockHeld = false;
                        Monitor.Exit(_executionLock);

                        // Signalled after every loop pass that reaches this point, including a
                        // pass with no command, so Wait(...) callers wake once the worker is idle
                        // or about to run the popped command.
                        _isAvailable.Set();
                    }
                }
                catch (Exception e)
                {
                    // Reached when DuplicateCommand, DoExecute or NotifyClient throws. lockHeld is
                    // true only for failures before the release ahead of NotifyClient. A failure
                    // inside NotifyClient finds the fields already cleared and the lock free, so
                    // that case only signals _isAvailable.
                    DebugLog.Traceln(DebugUser.Users.Commands,
                        DebugLevel.Levels.Critical,
                        "CCommandSequence ['{0}'] - ThreadStart - EXCEPTION during command execution. Message: {1}",
                        _cmdExecuter.name, e.Message);

                    // If the execution lock is still held, release it and reset the execution state
                    ExecutionAsyncResult failedResult = null;
                    AsyncCallback failedCallback = null;
                    ContextUnlockCallback failedContextUnlock = null;
                    if (lockHeld)
                    {
                        // Result and callback are captured before the reset so that the caller's
                        // callback still runs. The context unlock is passed on only when
                        // canUpdateCommand is false. On this path, a false value marks a
                        // non-simulate command, because a simulate or popped command leaves
                        // canUpdateCommand true.
                        failedResult = _cmdExecuter.asyncResult;
                        failedCallback = _cmdExecuter.callback;
                        failedContextUnlock = _cmdExecuter.canUpdateCommand ? null : _cmdExecuter.contextUnlock;
                        Monitor.Exit(_executionLock);

                        // The result is marked complete before the callback below, as in
                        // NotifyClient, so the callback sees a completed result even though the
                        // command failed.
                        if (_cmdExecuter.asyncResult != null)
                            _cmdExecuter.asyncResult.SetCompleted();

                        _cmdExecuter.asyncResult = null;
                        _cmdExecuter.callback = null;
                        _cmdExecuter.commandInfo = null;
                        _cmdExecuter.canUpdateCommand = true;
                        _cmdExecuter.contextUnlock = null;
                    }
                    // Signalled on failure too, so a caller blocked in Wait is released even when
                    // the pass throws. The executed event is not raised for a failed command. Only
                    // the context unlock and the callback run, and both run after the lock has
                    // been released.
                    _isAvailable.Set();

                    if (failedContextUnlock != null)
                        failedContextUnlock();
                    if (failedCallback != null)
                        failedCallback(failedResult);
                }
            }
        }
    }
}
