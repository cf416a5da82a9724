namespace Braveren.TaltaNia
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Threading;

    using Braveren.AppFramework;
    using static Braveren.AppFramework.DebugUser;
    using static Braveren.AppFramework.DebugLevel;
    
    /// <summary>
    /// This is the front end of a root command sequence. Commands run on an executer taken from
    /// CCommandExecuterPool. Each successful, non-simulated, windable command is kept as a
    /// BinaryFormatter snapshot in _commandUndoList, and undo and redo move snapshots between the
    /// two lists. Methods that call CheckThreadId may only be used from the thread that constructed
    /// the instance.
    /// </summary>
    public class CCommandSequence : ICommandSequence, IWeakEventConsumer<CommandExecutionProgressedEventArgs>,
        IWeakEventConsumer<CommandExecutingEventArgs>, IWeakEventConsumer<CommandExecutedEventArgs>
    {
        private CommandContext _targetContext;
        private CommandContext _lockedContext;
        /// <summary>
        /// Managed thread id of the constructing thread; CheckThreadId rejects calls from any other
        /// thread.
        /// </summary>
        private int _callerThreadId;
        private ICommandExecuter _commandExecuter;
        private string _name;
        private ICommandNotificationDispatcher _dispatcher;

        private event EventHandler<CommandExecutingEventArgs> _commandExecuting;

        /// <summary>
        /// Notifies listeners about a command being executed on this Context.
        /// </summary>
        ///
        /// <remarks>
        /// The event will be raised on the thread of the Context, so it is recommended to keep event
        /// processing short or use the Async execution methods to avoid burdening the main thread.
        /// </remarks>
        /// 
        public event EventHandler<CommandExecutingEventArgs> CommandExecuting
        {
            add
            {
                System.EventHandler<CommandExecutingEventArgs> snapshot;
                System.EventHandler<CommandExecutingEventArgs> current = _commandExecuting;

                // Delegates are immutable, so Combine builds a new invocation list.
                // CompareExchange publishes it only if the field still holds the list read into
                // snapshot. If another thread subscribed or unsubscribed in between, the loop retries
                // with the value it found, so no concurrent add or remove is lost.
                do
                {
                    snapshot = current;
                    System.EventHandler<CommandExecutingEventArgs> updated = (System.EventHandler<CommandExecutingEventArgs>)System.Delegate.Combine(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<System.EventHandler<CommandExecutingEventArgs>>(ref _commandExecuting, updated, snapshot);
                } while (current != snapshot);

            }
            remove
            {
                System.EventHandler<CommandExecutingEventArgs> snapshot;
                System.EventHandler<CommandExecutingEventArgs> current = _commandExecuting;

                // This is the same retry loop as add. Removing a handler that is not subscribed
                // leaves the list unchanged, and the exchange still succeeds.
                do
                {
                    snapshot = current;
                    System.EventHandler<CommandExecutingEventArgs> updated = (System.EventHandler<CommandExecutingEventArgs>)System.Delegate.Remove(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<System.EventHandler<CommandExecutingEventArgs>>(ref _commandExecuting, updated, snapshot);
                } while (current != snapshot);
            }
        }

        private event EventHandler<CommandExecutionProgressedEventArgs> _commandExecutionProgressed;

        /// <summary>
        /// Notifies listeners about the progress of commands being executed on this Context.
        /// </summary>
        ///
        /// <remarks>
        /// The event will be raised on the thread of the Context, so it is recommended to keep event
        /// processing short or use the Async execution methods to avoid burdening the main thread.
        /// </remarks>
        /// 
        public event EventHandler<CommandExecutionProgressedEventArgs> CommandExecutionProgressed
        {
            add
            {
				EventHandler<CommandExecutionProgressedEventArgs> snapshot;
                System.EventHandler<CommandExecutionProgressedEventArgs> current = _commandExecutionProgressed;
                do
                {
                    snapshot = current;
                    System.EventHandler<CommandExecutionProgressedEventArgs> updated = (EventHandler<CommandExecutionProgressedEventArgs>)System.Delegate.Combine(snapshot, value);
                    current = Interlocked.CompareExchange(ref _commandExecutionProgressed, updated, snapshot);
                } while (current != snapshot);

            }

            remove
            {
				EventHandler<CommandExecutionProgressedEventArgs> snapshot;
                System.EventHandler<CommandExecutionProgressedEventArgs> current = _commandExecutionProgressed;
                do
                {
                    snapshot = current;
                    System.EventHandler<CommandExecutionProgressedEventArgs> updated = (EventHandler<CommandExecutionProgressedEventArgs>)Delegate.Remove(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange(ref _commandExecutionProgressed, updated, snapshot);
                } while (current != snapshot);

            }
        }

        private event EventHandler<CommandExecutedEventArgs> _commandExecuted;

        /// <summary>
        /// Notifies listeners about a command being finished on this Context.
        /// </summary>
        ///
        /// <remarks>
        /// The event will be raised on the thread of the Context, so it is recommended to keep event
        /// processing short or use the Async execution methods to avoid burdening the main thread.
        /// </remarks>
        /// 
        public event EventHandler<CommandExecutedEventArgs> CommandExecuted
        {
            add
            {
                System.EventHandler<CommandExecutedEventArgs> snapshot;
                System.EventHandler<CommandExecutedEventArgs> current = _commandExecuted;
                do
                {
                    snapshot = current;
                    System.EventHandler<CommandExecutedEventArgs> updated = (System.EventHandler<CommandExecutedEventArgs>)Delegate.Combine(snapshot, value);
                    current = Interlocked.CompareExchange(ref _commandExecuted, updated, snapshot);
                } while (current != snapshot);

            }

            remove
            {
                System.EventHandler<CommandExecutedEventArgs> snapshot;
                System.EventHandler<CommandExecutedEventArgs> current = _commandExecuted;
                do
                {
                    snapshot = current;
                    System.EventHandler<CommandExecutedEventArgs> updated = (System.EventHandler<CommandExecutedEventArgs>)System.Delegate.Remove(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange(ref _commandExecuted, updated, snapshot);
                } while (current != snapshot);

            }
        }

        /// <summary>
        /// The winding events use the same compare-exchange accessors. They are raised only by the
        /// OnCommandWinding methods, not by executer events.
        /// </summary>
        private EventHandler<CommandWindingEventArgs> _commandWinding;
        private EventHandler<CommandWindingProgressedEventArgs> _commandWindingProgressed;
        private EventHandler<CommandWindedEventArgs> _commandWinded;

        public event EventHandler<CommandWindingEventArgs> CommandWinding
        {
            add
            {
                System.EventHandler<CommandWindingEventArgs> snapshot;
                System.EventHandler<CommandWindingEventArgs> current = _commandWinding;

                do
                {
                    snapshot = current;
                    System.EventHandler<CommandWindingEventArgs> updated = (System.EventHandler<CommandWindingEventArgs>)System.Delegate.Combine(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<System.EventHandler<CommandWindingEventArgs>>(ref _commandWinding, updated, snapshot);
                } while (current != snapshot);

            }
            remove
            {
                System.EventHandler<CommandWindingEventArgs> snapshot;
                System.EventHandler<CommandWindingEventArgs> current = _commandWinding;

                do
                {
                    snapshot = current;
                    System.EventHandler<CommandWindingEventArgs> updated = (System.EventHandler<CommandWindingEventArgs>)System.Delegate.Remove(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<System.EventHandler<CommandWindingEventArgs>>(ref _commandWinding, updated, snapshot);
                } while (current != snapshot);
            }
        }

        public event EventHandler<CommandWindingProgressedEventArgs> CommandWindingProgressed
        {
            add
            {
                System.EventHandler<CommandWindingProgressedEventArgs> snapshot;
                System.EventHandler<CommandWindingProgressedEventArgs> current = _commandWindingProgressed;

                do
                {
                    snapshot = current;
                    System.EventHandler<CommandWindingProgressedEventArgs> updated = (System.EventHandler<CommandWindingProgressedEventArgs>)System.Delegate.Combine(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<System.EventHandler<CommandWindingProgressedEventArgs>>(ref _commandWindingProgressed, updated, snapshot);
                } while (current != snapshot);

            }
            remove
            {
                System.EventHandler<CommandWindingProgressedEventArgs> snapshot;
                System.EventHandler<CommandWindingProgressedEventArgs> current = _commandWindingProgressed;

                do
                {
                    snapshot = current;
                    System.EventHandler<CommandWindingProgressedEventArgs> updated = (System.EventHandler<CommandWindingProgressedEventArgs>)System.Delegate.Remove(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<System.EventHandler<CommandWindingProgressedEventArgs>>(ref _commandWindingProgressed, updated, snapshot);
                } while (current != snapshot);
            }
        }

        public event EventHandler<CommandWindedEventArgs> CommandWinded
        {
            add
            {
                System.EventHandler<CommandWindedEventArgs> snapshot;
                System.EventHandler<CommandWindedEventArgs> current = _commandWinded;

                do
                {
                    snapshot = current;
                    System.EventHandler<CommandWindedEventArgs> updated = (System.EventHandler<CommandWindedEventArgs>)System.Delegate.Combine(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<System.EventHandler<CommandWindedEventArgs>>(ref _commandWinded, updated, snapshot);
                } while (current != snapshot);

            }
            remove
            {
                System.EventHandler<CommandWindedEventArgs> snapshot;
                System.EventHandler<CommandWindedEventArgs> current = _commandWinded;

                do
                {
                    snapshot = current;
                    System.EventHandler<CommandWindedEventArgs> updated = (System.EventHandler<CommandWindedEventArgs>)System.Delegate.Remove(snapshot, value);
                    current = System.Threading.Interlocked.CompareExchange<System.EventHandler<CommandWindedEventArgs>>(ref _commandWinded, updated, snapshot);
                } while (current != snapshot);
            }
        }

        /// <summary>
        /// Create a sub sequence that piggybacks to an existing command sequence, with event dispatching and command
        /// queing derived from that command sequence.  This is used to insert commands into a running command sequence.
        /// </summary>
        ///
        /// <returns></returns>
        /// 
        public ICommandSequence CreateCommandSubSequence(string name)
        {
            // The sub sequence gets winding level 1 and shares this sequence's dispatcher and
            // executer. HandleCommandErrors is passed by value, so a later change on this sequence
            // does not reach an existing sub sequence.
            return new CCommandSubSequence(this, 1, name, this.HandleCommandErrors, _dispatcher, _commandExecuter);
        }

        ////////////////////////////////////////////////////////////////////////////////
        public int GetWindingLevel()
        {
            // This sequence reports level 0, while CreateCommandSubSequence passes 1 for its sub
            // sequences.
            return 0;
        }

        ////////////////////////////////////////////////////////////////////////////////
        public ICommandNotificationDispatcher GetDispatcher()
        {
            return _dispatcher;
        }

		#region ICommandErrorHandler management

		/// <summary>
		/// Specify whether the command sequence should automatically handle command execution errors.
        /// <para> The Execute methods on the command sequence may return a success state, false for Simulate mode, or
        ///     there may be an execution error (DataBase access errors, ...) in a command.</para>
        /// <para>If an error occurs the UI usually wants to inform the user. If a command sequence resides in the UI
		///		layer, using the singleton CCommandErrorHandler is the way to go (fooCommandSeq.HandleCommandError = true).
		///		All other usages have to register command error handlers explicitly. See RegisterErrorHandler and
        ///     UnregisterErrorHandler.</para>
		/// </summary>
        ///
        /// <seealso cref="Braveren.AppFramework.ICommandSequence.RegisterErrorHandler">RegisterErrorHandler</seealso>
        /// <seealso cref="Braveren.AppFramework.ICommandSequence.UnregisterErrorHandler">UnregisterErrorHandler</seealso>
        /// 
		public bool HandleCommandErrors {get;set;} = false;

        /// <summary>
		/// Add an error handler to receive command errors upon execution
        /// </summary>
        ///
		/// <remarks>
		/// If a specific error need not be handled by this command sequence but be forwarded, unregister the
		/// error handler when receiving it and re-register it when finished processing.
		/// Usage is not thread safe!
		/// </remarks>
		/// 
		/// <param name="errorHandler">Any ICommandErrorHandler</param>
		/// 
		public void RegisterErrorHandler(ICommandErrorHandler errorHandler)
		{
			_registeredCommandErrorHandlers.Add(errorHandler);
		}

        /// <summary>
        /// Remove an error handler that has been registered to with RegisterErrorHandler.
		/// </summary>
        ///
        /// <seealso cref="Braveren.AppFramework.ICommandSequence.RegisterErrorHandler">RegisterErrorHandler</seealso>
        /// 
        /// <param name="errorHandler">The command error handler passed to RegisterErrorHandler</param>
		/// 
		public void UnregisterErrorHandler(ICommandErrorHandler errorHandler)
		{
			_registeredCommandErrorHandlers.Remove(errorHandler);
		}
		
		#endregion
	
		/// <summary>
		/// Wait for a command to finish
        /// </summary>
        ///
		/// <param name="timeoutMiliseconds">The time to wait for the command to finish, in milliseconds</param>
        /// 
		/// <returns>True if the command finished, false if the timeout expired</returns>
		/// 
		public bool Wait(int timeoutMiliseconds) { return _commandExecuter.Wait(timeoutMiliseconds); }

		/// <summary>
		/// Receives events from the Command Executer and forwards it to the according local event
		/// </summary>
		///
		/// <remarks>
        ///	The local event is raised through the dispatcher of this sequence.
		/// </remarks>
        ///	
		public void OnWeakEvent(object sender, CommandExecutionProgressedEventArgs e)
		{
			// Copy the delegate first, so an unsubscribe on another thread between the null check
			// and the call cannot leave a null to invoke. The handler is queued on the dispatcher
			// rather than run here, and it sees this sequence as the sender instead of the
			// executer.
			EventHandler<CommandExecutionProgressedEventArgs> toBeRaised = _commandExecutionProgressed;

            if (null != toBeRaised)
            {
                _dispatcher.BeginInvoke(toBeRaised, this, e);
            }
		}

		public virtual void OnWeakEvent(object sender, CommandExecutingEventArgs e)
		{
			EventHandler<CommandExecutingEventArgs> toBeRaised = _commandExecuting;

			if (null != toBeRaised)
			{
				_dispatcher.BeginInvoke(toBeRaised, this, e);
			}
		}

		public virtual void OnWeakEvent(object sender, CommandExecutedEventArgs e)
		{
			EventHandler<CommandExecutedEventArgs> toBeRaised = _commandExecuted;

			if (null != toBeRaised)
			{
				_dispatcher.BeginInvoke(toBeRaised, this, e);
			}
		}

		/// <summary>
		/// Executes the OnCommandWinding method
		/// </summary>
		/// <remarks>
		/// The OnCommandWinding method is called when the Wind() operation
		/// initializes
		/// </remarks>
		public virtual void OnCommandWinding()
		{
			EventHandler<CommandWindingEventArgs> toBeRaised = _commandWinding;

			if (null != toBeRaised)
			{
				_dispatcher.BeginInvoke(toBeRaised, this, new CCommandWindingEventArgs());
			}
		}

		/// <summary>
		/// Executes the OnCommandWinded method
		/// </summary>
		/// <remarks>
		/// The OnCommandWinded method is called when the Wind() operation ends
		/// </remarks>
		public virtual void OnCommandWinded()
		{
			EventHandler<CommandWindedEventArgs> toBeRaised = _commandWinded;

			if (null != toBeRaised)
			{
				_dispatcher.BeginInvoke(toBeRaised, this, new CCommandWindedEventArgs());
			}
		}

		/// <summary>
		/// Executes the OnCommandWindingProgressed method
		/// </summary>
		/// <remarks>
		/// The OnCommandWindingProgressed method is called during the Wind() operation.
		/// It can be used to keep track of a ProgressBar
		/// </remarks>
		/// <param name="progress">The level of completion of the Wind() operation</param>
		public virtual void OnCommandWindingProgressed(double progress)
		{
			EventHandler<CommandWindingProgressedEventArgs> toBeRaised = _commandWindingProgressed;

			if (null != toBeRaised)
			{
				_dispatcher.BeginInvoke(toBeRaised, this, new CCommandWindingProgressedEventArgs(progress));
			}
		}

		/// <summary>
		/// Passes ICommandControl to an ICommandErrorHandler.
        /// <para>The registered error handlers are asked first, then the error handlers published through
        /// PublicInterface, until one of them processes the execution error.</para>
		/// </summary>
		protected virtual void OnHandleCommandError(ICommandControl commandControl)
		{
			// Error handling goes through the dispatcher instead of running inside the executer's
			// processed callback.
			_dispatcher.BeginInvoke(new System.Action<object, ICommandControl>(HandleCommandErrorCore), this, commandControl); 
		}

		protected virtual void HandleCommandErrorCore(object sender, ICommandControl commandControl)
		{
			bool processingSuccessful = false;

			// Registered handlers are asked before the globally published ones, and the first
			// handler returning true ends the search. If no handler accepts the error, it is
			// dropped without further notice.
			foreach (var commandErrorHandler in _registeredCommandErrorHandlers)
			{
				processingSuccessful = commandErrorHandler.Process(commandControl.GetExecutionError());
				if (processingSuccessful)
				{
					return;
				}
			}

			IList<ICommandErrorHandler> registryErrorHandlers;
			// Published handlers are consulted only if PublicInterface supplies a list.
			if (PublicInterface.Get(out registryErrorHandlers))
			{
			    foreach (var commandErrorHandler in registryErrorHandlers)
			    {
			        processingSuccessful = commandErrorHandler.Process(commandControl.GetExecutionError());
			        if (processingSuccessful)
			        {
			            return;
			        }
			    }
			}
		}

		/// <summary>
		/// Get number of commands that can be undone
        /// </summary>
		/// 
		/// <param name="level">
		///		Transaction level to calculate, 0=root level, 1=1st level underneath the root, etc
		/// </param>
		/// 
		/// <param name="SequenceName">
		///		Sequence name of the commands
		/// </param>
		/// 
		/// <param name="explicitOnly">
		///		True to include only explicit commands in the count
		/// </param>
		/// 
		/// <returns>Number of wind steps that can be undone</returns>
		/// 
		public uint GetUndoCount(int level, string SequenceName, bool explicitOnly)
		{
			// WindingMaintenance runs under _lockCommandList, and DeserializeCommand takes the
			// same lock again. Monitor locks are re-entrant for the owning thread, so this nesting
			// does not block.
			lock (_lockCommandList)
			{
				WindingMaintenance();

				uint count = 0;

				// Each GetNext result is one wind step, either a record at the requested level or
				// a whole deeper group folded into one. The count is therefore in steps, not
				// records.
				CWindingListIterator iter = new CWindingListIterator(this._commandUndoList, level, SequenceName, explicitOnly);
				CWindingRecord wrec = iter.GetNext();

				while (wrec != null)
				{
					++count;
					wrec = iter.GetNext();
				}

				return count;
			}
		}

		/// <summary>
		/// Get number of commands that can be redone
        /// </summary>
		/// 
		/// <param name="level">
		///		Transaction level to calculate, 0=root level, 1=1st level underneath the root, etc
		/// </param>
		/// 
		/// <param name="SequenceName">
		///		Sequence name of the commands
		/// </param>
		/// 
		/// <param name="explicitOnly">
		///		True to include only explicit commands in the count
		/// </param>
		/// 
		/// <returns>Number of wind steps that can be redone</returns>
		/// 
		public uint GetRedoCount(int level, string SequenceName, bool explicitOnly)
		{
			lock (_lockCommandList)
			{
				WindingMaintenance();

				uint count = 0;

				CWindingListIterator iter = new CWindingListIterator(this._commandRedoList, level, SequenceName, explicitOnly);
				CWindingRecord wrec = iter.GetNext();

				while (wrec != null)
				{
					++count;
					wrec = iter.GetNext();
				}

				return count;
			}
		}

		/// <summary>
		/// Get number of commands that can be undone
        /// </summary>
        ///
		/// <remarks>
		/// Counts explicit commands of this sequence at the root level
		/// </remarks>
		/// 
		/// <returns>Number of wind steps that can be undone</returns>
		/// 
		public uint UndoCount { get { return GetUndoCount(0, _name, true); } }

		/// <summary>
		/// Get number of commands that can be redone
		/// </summary>
		/// <remarks>
		/// Counts explicit commands of this sequence at the root level
		/// </remarks>
		/// <returns>Number of wind steps that can be redone</returns>
		public uint RedoCount { get { return GetRedoCount(0, _name, true); } }

		/// <summary>
		/// Resets the history of undone actions.
		/// </summary>
		public void ResetRedo()
		{
			_commandRedoList.Clear();
		}

		/// <summary>
		/// Get the current revision of the Sequence. This sequence always reports 0.
		/// </summary>
		/// 
		public uint Version { get { CheckThreadId(); return 0; } }

		/// <summary>
		/// This is a short cut for calling Wind(level/*0*/, SequenceName/*this*/, count)
		/// </summary>
        ///
		/// <param name="relativeSteps">
		///		The number of undo (negative) or redo (positive) steps to try to execute
		/// </param>
		/// 
		/// <returns>
		///		True if successful, else False if a command failed
		/// </returns>
		public bool Wind(int relativeSteps)
		{
			return Wind(0, _name, relativeSteps);
		}

		/// <summary>
		/// This is a short cut for calling UndoAll(level/*0*/, SequenceName/*this*/);
        /// </summary>
        ///
		/// <returns>
		///		True if successful, else False if a command failed
        /// </returns>
        /// 
		public bool UndoAll()
		{
			return UndoAll(0, _name);
		}

		/// <summary>
		/// Wind the global transaction stack by undoing or redoing the given count of actions.  
        /// </summary>
        ///
		/// <remarks>
        /// <para>The count specifies "relative steps", which positive numbers for redo steps and negative steps for undo.</para>
        /// <para>
        ///		This method blocks until all the undo/redo actions are done.  It will return True if successful.
        ///		If more steps are requested than are available, nothing is done and False is returned.
        ///		Client has to query available steps by GetRedoCount and GetUndoCount.
        /// </para>
		/// <para>
        ///		If a command fails, then the method returns False.  Upon exit, the number of steps remaining in the stack
        ///		can be tested with GetRedoCount or GetUndoCount.
        /// </para>
		/// <para>
        ///		If a step is nested, where a sub-command is the outer-most (top level) action, then that action will not
        ///		be un-done or re-done, since Undo/Redo of a sub-command will be handled by the Undo/Redo of the top level
        ///		command.  In that instance then, the wind count will not have been reduced by that step.  Note that all
        ///		nested steps of that top level command will be undone/re-done, when any one of them is undone/re-done,
        ///		since they are all part of the one operation.  Be careful that the level is not 0, if a command is being executed with CommandSequence::Execute! 
        /// </para>
		/// </remarks>
		/// 
		/// <param name="level">
		///		Transaction level to wind steps, 0=root level, 1=1st level underneath the root, etc
		/// </param>
		/// 
		/// <param name="SequenceName">
		///		Sequence name of the commands
		/// </param>
		/// 
		/// <param name="relativeSteps">
        ///		The number of undo (negative) or redo (positive) steps to try to execute
        /// </param>
		/// 
		/// <returns>
		///		True if successful, else False if a command failed
        /// </returns>
        /// 
		public bool Wind(int level, string SequenceName, int relativeSteps)
		{
			// Purged or undeserializable records are dropped first, so the availability check and
			// the index walk below see only usable entries.
			this.WindingMaintenance();

			if (relativeSteps > 0)
			{
				// Availability is counted with explicitOnly false, so sub-command records count
				// here, unlike UndoCount and RedoCount. Asking for more steps than are available
				// does nothing and returns false.
				if (relativeSteps > this.GetRedoCount(level, SequenceName, false))
				{
					return false;
				}

                int done = 0;
                // The walk goes from the top of the stack downward. It relies on AddRedone
                // removing the last redo entry for each redone command, so once index i is
                // finished the next top is at i - 1. That is why each redo is waited for before
                // the loop moves on.
                for (int i = _commandRedoList.Count - 1; (done < relativeSteps) && (i >= 0); --i)
                {
                    CWindingRecord wrec = _commandRedoList[i];
					if (wrec == null)
					{
						DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence. Failed to REDO step #{0} out of requested {1}. Reason: out of range", done, relativeSteps);
						break;
					}

					// does this step belong inside a step at a lower level
					if (wrec.Level < level)
					{
						DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence. Failed to REDO step #{0} out of requested {1}. Reason: no commands at level {2}", done, relativeSteps, level);
						break;
					}

					// Each step works on a fresh copy restored from the stored bytes. A record
					// that cannot be restored aborts the whole wind with false, and the steps
					// already finished stay applied.
					ICommandControl cmd = this.DeserializeCommand(wrec);
					if (null == cmd)
					{
						return false;
					}

					// redo a command at this level
					if (wrec.Level == level)
					{
						CCommandInfo cRec = new CCommandInfo(wrec.Level, wrec.Name, cmd);

						IAsyncResult r = this.RedoAsync(cRec, null, null);
						r.AsyncWaitHandle.WaitOne();
						// A record still at i was not redone: the step failed or was refused.
						if (_commandRedoList.Count > i)
						{
							return false;
						}

						// Sub-commands are replayed but do not use up a requested step.
						if (!cmd.SubCommand) 
                        {
                            ++done;
                        }
					} // redo a multipart command
					else
					{
						// A record deeper than level starts a multipart command. Consecutive
						// deeper records are replayed as one step, grouped by the name of the
						// first record found at level + 1.
						string multiPartCommandName = null;
                        bool countThis = false;

						for(;(done < relativeSteps) && (i >= 0); --i)
						{
							wrec = _commandRedoList[i];
							if (wrec == null)
							{
								DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence. Failed to REDO step #{0} out of requested {1}. Reason: out of range", done, relativeSteps);
								break;
							}

							if (wrec.Level == level)
							{   
                                // Stepping i back up makes the outer loop's --i revisit this
                                // record, so the record at level is handled as its own step rather
                                // than skipped.
                                ++i;
                                break;
							}
                            
                            if ((wrec.Level == (level + 1)) && (multiPartCommandName == null))
                            {
                                multiPartCommandName = wrec.Name;
                            }

                            // A level + 1 record with a different name belongs to the next
                            // multipart command and is left for the next outer iteration.
                            if ((multiPartCommandName != null) && (wrec.Level == (level + 1)) && (multiPartCommandName != wrec.Name))
                            {
                                ++i;
								break;
							}
			    
							cmd = this.DeserializeCommand(wrec);
							if (null == cmd)
							{
								return false;
							}

							CCommandInfo cRec = new CCommandInfo(wrec.Level, wrec.Name, cmd);

							IAsyncResult r = this.RedoAsync(cRec, null, null);
							r.AsyncWaitHandle.WaitOne();
							if (_commandRedoList.Count > i)
							{
								return false;
							}

                            if (!cmd.SubCommand)
                            {
                                countThis = true;
                            }
						}	// loop(i)

                        // The whole group counts as one step, and only if it contained at least
                        // one command that is not a sub-command.
                        if (countThis)
                        {
                            ++done;
                        }
					}	// redo a multipart command
				} // loop(done)

				// The method also returns true when a level boundary or the end of the list
				// stopped the walk before all requested steps were done.
				return true;
			} // redo a command from the queue
			else if (relativeSteps < 0)
			{
				// Undo steps arrive as a negative number, and from here on the count is positive.
				relativeSteps = -relativeSteps;
				if (relativeSteps > this.GetUndoCount(level, SequenceName, false))
				{
					return false;
				}

				int done = 0;
				// This mirrors the redo walk: AddUndone moves each undone entry from the end of
				// the undo list to the redo list.
				for(int i = _commandUndoList.Count-1;(done < relativeSteps) && (i >= 0); --i)
				{
					CWindingRecord wrec = _commandUndoList[i];
					if (wrec == null)
					{
						DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence. Failed to UNDO step #{0} out of requested {1}. Reason: out of range", done, relativeSteps);
						break;
					}

					// does this step belong inside a step at a lower level
					if (wrec.Level < level)
					{
						DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence. Failed to UNDO step #{0} out of requested {1}. Reason: no commands at level {2}", done, relativeSteps, level);
						break;
					}

					ICommandControl cmd = this.DeserializeCommand(wrec);
					if (null == cmd)
					{ 
						return false;
					}

					// undo a command at this level
					if (wrec.Level == level)
					{
						CCommandInfo cRec = new CCommandInfo(wrec.Level, wrec.Name, cmd);

						IAsyncResult r = this.UndoAsync(cRec, null, null);
						r.AsyncWaitHandle.WaitOne();
						// A record still at i was not undone: the step failed or was refused.
						if (_commandUndoList.Count > i)
						{
							return false;
						}

                        if (!cmd.SubCommand)
                        {
						    ++done;
                        }
					} // undo a multipart command
					else
					{
						string multiPartCommandName = null;
                        bool countThis = false;

						for(;(done < relativeSteps) && (i >= 0); --i)
						{
							wrec = _commandUndoList[i];
							if (wrec == null)
							{
								DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence. Failed to UNDO step #{0} out of requested {1}. Reason: out of range", done, relativeSteps);
								break;
							}

							if (wrec.Level == level)
							{   
                                ++i;
                                break;
							}
                            
                            if ((wrec.Level == (level + 1)) && (multiPartCommandName == null))
                            {
                                multiPartCommandName = wrec.Name;
                            }

                            if ((multiPartCommandName != null) && (wrec.Level == (level + 1)) && (multiPartCommandName != wrec.Name))
                            {
                                ++i;
								break;
							}

							cmd = this.DeserializeCommand(wrec);
							if (null == cmd)
							{
								return false;
							}

							CCommandInfo cRec = new CCommandInfo(wrec.Level, wrec.Name, cmd);

							IAsyncResult r = this.UndoAsync(cRec, null, null);
							r.AsyncWaitHandle.WaitOne();
							if (_commandUndoList.Count > i)
							{
								return false;
							}

                            if (!cmd.SubCommand)
                            {
                                countThis = true;
                            }
						}	// loop(i)

                        if (countThis)
                        {
                            ++done;
                        }
					}	// undo a multipart command
				} // loop(done)

				return true;
			}
			// Zero steps means there is nothing to wind, and it is reported as false.
			return false;
		}

		public bool TryLockContext(ICommand cmd, int timeout)
		{
			CheckThreadId();
			// No context is locked here. The call only enforces the caller thread and always
			// reports success.
			return true;
		}

		public void UnlockContext()
		{
			CheckThreadId();
		}

		/// <summary>
		/// Only checks that it is called from the caller thread.
        /// </summary>
        /// 
		public void ResetSimulate()
		{
			CheckThreadId();
		}

		private void InternalUnlockContext()
		{
			// The free event is set only after the lock is released, so a thread woken by it can
			// take _lockedContextLock at once.
			lock (this._lockedContextLock)
			{
				if (null == _lockedContext)
				{
					// Unlocking twice, or without a prior lock, is an error rather than a no-op.
					throw new InvalidOperationException("Trying to unlock when no lock has been acquired!");
				}

				CommandContextLock.Unlock(_lockedContext, this);
				_lockedContext = null;
			}

			_lockedContextFreeEvent.Set();
		}

		/// <summary>
		/// Cancels a command that has been executed, then undoes it so that the undo/redo history remains consistent.
        /// <para> This method assumes the command is still executing.  The caller is responsible for determining this.
        /// There is no blocking call if the command has finished or is yet to execute.</para>
        /// </summary>
        ///
		/// <remarks>
		/// Make sure Wind Count in other objects holding WindInfos for the according command gets updated.
		/// </remarks>
        /// 
		/// <returns>True if successful</returns>
		/// 
		public bool CancelSimulation()
		{
			CheckThreadId();
			DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] - CancelSimulation\n", _name);

			try
			{
				// Only an InvalidOperationException from the executer becomes false; any other
				// exception propagates to the caller.
				_commandExecuter.CancelSimulation(null, null);
			}
			catch (InvalidOperationException)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Cancels the command that has been executed, then undoes it so that the undo/redo history remains consistent.
        /// <para> This method uses an asynchronous callback. </para>
        /// </summary>
        ///
		/// <remarks>
        /// Make sure Wind Count in other objects holding WindInfos for the according command gets updated.
		/// </remarks>
        /// 
		/// <param name="callback">Manager-specified callback</param>
		/// <param name="state">Manager-specified state object.  This state object is returned by this method.</param>
		/// 
		/// <returns>ICommandResult that represents the available results.</returns>
		public IAsyncResult CancelSimulationAsync(AsyncCallback callback, object state)
		{
			CheckThreadId();
			ExecutionAsyncResult asyncResult;

			lock (this._lockedContextLock)
			{
				DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] - CancelSimulationAsync\n", _name);

				asyncResult = new ExecutionAsyncResult(state);
				_commandExecuter.CancelSimulationAsync(asyncResult, callback, null, null);
			}

			return asyncResult;
		}

		/// <summary>
		/// Executes the given command and waits for it to finish.
		/// If the UI needs to stay responsive, consider using the Async method or extending CCommand!
		/// </summary>
		///
		/// <remarks>
        /// Adds command to the list of executed commands to support undo/redo semantics, regardless of whether command is windable or not.
		/// </remarks>
		/// 
		/// <param name="cmd">The command to execute</param>
		/// 
		/// <returns>True if successful, False if simulating or if the command threw an exception</returns>
		/// 
		/// <seealso cref="Braveren.AppFramework.ICommandSequence.ExecuteAsync">ExecuteAsync</seealso>
        ///
		public bool Execute(ICommand cmd)
		{
			return Execute(0, this._name, cmd);
		}
		
		public bool Execute(int level, string name, ICommand cmd)
		{
			CheckThreadId();
			DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] - Execute --> Command['{1}']", _name, cmd.Name);

			ICommandControl commandControl = cmd as ICommandControl;
			if (commandControl == null)
			{
				DebugLog.Traceln(Users.Commands, Levels.Critical, "CCommandSequence ['{0}'] - Execute - ICommand does not provide ICommandControl! --> Command['{1}']", _name, cmd.Name);
				throw new InvalidOperationException("Cannot execute a Command that does not provide ICommandControl.");
			}

			commandControl.TriggerTime = GBTools.GetTime();

			CCommandInfo commandInfo = new CCommandInfo(level, name, commandControl);
			// AddExecuted runs as the processed callback and decides whether the command enters
			// the undo history. The value returned below is false for a failed or simulated
			// command; failures also reach the error handlers through AddExecuted.
			this._commandExecuter.Execute(commandInfo, new CommandProcessedCallback(this.AddExecuted), null);
			return commandControl.QuerySuccess() && !commandControl.Simulate;
		}
	
		/// <summary>
		/// Executes the given command and returns an IAsyncResult that can be waited for upon or provides a callback
        /// for the caller.
        /// <para>Use this for blocking methods or UI applications.</para>
        /// </summary>
        ///
        /// <remarks>
        /// Adds it to the list of executed commands to support undo/redo semantics, regardless of whether command is windable or not.
        /// </remarks>
        ///
		/// <seealso cref="Braveren.AppFramework.ICommandSequence.Execute">Execute</seealso>
        /// 
		/// <param name="cmd">The command to execute.</param>
		/// <param name="callback">Manager-specified callback.</param>
		/// <param name="state">Manager-specified state object.  This state object is returned by this method.</param>
		/// 
		/// <returns>An ICommandResult that represents the available results.</returns>
		public IAsyncResult ExecuteAsync(ICommand cmd, AsyncCallback callback, object state)
		{
			return this.ExecuteAsync(0, _name, cmd, callback, state);
		}
		
		public IAsyncResult ExecuteAsync(int level, string name, ICommand cmd, AsyncCallback callback, object state)
		{
			CheckThreadId();

			ICommandControl commandControl = cmd as ICommandControl;
			if (commandControl == null)
			{
				DebugLog.Traceln(Users.Commands, Levels.Critical, "CCommandSequence ['{0}'] - ExecuteAsync - ICommand does not provide ICommandControl! --> Command['{1}']", _name, cmd.Name);
				throw new InvalidOperationException("Cannot execute a Command that does not provide ICommandControl.");
			}

			commandControl.TriggerTime = GBTools.GetTime();

			lock (this._lockedContextLock)
			{
				DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] - ExecuteAsync --> Command['{1}']", this._name, commandControl.UniqueName);

				ExecutionAsyncResult asyncResult = new ExecutionAsyncResult(state);
				CCommandInfo commandInfo = new CCommandInfo(level, name, commandControl);
				this._commandExecuter.ExecuteAsync(commandInfo, asyncResult, callback, new CommandProcessedCallback(this.AddExecuted), null);

                DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] - End ExecuteAsync, Execution Thread Id {1} ", _name, _commandExecuter.executionThreadId);
                DebugLog.Traceln(Users.Commands, Levels.Track, "CCommandSequence ['{0}'] - EXECUTED: ExecuteAsync, Success: {1} Simulate: {2} Class: {3} UName: {4} Name: {5} ", _name, commandControl.QuerySuccess(), commandControl.Simulate, commandControl.GetType().FullName, commandControl.UniqueName, commandControl.Name);                
				return asyncResult;
			}
			
		}

		/// <summary>
		/// Undoes the given command.
        /// </summary>
        ///
		/// <remarks>
		/// For this method to work, the command needs to implement the MementoOriginator!
        /// The consistency of the undo/redo stacks is the responsibility of the caller.
		/// </remarks>
		/// 
		/// <param name="commandInfo">The record of the command (level, name, command object) that you want to undo</param>
		/// <param name="callback">The user-specified delegate that points to a function that you want to execute when the operation completes.</param>
		/// <param name="state">User-provided state object that will be returned by the call to AsyncResult.AsyncState.</param>
		/// 
		/// <returns>AsyncResult whose AsyncResult.AsyncState property returns the object passed to the state parameter.</returns>
		/// 
		public IAsyncResult UndoAsync(CCommandInfo commandInfo, AsyncCallback callback, object state)
		{
			CheckThreadId();

			ICommandControl commandControl = commandInfo.Command;
			if (commandControl == null)
			{
				DebugLog.Traceln(Users.Commands, Levels.Critical, "CCommandSequence ['{0}'] - UndoAsync - ICommand does not provide ICommandControl! --> Command['{1}']", _name, commandInfo.Command.Name);
				throw new InvalidOperationException("Cannot execute a Command that does not provide ICommandControl.");
			}

			lock (this._lockedContextLock)
			{
				DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] - UndoAsync --> Command['{1}']", _name, commandControl.UniqueName);

				ExecutionAsyncResult asyncResult = new ExecutionAsyncResult(state);

				// AddUndone is the processed callback, and it moves the record from the undo list
				// to the redo list.
				this._commandExecuter.UndoAsync(commandInfo, asyncResult, callback, new CommandProcessedCallback(this.AddUndone), null);
				DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] - End UndoAsync, Execution Thread Id {1} "	, _name, _commandExecuter.executionThreadId);
				return asyncResult;
			}
		}

		/// <summary>
		/// Redoes the given command.
		/// Make sure to add commands to the redo list using AddExecuted as processed callback!
		/// </summary>
		///
		/// <remarks>
        /// For this method to work, the command needs to implement the MementoOriginator!
        /// </remarks>
        ///
		/// <param name="commandInfo">The record of the command (level, name, command object) that you want to redo</param>
		/// <param name="callback">The user-specified delegate that points to a function that you want to execute when the operation completes.</param>
		/// <param name="state">User-provided state object that will be returned by the call to AsyncResult.AsyncState.</param>
		/// 
		/// <returns>AsyncResult whose AsyncResult.AsyncState property returns the object passed to the state parameter.</returns>
		/// 
		public IAsyncResult RedoAsync(CCommandInfo commandInfo, AsyncCallback callback, object state)
		{
			CheckThreadId();

			ICommandControl commandControl = commandInfo.Command;
			if (commandControl == null)
			{
				DebugLog.Traceln(Users.Commands, Levels.Critical, "CCommandSequence ['{0}'] - RedoAsync - ICommand does not provide ICommandControl! --> Command['{1}']", _name, commandInfo.Command.Name);
				throw new InvalidOperationException("Cannot execute a Command that does not provide ICommandControl.");
			}

			lock (this._lockedContextLock)
			{
				DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] - RedoAsync --> Command['{1}']", _name, commandControl.UniqueName);

				ExecutionAsyncResult asyncResult = new ExecutionAsyncResult(state);

				this._commandExecuter.RedoAsync(commandInfo, asyncResult, callback, new CommandProcessedCallback(this.AddRedone), null);
				DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] - End RedoAsync, Execution Thread Id {1} "	, _name, _commandExecuter.executionThreadId);
				return asyncResult;
			}
		}

		/// <summary>
		/// Called by the entry points that must stay on the constructing thread. Any other thread
		/// gets an InvalidOperationException.
		/// </summary>
		private void CheckThreadId()
		{
			if (_callerThreadId != Thread.CurrentThread.ManagedThreadId)
			{
                DebugLog.Traceln(Users.Commands, Levels.Critical, "CCommandSequence ['{0}'] - Called from Thread Id {1}", _name, Thread.CurrentThread.ManagedThreadId);
                throw new InvalidOperationException(string.Format("Method only allowed from Thread Id: {0}", _callerThreadId));
			}
		}

		private void UnlockContextCallback()
		{
			InternalUnlockContext();
		}

		/// <summary>
		/// This is the processed callback for Execute and ExecuteAsync, and only a successful,
		/// non-simulated, windable command is recorded. A failed command is never recorded. It
		/// reaches the error handlers only if it was not a simulation and HandleCommandErrors is
		/// set.
		/// </summary>
		private void AddExecuted(CCommandInfo commandInfo)
		{
			if (!commandInfo.Command.QuerySuccess())
			{
				DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] - AddExecuted - NOT Logging for WIND, Command failed.", _name);
				if(!commandInfo.Command.Simulate && this.HandleCommandErrors) { this.OnHandleCommandError(commandInfo.Command); }
				return;
			}

			if (commandInfo.Command.Simulate)
			{
				DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] - AddExecuted - NOT Logging for WIND, Command is for simulation.", _name);
				return;
			}

			if (!commandInfo.Command.IsWindable)
			{
				DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] - AddExecuted - NOT Logging for WIND, Command is not windable.", _name);
                return;
            }

            DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] - AddExecuted - Logging for WIND", _name);

            // The command is stored as serialized bytes, so later changes to the live object do
            // not alter the history, and every undo or redo restores its own copy.
            MemoryStream stream = new MemoryStream();

			BinaryFormatter formatter = new BinaryFormatter();

			try
			{
				formatter.Serialize(stream, commandInfo.Command);
			}
			catch (System.Runtime.Serialization.SerializationException e)
			{
				DebugLog.Traceln(Users.Commands, Levels.Critical, "CCommandSequence ['{0}'] - AddExecuted - SERIALIZATION EXCEPTION while serializing. Message: {1}", _name, e.Message);
				// Serialization failures are logged and rethrown, so a command that cannot be
				// serialized never enters the history.
				throw;
			}
			catch (Exception e)
			{
				DebugLog.Traceln(Users.Commands, Levels.Critical, "CCommandSequence ['{0}'] - AddExecuted - EXCEPTION while serializing. Message: {1}", _name, e.Message);
				throw;
			}

			try
			{
				// The record is explicit unless the command is a sub-command. A new entry starts a
				// new branch of history, so all redo entries are discarded.
				_commandUndoList.Add(new CWindingRecord(commandInfo.Level, commandInfo.Name, stream, !commandInfo.Command.SubCommand));
				_commandRedoList.Clear();
			}
			catch (Exception e)
			{
				DebugLog.Traceln(Users.Commands, Levels.Critical, "CCommandSequence ['{0}'] - AddExecuted - EXCEPTION while updating UNDO list. Message: {1}", _name, e.Message);
				// Even when the undo list cannot be updated, the redo list is still cleared, so no
				// redo entry survives a new execution.
				this._commandRedoList.Clear();
			}

			DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] - AddExecuted - Logged for WIND", _name);
		}

		/// <summary>
		/// This is the processed callback for UndoAsync. It pushes a fresh snapshot of the undone
		/// command onto the redo list and removes the last undo record, which assumes the undone
		/// command was the top of the undo list. Failed, simulated or non-windable commands leave
		/// both lists untouched.
		/// </summary>
		private void AddUndone(CCommandInfo commandInfo)
		{
			if (!commandInfo.Command.QuerySuccess())
			{
				DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] - AddUndone - NOT Logging for WIND, Command failed.", _name);
				return;
			}
			if (commandInfo.Command.Simulate)
			{
				DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] - AddUndone - NOT Logging for WIND, Command is for simulation.", _name);
				return;
			}

			if (!commandInfo.Command.IsWindable)
			{
				DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] - AddUndone - NOT Logging for WIND, Command is not windable.", _name);
				return;
			}

			DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] - AddUndone - Logging for WIND", _name);

			MemoryStream stream = new MemoryStream();

			BinaryFormatter formatter = new BinaryFormatter();

			try
			{
				formatter.Serialize(stream, commandInfo.Command);
			}
			catch (System.Runtime.Serialization.SerializationException e)
			{
				DebugLog.Traceln(Users.Commands, Levels.Critical, "CCommandSequence ['{0}'] - AddUndone - SERIALIZATION EXCEPTION while serializing. Message: {1}", _name, e.Message);
				throw;
			}
			catch (Exception e)
			{
				DebugLog.Traceln(Users.Commands, Levels.Critical, "CCommandSequence ['{0}'] - AddUndone - EXCEPTION while serializing. Message: {1}", _name, e.Message);
				throw;
			}

			try
			{
				_commandRedoList.Add(new CWindingRecord(commandInfo.Level, commandInfo.Name, stream, !commandInfo.Command.SubCommand));
				_commandUndoList.RemoveAt(_commandUndoList.Count-1);
			}
			catch (Exception e)
			{
				DebugLog.Traceln(Users.Commands, Levels.Critical, "CCommandSequence ['{0}'] - AddUndone - EXCEPTION while updating UNDO list. Message: {1}", _name, e.Message);
				// If either list update throws, the redo history is discarded.
				this._commandRedoList.Clear();
			}

			DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] - AddUndone - Logged for WIND", _name);
		}

		/// <summary>
		/// This is the processed callback for RedoAsync and the inverse of AddUndone: it pushes
		/// onto the undo list and drops the last redo record. Unlike AddUndone, a failed list
		/// update leaves the redo list as it is.
		/// </summary>
		private void AddRedone(CCommandInfo commandInfo)
		{
			if (!commandInfo.Command.QuerySuccess())
			{
				DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] - AddRedone - NOT Logging for WIND, Command failed.", _name);
				return;
			}
			if (commandInfo.Command.Simulate)
			{
				DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] - AddRedone - NOT Logging for WIND, Command is for simulation.", _name);
				return;
			}

			if (!commandInfo.Command.IsWindable)
			{
				DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] - AddRedone - NOT Logging for WIND, Command is not windable.", _name);
				return;
			}

			DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] - AddRedone - Logging for WIND", _name);

			MemoryStream stream = new MemoryStream();

			BinaryFormatter formatter = new BinaryFormatter();

			try
			{
				formatter.Serialize(stream, commandInfo.Command);
			}
			catch (System.Runtime.Serialization.SerializationException e)
			{
				DebugLog.Traceln(Users.Commands, Levels.Critical, "CCommandSequence ['{0}'] - AddRedone - SERIALIZATION EXCEPTION while serializing. Message: {1}", _name, e.Message);
				throw;
			}
			catch (Exception e)
			{
				DebugLog.Traceln(Users.Commands, Levels.Critical, "CCommandSequence ['{0}'] - AddRedone - EXCEPTION while serializing. Message: {1}", _name, e.Message);
				throw;
			}
	
			try
			{
				_commandUndoList.Add(new CWindingRecord(commandInfo.Level, commandInfo.Name, stream, !commandInfo.Command.SubCommand));
				_commandRedoList.RemoveAt(_commandRedoList.Count-1);
			}
			catch (Exception e)
			{
				DebugLog.Traceln(Users.Commands, Levels.Critical, "CCommandSequence ['{0}'] - AddRedone - EXCEPTION while updating UNDO list. Message: {1}", _name, e.Message);
			}

			DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] - AddRedone - Logged for WIND", _name);
		}
		
		/// <summary>
        /// Called from the constructors to set up common member variables.
        /// </summary>
        /// 
		private void SetupCommon(CommandContext targetContext, string name, ICommandNotificationDispatcher dispatcher)
		{
			// Without a dispatcher, notifications go through a DefCommandNotificationDispatcher.
			_dispatcher = dispatcher ?? new DefCommandNotificationDispatcher();

            if (targetContext == null)
            {
                // A missing context is rejected, and callers pass an empty context instead of
                // null.
                throw new ArgumentException("Target Context cannot be null, use Empty Context!");
            }

			_targetContext = targetContext;
			_name = name;
			// Binds the sequence to the constructing thread; every CheckThreadId call compares
			// against this id.
			_callerThreadId = Thread.CurrentThread.ManagedThreadId;

			_commandExecuter = CCommandExecuterPool.Instance().Get(this);
			
			ICommandExecuterEvent executerEvents = _commandExecuter as ICommandExecuterEvent;
			// Subscribes this object as a weak event consumer for the three executer events. The
			// casts select the matching IWeakEventConsumer interface for each argument type.
			executerEvents.commandExecuting += (IWeakEventConsumer<CommandExecutingEventArgs>)this;
			executerEvents.commandExecuted += (IWeakEventConsumer<CommandExecutedEventArgs>)this;
			executerEvents.commandExecutionProgressed += (IWeakEventConsumer<CommandExecutionProgressedEventArgs>)this;

			DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] created. Caller Thread Id: {1}, Executionn Thread Id: {2} ", name, _callerThreadId, _commandExecuter.executionThreadId);
		}

		public CCommandSequence(CommandContext targetContext, string name, ICommandNotificationDispatcher dispatcher)
		{
			SetupCommon(targetContext, name, dispatcher);
		}

		public CCommandSequence(CommandContext targetContext, string name, bool handleCommandErrors, ICommandNotificationDispatcher dispatcher)
			: this(targetContext, name, dispatcher)
		{
			this.HandleCommandErrors = handleCommandErrors;
		}
		
		/// <summary>
		/// Walks a winding list from its end and yields one entry per wind step at _level. Records
		/// deeper than _level that share a name are folded into one synthetic record at _level with
		/// no stream. Example with level 0 and sequence name S, list from the bottom [(0,S), (1,X),
		/// (1,X)]: the first call folds both X records into (0,X,null), the second returns (0,S),
		/// and the third returns null, so the count is 2.
		/// </summary>
		internal class CWindingListIterator
		{
			private List<CWindingRecord> _list;
			private int _position;
			private int _level;
			private bool _explicitOnly;
			private string _sequenceName;

			public CWindingListIterator(List<CWindingRecord> list, int level, string SequenceName, bool explicitOnly)
			{
				this._list = list;
				// An empty list leaves the position at -1, so the first GetNext returns null.
				this._position = this._list.Count-1;
				this._level = level;
				this._explicitOnly = explicitOnly;

                this._sequenceName = SequenceName;
			}

			public CWindingRecord GetNext()
			{
				if (this._position < 0) return null;

				string sName = this._sequenceName;
				while (this._position >= 0)
				{
					// With explicitOnly set, sub-command records are skipped entirely.
					if ((!this._explicitOnly) || (this._list[this._position].IsExplicit == true)) break;
					this._position--;
				}

				if (this._position < 0) return null;
				
				if (this._list[this._position].Level > this._level)
				{
					string topName = this._list[this._position].Name;
					int pos = this._position;
					while (this._position >= 0)
					{
						// The group ends at the first record at or above _level, or at the first
						// record with a different name.
						if ((this._list[this._position].Level <= this._level) || (topName != this._list[this._position].Name))
						{
							// If that record lies below _level, the group is not returned and
							// iteration ends. Otherwise the stopping record stays in place for the
							// next call.
							if (_list[this._position].Level >= this._level) break;
							return null;
						}
						this._position--;
					}
					// In this synthetic step, the name comes from the group's top record, and the
					// null stream tells QueryWindInfo to describe it by name only.
					return new CWindingRecord(this._level, this._list[pos].Name, null, true);
				}
				else
				{
					// A lower-level record, or one from another sequence name, ends the iteration;
					// the iterator never skips past it.
					if (this._list[this._position].Level < this._level) return null;
					// sequence name must match
					if (sName != this._list[this._position].Name) return null;
					return this._list[this._position--];
				}
			}
		}

        public IWindInfo QueryWindInfo(int relativeSteps)
        {
            return this.QueryWindInfo(0, _name, relativeSteps);
        }

        public IWindInfo QueryWindInfo(int level, string SequenceName, int relativeSteps)
        {
            DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence ['{0}'] - QueryWindInfo({1})", _name, relativeSteps);

            // Negative steps look into the undo list; zero and positive steps look into the redo
            // list.
            List<CWindingRecord> list;
            if (relativeSteps < 0)
                list = _commandUndoList;
            else
                list = _commandRedoList;

            int done = 0;
            CWindingListIterator iter = new CWindingListIterator(list, level, SequenceName, true);

            CWindingRecord wrec = null;
            relativeSteps = Math.Abs(relativeSteps);
            // Advance to the relativeSteps-th step. Zero steps yields no record and so null, and
            // asking beyond the available steps also gives null.
            for (; (done < relativeSteps); ++done)
            {
                wrec = iter.GetNext();
                if (wrec == null)
                {
                    break;
                }
            }

            if (wrec == null)
            {
                return null;
            }
            else if (wrec.MemoryStream != null)
            {
                // The description comes from a fresh copy restored from the stored bytes.
                ICommandControl command = this.DeserializeCommand(wrec);
                if (command != null)
                {
                    CWindInfo info = new CWindInfo(command.UniqueName, command.Description);
                    info.Version = 0;
                    return info;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // A folded multipart step has no stream, so its group name serves as both name and
                // description.
                CWindInfo info = new CWindInfo(wrec.Name, wrec.Name);
                info.Version = 0;
                return info;
            }
        }


		/// <summary>
		/// Undo all actions in the global undo history for the current transaction stack and level.
        /// </summary>
        ///
		/// <remarks>
        /// This method blocks until all the undo actions are done.  It will return True if successful.
        /// If a command fails, then the method returns False.  Upon exit, the number of steps remaining in the stack
        /// can be tested with GetRedoCount or GetUndoCount. If a step is nested, where a sub-command is
        /// the outer-most (top level) action, then that outer-most action will not be un-done/re-done since Undo/Redo
        /// of a sub-command will be handled by the Undo/Redo of it's caller command.  Note that all nested steps of
        /// that top level command will be undone/re-done, when any one of them is undone/re-done, since they are all
        /// part of the one operation.  Upon exit, the number of steps remaining in the stack can be tested with
        /// GetRedoCount or GetUndoCount.
        /// </remarks>
        /// 
		/// <param name="level">
		///		Transaction level to undo, 0=root level, 1=1st level underneath the root, etc
		/// </param>
		/// 
		/// <param name="SequenceName">
		///		Sequence name of the commands
		/// </param>
		/// 
		/// <returns>
		///		True if successful, else False if a command failed
		/// </returns>
		/// 
		public bool UndoAll(int level, string SequenceName)
		{
			this.WindingMaintenance();
			{
				// Unlike Wind, every step counts here, including sub-commands at level, and zero
				// available steps still returns true.
				uint count = this.GetUndoCount(level, SequenceName, false);

                if (count > 0)
				{
					int done = 0;
					for(int i = _commandUndoList.Count-1;(done < count) && (i >= 0); --i)
					{
						CWindingRecord wrec = _commandUndoList[i];
						if (wrec == null)
						{
							DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence. Failed to UNDO step #{0} out of requested {1}. Reason: out of range", done, count);
							break;
						}

						// does this step belong inside a step at a lower level
						if (wrec.Level < level)
						{
							DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence. Failed to UNDO step #{0} out of requested {1}. Reason: no commands at level {2}", done, count, level);
							break;
						}
						ICommandControl cmd = this.DeserializeCommand(wrec);
						if (null == cmd)
						{
							return false;
						}

						// undo a command at this level
						if (wrec.Level == level)
						{
							CCommandInfo cRec = new CCommandInfo(wrec.Level, wrec.Name, cmd);

							IAsyncResult r = this.UndoAsync(cRec, null, null);
							r.AsyncWaitHandle.WaitOne();
							// A record still at i was not undone: the step failed or was refused.
							if (_commandUndoList.Count > i)
							{
								return false;
							}

							// There is no SubCommand check here, so each record at level counts as
							// one step.
							++done;
						} // undo a multipart command
						else
						{
							string multiPartCommandName = null;

							for(;(done < count) && (i >= 0); --i)
							{
								wrec = _commandUndoList[i];
								if (wrec == null)
								{
									DebugLog.Traceln(Users.Commands, Levels.Verbose, "CCommandSequence. Failed to UNDO step #{0} out of requested {1}. Reason: out of range", done, count);
									break;
								}

								if (wrec.Level == level)
								{
									++i;
									break;
								}

								if ((wrec.Level == (level + 1)) && (multiPartCommandName == null))
								{
									multiPartCommandName = wrec.Name;
								}

								if ((multiPartCommandName != null) && (wrec.Level == (level + 1)) && (multiPartCommandName != wrec.Name))
								{
									++i;
									break;
								}

								cmd = this.DeserializeCommand(wrec);
								if (null == cmd)
								{
									return false;
								}

								CCommandInfo cRec = new CCommandInfo (wrec.Level, wrec.Name, cmd);

								IAsyncResult r = this.UndoAsync(cRec, null, null);
								r.AsyncWaitHandle.WaitOne();
								if (_commandUndoList.Count > i)
								{
									return false;
								}
							} 
							// A multipart group counts as one step whatever it contains.
							++done; 
						}	// undo a multipart command
					}	// loop(done)
				}
			}
			return true;
		}

		/// <summary>
		/// Array clean up method.
		/// </summary>
		/// 
		/// <remarks>
		/// Deserializes all command records in the redo/undo lists. Records that cannot be deserialized or whose
		/// command has been purged are removed from the list.
		/// </remarks>
		/// 
		public void WindingMaintenance()
		{
			// Iterate over a copy, because removing from a List<T> while enumerating it throws
			// InvalidOperationException. Each record is fully deserialized once per call, so the
			// cost grows with history size on every count and wind.
			List<CWindingRecord> windableCommmands = new List<CWindingRecord>(_commandRedoList);

			foreach (CWindingRecord wrec in windableCommmands)
			{
				ICommandControl cmd = this.DeserializeCommand(wrec);
				if (null == cmd)
				{
					_commandRedoList.Remove(wrec);
				}
				else
				{
					// Purged commands are dropped from history even though their bytes still
					// deserialize.
					if (cmd.IsPurged)
					{
						_commandRedoList.Remove(wrec);
					}
				}
			}
			
			windableCommmands = new List<CWindingRecord>(_commandUndoList);

			foreach (CWindingRecord wrec in windableCommmands)
			{
				ICommandControl cmd = this.DeserializeCommand(wrec);
				if (null == cmd)
				{
					_commandUndoList.Remove(wrec);
				}
				else
				{
					if (cmd.IsPurged)
					{
						_commandUndoList.Remove(wrec);
					}
				}
			}

		}

		/// <summary>
		/// Returns a new command object built from the stored bytes, or null if the bytes cannot be
		/// deserialized or are not an ICommandControl. Any other exception propagates.
		/// </summary>
		private ICommandControl DeserializeCommand(CWindingRecord windingRecord)
		{
			lock (this._lockCommandList)
			{
				MemoryStream stream = windingRecord.MemoryStream;

				BinaryFormatter formatter = new BinaryFormatter();
				ICommandControl command;

				try
				{
					// Rewind first, because the stream is left at its end after serialization and
					// after every earlier read.
					stream.Seek(0, SeekOrigin.Begin);
					command = (ICommandControl)formatter.Deserialize(stream);
				}
				catch (System.InvalidCastException e)
				{
					DebugLog.Traceln(Users.Commands, Levels.Critical, string.Format("CommandSequence {0} - Could not deserialize Command - MSG: {1}", _name, e.Message));
					return null;
				}
				catch (System.Runtime.Serialization.SerializationException e)
				{
					DebugLog.Traceln(Users.Commands, Levels.Critical, string.Format("CommandSequence {0} - Could not deserialize Command - MSG: {1}", _name, e.Message));
					return null;
				}

				return command;
			}
		}

		#region undo/redo signatures

		private object _lockedContextLock = new Object();
		/// <summary>
		/// Starts signalled, meaning no context is locked.
		/// </summary>
		private AutoResetEvent _lockedContextFreeEvent = new AutoResetEvent(true);

		/// <summary>
		/// Guards reads of the winding lists in the count methods and every deserialization.
		/// </summary>
		private object _lockCommandList = new object();
		/// <summary>
		/// The top of each stack is the last element. Records are added at the end, and the
		/// processed callbacks remove only the last element.
		/// </summary>
		private List<CWindingRecord> _commandUndoList = new List<CWindingRecord>();
		private List<CWindingRecord> _commandRedoList = new List<CWindingRecord>();

		private IList<ICommandErrorHandler> _registeredCommandErrorHandlers = new List<ICommandErrorHandler>();

		#endregion
    }
}
